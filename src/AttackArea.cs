/*
 * Groups nearby attackers into shared spherical trigger zones on physics layer 12, and tracks
 * which infected and which other zones are inside each zone. FindAttackAreaFor puts an attacker
 * into the smallest existing zone that touches it, or creates a new zone when none accepts it.
 * AddAttacker grows and recentres the sphere so it encloses the attacker's range, up to
 * MAX_RADIUS. Trigger callbacks keep the infected and overlap lists current, and a zone destroys
 * itself once its last attacker is removed.
 */
using UnityEngine;
using System.Collections.Generic;



public class AttackArea : MonoBehaviour 
{
    public const int LAYER_IDX = 12;
    public const int LAYER = (1 << LAYER_IDX);
    public const float MAX_RADIUS = 30f;
    const float CHANGE_RADIUS_CUTOFF = 5f;
    /// <summary>
    /// Pads each attacker's range by 2%, so an attack radius of 10 gives a 10.2 sphere.
    /// </summary>
    const float UNIT_RADIUS_MULT = 1.02f;

    Rigidbody m_body;
    SphereCollider m_collider;

    List<HumanBaseAttacker> m_attackers = new List<HumanBaseAttacker>();
    List<InfectedBase> m_infected = new List<InfectedBase>();
    /// <summary>
    /// Holds this zone itself from Awake onward, plus every zone that has entered its trigger.
    /// </summary>
    List<AttackArea> m_overlappingAreas = new List<AttackArea>();

	// Use this for initialization
	void Awake () 
    {
        this.gameObject.layer = LAYER_IDX;
        // The kinematic rigidbody lets this trigger sphere receive trigger callbacks without being
        // moved by physics.
        m_body = this.gameObject.AddComponent(typeof(Rigidbody)) as Rigidbody;
        m_body.isKinematic = true;
        m_collider = this.gameObject.AddComponent(typeof(SphereCollider)) as SphereCollider;
        m_collider.isTrigger = true;

        // OnTriggerExit never removes the zone itself, so it stays in the list that GetOverlapping
        // returns.
        m_overlappingAreas.Add(this);
	}

    void Start()
    {
    }

    public static void FindAttackAreaFor(HumanBaseAttacker attacker)
    {
        // Only colliders on the attack-area layer within the owner's radius are considered.
        Collider[] intersect = Physics.OverlapSphere(attacker.transform.position, attacker.Owner.GetRadius(), LAYER);

        // Starting above the capped maximum lets any sphere collider become the first candidate,
        // and the loop keeps the smallest radius. For example, radii 12, 25 and 40 are capped to
        // 12, 25 and 30, and 12 wins.
        float maxValue = MAX_RADIUS*2;
        Collider largestRadius = null;
        int NrCols = intersect.Length;
        if (NrCols > 0)
        {
            for (int i = 0; i < NrCols; i++)
            {
                if (intersect[i] as SphereCollider)
                {
                    float r = Mathf.Min(MAX_RADIUS, (intersect[i] as SphereCollider).radius);

                    if (r < maxValue)
                    {
                        maxValue = r;
                        largestRadius = intersect[i];
                    }
                }
            }

            // AddAttacker refuses when growing the zone would pass MAX_RADIUS, and a new zone is
            // then created below.
            if (largestRadius && largestRadius.GetComponent<AttackArea>().AddAttacker(attacker))
                return;
        }

        //couldn't find adoptive attack area, instance a new one
        GameObject myAtackAreaObject = new GameObject("AttackArea");
        myAtackAreaObject.transform.position = attacker.transform.position;
        AttackArea myAttackArea = myAtackAreaObject.AddComponent(typeof(AttackArea)) as AttackArea;
        myAttackArea.AddAttacker(attacker);
    }

    void OnTriggerEnter(Collider other)
    {
        InfectedBase inf = other.GetComponent<InfectedBase>();
        if (inf != null)
        {
            AddInfected(inf);
        }
        else
        {
            AttackArea attack = other.GetComponent<AttackArea>();
            if (attack != null)
            {
                m_overlappingAreas.Add(attack);
            }
            else
            {
                Debug.Log("AttackArea: unknown object entered: " + other.name);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        InfectedBase inf = other.GetComponent<InfectedBase>();
        if (inf != null)
        {
            m_infected.Remove(inf);
        }
        else
        {
            AttackArea attack = other.GetComponent<AttackArea>();
            if (attack != null && attack != this)
                m_overlappingAreas.Remove(attack);
        }
    }

    public void RemoveAttacker(HumanBaseAttacker attacker)
    {
        m_attackers.Remove(attacker);
        // Unity reports destroyed attackers as null, so killed ones are cleared too. An empty list
        // destroys the zone.
        m_attackers.RemoveAll(a => a == null);//remove if the item has been killed

        if (m_attackers.Count == 0)
            GameObject.Destroy(gameObject);
    }

    public bool AddAttacker(HumanBaseAttacker attacker)
    {
        if (m_attackers.Count == 0)
        {
            // With no attackers, the radius comes from this attacker alone and the zone keeps its
            // current position.
            m_collider.radius = attacker.m_attackRadius * UNIT_RADIUS_MULT;
        }
        else
        {
            m_attackers.RemoveAll(a => a == null);//remove if the item has been killed

            Vector3 mPos = transform.position;
            Vector3 dirToCenter = attacker.transform.position - mPos;
            float magToCenter = dirToCenter.magnitude;

            float radiusA = UNIT_RADIUS_MULT * attacker.m_attackRadius;
            float radiusR = Mathf.Min(MAX_RADIUS, m_collider.radius);

            // Builds the smallest sphere enclosing both the current zone and the attacker's
            // circle: the radius grows by half the overhang and the centre moves that far toward
            // the attacker. Example: radius 10 and an attacker 8 away with padded range 5.1 give
            // an overhang of 3.1, so the centre moves 1.55 and the radius becomes 11.55.
            if (magToCenter + radiusA > radiusR)
            {
                float dR = (magToCenter + radiusA - radiusR) * 0.5f;

                if (radiusR + dR > MAX_RADIUS)
                    return false;

                // Skips the move when the attacker sits exactly on the centre, which avoids
                // dividing by zero.
                if (magToCenter * dR > 0)
                    transform.position = mPos + (dirToCenter / magToCenter) * dR;
                m_collider.radius = radiusR + dR;
            }
        }

        m_attackers.Add(attacker);
        attacker.AcceptedToAttackArea(this);

        return true;
    }

    void AddInfected(InfectedBase inf)
    {
        m_infected.RemoveAll(i => i == null); //remove if the item has been killed
        m_infected.Add(inf);
    }

    public List<InfectedBase> GetInfectedList()
    {
        return m_infected;
    }

    public List<AttackArea> GetOverlapping()
    {
        m_overlappingAreas.RemoveAll(a => a == null); //remove if the area has been destroyed
        return m_overlappingAreas;
    }
}
