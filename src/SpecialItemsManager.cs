/*
 * Fills a scrolling list with bars built from a prefab, one per SpecialItem, showing the item's
 * name and unlock requirement. ClearFilter shows every item and FilterList shows only one type.
 * Bars are tinted by matching the item type against the first four entries of itemTypeNames and
 * using the barColors entry at the same index. Pressing a colour key button with index i filters
 * to itemTypeNames[i].
 */
using UnityEngine;

/// <summary>
/// This controls our store menu in the 'Items' panel.
/// </summary>
public class SpecialItemsManager : MonoBehaviour, IUIButtonResponder {

    public SpecialItem[] m_ItemsOnList;
    public GameObject m_ItemBarPrefab;
    public Color[] barColors;
    public PackedSprite[] colorKeys;
    public string[] itemTypeNames;
    public UIScrollList m_barList;

	// Use this for initialization
	void Start () 
    {
        // The full list is built first, then the four key swatches are coloured and labelled. This
        // requires at least four entries in colorKeys and barColors, and at least as many
        // itemTypeNames as colorKeys.
        ClearFilter();

        colorKeys[0].SetColor(barColors[0]);
        colorKeys[1].SetColor(barColors[1]);
        colorKeys[2].SetColor(barColors[2]);
        colorKeys[3].SetColor(barColors[3]);

        for (int i = 0; i < colorKeys.Length; i++)
        {
            SpriteText imported = colorKeys[i].transform.Find("keyName").gameObject.GetComponent<SpriteText>();
            imported.Text = itemTypeNames[i];
        }
    }

    void OnDestroy()
    {
        m_ItemsOnList = null;
        m_ItemBarPrefab = null;
        barColors = null;
        colorKeys = null;
        itemTypeNames = null;
        m_barList = null;
    }

	// Update is called once per frame
	void Update () 
    {
    }


    public void OnUIButtonPressed(int buttonID)
    {
        // Button IDs outside 0 to colorKeys.Length - 1 match no key and leave the list unchanged.
        for (int i = 0; i < colorKeys.Length; i++)
        {
            if (buttonID == i)
            {
                FilterList(itemTypeNames[i]);
            }
        }
    }

    public void ClearFilter()
    {
        // The list is cleared before the bars are rebuilt, so repeated calls do not stack entries.
        m_barList.ClearList(true);
        foreach(SpecialItem item in m_ItemsOnList)
        {
            //adds all items to list.
            GameObject itemBar = Instantiate(m_ItemBarPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            GameObject bar = itemBar.transform.Find("bar").gameObject;
            PackedSprite colors = bar.GetComponent<PackedSprite>();
            // An item type matching none of the first four names keeps the prefab's own bar
            // colour.
            if (item.itemType == itemTypeNames[0])
            {
                colors.SetColor(barColors[0]);
            }
            if (item.itemType == itemTypeNames[1])
            {
                colors.SetColor(barColors[1]);
            }
            if (item.itemType == itemTypeNames[2])
            {
                colors.SetColor(barColors[2]);
            }
            if (item.itemType == itemTypeNames[3])
            {
                colors.SetColor(barColors[3]);
            }

            SpriteText nameWriter = bar.transform.Find("itemName_label").GetComponent<SpriteText>();
            nameWriter.Text = item.itemName;

            SpriteText reqText = bar.transform.Find("requirement_label").GetComponent<SpriteText>();
            reqText.Text = item.unlockRequirement;
            UIListItemContainer cont = itemBar.GetComponent<UIListItemContainer>();
            m_barList.AddItem(cont);
        }
    }
    public void FilterList(string typeName)
    {
        Debug.Log("filtering list to only " + typeName);
        m_barList.ClearList(true);
        foreach (SpecialItem item in m_ItemsOnList)
        {
            // Only items with exactly this type string get a bar. The colouring and labelling
            // repeat ClearFilter.
            if (item.itemType == typeName)
            {
                GameObject itemBar = Instantiate(m_ItemBarPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                GameObject bar = itemBar.transform.Find("bar").gameObject;
                PackedSprite colors = bar.GetComponent<PackedSprite>();

                if (item.itemType == itemTypeNames[0])
                {
                    colors.SetColor(barColors[0]);
                }
                if (item.itemType == itemTypeNames[1])
                {
                    colors.SetColor(barColors[1]);
                }
                if (item.itemType == itemTypeNames[2])
                {
                    colors.SetColor(barColors[2]);
                }
                if (item.itemType == itemTypeNames[3])
                {
                    colors.SetColor(barColors[3]);
                }

                SpriteText nameWriter = bar.transform.Find("itemName_label").GetComponent<SpriteText>();
                nameWriter.Text = item.itemName;

                SpriteText reqText = bar.transform.Find("requirement_label").GetComponent<SpriteText>();
                reqText.Text = item.unlockRequirement;
                UIListItemContainer cont = itemBar.GetComponent<UIListItemContainer>();
                m_barList.AddItem(cont);
            }
        }

    }
    public void SetToClan()
    {
        // Filters by the literal type "Clan", which must match an itemType string to show
        // anything.
        FilterList("Clan");
    }
}
