/*
 * Creates a HealArea in Start to keep m_units filled. Every m_healCooldown seconds Update spawns a
 * blip scaled to m_radius, drops destroyed units, and heals the rest. Healing is skipped while
 * this object's own HumanBase placement is not yet committed.
 */
using UnityEngine;
using System.Collections.Generic;

public class HealingSpot : MonoBehaviour {
	public GameObject m_blipPrefab;
	
	public float m_radius = 100.0f;
	
	public float m_healAmount = 0.2f;
	public float m_healCooldown = 2.0f;
	private float m_healCooldownRemaining = 0.0f;
	
	public List<HumanBase> m_units = new List<HumanBase>();
	
	private HealArea m_area;
	
	void Start() {
		GameObject go = new GameObject("HealArea");
		go.transform.position = transform.position;
		
		m_area = go.AddComponent(typeof(HealArea)) as HealArea;
		m_area.Attach(this);
	}
	
	// Update is called once per frame
	void Update () {
		// check if this can heal yet
		bool bWorking = true;
		
		HumanBase hb = gameObject.GetComponent<HumanBase>();
		if (hb != null && !hb.m_bPlacementCommitted) {
			bWorking = false;
		}
		
		m_healCooldownRemaining -= Time.deltaTime;
		if (m_healCooldownRemaining <= 0.0f) {
			GameObject blip = Instantiate(m_blipPrefab) as GameObject;
			blip.transform.parent = transform;
			blip.transform.localPosition = new Vector3(0, 1, 0);
			blip.transform.localRotation = Quaternion.Euler(90, 0, 0);
			blip.GetComponent<ScaleOverTime>().m_scaleTo = m_radius;
			
			// Adding the period keeps the timing steady. For example, -0.1 remaining plus 2 gives
			// 1.9.
			m_healCooldownRemaining += m_healCooldown;
			
			// Destroyed units compare equal to null and are removed before healing.
			m_units.RemoveAll(u => u == null);
			
			if (bWorking) {
				foreach (HumanBase hb2 in m_units) {
					// Each heal is a fraction of that unit's m_Health. For example, 0.2 of 50 is
					// 10.
					hb2.Heal(hb2.m_Health * m_healAmount);
				}
			}
		}
		
	}
}
