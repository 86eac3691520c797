/*
 * Shows a player-data value in a SpriteText. It is set on Start and rechecked every 0.6 s by a
 * coroutine started on each enable.
 */
using System.Collections;
using UnityEngine;

public class UIPlayerDataToText : MonoBehaviour
{
	public string m_dataKey;
	public SpriteText m_textElement;
	
	void Start()
	{
		SetText();
	}
	
	
	void SetText()
	{
		if(m_dataKey == "exp") {
			int level = PlayerUser.Instance.PlayerData["level"].AsInt();
			int expForCurrLevel = PlayerUser_Level.GetExpForLevel(level);
			// Shows exp gained within the current level. For example, if GetExpForLevel returns
			// 1000 and exp is 1250, the text is 250.
			m_textElement.Text = (PlayerUser.Instance.PlayerData["exp"].AsInt() - expForCurrLevel).ToString();
		}
		else {
			m_textElement.Text = PlayerUser.Instance.PlayerData[m_dataKey].AsString();
		}
	}
	
	void OnEnable() {
		StartCoroutine(CheckForChanges());
	}

	IEnumerator CheckForChanges() {
		while(true) {
			yield return new WaitForSeconds(0.6f);
			
			string currValue = PlayerUser.Instance.PlayerData[m_dataKey].AsString();
			if(m_textElement.Text != currValue) {
				SetText();
			}
		}
	}
}
