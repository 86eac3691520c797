/*
 * Explosive projectile that shows its flying effect at start. When its arc finishes, it creates an
 * explosion at its landing point using its damage, radius, instigator and effect, then destroys
 * itself.
 */
using UnityEngine;


public class WeaponExplosive : WeaponBase 
{
	// for like RPGs and stuff... or GRENADES
	public GameObject m_flyingFX = null;
	public GameObject m_explosionFX = null;
	
	public float m_radius;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_flyingFX = null;
	}

	// Use this for initialization
	void Start () 
	{
		if( m_flyingFX != null )
		{
			m_flyingFX.SetActiveRecursively(true);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	// call back from moveArc
	void OnArcFinished()
	{
		ExplosionHelper.CreateExplosion( transform.position, m_damage, m_radius, m_instigator, m_explosionFX );
		Destroy( gameObject );
	}
}
