/*
 * Runs a single level from load to results screen. Awake registers one static instance, spawns the
 * configured prefabs and starts loading a base level additively. Update waits until those loads
 * finish and fires the level-ready callbacks, then counts m_LevelTimer down through UpdateTime.
 * The timer starts at m_timeToInvasion + m_timeToSurvive; above m_timeToSurvive is the setup
 * phase, at or below it is the invasion, and reaching zero offline wins the level. Infected counts
 * drive a rage multiplier, and a small rotating set of instant-buy powers is offered on timers. A
 * win or loss ends in KillWorld, which disables units, destroys the world hierarchy and loads a
 * results scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class LevelSetup : Photon.MonoBehaviour {
	public const float PLAY_UNITS_Y = 0.0f;
	
    public string m_baseLevelName;
	public int m_maxUnits = 50;
	public float m_CamMaxHeight;
	public float m_CamsnapCloseHeight;
	public float m_CamsnapFarHeight;
	public float m_CamMinHeight = 15f;		
	public Vector3 m_camMax;
	public Vector3 m_camMin;
    public bool m_bChallengeEdit = false;
    public bool m_bChallengeLoad = false;
    private bool m_bChallengeLoaded = false;

	public int m_humanStartingCash = 0;
	public float m_timeToInvasion;
	public float m_timeToSurvive;
	/// <summary>
	/// Positive during the setup phase and zero when the invasion begins. For example, with
	/// m_timeToInvasion 30 and m_timeToSurvive 120, the timer starts at 150, so this property
	/// starts at 30.
	/// </summary>
	public float RemainingTimeToInvasion { 
		get {
			return m_LevelTimer - m_timeToSurvive;
		}
	}
	/// <summary>
	/// The single countdown for both phases. UpdateTime writes it, and the master client in a
	/// networked game also sends it to other players.
	/// </summary>
	[HideInInspector] public float m_LevelTimer;
    /// <summary>
    /// Adds up every change passed through UpdateTime, including the jump made by StartInvasion.
    /// With a descending timer it becomes more negative over time.
    /// </summary>
    [HideInInspector] public float m_AbsoluteLevelTimer = 0f;
    /// <summary>
    /// Swings between 0 and 1 only while rage damage is above 1. It is stepped in Update.
    /// </summary>
    [HideInInspector] public float m_rageColorValue = 0f;
    public bool m_bOptSaveAllVIPs = false;
    public bool m_bOptMoveVIPS = true;
    public bool m_bOptSetBlockadeFire = true;

	public string m_nextLevel;

	public AudioClip m_invasionStartingSfx;
	public AudioClip m_timesUpSfx;

	public MusicControl m_musicPlayer;
	
	public AudioClip m_startGameVO;
	public AudioSource m_VOPlayer;
	private int m_nextVO = 0;
	public AudioClip[] m_VOLines;
	public float[] m_VOTimings;

	public float m_sellFactor = 0.5f;
	public float m_upgradedSellFactor = 0.35f;

	private bool m_bGameOver = false;
	public bool GameOver { 
		get { return m_bGameOver; }
		// Setting this to true turns player updates back on. Awake switched them off while the
		// level is live.
		protected set {
            m_bGameOver = value;
            if (value)
            {
                PlayerUser.Instance.m_bDontDoUpdates = false;
            }
        }
	}

	public int m_numAllowedHumanActions = 3;
	
	public float m_zombieMultiplier = 1f;

	public GameObject[] m_humanTypes;
    public Texture2D m_MPHUDOpponentTex;
	public GameObject m_heliPrefab;
	public int m_maxHelis = 3;
	public float m_minHeliHeight = 15f;
	public float m_maxHeliHeight = 45f;
    public float m_timeToSummary = 10f;
    public int m_levelExpGained = 1000;
	
	public bool GameWon { get; private set; }

	public GameObject[] m_prefabsToInstantiate;
    public int m_infectedCap = 200;
    public int m_respawnThreshold = 100;
    public float m_rageTimeToMax = 20f;
    public float m_rageTimeToNormal = 3f;
    public float m_rageMaxDamage = 4f;
    public float m_rageMaxSpeed = 2f;
    private float m_rageDamage = 1f;
    private float m_rageSpeed = 1f;


    /// <summary>
    /// Becomes true once the timer falls to m_timeToSurvive or below. Update only runs the instabuy
    /// cycle while this is true.
    /// </summary>
    public virtual bool InvasionStarted { 
		get {
			return m_LevelTimer <= m_timeToSurvive;
		}
	}
	/// <summary>
	/// Negative before the invasion, and counts up from zero once it starts.
	/// </summary>
	public float TimeSinceInvasion {
		get {
			return m_timeToSurvive - m_LevelTimer;
		}
	}
	
	public bool IsMPReady { get; private set; }

	public int m_NumRemainingVIPs = 0;
	private List<HumanVIP> m_VIPs;
	
	public bool m_bPauseTimer = false;
	
	[HideInInspector] public bool m_bForceRage = false;
	
	[HideInInspector] public int m_PeakInfected = 0;
	[HideInInspector] public int m_TotalInfected = 0;
	[HideInInspector] public int m_TotalHumans = 0;
	[HideInInspector] public float m_TotalHumanHealth = 0.0f; 
	[HideInInspector] public int m_TotalHumansUpgraded = 0;
	
	/// <summary>
	/// Set when m_TotalInfected reaches m_infectedCap and cleared only when it drops to
	/// m_respawnThreshold or below. For example, with 200 and 100, the cap stays on from 200 until
	/// the count falls to 100.
	/// </summary>
	private bool m_bCapped = false;
	public bool Capped { get { return m_bCapped; } }

    public List<SpriteRoot> m_deadVIPIcons = new List<SpriteRoot>();

	[HideInInspector] public GameObject m_overrideInfectedTarget;
	public int m_InstabuyNumTypes = 2;
    public Power_Base m_InstabuyPreferred;
    private List<InstaBuyRecord> m_availableInstabuys;
    [HideInInspector] public Power_Base m_currInstabuy;
	public float m_InstabuyTimeBetweenChecks = 5f;
    public float m_InstabuyTimeAfterPurchase = 15f;
    [HideInInspector] public float m_currInstabuyTime;
	
	public float RageDamage { get { return m_rageDamage; } }
	public float RageSpeed { get { return m_rageSpeed; } }
	
    public bool m_bDoNotLoadPlayerSystem = false;
    
    /// <summary>
    /// Pairs an offered power with the number of times it has been offered this level. Update
    /// compares that count with the power's m_offersPerLevel.
    /// </summary>
    public class InstaBuyRecord {
        public int timesUsed; public Power_Base power;
    }
	
	/// <summary>
	/// Set by the first Awake to run. Any later LevelSetup destroys its own GameObject.
	/// </summary>
	[HideInInspector] public static LevelSetup theLevel { get; private set; }
	
	/// <summary>
	/// m_baseLevelRoot is the "_Environment" object found after the base level finished loading.
	/// Destroying it here removes the additively loaded world along with this component.
	/// </summary>
	public virtual void OnDestroy() {
		Destroy(m_baseLevelRoot);
        m_baseLevelRoot = null;
		m_invasionStartingSfx = null;
		m_timesUpSfx = null;
		m_musicPlayer = null;
		m_startGameVO = null;
		m_VOPlayer  = null;
		m_VOLines = null;
		m_humanTypes = null;
		m_heliPrefab = null;
		m_prefabsToInstantiate = null;
		m_VIPs  = null;
		m_overrideInfectedTarget = null;
		m_InstabuyPreferred = null;
		m_availableInstabuys = null;
		m_currInstabuy = null;
		m_loadingObj = null;
		m_baseLoadingOps = null;
		m_baseLevelRoot = null;
	}
	private GameObject m_loadingObj;
	private List<AsyncOperation> m_baseLoadingOps;
	/// <summary>
	/// Player updates stay off until GameOver is set true. Prefabs are instantiated under their
	/// prefab names, without the "(Clone)" suffix, before the unit registry sets itself up.
	/// </summary>
	public virtual void Awake() {
		if(!m_bDoNotLoadPlayerSystem)
        {
            PlayerUser.Instance.m_bDontDoUpdates = true;
            foreach (GameObject prefab in m_prefabsToInstantiate)
            {
                GameObject inst = (GameObject)Instantiate(prefab);
                inst.name = prefab.name;
            }
            UnitAssetRegistry reg = SingletonResource<UnitAssetRegistry>.Instance;
            reg.SetupExisting();


            //this handles a base level which is added in
            if (m_baseLevelName.Length == 0)
                m_baseLevelName = GetBaseLevelName(Application.loadedLevelName);

            // A challenge load starts no base-level load. m_baseLoadingOps then stays null, so
            // AddLevelReadyDelegate runs callbacks at once and Update skips the wait.
            if (!m_bChallengeLoad)
            {
                Debug.Log("* Loading base level: " + m_baseLevelName);
                m_baseLoadingOps = new List<AsyncOperation>();
                m_baseLoadingOps.Add(Application.LoadLevelAdditiveAsync(m_baseLevelName));
            }

            Util_GameObject.FlurryEventWithParamsAndPlayerLevel("PlayLevel", null, true);
        }

        if (m_bChallengeEdit)
        {
            // no need to keep track of async op, this is a temporary box.
            Application.LoadLevelAdditiveAsync("challengeGUI");
        }

        // A duplicate still runs the spawning and loading steps above before it destroys itself.
        // Only the first instance becomes theLevel and sets up the timer and VIP list.
        if (theLevel != null)
        {
            Debug.Log("WARNING: you have >1 LevelSetup object.  The FIRST one was used.");
            Destroy(this.gameObject);
            return;
        }
        theLevel = this;
		// The countdown starts at the full setup time plus the survival time.
		m_LevelTimer = m_timeToInvasion + m_timeToSurvive;
		
		m_VIPs = new List<HumanVIP>();
		m_NumRemainingVIPs = 0;
	}
  public delegate void LevelReadyDelegate();
  private LevelReadyDelegate m_levelReadyDelegate;
  /// <summary>
  /// Calls the delegate at once if there is nothing to wait for. Otherwise it is chained and run
  /// once by Update when every base-level load reports done.
  /// </summary>
  public void AddLevelReadyDelegate(LevelReadyDelegate del) {
    if (m_baseLoadingOps == null || m_baseLoadingOps.Count == 0) {
      del();
      return;
    }
    m_levelReadyDelegate += del;
  }

  private GameObject m_baseLevelRoot;
	public virtual void Update() {
		// Any unfinished load returns from the whole of Update, so no timer, rage or instabuy
		// logic runs while the base level loads.
		if(m_baseLoadingOps != null) {
			foreach (AsyncOperation baseOp in m_baseLoadingOps) {
				if(baseOp != null && !baseOp.isDone)
					return;
			}
			// Clearing the list marks loading as finished. From then on, every 450th frame takes
			// the forced collection branch below instead.
			m_baseLoadingOps = null;
			m_baseLevelRoot = GameObject.Find("_Environment");
            // Provide sync override
            if (m_levelReadyDelegate != null) m_levelReadyDelegate();
            m_levelReadyDelegate = null;
		}
        else if (Time.frameCount % 450 == 0)
        {
            System.GC.Collect(1, System.GCCollectionMode.Forced);
        }
		
		// Challenge editing stops here, so the timer never advances in that mode.
		if (m_bChallengeEdit)
			return;

        if (m_bChallengeLoad && !m_bChallengeLoaded)
        {
            // Do this in update because it can't happen when the level is loaded.
            ChallengeEditUi.LoadPlay();
            this.m_bChallengeLoaded = true;
        }
		
		if (RageDamage > 1.0f) {
			// Maps the cosine of five times the timer from the range -1..1 to 0..1. This gives a
			// pulsing value whose rate is tied to the countdown.
			m_rageColorValue = (1.0f + Mathf.Cos(m_LevelTimer * 5.0f)) / 2.0f;
		}
		
		if(!m_bPlayedStartup) {
			m_VOPlayer.PlayOneShot(m_startGameVO);
			m_bPlayedStartup = true;
		}
        // Counts down once per frame after a win and calls KillWorld only on the frame it crosses
        // zero. It never goes positive again, so it cannot fire twice.
        if (GameWon && m_timeToSummary > 0) {
            m_timeToSummary -= Time.deltaTime;
            if (m_timeToSummary <= 0) {
			    KillWorld();
            }
		}
		// After game over, the connected master client still ticks and broadcasts the timer, but
		// every other step below is skipped.
		if (GameOver) {
			if(PhotonNetwork.connected) {
				if(PhotonNetwork.isMasterClient) {
					m_LevelTimer -= Time.deltaTime;
					NetPlayer.LocalPlayer.ServerUpdateTime(m_LevelTimer);
				}
			}
			return;
		}
		// Only an offline game or a master client that has received MPReady advances the timer
		// here. Other clients skip this call.
		if(PhotonNetwork.connectionState == ConnectionState.Disconnected || (PhotonNetwork.isMasterClient && IsMPReady)) {
			UpdateTime(m_LevelTimer - Time.deltaTime);		
		}
		
		HumanBase.PumpHumanScheduler(m_numAllowedHumanActions);
		// every frame decay/increase influence zone
		if(Capped || m_bForceRage) {
			// Rises linearly toward the maximum. For example, with max damage 4 and
			// m_rageTimeToMax 20, the rate is 0.2 per second, so damage climbs from 1 to 4 in 15
			// seconds. The tiny constant avoids dividing by zero when the time is 0.
			float invTime = 1f/(m_rageTimeToMax+0.000001f);
			float ddDamage = m_rageMaxDamage * invTime;
			float ddSpeed = m_rageMaxSpeed * invTime;
			m_rageDamage = Mathf.Min(m_rageDamage + Time.deltaTime * ddDamage, m_rageMaxDamage);
			m_rageSpeed = Mathf.Min(m_rageSpeed + Time.deltaTime * ddSpeed, m_rageMaxSpeed);
		} else {
			// Falls back at max divided by m_rageTimeToNormal, clamped at 1. For example, 4 over 3
			// seconds is about 1.33 per second.
			float invTime = 1f/(m_rageTimeToNormal+0.000001f);
			float ddDamage = m_rageMaxDamage * invTime;
			float ddSpeed = m_rageMaxSpeed * invTime;
			m_rageDamage = Mathf.Max(m_rageDamage - Time.deltaTime * ddDamage, 1f);
			m_rageSpeed = Mathf.Max(m_rageSpeed - Time.deltaTime * ddSpeed, 1f);
		}
		
		// One timer drives both states. When it expires with no offer, a new offer is picked. When
		// it expires with an offer still open, the offer is withdrawn and the post-purchase delay
		// applies.
		if(InvasionStarted) {
			// check for random instabuying
			if(!m_bPauseTimer)
				m_currInstabuyTime -= Time.deltaTime;
			if(m_currInstabuyTime <= 0) {
				if(m_currInstabuy == null) {
					int numInstabuys = m_availableInstabuys.Count;
					// Starts scanning at a random record and wraps around, so each record is tried
					// once. For example, with 2 records and rnd 1, the order is 1 then 0.
					int rnd = Random.Range(0, numInstabuys);
					for (int i = 0; i < numInstabuys && m_currInstabuy == null; i++) {
						// go through in a random order
						int idx = (i + rnd) % numInstabuys;
						Power_Base power = m_availableInstabuys[idx].power;
						// A power qualifies while it is under its per-level offer count and
						// OfferPower is true. The survival subclass bypasses both checks.
						if((m_availableInstabuys[idx].timesUsed < power.m_offersPerLevel && power.OfferPower) || this is LevelSetup_Survival) {
							if(!power.IsFree()) {
								Dictionary<string,string> instabuy = new Dictionary<string,string>();
								instabuy.Add("instabuy",power.name);
								instabuy.Add("ziomondCost",power.m_specialCost.ToString());
	
								if(PhotonNetwork.connected) {
									Util_GameObject.FlurryEventWithParamsAndPlayerLevel("MPinstabuy_offered",instabuy,false);
								} else {
									Util_GameObject.FlurryEventWithParamsAndPlayerLevel("SPinstabuy_offered",instabuy,false);
								}
							} else {
								Dictionary<string,string> instabuy = new Dictionary<string,string>();
								instabuy.Add("instabuy",power.name);
	
								if(PhotonNetwork.connected) {
									Util_GameObject.FlurryEventWithParamsAndPlayerLevel("MPinstabuy_offered_free",instabuy,false);
								} else {
									Util_GameObject.FlurryEventWithParamsAndPlayerLevel("SPinstabuy_offered_free",instabuy,false);
								}
							}
							m_currInstabuy = power;
							m_availableInstabuys[idx].timesUsed++;
						}
					}
					// A successful pick stays open for the power's own m_offerTime. If nothing
					// qualified, another attempt comes after m_InstabuyTimeBetweenChecks.
					if(m_currInstabuy != null) {
						m_currInstabuyTime = m_currInstabuy.m_offerTime;
					} else {
						m_currInstabuyTime = m_InstabuyTimeBetweenChecks;
					}
				} else {
					// An offer left unbought until its time ran out is dropped.
					m_currInstabuy = null;
					m_currInstabuyTime = m_InstabuyTimeAfterPurchase;
				}
			}
		}
	}
	/// <summary>
	/// Index 0 holds m_InstabuyPreferred when one is set, because ManualStart adds it first.
	/// Otherwise it holds the first random pick.
	/// </summary>
	public void ForceInstabuy() {
		// picks the next instabuy and offers it, skipping the timer
		m_currInstabuy = m_availableInstabuys[0].power;
		m_currInstabuy.ResetFree();
		m_availableInstabuys[0].timesUsed++;
		m_currInstabuyTime = m_currInstabuy.m_offerTime;
	}

	private bool m_bPlayedStartup = false;
	
	//Photon methods
	private void OnDisable() {
		// Closes the timed "PlayLevel" analytics event that Awake logged with the timed flag set.
		JALVANEXFlurry.EndTimedEvent("PlayLevel");
	}

	/// <summary>
	/// Removes every networked object owned by a player who left, so their units do not linger.
	/// </summary>
	private void OnPhotonPlayerDisconnected(PhotonPlayer player) {
		Debug.Log("Server destroying player " + player.ToString());
		PhotonNetwork.DestroyPlayerObjects(player);
	}

	/// <summary>
	/// Start calls this unless in challenge edit mode. The first instabuy check is delayed to three
	/// times the normal interval.
	/// </summary>
	public void ManualStart() {
		m_currInstabuyTime = m_InstabuyTimeBetweenChecks * 3;
		
		HumanBase.InitHumanScheduler (m_numAllowedHumanActions);
		
		// init instabuys
		List<Power_Base> availableInstabuys = new List<Power_Base>();
		foreach(Power_Base power in SingletonResource<InfectedObjectCatalogue>.Instance.m_InstaBuys) {
			if(power.CheckValidForLevel()) {
				availableInstabuys.Add(power);
			}
		}
		
		// The preferred power goes first and is removed from the pool. Random picks without
		// repeats then fill the list up to m_InstabuyNumTypes, or until the pool is empty.
		m_availableInstabuys = new List<InstaBuyRecord>(m_InstabuyNumTypes);
		if(m_InstabuyPreferred != null) {
			// use preference
			InstaBuyRecord rec = new InstaBuyRecord();
			rec.power = m_InstabuyPreferred;
			m_availableInstabuys.Add(rec);
			availableInstabuys.Remove(m_InstabuyPreferred);
		}
		for (int i = m_availableInstabuys.Count; i < m_InstabuyNumTypes && availableInstabuys.Count > 0; i++) {
			Power_Base power = null;
			int rndIdx = Random.Range(0, availableInstabuys.Count);
			power = availableInstabuys[rndIdx];
			availableInstabuys.Remove(power);
			InstaBuyRecord rec = new InstaBuyRecord();
			rec.power = power;
			m_availableInstabuys.Add(rec);
		}
		foreach (InstaBuyRecord iiibuy in m_availableInstabuys) {
			Debug.Log("* selected instabuy: " + iiibuy.power.name);
		}
		
		// Challenge loads keep the multiplier set on the component instead of the per-mission
		// value.
		if(SingletonResource<GameConfig>.Instance != null && !m_bChallengeLoad) {
			m_zombieMultiplier = SingletonResource<GameConfig>.Instance.GetZMultiplierForMission(m_baseLevelName);
		}
		
		// Humans already placed in the scene are committed through the same path as placed ones.
		GameObject[] placedHumans = GameObject.FindGameObjectsWithTag("Human");
		
		foreach(GameObject human in placedHumans) {
			human.GetComponent<HumanBase>().CommitPlacement(true);
		}
	}
	
	public virtual void Start() {
		m_loadingObj = GameObject.FindGameObjectWithTag("Loading");
		if(!m_bChallengeEdit) {
			ManualStart();
		}
	}
	
	/// <summary>
	/// Until this is called, a master client does not advance the timer in Update.
	/// </summary>
	public void MPReady() {
		IsMPReady = true;
	}
	
	/// <summary>
	/// Adds the VIP's health fraction to the shared health total, the same way IncrHumans does for
	/// ordinary humans.
	/// </summary>
	public void AddVIP(HumanVIP vip) {
		m_VIPs.Add(vip);
		m_TotalHumanHealth += vip.m_currHealth / vip.m_Health;
		m_NumRemainingVIPs++;
	}
	
	/// <summary>
	/// The count and the dead-VIP icon are updated before the game-over check, so deaths after a
	/// loss are still recorded.
	/// </summary>
	public void VIPKilled(HumanVIP vip) {
		m_NumRemainingVIPs--;
        m_deadVIPIcons.Add(vip.StealMyFace());

		if(GameOver) {
			return;
		}
		// With m_bOptSaveAllVIPs any single death loses the level. Otherwise only the last one
		// does.
		if(theLevel.m_bOptSaveAllVIPs || m_NumRemainingVIPs == 0) {
            if (!InfectedDebug.m_bDebugCantLose)
            {
                LoseGame();
            }
		}
	}
	
	/// <summary>
	/// Disables infected and human behaviour and shrinks the camera far plane to one unit past the
	/// near plane. It then hides the HUD camera and destroys the hierarchy that contains the nav
	/// mesh.
	/// </summary>
	public void KillWorld() {
		GameObject[] zombies = GameObject.FindGameObjectsWithTag("Infected");
		foreach(GameObject zombie in zombies) {
			if(zombie != null) {
				if(zombie.GetComponent<NavFollower>() != null) {
					zombie.GetComponent<NavFollower>().enabled = false;
				}
				zombie.GetComponent<InfectedBase>().enabled = false;
			}
		}

		Camera.main.farClipPlane = Camera.main.nearClipPlane + 1;
		
		GameObject[] humans = GameObject.FindGameObjectsWithTag("Human");
		foreach(GameObject human in humans) {
			human.GetComponent<HumanBase>().enabled = false;
		}
		
		GameObject hudCamera = GameObject.FindGameObjectWithTag("HUDCamera");
		if(hudCamera != null) {
			hudCamera.active = false;
		}
		
		// get painters outta here
		Transform navRoot = NavMesh.Instance.transform;
		Transform root = navRoot.parent;
		navRoot.parent = null;
		while(root.parent != null) {
			root = root.parent;
		}
		Destroy(root.gameObject);
		root = null;

		//delete the unit assets 
		SingletonResource<UnitAssetRegistry>.Instance.ClearCache();
		
		StartCoroutine(KillWorldCleanup());		
	}

	/// <summary>
	/// Waits two frames so the destroyed objects are actually gone before collecting and unloading
	/// assets. It then shows the results screen.
	/// </summary>
	private IEnumerator KillWorldCleanup() {
		yield return null;
		yield return null;
		System.GC.Collect();
		System.GC.Collect();
		yield return Resources.UnloadUnusedAssets();

		yield return StartCoroutine(ShowResults());
	}

	/// <summary>
	/// Any non-disconnected state uses the multiplayer results scene. The loop polls each frame
	/// until the loaded scene's results singleton exists.
	/// </summary>
	protected virtual IEnumerator ShowResults() {
		// get results screen up
		if(PhotonNetwork.connectionState != ConnectionState.Disconnected)
		{
			yield return Application.LoadLevelAdditiveAsync("GameOverMP");
			while(null == MPResults.Instance)
			{
				yield return null;
			}
			MPResults.Instance.ShowPanel();
		}
		else
		{
			yield return Application.LoadLevelAdditiveAsync("GameOverSP");
			Debug.LogWarning(" done loading gameoversp");
			while(null == SPResults.Instance)
			{
				Debug.LogWarning(" Waiting for spresults");
				yield return null;
			}
			SPResults.Instance.ReportScore(GameWon);
		}
	}

	/// <summary>
	/// Offline play tears the world down at once. Online play notifies the network and leaves
	/// teardown to later game-over handling. Both paths remove the placement object and set
	/// GameOver.
	/// </summary>
	public virtual void LoseGame() {
		if(PhotonNetwork.connectionState == ConnectionState.Disconnected) {
			Destroy((FindObjectOfType(typeof(HumanPlacement)) as HumanPlacement).gameObject);

			KillWorld();
		} else {
			NetPlayer.LocalPlayer.LocalNotifyLost();
			Destroy((FindObjectOfType(typeof(HumanPlacement)) as HumanPlacement).gameObject);
		}
		GameOver = true;
	}
	
	/// <summary>
	/// Retries random picks until a non-null VIP entry is drawn. The early return covers the case
	/// where no VIPs remain.
	/// </summary>
	public void SetRandomOverrideVIP() {
		if(m_NumRemainingVIPs <= 0) {
			return;
		}
		HumanVIP tgt = null;
		while(tgt == null) {
			tgt = m_VIPs[Random.Range(0, m_VIPs.Count)];
		}
		
		m_overrideInfectedTarget = tgt.gameObject;
		OnscreenLog.Log("Redirecting infected to: " + tgt.name);
	}
	
	public int GetVIPCount() {
		return m_VIPs.Count;
	}
	
	public HumanVIP GetVIP(int idx) {
		// Returns null for any index at or past the end of the list.
		if(idx < m_VIPs.Count) {
			return m_VIPs[idx];
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Crossing the cap turns on rage ramping in Update. The peak records the highest count seen.
	/// </summary>
	public void IncrInfected() {
		m_TotalInfected++;
		if(m_TotalInfected >= m_infectedCap) {
			m_bCapped = true;
		}
		m_PeakInfected = Mathf.Max(m_PeakInfected, m_TotalInfected);
	}
	
	/// <summary>
	/// See m_bCapped for the gap between the cap and the threshold.
	/// </summary>
	public void DecrInfected() {
		m_TotalInfected--;
		if (m_TotalInfected <= m_respawnThreshold) {
			m_bCapped = false;
		}
	}
	
	/// <summary>
	/// Health is added as a fraction of maximum. For example, a human at 50 of 100 adds 0.5.
	/// </summary>
	public void IncrHumans(HumanBase human) {
		m_TotalHumans++;
		m_TotalHumanHealth += human.m_currHealth / human.m_Health;

		if(human.UpgradeLevel > 0) {
			m_TotalHumansUpgraded++;
		}
	}
	
	/// <summary>
	/// The human count is floored at zero, and the same health fraction is subtracted.
	/// </summary>
	public void DecrHumans(HumanBase human) {
		m_TotalHumans = Mathf.Max(0, m_TotalHumans-1);
		m_TotalHumanHealth -= human.m_currHealth / human.m_Health;
		
		if(human.UpgradeLevel > 0) {
			m_TotalHumansUpgraded--;
		}
	}
	
	/// <summary>
	/// Jumping the timer to m_timeToSurvive takes the invasion-start branch in UpdateTime.
	/// </summary>
	public void StartInvasion() {
		if(!InvasionStarted) {
			UpdateTime(m_timeToSurvive);
		}
	}
	
	public void DebugSetLevelTimer(float newtime) {
		m_LevelTimer = newtime;
		
	}

	/// <summary>
	/// Ignored while a "Loading" object exists, while paused, or after game over. The branches
	/// compare the old and new times so each cue fires once, on the call that crosses its
	/// threshold.
	/// </summary>
	public virtual void UpdateTime(float newTime) {
		if(m_loadingObj != null) {
			return;
		}
		if(m_bPauseTimer || GameOver) {
			return;
		}
		// Crossing m_timeToSurvive stops the component's audio and advances the music. It also
		// refreshes funds and starts the recorder if one is set. Otherwise, crossing 5 seconds
		// before the invasion plays the warning sound.
		if(m_LevelTimer > m_timeToSurvive) {
			if(newTime <= m_timeToSurvive) { // invasion start
				gameObject.audio.Stop();
				m_musicPlayer.PlayNextTrack();
				m_LevelTimer = newTime;
				SingletonPhotonBehavior<HumanPlacement>.Instance.UpdateFunds(0);
				if(SingletonPhotonBehavior<HumanPlacement>.Instance.m_recorder != null) {
					SingletonPhotonBehavior<HumanPlacement>.Instance.m_recorder.GameStart();
				}
		} else if (newTime - m_timeToSurvive <= 5f && m_LevelTimer - m_timeToSurvive > 5f && m_invasionStartingSfx != null) {  // warning
				((AudioSource)GetComponent(typeof(AudioSource))).PlayOneShot(m_invasionStartingSfx);
			}
		} else if (m_LevelTimer >= 0) {
			// Cues are used in order, at most one per call. m_VOTimings is expected to descend,
			// with m_VOLines matching it index for index.
			if(m_nextVO < m_VOTimings.Length) {
				float specificTime = m_VOTimings[m_nextVO];
				if(newTime <= specificTime && m_LevelTimer > specificTime) {
					m_VOPlayer.PlayOneShot(m_VOLines[m_nextVO]);
					m_nextVO++;
				}
			}
			// Plays once when the remaining time drops through 5 seconds.
			if (newTime <= 5f && m_LevelTimer > 5f && m_timesUpSfx != null) {  // warning
				((AudioSource)GetComponent(typeof(AudioSource))).PlayOneShot(m_timesUpSfx);
			}
			// Only offline games win here by running out the clock. The mission's experience value
			// replaces the inspector default.
			if(newTime <= 0 && PhotonNetwork.connectionState == ConnectionState.Disconnected) {	//Time's up!
				GameOver = true;
				GameWon = true;

                m_levelExpGained = SingletonResource<GameConfig>.Instance.GetExpForMission(m_baseLevelName);

				// set up heli stuff
				GameObject[] emitters = GameObject.FindGameObjectsWithTag("Emitter");
				int heliCount = 0;
				foreach(GameObject emitter in emitters) {
					EmitCreeps em = emitter.GetComponent<EmitCreeps>();
						
						// Caps helicopters at the smaller of m_maxHelis and half the emitter
						// count, with a minimum of 1. For example, 7 emitters with a maximum of 3
						// gives 3, and 2 emitters gives 1.
						if(heliCount < m_maxHelis && heliCount < Mathf.Max(1, emitters.Length / 2)) {
							Vector3 pos = em.transform.position;
							pos.y = Random.Range(m_minHeliHeight, m_maxHeliHeight);
							Instantiate(m_heliPrefab, pos, Quaternion.identity);
							heliCount++;
						}
				}
			}
		}
		// m_LevelTimer still holds the old value here, so the difference is this call's step.
		m_AbsoluteLevelTimer += newTime - m_LevelTimer;
		m_LevelTimer = newTime;
		if(PhotonNetwork.connected && PhotonNetwork.isMasterClient && NetPlayer.LocalPlayer != null) {
			NetPlayer.LocalPlayer.ServerUpdateTime(newTime);
		}
	}
	
	public void MPGameOver() {
		GameOver = true;
	}

	
	/// <summary>
	/// Non-free offers charge both currencies and log as bought, while free ones only log. Either
	/// way the next offer waits m_InstabuyTimeAfterPurchase.
	/// </summary>
	public void ExecutedInstabuy() {
		if(m_currInstabuy != null) {
			Dictionary<string,string> instabuy = new Dictionary<string,string>();
			instabuy.Add("instabuy",m_currInstabuy.name);
			instabuy.Add("ziomondCost",m_currInstabuy.m_specialCost.ToString());
			
			if(!m_currInstabuy.IsFree()) {
				if(PhotonNetwork.connected) {
					Util_GameObject.FlurryEventWithParamsAndPlayerLevel("MPinstabuy_bought",instabuy,false);
				} else {
					Util_GameObject.FlurryEventWithParamsAndPlayerLevel("SPinstabuy_bought",instabuy,false);
				}
				PlayerUser.Instance.AddCurrency(-m_currInstabuy.m_zcost, -m_currInstabuy.m_specialCost);
			} else {
				if(PhotonNetwork.connected) {
					Util_GameObject.FlurryEventWithParamsAndPlayerLevel("MPinstabuy_free",instabuy,false);
				} else {
					Util_GameObject.FlurryEventWithParamsAndPlayerLevel("SPinstabuy_free",instabuy,false);
				}
			}
			
			Debug.Log("EXECUTED INSTABUY: " + m_currInstabuy.name);
			m_currInstabuy = null; // redundant - timer sets values
			m_currInstabuyTime = m_InstabuyTimeAfterPurchase;
		}
	}

    /// <summary>
    /// With no configured name, it drops the last underscore and everything after it. For example,
    /// "city_night_2" becomes "city_night".
    /// </summary>
    public string GetBaseLevelName(string currLevel)
    {
        if (m_baseLevelName.Length == 0)
        {
            Debug.Log("Defaulting base level with currLevel: " + currLevel);
            return currLevel.Substring(0, currLevel.LastIndexOf('_'));
        }
        return m_baseLevelName;
    }

    public void DebugOpLog(string s) {
		OnscreenLog.Log(GetType().ToString() + ": " + s);
	}

    /// <summary>
    /// The midpoint of the camera bounds on X and Z, at the far snap height.
    /// </summary>
    public Vector3 LevelTopCenter
    {
        get
        {
            return new Vector3(Mathf.Lerp(m_camMin.x, m_camMax.x, 0.5f), m_CamsnapFarHeight, Mathf.Lerp(m_camMin.z, m_camMax.z, 0.5f));
        }
    }
}
