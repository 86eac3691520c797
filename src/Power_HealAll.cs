/*
 * Heals every object tagged "Human" that has a HumanBase, then spawns the heal effect through
 * InstanceBelowCamera.
 */
using UnityEngine;

public class Power_HealAll : Power_Base
{
	public GameObject   m_healFX;
	public float		m_healByPercent = 0.5f;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_healFX = null;
	}
	
	public override bool Execute()
	{
		base.Execute();

        GameObject[] people = GameObject.FindGameObjectsWithTag("Human");
		
		foreach(GameObject go in people)
		{
			HumanBase human = go.GetComponent<HumanBase>();
			if(human != null)
			{
				// The amount is a share of full health: at 0.5, a human of 100 health gains 50.
				human.Heal (  human.m_Health * m_healByPercent );
			}
		}
		
		InstanceBelowCamera( m_healFX );
		
		return false;
	}
}
