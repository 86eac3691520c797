/*
 * Keeps prefabs loaded from Resources keyed by path, plus a pool of deactivated instances keyed by
 * object name. CreateMeshFor loads a missing prefab on demand, then reuses a pooled instance if
 * one exists or instantiates a new one named after the resource. ReturnMesh detaches and
 * deactivates an instance and pools it under its current name, so it is reused only if that name
 * still matches the resource path.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitAssetRegistry : SingletonResource<UnitAssetRegistry> 
{
	public Vector3 m_assetOffset;

	//preloaded resources
	public Dictionary<string, GameObject> m_resources = new Dictionary<string, GameObject>();
	//offstage resources waiting for use
	private Dictionary<string, List<GameObject>> m_cachedInstances = new Dictionary<string, List<GameObject>>();

	void OnDestroy()
	{
		m_cachedInstances.Clear ();
		m_cachedInstances = null;
		
		m_resources.Clear();
		m_resources = null;
	}
	
	public void ClearCache()
	{
		
	}
	
	/// <summary>
	/// Paths already registered are skipped, so repeated or duplicate entries load once.
	/// </summary>
	public void PreloadResources(List<string> units)
	{
		foreach(string s in units)
		{
			//if we already have it registered, skip it.
			if(m_resources.ContainsKey(s))continue;
			GameObject go = Resources.Load(s) as GameObject;			
			
			m_resources.Add(s, go);
		}
	}

	public GameObject CreateMeshFor(string resourceName)
	{
		if(!m_resources.ContainsKey(resourceName))
		{
			Debug.LogWarning("UnitAssetRegistry: tried to create a mesh for somebody who isn't preloaded: " + resourceName);
			//just try and load it
			List<string> l = new List<string>();
			l.Add(resourceName);
			PreloadResources(l);
		}
		
		if(m_cachedInstances.ContainsKey(resourceName) && m_cachedInstances[resourceName].Count > 0)
		{			
			// Takes the oldest pooled instance; its rotation is reset to the prefab's below, but
			// position and parent are left to the caller.
			GameObject g = m_cachedInstances[resourceName][0];
			m_cachedInstances[resourceName].RemoveAt(0);
			g.SetActiveRecursively(true);
			
			//now reset those values that we're gonna use no matter what, or we will take ominous aim at sharks.
			g.transform.rotation = m_resources[resourceName].transform.rotation;
			return g;
		}	
		
		GameObject res = m_resources[resourceName];
		

		GameObject go = Instantiate(res) as GameObject;
		// The name is the pool key ReturnMesh uses later.
		go.name = resourceName;
		res = null;
		
		return go;	
	}

	public void ReturnMesh(GameObject meshgo)
	{
		if(meshgo == null)return;
		// Detaching keeps the pooled object from being destroyed or moved along with its former
		// parent.
		meshgo.transform.parent = null;
		
		meshgo.SetActiveRecursively(false);
		string name = meshgo.name;
		if(!m_cachedInstances.ContainsKey(name))
		{
			m_cachedInstances.Add(name, new List<GameObject>());
		}
		m_cachedInstances[name].Add(meshgo);
	}

	// Use this for initialization
	void Start () 
	{
	
	}

	public delegate void ExistingObjectDelegate();

	public static ExistingObjectDelegate m_existingObjectDel = null;	
	
	public void SetupExisting()
	{
		if(m_existingObjectDel != null)
		{
			// Clearing after the call makes the delegate run at most once per assignment.
			m_existingObjectDel();
			m_existingObjectDel = null;
		}
	}
	
}
