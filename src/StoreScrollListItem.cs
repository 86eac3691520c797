/*
 * Holds the display state of one store list entry and maps it onto overlay objects, so callers set
 * the public fields first and then call RefreshVisuals to apply them.
 */
using UnityEngine;

public class StoreScrollListItem : MonoBehaviour 
{
	public enum ItemState
	{
		None,
		Normal,
		Locked
	};

	public GameObject m_selectedOverlay;
	public GameObject m_lockedOverlay;
	public GameObject m_newItemOverlay;
	public GameObject m_purchasedOverlay;
	public GameObject m_currencyIcon;
	
	public ItemState 	m_itemState 	= ItemState.None;
	public bool 		m_newItem 		= false;
	public bool			m_bPurchased 	= false;
	public bool			m_selected 		= false;
	
	public void RefreshVisuals()
	{
		// The None state changes neither the locked overlay nor the currency icon, so both keep
		// whatever they showed before.
		if(m_itemState == ItemState.Normal)
		{
			m_lockedOverlay.SetActiveRecursively(false);
			m_currencyIcon.SetActiveRecursively(true);
		}
		else if(m_itemState == ItemState.Locked)
		{
			m_lockedOverlay.SetActiveRecursively(true);
			m_currencyIcon.SetActiveRecursively(false);
		}
		m_newItemOverlay.SetActiveRecursively(m_newItem);
		m_purchasedOverlay.SetActiveRecursively(m_bPurchased);
		m_selectedOverlay.SetActiveRecursively(m_selected);
	}
}
