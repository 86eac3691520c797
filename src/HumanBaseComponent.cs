/*
 * Base for add-on behaviours on a human unit. Every hook is an empty virtual for subclasses to
 * override. Owner finds the HumanBase on the same object on first use and keeps it until OnDestroy
 * clears it.
 */
using UnityEngine;

public class HumanBaseComponent : MonoBehaviour {

	HumanBase m_owner;

	// Lazy init
	public HumanBase Owner
	{
		get
		{
			// A destroyed owner also compares equal to null, so Owner then looks it up again.
			if(m_owner == null)
				m_owner = GetComponent<HumanBase>();
			return m_owner;
		}
	}

	public virtual void Awake()
	{}

	public virtual void GameConfigure( DataDictionary row, InfectedObjectCatalogue.UnitInfo info)
	{}

	public virtual void Start()
	{}

	public virtual void OnDestroy()
	{
        m_owner = null;
	}

	public virtual void OnDisable()
	{}

	public virtual void UpdateHumanComponent()
	{}

	public virtual void OnCommitPlacement()
	{}

	public virtual void OnUpgradeComplete()
	{}

	public virtual void OnAttackCallback( GameObject fxPrefab ){}

	public virtual void OnOwnerTriggerEnter(UnitBase unit)
	{
	}
}
