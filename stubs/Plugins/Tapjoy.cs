// Stands in for the Tapjoy plug-in (offer wall and tap points): there are no offers, so the balance stays at zero; answers come through its events next frame.
using System;

public static class TapjoyAndroid
{
	// no offer can be completed, so no point is ever earned
	const int BALANCE = 0;

	public static void init(string applicationId, string secretKey, bool shouldInitVideo)
	{
		UnityEngine.Debug.Log("Tapjoy: init " + applicationId + (shouldInitVideo ? " with videos" : string.Empty));
	}

	public static void setVideoCacheCount(int count)
	{
		UnityEngine.Debug.Log("Tapjoy: video cache count " + count);
	}

	public static void getTapPoints()
	{
		TapjoyAndroidManager.Send(m => m.getUpdatePoints(BALANCE.ToString()));
	}

	public static void showOffers()
	{
		UnityEngine.Debug.Log("Tapjoy: offer wall opened, no offers to show");
	}

	public static void spendTapPoints(int points)
	{
		if (points > BALANCE)
			TapjoyAndroidManager.Send(m => m.getSpendPointsResponseFailed("Balance too low to spend " + points));
		else
			TapjoyAndroidManager.Send(m => m.getSpendPointsResponse((BALANCE - points).ToString()));
	}
}

// The plug-in's event half: Tapjoy's answers arrive on this object, a frame after the question.
public class TapjoyAndroidManager : PluginManager<TapjoyAndroidManager>
{
	public static event Action<int> getUpdatePointsEvent;
	public static event Action<string> getUpdatePointsFailedEvent;
	public static event Action<string> getSpendPointsResponseEvent;
	public static event Action<string> getSpendPointsResponseFailedEvent;

	protected override void ClearEvents()
	{
		getUpdatePointsEvent = null;
		getUpdatePointsFailedEvent = null;
		getSpendPointsResponseEvent = null;
		getSpendPointsResponseFailedEvent = null;
	}

	public void getUpdatePoints(string totalPoints)
	{
		UnityEngine.Debug.Log("Tapjoy: points " + totalPoints);
		if (getUpdatePointsEvent != null)
			getUpdatePointsEvent(int.Parse(totalPoints));
	}

	public void getSpendPointsResponse(string totalPoints)
	{
		if (getSpendPointsResponseEvent != null)
			getSpendPointsResponseEvent(totalPoints);
	}

	public void getSpendPointsResponseFailed(string error)
	{
		UnityEngine.Debug.Log("Tapjoy: spend failed: " + error);
		if (getSpendPointsResponseFailedEvent != null)
			getSpendPointsResponseFailedEvent(error);
	}
}
