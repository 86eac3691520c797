/*
 * Builds a scroll list of radio buttons, one for each name in m_levelsOnList, and remembers which
 * one was pressed so LoadChallengeLevel can open that level. Each button's id is its index in
 * m_levelsOnList, which is how a press maps back to a level name.
 */
using UnityEngine;

public class ChallengeLevelManager : MonoBehaviour, IUIButtonResponder
{
	//
	// Members
	// --------------
	
	public string[]		m_levelsOnList;
	public GameObject	m_LevelTextPrefab;
	public UIScrollList	m_scrollList;
	public string		SelectedLevel;
	
	//
	// MonoBehaviour
	// --------------
	
	void Start()
	{
		// "none" is the value LoadChallengeLevel checks for, so until a button is pressed, loading
		// does nothing.
		SelectedLevel = "none";
	}
	
	void Update()
	{
		
	}
	
	//
	// IUIButtonResponder
	// -------------------

	public void OnUIButtonPressed(int buttonID)
	{
		// buttonID is the index assigned in CreateList, so for three names the ids run 0 to 2.
		SelectedLevel = m_levelsOnList[buttonID];
		
		// Radio state is set by hand here: only the button whose id matches ends up true, and
		// every other button is cleared.
		for (int i=0; i <= m_scrollList.Count-1; i++)
		{
			UIRadioBtn currentButton = m_scrollList.GetItem(i).transform.Find("button").gameObject.GetComponent<UIRadioBtn>();
			Debug.Log (currentButton.m_buttonId);
			
			if(currentButton.m_buttonId == buttonID)
			{
				currentButton.Value = true;
			}
			else
			{
				currentButton.Value = false;
			}
		}
	}
	
	//
	// Methods
	// --------------
	
	public void CreateList()
	{
		int currentID = 0;
		
		m_scrollList.ClearList(true);
		
		foreach(string item in m_levelsOnList)
		{
			// Each prefab instance must contain children named "ChallengeLevelText" and "button",
			// or the lookups below fail.
			GameObject levelButtonItem = Instantiate(m_LevelTextPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			SpriteText currentText = levelButtonItem.transform.Find("ChallengeLevelText").gameObject.GetComponent<SpriteText>();
			currentText.Text = item;
			
			UIRadioBtn currentButton = levelButtonItem.transform.Find("button").gameObject.GetComponent<UIRadioBtn>();
			currentButton.m_buttonId = currentID;
			currentButton.m_clickResponder = this;
			currentID++;
			
			UIListItemContainer listItem = levelButtonItem.GetComponent<UIListItemContainer>();
			m_scrollList.AddItem(listItem);
			
		}
	}
	
	public void LoadChallengeLevel()
	{
		Debug.Log ("load scene: " + SelectedLevel);
		
		if(SelectedLevel != "none")
		{
			LoadingHelpers.LoadWithChallengeEdit(SelectedLevel);
		}
	}
}
