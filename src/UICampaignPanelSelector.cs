/*
 * Runs the single-player campaign map menu. Button presses move a main panel manager between
 * panels chosen by index (1 or 4, 2, 3) or by name, and open the district and mission info panels.
 * A district is entered through one of the SwitchTo*Panel methods: each sets
 * m_districtAlreadySelected, flashes the map button and, after a delay, runs SwitchToNewDistrict,
 * which sets current_district and calls SetDistrictSelection. UnlockDistrictSelection clears that
 * flag again 0.75 s later. Survival mode sends the inventory panel to an override mission instead
 * of a district mission. A repeating coroutine restores the root panel when the main panel stays
 * null on two checks in a row.
 */
using UnityEngine;
using System.Collections;

public class UICampaignPanelSelector : MonoBehaviour, IUIButtonResponder {
    public UIPanelManager mainPanelManager;//campaign buttons panel
    public GameObject missionPanelManager;
    public GameObject districtPanelManager;//mission description panels
    /// <summary>
    /// Indexed by district number: the switch methods use 0 for the tutorial district, 1 Bronx, 2
    /// Queens, 3 Brooklyn and 4 Manhattan.
    /// </summary>
    public UISinglePlayerDistrict[] districts;
    public GameObject gameSPMap;
    public GameObject backButton;
    public UIMapManager m_mapControl;
    public GameObject m_campaignButton;
    public InventoryManager m_inventoryManager;
    public UISinglePlayerMission m_survivalModeMission;
    /// <summary>
    /// Set when the previous check found no current main panel, so the root panel is restored only
    /// after two null checks in a row, about one second apart.
    /// </summary>
    private bool m_foundNullOnce;
    /// <summary>
    /// Set when a district switch starts and cleared 0.75 s after the district panels come in;
    /// while it is true, the SwitchTo*Panel methods ignore further presses.
    /// </summary>
    private bool m_districtAlreadySelected;
    /// <summary>
    /// Set by OnSurvival and cleared by OnBackPressed or SetDistrictSelection; while it is set,
    /// SetDistrictSelection only clears the map's override mission and opens no district panels.
    /// </summary>
    private bool m_bIsSurvivalMode;
    /// <summary>
    /// Stays -1 until a district is entered. SwitchSelectedMission and the index 3 branch of
    /// GoButtonPressed index districts with it, so it must be in range by then.
    /// </summary>
    public int current_district = -1;
	
	/// <summary>
	/// The direct-to-campaign check runs before the null-panel watchdog starts; the watchdog then
	/// restarts itself about every second.
	/// </summary>
	void Start()
	{
		CheckForCampaignDirect();
		StartCoroutine( CheckForNullPanel() );
	}

    //this is a little hacky, but do this so that we can go direct to the campaign map through the main menu
    //we cant just load the campaign map panel manager directly since you will not have had pressed levelup or mission
    public void CheckForCampaignDirect()
    {
        //if we have the key in global settings its a flag to go to campaign
        if (GlobalSettings.Instance.GetInt("GoToCampaign") > 0)
        {
            // The flag is cleared before the automatic navigation, so the next time this menu
            // starts it opens normally instead of jumping to the campaign again.
            GlobalSettings.Instance.ClearValue("GoToCampaign");
            //Make sure it doesnt call twice
            UIManager.BlockAllBut(null,true);
            //Wait a bit before messing with panels
            StartCoroutine(AutoToCampaign());

        }
    }

    //wait so things dont mess up and visually pleasing
    IEnumerator AutoToCampaign()
    {
        yield return new WaitForSeconds(.3f);
        //Push the campaign button programattically
		GoButtonPressed();		
		// The first simulated press acts on panel 1 or 4 and brings in the campaign panel. The
		// delegate presses Go a second time once that panel's transition ends, so the second press
		// is judged against the new current panel.
		mainPanelManager.CurrentPanel.AddTempTransitionDelegate(AutoToDistrict);
    }
	
	/// <summary>
	/// Runs when the transition added in AutoToCampaign ends: it lifts the input block set in
	/// CheckForCampaignDirect, then presses Go again.
	/// </summary>
	void AutoToDistrict( UIPanelBase panel, EZTransition transition)
	{
        UIManager.BlockAllBut(null, false);
					
		GoButtonPressed();
	}
	
	
    //state is getting lost, checking for this case and resetting.
    IEnumerator CheckForNullPanel()
    {
        yield return new WaitForSeconds(1.0f);
        // A null current panel is acted on only the second time in a row. For example, a null at 1
        // s sets m_foundNullOnce and a null again at 2 s brings in _RootPanel; any non-null check
        // in between clears the flag.
        if (mainPanelManager.CurrentPanel == null)
        {
            if (m_foundNullOnce)
            {
                mainPanelManager.BringIn("_RootPanel");    
            }
            else
            {
                m_foundNullOnce = true;
            }
        }
        else
        {
            m_foundNullOnce = false;
        }

        // Each pass starts a new instance of itself instead of looping, so the check repeats about
        // every second for as long as this behaviour runs coroutines.
        StartCoroutine(CheckForNullPanel());
    }

    //Used when selecting district
    public void SelectLatestMission()
    {
        // The district index is read from the map component, not from current_district;
        // SetDistrictSelection copies current_district there just before calling this.
        int district_num = gameSPMap.GetComponent<UISinglePlayerMap>().currentDistrict;
        if (district_num >= 0 && district_num < districts.Length)
        {
            UISinglePlayerDistrict dist = districts[district_num];

            if (!dist.m_districtInfo.IsLocked()) // if the district is unlocked
            {                
                // Scans from the last mission backwards and selects the first unlocked one. For
                // example, with missions 0 to 4 where 3 and 4 are locked, ii = 2 is chosen. A
                // locked district or an out-of-range index leaves the selection unchanged.
                for (int ii = (dist.m_districtInfo.m_missions.Length - 1); ii >= 0; ii--)
                {
                    if (!dist.m_districtInfo.m_missions[ii].IsLocked)
                    {
                        MissionSelected(ii);
                        // The marker at the same index is checked and scaled to 1.3 to show it as
                        // selected, so m_MissionMarkers needs at least as many entries as
                        // m_missions.
                        dist.m_MissionMarkers[ii].gameObject.GetComponent<UIRadioBtn>().Value = true;
                        dist.m_MissionMarkers[ii].transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// An unlocked district is entered only when no switch is in progress: presses are locked out,
    /// the back button is hidden, the map button flashes, and the switch follows after a delay. A
    /// locked district only flashes its lock icon.
    /// </summary>
    public void SwitchToBronxPanel()
    {
        //check district is locked
        if (!districts[1].GetComponent<UISinglePlayerDistrict>().m_districtInfo.IsLocked())
        {
            if (!m_districtAlreadySelected)
            {
                DisableCampaignButtons();
                gameSPMap.gameObject.GetComponent<UISinglePlayerMap>().FlashDistrictButton(1);
                StartCoroutine(SwitchToNewDistrict(1));
            }
        }
        else
        {
            gameSPMap.gameObject.GetComponent<UISinglePlayerMap>().FlashDistrictLockIcon(1);
        }
    }

    /// <summary>
    /// Same steps as SwitchToBronxPanel, for district index 4.
    /// </summary>
    public void SwitchToManhattanPanel()
    {
        //check district is locked
        if (!districts[4].GetComponent<UISinglePlayerDistrict>().m_districtInfo.IsLocked())
        {
            if (!m_districtAlreadySelected)
            {
                DisableCampaignButtons();
                gameSPMap.gameObject.GetComponent<UISinglePlayerMap>().FlashDistrictButton(4);
                StartCoroutine(SwitchToNewDistrict(4));
            }
        }
        else
        {
            gameSPMap.gameObject.GetComponent<UISinglePlayerMap>().FlashDistrictLockIcon(4);
        }
    }

    /// <summary>
    /// Same steps as SwitchToBronxPanel, for district index 2.
    /// </summary>
    public void SwitchToQueensPanel()
    {
        //check district is locked
        if (!districts[2].GetComponent<UISinglePlayerDistrict>().m_districtInfo.IsLocked())
        {
            if (!m_districtAlreadySelected)
            {
                DisableCampaignButtons();
                gameSPMap.gameObject.GetComponent<UISinglePlayerMap>().FlashDistrictButton(2);
                StartCoroutine(SwitchToNewDistrict(2));
            }
        }
        else
        {
            gameSPMap.gameObject.GetComponent<UISinglePlayerMap>().FlashDistrictLockIcon(2);
        }
    }

    /// <summary>
    /// Same steps as SwitchToBronxPanel, for district index 3.
    /// </summary>
    public void SwitchToBrooklynPanel()
    {
        //check district is locked
        if (!districts[3].GetComponent<UISinglePlayerDistrict>().m_districtInfo.IsLocked())
        {
            if (!m_districtAlreadySelected)
            {
                DisableCampaignButtons();
                gameSPMap.gameObject.GetComponent<UISinglePlayerMap>().FlashDistrictButton(3);
                StartCoroutine(SwitchToNewDistrict(3));
            }
        }
        else
        {
            gameSPMap.gameObject.GetComponent<UISinglePlayerMap>().FlashDistrictLockIcon(3);
        }
    }

    /// <summary>
    /// District 0 has no lock check, so it is entered whenever no other switch is in progress.
    /// </summary>
    public void SwitchToTutorialPanel()
    {
        //check district is locked
        if (!m_districtAlreadySelected)
        {
            DisableCampaignButtons();
            gameSPMap.gameObject.GetComponent<UISinglePlayerMap>().FlashDistrictButton(0);
            StartCoroutine(SwitchToNewDistrict(0));
        }
    }


    /// <summary>
    /// Waits 0.5 s and replaces the main panel with DistrictPanel. It then sets current_district
    /// before FocusDistrict and SetDistrictSelection, both of which depend on it.
    /// </summary>
    public IEnumerator SwitchToNewDistrict(int districtNum)
    {
        yield return new WaitForSeconds(0.5f);
        mainPanelManager.Dismiss();
        mainPanelManager.BringIn("DistrictPanel");
        current_district = districtNum;
        districts[current_district].FocusDistrict();
        SetDistrictSelection();
    }

    public void SetDistrictSelection()
    {
        // In survival mode the district panels are skipped and the override mission is cleared;
        // resetting the flag lets the next district switch run the normal branch.
        if (m_bIsSurvivalMode)
        {
            gameSPMap.GetComponent<UISinglePlayerMap>().m_overrideMission = null;
            m_bIsSurvivalMode = false;
        }
        else
        {
            m_campaignButton.SetActiveRecursively(false);
            // The map's currentDistrict must be set before SelectLatestMission, which reads it.
            gameSPMap.GetComponent<UISinglePlayerMap>().currentDistrict = current_district;
            BringInDistrictPanels();
            SelectLatestMission();

            //Trigger Unlock Click Call back so player cant select other mission till transition done!
            StartCoroutine(UnlockDistrictSelection());
        }
    }

    /// <summary>
    /// Starts two timers. The mission is selected on its district after 0.3 s, while the info panel
    /// is dismissed at once and brought back after 0.4 s, so it reappears after the labels have
    /// been updated.
    /// </summary>
    public void MissionSelected(int m_number)
    {
        StartCoroutine(SwitchSelectedMission(m_number));
        StartCoroutine(PanelTransition());
    }

    public void DisableCampaignButtons()
    {
        m_districtAlreadySelected = true;
        backButton.SetActiveRecursively(false);
    }


    /// <summary>
    /// The info panel comes back only if the main panel is at index 3 (where Go starts the selected
    /// mission) when the delay ends; otherwise it just stays dismissed.
    /// </summary>
    public IEnumerator PanelTransition()
    {
        //dismiss mission info panel  
        missionPanelManager.GetComponent<UIPanelManager>().Dismiss();
        yield return new WaitForSeconds(.4f);
        
        //needs to check if _rootpanel to load campaignPanel
        if (mainPanelManager.CurrentPanel != null && mainPanelManager.CurrentPanel.index == 3)
        {
            missionPanelManager.GetComponent<UIPanelManager>().BringIn("MissionInfoPanel");
        }
    }


    //misson marker got clicked, dim view
    public IEnumerator SwitchSelectedMission(int mission_num)
    {
        yield return new WaitForSeconds(.3f);
        districts[current_district].SelectMission(mission_num);
    }

    /// <summary>
    /// Each panel manager is dismissed only if its object is active.
    /// </summary>
    public void DismissDistrictPanels()
    {
        //dismiss mission info panel
        if (missionPanelManager.active)
            missionPanelManager.GetComponent<UIPanelManager>().Dismiss();
        //dismiss panel map
        if (districtPanelManager.active)
            districtPanelManager.GetComponent<UIPanelManager>().Dismiss();
    }
    /// <summary>
    /// The district panel manager is addressed by index, so its panels must be in the same order as
    /// the districts array.
    /// </summary>
    public void BringInDistrictPanels()
    {
        missionPanelManager.GetComponent<UIPanelManager>().BringIn("MissionInfoPanel");
        districtPanelManager.GetComponent<UIPanelManager>().BringIn(current_district);
    }

  


    #region button
    //button events

    public void OnUIButtonPressed(int buttonID)
    {
        // Button IDs are used directly as mission indices within the current district.
        MissionSelected(buttonID); 
    }

     /// <summary>
     /// Re-enables the SwitchTo*Panel methods 0.75 s after the district panels come in.
     /// </summary>
     public IEnumerator UnlockDistrictSelection()
    {
          yield return new WaitForSeconds(.75f);
          m_districtAlreadySelected = false;

    }

    /// <summary>
    /// Back always clears survival mode and the override mission. Navigation is skipped while any
    /// main panel is still transitioning; from index 2 or no panel it returns to _RootPanel,
    /// otherwise it steps back one panel.
    /// </summary>
    public void OnBackPressed()
    {
        //set the mission back if pressed back
        gameSPMap.GetComponent<UISinglePlayerMap>().m_overrideMission = null;
        m_bIsSurvivalMode = false;

        if (mainPanelManager.TransitioningPanelCount == 0)
        {
            if (mainPanelManager.CurrentPanel == null || mainPanelManager.CurrentPanel.index == 2)
            {
                mainPanelManager.BringIn("_RootPanel");
            }
            else
            {
                mainPanelManager.MoveBack();
            }
        }
    }

    /// <summary>
    /// Acts on the current main panel's index. 1 or 4 opens the campaign map; 2 enters the furthest
    /// district; 3 starts the selected mission or opens the inventory; any other index only logs.
    /// </summary>
    public void GoButtonPressed()
    {
        if (mainPanelManager.CurrentPanel != null)
        {
            if (mainPanelManager.CurrentPanel.index == 1 || mainPanelManager.CurrentPanel.index == 4)
            {
                mainPanelManager.BringIn("CampaignPanel");
                //save cam pos
                m_mapControl.SaveCameraPos();
                m_mapControl.HideDots();

                gameSPMap.GetComponent<UISinglePlayerMap>().FocusCampaignMap();
				
				m_campaignButton.SetActiveRecursively(true);
            }

            else if (mainPanelManager.CurrentPanel.index == 2)
            {

                // The furthest district is matched by its name string, so a district whose name
                // isn't listed here falls through to the warning.
                UISinglePlayerDistrict furthest = gameSPMap.GetComponent<UISinglePlayerMap>().GetFurthestDistrict();
                if (furthest != null)
                {
                    Debug.Log("furthest district is " + furthest.m_districtInfo.m_districtName);
                    if (furthest.m_districtInfo.m_districtName == "New Jersey")
                    {
                        SwitchToTutorialPanel();
                    }
                    else if (furthest.m_districtInfo.m_districtName == "Bronx")
                    {
                        SwitchToBronxPanel();
                    }
                    else if (furthest.m_districtInfo.m_districtName == "Queens")
                    {
                        SwitchToQueensPanel();
                    }
                    else if (furthest.m_districtInfo.m_districtName == "Manhattan")
                    {
                        SwitchToManhattanPanel();
                    }
                    else if (furthest.m_districtInfo.m_districtName == "Brooklyn")
                    {
                        SwitchToBrooklynPanel();
                    }
                    else
                    {
                        Debug.LogWarning("campaign button pressed but invalid district name returned, check if any district names have been changed or added");
                    }
                }
                else
                {
                    Debug.LogWarning("campaign button pressed but furthest district null");
                }
            }

            else if (mainPanelManager.CurrentPanel.index == 3)
            {

                // m_current_mission is -1 until a mission is selected, and then nothing happens.
                int mission_index = districts[current_district].m_current_mission;
                if (mission_index >= 0)
                {
                    UISinglePlayerMission mission = districts[current_district].m_districtInfo.m_missions[mission_index];
                    if (!mission.IsLocked)
                    {
                        // On the first playthrough (GetPlaythroughNum returns 0), a mission
                        // flagged bSkipInventory starts at once with default units; in every other
                        // case the unit inventory panel opens.
                        if (mission.bSkipInventory && UISinglePlayerMission.GetPlaythroughNum() == 0)
                        {
                            gameSPMap.GetComponent<UISinglePlayerMap>().UseDefaultUnits();
                            gameSPMap.GetComponent<UISinglePlayerMap>().MissionStartPressed();
                        }
                        else
                      	    mainPanelManager.BringIn("UnitInventoryPanel");
						
                        DismissDistrictPanels();
                    }
                }

            }

            else
            {
                Debug.LogWarning("campaign button pressed but invalid panel state");
            }
        }
        else
        {
            // With no current panel, it brings in panel 1 and then CampaignPanel.
            Debug.LogWarning("campaign button pressed but current main panel is null!");
            mainPanelManager.BringIn(1);
            mainPanelManager.BringIn("CampaignPanel");
        }
    }

    /// <summary>
    /// Sets survival mode and places the survival mission on the map as its override mission before
    /// opening the inventory; OnBackPressed and SetDistrictSelection clear it again.
    /// </summary>
    public void OnSurvival()
    {
        m_bIsSurvivalMode = true;
        gameSPMap.GetComponent<UISinglePlayerMap>().m_overrideMission = m_survivalModeMission;
        mainPanelManager.BringIn("UnitInventoryPanel");
        
        
    }
    #endregion
}
