/*
 * Runs a player-built barricade that repairs itself and can be set alight, damaging both itself
 * and infected units touching it. StartRepairs starts a timed heal, and Update raises health while
 * the heal runs; once health is full, m_upgradeTimer holds the cooldown. LightOnFire switches
 * Update to the burning branch, where touching infected units are ignited through SetUnitOnFire
 * and the blockade takes fire damage itself. If it dies while burning, Die spawns an explosion. A
 * frozen "damage" animation is scrubbed to match current health.
 */
using UnityEngine;

public class HumanBlockade : HumanBase
{
    public int m_repairCost = 150;
    public int m_minRepairCost = 50;
    public float m_repairTime = 1.0f;
    public float m_repairCooldown = 5.0f;
    public float m_selfFireDmg = 2.0f;
    public float m_fireDmg = 1.0f;
    public float m_unitBurnTime = 2.0f;
    public GameObject m_litUnitDefaultFX;
    public GameObject m_litBlockadeFX;
    public float m_explosionRadius;
    public float m_explosionDamage;
    public GameObject m_explosionFX;

    private bool m_bIsBlockadeOnFire = false;
    private bool m_bRepairing = false;

    public const string TAG = "HumanBlockade";
	
	public bool IsBlockadeOnFire{
		get{ return m_bIsBlockadeOnFire; }
	}
	public bool IsBlockadeRepairing{
		get{ return m_bRepairing; }
	}
	
    /// <summary>
    /// Cost scales with missing health and is floored at m_minRepairCost. At 40 of 100 health: (1 -
    /// 0.4) * 150 = 90. At 90 of 100 it would be 15, so 50 is returned.
    /// </summary>
    public float ProRatedCost{
		get{
	        return Mathf.Max(m_minRepairCost, (1.0f - m_currHealth / m_Health) * m_repairCost);
		}
	}

    public override float NormalizedUpgradeTime
    {
        get
        {
            // While idle, reports m_upgradeTimer as a fraction of the cooldown; right after a
            // repair finishes the timer equals m_repairCooldown, giving 1.
            if (!m_bRepairing)
                return m_upgradeTimer / m_repairCooldown;
            else
                return 1.0f;
        }
    }

    public float BlockadeSize
    {
        get
        {
            // Returns the larger horizontal half-extent of the box collider, or 0 when the
            // collider is not a BoxCollider.
            if (collider is BoxCollider)
            {
                BoxCollider box = collider as BoxCollider; ;
                return Mathf.Max(box.extents.x, box.extents.z);
            }
            else
                return 0.0f;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        m_litUnitDefaultFX = null;
        m_litBlockadeFX = null;
        m_explosionFX = null;
    }

    public override void Awake()
    {
        base.Awake();
        gameObject.tag = TAG;
    }

    public void StartRepairs()
    {
        // A repair can start only once the timer from the previous repair's cooldown, or from
        // LightOnFire's reset, is zero or below.
        if (m_upgradeTimer <= 0)
        {
            m_bRepairing = true;
            m_upgradeTimer = m_repairTime;
        }
    }

    override protected void UpgradeComplete()
    {
        m_bRepairing = false;
    }


    /// <summary>
    /// Only the first call has effect. It counts toward the goal, cancels any repair, zeroes the
    /// timer so StartRepairs is allowed again, and parents the burning-logs effect to the blockade.
    /// </summary>
    public void LightOnFire()
    {
        if (m_bIsBlockadeOnFire)
            return;

        GoalsManager.ManhattanProject.Add(1);

        m_bIsBlockadeOnFire = true;
        m_bRepairing = false;
        m_upgradeTimer = 0;//Reset repair timer

        GameObject firelogs = Instantiate(m_litBlockadeFX) as GameObject;
        firelogs.transform.parent = transform;
        firelogs.transform.localPosition = Vector3.zero;
        firelogs.transform.localRotation = Quaternion.identity;
    }

    public override void Update()
    {
        base.Update();

        if (m_bRepairing)
        {
            // The rate is full health per m_repairTime, so a repair from any starting health ends
            // within m_repairTime seconds; 100 health over 1 s heals 100 per second.
            float speed = m_Health / m_repairTime;
            m_currHealth += speed * Time.deltaTime;
            if (m_currHealth >= m_Health)
            {
                m_currHealth = m_Health;
                m_bRepairing = false;

                // Starting the cooldown here keeps StartRepairs from running again until the timer
                // drops to zero or below.
                m_upgradeTimer = m_repairCooldown;
            }
        }
        else if (m_bIsBlockadeOnFire)
        {
            foreach (UnitBase unit in m_touchingUnits)
            {
                if (unit is InfectedBase)
                {
                    SetUnitOnFire(unit);
                }
            }

            TakeFireDamagePerSecond(m_selfFireDmg, this);
        }
		
		
        Animation anim = AnimComponent;
        if (anim != null)
        {
            AnimationState hurt = anim["damage"];

            if (hurt != null)
            {
                // The clip is started once and frozen at speed 0, then its time is set directly.
                // Full health shows frame 0 and zero health shows the last frame.
                if (!anim.IsPlaying("damage"))
                {
                    anim.Play("damage");
                    hurt.speed = 0.0f;
                }
                hurt.time = Mathf.Lerp(hurt.length, 0, NormalizedHealth);
            }
        }
    }

    public override void GenerateHUDItems()
    {
        MakeHealthBar();
    }

    void SetUnitOnFire(UnitBase unit)
    {
        // Units that are already burning are skipped, so one contact gives only one Flaming
        // instance.
        if (unit == null || unit.IsOnFire)
            return;

        GameObject fx = null;

        if (unit.m_OnFireFX != null)
            fx = unit.m_OnFireFX;
        else
            fx = m_litUnitDefaultFX;


        // The unit's own fire effect is preferred over the blockade's default. The Flaming
        // component carries the burn time, the damage per second and this blockade as the source
        // of the damage.
        GameObject newFlame = Instantiate(fx, Vector3.zero, Quaternion.identity) as GameObject;
        Flaming burn = newFlame.AddComponent<Flaming>();
        burn.m_burnTime = m_unitBurnTime;
        burn.m_damagePerSecond = m_fireDmg;
        burn.m_instigator = this;
        burn.AttachToUnit(unit);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        // turn off nav blocker if it exists
        NavBlocker blocker = GetComponent<NavBlocker>();
        if (blocker != null)
            blocker.enabled = false;
    }

    public override void OnEnable()
    {
        base.OnEnable();

        // turn on nav blocker if it exists
        NavBlocker blocker = GetComponent<NavBlocker>();
        if (blocker != null)
            blocker.enabled = true;
    }

    void RearrangeHitFX(UnitBase instigator)
    {
    }

    Vector3 MoveFXPosition(UnitBase instigator)
    {
        Vector3 newBulletHolesPos = instigator.transform.position;
        Vector3 dirInstigator = newBulletHolesPos- transform.position;
        newBulletHolesPos += dirInstigator.normalized * -instigator.GetRadius() * 1.2f;
        newBulletHolesPos.y = transform.position.y + (collider as BoxCollider).size.y / 2;

        return newBulletHolesPos;
    }

    public override void TakeDamage(float amount, UnitBase instigator)
    {
		base.TakeDamage(amount, instigator);
    }
	
    public override void TakeDamagePerSecond(float amount, UnitBase instigator)
    {
        base.TakeDamagePerSecond(amount, instigator);
    }
	

    public override void Die(UnitBase instigator)
    {
        // When burning, m_DeathFX is cleared before base.Die runs, and the explosion effect is
        // spawned in its place.
        if (m_bIsBlockadeOnFire)
        {
            m_DeathFX = null;
            ExplosionHelper.CreateExplosion(transform.position, m_explosionDamage, m_explosionRadius, instigator, m_explosionFX);
        }

        base.Die(instigator);
    }

    public override bool IsUpgradeAvailable()
    {
        return false;
    }
}
