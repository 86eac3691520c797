/*
 * A base for spawned weapons, holding the unit credited with the damage and the damage amount.
 */
using UnityEngine;

public class WeaponBase : MonoBehaviour {
    [HideInInspector]
    public UnitBase m_instigator;
    public float m_damage = 1f;

    public virtual void OnDestroy()
    {
        m_instigator = null;
    }
}
