/*
 * Once the level reports ready, gives this object a mesh collider from the navigation mesh's mesh.
 * It also builds a child that renders the same mesh with the VIP layer material, and instantiates
 * a projector. MoveVIPProjector shows both the projector and the child and centres the projector,
 * while DisableVIPProjector hides both. Both methods use objects created in OnLevelReady, so they
 * need it to have run first.
 */
using System;
using UnityEngine;

public class PlacementMesh : MonoBehaviour
{
	public Material m_vipLayerBaseMat;

	public GameObject m_vipProjectorPrefab;

	private GameObject m_vipLayerMesh;

	private GameObject m_vipProjector;

	private void Start()
	{
		LevelSetup.theLevel.AddLevelReadyDelegate(new LevelSetup.LevelReadyDelegate(this.OnLevelReady));
	}

	public void OnLevelReady()
	{
		MeshCollider meshCollider = (MeshCollider)base.gameObject.AddComponent("MeshCollider");
		MeshFilter component = Singleton<NavMesh>.Instance.GetComponent<MeshFilter>();
		if (component)
		{
			meshCollider.sharedMesh = component.mesh;
		}
		else
		{
			Debug.Log("Failed to find meshfilter");
		}
		base.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
		this.m_vipLayerMesh = new GameObject();
		this.m_vipLayerMesh.name = "vipPlacementRender";
		this.m_vipLayerMesh.layer = base.gameObject.layer;
		MeshFilter meshFilter = this.m_vipLayerMesh.AddComponent<MeshFilter>();
		if (component)
		{
			meshFilter.sharedMesh = component.mesh;
		}
		MeshRenderer meshRenderer = this.m_vipLayerMesh.AddComponent<MeshRenderer>();
		meshRenderer.material = this.m_vipLayerBaseMat;
		this.m_vipLayerMesh.transform.parent = base.transform;
		this.m_vipLayerMesh.transform.localPosition = new Vector3(0f, 0f, 0.5f);
		this.m_vipLayerMesh.transform.localRotation = Quaternion.identity;
		this.m_vipProjector = (UnityEngine.Object.Instantiate(this.m_vipProjectorPrefab) as GameObject);
		this.m_vipProjector.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		this.DisableVIPProjector();
	}

	public void MoveVIPProjector(Vector3 pos, float rad)
	{
		this.m_vipProjector.active = true;
		this.m_vipLayerMesh.active = true;
		Vector3 position = pos;
		// Places the projector 10 units above the point; an orthographic size of rad + 1 leaves a
		// one-unit margin around the radius.
		position.y += 10f;
		this.m_vipProjector.transform.position = position;
		this.m_vipProjector.GetComponent<Projector>().orthoGraphicSize = rad + 1f;
	}

	public void DisableVIPProjector()
	{
		this.m_vipProjector.active = false;
		this.m_vipLayerMesh.active = false;
	}
}
