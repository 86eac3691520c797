using System.Collections;
using System.IO;
using UnityEngine;

// Downloads asset bundles and keeps them on disk, so a bundle is fetched once until its URL, or the
// whole cache, is invalidated.
public class BundleLoader : AutoCreatedSingleton<BundleLoader>
{
	static string CacheFolder
	{
		get { return Application.persistentDataPath + "/BundleCache"; }
	}

	static string CacheFile(string url)
	{
		return CacheFolder + "/" + OnlineUtility.Md5Sum(url) + ".unity3d";
	}

	public BundleDownloadHandle Download(string url)
	{
		BundleDownloadHandle handle = new BundleDownloadHandle(url);
		StartCoroutine(DownloadRoutine(url, handle));
		return handle;
	}

	public void InvalidateURL(string url)
	{
		string file = CacheFile(url);
		if (File.Exists(file))
		{
			File.Delete(file);
		}
	}

	public void InvalidateCache()
	{
		if (Directory.Exists(CacheFolder))
		{
			Directory.Delete(CacheFolder, true);
		}
	}

	IEnumerator DownloadRoutine(string url, BundleDownloadHandle handle)
	{
		string file = CacheFile(url);
		byte[] bytes;
		if (File.Exists(file))
		{
			handle.fromCache = true;
			bytes = File.ReadAllBytes(file);
		}
		else
		{
			WWW www = new WWW(url);
			yield return www;
			if (www.error != null)
			{
				Debug.LogWarning("BundleLoader: couldn't get " + url + ": " + www.error);
				handle.error = www.error;
				handle.state = 1;
				yield break;
			}
			bytes = www.bytes;
			Directory.CreateDirectory(CacheFolder);
			File.WriteAllBytes(file, bytes);
		}

		AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(bytes);
		yield return request;
		handle.asset = request.assetBundle;
		if (handle.asset == null)
		{
			handle.error = "not an asset bundle";
		}
		handle.state = 1;
	}
}
