/*
 * Sets the bar to how far the player is through the current level, on enable and on panel enable.
 */
using UnityEngine;

public class UIPlayerLevelProgressBar : MonoBehaviour
{
	public UIProgressBar m_progressBar;
	
	void Start()
	{
	}
	
	void OnEnable()
	{
		ApplyValue();
	}

	void OnPanelEnable()
	{
		ApplyValue();
	}

	void ApplyValue()
	{
		// Find Level, Exp and Exp for Level
		int level = PlayerUser.Instance.PlayerData["level"].AsInt();
		int exp = PlayerUser.Instance.PlayerData["exp"].AsInt();
		int expForCurrLevel = PlayerUser_Level.GetExpForLevel(level);
		int expForNextLevel = PlayerUser_Level.GetExpForLevel(level + 1);
		
		// Set Progress Value
		float value = ((float)exp - (float)expForCurrLevel) / ((float)expForNextLevel - (float)expForCurrLevel);
		m_progressBar.Value = value;
	}
}
