/*
 * Drives a two-page upgrade panel for one selected unit. ChangeUnit and BringIn set m_unit,
 * replace the unit icon and call UpdateData. UpdateData reads the running upgrade from the
 * player's "extra" node and refreshes the three attribute buttons and progress bars. An attribute
 * button reports its index through OnUIButtonPressed to start an upgrade. OnUpgradeNow sends an
 * UpgradePurchasable priced in ziomonds through the shared BuyConfirmManager, and its confirmation
 * forces the upgrade. BringInUpgradeComplete shows page 1 with the finished attribute.
 */
using UnityEngine;

/// <summary>
/// Manages the upgrade panel.
///		- selecting infected unit to upgrade
///		- showing current state of available unit upgrade
///		- allow upgrade in a category
///		- buying a "force upgrade now"
/// </summary>
public class UpgradePanelManager : SingletonResource<UpgradePanelManager>, IUIButtonResponder 
{
	/// <summary>
	/// Purchasable used to force the running upgrade. Only m_ziomonds carries a price; it reports
	/// no icon, is always unlocked and never counts as purchased, so it can be bought again.
	/// </summary>
	public class UpgradePurchasable : IPurchasable
	{
		public int 		m_ziomonds;
		public string 	m_itemName;
		LocalizedString str = new LocalizedString("Force Upgrade");
		
		public Texture2D GetIconTexture()
		{
			return null;
		}
		
		public GameObject GetIcon()
		{
			return null;
		}
		
		public string GetDisplayName()
		{
			return (string)str;
		}
	
		public string GetInternalName()
		{
			return "ForceUpgrade_" + m_itemName;
		}
		
		public int GetPurchasableCost()
		{
			return 0;
		}
		
		public int GetPurchasableSpecialCost()
		{
			return m_ziomonds;
		}
		
		public int GetPurchasableUnlockNBuyCost()
		{
			return m_ziomonds;
		}
		
		public bool IsConsumable()
		{
			return false;
		}
		
		public int GetConsumableCount()
		{
			return 0;
		}
	
		public bool MakePurchase()
		{
			// The price is checked against the "specials" balance. For example, a price of 30
			// against a balance of 20 opens UIZollarManager for the target amount and returns
			// false without charging.
			if(m_ziomonds > PlayerUser.Instance.PlayerData["specials"].AsInt())
			{
				if(UIZollarManager.Instance != null)
				{
					UIZollarManager.Instance.BringInTargeted(0, m_ziomonds, (string)str);
				}
				return false;
			}
			// Deducts by passing the negated price as the second AddCurrency amount.
			PlayerUser.Instance.AddCurrency(0, -m_ziomonds);
			return true;
		}
		
		public bool HasPurchased()
		{
			return false;
		}
		
		public bool IsUnlocked()
		{
			return true;
		}
		
		public bool IsUpgradeAvailable()
		{
			return false;
		}
	};		
	
	
	public SpriteText 	m_currentlyUpgradingLabel;
	public SpriteText 	m_missionsLeftLabel;
	public UIButton 	m_upgradeNowButton;
	public UIButton[] 	m_upgradeButtons;
	public SimpleSprite m_infectedIconSprite; 
	public SimpleSprite m_finishedIconSprite; 
	public UIProgressBar[]	m_progressBars;
	public SpriteText m_lastUpgradeAttributeLabel;

	/// <summary>
	/// The unit we're dealing with.
	/// </summary>
	private HumanBase 	m_unit;
	/// <summary>
	/// The single icon currently shown on either page; it is destroyed before a replacement is
	/// made.
	/// </summary>
	private SpriteRoot 	m_iconSprite;	
	private UpgradePurchasable 		m_upgradePurchasable;
	
	void Awake()
	{
		for(int i = 0; i < m_upgradeButtons.Length; ++i)
		{
			// Each button's id is its array index, which OnUIButtonPressed casts to
			// eUpgradeAttributes, so the button order must follow that enum.
			m_upgradeButtons[i].m_clickResponder = this;
			m_upgradeButtons[i].m_buttonId = i;
		}
		// One instance is reused, and UpdateData rewrites its price.
		m_upgradePurchasable = new UpgradePurchasable();
	}



	/// <summary>
	/// Updates with the new unit selected.
	/// </summary>
	public void ChangeUnit( HumanBase unit )
	{
		m_unit = unit;
		if(m_iconSprite != null)
			GameObject.Destroy(m_iconSprite.gameObject);
		
		SpriteRoot iconSprite = IconManager.Instance.GetHumanBaseIcon(unit);
		// The new icon takes the placeholder's size, position and layer.
		iconSprite.SetSize(m_infectedIconSprite.width, m_infectedIconSprite.height);	
		iconSprite.transform.parent = m_infectedIconSprite.transform;
		iconSprite.transform.localPosition = Vector3.zero;
		iconSprite.gameObject.layer = m_infectedIconSprite.gameObject.layer;
		
		m_iconSprite = iconSprite;		
		
		UpdateData();
	}
	
	/// <summary>
	/// When the complete OK button is pushed.
	/// </summary>
	public void OnCompleteOK()
	{
		// Returns to page 0 with the same unit.
		BringIn(m_unit);		
	}
	
	public void BringInUpgradeComplete( HumanBase unit )
	{
		// Page 1 is the completion view. The attribute comes from "upgunitattr" and is shown by
		// its enum name; UpdateData is not run here.
		GetComponent<UIPanelManager>().BringIn(1);
		m_unit = unit;
		
		int nAttribute = PlayerUser.Instance.PlayerData["extra"]["upgunitattr"].AsInt();
		m_lastUpgradeAttributeLabel.Text = ((InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes)nAttribute).ToString();
		
		if(m_iconSprite != null)
			GameObject.Destroy(m_iconSprite.gameObject);
		
		SpriteRoot iconSprite = IconManager.Instance.GetHumanBaseIcon(unit);
		iconSprite.SetSize(m_finishedIconSprite.width, m_finishedIconSprite.height);	
		iconSprite.transform.parent = m_finishedIconSprite.transform;
		iconSprite.transform.localPosition = Vector3.zero;
		iconSprite.gameObject.layer = m_finishedIconSprite.gameObject.layer;
		
		m_iconSprite = iconSprite;			
	}
	
	public void BringIn( HumanBase unit )
	{
		// Switches to page 0 first, then loads the unit.
		GetComponent<UIPanelManager>().BringIn(0);
		ChangeUnit(unit);
	}

	public void UpdateData()
	{
		EvvolorNode upgradeNode = PlayerUser.Instance.PlayerData["extra"];
		
		string activeUnit = upgradeNode["upgunit"].AsString();
		// An empty "upgunit" means no upgrade is running, so the labels show "nothing" and "0" and
		// the upgrade-now button is hidden.
		if(activeUnit.Length > 0)
		{
			InfectedObjectCatalogue.UnitInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(activeUnit);
			
			InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes upgradingAttribute = (InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes)upgradeNode["upgunitattr"].AsInt();
			int attributeMissions = upgradeNode["upgprog"].AsInt();
			
			m_currentlyUpgradingLabel.Text = info.GetObjectDisplayName() + ", " + upgradingAttribute.ToString();
			m_missionsLeftLabel.Text = attributeMissions.ToString();
			
			info = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(activeUnit);
			m_upgradeNowButton.gameObject.SetActiveRecursively(true);
			// Priced for the unit and attribute that are being upgraded, not for the selected
			// m_unit.
			m_upgradePurchasable.m_ziomonds = info.GetUpgradeNowCost(upgradingAttribute);
			m_upgradeNowButton.Text = m_upgradePurchasable.m_ziomonds.ToString();
		}
		else
		{
			m_currentlyUpgradingLabel.Text = "nothing";
			m_missionsLeftLabel.Text = "0";
			m_upgradeNowButton.gameObject.SetActiveRecursively(false);
		}
			
		// update all the attribute buttons
		InfectedObjectCatalogue.UnitInfo unitInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(m_unit);
		// Three attributes are fixed, so m_upgradeButtons and m_progressBars need at least three
		// entries.
		for(int i = 0; i < 3; ++i)
		{
			int level = unitInfo.GetUpgradedLevel((InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes)i);
			
			
			// For example, with m_maxUpgrades 5, level 2 shows "2" and a bar at 0.4. Level 5, or a
			// unit that is not available, hides the button and labels it "5(max)".
			if(level >= SingletonResource<InfectedObjectCatalogue>.Instance.m_maxUpgrades || !unitInfo.IsAvailable(true) )
			{
				m_upgradeButtons[i].gameObject.SetActiveRecursively(false);
				m_upgradeButtons[i].Text = level.ToString() + "(max)";
			}
			else
			{
				m_upgradeButtons[i].gameObject.SetActiveRecursively(true);
				m_upgradeButtons[i].Text = level.ToString();
			}
			
			// The float casts avoid integer division, which would leave the bar at 0 until the
			// maximum.
			m_progressBars[i].Value = (float)level / (float)SingletonResource<InfectedObjectCatalogue>.Instance.m_maxUpgrades;
		}
	}
	
	public void OnUpgradeNow()
	{
		BuyConfirmManager buyConfirmManager = UIZollarManager.Instance.m_buyConfirmManager;
		// This replaces any earlier confirmation callback on the shared manager.
		buyConfirmManager.SetItem(m_upgradePurchasable, "Upgrade");
		buyConfirmManager.m_buyConfirmedDelegate = 
			new BuyConfirmManager.GenericDelegate(this.OnUpgradeNowConfirmed);
		buyConfirmManager.BuyImmediate();
	}
	
	public void OnUpgradeNowConfirmed()
	{
		// Runs only after the purchase is confirmed, then refreshes the labels.
		SingletonResource<InfectedObjectCatalogue>.Instance.ForceUpgradeNow();
		UpdateData();
	}

	/// <summary>
	/// Buys the upgrade.
	/// </summary>
	/// <param name='buttonID'>
	/// Button I.
	/// </param>
	public void OnUIButtonPressed( int buttonID )
	{
		InfectedObjectCatalogue.UnitInfo unitInfo = 
			SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(m_unit);
		
		// Starts upgrading the attribute matching the button index for m_unit, so ChangeUnit must
		// have run first.
		unitInfo.StartUpgrading((InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes)buttonID);
		UpdateData();
	}
}
