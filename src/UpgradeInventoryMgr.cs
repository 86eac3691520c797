using UnityEngine;

/// <summary>
/// Manages the roster/infected list/upgrade units panel.
/// It extends and overrides from the base class for the parts it needs to.
/// </summary>
public class UpgradeInventoryMgr : InventoryManager 
{
	public override void OnUnitSelected( IUIObject o )
	{
		if(m_currentUnitButton != null)
		{
			SetListButtonSelected(m_currentUnitButton, false);
		}
		
		// set the current unit index for display
		m_currentUnitButton = (UIButton)o;
		SetListButtonSelected(m_currentUnitButton, true);
		
		HumanBase unit = GetHumanBaseFromButton(m_currentUnitButton);

		InfectedObjectCatalogue.UnitInfo unitLockedIndex= 
			SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(unit);

		if(unitLockedIndex.IsAvailable(false))
		{
			if(m_addButton != null)
			{
				m_addButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
			m_bCurrentIsAvailable = true;
		}
		else
		{
			if(m_addButton != null)
			{
				m_addButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
			m_bCurrentIsAvailable = false;
		}
		
		SingletonResource<UpgradePanelManager>.Instance.ChangeUnit(unit);
	}
}
