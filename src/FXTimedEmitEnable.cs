using UnityEngine;

public class FXTimedEmitEnable : MonoBehaviour
{
	public ParticleEmitter m_emitter;
	public float m_timeToEnable;
	public float m_timeToDisable;
	private float m_timer;

	// Use this for initialization
	void Start()
	{
		if( m_emitter == null )
		{
			m_emitter = GetComponent<ParticleEmitter>();
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if( m_timer < Mathf.Max(m_timeToEnable, m_timeToDisable) )
		{
			float oldTimer = m_timer;
			m_timer += Time.deltaTime;

			if( m_timer >= m_timeToDisable && oldTimer < m_timeToDisable )
			{
				// time to stop
				m_emitter.emit = false;
			} else if( m_timer >= m_timeToEnable && oldTimer < m_timeToEnable )
			{
				// time to start
				m_emitter.emit = true;
			}
		} else {
			this.enabled = false;
		}
	}
}
