/*
 * Registers item catalogues and looks up item definitions by internal name across all of them. It
 * also caches one loaded prefab per item category. GetMktItemAsset keeps a prefab while later
 * requests ask for the same itemLogicName. A request for a different item in that category
 * replaces it with a fresh Resources.Load.
 */
using UnityEngine;
using System.Collections.Generic;


public class MktItemAssetsManager : SingletonResource<MktItemAssetsManager>
{
    private GameObject[] m_loadedAssets; 
    public List<MktItemCatalogue> m_Catalogues = new List<MktItemCatalogue>();

    public void Awake()
    {
        // There is one cache slot per eCategory value, so NUM_CATEGORIES sets the array size.
        m_loadedAssets = new GameObject[(int)MktItemCatalogue.eCategory.NUM_CATEGORIES];   
    }

    public void AddCatalogue(MktItemCatalogue cat)
    {
        // for multi-level testing purposes
        for (int i = 0; i < m_Catalogues.Count; i++)
        {
            // A catalogue with the same name replaces the earlier entry, so reloading a level does
            // not register duplicates.
            if (m_Catalogues[i].name == cat.name) 
            {
                m_Catalogues.RemoveAt(i);
                break;
            }
        }
        m_Catalogues.Add(cat);
    }

    void OnDestroy()
    {
        for (int iCount = 0; iCount < m_loadedAssets.Length; ++iCount)
        {
            m_loadedAssets[iCount] = null;
        }
        m_loadedAssets = null;
    }

    public MktItemCatalogue.ItemDefinition FindDefByInternalName(string name)
    {
        if (name == string.Empty)
            return null;

        // Catalogues are searched in registration order, and the first definition with a matching
        // internal name wins.
        foreach (MktItemCatalogue mktCat in m_Catalogues)
        {
            foreach (MktItemCatalogue.ItemDefinition def in mktCat.m_items)
            {
                if (def.internalName == name)
                {
                    return def;
                }
            }
        }
        return null;
    }

    // For models/clothes/gloves/whatever that the player toggles.
    public GameObject GetMktItemAsset(MktItemCatalogue.ItemDefinition def)
    {
        int iIndex = (int)def.cat;
        // The cached prefab is matched by GameObject name against itemLogicName. On a mismatch the
        // slot is dropped and reloaded, so switching items in one category always reloads.
        if (m_loadedAssets[iIndex] != null)
        {
            if (m_loadedAssets[iIndex].name == def.itemLogicName)
            {
                return m_loadedAssets[iIndex];
            }
            else
            {
                m_loadedAssets[iIndex] = null;
            }
        }

        Debug.LogWarning("Loading zombie asset: " + def.itemLogicName);
        // Resources.Load returns null for a missing path, and that null is cached and returned.
        m_loadedAssets[iIndex] = Resources.Load(def.itemLogicName) as GameObject;

        return m_loadedAssets[iIndex];
    }
}
