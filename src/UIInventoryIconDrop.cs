/*
 * Keeps a fixed set of slots that hold dropped UI buttons, one for each m_unitSlots entry. Adding
 * reparents a button into the first empty slot. An optional button is enabled once any slot is
 * filled and disabled again when all slots are empty. Every time the component is enabled, the
 * held objects are destroyed and the slots emptied. Pressing the button gathers the Data objects
 * of the held items and hands them to Level_UnitSelection.
 */
using UnityEngine;

// Represents an area where dropped inventory items distribute themselves
public class UIInventoryIconDrop : MonoBehaviour, IUIButtonResponder 
{
	public UIButton m_disableButtonWhenNoUnits;
	public Transform[] m_unitSlots;
	public IUIObject[] m_droppedItems;
	public InventoryManager	m_inventoryManager;
	

	void Start() 
	{
		// Entry i here belongs to m_unitSlots[i]; the length is fixed at this point.
		m_droppedItems = new IUIObject[m_unitSlots.Length];
		if ( m_disableButtonWhenNoUnits != null )
			m_disableButtonWhenNoUnits.controlIsEnabled = false;
	}
	void OnDestroy()
	{
		m_droppedItems = null;
	}
	
	
	// Checking status
	public int GetNumPlacedUnits()
	{
		// The array is null before Start and after OnDestroy, and the count is then 0.
		if ( m_droppedItems == null )
			return 0;
		
		int total = 0;
		for (int i=0; i < m_unitSlots.Length; i++)
		{
			if ( m_droppedItems[i] != null )
				total++;
		}
		return total;
	}

	
	public void ClearIconList()
	{
		if ( m_droppedItems != null )
		{
			for (int i=0; i < m_droppedItems.Length; i++)
			{
				if ( m_droppedItems[i] != null ) 
				{
					Destroy(m_droppedItems[i].gameObject);
					m_droppedItems[i] = null;
				}
			}
		}
		if ( m_disableButtonWhenNoUnits != null )
			m_disableButtonWhenNoUnits.controlIsEnabled = false;
	}
	
	public bool IsFull()
	{
		for (int i=0; i < m_droppedItems.Length; i++)
		{
			if ( m_droppedItems[i] == null )
				return false;
		}
		return true;
	}


	void OnDisable()
	{
	}

	void OnEnable()
	{
		// Enabling always empties the slots, so placed items do not survive a disable and
		// re-enable.
		ClearIconList();
	}

	public bool RemoveOneItem(UIButton item)
	{
		Debug.Log ("UIInventoryIconDrop:RemoveOneItem");
		for (int i=0; i < m_droppedItems.Length; i++)
		{
			// Matches by reference; returns false when the button is not held in any slot.
			if ( m_droppedItems[i] == item )
			{
				Debug.Log ("found it");
				DestroyObject(item.gameObject);
				
				m_droppedItems[i] = null;
				
				if ( GetNumPlacedUnits() == 0 && m_disableButtonWhenNoUnits != null )
				{
					m_disableButtonWhenNoUnits.controlIsEnabled = false;
				}
				
				return true;
			}
		}
		return false;
	}


	public bool AddOneItem(UIButton item)
	{
		for (int i=0; i < m_droppedItems.Length; i++)
		{
			if ( m_droppedItems[i] == null )
			{
	
				
				m_droppedItems[i] = item;
				item.transform.parent = m_unitSlots[i];
				// Centers the button on its slot, with local z set to -10.
				item.transform.localPosition = new Vector3(0,0,-10);
				
				if ( GetNumPlacedUnits() > 0 && m_disableButtonWhenNoUnits != null )
				{
					m_disableButtonWhenNoUnits.controlIsEnabled = true;
				}
				
				return true;
			}
		}
		return false;
	}
	
	// Call AddOneItem for each given uibutton
	public void ManuallyPopulateWithObjects(UIButton[] uiobjects)
	{
		// Buttons beyond the number of free slots are not placed; AddOneItem returns false for
		// them and that result is ignored.
		for (int i=0; i < uiobjects.Length; i++)
			AddOneItem(uiobjects[i]);
	}
	
	public void OnUIButtonPressed (int buttonID)
	{
		// Once we are all good, spawn the selected humans
		ConfirmUnits();
	}
	
	public void ConfirmUnits()
	{
		// ----------------------------------------------------------------------------
		// Create a list of units
        GameObject[] selectedUnits = new GameObject[GetNumPlacedUnits()];
		int addCount = 0;
        for (int i = 0; i < m_droppedItems.Length; i++)
        {
            if (m_droppedItems[i] != null)
            {
                // Each held item must be an IEZDragDrop whose Data is a MonoBehaviour. The array
                // was sized to the placed count, so addCount ends equal to its length.
                selectedUnits[addCount++] = ((MonoBehaviour)((IEZDragDrop)m_droppedItems[i]).Data).gameObject;
            }
        }
		
		Level_UnitSelection.CreateInstance();
		Level_UnitSelection.Instance.SetUnits(selectedUnits);
	}
}
