/*
 * Keeps the local player's profile as a tree of EvvolorNode values, saves it to a checksummed
 * binary file per player id, and keeps it in step with the server. One hidden object that survives
 * scene loads is built on first access to Instance; Awake loads the last player named in
 * PlayerPrefs. Every login path (Facebook, OpenFeint, stored ids, an editor test id) ends in
 * AuthTransaction, and its response merges server and local progress, sometimes by asking the user
 * which copy to keep. Edits mark nodes dirty: CheckData writes them to disk at once, and after a
 * frame countdown UpdateTransaction uploads only the dirty fields. UpdateResponse then clears the
 * dirty flags of the values that were sent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using System.Text;
using System.Security.Cryptography;

public class PlayerUser : MonoBehaviour {
	//security crap
	const string sgkey = "SAVE_CHECKSUM_SALT_PLACEHOLDER";
	
	/// <summary>
	/// Frames CheckData waits between uploads while data stays dirty; at 60 frames a second that is
	/// 2.5 seconds.
	/// </summary>
	const int dataFramesTillUpdate = 150;
	
	/// <summary>
	/// Assigned only by the Instance getter, after AddComponent returns.
	/// </summary>
	static PlayerUser m_instance;
	
	/// <summary>
	/// Set by CheckData when any top-level or extra node is dirty, and cleared once the countdown
	/// reaches zero, whether or not an upload was sent.
	/// </summary>
	bool dataDirty;
	/// <summary>
	/// Starts at 0, so the first dirty change uploads at once; after that it resets to
	/// dataFramesTillUpdate and goes down by one each frame while dataDirty holds.
	/// </summary>
	int dataFramesCountdown;
	/// <summary>
	/// When true, CheckData skips uploads unless currency changed since the last upload.
	/// </summary>
	public bool m_bDontDoUpdates;

	/// <summary>
	/// Set by both AuthResponse and AuthFailure; Update retries CheckNetworkLogins only after this
	/// is true.
	/// </summary>
	public bool bAttemptedAuth;
	
	public EvvolorNode PlayerData { get; private set; }
	public EvvolorNode PlayerAuthData { get; private set; }
	
	/// <summary>
	/// -1 means no player (also returned when PlayerData is null), 0 is the offline local player
	/// made by SetLocalPlayer, and a positive value is a server id.
	/// </summary>
	public long PID { get { if (PlayerData == null) return -1; return PlayerData["id"].AsLong(); } }
	/// <summary>
	/// Empty until AuthResponse stores the server token; while empty, CheckData sends no uploads
	/// and Update keeps retrying logins.
	/// </summary>
	public string Token{ get; private set; }
	
	/// <summary>
	/// Lets only one auth request be outstanding: AuthTransaction returns early while it is set,
	/// and AuthResponse or AuthFailure clears it.
	/// </summary>
	public bool AuthInProgress { get;  private set;}
	bool m_bUpdateInProgress;
	

	public delegate void CurrencyChangedDelegate(int zollars, int specials);
	CurrencyChangedDelegate m_currencyChangedDel;
	/// <summary>
	/// Set whenever currency is written; Update reads it, tells listeners once, then clears it.
	/// </summary>
	bool m_bCurrencyValuesDirty;
	/// <summary>
	/// Set by Update after listeners hear of a currency change; it lets CheckData upload even when
	/// m_bDontDoUpdates is true.
	/// </summary>
	bool m_bCurrencyValuesNeedUploading;
	
	//recent game..would love this data to be on the server..but we might not have players with friend ids
	public class RecentGameRec {
		public bool bWon;
		public  long[] otherPIDs;
		public  Vector2[] otherCoords;
	}
	public RecentGameRec RecentGame;

	/// <summary>
	/// Last coordinates from SetLocation. If both are zero, AuthTransaction treats the location as
	/// unknown and does not send it.
	/// </summary>
	static float m_longitude=0, m_latitude=0;

	public LocalizedString m_userMismatchTitle = new LocalizedString("Login changed");
	public LocalizedString m_userMismatchText = new LocalizedString("Your login has changed.  Reloading your Infected player.");
	public LocalizedString m_userOK = new LocalizedString("OK");
	public LocalizedString m_serverOverwriteTitle = new LocalizedString("Online player profile appears newer.");
	/// <summary>
	/// Takes two placeholders, filled in MergeData with the local and the server level and exp.
	/// </summary>
	public LocalizedString m_serverOverwriteText = new LocalizedString("Do you want to replace your local profile with the online one?\nLocal: {0}.\nOnline: {1}");
	/// <summary>
	/// OverwriteButtonDelegate compares the clicked button's text with these two strings, so they
	/// must match the labels passed to the alert.
	/// </summary>
	public LocalizedString m_serverOverwriteYes = new LocalizedString("YES");
	public LocalizedString m_serverOverwriteNo = new LocalizedString("NO");
	public LocalizedString m_forcedUpgradeTitle = new LocalizedString("Your version of Infected is out of date!");
	public LocalizedString m_forcedUpgradeText = new LocalizedString("Please update from App store");
	public LocalizedString m_mergeFailTitle = new LocalizedString("This login is linked to a different player");
	public LocalizedString m_mergeFailNoMatchTitle = new LocalizedString("This login doesn't match the one aleady linked to your Infected player");
	public LocalizedString m_mergeFailGC = new LocalizedString("You are now logged into GameCenter, but it will not be linked to your current Infected player.");
	public LocalizedString m_mergeFailFB = new LocalizedString("You are now logged into Facebook, but it will not be linked to your current Infected player");
	public LocalizedString m_mergeFailOF = new LocalizedString("You are now logged into OpenFeint, but it will not be linked to your current Infected player");

	public static PlayerUser Instance
	{
		get
		{
			// On first access, destroys any object still tagged _PlayerUser, then builds a fresh
			// hidden one. Awake runs inside AddComponent, before m_instance is assigned.
			if (m_instance == null)
			{
				Debug.Log("Creating player user");
				GameObject[] players = GameObject.FindGameObjectsWithTag("_PlayerUser");
				foreach(GameObject go in players) {
					DestroyImmediate(go);
				}
				
				GameObject user = new GameObject();
				DontDestroyOnLoad(user);		
				m_instance = user.AddComponent<PlayerUser>();
				user.name = "__Login";
				user.tag = "_PlayerUser";
				// HideAndDontSave keeps the object out of the hierarchy and out of saved scenes.
				user.hideFlags = HideFlags.HideAndDontSave;			  
			}
			return m_instance;
		}
	}
	
	public void AddCurrencyChangedDelegate(CurrencyChangedDelegate del)
	{
		m_currencyChangedDel += del;
	}

	public void RemoveCurrencyChangedDelegate(CurrencyChangedDelegate del)
	{
		m_currencyChangedDel -= del;
	}
	
	/// <summary>
	/// Replaces both balances. Listeners are told on the next Update, not here.
	/// </summary>
	public void SetCurrency(int zollars, int specials)
	{
		PlayerData["zollars"].SetValue(zollars);
		PlayerData["specials"].SetValue(specials);
		m_bCurrencyValuesDirty = true;
	}
	
	/// <summary>
	/// Adds to the stored balances, for example 100 zollars plus AddCurrency(25, 0) gives 125; a
	/// negative amount subtracts, and nothing stops the result going below zero.
	/// </summary>
	public void AddCurrency(int zollars, int specials)
	{
		zollars += PlayerData["zollars"].AsInt();
		PlayerData["zollars"].SetValue(zollars);
		
		specials += PlayerData["specials"].AsInt();
		PlayerData["specials"].SetValue(specials);

		m_bCurrencyValuesDirty = true;
	}
	
	/// <summary>
	/// Always updates the static coordinates that AuthTransaction reads; the profile fields are
	/// written only when a player with id 0 or above is loaded.
	/// </summary>
	public static void SetLocation(float lat, float lng)
	{ 
		m_latitude = lat;
		m_longitude = lng;
		
		if (Instance.PlayerData["id"].AsLong() >= 0)
		{
			Instance.PlayerData["latitude"].SetValue(lat);
			Instance.PlayerData["longitude"].SetValue(lng);	
		}
	}	
	
	public static void GetLocation(out float lat, out float lng) { lng = m_longitude; lat = m_latitude; }

	/// <summary>
	/// Order matters: Token must be set to empty before anything reads Token.Length, and the
	/// GameCenter handlers are hooked before any login can fire them.
	/// </summary>
	void Awake()
	{
		if (m_instance!=null)
		{
			Debug.LogError("ERR: >1 login instance?!");
		}
		DontDestroyOnLoad(this);

		// OnlineClans lives on the same hidden, persistent object.
		gameObject.AddComponent<OnlineClans>();

		JALVANEXGameCenter.GameCenterManager.playerAuthenticated += GCPlayerAuthenticated;
		JALVANEXGameCenter.GameCenterManager.playerFailedToAuthenticate += GCPlayerFailedToAuthenticate;
		JALVANEXGameCenter.GameCenterManager.playerLoggedOut += GCPlayerLoggedOut;
		JALVANEXGameCenter.GameCenterManager.reportScoreFailed += GCLeaderboardFail;
		JALVANEXGameCenter.GameCenterManager.reportScoreFinished += GCLeaderboardSuccess;
		
		Token = string.Empty;	
		
		LoadLastPlayer();

		if (!JALVANEXStoreKit.Instance.CanMakePayments())
		{
			string key = "YOUR_STORE_LICENSE_PUBLIC_KEY";
			JALVANEXStoreKit.Instance.Init(key);
		}
	}	

	/// <summary>
	/// lastPlayer holds the player id as text, or "-1" for none. If non-empty text fails to parse,
	/// TryParse leaves pid at 0, which loads the local player's file.
	/// </summary>
	public void LoadLastPlayer()
	{
		string stPid = PlayerPrefs.GetString("lastPlayer");
		long pid = -1;
		if (stPid.Length > 0) long.TryParse(stPid, out pid);
		
		if (pid >= 0)
		{
			Debug.Log("Loading last player " + pid);
			// LoadData returns null when the file and its backup both fail to load or the checksum
			// fails; the pref is then reset so the next start begins empty.
			PlayerData = LoadData(pid, false);
			if (PlayerData == null)
			{
				Debug.Log("Empty progress set");
				PlayerPrefs.SetString("lastPlayer", "-1");

				PlayerData = EmptyData();
				PlayerData["id"].SetValue(-1);
			}
			else
			{
				Debug.Log("Loaded progress set");
				// Only server players (PID > 0) recheck their stored logins, after a 0.5 second
				// delay.
				if (PID > 0)
				{
					StartCoroutine(DelayCheckNetworkLogins());
				}
			}
		}
		else
		{
			PlayerData = EmptyData();
			PlayerData["id"].SetValue(-1);
		}

		// A new or empty profile starts at level 1 with 0 exp and zero currency; SetCurrency also
		// queues the listener notice.
		if (PlayerData["level"].AsInt() <= 0)
		{
			PlayerData["exp"].SetValue(0);
			PlayerData["level"].SetValue(1);
			
			SetCurrency(0,0);			
		}
	}
	
	//if we don't have a fresh auth, give us a local player so its all good (for social networking crash)
	public void SetLocalPlayer()
	{
		LoadLastPlayer();
		
		if (PID < 0)
		{
			PlayerData = EmptyData();
			PlayerData["id"].SetValue(0);
			PlayerData["exp"].SetValue(0);
			PlayerData["level"].SetValue(1);
			SetCurrency(0,0);
		}
		
		PlayerPrefs.SetString("lastPlayer", "0");
	}
	
	IEnumerator DelayCheckNetworkLogins()
	{
		yield return new WaitForSeconds(0.5f);
		CheckNetworkLogins();
	}

	/// <summary>
	/// For each social id stored in the profile, starts that platform's login and sends an auth
	/// request. Because AuthTransaction returns while AuthInProgress is set, only the first request
	/// reached in one pass is actually sent.
	/// </summary>
	void CheckNetworkLogins()
	{
		bool bMultiAuth = false;
		// bRecoveringLogin blocks a second recovery request while one is pending; nothing runs
		// without a network.
		if (bRecoveringLogin || Application.internetReachability == NetworkReachability.NotReachable) return;
		//check for network auths
		Debug.Log("*** stored id is: " + PID);
		// In the editor, authenticates directly with the stored id.
		if (Application.isEditor && 0 < PID)
		{
			AuthTransaction("id", PID, "Test");
		}
		
		Debug.Log("*** stored facebook id is: " + PlayerData["facebookid"].AsLong());
		if (PlayerData["facebookid"].AsLong() > 0)
		{
			bMultiAuth = true;
			FaceBookLogin();
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				AuthTransaction("facebook", PlayerData["facebookid"].AsString(),PlayerData["name"].AsString());
			}
		}
		Debug.Log("*** stored feint id is: " + PlayerData["feintid"].AsLong());
		if (PlayerData["feintid"].AsLong() > 0)
		{
			bMultiAuth = true;
			OFLogin();
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				AuthTransaction("openfeint", PlayerData["feintid"].AsLong(), PlayerData["name"].AsString());
			}
		}
		
		Debug.Log("*** GameCenter id is: " + PlayerData["gamecenterid"].AsString());
		if (PlayerData["gamecenterid"].AsString().Length > 0)
		{
			bMultiAuth = true;
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				AuthTransaction("gamecenter", PlayerData["gamecenterid"].AsString(), PlayerData["name"].AsString());
			}
		}
		// No social id is stored, so the server is asked for this player's record. Success copies
		// the ids back into the profile; failure is treated as a changed user.
		if (!bMultiAuth)
		{
			Debug.LogError("********** something terrible has happened, player has no social login saved with it!!!!");
			this.bRecoveringLogin = true;
			
			//rpc to server for linkage
			EvvolorTransaction trans = this.gameObject.AddComponent<EvvolorTransaction>();
			trans.CallbackSuccess = RecoverPlayerLinkage;
			trans.CallbackFailure = RecoverPlayerFail;
			trans.Method = "infected.player.getPlayer";
			trans.SetParameter("playerId", Instance.PID);
			trans.SetParameter("type", "id");
			trans.SetParameter("extra", 0);
			trans.Call();			
		}
	}
	
	bool bRecoveringLogin;
	/// <summary>
	/// Only restores the three login ids. The next CheckNetworkLogins, which Update calls while
	/// there is no token, then finds them.
	/// </summary>
	void RecoverPlayerLinkage(EvvolorTransaction trans)
	{
		bRecoveringLogin = false;
		EvvolorNode dat = trans.ResponseData;
		
		PlayerData["facebookid"].SetValue(dat["player"]["facebookid"].AsString());
		PlayerData["feintid"].SetValue(dat["player"]["feintid"].AsString());
		PlayerData["gamecenterid"].SetValue(dat["player"]["gamecenterid"].AsString());		
	}

	void RecoverPlayerFail(EvvolorTransaction trans)
	{
		bRecoveringLogin = false;
		HandleUserChanged();
	}
	
	/// <summary>
	/// Clear saves the outgoing player and resets to id -1 before the alert and the return to the
	/// login screen.
	/// </summary>
	void HandleUserChanged()
	{
		Debug.Log("**** User changed!!");
		Clear();
		JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_userMismatchTitle, m_userMismatchText, m_userOK);
		LoadingHelpers.ReturnToLogin();
	}
	
	
	/// <summary>
	/// Set to 5 every frame while offline, then counts down in seconds once the network is
	/// reachable again.
	/// </summary>
	float m_timerInternetBack;


	/// <summary>
	/// Several currency changes in one frame still notify listeners once, with the values then in
	/// PlayerData.
	/// </summary>
	void Update()
	{
		if (m_bCurrencyValuesDirty)
		{
			if (m_currencyChangedDel != null)
			{
				m_currencyChangedDel(PlayerData["zollars"].AsInt(), PlayerData["specials"].AsInt());
			}
			m_bCurrencyValuesDirty = false;
			m_bCurrencyValuesNeedUploading = true;
		}
		
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			if (m_timerInternetBack > 0) m_timerInternetBack -= Time.deltaTime;
		}
		else
		{
			m_timerInternetBack = 5;
		}
		
		
		// Retries login each frame for a server player that has no token, but only after a first
		// auth attempt has finished.
		if (Token.Length == 0 && !AuthInProgress && PID > 0 && bAttemptedAuth
			&& Application.internetReachability != NetworkReachability.NotReachable)
		{
			CheckNetworkLogins();
		}
		CheckData();
	}
	
	/// <summary>
	/// SaveData must run before PlayerData is replaced, because it picks the file name from PID;
	/// the outgoing player's progress is written under its own id.
	/// </summary>
	public void Clear()
	{
		if (JALVANEXFacebook.Instance.IsLoggedIn())
		{
			JALVANEXFacebook.Instance.Logout();
		}

		SaveData();
		
		PlayerData = EmptyData();
		Token = string.Empty;
		PlayerData["id"].SetValue(-1);
		PlayerPrefs.SetString("lastPlayer", "-1");
	}
	
	public EvvolorTransaction CreateNewEvvolorTransaction()
	{
		return this.gameObject.AddComponent<EvvolorTransaction>();
	}
	
	#region Server Communication
	/// <summary>
	/// Converts the numeric id to text and passes it to the string overload.
	/// </summary>
	public void AuthTransaction(string type, long id, string name)
	{
		AuthTransaction(type, id.ToString(), name);
	}

	/// <summary>
	/// Sends one authenticate request at a time. The name falls back to the profile name, then to
	/// "Infected Player", and is cut to 32 characters, so a 40-character name sends its first 32.
	/// An existing token is sent to revalidate it.
	/// </summary>
	public void AuthTransaction(string type, string id, string name)
	{
		if (AuthInProgress)
			return;
			
		AuthInProgress = true;
		
		EvvolorTransaction trans = this.gameObject.AddComponent<EvvolorTransaction>();
		trans.CallbackSuccess = AuthResponse;
		trans.CallbackFailure = AuthFailure;
		trans.Method = "infected.auth.authenticate";
		
		//hax in case name gets borked
		if (name.Length == 0)
		{
			Debug.LogError("Missing name in auth: " + Instance.PlayerData["name"].AsString());
			name = Instance.PlayerData["name"].AsString();
			if (name.Length == 0)
			{
				name = "Infected Player";
			}
		}
		
		if (name.Length > 32)
		{
			name = name.Substring(0,32);
		}
		
		trans.SetParameter("name", name);
		trans.SetParameter("type", type);
		trans.SetParameter("playerId", id);
		trans.SetParameter("extra", 1);
		trans.SetParameter("platform", 1);
		// Coordinates go as text; 0,0 counts as no location.
		if (m_latitude != 0 || m_longitude != 0)
		{
			trans.SetParameter("latitude", m_latitude+string.Empty);
			trans.SetParameter("longitude",m_longitude+string.Empty);
		}
		if (0 < Token.Length) // re-validate
		{
			trans.SetParameter("token", Token);
		}
		trans.Call();
	}
	
	/// <summary>
	/// HelloResponse runs first, so every login also checks the app version. If the server returns
	/// a different player while a nonzero id is loaded, Clear saves and drops the local player,
	/// which sets PID to -1.
	/// </summary>
	public void AuthResponse(EvvolorTransaction trans)
	{
		HelloResponse(trans);

		EvvolorNode dat = trans.ResponseData;
		
		StoreHelpers.CheckForDLC(dat["dlc"]);
		
		//clear the old player if different
		if (PID != 0 && PID != dat["player"]["id"].AsLong())
		{
			Clear();
		}
		
		Token = dat["token"].AsString();
		
		//make sure player data extra is a dict
		if (!(dat["player"]["extra"].Value is Dictionary<string, EvvolorNode>))
		{
			dat["player"]["extra"].SetValue(new Dictionary<string, EvvolorNode>());
			dat["player"]["extra"].Dirty = false;
		}
				
		//the reply is about a new player we never saw
		if (PID == 0)
		{
			PlayerData["id"].SetValue(dat["player"]["id"].AsLong());
			// LoadData can return null here; MergeData then does nothing and returns false.
			EvvolorNode newLocal = LoadData(dat["player"]["id"].AsLong(), false);


			//merge with a local version if we have it
			if (MergeData(newLocal))
			{
				//offering local/server overwrite
				Debug.Log("Asked if want to override local data with online data");
			}
			
			GoalsManager.Instance.ReReportOFGC();
			Infected_OpenFeintGC.RereportLeaderboards();
			// rereport leaderboards (in case we failed the initial attempt)

		}
		//the same player
		if (PID == dat["player"]["id"].AsLong())		
		{
			if(MergeData(dat["player"]))
			{
				Debug.Log("Server progress overwriting current progress");
			}
		}
		//totally different player
		else
		{
			PlayerData = dat["player"];
		}
		
		// Saves and records this id as lastPlayer, and flushes PlayerPrefs so a crash keeps the
		// link.
		SaveData();
		PlayerPrefs.SetString("lastPlayer", PID + string.Empty);
		PlayerPrefs.Save();

		// Writes the current balances back to themselves only so that listeners are told and the
		// values are marked for upload.
		SetCurrency(PlayerData["zollars"].AsInt(),PlayerData["specials"].AsInt());
		
		if (PlayerData["facebookid"].AsLong() > 0)
		{
			OnlineFriends.CompareStoredFriends();
		}

		PlayerAuthData = dat;
		
		// Referral notices carry comma-separated tokens. Message 2 expects "zollars,specials" and
		// message 3 expects "x,zollars,specials", so "50,2" on message 2 and "7,50,2" on message 3
		// both add 50 and 2. A wrong token count or non-numeric text skips that notice. The totals
		// go to GlobalSettings and are not added to the balances here.
		List<EvvolorNode> notifications = dat["notifications"].AsList();
		int totalZollarsReceived = 0;
		int totalSpecialsReceived = 0;
		
		foreach (EvvolorNode notification in notifications)
		{
			int messageid = notification["messageid"].AsInt();
			
			Debug.Log("got notification. messageid=" + messageid);
			
			// if this is a referal based notification, we need to pass on our received bonus
			if (2 == messageid || 3 == messageid)
			{
				string stringOfTokens = notification["tokens"].AsString();
				string[] tokenArray = stringOfTokens.Split(new char[] {','});
				int entryValue;
				int entryValue2;
				
				if (null == tokenArray) continue;
				
				if (2 == messageid && 2 != tokenArray.Length) continue;
				if (3 == messageid && 3 != tokenArray.Length) continue;
				
				entryValue = 0;
				entryValue2 = 0;

				if (2 == messageid)
				{
					try
					{
						entryValue = Convert.ToInt32(tokenArray[0]);
						entryValue2 = Convert.ToInt32(tokenArray[1]);
					}
					catch (FormatException e)
					{
						Debug.Log("Input string is not a sequence of digits." + e.Message);
						continue;
					}
				}
				else if (3 == messageid)
				{
					try
					{
						entryValue = Convert.ToInt32(tokenArray[1]);
						entryValue2 = Convert.ToInt32(tokenArray[2]);
					}
					catch (FormatException e)
					{
						Debug.Log("Input string is not a sequence of digits." + e.Message);
						continue;
					}
				}
				
				totalZollarsReceived += entryValue;
				totalSpecialsReceived += entryValue2;
				Debug.Log("totalZollarsReceived received = " + totalZollarsReceived);
				Debug.Log("totalSpecialsReceived received = " + totalSpecialsReceived);
			}
		}
		
		GlobalSettings.Instance.SetValue("FriendInviteSuccessZollarsReceived", totalZollarsReceived);
		GlobalSettings.Instance.SetValue("FriendInviteSuccessSpecialsReceived", totalSpecialsReceived);
		
		
		// Cleared only after all of the response handling above has run.
		AuthInProgress = false;
		bAttemptedAuth= true;
		
		//store this gamecenter id with the player, so we can restore if needed
		string gcid = PlayerData["gamecenterid"].AsString();
		if (gcid.Length > 0)
		{
			// Maps the GameCenter id to this player id in PlayerPrefs, under the key gcpid_
			// followed by that id.
			PlayerPrefs.SetString("gcpid_" + gcid, PID+string.Empty);
		}
		
		//give minimal openfeint callback
		JALVANEXOpenFeint.Instance.SubmitHighScore(PlayerData["infected"].AsInt(), 958536.ToString());
	
		// Goals reload after PlayerData has possibly been replaced.
		GoalsManager.Instance.LoadData();

		//if for some reasonr we still don't have a level, set it here
		if (PlayerData["level"].AsInt() <= 0)
		{
			PlayerData["level"].SetValue(1);
		}
	}
	
	/// <summary>
	/// Always clears the auth flags so Update can retry. Only a "Could not merge players" reply
	/// shows an alert, and its title depends on whether the profile already holds an id for the
	/// login type that was sent.
	/// </summary>
	public void AuthFailure(EvvolorTransaction trans)
	{
		AuthInProgress = false;	
		bAttemptedAuth = true;
		
		if (trans.ResponseCallMsg == "Could not merge players")
		{
			AuthInProgress = false;
			bAttemptedAuth = true;
			if (trans.Parameters["type"] == "facebook")
			{
				if (PlayerData["facebookid"].AsLong() > 0)
				{
					JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_mergeFailNoMatchTitle, m_mergeFailFB, m_userOK);
				}
				else
				{
					JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_mergeFailTitle, m_mergeFailFB, m_userOK);
				}			
			}
			else if (trans.Parameters["type"] == "openfeint")
			{
				if (PlayerData["feintid"].AsLong() > 0)
				{
					JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_mergeFailNoMatchTitle, m_mergeFailOF, m_userOK);
				}
				else
				{
					JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_mergeFailTitle, m_mergeFailOF, m_userOK);
				}
			}
			else if (trans.Parameters["type"] == "gamecenter")
			{
				if (PlayerData["gamecenterid"].AsString().Length > 0)
				{
					JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_mergeFailNoMatchTitle, m_mergeFailGC, m_userOK);
				}
				else
				{
					JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_mergeFailTitle, m_mergeFailGC, m_userOK);
				}
			}
			return;
		}
	}
	
	/// <summary>
	/// Values sent in the upload now in flight. UpdateResponse compares against them so that only
	/// values still unchanged lose their dirty flag. UpdateFailure leaves both maps as they are, so
	/// their entries go out again with the next upload.
	/// </summary>
	Dictionary<string, string> m_UpdateValues = new Dictionary<string, string>();
	Dictionary<string, string> m_UpdateExtraValues = new Dictionary<string, string>();
	
	/// <summary>
	/// Collects dirty top-level values, then replaces "extra" with the dirty extras packed as
	/// "key=value;". For example, GCLRefresh=1 and cheater=0 give "GCLRefresh=1;cheater=0;".
	/// "extra" is always sent, even when empty.
	/// </summary>
	public void UpdateTransaction()
	{
		if (m_bUpdateInProgress) return;
		
		foreach (KeyValuePair<string,EvvolorNode> kvp in PlayerData.AsDictionary())
		{
			if (kvp.Value.Dirty)
			{
				m_UpdateValues[kvp.Key] = kvp.Value.AsString();
			}
		}
		
		string extraS = string.Empty;
		foreach (KeyValuePair<string, EvvolorNode> kvp in PlayerData["extra"].AsDictionary())
		{
			if (kvp.Value.Dirty)
			{
				m_UpdateExtraValues[kvp.Key] = kvp.Value.AsString();
				extraS += kvp.Key + "=" + kvp.Value.AsString() + ";";
			}
		}
		
		m_UpdateValues["extra"] = extraS;
		
		m_bUpdateInProgress = true;
		
		EvvolorTransaction trans = this.gameObject.AddComponent<EvvolorTransaction>();
		trans.Method = "infected.player.updatePlayer";
		trans.CallbackSuccess = UpdateResponse;
		trans.CallbackFailure = UpdateFailure;
		trans.SetParameters(m_UpdateValues);
		trans.SetParameter("token", Token);
		trans.Call();
	}
	
	/// <summary>
	/// A node that was edited again while the request was in flight no longer matches the sent
	/// value, so it stays dirty and goes out in a later upload. The save at the end stores the
	/// cleared flags.
	/// </summary>
	void UpdateResponse(EvvolorTransaction trans)
	{

		EvvolorNode dat = trans.ResponseData;
		Debug.Log("update success, old timestamp " + PlayerData["updated"].AsLong() + "  new timestamp: " + dat["player"]["updated"].AsLong());
		
		// The server timestamp is stored clean so it is not sent back.
		PlayerData["updated"].SetValue(dat["player"]["updated"].AsLong());
		PlayerData["updated"].Dirty = false;
		
		foreach (KeyValuePair<string,EvvolorNode> kvp in PlayerData.AsDictionary())
		{
			if (kvp.Key != "extra" && kvp.Value.Dirty && m_UpdateValues.ContainsKey(kvp.Key) && m_UpdateValues[kvp.Key] == kvp.Value.ToString())
			{
				kvp.Value.Dirty = false;
			}
		}
		
		foreach (KeyValuePair<string,EvvolorNode> kvp in PlayerData["extra"].AsDictionary())
		{
			if (kvp.Value.Dirty && m_UpdateExtraValues.ContainsKey(kvp.Key) && m_UpdateExtraValues[kvp.Key] == kvp.Value.ToString())
			{
				kvp.Value.Dirty = false;
			}
		}
		
		m_UpdateValues.Clear();
		m_UpdateExtraValues.Clear();
		m_bUpdateInProgress = false;
		
		SaveData();
	}
	
	/// <summary>
	/// Only the in-progress flag is reset; the next upload waits until CheckData sees a new change
	/// and the countdown runs out.
	/// </summary>
	void UpdateFailure(EvvolorTransaction trans)
	{
		Debug.LogWarning("Failed update player.  TODO: do something smarter here.");
		m_bUpdateInProgress = false;
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			JALVANEXFlurry.LogEvent("database_update_fail_noinet");
		}
		else
		{
			JALVANEXFlurry.LogEvent("database_update_fail");
		}
	}
	#endregion
	
	/// <summary>
	/// Returns true if any extra value other than "cheater" differs between the two sides, checked
	/// in both directions so keys missing on either side count. If all match, it takes the incoming
	/// timestamp as clean data and returns false, so no prompt is shown.
	/// </summary>
	bool CompareIncomingDataForOverwrite(EvvolorNode data)
	{
		foreach (KeyValuePair<string, EvvolorNode> kvp in PlayerData["extra"].AsDictionary())
		{
			if (kvp.Key != "cheater" && kvp.Value.AsString() != data["extra"][kvp.Key].AsString())
			{
				Debug.LogWarning("Mismatch in compare, key: " + kvp.Key + " 1: " + kvp.Value.AsString() + " 2: " + data["extra"][kvp.Key].AsString());
				return true;
			}
		}
		
		foreach (KeyValuePair<string, EvvolorNode> kvp in data["extra"].AsDictionary())
		{
			if (kvp.Key != "cheater" && kvp.Value.AsString() != PlayerData["extra"][kvp.Key].AsString())
			{
				Debug.LogWarning("Mismatch in compare, key: " + kvp.Key + " 2: " + kvp.Value.AsString() + " 1: " + PlayerData["extra"][kvp.Key].AsString());
				return true;
			}
		}
		
		Debug.Log("*** extra matched up. no need to offer overwrite");
		long updated = data["updated"].AsLong();
		Debug.Log("*** updating to new timestamp: " + updated);
		PlayerData["updated"].SetValue(updated);
		PlayerData["updated"].Dirty = false;
		return false;
	}
	
	//merges local progress w server progress.  larger values are always a win.
	//
	// tho if we've differing infected values and we're logging in w new user, ask which one we should use
	public bool MergeData(EvvolorNode data)
	{
		bool bOverwrite = false;
		bool bTestOverwrite = false;
		if (data != null)
		{
			if (PlayerData["exp"].AsInt() != data["exp"].AsInt())
			{
				bOverwrite = PlayerData["exp"].AsInt() < data["exp"].AsInt();
			}
			else if (PlayerData["level"].AsInt() != data["level"].AsInt())
			{
				bOverwrite = PlayerData["level"].AsInt() < data["level"].AsInt();
			}
			else if (PlayerData["updated"].AsLong() != data["updated"].AsLong())
			{
				bOverwrite = PlayerData["updated"].AsLong() < data["updated"].AsLong();
				bTestOverwrite = true;
			}
			
			// Currency always takes the larger balance from either side, for example 120 local
			// against 90 on the server gives 120.
			int tzollars = Mathf.Max(PlayerData["zollars"].AsInt(), data["zollars"].AsInt());
			
			int tspecials = Mathf.Max(PlayerData["specials"].AsInt(), data["specials"].AsInt());
			
			if (bOverwrite)
			{
				if (!bTestOverwrite || CompareIncomingDataForOverwrite(data))
				{
					string msg = string.Format(m_serverOverwriteText, "Level: " + PlayerData["level"].AsInt() + " Exp: " + PlayerData["exp"].AsInt(), "Level: " + data["level"].AsInt() + " Exp: " + data["exp"].AsInt());
			
					// The replacement waits for the user's answer; until then the current
					// PlayerData is still used and merged below.
					m_pendingServerData = data;
					
					Debug.LogWarning("Out of date local info.  offering overwrite");
					JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageAndTwoButtons(m_serverOverwriteTitle, msg, m_serverOverwriteNo, m_serverOverwriteYes);
					// Subscribed each time a prompt is shown; the yes and no branches unsubscribe
					// it.
					JALVANEXEtceteraManager.alertButtonClickedEvent += OverwriteButtonDelegate;

					//temp: save currencies before overwrite decision made
					data["zollars"].SetValue(tzollars);
					data["specials"].SetValue(tspecials);
					
					// The editor replaces the data at once without waiting for a button.
					if (Application.isEditor)
					{
						Debug.LogWarning("Editor: overwrite data");
						OverwriteDataWithPending();
					}
				}
			}
			
			//merge social ids w server data.
			PlayerData["facebookid"].SetValue(data["facebookid"].AsString());
			PlayerData["feintid"].SetValue(data["feintid"].AsString());
			PlayerData["gamecenterid"].SetValue(data["gamecenterid"].AsString());
			PlayerData["name"].SetValue(data["name"].AsString());
			
			//also bonus currency.  assume that higher currency is the one to overwrite w
			PlayerData["zollars"].SetValue(tzollars);
			
			PlayerData["specials"].SetValue(tspecials);

			PlayerData["extra"]["cheater"].SetValue(data["extra"]["cheater"].AsString());
		}
		return bOverwrite;
	}
	
	/// <summary>
	/// Replaces the whole profile with the pending server copy and repairs a level of 0 or below to
	/// level 1 with 0 exp.
	/// </summary>
	void OverwriteDataWithPending()
	{
		Debug.Log("** OVERWRITING PROGRESS");
		if (m_pendingServerData == null)
		{
			Debug.LogError("*** ERROR: tried to overwrite with pending, but pending server data is null?!?!");
			return;
		}
		PlayerData = m_pendingServerData;
		if (PlayerData["level"].AsInt() <= 0)
		{
			PlayerData["level"].SetValue(1);
			PlayerData["exp"].SetValue(0);
		}
		m_pendingServerData = null;
	}
	EvvolorNode m_pendingServerData;

	/// <summary>
	/// Only the yes and no labels unsubscribe; any other button text leaves the handler in place.
	/// Choosing no marks every non-null top-level and extra node dirty, so the local copy is
	/// uploaded and replaces the server's.
	/// </summary>
	void OverwriteButtonDelegate(string button)
	{
		Debug.LogWarning("Overwrite selection: " + button + " vs " + m_serverOverwriteYes);
		if (button == m_serverOverwriteYes)
		{
			JALVANEXEtceteraManager.alertButtonClickedEvent -= OverwriteButtonDelegate;
			Debug.LogWarning("Overwriting...");
			OverwriteDataWithPending();
		}
		else if (button == m_serverOverwriteNo)
		{
			JALVANEXEtceteraManager.alertButtonClickedEvent -= OverwriteButtonDelegate;
			Debug.LogWarning("throwing away...");
			
			m_pendingServerData = null;
			
			//reset dirty flags that might have been cleared by incoming data
			foreach (KeyValuePair<string,EvvolorNode> kvp in PlayerData.AsDictionary())
			{
				if (kvp.Value.Value != null)
				{
					kvp.Value.Dirty = true;
				}
			}
			
			foreach (KeyValuePair<string, EvvolorNode> kvp in PlayerData["extra"].AsDictionary())
			{
				if (kvp.Value.Value != null)
				{
					kvp.Value.Dirty = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Stays at DateTime's default until the first HelloResponse, so the first resume always passes
	/// the 12-hour check.
	/// </summary>
	DateTime m_timeSinceVersionChecked;


	#region Persistent data
	/// <summary>
	/// The static EvvolorNode.bIsEvvolorDirty flag is a cheap gate: any change is saved to disk in
	/// the same frame. The upload waits for the countdown. Without a token, dataDirty is still
	/// cleared and the countdown reset, so the next upload attempt needs a new change.
	/// </summary>
	public void CheckData()
	{
		if (PID < 0) return;
		//check to see if we have any evvolor dirty flags
		if (!dataDirty && EvvolorNode.bIsEvvolorDirty)
		{
			foreach (KeyValuePair<string,EvvolorNode> kvp in PlayerData.AsDictionary())
			{
				if ("extra" != kvp.Key && kvp.Value.Dirty)
				{
					dataDirty = true;
				}
			}
			
			foreach (KeyValuePair<string, EvvolorNode> kvp in PlayerData["extra"].AsDictionary())
			{
				if (kvp.Value.Dirty)
				{
					dataDirty = true;
				}
			}
		}
		
		if (EvvolorNode.bIsEvvolorDirty)
		{
			SaveData();
			EvvolorNode.bIsEvvolorDirty = false;
		}
		
		if (dataDirty && !m_bUpdateInProgress)
		{
			if (dataFramesCountdown <= 0)
			{
				if (Token.Length > 0)
				{
					if (!m_bDontDoUpdates || m_bCurrencyValuesNeedUploading)
					{
						m_bCurrencyValuesNeedUploading = false;
						UpdateTransaction();
					}
				}
				dataFramesCountdown = dataFramesTillUpdate;
				dataDirty = false;
			}
			else dataFramesCountdown--;
		}
	}
	
	//temp function for prestige login save issues
	public void DebugForceSaveData()
	{
		SaveData();
	}
	
	/// <summary>
	/// File layout: a uint count of top-level entries without "extra", then key, value and
	/// dirty-int triples; a uint count of extras and their triples; then the SHA digest of sgkey
	/// followed by every key, value and dirty digit. A null node is written with an empty value and
	/// 0, which adds key+"0" to the checksum, matching what LoadData rebuilds.
	/// </summary>
	void SaveData()
	{
		if (PID < 0) return;

		Debug.Log("Saving Data... ");
		
		string path = Application.persistentDataPath + "/Progress";
		string file = path + "/" + PID + ".data";
		string backup = file + ".backup";
		try
		{
			// The old save becomes the backup first, so File.OpenWrite always creates a new file
			// and never writes over longer old content.
			if (File.Exists(file))
			{
				if (File.Exists(backup))
					File.Delete(backup);
				File.Move(file, backup);
			}
			
			Directory.CreateDirectory(path);
			string huckSum = sgkey;
			using (BinaryWriter writer = new BinaryWriter(File.OpenWrite(file)))
			{
				//wmeMem kv pairs
				uint count = (uint)PlayerData.AsDictionary().Count - 1;
				writer.Write(count);
				
				foreach (KeyValuePair<string,EvvolorNode> kvp in PlayerData.AsDictionary())
				{
					if ("extra" != kvp.Key)
					{
						//debug for missing data case
						if (kvp.Value == null)
						{
							Debug.LogWarning("WARN: key " + kvp.Key + " is null");
							writer.Write(kvp.Key);
							writer.Write(string.Empty);
							writer.Write((int)0);
							huckSum += "" + kvp.Key + "0";
							continue;
						}
						
						string key = kvp.Key;
						string val =kvp.Value.AsString();
						writer.Write(key);
						writer.Write(val);
						writer.Write(kvp.Value.Dirty ? 1 : 0);
						huckSum += ""+key+val+(kvp.Value.Dirty ? "1" : "0");
					}
				}
				
				//extra kv pairs
				count = (uint)PlayerData["extra"].AsDictionary().Count;
				writer.Write(count);
				
				foreach (KeyValuePair<string,EvvolorNode> kvp in PlayerData["extra"].AsDictionary())
				{
					
					//Why exactly is extra getting nulled out sometimes??!?
					if (kvp.Value == null)
					{
						Debug.LogWarning("WARN: extras key " + kvp.Key + " is null");
						writer.Write(kvp.Key);
						writer.Write(string.Empty);
						writer.Write((int)0);
						huckSum += "" + kvp.Key + "0";
						continue;
					}
						
					string key = kvp.Key;
					string val =kvp.Value.AsString();
					writer.Write(key);
					writer.Write(val);
					writer.Write(kvp.Value.Dirty ? 1 : 0);
					huckSum += ""+key+val+(kvp.Value.Dirty ? "1" : "0");
				}
				
				string shaSum = OnlineUtility.SHASum(huckSum);
				writer.Write(shaSum);
			}
		}
		catch 
		{
			Debug.LogError("Failed to save player update to local save " + file);
			try
			{
				if (File.Exists(file))
				{
					File.Delete(file);
				}
				
				if (File.Exists(backup))
				{
					File.Move(backup, file);
				}
			}
			catch
			{
				Debug.LogError("Failure restoring previous save.  Data loss likely :(");
			}
		}
	}
	
	/// <summary>
	/// On any exception, such as a missing or truncated file, it tries once more after copying the
	/// backup over the main file. A checksum mismatch returns null without trying the backup. All
	/// values load as strings, and the saved dirty flags come back, so edits not yet uploaded are
	/// sent after a restart.
	/// </summary>
	EvvolorNode LoadData(long pid, bool bTryBackup)
	{
		EvvolorNode data = EmptyData();
		
		string path = Application.persistentDataPath + "/Progress";
		string file = path + "/" + pid + ".data";
		string backup = file + ".backup";
		
		if (bTryBackup)
		{
			Debug.Log("Trying backup file");
			if (File.Exists(backup))
			{
				File.Copy(backup, file, true);
			}	
		}
		
		Debug.Log("Loading data for id " + pid);
		try
		{

			using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
			{
				string huckSum = sgkey;
				//wmeMem kv pairs
				uint count = reader.ReadUInt32();
				for (uint i = 0; i < count; i++)
				{
					string key = reader.ReadString();
					string val = reader.ReadString();
					int dirty = reader.ReadInt32();
					data[key].SetValue(val);
					data[key].Dirty = dirty == 1;
					// The dirty int turns into "0" or "1", the same digits SaveData added.
					huckSum += "" + key + val + dirty;
				}
				
				//extra kv pairs
				count = reader.ReadUInt32();
				for (uint i = 0; i < count; i++)
				{
					string key = reader.ReadString();
					string val = reader.ReadString();
					int dirty = reader.ReadInt32();
					data["extra"][key].SetValue(val);
					data["extra"][key].Dirty = dirty == 1;
					huckSum += "" + key + val + dirty;
				}
				
				string shaSum = reader.ReadString();
				string checkSum = OnlineUtility.SHASum(huckSum);
				if (shaSum != checkSum)
				{
					Debug.LogError("validity check failed on saved game" );
					data = null;
				}
			}
		}
		catch
		{
			Debug.LogError("Failed to load " + file);
			data = null;
			if (!bTryBackup)
			{
				data = LoadData(pid, true);
			}
		}
		
		return data;
	}
	
	/// <summary>
	/// Removes only the main file; any .backup copy stays on disk.
	/// </summary>
	void DeleteData(int pid)
	{
		string path = Application.persistentDataPath + "/Progress";
		string file = path + "/" + pid + ".data";
		
		
		Debug.Log("Deleting data for id " + pid);
		try
		{
			
			if (File.Exists(file))
			{
				File.Delete(file);
			}
		}
		catch
		{
			Debug.LogError("Failed to remove data for id " + pid); 
		}
	}

	/// <summary>
	/// A root dictionary holding an empty "extra" dictionary that is marked clean; every other part
	/// of this class expects "extra" to exist.
	/// </summary>
	EvvolorNode EmptyData()
	{
		EvvolorNode data = new EvvolorNode();
		data.SetValue(new Dictionary<string, EvvolorNode>());
		data["extra"].SetValue(new Dictionary<string, EvvolorNode>());
		data["extra"].Dirty = false;
		return data;
	}
	
	/// <summary>
	/// Splits on any character in delim1, then on any in delim2, and keeps only pieces of exactly
	/// two parts. With ";" and "=", "a=1;b=2;c" gives {a:1, b:2}; a key that appears again replaces
	/// the earlier value.
	/// </summary>
	Dictionary<string,string> ParseDataLine(string line, string delim1, string delim2)
	{
		Dictionary<string, string> ret = new Dictionary<string, string>();
		
		string[] lines = line.Split(delim1.ToCharArray());
		foreach (string pair in lines)
		{
			string[] spair = pair.Split(delim2.ToCharArray());
			if (spair.Length == 2)
			{
				ret[spair[0]] = spair[1];
			}
		}
		return ret;
	}
	#endregion
	
	/// <summary>
	/// A PlayerUser that is not the singleton destroys its own object. On resume, with a token and
	/// outside a level that uses the player system, it sends a hello at most once per 12 hours,
	/// counted from the last HelloResponse.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (this != m_instance)
		{
			Debug.LogWarning("WARN: destroying a rogue lingering playeruser.  wtf");
			Destroy(gameObject);
			return;

		}

		JALVANEXFlurry.HandleApplicationPause(paused);
		if (!paused)
		{
			if (SingletonResource<GameConfig>.Instance != null)
			{
				SingletonResource<GameConfig>.Instance.RefreshOffers(false);
			}
			if (Token != null && Token.Length > 0)
			{
				//only do hello if we're not in the field
				if (LevelSetup.theLevel == null || LevelSetup.theLevel.m_bDoNotLoadPlayerSystem)
				{
					TimeSpan timeSincePreVersionCheck = DateTime.Now - m_timeSinceVersionChecked;

					if (timeSincePreVersionCheck.TotalHours >= 12)
					{
						EvvolorTransaction trans = this.gameObject.AddComponent<EvvolorTransaction>();
						trans.CallbackSuccess = HelloResponse;
						trans.Method = "infected.status.hello";
						trans.Call();
					}
				}
			}
		}
	}

	/// <summary>
	/// Any difference in the version string, newer or older, forces an upgrade outside the editor.
	/// It also resets the 12-hour timer, including when it runs from AuthResponse.
	/// </summary>
	public void HelloResponse (EvvolorTransaction trans) {		
		m_timeSinceVersionChecked = DateTime.Now;
		EvvolorNode dat = trans.ResponseData;
		string myVersion = EvvolorTransaction.VERSION;
		string serverVersion = dat["version"].AsString();
		if (!Application.isEditor && myVersion != serverVersion)
		{
			Debug.Log("Force update triggered.  Cur version: " + myVersion + " Auth version: " + serverVersion);
			ForceUpgrade();
		}
	}

	/// <summary>
	/// Opens the redirect URL whatever button value arrives.
	/// </summary>
	public void ForcePressed(string val){
		Application.OpenURL(EvvolorTransaction.REDIRECT_URL);
	}
	
	/// <summary>
	/// Adds ForcePressed to the alert event on every call.
	/// </summary>
	public void ForceUpgrade()
	{
		Debug.Log("Forced upgrade alert");
		JALVANEXEtceteraManager.alertButtonClickedEvent += ForcePressed;
		JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(m_forcedUpgradeTitle, m_forcedUpgradeText, m_userOK);
	}

	#region Social Networking
	
	bool m_bFacebookLoggingIn;
	
	public void FaceBookLogin()
	{
		StartCoroutine(hello());
	}
	
	/// <summary>
	/// Waits one second and does nothing if a login is already pending.
	/// ResetFacebookLoggingInForAndroid clears the pending flag after 5 seconds, even if
	/// facebookLogin is never called.
	/// </summary>
	private IEnumerator hello()
	{
		yield return new WaitForSeconds(1);
		if (m_bFacebookLoggingIn)	yield break;
		
		if (Application.isEditor) 
		{
			AuthTransaction("id", 1, "Test");
			m_bFacebookLoggingIn = false;
		} 
		else if (JALVANEXFacebook.Instance.LoginWithRequestedPermissions(facebookLogin, "publish_stream"))
		{
			m_bFacebookLoggingIn = true;
			StartCoroutine(ResetFacebookLoggingInForAndroid());
		}
		else
		{
			Debug.LogWarning("JALVANEXFacebook.Instance.LoginWithRequestedPermissions failed");
		}
	}
	
	IEnumerator ResetFacebookLoggingInForAndroid()
	{
		yield return new WaitForSeconds(5);
		m_bFacebookLoggingIn = false;
	}
	
	/// <summary>
	/// On success, requests the user info (which leads to auth) and the friends list.
	/// </summary>
	private void facebookLogin(bool success)
	{
		if (!success)
		{
			m_bFacebookLoggingIn = false;
			Debug.Log("Facebook login failed");
			return;
		}
		m_bFacebookLoggingIn = false;

		Debug.Log("Successfully logged in to Facebook");
		JALVANEXFacebook.Instance.GetLoggedInUserInfo(facebookReceivedUserInfo);
		Debug.Log("Get friends");
		JALVANEXFacebook.Instance.GetFriends(facebookReceivedFriends);
	}
	
	/// <summary>
	/// On failure, logs out and starts the login again. A server player whose stored Facebook id
	/// differs from this one, with no GameCenter or OpenFeint id to fall back on, is treated as a
	/// user change. Otherwise it authenticates when there is no token or the id is new. The
	/// analytics events read PID before the async auth answers: 0 logs a converted offline player,
	/// positive logs an added login, -1 logs a primary login.
	/// </summary>
	private void facebookReceivedUserInfo(bool success, JALVANEXFacebook.UserInfo userInfo)
	{
		Debug.Log("facebookReceivedUserInfo success:" + success);
		if (!success)
		{
			JALVANEXFacebook.Instance.Logout();
			FaceBookLogin();
		}
		else
		{
			Debug.Log("Facebook logged in users name: " + userInfo.m_name);
			Debug.Log("Facebook logged in users id: " + userInfo.m_id);
			
			long id = (long)userInfo.m_id;
			
			long currId = Instance.PlayerData["facebookid"].AsLong();
			bool bHaveOtherMethod = false;
			if (Instance.PlayerData["gamecenterid"].AsString().Length > 0 
				|| Instance.PlayerData["feintid"].AsLong() > 0)
			{
				bHaveOtherMethod = true;
			}
			
			if (0 < PID && 0 < currId && currId != id && !bHaveOtherMethod)
			{
				//game over, this login doesn't match the current
				HandleUserChanged();
			}
			else if (Token.Length == 0 || id != currId)
			{
				
				AuthTransaction("facebook", id, userInfo.m_name);
				if (PID >= 0)
				{
					if (PID == 0) JALVANEXFlurry.LogEvent("login_offline_converted");
					JALVANEXFlurry.LogEvent("login_fb_add");
				}
				else JALVANEXFlurry.LogEvent("login_fb_primary");
			}
		}
	}
	
	private void facebookReceivedFriends(bool success, ArrayList result)
	{
		if (success)
		{
			OnlineFriends.ReceiveFBFriends(result);
		}
	}
	
	/// <summary>
	/// Last OpenFeint user handled; calls again with the same id do nothing.
	/// </summary>
	long m_currOFUser = -1;
	
	/// <summary>
	/// Starts the service with its credentials on the first call; after that, opens the login page.
	/// </summary>
	public void OFLogin()
	{
		if (!JALVANEXOpenFeint.Instance.IsStarted())
		{
			JALVANEXOpenFeint.Instance.StartUpOpenFeint("Infected",
				"YOUR_OPENFEINT_PRODUCT_KEY",
				"YOUR_OPENFEINT_PRODUCT_SECRET",
				"YOUR_OPENFEINT_APP_ID"
			);
		}
		else
		{
			JALVANEXOpenFeint.Instance.LaunchLoginPage();
		}
	}
	
	/// <summary>
	/// Ids of 0 or below are ignored. Switching to a different account sets the GCARefresh and
	/// GCLRefresh extras to 1, then applies the same mismatch and auth rules as the Facebook path.
	/// </summary>
	public void SetOFLogin(long userID, string newName)
	{	
		if (userID <= 0)
		{
			Debug.LogWarning("Tried logging in w OFID " + userID);
			return;
		}
		
		long currId = Instance.PlayerData["feintid"].AsLong();
		
		//new login
		if (m_currOFUser != userID)
		{
			if (userID > 0)
			{
				//reget leaderboard & dominance upon swapping accounts
				if (userID != currId)
				{
					PlayerData["extra"]["GCARefresh"].SetValue(1);
					PlayerData["extra"]["GCLRefresh"].SetValue(1);
				}

				bool bHaveOtherMethod = false;
				if (Instance.PlayerData["gamecenterid"].AsString().Length > 0 
					|| Instance.PlayerData["facebookid"].AsLong() > 0)
				{
					bHaveOtherMethod = true;
				}
				
				if (0 < PID && 0 < currId && userID != currId && !bHaveOtherMethod)
				{
					//game over, this login doesn't match the current
					m_currOFUser = 0;
					HandleUserChanged();
					return;
				}
				else if (Token.Length == 0 || userID != currId)
				{
					AuthTransaction("openfeint", userID, newName);
					if (PID >= 0)
					{
						if (PID == 0) JALVANEXFlurry.LogEvent("login_offline_converted");
						JALVANEXFlurry.LogEvent("login_of_add");
					}
					else JALVANEXFlurry.LogEvent("login_of_primary");
				}
			}
			m_currOFUser = userID;
		}
	}
	
	public void GCLogin()
	{
	}
	
	/// <summary>
	/// Hashes the UTF-16 bytes with SHA-256 and XORs the three 8-byte words at offsets 0, 8 and 24,
	/// read in BitConverter's platform byte order. Null or empty text gives 0.
	/// </summary>
	static ulong GetInt64HashCode(string strText)
	{
		ulong hashCode = 0;
 
		if (!string.IsNullOrEmpty(strText))
		{
			byte[] byteContents = Encoding.Unicode.GetBytes(strText);
			SHA256 hash = new SHA256Managed();
			byte[] hashText = hash.ComputeHash(byteContents);
			UInt64 hashCodeStart = BitConverter.ToUInt64(hashText, 0);
			UInt64 hashCodeMedium = BitConverter.ToUInt64(hashText, 8);
			UInt64 hashCodeEnd = BitConverter.ToUInt64(hashText, 24);
			hashCode = hashCodeStart ^ hashCodeMedium ^ hashCodeEnd;
		}
		return hashCode;
	}

	public void GCPlayerAuthenticated()
	{
	}
	
	bool m_bGCLoginRequested;
	
	/// <summary>
	/// Shows the alert only when m_bGCLoginRequested is set, then always clears it.
	/// </summary>
	void GCPlayerFailedToAuthenticate(string error)
	{
		Debug.Log("gc playerFailedToAuthenticate: " + error);
		
		if (m_bGCLoginRequested)
		{
			JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton("Failed to log into Game Center", "Please try logging in via the Game Center app on your device", "OK");
		}
		m_bGCLoginRequested = false;
	}

	void GCPlayerLoggedOut()
	{
		Debug.Log("gc playerLoggedOut");
	}

	/// <summary>
	/// Sets the same GCLRefresh extra that SetOFLogin sets when the account changes.
	/// </summary>
	public void GCLeaderboardFail(string err)
	{
		Debug.Log("Leaderboard fail: " + err);
		PlayerData["extra"]["GCLRefresh"].SetValue(1);
	}
	
	public void GCLeaderboardSuccess(string txt)
	{
	}
	#endregion

}
