/*
 * Makes a selectable map region. Start ensures a collider. Activate shows the renderer for
 * m_visibleTime seconds and sends UIMapManager's m_camera to the mesh centre at height m_focusedY.
 * Update hides the renderer once the timer runs out.
 */
using UnityEngine;

public class UIMapSelectBase : MonoBehaviour
{
	public const float m_visibleTime = 0.5f;
	
	public float m_focusedY;
	
	float m_timer;
	
	public virtual void Start ()
	{		
		// auto add a mesh collider if we don't have one yet.
		if(collider == null)
		{
			gameObject.AddComponent<MeshCollider>();
		}
	}
	
	void Update()
	{
		if(m_timer > 0.0f)
		{
			m_timer -= Time.deltaTime;
			
			if(m_timer <= 0.0f)
			{
				renderer.enabled = false;
			}
		}
	}
	
	public virtual void Activate()
	{
		MeshRenderer mr = renderer as MeshRenderer;
		
		Vector3 center = mr.bounds.center;
		center.y = m_focusedY;
		
		renderer.enabled = true;
		m_timer = m_visibleTime;
		
		SingletonPhotonBehavior<UIMapManager>.Instance.m_camera.SetTargetPos(center);
	}
}
