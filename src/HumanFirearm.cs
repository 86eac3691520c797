/*
 * Gun attack for a human unit: it reads damage, cone, clip and cooldown from a data row and fires
 * when the base attack logic calls Attack. Attack handles reload and cooldown timing, then either
 * restarts the fire animation or calls OnAttackCallback directly. OnAttackCallback plays effects
 * and deals damage, either to every infected inside the firing cone within the shared attack area
 * or to the current target only. Each shot counts toward the clip, and a full clip starts the
 * reload timer that Attack counts down.
 */
using UnityEngine;


public class HumanFirearm : HumanBaseAttacker
{
    public float m_damageDealt = 1f;
    public float m_damageConeAngle;

    public float m_shotCooldown = 1f;

    public string m_muzzleBoneName = string.Empty;

    public int m_clipSize;
    int m_shotNumber;
    public float m_clipReloadTime = 1f;
    float m_reloadTimer;

    /// <summary>
    /// Replacement damage, max health and attack radius for one upgrade level.
    /// </summary>
    [System.Serializable]
    public class UpgradeInfo
    {
        public float damage;
        public float health;
        public float range;
        public UpgradeInfo(float dmg, float h, float r)
        {
            damage = dmg;
            health = h;
            range = r;
        }
    }
    public UpgradeInfo[] m_upgradedDamageHealthRange;

    protected Transform m_muzzleBone;
    public GameObject m_noAnimShotSFX;
    public AudioClip[] m_shotVO;
    public float m_chanceOfShotVO;
    float m_remainingCooldown;
    AnimationState m_fireAnim;


    public override void OnDestroy()
    {
        base.OnDestroy();

        m_upgradedDamageHealthRange = null;
        m_muzzleBone = null;
        m_noAnimShotSFX = null;
        m_shotVO = null;
        m_fireAnim = null;

        m_pivotTransform = null;
    }


    public override void GameConfigure(DataDictionary row, InfectedObjectCatalogue.UnitInfo info)
    {
        base.GameConfigure(row, info);

        // Base damage from the row is scaled by the unit's damage upgrade multiplier.
        float dmgMult = info.GetUpgradedMult(InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes.Damage);
        m_damageDealt = row.GetFloat("Damage Dealt") * dmgMult;
        m_damageConeAngle = row.GetFloat("Damage Cone Angle");

        // Makes room for the two upgrade levels read below; a longer serialized array is kept as
        // it is.
        if (m_upgradedDamageHealthRange.Length < 2)
            m_upgradedDamageHealthRange = new UpgradeInfo[2];
        m_upgradedDamageHealthRange[0] = new UpgradeInfo(
                row.GetFloat("Attack Dmg Up 1"), row.GetFloat("Health Up 1"), row.GetFloat("Attack Radius Up 1"));
        m_upgradedDamageHealthRange[1] = new UpgradeInfo(
                row.GetFloat("Attack Dmg Up 2"), row.GetFloat("Health Up 2"), row.GetFloat("Attack Radius Up 2"));

        m_clipReloadTime = row.GetFloat("Reload Time");
        m_clipSize = row.GetInt("Clip Size");


        m_shotCooldown = row.GetFloat("Shot Cooldown");
    }

    public override void Start()
    {
        base.Start();

        Animation anim = Owner.AnimComponent;
        if (anim)
        {
            // Plays once, so each shot can rewind it to time 0 in Attack.
            m_fireAnim = anim["fire_i"];
            if (m_fireAnim != null)
                m_fireAnim.wrapMode = WrapMode.Once;
        }

        if (m_muzzleBoneName.Length > 0)
        {
            // Takes the first child transform whose name matches; with no match, effects spawn at
            // the unit's own position.
            Transform[] kids = GetComponentsInChildren<Transform>();
            foreach (Transform t in kids)
            {
                if (t.name == m_muzzleBoneName)
                {
                    m_muzzleBone = t;
                    break;
                }
            }
        }
    }

    public override void OnUpgradeComplete()
    {
        // Upgrade values replace the current ones outright. They are indexed by the owner's
        // upgrade level, which must lie within the array.
        m_damageDealt = m_upgradedDamageHealthRange[Owner.UpgradeLevel].damage;
        // Raises current health by the change in max health before the max is overwritten. For
        // example, max 100, current 60 and an upgraded max of 150 give a current health of 110.
        Owner.OverrideHealth(Owner.m_currHealth + m_upgradedDamageHealthRange[Owner.UpgradeLevel].health - Owner.m_Health);
        Owner.m_Health = m_upgradedDamageHealthRange[Owner.UpgradeLevel].health;

        m_attackRadius = m_upgradedDamageHealthRange[Owner.UpgradeLevel].range;

        base.OnUpgradeComplete();
    }

    public override void UpdateHumanComponent()
    {
        base.UpdateHumanComponent();

        if (m_remainingCooldown > 0f)
            m_remainingCooldown -= Time.deltaTime;
    }


    protected override void Attack(InfectedBase target)
    {
        base.Attack(target);
        
        // The reload timer only counts down while Attack is being called, and no shot is fired
        // until it has run out.
        if (m_reloadTimer > 0f)
        {
            m_reloadTimer -= Time.deltaTime;
            if (m_reloadTimer > 0f)
                return;
        }

        if (m_remainingCooldown <= 0f)
        {
            // With a visible animated owner the animation is rewound and no damage is dealt in
            // this method. Otherwise the shot resolves at once, with the no-animation effect.
            if (m_fireAnim != null && Owner.IsVisible)
                m_fireAnim.time = 0f;
            else
                OnAttackCallback(m_noAnimShotSFX);

            Owner.PlayAnim("fire_i");
            Owner.CrossFadeQueuedAnim("idle", 0.15f);
            
            m_remainingCooldown = m_shotCooldown;
        }
    }

    public override void OnAttackCallback(GameObject fxPrefab)
    {
        // A voice line plays with probability m_chanceOfShotVO, for example 0.25 for one shot in
        // four on average.
        if (m_chanceOfShotVO > 0f && Random.Range(0f, 1f) < m_chanceOfShotVO)
            SFXCountCap.PlayRandomOneShot(SFXCountCap.eCapGroups.VO, gameObject, m_shotVO);

        if (fxPrefab != null)
        {
            if (m_muzzleBone != null)
                SFXCountCap.TrySpawnSFX(fxPrefab, m_muzzleBone.position, transform.rotation * fxPrefab.transform.rotation);
            else
                SFXCountCap.TrySpawnSFX(fxPrefab, transform.position, Quaternion.identity);
        }
            

        if (m_damageConeAngle > 0)
        {
            Vector3 muzzPos = m_pivotTransform.position;
            Vector3 dirOfGun = m_pivotTransform.forward;
            // The cosine of the cone's half-angle is compared with the dot products below. For
            // example, 30 degrees gives about 0.866, so infected more than 30 degrees off the
            // gun's forward are skipped.
            float angleCutoff = Mathf.Cos(m_damageConeAngle * Mathf.Deg2Rad);

            if (m_attackArea != null && m_attackArea.GetInfectedList() != null)
            {
                foreach (InfectedBase inf in m_attackArea.GetInfectedList())
                {
                    if (inf == null)
                        continue;

                    Vector3 infPos = inf.transform.position;
                    Vector3 dirToInf = infPos - muzzPos;
                    float magToTarg = 0;
                    if (!CheckIsInRange(inf, dirToInf, out magToTarg))
                        continue;

                    float dotProduct = Vector3.Dot(dirToInf.normalized, dirOfGun);
                    if (dotProduct < angleCutoff)
                        continue;

                    // Damage is scaled by how many cooldowns the frame spans. A 0.1 s frame with a
                    // 0.05 s cooldown doubles it, while frames shorter than the cooldown use a
                    // factor of 1.
                    inf.TakeDamage(m_damageDealt * Mathf.Max(1f, Time.deltaTime / m_shotCooldown), Owner);
                }
            }
        }
        else if (m_currTarget != null)
        {
            m_currTarget.TakeDamage(m_damageDealt, Owner);
        }

        // A clip size of zero or less disables reloading. With a clip of 6, the sixth shot resets
        // the count and starts the reload.
        if(m_clipSize > 0)
        {
            m_shotNumber++;
            if (m_shotNumber >= m_clipSize)
            {
                m_shotNumber = 0;
                m_reloadTimer = m_clipReloadTime;
            }
        }
    }
}
