/*
 * Runs a helicopter that its HeliPad enables to fly toward a chosen Emitter-tagged object and kill
 * InfectedBase units that enter its trigger. OnTriggerEnter queues those units and Update drains
 * the queue at a fixed rate. Update also switches the firing and idle animations and steers by
 * blending its heading and velocity. Once the pad's deployment time has passed, Update flies it
 * back and calls HeliReturned near the pad. A static count of started helicopters decides how
 * FindDefendPlace picks where to go.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AttackHeli : MonoBehaviour {
	
	public float m_killsPerSecond = 10.0f;
	public float m_accel = 10.0f;
	public float m_maxSpeed = 25.0f;
	public float m_vipRangeToSwitch = 10.0f;
	public float m_rotateSpeedFactor = 2.0f;
	public float m_rotateSlerpFactor = 5.0f;
	
	public GameObject m_rotorSoundPrefab;
	private GameObject m_rotorSoundGo;
	public GameObject m_firingSoundPrefab;
	private GameObject m_firingSoundGo;
	
	private HeliPad m_homeBase;
	private float m_deploymentTime;
	
	private float m_firingTime = 0;
	/// <summary>
	/// Once firing starts, the idle animation and the end of the firing sound are held off for at
	/// least this many seconds.
	/// </summary>
	private const float MIN_GUN_TIME = 1.0f;
	
	private Queue<InfectedBase> m_targets = new Queue<InfectedBase>();
	
	private Vector3 m_velocity;
	private Transform m_props;
	private float m_accumTime = 0.0f;
	
	private PackedSprite m_sprite;
	
	private Transform m_defendPlace;
	
	/// <summary>
	/// Shared by all instances. It goes up in Start and down in OnDestroy only if that instance was
	/// counted.
	/// </summary>
	static int numChoppers = 0;
	private bool m_counted = false;
	
	// Use this for initialization
	void Start () {
		m_props = transform.FindChild("blades");
		m_sprite = GetComponent<PackedSprite>();
		// This runs before the increment, so the count seen here does not include this helicopter.
		FindDefendPlace();
		numChoppers++;
		m_counted = true;
		m_sprite.PlayAnim("body_idle");
	}
	
	void OnEnable() {
		// The rotor sound is parented to the helicopter while it is enabled. OnDisable destroys
		// it, so it follows Launch and HeliReturned.
		if (m_rotorSoundPrefab != null && m_rotorSoundGo == null) {
			m_rotorSoundGo = Instantiate(m_rotorSoundPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			m_rotorSoundGo.transform.parent = transform;
			m_rotorSoundGo.transform.localPosition = Vector3.zero;
		}
	}
	
	void OnDisable() {
		if (m_rotorSoundGo != null) {
			Destroy(m_rotorSoundGo);
		}
	}
	
	void OnDestroy() {
		if (m_counted) numChoppers--;
	}
	
	/// <summary>
	/// When the count is exactly one, this picks the EmitCreeps.CurrTarget named by the most
	/// emitters. For example, targets A, B, A give A. On a tie, the first to reach the top count
	/// wins because the comparison is strict. Otherwise it picks a random Emitter-tagged object.
	/// </summary>
	void FindDefendPlace() {
		GameObject[] emitters = GameObject.FindGameObjectsWithTag("Emitter");
		
		Dictionary<GameObject, int> stats = new Dictionary<GameObject, int>();
		int highestVal = 0;
		GameObject highestAttacked = null;
		
		// count the 1st player's towers defenses
		if (numChoppers == 1) {
			foreach (GameObject em in emitters) {
				EmitCreeps ec = em.GetComponent<EmitCreeps>();
				if (ec != null) {
					GameObject target = ec.CurrTarget;
					if (stats.ContainsKey(target)) {
						stats[target] = stats[target] + 1;
					} else {
						stats.Add(target, 1);
					}
					if (stats[target] > highestVal) {
						highestVal = stats[target];
						highestAttacked = target;
					}
				}
			}
			if (highestAttacked != null) {
				m_defendPlace = highestAttacked.transform;
			} else {
				// The integer Random.Range excludes its maximum, so any index from 0 to Length-1
				// can be chosen.
				m_defendPlace = emitters[Random.Range(0, emitters.Length)].transform;
			}
		} else { // base your decision on player 2's 
			m_defendPlace = emitters[Random.Range(0, emitters.Length)].transform;
		}
	}

	public void SetHelipad(HeliPad pad) {
		m_homeBase = pad;
	}
	
	// Update is called once per frame
	void Update () {
		m_props.Rotate(0, Random.Range(0.0f, 360.0f), 0);
		
		if (m_firingTime > 0) {
			m_firingTime -= Time.deltaTime;
		}
		
		if (m_targets.Count > 0) {
			if (!m_sprite.IsPlayingAnim("body_firing")) {
				m_sprite.PlayAnim("body_firing");
				
				if (m_firingSoundPrefab != null && m_firingSoundGo == null) {
					m_firingSoundGo = Instantiate(m_firingSoundPrefab, Vector3.zero, Quaternion.identity) as GameObject;
					m_firingSoundGo.transform.parent = transform;
					m_firingSoundGo.transform.localPosition = Vector3.zero;
				}					
				
				m_firingTime = MIN_GUN_TIME;
			}
			
			m_accumTime += Time.deltaTime;
			// The bound is recomputed after each kill as m_accumTime drops. At 10 per second with
			// 0.25 accumulated, the first pass has bound 2, makes one kill and leaves 0.15. The
			// second pass sees bound 1 with i equal to 1 and stops.
			for (int i=0; i<(int)(m_accumTime * m_killsPerSecond); i++) {
				InfectedBase ib = null;
				if (m_targets != null && m_targets.Count > 0) {
					ib = m_targets.Dequeue();
				}
				// Units destroyed while queued compare equal to null, so they are skipped but
				// still use up a kill.
				if (ib != null) {
					ib.Die(null);
				}
				m_accumTime -= 1.0f / m_killsPerSecond;
			}
		} else {
			// The idle animation returns only after the target queue is empty and MIN_GUN_TIME has
			// run down.
			if (m_firingTime <= 0 && !m_sprite.IsPlayingAnim("body_idle")) {
				if (m_firingSoundGo != null) {
					Destroy(m_firingSoundGo);
				}
				m_sprite.PlayAnim("body_idle");
			}
		}
		
		Vector3 myXY = transform.position;
		
		Vector3 dir;
		float defendRotationSpeed = 1.0f;
		
		// deployment over - head back to the base
		m_deploymentTime += Time.deltaTime;
		if (m_homeBase != null && m_deploymentTime > m_homeBase.m_heliDeploymentTime) {
			defendRotationSpeed = 2.0f;
			dir = m_homeBase.transform.position - myXY;
			dir.y = 0.0f;
			float fSqrDist = dir.sqrMagnitude;
			// When it is within 2 units of the pad on the horizontal plane (squared distance 4),
			// the helicopter stops, disables itself and tells the pad.
			if (fSqrDist <= 4) {
				enabled = false;
				m_deploymentTime = 0;
				m_velocity = Vector3.zero;
				m_homeBase.HeliReturned();
			}
			float dist = dir.magnitude;
			// The desired velocity is capped at m_maxSpeed and at the remaining distance, so it
			// slows down as it arrives.
			dir = dir / dist * Mathf.Min(dist, m_maxSpeed);
			
			// Over the first second of the return flight, t rises from 0 to 1, moving velocity
			// smoothly from its old value to the homeward one.
			float t = Mathf.Clamp(m_deploymentTime - m_homeBase.m_heliDeploymentTime, 0, 1);
			m_velocity = m_velocity * (1 - t) + dir * t;
			
			// integrate
			transform.position += m_velocity * Time.deltaTime;
			
			// adjust orientation
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir.normalized, Vector3.up), 100.0f * Time.deltaTime);
			return;
		}
		
		// pick a target or move toward there
		if (m_defendPlace == null) {
			FindDefendPlace();
			if (m_defendPlace != null) {
				dir = m_defendPlace.position - myXY;
				dir.y = 0.0f;
			} else {
				dir = Vector3.zero;
			}
		} else {
			dir = m_defendPlace.position - myXY;
			dir.y = 0.0f;
	
			// Once it is inside m_vipRangeToSwitch, the place is cleared so a new one is chosen on
			// the next frame.
			if (dir.sqrMagnitude <= m_vipRangeToSwitch * m_vipRangeToSwitch) {
				m_defendPlace = null;
			}
		}
		dir.Normalize();
		
		Vector3 prev = transform.forward;
		// The small z offset keeps dir from being zero when no defend place was found.
		dir.z += 0.01f;
		dir = Vector3.Slerp(prev, dir, m_rotateSlerpFactor * defendRotationSpeed * Time.deltaTime);
		prev = prev + dir * m_rotateSpeedFactor * defendRotationSpeed * Time.deltaTime;
		
		transform.LookAt(myXY + prev);

		// we have velocity, so integrate that for position

		m_velocity += dir * m_accel * defendRotationSpeed * Time.deltaTime;
		myXY += m_velocity * Time.deltaTime;
		if (m_velocity.sqrMagnitude > m_maxSpeed * m_maxSpeed) {
			m_velocity.Normalize();
			m_velocity *= m_maxSpeed;
		}
		
		transform.position = myXY;
	}
	
	void OnTriggerEnter(Collider other) {
		InfectedBase ib = other.GetComponent<InfectedBase>();
		if (ib != null) {
			m_targets.Enqueue(ib);
		}
	}
}
