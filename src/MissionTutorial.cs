using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Mission tutorial controller.  Supplied a set of strings, it will open with the first and reveal them
/// in sequence as the user accepts (clicks).  Determines when to launch its panel manager
/// </summary>
public class MissionTutorial : MonoBehaviour
{
	[System.Serializable]
	public class TutorialInfo
	{
		// the tutorial text to display
		public LocalizedString m_tutorialString;
		
		// window position for the panel
		public Vector3		  m_windowPos;

		// this tutorial has an OK button
		public bool			  m_bOKButton;

		// use a sprite given a 3d position, draw a line that follows
		public Texture2D 	  m_image;

		// extra big font cause the quote is so long...	
		public bool 		  m_bEnormous;
	}
	
	protected class LineInfo
	{
		// current or next line target
		public Transform m_pointTarget;
		// next line point by position
		public Vector3   m_pointPos;
	}
	
	// accessible from prefab
	public TutorialInfo[] m_tutorials;
	
	// all the text that gets put into the system
	public SpriteText[] m_tutorialTextObjects;

	// set to change to the skycam at various points
	public GameObject m_worldMapCameraObject;
	
	public SimpleSprite[] m_tutImages;

	public bool 		  m_bIgnoreSkycam;
	
	// convert
	private Camera            m_worldMapCamera;
	
	// state machine talks to it and handles our messages
	private PlayMakerFSM 	  m_FSM;
	
	// manages the in/out of panels
	private UIPanelManager    m_panelMgr;
	
	// the camera for this level
	private GameObject 		  m_camera;

	// lines to draw (if there are any)
	private List<LineInfo>	  m_currLines = null;
	
	private List<LineInfo>	  m_nextLines = null;
	
	// current tutorial we're operating on
	private int				  m_tutorialIdx = -1;
	// requested tutorial to switch to (especially after closing 
	private int 			  m_reqTutorialIdx = -1;
	
	// line 'draw' object
	private List<LineRenderer>	   m_lines = new List<LineRenderer>();
	
	// default focus position
	public float			  m_defaultCameraFocusOffset = 10f;
	
	// saved position of camera in case we 'pan'
	private Vector3			  storedTargetPos;
	private bool			  m_bChangedCamera = false;
	
	// don't allow strange state to occur
	private bool			  m_bClosing = false;

	private GameObject		  m_loadingObj;

	void Start()
	{
		m_FSM = GetComponent<PlayMakerFSM>();
		m_panelMgr = GetComponent<UIPanelManager>();
		
		// shut off the game input
		if (!m_bIgnoreSkycam)
		{
			m_FSM.enabled = false;
		}
		
		// sadly could be/find null here... race condition
		m_loadingObj = GameObject.FindGameObjectWithTag("Loading");
		
		// line obj just attached to this instance
		m_lines.Add(GetComponentInChildren<LineRenderer>());
		
		// suppresses the unlock showing in GameOverPanel
		SPResults.m_bSuppressUnlocks = false;

	}
	
	// transition complete notification, is refiring multiple times
	void TutTransitionCompleteDelegate(UIPanelBase panel, EZTransition transition)
	{
		m_bClosing = false;
		// we have switched over
		m_tutorialIdx = m_reqTutorialIdx;
		m_reqTutorialIdx = -1;
		
		if (m_bChangedCamera && panel != null)
		{
			m_bChangedCamera = false;
			m_camera.GetComponent<SkyCam>().SetTargetPos(storedTargetPos);
		}
		
		// if we're closing, don't open anything
		if (m_tutorialIdx < 0)
			return;

		// move the position of the panel
		if (m_tutorialIdx < m_tutorials.Length)
			transform.position = m_tutorials[m_tutorialIdx].m_windowPos;
		
		string tutText = "";

		if (m_tutorialIdx < m_tutorials.Length)
			tutText = m_tutorials[m_tutorialIdx].m_tutorialString.ToString();
		else
			tutText = "[INVALID TUTORIAL TEXT ID " + m_tutorialIdx + "]";
		
		foreach (var tutTxt in m_tutorialTextObjects)
			tutTxt.Text = tutText;
		
		if (m_tutorialIdx < m_tutorials.Length)
		{
			// anonymous tracking so we can see which tutorials we're getting
			// thru in each mission
	    	Dictionary<string,string> eventdata = new Dictionary<string, string>();
			eventdata.Add("popup", Application.loadedLevelName + "_"+m_tutorialIdx);
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel("Tutorial_Popup",eventdata, true);
			
			// do we have an image?  process, but only if we're switching to another state
			if (m_tutorials[m_tutorialIdx].m_image != null)
			{
				// if we have images, update them
				foreach (var sprite in m_tutImages)
				{
					if (sprite != null)
					{		
						sprite.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
						sprite.renderer.material.mainTexture = m_tutorials[m_tutorialIdx].m_image;
					}
				}
			}
			else
			{
				// otherwise deactivate, many still point too
				foreach (var sprite in m_tutImages)
					if (sprite != null)
						sprite.transform.localScale = new Vector3(0.0f,0.0f,0.0f);
			}
			
			// dependent on whether we use buttons or not...
			if (m_tutorials[m_tutorialIdx].m_bEnormous)
				m_panelMgr.BringIn(4, UIPanelManager.MENU_DIRECTION.Forwards);
			else if (!m_tutorials[m_tutorialIdx].m_bOKButton)
			{
				// use the panel with no buttons
				if (tutText.Length > 85 || m_tutorials[m_tutorialIdx].m_image != null) 
					m_panelMgr.BringIn(2, UIPanelManager.MENU_DIRECTION.Forwards);
				else
					m_panelMgr.BringIn(3, UIPanelManager.MENU_DIRECTION.Forwards);
			}
			else
			{
				if (tutText.Length > 85 || m_tutorials[m_tutorialIdx].m_image != null) 
					m_panelMgr.BringIn(1, UIPanelManager.MENU_DIRECTION.Forwards);
				else
					m_panelMgr.BringIn(0, UIPanelManager.MENU_DIRECTION.Forwards);
			}
		}
		
		// swap to active lines and remove pending
		m_currLines = m_nextLines;
		m_nextLines = null;
	}
	
	// draw our lines
	void Update()
	{
		// loading won't let us do anything...
		if (m_loadingObj != null)
			return;
		
		// forcibly remove input controls if this tutorial is running...

		if (!m_bIgnoreSkycam)
		{
			// go find our camera if needed
			if (m_camera == null)
			{
				// grab the QAR 'not'???
				var cams = GameObject.FindGameObjectsWithTag("MainCamera");
				
				// find our skycam and attach it to our FSM
				foreach (var ccam in cams)
				{
					if (ccam.GetComponent<SkyCam>() != null)
					{
						m_camera = ccam;
						m_FSM.Fsm.GetFsmGameObject("GameCamera").Value = m_camera;
						m_FSM.enabled = true;
					}
				}
				
				// nothing to do, wait for SkyCam
				if (m_camera == null)
					return;
			}
			else if (m_bChangedCamera)
			{
				// lag by one frame...?
				m_camera.GetComponent<SkyCam>().ManualUpdate(1f/30f);
			}
		}
		
		// shut off if closing
		if (m_currLines != null && !m_bClosing)
		{
			// create more if needed for line reqs
			while (m_lines.Count < m_currLines.Count)
			{
				var lineObj = Instantiate(m_lines[0].gameObject) as GameObject;
				m_lines.Add(lineObj.GetComponent<LineRenderer>());
			}
			
			for (int i = 0; i < m_currLines.Count; i++)
			{
				var line = m_currLines[i];
				
				// calculate our endpt
				Vector3 pt;
				
				// first try to point at an object
				if (line.m_pointTarget != null)
				{
					pt = line.m_pointTarget.position;
					
					// unless our target is on layer 9 or 14, convert into HUD location
					int layer = line.m_pointTarget.gameObject.layer;
					if (layer != 9 && layer != 14)
					{
						// quick and dirty: convert via the camera...
						if (m_worldMapCameraObject != null)
						{
							if (m_worldMapCamera == null)
								m_worldMapCamera = m_worldMapCameraObject.GetComponent(typeof(Camera)) as Camera;

							var screenPt = Camera.main.WorldToScreenPoint(pt);
							var hudPt    = m_worldMapCamera.ScreenToWorldPoint(screenPt);
							
							pt = hudPt;
						}
						else
						{
							// use the last dependency on HUDManager
							pt = HUDManager.WorldToHUDPosition(pt);
							pt += HUDManager.Hud.transform.position;
						}
						
						// clamp below the tutorial window
						pt.z = Mathf.Max(pt.z, transform.position.z+0.5f);
					}
					else
					{
						// clamp directly above...
						pt.z = transform.position.z + 0.5f;
					}
				}
				else
				{
					// otherwise use the raw pos
					pt = line.m_pointPos;
				}
				
				// create or move our end line sections to from the tutorial window to that point
				m_lines[i].enabled = true;
				m_lines[i].SetPosition(0, transform.position);
				m_lines[i].SetPosition(1, pt);
			}
		}
		
	}
	

	
	// close the controls
	public void CloseTutorial()
	{
		// just get out
		if (m_bClosing)
			return;
			
		// let the user know we're closed
		m_tutorialIdx = -1;

		// no lines
		foreach (var line in m_lines)
			line.enabled = false;
	
		// remote the details
		m_currLines = null;

		if (m_panelMgr != null && m_panelMgr.CurrentPanel)
		{
			JALVANEXFlurry.EndTimedEvent("Tutorial_Popup");
			m_panelMgr.CurrentPanel.AddTempTransitionDelegate(TutTransitionCompleteDelegate);
			m_bClosing = true;
			m_panelMgr.Dismiss();
		}
	
	}

	// open the tutorial at the window with the supplied text
	public void SetTutorialText(int which)
	{
		// connect to hud cam
		foreach (var oneTut in m_tutorialTextObjects)
		{
			if (oneTut.renderCamera == null) 
			{
				var hudcam = GameObject.FindGameObjectWithTag("HUDCamera");
				if (hudcam != null)
				{
					var cam = hudcam.GetComponent<Camera>();
					oneTut.RenderCamera = cam;
					m_panelMgr.transform.FindChild("TutorialPanel").GetComponent<GameInputUIBlocker>().SetCamera(cam);
				}
			}
		}
		
		m_reqTutorialIdx = which;
		
		// if there is a tutorial active...
		if (m_panelMgr.CurrentPanel != null)
		{	
			// if we're showing nothing, don't close the current...
			CloseTutorial();
		}
		else
		{
			// otherwise emulate forward transition
			TutTransitionCompleteDelegate(null,null);
		}
	}
	
	// sets up a line for you, using the supplied point
	public void PointAtLocation()
	{
		var info = new LineInfo();
		info.m_pointPos = m_FSM.Fsm.GetFsmVector3("PointAtLocation").Value;
		if (m_nextLines == null)
			m_nextLines = new List<LineInfo>();
		
		m_nextLines.Add(info);
	}

	// sets up a line for you, using the supplied point
	public void PointAtObject(GameObject go)
	{
		if (go == null)
			return;
            
		var info = new LineInfo();
		info.m_pointTarget = go.transform;
		if (m_nextLines == null)
			m_nextLines = new List<LineInfo>();

		m_nextLines.Add(info);
	}
	
	// focus on object for a time
	public void CameraFocusOnObjectNoReturn(GameObject go)
	{
		if (m_camera != null && go != null)
		{
			// clear here, replace only for no return focus
			var cam = m_camera.GetComponent<SkyCam>();
			CameraFocusOnObject(go);
			storedTargetPos = cam.TargetPosition;
		}
	}
	
	// snap the camera to the supplied object and store away so we can return later
	public void CameraFocusOnObject(GameObject go)
	{
		// just kick the the target into our FSM
		if (m_camera != null && go != null)
		{
			// clear here, replace only for no return focus
			var cam = m_camera.GetComponent<SkyCam>();
			storedTargetPos = cam.TargetPosition;
			
			Vector3 endPos = go.transform.position;
			float yOffset = m_FSM.Fsm.GetFsmFloat("CameraFocusYOffset").Value;
			if (yOffset != 0.0f)
				endPos.y += yOffset;
			else
				endPos.y += m_defaultCameraFocusOffset;
			
			cam.SetTargetPos(endPos);
			m_bChangedCamera = true;
		}
		
	}
	

    /// <summary>
    /// Counts the number of humans that are not VIPs and puts the result
    /// into the FSM variable that should have been set to GameObject from the
    /// level.
    /// </summary>
    void GetHumanUnitNotVIPsCount()
    {
        m_FSM.Fsm.GetFsmInt("HumanNotVIPCount").Value = LevelSetup.theLevel.m_TotalHumans;
    }
	
	/// <summary>
	/// Pause the level's game timer.
	/// </summary>
	public void PauseGameTimer()
	{
		if (LevelSetup.theLevel == null)
		{
			Dictionary<string,string> eventdata = new Dictionary<string, string>();
			eventdata.Add("error", "Tutorial.PauseGameTimer - No level");
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel("Error_Log", eventdata, false);
			return;
		}
		LevelSetup.theLevel.m_bPauseTimer = true;
	}
	
	/// <summary>
	/// Unpauses the game timer.
	/// </summary>
	public void UpauseGameTimer()
	{
		LevelSetup.theLevel.m_bPauseTimer = false;
	}
	
	private HUDVIPSelector[] vipButtons;
	
	/// <summary>
	/// Hides the VIP panel.
	/// </summary>
	public void HideVIPPanel()
	{
		vipButtons = GameObject.FindObjectsOfType(typeof(HUDVIPSelector)) as HUDVIPSelector[];
		
		foreach (HUDVIPSelector h in vipButtons)
		{
			h.gameObject.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// Shows the VIP panel.
	/// </summary>
	public void ShowVIPPanel()
	{
		foreach (HUDVIPSelector h in vipButtons)
		{
			h.gameObject.SetActiveRecursively(true);
		}
	}
	
	/// <summary>
	/// Hides the unit placement buttons panel.
	/// </summary>
	public void HideUnitButtons()
	{
		if (HumanPlacement.Instance == null)
		{
			Dictionary<string,string> eventdata = new Dictionary<string, string>();
			eventdata.Add("error", "Tutorial.HideUnitButtons - No HumanPlacement");
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel("Error_Log", eventdata, false);
			return;
		}
		foreach (UIButton b in HumanPlacement.Instance.m_HUDUnitButtons)
		{
			b.gameObject.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// Shows the unit placement buttons panel.
	/// </summary>
	public void ShowUnitButtons()
	{
		if (HumanPlacement.Instance == null)
		{
			Dictionary<string,string> eventdata = new Dictionary<string, string>();
			eventdata.Add("error", "Tutorial.ShowUnitButtons - No HumanPlacement");
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel("Error_Log", eventdata, false);
			return;
		}
		foreach (UIButton b in HumanPlacement.Instance.m_HUDUnitButtons)
		{
			b.gameObject.SetActiveRecursively(true);
		}
		HumanPlacement.Instance.UpdateFunds(0);
	}
	
	HUDVIPSelector m_hijaackedVIP;
	
	/// <summary>
	/// Hijaacks the VIP buttons panel a bit for the tutorials.
	/// </summary>
	public void HijaackVIPPanel()
	{
		// take over the first acquired VIP's button
		HUDVIPSelector[] vipButtons = GameObject.FindObjectsOfType(typeof(HUDVIPSelector)) as HUDVIPSelector[];
		foreach (HUDVIPSelector s in vipButtons)
		{
			if (s.m_bVIPAcquired)
			{
				m_hijaackedVIP = s;
			
				UIButton clickMe = s.GetComponent<UIButton>();
				clickMe.methodToInvoke = "PressedHijaackedVIPPanel";
                clickMe.scriptWithMethodToInvoke = this;
				
				
				PointAtObject(s.gameObject);
				return;
		    }
			
		}
	
		return;
	}
	
	public void PressedHijaackedVIPPanel()
	{
		CloseTutorial();
		m_FSM.Fsm.Event("NEXT_TUTORIAL");
		m_hijaackedVIP.ButtonPressed();
		
		UIButton clickMe = m_hijaackedVIP.GetComponent<UIButton>();
		clickMe.methodToInvoke = "ButtonPressed";
        clickMe.scriptWithMethodToInvoke = m_hijaackedVIP;
	}

    /// <summary>
    /// Checks whether the player has placed an attacker.  Also, if the level's total humans is 
    /// greater than 0 then the player has placed at least one unit which is all we really need to care about.  
    /// Once they have, shut down the tutorial.
    /// </summary>
    public void CheckPlacedAttacker()
	{
		if (LevelSetup.theLevel.m_TotalHumans > 0)
		{
			PlayerUser.Instance.PlayerData["extra"]["sawIntro"].SetValue(1);
        	CloseTutorial();
			m_FSM.Fsm.Event("NEXT_TUTORIAL");
		}
	}
	
	// gets the cop inventory slot
	public void PointAtCopInventory()
	{
		foreach (UIButton b in HumanPlacement.Instance.m_HUDUnitButtons)
		{
			HumanBase human = b.Data as HumanBase;
			if (human.name == "Cop_1")
			{
				PointAtObject(b.gameObject);
				return;
			}
		}
	}
	public void PointAtTaxiInventory()
	{
		foreach (UIButton b in HumanPlacement.Instance.m_HUDUnitButtons)
		{
			HumanBase human = b.Data as HumanBase;
			if (human.name == "Taxi_1")
			{
				PointAtObject(b.gameObject);
				return;
			}
		}
	}

    /// <summary>
    /// A blockade has been placed in the level, highlight it.
    /// </summary>
    public void PointAtPlacedBlockade()
    {
        HumanBlockade[] blockades = GameObject.FindObjectsOfType(typeof(HumanBlockade)) as HumanBlockade[];
        foreach (HumanBlockade o in blockades)
        {
            if (o != null && o.m_bPlacementCommitted)
            {
                PointAtObject(o.gameObject);
                return;
            }
        }
    }
	
	/// <summary>
	/// Shuts off the tutorial if a blockade is found to be placed.
	/// </summary>
	public void CheckPlacedBlockade()
	{
		HumanBlockade placedCar = GameObject.FindObjectOfType(typeof(HumanBlockade)) as HumanBlockade;
		if (placedCar != null && placedCar.m_bPlacementCommitted)
		{
			CloseTutorial();
			m_FSM.Fsm.Event("NEXT_TUTORIAL");
			return;
		}		
	}
	
	// only do stuff if we've placed the car...
	Vector3 pos = Vector3.zero, pos2 = Vector3.zero;
	public void CheckVIPMoved()
	{
		HumanVIP vip1 = LevelSetup.theLevel.GetVIP(0);
		HumanVIP vip2 = LevelSetup.theLevel.GetVIP(1);
		
		// start the first time
		if (pos == Vector3.zero)
		{
			pos = vip1.transform.position;
			if (vip2 != null)
				pos2 = vip2.transform.position;
			
			return;
		}
		
		// wait until VIPs are going
		if (!vip1.GetComponent<HumanVIP>().enabled)
			return;
		if (vip2 != null)
			if (!vip2.GetComponent<HumanVIP>().enabled)
				return;
		
		Vector3 v1dir = vip1.transform.position - pos;
		Vector3 v2dir = Vector3.zero;
		if (vip2 != null)
			v2dir = vip2.transform.position - pos2;
		
		if ((v1dir.magnitude > 5.0f) && (vip2 == null || v2dir.magnitude > 5.0f))
		{
			// just go
			CloseTutorial();
			m_FSM.Fsm.Event("NEXT_TUTORIAL");
		}
	}

    /// <summary>
    /// Checks for instabuy proxy.  We have to check for one specifically because
    /// there are other placement proxies used in all other aspects of the game.
    /// This tutorial only cares about the instabuy.
    /// </summary>
    public void CheckForInstabuyProxy()
	{
        // Shut off the tutorial if the player instabought a unit
		if (GameObject.FindObjectOfType(typeof(Power_PlacementProxy)) != null)
		{
			CloseTutorial();
			m_FSM.Fsm.Event("NEXT_TUTORIAL");
		}		
	}

    /// <summary>
    /// Checks for setup done.  If the level's time is past during setup then
    /// shut off the tutorial.  The system will turn on the countdown timer eventually.
    /// </summary>
    public void CheckForSetupDone()
	{
		if (LevelSetup.theLevel.RemainingTimeToInvasion > 0.0f)
			return;
			
        CloseTutorial();
		m_FSM.Fsm.Event("NEXT_TUTORIAL");
	}
	
	public void OneTimeTaxi()
	{
		bool saveTaxi4 = PlayerUser.Instance.PlayerData["extra"]["_finLvl_Tutorial_4_gameplay"].AsBool();
		if (saveTaxi4)
			m_FSM.Fsm.Event("SKIP_TUTORIAL");
	}

    /// <summary>
    /// Checks that a taxi has been selected OR that a taxi has already been placed.  
    /// If either situation exists then the player has completed the tutorial and we
    /// shut it off.
    /// </summary>
    public void CheckForTaxiSelected()
	{
		var selected = HumanPlacement.Instance.GetSelectedUnit();
		if ( selected is HumanBlockade )
		{
			CloseTutorial();
			m_FSM.Fsm.Event("TAXI_SELECTED");
		}
		else
		{
			HumanBlockade[] blockades = GameObject.FindObjectsOfType(typeof(HumanBlockade)) as HumanBlockade[];
			foreach (HumanBlockade o in blockades)
			{
				if (o != null && o.IsBlockadeOnFire)
				{
					CloseTutorial();
					m_FSM.Fsm.Event("TAXI_SELECTED");
					return;
				}
			}
		}
		
	}

    /// <summary>
    /// Shuts off the tutorial when the player has been shown how to make a taxi blockade
    /// by igniting a placed blockade.
    /// </summary>
    public void CheckForCarFire()
	{
		// safe if has been set off earlier when it first becomes selected
		HumanBlockade[] blockades = GameObject.FindObjectsOfType(typeof(HumanBlockade)) as HumanBlockade[];
		foreach (HumanBlockade b in blockades)
		{
			if (b != null && b.IsBlockadeOnFire)
			{
				m_FSM.Fsm.Event("NEXT_TUTORIAL");
				return;
			}
		}

		var selected = HumanPlacement.Instance.GetSelectedUnit();
		if ( !(selected is HumanBlockade) )
		{
			m_FSM.Fsm.Event("TAXI_SELECTED");
		}
		
		return;		
	}

    /// <summary>
    /// Checks for upgraded unit.  Shuts off the tutorial when an upgraded unit has been spotted.
    /// </summary>
    public void CheckForUpgradedUnit()
	{
		if (LevelSetup.theLevel.m_TotalHumansUpgraded > 0)
		{
			CloseTutorial();
			m_FSM.Fsm.Event("NEXT_TUTORIAL");
		}		
	}

    /// <summary>
    /// Returns to main menu.
    /// </summary>
    public void ReturnToMainMenu()
	{
		LoadingHelpers.ReturnToMain();
    }

    /// <summary>
    /// Starts the first level multiplayer tutorial. This just sets a preference so that when the
    /// store tutorial is starting it stops at the first MP tutorial step.
    /// </summary>
    public void StartMPTutorial()
    {
        if (PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt() <= 0)
        {
            PlayerUser.Instance.PlayerData["extra"]["MPTut"].SetValue(1);
        }
    }

    /// <summary>
    /// Marks the store tutorial as started in the player's profile.
    /// </summary>
    public void StartCabStoreTutorial()
	{
		var prefs = PlayerUser.Instance.PlayerData;
	    prefs["extra"]["StoreTut"].SetValue(1);
    }
	
	public void PointAtSPResultsUnlocked()
	{
	}
	
	// points to the store button on
	public void PointAtSPResultsStoreButton()
	{
		PointAtObject(SPResults.Instance.transform.FindChild("GameOverSP_PanelMgr/Winner/BUTTONS/storeButtonEZPlace/StoreButton").gameObject);
	}
	
	// forcibly stop that due to callback...
	public void ForceHideSPResultsStoreButton()
	{
		SPResults.Instance.transform.FindChild("GameOverSP_PanelMgr/Winner/BUTTONS/storeButtonEZPlace/StoreButton").gameObject.SetActiveRecursively(false);
	}
	
	public void SuppressUnlockMessages()
	{
		SPResults.m_bSuppressUnlocks = true;
	}
	
	#region level event emulations

    /// <summary>
    /// "Countdown" button no longer works (as defined in FSM_Action_CountdownTimer() when called from here).
    /// </summary>
    public void DisableReadyButton()
	{
		HUDManager.Hud.m_HUDCountdownButton.controlIsEnabled = false;
		
		// remove the pulsating -before- transition...
		PulsateScale scale = HUDManager.Hud.m_HUDCountdownButton.GetComponent<PulsateScale>();
		if (scale != null)
	 		scale.enabled = false;
		
		HumanPlacement.Instance.m_bSellingDisabled = true;
    }

    /// <summary>
    /// Turns on the "Countdown" button again.
    /// </summary>
    public void EnableReadyButton()
	{
		HUDManager.Hud.m_HUDCountdownButton.controlIsEnabled = true;
		
		// restore the pulsating
		PulsateScale scale = HUDManager.Hud.m_HUDCountdownButton.GetComponent<PulsateScale>();
		if (scale != null)
	 		scale.enabled = true;
		
		HumanPlacement.Instance.m_bSellingDisabled = false;
    }

    public void GiftTaxi()
    {
        InfectedObjectCatalogue.UnitInfo taxiInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo("Taxi_1");
        if (taxiInfo.CurrentConsumableCount == 0)
        {
            taxiInfo.CurrentConsumableCount = taxiInfo.CurrentConsumableCount + 1;
        }
    }

    /// <summary>
    /// Points at an MP opponent.  We pick the middle one because we really don't
    /// care who it is.
    /// </summary>
    public void PointAtMPOpponent()
	{
		// as long as we have a list that has something to point at...
		if (HUDManager.Hud.m_MPOpponents != null && HUDManager.Hud.m_MPOpponents.Count > 0)
		{
			// point at the middle opponent
			PointAtObject(HUDManager.Hud.m_MPOpponents[HUDManager.Hud.m_MPOpponents.Count/2].gameObject);
		}
	}

    /// <summary>
    /// Sets the in-game multiplayer tutorial as done in the player's profile.
    /// </summary>
    public void SetIngameMPDone()
	{
        var prefs = PlayerUser.Instance.PlayerData;
        prefs["extra"]["IGMPTut"].SetValue(1);
	}
	#endregion
}
