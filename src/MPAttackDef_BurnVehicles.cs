/*
 * When activated, sets up to m_numberOfVehicles distinct, randomly picked objects tagged
 * HumanBlockade on fire.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MPAttackDef_BurnVehicles : MPAttackDef
{
	public int m_numberOfVehicles = 3;

	public override void Activate()
	{
		base.Activate();
		List<GameObject> list = new List<GameObject>(GameObject.FindGameObjectsWithTag("HumanBlockade"));
		for (int i = 0, count = Mathf.Min(this.m_numberOfVehicles, list.Count); i < count; i++)
		{
			// Each pick is removed from the list so no vehicle is chosen twice; the count is
			// capped by the list size.
			int index = UnityEngine.Random.Range(0, list.Count);
			GameObject gameObject = list[index];
			list.RemoveAt(index);
			HumanBlockade component = gameObject.GetComponent<HumanBlockade>();
			component.LightOnFire();
		}
	}
}
