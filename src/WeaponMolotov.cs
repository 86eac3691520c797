/*
 * Fire projectile that starts in FLYING. When its arc finishes, it starts its FireComponent
 * burning at m_damage per second, hides the flying effect and switches to BURNING.
 */
using UnityEngine;

public class WeaponMolotov : WeaponBase 
{
	enum State
	{
		FLYING,
		BURNING
	}
	
	
	public GameObject m_flyingFX = null;
	
	private FireComponent m_fire = null;
	private State m_state;
	
	public float m_burnTime = 5f;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_flyingFX = null;
		m_fire = null;
	}
	
	void Start()
	{
		if( m_flyingFX != null )
		{
			m_flyingFX.active = true;
		}
		
		m_fire = GetComponent<FireComponent>();
	}

	// Update is called once per frame
	void Update ()
	{
		// m_state defaults to FLYING, so the burn countdown begins only after landing, and the
		// fire is stopped once m_burnTime runs out.
		if( m_state == State.BURNING )
		{
			m_burnTime -= Time.deltaTime;
			
			if( m_burnTime <= 0f )
			{
				m_fire.StopFire();	
			}
		}
	}
	
	// call back from moveArc
	void OnArcFinished()
	{
		// apply fire, switch state
		m_fire.StartFire();
		m_fire.m_damagePerSecond = m_damage;
		
		if( m_flyingFX != null )
		{
			m_flyingFX.active = false;
		}
		
		m_state = State.BURNING;
	}
}
