/*
 * On Start, shows the exp span between the player's level and the next, for example 1500 - 1000 =
 * 500.
 */
using UnityEngine;

public class UIPlayerNextLevelExpToText : MonoBehaviour
{
	public SpriteText m_textElement;

	
	void Start()
	{
		int level = PlayerUser.Instance.PlayerData["level"].AsInt();
		int expDelta = PlayerUser_Level.GetExpForLevel(level + 1) - PlayerUser_Level.GetExpForLevel(level);
		m_textElement.Text = expDelta.ToString();
	}
}
