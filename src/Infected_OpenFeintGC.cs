/*
 * Pushes saved multiplayer wins, total zombies killed and best survival wave to their leaderboard
 * ids. It runs only when the network is reachable and the OpenFeint wrapper has been started.
 */
using UnityEngine;

public class Infected_OpenFeintGC
{
	public const int Leaderboard_numInfected 		= 958536;
	public const int Leaderboard_totalZombiesKilled = 958546;
	public const int Leaderboard_mpWon				= 958556;
	public const int Leaderboard_survivalWaves		= 1065117;
	
	public Infected_OpenFeintGC()
	{
	}
	
	public static void RereportLeaderboards()
	{
		Debug.Log("*** Rereporting leaderboards");
		
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return;
		}
		
		// The refresh flag is reset only after the reachability check passes, so an offline
		// attempt leaves it unchanged.
		PlayerUser.Instance.PlayerData["extra"]["GCLRefresh"].SetValue(0);
		
		int mpwins = PlayerUser.Instance.PlayerData["extra"]["mpwins"].AsInt();
		// Values of zero or less are skipped. Each submission uses the value as its display text
		// and is sent silently.
		if (mpwins > 0)
		{
			if (AutoCreatedSingleton<JALVANEXOpenFeint>.Instance.IsStarted())
			{
				AutoCreatedSingleton<JALVANEXOpenFeint>.Instance.SubmitHighScore(mpwins, mpwins.ToString(), Leaderboard_mpWon.ToString(), true);
			}
		}
		
		int meatGrinder = GoalsManager.MeatGrinder.GetValue();
		if (meatGrinder > 0)
		{
			if (AutoCreatedSingleton<JALVANEXOpenFeint>.Instance.IsStarted())
			{
				AutoCreatedSingleton<JALVANEXOpenFeint>.Instance.SubmitHighScore( meatGrinder, meatGrinder.ToString(), Leaderboard_totalZombiesKilled.ToString(), true );
			}
		}
		
		int maxWaves = PlayerUser.Instance.PlayerData["extra"]["maxwave"].AsInt();
		if (maxWaves > 0)
		{
			if (AutoCreatedSingleton<JALVANEXOpenFeint>.Instance.IsStarted())
			{
				AutoCreatedSingleton<JALVANEXOpenFeint>.Instance.SubmitHighScore(maxWaves, maxWaves.ToString(), Leaderboard_survivalWaves.ToString(), true);
			}
		}
	}
}
