/*
 * Placeable unit that marks where a power lands. It costs nothing and has no components or meshes.
 * It reports a successful commit, and its own disabling, back to the owning power.
 */
using UnityEngine;

public class Power_PlacementProxy : HumanBase {

	public Power_Base m_owner;
	
	public override void OnDestroy()
	{
        base.OnDestroy();
        m_owner = null;
	}
	
	public override void Awake()
	{
		m_cost = 0;
		m_humanComponents = new HumanBaseComponent[0];
	}
	
	public override void InstantiateMeshes()
	{
	}

	public override bool CommitPlacement(bool bForce)
	{
		// A commit succeeds only once per owner. Later calls return false without trying the base
		// placement.
		if(!m_owner.m_bProxyCommited){
			if(base.CommitPlacement(bForce))
			{
				m_owner.ProxyCommitted(gameObject);
				return true;
			}
		}
		
		return false;
	}

	public override void OnEnable()
	{
		base.OnEnable();
	}

	public override void OnDisable()
	{
		base.OnDisable();
		m_owner.ProxyDisabled(gameObject);
	}
}
