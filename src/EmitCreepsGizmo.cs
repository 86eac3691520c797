/*
 * Editor marker for a creep emitter that takes a distinct colour from a fixed six-colour palette
 * when it wakes and paints its spawnColor sprite once that sprite exists. Awake removes colour ids
 * already held by other gizmos in the scene and takes the lowest id left.
 */
using UnityEngine;

public class EmitCreepsGizmo : HumanBase
{
    public Color m_color;
    public int m_colorId = 0;


    private bool m_colorSet = false;

    public static Color[] Colors =
        new Color[] { Color.red, Color.green, Color.blue, Color.yellow, Color.magenta, Color.cyan };

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void Awake()
    {
        base.Awake();

        //pick a color
        System.Collections.Generic.List<int> unusedIds = new System.Collections.Generic.List<int>();
        for(int i = 0; i < Colors.Length; ++i)
            unusedIds.Add(i);

        EmitCreepsGizmo[] otherOnes = FindObjectsOfType(typeof(EmitCreepsGizmo)) as EmitCreepsGizmo[];
        foreach(EmitCreepsGizmo ecg in otherOnes)
        {
            if(ecg != this)
                unusedIds.Remove(ecg.m_colorId);
        }

        m_colorId = unusedIds.Count > 0 ? unusedIds[0] : (otherOnes.Length - 1) % Colors.Length;
        m_color = Colors[m_colorId];
    }

    public override void Update()
    {
        // Colouring is retried each frame until a PackedSprite child is found; m_colorSet then
        // stops further work.
        if(!m_colorSet)
        {
            PackedSprite packedSprite = gameObject.GetComponentInChildren(typeof(PackedSprite)) as PackedSprite;
            if(packedSprite != null)
            {
                Transform colorXform = packedSprite.transform.Find("spawnColor");
                m_colorSet = true;
                colorXform.GetComponent<PackedSprite>().Color = m_color;
            }
        }
    }
}
