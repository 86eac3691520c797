/*
 * Acts as a trigger sphere sized to its HealingSpot's radius. Each non-blockade HumanBase that
 * enters is added to the spot's m_units list and removed when it exits.
 */
using UnityEngine;

public class HealArea : MonoBehaviour {
	public const int LAYER_IDX = 20;
	private HealingSpot m_parent;
	
	public void Attach(HealingSpot parent) {
		gameObject.layer = LAYER_IDX; // in the PlacementProximity layer so we don't collide with it
		transform.parent = parent.transform;
		m_parent = parent;
		
		Rigidbody rb = gameObject.AddComponent(typeof(Rigidbody)) as Rigidbody;
		// The kinematic Rigidbody lets the trigger fire while physics leaves this object unmoved.
		rb.isKinematic = true;
		SphereCollider sc = gameObject.AddComponent(typeof(SphereCollider)) as SphereCollider;
		sc.radius = m_parent.m_radius;
		sc.isTrigger = true;
	}
	
	void OnTriggerEnter(Collider other) {
		Debug.Log("hit");
		HumanBase hb = other.GetComponent<HumanBase>();
		// HumanBlockade units are never added, so they are never healed.
		if ((hb == null) || (hb is HumanBlockade)) return;
		
		Debug.Log("again");
		m_parent.m_units.Add(hb);
	}
	
	void OnTriggerExit(Collider other) {
		HumanBase hb = other.GetComponent<HumanBase>();
		if ((hb == null) || (hb is HumanBlockade)) return;
		
		m_parent.m_units.Remove(hb);
	}
}
