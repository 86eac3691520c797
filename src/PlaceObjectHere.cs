/*
 * While enabled, copies this object's world position, world rotation and local scale onto
 * m_otherThing every frame. On disable, it restores the values that were saved at enable.
 */
using UnityEngine;

public class PlaceObjectHere : MonoBehaviour {
	
	public Transform m_otherThing;

	private Vector3 m_oldPos;
	private Quaternion m_oldRot;
	private Vector3 m_oldScale;

	// Use this for initialization
	void Start () {
	
	}
	
	void OnEnable() {
		m_oldPos = m_otherThing.position;
		m_oldRot = m_otherThing.rotation;
		m_oldScale = m_otherThing.localScale;
	}

	void OnDisable() {
		m_otherThing.position = m_oldPos;
		m_otherThing.rotation = m_oldRot;
		m_otherThing.localScale = m_oldScale;
	}

	// Update is called once per frame
	void Update () {
		m_otherThing.position = transform.position;
		m_otherThing.rotation = transform.rotation;
		// Local scale is copied, so the world size only matches when both objects have equally
		// scaled parents.
		m_otherThing.localScale = transform.localScale;
	}
}
