/*
 * Spit projectile that, when its arc finishes, destroys itself and then damages Target, if that
 * target still exists, on behalf of the instigator.
 */
using UnityEngine;

public class WeaponSpew : WeaponBase 
{
	public GameObject m_prefabImpactFx = null;

    public HumanBase Target
    {
        get;
        set;
    }
	
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_prefabImpactFx = null;
		Target = null;
	}
	
	public void OnArcFinished()
	{
		Object.Destroy(gameObject);
		
		if( Target == null )
			return;
		
		Target.TakeDamage( m_damage, m_instigator );
	}
}
