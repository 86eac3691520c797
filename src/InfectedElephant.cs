/*
 * Drives a charging enemy through three phases each frame: a pause at zero speed, a backup that
 * reverses along its nav path, and a charge whose speed scale ramps up while its heading holds.
 * The scale is written into the NavFollower's m_logicSpeedScale, and the same scale sets ramming
 * damage when it touches a placed defender. A ram that leaves the defender alive calls Backup,
 * which queues a pause, then the backup, then another pause before charging resumes. Damage from
 * any HumanBlockade is remembered so that Die can decide whether to report to GoalsManager.
 */
using UnityEngine;

public class InfectedElephant : InfectedBase
{
	public float m_chargeScaleMin = 0.5f;
	public float m_chargeScaleMax = 3f;
	public float m_chargeScalePostCollide = 0.2f;
	public float m_chargeScaleAccel = 2f;
	
	public float m_backupScaleMin = 0.2f;
	public float m_backupScaleMax = 0.5f;
	public float m_backupScaleAccel = 1f;
	
	public float m_pauseTime = 0.3f;
	public float m_backupTime = 1f;
	
	public float m_damageMax = 40f;
	public float m_damageSpeedExponent = 1f;
	
	private float m_chargeScale;
	
	private float m_pauseRemainingTime;
	private float m_backupRemainingTime;
	
	private Vector3 m_prevDir = Vector3.zero;
	
	private NavFollower m_navFollower;

	private bool bHurtByBlockade = false;
	
	public override void GameConfig_SetDamage( float amount )
	{
		m_damageMax = amount;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_navFollower = null;
	}
	
	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		
		m_damageMax *= InfectedEndlessStats.ScaleDps;
		
		m_chargeScale = m_chargeScaleMin;
		m_navFollower = gameObject.GetComponent<NavFollower>();
	}
	
	// Update is called once per frame
	public override void Update ()
	{
		base.Update();
		
		// Pause is checked first, so after Backup the unit stands still for m_pauseTime before the
		// backup phase begins.
		if( m_pauseRemainingTime > 0f )
		{
			m_pauseRemainingTime -= Time.deltaTime;
			m_navFollower.m_logicSpeedScale = 0f;
			
			return;
		}
		
		if( m_backupRemainingTime > 0f )
		{
			// Backup speed starts at m_backupScaleMin and ramps up; with the defaults, 0.2 rising
			// to 0.5 at 1 per second, it peaks after 0.3 s.
			m_chargeScale += m_backupScaleAccel * Time.deltaTime;
			m_chargeScale = Mathf.Clamp( m_chargeScale, m_backupScaleMin, m_backupScaleMax );
			m_navFollower.m_logicSpeedScale = -m_chargeScale;
			
			m_backupRemainingTime -= Time.deltaTime;
			
			if( m_backupRemainingTime <= 0f )
			{
				m_pauseRemainingTime = m_pauseTime;
				m_chargeScale = m_chargeScaleMin;
			}
		}
		else
		{
			// A sharp turn, where the dot of the old and new averaged direction is below 0.1,
			// resets the charge. The first charge frame also resets, since m_prevDir starts at
			// zero.
			if( Vector3.Dot( m_prevDir, m_navFollower.m_avgDir ) < 0.1f )
			{
				m_chargeScale = m_chargeScaleMin;
			}
			else
			{
				// With the defaults the scale climbs from 0.5 to 3 at 2 per second, reaching full
				// charge after 1.25 s of steady heading.
				m_chargeScale += m_chargeScaleAccel * Time.deltaTime;
			}
			
			m_chargeScale = Mathf.Clamp( m_chargeScale, m_chargeScaleMin, m_chargeScaleMax );
			m_prevDir = m_navFollower.m_avgDir;
			m_navFollower.m_logicSpeedScale = m_chargeScale;
		}
	}
	
	public virtual void OnTriggerEnter(Collider other)
	{
		HumanBase hb = other.GetComponent<HumanBase>();
		if( hb != null && hb.m_bPlacementCommitted )
		{
			// Damage is m_damageMax times (scale / max) to the power of the exponent: at scale 1.5
			// of 3 with damage 40, exponent 1 gives 20 and exponent 2 gives 10.
			float maxChargePow = Mathf.Pow( m_chargeScaleMax, m_damageSpeedExponent );
			float currChargePow = Mathf.Pow( m_chargeScale, m_damageSpeedExponent );
			float damage = m_damageMax * currChargePow / maxChargePow;
			
			hb.TakeDamage( damage, this );
			
			// collide workers to self backup
			if( hb != null && hb.m_currHealth > 0f )
			{
				Backup();
			}
			
			// bump into the barricades to slow down momentum
			else if( other.GetComponent<HumanBlockade>() != null )
			{
				m_chargeScale = m_chargeScalePostCollide;
			}
		}
	}

	public void Backup()
	{
		m_pauseRemainingTime = m_pauseTime;
		
		m_chargeScale = m_backupScaleMin;
		m_backupRemainingTime = m_backupTime;
	}
	
	/// <summary>
	/// Each damage entry point flags blockade damage before passing it on, which feeds the check in
	/// Die.
	/// </summary>
	public override void TakeDamage( float amount, UnitBase instigator )
	{
		if(instigator is HumanBlockade)
		{
			bHurtByBlockade = true;
		}
		base.TakeDamage( amount, instigator );
	}
	
	public override void TakeFireDamagePerSecond( float amount, UnitBase instigator)
	{
		if(instigator is HumanBlockade)
		{
			bHurtByBlockade = true;
		}
		base.TakeFireDamagePerSecond( amount, instigator );
	}
	
	public override void TakeDamagePerSecond( float amount, UnitBase instigator )
	{
		if(instigator is HumanBlockade)
		{
			bHurtByBlockade = true;
		}
		base.TakeDamagePerSecond( amount, instigator );
	}
	
	public override void Die( UnitBase instigator )
	{
		if(instigator is HumanBlockade)
		{
			bHurtByBlockade = true;
		}
		
		// Irrelephant is incremented only when neither the killing blow nor any earlier damage
		// came from a HumanBlockade.
		if( !bHurtByBlockade )
		{
			GoalsManager.Irrelephant.Add(1);
		}
		
		// aaand, die
		base.Die( instigator );
	}
}
