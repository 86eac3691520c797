/*
 * Runs a large melee enemy that loops its walk animation. When its NavFollower is stuck behind
 * another zombie, it targets that zombie so it can knock it aside. It swings whenever the follower
 * is paused, it is stuck on a zombie, or it has a human target. The hit lands through
 * AttackCallback, either when a sprite's attack animation completes or at once for a meshless
 * unit. Catching fire plays a hurt animation that freezes the attack logic until that animation
 * ends.
 */
using UnityEngine;

public class InfectedGiant : InfectedZombie
{
	public static float ICON_SCALE = 3f;
	public const float _s_walkAnimThrSpd = 0.01f;
	
	public float m_attackDamage;
	public float m_attackCooldown = 1.0f;

	private NavFollower m_navFollower;
	private InfectedZombie m_attackingZombie;
	
	private bool m_bWaitForAnimFinish = false;
	private float m_attackCountdown;
	
	public AudioClip m_attackSfx;
	
	public override void GameConfig_SetDamage( float amount )
	{
		m_attackDamage = amount;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_navFollower = null;
		m_attackingZombie = null;
		m_attackSfx = null;
	}
	
	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		
		m_navFollower = gameObject.GetComponent<NavFollower>();

        // Zeroes the inherited per-second damage value; the giant's hits use m_attackDamage
        // through AttackCallback instead.
        m_DamagePerSecond = 0f;

        m_attackDamage *= InfectedEndlessStats.ScaleDps;
	}

    public override void GenerateHUDItems()
    {
        base.GenerateHUDItems();
  
        // The icon grows by ICON_SCALE in each dimension before the health bar is added.
        m_iconSprite.SetSize(m_iconSprite.width * ICON_SCALE, m_iconSprite.height * ICON_SCALE);

        MakeHealthBar();
    }

	// Update is called once per frame
	public override void Update ()
	{
		base.Update();
		
		// loop walk anim
        if (m_unitSpriteAnim && !m_unitSpriteAnim.IsAnimating())
		{
			PlayAnim( "walk" );
		}
		
		// decide if we're attacking a zombie to knock over
		bool stuck = (m_navFollower != null) ? m_navFollower.Stuck : false;
		
		m_attackingZombie = null;
		if (stuck)
		{
			GameObject obst = m_navFollower.Obstruction;
			if (obst != null)
			{
				InfectedZombie iz = obst.GetComponent<InfectedZombie>();
				if (iz != null)
				{
					// prioritize over building attacks
					m_attackingZombie = iz;
				}
			}
		}
		
		bool bAttackZombie = ( stuck && m_attackingZombie != null );
		
		// wait for some anims
		if( m_bWaitForAnimFinish )
		{
			// Returning here also skips the countdown below, so cooldown time does not pass while
			// these animations play.
			if( IsAnimPlaying( "hurt_i" ) || IsAnimPlaying( "attack_i" ) )
				return;
			
			m_bWaitForAnimFinish = false;
		}	
		
		// take the attack if off cooldown
		if( m_attackCountdown > 0f )
		{
			m_attackCountdown -= Time.deltaTime;
		}
		
		if( m_navFollower != null )
		{
			if ( m_navFollower.m_bPause || bAttackZombie || m_attackingHuman != null )
			{
				if( m_attackCountdown <= 0f )
				{
					if (m_attackSfx)
					{
						gameObject.audio.PlayOneShot(m_attackSfx);
					}

					Debug.Log("Playing attack");
					PlayAnim( "attack_i" );
					
					// sprite animations deal the damage when the attack anim completes
					if( IsSprite )
					{
                        m_unitSpriteAnim.SetAnimCompleteDelegate(this.SpriteAnimAttackCB);
					}
					
					// for meshless building, directly trigger the damage
					else if( !IsMeshOn )
					{
						AttackCallback(null);
					}
				
					// The next swing waits for the longer of the animation and m_attackCooldown: a
					// 1.6 s animation with a 1 s cooldown gives 1.6 s, and a 0.5 s animation gives
					// 1 s.
					m_attackCountdown = GetAnimLength( "attack_i" );
					m_attackCountdown = Mathf.Max( m_attackCooldown, m_attackCountdown );
				}
			}
			else
			{
				float epsilon = 0.0001f;

				if( m_navFollower.LastVel.sqrMagnitude > epsilon )
				{
					CrossFadeAnim( "walk" );
				}
				else
				{
					CrossFadeAnim( "idle" );
				}
			}
		}
	}
	
	public void SpriteAnimAttackCB(SpriteBase sprite)
	{
        // Clears the delegate so later animations, such as the idle started next, do not deal
        // further hits.
        m_unitSpriteAnim.SetAnimCompleteDelegate(null);
		
		PlayAnim("idle");
		AttackCallback(null);
	}
	
	public override void AttackCallback( GameObject fxPrefab )
	{
		if( m_attackingZombie != null )
		{
			m_attackingZombie.TakeDamage( m_attackDamage, this );
		}
		
		if( m_attackingHuman != null )
		{
			// Human targets take damage scaled by the level's RageDamage, while zombie targets
			// take it unscaled.
			m_attackingHuman.TakeDamage( m_attackDamage * LevelSetup.theLevel.RageDamage, this);
		}
	}
	
	public override void SetOnFire( Flaming flames )
	{
		// Start burning
		if( IsOnFire == null )
		{
			CrossFadeAnim("hurt_i");
           	m_bWaitForAnimFinish = true;
		}
		
		base.SetOnFire( flames );
	}
}
