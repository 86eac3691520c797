// Stand-in for the EZ GUI library's SpriteText: a text label kept as state (text, colour, hidden).
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public Camera renderCamera;
	bool m_hidden;

	public string Text
	{
		get { return text; }
		set { text = value ?? ""; }
	}

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { renderCamera = value; }
	}

	public void SetColor(Color c) { color = c; }

	public void Hide(bool tf) { m_hidden = tf; }

	public bool IsHidden() { return m_hidden; }
}
