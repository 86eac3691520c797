/*
 * Marks this object's NavTarget as valid. When a non-zoo InfectedBase enters the trigger, it
 * spawns a weighted-random prefab in its place and hands the new unit to an emitter through
 * AddConverted. It then kills the infected unit and notifies the HUD.
 */
using UnityEngine;

/**
 * Coverts some zombies. For worth it.
 */
public class ZooTarget : MonoBehaviour {
	[System.Serializable]
	public class SpawnInfo {
		public float m_weight;
		public GameObject m_prefab;
	}
	
	public SpawnInfo[] m_spawnTypes;
	
	private void Start()
	{
		gameObject.GetComponent<NavTarget>().Valid = true;
	}

	private void OnDestroy()
	{
		foreach (SpawnInfo info in m_spawnTypes)
		{
			info.m_prefab = null;
		}
		
		m_spawnTypes = null;
	}

	void OnTriggerEnter(Collider other) {
		InfectedBase ib = other.GetComponent<InfectedBase>();
		if (ib == null || ib.m_bZooZombie) return; // avoid infinite recursion
		
		// pick a prize
		float total = 0.0f;
		foreach (SpawnInfo si in m_spawnTypes) {
			total += si.m_weight;
		}
		
		// With weights 1 and 3 and a roll of 2.5: 2.5-1 is 1.5, still above zero, then 1.5-3 is at
		// most zero, so the second prefab is chosen.
		float roll = Random.Range(0.0f, total);
		// This is the fallback if the loop ends without the roll reaching zero.
		GameObject prefab = m_spawnTypes[0].m_prefab;
		foreach (SpawnInfo si in m_spawnTypes) {
			roll -= si.m_weight;
			if (roll <= 0.0f) {
				// found our zombie
				prefab = si.m_prefab;
				break;
			}
		}
		
		// create a friendly
		var newGo = Instantiate(prefab, transform.position, transform.rotation) as GameObject;
		NavFollower nf = newGo.GetComponent<NavFollower>();
		
		// find the emitter
		EmitCreeps ec = null;
		// This finds one Emitter-tagged object, and only that emitter receives the converted unit.
		GameObject emitGo = GameObject.FindWithTag("Emitter");
		ec = emitGo.GetComponent<EmitCreeps>();
		ec.AddConverted(nf);
		
		// put down the IB
		ib.Die(null);
		
		HUDManager.Hud.NotifyZooBreach();
	}
}
