/*
 * Holds the handlers for the debug menu buttons. Most of them flip a global debug flag, call a
 * player or content singleton, or log state. Only the ad-video test keeps state between calls: a
 * flag that blocks a second video until the first one reports that it ended.
 */
using UnityEngine;
using LitJson;

// debug features really only used in the menus, not worth getting a whole script for individual panels.
public class Debug_TestFeatures : MonoBehaviour
{
    public SpriteText m_tokText;

    void Start()
    {
	}

    void OnPanelEnable() 
    {
        // Refreshes the token text every time the panel is enabled, not just once, so it shows the
        // current login.
        m_tokText.Text = PlayerUser.Instance.Token;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Set to false while a test video is showing and set back to true in OnVideoEnded, whether the
    /// video played or failed.
    /// </summary>
    private bool notYetPlayed = true;

    void OnTestFriendInviteSuccess()
    {
    }

    void OnTestSocialPost()
    {
    }

    void OnTestAchievement()
    {
    }

    void OnTestFBLogin()
    {
        Debug.Log("FBLogin, test");
        PlayerUser.Instance.FaceBookLogin();
    }

    void PlayHavenDismissed()
    {
        Debug.Log("PlayHaven done");
    }

    void PlayHavenError(JsonData data)
    {
        Debug.Log("PlayHavenError: " + data.ToString());
    }

    public void HandleReward(JsonData rewardData)
    {
        // Reads the name, quantity and receipt fields from the reward data and only shows them in
        // an alert. No reward is granted here.
        string name = (string)rewardData["name"];
        int quantity = (int)rewardData["quantity"];
        string receipt = (string)rewardData["receipt"];

        AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton("Got PH reward " + name, 
            "qty:" + quantity + "  receipt:" + receipt, "OK");
    }

    void OnTestPlayHaven()
    {
    }

    void OnTestLocalNotification()
    {
    }


    void OnTestRemoteVideo()
    {
    }

    void OnTestLabDLC()
    {
        MktCatalogueDLC.StartDLCDownload(
            "http://dlc.example/infected_test/dlc_cat_test.bundle",
            1); // beta one	
    }

    void OnTestLabDLCInvalidate()
    {
        BundleLoader.Instance.InvalidateCache();
        AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton("OK. deleted cached DLC", string.Empty, "OK thanks man");
    }


    void OnTestForceUpgrade()
    {
        PlayerUser.Instance.ForceUpgrade();
    }

    void OnUnlockAllUnits() 
    {
        InfectedDebug.m_bUnlockAllUnits = true;
    }

    void OnMakeAllUnitsAvailable()
    {
        InfectedDebug.m_bAllUnitsAvailable = true;
    }


    /// <summary>
    /// Only logs the lock state of each district and mission in the catalogue. Nothing is changed.
    /// </summary>
    void PrintAllLevelStatus()
    {
        Debug.Log("PrintAllLevelStatus");
        InfectedObjectCatalogue cat = SingletonResource<InfectedObjectCatalogue>.Instance;
        foreach (DistrictInfo dinfo in cat.m_missionDistricts)
        {
            Debug.Log("District " + dinfo.m_districtName + (dinfo.IsLocked() ? " (locked)" : " (unlocked)"));

            for (int midx = 0; midx < dinfo.m_missions.Length; ++midx)
            {
                UISinglePlayerMission mission = dinfo.m_missions[midx];
                Debug.Log("mission " + midx + " " + mission.m_missionName + (mission.IsLocked ? " (locked)" : " (unlocked)"));
            }
        }
    }

    /// <summary>
    /// Unlocks only the districts whose UISinglePlayerDistrict objects exist in the loaded scene,
    /// together with every mission in them. Districts that are not on screen are left as they are.
    /// </summary>
    void OnUnlockAllLevels()
    {
        // find level select so we can get districts
        UISinglePlayerDistrict[] districts = FindObjectsOfType(typeof(UISinglePlayerDistrict)) as UISinglePlayerDistrict[];

        foreach (UISinglePlayerDistrict district in districts)
        {
            district.m_districtInfo.SetLocked(false);
            foreach (UISinglePlayerMission mission in district.m_districtInfo.m_missions)
            {
                Debug.Log("unlocking mission " + mission.m_missionName);
                mission.SetLocked(false);
            }
        }
    }

    void OnToggleOnscreenLog()
    {
        OnscreenLog.m_bEnableLog = !OnscreenLog.m_bEnableLog;
    }

    void OnLogoutButtonPressed()
    {
        // clear all data stored for a user
        PlayerUser.Instance.Clear();

        // reload the login scene
        Application.LoadLevel("intro_login");
    }

    void OnEnableMP()
    {
        // Marks the multiplayer tutorial as accepted in the player data, so it counts as done.
        PlayerUser.Instance.PlayerData["extra"]["MPTut"].SetValue((int)PlayerMarketTransaction.TutorialResult.ACCEPTED);
    }

    void OnTestAdColony() 
    {
        // Plays only when no earlier video is still pending and the controller reports that the
        // zone is ready. Otherwise a button press is silently ignored.
        if (notYetPlayed) {
            Debug.Log("[AC] Checking adcolony status...");
            if(AdColonyControllerScript.isReady(Infected_Ext_Keys.AdColony_zoneId)) {
                Debug.Log("[AC] ...ready. Playing.");
                notYetPlayed = false;
                AdColonyControllerScript.showVideo(OnVideoEnded, Infected_Ext_Keys.AdColony_zoneId);
            }
        }
    }
    
    
    public void OnVideoEnded(string zone, bool playedSuccessfully) {
        if (playedSuccessfully) {
            notYetPlayed = true;
            Debug.Log("[AC] Video finished playing for zone " + zone);
            // The builder's capacity of 256 is passed as the buffer size, so the controller can
            // write the currency name into it.
            System.Text.StringBuilder currencyName = new System.Text.StringBuilder(256);
            AdColonyControllerScript.getAwardCurrency(zone, currencyName, currencyName.Capacity);
            Debug.Log("[AC] Awarded " + AdColonyControllerScript.getAwardAmount(zone) + " " + currencyName.ToString());
        } else {
            notYetPlayed = true;
            Debug.Log("[AC] Video failed to play for zone " + zone);
        }
    }
    
}
