/*
 * Execute clones this object. The clone's Start parents it under the HUD and records the current
 * time scale. Update then eases Time.timeScale toward m_timeScale for m_duration, eases it back
 * toward 1, and destroys the clone once the scale is within 0.05 of 1.
 */
using UnityEngine;

public class Power_SlowTime : Power_Base
{
	public float m_timeScale;
	public float m_duration;	// in seconds
	/// <summary>
	/// Accumulates the scaled Time.deltaTime, so m_duration passes in slowed game time.
	/// </summary>
	private float m_timer = 0.0f;
	private float m_currScale;
	public float m_timeLerpFactor = 0.5f;
	
	
	public override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	public override bool Execute()
	{
		base.Execute();		
		
		// create clone as child of hud for UI animation
		Object.Instantiate(gameObject);
		
		return false;
	}
	
	// Use this for initialization
	void Start ()
	{
		transform.parent = HUDManager.Hud.transform;
		transform.localPosition = new Vector3(0,-5,0);
		
		m_currScale = Time.timeScale;
				
	}
	
	public void Update()
	{
		// apply
		m_timer += Time.deltaTime;		
		if(m_timer > m_duration)
		{
			// With the default factor of 0.5, each frame closes 1/60 of the gap: for example, 0.2
			// becomes about 0.213.
			m_currScale = Mathf.Lerp(m_currScale, 1.0f, m_timeLerpFactor*1.0f/30.0f);
			
			if((1.0f-m_currScale) < 0.05f)
			{
				Time.timeScale = 1.0f;
				Destroy(gameObject);
			}
			else Time.timeScale = m_currScale;
		}
		else
		{
			if(m_currScale - m_timeScale <= 0.05f)
			{
				Time.timeScale = m_timeScale;
			}
			else
			{
				m_currScale = Mathf.Lerp(Time.timeScale, m_timeScale, m_timeLerpFactor*1.0f/30.0f);
				Time.timeScale = m_currScale;
			}
		}
	}
}
