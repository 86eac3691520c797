/*
 * When activated, spawns m_prefab at up to m_numberToSpawn distinct, randomly chosen emitters.
 * Each copy is named after this object and, if it has a NavFollower, is registered with its
 * emitter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MPAttackDef_Spawn : MPAttackDef
{
	public GameObject m_prefab;

	public int m_numberToSpawn = 1;

	public override void OnDestroy()
	{
		base.OnDestroy();
		this.m_prefab = null;
	}

	public override void Activate()
	{
		base.Activate();
		List<GameObject> list = new List<GameObject>(GameObject.FindGameObjectsWithTag("Emitter"));
		int num = Mathf.Min(list.Count, this.m_numberToSpawn);
		for (int i = 0; i < num; i++)
		{
			int index = UnityEngine.Random.Range(0, list.Count);
			EmitCreeps component = list[index].GetComponent<EmitCreeps>();
			GameObject gameObject = PrefabInfo.Instantiate(this.m_prefab, component.transform.position, Quaternion.identity);
			NavFollower component2 = gameObject.GetComponent<NavFollower>();
			OnscreenLog.Log("MP attack: " + base.gameObject.name + "spawned");
			gameObject.name = "MP " + base.gameObject.name;
			// A copy without a NavFollower is still spawned but is not registered with the
			// emitter.
			if (component2 != null)
			{
				component.AddConverted(component2);
			}
			// Removing the used emitter keeps any emitter from spawning twice.
			list.RemoveAt(index);
		}
	}
}
