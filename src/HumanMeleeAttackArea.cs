/*
 * A trigger sphere that follows a melee component and keeps the list of infected currently inside
 * its melee range. GetTarget picks from that list the one most directly ahead of the parent.
 * Attach must run first, because it creates the list, sets layer 19 and builds the kinematic
 * rigidbody and the trigger collider sized to the parent's m_meleeRange.
 */
using UnityEngine;
using System.Collections.Generic;

public class HumanMeleeAttackArea : MonoBehaviour
{
    public const int LAYER_IDX = 19;

    public HumanMeleeComponent m_parent;
    public List<InfectedBase> m_duders;

	public void Attach(HumanMeleeComponent parent)
	{
        m_duders = new List<InfectedBase>();

        this.gameObject.layer = LAYER_IDX;
        transform.parent = parent.transform;
        transform.localPosition = Vector3.zero;
        m_parent = parent;

        Rigidbody body = this.gameObject.AddComponent(typeof(Rigidbody)) as Rigidbody;
        body.isKinematic = true;
        SphereCollider col = this.gameObject.AddComponent(typeof(SphereCollider)) as SphereCollider;
        // The radius is read only here, so later changes to m_meleeRange don't resize the sphere.
        col.radius = m_parent.m_meleeRange;
        col.isTrigger = true;
	}
	


    public void OnTriggerEnter(Collider other)
    {
        InfectedBase dude = other.gameObject.GetComponent<InfectedBase>();
        if (dude == null)
            return;

        m_duders.Add(dude);
    }

    public void OnTriggerExit(Collider other)
    {
        InfectedBase dude = other.gameObject.GetComponent<InfectedBase>();
        if (dude == null)
            return;

        m_duders.Remove(dude);
        
    }

    public bool IsStillInRange(InfectedBase dude)
    {
        return m_duders.Contains(dude);
    }

    public InfectedBase GetTarget()
    {
        
        // Unity makes destroyed infected compare equal to null, so they are dropped first.
        m_duders.RemoveAll(d => d == null);
        InfectedBase theTarget = null;
        float maxDotProduct = -1f;

        foreach (InfectedBase inf in m_duders)
        {
            if (inf == null)
                continue;

            // Infected without a follower are never chosen.
            if (inf.m_follower == null)
                continue;

            //find the guy most in front to attack
            Vector3 dirToGuy = (inf.transform.position - m_parent.transform.position).normalized;
            float dot = Vector3.Dot(dirToGuy, m_parent.transform.forward);

            // Accepting the first candidate whatever its dot means someone directly behind is
            // still returned when nobody is in front.
            if (theTarget == null || dot > maxDotProduct)
            {
                theTarget = inf;
                maxDotProduct = dot;
            }
        }

        return theTarget;
    }
}
