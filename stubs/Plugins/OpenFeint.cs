// Stands in for the OpenFeint SDK's Java side, reached through the engine's Java bridge: no one is logged in, so scores and achievements go nowhere.
using UnityEngine;

[AndroidJavaStandIn("com.jalvanex.openfeint.OpenFeintFacade")]
internal class OpenFeintJavaFacade
{
	bool m_initialized;

	public void init(string name, string key, string secret, string id, int orientation)
	{
		m_initialized = true;
		UnityEngine.Debug.Log("OpenFeint: init " + name + ", no user logged in");
	}

	public bool isUserLoggedIn()
	{
		return false;
	}

	public void launchDashboard()
	{
		UnityEngine.Debug.Log("OpenFeint: dashboard " + (m_initialized ? "asks for a login that is not available" : "before init"));
	}

	public void launchAchievements()
	{
		UnityEngine.Debug.Log("OpenFeint: achievements need a login");
	}

	public void launchLeaderboards()
	{
		UnityEngine.Debug.Log("OpenFeint: leaderboards need a login");
	}

	public void submitHighScore(int score, string displayText, string leaderboardId, bool silently)
	{
		UnityEngine.Debug.Log("OpenFeint: not logged in, score " + score + " for " + leaderboardId + " not sent");
	}

	public void submitScore(string leaderboardId, int score)
	{
		UnityEngine.Debug.Log("OpenFeint: not logged in, score " + score + " for " + leaderboardId + " not sent");
	}

	public void submitAchievement(int achievementId)
	{
		UnityEngine.Debug.Log("OpenFeint: not logged in, achievement " + achievementId + " not sent");
	}
}
