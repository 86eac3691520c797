// Stands in for the AdColony video-ads plug-in: no video is ever ready and nothing is awarded.
using System;
using System.Text;

public static class AdColonyControllerScript
{
	public static bool isReady(string zoneId)
	{
		return false;
	}

	// with no video to play, the zone's video ends at once, unplayed
	public static void showVideo(Action<string, bool> onVideoEnded, string zoneId)
	{
		UnityEngine.Debug.Log("AdColony: no video to show in zone " + zoneId);
		if (onVideoEnded != null)
			onVideoEnded(zoneId, false);
	}

	public static int getAwardAmount(string zoneId)
	{
		return 0;
	}

	public static void getAwardCurrency(string zoneId, StringBuilder currencyName, int capacity)
	{
		currencyName.Length = 0;
	}
}
