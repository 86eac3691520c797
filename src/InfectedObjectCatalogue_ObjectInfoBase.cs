public partial class InfectedObjectCatalogue
{
    /// <summary>
    /// Base for catalogue entries. The public fields are the per-object settings, while unlock,
    /// purchase and consumable state is read and written in the player's "extra" node. Those keys
    /// are a tag plus GetObjectName(), so each object's name keeps its keys apart from every other
    /// object's.
    /// </summary>
    public abstract class ObjectInfoBase
    {
        /// <summary>
        /// The unlocked key holds 1 right after an unlock, marking it recently unlocked, and 2 once
        /// ClearRecentlyUnlocked has run.
        /// </summary>
        public const string unlocked_tag = "_unlock_";
        public const string bought_tag = "_btUnit_";
        public const string consumable_tag = "_consCnt_";
        public const string upgrade_tag = "_upg";
            
        public int unlockedAtLevel; //the level at which this object is unlocked. Zero means independently unlocked
        public int costZollars;
        public int costSpecials;
        public int costSpecialsForceUnlock;

        public int consumableCount;// a "consumable is one that can be thrown in the game - eg a mine", and you need to purchase an initial amount. > 0 means special "consumable" item
        public bool bWhaleItem; //a purchase that is always available

        public string unlockedByMission; // alternative form of unlocking by specific mission
        public string unlockedByGoal;
        public int inventoryOrder;
        public string specialPurchaseHack;

        public delegate void ConsumableChangeDelegate();
        /// <summary>
        /// Called after every write to CurrentConsumableCount, including the one made inside
        /// Bought.
        /// </summary>
        public ConsumableChangeDelegate m_consumableChangeDelegate;

        public abstract string GetObjectName();
        public abstract string GetObjectDisplayName();
        public abstract void UnlockSpecialHack();
        
        protected ObjectInfoBase()
        {
        }

        public bool IsSpecialPurchaseHack
        {
            // The hack string is the method name that UnlockSpecialHack invokes; an empty string
            // means there is none.
            get { return specialPurchaseHack.Length > 0; }
        }

        public bool RequiresPurchase
        {
            get { return costZollars > 0 || costSpecials > 0; }
        }

        public int CurrentConsumableCount
        {
            get
            {
                return PlayerUser.Instance.PlayerData["extra"][consumable_tag + GetObjectName()].AsInt();
            }
            set
            {
                // Negative values are clamped, so setting -3 stores 0 before the delegate fires.
                int res = UnityEngine.Mathf.Max (0, value);
                PlayerUser.Instance.PlayerData["extra"][consumable_tag + GetObjectName()].SetValue (res);
                if (m_consumableChangeDelegate != null) m_consumableChangeDelegate();
            }
        }

        public bool IsConsumable {get {return consumableCount > 0;}}

        /// <summary>
        /// Records the purchase, adds consumableCount to the stored stock (0 for non-consumables,
        /// leaving it unchanged) and runs any hack. Each call adds stock again; for example, a mine
        /// pack of 5 bought twice gives 10.
        /// </summary>
        public void Bought()
        {
            PlayerUser.Instance.PlayerData["extra"][bought_tag + GetObjectName()].SetValue (1);
            CurrentConsumableCount += consumableCount;
            if (specialPurchaseHack.Length > 0)
            {
                UnlockSpecialHack();
            }
        }
        
        public bool IsRecentlyUnlocked
        {
            get
            {
                // Only 1 counts, because 2 means unlocked but already seen.
                return PlayerUser.Instance.PlayerData["extra"][unlocked_tag + GetObjectName()].AsInt() == 1;
            }
        }
        
        public void ClearRecentlyUnlocked()
        {
            if (IsRecentlyUnlocked)
            {
                PlayerUser.Instance.PlayerData["extra"][unlocked_tag + GetObjectName()].SetValue(2);
            }
        }

        /// <summary>
        /// Shared by the TryUnlock paths: it writes the flag as 1, adds 1 to
        /// GoalsManager.UnlockedLoaded and returns true so callers can return its result directly.
        /// </summary>
        bool UnlockHelper()
        {
            PlayerUser.Instance.PlayerData["extra"][unlocked_tag + GetObjectName()].SetValue (1);

            GoalsManager.UnlockedLoaded.Add(1);

            return true;
        }
        
        public void ForceUnlock()
        {
            EvvolorNode res = PlayerUser.Instance.PlayerData["extra"];
            
            // Skipping the write when already unlocked keeps a seen value of 2 from being reset to
            // 1.
            if (!IsUnlocked())
            {
                res[unlocked_tag + GetObjectName()].SetValue (1);
            }
        
            // Paid items are also marked bought, which grants their consumables and hack without
            // any cost being taken here.
            if (IsPurchasable())
            {
                Bought();
            }

            GoalsManager.UnlockedLoaded.Add(1);
        }

        /// <summary>
        /// Level-unlocked items unlock only on the call where the level crosses the threshold.
        /// Example: with unlockedAtLevel 5, oldLevel 4 and level 6 unlock the item, but oldLevel 5
        /// returns false. Mission-unlocked items unlock on a matching goal or mission name.
        /// </summary>
        public bool TryUnlock(int oldLevel, int level, string mission, string[] goals) 
        {
            // Ignoring consumables stops an unlocked consumable with no stock left from being
            // unlocked a second time.
            if (IsAvailable (bIgnoreConsumable:true)) return false; // don't unlock if we're already available
            if (unlockedByMission.Length == 0)
            {
                if (level >= unlockedAtLevel && oldLevel < unlockedAtLevel)
                {
                    return UnlockHelper();
                }
                return false;
            }
            //if we reach here we must be talking about a mission-unlocked guy
                
            //goals based unlocking is the new way...
            if (unlockedByGoal.Length > 0 && goals != null) //goals can be null when scenes switch
            {
                foreach (string g in goals)
                {
                    if (g == unlockedByGoal)
                    {
                        return UnlockHelper();
                    }
                }
            }
                
            //old way mission-based unlocking
            if (unlockedByMission.Length > 0 && unlockedByMission == mission)
            {
                return UnlockHelper();
            }
            
            return false;
        }

        /// <summary>
        /// Checks run in order: the debug flag, a purchase, then the stored flag. After that, a
        /// known goal alone decides the result. A mission-only item is then locked, and any other
        /// item compares the player level against unlockedAtLevel. Without PlayerData the level is
        /// 0, so only an unlockedAtLevel of 0 or below passes.
        /// </summary>
        public bool IsUnlocked()
        {
            if (InfectedDebug.m_bUnlockAllUnits) 
            {
                return true;
            }

            if (HasPurchased())
            {
                return true;
            }
            
            if (PlayerUser.Instance.PlayerData["extra"][unlocked_tag + GetObjectName()].AsBool())
            {
                return true;
            }

            if (unlockedByGoal.Length > 0 && GoalsManager.Instance.ms_goalsData.ContainsKey(unlockedByGoal))
            {
                return GoalsManager.Instance.ms_goalsData[unlockedByGoal].IsUnlocked;
            }

            if (unlockedByMission.Length > 0)
            {
                return false; // available only by completing mission
            }
            
            int level = 0;
            if (PlayerUser.Instance.PlayerData != null)
            {
                level = PlayerUser.Instance.PlayerData["level"].AsInt();
            }
            if (level >= unlockedAtLevel)
            {
                return true;
            }
            return false;
        }
        
        public bool HasPurchased()
        {
            return PlayerUser.Instance.PlayerData["extra"][bought_tag + GetObjectName()].AsBool();
        }

        /// <summary>
        /// Paid items need a purchase and free items need an unlock. A consumable also needs stock
        /// above zero unless bIgnoreConsumable is set.
        /// </summary>
        public bool IsAvailable(bool bIgnoreConsumable = false) 
        {
            if (InfectedDebug.m_bAllUnitsAvailable)
            {
                return true;
            }
            
            if (!bIgnoreConsumable && IsConsumable && CurrentConsumableCount <= 0)
            {
                return false;
            }
            
            if (costZollars > 0 || costSpecials > 0)
            {
                return HasPurchased();
            }
            
            return IsUnlocked();
        }
    
        public bool IsPurchasable ()
        {
            // Free items are never purchasable; paid ones become purchasable once unlocked.
            if (costZollars <= 0 && costSpecials <= 0) return false;
            return IsUnlocked();
        }

        protected string GetGoalsDesc()
        {
            string unlockedString;
            string desc;
            // Only the description is used; the unlock string from the goal is discarded.
            GoalsManager.Instance.GetInfoStringsForGoal(unlockedByGoal, out unlockedString, out desc);
            return desc;
        }
        public virtual string GetFullDesc()
        {
            return string.Empty;
        }
        public virtual void CleanUp()
        {
        }
    }
}
