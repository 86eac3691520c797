/*
 * Supplies a lazily created settings dictionary and the app version string. The version is read
 * through Android JNI from the package's versionName and cached after the first lookup.
 */
using UnityEngine;

public class GlobalSettings : DataDictionary
{
	private static GlobalSettings ms_instance;
	private static string ms_verString = string.Empty;
	
	public GlobalSettings()
	{
	}
	
	public static GlobalSettings Instance
	{
		get
		{
			if(ms_instance == null)
			{
				ms_instance = new GlobalSettings();
				// SetDefaultValues runs once, right after construction, on first access.
				ms_instance.SetDefaultValues();
			}
			return ms_instance;
		}
	}
	
	public static string GetApplicationVersion()
	{
		if (ms_verString.Length == 0)
		{
			AndroidJavaClass currentPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject unityActivity = currentPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			
			string packageName = unityActivity.Call<string>("getPackageName");
			
			AndroidJavaObject packageManager = unityActivity.Call<AndroidJavaObject>("getPackageManager");
			// Flags 0 ask getPackageInfo for no extra fields.
			AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
			
			string versionName = packageInfo.Get<string>("versionName");
			
			ms_verString = versionName;
		}
		return ms_verString;
	}
	
	public void SetDefaultValues()
	{
	}
}
