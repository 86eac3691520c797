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

	static void Tap(AutoSpriteControlBase control)
	{
		control.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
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

		GameObject probe = new GameObject("Sandbox");
		probe.AddComponent<EvvolorSandbox>();
		RunUntil(() => Logged("Score: "));
		Assert.True(Logged("Score: " + best.Id + " Prober 42"));
	}

	static UIButton Button(string name, MonoBehaviour script, string method)
	{
		UIButton button = new GameObject(name).AddComponent<UIButton>();
		button.scriptWithMethodToInvoke = script;
		button.methodToInvoke = method;
		return button;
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
		invites.m_facebookInviteList = new GameObject("FBList").AddComponent<UIScrollList>();
		UIButton email = Button("Email", invites, "OnEmail");
		UIButton facebook = Button("Facebook", invites, "OnFacebook");

		Tap(email);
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
		invites.m_facebookInviteList.AddItem(new GameObject("Finn").AddComponent<UIListItem>());
		invites.m_facebookInviteList.GetItem(0).Data = OnlineFriends.GetFriend(0);
		invites.m_facebookInviteList.SetSelectedItem(0);
		Tap(facebook);
		Frames(3);
		Tap(facebook);                                  // refused by the sign-in stand-in: the next press asks again
		Frames(3);
		Assert.Equal(2, Log.Count(l => l.Contains("Facebook: dialog feed")));
		Assert.Equal(1, TestBackend.Server.State.Invites.Count(i => i.Inviter == PlayerUser.Instance.PID));
	}
}
