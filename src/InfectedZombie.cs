/*
 * Drives an infected unit that walks its path, stops to damage a human it reaches, and walks on
 * once that human is dead or has become a navigating unit. On death it plays an explode-and-fade
 * sequence. An attack starts on trigger contact or, when attack spots are in use, on arrival at a
 * free spot.
 */
using UnityEngine;

public class InfectedZombie : InfectedBase
{
	protected bool m_bAttackingPerSec = false;
	
	public HumanBase m_attackingHuman;
	
	public float m_DamagePerSecond = 1.5f;
	public float m_deathPersistTime = 1f;
	public float m_deathFadeOutTime = 1f;

	public delegate void AttackUpdateFuncType();
	public AttackUpdateFuncType AttackUpdateFunc
	{
		get;set;
	}

	public float DamagePerSecond
	{
		// Scaled by the level's rage multiplier on every read; the stored field already includes
		// the endless scaling applied in Start.
		get{ return m_DamagePerSecond * LevelSetup.theLevel.RageDamage; }
	}
	
	public override void GameConfig_SetDamage(float amount)
	{
		m_DamagePerSecond = amount;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		
		m_attackingHuman = null;
	}

	// Use this for initialization
	public override void Start()
	{
		base.Start();
		
		m_DamagePerSecond *= InfectedEndlessStats.ScaleDps;
		
		// start the walk animation at random point
        Animation anim = gameObject.animation;
		if (anim)
		{
			AnimationState state = anim["walk"];
			if(state != null)
			{
				// A random starting phase keeps groups of zombies from walking in step.
				state.normalizedTime = Random.Range(0.1f, 1.0f);
			}
		}
		
		PlayAnim("walk");
	}

	// Update is called once per frame
	public override void Update()
	{
		base.Update();
		
		if (m_attackingHuman)
		{
			transform.position = transform.position;
			
				if (m_DamagePerSecond > 0)
				{
					// When AttackUpdateFunc is set, it replaces the default damage, and neither
					// the damage call nor the attack animation runs.
					if (AttackUpdateFunc != null)
					{
						AttackUpdateFunc();
					}
					else
					{
						m_attackingHuman.TakeDamagePerSecond(DamagePerSecond, this);
						// The flag starts the attack animation only on the first attacking frame;
						// the else branch below resets it once the zombie is walking again.
						if (!m_bAttackingPerSec)
						{
							PlayAnim("attack_i");
						}

						m_bAttackingPerSec = true;
					}
				}
			
			if (m_attackingHuman)
			{
				// A human that now has a NavFollower is no longer treated as a target.
				if (m_attackingHuman.m_currHealth <= 0 || m_attackingHuman.GetComponent<NavFollower>() != null)
				{
					ContinueWalking();
				}
			}
		}
		else if (m_follower != null)
		{
			if (m_follower.m_bPause)
			{
				ContinueWalking();
			}
			m_bAttackingPerSec = false;
			
			if (m_follower.m_bUseAttackSpots && m_follower.m_destAttackSpot != null
				&& m_follower.m_destTarget != null && m_follower.m_prevDest != null)
			{
				Vector3 diff = gameObject.transform.position
					- m_follower.m_destTarget.ClosestFreeAttackSpot(gameObject.transform.position).transform.position;
				// Being within about 0.32 units of the closest free spot (0.1 squared) counts as
				// arriving.
				if (diff.sqrMagnitude < 0.1f)
				{
					StartAttack(m_follower.m_prevDest.GetComponent<HumanBase>()
						, m_follower.m_destAttackSpot);
				}
			}
		}
	}

	public virtual void StartAttack(HumanBase human, NavTargetAttackSpot attackSpot)
	{
		m_attackingHuman = human;
		if (attackSpot != null)
		{
			ClaimAttackSpot(attackSpot);
		}
		EnablePathing(false);
	}

	public virtual void OnTriggerEnter(Collider other)
	{
		HumanBase human = other.GetComponent<HumanBase>();
		if (human != null && human.m_bPlacementCommitted)
		{
			NavTargetAttackSpot attackSpot = null;
			
			NavTarget target = other.GetComponent<NavTarget>();
			// When this follower uses attack spots, targets that have them are left to the arrival
			// check in Update.
			if (target != null && target.m_hasAttackSpots && m_follower.m_bUseAttackSpots)
            {
				return;
            }

			StartAttack(human, attackSpot);
		}
	}
	
	protected void ContinueWalking()
	{
		m_attackingHuman = null;
		EnablePathing(true);
		PlayAnim("walk");
	}
	
	public override void Die(UnitBase instigator)
	{
		PlayAnim("explode");
		
		AnimateMatColor anim = gameObject.AddComponent<AnimateMatColor>();
		anim.m_to = new Color(1f,1f,1f,0f);
		anim.m_animTime = m_deathFadeOutTime;
		anim.m_delayTime = m_deathPersistTime;
		anim.m_bReturnToOriginal = true;
		anim.m_bApplyToChildren = true;

		// Removal is timed to end with the fade: with both times at 1, the object is destroyed
		// after 2 seconds.
		SelfDestruct destruct = gameObject.AddComponent<SelfDestruct>();
		if (destruct != null)
		{
			destruct.m_deathTime = m_deathFadeOutTime + m_deathPersistTime;
			destruct.SetOnDestroyDelegate(ReturnMeshesAndDestroy);
		}
		enabled = false;
		
		// Navigation, collider and rigidbody are removed so the dying unit stops moving and no
		// longer receives trigger contacts.
		NavFollower follower = GetComponent<NavFollower>();
		NavBlocker blocker = GetComponent<NavBlocker>();
		if (follower != null)
		{
			Destroy(follower);
		}
		if (blocker != null)
		{
			Destroy(blocker);
		}
		if (collider != null)
		{
			Destroy(collider);
		}
		if (rigidbody != null)
		{
			Destroy(rigidbody);
		}
		if (m_iconSprite != null)
		{
			Destroy(m_iconHolder);
		}
		
		base.Die(instigator);
	}
}
