/*
 * Makes an object pulse by scaling it with a cosine of accumulated time around the scale it had at
 * Start. The scale factor is cos(t * speed) * a + 1 - a, which ranges from 1 - 2a to 1; with a =
 * 0.1 that is 0.8 to 1.0. Buy buttons use fixed values of 0.08 and 5.
 */
using UnityEngine;

/// <summary>
/// Scale slightly larger and smaller, revolving around the object's original scale, over time.
/// </summary>
public class PulsateScale : MonoBehaviour
{
    public float m_scaleAmount = 0.1f;
    public float m_pulsateSpeed = 8.0f;
    public bool m_bRealTime = false;
    
    public bool m_isBuyButton = false;
    private float m_buyScaleAmount = 0.08f;
    private float m_buyPulsateSpeed = 5.0f;

    private float m_pulseTimer = 0;
    private Vector3 m_baseScale;
    private float m_lastTime;

    // Use this for initialization
    void Start()
    {
        m_baseScale = this.transform.localScale;
        m_lastTime = JALVANEXTime.realtimeSinceStartup;
    }

    void Update()
    {
        if (m_bRealTime)
        {
            // In real-time mode, elapsed time comes from JALVANEXTime.realtimeSinceStartup
            // differences instead of Time.deltaTime.
            m_pulseTimer += JALVANEXTime.realtimeSinceStartup - m_lastTime;
            m_lastTime = JALVANEXTime.realtimeSinceStartup;
        }
        else
        {
            m_pulseTimer += Time.deltaTime;
        }

        if (!m_isBuyButton)
        {
            float scaleAmount = Mathf.Cos(m_pulseTimer * m_pulsateSpeed) * m_scaleAmount + 1.0f - m_scaleAmount;
            this.transform.localScale = m_baseScale * scaleAmount;
        }
        else
        {
            float scaleAmount = Mathf.Cos(m_pulseTimer * m_buyPulsateSpeed) * m_buyScaleAmount + 1.0f - m_buyScaleAmount;
            this.transform.localScale = m_baseScale * scaleAmount;
        }
    }

}
