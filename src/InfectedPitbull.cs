/*
 * A dog infected that supplies NavFollower with its own wander direction. The direction bounces
 * off walls with a random twitch, or follows a path toward the target query's fallback
 * destination. DeflectAttack pushes the dog away from an attacker for a set time, during which
 * trigger hits only record a placed human. If that human is still recorded when the time ends, the
 * dog goes back to using attack spots. A stuck check every five seconds reverses a dog that barely
 * moved and kills one stuck twice in a row, and every death can count toward a goal.
 */
using UnityEngine;


public class InfectedPitbull : InfectedZombie
{
    private NavFollower m_navFollower;

    const float BOUNCE_RANDOM_ANGLE = 10f; //amount of squirliness to add when the pitbull bounces off a wall

    public bool m_bCountsForDogDays = true;

    public Vector3 m_wanderDir; //semi-persistent direction
    public AudioClip m_attackSfx;
    float m_deflectedTime;
    Collider m_cachedCollider;
    

    const float STUCK_CHECK_TIME = 5f;
    float m_stuckCheck = STUCK_CHECK_TIME;
    Vector3 m_lastPos = Vector3.zero;
    int m_stuckCheckCount = 0;


    public override void OnDestroy()
    {
        base.OnDestroy();
        m_navFollower = null;
        m_attackSfx = null;
    }

    public override void Start()
    {
        base.Start();

        // A random starting heading on the horizontal plane, of unit length.
        float startingDir = Random.Range(0f, Mathf.PI * 2);
        m_wanderDir = new Vector3(Mathf.Cos(startingDir), 0f, Mathf.Sin(startingDir));

        m_navFollower = gameObject.GetComponent<NavFollower>();
        // Navigation asks this dog for its wander direction through Wander.
        m_navFollower.WanderFunc = this.Wander;

        m_navFollower.TargetQuery.UseFallback = false;
    }

    public override void StartAttack(HumanBase human, NavTargetAttackSpot attackSpot)
    {
        base.StartAttack(human, attackSpot);

        if (m_attackSfx != null)
            gameObject.audio.PlayOneShot(m_attackSfx);
    }

    Vector3 Wander()
    {
        Vector3 wallNorm = m_navFollower.LastWallNormal;

        //see if we're going to walk into a wall
        if (wallNorm.sqrMagnitude != 0 && Vector3.Dot(wallNorm, m_wanderDir) < 0f)
        {
            GameObject fbDest = m_navFollower.TargetQuery.m_fallback.Dest;
            // Outside a deflection, a wall hit steers the dog along a fresh nav path toward the
            // fallback destination instead of bouncing it.
            if (fbDest != null && m_deflectedTime <= 0f)
            {
                
                NavPath tempPath = new NavPath();
                tempPath.Prep(Singleton<NavMesh>.Instance, transform.position);
                tempPath.SetDest(fbDest.transform.position);
                Vector3 pathDir = tempPath.GetDir(transform.position);

                m_wanderDir = pathDir;
            }
            else
            {
                //reflect the wander direction across the wall normal
                m_wanderDir = m_wanderDir - (wallNorm * 2f * Vector3.Dot(wallNorm, m_wanderDir));
            }


            //dirt-catch to reset twitch in case of a bugged direction. just set a random dir if the curr is 0
            if (m_wanderDir == Vector3.zero)
            {
                float wanderAngle = Random.Range(0f, Mathf.PI * 2);
                m_wanderDir = new Vector3(Mathf.Cos(wanderAngle), 0f, Mathf.Sin(wanderAngle));
            }

            // Adds up to 10 degrees of random turn around the vertical axis, then flattens and
            // renormalises so the heading stays horizontal and unit length.
            float twitch = Random.Range(-BOUNCE_RANDOM_ANGLE, BOUNCE_RANDOM_ANGLE);
            m_wanderDir = Quaternion.AngleAxis(twitch, new Vector3(0f, 1f, 0f)) * m_wanderDir;
            m_wanderDir.y = 0f;
            m_wanderDir = Vector3.Normalize(m_wanderDir);
        }

        //dirt-catch to reset twitch in case of a bugged direction. just set a random dir if the curr is 0
        if (m_wanderDir == Vector3.zero)
        {
            float wanderAngle = Random.Range(0f, Mathf.PI * 2);
            m_wanderDir = new Vector3(Mathf.Cos(wanderAngle), 0f, Mathf.Sin(wanderAngle));
        }

        return m_wanderDir;
    }

    public override void Update()
    {
        if (m_deflectedTime > 0f)
        {
            m_deflectedTime -= Time.deltaTime;
            if (m_deflectedTime <= 0f && m_cachedCollider != null)
            {
                // The follower flags are restored only when a placed human was recorded during the
                // deflection and has not left the trigger.
                m_follower.m_bForceWander = false;
                m_follower.m_bUseAttackSpots = true;
            }
        }




        m_stuckCheck -= Time.deltaTime;
        if (m_stuckCheck <= 0f)
        {
            // Moving less than one unit (squared distance under 1) in five seconds while not
            // attacking counts as stuck.
            if (m_attackingHuman == null && (m_lastPos - transform.position).sqrMagnitude < 1f)
            {
                Debug.LogWarning("Stuck dog. pop!");
                if (m_stuckCheckCount == 0)
                {
                    m_stuckCheckCount++;
                    // The first strike reverses the heading and allows another five seconds; a
                    // second strike in a row kills the dog.
                    m_wanderDir = -m_wanderDir;
                    m_stuckCheck = STUCK_CHECK_TIME;
                }
                else
                {
                    Die(null);
                }
            }
            else
            {
                // Moving resets both the timer and the strike count.
                m_stuckCheck = STUCK_CHECK_TIME;
                m_stuckCheckCount = 0;
            }
            // The first check compares against the origin, because m_lastPos starts at zero.
            m_lastPos = transform.position;
        }

        base.Update();
    }

    public override void Die(UnitBase instigator)
    {
        if (m_bCountsForDogDays)
            GoalsManager.DogDays.Add(1);

        base.Die(instigator);
    }

    public override void OnTriggerEnter(Collider other)
    {
        // Outside a deflection, triggers are handled as usual by the base class.
        if (m_deflectedTime <= 0f)
        {
            base.OnTriggerEnter(other);
            return;
        }

        HumanBase guy = other.GetComponent<HumanBase>();
        if (guy != null)
        {
            if (guy.m_bPlacementCommitted)
                m_cachedCollider = other;
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other == m_cachedCollider)
            m_cachedCollider = null;
    }

    public void DeflectAttack(Vector3 attackerPos, float deflectTime)
    {
        // A deflection that is already running is not restarted or extended.
        if (m_deflectedTime <= 0f)
        {
            

            Vector3 kickBackDir = Vector3.zero;
            if (m_attackingHuman != null)
            {
                kickBackDir = transform.position - m_attackingHuman.transform.position;
            }

            m_deflectedTime = deflectTime;
            ContinueWalking();
            m_follower.m_bForceWander = true;
            m_follower.m_bUseAttackSpots = false;

            // Heads away from both the human being attacked and the attacker's position. If these
            // cancel out to zero, Wander's last check picks a random heading.
            m_wanderDir = kickBackDir + (transform.position - attackerPos);
            m_wanderDir = Vector3.Normalize(m_wanderDir);

            Debug.Log("DEFLECTED!");
        }
    }
}
