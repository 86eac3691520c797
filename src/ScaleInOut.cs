/*
 * Shows or hides an object by animating its uniform scale. Show starts a countdown, and Update
 * lerps the scale between 0.01 and 1 with a sine-shaped overshoot of m_bounceAmount. At the end,
 * it switches the renderer, and with m_bControlActive the object, on or off and disables itself.
 * An optional random delay postpones the start.
 */
using UnityEngine;

public class ScaleInOut : MonoBehaviour
{
    public bool m_bStartVisible;    // determines normal start state
    public bool m_bControlActive;    // whether to actually manage the gameObject's 'active' state
    public bool m_bStartupAnim;
    public float m_scaleTime = 0.25f;   // half the time to scale up, half to scale down
    public float m_randomDelay = 0.1f;  // how much delay before scaling in
    public float m_bounceTime = 0.05f;
    public float m_bounceAmount = 0.1f;
    public float m_extraScale = 1.0f;    // tacked on at the end

    float m_delayTimer;
    float m_timer;
    bool m_bScalingIn;

    void Awake()
    {
        Reset();
    }

    void Update()
    {
        if (m_delayTimer > 0.0f)
        {
            m_delayTimer -= Time.deltaTime;

            if (m_delayTimer <= 0.0f)
            {
                DelayedStart();
            }
            else
            {
                // Nothing animates while the delay runs; the renderer is switched on when the
                // delay expires.
                return;
            }
        }

        // Showing runs m_timer from m_scaleTime down to -m_bounceTime, growing first and bouncing
        // last. Hiding starts at m_scaleTime + m_bounceTime and stops at 0, bouncing first. With
        // the defaults 0.25 and 0.05, either takes 0.3 s.
        if (m_timer > -m_bounceTime)
        {
            m_timer -= Time.deltaTime;

            float scale;

            if ((m_bScalingIn && m_timer <= -m_bounceTime) || (!m_bScalingIn && m_timer <= 0.0f))
            {
                if (m_bControlActive) gameObject.active = m_bScalingIn;
                renderer.enabled = m_bScalingIn;
                scale = 1.0f;
                enabled = false;
            }
            else if (m_timer < 0.0f || m_timer > m_scaleTime)
            {
                float abstime = (m_timer < 0.0f) ? Mathf.Abs(m_timer / m_bounceTime) : (m_timer - m_scaleTime) / m_bounceTime;
                // The sine makes one hump over the bounce window. With m_bounceAmount 0.1, the
                // scale peaks at 1.1 halfway through and is 1 at both ends.
                scale = Mathf.Sin(abstime * Mathf.PI) * m_bounceAmount + 1.0f;
            }
            else
            {
                if (m_bScalingIn)
                {
                    // At the start, m_timer equals m_scaleTime, giving 0.01. Full size 1 is
                    // reached as m_timer hits 0.
                    scale = Mathf.Lerp(1.0f, 0.01f, m_timer / m_scaleTime);
                }
                else
                {
                    scale = Mathf.Lerp(0.01f, 1.0f, m_timer / m_scaleTime);
                }
            }

            scale *= m_extraScale;

            transform.localScale = new Vector3(scale, scale, scale);
        }
    }

    // adjust to finished scale
    public void SkipToEnd()
    {
        float scale = m_extraScale;
        transform.localScale = new Vector3(scale, scale, scale);
        m_delayTimer = 0.0f;
        renderer.enabled = true;
        m_timer = -m_bounceTime;
    }
    
    void DelayedStart()
    {
        renderer.enabled = true;
    }

    // Allow control to override the delay, allows for animation coordination
    public void OverrideDelay(float amount)
    {
        m_delayTimer = amount;
    }

    public void Reset()
    {
        if (m_bStartupAnim)
        {
            m_bScalingIn = m_bStartVisible;
            Show(!m_bStartVisible);
        }
        else
        {
            if (!m_bStartVisible)
            {
                if (m_bControlActive) gameObject.active = false;
                renderer.enabled = false;
                m_bScalingIn = false;
            }
            else
            {
                m_bScalingIn = true;
            }
        }
    }

    // One function to turn it on or off, whatever the state
    public void Show(bool bShow)
    {
        if (m_bScalingIn != bShow)
        {
            this.enabled = true;
     
            if (m_bControlActive) gameObject.active = true;
			
            m_timer = m_scaleTime;
            m_bScalingIn = bShow;

			if(m_randomDelay >0.0f)
			{
				m_delayTimer = Random.Range(0.01f, m_randomDelay);
			}

            if (!bShow)
            {
                // Hiding begins with the bounce, so the extra m_bounceTime is placed ahead of the
                // shrink.
                m_timer += m_bounceTime;
            }

            Update();
        }
    }
}
