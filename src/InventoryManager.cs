/*
 * Drives the pre-mission inventory screen, where the player picks units and attacks from scroll
 * lists, buys or unlocks them, and places them into a fixed set of loadout slots. Each time the
 * panel is enabled, SetupPanel clears and rebuilds both lists from the object catalogue, restores
 * the saved loadout, fills the mission labels, builds the mission's threat list and shows at most
 * one unseen threat panel. The loadout is stored in the player's "extra" data under one key per
 * slot, and SaveLoadOut rewrites every slot after each add or remove. Two dictionaries map
 * catalogue objects to their current list buttons, so a selection can be restored after a purchase
 * forces a rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InventoryManager : UIUnitListManagerBase, IUIButtonResponder
{
    /// <summary>
    /// Chooses which family of saved slot keys is read and written; the enum member name becomes
    /// part of each key.
    /// </summary>
    public enum SaveSlot
    {
        Singleplayer = 0,
        Multiplayer = 1,
        Challenge = 2
    }

	/// <summary>
	/// Count of inventory slots; the save and load loops below take their bounds from
	/// m_inventoryIconDrop.m_unitSlots.Length, not from this constant.
	/// </summary>
	public const int INVENTORY_SLOTS = 6; // count from 0

	public SpriteText label_missionName;
	public SpriteText label_missionNumber;
	public SpriteText label_districtName;
	
	public string missionName;
	public int missionNumber;
	
	private const string slot_tag = "invSlot_";
	
	// in instance pages
	public UIInventoryIconDrop m_inventoryIconDrop;
	public GameObject m_iconDropItemPrefab;
	
	public InfectedThreatPanelManager m_infectedThreatPanelManager;
	
	public UISinglePlayerMap m_singlePlayerMap;
	public UISinglePlayerMission m_survivalModeMission;
	
	public UIScrollList m_threatIconScrollList;
	public GameObject   m_threatIconPrefab;
	
	public UIButton     m_addButton; // add button to the unit inventory
	
	public GameObject m_blankInfectedInfo;
	
	/// <summary>
	/// The highlighted unit button in the units list, or null when nothing is selected;
	/// OnUnitSelected and SelectFirstAvailableUnitButton keep its selected flag in step with this
	/// field.
	/// </summary>
	public UIButton m_currentUnitButton;
	public UIButton m_currentAttackButton; // null when units panel is visible
	/// <summary>
	/// Set only by OnUnitSelected from IsAvailable(false); RefreshAfterPurchasing reads it to
	/// decide whether a purchase changed the item enough to rebuild the lists.
	/// </summary>
	protected bool m_bCurrentIsAvailable = false;

	public AudioSource m_forwardSfx;
	public AudioSource m_backSfx;
	public AudioSource m_selectUnitSfx;
	public AudioSource m_removeUnitSfx;

	/// <summary>
	/// True while the units list is the active panel and false while the attacks list is; add, buy
	/// and selection handlers branch on it.
	/// </summary>
	public bool m_isDisplayingUnits = true;
	/// <summary>
	/// Both dictionaries map a catalogue object to the list button built for it; each is cleared
	/// and refilled by its Populate method, so the buttons they hold are valid only until the next
	/// rebuild.
	/// </summary>
	private Dictionary<HumanBase, UIButton> m_humanBaseToButtonDictionary = new Dictionary<HumanBase, UIButton>();
	private Dictionary<MPAttackDef, UIButton> m_attackDefToButtonDictionary = new Dictionary<MPAttackDef, UIButton>();
	
	public GameObject m_consumableNumPopup;
	public UIButton m_consumableBuyButton;
	public UIButton m_unlockNBuyButton;
	public UIButton m_upgradeButton;

	/// <summary>
	/// The {0} placeholder receives the item's unlockedAtLevel in SetListButtonLocked.
	/// </summary>
	public LocalizedString m_unavailableText = new LocalizedString("Unlock at Level {0}");
	
    public LocalizedString m_lockedText = new LocalizedString("Locked");

    public SaveSlot m_saveSlot = SaveSlot.Singleplayer;

	// list of Infected that is available in the mission
	// build once, one at a time as panel is displayed
	private List<InfectedBase> m_infectedThreatsInMission;
	
	// only show upgradable units/attacks
	public bool m_bUpgradableOnly = false;
	
	/// <summary>
	/// Drops inspector references and empties both lookup dictionaries once the base class has torn
	/// itself down.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		m_inventoryIconDrop = null;
		m_iconDropItemPrefab = null;
		
		m_infectedThreatPanelManager = null;
		
		m_singlePlayerMap = null;
		
		m_threatIconScrollList = null;
		m_threatIconPrefab = null;
	
		m_addButton = null;
		
		m_blankInfectedInfo = null;
	
		m_currentUnitButton = null;
		m_currentAttackButton = null;
		m_humanBaseToButtonDictionary.Clear();
		m_attackDefToButtonDictionary.Clear();
		
		m_forwardSfx = null;
		m_backSfx = null;
		m_selectUnitSfx = null;
		m_removeUnitSfx = null;
		
		m_consumableBuyButton = null;
		m_unlockNBuyButton = null;
		m_upgradeButton = null;
		
		m_infectedThreatsInMission = null;
	}
	
	/// <summary>
	/// Builds the per-slot save key; for example loadOutName "Singleplayer" and slotNumber 2 give
	/// "invSlot_2_Singleplayer".
	/// </summary>
	private static string GetSlotTag(string loadOutName, int slotNumber)
	{
		return slot_tag + slotNumber + "_" + loadOutName;
	}
	
	/// <summary>
	/// Switches to the attacks panel; does nothing when it is already current, so the selection is
	/// not reset twice.
	/// </summary>
	public void SetAttackPanelCurrent()
	{
		if (m_isDisplayingUnits == false)
		{
			return;
		}
		Debug.Log("SetAttackPanelCurrent");
		// The flag has to flip before the calls below, because both read m_isDisplayingUnits to
		// decide what to disable and enable.
		m_isDisplayingUnits = false;
		
		SelectFirstAvailableAttackButton();
		OnRepositionAttackItems();
		
		UpdateUnitInfoPanelVisibility();
	}
	
	public void SetUnitPanelCurrent()
	{
		if (m_isDisplayingUnits == true)
		{
			return;
		}
		Debug.Log("SetUnitPanelCurrent");
		m_isDisplayingUnits = true;
		
		SelectFirstAvailableUnitButton();
		OnRepositionUnitItems();
		
		UpdateUnitInfoPanelVisibility();
	}
	
	/// <summary>
	/// Hooked to the units list's reposition callback in Start, so every item placed by the list
	/// gets its m_reallyEnabled flag set to whether the units panel is the one showing.
	/// </summary>
	public void OnRepositionUnitItems()
	{
		for (int i = 0; i < m_unitsList.Count; ++i)
		{
			IUIListObject item = m_unitsList.GetItem(i);
			if (item.Data != null && item is UIListItemContainer)
			{
				InventoryScrollListItem scrollListItem = (((IUIObject)item).gameObject.GetComponentInChildren<InventoryScrollListItem>());
				if (scrollListItem != null)
				{
					scrollListItem.m_reallyEnabled = m_isDisplayingUnits;
					scrollListItem.RefreshStates();
				}
			}
		}
	}
	
	/// <summary>
	/// Mirror of OnRepositionUnitItems for the attacks list; these items are enabled only while the
	/// units panel is not showing.
	/// </summary>
	public void OnRepositionAttackItems()
	{
		if (m_attacksList != null)
		{
			for (int i = 0; i < m_attacksList.Count; ++i)
			{
				IUIListObject item = m_attacksList.GetItem(i);
				if (item.Data != null && item is UIListItemContainer)
				{
					InventoryScrollListItem scrollListItem = (((IUIObject)item).gameObject.GetComponentInChildren<InventoryScrollListItem>());
					if (scrollListItem != null)
					{
						scrollListItem.m_reallyEnabled = !m_isDisplayingUnits;
						scrollListItem.RefreshStates();
					}
				}
			}
		}
	}
	
    /// <summary>
    /// Wires button and list callbacks once; the buy, unlock-and-buy and upgrade buttons start
    /// hidden and are later shown by ToggleConsumableBuyButton.
    /// </summary>
    public override void Start()
	{
		base.Start ();
		
		if (m_addButton != null)
		{
    		// The add button stays disabled until a selection that is available re-enables it in
    		// OnUnitSelected or OnAttackSelected.
    		m_addButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			m_addButton.SetValueChangedDelegate(OnAddUnitToInventoryButtonPressed);	
		}
		
		if (m_infectedThreatPanelManager != null)
		{
			m_infectedThreatPanelManager.m_onDismissPanelDelegate = OnThreatPanelDismissed;
		}
		
		m_unitsList.m_onRepositionItems = OnRepositionUnitItems;
		if (m_attacksList != null)
		{
			m_attacksList.m_onRepositionItems = OnRepositionAttackItems;
		}
		
		if (m_consumableBuyButton != null)
		{
			m_consumableBuyButton.SetValueChangedDelegate(OnConsumableBuyButtonPressed);
			m_consumableBuyButton.gameObject.SetActiveRecursively(false);
			
			// Configured only inside the m_consumableBuyButton check, so these two buttons are
			// expected to be set whenever that one is.
			m_unlockNBuyButton.SetValueChangedDelegate(OnUnlockNBuyButtonPressed);
			m_unlockNBuyButton.gameObject.SetActiveRecursively(false);
			
			m_upgradeButton.gameObject.SetActiveRecursively(false);
		}
	}
   
	/// <summary>
	/// Matches against the GameObject name of the object each list button carries, which is the
	/// same string SaveLoadOut stores; the units list is searched first, so a unit wins over an
	/// attack of the same name.
	/// </summary>
	public IUIListObject FindUnitInListByName(string unitName)
	{				
		for (int i =0; i < m_unitsList.Count; ++i)
		{
			IUIListObject item = m_unitsList.GetItem(i);
			if (item != null && item.Data != null)
			{
				// Each list item's Data is the list button, and that button's Data is the
				// catalogue object.
				UIButton button = (UIButton)item.Data;
				HumanBase humanBase = ((HumanBase)button.Data);
				if (humanBase.name == unitName)
				{
					return item;
				}
			}
		}
		
		// also look in attack list
		if (m_attacksList != null)
		{
	        for (int i =0; i < m_attacksList.Count; ++i)
		    {
			    IUIListObject item = m_attacksList.GetItem(i);
			    if (item != null && item.Data != null)
			    {
				    UIButton button = (UIButton)item.Data;
				    MPAttackDef attackDef = ((MPAttackDef)button.Data);
				    if (attackDef.name == unitName)
				    {
					    return item;
				    }
			    }
		    }
		}
		
		// give up
		return null;
	}
	
	/// <summary>
	/// Reads saved slots in order from index 0 and stops at the first index with no key, so a gap
	/// ends the read; empty slots and names without a catalogue prefab are skipped and later slots
	/// are still read.
	/// </summary>
	public static List<GameObject> GetLastInventory(SaveSlot slotType)
	{
		var slot = slotType.ToString();
		var units = new List<GameObject>();
		for (int i = 0;; ++i)
		{			
			var key = GetSlotTag(slot, i);
			
			if (PlayerUser.Instance.PlayerData["extra"].ContainsKey(key))
			{
				var name = PlayerUser.Instance.PlayerData["extra"][key].AsString();
				if (name != String.Empty)
				{
					var unitPrefab = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(name);
					if (unitPrefab == null)
					{
						continue;
					}
					// A prefab is accepted only if it carries a HumanBase or, failing that, an
					// MPAttackDef.
					IPurchasable unitHuman = unitPrefab.GetComponent<HumanBase>();
					if (unitHuman == null)
					{
						unitHuman = unitPrefab.GetComponent<MPAttackDef>();
					}
					if (unitHuman != null)
					{
						units.Add(unitPrefab);	
					}
				}
			}
			else
			{
				break;
			}
		}
		return units;
	}
	
	/// <summary>
	/// Pushes the saved loadout into the Level_UnitSelection singleton, creating it if needed; an
	/// empty saved loadout leaves whatever units the singleton already holds.
	/// </summary>
	public static void SetUnitSelectionFromSaved(SaveSlot slotType)
	{
		// same as UIButtonLevelLoadWithInventory::LoadInventory()
		var units = GetLastInventory(slotType);

		// convert to an array
		var levelunits = units.ToArray();

		// Set this in a singleton so we can access it post the load... bleh!
		if (Level_UnitSelection.Instance == null)
			Level_UnitSelection.CreateInstance();

		// Force the units to be overwritten with the stored data.
		// If we don't have any units, then we want to default to our classic loadout - this is especially true of the multiplayer case.
		if (units.Count > 0)
			Level_UnitSelection.Instance.SetUnits(levelunits);	
	}
	
	/// <summary>
	/// Restores the saved loadout into the icon drop: it reads each slot key, gathers the matching
	/// list buttons, then adds them and saves again. The lists must already be populated, because
	/// FindUnitInListByName searches them.
	/// </summary>
	public void LoadLoadout()
	{
		string saveStr = m_saveSlot.ToString();
		Debug.Log("LoadLoadout " + saveStr);
		
		if (m_inventoryIconDrop == null)
		{
			return;
		}

		// Buttons are collected first and added afterwards, so every slot key is read before any
		// add changes the drop.
		List<UIButton> itemButtonsToAdd = new List<UIButton>();
		List<string> itemsAdded = new List<string>();


		// The inventory icon drop could have loaded a set of items if we previously went back to the level from creative mode
		m_inventoryIconDrop.ClearIconList();
		
		int totalSlots = m_inventoryIconDrop.m_unitSlots.Length;
		for (int i = 0; i < totalSlots; ++i)
		{
			var key = GetSlotTag(saveStr, i);

			var val = PlayerUser.Instance.PlayerData["extra"][key].AsString();
			if (val != String.Empty)
			{
				// prevent duplicates, which could result from an upgraded item being inserted because
				// the player no longer has that upgrade
				if (itemsAdded.Contains(val))
				{
					Debug.Log("found a dupe in the saved loadout (" + val + ")");
				}
				else
				{
					itemsAdded.Add(val);
					Debug.Log("\t" + val);
					IUIListObject x = FindUnitInListByName(val);
					if (x != null)
					{
						UIListButton lb = x.Data as UIListButton;
						itemButtonsToAdd.Add(lb);
					}
					else
					{
						Debug.Log("could not find " + val);
					}
				}
			}
		}
		
		foreach (UIListButton but in itemButtonsToAdd)
		{
			AddUnitItemToInventory(but);
		}
		
		// Rewriting the slots from what was actually added drops duplicates, names missing from
		// the lists, and items AddUnitItemToInventory refused as unavailable from the saved data.
		SaveLoadOut();
	}
	
	/// <summary>
	/// Writes one key per slot of the icon drop: the name of the object in that slot, or an empty
	/// string for an empty slot, so stale names from earlier saves are overwritten.
	/// </summary>
	public void SaveLoadOut()
	{
		string saveStr = m_saveSlot.ToString();
		Debug.Log("SaveLoadOut " + saveStr);
		
		if (m_inventoryIconDrop == null)
		{
			return;
		}
		
        int totalSlots = m_inventoryIconDrop.m_unitSlots.Length;
		for (int i = 0; i < totalSlots; ++i)
		{
			var key = GetSlotTag(saveStr, i);
			
			// m_droppedItems is indexed with the same slot numbers as m_unitSlots, so slot i of
			// the drop maps to key i.
			if (m_inventoryIconDrop.m_droppedItems[i] != null && m_inventoryIconDrop.m_droppedItems[i].Data != null)
			{
				GameObject attackPrefab = ((UnityEngine.MonoBehaviour)m_inventoryIconDrop.m_droppedItems[i].Data).gameObject;
                string name = attackPrefab.name;
				Debug.Log("\t" + name);
				PlayerUser.Instance.PlayerData["extra"][key].SetValue( name );
			}
			else
			{
				PlayerUser.Instance.PlayerData["extra"][key].SetValue( String.Empty );
			}
		}
	}
	
	/// <summary>
	/// Writes one unit name directly into a chosen slot key without touching the icon drop; the
	/// slot index is not checked against any slot count.
	/// </summary>
	public static void OverrideSaveSlot(InventoryManager.SaveSlot invType, int slot, HumanBase unit)
	{
		var saveType = invType.ToString();
		var key = GetSlotTag(saveType, slot);
		PlayerUser.Instance.PlayerData["extra"][key].SetValue( unit.name );			
	}
	
	/// <summary>
	/// Only buttons whose control is enabled can be picked by the select-first helpers.
	/// </summary>
	private bool IsListButtonSelectable(UIButton listButton)
	{
		return (listButton.controlIsEnabled);
	}
	
	/// <summary>
	/// The visual state lives on the InventoryScrollListItem on the button's parent; each setter
	/// below changes one field and calls RefreshStates so the change shows.
	/// </summary>
	private void SetListButtonNormal(UIButton listButton)
	{
		InventoryScrollListItem b = listButton.transform.parent.GetComponent<InventoryScrollListItem>();
		b.m_itemState = InventoryScrollListItem.ItemState.Normal;
		b.RefreshStates();
	}
	
	/// <summary>
	/// Picks the text shown on a locked item: items unlocked by a mission or goal show the plain
	/// locked text, others show the level; for unlockedAtLevel 5 the message reads "Unlock at Level
	/// 5".
	/// </summary>
	private void SetListButtonLocked(UIButton listButton, InfectedObjectCatalogue.ObjectInfoBase info)
	{
		InventoryScrollListItem b = listButton.transform.parent.GetComponent<InventoryScrollListItem>();
		b.m_itemState = InventoryScrollListItem.ItemState.Locked;
		b.RefreshStates();
		
		string message;
		if (info.unlockedByMission.Length > 0 || info.unlockedByGoal.Length > 0)
		{
			message = (string)m_lockedText;	
		}
		else
		{
			message = string.Format((string)m_unavailableText, info.unlockedAtLevel);
		}
		b.SetLockedText(message);
	}
	
	private void SetListButtonInInventory(UIButton listButton)
	{
		InventoryScrollListItem b = listButton.transform.parent.GetComponent<InventoryScrollListItem>();
		b.m_itemState = InventoryScrollListItem.ItemState.InInventory;
		b.RefreshStates();
	}
	
	private void SetListButtonNotPurchased(UIButton listButton)
	{
		InventoryScrollListItem b = listButton.transform.parent.GetComponent<InventoryScrollListItem>();
		b.m_itemState = InventoryScrollListItem.ItemState.NotPurchased;
		b.RefreshStates();
	}
	
	protected void SetListButtonSelected(UIButton listButton, bool isSelected)
	{
		InventoryScrollListItem b = listButton.transform.parent.GetComponent<InventoryScrollListItem>();
		b.m_isSelected = isSelected;
		b.RefreshStates();
	}
	
	/// <summary>
	/// Uses the dictionary indexer, so the object must have a button from the latest populate or a
	/// KeyNotFoundException is thrown.
	/// </summary>
	private UIButton GetButtonFromHumanBase(HumanBase humanBase)
	{
		return m_humanBaseToButtonDictionary[humanBase];
	}
	
	private UIButton GetButtonFromAttackDef(MPAttackDef attackDef)
	{
		return m_attackDefToButtonDictionary[attackDef];
	}
	
	private MPAttackDef GetAttackDefFromButton(UIButton button)
	{
		return button.Data as MPAttackDef;
	}
	
	protected HumanBase GetHumanBaseFromButton(UIButton button)
	{
		return button.Data as HumanBase;
	}
	
	/// <summary>
	/// Updates the list after a purchase. With keepCurrentSelected it remembers the selected
	/// object, updates that button's state and plays the consumable count effect; the lists are
	/// rebuilt when alwaysRefesh is set or when the kept item was not available before. The
	/// remembered object, not the old button, is used to reselect, because a rebuild creates new
	/// buttons.
	/// </summary>
	private void RefreshAfterPurchasing(bool keepCurrentSelected, bool alwaysRefesh)
	{
		Debug.Log ("RefreshAfterPurchasing");
		HumanBase humanBase = null;
		MPAttackDef attackDef = null;
		UIButton lastButton = null;
		if (keepCurrentSelected)
		{
			// store humanBase
			InfectedObjectCatalogue.ObjectInfoBase info = null;
			if (m_isDisplayingUnits && m_currentUnitButton)
			{
				humanBase = GetHumanBaseFromButton(m_currentUnitButton);
				lastButton = m_currentUnitButton;
				info = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(humanBase);
			}
			else if (m_isDisplayingUnits == false && m_currentAttackButton)
			{
				attackDef = GetAttackDefFromButton(m_currentAttackButton);
				lastButton = m_currentAttackButton;
				info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(attackDef);
			}
			
			if (info != null)
			{
				if (info.IsConsumable)
				{
					StartCoroutine(ConsumableNumEffect(lastButton.gameObject, info));
				}
				// An unlocked non-consumable that IsAvailable(true) still rejects shows as not
				// purchased; any other unlocked item shows as normal.
				if (info.IsUnlocked() && !info.IsSpecialPurchaseHack)
				{
					if (info.IsConsumable == false && info.IsAvailable(true) == false)
					{
						SetListButtonNotPurchased(lastButton);
					}
					else
					{
						SetListButtonNormal(lastButton);
					}
				}	
				else if (info.IsUnlocked() == false && !info.IsSpecialPurchaseHack)
				{
					SetListButtonSelected(lastButton, false);
					SetListButtonLocked(lastButton, info);
				}
			}
		}
		// if not a consumable, then the available count does not decrease, so who cares :0
		
		// now refeshall the lists
		if (alwaysRefesh || (keepCurrentSelected && !m_bCurrentIsAvailable))
		{
			ClearList();
		
			PopulateUnitsList();
			PopulateAttacksList();
			LoadLoadout();
		}
		
		// reselect the human object we previously selected
		// or select the first available
		if (m_isDisplayingUnits)
		{
			if (humanBase == null)
			{
				SelectFirstAvailableUnitButton();
			}
			else
			{
				// The object is looked up again so the selection lands on its newly created
				// button.
				OnUnitSelected(GetButtonFromHumanBase(humanBase));
			}
		}
		else
		{
			if (attackDef == null)
			{
				SelectFirstAvailableAttackButton();
			}
			else
			{
				OnAttackSelected(GetButtonFromAttackDef(attackDef));
			}
		}
	}
	
	/// <summary>
	/// Shows a floating "+N" over the selected item, e.g. "+3" for a consumableCount of 3, after a
	/// 0.3 s delay. Touch scrolling on the units list is off for 0.5 s while the text moves, and
	/// the text is destroyed about 0.75 s later.
	/// </summary>
	private IEnumerator ConsumableNumEffect(GameObject currentButton, InfectedObjectCatalogue.ObjectInfoBase unitInfo)
	{
		yield return new WaitForSeconds (0.3f);
		
		if (currentButton != null)
		{
			m_unitsList.touchScroll = false;
			GameObject num = Instantiate(m_consumableNumPopup, Vector3.zero, Quaternion.identity) as GameObject;
			Hashtable ht = new Hashtable();
			ht.Add("time", 0.5f);
			// The tween target is the button's position plus the same offset the text starts from
			// at the unit icon, so the text travels from the info panel icon to the list button.
			ht.Add("position", currentButton.transform.position + new Vector3(10, -2, -30));
			ht.Add("easetype", iTween.EaseType.easeOutCubic);
			num.transform.parent = currentButton.transform;
			
			GameObject unitIcon = m_unitInfoController.transform.Find("unit_frame").transform.Find("unit_icon").gameObject;
			num.transform.position = unitIcon.transform.position + new Vector3(10, -2, -30);
			SpriteText consumableText = num.GetComponent<SpriteText>();
			consumableText.Text = "+" + unitInfo.consumableCount;
			FadeText.Do(consumableText, EZAnimation.ANIM_MODE.From, Color.clear, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), 0.75f, 0.75f, null, null);
			iTween.MoveTo(num, ht);
			yield return new WaitForSeconds (0.5f);
			m_unitsList.touchScroll = true;
			yield return new WaitForSeconds(0.75f);
			Destroy(num);
		}
	}
	
	/// <summary>
	/// Fills the units list in two passes: unlocked entries first, then locked ones, so locked
	/// items sit at the end. Masked and special-purchase entries are left out of both passes, and
	/// with m_bUpgradableOnly only units with an upgrade available are added.
	/// </summary>
	private void PopulateUnitsList()
	{
		Debug.Log ("PopulateUnitsList");
		m_humanBaseToButtonDictionary.Clear();

		int count = SingletonResource<InfectedObjectCatalogue>.Instance.m_units.Length;
		Debug.Log("count = " + count);
		for (int i =0; i < count; ++i)
		{
			var info = SingletonResource<InfectedObjectCatalogue>.Instance.m_units[i];
			if (info.IsUnlocked())
			{
			    if (info.IsMasked() == false && info.IsSpecialPurchaseHack == false)
			    {
				    if (m_bUpgradableOnly == false || info.unit.IsUpgradeAvailable())
				    {
				      Debug.Log("is available: " + info.GetObjectName ());
				      UIButton listButton = AddUnit(info.unit);
				      // Registered right after creation so GetButtonFromHumanBase can find the new
				      // button.
				      m_humanBaseToButtonDictionary[info.unit] = listButton;
    				  listButton.SetValueChangedDelegate(OnUnitSelected_FromButton);
				      SetListButtonSelected(listButton, false);
				      if (info.IsConsumable == false && info.IsAvailable(true) == false)
				      {
					     SetListButtonNotPurchased(listButton);
				      }
				      else
				      {
				         SetListButtonNormal(listButton);
				      }
				   }
			   }
			}
		}
		
		// also display available units
		for (int i =0; i < count; ++i)
		{
			var info = SingletonResource<InfectedObjectCatalogue>.Instance.m_units[i];
			
			if (info.IsUnlocked() == false && info.IsMasked() == false && info.IsSpecialPurchaseHack == false) 
			{
			  if (m_bUpgradableOnly == false || info.unit.IsUpgradeAvailable())
			  {
	  		     Debug.Log("is not available: " + info.GetObjectName ());
	  		     UIButton listButton = AddUnit(info.unit);
				 m_humanBaseToButtonDictionary[info.unit] = listButton;
    			 listButton.SetValueChangedDelegate(OnUnitSelected_FromButton);
	  		     SetListButtonSelected(listButton, false);
	  		     SetListButtonLocked(listButton, info);
			   }
			}
		}
		
		// Repositioning triggers m_onRepositionItems, which sets each item's m_reallyEnabled flag.
		m_unitsList.RepositionItems();
	}
	
	/// <summary>
	/// Same two-pass order as the units list (unlocked first, then locked), but attacks are
	/// filtered only on the special-purchase flag: no masking or upgradable-only check.
	/// </summary>
	private void PopulateAttacksList()
	{
		m_attackDefToButtonDictionary.Clear();
		
		int attacksCount = SingletonResource<InfectedObjectCatalogue>.Instance.m_mpAttacks.Length;
		for (int i =0; i < attacksCount; ++i)
		{
			var info = SingletonResource<InfectedObjectCatalogue>.Instance.m_mpAttacks[i];
			if (info.IsUnlocked())
			{
			    if (info.IsSpecialPurchaseHack == false)
			    {
				    UIButton listButton = AddAttack(info.attack);
				    m_attackDefToButtonDictionary[info.attack] = listButton;
    				listButton.SetValueChangedDelegate(OnAttackSelected_FromButton);
				    SetListButtonSelected(listButton, false);
				    if (info.IsConsumable == false && info.IsAvailable(true) == false)
				    {
					    SetListButtonNotPurchased(listButton);
				    }
				    else
				    {
					    SetListButtonNormal(listButton);
				    }
				  }
			  }
			}
			
		for (int i =0; i < attacksCount; ++i)
		{
			var info = SingletonResource<InfectedObjectCatalogue>.Instance.m_mpAttacks[i];
			if (info.IsUnlocked() == false)
			{
				if (info.IsSpecialPurchaseHack == false)
				{
				   UIButton listButton = AddAttack(info.attack);
				   m_attackDefToButtonDictionary[info.attack] = listButton;
    			   listButton.SetValueChangedDelegate(OnAttackSelected_FromButton);
				   SetListButtonSelected(listButton, false);
				   SetListButtonLocked(listButton, info);					
				}
			}
		}
	}
	
	/// <summary>
	/// With a purchase the lists are fully rebuilt and the first available unit or attack is
	/// selected, since no selection is kept.
	/// </summary>
	private void OnThreatPanelDismissed(bool itemWasPurchased)
	{
		Debug.Log("OnThreatPanelDismissed " + itemWasPurchased);
		
		if (itemWasPurchased)
		{
			RefreshAfterPurchasing(false, true);
		}

		// hack
		if (m_backSfx != null)
		{
			m_backSfx.Play();
		}
	}
	
	/// <summary>
	/// The seen flag is stored as "_threat_" plus the infected name; the name "Zombie" always
	/// counts as seen, so its panel is never shown automatically.
	/// </summary>
	bool HasDisplayedThreatPanelForInfected(InfectedBase infectedBase)
	{
		// skip Zombies
		if (infectedBase.name == "Zombie")
		{
			return true;
		}
		
		string statname = "_threat_" + infectedBase.name;
		return PlayerUser.Instance.PlayerData["extra"][statname].AsBool();
	}
	
	void SetHasDisplayedThreatPanelForInfected(InfectedBase infectedBase)
	{
		string statname = "_threat_" + infectedBase.name;
		PlayerUser.Instance.PlayerData["extra"][statname].SetValue( 1 );
	}
	
	/// <summary>
	/// An infected without a recommended defense returns before the panel opens and before its seen
	/// flag is set.
	/// </summary>
	void DisplayThreatPanelForInfected(InfectedBase infectedBase)
	{
		if (infectedBase.m_recommendedDefense == null)
		{
			Debug.Log ("recommended defense for Infected " + (string)infectedBase.m_unitName +" not set!!");
			return;
		}

		Debug.Log ("displaying threat panel for " + (string)infectedBase.m_unitName);
		Debug.Log ("recommended defense unit is  " + infectedBase.m_recommendedDefense.UnitName);
		
		m_infectedThreatPanelManager.SetInfected(infectedBase);
		m_infectedThreatPanelManager.BringIn();
		
		// Marking it seen here is what stops DisplayThreatPanelIfNecessary from showing it again
		// on the next setup.
		SetHasDisplayedThreatPanelForInfected(infectedBase);
		
		// hack
		if (m_forwardSfx != null)
		{
			m_forwardSfx.Play();
		}
	}
	
	/// <summary>
	/// Rebuilds the infected list for the current mission. Survival mode is detected when the map's
	/// override mission is the survival mission; otherwise a current single-player mission is
	/// required, or the list stays empty.
	/// </summary>
	private void BuildListOfInfectedThreats()
	{
		m_infectedThreatsInMission = new List<InfectedBase>();
		
		bool survivalMode = false;
		if (m_singlePlayerMap != null && m_singlePlayerMap.m_overrideMission == m_survivalModeMission)
		{
			survivalMode = true;
		}
		
		UISinglePlayerMission sinPlayMission = UISinglePlayerMission.GetCurrentMission();
		if (sinPlayMission == null && survivalMode == false)
		{
	        Debug.Log("not single player mission");
			return;
		}
		
		string[] infectedNames = null;
		if (SingletonResource<GameConfig>.Instance != null && survivalMode == false)
		{
		    string levelName = sinPlayMission.m_levelName;
		    // The suffix is stripped so the name matches the config's mission keys; for example
		    // "city1_gameplay" becomes "city1".
		    levelName = levelName.Replace("_gameplay", string.Empty);
		    Debug.Log("levelName = " + levelName);
		    // The second argument tells the config whether this is a replay, i.e. the playthrough
		    // number is above 0.
		    infectedNames = SingletonResource<GameConfig>.Instance.GetNewZombieTypesForMission( levelName, UISinglePlayerMission.GetPlaythroughNum() > 0 );
		}
		else if (survivalMode)
		{
			// Survival mode uses this fixed list of seven prefab names in place of the config
			// lookup.
			infectedNames = new string[7];
			infectedNames[0] = "Zombie";
			infectedNames[1] = "Spewer";
			infectedNames[2] = "Giant";
			infectedNames[3] = "PitBull";
			infectedNames[4] = "General";
			infectedNames[5] = "Tiger";
			infectedNames[6] = "Elephant";
		}
		else
		{
			// Used when GameConfig is missing outside survival mode.
			infectedNames = new string[1];
			infectedNames[0] = "PitBull";
		}
		// Names that have no prefab, or whose prefab lacks InfectedBase, are logged and skipped,
		// so the list can be shorter than the names.
		foreach (var i in infectedNames)
		{
			Debug.Log("infectedPrefabName " + i);
	        var type = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(i);
	        if (type == null)
	        {
		        Debug.Log("couldn't find infected prefab for " + i );
	        }
	        else
	        {
	            InfectedBase threat = type.GetComponent<InfectedBase>();
	            if (threat == null)
	            {
		            Debug.Log("infectedBase is null");
	            }
	            else
	            {
		            m_infectedThreatsInMission.Add(threat);
	            }
	        }
		}
		
	}

	/// <summary>
	/// Shows at most one panel per call: it stops at the first infected not yet seen, even when
	/// that infected has no recommended defense and no panel actually opens.
	/// </summary>
	private void DisplayThreatPanelIfNecessary()
	{		
		foreach (InfectedBase it in m_infectedThreatsInMission)
		{
			if (HasDisplayedThreatPanelForInfected(it) == false)
			{
				DisplayThreatPanelForInfected(it);
				break;
			}
		}
	}
	
	private IEnumerator RepositionThreatIconsLater()
	{
		yield return new WaitForEndOfFrame();
	}
	
	/// <summary>
	/// Clears the threat icons first, so a missing prefab still leaves an empty list rather than
	/// stale icons.
	/// </summary>
	private void PopulateThreatIconsList()
	{
		if (m_threatIconScrollList == null)
		{
			Debug.Log("threatIconScrollList is null");
			return;
		}

		m_threatIconScrollList.ClearList(true);

		if (m_threatIconPrefab == null)
		{
			Debug.Log("m_threatIconPrefab is null");
			return;
		}
		
		StartCoroutine(BullShit());
	}

	// without the yeild this does not layout properly
	private IEnumerator BullShit()
	{
		// Adds one icon per frame; m_buttonId is set to the icon's index in
		// m_infectedThreatsInMission, which OnThreatButtonPressed uses to find the infected.
		for (int i = 0; i < m_infectedThreatsInMission.Count; ++i)
		{
			GameObject threatIconGO = (GameObject)Instantiate(m_threatIconPrefab);

			// add to our list
			UIButton button = threatIconGO.GetComponentInChildren<UIButton>();
			button.SetValueChangedDelegate(OnThreatButtonPressed);
			button.m_buttonId = i;
			
			SimpleSprite sprite = threatIconGO.GetComponentInChildren<SimpleSprite>();
			sprite.renderer.material.mainTexture = m_infectedThreatsInMission[i].m_threatIconTexture;
			
			m_threatIconScrollList.AddItem(threatIconGO);

            yield return 1; // one frame
		}	
		
		StartCoroutine(RepositionThreatIconsLater());
	}
	
	/// <summary>
	/// Every enable runs a full rebuild of the panel, matching the teardown in OnDisable.
	/// </summary>
	public void OnEnable()
	{
		StartCoroutine(SetupPanel());
	}
	
	public void OnDisable()
	{
		// don't dismantle if game is shutting down
		if (Application.isLoadingLevel == false)
		{
		    m_unitsList.ClearList(true);
		    if (m_attacksList != null)
		    {
			    m_attacksList.ClearList(true);
		    }
		    if (m_singlePlayerMap != null)
		    {
		    	m_singlePlayerMap.m_overrideMission = null;
		    }
		}
	}
	
	/// <summary>
	/// Waits half a second, then rebuilds the whole screen in a fixed order: clear the drop and
	/// lists, populate units and attacks, restore the loadout, set labels, build threats, and
	/// select the first unit.
	/// </summary>
	private IEnumerator SetupPanel()
	{
		yield return new WaitForSeconds(0.5f);

        if (m_saveSlot == SaveSlot.Multiplayer)
        {
            EnableBlankInfectedInfo();
        }
        else
        {
            DisableBlankInfectedInfo();
        }
			
		// Clear out anything that's stored in the inventory drop
		if (m_inventoryIconDrop != null)
		{
			m_inventoryIconDrop.ClearIconList();
		}
		
		// this should be destroying the entire list
		ClearList();
		
		// Positioning is held off while items are added and then done once with PositionNewItems.
		m_unitsList.positionItemsImmediately = false;
		PopulateUnitsList();
		m_unitsList.positionItemsImmediately = true;
		m_unitsList.PositionNewItems();
		
		if (m_attacksList != null)
		{
			m_attacksList.positionItemsImmediately = false;
		    PopulateAttacksList();
		    m_attacksList.positionItemsImmediately = true;
			m_attacksList.PositionNewItems();
		}
		
		LoadLoadout();
		
		DistrictInfo currentDistrict = DistrictInfo.GetCurrentDistrict();
		UISinglePlayerMission currentMission = UISinglePlayerMission.GetCurrentMission();
		if (label_missionName != null)
		{
			if (currentMission != null)
			{
         	   label_missionName.Text = currentMission.m_missionName;
			   if (m_saveSlot == SaveSlot.Multiplayer)
			   {
				   label_missionNumber.Text = "Multiplayer Match";
			   }
			   else
			   {
         	       // For example mission number 3 gives "M3:".
         	       label_missionNumber.Text = "M"+currentMission.m_missionNumber + ":";
			   }
			}
			else
			{
				label_districtName.Text = "Survival mode";
				label_missionName.Text = "Endless waves...";
				label_missionNumber.Text = string.Empty;
			}
		}
		if (currentDistrict != null && label_districtName != null)
		{
			label_districtName.Text = currentDistrict.m_districtName;
		}
		
		// Runs after the district label is set, so survival mode text replaces the district name.
		if (m_singlePlayerMap != null && m_singlePlayerMap.m_overrideMission == m_survivalModeMission)
		{
			label_districtName.Text = "Survival mode";
			label_missionName.Text = "Endless waves...";
			label_missionNumber.Text = string.Empty;
		}
		
		BuildListOfInfectedThreats();
		PopulateThreatIconsList();
		
		DisplayThreatPanelIfNecessary();
		
		SelectFirstAvailableUnitButton();
	}
	
	public void OnUIButtonPressed (int buttonId)
	{
		// This gets called when you press a unit icon drop.
	}

	/// <summary>
	/// Clicking the already selected unit does nothing, so the select sound plays only on a real
	/// change.
	/// </summary>
	public void OnUnitSelected_FromButton(IUIObject o)
	{
		if (m_currentUnitButton == o)
		{
			return;
		}
		OnUnitSelected(o);
		if (m_selectUnitSfx != null)
		{
			m_selectUnitSfx.Play();
		}
	}
	
	/// <summary>
	/// Passes keepCurrentSelected true and alwaysRefesh false, so the lists are rebuilt only if the
	/// item was not available before the purchase.
	/// </summary>
	public void OnBuyConsumableConfirmed()
	{
		// must keep the current selection, since it is the thign we are actually adding to the inventory
		RefreshAfterPurchasing(true, false);
	}
	
	BuyConfirmManager GetBuyConfirmManager()
	{
		return UIZollarManager.Instance.m_buyConfirmManager;
	}
	
	void OnUnlockNBuyButtonPressed(IUIObject o)
	{
		OnConsumableBuyButtonPressed(o);
	}
	
	/// <summary>
	/// Shared by both buy buttons and by the selection handlers. A null sender, as passed from
	/// OnUnitSelected and OnAttackSelected, calls BringIn on the buy confirm manager; a real button
	/// calls BuyImmediate. In either case OnBuyConsumableConfirmed is registered to refresh
	/// afterwards.
	/// </summary>
	void OnConsumableBuyButtonPressed(IUIObject o)
	{
		// Scrolls the units list to the last clicked item, or to item 0 if nothing has been
		// clicked, over 0.5 s.
		if (m_unitsList.LastClickedControl == null)
		{
			m_unitsList.ScrollToItem(0, 0.5f);
		}
		else
		{
            m_unitsList.ScrollToItem(m_unitsList.LastClickedControl.Container as IUIListObject, 0.5f);
		}
		
		if (m_isDisplayingUnits && m_currentUnitButton != null)
		{
			HumanBase unit = GetHumanBaseFromButton(m_currentUnitButton);
			if (unit != null)
			{
				if (GetBuyConfirmManager() == null)
				{
					Debug.Log("GetBuyConfirmManager() is null ");
					return;
				}
				GetBuyConfirmManager().SetItem(unit, "inventory");
				GetBuyConfirmManager().m_buyConfirmedDelegate = OnBuyConsumableConfirmed;
				if (o == null)
				{
					GetBuyConfirmManager().BringIn();
				}
				else
				{
					GetBuyConfirmManager().BuyImmediate();
				}
			}
		}
		else if (m_isDisplayingUnits == false && m_currentAttackButton != null)
		{
			MPAttackDef attackDef = GetAttackDefFromButton(m_currentAttackButton);
			if (attackDef != null)
			{
				if (GetBuyConfirmManager() == null)
				{
					Debug.Log("GetBuyConfirmManager() is null ");
					return;
				}
				GetBuyConfirmManager().SetItem(attackDef, "inventory");
				GetBuyConfirmManager().m_buyConfirmedDelegate = OnBuyConsumableConfirmed;
				if (o == null)
				{
				    GetBuyConfirmManager().BringIn();
				}
				else
				{
					GetBuyConfirmManager().BuyImmediate();
				}
			}
		}
	}

	/// <summary>
	/// Chooses which purchase button to show for the selected object. Consumables always get a buy
	/// button, and non-consumables get one only when IsAvailable(true) fails; either way it is
	/// plain buy when unlocked and unlock-and-buy when locked. The upgrade button appears only when
	/// neither shows and an upgrade exists.
	/// </summary>
	private void ToggleConsumableBuyButton(GameObject selectedItem)
	{
		if (m_consumableBuyButton == null)
		{
			return;
		}
		
		// check if its a consumable
		bool consumableButtonOn = false;
		bool unlockNBuyButtonOn = false;
		IPurchasable selectedObject = selectedItem.GetComponent<HumanBase>();
		if (selectedObject == null)
		{
			selectedObject = selectedItem.GetComponent<MPAttackDef>();
		}
		
		SpriteText text = m_consumableBuyButton.transform.Find("currencyText").GetComponent<SpriteText>();
		UICurrencyIcon icon = m_consumableBuyButton.transform.Find("currencyIcon").GetComponent<UICurrencyIcon>();
		
		SpriteText textUnlock = m_unlockNBuyButton.transform.Find("currencyText").GetComponent<SpriteText>();
		UICurrencyIcon iconUnlock = m_unlockNBuyButton.transform.Find("currencyIcon").GetComponent<UICurrencyIcon>();
		
		InfectedObjectCatalogue.ObjectInfoBase info = SingletonResource<InfectedObjectCatalogue>.Instance.GetInfo(selectedObject);
		if (selectedObject.IsConsumable())
		{
			// Display "buy more"
			if (info.IsUnlocked())
			{
				consumableButtonOn = true;
			}
			else
			{
    			// Display "unlock and buy more"
				unlockNBuyButtonOn = true;
			}
		}
		else if (info.IsAvailable(true) == false)
		{
			if (info.IsUnlocked())
			{
				// Display "buy"
				consumableButtonOn = true;
			}
			else
			{
    			// Display "unlock and buy"
				unlockNBuyButtonOn = true;
			}
		}
		
		m_consumableBuyButton.gameObject.SetActiveRecursively(consumableButtonOn);
		m_unlockNBuyButton.gameObject.SetActiveRecursively(unlockNBuyButtonOn);
		m_upgradeButton.gameObject.SetActiveRecursively(!consumableButtonOn && !unlockNBuyButtonOn && selectedObject.IsUpgradeAvailable());
		
		// Specials pricing wins: if costSpecials is above zero that cost is shown with the
		// ZIOMONDS icon, otherwise costZollars with ZOLLARS.
		if (consumableButtonOn)
		{
			if (info.costSpecials > 0)
			{
				icon.SelectType(UICurrencyIcon.eType.ZIOMONDS);
				text.Text = info.costSpecials.ToString();	
			}
			else
			{
				icon.SelectType(UICurrencyIcon.eType.ZOLLARS);
				text.Text = info.costZollars.ToString();	
			}
		}
		if (unlockNBuyButtonOn)
		{
			iconUnlock.SelectType(UICurrencyIcon.eType.ZIOMONDS);
			textUnlock.Text = info.costSpecialsForceUnlock.ToString();	
		}
	}
	
	public void OnUpgrade()
	{
		HumanBase unitBase = m_currentUnitButton != null ? GetHumanBaseFromButton(m_currentUnitButton) : null;
		if (unitBase && unitBase.IsUpgradeAvailable())
		{
			SingletonResource<UpgradePanelManager>.Instance.BringIn(unitBase);
		}
	}
	
	/// <summary>
	/// Moves the highlight to the new button, enables the add button only if IsAvailable(false)
	/// passes, and updates the info panel and buy buttons.
	/// </summary>
	public virtual void OnUnitSelected(IUIObject o)
	{
		if (m_currentUnitButton != null)
		{
			SetListButtonSelected(m_currentUnitButton, false);
		}
		
		m_currentUnitButton = (UIButton)o;
		SetListButtonSelected(m_currentUnitButton, true);
		
		HumanBase unitBase = GetHumanBaseFromButton(m_currentUnitButton);					
		
		InfectedObjectCatalogue.UnitInfo unitInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(unitBase);
		if (unitInfo.IsAvailable(false))
		{
			if (m_addButton != null)
			{
			    m_addButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			}
			m_bCurrentIsAvailable = true;
		}
		else
		{
			if (m_addButton != null)
			{
			    m_addButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
			m_bCurrentIsAvailable = false;
		}
		
		if (m_unitInfoController != null)
		{
			m_unitInfoController.SetItem(unitBase.gameObject);
		}
		ToggleConsumableBuyButton(unitBase.gameObject);
		
		// An unlocked non-consumable that is not yet purchased opens the buy confirmation as soon
		// as it is selected.
		if (unitInfo.IsConsumable == false && unitInfo.IsAvailable(true) == false && unitInfo.IsUnlocked())
		{
			OnConsumableBuyButtonPressed(null);
		}
	}
	
	public void OnAttackSelected_FromButton(IUIObject o)
	{
		if (m_currentAttackButton == o)
		{
			return;
		}
		OnAttackSelected(o);
		if (m_selectUnitSfx != null)
		{
			m_selectUnitSfx.Play();
		}
	}
	
	/// <summary>
	/// Same flow as OnUnitSelected for attacks; unlike that method, it uses m_addButton and
	/// m_unitInfoController without null checks.
	/// </summary>
	public void OnAttackSelected(IUIObject o)
	{
		if (m_currentAttackButton != null)
		{
			SetListButtonSelected(m_currentAttackButton, false);
		}
		
		m_currentAttackButton = (UIButton)o;
		SetListButtonSelected(m_currentAttackButton, true);
		
		MPAttackDef attackDef = GetAttackDefFromButton(m_currentAttackButton);					
		
		InfectedObjectCatalogue.MPAttackInfo attackInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(attackDef);
		if (attackInfo.IsAvailable(false))
		{
			m_addButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
		else
		{
			m_addButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		
		m_unitInfoController.SetItem(attackDef.gameObject);
		ToggleConsumableBuyButton(attackDef.gameObject);
		
		if (attackInfo.IsConsumable == false && attackInfo.IsAvailable(true) == false && attackInfo.IsUnlocked())
		{
			OnConsumableBuyButtonPressed(null);
		}
	}
	
	/// <summary>
	/// Creates an icon in the drop for the list button's object, skipping objects that
	/// IsAvailable(false) rejects, and then marks the list button as in the inventory.
	/// </summary>
	public void AddUnitItemToInventory(UIButton originalItemButton)
	{
		if (originalItemButton.Data is HumanBase)
		{
		    HumanBase obj = originalItemButton.Data as HumanBase;
			InfectedObjectCatalogue.UnitInfo unitInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(obj);
			if (unitInfo.IsAvailable(false) == false)
			{
				return;
			}
			GameObject newItemIcon = Instantiate(m_iconDropItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			UIListButton listButton = newItemIcon.GetComponentInChildren<UIListButton>();
			listButton.Data = obj;
			
			GameObject hudIconPrefab = Instantiate(m_HUDIconPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			hudIconPrefab.GetComponent<UIHudDroppableIcon>().SetItem(obj.gameObject);
			hudIconPrefab.transform.parent = listButton.transform;
			hudIconPrefab.transform.localPosition = new Vector3(0,0,1);
			PackedSprite ps = hudIconPrefab.GetComponent<PackedSprite>();
			// The HUD icon is scaled to fit the button; a 64-wide button over a 128-wide sprite
			// gives an x scale of 0.5.
			hudIconPrefab.transform.localScale = new Vector3(listButton.width/ps.width, listButton.height/ps.height, 1);
			
			// Clicking the dropped icon later removes it through
			// OnRemoveUnitFromInventoryButtonPressed.
			listButton.SetValueChangedDelegate(OnRemoveUnitFromInventoryButtonPressed);
			
			m_inventoryIconDrop.AddOneItem(listButton);
		}
		else if (originalItemButton.Data is MPAttackDef)
		{
		    MPAttackDef obj = originalItemButton.Data as MPAttackDef;
			InfectedObjectCatalogue.MPAttackInfo unitInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(obj);
			if (unitInfo.IsAvailable(false) == false)
			{
				return;
			}
			GameObject newItemIcon = Instantiate(m_iconDropItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			UIListButton listButton = newItemIcon.GetComponentInChildren<UIListButton>();
			listButton.Data = obj;
			
			GameObject hudIconPrefab = Instantiate(m_HUDIconAttackPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			hudIconPrefab.GetComponent<UIHudDroppableIcon>().SetItem(obj.gameObject);
			hudIconPrefab.transform.parent = listButton.transform;
			hudIconPrefab.transform.localPosition = new Vector3(0,0,1);
			PackedSprite ps = hudIconPrefab.GetComponent<PackedSprite>();
			hudIconPrefab.transform.localScale = new Vector3(listButton.width/ps.width, listButton.height/ps.height, 1);
			
			listButton.SetValueChangedDelegate(OnRemoveUnitFromInventoryButtonPressed);
			
			m_inventoryIconDrop.AddOneItem(listButton);
		}
		
		// Runs even when the early returns above were not taken only because Data matched neither
		// type.
		SetListButtonInInventory(originalItemButton);
		
		UpdateUnitInfoPanelVisibility();
	}
	
	/// <summary>
	/// Takes the clicked icon out of the drop, puts its list button back to normal, selects
	/// something if nothing is selected, then saves the loadout.
	/// </summary>
	public void OnRemoveUnitFromInventoryButtonPressed(IUIObject o)
	{
		UIButton button = o as UIButton;
		if (button == null)
		{
			return;
		}
		
		m_inventoryIconDrop.RemoveOneItem(button);
			
		if (o.Data is HumanBase)
		{
			HumanBase humanBase = (o.Data as HumanBase);
			
			UIButton buttonInList = GetButtonFromHumanBase(humanBase);
			
			if (buttonInList != null)
			{
			    SetListButtonNormal(buttonInList);
			}

			if (m_currentUnitButton == null)
			{
				SelectFirstAvailableUnitButton();
			}
		}
		else if (o.Data is MPAttackDef)
		{
			MPAttackDef attackDef = (o.Data as MPAttackDef);
			UIButton buttonInList = GetButtonFromAttackDef(attackDef);
			if (buttonInList != null)
			{
			    SetListButtonNormal(buttonInList);
			}
			if (m_currentAttackButton == null)
			{
				SelectFirstAvailableAttackButton();
			}
		}
		
		// hack
		if (m_removeUnitSfx != null)
		{
			m_removeUnitSfx.Play();
		}
		
		UpdateUnitInfoPanelVisibility();
		
		SaveLoadOut();
	}
	
	private void UpdateUnitInfoPanelVisibility()
	{
	}

	/// <summary>
	/// Does nothing when the drop is full. Otherwise it adds the current item, clears the selection
	/// so a fresh one is picked for the visible panel, and saves.
	/// </summary>
	public void OnAddUnitToInventoryButtonPressed(IUIObject o)
	{
		if (m_inventoryIconDrop.IsFull())
		{
			return;
		}
		
		if (m_isDisplayingUnits && m_currentUnitButton)
		{
			AddUnitItemToInventory(m_currentUnitButton);
			
			SetListButtonSelected(m_currentUnitButton, false);
			
			m_currentUnitButton = null;
			
			m_addButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		else if (m_isDisplayingUnits == false && m_currentAttackButton)
		{
			AddUnitItemToInventory(m_currentAttackButton);
			
			SetListButtonSelected(m_currentAttackButton, false);
			
			m_currentAttackButton = null;
			
			m_addButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		
		if (m_isDisplayingUnits)
		{
		    SelectFirstAvailableUnitButton();
		}
		else
		{
            SelectFirstAvailableAttackButton();
		}
		
		SaveLoadOut();
	}
	
	public void OnThreatButtonPressed(IUIObject o)
	{
		UIButton button = o as UIButton;
		// m_buttonId was set to the icon's index when the icon was built in BullShit.
		DisplayThreatPanelForInfected(m_infectedThreatsInMission[button.m_buttonId]);
	}

    // display infected threat panel, after dismissing focuses on inventory panel
    private void SelectFirstAvailableUnitButton()
	{
		// The add button stays disabled unless the item picked below re-enables it through
		// OnUnitSelected.
		if (m_isDisplayingUnits && m_addButton != null)
		{
			m_addButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		
		if (m_currentUnitButton != null)
		{
			SetListButtonSelected(m_currentUnitButton, false);
			m_currentUnitButton = null;
		}
		
		for (int i =0; i < m_unitsList.Count; ++i)
		{
			IUIListObject item = m_unitsList.GetItem(i);
			UIListButton listButton = item.Data as UIListButton;
			if (listButton != null && IsListButtonSelectable(listButton))
			{
				HumanBase humanBase = GetHumanBaseFromButton(listButton);
				IPurchasable purc = humanBase as IPurchasable;
				// Picks the first enabled button whose unit is consumable or unlocked and
				// purchased; if none qualifies, m_currentUnitButton stays null.
				if (purc.IsConsumable() || (purc.IsUnlocked() && purc.HasPurchased()))
				{
				    OnUnitSelected(listButton);
				    // just get the first
				    break;
				}
			}
		}
		
		UpdateUnitInfoPanelVisibility();
	}
	
	/// <summary>
	/// Attack counterpart of SelectFirstAvailableUnitButton, with the same rule for which attack
	/// qualifies.
	/// </summary>
	private void SelectFirstAvailableAttackButton()
	{
		if (m_isDisplayingUnits == false)
		{
			m_addButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		
		if (m_currentAttackButton != null)
		{
			SetListButtonSelected(m_currentAttackButton, false);
			m_currentAttackButton = null;
		}
		if (m_attacksList != null)
		{
		    for (int i =0; i < m_attacksList.Count; ++i)
		    {
			    IUIListObject item = m_attacksList.GetItem(i);
			    UIListButton listButton = item.Data as UIListButton;
			    if (listButton != null && IsListButtonSelectable(listButton))
			    {
				    MPAttackDef attackDef = GetAttackDefFromButton(listButton);
				    IPurchasable purc = attackDef as IPurchasable;
				    if (purc.IsConsumable() || (purc.IsUnlocked() && purc.HasPurchased()))
				    {
				        OnAttackSelected(listButton);
				        // just get the first
				        break;
				    }
			    }
			}
		}
		UpdateUnitInfoPanelVisibility();
	}

    /// <summary>
    /// SetupPanel shows this object for the Multiplayer slot and hides it for the other slots.
    /// </summary>
    public void EnableBlankInfectedInfo()
    {
        if (m_blankInfectedInfo)
        {
            m_blankInfectedInfo.SetActiveRecursively(true);
        }
    }

    public void DisableBlankInfectedInfo()
    {
        if (m_blankInfectedInfo)
        {
            m_blankInfectedInfo.SetActiveRecursively(false);
        }
    }
}
