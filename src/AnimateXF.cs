/*
 * Each frame this grows the scale, moves and spins the transform at fixed per-second rates,
 * skipping any rate left at zero. If m_animTime is positive it counts down, and at zero the object
 * is destroyed or the component is disabled. A zero or negative m_animTime lets it run forever.
 */
using UnityEngine;

public class AnimateXF : MonoBehaviour {
	public Vector3 m_scaleSpeeds = Vector3.zero;
	public Vector3 m_translateSpeeds;
	public Space m_translateSpace;
	
	public Vector3 m_rotationAxis = Vector3.up;
	public Space m_rotationSpace;
	public float m_rotationSpeed;
	
	public float m_animTime;
	public bool m_bDestroyWhenDone;
	
	void Update () {
		if (m_scaleSpeeds != Vector3.zero) {
			transform.localScale += m_scaleSpeeds * Time.deltaTime;
		}
		
		if (m_translateSpeeds != Vector3.zero) {
			transform.Translate(m_translateSpeeds * Time.deltaTime, m_translateSpace);
		}
		
		if (m_rotationSpeed != 0.0f) {
			transform.Rotate(m_rotationAxis, m_rotationSpeed * Time.deltaTime, m_rotationSpace);
		}
		
		if (m_animTime > 0.0f) {
			m_animTime -= Time.deltaTime;
			
			if (m_animTime <= 0.0f) {
				if (m_bDestroyWhenDone)
					GameObject.Destroy(gameObject);
				else
					enabled = false;
			}
		}
	}
}
