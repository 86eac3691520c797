using UnityEngine;

public abstract class InfectedBase : UnitBase
{
    public const int    INFECTED_LAYER   = 1024;
    public const int    GIANT_LAYER      = 32768;	
    public const string INFECTED_TAG     = "Infected";
    private const float m_iconThrobRate = 10f;
    private const float m_iconThrobAmount = 0.13f;

    // Variables

    public int         m_CashValue  = 0;
	public bool        m_bZooZombie = false;
    private float      m_iconThrob = 0f;
    public HumanBase    m_recommendedDefense;
    [HideInInspector] public NavFollower m_follower;
    NavTargetAttackSpot m_attackSpot;
    public Texture2D m_iconTexture;
    public Texture2D m_threatIconTexture;
    public AudioClip m_spawnSfx = null;
    bool             m_bWasRaging = false;
    public int m_survivalRandomValue = 1; //this is used for decisions about spawning
    public bool m_spawnZombiesOnKills = true;

    public override void OnDestroy()
    {
        base.OnDestroy();
        m_recommendedDefense = null;
        m_follower           = null;
        m_attackSpot         = null;
        m_spawnSfx           = null;
    }
    
	// Methods
    public override void Start()
	{
        gameObject.tag = INFECTED_TAG;
	    base.Start();
		
        if (m_spawnSfx != null)
            SFXCountCap.PlayOneShot(SFXCountCap.eCapGroups.SPAWN, gameObject, m_spawnSfx);
		
        m_follower = gameObject.GetComponent<NavFollower>();
        OverrideHealth(m_Health * InfectedEndlessStats.ScaleHealth);
        m_follower.m_speed *= InfectedEndlessStats.ScaleSpeed;
        
        if (!IsSprite)
        {
            Material[] materials;
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
            {
                materials = r.materials;
    
                // Make all the zombies transparent.
                // Reason: Make_Zombies_Fade.
                foreach (Material m in materials)
                {
                    if (m.HasProperty("_Color"))
                    {
                        Color color = m.color;
                        if (color.a >= 1.0f)
                        {
                            color.a = 1.0f / 255.0f;
                            m.color = color;
                        }
                    }
                }// m
            }// r
        }// !IsSprite
    }// Start

    public override void Update()
    {
        if (LevelSetup.theLevel.RageDamage > 1f)
        {
            m_bWasRaging = true;
            SetVisualStyle(VisualStyle.RAGE);
        }
        else if (m_bWasRaging)
        {
            m_bWasRaging = false;
            SetVisualStyle(VisualStyle.NORMAL);
        }
        base.Update();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        LevelSetup.theLevel.IncrInfected();
    }

    public override void OnDisable()
    {
        base.OnDisable();
        LevelSetup.theLevel.DecrInfected();
    }

    public override void UpdateHUDIcon(Color color)
    {
        Vector3 hudPos = m_HUDPos;
        Vector3 clamped = HUDManager.Hud.ClampToHUDLimits(hudPos);
        if (clamped != hudPos)
        {
            color.a = 1.0f;
        }
        m_HUDPos = clamped;
        base.UpdateHUDIcon(color);

        if (color.a > 0)
        {
            m_iconThrob += Time.deltaTime * m_iconThrobRate;
            float iconScale = 1f + Mathf.Cos(m_iconThrob) * m_iconThrobAmount;
            m_iconSprite.transform.localScale = new Vector3(iconScale, iconScale, iconScale);
        }
    }

    public override void Die(UnitBase instigator)
    {
        ClaimAttackSpot(null);
        if (!(instigator is InfectedBase))
        {
            HumanPlacement humanPlacement = SingletonPhotonBehavior<HumanPlacement>.Instance;
            if (humanPlacement != null)
            {
                humanPlacement.UpdateFunds(m_CashValue);
            }
        }

        GoalsManager.Kinemortophobia.Add(1);
        GoalsManager.MeatGrinder.Add(1);

        base.Die(instigator);

    }

    protected void ClaimAttackSpot(NavTargetAttackSpot spot)
    {
        if (m_attackSpot != null)
        {
            m_attackSpot.Release(gameObject);
        }

        m_attackSpot = spot;

        if (m_attackSpot)
        {
            m_attackSpot.Claim(gameObject);
        }
    }

  protected void EnablePathing(bool bEnable)
  {
    m_follower.m_bPause = !bEnable;
    m_follower.EnableBlocker(!bEnable);
    if(bEnable)
    {
        ClaimAttackSpot(null);
    }
  }

    #region CONFIG

    public abstract void GameConfig_SetDamage(float amount);

    #endregion
}// class InfectedBase
