/*
 * Makes a human unit explode either as soon as its owner has taken any damage or when an infected
 * unit enters its owner's trigger. The damage and radius come from a data row, each scaled by its
 * upgrade multiplier.
 */
using UnityEngine;

public class HumanDetonatorComponent : HumanBaseComponent
{	
	public GameObject	m_explosionFX;
		
	public float	m_explosionRadius;
	public float	m_damage;
	
	public override void GameConfigure(DataDictionary row, InfectedObjectCatalogue.UnitInfo info)
	{
		base.GameConfigure(row, info);
		
		float multiplier = info.GetUpgradedMult(InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes.Damage);
		// For example, a row value of 20 with a damage multiplier of 1.5 gives 30 damage.
		m_damage = row.GetFloat("Damage Dealt") * multiplier;
		
		multiplier = info.GetUpgradedMult(InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes.Range);
        m_explosionRadius = row.GetFloat("Attack Radius") * multiplier;
	}
			
	public override void UpdateHumanComponent()
	{
		// NormalizedHealth below 1 means any damage at all sets off the explosion.
		if (Owner.NormalizedHealth < 1f)
		{
			// blow up!
			ExplosionHelper.CreateExplosion(transform.position, m_damage, m_explosionRadius, Owner, m_explosionFX);
			// Removes the detonator's game object right after exploding.
			Object.Destroy(gameObject);
		}
	}

    public override void OnOwnerTriggerEnter(UnitBase unit)
    {
        if (unit is InfectedBase)
        {
			// blow up!
			ExplosionHelper.CreateExplosion(transform.position, m_damage, m_explosionRadius, Owner, m_explosionFX);
			Object.Destroy(gameObject);
		}
    }
}
