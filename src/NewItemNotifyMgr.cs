using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Used to notify user of new items
/// </summary>
public class NewItemNotifyMgr : MonoBehaviour 
{
	public const string 	m_goalsKey		= "newgoal";
	public const string 	m_newLevelkey	= "newLvl";
	public const string 	m_oldLevelkey	= "oldLvl";
	
	//Items we're going to notify to users
	public GameObject			m_customizeNotify;
	public GameObject 			m_fightingNotify;
	public GameObject			m_vehicleNotify;
	public GameObject 			m_mpattackNotify;
	public GameObject			m_goalsNotify;
	public UIPanelManager		m_newItemPanelManager;
	public GameObject 			m_unitHUDIconSpritePrefab;
	public GameObject			m_mainVirusStoreButton;
	public GameObject			m_mainMpAttackStoreButton;
	public UIBuyItem[]			m_buyItems;

	// Use this for initialization
	void Start () 
	{
		OnPanelEnable();
	}
	
	void OnDestroy()
	{
		m_customizeNotify 			= null;
		m_fightingNotify 			= null;
		m_vehicleNotify 			= null;
		m_mpattackNotify 			= null;
		m_goalsNotify 				= null;
		m_unitHUDIconSpritePrefab	= null;
		m_mainVirusStoreButton		= null;
		m_mainMpAttackStoreButton	= null;
		m_buyItems					= null;
	}
	
	/// <summary>
	/// Enables notifications on a UI object
	/// </summary>
	/// <param name='go'>
	/// Object to notify
	/// </param>
	
	void EnableNotifier(GameObject go)
	{
		Debug.Log("enabling notifier " + go.name);
		go.SetActiveRecursively(true);
		go.transform.localScale = new Vector3(1, 1, 1);
		PulsateScale pulsate = go.GetComponent<PulsateScale>();
		if(pulsate == null)
			pulsate = go.AddComponent<PulsateScale>();
	}
	
	/// <summary>
	/// Recalculate new objects on store front panel.
	/// </summary>	
	void OnPanelEnable()
	{
		Debug.Log("NewItemNotifyMgr:OnPanelEnable");
		if(SingletonResource<InfectedObjectCatalogue>.Instance == null || m_customizeNotify == null)
		{
			Debug.LogWarning("NewItemNotifyMgr:OnPanelEnable - bad init state");
			return;
		}
			
		if(PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt() < 1)
		{
			m_mainVirusStoreButton.SetActiveRecursively(false);
			m_mainMpAttackStoreButton.SetActiveRecursively(false);
		}
		else
		{
			m_mainVirusStoreButton.SetActiveRecursively(true);
			m_mainMpAttackStoreButton.SetActiveRecursively(true);
		}
	
		if(PlayerUser.Instance.PlayerData["extra"]["StoreTut"].AsInt() == 1)
			return;

		//clear state
		m_customizeNotify.SetActiveRecursively(false);
		m_fightingNotify.SetActiveRecursively(false);
		m_vehicleNotify.SetActiveRecursively(false);
		m_mpattackNotify.SetActiveRecursively(false);

		List<IPurchasable> watchList = new List<IPurchasable>();

		int newPlayerLevel = PlayerUser.Instance.PlayerData["extra"][m_newLevelkey].AsInt();
		int oldPlayerLevel = PlayerUser.Instance.PlayerData["extra"][m_oldLevelkey].AsInt();

		//find new unlocked customization items
		foreach( MktItemCatalogue catalogue in SingletonResource<MktItemAssetsManager>.Instance.m_Catalogues)
		{
			foreach( MktItemCatalogue.ItemDefinition item in catalogue.m_items)
			{
				if( item.IsRecentlyUnlocked // if the player level upgrade promoted us
					|| (item.minPlayerLevel <= newPlayerLevel && item.minPlayerLevel > oldPlayerLevel)) // if on first playthrouhg, unlock what we earned
				{
						item.SetNewUnlock(true);
						watchList.Add(item);

						// Only show the new customization item if the 
						// player had gone to the Virus store
						if(PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt()>= 1)
					{
						EnableNotifier(m_customizeNotify);
					}
				}
			}
		}

		// resetting lvl to 0 to avoid flagging it as new each time we 
		// enter store on the same level again
		PlayerUser.Instance.PlayerData["extra"][m_newLevelkey].SetValue(string.Empty);
		PlayerUser.Instance.PlayerData["extra"][m_oldLevelkey].SetValue(string.Empty);


		// +++++++++++++ BEGIN VIRUSES ++++++++++++++++++++++
		foreach( InfectedObjectCatalogue.UnitInfo info in SingletonResource<InfectedObjectCatalogue>.Instance.m_units )
		{
			if( info.IsRecentlyUnlocked
				&& info.RequiresPurchase )
			{
				// show an icon only if the component is relevant..
				if(info.unit is HumanBlockade)
				{
					EnableNotifier(m_vehicleNotify);
				}
				else
				{
					EnableNotifier(m_fightingNotify);
				}
				
				watchList.Add(info.unit);
			}
		}
		// +++++++++++++++ END VIRUSES ++++++++++++++++++++++
		// +++++++++++++++ BEGIN ATTACKS ++++++++++++++++++++
		foreach( InfectedObjectCatalogue.MPAttackInfo info in SingletonResource<InfectedObjectCatalogue>.Instance.m_mpAttacks)
		{
			if( info.IsRecentlyUnlocked
				&& info.RequiresPurchase)
			{
				if(PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt() >= 1)
				{
					EnableNotifier(m_mpattackNotify);
				}
				watchList.Add(info.attack);
				break;
			}
		}
		// ++++++++++ END ATTACKS +++++++++++++++++++++++++++
	}
	
	
}
