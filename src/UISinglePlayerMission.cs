using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

using PlayerInfo = MPPlayer_Local.PlayerInfo;

public class UISinglePlayerMission : MonoBehaviour 
{
	public string m_missionText;
	public int m_missionNumber;
	public string m_missionName;
	public string m_levelName;
	public bool bSkipInventory;
    public bool bNoEndlessVersion;
	public string m_totalCivilans;
    public UISinglePlayerMission[] m_unlocksMissions;
    public DistrictInfo m_unlocksDistrict;
	public string m_loadingScreenName;
	public float m_focusHeight = 20f;
	public bool m_initiallylocked = true;

	private static readonly string SETTING_FINISHED_LEVEL_PREFIX = "_finLvl_";
	private static readonly string SETTING_UNLOCKED_LEVEL_PREFIX = "_unllvl_";
	public static readonly string SETTING_CURRENT_MISSION = "CurrentMissionIndex";
	public static readonly string SETTING_CURRENT_DISTRICT = "CurrentDistrictName";
	private static readonly string ENDLESS_SUFFIX = "Endless";
	
    public bool IsLocked {
        get
        {
            if ( InfectedDebug.m_bUnlockAllLevels )
			{
                return false;
			}
            
            if (!m_initiallylocked)
                return false;

            string key =  SETTING_UNLOCKED_LEVEL_PREFIX + m_levelName;
            return PlayerUser.Instance.PlayerData["extra"][key].AsBool() == false;
        }
    }

	

	// This object contains enough to uniquely identify this mission
    public MissionId GetMissionId()
	{
		MissionId missionInfo = new MissionId();

        missionInfo.m_missionIndex = m_missionNumber - 1;
        missionInfo.m_sceneName = GetRealSceneName();

		DistrictInfo districtInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetDistrictInfoFromMission(this);
        if ( districtInfo != null )
        {
            missionInfo.m_districtName = districtInfo.m_districtName;
            return missionInfo;
        }
        return null;
    }
    public class MissionId
    {
		public string m_districtName;
		public int m_missionIndex;
        public string m_sceneName;
    }

    public static UISinglePlayerMission GetMissionFromMissionId(MissionId missionId)
    {
        DistrictInfo districtInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetDistrictInfoByName(missionId.m_districtName);

		if ( districtInfo == null )
			return null;

        return districtInfo.m_missions[missionId.m_missionIndex];
    }
	

	
	
	// This is the current district, and the MissionNumber
	// A small class represents this current state
	public static UISinglePlayerMission GetCurrentMission()
	{
		DistrictInfo districtInfo = DistrictInfo.GetCurrentDistrict();
		if (districtInfo == null)
			return null;
		
		int missionIndex = GlobalSettings.Instance.GetInt(SETTING_CURRENT_MISSION);
		return districtInfo.m_missions[missionIndex];
		
	}
	public static void SetCurrentMission(UISinglePlayerMission mission)
	{
		if (mission != null)
		{
			GlobalSettings.Instance.SetValue(SETTING_CURRENT_MISSION, mission.m_missionNumber - 1);
			DistrictInfo.SetCurrentDistrict(SingletonResource<InfectedObjectCatalogue>.Instance.GetDistrictInfoFromMission(mission));
		}
		else
		{
			GlobalSettings.Instance.SetValue(SETTING_CURRENT_MISSION, 0);
		}
	}

    public static int GetPlaythroughNum()
    {
        if ( LevelSetup.theLevel is LevelSetup_Survival )
            return 0;
        else
			return PlayerUser.Instance.PlayerData["extra"]["campaignPlaythrough"].AsInt();
    }

    public static void AdvancePlaythroughNum()
    {
		PlayerUser.Instance.PlayerData["extra"]["campaignPlaythrough"].SetValue(GetPlaythroughNum() + 1);

        var eventOptions = new Dictionary<string,string>();
        eventOptions.Add("PlaythroughCount",UISinglePlayerMission.GetPlaythroughNum().ToString());
        Util_GameObject.FlurryEventWithParamsAndPlayerLevel("SP_endless", eventOptions, false );
		
		foreach( DistrictInfo district in SingletonResource<InfectedObjectCatalogue>.Instance.m_missionDistricts )
		{
			foreach (UISinglePlayerMission mission in district.m_missions)
			{
				mission.SetCompleted(false);
				mission.SetLocked(true);
			}
			if (district.m_districtName == "Tutorials")
			{
				district.SetLocked(false);
				foreach (UISinglePlayerMission mission in district.m_missions)
				{
					mission.SetLocked(false);	// The entire tutorial district is unlocked to play
					mission.SetCompleted(true);	// However, it is marked as completed, so to unlock the next mission
				}
			}
			else if (district.m_districtName == "Bronx")
			{
				district.SetLocked(false);
				district.m_missions[0].SetLocked(false); 
			}
			else
			{
				district.SetLocked(true);
			}
		}
    }


	// ----------------------------------------------------
	// Clean up level names
    static public string CleanLevelName(string levelName)
    {
		string tmpLevelName = levelName;
		
		// Take off the infinite ending
		if (tmpLevelName.EndsWith(ENDLESS_SUFFIX))
			tmpLevelName = tmpLevelName.Substring(0, tmpLevelName.Length - ENDLESS_SUFFIX.Length);

		return tmpLevelName;
    }

	
    // Called when this mission is finished
    // Any newly unlocked missions should now be unlocked
    // If this is the end of the district, a new district should be unlocked
    public void UnlockNextMissionAndPossiblyDistrict()
    {
        if ( m_unlocksMissions != null )
		{
			// Unlock missions that we activate
		    foreach (UISinglePlayerMission unlockedMission in m_unlocksMissions)
		    {
				unlockedMission.SetLocked(false);
		    }
		}

		// Unlock the new district
        if ( m_unlocksDistrict != null )
        {
			Debug.Log("unlocking district " + m_unlocksDistrict.m_districtName);
			m_unlocksDistrict.SetLocked(false);
			if (m_unlocksDistrict.IsLocked()) 
				Debug.Log ("whoah dude. still locked");
			// Unlock the first mission in the new district
			if (m_unlocksDistrict.m_missions != null && m_unlocksDistrict.m_missions.Length > 0)
				m_unlocksDistrict.m_missions[0].SetLocked(false);
        }

    }

    public void SetLocked(bool flag)
    {
    	PlayerUser.Instance.PlayerData["extra"][SETTING_UNLOCKED_LEVEL_PREFIX + m_levelName].SetValue(flag ? 0 : 1);
    }

    public void SetCompleted(bool flag)
    {
    	PlayerUser.Instance.PlayerData["extra"][SETTING_FINISHED_LEVEL_PREFIX + m_levelName].SetValue(flag ? 1 : 0);

        if (flag)
		{
            UnlockNextMissionAndPossiblyDistrict();
		}
    }
	
	// Helper to see if we are done a particular mission
	static public bool IsNamedMissionCompleted(string mission)
	{
		return PlayerUser.Instance.PlayerData["extra"][SETTING_FINISHED_LEVEL_PREFIX + mission].AsInt() > 0;
	}	
	
    // Helper to see if we are done the current mission
    public bool IsMissionCompleted()
    {
		return PlayerUser.Instance.PlayerData["extra"][SETTING_FINISHED_LEVEL_PREFIX + m_levelName].AsInt() > 0;
    }

	// ----------------------------------------------------
	// Navigation functions
	
	// When this mission is finished, which district shall we show
    public DistrictInfo GetNextDistrict()
    {
        if (m_unlocksDistrict != null)
            return m_unlocksDistrict;
        else
			return DistrictInfo.GetCurrentDistrict();
    }

    // When this mission is finsihed, which mission will we show
    public UISinglePlayerMission GetNextMission()
    {
        if (m_unlocksMissions.Length > 0)
        {
            return m_unlocksMissions[0];
        }
        else if (m_unlocksDistrict != null && m_unlocksDistrict.m_missions.Length > 0)
        {
            return m_unlocksDistrict.m_missions[0];
        }

        return null;
    }

    // This is the actual scene name of this mission
    // It takes into account playthrougn number, since the playthrough scene
    // (aka "endless") is a different scene
    public string GetRealSceneName()
    {
        string sceneName = m_levelName;
        if ( !bNoEndlessVersion && (GetPlaythroughNum() > 0) )
            sceneName += ENDLESS_SUFFIX;
        return sceneName;
    }
	
	
	// ----------------------------------------------------
	// Actions
    public void StartMission()
    {
        LoadingHelpers.LoadWithFancyTransition(GetRealSceneName());
    }
	
	public void StartMissionThroughEmptyLevel()
	{
		LoadingHelpers.LoadWithLoadScreen(GetRealSceneName(), m_loadingScreenName);
	}
    public void ApplySuggestedUnits()
    {
    }
	
	public void StartFromTutorial()
	{
		DistrictInfo district = SingletonResource<InfectedObjectCatalogue>.Instance.GetDistrictInfoByName("Tutorials");
		DistrictInfo.SetCurrentDistrict(district);
		SetCurrentMission(this);
		
	    StartMission();
	}
}
