// Goals, civilians, Facebook and friends, invites, clans and leaderboards, through the game's own classes and the backend stand-in.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SocialTests : GameTest
{
	public SocialTests()
	{
		// statics that outlive a scene
		GlobalSettings.Instance.ClearValue(GoalsManager.GLOBAL_SETTING_NEW_UNLOCK_KEY);
		GoalsManager.Instance.LoadData();
		OnlineFriends.ReceiveFBFriends(new ArrayList());
		OnlineFriends.ms_friends = null;
		EtceteraAndroid.Alerts.Clear();
		EtceteraAndroid.Mails.Clear();
		// profile pictures are asked of this machine too (and not found)
		EngineHost.HostMap["graph.facebook.com"] = "127.0.0.1:" + TestBackend.Server.Port;
	}

	[Fact]
	public void GoalCountsUpUnlocksAtItsThresholdSavedReportedAndListed()
	{
		PlayerUser.Instance.OFLogin();
		EvvolorNode extra = PlayerUser.Instance.PlayerData["extra"];
		for (int i = 0; i < 4; i++) GoalsManager.Socialite.Add(1);
		Assert.False(GoalsManager.Socialite.IsUnlocked);
		Assert.Equal(0, extra["golSocialite"].AsInt());       // counted, saved only by SaveData

		GoalsManager.Socialite.Add(1);
		Assert.True(GoalsManager.Socialite.IsUnlocked);
		Assert.Equal(5, extra["golSocialite"].AsInt());
		Assert.True(Logged("achievement 1324262 not sent"));
		GoalsManager.ClearQueens.Add(1);                        // an "_" goal is reported but not listed
		Assert.True(Logged("achievement 1324082 not sent"));
		GoalsManager.FirstBlood.Add(1);
		Assert.Equal("Socialite,FirstBlood", GlobalSettings.Instance.GetValue(GoalsManager.GLOBAL_SETTING_NEW_UNLOCK_KEY));

		Log.Clear();
		GoalsManager.Socialite.Add(1);                          // past the threshold: no second report
		Assert.False(Logged("achievement"));
		GoalsManager.Instance.SaveData();
		Assert.Equal(6, extra["golSocialite"].AsInt());
	}

	[Fact]
	public void LoginBringsBackSavedGoalsAndUnlockedOnesAreReportedAgain()
	{
		Backend.Player me = TestBackend.Server.State.NewPlayer(0, "Gus");
		me.Extra["golFirstBlood"] = "1";
		me.Extra["golInfection"] = "4";
		GoalsManager.Infection.Add(3);                          // not saved: the login's counters replace it
		PlayerUser.Instance.OFLogin();
		EvvolorNode extra = PlayerUser.Instance.PlayerData["extra"];
		extra["GCARefresh"].SetValue(1);
		GoalsManager.Instance.ReReportOFGC();                   // none unlocked: the refresh flag clears
		Assert.Equal(0, extra["GCARefresh"].AsInt());

		Online.Login("id", me.Id.ToString(), "Gus");
		Assert.True(GoalsManager.FirstBlood.IsUnlocked);
		Assert.Equal(4, GoalsManager.Infection.GetValue());
		extra = PlayerUser.Instance.PlayerData["extra"];
		extra["GCARefresh"].SetValue(1);
		Log.Clear();
		GoalsManager.Instance.ReReportOFGC();
		Assert.True(Logged("achievement 1324252 not sent"));
		Assert.Equal(1, extra["GCARefresh"].AsInt());
	}

	[Fact]
	public void ScoresGoToOpenFeintAndTheLeaderboardProbeReadsTheBackend()
	{
		Backend.Player best = TestBackend.Server.State.NewPlayer(0, "Prober");
		best.Extra["test"] = "42";
		EvvolorNode extra = PlayerUser.Instance.PlayerData["extra"];
		extra["mpwins"].SetValue(3);
		extra["maxwave"].SetValue(7);
		extra["GCLRefresh"].SetValue(1);
		Infected_OpenFeintGC.RereportLeaderboards();
		Assert.False(Logged("OpenFeint: not logged in, score"));   // OpenFeint not started: nothing sent

		PlayerUser.Instance.OFLogin();
		Infected_OpenFeintGC.RereportLeaderboards();
		Assert.True(Logged("score 3 for " + Infected_OpenFeintGC.Leaderboard_mpWon));
		Assert.True(Logged("score 7 for " + Infected_OpenFeintGC.Leaderboard_survivalWaves));
		Assert.False(Logged("for " + Infected_OpenFeintGC.Leaderboard_totalZombiesKilled));
		Assert.Equal(0, extra["GCLRefresh"].AsInt());

		Ui.Add<EvvolorSandbox>("Sandbox");
		RunUntil(() => Logged("Score: "));
		Assert.True(Logged("Score: " + best.Id + " Prober 42"));
	}

	static ArrayList FacebookFriends(params string[] idsAndNames)
	{
		ArrayList list = new ArrayList();
		for (int i = 0; i < idsAndNames.Length; i += 2)
			list.Add(new Dictionary<string, string> { { "id", idsAndNames[i] }, { "name", idsAndNames[i + 1] } });
		return list;
	}

	[Fact]
	public void EmailInviteReachesInviteFriendsWithTheMailedCodeAndFacebookInviteIsRefused()
	{
		Online.Login("facebook", "7001", "Inez");
		InvitationsManager invites = new GameObject("Invites").AddComponent<InvitationsManager>();
		invites.m_InviteHTMLBody = new LocalizedString("Join me: {0}");
		invites.m_facebookInviteList = Ui.Add<UIScrollList>("FBList");
		UIButton email = Ui.Button("Email", invites, "OnEmail");
		UIButton facebook = Ui.Button("Facebook", invites, "OnFacebook");

		Ui.Tap(email);
		string body = EtceteraAndroid.Mails.Single().Body;
		string code = body.Substring(body.IndexOf("code=") + 5);
		EtceteraAndroid.FinishMail("Sent");
		RunUntil(() => Logged("Response: infected.player.inviteFriends"));
		Assert.Equal(code, TestBackend.Server.State.Invites.Single(i => i.Inviter == PlayerUser.Instance.PID).Code);
		Assert.Equal(1, GoalsManager.Socialite.GetValue());

		// the friend follows the mailed link: the inviter is rewarded at the next login
		WWW redeem = new WWW(body.Substring(body.IndexOf("http")));
		RunUntil(() => redeem.isDone);
		Assert.Equal("Invitation accepted.", redeem.text);
		Ui.Tap(email);
		EtceteraAndroid.FinishMail("Sent");                  // the same mail result again: told it was sent before
		Assert.Equal("You have already invited this set of friends.", EtceteraAndroid.OpenAlert.Message);

		OnlineFriends.ReceiveFBFriends(FacebookFriends("7002", "Finn"));
		invites.m_facebookInviteList.AddItem(Ui.Add<UIListItem>("Finn"));
		invites.m_facebookInviteList.GetItem(0).Data = OnlineFriends.GetFriend(0);
		invites.m_facebookInviteList.SetSelectedItem(0);
		Ui.Tap(facebook);
		Frames(3);
		Ui.Tap(facebook);                                  // refused by the sign-in stand-in: the next press asks again
		Frames(3);
		Assert.Equal(2, Log.Count(l => l.Contains("Facebook: dialog feed")));
		Assert.Equal(1, TestBackend.Server.State.Invites.Count(i => i.Inviter == PlayerUser.Instance.PID));
	}

	[Fact]
	public void ClanCreatedWithAFriendIsListedWithItsMembers()
	{
		Backend.Player me = TestBackend.Server.State.NewPlayer(0, "Cleo");
		TestBackend.Server.State.NewPlayer(0, "Dov")["facebookid"] = "5501";
		me.Friends.Add("5501");
		Online.Login("id", me.Id.ToString(), "Cleo");

		UIPanelManager panels = Ui.Panels("ClanPanels", 1, "ClanPanel");
		UIClanManager clans = Ui.Add<UIClanManager>("Clans", Ui.Panel(panels, "ClanPanel"));
		clans.m_ClanLabelString = "Clans: {0}";
		clans.m_ClanLabelSprite = Ui.Label("label", clans);
		clans.m_totInfText = Ui.Label("infected", clans);
		clans.m_expText = Ui.Label("exp", clans);
		clans.m_ClanButtonPrefab = Ui.ItemPrefab<UIListItem>();
		clans.m_ClanMemberPrefab = Ui.ItemPrefab<UIListItemContainer>(false, true);
		clans.m_ClanList = Ui.Add<UIScrollList>("ClanList", clans);
		clans.m_MemberList = Ui.Add<UIScrollList>("MemberList", clans);
		clans.m_clanNameTextField = Ui.Add<UITextField>("Name", clans);
		clans.m_createInviteList = Ui.Add<UIScrollList>("Invite", clans);
		clans.m_createInviteList.CreateItem(Ui.ItemPrefab<UIListItemContainer>(true), "Dov");
		UIButton create = Ui.Button("Create", clans, "OnCreateClan", clans);
		panels.BringIn("ClanPanel");
		RunUntil(() => clans.m_ClanLabelSprite.Text == "Clans: 0");

		clans.m_clanNameTextField.Text = "Zeds";
		Ui.Tap(clans.m_createInviteList.transform.GetChild(0).GetComponentInChildren<UIStateToggleBtn>());
		Ui.Tap(create);
		RunUntil(() => clans.m_ClanLabelSprite.Text == "Clans: 1");
		Assert.Equal("Zeds", clans.m_ClanList.GetItem(0).Text);
		Assert.Equal(new[] { "Cleo", "Dov" }, Enumerable.Range(0, clans.m_MemberList.Count).Select(i => clans.m_MemberList.GetItem(i).Text));
		Assert.Equal("0", clans.m_totInfText.Text);

		Ui.Tap(create);                                 // the name is taken: refused, the list stays
		RunUntil(() => Logged("couldn't create Zeds"));
		Assert.Single(TestBackend.Server.State.Clans.Where(c => c.Name == "Zeds"));
		Assert.Equal(1, clans.m_ClanList.Count);
	}

	[Fact]
	public void FacebookLoginIsRefusedAndFriendsSyncWithTheBackend()
	{
		// the brag button after a match asks for a Facebook login first: the sign-in stand-in refuses it
		JALVANEXFacebook.Instance.Init("app");
		MPResults results = Ui.Add<MPResults>("MPResults");
		Ui.Tap(Ui.Button("Brag", results, "OnFacebook"));
		RunUntil(() => Logged("Facebook login failed"));
		Assert.False(Logged("graph POST me/feed"));

		// the friends the plug-in reports are compared with those kept for this player at the login
		Backend.BackendState state = TestBackend.Server.State;
		Backend.Player me = state.NewPlayer(0, "Ola");
		me["facebookid"] = "3001";
		me.Friends.UnionWith(new[] { "4001", "4009" });
		Backend.Player pia = state.NewPlayer(0, "Pia");
		pia["facebookid"] = "4001";
		PlayerPrefs.SetString("friends_" + me.Id, "4001|4009|");
		OnlineFriends.ReceiveFBFriends(FacebookFriends("4002", "Quin", "4001", "Pia"));
		Online.Login("facebook", "3001", "Ola");
		RunUntil(() => OnlineFriends.NumInfectedFriends > 0);
		Assert.Equal(new[] { "4001", "4002" }, me.Friends.OrderBy(f => f));
		Assert.Equal("4001|4002|", PlayerPrefs.GetString("friends_" + me.Id));
		Assert.Equal(pia.Id, OnlineFriends.GetFriend(0).m_PID);
		Assert.Equal(0, OnlineFriends.GetFriend(1).m_PID);
	}

	[Fact]
	public void ManyNewFriendsGoToTheBackendAThousandACall()
	{
		OnlineFriends.ReceiveFBFriends(FacebookFriends(Enumerable.Range(0, 2500).SelectMany(i => new[] { (20000 + i).ToString(), "N" + i }).ToArray()));
		Online.Login("facebook", "19999", "Many");
		RunUntil(() => Logged("Got friends data"));
		Assert.Equal(3, Log.Count(l => l.Contains("method=infected.player.addFriends")));
		Assert.Equal(2500, Online.Me.Friends.Count);
	}

	[Fact]
	public void FriendsListPagesThroughFriendsAndFiltersThosePlaying()
	{
		OnlineFriends.ReceiveFBFriends(FacebookFriends(Enumerable.Range(0, 120).SelectMany(i => new[] { (6000 + i).ToString(), "F" + i.ToString("000") }).ToArray()));
		OnlineFriends.GetFriend(3).m_PID = 33;
		UIPanel panel = Ui.Add<UIPanel>("FriendsPanel");
		UIFriendsList list = Ui.Add<UIFriendsList>("Friends", panel);
		list.m_friendsItemPrefab = Ui.ItemPrefab<UIListItem>();
		list.m_uiList = Ui.Add<UIScrollList>("List", list);
		list.m_forwardButton = Ui.Add<UIButton>("Forward", list);
		list.m_backwardButton = Ui.Add<UIButton>("Back", list);
		list.gameObject.SendMessage("OnPanelEnable");      // as the panel does when it comes in

		System.Func<int, string> name = i => list.m_uiList.GetItem(i).transform.GetComponentInChildren<SpriteText>().Text;
		System.Func<string> shown = () => list.m_uiList.Count + " " + name(0) + " " + list.m_forwardButton.controlIsEnabled + " " + list.m_backwardButton.controlIsEnabled;
		Assert.Equal("50 F000 True False", shown());
		Ui.Tap(list.m_forwardButton);
		Assert.Equal("50 F050 True True", shown());
		Ui.Tap(list.m_forwardButton);
		Assert.Equal("20 F100 False True", shown());
		Ui.Tap(list.m_forwardButton);                      // disabled on the last page
		Ui.Tap(list.m_backwardButton);
		Ui.Tap(list.m_backwardButton);
		Assert.Equal("50 F000 True False", shown());
		list.gameObject.SendMessage("OnPanelEnable");      // shown again: a tap still moves one page
		Ui.Tap(list.m_forwardButton);
		Assert.Equal("50 F050 True True", shown());

		list.m_type = UIFriendsList.eListType.PlayingInfected;
		list.gameObject.SendMessage("OnPanelEnable");
		Assert.Equal(1, list.m_uiList.Count);
		Assert.Equal("F003", name(0));
	}

	[Fact]
	public void VipsTakeSavedFriendsThenNewFriendsThenFakesLevelUpOnAWinAndLeaveOnDeath()
	{
		OnlineFriends.ReceiveFBFriends(FacebookFriends("8001", "Rae", "8002", "Sam"));
		OnlineFriends.m_infectedFriends.Add(OnlineFriends.GetFriendByFbId(8002));
		EvvolorNode extra = PlayerUser.Instance.PlayerData["extra"];
		extra["civilianPoolSize4"].SetValue(1);
		extra["civilianPool_0_bRealFriend"].SetValue(1);
		extra["civilianPool_0_fbOrFakeId"].SetValue(8001);
		extra["civilianPool_0_level"].SetValue(1);

		// the level: its LevelSetup (clock not running), the civilians manager and three VIPs
		Ui.Instance(() => { LevelSetup l = Ui.Add<LevelSetup>("LevelSetup"); l.m_bDoNotLoadPlayerSystem = true; l.enabled = false; return l; });
		CiviliansManager civilians = Ui.Instance(() =>
		{
			CiviliansManager civ = Ui.Add<CiviliansManager>("CiviliansManager");
			civ.m_levelStats = new[] { 10f, 20f, 30f }.Select(h => new CivilianIdentity.LevelStats { m_health = h }).ToArray();
			civ.m_fakeFriends = new[] { new CiviliansManager.FakeFriends(), new CiviliansManager.FakeFriends() };
			civ.m_defaultFriendIcons = Ui.Add<PackedSprite>("faces");
			civ.m_friendFacePrefab = Ui.Add<SimpleSprite>("face");
			return civ;
		});
		HumanVIP[] vips = Enumerable.Range(0, 3).Select(i => Ui.Instance(() =>
		{
			HumanVIP vip = Ui.Add<HumanVIP>("VIP");
			vip.m_moveWidgetPrefab = new GameObject("widget");
			return vip;
		})).ToArray();
		Frames(1);
		Assert.Equal(new[] { "True 8001 1", "True 8002 0", "False 0 0", }, vips.Select(v => Civ(v.m_civilianID.m_saveData).Replace("False 1 ", "False 0 ")));
		Assert.Equal(20f, vips[0].m_Health);

		civilians.UpdateAndSave(true);                   // as the results do after a win
		Assert.Equal(3, extra["civilianPoolSize4"].AsInt());
		Assert.Equal(new[] { 2, 1, 1 }, Enumerable.Range(0, 3).Select(i => extra["civilianPool_" + i + "_level"].AsInt()));

		vips[1].Die(null);
		Assert.Equal(2, extra["civilianPoolSize4"].AsInt());
		Assert.Equal(0, extra["civilianPool_1_bRealFriend"].AsInt());
	}

	static string Civ(CivilianIdentity.SaveData data)
	{
		return data.m_bRealFriend + " " + data.m_fbOrFakeId + " " + data.m_level;
	}
}
