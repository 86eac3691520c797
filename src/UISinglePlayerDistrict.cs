/*
 * Shows one campaign district's missions. It keeps the selected mission index, writes that
 * mission's number, name and description into labels, and sets the lock icons and colors of the
 * mission markers. m_MissionMarkers is indexed in parallel with m_districtInfo.m_missions, so the
 * two arrays need the same order and at least as many markers as missions. CheckDistrictLocked
 * restyles this district's area on the campaign map, based on its lock state and on whether it is
 * the furthest district.
 */
using UnityEngine;

public class UISinglePlayerDistrict : MonoBehaviour
{
    //map control
    public DistrictInfo m_districtInfo;
	public SpriteText m_levelNameLabel;
	public SpriteText m_levelDescLabel;
	
    //cam control
    public SkyCam m_camera;
    public float m_focusHeight = .8f;
    public float m_centerOffset = .8f;
    /// <summary>
    /// -1 means no mission is selected. SelectedMission, GetCurrentMission, StartSelectedMission
    /// and RefreshMissionInfoLockObj all index with it, so SelectMission must run first.
    /// </summary>
    public int m_current_mission = -1;

    //lock obj
    public GameObject StartLock;
    public GameObject lockBarObj;

    public GameObject[] m_MissionMarkers;

    private bool b_initialized = false;

    public UISinglePlayerMission SelectedMission
    {
        get
        {
            return m_districtInfo.m_missions[m_current_mission];
        }
    }

    // Use this for initialization
    void Start()
    {
        if (b_initialized)
        {
            return;
        }
        b_initialized = true;
    }

    //Used when selecting district to reload missions
    public void FocusDistrict()
    {
        //reset mission marker lock status and label color
        RefeshMissionLocks();
    }

    //set the mission and get other infos when selected
    public void SelectMission(int missionNum)
    {
        // Records the index, then publishes the mission and the district as current through their
        // static setters before the labels are updated.
        m_current_mission = missionNum;

        UISinglePlayerMission mission = m_districtInfo.m_missions[m_current_mission];
        m_levelDescLabel.Text = mission.m_missionText;

        UISinglePlayerMission.SetCurrentMission(mission);
        DistrictInfo.SetCurrentDistrict(m_districtInfo);

        //if bronx show "The " in front
        if (m_districtInfo.m_districtName == "Bronx")
        {
            // The district name label is found as a child named MissionDistrictName under the
            // description label's parent.
            GameObject districtSign = m_levelDescLabel.transform.parent.transform.Find("MissionDistrictName").gameObject;
            districtSign.gameObject.GetComponent<SpriteText>().Text = "The " + m_districtInfo.m_districtName;
        }
        else
        {
            GameObject districtSign = m_levelDescLabel.transform.parent.transform.Find("MissionDistrictName").gameObject;
            districtSign.gameObject.GetComponent<SpriteText>().Text = m_districtInfo.m_districtName;
        }
        
        //mission label
        m_levelNameLabel.Text = "Mission " + mission.m_missionNumber + ": " + mission.m_missionName;
        //lock status
        if (mission.IsLocked)
        {
            // A locked mission hides the start control and shows the lock bar; an unlocked one
            // does the reverse.
            StartLock.SetActiveRecursively(false);
            lockBarObj.SetActiveRecursively(true);
        }
        else
        {
            StartLock.SetActiveRecursively(true);
            lockBarObj.SetActiveRecursively(false);
        }

        // Markers are refreshed after every selection, so lock icons and completion colors match
        // current progress.
        RefeshMissionLocks();
    }

    //refresh mission lock status and label color when district selection or back to mission select
    public void RefeshMissionLocks()
    {
        if (m_districtInfo.m_missions == null)
        {
            Start();
        }

        // For each mission, the marker at the same index shows its lockIcon1 child only while the
        // mission is locked. It is tinted green once the mission is completed and white otherwise.
        for (int i = 0; i < m_districtInfo.m_missions.Length; i++)
        {
            UISinglePlayerMission mission = m_districtInfo.m_missions[i];

			GameObject lockObj = m_MissionMarkers[i].transform.Find("lockIcon1").gameObject;
			
            if (mission.IsLocked)
            {
                lockObj.gameObject.active = true;
            }
            else
            {
                lockObj.gameObject.active = false;
            }

            if (mission.IsMissionCompleted())
            {
                m_MissionMarkers[i].GetComponent<UIRadioBtn>().SetColor(Color.green);
            }
            else
            {
                m_MissionMarkers[i].GetComponent<UIRadioBtn>().SetColor(Color.white);
            }
        }
    }

    //lock status when mission selected
    public void RefreshMissionInfoLockObj()
    {
        // Keeps only the lock bar in step with the selected mission; StartLock is left as it is.
        if (m_districtInfo.m_missions[m_current_mission] != null)
        {
            if (!m_districtInfo.m_missions[m_current_mission].IsLocked)
            {
                lockBarObj.SetActiveRecursively(false);
            }
            else
            {
                lockBarObj.SetActiveRecursively(true);
            }
        }
    }

    public UISinglePlayerMission GetCurrentMission()
    {
        return m_districtInfo.m_missions[m_current_mission];
    }

    public void StartSelectedMission()
    {
        UISinglePlayerMission mission = m_districtInfo.m_missions[m_current_mission];
        mission.StartMission();
    }

    //Called from UISinglePlayerMap to update district status color and lock
    public void CheckDistrictLocked()
    {
        // The map component is read from two levels up the hierarchy. The district's map object is
        // found by district name under the map's CampaignPanel, so that name must match a child
        // there.
        UISinglePlayerMap sp_map = transform.parent.parent.gameObject.GetComponent<UISinglePlayerMap>();
        GameObject campaign_map = sp_map.CampaignPanel;
        GameObject activeDistrictMap = campaign_map.transform.Find(m_districtInfo.m_districtName).gameObject;
        GameObject districtMesh = activeDistrictMap.transform.Find("districtMesh").gameObject;
        SpriteText districtName = activeDistrictMap.transform.Find("districtText").gameObject.GetComponent<SpriteText>();
        UISinglePlayerDistrict furthestDistrict = sp_map.GetFurthestDistrict();

        //hide symbols
        activeDistrictMap.transform.Find("target_Completed").gameObject.active = false;
        activeDistrictMap.transform.Find("target_Current").gameObject.active = false;

        if (m_districtInfo.IsLocked())
        {
            districtMesh.gameObject.renderer.material = sp_map.lockedDistrictMat;
            activeDistrictMap.transform.Find("Lock").gameObject.active = true;
            districtName.SetColor(Color.red);
        }
        else
        {
            if (furthestDistrict == this)
            {
                districtMesh.gameObject.renderer.material = sp_map.currenctDistrictMat;
                activeDistrictMap.transform.Find("target_Current").gameObject.active = true;
                activeDistrictMap.transform.Find("target_D").gameObject.active = false;
                districtName.SetColor(Color.yellow);
            }
            else
            {
                districtMesh.gameObject.renderer.material = sp_map.unlockedDistrictMat;
                activeDistrictMap.transform.Find("target_Completed").gameObject.active = true;
                activeDistrictMap.transform.Find("target_D").gameObject.active = false;
                districtName.SetColor(Color.cyan);
            }
            activeDistrictMap.transform.Find("Lock").gameObject.active = false;
        }
    }
}
