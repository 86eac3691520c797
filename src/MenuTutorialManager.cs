/*
 * Supplies condition checks and actions for a PlayMaker state machine that runs the menu
 * tutorials. When a check method finds its UI or player-state condition met, it closes the current
 * tutorial and sends NEXT_TUTORIAL, or PREV_TUTORIAL when the taxi setup is undone. The tutorial
 * to run is written into the machine's RequestedTutorialEvent string. It comes from a PlayerPrefs
 * request or from the MPTut and StoreTut progress values in the player's extra data. The static
 * Request and Check methods send NEW_TUTORIAL to an active tagged instance, and the setter methods
 * advance the progress values.
 */
using UnityEngine;

public class MenuTutorialManager : MonoBehaviour, IUIButtonResponder
{
    public PlayMakerFSM m_tutorialFSM;
    public MissionTutorial m_tutorial;
    public InventoryManager m_campaignInventoryMgr;
    public UICampaignPanelSelector m_campaignSelector;
    public UISlider m_slider;
    public UIScrollList m_top10;
    public UIPanelManager m_panelManager;
    public UIPanel m_leaderboardPanel;
    public string m_newUserTutorial = "TUTORIAL_MENU1";
    /// <summary>
    /// Slider value from the first check; -1 means no baseline has been taken yet.
    /// </summary>
    private float oldValue = -1f;

    public void CheckCopSelected()
    {
        foreach (IUIObject item in this.m_campaignInventoryMgr.m_inventoryIconDrop.m_droppedItems)
        {
            // A dropped unit counts as a cop when it has an attacker or melee component; the first
            // match advances the tutorial.
            if (((item != null) && (item.Data != null)) && (((item.Data as HumanBase).GetComponent<HumanBaseAttacker>() != null) || ((item.Data as HumanBase).GetComponent<HumanMeleeComponent>() != null)))
            {
                this.m_tutorial.CloseTutorial();
                this.m_tutorialFSM.Fsm.Event("NEXT_TUTORIAL");
                return;
            }
        }
    }

    public void CheckForInternet()
    {
        // Advances only when the device reports some network reachability.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            this.m_tutorialFSM.Fsm.Event("NEXT_TUTORIAL");
        }
    }

    public void CheckForLeaderboard()
    {
        // Advances while MPTut is 3 or less and the leaderboard panel is the current panel.
        if ((PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt() <= 3) && ((this.m_panelManager.CurrentPanel == this.m_leaderboardPanel) && (this.m_leaderboardPanel != null)))
        {
            this.m_tutorialFSM.Fsm.Event("NEXT_TUTORIAL");
        }
    }

    public void CheckInventoryActive()
    {
        if (this.m_campaignInventoryMgr.gameObject.active)
        {
            this.m_tutorial.CloseTutorial();
            this.m_tutorialFSM.Fsm.Event("NEXT_TUTORIAL");
        }
    }

    public void CheckOverrideMapID()
    {
        if (UIMapManager.Instance.m_overrideID > 0L)
        {
            this.m_tutorial.CloseTutorial();
            this.m_tutorialFSM.Fsm.Event("NEXT_TUTORIAL");
        }
    }

    public void CheckSliderChanged()
    {
        // The first call stores the baseline. Later calls advance once the value moves more than
        // 0.2 away from it, for example from 0.5 to 0.75.
        if (this.oldValue < 0f)
        {
            this.oldValue = this.m_slider.Value;
        }
        else if (Mathf.Abs(this.oldValue - this.m_slider.Value) > 0.2f)
        {
            this.m_tutorial.CloseTutorial();
            this.m_tutorialFSM.Fsm.Event("NEXT_TUTORIAL");
        }
    }

    public void CheckTaxiDeselected()
    {
        bool bHasATaxi = false;
        bool bHasAOtherUnit = false;
        foreach (IUIObject item in this.m_campaignInventoryMgr.m_inventoryIconDrop.m_droppedItems)
        {
            // Blockade units count as taxis. Other units count only if they have an attacker or
            // melee component, and are ignored otherwise.
            if (((item != null) && (item.Data != null)) && ((item.Data is HumanBlockade) || (((item.Data as HumanBase).GetComponent<HumanBaseAttacker>() != null) || ((item.Data as HumanBase).GetComponent<HumanMeleeComponent>() != null))))
            {
                if (item.Data is HumanBlockade)
                {
                    bHasATaxi = true;
                }
                else
                {
                    bHasAOtherUnit = true;
                }
            }
        }
        // Steps back unless both a taxi and another combat unit are dropped; an empty drop list
        // also steps back.
        if (!bHasAOtherUnit || !bHasATaxi)
        {
            this.m_tutorial.CloseTutorial();
            this.m_tutorialFSM.Fsm.Event("PREV_TUTORIAL");
        }
    }

    public void CheckTaxiSelected()
    {
        foreach (IUIObject item in this.m_campaignInventoryMgr.m_inventoryIconDrop.m_droppedItems)
        {
            if (((item != null) && (item.Data != null)) && (item.Data is HumanBlockade))
            {
                this.m_tutorial.CloseTutorial();
                this.m_tutorialFSM.Fsm.Event("NEXT_TUTORIAL");
                return;
            }
        }
    }

    public static void CheckNewTutorial()
    {
        GameObject t = GameObject.FindGameObjectWithTag("MenuTutorial");
        // Only an active object tagged MenuTutorial is used; otherwise the call does nothing.
        if ((t != null) && t.active)
        {
            MenuTutorialManager mtm = t.GetComponent<MenuTutorialManager>();
            mtm.m_campaignSelector.CheckForCampaignDirect();
            // Rerunning Start recomputes the requested tutorial from the current progress values
            // before NEW_TUTORIAL is sent.
            mtm.Start();
            mtm.m_tutorialFSM.Fsm.Event("NEW_TUTORIAL");
        }
    }

    public static void ClearRequestedTutorial()
    {
        // Without the stored request, Start falls back to the progress values alone.
        PlayerPrefs.DeleteKey("Debug_reqMenuTut");
        Debug.Log("Cleard pending Req");
    }

    public void OnUIButtonPressed(int buttonID)
    {
        this.m_tutorial.CloseTutorial();
        // Button 100 is ignored while offline. Any other ID sends OnButton plus the ID, such as
        // OnButton3, and the tutorial closes in both cases.
        if ((buttonID != 100) || (Application.internetReachability != NetworkReachability.NotReachable))
        {
            this.m_tutorialFSM.Fsm.Event("OnButton" + buttonID);
        }
    }

    public void PointAtCop()
    {
        // Selects the Cop_1 entry in the inventory before pointing at it; nothing happens if that
        // entry is not listed.
        IUIListObject item = this.m_campaignInventoryMgr.FindUnitInListByName("Cop_1");
        if (item != null)
        {
            UIButton button = item.gameObject.GetComponentInChildren<UIButton>();
            this.m_campaignInventoryMgr.OnUnitSelected(button);
            this.m_tutorial.PointAtObject(item.gameObject);
        }
    }

    public void PointAtTaxiInInventory()
    {
        IUIListObject item = this.m_campaignInventoryMgr.FindUnitInListByName("Taxi_1");
        if (item != null)
        {
            this.m_tutorial.PointAtObject(item.gameObject);
        }
    }

    public void PointAtTopPlayer()
    {
        // Waits until the top-10 list has entries, then points at the first one and advances.
        if (this.m_top10.Count > 0)
        {
            this.m_tutorial.PointAtObject(this.m_top10.GetItem(0).gameObject);
            this.m_tutorialFSM.Fsm.Event("NEXT_TUTORIAL");
        }
    }

    public static void RequestTutorial(string tutorialEventName)
    {
        // The request is stored first, so a later Start still finds it even if no active manager
        // receives it now.
        PlayerPrefs.SetString("Debug_reqMenuTut", tutorialEventName);
        GameObject t = GameObject.FindGameObjectWithTag("MenuTutorial");
        if ((t != null) && t.active)
        {
            MenuTutorialManager mtm = t.GetComponent<MenuTutorialManager>();
            mtm.OnNewRequest(tutorialEventName);
            mtm.m_tutorialFSM.Fsm.Event("NEW_TUTORIAL");
        }
    }

    public static void RequestTutorialFromEditor(string tutorialEventName)
    {
        // Only stores the request, which takes effect at the next Start.
        PlayerPrefs.SetString("Debug_reqMenuTut", tutorialEventName);
    }

    public void SetMPTutorial2Done()
    {
        PlayerUser.Instance.PlayerData["extra"]["MPTut"].SetValue(4);
    }

    /// <summary>
    /// Start runs TUTORIAL_MP at MPTut 2 and TUTORIAL_MP2 at MPTut 3, so setting 3 and then 4 moves
    /// past each one.
    /// </summary>
    public void SetMPTutorialDone()
    {
        PlayerUser.Instance.PlayerData["extra"]["MPTut"].SetValue(3);
    }

    public void SetTaxiTutorialDone()
    {
        // Replaces the StoreTut value, which Start checks for 2 to choose TUTORIAL_TAXI.
        PlayerUser.Instance.PlayerData["extra"]["StoreTut"].SetValue(string.Empty);
    }

    private void Start()
    {
        string req = PlayerPrefs.GetString("Debug_reqMenuTut", string.Empty);
        // Progress values override a stored request and are checked in the order MPTut 2, MPTut 3,
        // StoreTut 2; for example, MPTut 2 selects TUTORIAL_MP even when a request was stored.
        if (PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt() == 2)
        {
            req = "TUTORIAL_MP";
        }
        else if (PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt() == 3)
        {
            req = "TUTORIAL_MP2";
        }
        else if (PlayerUser.Instance.PlayerData["extra"]["StoreTut"].AsInt() == 2)
        {
            req = "TUTORIAL_TAXI";
        }
        // With no request and no matching progress value, the machine's string is left unchanged.
        if (req.Length > 0)
        {
            this.OnNewRequest(req);
        }
    }

    protected void OnNewRequest(string inRequest)
    {
        this.m_tutorialFSM.Fsm.GetFsmString("RequestedTutorialEvent").Value = inRequest;
    }
}
