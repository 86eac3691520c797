/*
 * Lays out added UI objects in one horizontal row under this transform, placing each item by its
 * position in the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class UINonscrollingList : MonoBehaviour
{
    private List<IUIObject> m_objectList = new List<IUIObject>();
    public float m_horizontalSpacing = 1f;
    public float m_leftPad = 1f;
    public float m_topPad = 1f;
    public float m_objectWidth = 10f;
    public float m_objectHeight = 10f;

    public void Start()
    {
    }

    public void OnDestroy()
    {
        this.m_objectList.Clear();
    }

    public void AddItem(IUIObject item)
    {
        int count = this.m_objectList.Count;
        // Item centers step by width plus spacing. With pad 1, width 10 and spacing 1, the third
        // item (count 2) sits at 1 + 2*11 + 5 = 28.
        float posX = this.m_leftPad + count * (this.m_horizontalSpacing + this.m_objectWidth) + this.m_objectWidth * 0.5f;
        // The vertical center sits half an item below the top pad, and the item's z is kept.
        float posY = this.m_topPad - this.m_objectHeight * 0.5f;
        item.transform.parent = base.transform;
        item.transform.localPosition = new Vector3(posX, posY, item.transform.localPosition.z);
        this.m_objectList.Add(item);
    }

    public void RepositionItems()
    {
    }
}
