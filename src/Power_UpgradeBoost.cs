/*
 * Temporary upgrade power. Execute clones this object, and the clone forces an upgrade on every
 * Human-tagged unit that CanUpgrade. After m_duration seconds the clone reverts those units and
 * destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class Power_UpgradeBoost : Power_Base
{
	public float		m_duration;
	public GameObject 	m_upgradeFX;
	private float 		m_timer;
	private List<HumanBase> m_upgradeUnits;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_upgradeFX = null;
		m_upgradeUnits = null;
	}
	
	public override bool Execute() {
		base.Execute();
		
		GameObject go = GameObject.Instantiate(gameObject) as GameObject;
		// The clone keeps the list of upgraded units, so it alone can revert exactly those units.
		go.GetComponent<Power_UpgradeBoost>().SetUpgrades();
		
		InstanceBelowCamera(m_upgradeFX);
		
		return false;
	}
	
	protected void SetUpgrades()
	{
		m_upgradeUnits = new List<HumanBase>();
		
		GameObject[] units = GameObject.FindGameObjectsWithTag("Human");
		
		foreach(GameObject unit in units)
		{
			HumanBase hb = unit.GetComponent<HumanBase>();
			if (hb != null && hb.CanUpgrade)
			{
				hb.ForceUpgrade(true);
				m_upgradeUnits.Add(hb);
			}
		}
	}
	
	void Update()
	{
		// Time is counted from when the clone first updates, and the units are reverted when the
		// total reaches m_duration.
		m_timer += Time.deltaTime;
		
		if (m_timer >= m_duration)
		{
			foreach(HumanBase hb in m_upgradeUnits)
			{
				hb.ForceUpgrade(false);
			}
			
			GameObject.Destroy(gameObject);
		}
	}
}
