/*
 * Fills a store scroll list with units or multiplayer attacks from the object catalogue, filtered
 * by m_unitType, and handles selection, the buy buttons and the refresh after a purchase. Each
 * list button's parent carries a StoreScrollListItem whose state, selected and new flags are set
 * and then redrawn. Selecting an item updates the bought notice, both buy buttons and the info
 * panel. Buying goes through the shared buy confirm manager, whose callback waits a frame and then
 * reconfigures or rebuilds the list while keeping the current selection and scroll position.
 * Consumable purchases also play a floating "+count" popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StoreUnitsManager : UIUnitListManagerBase
{
	/// <summary>
	/// Chooses what BuildItems lists: BLOCKADE takes HumanBlockade units and units with a
	/// HumanDetonatorComponent, HUMAN takes the other HumanBase units, and MPATTACK takes
	/// multiplayer attacks.
	/// </summary>
	public enum eUnitType
	{
		BLOCKADE,
		HUMAN,
		MPATTACK
	}
	
    //
    // Members
    // ------------------

    public eUnitType		m_unitType;
    /// <summary>
    /// Used as a format string, with the item's unlock level as its only argument, for items that
    /// are locked by player level.
    /// </summary>
    public LocalizedString	m_unavailableText;
    public LocalizedString	m_freeText;
	/// <summary>
	/// Shown instead for locked items that a mission or a goal unlocks.
	/// </summary>
	public LocalizedString	m_lockedText = new LocalizedString("Locked");
    public UIButton			m_buyButton;
    public UIButton			m_unlocknbuyButton;
    public GameObject		m_notifyBought;
    /// <summary>
    /// The list button that is currently highlighted; it is un-highlighted before another button
    /// takes its place.
    /// </summary>
    public UIButton			m_currentUnitButton;
    public UIButton			m_currentAttackButton;
    public GameObject		m_consumableNumPopup;
    public int				m_maskByNumNextLevels = 7;	    // for each item, mask by this many next levels

    //
    // Methods
    // ---------------------

    private BuyConfirmManager GetBuyConfirmManager()
    {
        return UIZollarManager.Instance.m_buyConfirmManager;
    }

	/// <summary>
	/// Selectable means the control is enabled. SetListButtonNormal and SetListButtonLocked both
	/// enable it, so locked items can still be selected and examined.
	/// </summary>
	private bool IsListButtonSelectable(UIButton listButton)
	{
		return listButton.controlIsEnabled;
	}
	
	private void SetListButtonNormal(UIButton listButton)
	{
		listButton.controlIsEnabled = true;

		// Each list button must sit directly under a StoreScrollListItem; all the helpers below
		// rely on this parent lookup.
		StoreScrollListItem storeItem = listButton.transform.parent.GetComponent<StoreScrollListItem>();
		storeItem.m_itemState = StoreScrollListItem.ItemState.Normal;
		storeItem.RefreshVisuals();
	}
	
	private void SetListButtonLocked(UIButton listButton)
	{
		listButton.controlIsEnabled = true;
		
		StoreScrollListItem storeItem = listButton.transform.parent.GetComponent<StoreScrollListItem>();
		storeItem.m_itemState = StoreScrollListItem.ItemState.Locked;
		storeItem.RefreshVisuals();
	}
	
	/// <summary>
	/// Only the selected flag changes here; the item state and the new flag keep their values.
	/// </summary>
	private void SetListButtonSelected(UIButton listButton, bool selected)
	{
		StoreScrollListItem storeItem = listButton.transform.parent.GetComponent<StoreScrollListItem>();
		storeItem.m_selected = selected;
		storeItem.RefreshVisuals();
	}
	
	private void SetListButtonIsNew(UIButton listButton, bool isNew)
	{
		StoreScrollListItem storeItem = listButton.transform.parent.GetComponent<StoreScrollListItem>();
		storeItem.m_newItem = isNew;
		storeItem.RefreshVisuals();
	}
	
	/// <summary>
	/// OnPanelEnable registers this as the list's reposition callback, so every reposition redraws
	/// each real item and skips empty fillers.
	/// </summary>
	public void OnRepositionItems()
	{
		for (int i = 0; i < m_unitsList.Count; i++) 
		{
			IUIListObject listItem = m_unitsList.GetItem(i);

			// if the item has data, then it is a real item not just an empty filler
			if (listItem.Data != null && listItem is UIListItemContainer)
			{
				StoreScrollListItem storeItem = listItem.gameObject.GetComponentInChildren<StoreScrollListItem>();
				if(storeItem != null)
				{
					storeItem.RefreshVisuals();
				}

			}
		}
	}
		
    /// <summary>
    /// Value-changed handler for unit buttons. It moves the highlight to this button and then
    /// updates the buy buttons and the info panel. If the button carries no HumanBase, it stops
    /// after moving the highlight.
    /// </summary>
    public void OnUnitSelected(IUIObject o)
    {
		Debug.Log ("OnUnitSelected " + o.name);
		
        if (m_currentUnitButton != null)
        {
            SetListButtonSelected(m_currentUnitButton, false);
        }
        // Stored before the data check, so the highlight moves even when the data is missing.
        m_currentUnitButton = (UIButton)o;
        SetListButtonSelected(m_currentUnitButton, true);

        HumanBase unit = o.Data as HumanBase;
        if (unit == null)
        {
			// getting this warning out on level up, wont affect gameplay
			// even though this does happen once
            Debug.LogWarning("something wrong in store");
            return;
        }

        SelectNewUnit(unit); 
        
        m_unitInfoController.SetItem(unit.gameObject);
    }

    /// <summary>
    /// Same flow as OnUnitSelected, but for attack buttons, whose Data must be an MPAttackDef.
    /// </summary>
    public void OnAttackSelected(IUIObject o)
    {
		if (m_currentAttackButton != null)
        {
            SetListButtonSelected(m_currentAttackButton, false);
        }
        m_currentAttackButton = (UIButton)o;
        SetListButtonSelected(m_currentAttackButton, true);
		
		MPAttackDef attack = o.Data as MPAttackDef;
		if (attack == null)
		{
			Debug.LogWarning("something wrong in store");
			return;
		}
		
		SelectNewAttack(attack);
		
		m_unitInfoController.SetItem(attack.gameObject);
    }

	//
	// List Configuration
	// ---------------------
	
    private void ConfigureButton(UIButton button, InfectedObjectCatalogue.ObjectInfoBase info)
    {
        if (button != null)
        {
            bool isUnlocked = info.IsUnlocked();

            string nextLevelText = string.Empty;

            // Every button is reset to unselected and Normal first, so none keeps an old Locked
            // state or highlight; locked ones are then switched to Locked.
            SetListButtonSelected(button, false);
            SetListButtonNormal(button);

            if (!isUnlocked)
            {
				SetListButtonLocked(button);
				
				if(info != null)
				{
					// Items unlocked by a mission or goal show the plain locked text. Items
					// unlocked only by player level show the unavailable text with that level; for
					// example, level 5 gives the text formatted with 5.
					if(info.unlockedByMission.Length > 0 || info.unlockedByGoal.Length > 0)
                    {
						nextLevelText = m_lockedText;
					}
					else
					{
						nextLevelText = string.Format(m_unavailableText, info.unlockedAtLevel);
					}
				}
            }

            // nextLevelText stays empty for unlocked items, so only locked items get a lock
            // message.
            StoreHelpers.StoreConfigureAvailable(
                button,
                isUnlocked, 
                info.IsAvailable(true),
                info.costZollars,
                info.costSpecials,
                m_freeText,
                nextLevelText,
                info.IsRecentlyUnlocked);
        }
    }

    /// <summary>
    /// Rebuilds the whole list from the catalogue every time. Items are added without being
    /// positioned and are positioned once at the end.
    /// </summary>
    private void BuildItems()
    {
        m_unitsList.ClearList(true);

        m_unitsList.positionItemsImmediately = false;

        if (m_unitType == eUnitType.MPATTACK)
        {	
            foreach (InfectedObjectCatalogue.MPAttackInfo info in SingletonResource<InfectedObjectCatalogue>.Instance.m_mpAttacks)
            {
                UIButton button = null;
                // Special-purchase entries appear only while IsAvailable(false) is false; once it
                // reports true, the next rebuild leaves them out.
                if (info.IsSpecialPurchaseHack)
                {
                    if (!info.IsAvailable(false))
                    {
                        button = AddSpecialPurchaseAttack(info.attack);
                    }
                }
                else
                {
                    button = AddAttack(info.attack);
                }

                if (button != null)
                {
                    ConfigureButton(button, info);
                    button.AddValueChangedDelegate(OnAttackSelected);
                }
            }
        }
        else
        {
            foreach (InfectedObjectCatalogue.UnitInfo info in SingletonResource<InfectedObjectCatalogue>.Instance.m_units)
            {
                UIButton button = null;

                // The blockade test comes first, so a HumanBase with a detonator component goes to
                // the BLOCKADE list and never to the HUMAN list.
                if (info.unit is HumanBlockade || info.unit.GetComponent<HumanDetonatorComponent>())
                {
                    if (m_unitType == eUnitType.BLOCKADE)
                    {
                        if (info.IsSpecialPurchaseHack)
                        {
                            if (!info.IsAvailable(false))
                            {
                                button = AddSpecialPurchase(info.unit);
                            }
                        }
                        else
                        {
                            button = AddUnit(info.unit);
                        }
                    }
                }
                else if (info.unit is HumanBase)
                {
                    if (m_unitType == eUnitType.HUMAN)
                    {
                        if (info.IsSpecialPurchaseHack)
                        {
                            if (!info.IsAvailable(false))
                            {
                                button = AddSpecialPurchase(info.unit);
                            }
                        }
                        else
                        {
                            button = AddUnit(info.unit);
                        }
                    }
                }

                if (button != null)
                {
                    ConfigureButton(button, info);
                    button.AddValueChangedDelegate(OnUnitSelected);
                }
            }
        }

		// Reposition items after a purchase or level up
		// To show newly unlocked items
		m_unitsList.positionItemsImmediately = true;
		m_unitsList.PositionNewItems();
    }
	
	/// <summary>
	/// The order matters here. The reposition callback is set before BuildItems positions items,
	/// then the list is built, then the first selectable item is selected. A final reposition runs
	/// one frame later.
	/// </summary>
	public void OnPanelEnable()
	{	
		// make sure we dont reposition too often. due to WaitForEndOfFrame, needs to be hooked up before the first call to reposition
		m_unitsList.m_onRepositionItems = OnRepositionItems;
		BuildItems();
        SelectFirstAvailableButton();
		
		StartCoroutine(DelayedEnable());
	}
	
	private IEnumerator DelayedEnable()
	{
		// Waits one frame before the final reposition.
		yield return 1;
		
		m_unitsList.RepositionItems();
	}

    //
    // Purchasing
    // ----------------------
    
    private void RefreshAfterPurchasing(bool keepCurrentSelected)
    {
		// Refreshes only the selected button, unless that item is a special purchase. In that case
		// the whole list is rebuilt, because such entries drop out once they are available. An
		// attack selection takes priority over a unit selection.
		Debug.Log ("RefreshAfterPurchasing");
		
		if (m_currentAttackButton != null)
		{
			MPAttackDef attack = m_currentAttackButton.Data as MPAttackDef;
			InfectedObjectCatalogue.ObjectInfoBase	attackInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(attack);
			UIButton currentButton = m_currentAttackButton;
			
			if (attackInfo.IsSpecialPurchaseHack)
            {
                BuildItems();
            }
            else
            {
                ConfigureButton(m_currentAttackButton, attackInfo);
            }
			
			if (attackInfo.IsConsumable)
            {
                // Consumables get the "+count" popup on the bought button; the coroutine skips the
                // popup if that button is gone by then.
                StartCoroutine(ConsumableNumEffect(currentButton.gameObject, attackInfo));
            }
		}
		else if (m_currentUnitButton != null)
		{
			HumanBase			unit = m_currentUnitButton.Data as HumanBase;
			InfectedObjectCatalogue.ObjectInfoBase	unitInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(unit);
			UIButton			currentButton = m_currentUnitButton;

			if (unitInfo.IsSpecialPurchaseHack)
            {
                BuildItems();
            }
            else
            {
                ConfigureButton(m_currentUnitButton, unitInfo);
            }

			if (unitInfo.IsConsumable)
            {
                StartCoroutine(ConsumableNumEffect(currentButton.gameObject, unitInfo));
            }			
		}
   		
		// Saved here and restored after reselecting, so the list stays where the user left it.
		float saveScrollPosition = m_unitsList.ScrollPosition;

        // select same unit / attack
        if (keepCurrentSelected)
        {
            if (m_currentAttackButton != null)
            {
				// A button that is no longer selectable is not reselected, so the existing
				// highlight and buy buttons stay as they are.
				if (IsListButtonSelectable(m_currentAttackButton))
				{
					OnAttackSelected(m_currentAttackButton);
				}
            }
            else if (m_currentUnitButton != null)
            {
				if (IsListButtonSelectable(m_currentUnitButton))
				{
					OnUnitSelected(m_currentUnitButton);
				}
            }

			m_unitsList.ScrollPosition = saveScrollPosition;
        }
        else
        {
            SelectFirstAvailableButton();
        }
    }

    /// <summary>
    /// Selects the first enabled button from the top, walking m_attacksList for MPATTACK and
    /// m_unitsList otherwise. If no button is selectable, nothing changes.
    /// </summary>
    private void SelectFirstAvailableButton()
    {
        if (m_unitType == eUnitType.MPATTACK)
        {
			for (int i = 0; i < m_attacksList.Count; i++) 
			{
				IUIListObject listItem = m_attacksList.GetItem(i);
				UIListButton button = listItem.gameObject.GetComponentInChildren<UIListButton>();
				
				if (IsListButtonSelectable(button))
				{
					OnAttackSelected(button);
					return;
				}
			}
        }
        else
        {
			for (int i = 0; i < m_unitsList.Count; i++) 
			{
				IUIListObject listItem = m_unitsList.GetItem(i);
				UIListButton button = listItem.gameObject.GetComponentInChildren<UIListButton>();
				
				if (IsListButtonSelectable(button))
				{
					OnUnitSelected(button);
					return;
				}
			}
        }
    }
	
	/// <summary>
	/// An item counts as owned when it is available and not consumable. Owned items show the bought
	/// notice. Other items show the buy button if purchasable, or the unlock-and-buy button if not.
	/// </summary>
	public void SelectNewUnit(HumanBase unit)
	{
		InfectedObjectCatalogue.UnitInfo humanInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(unit);
		bool isAvailable = (humanInfo.IsAvailable(false) && !humanInfo.IsConsumable);
		
		bool showNotify = isAvailable;
		// Free items, where both costs are 0, never show the bought notice, even when they are
		// available.
		if (humanInfo.costZollars == 0 && humanInfo.costSpecials == 0)
		{
			showNotify = false;
		}
		
		m_notifyBought.gameObject.SetActiveRecursively(showNotify);
		m_buyButton.gameObject.SetActiveRecursively(!isAvailable && humanInfo.IsPurchasable());
		m_unlocknbuyButton.gameObject.SetActiveRecursively(!isAvailable && !humanInfo.IsPurchasable());
		// The unlock-and-buy label shows the force-unlock cost in specials.
		m_unlocknbuyButton.Text = humanInfo.costSpecialsForceUnlock.ToString();
		
        // Both buy buttons carry the selected unit as Data, and the delegates pass it to the buy
        // confirm manager as the item to purchase.
        m_buyButton.SetValueChangedDelegate(BuyButtonDelegate);
        m_buyButton.Data = unit;
		m_unlocknbuyButton.SetValueChangedDelegate(UnlockNBuyButtonDelegate);
		m_unlocknbuyButton.Data = unit;
		
		// Viewing an item clears its recently-unlocked flag and the list item's new marker.
		humanInfo.ClearRecentlyUnlocked();
		
		// Reads m_currentUnitButton, so callers must set it first, as OnUnitSelected does.
		StoreScrollListItem storeItem = m_currentUnitButton.transform.parent.GetComponent<StoreScrollListItem>();
		storeItem.m_newItem = false;
		storeItem.RefreshVisuals();
		
		Dictionary<string,string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("item", unit.name);
		
		// Sends a "shop_examined" analytics event with the unit name and the player level.
		Util_GameObject.FlurryEventWithParamsAndPlayerLevel("shop_examined", flurryParams, false);
	}
	
	/// <summary>
	/// Same as SelectNewUnit, but for attacks and without the free-item exception: an available
	/// non-consumable attack always shows the bought notice.
	/// </summary>
	public void SelectNewAttack(MPAttackDef attack)
	{
		InfectedObjectCatalogue.MPAttackInfo attackInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(attack);
		bool isAvailable = (attackInfo.IsAvailable(false) && !attackInfo.IsConsumable);
		
		m_notifyBought.gameObject.SetActiveRecursively(isAvailable);
		m_buyButton.gameObject.SetActiveRecursively(!isAvailable && attackInfo.IsPurchasable());
		m_unlocknbuyButton.gameObject.SetActiveRecursively(!isAvailable && !attackInfo.IsPurchasable());
		m_unlocknbuyButton.Text = attackInfo.costSpecialsForceUnlock.ToString();
		
        m_buyButton.SetValueChangedDelegate(BuyButtonDelegate);
        m_buyButton.Data = attack;
		m_unlocknbuyButton.SetValueChangedDelegate(UnlockNBuyButtonDelegate);
		m_unlocknbuyButton.Data = attack;
		
		attackInfo.ClearRecentlyUnlocked();
		
		StoreScrollListItem storeItem = m_currentAttackButton.transform.parent.GetComponent<StoreScrollListItem>();
		storeItem.m_newItem = false;
		storeItem.RefreshVisuals();
		
		Dictionary<string,string> flurryParams = new Dictionary<string, string>();
		flurryParams.Add("item", attack.name);
		
		Util_GameObject.FlurryEventWithParamsAndPlayerLevel("shop_examined", flurryParams, false);
	}

    /// <summary>
    /// Passes the button's Data to the confirm manager with the source "shop", sets the confirm
    /// callback and buys at once. It then scrolls the units list over 0.5 s to the last clicked
    /// item, or to item 0 if there is none.
    /// </summary>
    public void BuyButtonDelegate(IUIObject obj)
    {
		Debug.Log ("BuyButtonDelegate " + obj.name);
		
		GetBuyConfirmManager().SetItem((IPurchasable)obj.Data, "shop");
		GetBuyConfirmManager().m_buyConfirmedDelegate = OnBuyConfirmed;
        GetBuyConfirmManager().BuyImmediate();
		
		if (m_unitsList.LastClickedControl == null)
		{
			m_unitsList.ScrollToItem(0, 0.5f);
		}
		else
		{
			m_unitsList.ScrollToItem(m_unitsList.LastClickedControl.Container as IUIListObject, 0.5f);
		}
    }
	
	/// <summary>
	/// Same flow as BuyButtonDelegate, but tagged "shop_unlocknbuy".
	/// </summary>
	public void UnlockNBuyButtonDelegate(IUIObject obj)
    {
		Debug.Log ("BuyButtonDelegate " + obj.name);
		
		GetBuyConfirmManager().SetItem((IPurchasable)obj.Data, "shop_unlocknbuy");
		GetBuyConfirmManager().m_buyConfirmedDelegate = OnUnlockNBuyConfirmed;
        GetBuyConfirmManager().BuyImmediate();
		
		if (m_unitsList.LastClickedControl == null)
		{
			m_unitsList.ScrollToItem(0, 0.5f);
		}
		else
		{
			m_unitsList.ScrollToItem(m_unitsList.LastClickedControl.Container as IUIListObject, 0.5f);		
		}
    }
	
	/// <summary>
	/// Unlock-and-buy confirmations get the same refresh as normal purchases.
	/// </summary>
	public void OnUnlockNBuyConfirmed()
	{
		OnBuyConfirmed();
	}
	
	// called by stuff that triggers when something is bought
	public void OnBuyConfirmed()
	{
        Debug.Log ("StoreUnitsManager:OnBuyConfirmed");
		
        StartCoroutine(WaitOneRefresh());
    }
    
    private IEnumerator WaitOneRefresh()
    {
        // The refresh runs on the next frame rather than inside the confirm callback, and it keeps
        // the current selection.
        yield return 1;
        RefreshAfterPurchasing(true);
    }

    //
    // Consumables
    // ----------------------
    // handles the 'x number' effect when you buy something that you get more than one of

    private IEnumerator ConsumableNumEffect(GameObject currentButton, InfectedObjectCatalogue.ObjectInfoBase unitInfo)
    {
        // After 0.3 s, a popup is placed at the info panel's unit icon, offset by (10, -2, -30),
        // and parented to the bought button. It then moves over 0.5 s to the same offset from the
        // button while fading to clear. Touch scrolling is off for the first 0.5 s, and the popup
        // is destroyed 1.25 s after it appears.
        yield return new WaitForSeconds(0.3f);

        // for some reason, currentButton can be null here.
        if (currentButton != null)
        {
            // Turned off for the 0.5 s move and turned back on afterwards.
            m_unitsList.touchScroll = false;
            GameObject numObject = Instantiate(m_consumableNumPopup, Vector3.zero, Quaternion.identity) as GameObject;
            Hashtable ht = new Hashtable();
            ht.Add("time", 0.5f);
            ht.Add("position", currentButton.transform.position + new Vector3(10f, -2f, -30f));
            ht.Add("easetype", iTween.EaseType.easeOutCubic);

            numObject.transform.parent = currentButton.transform;
            GameObject unitIcon = m_unitInfoController.transform.Find("unit_frame").transform.Find("unit_icon").gameObject;
            numObject.transform.position = unitIcon.transform.position + new Vector3(10f, -2f, -30f);

            SpriteText consumableText = numObject.GetComponent<SpriteText>();
            // For example, a consumableCount of 3 shows "+3".
            consumableText.Text = "+" + unitInfo.consumableCount;
            FadeText.Do(consumableText, EZAnimation.ANIM_MODE.To, Color.clear, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), 0.75f, 0.75f, null, null);

            iTween.MoveTo(numObject, ht);
            yield return new WaitForSeconds(0.5f);
            m_unitsList.touchScroll = true;
            yield return new WaitForSeconds(0.75f);

            Destroy(numObject);
        }
	}
}
