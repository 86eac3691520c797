using UnityEngine;

// One asset-bundle download from BundleLoader; poll state until it is no longer 0.
public class BundleDownloadHandle
{
	public int state;				// 0 while downloading, 1 once done (error tells how)
	public bool fromCache;			// read from the disk cache rather than downloaded
	public string error;			// null on success
	public System.Uri uri;
	public AssetBundle asset;

	public BundleDownloadHandle(string url)
	{
		uri = new System.Uri(url);
	}
}
