/*
 * Defines the base behaviour for placeable human units: placement commit and overlap checks, timed
 * upgrades, health and upgrade bars, damage bookkeeping, conversion into a zombie on death, and
 * store and purchase queries. Unity lifecycle calls drive the per-frame flow: Update ticks each
 * attached HumanBaseComponent, counts down any running upgrade and refreshes bars. Trigger events
 * fill the lists of touching units that placement validation reads. The level-wide human count and
 * total health held on LevelSetup.theLevel are kept in step from OnEnable, OnDisable and the
 * damage overrides. A static scheduler lets callers queue actions and run a limited number each
 * pump.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class HumanBase : UnitBase, IHumanPlacementItem, IPurchasable
{
	/// <summary>
	/// Placement price, checked against available funds in IsPlaceable and used as the base of
	/// SellValue.
	/// </summary>
	public int m_cost = 1;
	public AudioClip[] m_placementSounds;
	public GameObject m_zombieReplacement;
	public bool m_bStealthy;
	public HumanBaseComponent[] m_humanComponents;
	/// <summary>
	/// One entry per upgrade level; index UpgradeLevel holds the cost and duration of the next
	/// upgrade, so the array length is the maximum level.
	/// </summary>
	public UpgradeCostsTime[] m_upgradeCostsTime;
	public Color m_upgradeBarColor = Color.cyan;
	/// <summary>
	/// Created lazily by GenUpgradeText once the level is above zero, and destroyed again when it
	/// falls back to zero.
	/// </summary>
	private SpriteText m_upgradeText;
	
	[HideInInspector]
	public HumanPlacement m_player;
	
	public SelectState m_bSelected;
	
	/// <summary>
	/// Any UnitBase currently inside this unit's trigger; destroyed entries are pruned in Update
	/// and in HasOverlappingHumans.
	/// </summary>
	protected List<UnitBase> m_touchingUnits = new List<UnitBase>();
	protected List<InfectedBase> m_touchingZombies = new List<InfectedBase>();

	public List<InfectedBase> TouchingZombies { get { return m_touchingZombies; } }
	
	public bool m_bPlacementCommitted { get; private set; }
	public int UpgradeLevel { get; private set; }
	
	/// <summary>
	/// Counts down in seconds while an upgrade is running; any value above zero means an upgrade is
	/// in progress.
	/// </summary>
	protected float m_upgradeTimer = 0.0f;
	
	/// <summary>
	/// Levels granted through ForceUpgrade rather than paid for; SellValue refunds only
	/// UpgradeLevel minus this count.
	/// </summary>
	private int m_forcedUpgrades;

    public virtual bool CanUpgrade { get { return (m_upgradeCostsTime != null && (UpgradeLevel < m_upgradeCostsTime.Length)); } }
    /// <summary>
    /// True when any level has a positive cost, which differs from CanUpgrade because levels may
    /// still remain even though all of them are free.
    /// </summary>
    public virtual bool IsUpgradable
    {
        get
        {
            if (m_upgradeCostsTime != null)
            {
                foreach (UpgradeCostsTime uct in m_upgradeCostsTime)
                {
                    if(uct.cost > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
    public virtual bool IsUpgrading { get { return m_upgradeTimer > 0.0f; } }
    public int UpgradeCost 
    { 
        get {  
            return (m_upgradeCostsTime == null || (m_upgradeCostsTime.Length <= UpgradeLevel) )
                 ? 0 
                 : m_upgradeCostsTime[UpgradeLevel - m_forcedUpgrades].cost; 
        }
    }

    
    
    /// <summary>
    /// Moves the level up or down by one without a timer, tracking the change in m_forcedUpgrades.
    /// Going down only undoes forced levels, so paid upgrades are never removed here.
    /// </summary>
    public void ForceUpgrade(bool bUp)
    {
        if(bUp)
        {
            if(CanUpgrade)
            {
                ++UpgradeLevel;
                ++m_forcedUpgrades;
                
                GenUpgradeText();
            }
        }
        else if(m_forcedUpgrades > 0)
        {
            --m_forcedUpgrades;
            UpgradeLevel = Mathf.Max(0, UpgradeLevel - 1);
            
            GenUpgradeText();
        }
    }
	
	/// <summary>
	/// Fraction of the current upgrade still remaining, because the timer counts down; for example,
	/// an upgradeTime of 5 with 2 seconds left gives 0.4. The level index is not advanced until the
	/// upgrade completes, so it still points at the running entry.
	/// </summary>
	public virtual float NormalizedUpgradeTime 
    { 
        get 
        { 
            if(m_upgradeCostsTime != null && IsUpgrading)
            {
                return m_upgradeTimer / m_upgradeCostsTime[UpgradeLevel].upgradeTime; 
            }
            
            return 0.0f;
        } 
    } 
	
	[HideInInspector]
	public int SellValue
	{
	    get
        {
            // Each term is truncated to int separately. For example, a cost of 10 with a sell
            // factor of 0.5 gives 5, and one paid upgrade costing 4 at an upgraded factor of 0.5
            // adds 2, for 7.
            int value = (int)((float)m_cost * LevelSetup.theLevel.m_sellFactor);
            
            for(int i = 0; i < (UpgradeLevel - m_forcedUpgrades); ++i)
            {
                value += (int)((float)m_upgradeCostsTime[i].cost * LevelSetup.theLevel.m_upgradedSellFactor);
            }
            
            return value;
	    }
	}

    /// <summary>
    /// Replaces the sequential ID that Awake assigned from ms_nextInstanceID.
    /// </summary>
    public void OverrideInstanceID(int id)
    {
        m_instanceID = id;
    }

    private static int ms_nextInstanceID = 1;
    private int m_instanceID;
    public int InstanceID
    {
        get
        {
            return m_instanceID;
        }
    }

    [System.Serializable]
    public class UpgradeCostsTime
    {
        public int cost;
        public float upgradeTime;

        public UpgradeCostsTime(int newCost, float newTime)
        {
            cost = newCost;
            upgradeTime = newTime;
        }
    }


	
	public enum SelectState { None, Selected, Invalid };

    /// <summary>
    /// A queued callback tied to the unit that owns it; the unit is checked before the callback
    /// runs.
    /// </summary>
    public class HumanAction
    {
        public delegate void ActionDelegate();

        public HumanBase unit;
        public ActionDelegate func;
        public bool m_bActive;

        public HumanAction(HumanBase inunit, ActionDelegate infunc)
        {
            unit = inunit;
            func = infunc;
        }
    }

    public static Scheduler<HumanAction> actionScheduler;

    public static void InitHumanScheduler(int howmany)
    {
        actionScheduler = new Scheduler<HumanAction>(howmany);
    }

    /// <summary>
    /// Runs up to howmany queued actions and returns early once the queue is empty. An action whose
    /// unit is null or has been destroyed (Unity's overloaded equality treats destroyed objects as
    /// null) is dropped without running and does not use up the budget.
    /// </summary>
    public static void PumpHumanScheduler(int howmany)
    {
        int ii = 0;
        while(ii < howmany)
        {
            if(actionScheduler.Pending)
            {
                HumanAction act = actionScheduler.PopSchedule();

                if(act.unit != null)
                {
                    act.func();
                    ++ii;
                }
            }
            else
            {
                return;
            }
        }
    }

	// Use this for initialization
    public override void Awake()
    {
        base.Awake();
        
        m_instanceID = ms_nextInstanceID++;
        // Tagging at Awake lets other code find humans by the HUMAN_TAG tag.
        gameObject.tag = HUMAN_TAG;
    }

    public override void Start()
    {
        // Collects the attached components before base.Start, so any logic the base start runs
        // already sees the full list; this overwrites whatever the inspector array held.
        m_humanComponents = GetComponents<HumanBaseComponent>();
        
        base.Start();
        
        // Any unit that reaches Start counts as committed until RevokePlacement is called.
        m_bPlacementCommitted = true;
    }
	
	public override void OnDestroy()
	{
	    base.OnDestroy();
    
        // Drops references on destruction; later calls that use m_touchingUnits or
        // m_touchingZombies would then hit null lists.
        m_placementSounds = null;
        m_zombieReplacement = null;
        m_touchingUnits = null;
        m_touchingZombies = null;
        m_player = null;
    }
    
    public override void OnDisable()
    {
        base.OnDisable();
        
        // Only units other than HumanVIP and Power_PlacementProxy count toward the level's human
        // total, and OnEnable applies the same filter so the increments and decrements stay
        // balanced.
        if(LevelSetup.theLevel != null && !(this is HumanVIP) && !(this is Power_PlacementProxy))
        {
            LevelSetup.theLevel.DecrHumans(this);
        }

        // Unity calls OnEnable before Start, so the component array may not be filled yet; the
        // null checks cover that case.
        if(m_humanComponents != null)
        {
            foreach(HumanBaseComponent comp in m_humanComponents)
            {
                comp.enabled = false;
            }
        }
    }
    
    public override void OnEnable()
    {
        base.OnEnable();
        
        GenUpgradeText();
        
        if(LevelSetup.theLevel != null && !(this is HumanVIP) && !(this is Power_PlacementProxy))
        {
            LevelSetup.theLevel.IncrHumans(this);
        }

        if(m_humanComponents != null)
        {
            foreach(HumanBaseComponent comp in m_humanComponents)
            {
                comp.enabled = true;
            }
        }
    }

    	 
	/// <summary>
	/// Commits when forced or when nothing overlaps; otherwise the previous commit state is kept.
	/// The NavTarget is marked valid either way, and components receive OnCommitPlacement only if
	/// the unit ends up committed. The return value reports the final state.
	/// </summary>
	public virtual bool CommitPlacement(bool bForce)
	{
        if(bForce || !HasOverlappingHumans())
        {
            m_bPlacementCommitted = true;
            enabled = true;
        }
        
        NavTarget targ = gameObject.GetComponent<NavTarget>();
        if(targ != null)
        {
            targ.Valid = true;
        }
        
        if(m_bPlacementCommitted)
        {
            foreach(HumanBaseComponent comp in m_humanComponents)
            {
                comp.OnCommitPlacement();
            }
        }
        
        return m_bPlacementCommitted;
	}
	
	public void RevokePlacement()
	{
	    m_bPlacementCommitted = false;
	    enabled = false;
	}
	
    /// <summary>
    /// A collider can supply a UnitBase, an InfectedBase or neither, and each list is filled on its
    /// own. Components are notified only after commit, and they can receive a null instigator.
    /// </summary>
    protected virtual void OnTriggerEnter(Collider other)
    {
        UnitBase instigator = other.GetComponent<UnitBase>();
        
        if(instigator != null)
        {
            m_touchingUnits.Add(instigator);
        }
        
        InfectedBase zombo = other.GetComponent<InfectedBase>();
        if(zombo != null)
        {
        	m_touchingZombies.Add(zombo);
        }

        if(m_bPlacementCommitted)
        {
            foreach(HumanBaseComponent comp in m_humanComponents)
            {
                comp.OnOwnerTriggerEnter(instigator);
            }
        }
    }
    
    /// <summary>
    /// Components are not notified on exit; only the touching lists are updated.
    /// </summary>
    protected virtual void OnTriggerExit(Collider other)
    {
        UnitBase instigator = other.GetComponent<UnitBase>();
        
        if(instigator != null)
        {
            m_touchingUnits.Remove(instigator);
        }
        
		InfectedBase zombo = other.GetComponent<InfectedBase>();
        if(zombo != null)
        {
			m_touchingZombies.Remove(zombo);
        }
    }

    /// <summary>
    /// Reports overlap when the BoxCollider is not fully inside the nav mesh, or when any UnitBase
    /// is touching, human or not. Units without a BoxCollider skip the nav mesh test.
    /// </summary>
    public bool HasOverlappingHumans()
    {
        m_touchingUnits.RemoveAll(u => u == null);
 
        BoxCollider bc = gameObject.GetComponent<BoxCollider>();
        if(bc != null)
        {
            if(!Singleton<NavMesh>.Instance.ColliderInside(bc))
            {
                return true;
            }
        }
        return m_touchingUnits.Count > 0;
    }
    
    /// <summary>
    /// Starts the timer using the duration of the current level's entry and creates the bar that
    /// shows progress; UpgradeLevel only rises later, in UpgradeComplete.
    /// </summary>
    public void Upgrade()
    {
        if(m_upgradeCostsTime == null)
        {
            return;
        }
        else
        {
            m_upgradeTimer = m_upgradeCostsTime[UpgradeLevel].upgradeTime;
            MakeHealthBar();
        }
    }
    
    /// <summary>
    /// Shows one plus sign per level, so level 3 displays "+++", placed 3 units above the unit; at
    /// level 0 the label is destroyed.
    /// </summary>
    private void GenUpgradeText()
    {
        if(UpgradeLevel > 0)
        {
            if(m_upgradeText == null)
            {
                m_upgradeText = HUDManager.Hud.GiveMeUpgradeText(gameObject);
                m_upgradeText.transform.localPosition = new Vector3(0.0f, 3f, 0.0f);
            }
            
            string upgradeString = string.Empty;
            
            for(int i = 0; i < UpgradeLevel; ++i)
            {
                upgradeString += "+"; 
            }
            
            m_upgradeText.Text = upgradeString;
        }
        else if(m_upgradeText != null)
        {
            Destroy(m_upgradeText.gameObject);
            m_upgradeText = null;
        }
    }

    /// <summary>
    /// Components are told before the level increments, so they still see the previous level. The
    /// level-wide upgraded count rises only on a unit's first upgrade.
    /// </summary>
    protected virtual void UpgradeComplete()
    {
        if(UpgradeLevel == 0)
        {
            ++LevelSetup.theLevel.m_TotalHumansUpgraded;
        }
        
        foreach(HumanBaseComponent comp in m_humanComponents)
        {
            comp.OnUpgradeComplete();
        }

        ++UpgradeLevel;
        
        GenUpgradeText();
    }
    
    public const int HUMAN_LAYER_IDX = 11;
    /// <summary>
    /// Bitmask for layer 11, that is 2048, for use in physics layer masks.
    /// </summary>
    public const int HUMAN_LAYER = 1 << HUMAN_LAYER_IDX;
    public const string HUMAN_TAG = "Human";
    /// <summary>
    /// Health fraction at or below which a missing bar is created; between this value and full
    /// health an existing bar is left as it is.
    /// </summary>
    public const float NORMHEALTH_TO_SHOW_BAR = 0.9f; 
    
    public override void Update()
    {
        base.Update();
        
        foreach(HumanBaseComponent comp in m_humanComponents)
        {
            comp.UpdateHumanComponent();
        }
        
        // When the timer crosses zero within a frame, UpgradeComplete runs once, and the timer
        // then stays at or below zero until Upgrade is called again.
        if(m_upgradeTimer > 0.0f)
        {
            m_upgradeTimer -= Time.deltaTime;
            if(m_upgradeTimer <= 0.0f)
            {
                UpgradeComplete();
            }
        }
        
        UpdateBars();
        
        // Prunes destroyed units, which never send a trigger exit, so later overlap checks do not
        // count them.
        m_touchingUnits.RemoveAll(u => u == null);
    }
	
	protected virtual void UpdateBars()
	{
	    if(m_unitBars != null)
        {
            // The bar is removed only when no upgrade is running and health is full, so it stays
            // up for the whole upgrade.
            if(!IsUpgrading && NormalizedHealth >= 1.0f)
            {
                Destroy(m_unitBars.gameObject);
            }
        }
        else
        {
            if(NormalizedHealth <= NORMHEALTH_TO_SHOW_BAR) 
            {    
                MakeHealthBar(); 
            } 
        }
        
        if(m_upgradeText != null)
        {
            // Sets a fixed world rotation every frame so the label does not turn with the unit.
            m_upgradeText.transform.rotation = Quaternion.Euler(90, 0, 0);
        }
	}

    /// <summary>
    /// Picks the collider on UNIT_LAYER whose centre is nearest the point; the start value is
    /// radius squared plus 1 so that any hit can win. The result is that collider's HumanBase
    /// component, which is null if it has none.
    /// </summary>
    public static HumanBase HumanIsInTheWay(Vector3 point, float radius)
    {
        Collider[] check = Physics.OverlapSphere(point, radius, UNIT_LAYER);

        if(check.Length == 0)
        {
            return null;
        }

        float closest = (radius*radius)+1.0f;
        HumanBase closestHuman = null;

        for(int ii = 0; ii < check.Length; ++ii)
        {
            Vector3 otherpoint = check[ii].transform.position;
            float dist = (otherpoint-point).sqrMagnitude;
            if(dist <= closest) 
            {
                closest = dist;
                closestHuman = check[ii].gameObject.GetComponent<HumanBase>();
            }
        }

        return closestHuman;
    }
    
    public override void Die(UnitBase instigator)
    {
        base.Die(instigator);
        
        // A zombie is spawned only when the killer is infected and its m_spawnZombiesOnKills is
        // set.
        if(m_zombieReplacement != null && instigator is InfectedBase)
        {
            if (instigator != null && !((InfectedBase)instigator).m_spawnZombiesOnKills)
            {
                // this instigator shouldn't spawn new zombies
                return;
            }

            GameObject zomb = Instantiate(m_zombieReplacement, transform.position, transform.rotation) as GameObject;
            
            NavFollower navMesh = zomb.GetComponent<NavFollower>();
            zomb.name = "zombified " + gameObject.name;
            if(navMesh != null)
            {
                // The converted zombie joins the killer's emitter when it has one; otherwise it
                // joins the emitter found on the object tagged "Emitter".
                EmitCreeps emitter = null;
                NavFollower navComponent = null;
                if (instigator != null)
                {
                    navComponent = instigator.gameObject.GetComponent<NavFollower>();
                }
                if (navComponent != null)
                {
                    emitter = navComponent.Emitter;
                }
                if (emitter == null)
                {
                    emitter = GameObject.FindWithTag("Emitter").GetComponent<EmitCreeps>();
                }
                
                emitter.AddConverted(navMesh);
            }
        }
    }
    
    public override void TakeDamage(float amount, UnitBase instigator)
    {
        // Damage is ignored once the game is won, or while online after game over or after the
        // local player's game has ended.
        if(LevelSetup.theLevel.GameWon || (PhotonNetwork.connected && (LevelSetup.theLevel.GameOver || ( NetPlayer.LocalPlayer != null && NetPlayer.LocalPlayer.m_bGameEnded))))
        {
            return;
        }
        
        float oldHealth = m_currHealth;
        base.TakeDamage(amount, (UnitBase)instigator);
        
        // The level total is kept as a sum of health fractions. For example, with m_Health at 100
        // and health falling from 80 to 60, 0.2 is subtracted.
        LevelSetup.theLevel.m_TotalHumanHealth -= (oldHealth - m_currHealth)/m_Health;
    }
    
    public override void TakeFireDamagePerSecond(float amount, UnitBase instigator)
    {
        // This variant and TakeDamagePerSecond stop only on a win or an online game over; they do
        // not check the local player's ended state.
        if(LevelSetup.theLevel.GameWon || (PhotonNetwork.connected && LevelSetup.theLevel.GameOver))
        {
            return;
        }
        
        float oldHealth = m_currHealth;
        base.TakeFireDamagePerSecond(amount, (UnitBase)instigator);
        
        LevelSetup.theLevel.m_TotalHumanHealth -= (oldHealth - m_currHealth)/m_Health;
    }
    
    public override void TakeDamagePerSecond(float amount, UnitBase instigator)
    {
        if(LevelSetup.theLevel.GameWon || (PhotonNetwork.connected && LevelSetup.theLevel.GameOver))
        {
            return;
        }
        
        float oldHealth = m_currHealth;
        base.TakeDamagePerSecond(amount, (UnitBase)instigator);
        
        LevelSetup.theLevel.m_TotalHumanHealth -= (oldHealth - m_currHealth)/m_Health;
    }
    
    public override void AttackCallback(GameObject fxPrefab)
    {
        base.AttackCallback(fxPrefab);
        
        foreach(HumanBaseComponent comp in m_humanComponents)
        {
            comp.OnAttackCallback(fxPrefab);
        }
    }

    public Texture2D GetIconTexture()
    {
        return null;
    }

    public GameObject GetIcon()
    {
        return SingletonResource<IconManager>.Instance.GetHumanBaseIcon(this).gameObject;
    }

    public string GetDisplayName()
    {
        return UnitName;
    }

    public string GetInternalName()
    {
        return name;
    }

    public int GetPurchasableCost()
    {
        InfectedObjectCatalogue.UnitInfo purchaseData = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(this);
        // A consumable is free while a HumanPlacement instance exists and the level is not over;
        // otherwise the catalogue price applies, with the new-item discount when it is active.
        if (SingletonPhotonBehavior<HumanPlacement>.Instance != null &&
          !LevelSetup.theLevel.GameOver &&
          purchaseData.IsConsumable)
        {
            return 0;
        }
        int cost = purchaseData.costZollars;
        if (BuyConfirmManager.m_bNewItemDiscounted)
        {
            int dummy = 0;
            // The dummy reference lets DiscountValues change only the first currency.
            SingletonResource<GameConfig>.Instance.DiscountValues(ref cost, ref dummy);
        }

        return cost;
    }

    public int GetPurchasableSpecialCost()
    {
        InfectedObjectCatalogue.UnitInfo purchaseData = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(this);
        if (SingletonPhotonBehavior<HumanPlacement>.Instance != null &&
          !LevelSetup.theLevel.GameOver &&
          purchaseData.IsConsumable &&
          purchaseData.costSpecials == 0)
        {
            // When a consumable has no special-currency price, the zollar price is converted to
            // the special currency using m_ZollarsToZiomonds.
            return (int)(purchaseData.costZollars * SingletonResource<GameConfig>.Instance.m_ZollarsToZiomonds);
        }
        int dummy = 0;
        int cost = purchaseData.costSpecials;
        if (BuyConfirmManager.m_bNewItemDiscounted)
        {
            SingletonResource<GameConfig>.Instance.DiscountValues(ref dummy, ref cost);
        }

        return cost;
    }

    public int GetPurchasableUnlockNBuyCost()
    {
        InfectedObjectCatalogue.UnitInfo purchaseData = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(this);
        return purchaseData.costSpecialsForceUnlock;
    }

    public bool MakePurchase()
    {
        InfectedObjectCatalogue.UnitInfo purchaseData = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(this);
        // Passes both computed prices, so free consumables and discounts apply to the actual
        // purchase.
        return StoreHelpers.BuyCatalogueItem(purchaseData, GetPurchasableCost(), GetPurchasableSpecialCost());
    }

    public bool HasPurchased()
    {
        InfectedObjectCatalogue.UnitInfo purchaseData = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(this);
        return purchaseData.HasPurchased();
    }

    public bool IsConsumable()
    {
        InfectedObjectCatalogue.UnitInfo purchaseData = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(this);
        return purchaseData.IsConsumable;
    }

    public int GetConsumableCount()
    {
        InfectedObjectCatalogue.UnitInfo purchaseData = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(this);
        return purchaseData.consumableCount;
    }

    public bool IsUnlocked()
    {
        InfectedObjectCatalogue.UnitInfo purchaseData = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(this);
        return purchaseData.IsUnlocked();
    }

    public virtual bool IsUpgradeAvailable()
    {
        return false;
    }

    public int GetPlacementCost()
    {
        return m_cost;
    }

    public bool IsPlaceable(int fundsAvailable)
    {
        // Needs enough funds and room under the level's unit cap; for example, a cost of 3 with 3
        // funds available passes if m_TotalHumans is below m_maxUnits.
        return m_cost <= fundsAvailable
          && LevelSetup.theLevel.m_TotalHumans < LevelSetup.theLevel.m_maxUnits;
    }
}
