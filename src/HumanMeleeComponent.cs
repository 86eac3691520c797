/*
 * Drives a human unit's melee attack. GameConfigure reads damage and cooldown from a data row, and
 * Start creates a separate attack-area object linked back to this component. Each
 * UpdateHumanComponent keeps or picks a target, turns toward it and runs a cooldown timer. When
 * the timer reaches zero it restarts the swing animation. Damage lands once per swing, on the
 * frame the timer crosses cooldown minus m_meleeHitTime, and it hits every tracked infected inside
 * a forward cone. OnUpgradeComplete replaces the damage with a per-level value.
 */
using UnityEngine;
using PowerTools;

public class HumanMeleeComponent : HumanBaseComponent {

    public float m_meleeDamage;
    public float m_meleeCooldown;
    public float m_meleeHitTime;
    public float m_meleeEffectDot;
    public float m_meleeTurnSpeed;
    public float m_meleeRange;
    public float m_deflectPitbullTime;

    [System.Serializable]
    public class UpgradeInfo {
        public float damage;
        public UpgradeInfo(float d) { damage = d; }
    }
    public UpgradeInfo[] m_upgradedDamage;

    private float m_meleeTimer;
    private InfectedBase m_meleeTarget;
    private HumanMeleeAttackArea m_attackArea;

    public bool IsMeleeing;

    /// <summary>
    /// True while attacking or while the attack area holds any infected; false only when neither
    /// holds.
    /// </summary>
    public bool NeedsMeleeUpdate {
        get {
            return (IsMeleeing || m_attackArea.m_duders.Count > 0);
        }
    }

    override public void GameConfigure(DataDictionary row, InfectedObjectCatalogue.UnitInfo info) {
        base.GameConfigure(row, info);
        // Only the base damage is scaled by this multiplier; the two upgrade entries below are
        // stored as read and later replace m_meleeDamage outright.
        float mult = info.GetUpgradedMult(InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes.Damage);
        m_meleeDamage = row.GetFloat("Melee Dmg") * mult;
        m_meleeCooldown = row.GetFloat("Melee cooldown");
        m_upgradedDamage = new HumanMeleeComponent.UpgradeInfo[2];
        m_upgradedDamage[0] = new HumanMeleeComponent.UpgradeInfo(row.GetFloat("Melee Dmg Up 1"));
        m_upgradedDamage[1] = new HumanMeleeComponent.UpgradeInfo(row.GetFloat("Melee Dmg Up 2"));
    }

    override public void Start() {
        base.Start();
        // The area is a new top-level GameObject rather than a child; Attach links it back. Until
        // Start has run, m_attackArea is null and UpdateHumanComponent returns at once.
        GameObject areaObj = new GameObject("HumanMeleeAttackArea");
        m_attackArea = areaObj.AddComponent(typeof(HumanMeleeAttackArea)) as HumanMeleeAttackArea;
        m_attackArea.Attach(this);
    }

    public override void OnUpgradeComplete() {
        int level = Owner.UpgradeLevel;
        // Upgrade level indexes the table directly: level 0 uses "Melee Dmg Up 1", level 1 uses
        // "Up 2", and level 2 or above leaves the damage unchanged.
        if (level < m_upgradedDamage.Length) {
            m_meleeDamage = m_upgradedDamage[level].damage;
        }
    }

    public override void UpdateHumanComponent() {
        if (m_attackArea == null)
            return;

        // Dropping an out-of-range target lets the next check pick a new one in the same frame.
        if ( m_meleeTarget != null && !m_attackArea.IsStillInRange( m_meleeTarget ) )
            m_meleeTarget = null;

        // A target is also re-picked when its m_follower is null.
        if (m_meleeTarget == null || m_meleeTarget.m_follower == null) {
            m_meleeTarget = m_attackArea.GetTarget();
        }

        if (m_meleeTarget == null) {
            IsMeleeing = false;
            Owner.CrossFadeQueuedAnim("idle", 0.1f);
            return;
        }
        else {
            IsMeleeing = true;
        }

        if (m_meleeTarget != null) {
            Vector3 diffVec = m_meleeTarget.transform.position - transform.position;
            // Turns at most Owner.m_TurnSpeed * deltaTime radians per frame, so the facing swings
            // gradually; a magnitude change of 0 keeps forward's length.
            Vector3 useForward = Vector3.RotateTowards(transform.forward, diffVec, Owner.m_TurnSpeed * Time.deltaTime, 0.0f);
            transform.forward = useForward;
            transform.right = Vector3.Cross(transform.up, useForward);
        }

        // A finished cooldown starts a new swing and returns without decrementing, so the hit
        // check begins on the next frame.
        if (m_meleeTimer <= 0.0f) {
            m_meleeTimer = m_meleeCooldown;
            Owner.PlayAnim("melee");
            return;
        }

        float newMeleeTimer = m_meleeTimer - Time.deltaTime;
        float effectThreshold = m_meleeCooldown - m_meleeHitTime;
        // Example: cooldown 1.0 and hit time 0.3 give a threshold of 0.7, so damage is dealt on
        // the single frame where the timer passes from above 0.7 to 0.7 or below, about 0.3 s into
        // the swing.
        if (m_meleeTarget != null && m_meleeTimer > effectThreshold && newMeleeTimer <= effectThreshold) {
            Vector3 pos = transform.position;
            foreach (InfectedBase dude in m_attackArea.m_duders) {
                if (dude == null)
                    continue;
                Vector3 diffVec = (dude.transform.position - pos).normalized;
                // A dude is hit only if the dot of its direction with forward is at least
                // m_meleeEffectDot; 0.5 allows roughly 60 degrees either side.
                if (Vector3.Dot(diffVec, transform.forward) < m_meleeEffectDot)
                    continue;
                dude.TakeDamage(m_meleeDamage, Owner);
                // Pitbulls are additionally deflected, but only when a positive deflect time is
                // configured.
                if( m_deflectPitbullTime > 0.0f && dude as InfectedPitbull != null) {
                    ((dude as InfectedPitbull)).DeflectAttack(transform.position,m_deflectPitbullTime);
                }
            }
        }
        // Stored only after the crossing test, which needs both the old and the new value.
        m_meleeTimer = newMeleeTimer;
    }

}
