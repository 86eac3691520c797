/*
 * Sets fire to units inside a sphere. StartFire lights the units already overlapping, then adds a
 * trigger sphere and a kinematic Rigidbody so that units entering or leaving are tracked in
 * m_inRange. Update relights every tracked unit each frame. After StopFire, Update waits until the
 * burning effect has no particles left and then destroys the effect and this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class FireComponent : MonoBehaviour
{
	public GameObject m_burningFX;
	public float m_radius;
	public float m_damagePerSecond = 1;
	public float m_litUnitBurnTime = 5;
	public GameObject m_litUnitDefaultFX;
	
	[HideInInspector]
	public UnitBase m_instigator;
	
	private GameObject 		m_burningFXInstance;
	private ParticleEmitter m_burningFXEmitter;
	
	private bool m_bWaitingFXDone = false;
	private List<UnitBase> m_inRange = new List<UnitBase>();
	
	void OnDestroy()
	{
		m_burningFX = null;
		m_litUnitDefaultFX = null;
		m_instigator = null;
		
		m_burningFXInstance = null;
		m_burningFXEmitter = null;
		m_inRange = null;
	}
	
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// If the emitter is missing, the object is removed as soon as StopFire has been called.
		if (m_bWaitingFXDone && (m_burningFXEmitter == null || m_burningFXEmitter.particleCount <= 0))
		{
			if (m_burningFXInstance != null)
				GameObject.Destroy(m_burningFXInstance);
			GameObject.Destroy(gameObject);
		}
		else
		{
			foreach(UnitBase b in m_inRange)
			{
				SetDudeOnFire(b);
			}
		}
	}
	
	void SetDudeOnFire(UnitBase unit)
	{
		if (unit == null)
			return;
		
		if (unit.IsOnFire != null)
		{
			Flaming f = unit.IsOnFire;
			// A stronger or equal existing burn is not replaced, only extended. Example: an
			// existing 2 dps burn with 1 s left, hit by this 1 dps fire with m_litUnitBurnTime 5,
			// gets 5 s. A weaker burn leads to a new Flaming object below.
			if (f.m_damagePerSecond >= m_damagePerSecond)
			{
				f.m_burnTime = Mathf.Max(m_litUnitBurnTime, f.m_burnTime);
				return;
			}
		}
		
		GameObject fxToUse;
		if (unit.m_OnFireFX != null)
		{
			fxToUse = unit.m_OnFireFX;
		}
		else
		{
			fxToUse = m_litUnitDefaultFX;
		}
		
		GameObject flamingObj = (GameObject)GameObject.Instantiate(fxToUse, Vector3.zero, Quaternion.identity);
		Flaming flaming = flamingObj.AddComponent<Flaming>();
		flaming.m_burnTime = m_litUnitBurnTime;
		flaming.m_damagePerSecond = m_damagePerSecond;
		
		// The Flaming instigator comes from a WeaponBase on the same object, not from
		// m_instigator.
		WeaponBase w = GetComponent<WeaponBase>();
		if (w != null)
		{
			flaming.m_instigator = w.m_instigator;
		}
		
		flaming.AttachToUnit(unit);
	}
	
	void OnTriggerEnter(Collider coll)
	{
		UnitBase unit = coll.gameObject.GetComponent<UnitBase>();
		if (unit != null)
		{
			m_inRange.Add(unit);
			SetDudeOnFire(unit);
		}
	}
	
	void OnTriggerExit(Collider coll)
	{
		UnitBase unit = coll.gameObject.GetComponent<UnitBase>();
		if (unit != null)
		{
			m_inRange.Remove(unit);
		}
	}
	
	public void StartFire()
	{
		// Unity raises trigger events only when a Rigidbody is involved. Making it kinematic keeps
		// physics from moving the fire.
		Rigidbody rb = gameObject.AddComponent<Rigidbody>();
		rb.isKinematic = true;
		// The mask 1 << 10 limits the overlap test to layer 10.
		Collider[] colls = Physics.OverlapSphere(transform.position, m_radius, 1 << 10);
		
		foreach(Collider c in colls)
		{
			UnitBase base_ = c.GetComponent<UnitBase>();
			if (base_ != null)
			{
				SetDudeOnFire(base_);
			}
		}
		
		SphereCollider sc = gameObject.AddComponent<SphereCollider>();
		sc.radius = m_radius;
		sc.isTrigger = true;
		
		if (m_burningFX != null)
		{
			m_burningFXInstance = (GameObject)GameObject.Instantiate(m_burningFX, transform.position, Quaternion.identity);
			m_burningFXEmitter = m_burningFXInstance.GetComponent<ParticleEmitter>();
		}
	}
	
	public void StopFire()
	{
		// Removing the collider stops new trigger enter and exit events.
		Destroy(collider);
		if (m_burningFXEmitter != null)
			m_burningFXEmitter.particleEmitter.emit = false;
		m_bWaitingFXDone = true;
	}
}
