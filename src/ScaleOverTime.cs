using UnityEngine;

/**
 * Has an object scale and fade out as time progresses.
 *
 * Pitfalls:
 *  - A texture MUST be assigned to your object for this script to operate properly (or else color will be null).
 * 	  An object MUST have some sort of Renderer attached (or else there's nothing to fade)
 */
 
public class ScaleOverTime : MonoBehaviour {
	public float m_scaleTo;
	public float m_duration;
	private float m_remain;
	public bool m_fadeOut = true;
	
	public bool m_scaleVsSkyCam = true; // somehow scale more as the *camera* goes higher instead of us
	
	private float m_startingAlpha;
	private Material m_mat;
	
	// Use this for initialization
	void Start () {
		m_mat = renderer.material;
		if (m_mat.HasProperty("_TintColor")) {
			m_startingAlpha = m_mat.GetColor("_TintColor").a;
		} else {
			m_startingAlpha = renderer.material.color.a;
		}
	}
	
	// Update is called once per frame
	void Update () {
		m_remain += Time.deltaTime;
		if (m_remain >= m_duration) {
			// destroy myself
			if (audio != null && audio.isPlaying) {
				return;
			}
			Destroy(gameObject);
		}
		float currScale = (m_remain / m_duration) * m_scaleTo;
		if (m_scaleVsSkyCam) {
			Camera c = Camera.main;
			if (c != null) {
				SkyCam skyCam = c.GetComponent<SkyCam>();
				currScale *= (1 + skyCam.m_heightRatio);
			}
		}
		
		transform.localScale = new Vector3(currScale, currScale, 1);
		
		// show alpha
		if (m_fadeOut) {
			Color c;
			if (m_mat.HasProperty("_TintColor")) {
				c = m_mat.GetColor("_TintColor");
				c.a = (1.0f - m_remain / m_duration) * m_startingAlpha;
				m_mat.SetColor("_TintColor", c);
			} else {
				c = m_mat.color;
				c.a = (1.0f - m_remain / m_duration) * m_startingAlpha;
				m_mat.color = c;
			}
		}
	}
}
