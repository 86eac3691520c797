using UnityEngine;

// A singleton made from its own prefab: on first use it takes the one already loaded,
// else instantiates the Resources prefab named after T, else makes a bare object holding T.
// It registers in the getter because the subclasses declare their own Awake.
public class SingletonResource<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T ms_instance = null;
	private static bool ms_creating = false;

	public static T Instance
	{
		get
		{
			if(!Exists() && !ms_creating)
			{
				ms_creating = true;
				try
				{
					ms_instance = Create();
				}
				finally
				{
					ms_creating = false;
				}
			}
			return ms_instance;
		}
	}

	private static T Create()
	{
		GameObject go = null;
		T inst = null;

		Object prefab = Resources.Load(typeof(T).Name);
		if(prefab != null)
		{
			go = Instantiate(prefab) as GameObject;
		}
		if(go != null)
		{
			go.name = typeof(T).Name;
			inst = go.GetComponent<T>();
		}
		else
		{
			go = new GameObject(typeof(T).Name);
		}

		// kept across levels; LoadingHelpers destroys it through StaticDestroy
		DontDestroyOnLoad(go);
		if(inst == null)
		{
			inst = go.AddComponent<T>();
		}
		return inst;
	}

	public static bool Exists()
	{
		if(ms_instance == null)
		{
			ms_instance = FindObjectOfType(typeof(T)) as T;
		}
		return ms_instance != null;
	}

	public static void StaticDestroy()
	{
		// destroy instance if the manager gets destroyed somehow
		if (ms_instance != null)
		{
			Destroy(ms_instance.gameObject);
			ms_instance = null;
		}
	}
}
