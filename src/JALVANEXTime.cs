using UnityEngine;

// Real time since the app started, unaffected by the time scale.
public static class JALVANEXTime
{
	public static float realtimeSinceStartup
	{
		get { return Time.realtimeSinceStartup; }
	}
}
