/*
 * Stores a district's missions and unlock rules, and saves its unlock flag as an integer in the
 * player's "extra" data under a prefix plus the district name. Unlocking also adds 1 to the named
 * goal when that goal exists. Static helpers read and write the current district name in global
 * settings, and fall back to "Tutorials" when the saved name is empty.
 */
using UnityEngine;
using MiniJSON;

using PlayerInfo = MPPlayer_Local.PlayerInfo;

public class DistrictInfo : MonoBehaviour
{
    public string m_districtName;
    public string m_districtFriendlyName;
	public UISinglePlayerMission[] m_missions;
    public string m_unlocksGoal;
    /// <summary>
    /// When false, IsLocked returns false without reading player data.
    /// </summary>
    public bool m_initiallyLocked = true;


	private static readonly string SETTING_DISTRICT_UNLOCK_PREFIX = "_districtUnlock_";

    public bool IsLocked()
	{
        if (!m_initiallyLocked)
            return false;

        string key = SETTING_DISTRICT_UNLOCK_PREFIX + m_districtName;
        // SetLocked writes 0 for locked and 1 for unlocked, so a stored 0 reads here as locked.
        return PlayerUser.Instance.PlayerData["extra"][key].AsBool() == false;
    }
    public void SetLocked(bool locked)
	{
		string key = SETTING_DISTRICT_UNLOCK_PREFIX + m_districtName;
        PlayerUser.Instance.PlayerData["extra"][key].SetValue(locked == true ? 0 : 1);

        // updating the goal will kick off the unlocks
        if (!locked && m_unlocksGoal.Length > 0 && GoalsManager.Instance.ms_goalsData.ContainsKey(m_unlocksGoal) )
        {
            GoalsManager.Instance.ms_goalsData[m_unlocksGoal].Add(1);
        }
	}

	public static DistrictInfo GetCurrentDistrict()
	{
		string districtName = GlobalSettings.Instance.GetValue(UISinglePlayerMission.SETTING_CURRENT_DISTRICT);
		if (districtName == string.Empty)
			districtName = "Tutorials";

        DistrictInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetDistrictInfoByName(districtName);
		return info;
	}
	
	public static void SetCurrentDistrict(DistrictInfo districtInfo)
	{
		// Passing null saves an empty name, so the next GetCurrentDistrict resolves to
		// "Tutorials".
		if (districtInfo != null)
			GlobalSettings.Instance.SetValue(UISinglePlayerMission.SETTING_CURRENT_DISTRICT, districtInfo.m_districtName);
		else
			GlobalSettings.Instance.SetValue(UISinglePlayerMission.SETTING_CURRENT_DISTRICT, string.Empty);
	}

}
