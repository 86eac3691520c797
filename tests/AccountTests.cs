// The start, the account and the backend (J01 to J07): boot, the local profile, login, cloud sync, currency, the signed call, the config.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class AccountTests : GameTest
{
	public AccountTests()
	{
		ResetStatics();
		EtceteraAndroid.Alerts.Clear();
		Backend.BackendServer server = TestBackend.Server;
	}

	/// Statics that outlive an engine reset: the app-start flag, the listeners of alert buttons, the dirty mark.
	static void ResetStatics()
	{
		typeof(Login_Object).GetField("m_bAppStarted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		typeof(JALVANEXEtceteraManager).GetField("alertButtonClickedEvent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		EvvolorNode.bIsEvvolorDirty = false;
	}

	static EvvolorNode PD { get { return PlayerUser.Instance.PlayerData; } }
	static Backend.BackendState State { get { return TestBackend.Server.State; } }

	/// The first scene as the host loads it: one object, Login_Object.
	static void Boot()
	{
		if (!EngineHost.Levels.Contains("intro_login")) EngineHost.Levels.Add("intro_login");
		EngineHost.SceneBuilders["intro_login"] = () => new GameObject("Login_Object").AddComponent<Login_Object>();
		Application.LoadLevel("intro_login");
		Frames(2);
	}

	/// An app restart: every object gone, prefs read again from their file.
	static void Restart()
	{
		EngineHost.Reset();
		ResetStatics();
	}

	static string ProfileFile(long pid) { return Application.persistentDataPath + "/Progress/" + pid + ".data"; }

	// ---- J01 the start ----

	[Fact]
	public void StartMakesThePlayerStartsTheServicesAndFallsBackToNYC()
	{
		Boot();
		PlayerUser user = PlayerUser.Instance;
		Assert.Equal("__Login", user.gameObject.name);
		Assert.Equal(0, user.PID);                                     // no saved player yet: the local one
		Assert.Equal(1, PD["level"].AsInt());
		Assert.True(Logged("Flurry: session started") && Logged("Facebook: init") && Logged("Tapjoy: video cache count 2"));
		float lat, lng;
		PlayerUser.GetLocation(out lat, out lng);
		Assert.InRange(lat, 40.56f, 40.95f);
		Assert.InRange(lng, -74.12f, -73.58f);
		Assert.Equal("Using default location.", EtceteraAndroid.OpenAlert.Title);
		Frames(10);
		Assert.Same(user, PlayerUser.Instance);

		EtceteraAndroid.Alerts.Clear();                               // next start: the saved point, no alert
		Restart();
		Boot();
		float lat2, lng2;
		PlayerUser.GetLocation(out lat2, out lng2);
		Assert.Equal(lat, lat2);
		Assert.Equal(lng, lng2);
		Assert.Null(EtceteraAndroid.OpenAlert);
	}

	[Fact]
	public void StartLogsASavedPlayerInAgain()
	{
		PlayerUser user = Online.Login("facebook", "7100001", "Saved Sam");
		long pid = user.PID;
		string firstToken = user.Token;
		Restart();
		Boot();
		Assert.Equal(pid, PlayerUser.Instance.PID);                    // loaded from its profile before any reply
		Assert.Equal("Saved Sam", PD["name"].AsString());
		RunUntil(() => PlayerUser.Instance.Token.Length > 0);
		Assert.NotEqual(firstToken, PlayerUser.Instance.Token);
		Assert.Equal(pid, State.Tokens[PlayerUser.Instance.Token]);
		float lat, lng;
		PlayerUser.GetLocation(out lat, out lng);                      // the login carries the location
		Assert.Equal(lat.ToString(), State.Players[pid]["latitude"]);
	}

	[Fact]
	public void AChangeNotYetSentSurvivesARestartAndGoesUpAfterTheNextLogin()
	{
		Online.Login("facebook", "7100011", "Dirty Dee");
		Backend.Player me = Online.Me;
		Restart();
		Boot();
		PD["exp"].SetValue(77);
		Frames(2);                                                     // saved, not sent: not logged in yet
		Restart();
		Boot();
		Assert.True(PD["exp"].Dirty);
		RunUntil(() => me["exp"] == "77");
	}

	// ---- J02 the local profile ----

	[Fact]
	public void ProfileIsSavedReadBackAndACutFileFallsBackToItsBackupWhileAnEditedOneIsRefused()
	{
		PlayerUser user = PlayerUser.Instance;
		user.SetLocalPlayer();                                         // the offline player: nothing goes online
		long pid = user.PID;
		PD["name"].SetValue("Profile Pat");
		PD["exp"].SetValue(120);
		PD["extra"]["golFirstBlood"].SetValue(1);
		Frames(1);                                                     // what changed is saved
		PD["exp"].SetValue(180);
		Frames(1);                                                     // saved again: the last save is the backup
		Assert.True(File.Exists(ProfileFile(pid) + ".backup"));

		user.LoadLastPlayer();
		Assert.Equal(pid, user.PID);
		Assert.Equal(180, PD["exp"].AsInt());
		Assert.Equal(1, PD["extra"]["golFirstBlood"].AsInt());

		byte[] bytes = File.ReadAllBytes(ProfileFile(pid));
		File.WriteAllBytes(ProfileFile(pid), bytes[..(bytes.Length / 2)]);
		user.LoadLastPlayer();
		Assert.Equal(180 - 60, PD["exp"].AsInt());                     // the backup's progress
		Assert.Equal("Profile Pat", PD["name"].AsString());

		string text = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(ProfileFile(pid)));
		File.WriteAllBytes(ProfileFile(pid), System.Text.Encoding.Latin1.GetBytes(text.Replace("Profile Pat", "Profile Pam")));
		user.LoadLastPlayer();                                         // the checksum no longer matches
		Assert.Equal(-1, user.PID);
		Assert.Equal("-1", PlayerPrefs.GetString("lastPlayer"));
	}

	// ---- J03 login ----

	[Fact]
	public void LoginMergesTheOfflinePlayerOrSwitchesToTheServersOne()
	{
		PlayerUser user = PlayerUser.Instance;
		user.SetLocalPlayer();                                         // an offline player with progress links a new login
		Assert.Equal(0, user.PID);
		PD["exp"].SetValue(500);
		user.AddCurrency(300, 2);
		Online.Login("facebook", "7100004", "Offline Olly");
		long pid = user.PID;
		Assert.True(pid > 0);
		Assert.Equal(500, PD["exp"].AsInt());                          // local progress kept, the larger currency
		Assert.Equal(300, PD["zollars"].AsInt());
		Assert.Equal("7100004", PD["facebookid"].AsString());
		RunUntil(() => State.Players[pid]["exp"] == "500" && State.Players[pid]["zollars"] == "300");

		Backend.Player known;
		lock (State) { known = State.NewPlayer(0, "Known Kim"); known["facebookid"] = "7100003"; known["zollars"] = "700"; known["exp"] = "50"; }
		Restart();                                                     // next start, another login: the server's player
		user = PlayerUser.Instance;
		Assert.Equal(pid, user.PID);
		int heard = -1;
		user.AddCurrencyChangedDelegate((z, s) => heard = z);
		Online.Login("facebook", "7100003", "Kim");
		Assert.Equal(known.Id, user.PID);
		Assert.Equal(50, PD["exp"].AsInt());
		Assert.Equal(known.Id.ToString(), PlayerPrefs.GetString("lastPlayer"));
		Assert.True(File.Exists(ProfileFile(known.Id)));
		Frames(1);
		Assert.Equal(700, heard);
	}

	[Fact]
	public void ANewerServerSaveWithTheSameExtrasIsTakenSilentlyOtherwiseOffered()
	{
		PlayerUser user = Online.Login("facebook", "7100012", "Stamp Stu");
		Backend.Player me = Online.Me;
		PD["extra"]["golInfection"].SetValue(3);
		RunUntil(() => me.Extra.ContainsKey("golInfection") && !PD["extra"]["golInfection"].Dirty);
		lock (State) me.Updated += 100;                                // saved elsewhere, nothing new in it
		Online.Login("facebook", "7100012", "Stamp Stu");
		Assert.Null(EtceteraAndroid.OpenAlert);
		Assert.Equal(me.Updated, PD["updated"].AsLong());
		lock (State) { me.Updated += 100; me.Extra["golInfection"] = "4"; }
		Online.Login("facebook", "7100012", "Stamp Stu");
		Assert.Equal("Online player profile appears newer.", EtceteraAndroid.OpenAlert.Title);
	}

	[Fact]
	public void NewerServerProgressIsOfferedAndALoginOfAnotherPlayerIsRefused()
	{
		PlayerUser user = Online.Login("facebook", "7100005", "Newer Ned");
		lock (State) { State.Players[user.PID]["exp"] = "900"; State.Players[user.PID]["level"] = "4"; }
		Online.Login("facebook", "7100005", "Newer Ned");              // re-validation with the token
		Assert.Equal("Online player profile appears newer.", EtceteraAndroid.OpenAlert.Title);
		Assert.Equal(0, PD["exp"].AsInt());
		EtceteraAndroid.PressAlertButton("YES");
		Assert.Equal(900, PD["exp"].AsInt());
		Assert.Equal(4, PD["level"].AsInt());

		lock (State) State.NewPlayer(0, "Other Otto")["facebookid"] = "7100006";
		long pid = user.PID;
		string token = user.Token;
		user.AuthTransaction("facebook", "7100006", "Other Otto");
		RunUntil(() => !user.AuthInProgress);
		Assert.Equal("This login doesn't match the one aleady linked to your Infected player", EtceteraAndroid.OpenAlert.Title);
		Assert.Equal(pid, user.PID);
		Assert.Equal(token, user.Token);
		Assert.True(user.bAttemptedAuth);
	}

	// ---- J04 cloud sync ----

	[Fact]
	public void ChangedFieldsAreUploadedAndHeldBackUpdatesStillSendCurrency()
	{
		PlayerUser user = Online.Login("facebook", "7100007", "Sync Sal");
		Backend.Player me = Online.Me;
		PD["exp"].SetValue(340);
		PD["extra"]["golZeroToHero"].SetValue(12);
		RunUntil(() => me["exp"] == "340" && me.Extra.ContainsKey("golZeroToHero") && !PD["exp"].Dirty);
		Assert.Equal("12", me.Extra["golZeroToHero"]);
		Assert.False(PD["extra"]["golZeroToHero"].Dirty);

		user.m_bDontDoUpdates = true;
		PD["level"].SetValue(5);
		Frames(200);
		Assert.NotEqual("5", me["level"]);
		user.AddCurrency(25, 0);                                       // currency goes up even so, with the rest
		RunUntil(() => me["zollars"] == PD["zollars"].AsString() && me["level"] == "5");
	}

	[Fact]
	public void ASavedPlayerWithNoLoginRecoversItsLinksOrIsDropped()
	{
		PlayerUser user = Online.Login("facebook", "7100008", "Lost Lou");
		long pid = user.PID;
		PD["facebookid"].SetValue("");
		Frames(1);
		Restart();
		Boot();
		RunUntil(() => PD["facebookid"].AsString() == "7100008");     // infected.player.getPlayer

		PD["facebookid"].SetValue("");
		Frames(1);
		lock (State) State.Players.Remove(pid);
		Restart();
		Boot();
		RunUntil(() => EtceteraAndroid.OpenAlert != null && EtceteraAndroid.OpenAlert.Title == "Login changed");
		Assert.Equal(-1, PlayerUser.Instance.PID);
	}

	[Fact]
	public void VersionCheckOnResumeForcesTheUpgrade()
	{
		PlayerUser user = Online.Login("facebook", "7100009", "Old Ollie");
		JsonNode version = State.Data["version"];
		try
		{
			lock (State) State.Data["version"] = "2";
			EngineHost.PauseApp(false);                                // checked at login: not again within 12 hours
			Frames(30);
			Assert.Null(EtceteraAndroid.OpenAlert);
			typeof(PlayerUser).GetField("m_timeSinceVersionChecked", BindingFlags.NonPublic | BindingFlags.Instance)
				.SetValue(user, System.DateTime.Now.AddHours(-13));
			EngineHost.PauseApp(false);
			RunUntil(() => EtceteraAndroid.OpenAlert != null);
			Assert.Equal("Your version of Infected is out of date!", EtceteraAndroid.OpenAlert.Title);
			EtceteraAndroid.PressAlertButton("OK");
			Assert.True(Logged("OpenURL: http://svc.evvolor-host.example/redirect?platform=1"));
		}
		finally
		{
			lock (State) State.Data["version"] = version?.DeepClone();
		}
	}

	// ---- J05 currency ----

	[Fact]
	public void CurrencyChangesReachTheDelegatesOnceOnTheNextFrame()
	{
		PlayerUser user = PlayerUser.Instance;
		List<string> heard = new List<string>();
		PlayerUser.CurrencyChangedDelegate listener = (z, s) => heard.Add(z + "/" + s);
		user.AddCurrencyChangedDelegate(listener);
		user.SetCurrency(100, 5);
		user.AddCurrency(50, -2);
		Assert.Empty(heard);
		Frames(2);
		Assert.Equal(new[] { "150/3" }, heard);
		user.RemoveCurrencyChangedDelegate(listener);
		user.AddCurrency(1, 0);
		Frames(1);
		Assert.Single(heard);
		Assert.Equal(151, PD["zollars"].AsInt());
	}

	// ---- J06 the signed call ----

	static EvvolorTransaction Call(string method, Dictionary<string, string> args, System.Action<EvvolorTransaction> setUp, out EvvolorTransaction[] answer)
	{
		EvvolorTransaction trans = PlayerUser.Instance.CreateNewEvvolorTransaction();
		EvvolorTransaction[] result = answer = new EvvolorTransaction[2];
		trans.Method = method;
		trans.SetParameters(args);
		trans.CallbackSuccess = t => result[0] = t;
		trans.CallbackFailure = t => result[1] = t;
		if (setUp != null) setUp(trans);
		trans.Call();
		RunUntil(() => (object)result[0] != null || (object)result[1] != null);  // a finished call is destroyed: it reads as null
		return trans;
	}

	[Fact]
	public void SignedCallGetsItsReplyParsedThenReportsTheRoundTrip()
	{
		Backend.Player sid;
		lock (State) { sid = State.NewPlayer(0, "Signed Sid"); sid["level"] = "7"; }
		int trips = State.Trips.Count;
		EvvolorTransaction[] answer;
		EvvolorTransaction trans = Call("infected.player.getPlayer", new Dictionary<string, string> { ["playerId"] = sid.Id.ToString() }, null, out answer);
		Assert.NotNull(answer[0]);
		Assert.Equal(200, trans.ResponseStatusCode);
		Assert.Equal("Signed Sid", trans.ResponseData["player"]["name"].AsString());
		Assert.Equal(7, trans.ResponseData["player"]["level"].AsInt());
		Assert.False(trans.ResponseData["player"]["level"].Dirty);
		RunUntil(() => State.Trips.Count > trips && trans == null);    // infected.track.trip, then the call goes
	}

	[Fact]
	public void ARefusedCallFailsAtOnceAndABadReplyIsRetriedTwice()
	{
		EvvolorTransaction[] answer;
		EvvolorTransaction trans = Call("infected.no.such", new Dictionary<string, string>(), null, out answer);
		Assert.NotNull(answer[1]);
		Assert.Equal(2, trans.ResponseCallCode);
		Assert.Equal(EvvolorTransaction.maxRetries, trans.Retries);

		trans = Call("infected.store.getOffers", new Dictionary<string, string>(), t => t.Signed = false, out answer);
		Assert.NotNull(answer[1]);                                     // the server's 403, three times
		Assert.Equal(403, trans.ResponseStatusCode);
		Assert.Equal(0, trans.Retries);
		Assert.True(Logged("Evvolor:Failure 2 retries remaining") && Logged("Evvolor:Failure 1 retries remaining"));
	}

	// ---- J07 the config ----

	[Fact]
	public void ConfigTablesSetTheCataloguesUnitsZombiesGoalsMissionsAndLevelsAndOffersFollow()
	{
		HumanBase gunner = StoreScene.Unit<HumanBase>("Gunner");
		HumanFirearm gun = gunner.gameObject.AddComponent<HumanFirearm>();
		HumanBlockade car = StoreScene.Unit<HumanBlockade>("Car");
		MPAttackDef rage = StoreScene.Unit<MPAttackDef_Rage>("Rage");
		InfectedZombie walker = StoreScene.Unit<InfectedZombie>("Walker");
		NavFollower walk = walker.gameObject.AddComponent<NavFollower>();
		Power_Base artillery = StoreScene.Unit<Power_Artillery>("Artillery");
		InfectedObjectCatalogue catalogue = StoreScene.Catalogue(new[] { StoreScene.Unit(gunner, 0, 0, 0), StoreScene.Unit(car, 0, 0, 0) },
			StoreScene.Info(new InfectedObjectCatalogue.MPAttackInfo(rage), 0, 0, 0));
		catalogue.m_infectedUnits = new[] { walker.gameObject };
		catalogue.m_InstaBuys = new[] { artillery };
		StoreScene.Config(
			"FightingUnits", "Unit\tUnlocked\tInventory Position\tZollars\tZiomonds\tUnlockNBuy\tCost\tHealth\tTurn Speed\tCost Up 1\tUpgrade Time 1\tCost Up 2\tUpgrade Time 2\tDamage Dealt\r\n"
				+ "#unit\r\nGunner\tLevel:3\t2\t400\t20\t0\t150\t100\t90\t60\t5\t80\t8\t12.5\r\n",
			"Vehicles", "Unit\tUnlocked\tInventory Position\tZollars\tCost\tHealth\tRepair Cost\r\nCar\tMission:Bronx2\t1\t250\t40\t500\t15\r\n",
			"CampaignZombies", "Zombie\tCash Value\tHealth\tDamage Amount\tSpeed\r\nWalker\t3\t40\t2.5\t1.25\r\n",
			"MPAttacks", "Attack\tUnlocked\tCost\tZiomonds\r\nRage\tGoal:FirstBlood\t30\t5\r\n",
			"Instabuys", "Power\tZiomonds\tZollars\r\nArtillery\t4\t200\r\nVIRAL_makestronger\t7\t0\r\nVIRAL_other\t6\t0\r\n",
			"Goals", "Goal\tLabel\tDesc\r\nFirstBlood\tFirst Blood\tKill one\r\n",
			"Missions", "Mission\texp\tzombie multiplier\tNew Zombies\tEndless Zombies\r\nBronx1\t150\t1.5\t\"Walker, Runner\"\tGiant\r\n",
			"PlayerLevels", "Level\t2\t3\r\nExp\t100\t250\r\n");
		GameConfig config = GameConfig.Instance;

		InfectedObjectCatalogue.UnitInfo info = catalogue.GetUnitInfo(gunner);
		Assert.Equal(new object[] { 150, 100f, 90f, 60, 12.5f }, new object[] { gunner.m_cost, gunner.m_Health, gunner.m_TurnSpeed, gunner.m_upgradeCostsTime[0].cost, gun.m_damageDealt });
		Assert.Equal(new object[] { 3, 400, 20, 22 }, new object[] { info.unlockedAtLevel, info.costZollars, info.costSpecials, info.costSpecialsForceUnlock });
		Assert.Same(car, catalogue.m_units[0].unit);                   // sorted by inventory position
		Assert.Equal("Bronx2", catalogue.m_units[0].unlockedByMission);
		Assert.Equal(new object[] { 40, 500f, 15, 9 }, new object[] { car.m_cost, car.m_Health, car.m_repairCost, catalogue.m_units[0].costSpecialsForceUnlock });
		Assert.Equal(new object[] { 3, 40f, 2.5f, 1.25f }, new object[] { walker.m_CashValue, walker.m_Health, walker.m_DamagePerSecond, walk.m_speed });
		Assert.Equal(new object[] { 30, "FirstBlood" }, new object[] { rage.m_cost, catalogue.m_mpAttacks[0].unlockedByGoal });
		Assert.Equal(new object[] { 4, 200, 6 }, new object[] { artillery.m_specialCost, artillery.m_zcost, config.m_viralCosts["VIRAL_other"] });
		Assert.Equal("First Blood", (string)GoalsManager.FirstBlood.m_label);
		Assert.Equal(150, config.GetExpForMission("Bronx1"));
		Assert.Equal(1.5f, config.GetZMultiplierForMission("Bronx1"));
		Assert.Equal(new[] { "Walker", "Runner" }, config.GetNewZombieTypesForMission("Bronx1", false));
		Assert.Equal(250, PlayerUser_Level.GetExpForLevel(3));

		JsonArray offers = (JsonArray)State.Data["offers"];            // the offers of the server override the tables
		JsonNode rate = null, discount = null, viral = null;
		foreach (JsonNode offer in offers)
		{
			string id = offer["id"].ToString();
			if (id == "ZollarsToZiomonds") rate = offer;
			else if (id == "NewUnitDiscount") discount = offer;
			else if (id == "VIRAL_makestronger") viral = offer;
		}
		RunUntil(() => config.m_viralCosts["VIRAL_makestronger"] != 7);
		Assert.Equal((int)viral["specials"], config.m_viralCosts["VIRAL_makestronger"]);
		Assert.Equal((float)(int)rate["specials"] / (int)rate["zollars"], config.m_ZollarsToZiomonds);
		Assert.Equal((int)discount["zollars"] / 100f, config.m_NewUnitZollarsDiscount);
	}
}
