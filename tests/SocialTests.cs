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
}
