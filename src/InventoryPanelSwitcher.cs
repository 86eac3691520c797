using UnityEngine;
/// <summary>
/// This allows you to switch out panels in panel manager.
/// </summary>
public class InventoryPanelSwitcher : MonoBehaviour, IUIButtonResponder 
{
	public UIPanelManager panelManager;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void OnUIButtonPressed(int buttonID)
	{
		//ButtonID is the same thing an panelManager.ControlIndex, 
		//so we can grab the current index from teh panelManager and use it.
		int currentIndex = -1;
		if(panelManager.CurrentPanel != null)
		{
			currentIndex = panelManager.CurrentPanel.index;
		}

		if(currentIndex != buttonID)
		{
			panelManager.Dismiss();
			panelManager.BringIn(buttonID);
		}
	}
}
