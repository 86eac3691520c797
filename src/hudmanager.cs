/*
 * Drives the in-game heads-up display and registers the live instance as the static Hud in Awake;
 * Start builds one widget per remote opponent when networked and hands each scene unit the chance
 * to create its HUD items. HUD space puts y in -100..100 and scales x by the aspect ratio, and the
 * static conversions map world and screen points into it. Update runs a prioritized message-panel
 * chain in which instant-buy offers come first, an incoming multiplayer attack waits while an
 * offer is up, and panel transition callbacks start timers or queue placement. It also handles
 * rage, interruption and timed messages, refreshes the visible HUD bounds on resize, and reads
 * pause input; ManualUpdate, called from outside, refreshes the clock and icon alpha.
 */
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;
using UnityEngine;
using System;
using LitJson;

public class HUDManager : Photon.MonoBehaviour
{
    public const int GUILAYER = 9;
    public const int GUI2LAYER = 14;

    public GameObject m_iconSpritePrefab;
    public GameObject m_overheadSpritePrefab;
    public GameObject m_upgradeTextPrefab;
    public GameObject m_radarBlipPrefab;
    public GameObject m_radarBlipSfxPrefab;
    /// <summary>
    /// Game time before which no further radar sound object is spawned.
    /// </summary>
    float m_nextRadarBlipSfxTime;
    public GameObject m_mpSpritePrefab;
    public SpriteText m_HUDCountdownText;
    public SpriteText m_HUDCountdownTime;
    public UIButton m_HUDCountdownButton;
    public SpriteRoot m_HUDRage;
    public SpriteText m_HUDRagetext;
    public UIPanelManager m_HUDZooBreach;
    public SpriteText m_HUDMPDisconnected;
    public GameObject m_MPOpponentPrefab;
    public GameObject m_friendFacePrefab;

    public GameObject m_InGameMsgPanelObj;
    UIPanelManager m_InGameMsgPanelMgr;

    public SpriteText   m_MPAttackDesc;
    public SpriteText   m_MPAttackerName;
    public GameObject m_MPAttackIconLoc;

    /// <summary>
    /// The {0} placeholder is filled in Update with the whole seconds the waiting player has left.
    /// </summary>
    public LocalizedString m_interruptedString = new LocalizedString("One or more players were interrupted (text message, call, etc).  They have {0} seconds to return before killed.");

    Power_Base m_offeredPower;
    /// <summary>
    /// Seconds left before the in-game message panel is dismissed; Update only counts it down while
    /// it is positive.
    /// </summary>
    float m_InGameMsgTimer;
    GameObject m_MPAttackedIcon;
    public float        m_MPAttackInfoTime = .75f;
    /// <summary>
    /// Set when an attack arrives while an instant-buy offer is up, so Update shows the attack
    /// panel once no offer remains.
    /// </summary>
    bool                m_bMPAttackedQueued = false;
	
	/// <summary>
	/// Visible HUD area in HUD units, recomputed in Update whenever the screen size changes; it is
	/// a zero rect until the first Update.
	/// </summary>
	Rect				m_HUDLimits;
	
	[HideInInspector]
	public List<HUDMPOpponent> m_MPOpponents;
	public float ICON_YPOINT = 100.0f;
	public float ICON_ALPHA1YPOINT = 120.0f;
	public float ICON_MINALPHA = 0.1f;
	
	public float MP_OPPONENT_XPADDING = 40.0f;
	
	/// <summary>
	/// Last seen screen size; it starts at zero, so the first Update always computes m_HUDLimits.
	/// </summary>
	Vector2 				m_screenDim = new Vector2();
	
	bool	m_bIconsShowing = true;
	bool	m_bChangedCountdown;
	public LocalizedString m_waitingMPText = new LocalizedString("Waiting for other players...");
	bool	m_bWaitingForPlayers = false;
	int		m_lastTimeLeft = 0;
	
	/// <summary>
	/// Pool of overhead icons returned through ReturnIcon, reused before new ones are instantiated.
	/// </summary>
	List<GameObject> m_cachedIcons = new List<GameObject>();
	GameObject m_MPAttackDragItem = null;
	Transform m_vippanel;
	
	[HideInInspector]
	public Color	m_HUDIconColor;
	
	/// <summary>
	/// Guards against starting a second WaitForMPInterruptOver while one interruption is already
	/// being shown.
	/// </summary>
	bool	m_bWaitingInterrupt;
	
	public static HUDManager Hud { get; private set; }
	
	void OnDestroy()
	{
		m_iconSpritePrefab = null;
		m_overheadSpritePrefab = null;
		m_upgradeTextPrefab = null;
		m_radarBlipPrefab = null;
		m_radarBlipSfxPrefab = null;
		m_mpSpritePrefab = null;
		m_HUDCountdownText = null;
		m_HUDCountdownTime = null;
		m_HUDCountdownButton = null;
		m_HUDRage = null;
		m_HUDRagetext = null;
		m_HUDMPDisconnected = null;
		m_MPOpponentPrefab = null;
		m_friendFacePrefab = null;
		m_InGameMsgPanelObj = null;
		m_MPAttackDesc = null;
		m_MPAttackerName = null;
		m_MPAttackIconLoc = null;
		m_offeredPower = null;
		m_MPAttackedIcon = null;
		m_MPOpponents.Clear();
		m_MPOpponents = null;
		m_MPAttackDragItem = null;
	}

	void    Awake()
	{
		// When a second manager wakes, it still replaces the first as Hud; only a warning is
		// logged.
		if (Hud != null) {
			Debug.Log ("WARNING: multiple HUDManagers found");
		}
		Hud = this;
	}
	
	void Start()
	{
		if (m_InGameMsgPanelObj != null) {
			m_InGameMsgPanelMgr = m_InGameMsgPanelObj.GetComponent<UIPanelManager>();
		}
		
		UnitBase[] infectedList = UnityEngine.Object.FindObjectsOfType( typeof(UnitBase) ) as UnitBase[];
		
		foreach (UnitBase theUnit in infectedList) {
			theUnit.GenerateHUDItems();
		}
		
		if (m_HUDCountdownText != null)
		if (PhotonNetwork.connected) {
			m_HUDCountdownText.Text = m_waitingMPText;
			m_HUDCountdownText.gameObject.SetActiveRecursively(false);
		}
		
		// This text object is the one DisplayMessage shows and hides.
		m_HUDMPDisconnected.gameObject.active = false;
		
		m_HUDIconColor = Color.white;
		
		if (PhotonNetwork.connectionState != ConnectionState.Disconnected) {
			// The opponent list is created only in this branch.
			m_MPOpponents = new List<HUDMPOpponent>();
			int numPlayers = NetPlayer.LocalPlayer.GetNumPlayers();
			
			Debug.Log("making hud opponents");
			
			// Start offset that centers the opponent widgets: with four players and padding 40, x
			// begins at 40*2/-2 = -40, so the three opponents land at -40, 0 and 40.
			float x = (MP_OPPONENT_XPADDING*(numPlayers-2))/-2.0f;
			Texture2D mpHudOppBG = LevelSetup.theLevel.m_MPHUDOpponentTex;
			
			for (int i=0; i < numPlayers; ++i) {
				
				NetPlayer.PlayerRec pRecord = NetPlayer.LocalPlayer.GetPlayerRecordIdx(i);
			
				// Skips the local player and any record whose number is negative; x only advances
				// for widgets actually created.
				if (pRecord.number != NetPlayer.LocalPlayer.GetMyPlayerNumber() && pRecord.number >= 0) {
					OnscreenLog.Log ("creating hud for " + pRecord.name + " / " + pRecord.number);
					GameObject oppObj = (GameObject)Instantiate(m_MPOpponentPrefab);
					HUDMPOpponent opp = oppObj.GetComponent<HUDMPOpponent>();
					opp.SetupOpponent(pRecord);
					
					m_MPOpponents.Add(opp);
					
					oppObj.transform.parent = transform;
					Vector3 pos = oppObj.transform.localPosition;
					pos.x = x;
					oppObj.transform.localPosition = pos;
					x += MP_OPPONENT_XPADDING;
					
					opp.SetLevelTexture(mpHudOppBG);
				}
			}
		}
	}
	
	/// <summary>
	/// Shows frame unitID of the type's icon animation and pauses it so the sprite stays on that
	/// still frame.
	/// </summary>
	public static void SetIconImage(AutoSpriteBase sprite, int unitID, UnitBase.UnitType unitType)
	{
		switch (unitType) {
			case UnitBase.UnitType.Human: 
				sprite.PlayAnim("HumanIcons", unitID);
				break;
			
			case UnitBase.UnitType.Infected:
				sprite.PlayAnim("InfectedIcons", unitID);
				break;
				
			default:
				Debug.Log ("ERROR: invalid unit type passed to give me an icon");
				break;
		}
		
		sprite.PauseAnim();
	}
	
	public SpriteText GiveMeUpgradeText(GameObject parent)
	{
		GameObject upgrade = (GameObject)Instantiate(m_upgradeTextPrefab);
		upgrade.transform.parent = parent.transform;
		upgrade.transform.localPosition = Vector3.zero;
		return upgrade.GetComponent<SpriteText>();
	}
	
	public SpriteRoot GiveMeEmptyFriend()
	{
		GameObject friendObj = (GameObject)Instantiate(m_friendFacePrefab);
		friendObj.transform.parent = transform;
		friendObj.transform.localRotation = Quaternion.identity;
		SpriteRoot friend = friendObj.GetComponent<SpriteRoot>();
		return friend;
	}
	
	/// <summary>
	/// Deactivates and detaches the icon, then pools it for GiveMeAnOverheadIcon to hand out again.
	/// </summary>
	public void ReturnIcon (SpriteRoot icon)
	{
		icon.gameObject.SetActiveRecursively(false);
		icon.transform.parent = null;
		m_cachedIcons.Add (icon.gameObject);
	}
	
	/// <summary>
	/// Takes the oldest pooled icon or instantiates a new one, then re-parents it and resets it to
	/// frame 0 of the type's animation and to the prefab's size, since a recycled icon may have
	/// been changed.
	/// </summary>
	public AutoSpriteBase GiveMeAnOverheadIcon(int unitCost, UnitBase.UnitType unitType)
	{
		GameObject iconObj = null;
		
		if (m_cachedIcons.Count > 0) {
			iconObj = m_cachedIcons[0];
			m_cachedIcons.RemoveAt(0);
			iconObj.SetActiveRecursively(true);
		} else {
			iconObj = (GameObject)Instantiate(m_overheadSpritePrefab);
		}
		
		iconObj.transform.parent = transform;
		iconObj.transform.localRotation = Quaternion.identity;
		AutoSpriteBase icon = iconObj.GetComponent<AutoSpriteBase>();
		AutoSpriteBase	iconPrefabVal = m_overheadSpritePrefab.GetComponent<AutoSpriteBase>();
		
		switch (unitType) {
			case UnitBase.UnitType.Human: 
				icon.PlayAnim("HumanIcons", 0);
				break;
			
			case UnitBase.UnitType.Infected:
				icon.PlayAnim("InfectedIcons", 0);
				break;
				
			default:
				Debug.Log ("ERROR: invalid unit type passed to give me an icon");
				break;
		}
		
		icon.PauseAnim();
		icon.SetSize(iconPrefabVal.width, iconPrefabVal.height);
		
		return icon;
	}
	
	/// <summary>
	/// Each call spawns a blip at the point's HUD position; a separate sound blip is spawned only
	/// when the cooldown has passed and then blocks sound blips for 400 seconds of game time.
	/// </summary>
	public void RadarBlip(Vector3 pos)
	{
		GameObject radarBlip = (GameObject)Instantiate(m_radarBlipPrefab);
		radarBlip.transform.parent = transform;
		radarBlip.transform.localPosition = WorldToHUDPosition(pos);
		radarBlip.transform.localRotation = Quaternion.identity;
		
		if (Time.time >= m_nextRadarBlipSfxTime)
		{
			radarBlip = (GameObject)Instantiate(m_radarBlipSfxPrefab);
			radarBlip.transform.parent = transform;
			radarBlip.transform.localPosition = WorldToHUDPosition(pos);
			radarBlip.transform.localRotation = Quaternion.identity;
			m_nextRadarBlipSfxTime = Time.time + 400.0f;
		}
	}

	public static Vector3 WorldToHUDPosition(Vector3 pos)
	{
		Vector3 screenPoint = Camera.main.WorldToScreenPoint(pos);
		// Unity screen y grows upward from the bottom, while ScreenToHUDPosition expects y
		// measured from the top.
		screenPoint.y = Camera.main.pixelHeight - screenPoint.y;
		return ScreenToHUDPosition(screenPoint);
	}

	public static Vector3 ScreenToHUDPosition(Vector3 screenPos)
	{
		float aspect_ratio = (float)Screen.width/(float)Screen.height;
		// Example on 1920x1080 (aspect about 1.78): screen point (1920, 0) maps to x =
		// 0.5*200*1.78 = about 178 and y = 0.5*200 = 100; the screen center maps to (0, 0). z is
		// always 1.
		return new Vector3((screenPos.x/Screen.width - 0.5f)*200.0f*aspect_ratio, (-screenPos.y/Screen.height + 0.5f)*200.0f, 1.0f);
	}
	
	public static Vector3 HUDToScreenPosition(Vector3 hudPos)
	{
		float aspect_ratio = (float)Screen.width/(float)Screen.height;
		// Inverse of ScreenToHUDPosition, returning y measured from the top: HUD y 100 gives
		// screen y 0, and HUD y -100 gives Screen.height.
		return new Vector3(((hudPos.x/(200.0f*aspect_ratio) + 0.5f)*Screen.width), ((hudPos.y/200.0f) - 0.5f)*-Screen.height, 1.0f);
	}
	
	/// <summary>
	/// Clamps x and y independently into m_HUDLimits shrunk by border on every side; z passes
	/// through unchanged.
	/// </summary>
	public Vector3 ClampToHUDLimits(Vector3 pos, float border = 0f)
	{
		float minx = m_HUDLimits.xMin + border;
		float maxx = m_HUDLimits.xMax - border;
		
		float x = pos.x;
		pos.x = (x > maxx) ? maxx :
				((x < minx) ? minx : x );
				
		float miny = m_HUDLimits.yMin + border;
		float maxy = m_HUDLimits.yMax - border;
		
		float y = pos.y;
		pos.y = (y > maxy) ? maxy :
				((y < miny) ? miny : y );
				
		return pos;
	}
	
	public bool IsVisibleInHUD(Vector3 pos)
	{
		return m_HUDLimits.Contains(pos);
	}
	
	public void OnReadyPressed()
	{
		// Offline the invasion starts at once; online the button is hidden, the waiting text set
		// in Start is shown, and readiness is reported to the network player.
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
			LevelSetup.theLevel.StartInvasion();
		} else {
			m_HUDCountdownButton.gameObject.SetActiveRecursively(false);
			if (m_HUDCountdownText != null) {
				m_HUDCountdownText.gameObject.active = true;
			}
			NetPlayer.LocalPlayer.SetReady();
			
		}
	}
	
	public void SetCountdownText(string text)
	{
		// An empty string hides the countdown text instead of showing it blank.
		if (text.Length > 0) {
			m_HUDCountdownText.Text = text;
			m_HUDCountdownText.gameObject.active = true;
		} else {
			m_HUDCountdownText.gameObject.active = false;
		}
	}
	
	
	
	/// <summary>
	/// Parents the attack's drag icon at the HUD center and tells every opponent widget which
	/// attack is being aimed.
	/// </summary>
	public void MPAttacking(MPAttackDef attackType)
	{
		m_MPAttackDragItem = attackType.GetDragIcon();
		
		if (m_MPAttackDragItem != null) {
			m_MPAttackDragItem.transform.parent = transform;
			m_MPAttackDragItem.transform.localPosition = Vector3.zero;
		}
		
        foreach (HUDMPOpponent opp in m_MPOpponents) {
            opp.AttackSelecting(attackType.m_attackID);
        }
	}
	
	/// <summary>
	/// Unlike MPAttackReleased, this also ends selection on the opponent widgets, and it reports
	/// true rather than false to the placement handler.
	/// </summary>
	public void MPAttackSelected()
	{
		foreach (HUDMPOpponent opp in m_MPOpponents) {
            opp.AttackSelectionEnded();
        }
		
		if (m_MPAttackDragItem != null) {
			Destroy (m_MPAttackDragItem);
			m_MPAttackDragItem = null;
		}
	
		HumanPlacement.Instance.ReleasedMPAttack(true);
        
	}
	
	public void MPAttackReleased()
	{
		if (m_MPAttackDragItem != null) {
			Destroy (m_MPAttackDragItem);
			m_MPAttackDragItem = null;
		}
		
        HumanPlacement.Instance.ReleasedMPAttack(false);
	}
	
	public void UpdateMPDrag(Vector3 inputPos)
	{
		if (m_MPAttackDragItem != null) {
			// Input positions have a bottom-origin y, so it is flipped before conversion, as in
			// WorldToHUDPosition.
			Vector3 hudInputPos = new Vector3(inputPos.x, Screen.height - inputPos.y, 0.0f);
			hudInputPos = HUDManager.ScreenToHUDPosition(hudInputPos);

			Vector3 hudPos = new Vector3();
			hudPos.x = hudInputPos.x;
			hudPos.y = hudInputPos.y;
			hudPos.z = 0.25f;
			m_MPAttackDragItem.transform.localPosition = hudPos;
		}
	}
	
	/// <summary>
	/// Bumped by every DisplayMessage call, so a pending TurnOffMessage can tell whether a newer
	/// message replaced its own.
	/// </summary>
	int m_messageSerial;
	
	/// <summary>
	/// A positive time hides the message after that many seconds; zero leaves it up until an empty
	/// message is sent, and an empty message hides it at once.
	/// </summary>
	public void DisplayMessage(string msg, float timeToDisplay)
	{
		++m_messageSerial;
		if (msg.Length > 0) {
			m_HUDMPDisconnected.gameObject.active = true;
			m_HUDMPDisconnected.Text = msg;
			if (timeToDisplay > 0.0f) {
				StartCoroutine(TurnOffMessage(timeToDisplay));
			}
		} else {
			m_HUDMPDisconnected.gameObject.active = false;
		}
	}
	
	IEnumerator TurnOffMessage(float time)
	{
		// The serial is captured when the coroutine starts, right after DisplayMessage bumped it.
		// If message A is shown for 3 s and message B is sent a second later, the serials differ
		// and A's timer leaves B on screen.
		int serial = m_messageSerial;
		yield return new WaitForSeconds(time);
		if (serial == m_messageSerial) {
			HUDManager.Hud.DisplayMessage("", 0.0f);
		}
	}
	
	/// <summary>
	/// Checks once per frame until the local player is no longer waiting, then clears the message
	/// and the guard so a later interruption can be reported.
	/// </summary>
	IEnumerator WaitForMPInterruptOver()
	{
		while (true) {
			yield return 1;
			if (NetPlayer.LocalPlayer != null && !NetPlayer.LocalPlayer.m_bWaitingInterrupted) {
				DisplayMessage("", 0);
				m_bWaitingInterrupt = false;
				break;
			}
		}
	}
	
	void 		Update()
	{
		LevelSetup	theLevel;
		
		theLevel = LevelSetup.theLevel;
		
		//tick down messages and dismiss
		if (m_InGameMsgTimer > 0.0f) {
			m_InGameMsgTimer -= Time.deltaTime;
			if (m_InGameMsgTimer <= 0.0f) {
				m_InGameMsgPanelMgr.Dismiss();
				
				if (m_MPAttackedIcon != null) {
					Destroy (m_MPAttackedIcon);
				}
			}
		}
		
		// The else-if chain performs at most one panel action per frame, in this order: game-over
		// dismissal, queued placement panel, new instant-buy offer, queued attack panel.
		if (theLevel.GameOver) {
			if (m_InGameMsgPanelMgr.CurrentPanel != null) {
				m_InGameMsgPanelMgr.Dismiss();	
			}
		}  else if (m_bQueueInstabuyPlacement) {
			m_bQueueInstabuyPlacement = false;
			
			
			m_InGameMsgPanelMgr.BringIn("InstaBuyPlacePanel");
		} else if (theLevel.m_currInstabuy != m_offeredPower) {
			Power_Base instabuy = theLevel.m_currInstabuy;
			if (instabuy != null) {
				m_offeredPower = instabuy;
				Debug.Log ("*** Offering power: " + m_offeredPower.name);
				
				m_InGameMsgPanelMgr.BringIn("InstaBuyPanel");
			} else {
				m_offeredPower = null;
			}
		} else if (m_bMPAttackedQueued && m_offeredPower == null) {
			OnscreenLog.Log("Bringing in queued attack panel");
			m_InGameMsgPanelMgr.BringIn("MPAttackedPanel", UIPanelManager.MENU_DIRECTION.Forwards);
			m_InGameMsgPanelMgr.CurrentPanel.AddTempTransitionDelegate(MPAttackPanelDone);
			m_bMPAttackedQueued = false;
		}

		if (m_HUDRage != null) {
			if (LevelSetup.theLevel.RageDamage > 1.0f) {
				m_HUDRage.gameObject.active = true;
				m_HUDRagetext.gameObject.active = true;
				// Blinks the rage text every 0.2 s of level timer: at 0.3 s (int)(1.5) is 1, so it
				// shows; at 0.5 s the value is 2, so it hides.
				m_HUDRagetext.renderer.enabled = ((int)(LevelSetup.theLevel.m_LevelTimer*5)%2==1);
			} else {
				m_HUDRage.gameObject.active = false;
				m_HUDRagetext.gameObject.active = false;
			}
		}
		
		if (!m_bWaitingInterrupt && NetPlayer.LocalPlayer != null && NetPlayer.LocalPlayer.m_bWaitingInterrupted) {
			m_bWaitingInterrupt = true;
			
			// The seconds figure is read once, when the interruption is first noticed.
			string msg = string.Format(m_interruptedString, (int)NetPlayer.LocalPlayer.GetWaitingTimeLeft());
			DisplayMessage(msg, 0);
			
			StartCoroutine(WaitForMPInterruptOver());
		}
		
		// With Screen.height of 1080 and aspect 1.78, the limits span x from about -178 to 178 and
		// y from -100 to 100.
		if (m_screenDim.x != Screen.width || m_screenDim.y != Screen.height) {
			Vector3 minHUDPos = ScreenToHUDPosition(new Vector3(0, Screen.height));
			Vector3 maxHUDPos = ScreenToHUDPosition(new Vector3(Screen.width, 0));
			
			m_HUDLimits = new Rect(minHUDPos.x, minHUDPos.y, maxHUDPos.x - minHUDPos.x, maxHUDPos.y - minHUDPos.y);
			
			m_screenDim.x = Screen.width;
			m_screenDim.y = Screen.height;
			
		}
		
		if (Input.GetButtonDown("Pause")) {
			OnPausePressed();
		}
		
		//Esc key
		if (!PauseHandler.bIsPaused) {
			if (Input.GetKeyUp(KeyCode.Escape)) {
				OnPausePressed();
			}
		} else if (Input.GetKeyUp(KeyCode.Escape)) {
			PauseHandler.UnpauseGame();
		}
	}
	
	
	
	public void OnPausePressed()
	{
		if (!PauseHandler.bIsPaused) {
			PauseHandler.PauseGame();
		}
	}
	
	/// <summary>
	/// Called when the attack panel's transition ends; the panel then stays for m_MPAttackInfoTime
	/// seconds (0.75 by default) before Update dismisses it.
	/// </summary>
	void MPAttackPanelDone(UIPanelBase panel, EZTransition transition)
	{
		m_InGameMsgTimer = m_MPAttackInfoTime;
	}
	
	/// <summary>
	/// Replaces any earlier attack icon, fills in the attack and attacker names, and places the
	/// attack's HUD icon at the icon anchor with its count label blanked. When an instant-buy offer
	/// is up, the panel waits for Update; otherwise it comes in now and its finished transition
	/// arms the dismiss timer.
	/// </summary>
	public void MPAttacked(MPAttackDef def, string attackerName)
	{
		if (m_MPAttackedIcon != null) {
			Destroy (m_MPAttackedIcon.gameObject);
		}
		
		Debug.Log ("You got attacked by " + attackerName + " with " + def.m_name);
		m_MPAttackDesc.Text = def.m_name;
		m_MPAttackerName.Text = attackerName;
		
		m_MPAttackedIcon = def.GetHudIcon();
		m_MPAttackedIcon.transform.parent = m_MPAttackIconLoc.transform;
		m_MPAttackedIcon.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);//hacky constant scale from buybutton
		
		m_MPAttackedIcon.transform.Find ("consumableCountLabel").GetComponent<SpriteText>().Text = "";
		
		
		m_MPAttackedIcon.transform.localPosition = Vector3.zero;
		if (LevelSetup.theLevel.m_currInstabuy != null) {
			m_bMPAttackedQueued = true;
		} else {
			m_InGameMsgPanelMgr.BringIn("MPAttackedPanel");
			m_InGameMsgPanelMgr.CurrentPanel.AddTempTransitionDelegate(MPAttackPanelDone);
		}
	}
	
	/// <summary>
	/// Shows the time until invasion while it is positive, otherwise the level timer; the first
	/// time the invasion countdown is over, the ready button and countdown text are hidden once.
	/// </summary>
	public void ManualUpdate()
	{
		float timeLeft = 0.0f;
		
		if (LevelSetup.theLevel.RemainingTimeToInvasion > 0.0f) {
			timeLeft = LevelSetup.theLevel.RemainingTimeToInvasion;
		} else {
			if (!m_bChangedCountdown) {
				m_HUDCountdownButton.gameObject.SetActiveRecursively(false);
				m_HUDCountdownText.gameObject.active = false;
				m_bChangedCountdown = true;
			}
			timeLeft = LevelSetup.theLevel.m_LevelTimer;
		}
		
		if (LevelSetup.theLevel is LevelSetup_Survival) {
			//hide clock
			m_HUDCountdownTime.transform.parent.gameObject.SetActiveRecursively(false);
		} else if (m_lastTimeLeft != (int)timeLeft) {
			m_lastTimeLeft = (int)timeLeft;
			
			TimeSpan	ts = TimeSpan.FromSeconds(timeLeft);
			m_HUDCountdownTime.Text = string.Format("{0}:{1:D2}", ts.Minutes, ts.Seconds);
		}
		
		Camera mainCamera = Camera.main;
		if ( mainCamera != null ) {
			SkyCam skyCam = mainCamera.GetComponent<SkyCam>();
			if ( skyCam != null ) {
				float PosY = skyCam.transform.position.y;
				if ( PosY > ICON_YPOINT ) {
					// Mathf.Lerp clamps its factor, so with the defaults a camera at y 110 gives
					// alpha 0.1 + 0.9*0.5 = 0.55, and any height from 120 up gives 1.
					m_HUDIconColor.a = Mathf.Lerp (ICON_MINALPHA, 1.0f, (PosY - ICON_YPOINT)/(ICON_ALPHA1YPOINT - ICON_YPOINT));
					m_bIconsShowing = true;
				}
				else {
					// Below the threshold the alpha is set to the minimum only once, on the frame
					// the icons switch to hidden.
					if ( m_bIconsShowing ) {
						m_bIconsShowing = false;
						m_HUDIconColor.a = ICON_MINALPHA;
					}
				}
					
			}
		}
		
	}
	
	/// <summary>
	/// Removes itself from the currency panel first, so it runs once, then unpauses repeatedly
	/// until the game reports it is not paused.
	/// </summary>
	void ReturnedFromZollarManager()
	{
		UIZollarManager.Instance.RemoveDelegate (ReturnedFromZollarManager);
		
		while (PauseHandler.bIsPaused) {
			PauseHandler.UnpauseGameNoMenu();
		}
	}
	
	/// <summary>
	/// When the power is not free and the player lacks specials (checked only if a special cost is
	/// set) or zollars, the game pauses without a menu and the currency panel opens, leaving the
	/// offer up. Otherwise the power executes; on failure the offer is cleared, and on success the
	/// panel's dismissal queues the placement panel.
	/// </summary>
	void OnBuyPower()
	{
		if (m_offeredPower == null) {
			Debug.LogError ("ERR: OnBuyPower - offeredPower is null?!");
			return;
		}
		
		int zCost = m_offeredPower.m_zcost;
		int specialCost = m_offeredPower.m_specialCost;
		
		if (!m_offeredPower.IsFree()) {
			if ((specialCost > 0 && PlayerUser.Instance.PlayerData["specials"].AsInt() < specialCost) ||
				PlayerUser.Instance.PlayerData["zollars"].AsInt() < zCost) {

				//bring up screen that lets player refill
				PauseHandler.PauseGameNoMenu();
				
				UIZollarManager.Instance.AddDelegate(ReturnedFromZollarManager);
			
				UIZollarManager.Instance.BringInPanel();
				return;
			}
		}
		
		if (!m_offeredPower.Execute()) {
			m_offeredPower = null;
		} else {
			//from now on we let placement notify us with NotifyProxyPlacementDone, not this callback
			m_InGameMsgPanelMgr.CurrentPanel.AddTempTransitionDelegate(InstabuyDismissComplete);
		}
		
		m_InGameMsgPanelMgr.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
	}
	
	void InstabuyDismissComplete(UIPanelBase panel, EZTransition transition) {
		m_bQueueInstabuyPlacement = true;
	}
	
	/// <summary>
	/// Clears the stored offer, which also lets a queued attack panel come in on the next Update.
	/// </summary>
	public void NotifyProxyPlacementDone(Power_Base power)
	{
		if (m_InGameMsgPanelMgr.CurrentPanel != null) {
			m_InGameMsgPanelMgr.Dismiss();
		}
		
		m_offeredPower = null;
	}
	
	/// <summary>
	/// Ignored when there is no level or the game is over; otherwise the breach panel shows for 1.5
	/// seconds.
	/// </summary>
	public void NotifyZooBreach()
	{
		if (LevelSetup.theLevel == null || LevelSetup.theLevel.GameOver) {
			return;
		}
		m_HUDZooBreach.BringIn(0);
		
		
		StartCoroutine(DismissZooBreach());
	}
	
	/// <summary>
	/// Set when the instant-buy panel finishes its dismissal; Update consumes it to bring in the
	/// placement panel.
	/// </summary>
	bool			m_bQueueInstabuyPlacement = false;
	
	IEnumerator DismissZooBreach()
	{
		yield return new WaitForSeconds(1.5f);
		m_HUDZooBreach.Dismiss();
	}
}
