/*
 * Uses the base ApplyTo to parent itself under the zombie, then gives the zombie this item's body
 * prefab under the item's name.
 */
using UnityEngine;

public class MktItemApplyBody : MktItemBase
{
	public GameObject m_prefabBody;
	
	void OnDestroy()
	{
		m_prefabBody = null;
	}
	
	public override void ApplyTo(string mktItemInternalName, MktZombie mktZombie)
	{
		base.ApplyTo(mktItemInternalName, mktZombie);
		
		mktZombie.SetBody(mktItemInternalName, m_prefabBody);
	}
}
