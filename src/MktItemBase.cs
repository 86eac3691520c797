/*
 * Base for market items put on a zombie. ApplyTo parents the item under the zombie and stores its
 * name and zombie. Start then copies those values, and the zombie's model parts, into the
 * PlayMaker FSM's variables. Because of this, ApplyTo must run before Start, or m_mktZombie is
 * null when it is read.
 */
using UnityEngine;

public class MktItemBase : MonoBehaviour
{
	[HideInInspector]
	public string 		m_mktItemInternalName;
	[HideInInspector]
	public MktZombie 	m_mktZombie;
	
	[HideInInspector]
	public PlayMakerFSM m_fsm;
	
	void Start()
	{
		m_fsm = GetComponent<PlayMakerFSM>();
		
		if (m_fsm != null)
		{
			m_fsm.Fsm.GetFsmString("mktItemInternalName").Value 	= m_mktItemInternalName;
			m_fsm.Fsm.GetFsmGameObject("mktZombie").Value 		= m_mktZombie.gameObject;
			
			m_fsm.Fsm.GetFsmGameObject("targetObject").Value = m_mktZombie.m_zombie;
			m_fsm.Fsm.GetFsmGameObject("targetObjectMesh").Value = m_mktZombie.m_mesh;
			m_fsm.Fsm.GetFsmGameObject("targetObjectSkel").Value = m_mktZombie.m_skeleton;
		}
	}
	
	public void Cleanup()
	{
		if (m_fsm != null)
		{
			// The FSM gets the cleanup event before the object is destroyed.
			m_fsm.Fsm.Event("MKITEM_CLEANUP");
		}
		
		GameObject.Destroy(gameObject);
	}
	
	/// <summary>
	/// Disabling an item always destroys it, so items can't be turned off and back on.
	/// </summary>
	public void OnDisable()
	{
		Cleanup();
	}
	
	public virtual void ApplyTo(string mktItemInternalName, MktZombie mktZombie)
	{
		transform.parent = mktZombie.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		
		m_mktItemInternalName = mktItemInternalName;
		m_mktZombie = mktZombie;
	}
}
