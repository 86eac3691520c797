using UnityEngine;

// A singleton that makes its own object, kept across levels, the first time it is asked for.
public class AutoCreatedSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T ms_instance = null;

	public static T Instance
	{
		get
		{
			if(ms_instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);

				ms_instance = go.AddComponent<T>();
			}
			return ms_instance;
		}
	}
}
