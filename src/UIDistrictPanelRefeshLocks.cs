using UnityEngine;
using UnityEngine.SocialPlatforms;

public class UIDistrictPanelRefeshLocks : MonoBehaviour
{
	//-----------
	//  Members
	//-----------
	public UISinglePlayerMap m_GameSPMap;
	public bool isMissionInfo = false;


	//--------------------
	//  MonoBehaviour API
	//--------------------
	void Start()
	{
		
	}
	
	void Update()
	{

	}

	public void OnPanelEnable()
	{
		if( !isMissionInfo ) {
			// So we do this and some needed stuff gets calculated (based on whether we've played the previous
			// district) so that there is no flicker....
			if(m_GameSPMap.currentDistrict >= 0) {
				m_GameSPMap.m_district[m_GameSPMap.currentDistrict].RefeshMissionLocks();
			}
		}
		if( isMissionInfo ) {
			if(m_GameSPMap.currentDistrict >= 0) {
				m_GameSPMap.m_district[m_GameSPMap.currentDistrict].RefreshMissionInfoLockObj();
			}
		}
	}
}
