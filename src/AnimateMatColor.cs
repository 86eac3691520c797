/*
 * Fades the renderer's material color in one named shader property from m_from to m_to once an
 * optional delay has passed. It can do this for this object alone or for every child renderer.
 * Start records the original colors and sets a countdown. Update uses that countdown both to wait
 * out the delay and to drive the blend. When the countdown reaches zero the component disables
 * itself and can restore the recorded colors.
 */
using UnityEngine;

public class AnimateMatColor : MonoBehaviour {
	public float m_animTime;
	private float m_currTime;
	public float m_delayTime;
	
	public bool m_bApplyToChildren;
	public bool m_bReturnToOriginal;
	
	public Color m_from = Color.white;
	public Color m_to = Color.white;
	public string m_colorChannel = "_Color";
	
	private Color[] m_origColors;
	private Renderer[] m_renderers;
	
	// Use this for initialization
	void Start () {
		// The countdown covers delay plus animation. While it is above m_animTime nothing changes.
		// For example, with animTime 2 and delay 1 it starts at 3 and the fade begins at 2.
		m_currTime = m_animTime + m_delayTime;
		
		if (!m_bApplyToChildren) {
			m_origColors = new Color[1];
			m_origColors[0] = renderer.material.GetColor(m_colorChannel);
		} else {
			m_renderers = GetComponentsInChildren<Renderer>();
			// Originals are stored by renderer index, so the restore loop pairs each renderer with
			// its own starting color.
			m_origColors = new Color[m_renderers.Length];
			for (int i=0; i < m_renderers.Length; ++i) {
				m_origColors[i] = m_renderers[i].material.GetColor(m_colorChannel);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (m_currTime > 0.0f) {
			m_currTime -= Time.deltaTime;
			
			if (m_currTime <= 0.0f) {
				m_currTime = 0.0f;
				
				enabled = false;
				
				if (m_bReturnToOriginal) {
					if (m_bApplyToChildren) {
						for (int i=0; i < m_renderers.Length; ++i) {
							if (m_renderers[i] != null)
								m_renderers[i].material.SetColor(m_colorChannel, m_origColors[i]);
						}
					} else if (renderer != null) {
						renderer.material.SetColor(m_colorChannel, m_origColors[0]);
					}
				}
			} else if (m_currTime <= m_animTime) {
				if (m_bApplyToChildren) {
					foreach (Renderer r in m_renderers) {
						if (r != null)
							r.material.SetColor(m_colorChannel, Color.Lerp(m_to, m_from, m_currTime / m_animTime));
					}
				} else if (renderer != null) {
					renderer.material.SetColor(m_colorChannel, Color.Lerp(m_to, m_from, m_currTime / m_animTime));
				}
			}
		}
	}
}
