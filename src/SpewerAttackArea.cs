/*
 * Keeps a list of humans inside a trigger sphere of the spewer's attack radius. Whenever the
 * spewer has no target, it picks the closest placed, non-zombie human in line of sight and starts
 * the spewer's attack on it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpewerAttackArea : MonoBehaviour 
{
	public const int LAYER_IDX = 20;
	
	public InfectedSpewer m_parent = null;
	
	public List<HumanBase> m_duders = null;
	
	/// <summary>
	/// Must be called before any trigger callback, since those use m_duders.
	/// </summary>
	public void AttachToSpewer( InfectedSpewer parent )
	{
		m_duders = new List<HumanBase>();
		
		gameObject.layer = LAYER_IDX;
		
		transform.parent = parent.transform;
		transform.localPosition = Vector3.zero;
		
		m_parent = parent;
		
		Rigidbody r = gameObject.AddComponent( typeof( Rigidbody ) ) as Rigidbody;
		r.isKinematic = true;
		
		SphereCollider c = gameObject.AddComponent( typeof( SphereCollider ) ) as SphereCollider;
		c.radius = m_parent.m_attackRadius;
		c.isTrigger = true;
	}
	
	
	public void OnTriggerEnter( Collider other )
	{
		HumanBase hum = other.gameObject.GetComponent<HumanBase>();
		if( hum == null )
			return;
		
		// Stealth is checked only on entry; a human that turns stealthy later stays in the list.
		if( hum.m_bStealthy )
			return;
		
		m_duders.Add( hum );
	}
	
	public void OnTriggerExit( Collider other )
	{
		HumanBase hum = other.gameObject.GetComponent<HumanBase>();
		if( hum == null )
			return;
		
		m_duders.Remove( hum );
	}
	
	public void Update()
	{
		if( m_parent.m_attackingHuman != null )
		{
			return;
		}
		
		// clean out humans that died
		m_duders.Remove((HumanBase) null);
		
		HumanBase closestHum = null;
		float closestDistSq = 0f;
		
		foreach( HumanBase hum in m_duders )
		{
			if( hum == null)
				continue;
			
			if( !hum.m_bPlacementCommitted)
				continue;
		
			// don't target zombies
			if( hum.gameObject.GetComponent<NavFollower>() != null )
				continue;
			
			// don't target behind walls
			if( Singleton<NavMesh>.Instance.LosIntersect(transform.position, hum.transform.position) )
				continue;
			
			float distSq = ( hum.transform.position - transform.position ).sqrMagnitude;
			
			if( closestHum == null || distSq < closestDistSq )
			{
				closestDistSq = distSq;
				closestHum = hum;
			}
		}
		
		if( closestHum != null )
		{
			m_parent.StartAttack( closestHum, null );
		}
	}
}
