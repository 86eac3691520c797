/*
 * Turns a child object into a trigger sphere, sized to the general's recruit range, that hands
 * passing NavFollowers to the general. Only recruitable, unrecruited followers are handed over,
 * and only while the general is below its recruit cap.
 */
using UnityEngine;

public class RecruitArea : MonoBehaviour 
{
	public const int LAYER_IDX = 18;
	
	private InfectedGeneral m_parent = null;
	
	/// <summary>
	/// Must run before any trigger event, since OnTriggerEnter reads m_parent.
	/// </summary>
	public void AttachToGeneral( InfectedGeneral parent )
	{
		gameObject.layer = LAYER_IDX;
		
		transform.parent = parent.transform;
		
		m_parent = parent;
		
		// The kinematic rigidbody lets this trigger report overlaps without physics moving it.
		Rigidbody r = gameObject.AddComponent( typeof( Rigidbody ) ) as Rigidbody;
		r.isKinematic = true;
		
		SphereCollider c = gameObject.AddComponent( typeof( SphereCollider ) ) as SphereCollider;
		c.radius = m_parent.m_recruitRange;
		c.isTrigger = true;
	}
	
	void OnTriggerEnter( Collider other )
	{
		NavFollower navFollower = other.GetComponent<NavFollower>();
		if( navFollower == null )
			return;
		
		if( !navFollower.m_bGeneralRecruitable )
			return;
		
		// don't recruit if this guy is already recruited
		if( navFollower.m_recruiter != null )
			return;
		
		if( m_parent.m_recruits.Count >= m_parent.m_maxRecruits )
			return;
		
		m_parent.AddRecruit( navFollower );
	}
	
    void OnTriggerExit( Collider other )
    {
    }
}
