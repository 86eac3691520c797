using MiniJSON;
using UnityEngine;

using PlayerInfo = MPPlayer_Local.PlayerInfo;

// Represents an invidual item in a scroll list, that has many states
// states include: normal, no inventory, locked, new
// This class provides logic for the State machine to interact with
public class InventoryScrollListItem : MonoBehaviour 
{
	public GameObject m_selectedOverlay;
	
	public GameObject m_lockedOverlay;
	
	public GameObject m_inInventoryOverlay;
	
	public GameObject m_notPurchasedOverlay;
	
	public enum ItemState { None, Normal, InInventory, Locked, NotPurchased };
	public ItemState m_itemState;
	
	public bool m_isSelected;
	
	public bool m_reallyEnabled = true;

    public void SetLockedText(string unavailableText)
    {
        Transform txtField = m_lockedOverlay.transform.FindChild("lockedText");
        if (txtField != null)
        {
            SpriteText txtSprite = txtField.GetComponent<SpriteText>();
            txtSprite.enabled = true;
            txtSprite.renderer.enabled = true;
            txtSprite.Text = unavailableText;
        }
    }
	
	public void RefreshStates()
	{
		UIListButton uiButton = gameObject.GetComponentInChildren<UIListButton>();
		
		// Big hack!  A state may refresh itself when it no longer is active.
		// 	It should really unsubscribe from events instead.  But I'm using SendMessageUpwards when
		//  down refreshing which doesn't work for children that are deactive
		if (! gameObject.active ) return;
		
		if ( ! m_reallyEnabled )
		{
			gameObject.SetActiveRecursively(false);
			m_selectedOverlay.SetActiveRecursively(false);
			m_lockedOverlay.SetActiveRecursively(false);	
			m_inInventoryOverlay.SetActiveRecursively(false);
			m_notPurchasedOverlay.SetActiveRecursively(false);
			
			return;
		}
		
		if ( m_itemState == ItemState.Normal )
		{
			if ( uiButton != null ) uiButton.controlIsEnabled = true;
			m_lockedOverlay.SetActiveRecursively(false);
			m_inInventoryOverlay.SetActiveRecursively(false);	
			m_notPurchasedOverlay.SetActiveRecursively(false);		
            SetLockedText(string.Empty);	
		}
		else if ( m_itemState == ItemState.Locked )
		{
			if ( uiButton != null ) uiButton.controlIsEnabled = true;
			m_lockedOverlay.SetActiveRecursively(true);
			m_inInventoryOverlay.SetActiveRecursively(false);	
			m_notPurchasedOverlay.SetActiveRecursively(false);		
		}
		else if ( m_itemState == ItemState.InInventory )
		{
			if ( uiButton != null ) uiButton.controlIsEnabled = false;
			m_lockedOverlay.SetActiveRecursively(false);
			m_inInventoryOverlay.SetActiveRecursively(true);	
			m_notPurchasedOverlay.SetActiveRecursively(false);	
            SetLockedText(string.Empty);	
		}
		else if ( m_itemState == ItemState.NotPurchased )
		{
			if ( uiButton != null ) uiButton.controlIsEnabled = true;
			m_lockedOverlay.SetActiveRecursively(false);
			m_inInventoryOverlay.SetActiveRecursively(false);	
			m_notPurchasedOverlay.SetActiveRecursively(true);
            SetLockedText(string.Empty);	
		}

		if ( m_isSelected )
		{
			m_selectedOverlay.SetActiveRecursively(true);
		}
		else
		{
			m_selectedOverlay.SetActiveRecursively(false);
		}
	}
}
