using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Handles loading a DLC asset bundle for new catalogue objects
/// </summary>
public class MktCatalogueDLC : MonoBehaviour
{
	//
	// Static Methods
	// ---------------------
	
	/// <summary>
	/// Get the version of the asset at the specified URL
	/// </summary>
	public static int GetURLVersion(string url)
	{
		return PlayerPrefs.GetInt("DLC" + url, -1);
	}
	
	//
	// Members
	// -----------------
	
	/// <summary>
	/// DLC download handler
	/// </summary>
	IEnumerator DLCHandler(BundleDownloadHandle handle)
	{
		while (handle.state == 0)
		{
			yield return new WaitForEndOfFrame();
		}
		
		Debug.Log ("DLC download complete");
		Debug.Log ("From Cache? " + handle.fromCache);
		
		if(handle.error != null)
		{
			Debug.LogError("DLC: error downloading");
			
			Dictionary<string,string> dlcErrorData = new Dictionary<string, string>();
			dlcErrorData.Add("url",	handle.uri.AbsoluteUri);
			dlcErrorData.Add("error", handle.error);
			
			JALVANEXFlurry.LogEventWithParameters("DLCError", dlcErrorData, false);
			
			Destroy(gameObject);
			yield break;
		}
		
		GameObject go = handle.asset.mainAsset as GameObject;
		Instantiate(go);
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Start the DLC catalogue download
	/// </summary>
	public static void StartDLCDownload(string url, int version)
	{
		Debug.Log("*** Downloading Mkt DLC: " + url);
		
		if(GetURLVersion(url) != version)
		{
			Debug.Log("*** New version: " + version);
			BundleLoader.Instance.InvalidateURL(url);
			
			PlayerPrefs.SetInt("DLC" + url, version);
		}
		
		GameObject go = new GameObject("_MktDLC");
		MktCatalogueDLC dlc = go.AddComponent<MktCatalogueDLC>();
		BundleDownloadHandle handle = BundleLoader.Instance.Download(url);
		dlc.StartCoroutine(dlc.DLCHandler(handle));
	}
}
