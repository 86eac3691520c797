/*
 * Spawns creep prefabs that navigate toward a target chosen by the emitter. Each frame after the
 * invasion starts, Update sets the shared query's target from the first live entry of m_targets
 * or, if there is none, the nearest VIP. Each spawned or converted follower gets either that
 * shared query or, when it carries a target detector, a private query that falls back to it. A
 * level-wide override target takes precedence over both.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 *	UPDATE 7-9-2013 The EmitCreeps component has been updated to use NavMesh.
 *
 *	Careful. Creeps need to have passive physics - no collisions or rigidbodies.
 *	AI movements are based on transform position, and object-object collisions will very likely
 *	block their movement.
 */

public class EmitCreeps : MonoBehaviour
{
	public GameObject m_creepPrefab;

	[HideInInspector]
	public NavMesh m_navMesh;

	public List<GameObject> m_targets = new List<GameObject>();

	private float m_time = 0;
	private int m_emitted;

	TargetListQuery m_query = new TargetListQuery();
	
	void OnDestroy()
	{
		m_creepPrefab = null;
		m_navMesh = null;
		m_targets = null;
		m_query = null;
	}
	
	/// <summary>
	/// Returns null once OnDestroy has cleared the query.
	/// </summary>
	public GameObject CurrTarget
	{
		get
		{
			if (m_query != null)
				return m_query.Target;
			return null;
		}
		set
		{
			m_query.Target = value;
		}
	}

	public bool Scheduled { get; set; }
	
	// Use this for initialization
	void Start()
	{
		gameObject.tag = "Emitter";
		
		m_query = new TargetListQuery();
	}

	// Update is called once per frame
	void Update()
	{
		if(LevelSetup.theLevel == null || LevelSetup.theLevel.InvasionStarted == false)
		{
			return;
		}
		
		if (m_query != null)
		{
			// A non-empty target list is checked again every frame, so a destroyed entry hands
			// over to the next live one.
			if (m_targets.Count > 0)
			{
				// use target list if there is any
				for (int i=0; i<m_targets.Count; ++i)
				{
					if (m_targets[i] != null)
					{
						m_query.Target = m_targets[i];
						break;
					}
				}
			}
			else if (m_query.Target == null)
			{
				// else attack the closest VIP
				int vipCount = LevelSetup.theLevel.GetVIPCount();
				float closest = -1f;
				HumanVIP best = null;
				for (int i=0; i<vipCount; ++i)
				{
					HumanVIP vip = LevelSetup.theLevel.GetVIP(i);
					if (vip != null)
					{
						Vector3 diff = vip.transform.position - transform.position;
						float mag = diff.sqrMagnitude;
						// Compares squared distances; closest starts at -1, so the first VIP found
						// sets it.
						if (closest < 0 || mag < closest)
						{
							closest = mag;
							best = vip;
						}
					}
				}
				if (best != null)
				{
					m_query.Target = best.gameObject;
				}
			}
		}
	}
	
	void PrepFollower(NavFollower follower)
	{
		GameObject newItem = follower.gameObject;
		if (newItem != null)
		{
			follower.Emitter = this;
			
			// navigation
			follower.PrepNav(Singleton<NavMesh>.Instance);
			
			NavTargetDetector detector = newItem.GetComponent<NavTargetDetector>();
			// A creep with a detector gets its own query, so the targets its detector picks stay
			// with that creep; the emitter's query remains its fallback.
			NavFollower.DestQuery query = detector != null
				? detector.Query = new NavTargetQuery(m_query)
				: (NavFollower.DestQuery)m_query;
			follower.Seek(query);
		}
	}
	
	public void AddConverted(NavFollower newFollower)
	{
		PrepFollower(newFollower);
	}
	
	public GameObject EmitCreep(GameObject creepPrefab)
	{
		if (m_navMesh == null)
		{
			m_navMesh = Singleton<NavMesh>.Instance;
		}
		
		// A null argument spawns the emitter's default prefab.
		if (creepPrefab == null)
		{
			creepPrefab = m_creepPrefab;
		}
		
		if (m_navMesh != null && creepPrefab != null)
		{
			// instantiate the prefab at emitter
			GameObject newItem = PrefabInfo.Instantiate(creepPrefab, gameObject.transform.position, gameObject.transform.rotation);
			if(newItem != null)
			{
				NavFollower follower = newItem.GetComponent<NavFollower>();
				// Only instances with a NavFollower are counted and given a query; others are
				// still returned.
				if(follower)
				{
					++m_emitted;
					PrepFollower(follower);
				}
			}
			
			return newItem;
		}
		
		return null;
	}
	
	public void RemoveCreep(GameObject go)
	{
		--m_emitted;
	}
	
	public class TargetListQuery : NavTargetQuery
    {
		/// <summary>
		/// HasDest and Dest both check the level's override target first, so setting it redirects
		/// every follower using this query.
		/// </summary>
		public override bool HasDest
		{
			get
			{
				if (LevelSetup.theLevel.m_overrideInfectedTarget != null)
				{
					return true;
				}
				return base.HasDest;
			}
		}
		public override GameObject Dest
		{
			get
			{
				GameObject newDest = LevelSetup.theLevel.m_overrideInfectedTarget;
				if (newDest != null)
				{
					return newDest;
				}
				return base.Dest;
			}
		}
	}
}
