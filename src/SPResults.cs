/*
 * Drives the single-player game-over screen. ReportScore starts a coroutine that mutes sound
 * effects, swaps the HUD for the game-over camera and waits for the attached PlayMakerFSM to enter
 * a state; it then either tallies a win or picks a unit to offer after a loss. On a win it lists
 * saved and dead VIPs, credits currency, stores new experience and level, and builds buy entries
 * for newly unlocked units. The FSM is stepped along through events such as GAMEOVER_WIN,
 * POST_VIPS_NEXT, POST_EXP_NEXT and POST_UNLOCK_NEXT, and it reads boolean flags this code sets.
 * Update animates the experience bar once StartExpBarUpdate is called and reports finished posts,
 * while the button handlers load the next scene and purchases are written into the single-player
 * inventory save slot.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Collections;

public class SPResults : MonoBehaviour
{
	/// <summary>
	/// Currency subtracted for each VIP that died. It is shown as the penalty on each dead VIP's
	/// list entry and multiplied by the dead count when the totals are worked out.
	/// </summary>
	public int m_deadVIPCost = 5000;
	/// <summary>
	/// Fraction of unspent placement funds paid out on a win: 0.1 turns 2500 unspent funds into
	/// +250, and Awake shows it as 10%.
	/// </summary>
	public float m_efficiencyCommission = 0.1f;
	public UIPanelManager m_panels;
	public UIPanelManager m_unlockPanelMgr;
	public UIButton m_unlockPanelCloseButton;
	public Camera m_GameOverCam;
	public GameObject[] m_rewardSounds;
	public GameObject m_failedToSavedSound;
	public AudioSource m_boomSound;
	/// <summary>
	/// Index into m_rewardSounds for the next saved VIP. It is reset to zero at the start of each
	/// report, so the array needs at least as many entries as the level has saved VIPs.
	/// </summary>
	private int m_numberSaved;
	public GameObject m_listItemPrefab;
	public GameObject m_unlockListItemPrefab;
	public UINonscrollingList m_savedVIPs;
	
	/// <summary>
	/// Unlock entries built on a win. The last element is the one on display, and both the close
	/// path and the buy path remove entries from the end.
	/// </summary>
	private List<IUIObject> m_unlockedItems = new List<IUIObject>();
	public float m_unlockedItemsHeight = 30f;
	public float m_unlockedItemsWidth = 30f;
	public float m_unlockedItemsSpacing = 5f;
	public int m_newUnitSaleAmount;
	public SpriteText m_newItemPercentOffText;
	public LocalizedString m_freeText = new LocalizedString("FREE");
	public LocalizedString m_purchaseText = new LocalizedString("AVAILABLE IN STORE");
	public SpriteText m_currExpLabel;
	public SpriteText m_gainedExp;
	public SpriteText m_nextLvlExp;
	public SpriteText m_currLevel;
	public UIProgressBar m_expBar;
	public LocalizedString[] m_loseHints;
	public UnitBase[] m_loseHintLinkedUnit;
	public SpriteText m_loseHintText;
	public SpriteText m_totalZ;
	public SpriteText m_unspentZ;
	public SpriteText m_unspentPercent;
	public SpriteText m_killedVIPs;
	public SpriteText m_killedVIPCost;
	public SpriteText m_killedVIPTotal;
	public SpriteText m_civ_gainTotal;
	public Transform m_unlockedItemsCenterTransform;
	public SpriteText m_missionNameText;
	public GameObject m_goalListItemPrefab;
	public UIScrollList m_goalList;
	public Color m_civRedTextColor;
	/// <summary>
	/// Pieces of the post text: m_finLevelText takes the mission name, m_friendsText comes before
	/// the saved-friends list, and m_newLevelText takes the new level when it changed.
	/// </summary>
	public LocalizedString m_finLevelText = new LocalizedString("finished mission {0}");
	public LocalizedString m_friendsText = new LocalizedString(" by saving ");
	public LocalizedString m_newLevelText = new LocalizedString(" and advanced to level {0}.");
	public LocalizedString m_finSurvivalText = new LocalizedString("survived to wave {0} in Survival mode!");
	public LocalizedString m_infectedLinkText = new LocalizedString("Play Infected!");
	public AudioSource expSound;
	/// <summary>
	/// Set by StartExpBarUpdate. While it is false, Update keeps the bar still and sends
	/// POST_EXP_NEXT every frame.
	/// </summary>
	private bool showExp = false;
	public LocalizedString m_postSucceeded = new LocalizedString("Successfully posted to Facebook!");
	public LocalizedString m_postFailed = new LocalizedString("Failed to post to Facebook.  Please try again!");
	public LocalizedString m_survivalOver = new LocalizedString("Wave {0}");
	public UIButton m_fbbutton;
	public UIButton m_takeMeToFanfareButton;
	public GameObject m_missionButtons;
	public GameObject m_storeButton;
	public GameObject m_newItemsPanel;
	
	/// <summary>
	/// Outcome passed to ReportScore; OnShowButtons and LastMissionForceStoreOff act only when it
	/// is true.
	/// </summary>
	private bool m_bWon = false;
	private int m_remainingFunds = 0;
	/// <summary>
	/// Experience values for the bar animation: m_startingExp is the stored total before this
	/// mission, m_newExp is the total after it, and m_currExp moves from the first to the second.
	/// </summary>
	private int m_startingExp = 0;
	private int m_newExp = 0;
	private float m_currExp = 0;
	/// <summary>
	/// Levels before and after this mission. UpdateExp raises m_oldLevel to m_newLevel once the bar
	/// fills past the old level's range.
	/// </summary>
	private int m_newLevel = 0;
	private int m_oldLevel = 0;
	
	/// <summary>
	/// When set, unlocked items are still built, but the FSM is not told to show them.
	/// </summary>
	public static bool m_bSuppressUnlocks = false;
	
	/// <summary>
	/// Share of the total experience gain added per second. At 0.7 the bar takes about 1 / 0.7 ≈
	/// 1.43 seconds to fill, whatever the size of the gain.
	/// </summary>
	public float m_expBarFillRate = 0.7f;
	/// <summary>
	/// Seconds waited after adding each VIP entry, whether saved or dead.
	/// </summary>
	public float m_civFillDelay = 1f;
	
	private bool m_bPurchaseUnlocked = false;
	
	public Transform m_failOffers;
	/// <summary>
	/// Units tried in order when no recommended defense yields an offer after a loss.
	/// </summary>
	public HumanBase[] m_fallbackFailOffers;
	/// <summary>
	/// Set when a bought unit could not be placed because the saved selection already holds six or
	/// more entries; a retry then goes through the inventory scene.
	/// </summary>
	private bool m_bNeedInventoryOnRestart = false;
	
	private float m_pulseTimer;
	/// <summary>
	/// Posting state: m_bPosting blocks a second post while one is in progress. The callback sets
	/// m_bpostDone and m_bpostFailed, and Update turns them into an alert and then clears all
	/// three.
	/// </summary>
	private bool m_bpostDone;
	private bool m_bpostFailed;
	private bool m_bPosting;
	
	/// <summary>
	/// Holds the last instance to run Awake; a second instance logs an error but still replaces it.
	/// </summary>
	public static SPResults Instance
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Lifts the temporary sound-effect mute set by ReportScore_Impl, then drops the references
	/// this component holds.
	/// </summary>
	void OnDestroy()
	{
		AudioManager.Instance.SetTypeTempMuted(AudioSourceExtras.eType.SFX, false);
		
		m_panels = null;
		m_unlockPanelMgr = null;
		m_GameOverCam = null;
		m_rewardSounds = null;
		m_failedToSavedSound = null;
		m_boomSound = null;
		m_listItemPrefab = null;
		m_unlockListItemPrefab = null;
		m_savedVIPs = null;
		m_newItemPercentOffText = null;
		m_currExpLabel = null;
		m_gainedExp = null;
		m_nextLvlExp = null;
		m_currLevel = null;
		m_expBar = null;
		m_loseHintText = null;
		m_totalZ = null;
		m_unspentZ = null;
		m_unspentPercent = null;
		m_killedVIPs = null;
		m_killedVIPCost = null;
		m_killedVIPTotal = null;
		m_civ_gainTotal = null;
		m_unlockedItems = null;
		m_goalListItemPrefab = null;
		m_goalList = null;
		expSound = null;
		m_fbbutton = null;
		m_takeMeToFanfareButton = null;
		m_missionButtons = null;
		m_storeButton = null;
		m_newItemsPanel = null;
		m_unlockPanelCloseButton = null;
	}
	
	/// <summary>
	/// Starts with the game-over camera off until a score is reported. The commission is shown as a
	/// truncated whole percentage, so 0.125 shows 12%.
	/// </summary>
	void Awake()
	{
		if (Instance != null)
		{
			Debug.LogError("ERR: too many SPResults!");
		}
		
		Instance = this;
		
		m_GameOverCam.enabled = false;
		
		if (m_unspentPercent != null)
		{
			m_unspentPercent.Text = ((int)(m_efficiencyCommission * 100f)).ToString() + "%";
		}
	}
	
	void OnEnable()
	{
	}
	
	void OnDisable()
	{
	}

	/// <summary>
	/// Fills the level label, progress bar and experience labels from stored player data, with
	/// experience shown relative to the start of the current level. Example: if level 3 starts at
	/// 300, level 4 at 500 and 420 is stored, the label shows 120, the next-level label shows 200
	/// and the bar shows 0.6.
	/// </summary>
	void SetInitialPlayerTopBarValues ()
	{
		SetExperienceProgressBar(PlayerUser.Instance.PlayerData["level"].AsInt(), PlayerUser.Instance.PlayerData["exp"].AsInt());
		m_currLevel.Text = PlayerUser.Instance.PlayerData["level"].AsString();
		
		int currLvl = PlayerUser.Instance.PlayerData["level"].AsInt();
		int currLvlExpNeeded = PlayerUser_Level.GetExpForLevel(currLvl);
		m_currExpLabel.Text = (PlayerUser.Instance.PlayerData["exp"].AsInt() - currLvlExpNeeded).ToString();
		int currlvl = PlayerUser.Instance.PlayerData["level"].AsInt();
		int nextlvlexpneeded = PlayerUser_Level.GetExpForLevel(currlvl + 1) - PlayerUser_Level.GetExpForLevel(currlvl);
		m_nextLvlExp.Text = nextlvlexpneeded.ToString();
	}
	
	public static void CleanUpLevel()
	{
	}
	
	public void RepositionVIPs()
	{
		m_savedVIPs.RepositionItems();
	}
	
	/// <summary>
	/// Moves the last unlock entry to the center anchor and shows its sale percentage. This needs
	/// at least one entry, and that entry must carry a UIBuyItem.
	/// </summary>
	public void RepositionUnlocks()
	{
		m_unlockedItems[m_unlockedItems.Count-1].transform.parent = m_unlockedItemsCenterTransform;
		m_unlockedItems[m_unlockedItems.Count-1].transform.localPosition = new Vector3(0, 0, 0);
		m_newItemPercentOffText.Text = m_unlockedItems[m_unlockedItems.Count-1].gameObject.GetComponent<UIBuyItem>().m_salePercentValue.ToString() + "%";
	}
	
	public void StartExpBarUpdate()
	{
		showExp = true;
	}
	
	/// <summary>
	/// After a win, shows the fanfare button instead of the mission buttons when the current
	/// mission has no successor. It also records the next mission's id for the inventory scene.
	/// </summary>
	public void OnShowButtons()
	{
		if (m_bWon)
		{
			UISinglePlayerMission currentMission = UISinglePlayerMission.GetCurrentMission();
			if (currentMission != null)
			{
				UISinglePlayerMission nextMission = currentMission.GetNextMission();
				if (nextMission != null)
				{
					NextMissionInventory.ms_nextMissionId = nextMission.GetMissionId();
				}
				
				bool bLastMission = nextMission == null;
				Debug.Log("lastmission = " + bLastMission.ToString());
				m_takeMeToFanfareButton.gameObject.SetActiveRecursively(bLastMission);
				m_missionButtons.SetActiveRecursively(!bLastMission);
			}
		}
	}
	
	/// <summary>
	/// Uses the same last-mission test as OnShowButtons, but only hides the store button.
	/// </summary>
	public void LastMissionForceStoreOff()
	{
		if (m_bWon)
		{
			UISinglePlayerMission currentMission = UISinglePlayerMission.GetCurrentMission();
			if (currentMission != null)
			{
				UISinglePlayerMission nextMission = currentMission.GetNextMission();
				if (nextMission != null)
				{
					NextMissionInventory.ms_nextMissionId = nextMission.GetMissionId();
				}
				
				bool bLastMission = nextMission == null;
				if (bLastMission)
				{
					m_storeButton.SetActiveRecursively(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Runs the game-over sequence as a coroutine so it can wait for the FSM and pace the VIP list.
	/// </summary>
	public void ReportScore(bool bWon)
	{
		Debug.LogWarning(" reportscore: " + bWon);
		StartCoroutine(ReportScore_Impl(bWon));
	}
	
	private IEnumerator ReportScore_Impl(bool bWon)
	{
		// Stays muted until OnDestroy lifts it.
		AudioManager.Instance.SetTypeTempMuted(AudioSourceExtras.eType.SFX, true);
		
		m_bWon = bWon;
		m_numberSaved = 0;
		
		HUDManager.Hud.gameObject.SetActiveRecursively(false);
		m_GameOverCam.enabled = true;
		
		// Waits one frame at a time until the FSM has entered a state, so the FSM variables and
		// events below reach a running machine.
		while (GetComponent<PlayMakerFSM>().Fsm.ActiveState == null)
		{
			yield return 1;
		}
		
		// One-shot setting: when it is positive, the buttons are hidden this time and the value is
		// cleared so later game-overs show them.
		if (GlobalSettings.Instance.GetInt("GameOverSP_HideButtons") > 0)
		{
			GetComponent<PlayMakerFSM>().Fsm.GetFsmBool("bHideButtons").Value = true;
			GlobalSettings.Instance.ClearValue("GameOverSP_HideButtons");
			UnityEngine.Debug.LogWarning("HIDE BUTTONS");
		}
		
		DistrictInfo currentDistrict = DistrictInfo.GetCurrentDistrict();
		UISinglePlayerMission currentMission = UISinglePlayerMission.GetCurrentMission();
		
		// Survival shows the reached wave and keeps the larger of it and the stored best wave.
		// Other modes join the district name, mission number and mission name as "District 3:
		// Name".
		if (LevelSetup.theLevel is LevelSetup_Survival)
		{
			int wave = (LevelSetup.theLevel as LevelSetup_Survival).m_wave;
			m_missionNameText.Text = string.Format(m_survivalOver, wave);
			if(wave > PlayerUser.Instance.PlayerData["extra"]["maxwave"].AsInt())
			{
				PlayerUser.Instance.PlayerData["extra"]["maxwave"].SetValue(wave);
			}

			if(JALVANEXOpenFeint.Instance.IsStarted())
			{
				JALVANEXOpenFeint.Instance.SubmitHighScore(wave,
														"You survived to wave " + wave,
														1065117.ToString(),
														true);
			}
		}
		else if (currentDistrict != null && currentMission != null)
		{
			string fullMissionText = currentDistrict.m_districtFriendlyName;
			fullMissionText += " " + currentMission.m_missionNumber;
			fullMissionText += ": " + currentMission.m_missionName;
			
			m_missionNameText.Text = fullMissionText;
		}
		
		// Civilian data is updated and saved with the outcome before either branch runs.
		Singleton<CiviliansManager>.Instance.UpdateAndSave(bWon);
		
		if (bWon) 
		{
			m_panels.BringIn("Winner");
			
			SetInitialPlayerTopBarValues();
			int totalZombies = GoalsManager.MeatGrinder.GetValue();
			JALVANEXOpenFeint.Instance.SubmitHighScore(totalZombies,
													"Total Infected killed: " + totalZombies,
													958546.ToString(),
													true);
			
			Debug.Log ("*** Total zombies killed is now: " + GoalsManager.MeatGrinder.GetValue());
			
			GetComponent<PlayMakerFSM>().Fsm.Event("GAMEOVER_WIN");
			
			
			// Commission on unspent funds, truncated toward zero. VIP values are added to it below
			// before the dead-VIP penalty is applied.
			int zollarIncrease = (int)(SingletonPhotonBehavior<HumanPlacement>.Instance.Funds * m_efficiencyCommission);
			m_unspentZ.text = "+" + zollarIncrease;
			
			yield return new WaitForSeconds(1);
				
			// deadVIPs counts dead VIPs and also indexes m_deadVIPIcons, so the level needs one
			// icon per dead VIP. vipZollarTotal tracks only VIP gains minus penalties.
			int deadVIPs = 0;
			int vipZollarTotal = 0;
			// The first pass lists saved VIPs (non-null entries) and the second lists dead ones
			// (null entries), so every saved entry comes before every penalty.
			for (int i = 0; i < LevelSetup.theLevel.GetVIPCount(); i++)
			{
				HumanVIP vip = LevelSetup.theLevel.GetVIP(i);
				if (vip != null)
				{
					GameObject go = Instantiate(m_listItemPrefab) as GameObject;
					Util_GameObject.SetLayerRecursively(go, gameObject.layer);
					UIListItemContainer container = go.GetComponent<UIListItemContainer>();
					// The VIP's face sprite is reparented onto the list item, so it moves into
					// this screen's layer and hierarchy.
					SpriteRoot sprite = vip.StealMyFace();
					sprite.gameObject.layer = gameObject.layer;
					sprite.transform.parent = container.transform;
					sprite.transform.localPosition = Vector3.zero;
					
					go.SetActiveRecursively(true);
					int vipZollars = vip.ZollarsValue;
					container.Text =  "+" + vipZollars;
					zollarIncrease += vipZollars;
					vipZollarTotal += vipZollars;
					PackedSprite redX = go.transform.FindChild("RedX").GetComponent<PackedSprite>();
					// Zero scale hides the red cross for a saved VIP.
					redX.transform.localScale = Vector3.zero;
					m_savedVIPs.AddItem(container);
					
					// Each saved VIP plays the next reward sound in order.
					m_rewardSounds[m_numberSaved].audio.Play();
					m_numberSaved++;
					
					// Goal for each civilian saved
					GoalsManager.ZeroToHero.Add(1);
					GoalsManager.Ohana.Add(1);
					GoalsManager.DecentSamaritan.Add(1);
					
					RepositionVIPs();
					yield return new WaitForSeconds(m_civFillDelay);
				}
			}

			for (int i = 0; i < LevelSetup.theLevel.GetVIPCount(); i++)
			{
				HumanVIP vip = LevelSetup.theLevel.GetVIP(i);
				if (vip==null)
				{
					GameObject go = Instantiate(m_listItemPrefab) as GameObject;
					UIListItemContainer container = go.GetComponent<UIListItemContainer>();
					SpriteRoot sprite = LevelSetup.theLevel.m_deadVIPIcons[deadVIPs];
					sprite.gameObject.layer = gameObject.layer;
					sprite.transform.parent = container.transform;
					sprite.transform.localPosition = Vector3.zero;
					go.SetActiveRecursively(true);
					SpriteText penaltyText = go.transform.FindChild("Text").GetComponent<SpriteText>();
					penaltyText.color = m_civRedTextColor;
					container.Text = "-" + m_deadVIPCost;
					m_savedVIPs.AddItem(container);
					
					RepositionVIPs();
					
					m_failedToSavedSound.audio.Play();
					
					yield return new WaitForSeconds(m_civFillDelay);
					deadVIPs++;
				}
			}
			
			GetComponent<PlayMakerFSM>().Fsm.Event("POST_VIPS_NEXT");
			
			// Example: a commission of 250, two saved VIPs worth 1000 each and one dead VIP at
			// 5000. zollarIncrease becomes max(0, 2250 - 5000) = 0, so the credited amount never
			// goes below zero.
			int deadCost = deadVIPs * m_deadVIPCost;
			vipZollarTotal -= deadCost;
			m_civ_gainTotal.Text = "+" + vipZollarTotal;
			zollarIncrease = Mathf.Max(0,zollarIncrease-deadCost);
			
			EvvolorNode pdata = PlayerUser.Instance.PlayerData;
			
			if (PlayerUser.Instance != null)
			{
				PlayerUser.Instance.AddCurrency(zollarIncrease, 0);
			}
			
			m_totalZ.Text = "+" + zollarIncrease.ToString();
			
			// Without player data, the level defaults to 1 and experience to 0.
			int level = 1;
			if (pdata != null)
			{
				level = PlayerUser.Instance.PlayerData["level"].AsInt();
				m_startingExp = pdata["exp"].AsInt();
			}
			else
			{
				m_currExpLabel.Text = "0";
				m_currLevel.Text = "1";
				m_startingExp = 0;
			}
			m_currExp = m_startingExp;
			
			// GetExpForLevel gives the total experience at which a level starts, so the label
			// shows the width of the current level's range.
			int nextEXPNeeded = PlayerUser_Level.GetExpForLevel(level+1);
			int normalizedExpNeeded = nextEXPNeeded - PlayerUser_Level.GetExpForLevel(level);
			m_nextLvlExp.Text = normalizedExpNeeded.ToString();
			
			int expGained = LevelSetup.theLevel.m_levelExpGained;
			
			// Replaying a mission already marked completed earns 35% of its experience, truncated,
			// so 200 becomes 70.
			if (currentMission != null && currentMission.IsMissionCompleted())
			{
				expGained = (int)(0.35f * expGained);
			}
			
			if (currentMission != null)
			{
				currentMission.SetCompleted(true);
				// Completing a mission with no successor counts toward MedalOfHonor.
				if (currentMission.GetNextMission() == null)
				{
					GoalsManager.MedalOfHonor.Add(1);
				}
			}
			m_newExp = m_startingExp + expGained;
			
			m_oldLevel = level;
			m_newLevel = level;
			
			// At most one level is gained per mission. If the new total would also reach the level
			// after next, the gain is cut so the total lands 5 below that threshold. Example:
			// start 450, thresholds 500 and 800, gain 400 gives 850 >= 800, so the gain becomes
			// 800 - 450 - 5 = 345 and the total 795.
			if (m_newExp >= nextEXPNeeded)
			{
				Debug.Log("INCREASED LEVEL");
				m_newLevel = level + 1;
				if (pdata != null)
				{
					pdata["level"].SetValue(m_newLevel);
				
					// The old and new levels are also stored under extra, alongside the level
					// itself.
					pdata["extra"]["newLvl"].SetValue(m_newLevel);
					pdata["extra"]["oldLvl"].SetValue(m_oldLevel);
				}
				Util_GameObject.FlurryEventWithPlayerLevel("level_up");
				int nextNextExp = PlayerUser_Level.GetExpForLevel(m_newLevel + 1);
				
				if (m_newExp >= nextNextExp)
				{
					expGained = nextNextExp - m_startingExp - 5;
					m_newExp = m_startingExp + expGained;
				}
			}
			
			if (pdata != null)
			{
				pdata["exp"].SetValue(m_newExp);
			}
			
			

			m_gainedExp.Text = "+" + expGained.ToString();
			
			bool bUnlocked = false;
			// Each catalogue unit whose TryUnlock passes for this level change and scene name gets
			// a buy entry unless it is masked. Switching bDebugNewItems on forces the first three
			// units instead.
			int count = InfectedObjectCatalogue.Instance.m_units.Length;
			
			string goalsstring = GlobalSettings.Instance.GetValue("NewGoalUnlocks");
			
			string[] goals = null;
			
			// Pending goal unlocks set an FSM flag; EnableGoalsStuff later builds the goal list
			// and clears the setting.
			if (goalsstring.Length > 0)
			{
				GetComponent<PlayMakerFSM>().Fsm.GetFsmBool("bGoalsUnlocked").Value = true;
			}
			
			bool bDebugNewItems = false;
			int numDebugItems = 3;
			for (int i = 0; i < count; i++)
			{
				InfectedObjectCatalogue.UnitInfo info = InfectedObjectCatalogue.Instance.m_units[i];
				
				if ((bDebugNewItems && i < numDebugItems)
					|| info.TryUnlock(m_oldLevel, m_newLevel, Application.loadedLevelName, goals))
				{
					if (!info.IsMasked())
					{
						GameObject go = Instantiate(m_unlockListItemPrefab) as GameObject;
						Util_GameObject.SetLayerRecursively(go, gameObject.layer);
						UIBuyItem buyItem = go.GetComponent<UIBuyItem>();
						// A buy from this entry dismisses the unlock panel, adds the unit to the
						// inventory and then plays the buy effect.
						buyItem.m_buyConfirmedDelegate = new UIBuyItem.BuyConfirmedDelegate(OnNewItemBuyConfirmed);
						buyItem.m_buyConfirmedDelegate += buyItem.BuyItemEffectStart;
		
						go.gameObject.AddComponent<UIListItemContainer>();
						UIListItemContainer container = go.GetComponent<UIListItemContainer>();
						IPurchasable currentUnit = InfectedObjectCatalogue.Instance.m_units[i].unit;
						
						Debug.Log(InfectedObjectCatalogue.Instance.m_units[i].unit.gameObject.name);
						if (InfectedObjectCatalogue.Instance.m_units[i] != null)
						{
							buyItem.SetPurchasableItem(currentUnit, "SPMissionOver");
						}
						bUnlocked = true;
						// The percentage label is overwritten for each entry, so it ends on the
						// last one added, which is the entry RepositionUnlocks shows.
						m_newItemPercentOffText.Text = buyItem.m_salePercentValue.ToString() + "%";
						m_unlockedItems.Add(container as IUIObject);
					}
				}
			}
			
			// Suppression changes only the FSM flag; the entries stay in m_unlockedItems.
			if (bUnlocked && !m_bSuppressUnlocks) 
			{
				GetComponent<PlayMakerFSM>().Fsm.GetFsmBool("bUnlockedStuff").Value = true;
			}
			
			
			// Win analytics record the experience and currency earned, peak infected and unspent
			// funds.
			Dictionary<string,string> values = new Dictionary<string, string>();
			values.Add("exp_earned", expGained.ToString());
			values.Add("zollars_earned", zollarIncrease.ToString());
			values.Add("peak_infected", LevelSetup.theLevel.m_PeakInfected.ToString());
			values.Add("money_left", SingletonPhotonBehavior<HumanPlacement>.Instance.Funds.ToString());
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel("SP_mission_won", values, false);
			
			MenuTutorialManager.ClearRequestedTutorial();
		}
		else
		{
			Dictionary<string,string> values = new Dictionary<string, string>();
			values.Add("peak_infected", LevelSetup.theLevel.m_PeakInfected.ToString());
			values.Add("money_left", SingletonPhotonBehavior<HumanPlacement>.Instance.Funds.ToString());

			// Survival runs take this path, which refreshes the top bar but grants no experience
			// or currency.
			if (LevelSetup.theLevel is LevelSetup_Survival)
			{
				SetInitialPlayerTopBarValues();
				values.Add("Wave", (LevelSetup.theLevel as LevelSetup_Survival).m_wave.ToString());
				Util_GameObject.FlurryEventWithParamsAndPlayerLevel("SP_survival_over", values, false);
			}
			else
			{
				Util_GameObject.FlurryEventWithParamsAndPlayerLevel("SP_mission_fail", values, false);
			}
			
			m_panels.BringIn("Loser");
			
			// Chooses the unit offered on the loss panel.
			SuggestUnit();
		}
		
		// Both outcomes advance any unit upgrade in progress and show a panel for one that has
		// finished.
		HumanBase finishedUpgrade = InfectedObjectCatalogue.Instance.UpdateUpgrading();
		
		if (finishedUpgrade)
		{
			UpgradePanelManager.Instance.BringInUpgradeComplete(finishedUpgrade);
		}
		
		GoalsManager.Instance.SaveData();
		
		CleanUpLevel();
		
		yield return null;
	}
	
	/// <summary>
	/// Handles buys from the unlock panel: it starts dismissing the shown entry and adds a
	/// HumanBase purchase to the inventory.
	/// </summary>
	public void OnNewItemBuyConfirmed(UIBuyItem buyItem)
	{
		StartCoroutine(DismissUnlockPanel());
		
		HumanBase unit = buyItem.GetItem() as HumanBase;
		if (unit != null)
		{
			AddNewItemToInventory(unit);
		}
	}
	/// <summary>
	/// Closing without buying removes and destroys the shown (last) entry. It clears the FSM unlock
	/// flag when none remain and asks the FSM for the next step.
	/// </summary>
	public void OnUnlockPanelClosePressed()
	{
		IUIListObject cnt = (IUIListObject)m_unlockedItems[m_unlockedItems.Count - 1];
		m_unlockedItems.RemoveAt(m_unlockedItems.Count - 1);
		GameObject.Destroy(cnt.gameObject);
	
		if (m_unlockedItems.Count == 0)
		{
			GetComponent<PlayMakerFSM>().Fsm.GetFsmBool("bUnlockedStuff").Value = false;
		}
		
		GetComponent<PlayMakerFSM>().Fsm.Event("POST_UNLOCK_NEXT");
	}
	
	/// <summary>
	/// Disables the close button for 0.3 seconds so the close path cannot remove a second entry
	/// while this one goes. It then waits 2 seconds after the panel is dismissed before advancing
	/// the FSM.
	/// </summary>
	public IEnumerator DismissUnlockPanel()
	{
		m_unlockPanelCloseButton.enabled = false;
		yield return new WaitForSeconds(0.3f);
		IUIListObject cnt = (IUIListObject)m_unlockedItems[m_unlockedItems.Count - 1];
		m_unlockedItems.RemoveAt(m_unlockedItems.Count - 1);
	
		
		GameObject.Destroy(cnt.gameObject);
		m_unlockPanelCloseButton.enabled = true;
		m_unlockPanelMgr.Dismiss();
		
		yield return new WaitForSeconds(2f);
		if (m_unlockedItems.Count == 0)
		{
			GetComponent<PlayMakerFSM>().Fsm.GetFsmBool("bUnlockedStuff").Value = false;
		}
		
		GetComponent<PlayMakerFSM>().Fsm.Event("POST_UNLOCK_NEXT");
	}
	
	/// <summary>
	/// Builds one goal list entry per comma-separated id in the NewGoalUnlocks setting. Labels get
	/// the goal's name and description when GetInfoStringsForGoal returns a name and stay empty
	/// otherwise. The setting is then cleared so the list appears only once.
	/// </summary>
	public void EnableGoalsStuff()
	{
		string goalsstring = GlobalSettings.Instance.GetValue("NewGoalUnlocks");
		
		string[] goals = null;
		Debug.Log(goalsstring);
		if (goalsstring.Length > 0)
		{
			goals = goalsstring.Split(',');
			
			foreach (string g in goals)
			{
				string localizedname = string.Empty;
				string localizeddescription = string.Empty;
				
				string goalname = string.Empty;
				string goaldescription = string.Empty;
				
				GoalsManager.Instance.GetInfoStringsForGoal(g, out goalname, out goaldescription);
				
				if (goalname.Length > 0)
				{
					localizedname += goalname;
					localizeddescription += goaldescription;
				}
				
				GameObject go = Instantiate(m_goalListItemPrefab) as GameObject;
				UIListItemContainer container = go.GetComponent<UIListItemContainer>();
				
				SpriteText gname = go.transform.Find("Label_goal_title1").gameObject.GetComponent<SpriteText>();
				Debug.Log(localizedname);
				SpriteText gdescription = go.transform.Find("Label_goal_desc1").gameObject.GetComponent<SpriteText>();
				Debug.Log(localizeddescription);
				gname.text = localizedname;
				
				gdescription.text = localizeddescription;
				
				// The scroll position is reset to the top before each add and once more after the
				// loop.
				m_goalList.ScrollPosition = 0;
				m_goalList.AddItem(container as IUIListObject);
				m_goalList.RepositionItems();
			}
			
			m_goalList.ScrollPosition = 0;
		}
		
		GlobalSettings.Instance.ClearValue("NewGoalUnlocks");
	}
	
	/// <summary>
	/// The bar value is the position within the current level's range: with a range of 300 to 500
	/// and 420 experience it is 120 / 200 = 0.6.
	/// </summary>
	void SetExperienceProgressBar(int currentLevel, float xp)
	{
		int currentLevelToplimit = PlayerUser_Level.GetExpForLevel(currentLevel + 1);
		int currentLevelBottomlimit = PlayerUser_Level.GetExpForLevel(currentLevel);
		
		float percentageComplete = ((float)xp - (float)currentLevelBottomlimit) / ((float)currentLevelToplimit - (float)currentLevelBottomlimit);
		m_expBar.Value = percentageComplete;
	}
	
	/// <summary>
	/// Runs one frame of the bar animation. Experience rises by m_expBarFillRate of the total gain
	/// per second, clamped to m_newExp. On reaching it, the sound stops, showExp is cleared and
	/// POST_EXP_NEXT is sent.
	/// </summary>
	void UpdateExp()
	{
		// Does nothing while the bar is inactive, so the value advances only while the bar is
		// visible.
		if (!m_expBar.gameObject.active)
		{
			return;
		}
		
		// The limits come from m_oldLevel, which stays at the pre-mission level until the bar
		// crosses into the new one.
		int bottomLimit = PlayerUser_Level.GetExpForLevel(m_oldLevel);
		int topLimit = PlayerUser_Level.GetExpForLevel(m_oldLevel+1);
		
		float newCnt = Mathf.Min(m_currExp + m_expBarFillRate * ((float)m_newExp-m_startingExp) * Time.deltaTime, (float)m_newExp);
		if (newCnt != m_currExp)
		{
			m_currExp = newCnt;
			if (!expSound.isPlaying)
			{
				expSound.Play();
			}
			if (m_currExp == m_newExp)
			{
				expSound.Stop();
				Debug.Log("stopping exp bar and sound");
				showExp = false;
				GetComponent<PlayMakerFSM>().Fsm.Event("POST_EXP_NEXT");
			}
		}
		m_currExpLabel.Text = ((int)m_currExp - bottomLimit).ToString();
		float pct = (m_currExp - bottomLimit) / (topLimit - bottomLimit);
		// Crossing the top of the old range counts the one milestone goal newly passed (level 4 to
		// 5 counts CemeteryMan). It also switches the bar, labels and m_oldLevel to the new
		// level's range, so later frames measure against that range.
		if (pct >= 1)
		{
			//increment level milestones
			if (m_newLevel >= 100 && m_oldLevel < 100)
			{
				GoalsManager.Gravedigger.Add(1);
			}
			else if (m_newLevel >= 50 && m_oldLevel < 50)
			{
				GoalsManager.TombRaider.Add(1);
			}
			else if (m_newLevel >= 20 && m_oldLevel < 20)
			{
				GoalsManager.GrimReaper.Add(1);
			}
			else if (m_newLevel >= 5 && m_oldLevel < 5)
			{
				GoalsManager.CemeteryMan.Add(1);
			}
		
			expSound.Stop();
			bottomLimit = topLimit;
			m_oldLevel = m_newLevel;
			
			topLimit = PlayerUser_Level.GetExpForLevel(m_oldLevel+1);
			m_nextLvlExp.Text = (topLimit - PlayerUser_Level.GetExpForLevel(m_oldLevel)).ToString();
			pct = (m_currExp - bottomLimit) / (topLimit - bottomLimit);
			Debug.Log(pct);
			m_expBar.Value = pct;
			m_currLevel.Text = m_newLevel.ToString();
		}
		else
		{
			m_expBar.Value = pct;
		}
	}
	
	/// <summary>
	/// Acts only while the level reports game over. A finished post shows one alert and resets the
	/// posting flags. The bar then animates; once it has finished, or before it starts, the sound
	/// is stopped and POST_EXP_NEXT is sent every frame.
	/// </summary>
	void Update()
	{
		if (LevelSetup.theLevel == null || !LevelSetup.theLevel.GameOver) return;
		if (m_bpostDone)
		{
			if (m_bpostFailed)
			{
				JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_postFailed, string.Empty,
					OnlineUtility.m_InternetRequiredOK);
			}
			else
			{
				JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_postSucceeded, string.Empty,
					OnlineUtility.m_InternetRequiredOK);
				// A successful post hides the share button.
				m_fbbutton.gameObject.SetActiveRecursively(false);
			}
			
			m_bPosting = false;
			m_bpostDone = false;
			m_bpostFailed = false;
		}

		if (m_currExp < m_newExp && showExp) {
			UpdateExp();
		}
		else
		{
			expSound.Stop();
			
			GetComponent<PlayMakerFSM>().Fsm.Event("POST_EXP_NEXT");
		}
		if (m_bPurchaseUnlocked)
		{
			m_pulseTimer += Time.deltaTime;
			// The scale oscillates between 0.8 and 1.0 with a period of about 2π / 8 ≈ 0.79
			// seconds.
			float sin = Mathf.Cos(m_pulseTimer * 8) * 0.1f + 0.9f;
			
			m_storeButton.transform.localScale = new Vector3(sin, sin, sin);
		}
	}
	
	/// <summary>
	/// Survival reloads the current scene. A mission goes through the inventory scene when a
	/// purchase did not fit the selection and restarts directly otherwise.
	/// </summary>
	public void OnRestartLevel()
	{				
		if (LevelSetup.theLevel is LevelSetup_Survival)
		{
			Util_GameObject.FlurryEventWithPlayerLevel("SP_Survival_retry");
			LoadingHelpers.LoadWithLoadScreen(Application.loadedLevelName);
		}
		else
		{
			Util_GameObject.FlurryEventWithPlayerLevel("SP_failretry");
		
			UISinglePlayerMission currentMission = UISinglePlayerMission.GetCurrentMission();
			if (m_bNeedInventoryOnRestart)
			{
				NextMissionInventory.ms_nextMissionId = currentMission.GetMissionId();
				Destroy(gameObject);
				LoadingHelpers.LoadWithLoadScreen("NextMissionInventory");
			}
			else
			{
				currentMission.StartMissionThroughEmptyLevel();
			}
		}
	}
	
	public void OnMainMenu()
	{
		OnlineUtility.AskForReview();
		
		// The campaign menu is requested for missions but not for survival.
		if (!(LevelSetup.theLevel is LevelSetup_Survival))
		{	
			GlobalSettings.Instance.SetValue("GoToCampaign", 1);
		}
		Destroy(gameObject);
		LoadingHelpers.ReturnToMain();
	}
	
	/// <summary>
	/// Advances the current district and mission. The inventory scene is skipped only when the next
	/// mission allows it on the first playthrough, and with no next mission the fanfare scene
	/// loads.
	/// </summary>
	public void OnNextLevel()
	{
		OnlineUtility.AskForReview();
		
		UISinglePlayerMission currentMission = UISinglePlayerMission.GetCurrentMission();
		UISinglePlayerMission nextMission = currentMission.GetNextMission();
	
		if (nextMission != null)
		{
			NextMissionInventory.ms_nextMissionId = nextMission.GetMissionId();
			
			DistrictInfo.SetCurrentDistrict(currentMission.GetNextDistrict());
			UISinglePlayerMission.SetCurrentMission(nextMission);
			if (nextMission.bSkipInventory && UISinglePlayerMission.GetPlaythroughNum() == 0)
			{
				nextMission.StartMissionThroughEmptyLevel();
			}
			else
			{
				Destroy(gameObject);
				LoadingHelpers.LoadWithLoadScreen("NextMissionInventory");
			}
		}
		else
		{
			//here's where it would go back to the fanfare menu
			Destroy(gameObject);
			LoadingHelpers.LoadWithLoadScreen("Fanfare_1");
		}
	}
	
	/// <summary>
	/// Sets a value read on the main menu to open the store, then leaves this scene.
	/// </summary>
	public void OnStore()
	{
		OnlineUtility.AskForReview();
		
		GlobalSettings.Instance.SetValue("MenuToLab", 1);
		Destroy(gameObject);
		LoadingHelpers.ReturnToMain();
	}
	
	public void OnFBTwitter()
	{
		OnFacebook();
	}
	
	public void facebookLogin()
	{
		OnFacebook();
	}

	/// <summary>
	/// When the user is not logged in, this starts a login and returns without posting, so a second
	/// press is needed to post. While a post is in flight, further presses are ignored.
	/// </summary>
	public void OnFacebook()
	{
		if (m_bPosting) return;
	
		if (OnlineUtility.CheckForRequiredOnline())
		{
			if (!JALVANEXFacebook.Instance.IsLoggedIn())
			{
				PlayerUser.Instance.FaceBookLogin();
			}
			else
			{
				m_bPosting = true;
	
				string message;
				if (LevelSetup.theLevel is LevelSetup_Survival)
				{
					message = string.Format(m_finSurvivalText, (LevelSetup.theLevel as LevelSetup_Survival).m_wave);
					
					Dictionary<string,string> values = new Dictionary<string, string>();
					values.Add("wave", (LevelSetup.theLevel as LevelSetup_Survival).m_wave.ToString());
					
					Util_GameObject.FlurryEventWithParamsAndPlayerLevel("FB_EndSurvival_Post",values, false);
				}
				else
				{
					UISinglePlayerMission uiMission = UISinglePlayerMission.GetCurrentMission();
					message = string.Format(m_finLevelText, uiMission.m_missionName);

					List<string> saved = new List<string>();
					List<long> savedIds = new List<long>();

					// Friends are collected only from living VIPs whose saved data marks a real
					// friend.
					for (int i = 0; i < LevelSetup.theLevel.GetVIPCount(); ++i )
					{
						HumanVIP vip = LevelSetup.theLevel.GetVIP(i);
						if (vip != null && 
							vip.m_civilianID != null && 
							vip.m_civilianID.m_saveData.m_bRealFriend) // if its not yet real, can't be a friend
						{ 
							OnlineFriends.Friend friend = OnlineFriends.GetFriendByFbId(vip.m_civilianID.m_saveData.m_fbOrFakeId);
							
							saved.Add(friend.m_name);
							savedIds.Add(friend.m_fbID);
						}
					}
					Hashtable hash = new Hashtable();
					if (saved.Count > 0)
					{
						// Each friend gets a tag keyed by the character offset where the name
						// starts, along with its id and length. Example: if the message is 40
						// characters long after this text, "Ann" and "Bo" give "Ann, and Bo", with
						// Ann at 40 and Bo at 40 + 3 + 6 = 49.
						message += (string)m_friendsText;
						int offset = message.Length;
						
						string rolledFriendList = string.Empty;
						for (int i = 0; i < saved.Count; ++i)
						{
							if (i == 0)
							{
								rolledFriendList += saved[i];
							}
							else if (i == saved.Count - 1)
							{
								rolledFriendList += ", and " + saved[i];
								offset += 6;
							}
							else
							{
								rolledFriendList += ", " + saved[i];
							}
							
							int length = saved[i].Length;
							
							Hashtable subHash = new Hashtable();
							hash.Add(offset.ToString(), subHash);
							subHash.Add("id", savedIds[i].ToString());
							subHash.Add("name", saved[i]);
							subHash.Add("offset", offset.ToString());
							subHash.Add("length", length.ToString());
							
							offset += length;
						}
						
						message += rolledFriendList;
					}
					
					// The level clause is added only when this mission raised the level.
					if (m_newLevel != m_oldLevel)
					{
						message += string.Format(m_newLevelText, m_newLevel);
					}
					
					Util_GameObject.FlurryEventWithPlayerLevel("FB_WonSPMission_Post");
				}
				
				// facebookPosted receives the result, and Update shows the outcome on a later
				// frame.
				JALVANEXFacebook.Instance.PostMessageWithLinkAndLinkToImage(facebookPosted, 
					message, 
					EvvolorTransaction.REDIRECT_URL,
					m_infectedLinkText,
					OnlineUtility.WebImageURL,
					m_infectedLinkText);
			}
		}
	}
	
	/// <summary>
	/// Only records the result; Update turns it into an alert and resets the flags.
	/// </summary>
	public void facebookPosted(bool success)
	{
		m_bpostDone = true;
		if (!success)
		{
			m_bpostFailed = true;
		}
	}
	
	public void PlayBoomSound()
	{
		m_boomSound.Play();
	}
	
	/// <summary>
	/// Picks the unit offered after a loss. It counts how many infected in the scene name each
	/// recommended defense and walks each one along maskedByUnit to a unit not yet masked or
	/// available. It prefers recommendations whose own unit is not available, then the most often
	/// named. Fallbacks are the fail offers, then a random consumable fail offer, then
	/// Swat_Truck_1, and players at level 3 or below may get Cop_2 or Cop_3 instead.
	/// </summary>
	void SuggestUnit()
	{
		GameObject[] defenses = GameObject.FindGameObjectsWithTag("Infected");
		
		// Map defenses that kill someone as key, how many times they were used to kill as value (default = 1)
		Dictionary<HumanBase, int> killingDefenses = new Dictionary<HumanBase, int>();
		foreach (GameObject def in defenses)
		{
			InfectedBase inf = def.GetComponent<InfectedBase>();
			
			if(inf.m_recommendedDefense != null)
			{
				if(!killingDefenses.ContainsKey(inf.m_recommendedDefense))
					killingDefenses[inf.m_recommendedDefense] = 1;
				else
					killingDefenses[inf.m_recommendedDefense] = (killingDefenses[inf.m_recommendedDefense] + 1);
			}
		}
		
		HumanBase betterUnit = null;
		bool betterBought = false;
		int betterCount = 0;
		
		// One-stop infected checking
		foreach (KeyValuePair<HumanBase, int> def in killingDefenses)
		{
			// Cop_1 is never suggested from the recommendations.
			if (def.Key.name != "Cop_1")
			{
				InfectedObjectCatalogue.UnitInfo unitInfo = InfectedObjectCatalogue.Instance.GetUnitInfo(def.Key);
	
				bool defBought = unitInfo.IsAvailable(false);
				HumanBase original = unitInfo.unit;
	
				// Get the next good unit
				HumanBase current = unitInfo.unit;
				// Follows maskedByUnit while the unit is masked or already available, ending on
				// the first unit that is neither, or on null.
				for (; current != null && (unitInfo.IsMasked() || unitInfo.IsAvailable(false));
					current = unitInfo.maskedByUnit, unitInfo = InfectedObjectCatalogue.Instance.GetUnitInfo(current))
				{
				}
				
				// A recommendation whose own unit is not available replaces one whose unit is.
				// Between equals, the higher count wins, and on a tie the first one found is kept.
				if (current != null)
				{
					if (betterUnit == null)
					{
						if (unitInfo != null)
						{
							betterUnit = current;
							betterBought = defBought;
							betterCount = def.Value;
						}
					}
					else if ((betterBought && !defBought)
						|| (betterBought == defBought
						&& betterCount < def.Value))
					{
						betterUnit = current;
						betterBought = defBought;
						betterCount = def.Value;
					}
				}
			}
		}
		
		// When the chosen recommendation's own unit was already available, the result is walked
		// again along maskedByUnit past available units.
		if (betterUnit != null && betterBought)
		{
			InfectedObjectCatalogue.UnitInfo unitInfo = InfectedObjectCatalogue.Instance.GetUnitInfo(betterUnit);
			if (unitInfo == null)
			{
				betterUnit = null;
			}
	
			for (;
				betterUnit != null && unitInfo.IsAvailable(false);
				betterUnit = unitInfo.maskedByUnit, unitInfo = InfectedObjectCatalogue.Instance.GetUnitInfo(betterUnit))
			{
			}
		}
		
		if (betterUnit == null)
		{
			// Takes the first fallback whose chain ends on a unit for which IsAvailable(true) is
			// false.
			for (int i = 0; i < m_fallbackFailOffers.Length && betterUnit == null; ++i)
			{
				HumanBase current = m_fallbackFailOffers[i];
				
				InfectedObjectCatalogue.UnitInfo unitInfo = InfectedObjectCatalogue.Instance.GetUnitInfo(current);
				
				for (; current != null && (unitInfo.IsMasked() || unitInfo.IsAvailable(false));
			     current = unitInfo.maskedByUnit, unitInfo = InfectedObjectCatalogue.Instance.GetUnitInfo(current))
				{
				}
				
				if (unitInfo != null && !unitInfo.IsAvailable(true))
				{
					betterUnit = current;
				}
			}
			
			if (betterUnit == null)
			{
				// Picks a random consumable fallback. finalPos starts on the first consumable and
				// steps forward with wrapping, counting random down at each consumable. Example:
				// five offers with consumables at 1 and 3 and random 2 go 1, 3, 6, and 6 % 5 = 1.
				// With no consumables, random is forced to 0 and finalPos ends at 0.
				int random = UnityEngine.Random.Range(0, m_fallbackFailOffers.Length);
				int finalPos = 0;
				while (finalPos < m_fallbackFailOffers.Length && !m_fallbackFailOffers[finalPos].IsConsumable())
					finalPos += 1;
				if (finalPos == m_fallbackFailOffers.Length)
					random = 0;
					
				while (random > 0)
				{
					finalPos += 1;
					if (m_fallbackFailOffers[finalPos % m_fallbackFailOffers.Length].IsConsumable())
						random -= 1;
				}
				finalPos = finalPos % m_fallbackFailOffers.Length;
				
				HumanBase unit = m_fallbackFailOffers[finalPos];
				
				{
					betterUnit = unit;
				}
			}
			
			if (betterUnit == null)
			{
				betterUnit = InfectedObjectCatalogue.Instance.GetUnitInfo("Swat_Truck_1").unit;
			}
		}
		
		// Players at level 3 or below are offered Cop_2 when it is neither available nor masked.
		// Failing that, they get Cop_3 when it is not available or is masked; otherwise the
		// earlier choice stands.
		if (PlayerUser.Instance.PlayerData["level"].AsInt() <= 3)
		{
			InfectedObjectCatalogue.UnitInfo unitInfo = InfectedObjectCatalogue.Instance.GetUnitInfo("Cop_2");
			
			if (unitInfo.IsAvailable(false) || unitInfo.IsMasked())
			{
				unitInfo = InfectedObjectCatalogue.Instance.GetUnitInfo("Cop_3");
				
				if (!unitInfo.IsAvailable(false) || unitInfo.IsMasked())
				{
					betterUnit = unitInfo.unit;
				}
			}
			else
			{
				betterUnit = unitInfo.unit;
			}
		}
		
		// Non-consumable offers also play the buy effect on particle layer 14, and
		// OnFailItemBuyConfirmed hides them after purchase.
		UIBuyItem buyitem = m_failOffers.GetComponent<UIBuyItem>();
		buyitem.m_buyConfirmedDelegate = new UIBuyItem.BuyConfirmedDelegate(OnFailItemBuyConfirmed);
		
		if (!betterUnit.IsConsumable())
		{
			buyitem.m_buyConfirmedDelegate += buyitem.BuyItemEffectStart;
			buyitem.m_particleLayer = 14;
		}
		
		int id = -1;
		// The hint is taken from m_loseHints at the index of the matching m_loseHintLinkedUnit
		// entry. The last match wins, and no match gives an empty hint.
		for (int i = 0; i < m_loseHintLinkedUnit.Length; ++i)
		{
			if (m_loseHintLinkedUnit[i] != null && m_loseHintLinkedUnit[i] == betterUnit)
			{
				id = i;
			}
		}
		
		if (m_loseHintText != null)
		{
			if (id == -1)
			{
				m_loseHintText.Text = string.Empty;
			}
			else
			{
				m_loseHintText.Text = string.Empty + (string)m_loseHints[id];
			}
		}
		
		buyitem.SetPurchasableItem(betterUnit, "SPMissionOverFail");
	}
	
	/// <summary>
	/// Adds a bought HumanBase to the inventory. A non-consumable offer is hidden after 0.4
	/// seconds, while a consumable one stays on offer.
	/// </summary>
	public void OnFailItemBuyConfirmed(UIBuyItem buyItem)
	{
		HumanBase unit = buyItem.GetItem() as HumanBase;
		
		if (unit != null)
		{
			AddNewItemToInventory(unit);
		}
		
		if (!unit.IsConsumable())
		{
			StartCoroutine(RemoveFailItemBuy(buyItem));
		}
	}
	
	public IEnumerator RemoveFailItemBuy(UIBuyItem buyItem)
	{
		yield return new WaitForSeconds(0.4f);
		buyItem.gameObject.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Writes a purchase into the single-player saved selection. A slot holding a unit that the
	/// purchase masks is overwritten in place, and a unit already in the selection changes nothing.
	/// Otherwise the unit is appended when there are fewer than six entries, or
	/// m_bNeedInventoryOnRestart is set so a retry goes through the inventory scene.
	/// </summary>
	public void AddNewItemToInventory(HumanBase unit)
	{
		// Loads the saved selection first when no selection instance exists yet.
		if (Level_UnitSelection.Instance == null)
		{
			InventoryManager.SetUnitSelectionFromSaved(InventoryManager.SaveSlot.Singleplayer);
		}
		
		InfectedObjectCatalogue.ObjectInfoBase[] unitSelection = Level_UnitSelection.Instance.GetUnitInfoList();
		for (int i = 0; i < unitSelection.Length; ++i)
		{
			InfectedObjectCatalogue.UnitInfo info = unitSelection[i] as InfectedObjectCatalogue.UnitInfo;
			if(info != null)
			{
				if (info.IsMaskedBy(unit))
				{
					InventoryManager.OverrideSaveSlot(InventoryManager.SaveSlot.Singleplayer, i, unit);

					// Reloaded after each override so the live selection matches the saved slot.
					InventoryManager.SetUnitSelectionFromSaved(InventoryManager.SaveSlot.Singleplayer);
					return;
				}
				else if(info.unit == unit)
				{
					return;
				}
			}
		}
		
		if (unitSelection.Length >= 6)
		{
			m_bNeedInventoryOnRestart = true;
		}
		else
		{
			InventoryManager.OverrideSaveSlot(InventoryManager.SaveSlot.Singleplayer, unitSelection.Length, unit);

			InventoryManager.SetUnitSelectionFromSaved(InventoryManager.SaveSlot.Singleplayer);
			return;
		}
	}
}
