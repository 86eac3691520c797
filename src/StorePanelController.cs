/*
 * Switches the store's three panel managers and two tab sets when a category button is pressed.
 * Ids 0 to 2 select lab tabs, show panel 0 in the info and store button managers, and show the
 * zombie model. Ids 3 to 5 select unit tabs 0 to 2, show panel 1, and hide the zombie. In both
 * cases the purchase panel brings in the panel whose index equals the button id.
 */
using UnityEngine;
using System.Collections;

public class StorePanelController : MonoBehaviour, IUIButtonResponder
{
	public UIPanelManager purchasePanelManager;
	public UIPanelManager storeButtonManager;
	public UIPanelManager infoPanelManager;
	
	public SelectionBackground labSelectionScript;
	public SelectionBackground unitSelectionScript;
	
	public GameObject zombieObject;
	
	void Start()
	{
		
	}
	
	void Update()
	{
		
	}
	
	public void OnUIButtonPressed(int buttonID)
	{
		// Ids 3, 4 and 5 map to unit tabs 0, 1 and 2. An id of 6 or more still switches panels but
		// selects no tab.
		if(buttonID >= 3)
		{
			storeButtonManager.Dismiss();
			storeButtonManager.BringIn(1);
			infoPanelManager.Dismiss();
			infoPanelManager.BringIn(1);
			StartCoroutine(DisableZombie());
			
			if(buttonID == 3)
			{				
				Util_GameObject.FlurryEventWithPlayerLevel("store_fighting");
				
				unitSelectionScript.SwitchSelectionBackground(0);
				unitSelectionScript.ActivatePanelTabButton(0);
			}
			
			if(buttonID == 4)
			{
				Util_GameObject.FlurryEventWithPlayerLevel("store_vehicle");
				
				unitSelectionScript.SwitchSelectionBackground(1);
				unitSelectionScript.ActivatePanelTabButton(1);
			}
			
			if(buttonID == 5)
			{
				Util_GameObject.FlurryEventWithPlayerLevel("store_mpattack");
				
				unitSelectionScript.SwitchSelectionBackground(2);
				unitSelectionScript.ActivatePanelTabButton(2);
			}
		}
		else
		{
			Util_GameObject.FlurryEventWithPlayerLevel("store_virus");
			
			infoPanelManager.Dismiss();
			infoPanelManager.BringIn(0);
			storeButtonManager.Dismiss();
			storeButtonManager.BringIn(0);
			
			StartCoroutine(EnableZombie());
			
			// buttonID is used directly as the lab tab index, so any id below 3 passes straight
			// through.
			labSelectionScript.SwitchSelectionBackground(buttonID);
			labSelectionScript.ActivatePanelTabButton(buttonID);
		}
		
		purchasePanelManager.Dismiss();
		purchasePanelManager.BringIn(buttonID);
	}
	
	public IEnumerator EnableZombie()
	{
		// The activation change waits one frame, so it happens after the panel switches made in
		// this frame.
		yield return 1;
		zombieObject.SetActiveRecursively(true);
	}
	
	public IEnumerator DisableZombie()
	{
		yield return 1;
		zombieObject.SetActiveRecursively(false);
	}
	
	public void MoreButtonPressed()
	{
		// Toggles between the two store halves. From store panel 0 it goes to unit tab 0 with
		// purchase panel 3, the same as pressing id 3 but without the analytics event. Otherwise
		// it goes back to lab tab 0 with purchase panel 0.
		if(storeButtonManager.CurrentPanel.index == 0)
		{
			StartCoroutine(DisableZombie());
			infoPanelManager.Dismiss();
			infoPanelManager.BringIn(1);
			purchasePanelManager.Dismiss();
			purchasePanelManager.BringIn(3);
			storeButtonManager.Dismiss();
			storeButtonManager.BringIn(1);
			unitSelectionScript.ActivatePanelTabButton(0);
			unitSelectionScript.SwitchSelectionBackground(0);
		}
		else
		{
			StartCoroutine(EnableZombie());
			infoPanelManager.Dismiss();
			infoPanelManager.BringIn(0);
			purchasePanelManager.Dismiss();
			purchasePanelManager.BringIn(0);
			storeButtonManager.Dismiss();
			storeButtonManager.BringIn(0);
			labSelectionScript.ActivatePanelTabButton(0);
			labSelectionScript.SwitchSelectionBackground(0);
		}
	}
	
	public void BackButtonPressed()
	{
		// Dismisses all three panels without bringing any in; the zombie object is left as it is.
		infoPanelManager.Dismiss();
		purchasePanelManager.Dismiss();
		storeButtonManager.Dismiss ();
	}
}
