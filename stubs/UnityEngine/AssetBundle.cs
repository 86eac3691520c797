// Stands in for Unity's AssetBundle: engine assets can't be read here, so a bundle's main asset is a blank placeholder object.
namespace UnityEngine
{
	public class AssetBundle : Object
	{
		Object m_mainAsset;

		public Object mainAsset
		{
			get { return m_mainAsset; }
		}

		// the bundle made from downloaded bytes, ready at once
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			AssetBundleCreateRequest request = new AssetBundleCreateRequest();
			if (binary != null && binary.Length > 0)
			{
				AssetBundle bundle = new AssetBundle();
				bundle.m_mainAsset = EngineHost.BuildPrefab(() => new GameObject("AssetBundle main asset"));
				request.assetBundle = bundle;
			}
			return request;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}
}
