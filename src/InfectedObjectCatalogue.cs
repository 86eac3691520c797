/*
 * Holds the catalogue of purchasable units and multiplayer attacks, along with other prefabs and
 * mission districts, and answers lookups over them by name or by object reference using linear
 * scans. A name-to-prefab dictionary is built lazily on the first FindPrefab call and reused after
 * that. The pending unit upgrade lives in the player's "extra" save node under the three tag keys
 * below. UnitInfo.StartUpgrading writes the unit name, attribute and step count, and
 * UpdateUpgrading counts that down one step per call, finishing the upgrade at zero. Since the
 * keys are single, only one upgrade can be pending at a time. OnDestroy releases every entry and
 * array.
 */
using System;
using System.Collections.Generic;

public partial class InfectedObjectCatalogue : SingletonResource<InfectedObjectCatalogue> 
{
    // #upgrade
    public const string upgrade_progress = "upgprog";
    public const string upgrade_unit_tag = "upgunit";
    public const string upgrade_unit_attr_tag = "upgunitattr";
    public int m_maxUpgrades;

    public UnitInfo[] m_units;
    public MPAttackInfo[] m_mpAttacks;
    public Power_Base[] m_InstaBuys;
    public UnityEngine.GameObject[] m_infectedUnits;
    public UnityEngine.GameObject[] m_otherObjects;
    /// <summary>
    /// Null until the first FindPrefab call builds it, and set back to null by OnDestroy.
    /// </summary>
    Dictionary <string, UnityEngine.GameObject> m_prefabLookup;
    public DistrictInfo[] m_missionDistricts; 
    
    void OnDestroy()
    {
        // Each entry's CleanUp drops its object references before the arrays themselves are
        // released; attack entries are null-checked one by one.
        foreach (UnitInfo i in m_units)
        {
            i.CleanUp();
        }
        m_units = null;
        
        foreach (MPAttackInfo i in m_mpAttacks)
        {
            if (i != null) i.CleanUp();
        }
        m_mpAttacks = null;
        m_InstaBuys = null;

        m_infectedUnits = null;
        m_otherObjects = null;
        
        if (m_prefabLookup != null)
        {
            m_prefabLookup.Clear();
            m_prefabLookup = null;
        }

        m_missionDistricts = null;
    }
    
    /// <summary>
    /// Exact name match; returns the first matching district, or null if none matches.
    /// </summary>
    public DistrictInfo GetDistrictInfoByName(string districtName)
    {
        foreach (DistrictInfo di in m_missionDistricts)
        {
            if (di.m_districtName == districtName)
            {
                return di;
            }
        }

        return null;
    }

    /// <summary>
    /// Matches missions by name, not by reference, so another instance with the same name still
    /// finds its district; the first district listing it wins.
    /// </summary>
    public DistrictInfo GetDistrictInfoFromMission(UISinglePlayerMission mission)
    {
        foreach (DistrictInfo di in m_missionDistricts)
        {
            foreach (UISinglePlayerMission mis in di.m_missions)
            {
                if (mis.name == mission.name)
                {
                    return di;
                }
            }
        }

        return null;
    }

    public UnitInfo GetUnitInfo(string unitName)
    {
        foreach (UnitInfo i in m_units)
        {
            if (i.unit.name == unitName)
            {
                return i;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Dispatches on the runtime type; an IPurchasable that is neither a HumanBase nor an
    /// MPAttackDef yields null.
    /// </summary>
    public ObjectInfoBase GetInfo (IPurchasable thing)
    {
        if (thing is HumanBase)
        {
            return GetUnitInfo (thing as HumanBase);
        }
        if (thing is MPAttackDef)
        {
            return GetAttackInfo (thing as MPAttackDef);
        }
        return null;
    }
    
    public ObjectInfoBase GetInfo (string name)
    {
        // Units are searched first, so if a unit and an attack share a name, the unit's entry is
        // returned.
        ObjectInfoBase res = GetUnitInfo (name);
        if (res == null) return GetAttackInfo (name);
        return res;
    }
    
    public UnitInfo GetUnitInfo(HumanBase unit)
    {
        foreach (UnitInfo i in m_units)
        {
            if (i.unit == unit)
            {
                return i;
            }
        }
        return null;
    }
    
    public MPAttackInfo GetAttackInfo(MPAttackDef attack)
    {
        foreach (MPAttackInfo i in m_mpAttacks)
        {
            if (i.attack == attack)
            {
                return i;
            }
        }
        return null;
    }
    
    public MPAttackInfo GetAttackInfo(string name)
    {
        foreach (MPAttackInfo i in m_mpAttacks)
        {
            if (i.attack.name == name)
            {
                return i;
            }
        }
        return null;
    }
    
    void Resort (ObjectInfoBase[] itemList)
    {
        // Sorts in place by ascending inventoryOrder. Array.Sort is not stable, so entries with
        // equal order may change places. Both typed arrays are passed as ObjectInfoBase[] through
        // array covariance.
        Array.Sort (itemList, delegate (ObjectInfoBase info1, ObjectInfoBase info2) {return info1.inventoryOrder.CompareTo (info2.inventoryOrder);});
    }

    public void ResortLists()
    {
        Resort (m_units);
        Resort (m_mpAttacks);
    }

    public UnityEngine.GameObject FindPrefab (string name)
    {
        if (m_prefabLookup == null)
        {
            // The capacity is only a hint; the dictionary grows as the attacks and insta-buys are
            // added.
            m_prefabLookup = new Dictionary<string, UnityEngine.GameObject> (m_units.Length + m_infectedUnits.Length + m_otherObjects.Length);
            foreach (UnitInfo i in m_units)
            {
                // Dictionary.Add throws on a duplicate key, so names must be unique across all
                // five lists for the build to complete.
                m_prefabLookup.Add (i.unit.name, i.unit.gameObject);
            }
            foreach (MPAttackInfo i in m_mpAttacks)
            {
                m_prefabLookup.Add (i.attack.name, i.attack.gameObject);
            }
            foreach (UnityEngine.GameObject i in m_infectedUnits)
            {
                m_prefabLookup.Add (i.name, i);
            }
            foreach (UnityEngine.GameObject i in m_otherObjects)
            {
                m_prefabLookup.Add (i.name, i);
            }
            foreach (Power_Base i in m_InstaBuys)
            {
                m_prefabLookup.Add (i.name, i.gameObject);
            }
        }
        // A missing name logs a message and returns null rather than throwing.
        UnityEngine.GameObject res = m_prefabLookup.ContainsKey (name) ? m_prefabLookup[name] : null;
        if (res == null)
        {
            UnityEngine.Debug.Log ("Prefab registry can't find " + name);
        }
        return res;
    }

    // #upgrade
    public HumanBase UpdateUpgrading()
    {
        // Each call advances the pending upgrade by one step. Example: a stored progress of 3
        // becomes 2 and null is returned. At a stored 1, the count reaches 0, the tags are
        // cleared, the level is raised and the unit is returned.
        EvvolorNode extraNode = PlayerUser.Instance.PlayerData["extra"];
        string unitname = extraNode[upgrade_unit_tag].AsString();
        UnitInfo.eUpgradeAttributes eAttribute = (UnitInfo.eUpgradeAttributes)extraNode[upgrade_unit_attr_tag].AsInt();
        if (unitname.Length > 0)
        {
            int n = extraNode[upgrade_progress].AsInt();
            n--;

            // A stored 0 or less also completes, because it decrements to a negative number.
            if (n <= 0)
            {
                extraNode[upgrade_unit_tag].SetValue(string.Empty);
                extraNode[upgrade_progress].SetValue(0);
                // The pending state is already cleared here, so if the name no longer matches a
                // catalogue unit, the upgrade is dropped and null is returned.
                UnitInfo info = GetUnitInfo(unitname);
                if (info != null)
                {
                    info.CompleteUpgrade(eAttribute);
                    return info.unit;
                }
            }
            else
            {
                extraNode[upgrade_progress].SetValue(n);
            }
        }

        return null;
    }
    public void ForceUpgradeNow()
    {
        // Loops until the name tag is empty. Each UpdateUpgrading call decrements the progress,
        // and the completing call clears the tag. Example: a progress of 4 finishes after 4 calls.
        while (PlayerUser.Instance.PlayerData["extra"][upgrade_unit_tag].AsString().Length > 0) 
        {
            UpdateUpgrading();
        }
    }

}
