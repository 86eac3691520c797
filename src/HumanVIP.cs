/*
 * A civilian the player must protect. On Start it records its start position, registers with the
 * level, and takes the next identity from CiviliansManager, using that identity's health. It also
 * attaches a move widget, which Update removes once the invasion starts. A rally point gives it a
 * NavFollower through AddFollower. Update plays "run" while the follower moves, then drops the
 * follower and goes idle once it is within completion distance of the target. On death it removes
 * its identity from the pool and informs the level before the base class runs.
 */
using UnityEngine;

public class HumanVIP : HumanBase {

	const int FRIENDSHADOW_SIZE = 3;

	NavFollower m_follower;
	
	public GameObject m_moveWidgetPrefab;
	GameObject m_moveWidget;
	public float m_moveRadius = 25;

	public CivilianIdentity m_civilianID;

	SpriteRoot m_friendShadow;
	public Vector3 m_startingLoc
	{
		get; private set;
	}
	
	public bool m_bTookDamage
	{
		get; private set;
	}
	
	public int ZollarsValue
	{
		get
		{
			// Without an identity the VIP is worth a flat 500 zollars.
			if(m_civilianID != null)
				return m_civilianID.m_levelStats.m_zollarsValue;
			else
				return 500;
		}
	}   

    public override void OnDestroy()
    {
        base.OnDestroy();
        m_follower = null;
        m_civilianID = null;
    }

	// Use this for initialization
	public override void Start() 
	{
		base.Start();

		m_startingLoc = transform.position;

		LevelSetup.theLevel.AddVIP(this);

		m_player = FindObjectOfType(typeof(HumanPlacement)) as HumanPlacement;

		NavTarget navTargetComponent = gameObject.GetComponent<NavTarget>();
		if (navTargetComponent != null) 
		{
			navTargetComponent.Valid = true;
		}

		m_civilianID = Singleton<CiviliansManager>.Instance.GetNextCivilianIdentity();
		// The identity's level stats decide this VIP's health, overriding what the base class set.
		OverrideHealth(m_civilianID.m_levelStats.m_health);

		m_moveWidget = Instantiate( m_moveWidgetPrefab ) as GameObject;
		m_moveWidget.transform.parent = transform;
		m_moveWidget.transform.localPosition = new Vector3(0,0.5f,0);
	}
	
	public override void Die(UnitBase instigator)
	{
		Debug.Log( "VIP Died!" );

        if (m_civilianID != null)
        {
		    m_civilianID.KillInPool();
        }

		LevelSetup.theLevel.VIPKilled( this );
		
		base.Die( instigator );
	}
    
    /// <summary>
    /// A VIP has at most one follower. Any existing one is destroyed before the new one is added
    /// and returned for the caller to configure.
    /// </summary>
    public NavFollower AddFollower()
    {
        if (m_follower != null)
        {
            Destroy(m_follower);
        }
        
        NavFollower nf = gameObject.AddComponent<NavFollower>();
		nf.m_group = 100;

        m_follower = nf;
        return nf;
    }

    public override void Update ()
    {
		base.Update();

		if(m_moveWidget != null && LevelSetup.theLevel.InvasionStarted)
		{
			Destroy( m_moveWidget );
			m_moveWidget = null;
		}

		if(m_follower != null)
		{
            // "run" is only started here. Arrival switches the VIP back to "idle" below.
            if (m_follower.LastVel.sqrMagnitude > 0)
            {
                PlayAnim("run");
            }

            Vector3 diff = m_follower.TargetQuery.Dest.transform.position - transform.position;
            // Squared distances are compared, so no square root is needed. A completion distance
            // of 2 means arriving within 4 in squared units.
            if (diff.sqrMagnitude <= m_follower.m_completionDistance * m_follower.m_completionDistance)
            {
                Destroy(m_follower);
                m_follower = null;
                PlayAnim("idle");
            }
            
        }
    }

    public override void GenerateHUDItems()
    {
        base.GenerateHUDItems();

        if (m_iconSprite != null)
        {
            (m_iconSprite as AutoSpriteBase).PlayAnim("HumanIcons", 1);
        }
    }

    /// <summary>
    /// Returns the same sprite object the identity holds, so whoever takes it moves it away from
    /// the identity's use.
    /// </summary>
    public SpriteRoot StealMyFace()
    {
        return m_civilianID.m_IconSprite;
    }
}
