/*
 * Spawns an optional effect and damages every unit on physics layers 10 and 15 within the radius,
 * with damage falling off with distance. A blast that leaves more than 15 of them at zero health
 * or below adds to the Monroeville goal.
 */
using UnityEngine;

public class ExplosionHelper {
	public static void CreateExplosion(Vector3 pos, float damage, float radius, UnitBase instigator, GameObject fxPrefab)
    {
		if(fxPrefab != null)
		{
			Object.Instantiate(fxPrefab, pos, Quaternion.identity);
		}

        Collider[] creepList = Physics.OverlapSphere(pos, radius, 1<<10 | 1<<15 );

        float radiusSquared = radius * radius;
        int enemiesKilled = 0;
        foreach (Collider c in creepList)
        {
			UnitBase creep = c.GetComponent<UnitBase>();
			if(creep != null)
			{
	            Vector3 dir = creep.transform.position - pos;
	            float distSqr = Vector3.SqrMagnitude(dir);
	            // Damage is multiplied by 1 - (d²/r²)³. At half the radius d²/r² is 0.25, giving
	            // about 98% damage. At or beyond the edge the ratio clamps to 1, giving no damage.
	            float normalizedSqrDist = Mathf.Min(1, distSqr/radiusSquared);
				creep.TakeDamage(damage * (1.0f - Mathf.Pow(normalizedSqrDist, 3)), instigator);
	            
	            // Counts any unit whose health is at or below zero after the hit, including one
	            // already at zero before it.
	            if (creep == null || creep.m_currHealth <= 0)
	            {
	                enemiesKilled++;
	            }
			}
        }

        Debug.Log("explosion killed: " + enemiesKilled);
        if (enemiesKilled > 15)
        {
            GoalsManager.Monroeville.Add(1);
        }
    }

}
