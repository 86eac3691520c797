/*
 * Drives the world-map screen: it shows the player's infection dots, multiplayer lobby opponents
 * and challenge markers on a map, and routes map and panel input. Start wires delegates and queues
 * intro panels, OnEnable and OnDisable install and remove the map input responder, and Update
 * keeps the lobby UI, opponent icons, camera target and infection polling current each frame.
 * Infection data arrives through GetInfectionsTransaction and GetInfectionsResponse, which place
 * dots from a reusable pool under one shared "dots" parent, keep a cached whole-world set beside
 * the current view's set, and re-apply the date slider filter. The camera's target is saved in
 * m_savedCameraTarget before it is moved onto opponents or challenges, with Vector3.zero meaning
 * nothing is saved.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIMapManager : SingletonPhotonBehavior<UIMapManager>
{
	public GameObject[] m_ContinentLines;
	public GameObject[] m_StateLines;

	public SkyCam m_camera;
	public GameObject m_playerIcon;
	public GameObject m_infIcon;
	public GameObject m_opponentIcon;
	public GameObject m_challengeIcon;
	public UIButton m_FBButton;
	public float m_latOffset;
	public float m_lngOffset;
	public UISlider m_dateSlider;
	public SpriteText m_dateText;
	public ConnectQuickMatch m_quickMatcher;

	/// <summary>
	/// Other lobby players' ids, in the same slot order as the m_MPNames and m_MPReady rows; Update
	/// uses it to match a ready player to its row.
	/// </summary>
	private long[] m_quickMatchPIDs;
	/// <summary>
	/// Other lobby players' map coordinates, x holding latitude and y longitude, in the same slot
	/// order as m_quickMatchPIDs.
	/// </summary>
	private Vector2[] m_quickMatchPlayerCoords;
	/// <summary>
	/// Last quick-match search state pushed to m_QMControlFSM; INVALID makes Update push the next
	/// state it sees, since no real state equals it.
	/// </summary>
	private ConnectQuickMatch.eSearchState m_cachedState = ConnectQuickMatch.eSearchState.INVALID;

    public PlayMakerFSM m_mapControlFSM;
 	public PlayMakerFSM m_QMControlFSM;	
	public PlayMakerFSM m_missionTutorialWorldmap;
	
	public UIButton m_MPStartButton;
	public SpriteText m_unitSelectionText;
	public SpriteText[] m_MPNames;
	public SpriteText[] m_MPExp;
	public SpriteText[] m_MPinfCount;
	public SpriteText[] m_MPinfbyCount;
	public SpriteText[] m_MPReady;
	public SpriteText m_MPLocalReady;
	public SpriteText m_viralEnhanceCostText;
	public SpriteText m_viralClearCostText;
	public LocalizedString m_waitingString = new LocalizedString("[Waiting for player]");
	public UIProgressBar m_LPExpProgBar;

	public SpriteText m_MPStatus;
	public UISinglePlayerMission[] m_MPLevels;
	public NetworkLevelLoad m_MPLevelLoader;

	public GameObject m_RadarBlip;

	public UIPanelManager m_panelMgr;
	public PlayMakerFSM m_playerFlow;
	
	public LocalizedString m_viralError 	 = new LocalizedString("An error occurred while trying to fulfill your request.");
	public LocalizedString m_viralErrorBody  = new LocalizedString("Please try again later.");
	/// <summary>
	/// Intro panel names waiting to be shown one at a time, oldest first; each dismissal shows the
	/// next.
	/// </summary>
	private List<string> m_introPanelsQueue = new List<string>();
	
	/// <summary>
	/// Drops references to scene objects and cached data so nothing on this destroyed behaviour
	/// keeps them reachable.
	/// </summary>
	void OnDestroy()
	{
		m_ContinentLines = null;
		m_StateLines = null;
		m_camera = null;
		m_playerIcon = null;
		m_infIcon = null; 
		m_opponentIcon = null;
		m_challengeIcon = null;
		m_FBButton = null;
		m_dateSlider = null;
		m_dateText = null;
		m_quickMatcher = null;

		m_quickMatchPlayerCoords = null;

	    m_mapControlFSM = null;
	 	m_QMControlFSM = null;	
		m_missionTutorialWorldmap = null;
		
		m_MPStartButton = null;
		m_unitSelectionText = null;
		m_MPNames = null;
		m_MPExp = null;
		m_MPinfCount = null;
		m_MPinfbyCount = null;
		m_MPReady = null;
		m_MPLocalReady = null;
		m_viralEnhanceCostText = null;
		m_viralClearCostText = null;
		m_LPExpProgBar = null;

		m_MPStatus = null;
		m_MPLevels = null;
		m_MPLevelLoader = null;

		m_RadarBlip = null;

		m_panelMgr = null;
		m_playerFlow = null;
		
		m_dots = null;
		m_challengesParent = null;
		m_playerDot = null;
		m_lastCameraExtents = null;
		m_topLevelInfections = null;
		m_infections = null;
		m_challenges = null;
		m_opponentIcons = null;
		m_inputResponder = null;
	}
	
	/// <summary>
	/// World position of the local player's dot, or Vector3.zero before the first infection
	/// response has created it.
	/// </summary>
	public Vector3 PlayerDotPosition
	{
		get 
		{
			if(m_playerDot != null)
				return m_playerDot.transform.position;
			
			return Vector3.zero;
		}
	}
	
	public override void Awake ()
	{
		base.Awake ();
	}
	
	int hackcount = 0;
	/// <summary>
	/// Normalised camera height at or above which GetInfectionsTransaction shows the cached
	/// whole-world set instead of querying the visible area.
	/// </summary>
	float m_topLevelHeightPercentThreshold = -1f; // -1f to disable.
	
	// Use this for initialization
	void Start () 
	{
		// The quick matcher ranks and describes games through these delegates, so they are set
		// before any search can run.
		m_quickMatcher.m_matchMakeRankingDelegate = Infected_QM.GetRanking;
		m_quickMatcher.m_setInfoDelegate = Infected_QM.GetInfoString;
		
		m_dateSlider.SetInputDelegate(SliderDelegate);
		
		// Dismiss any open panel, then bring in panel index 1; Update treats index 1 as the map's
		// own panel when handling Escape.
		m_panelMgr.Dismiss();
		m_panelMgr.BringIn(1);
		
		ResetMPStatsUI();
		// Unity also calls OnEnable before Start, so this runs input setup a second time; PostMP
		// is stopped before it is restarted, which keeps only one running.
		OnEnable();
		
		if(DailyReturnController.Instance != null &&
			DailyReturnController.Instance.ShouldDisplayPanel())
		{
			// The queue order sets the display order: the daily bonus comes before the
			// friend-invite panel when both apply.
			m_introPanelsQueue.Add("DailyReturnBonus");
		}
		
		if(FriendInviteAcceptedController.Instance != null &&
			FriendInviteAcceptedController.Instance.ShouldDisplayPanel())
		{
			m_introPanelsQueue.Add("FriendInviteSuccessPanel");
		}
		
		OnShowWorldMap();
	}
	
	public void OnShowWorldMap()
	{
		// Takes only the first queued panel; the rest wait for OnIntroPanelDismissed.
		if(m_introPanelsQueue.Count > 0)
		{
			ShowNextIntroPanel();
		}
	}
	
	private void ShowNextIntroPanel()
	{
		if(m_introPanelsQueue.Count > 0)
		{
			string panelName = m_introPanelsQueue[0];
			// Removed before it is shown, so a second call from a dismissal moves on to the next
			// name rather than showing this one again.
			m_introPanelsQueue.RemoveAt(0);
			
			if(panelName == "DailyReturnBonus")
			{
				m_panelMgr.GetComponent<DailyReturnController>().BringIn();
			}
			else if(panelName == "FriendInviteSuccessPanel")
			{
				m_panelMgr.GetComponent<FriendInviteAcceptedController>().BringIn();
			}
		}
	}
	
	// this is called when the panel that was active while the UIMapManager
	// is active is dismissed
	public void OnIntroPanelDismissed()
	{
		ShowNextIntroPanel();
	}
	
	private void SetupInput()
	{
		// Points the shared input at the map camera and makes a MapSelectInputResponder the
		// unclaimed responder, so taps no other responder takes reach map objects.
		GameInputBase.Instance.SetCamera(m_camera);
		
		m_inputResponder = new MapSelectInputResponder();
		m_inputResponder.m_cam = m_camera.camera;
		GameInputBase.Instance.m_unclaimedResponder = m_inputResponder;
	}
	private void Ajax ()
	{
		// Clears the responder before destroying the input instance.
		GameInputBase.Instance.m_unclaimedResponder = null;
		GameInputBase.DestroyInstance();
	}

	void OnBackToMe()
	{
		OverrideInfectorId(null); 
	}
	/// <summary>
	/// Picks whose infections the map shows: null goes back to the local player (id 0 means no
	/// override), otherwise the node's "id". ResetInfections then drops the current dots and
	/// queries again.
	/// </summary>
	public void OverrideInfectorId (EvvolorNode data)
	{
		if(data == null)
		{
			m_overrideID = 0;
		} else {
			m_overrideID = data["id"].AsLong();
		}
		ResetInfections();
	}


	public void GetMyPlayerTransaction()
	{
		EvvolorTransaction getPlayer = gameObject.AddComponent<EvvolorTransaction>();
		getPlayer.CallbackSuccess = GetPlayerResponse;
		getPlayer.CallbackFailure = GetPlayerFailure;
		// Set before the call so PostMP waits for the success or failure callback, both of which
		// clear it.
		m_playerDataPending = true;
		getPlayer.Method = "infected.player.getPlayer";
		getPlayer.SetParameter("playerId", PlayerUser.Instance.PID);

		getPlayer.SetParameter("type", "id");
		// Stays zero, as the inline note says.
		getPlayer.SetParameter("extra", 0); // Game ID, leave 0
		getPlayer.Call();		
	}

	private void GetPlayerFailure(EvvolorTransaction trans)
	{
		m_playerDataPending = false;
	}

	public void GetPlayerResponse(EvvolorTransaction trans)
	{
		m_playerDataPending = false;
		EvvolorNode result = trans.ResponseData;
		// Copies the server's infected and carrying counts into the local player data; PostMP
		// reads "carrying" to decide whether to offer clearing the virus.
		PlayerUser.Instance.PlayerData["infected"].SetValue(result["player"]["infected"].AsInt());
		PlayerUser.Instance.PlayerData["carrying"].SetValue(result["player"]["carrying"].AsInt());
	}


	void ResetMPStatsUI()
	{
		// Every per-player array is indexed with m_MPNames' length, so they all need at least that
		// many entries.
		for(int i = 0; i < m_MPNames.Length; i++)
		{
			m_MPNames[i].Text = m_waitingString.ToString();
			m_MPExp[i].Text = "-";
			m_MPinfCount[i].Text = "-";
			m_MPinfbyCount[i].Text = "-";
			m_MPReady[i].Text = string.Empty;
			m_MPLocalReady.Text = string.Empty;
		}
	}
	
	public void SaveCameraPos()
	{
		if(m_camera != null)
			m_savedCameraTarget = m_camera.TargetPosition;
	}
	
	void ResetMPStatus()
	{
		// Moves the camera back to the saved target, if one is saved, and clears it so the next
		// fit saves a fresh one.
		if(m_savedCameraTarget != Vector3.zero)
		{
			m_camera.SetTargetPos(m_savedCameraTarget);
			m_savedCameraTarget = Vector3.zero;			
		}
		
		ResetMPStatsUI();
	}
	public void RevertCameraToSaved()
	{
		if(m_savedCameraTarget != Vector3.zero)
		{
			m_camera.SetTargetPos(m_savedCameraTarget);
			m_savedCameraTarget = Vector3.zero;
		}
	}
	
	void DisableGameInput()
	{
		GameInputBase.Instance.enabled = false;		
	}

	void EnableGameInput()
	{
		GameInputBase.Instance.enabled = true;		
	}	
	
	// Update is called once per frame
	void Update () 
	{
		bool iHateMe = true;
		// Escape is only handled while panel index 1 is current, and only when the exit panel
		// (index 8) has a UIExitPanel.
		if(m_panelMgr.CurrentPanel != null && m_panelMgr.CurrentPanel.index == 1)
		{
			UIPanelBase exitPanel = m_panelMgr.GetPanelByIndex(8);
			UIExitPanel exitp = exitPanel.GetComponent<UIExitPanel>();
			if(exitp != null)
			{
				if( Input.GetKeyUp(KeyCode.Escape) )
				{
					GameObject labRoot = GameObject.Find("LabRoot");
					// The exit confirmation is held back when a "LabRoot" object is active, when
					// the main-menu panel manager has a current panel, or when the currency
					// manager has a current panel; any one of these keeps iHateMe false.
					if ((labRoot != null) && (labRoot.active == true))
					{
						iHateMe = false;
					}
					GameObject mainmenuP = GameObject.FindGameObjectWithTag("UIMainMenuPanel");
					if (mainmenuP != null) {
						UIPanelManager panelMan = mainmenuP.GetComponent<UIPanelManager>();
						if (panelMan.CurrentPanel != null)
						{ iHateMe = false; }
					}
					
					if (UIZollarManager.Instance != null) {
						UIPanelManager zollarManager = UIZollarManager.Instance.GetComponent<UIPanelManager> ();
						if(zollarManager.CurrentPanel != null)
						{ iHateMe = false;  }
					}
					
					if(iHateMe)
					{  exitp.EnableExitConfirmation();  }
				}
				
			}

		}
		// Hides the Facebook button once the player data holds a positive facebookid.
		if(PlayerUser.Instance.PlayerData["facebookid"].AsLong() > 0)
			m_FBButton.gameObject.SetActiveRecursively(false);
	

		

		m_camera.m_collisionType = SkyCam.CollisionType.Box;

		if(m_playerDot != null)
		{
			// The player dot grows with camera height: at y 50 and a divider of 10 the scale is 1
			// + 50/10 = 6.
			float scale = 1.0f + m_camera.transform.position.y / m_starHeightDivider;
			
			m_playerDot.transform.localScale = new Vector3(scale, scale, scale);
		}
		
		// Forwards the quick-match state to the FSM only when it changes, as its name string in
		// the "QM_State" variable.
		if(m_cachedState != m_quickMatcher.SearchState)
		{
			m_cachedState = m_quickMatcher.SearchState;
			m_QMControlFSM.FsmVariables.GetFsmString("QM_State").Value = m_cachedState.ToString();
		}
		
		int numPlayers = 0;
		if(NetPlayer.LocalPlayer != null)
		{
			// Counts the other players only, so a lobby of 3 gives 2.
			numPlayers = NetPlayer.LocalPlayer.GetNumPlayers() - 1;
			if(NetPlayer.LocalPlayer.m_bPlayersDirty)
			{
				// The dirty flag is cleared first, so the rebuild below runs once per change in
				// the player list.
				NetPlayer.LocalPlayer.m_bPlayersDirty = false;
				
				if(numPlayers > 0)
				{
					// Resizes the opponent icon array to the new count, keeping existing icons in
					// their slots and destroying the ones past the end; new slots stay null until
					// the camera fit creates them.
					GameObject[] newOpponentIcons = new GameObject[numPlayers];
					
					int i = 0;
					if(m_opponentIcons != null)
					{					
						for(i = 0; i < m_opponentIcons.Length; i++)
						{
							if(i < newOpponentIcons.Length)
								newOpponentIcons[i] = m_opponentIcons[i];
							else
								GameObject.Destroy(m_opponentIcons[i]);
						}
					}
					
					m_opponentIcons = newOpponentIcons;
				}
				else
				{
					if(m_opponentIcons != null)
					{
						foreach(GameObject icon in m_opponentIcons)
						{
							if(icon != null)
								GameObject.Destroy(icon);
						}
					
						m_opponentIcons = null;
					}
				}
				
				ResetMPStatsUI();
				
				if(numPlayers > 0)
				{
					m_quickMatchPlayerCoords = new Vector2[numPlayers];
					m_quickMatchPIDs = new long[numPlayers];
					
					string goal = string.Empty;
					bool bfirst = true;
					ResetMPStatus();
					int j = 0;
					
					// Walks every record, local player included (numPlayers + 1 of them), and
					// packs the others into slots 0, 1, 2 and so on in the order met.
					for(int i = 0; i <= numPlayers; i++)
					{
						NetPlayer.PlayerRec pr = NetPlayer.LocalPlayer.GetPlayerRecordIdx(i);
						
						if(pr.number != NetPlayer.LocalPlayer.GetMyPlayerNumber())
						{
							string cbuf = bfirst ? string.Empty : ",";
							bfirst = false;
							goal += cbuf + pr.pid;
							
							m_MPNames[j].Text = pr.name;
							m_MPExp[j].Text = pr.level.ToString();
							m_MPinfbyCount[j].Text = pr.numCarried.ToString();
							m_MPinfCount[j].Text = pr.numInfected.ToString();
							
							m_quickMatchPlayerCoords[j] = new Vector2(pr.lat, pr.lng);
							m_quickMatchPIDs[j] = pr.pid;
							
							
							j ++;
						}
					}
					
								
					// Asks the block below to place the opponent icons and fit the camera this
					// frame.
					m_bOpponentsDirty = true;
				}
			}
		}
		
		if(numPlayers > 0)
		{
			if(Level_UnitSelection.Instance != null && Level_UnitSelection.Instance.HasUnitsSelected)
			{
				m_unitSelectionText.gameObject.SetActiveRecursively(false);
				// Start stays clickable only while units are selected and the local player has not
				// yet marked ready.
				m_MPStartButton.controlIsEnabled = !NetPlayer.LocalPlayer.GetPlayerFromNumber(NetPlayer.LocalPlayer.GetMyPlayerNumber()).bLobbyReady;
				m_MPStartButton.GetComponent<PulsateScale>().enabled = m_MPStartButton.controlIsEnabled;
			}
			else
			{
				m_unitSelectionText.gameObject.SetActiveRecursively(true);
			}
		}
		else
		{
			m_unitSelectionText.gameObject.SetActiveRecursively(false);
			
			m_MPStartButton.controlIsEnabled = false;
			m_MPStartButton.GetComponent<PulsateScale>().enabled = false;
		}
		
		if(numPlayers > 0)
		{
			// Marks ready players with "X": the local player in its own label, others in the row
			// whose id matches in m_quickMatchPIDs.
			for(int i = 0; i <= numPlayers; i++)
			{
				NetPlayer.PlayerRec pr = NetPlayer.LocalPlayer.GetPlayerRecordIdx(i);
				if(pr.number == NetPlayer.LocalPlayer.GetMyPlayerNumber())
				{
					if(pr.bLobbyReady)
						m_MPLocalReady.Text = "X";
				}
				else 
				{
					 if(pr.bLobbyReady)
					{
						for(int j = 0; j < m_quickMatchPIDs.Length; j++)
						{
							if(m_quickMatchPIDs[j] == pr.pid)
								m_MPReady[j].Text = "X";
						}
					}
				}
			}
		}
		
		
		if(m_bOpponentsDirty)
		{
			Vector3 total = Vector3.zero;
			float minX = 0;
			float minZ = 0;
			float maxX = 0;
			float maxZ = 0;
			for(int i = 0; i < numPlayers; i++)
			{
				if(i < m_quickMatchPlayerCoords.Length)
				{
					// Icons are created only when missing, so icons kept by the resize above are
					// reused.
					if(m_opponentIcons[i] == null)
						m_opponentIcons[i] = GameObject.Instantiate(m_opponentIcon) as GameObject;
					
					m_opponentIcons[i].transform.parent = m_dots.transform;
					
					Vector3 pos;
					float lat = m_quickMatchPlayerCoords[i].x;
					float lng = m_quickMatchPlayerCoords[i].y;
					
					// Map local space puts longitude on x and latitude on z, the same layout the
					// infection dots use.
					pos.x = lng;
					pos.y = 0.2f;
					pos.z = lat;
					
					m_opponentIcons[i].transform.localPosition = pos;
					
					Vector3 worldPos = m_opponentIcons[i].transform.position;
					// The first icon seeds the bounding box in world space; later ones widen it.
					if(i == 0)
					{
						minX = maxX = worldPos.x;
						minZ = maxZ = worldPos.z;
					}
					else
					{
						minX = Mathf.Min(minX,  worldPos.x);
						maxX = Mathf.Max(maxX,  worldPos.x);
						
						minZ = Mathf.Min(minZ,  worldPos.z);
						maxZ = Mathf.Max(maxZ,  worldPos.z);						
					}
										
					total += m_opponentIcons[i].transform.position;
				}
			}
			
			if(numPlayers > 0)
			{
				// The camera aims at the icons' average position, at a height that grows with the
				// larger box side. Example: a spread of 20 on x and 8 on z with factor 2 and
				// minimum 10 gives a height of 20*2 + 10 = 50.
				float dist = Mathf.Max(maxX - minX, maxZ - minZ);
				total /= numPlayers;
				total.y = dist * m_MPZoomFactor + m_MPZoomMin;
			}
			
			// Saves the current target once, so RevertCameraToSaved can go back to where the view
			// was before any fit.
			if(m_savedCameraTarget == Vector3.zero)
			{
				m_savedCameraTarget = m_camera.TargetPosition;
			}
			
			m_camera.SetTargetPos(total);
			m_bOpponentsDirty = false;
		}
		
		// Switches the continent flag only when crossing m_regionLevelHeight, above for true and
		// below for false, and leaves it alone at exactly that height.
		if(m_bContinentLevel)
		{
			if(m_camera.camera.transform.position.y < m_regionLevelHeight)
			{
				m_bContinentLevel = false;
			}
		}
		else
		{
			if(m_camera.camera.transform.position.y > m_regionLevelHeight)
			{
				m_bContinentLevel = true;
			}
			
			
		}
		
		UpdateInfections();
	}
	
	void OnChangedSlider()
	{
		float coeff = m_dateSlider.Value;
		
		// The slider picks a time between the earliest and latest infection. Example: a span of
		// 1440 minutes at value 0.5 shows everything up to 720 minutes after the earliest date.
		float mins = coeff * m_timeSpan;
		System.DateTime date = m_earliest.AddMinutes(mins);
		
		// "u" is the universal sortable date pattern; it is replaced below when there are no
		// infections.
		m_dateText.Text = date.ToString("u");		
		
		if(m_infections == null || m_infections.Count == 0)
		{
			m_dateText.Text = "NO INFECTIONS";
			return;
		}
		
		for(int i = 0; i < m_infections.Count; i++)
		{
			InfectionRec rec = m_infections[i];
			
			// Dots dated after the chosen time are hidden, all others shown.
			if(rec.date.CompareTo(date) > 0)
			{
				m_infections[i].dot.Show(false);
			}
			else 
			{
				m_infections[i].dot.Show(true);
			}
		}
	}
	
	void SliderDelegate(ref POINTER_INFO ptr)
	{
		// Game input is off while the slider is held, so dragging it does not also move the map;
		// it comes back on release, including a release off the control.
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
		{
			GameInputBase.Instance.enabled = false;
		} else if(ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE ||
				ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			GameInputBase.Instance.enabled = true;
		}
	}	
	
	void OnDisable ()
	{
		Ajax ();
	}
	
	void OnEnable()
	{
		SetupInput();
		// Clearing the cached state makes the next Update push the current quick-match state to
		// the FSM again.
		m_cachedState = ConnectQuickMatch.eSearchState.INVALID;
		PlayerUser.RecentGameRec lastMPGameRec = PlayerUser.Instance.RecentGame;
		if (lastMPGameRec != null)
		{
			// cache this is someone won and we need to flesh it out
			m_lastMPGameRecs = lastMPGameRec;
			// Stopping first means repeated enables never run two copies of PostMP.
			StopCoroutine("PostMP");
			StartCoroutine("PostMP");
		}
	}

	private IEnumerator PostMP()
	{
		GetMyPlayerTransaction();
		// Wait for the new data to come in
	
		float giveUp = Time.time + 10f;
		while(m_playerDataPending && Time.time < giveUp)
			yield return null;
		PlayerUser.RecentGameRec rec = PlayerUser.Instance.RecentGame;
		if (rec != null)
		{
			if (rec.bWon == true)
			{
				// ( SHOW INTRO PANEL FOR POPUP DIALOG IN MAP SCREEN )
				m_viralEnhanceCostText.Text = SingletonResource<GameConfig>.Instance.m_viralCosts["VIRAL_makestronger"].ToString();
				m_panelMgr.BringIn("IntroPanel", UIPanelManager.MENU_DIRECTION.Auto);
				Util_GameObject.FlurryEventWithPlayerLevel("infection_powerup_offered");
				m_panelMgr.CurrentPanel.GetComponent<PlayMakerFSM>().Fsm.GetFsmString("playerCount").Value = rec.otherPIDs.Length.ToString();
			}
			else
			{
				// After a loss, the clear-virus offer appears only when the player carries more
				// than 10.
				if(PlayerUser.Instance.PlayerData["carrying"].AsInt() > 10)
				{ 
					m_viralClearCostText.Text = SingletonResource<GameConfig>.Instance.m_viralCosts["VIRAL_clearvirus"].ToString();
					Util_GameObject.FlurryEventWithPlayerLevel("infection_clear_offered");					
					m_panelMgr.BringIn("LostPanel", UIPanelManager.MENU_DIRECTION.Auto);
				}
			}
		}		
	}
	
	public Vector2[] GetCameraLongLatExtents()
	{
        // Projects the screen's two corners onto the plane at the depth of the dots origin and
        // converts them into dots local space, so x is longitude and z latitude. Result[0] holds
        // the minimum of each axis and result[1] the maximum, whatever way the camera is turned.
        Vector3 center = m_dots.transform.TransformPoint(new Vector3(0, 0));
        Vector3 centerScreenSpace = Camera.main.WorldToScreenPoint(center);
        Vector3 upperLeft = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, centerScreenSpace.z));
        Vector3 lowerRight = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth, Camera.main.pixelHeight, centerScreenSpace.z));
        Vector3 localUL = m_dots.transform.InverseTransformPoint(upperLeft);
        Vector3 localLR = m_dots.transform.InverseTransformPoint(lowerRight);
        Vector2[] result = new Vector2[]
        {
       		new Vector2(Mathf.Min(localUL.x, localLR.x), Mathf.Min(localUL.z, localLR.z)),
			new Vector2(Mathf.Max(localUL.x, localLR.x), Mathf.Max(localUL.z, localLR.z))
        };
        return result;
	}
	
	public void UpdateInfections()
	{
		// While dots are hidden no queries are made.
		if(m_bDotsHidden)
			return;
		
		if(m_dots == null)
		{
			m_dots = new GameObject("dots");
		}
		
		const float secondsBetweenUpdates = 2f;
		// Polls at most every 2 seconds; a failed last query skips this wait and the movement
		// check below so it can retry.
		if(!m_lastInfectionQueryFail && Time.time - m_lastInfectionUpdateTime < secondsBetweenUpdates)
			return;
		
		Vector2[] currentCameraExtents = GetCameraLongLatExtents();
		// When both corners moved less than 1 unit since the last query, the view counts as
		// unchanged; the timer is renewed and no request is sent.
		if(!m_lastInfectionQueryFail && m_lastCameraExtents != null &&
			(currentCameraExtents[0] - m_lastCameraExtents[0]).magnitude < 1f &&
			(currentCameraExtents[1] - m_lastCameraExtents[1]).magnitude < 1f)
		{
			m_lastInfectionUpdateTime = Time.time;
			return;
		}
		
		GetInfectionsTransaction();
	}
	
	public void ResetInfections()
	{
		// Always return top level dots to the free pool.
		if(m_topLevelInfections != null)
		{
			// The cached whole-world dots go back to the pool every time, so the next query
			// rebuilds that cache.
			ReturnInfectionsToFreePool(m_topLevelInfections);
			m_topLevelInfections = null;
		}
		
		// If the current infections just changed, remove them and make
		// them available for reuse.
		if(!m_displayingTopLevel)
		{
			ReturnInfectionsToFreePool(m_infections);
			m_infections = new List<InfectionRec>();
		}
		
		GetInfectionsTransaction();
	}
	
	public void GetInfectionsTransaction()
	{
		// Only one infection request runs at a time; the success and failure callbacks clear the
		// flag.
		if(m_infectionQueryPending)
			return;
			
		if(m_dots == null)
		{
			m_dots = new GameObject("dots");
		}
		
		long pid = PlayerUser.Instance.PID;

		if(m_overrideID > 0)
			pid = m_overrideID;
		
		if(pid > 0)
		{
			// A different infector makes the next response play the dots' full appear animation
			// and recompute the date range.
			if(pid != m_lastInfectionsPid)
			{
				m_lastInfectionsPid = pid;
				m_firstInfectionQuery = true;
			}
			
			Vector2[] extents;
			
			// With no cached whole-world set, the first query covers longitude -180 to 180 and
			// latitude -90 to 90 and is marked top level so the response stores it.
			if(m_topLevelInfections == null)
			{
				extents = new Vector2[2] { new Vector2(-180,-90), new Vector2(180, 90) };
				
				m_infectionQueryIsTopLevel = true;
			}
			else
			{
                float maxCamDistance = LevelSetup.theLevel.m_CamMaxHeight;
                float minCamDistance = LevelSetup.theLevel.m_CamMinHeight;
                // Normalised camera height: with min 10, max 110 and a target y of 60 the value is
                // 0.5.
                float heightPercent = (m_camera.TargetPosition.y - minCamDistance) / (maxCamDistance - minCamDistance);
				
				if(heightPercent >= m_topLevelHeightPercentThreshold)
				{
					DisplayTopLevelInfections();
					return;
				}
				
				extents = GetCameraLongLatExtents();
				m_infectionQueryIsTopLevel = false;
			}
        	float currentScale = extents[1].x - extents[0].x;

			m_lastInfectionUpdateTime = Time.time;
			m_lastCameraScale = currentScale;
			m_lastCameraExtents = extents;
			
	        EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
	        trans.CallbackSuccess = GetInfectionsResponse;
			trans.CallbackFailure = GetInfectionsFailure;
	        trans.Method = "infected.infection.getInfections";
	        trans.SetParameter("infectorId", pid);
	        // Bounds are widened outward to whole degrees: -12.3 becomes -13 and 45.2 becomes 46.
	        trans.SetParameter("longitudeMin", (int)Mathf.Floor(extents[0].x));
	        trans.SetParameter("longitudeMax", (int)Mathf.Ceil(extents[1].x));
	        trans.SetParameter("latitudeMin", (int)Mathf.Floor(extents[0].y));
	        trans.SetParameter("latitudeMax", (int)Mathf.Ceil(extents[1].y));
	        trans.Call();
			
			m_infectionQueryPending = true;
			
			m_lastInfectionQueryFail = false;

			Debug.Log("updating infections" + hackcount + (string.Format(" {0} {1}", extents[0], extents[1])));
			hackcount++;
		}
	}
	
	public void GetInfectionsFailure(EvvolorTransaction trans)
	{
		m_infectionQueryPending = false;
		// Makes UpdateInfections retry on its next call without its wait or movement checks.
		m_lastInfectionQueryFail = true;
	}
	
	private GameObject SetupDot(float lat, float lng, int count, int timestamp, List<InfectionRec> newInfections)
	{
		GameObject newDot;
		// Reuses the most recently freed dot when the pool has one, otherwise creates a new icon.
		if(m_freeDots.Count > 0)
		{
			newDot = m_freeDots[m_freeDots.Count - 1];
			m_freeDots.RemoveAt(m_freeDots.Count - 1);
		}
		else
		{
			newDot = GameObject.Instantiate(m_infIcon) as GameObject;
		}
		
		newDot.transform.parent = m_dots.transform;
		
		newDot.transform.localPosition = new Vector3(lng, 0.2f, lat);
		
		ScaleInOut sio = newDot.GetComponent<ScaleInOut>();
		sio.Reset();
		
		if(!m_bDotsHidden)
			sio.Show(true);
		
		// A random delay of 0.01 to 1 second staggers the dots' appearance.
		sio.OverrideDelay(Random.Range(0.01f, 1f));
		
		// Size grows with the square root of the count, so 9 infections draw at three times the
		// extra scale of 1.
		sio.m_extraScale = Mathf.Sqrt(count);
		
		// Only the first query for an infector animates; later rebuilds jump to the end state.
		if(!m_firstInfectionQuery)
		{
			sio.SkipToEnd();
		}
		
		// The timestamp is seconds since 1970-01-01; that DateTime is of unspecified kind, which
		// ToLocalTime treats as UTC before converting to local time.
		System.DateTime date = new System.DateTime(1970, 1, 1, 0, 0, 0, 0 );
		
		date = date.AddSeconds(timestamp).ToLocalTime();							
		
		InfectionRec newRec;
		newRec.longLat = new Vector2(lng, lat);
		newRec.fromCameraScale = m_lastCameraScale;
		newRec.date = date;
		newRec.dot = sio;
		newInfections.Add(newRec);

		return newDot;
	}
	
	public void DisplayTopLevelInfections()
	{
		if(m_displayingTopLevel ||
			m_topLevelInfections == null)
		{
			return;
		}

		m_displayingTopLevel = true;
		
		// The view's dots go back to the pool and the cached whole-world list becomes the current
		// list, so both fields point at the same list until a view query replaces it.
		ReturnInfectionsToFreePool(m_infections);
		m_infections = m_topLevelInfections;
		
		foreach(var inf in m_infections)
		{
			inf.dot.Show(true);
		}
	}

	/// <summary>
	/// Hides the cached dots without pooling them, so they stay ready to be shown again.
	/// </summary>
	public void HideTopLevelInfections()
	{
		if(!m_displayingTopLevel || m_topLevelInfections == null)
		{
			return;
		}
		
		m_displayingTopLevel = false;
		foreach(var inf in m_topLevelInfections)
		{
			inf.dot.Show(false);
		}
	}
	
	private void ReturnInfectionsToFreePool(List<InfectionRec> infections)
	{
		foreach(var inf in infections)
		{
			// Hidden dots are only pooled; they stay parented under "dots" until SetupDot reuses
			// them.
			m_freeDots.Add(inf.dot.gameObject);
			inf.dot.Show(false);
		}
	}
	
	public void GetInfectionsResponse(EvvolorTransaction trans)
	{
		m_infectionQueryPending = false;
		
		EvvolorNode data = trans.ResponseData;
		List<EvvolorNode> infections = data["infections"].AsList();
		
		if(m_dots == null)
		{
			m_dots = new GameObject("dots");
		}

		if(m_playerDot == null)
		{
			GameObject newPlayerDot = GameObject.Instantiate(m_playerIcon) as GameObject;
			m_playerDot = newPlayerDot;
			m_playerDot.transform.parent = m_dots.transform;
		}
		
		float lat = data["infector"]["latitude"].AsFloat();
		float lng = data["infector"]["longitude"].AsFloat();
		Vector3 pos;
		pos.x = lng;
		// The player dot sits at y 0.6, above the 0.2 used for infection dots.
		pos.y = 0.6f;
		pos.z = lat;
		m_playerDot.transform.localPosition = pos;

		m_RadarBlip.SetActiveRecursively(true);
		m_RadarBlip.transform.parent = m_dots.transform;
		m_RadarBlip.transform.position = m_playerDot.transform.position;
		
		long infectorID = data["infector"]["id"].AsLong();

		// The local counts are updated only when the response is about the local player, not an
		// overridden infector.
		if(PlayerUser.Instance.PID == infectorID)
		{
			PlayerUser.Instance.PlayerData["infected"].SetValue(data["infector"]["infected"].AsInt());
			PlayerUser.Instance.PlayerData["carrying"].SetValue(data["infector"]["carrying"].AsInt());
		}
		
		// The previous dots are cleared: view dots go to the pool, while the cached top-level dots
		// are only hidden so the cache keeps them.
		if(!m_displayingTopLevel)
		{
			ReturnInfectionsToFreePool(m_infections);
		}
		else
		{
			HideTopLevelInfections();
		}

		List<InfectionRec> newInfections = new List<InfectionRec>();
		
		foreach(EvvolorNode infection in infections)
		{
			// The two fields are read crossed and then passed crossed again, so SetupDot still
			// gets latitude as lat and longitude as lng.
			float otherLat = infection["longitude"].AsFloat();
			float otherLng = infection["latitude"].AsFloat();
			int count = infection["infected"].AsInt();
			
			GameObject newDot = SetupDot(otherLng, otherLat, count, infection["created"].AsInt(), newInfections);

		}
		
		// The recent-game dots added below go into this same list, so they belong to m_infections
		// too.
		m_infections = newInfections;
			
		if(m_firstInfectionQuery)
		{
			// The slider's date range is computed only on the first query for an infector; later
			// view queries keep the first range.
			for(int i = 0; i < m_infections.Count; i++)
			{
				InfectionRec rec = m_infections[i];
				
				if(i == 0)
				{
					m_earliest = rec.date;
					m_latest = rec.date;
				}
				else
				{
					if(rec.date < m_earliest)
						m_earliest = rec.date;
					
					if(rec.date > m_latest)
						m_latest = rec.date;
				}
			}
		}
		
		PlayerUser.RecentGameRec lastMPGameRec = m_lastMPGameRecs;
		if (lastMPGameRec != null)
		{
			if (lastMPGameRec.bWon == true)
			{
				// Dots gained from a won game are stamped with the current UTC time in seconds
				// since 1970.
				int ts = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
				int num = 0;
				for(int i = 0; i < lastMPGameRec.otherPIDs.Length; i++)
				{
					Vector2 coord = lastMPGameRec.otherCoords[i];
					GameObject newDot = SetupDot(coord.x, coord.y, 1, ts, newInfections);
					
					ScaleInOut sio = newDot.GetComponent<ScaleInOut>();
					// ScaleInOut is turned off and the renderer forced on, so these dots are drawn
					// as soon as they are placed.
					sio.enabled = false;
					newDot.renderer.enabled = true;
					
					if(m_firstInfectionQuery)
					{
						// On the first query each new dot starts just below the camera and moves
						// to the player dot's local position, scaling down from 10 times. Each
						// starts 0.8 of the zoom time after the one before: with a zoom time of 1
						// the delays are 0, 0.8 and 1.6 seconds.
						Vector3 origPos = m_camera.transform.position;
						origPos.y -= .29f;
						newDot.transform.position = origPos;
						newDot.transform.localScale = new Vector3(1f, 1f, 1f);
						iTween.MoveTo(newDot, iTween.Hash("position", pos, "time", m_newInfectionZoomTime, "delay", num * m_newInfectionZoomTime * 0.8f, "easeType", iTween.EaseType.easeInQuad, "islocal", true));
						iTween.ScaleFrom(newDot, iTween.Hash("scale", new Vector3(10f, 10f, 10f), "time", m_newInfectionZoomTime + 3f, "delay", num * m_newInfectionZoomTime * 0.8f, "easeType", iTween.EaseType.easeInElastic));
					}
					num = num + 1;
				}
			}
		}
		
		m_firstInfectionQuery = false;
		
		// A whole-world response becomes the cache and is marked as showing, which lets
		// ResetInfections and DisplayTopLevelInfections tell the sets apart.
		if(m_infectionQueryIsTopLevel)
		{
			m_displayingTopLevel = true;
			m_topLevelInfections = m_infections;
			m_infectionQueryIsTopLevel = false;
		}
		
		System.TimeSpan span = m_latest.Subtract(m_earliest);
		
		m_timeSpan = (float)span.TotalMinutes;
		
        // The dots parent is offset on x and z and scaled by m_latScale and m_lngScale, mapping
        // degree coordinates onto the map; this runs after every response.
        m_dots.transform.position = new Vector3(m_latOffset, 0.0f, m_lngOffset);

        m_dots.transform.localScale = new Vector3(m_latScale, 1.0f, m_lngScale);

		// Reapplies the slider filter so the new dots honour the chosen date.
		OnChangedSlider();
	}
	
	void ChallengeTransitionDoneDelegate(UIPanelBase panel, EZTransition transition)
	{
		UIScrollList scrollList = panel.transform.FindChild("leaderboardList").GetComponent<UIScrollList>();		
		scrollList.gameObject.SetActiveRecursively(true);		
		// Fills the first 10 leaderboard rows from this fixed name list; the list needs at least
		// 10 items.
		string[] names = new string[]{ "Fred", "Cowboy Bob", "Killer Bunny", "Joey", 
												"Sneaky Frank", "Spaceman Spazz", "Crank", 
												"Beardy", "Chester", "I like Churros" };		
		for(int i = 0; i < 10; i++)
		{			
			UIListItemContainer item = (UIListItemContainer)scrollList.GetItem(i);
			item.transform.FindChild("playerName").GetComponent<SpriteText>().Text = names[i];
			// Scores drop by row: row i gets (10 - i) * 10000 plus a random 0 to 8999, so row 0 is
			// 100000 to 108999 and row 9 is 10000 to 18999.
			item.transform.FindChild("Score").GetComponent<SpriteText>().Text = (((10 - i) * 10000) + Random.Range(0, 9000)).ToString();
		}
		
		scrollList.RepositionItems();		
	}	
	
	void ChallengePressedDelegate (IUIObject obj)
	{		
		UIButton button = (UIButton)obj;
		// The button id is the challenge's index in m_challenges, set in GetChallengesResponse.
		int id = button.m_buttonId;
		Debug.Log("Pressed challenge " + id);

		m_panelMgr.BringIn("SelectChallengePanel");
		
		if(m_savedCameraTarget == Vector3.zero)
		{
			m_savedCameraTarget = m_camera.TargetPosition;
		}
		
		Vector3 org = m_challenges[id].icon.transform.position;
		// The camera target is placed 50 units above the chosen challenge icon, after the earlier
		// target is saved.
		org.y += 50f;
		m_camera.SetTargetPos(org);
		
		UIPanelBase panel = m_panelMgr.CurrentPanel;
		panel.transform.FindChild("ValLabel_Challenger").GetComponent<SpriteText>().Text = m_challenges[id].challengerName;
				
		// The leaderboard is filled once the panel's transition ends, through
		// ChallengeTransitionDoneDelegate.
		panel.AddTempTransitionDelegate(ChallengeTransitionDoneDelegate);
		
		UIScrollList scrollList = panel.transform.FindChild("leaderboardList").GetComponent<UIScrollList>();
		scrollList.RepositionItems();	
		
		// Kept for OnPlayChallenge, which loads this challenge's level and payload.
		m_selectedChallenge = m_challenges[id];
	}
	
	void GetChallengesTransaction()
	{
        EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
        trans.CallbackSuccess = GetChallengesResponse;
        trans.Method = "infected.challenge.getChallenges";
        trans.Call();	
	}
	
	void GetChallengesResponse(EvvolorTransaction trans)
	{
		EvvolorNode data = trans.ResponseData;
		List<EvvolorNode> challenges = data["challenges"].AsList();
		
		if(m_dots == null)
		{
			m_dots = new GameObject("dots");
		}
		
		if(m_challengesParent == null)
		{
			m_challengesParent = new GameObject("challenges");
			m_challengesParent.transform.parent = m_dots.transform;
			m_challengesParent.transform.localPosition = Vector3.zero;
			m_challengesParent.transform.localScale = new Vector3(1, 1, 1);
		}

		int numChallenges = 0;
		if(challenges != null)
		{
			GameObject dot = null;
			
			numChallenges = challenges.Count;
			
			// Resizes the record array to the response count, keeping existing icons (reactivated)
			// in their slots and destroying icons past the new count.
			ChallengeRec[] newChallenges = new ChallengeRec[numChallenges];
			
			if(m_challenges != null)
			{
				for(int i = 0; i < numChallenges && i < m_challenges.Length; i++)
				{
					newChallenges[i] = m_challenges[i];
					newChallenges[i].icon.SetActiveRecursively(true);
				}				
				
				for(int i = numChallenges; i < m_challenges.Length; i++)
				{
					GameObject.Destroy(m_challenges[i].icon);
				}
				
				m_challenges = newChallenges;
			}			
			else
			{
				// A first response starts with empty records, so every icon below is newly
				// created.
				m_challenges = new ChallengeRec[numChallenges];
			}

			float minX = 0, maxX = 0, minZ = 0, maxZ = 0;
			Vector3 total = Vector3.zero;
			for(int i = 0; i < numChallenges; i++)
			{
				float lat = challenges[i]["latitude"].AsFloat();
				float lng = challenges[i]["longitude"].AsFloat();
				
				m_challenges[i].challengerName = challenges[i]["challenger"]["name"].AsString();
				m_challenges[i].challengerID = challenges[i]["challenger"]["id"].AsLong();
				m_challenges[i].payload = challenges[i]["payload"].AsString();
				m_challenges[i].level = challenges[i]["level"].AsString();
				
				if(m_challenges[i].icon != null)
				{
					dot = m_challenges[i].icon;
				}
				else
				{	
					dot = GameObject.Instantiate(m_challengeIcon) as GameObject;
				}
				
				dot.transform.parent = m_challengesParent.transform;
				
				Vector3 pos;
				pos.x = lng;
				pos.y = 0.2f;
				pos.z = lat;

				dot.transform.localPosition = pos;					
				
				Vector3 posDiff = dot.transform.position;
				if(i == 0)
				{
					minX = maxX = posDiff.x;
					minZ = maxZ = posDiff.z;
				}
				else
				{
					minX = Mathf.Min(minX, posDiff.x);
					maxX = Mathf.Max(maxX, posDiff.x);
					minZ = Mathf.Min(minZ, posDiff.z);
					maxZ = Mathf.Max(maxZ, posDiff.z);					
				}					
				
				total += posDiff;
				
				m_challenges[i].icon = dot;
				UIButton but = dot.GetComponent<UIButton>();
				but.m_buttonId = i;
				// Removing before adding keeps a reused icon from getting the press delegate
				// twice.
				but.RemoveValueChangedDelegate(ChallengePressedDelegate);
				but.AddValueChangedDelegate(ChallengePressedDelegate);
				// The button is hit-tested through the map camera.
				but.renderCamera = m_camera.camera;
			}
			
			// With no challenges the camera is left where it is.
			if(numChallenges == 0)
				return;
			
			float dist = Mathf.Max(maxX - minX, maxZ - minZ);
			total /= numChallenges;
			// The camera fits the challenges the same way Update fits lobby opponents: their
			// average position, at a height of the larger box side times m_MPZoomFactor plus
			// m_MPZoomMin.
			total.y = dist * m_MPZoomFactor + m_MPZoomMin;
			
			if(m_savedCameraTarget == Vector3.zero)
			{
				m_savedCameraTarget = m_camera.TargetPosition;
			}
			
			m_camera.SetTargetPos(total);
		}
	}
	
	public void HideDots()
	{
		if(m_bDotsHidden)
			return;
		
		m_bDotsHidden = true;
		foreach(var inf in m_infections)
		{
			if(inf.dot != null)
				inf.dot.Show(false);
		}
	}
	
	public void ShowDots()
	{
		if(!m_bDotsHidden)
			return;

		m_bDotsHidden = false;
		foreach(var inf in m_infections)
		{
			inf.dot.Show(true);
		}
		
		// Resetting the poll timer makes UpdateInfections wait its full 2 seconds after the dots
		// reappear.
		m_lastInfectionUpdateTime = Time.time;
	}
	
	void HideChallenges()
	{
		// Hides every challenge icon; m_challenges is null until the first challenge response.
		foreach(ChallengeRec challenge in m_challenges)
		{
			challenge.icon.SetActiveRecursively(false);
		}
	}
	
	void OnJoin()
	{	
		// Joins only once the quick matcher has found a game.
		if(m_quickMatcher.SearchState == ConnectQuickMatch.eSearchState.FOUND)
		{
			m_quickMatcher.JoinSelectedGame();
		}
	}
	
	/// <summary>
	/// While true, UpdateInfections sends no requests and new dots are not shown.
	/// </summary>
	bool m_bDotsHidden = false;
	bool m_bContinentLevel = false;

	PlayerUser.RecentGameRec m_lastMPGameRecs;
	GameObject m_dots;
	GameObject m_challengesParent;
	GameObject m_playerDot;
	/// <summary>
	/// Time of the last query or skipped update, used for the 2-second poll limit.
	/// </summary>
	float m_lastInfectionUpdateTime;
	float m_lastCameraScale;
	/// <summary>
	/// Map-space extents of the last query, compared with the current view to skip unchanged views.
	/// </summary>
	Vector2[] m_lastCameraExtents;
	bool m_lastInfectionQueryFail;
	/// <summary>
	/// Public so other components can check for a request in flight; it is hidden in the inspector.
	/// </summary>
	[HideInInspector]
	public bool m_infectionQueryPending;
	/// <summary>
	/// Set when the sent query covers the whole world, so the response stores its dots as the
	/// cache.
	/// </summary>
	bool m_infectionQueryIsTopLevel;
	/// <summary>
	/// True while m_infections is the cached whole-world list.
	/// </summary>
	bool m_displayingTopLevel;
	List<InfectionRec> m_topLevelInfections;
	ChallengeRec[] m_challenges;
	ChallengeRec m_selectedChallenge;
	System.DateTime m_earliest;
	System.DateTime m_latest;
	float m_timeSpan;

	GameObject[] m_opponentIcons;
	
	// input responder	
	MapSelectInputResponder m_inputResponder;
	
	bool m_bOpponentsDirty = false;
	bool m_bRequestedLevel;
	bool m_playerDataPending;
	/// <summary>
	/// Camera target to return to; Vector3.zero means none is saved.
	/// </summary>
	Vector3 m_savedCameraTarget;
	/// <summary>
	/// A positive value shows that infector's dots instead of the local player's.
	/// </summary>
	public long m_overrideID;

	public float m_newInfectionZoomTime = 1f;
	public float m_regionLevelHeight = 80f;
	public float m_latScale = 1.1f;
	public float m_lngScale = 1.1f;
	public float m_MPZoomFactor = 2f;
	public float m_MPZoomMin = 10f;
	public float m_starHeightDivider = 10f;

	long m_lastInfectionsPid = -1;
	/// <summary>
	/// True until the first response for the current infector has been handled.
	/// </summary>
	bool m_firstInfectionQuery = true;
	List<InfectionRec> m_infections = new List<InfectionRec>();
	/// <summary>
	/// Hidden dots ready for SetupDot to reuse instead of creating new ones.
	/// </summary>
	List<GameObject> m_freeDots = new List<GameObject>();
	
	/// <summary>
	/// Input responder that activates the map object under a tap; it is installed as the unclaimed
	/// responder in SetupInput.
	/// </summary>
	public class MapSelectInputResponder: GameInputBase.InputResponder
	{
		public Camera m_cam;
		public override bool HandleSelectDown (Vector3 pos)
		{
			
			
			
			// Press-down is never claimed.
			return false;
		}
		public override bool HandleSelectUp (Vector3 pos)
		{
			RaycastHit rch = new RaycastHit();
			
			Ray r = m_cam.ScreenPointToRay(pos);
			
			// Activates the UIMapSelectBase on the first collider the tap ray hits, if it has one.
			if(Physics.Raycast(r, out rch))
			{
				UIMapSelectBase sel = rch.collider.gameObject.GetComponent<UIMapSelectBase>();
				if(sel != null)
				{
					sel.Activate();
				}
			}
			
			// Every release is reported as handled, hit or not.
			return true;
		}
	}
	
	public void OnPlayChallenge()
	{
		LoadingHelpers.LoadWithChallengePlay(m_selectedChallenge.level,
			m_selectedChallenge.payload);
	}
	
	public void OpenGameCenter()
	{
	}
	
	// start the level
	public void ExecuteLoadMPLevel()
	{	
		// Only the master client starts the level, and never while a level is already loading.
		if(!Application.isLoadingLevel && PhotonNetwork.isMasterClient)
		{
			if(Level_UnitSelection.Instance == null)
				Level_UnitSelection.CreateInstance();
			
			// Random units are picked when the player has chosen none.
			if(!Level_UnitSelection.Instance.HasUnitsSelected)
				Level_UnitSelection.Instance.SelectRandomUnits();
			
			// The map input is removed before the level load starts.
			Ajax();
			
			// Picks one mission at random and loads its "Endless" variant.
			string levelToLoad = m_MPLevels[Random.Range(0, m_MPLevels.Length)].m_levelName + "Endless";
			
			m_MPLevelLoader.LoadLevel(levelToLoad);
			m_quickMatcher.NotifyStartGame();
		}
	}
	
	private void OnMPStart()
	{
		// Marks the local player ready; Update then turns off the start button and shows the ready
		// marks.
		NetPlayer.LocalPlayer.SetLobbyReady();
	}

	void OnBuyMoreViral()
	{
		int cost = SingletonResource<GameConfig>.Instance.m_viralCosts["VIRAL_makestronger"];
		// Without enough "specials" the currency panel opens instead, with OnEnable registered as
		// its delegate; otherwise the strengthen request is sent.
		if(PlayerUser.Instance.PlayerData["specials"].AsInt() < cost)
		{
			UIZollarManager.Instance.BringInPanel();
			UIZollarManager.Instance.AddDelegate(OnEnable);
		} else {
			EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
	        trans.Method = "infected.infection.strengthen";
	        trans.CallbackSuccess = ViralEnhanceSuccess;
			trans.CallbackFailure = ViralPurchaseFail;
	        trans.SetParameter("token", PlayerUser.Instance.Token);
	        trans.Call();
			Util_GameObject.FlurryEventWithPlayerLevel("infection_powerup_bought");
		}
	}
	
	void OnBuyClearVirus()
	{
		int cost = SingletonResource<GameConfig>.Instance.m_viralCosts["VIRAL_clearvirus"];
		// Same flow as OnBuyMoreViral, using the clear-virus cost and the disinfect request.
		if(PlayerUser.Instance.PlayerData["specials"].AsInt() < cost)
		{
			UIZollarManager.Instance.BringInPanel();
			UIZollarManager.Instance.AddDelegate(OnEnable);
		} else {
			EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
	        trans.Method = "infected.infection.disinfect";
	        trans.CallbackSuccess = ViralClearSuccess;
			trans.CallbackFailure = ViralPurchaseFail;
	        trans.SetParameter("token", PlayerUser.Instance.Token);
	        trans.Call();
			Util_GameObject.FlurryEventWithPlayerLevel("infection_clear_bought");
		}
	}
	
	void ViralPurchaseFail(EvvolorTransaction trans)
	{
		AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton((string)m_viralError,
			(string)m_viralErrorBody,
			(string)PlayerUser.Instance.m_userOK);
	}
	
	void ViralEnhanceSuccess(EvvolorTransaction trans)
	{
		int cost = SingletonResource<GameConfig>.Instance.m_viralCosts["VIRAL_makestronger"];
		
		// Clearing the recent game stops the offer from coming back on the next OnEnable; the cost
		// is then taken off the local balance.
		PlayerUser.Instance.RecentGame = null;
        PlayerUser.Instance.AddCurrency(0, -cost);
	}
	
	void ViralClearSuccess(EvvolorTransaction trans)
	{
		int cost = SingletonResource<GameConfig>.Instance.m_viralCosts["VIRAL_clearvirus"];
		
		PlayerUser.Instance.RecentGame = null;
        PlayerUser.Instance.AddCurrency(0, -cost);
	}
	
	/// <summary>
	/// Declining also clears the recent game, so the offer is not shown again.
	/// </summary>
	void OnBuyCancel()
	{
		PlayerUser.Instance.RecentGame = null;
	}
	
	void OnPressChallengeButton()
	{
		// With no login screen present the panel opens without a login check.
		if(MustBeLoggedInScreen.Instance == null || MustBeLoggedInScreen.Instance.IsLoggedIn())
		{
			m_panelMgr.BringIn("ChallengePanel");
			GetChallengesTransaction();
		}
		else
		{
			MustBeLoggedInScreen.Instance.DisplayNeedToLoginScreen(false);
		}
	}
	
	void OnPressMultiplayerButtonFromMissionTutorialFSM()
	{
		if(MustBeLoggedInScreen.Instance == null || MustBeLoggedInScreen.Instance.IsLoggedIn())
		{
			m_panelMgr.BringIn("MPUnitInventoryPanel");
			// Clears the current mission and district before the multiplayer unit panel.
			UISinglePlayerMission.SetCurrentMission(null);
			DistrictInfo.SetCurrentDistrict(null);
			
			if(m_missionTutorialWorldmap != null) {
			    m_missionTutorialWorldmap.Fsm.Event("Tut_PressedOnline");
			}
		}
		else
		{
			MustBeLoggedInScreen.Instance.DisplayNeedToLoginScreen(false);
		}
	}
	 
	void OnPressMultiplayerButton()
	{
		if(MustBeLoggedInScreen.Instance == null || MustBeLoggedInScreen.Instance.IsLoggedIn())
		{
			m_panelMgr.BringIn("MatchMakingPanel");
	        // Opens the matchmaking panel and starts matchmaking through the quick-match FSM.
	        m_QMControlFSM.Fsm.Event("QM_STARTMM");
			UISinglePlayerMission.SetCurrentMission(null);
			DistrictInfo.SetCurrentDistrict(null);
			
			if(SingletonResource<IconManager>.Instance != null)
			{
				Debug.Log ("Setting MP last inventory");
				// Restores the saved multiplayer unit selection, but only when the IconManager
				// resource instance exists.
				InventoryManager.SetUnitSelectionFromSaved(InventoryManager.SaveSlot.Multiplayer);
			}
		}
		else
		{
			MustBeLoggedInScreen.Instance.DisplayNeedToLoginScreen(false);
		}
	}
	
	void OnPressInviteFB()
	{
		Debug.Log("OnPressInviteFB");
		if(OnlineUtility.CheckForRequiredOnline())
		{
			// The invite panel needs a Facebook login, not only a game login; both checks come
			// after the online check.
			if(MustBeLoggedInScreen.Instance == null || MustBeLoggedInScreen.Instance.IsLoggedIntoFacebook())
			{
				m_panelMgr.BringIn("InviteFBPanel");		
			}
			else
			{
				MustBeLoggedInScreen.Instance.DisplayNeedToLoginScreen(true);
			}
		}
	}
	
	public void OnMoreGames()
	{
		UIZollarManager.Instance.m_tapjoyOfferwallMgr.OnOpenOfferWall();
	}
	
	public void OnMPButton()
	{
		if(OnlineUtility.CheckForRequiredOnline())
		{
			if(MustBeLoggedInScreen.Instance == null || MustBeLoggedInScreen.Instance.IsLoggedIn())
			{
				m_panelMgr.BringIn("LeaderboardPanel", UIPanelManager.MENU_DIRECTION.Auto);
			}
			else
			{
				MustBeLoggedInScreen.Instance.DisplayNeedToLoginScreen(false);
			}
		}
	}

	public void OnFBButton()
	{
		if(OnlineUtility.CheckForRequiredOnline())
		{
			PlayerUser.Instance.FaceBookLogin();
		}
	}

	/// <summary>
	/// One challenge from the server, together with the map icon shown for it.
	/// </summary>
	private struct ChallengeRec
	{
		public long challengerID;
		public string challengerName;
		public string level;
		public string payload;
		public GameObject icon;
	}

	/// <summary>
	/// One placed infection dot: its map coordinates, the camera scale when it was queried, its
	/// local creation time for the slider filter and its ScaleInOut for show and hide.
	/// </summary>
	private struct InfectionRec
	{
		public float fromCameraScale;
		public Vector2 longLat;
		public System.DateTime date;
		public ScaleInOut dot;
	}
}
