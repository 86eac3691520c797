/*
 * Keeps the first awakened instance as the static Instance; later instances do not replace it.
 * StaticDestroy destroys that instance's GameObject and clears the reference.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T ms_instance = null;
	
	public virtual void Awake()
	{
		if(ms_instance == null)
		{
			ms_instance = this as T;
		}
	}
	
	public static T Instance
	{
		get
		{
			return ms_instance;
		}
	}
	
	public static bool Exists()
	{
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
