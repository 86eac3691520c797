/*
 * Drives the multiplayer results screen. ShowPanel chooses the win, lose or quit visuals from the
 * winner number, ranks the players, records goals, stats and the recent-game record, and fills the
 * list of opponents. PanelReady runs when the panel's transition finishes and starts the screen's
 * state machine. Posting to Facebook goes through OnFacebook, whose callback only sets flags;
 * Update then turns those flags into an alert on a later frame. Instance holds the copy most
 * recently set in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MPResults : MonoBehaviour
{
	public UIScrollList m_playerList;

	public GameObject m_playerItemPrefab;

	public SpriteText m_winnerNameText;

	public GameObject m_winObjects;

	public GameObject m_loseObjects;

	public GameObject m_quitObjects;

	public MktZombie m_mktZombie;

	public PlayMakerFSM GameOverFSM;

	public GameObject m_goalListItemPrefab;

	public UIScrollList m_goalList;

	public UIButton m_fbtwButton;

	public LocalizedString m_fbPostWinString = new LocalizedString("won a multiplayer game in Infected and spread their virus!");

	public LocalizedString m_infectedLinkText = new LocalizedString("Play Infected!");

	public LocalizedString m_postSucceeded = new LocalizedString("Successfully posted to Facebook!");

	public LocalizedString m_postFailed = new LocalizedString("Failed to post to Facebook.  Please try again!");

	/// <summary>
	/// -1 means no winner (the quit case); any other value is a player number.
	/// </summary>
	public int m_winner;

	private bool m_bpostDone;

	private bool m_bpostFailed;

	/// <summary>
	/// Blocks repeat posts until Update clears it after the callback has reported.
	/// </summary>
	private bool m_bPosting;

	public static MPResults Instance
	{
		get;
		private set;
	}

	private void Awake()
	{
		if (MPResults.Instance != null)
		{
			// Logs the duplicate but still replaces the existing Instance.
			Debug.LogError(" FAIL: More than 1 mpresults in scene!");
		}
		MPResults.Instance = this;
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
		// Lifts the SFX mute that ShowPanel turns on.
		AudioManager.Instance.SetTypeTempMuted(AudioSourceExtras.eType.SFX, false);
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
	}

	private void Update()
	{
		if (this.m_bpostDone)
		{
			if (this.m_bpostFailed)
			{
				AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton(this.m_postFailed, string.Empty, OnlineUtility.m_InternetRequiredOK);
			}
			else
			{
				AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton(this.m_postSucceeded, string.Empty, OnlineUtility.m_InternetRequiredOK);
				// After a successful post the share button is hidden; after a failure it stays
				// available for another attempt.
				this.m_fbtwButton.gameObject.SetActiveRecursively(false);
			}
			this.m_bPosting = false;
			this.m_bpostDone = false;
			this.m_bpostFailed = false;
		}
	}

	private void PanelReady(UIPanelBase panel, EZTransition transition)
	{
		Debug.Log("panel ready function called");
		base.GetComponentInChildren<PlayMakerFSM>().Fsm.Event("MP_RESULTS_BEGIN");
		if (this.m_winner >= 0)
		{
			NetPlayer.PlayerRec playerFromNumber = NetPlayer.LocalPlayer.GetPlayerFromNumber(this.m_winner);
			// Applies the winner's custom zombie look only when one was sent.
			if (playerFromNumber.customZombieString != string.Empty)
			{
				this.m_mktZombie.ApplyNetworkString(playerFromNumber.customZombieString);
			}
		}
	}

	public void ShowPanel()
	{
		int winner = NetPlayer.LocalPlayer.m_winner;
		Debug.Log("showing MP results panel");
		PauseHandler.UnpauseGame();
		AudioManager.Instance.SetTypeTempMuted(AudioSourceExtras.eType.SFX, true);
		this.m_winner = winner;
		UIPanelManager componentInChildren = base.GetComponentInChildren<UIPanelManager>();
		componentInChildren.BringIn(0);
		// PanelReady is attached as a temporary transition delegate so it runs once the panel has
		// finished coming in.
		componentInChildren.CurrentPanel.AddTempTransitionDelegate(new UIPanelBase.TransitionCompleteDelegate(this.PanelReady));
		Singleton<CiviliansManager>.Instance.UpdateAndSave(this.m_winner == NetPlayer.LocalPlayer.GetMyPlayerNumber());
		PlayerUser.RecentGameRec recentGameRec = new PlayerUser.RecentGameRec();
		// The quit case returns here, before the ranking, goal updates and RecentGame save below.
		if (this.m_winner == -1)
		{
			this.m_winObjects.SetActiveRecursively(false);
			this.m_loseObjects.SetActiveRecursively(false);
			this.m_quitObjects.SetActiveRecursively(true);
			recentGameRec.bWon = false;
			return;
		}
		else if (this.m_winner == NetPlayer.LocalPlayer.GetMyPlayerNumber())
		{
			PlayerPrefs.SetInt("PlayedMP", 1);
			this.m_winObjects.SetActiveRecursively(true);
			this.m_loseObjects.SetActiveRecursively(false);
			this.m_quitObjects.SetActiveRecursively(false);
			recentGameRec.bWon = true;
		}
		else
		{
			NetPlayer.PlayerRec playerFromNumber = NetPlayer.LocalPlayer.GetPlayerFromNumber(this.m_winner);
			this.m_winObjects.SetActiveRecursively(false);
			this.m_loseObjects.SetActiveRecursively(true);
			this.m_quitObjects.SetActiveRecursively(false);
			this.m_winnerNameText.Text = playerFromNumber.name;
			recentGameRec.bWon = false;
		}
		List<NetPlayer.PlayerRec> list = new List<NetPlayer.PlayerRec>();
		// Insertion sort over up to four player slots: ascending by dead VIPs, then descending by
		// funds, with a newcomer placed before an existing entry with equal funds. Comparisons
		// involving null unitRecords are skipped. Example: A(2,100) then B(3,50) gives [A,B], and
		// C(2,150) then gives [C,A,B].
		for (int i = 0; i < 4; i++)
		{
			NetPlayer.PlayerRec playerRecordIdx = NetPlayer.LocalPlayer.GetPlayerRecordIdx(i);
			if (playerRecordIdx != null)
			{
				int j = 0;
				for (; j < list.Count; j++)
				{
					if (list[j].unitRecords == null || playerRecordIdx.unitRecords == null)
					{
						continue;
					}
					if (list[j].unitRecords.numDeadVIPs > playerRecordIdx.unitRecords.numDeadVIPs)
					{
						break;
					}
					if (list[j].unitRecords.numDeadVIPs == playerRecordIdx.unitRecords.numDeadVIPs && list[j].funds <= playerRecordIdx.funds)
					{
						break;
					}
				}
				if (j >= list.Count)
				{
					list.Add(playerRecordIdx);
				}
				else
				{
					list.Insert(j, playerRecordIdx);
				}
			}
		}
		if (recentGameRec.bWon)
		{
			// A win credits the Infection goal with the number of other players, and FirstBlood
			// when there were four or more players.
			GoalsManager.Infection.Add(list.Count - 1);
			if (list.Count >= 4)
			{
				GoalsManager.FirstBlood.Add(1);
			}
			// The stored win count is incremented, written back, and submitted as a high score.
			int num = PlayerUser.Instance.PlayerData["extra"]["mpwins"].AsInt();
			num++;
			PlayerUser.Instance.PlayerData["extra"]["mpwins"].SetValue(num);
			AutoCreatedSingleton<JALVANEXOpenFeint>.Instance.SubmitHighScore(num, 958556.ToString());
			num = GoalsManager.MeatGrinder.GetValue();
			AutoCreatedSingleton<JALVANEXOpenFeint>.Instance.SubmitHighScore(num, num.ToString(), 958546.ToString(), true);
			Dictionary<string, string> flurryParams = new Dictionary<string, string>();
			flurryParams.Add("players", list.Count.ToString());
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel("MP_match_won", flurryParams, false);
			// A winner's record has room for every opponent; a loser's arrays have one slot that
			// this method leaves at default values.
			recentGameRec.otherPIDs = new long[list.Count - 1];
			recentGameRec.otherCoords = new Vector2[list.Count - 1];
		}
		else
		{
			Dictionary<string, string> flurryParams2 = new Dictionary<string, string>();
			flurryParams2.Add("players", list.Count.ToString());
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel("MP_match_lost", flurryParams2, false);
			recentGameRec.otherPIDs = new long[1];
			recentGameRec.otherCoords = new Vector2[1];
		}
		string value = GlobalSettings.Instance.GetValue("NewGoalUnlocks");
		// A non-empty unlock list sets the state machine's goals flag; EnableGoalsStuff later
		// reads this setting and clears it.
		if (value.Length > 0)
		{
			this.GameOverFSM.Fsm.GetFsmBool("bGoalsUnlocked").Value = true;
		}
		int num2 = 0;
		if (recentGameRec.bWon)
		{
			for (int k = 0; k < list.Count; k++)
			{
				NetPlayer.PlayerRec playerRec = list[k];
				if (playerRec.number != NetPlayer.LocalPlayer.GetMyPlayerNumber())
				{
					UIListItemContainer uIListItemContainer = (UIListItemContainer)this.m_playerList.CreateItem(this.m_playerItemPrefab, playerRec.name);
					SpriteText component = uIListItemContainer.transform.FindChild("num_text").GetComponent<SpriteText>();
					component.Text = string.Empty;
					// Skips entries matching the local PID, and num2 keeps the writes within the
					// array length.
					if (num2 < recentGameRec.otherPIDs.Length && playerRec.pid != PlayerUser.Instance.PID)
					{
						recentGameRec.otherCoords[num2] = new Vector2(playerRec.lat, playerRec.lng);
						recentGameRec.otherPIDs[num2] = playerRec.pid;
						num2++;
					}
				}
			}
		}
		PlayerUser.Instance.RecentGame = recentGameRec;
		GoalsManager.Instance.SaveData();
		SPResults.CleanUpLevel();
	}

	private void OnMainMenuButton()
	{
		GlobalSettings.Instance.SetValue("GoToOnline", 1);
		UnityEngine.Object.Destroy(base.gameObject);
		LoadingHelpers.ReturnToMain();
	}

	/// <summary>
	/// Builds one goal list item per comma-separated id in NewGoalUnlocks, using that goal's title
	/// and description strings, then clears the setting. For example, "a,b" gives two items.
	/// </summary>
	public void EnableGoalsStuff()
	{
		string value = GlobalSettings.Instance.GetValue("NewGoalUnlocks");
		string[] array = null;
		Debug.Log(value);
		if (value.Length > 0)
		{
			array = value.Split(new char[]
			{
				','
			});
			string[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				string text = array2[i];
				string text2 = string.Empty;
				string text3 = string.Empty;
				if (text2.Length > 0)
				{
					text2 += ",";
				}
				string text4 = string.Empty;
				string text5 = string.Empty;
				GoalsManager.Instance.GetInfoStringsForGoal(text, out text4, out text5);
				if (text4.Length > 0)
				{
					text2 += text4;
					text3 += text5;
				}
				GameObject gameObject = UnityEngine.Object.Instantiate(this.m_goalListItemPrefab) as GameObject;
				UIListItemContainer component = gameObject.GetComponent<UIListItemContainer>();
				SpriteText component2 = gameObject.transform.Find("Label_goal_title1").gameObject.GetComponent<SpriteText>();
				Debug.Log(text2);
				SpriteText component3 = gameObject.transform.Find("Label_goal_desc1").gameObject.GetComponent<SpriteText>();
				Debug.Log(text3);
				component2.text = text2;
				// The labels take this object's layer so they share its render layer.
				component2.gameObject.layer = base.gameObject.layer;
				component3.text = text3;
				component3.gameObject.layer = base.gameObject.layer;
				this.m_goalList.ScrollPosition = 0f;
				this.m_goalList.AddItem(component);
				this.m_goalList.RepositionItems();
			}
			this.m_goalList.ScrollPosition = 0f;
		}
		GlobalSettings.Instance.ClearValue("NewGoalUnlocks");
	}

	public void OnFBTwitter()
	{
		this.OnFacebook();
	}

	public void facebookLogin()
	{
		this.OnFacebook();
	}

	/// <summary>
	/// Ignored while a post is pending, and requires being online. When not logged in it only
	/// starts the login, and no post is made on that call.
	/// </summary>
	public void OnFacebook()
	{
		if (this.m_bPosting)
		{
			return;
		}
		if (OnlineUtility.CheckForRequiredOnline())
		{
			if (!AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn())
			{
				PlayerUser.Instance.FaceBookLogin();
			}
			else
			{
				this.m_bPosting = true;
				Util_GameObject.FlurryEventWithPlayerLevel("FB_mpwin_post");
				AutoCreatedSingleton<JALVANEXFacebook>.Instance.PostMessageWithLinkAndLinkToImage(new Action<bool>(this.facebookPosted), this.m_fbPostWinString, EvvolorTransaction.REDIRECT_URL, this.m_infectedLinkText, OnlineUtility.WebImageURL, this.m_infectedLinkText);
			}
		}
	}

	public void facebookPosted(bool success)
	{
		// Only sets flags; Update shows the result and resets all three.
		this.m_bpostDone = true;
		if (!success)
		{
			this.m_bpostFailed = true;
		}
	}
}
