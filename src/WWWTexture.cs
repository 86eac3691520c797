using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Downloads the picture at m_serverPath while enabled and puts it on this object's renderer and on
// every renderer handed to ApplyToRenderer, before or after it arrives. A new path downloads again.
public class WWWTexture : MonoBehaviour
{
	public string m_serverPath;

	Texture2D m_remoteTexture;
	string m_requestedPath;
	List<Renderer> m_renderers = new List<Renderer>();

	public Texture2D RemoteTexture { get { return m_remoteTexture; } }

	public void ApplyToRenderer(Renderer target)
	{
		if (target == null)
		{
			return;
		}
		m_renderers.Add(target);
		if (m_remoteTexture != null)
		{
			target.material.mainTexture = m_remoteTexture;
		}
	}

	void Update()
	{
		if (!string.IsNullOrEmpty(m_serverPath) && m_serverPath != m_requestedPath)
		{
			m_requestedPath = m_serverPath;
			StartCoroutine(Download(m_serverPath));
		}
	}

	IEnumerator Download(string path)
	{
		WWW www = new WWW(path);
		yield return www;

		if (path != m_requestedPath)
		{
			yield break;
		}
		if (www.error != null)
		{
			Debug.LogWarning("WWWTexture: couldn't get " + path + ": " + www.error);
			yield break;
		}

		m_remoteTexture = www.texture;
		if (renderer != null)
		{
			renderer.material.mainTexture = m_remoteTexture;
		}
		foreach (Renderer target in m_renderers)
		{
			if (target != null)
			{
				target.material.mainTexture = m_remoteTexture;
			}
		}
	}
}
