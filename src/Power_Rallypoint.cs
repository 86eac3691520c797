/*
 * A rally point that sends every living VIP to the spot the player commits. Only one exists at a
 * time: Start destroys the previous rally point and its proxy, then records this one in a static.
 * ProxyCommitted gives each VIP a fresh NavFollower, configured from this power's settings and
 * seeking the proxy. From then on, Update destroys the proxy and the power once no VIP still has a
 * follower. That happens as HumanVIP removes each follower on arrival.
 */
using UnityEngine;

public class Power_Rallypoint : Power_Base
{
	public float m_nearness;
    public float m_speed;
    public float m_speedMod;
    public float m_completionDistance;
    public float m_averageDirFactor;
    public float m_maxFacingDelta;

	private bool m_commited;
	
    static NavMesh ms_NM = null;
    static Power_Rallypoint ms_prevRallyPoint = null;

	public override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	public override bool Execute()
	{
		CreateProxy();
		
		base.Execute();
		
		return true;
	}

    void Start()
    {
        // A destroyed previous rally point compares equal to null, so only one still alive is
        // removed.
        if (ms_prevRallyPoint != null)
        {
            Destroy(ms_prevRallyPoint.m_proxy.gameObject); 
            Destroy(ms_prevRallyPoint.gameObject);
        }
        ms_prevRallyPoint = this;
    }

    void Update()
    {
        if (m_commited)
        {
            bool anyLeft = false;
            // The loop only decides whether any VIP still carries a NavFollower.
            for (int i = 0; i < LevelSetup.theLevel.GetVIPCount(); i++)
            {
                HumanVIP vip = LevelSetup.theLevel.GetVIP(i);
                if (vip != null && vip.GetComponent<NavFollower>() != null)
                {
                    anyLeft = true;
                }
            }

            if (!anyLeft)
            {
                Destroy(m_proxy.gameObject);
                Destroy(gameObject);
            }
        }
    }

    public override void ProxyCommitted(GameObject go)
    {
        base.ProxyCommitted(go);

        // The NavMesh singleton is fetched on the first commit and then shared by all rally points
        // through the static.
        if (ms_NM == null)
        {
            ms_NM = Singleton<NavMesh>.Instance;
        }

        int i = 0;
        HumanVIP human = null;
        for (i = 0; i < LevelSetup.theLevel.GetVIPCount(); i++)
        {
            human = LevelSetup.theLevel.GetVIP(i);

            if (human != null)
            {
                // AddFollower replaces any follower from an earlier rally point, so each VIP
                // follows only the newest one.
                NavFollower navFollower = human.AddFollower();
                navFollower.m_nearness = m_nearness;
                navFollower.m_speed = m_speed;
                navFollower.m_speedMod = m_speedMod;
                navFollower.m_completionDistance = m_completionDistance;
                navFollower.m_averageDirFactor = m_averageDirFactor;
                navFollower.m_maxFacingDelta = m_maxFacingDelta;
                navFollower.Emitter = null;

                navFollower.PrepNav(ms_NM);

                EmitCreeps.TargetListQuery query = new EmitCreeps.TargetListQuery();
                // The target is the committed proxy object itself, so VIPs head to where this
                // rally point was placed.
                query.Target = go;

                navFollower.Seek(query);
            }
        }

        m_commited = true;
    }

}
