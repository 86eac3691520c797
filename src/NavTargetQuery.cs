/*
 * Provides a navigation destination from a directly set target, and delegates to a fallback query
 * when none is set and UseFallback allows it.
 */
using UnityEngine;

// query for a target, with a fallback query used when no target is set
public class NavTargetQuery : NavFollower.DestQuery
{
	public NavFollower.DestQuery m_fallback = null;
	
	public GameObject Target
	{
		get;set;
	}
	public override bool HasDest
	{
		get
		{
			if (Target != null)
			{
				return true;
			}
			else
			{
				if (UseFallback && m_fallback != null)
				{
					return m_fallback.HasDest;
				}
			}
			return false;
		}
	}
	private Vector3 m_standSpotPosition;
	
	private NavTargetAttackSpot m_attackSpot = null;
	
	public GameObject m_targetOverride = null;
	public override GameObject Dest
	{
		get
		{
			// Priority: the override, then Target, then the fallback's Dest, otherwise null.
			if (m_targetOverride != null)
			{
				return m_targetOverride;
			}
			if (Target != null)
			{
				return Target;
			}
			else
			{
				if (UseFallback && m_fallback != null)
				{
					return m_fallback.Dest;
				}
			}
			return null;
		}
	}
	
	public NavTargetQuery(NavFollower.DestQuery fallback)
	{
		m_fallback = fallback;
	}
	
	public NavTargetQuery()
	{
	}
}
