/*
 * Holds the store items that the player can buy, and applies their unlock rules and prices. Each
 * catalogue registers with MktItemAssetsManager in Awake and removes itself in OnDisable. In Start
 * it fills in each item's hash and required body name, applies prices from GameConfig, and raises
 * ms_marketChangedEvent. Purchase state comes from MktZombieSave, player level and flags come from
 * PlayerUser, and goal unlocks come from GoalsManager.
 */
using UnityEngine;
using System.Collections.Generic;


public class MktItemCatalogue : MonoBehaviour
{
    [System.Serializable]
    public class ItemDefinition : IPurchasable
    {
        public MktItemCatalogue.eCategory cat;
        public string internalName;
        public LocalizedString itemName;
        public LocalizedString desc;
        public int price;
        public int specialPrice;
        public int unlockNBuyPrice;
		public int minPlayerLevel;
        public string unlockedByGoal;
        public Texture2D iconTex;
        [HideInInspector] public int hashID; //based on "itemName"
        public string itemLogicName;
        [HideInInspector] public string requiredBodyName;
		
		public bool IsUnlocked()
		{
			// A purchased item counts as unlocked. Otherwise a non-empty goal name decides alone,
			// and the level check applies only to items with no goal.
			if( HasPurchased() )
				return true;
			
            if (unlockedByGoal.Length > 0)
            {
                return UnlockedByGoal();
            }
            else
            {
                if (minPlayerLevel <= PlayerUser.Instance.PlayerData["level"].AsInt())
                    return true;
            }
			
			return false;
		}

        public string GetFullDesc()
        {
            // Items locked by a goal get a second line appended with the goal's requirement and
            // progress.
            if (!IsUnlocked() && unlockedByGoal.Length > 0)
            {
                string sNeededToUnlock;
                string sProgress;
                GoalsManager.Instance.GetInfoStringsForGoal(unlockedByGoal, out sNeededToUnlock, out sProgress);

                return desc.ToString() + "\n\r" + sNeededToUnlock + ": " + sProgress;
            }
            else
            {
                return desc;
            }
        }


        public bool UnlockedByGoal()
        {
            // This is false when the goal name is empty, when the goal is unknown to GoalsManager,
            // or when it is not yet unlocked.
            if (unlockedByGoal.Length > 0 && GoalsManager.Instance.ms_goalsData.ContainsKey(unlockedByGoal) && GoalsManager.Instance.ms_goalsData[unlockedByGoal].IsUnlocked)
            {
                return true;
            }
            return false;
            
        }
		
		public bool IsRecentlyUnlocked{
			get{
				return (PlayerUser.Instance.PlayerData["extra"]["itm_" + internalName].AsBool());
			}
		}
		
		public void SetNewUnlock( bool bIsNew )
		{
			// The flag is stored under "itm_" plus the internal name. Clearing it writes an empty
			// string and setting it writes 1.
			if( !bIsNew )
				PlayerUser.Instance.PlayerData["extra"]["itm_" + internalName].SetValue( string.Empty );
			else
				PlayerUser.Instance.PlayerData["extra"]["itm_" + internalName].SetValue( 1 );
		}

        public Texture2D GetIconTexture()
        {
            return iconTex;
        }

        public GameObject GetIcon()
        {
            return null;
        }

        public string GetDisplayName()
        {
            return itemName;
        }
        public string GetInternalName()
        {
            return internalName;
        }
        public int GetPurchasableCost()
        {
            // Both prices go through DiscountValues so the discount sees the pair, but only the
            // regular price is returned here.
            int cost = this.price;
            int specialCost = this.specialPrice;

            // Only discount for new items.
            if (BuyConfirmManager.m_bNewItemDiscounted)
                SingletonResource<GameConfig>.Instance.DiscountValues(ref cost, ref specialCost);

            return cost;
        }
        public int GetPurchasableSpecialCost()
        {
            // Same discount pass as GetPurchasableCost, returning the special-currency price
            // instead.
            int cost = this.price;
            int specialCost = this.specialPrice;

            // Only discount for new items.
            if (BuyConfirmManager.m_bNewItemDiscounted)
                SingletonResource<GameConfig>.Instance.DiscountValues(ref cost, ref specialCost);

            return specialCost;
        }
        public int GetPurchasableUnlockNBuyCost()
        {
            return unlockNBuyPrice;
        }
        public bool MakePurchase()
        {
            int cost = this.price;
            int specialCost = this.specialPrice;
			// Buying a locked item charges nothing in regular currency and unlockNBuyPrice in
			// special currency.
			if( !IsUnlocked() )
			{
				cost = 0;
				specialCost = unlockNBuyPrice;
			}
			
            if (StoreHelpers.CanBuyPurchasableItem(this))
            {
                // Both currencies are deducted by adding negative amounts, and then the item is
                // recorded as purchased.
                PlayerUser.Instance.AddCurrency(-cost, -specialCost);
                MktZombieSave.MarkItemPurchased(this);
				
				return true;
            }
			else
			{
				// When funds are short, the currency prompt is shown for the missing cost. With no
				// prompt in the editor, the amount is granted instead, and the call still returns
				// false.
				if( (bool )UIZollarManager.Instance )
				{
					UIZollarManager.Instance.BringInTargeted( cost, specialCost, GetDisplayName() );
				}
				else if( Application.isEditor )
				{
					Debug.LogWarning( "In Editor mode in store... just give me a bit o cash" );
					PlayerUser.Instance.AddCurrency( cost, specialCost );
				}
					
			}
			
			return false;
        }

        public bool HasPurchased()
        {
            return MktZombieSave.GetItemIsPurchased(this);
        }
        public bool IsConsumable()
        {
            return false;
        }
        public int GetConsumableCount()
        {
            return 0;
        }
        public bool IsUpgradeAvailable()
        {
            return false;
        }
    }

    [System.Serializable]
    public enum eCategory
    {
        BODY,
        VIRUS,
        OUTFIT,
        NUM_CATEGORIES
    }

    public string m_requiredBodyName;
    public ItemDefinition[] m_items;
	
	public static int ziomandsForBuyAll = 500;
	
	

    void OnDestroy()
    {
        foreach (ItemDefinition def in m_items)
        {
         	def.iconTex = null;   
        }

        m_items = null;
        ms_marketChangedEvent = null;
    }

    void Awake()
    {
        SingletonResource<MktItemAssetsManager>.Instance.AddCatalogue(this);
    }

    void Start()
    {
        // Fill in some data.
        foreach (ItemDefinition item in m_items)
        {
            // hashID is taken from the localized item name. Every item also inherits the
            // catalogue's required body name.
            item.hashID = item.itemName.GetHashCode();
            item.requiredBodyName = m_requiredBodyName;
        }

        // Update Prices.
        UpdatePrices();

        // Inform that change has happened.
        if (ms_marketChangedEvent != null)
            ms_marketChangedEvent();
    }

    public void UpdatePrices()
    {
        if (SingletonResource<GameConfig>.Instance != null)
        {
            // Items with an entry in offerData keyed by internal name have their "zollars" and
            // "specials" prices replaced. Items without one keep whatever
            // GetValuesForCustomization left.
            Dictionary<string, EvvolorNode> offerData = SingletonResource<GameConfig>.Instance.m_offerData;
            foreach (ItemDefinition item in m_items)
            {
                SingletonResource<GameConfig>.Instance.GetValuesForCustomization(item);
                if (offerData.ContainsKey(item.internalName))
                {
                    EvvolorNode node = offerData[item.internalName];
                    item.price = node["zollars"].AsInt();
                    item.specialPrice = node["specials"].AsInt();
                }
            }
        }
    }

    void OnDisable()
    {
        if (SingletonResource<MktItemAssetsManager>.Exists())
        {
            if (SingletonResource<MktItemAssetsManager>.Instance.m_Catalogues != null)
            {
                SingletonResource<MktItemAssetsManager>.Instance.m_Catalogues.Remove(this);
            }
        }
    }

    public delegate void MarketChangedDelegate();
    public static MarketChangedDelegate ms_marketChangedEvent;
}
