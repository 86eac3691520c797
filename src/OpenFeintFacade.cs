using UnityEngine;

// The OpenFeint SDK's Java side, reached through the engine's Java bridge. A login is told back
// through NativeCallback.
public class OpenFeintFacade
{
	private const string JAVA_CLASS = "com.jalvanex.openfeint.OpenFeintFacade";

	private AndroidJavaObject m_java;

	public OpenFeintFacade()
	{
		m_java = new AndroidJavaObject(JAVA_CLASS);
	}

	public void Init(string name, string key, string secret, string id, int orientation)
	{
		m_java.Call("init", name, key, secret, id, orientation);
	}

	public bool isUserLoggedIn()
	{
		return m_java.Call<bool>("isUserLoggedIn");
	}

	public void LaunchDashboard()
	{
		m_java.Call("launchDashboard");
	}

	public void LaunchAchievements()
	{
		m_java.Call("launchAchievements");
	}

	public void LaunchLeaderboards()
	{
		m_java.Call("launchLeaderboards");
	}

	public void SubmitHighScore(int score, string displayText, string leaderboardId, bool silently)
	{
		m_java.Call("submitHighScore", score, displayText, leaderboardId, silently);
	}

	public void SubmitScore(string leaderboardId, int score)
	{
		m_java.Call("submitScore", leaderboardId, score);
	}

	public void SubmitAchievement(int achievementId)
	{
		m_java.Call("submitAchievement", achievementId);
	}
}
