// Stands in for the GameCenter plug-in's event class: there is no Game Center on this device, so no player is ever authenticated and no report is sent.
using System;

public class GameCenterManager
{
	public static event Action playerAuthenticated;
	public static event Action<string> playerFailedToAuthenticate;
	public static event Action playerLoggedOut;
	public static event Action<string> reportScoreFailed;
	public static event Action<string> reportScoreFinished;
	public static event Action<string> reportAchievementFailed;
}
