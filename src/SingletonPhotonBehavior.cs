/*
 * Stores the first instance of T to run Awake in a static field for Instance. Later instances
 * leave it unchanged. StaticDestroy destroys that object and clears the field.
 */
using UnityEngine;

public class SingletonPhotonBehavior<T>
	:	Photon.MonoBehaviour
	where T : Photon.MonoBehaviour
{
	private static T ms_instance = null;
	public SingletonPhotonBehavior()
	{
		
	}
	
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
	
	public static void StaticDestroy()
	{
		if(ms_instance != null)
		{
			UnityEngine.GameObject.Destroy(ms_instance.gameObject);
			ms_instance = null;
		}
	}
}
