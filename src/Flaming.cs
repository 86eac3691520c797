/*
 * A weapon that, once attached to a unit, follows it and applies fire damage every frame until its
 * burn time runs out or the unit is gone. It then stops emitting and destroys itself once its
 * particles have faded.
 */
using UnityEngine;

public class Flaming : WeaponBase 
{
    public float m_burnTime;
    public float m_damagePerSecond;
    
    public UnitBase m_unit;

    public override void OnDestroy()
    {
        base.OnDestroy();
        m_unit = null;
    }

    public void AttachToUnit(UnitBase unit)
    {
        m_unit = unit;

        unit.SetOnFire(this);

        // Parenting at zero offset keeps the flame on the unit as it moves.
        transform.parent = unit.transform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    void Update()
    {
        m_burnTime -= Time.deltaTime;
        if (m_burnTime <= 0f || m_unit == null)
        {
            if (particleEmitter != null)
            {
                particleEmitter.emit = false;
                // This is checked again every frame until the emitted particles have all died.
                if (particleEmitter.particleCount == 0)
                    Destroy(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else
        {
            m_unit.TakeFireDamagePerSecond(m_damagePerSecond, m_instigator);
        }
    }
}
