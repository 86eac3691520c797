/*
 * Abstract base for attacks that can be both bought and placed. Activate starts or extends a Timer
 * whose callback calls Deactivate, and InEffect reports whether a timer object exists. The
 * purchase methods look up the attack's catalogue entry on every call and derive zollar and
 * special costs from it. Those costs may be discounted, and consumables get other prices while a
 * HumanPlacement instance exists. Placement checks compare m_cost against available funds and also
 * look at the Photon connection state.
 */
using UnityEngine;

/**
 * Base class for single player attacks
 */
public abstract class MPAttackDef : MonoBehaviour, IHumanPlacementItem, IPurchasable
{
    public string m_name;
    public LocalizedString m_desc;
    public int m_attackID;
    public GameObject m_UIIcon;
    public int m_UIIconAnim;
    public int m_cost;
    /// <summary>
    /// With zero or a negative value, Activate starts no timer, so the effect has no timed end.
    /// </summary>
    public float m_effectTime = 0.0f;

    // Timer members used for AOE effects
    private Timer m_timer;
	
	/**
	 * Getter method for the name of the attack
	 */
	public string AttackName {
        get {
            return m_name;
        }
    }
	
    /**
     * It the attack is currently in effect?
     */
    public bool InEffect {
        get {
            // True once Activate has created a timer; the time left is not consulted.
            if (m_timer == null)
                return false;
            return true;
        }
    }
	
	/**
	 * Callback to deactivate the attacks effects when the timer expires (called only from Timer)
	 */
	public void TimerCallback() {
		Debug.Log("timer callback");
        // Deactivate is empty in this class, so the timed end only does something in subclasses
        // that override it.
        Deactivate();
    }

    public virtual void OnDestroy()
    {
        m_UIIcon = null;
    }

    /**
     * Deactivate the attack and stop all sounds
     */
    public virtual void Deactivate()
    {
    }
	
    /**
     * Activate the attack and start all sounds
     */
    public virtual void Activate()
    {
        if(m_effectTime > 0.0f)
        {
            // A second activation while a timer exists adds m_effectTime to that timer instead of
            // creating another one.
            if (m_timer == null)
            {
                m_timer = Timer.CreateTimer(
                    new Timer.TimerCallbackType(this.TimerCallback),
                    m_effectTime);
            }
            else
            {
                m_timer.AddToTimer(m_effectTime);
            }
			
			Debug.Log (AttackName + " activating with an effect time of " + m_effectTime + " (" + m_timer.GetTimeLeft() + " total)");
        }
    }

    #region IHumanPlacementItem

    public GameObject GetDragIcon ()
    { 
        GameObject icon = GetHudIcon();
        // The drag icon shows no consumable count; the label is cleared only when the icon has a
        // UIHudDroppableIcon child.
        UIHudDroppableIcon iconScript = icon.GetComponentInChildren<UIHudDroppableIcon>();
        if(iconScript != null)
        {
            iconScript.m_consumableCountLabel.Text = string.Empty;
        }
        return icon;
    }

    public GameObject GetHudIcon()
    {
        return SingletonResource<IconManager>.Instance.GetMPAttackIcon(this).gameObject;
    }

    public UnityEngine.Texture2D GetIconTexture () { return null; }

    public GameObject GetIcon () { return GetHudIcon(); }

    public string GetDisplayName () { return AttackName; }

    public string GetInternalName () { return this.name; }

    #endregion
    #region IPurchasable

    public int GetPurchasableCost()
    {
        InfectedObjectCatalogue.MPAttackInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(this);

        // While a HumanPlacement instance exists, consumables cost 0 zollars, and
        // GetPurchasableSpecialCost supplies their price instead.
        if (SingletonPhotonBehavior<HumanPlacement>.Instance != null && info.IsConsumable)
            return 0;
        int cost = info.costZollars;
        int specialCost = info.costSpecials;
        if(BuyConfirmManager.m_bNewItemDiscounted)
        {
            // DiscountValues adjusts both values by reference, but only cost is returned here;
            // specialCost only feeds the call.
            SingletonResource<GameConfig>.Instance.DiscountValues(ref cost, ref specialCost);
        }
        return cost;
    }

    public int GetPurchasableSpecialCost()
    {
        InfectedObjectCatalogue.MPAttackInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(this);
        // During placement, a consumable with no special price is priced by converting zollars.
        // For example, 200 zollars at a rate of 0.05 gives (int)10.0 = 10, and fractions are
        // truncated.
        if(SingletonPhotonBehavior<HumanPlacement>.Instance != null && info.IsConsumable && info.costSpecials == 0)
            return (int)((float)info.costZollars * SingletonResource<GameConfig>.Instance.m_ZollarsToZiomonds);
        int cost = info.costZollars;
        int specialCost = info.costSpecials;
        if(BuyConfirmManager.m_bNewItemDiscounted)
        {
            SingletonResource<GameConfig>.Instance.DiscountValues(ref cost, ref specialCost);
        }
        return specialCost;
    }

    public int GetPurchasableUnlockNBuyCost()
    {
        InfectedObjectCatalogue.MPAttackInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(this);

        return info.costSpecialsForceUnlock;
    }

    public bool MakePurchase()
    {
        InfectedObjectCatalogue.MPAttackInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(this);
        // The costs come from the two getters, so the placement overrides and discounts also apply
        // to the purchase.
        return StoreHelpers.BuyCatalogueItem(info, GetPurchasableCost(), GetPurchasableSpecialCost());
    }

    public bool HasPurchased()
    {
        InfectedObjectCatalogue.MPAttackInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(this);
        return info.HasPurchased();
    }

    public bool IsConsumable()
    {
        InfectedObjectCatalogue.MPAttackInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(this);
        return info.IsConsumable;
    }
    public int GetConsumableCount()
    {
        InfectedObjectCatalogue.MPAttackInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(this);
        return info.consumableCount;
    }

    public bool IsUnlocked ()
    {
        InfectedObjectCatalogue.MPAttackInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(this);

        return info.IsUnlocked();
    }

    #endregion
    #region IHumanPlacementItem

    public int GetPlacementCost()
    {
        // Returns -1 while Photon is disconnected, otherwise m_cost.
        if(PhotonNetwork.connectionState != ConnectionState.Disconnected)
        {
            return m_cost;
        }
        else
        {
            return -1;
        }
    }

    public bool IsPlaceable(int fundsAvailable)
    {
        // Placement is refused while an attack is being applied or before the invasion has
        // started, whatever the funds. It is also refused when funds are short: m_cost 50 with 40
        // available fails.
        bool isAttacking = HumanPlacement.Instance.IsApplyingMPAttack || !LevelSetup.theLevel.InvasionStarted;
        return (m_cost <= fundsAvailable) && !isAttacking;
    }

    #endregion

    public bool IsUpgradeAvailable()
    {
        return false;
    }
}
