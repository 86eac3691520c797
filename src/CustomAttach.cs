/*
 * Keeps this transform at the offset from m_object that it had in Awake. Any axis whose follow
 * flag is off stays where it was. It runs in LateUpdate, after the target has moved that frame.
 */
using UnityEngine;

public class CustomAttach : MonoBehaviour {
	public Transform m_object;
	private Vector3 m_startOffset;
	
	public bool m_bFollowX = true;
	public bool m_bFollowY = true;
	public bool m_bFollowZ = true;
	
	void Awake() {
		m_startOffset = transform.position - m_object.transform.position;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		Vector3 newPos = m_object.transform.position + m_startOffset;
		Vector3 lastPos = transform.position;
		
		if (!m_bFollowX)
			newPos.x = lastPos.x;
		if (!m_bFollowY)
			newPos.y = lastPos.y;
		if (!m_bFollowZ)
			newPos.z = lastPos.z;
			
		transform.position = newPos;
	}
}
