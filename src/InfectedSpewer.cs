/*
 * Runs a ranged enemy that owns a trigger area, which picks its nearest visible defender as the
 * target. The enemy turns toward that target and, once facing it and off cooldown, launches a spit
 * projectile arcing to where the target stood. Start creates the area before registering
 * AttackUpdate as the attack handler, and Die destroys the area's object.
 */
using UnityEngine;

public class InfectedSpewer : InfectedZombie 
{
	public float m_attackRadius = 12f;
	public float m_shotCooldown = 2f;
	
	public GameObject m_weapon = null;
	
	private float m_cooldownRemaining = 0f;
	
	private SpewerAttackArea m_attackArea = null;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_weapon = null;
		m_attackArea = null;
	}
	
	public override void Start()
	{
		base.Start();
		
		// create the damage trigger area
		GameObject obj = new GameObject( "SpewerAttackArea" );
		
		m_attackArea = obj.AddComponent(typeof(SpewerAttackArea)) as SpewerAttackArea;
		m_attackArea.AttachToSpewer( this );
		
		AttackUpdateFunc = new AttackUpdateFuncType( this.AttackUpdate );
	}
	
	public override void Update()
	{
		base.Update();
		m_attackArea.Update();
		
		if( m_cooldownRemaining > 0f )
		{
			m_cooldownRemaining -= Time.deltaTime;
		}
	}
		
	public override void Die( UnitBase instigator )
	{
		base.Die( instigator );
		
		// clean up the trigger area on death
		if( m_attackArea != null )
		{
			Object.Destroy( m_attackArea.gameObject );
			m_attackArea = null;
		}
	}
	
	public void AttackUpdate()
	{
		Vector3 fromPos = transform.position;
		Quaternion rot = transform.rotation;
		
		if( m_attackingHuman == null )
			return;
		
		Vector3 toTarget = m_attackingHuman.transform.position - fromPos;
		Vector3 dir = toTarget.normalized;
		
		Quaternion targetRot = Quaternion.LookRotation( dir );
		rot = Quaternion.RotateTowards( rot, targetRot, 360f * Time.deltaTime );
		
		if( float.IsNaN( rot.x ) )
		{
			m_attackingHuman = null;
			Debug.LogError( "Spewer got NaN rot request WTF" );
			return;
		}
		
		transform.rotation = rot;
		
		// only fire once facing the target
		if( Vector3.Dot( dir, transform.forward ) < 0.9f )
			return;
		
		if( m_cooldownRemaining > 0f )
			return;
		
		m_cooldownRemaining = m_shotCooldown;
		
		PlayAnim( "attack_i" );
		
		GameObject objA = Instantiate( m_weapon, fromPos, rot ) as GameObject;
		objA.GetComponent<WeaponSpew>().m_instigator = this;
		objA.GetComponent<WeaponSpew>().Target = m_attackingHuman;
		// Per-shot damage spreads the per-second rate over the cooldown: 5 per second with a 2 s
		// cooldown and scale 1 gives 10 per shot.
		objA.GetComponent<WeaponSpew>().m_damage = this.DamagePerSecond * m_shotCooldown;
		// The arc ends at the target's position at firing time, but WeaponSpew damages Target
		// wherever it has moved.
		objA.GetComponent<MoveArcToTarget>().toTarget = fromPos + toTarget;
	}
}
