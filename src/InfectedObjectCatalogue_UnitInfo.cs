/*
 * Catalogue entry for a HumanBase unit that adds per-attribute upgrades and masking. Upgrade
 * levels are stored per unit and attribute in the "extra" node, under the unit name plus "_upg"
 * plus the attribute number. StartUpgrading writes the pending upgrade that the catalogue counts
 * down, CompleteUpgrade raises the level, and GetUpgradedMult turns a level into a stat
 * multiplier. Masking follows the chain of maskedByUnit links through the catalogue, caching the
 * next entry in the chain.
 */
using System;
using UnityEngine;

public partial class InfectedObjectCatalogue
{
    [Serializable]
    public class UnitInfo : ObjectInfoBase
    {
        public HumanBase unit;
        public HumanBase maskedByUnit;


        // #upgrade
        public int upgradeAccelZiomonds;
        /// <summary>
        /// Steps needed at upgrade level 0; StartUpgrading scales this by upgradeCostMultPerLevel
        /// raised to the current level.
        /// </summary>
        public int upgradeNumMissions;
        public float upgradeCostMultPerLevel; // this gets applied for each upgrade so we can grow the cost with each level
        public float upgradeHealthPercIncr;
        public float upgradeDmgPercIncr;
        public float upgradeRangePercIncr;

        // we cache for performance
        UnitInfo maskedByUnitInfo;

        public UnitInfo(HumanBase obj)
        {
            unit = obj;
        }

        // #upgrade
        public enum eUpgradeAttributes
        {
            Health,
            Range,
            Damage,
            /// <summary>
            /// A count marker rather than an attribute; GetUpgradedMult returns 1 for it.
            /// </summary>
            NUMATTRIBUTES
        }

        public int GetUpgradeNowCost(eUpgradeAttributes attribute)
        {
            int n = PlayerUser.Instance.PlayerData["extra"][unit.name + upgrade_tag + (int)attribute].AsInt() + 1; // +1 because we want the cost to buy the next upgrade
            // Priced at the next level. Example: a stored level of 2 gives n 3, and with
            // upgradeAccelZiomonds 10 and multiplier 1.5 the result is 10 × 3.375 = 33.75,
            // truncated to 33.
            return (int)(upgradeAccelZiomonds * Mathf.Pow(upgradeCostMultPerLevel, n));
        }

        public void StartUpgrading(eUpgradeAttributes attribute)
        {
            EvvolorNode extraNode = PlayerUser.Instance.PlayerData["extra"];

            // the cost should be based on the current level of upgrade, so they get more expensive to level as you progress to get more power
            // note that this means that we can only be upgrading one item at a given attribute at a time
            int n = extraNode[unit.name + upgrade_tag + (int)attribute].AsInt();
            // Example: with upgradeNumMissions 4 and multiplier 1.5, level 0 gives 4 steps and
            // level 2 gives 9, since 4 × 2.25 truncates to 9.
            float mult = Mathf.Pow(upgradeCostMultPerLevel, n);

            // Overwrites any pending upgrade of any unit, because the three keys are shared.
            extraNode[upgrade_progress].SetValue((int)(upgradeNumMissions * mult));
            extraNode[upgrade_unit_tag].SetValue(unit.name);
            extraNode[upgrade_unit_attr_tag].SetValue((int)attribute);
        }

        public void CompleteUpgrade(eUpgradeAttributes attribute)
        {
            EvvolorNode extraNode = PlayerUser.Instance.PlayerData["extra"];
            int upgradeLevel = extraNode[unit.name + upgrade_tag + (int)attribute].AsInt();
            upgradeLevel++; // we've just completed a new upgrade so increment
            extraNode[unit.name + upgrade_tag + (int)attribute].SetValue(upgradeLevel);
            // GameConfig is told to refresh this unit after the new level is stored.
            GameConfig.Instance.UpdateFightingUnits(unit.name);
        }

        public int GetUpgradedLevel(eUpgradeAttributes attribute)
        {
            EvvolorNode extraNode = PlayerUser.Instance.PlayerData["extra"];
            int upgradeLevel = extraNode[unit.name + upgrade_tag + (int)attribute].AsInt();
            return upgradeLevel;
        }

        public float GetUpgradedMult(eUpgradeAttributes attribute)
        {
            EvvolorNode extraNode = PlayerUser.Instance.PlayerData["extra"];
            float mult = 1.0f;
            int upgradeLevel = extraNode[unit.name + upgrade_tag + (int)attribute].AsInt();
            // The growth is linear in level. Example: level 3 with upgradeHealthPercIncr 0.1 gives
            // 1.3.
            switch (attribute)
            {
                case eUpgradeAttributes.Health: mult = 1.0f + upgradeHealthPercIncr * upgradeLevel; break;
                case eUpgradeAttributes.Damage: mult = 1.0f + upgradeDmgPercIncr * upgradeLevel; break;
                case eUpgradeAttributes.Range: mult = 1.0f + upgradeRangePercIncr * upgradeLevel; break;
            }
            return mult;
        }

        public override string GetObjectName() {return unit.name;}
        public override string GetObjectDisplayName() { return unit.UnitName; }
        public override string GetFullDesc()
        {
            if (unlockedByGoal.Length > 0)
            {
                return GetGoalsDesc();
            }
        
            return unit.m_unitDesc;
        }
        
        public override void UnlockSpecialHack()
        {
            ((MonoBehaviour)unit).GetComponent<HumanSpecialPurchases>().Invoke (specialPurchaseHack, 0);
        }
        
        /// <summary>
        /// True if the unit is the direct masker or masks any entry further up the chain. Each step
        /// recurses, so the links must end without looping back.
        /// </summary>
        public bool IsMaskedBy(HumanBase unit)
        {
            if (maskedByUnit == null) return false;
            if (unit == maskedByUnit) 
            {
                return true;
            }
            if (maskedByUnitInfo == null)
            {
                // A masker missing from the catalogue leaves the cache null, so the lookup is
                // repeated and false is returned on each call.
                maskedByUnitInfo = InfectedObjectCatalogue.Instance.GetUnitInfo (maskedByUnit);
            }
            if (maskedByUnitInfo == null) return false;
            
            return maskedByUnitInfo.IsMaskedBy (unit);
        }
        
        public bool IsMasked()
        {
            if (maskedByUnit == null) return false;
            if (maskedByUnitInfo == null)
            {
                maskedByUnitInfo = InfectedObjectCatalogue.Instance.GetUnitInfo (maskedByUnit);
            }
            if (maskedByUnitInfo == null) return false;
            
            // Masked if the masker is available, ignoring its stock, or is itself masked further
            // up the chain.
            return maskedByUnitInfo.IsAvailable(bIgnoreConsumable:true) || maskedByUnitInfo.IsMasked();
        }
        
        override public void CleanUp()
        {
            base.CleanUp();
            unit = null;
            maskedByUnit = null;
            maskedByUnitInfo = null;
        }
    }
}
