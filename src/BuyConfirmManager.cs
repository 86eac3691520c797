/*
 * Drives a confirm-to-buy panel for one item, which SetItem or SetItemDiscounted must supply
 * before BringIn, BuyImmediate or either button handler runs, since they all read the stored item.
 * BringIn logs an analytics event, shows the panel and fills in the cost and name text. The buy
 * button calls ExecutePurchase, which asks the item to make the purchase, logs the result, bumps
 * goal counters and plays a sound, then fires the confirmed callback after half a second and
 * dismisses the panel. BuyImmediate skips the panel and, on failure, registers retry and fail
 * callbacks with the currency manager. The static discount flag is shared by every instance and
 * cleared whenever a purchase flow ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuyConfirmManager : MonoBehaviour 
{
    public SpriteText m_buyConfirmCostText;
    public SpriteText m_buyConfirmItemText;
    public UIButton m_buyButton;
    public UIButton m_cancelButton;
	
	public UICurrencyIcon m_currencyIcon;

    /// <summary>
    /// Callbacks set by callers: the confirmed one runs after a successful purchase, and the
    /// cancelled one runs when the cancel button is pressed.
    /// </summary>
    public delegate void GenericDelegate();
    public GenericDelegate m_buyConfirmedDelegate;
    public GenericDelegate m_buyCancelledDelegate;

    [HideInInspector]
    public static bool m_bNewItemDiscounted = false;

    private IPurchasable m_purchasableItem;
    private string m_purchaseTag;
    /// <summary>
    /// Blocks a second purchase from repeated buy button presses. ExecutePurchase sets it on
    /// success, and BringIn and BuyImmediate reset it.
    /// </summary>
    private bool m_didPurchase;

    public AudioClip m_buySuccessSfx;
    public AudioClip m_bringInBuyPanelSfx;
    public AudioClip m_buyCancelSfx;

    void Start()
    {
        if(m_buyButton != null)
        {
            m_buyButton.SetValueChangedDelegate(BuyButtonDelegate);
        }

        if(m_cancelButton != null)
        {
            m_cancelButton.SetValueChangedDelegate(CancelButtonDelegate);
        }
    }

    /// <summary>
    /// When the item is still locked, the special cost is replaced by the unlock-and-buy price. For
    /// example, a locked item with special cost 5 and unlock-and-buy cost 12 reports 12.
    /// </summary>
    void GetCosts(out int zollars, out int ziomonds)
    {
        zollars = m_purchasableItem.GetPurchasableCost();
        ziomonds = m_purchasableItem.GetPurchasableSpecialCost();
        if (!m_purchasableItem.IsUnlocked())
        {
            ziomonds = m_purchasableItem.GetPurchasableUnlockNBuyCost();
        }
    }

    public void BringIn()
    {
		int zollarCost, ziomondsCost;
		GetCosts(out zollarCost, out ziomondsCost);
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("item", m_purchasableItem.GetInternalName());
        parameters.Add("zollarsCost", zollarCost.ToString());
        parameters.Add("ziomondsCost", ziomondsCost.ToString());
        Util_GameObject.FlurryEventWithParamsAndPlayerLevel("buyask_" + m_purchaseTag, parameters, false);

        // The panel is shown by name through the attached UIPanelManager, and sounds play through
        // an AudioSource, so both components must be on this object.
        GetComponent<UIPanelManager>().BringIn("BuyConfirmPanel");
        RefreshInfo();
        // Reset after the panel opens so the buy button accepts one purchase per showing.
        m_didPurchase = false;

        if (m_bringInBuyPanelSfx != null)
        {
            GetComponent<AudioSource>().PlayOneShot(m_bringInBuyPanelSfx);
        }
    }

    public void Dismiss()
    {
        GetComponent<UIPanelManager>().MoveBack();
    }

    /// <summary>
    /// Registered by BuyImmediate as the currency manager's success callback, so the purchase is
    /// retried once more currency may be available.
    /// </summary>
    void ReExecutePurchase()
    {
        if (ExecutePurchase()==true)
        {
            m_buyConfirmedDelegate();
            m_bNewItemDiscounted = false;
        }
    }

    void OnCurrencyFail()
    {
        m_bNewItemDiscounted = false;
    }

    public void BuyImmediate()
    {
        int zollarCost, ziomondsCost;
        GetCosts(out zollarCost, out ziomondsCost);
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("item", m_purchasableItem.GetInternalName());
        parameters.Add("zollarsCost", zollarCost.ToString());
        parameters.Add("ziomondsCost", ziomondsCost.ToString());
        Util_GameObject.FlurryEventWithParamsAndPlayerLevel("buyimmediate_" + m_purchaseTag, parameters, false);

        m_didPurchase = false;
        if (ExecutePurchase()==true)
        {
            m_buyConfirmedDelegate();
            m_bNewItemDiscounted = false;
        }
        else
        {
            // These callbacks are registered only on the failed path. Success retries the
            // purchase, and failure just clears the discount flag.
            UIZollarManager.Instance.m_OnTargetedSuccessDel = ReExecutePurchase;//call execute again if we got some more money!
            UIZollarManager.Instance.m_OnTargetedFailDel = OnCurrencyFail;
        }
    }

    private IEnumerator OnBuyConfirmDismissDelay()
    {
        // The half-second wait lets the success sound start before the callback runs and the panel
        // moves back.
        yield return new WaitForSeconds(0.5f);

        if(m_buyConfirmedDelegate != null)
        {
            m_buyConfirmedDelegate();
            m_bNewItemDiscounted = false;
        }
        
        Dismiss();
    }

    public void BuyButtonDelegate( IUIObject obj )
    {
        Debug.Log("BuyConfirmManager:BuyButtonDelegate");

        if(m_didPurchase)
        {
            //prevent multiple purchases from multiple button press
            return;
        }
        
        if(!ExecutePurchase())
        {
            m_bNewItemDiscounted = false;
            return;
        }

        m_bNewItemDiscounted = false;
        StartCoroutine(OnBuyConfirmDismissDelay());
    }

    private bool ExecutePurchase()
    {
        int zollarCost, ziomondsCost;
        GetCosts(out zollarCost, out ziomondsCost);
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("item", m_purchasableItem.GetInternalName());
        parameters.Add("zollarsCost", zollarCost.ToString());
        parameters.Add("ziomondsCost", ziomondsCost.ToString());
        // The failure and success events carry this extra unlock-and-buy price, unlike the ask,
        // immediate and cancel events.
        parameters.Add("unlockNBuyCost", m_purchasableItem.GetPurchasableUnlockNBuyCost().ToString());

        if (!m_purchasableItem.MakePurchase())
        {
            Util_GameObject.FlurryEventWithParamsAndPlayerLevel("buyfail_" + m_purchaseTag, parameters, false);
            Debug.Log("item was not purchased. you probably don't have any money");
            return false;
        }

        m_didPurchase = true;
        Util_GameObject.FlurryEventWithParamsAndPlayerLevel("bought_" + m_purchaseTag, parameters, false);

        // Goal counters are matched by the GameObject name when the item is a MonoBehaviour. A
        // name containing both words counts only toward Headshot, because that branch is tested
        // first.
        if (m_purchasableItem is MonoBehaviour && (m_purchasableItem as MonoBehaviour).name.Contains("Sniper"))
        {
            GoalsManager.Headshot.Add(1);
        }
        else if (m_purchasableItem is MonoBehaviour && (m_purchasableItem as MonoBehaviour).name.Contains("Survivor"))
        {
            GoalsManager.WillSurvive.Add(1);
        }

        GetComponent<AudioSource>().PlayOneShot(m_buySuccessSfx);
		
		return true;
    }

    /// <summary>
    /// Cancel only logs, calls the cancelled callback and plays a sound. It leaves moving the panel
    /// back to the callback or to other callers.
    /// </summary>
    public void CancelButtonDelegate( IUIObject obj )
    {
        Debug.Log("BuyConfirmManager:CancelButtonDelegate");
        int zollarCost, ziomondsCost;
        GetCosts(out zollarCost, out ziomondsCost);
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("item", m_purchasableItem.GetInternalName());
        parameters.Add("zollarsCost", zollarCost.ToString());
        parameters.Add("ziomondsCost", ziomondsCost.ToString());
        Util_GameObject.FlurryEventWithParamsAndPlayerLevel("buycancel_" + m_purchaseTag, parameters, false);
		
        if(m_buyCancelledDelegate != null)
        {
            m_buyCancelledDelegate();
        }

        if(m_buyCancelSfx != null)
        {
            GetComponent<AudioSource>().PlayOneShot(m_buyCancelSfx);
        }
    }

    void RefreshInfo()
    {
        if (m_purchasableItem == null)
        {
            Debug.Log("you need to call SetItem on the BuyConfirmManager yo");
            return;
        }

        int zollarCost, ziomondsCost;
        GetCosts(out zollarCost, out ziomondsCost);

        // The currency is chosen by the raw special cost, not the unlock-adjusted one. If the
        // special cost is above zero, the panel shows the ziomond figure and icon; otherwise it
        // shows zollars.
        if (m_purchasableItem.GetPurchasableSpecialCost() > 0)
        {
            m_buyConfirmCostText.Text = "" + ziomondsCost;
            m_currencyIcon.SelectType(UICurrencyIcon.eType.ZIOMONDS);
        }
        else
        {
            m_buyConfirmCostText.Text = "" + zollarCost;
            m_currencyIcon.SelectType(UICurrencyIcon.eType.ZOLLARS);
        }
        
        m_buyConfirmItemText.Text = m_purchasableItem.GetDisplayName();

        if (m_purchasableItem.IsConsumable() == true)
        {
            // Consumables append their count, so a name "Ammo" with count 3 shows "Ammo (+3)".
            m_buyConfirmItemText.Text += " (+" + m_purchasableItem.GetConsumableCount() + ")";
        }
    }

    public void SetItemDiscounted( IPurchasable purchasableItem, string tag)
    {
        SetItem(purchasableItem, tag);
        // The flag is set after SetItem because SetItem clears it first.
        m_bNewItemDiscounted = true;
    }

    public void SetItem( IPurchasable purchasableItem, string tag)
    {
        m_bNewItemDiscounted = false;
        m_purchaseTag = tag;

        // On null the new tag and the cleared flag still apply, but the previous item is kept and
        // the text is not refreshed.
        if (purchasableItem == null)
        {
            Debug.Log("purchasableItem is null for SetItem");
            return;
        }
        m_purchasableItem = purchasableItem;

        RefreshInfo();
    }

}
