/*
 * Fires a projectile instead of hitting directly: it spawns m_weapon at the muzzle (or one unit
 * above the unit) and hands it the owner and the damage. It then sends the projectile on an arc
 * toward the current target, with the landing distance clamped between m_minThrowDist and
 * m_attackRadius.
 */
using UnityEngine;

public class HumanLauncher : HumanFirearm
{
    public GameObject m_weapon;
    public float m_minThrowDist;

    public override void OnAttackCallback(GameObject fxPrefab)
    {
        if (m_currTarget == null)
            return;

        Quaternion rotation = transform.rotation;

        Vector3 pos;
        if (m_muzzleBone != null)
            pos = m_muzzleBone.position;
        else
            pos = transform.position + Vector3.up;

        if (fxPrefab != null)
        {
            Instantiate(fxPrefab, pos, rotation);
        }


        GameObject inst = Instantiate(m_weapon, pos, rotation) as GameObject;
        // The weapon prefab needs both a WeaponBase and a MoveArcToTarget component, since both
        // are used without checks.
        WeaponBase weapon = inst.GetComponent<WeaponBase>();
        weapon.m_instigator = Owner;
        weapon.m_damage = m_damageDealt;

        Vector3 dir = m_currTarget.transform.position - pos;
        float mag = dir.magnitude;
        if (mag < m_minThrowDist || mag > m_attackRadius)
        {
            // Keeps the direction but rescales its length; for example, a target 2 away with a
            // minimum of 4 lands the shot 4 away.
            dir *= Mathf.Clamp(mag, m_minThrowDist, m_attackRadius) / mag;
        }

        inst.GetComponent<MoveArcToTarget>().toTarget = pos + dir;
    }
}
