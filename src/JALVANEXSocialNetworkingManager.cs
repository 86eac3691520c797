/*
 * On first access to Instance, creates a persistent object holding this manager and a second
 * persistent object holding a FacebookAndroidManager; later reads return the same instance.
 */
using System;
using UnityEngine;

public class JALVANEXSocialNetworkingManager : MonoBehaviour
{
    public static GameObject ms_internalManager = null;
    private static JALVANEXSocialNetworkingManager ms_instance;
    public static JALVANEXSocialNetworkingManager Instance
    {
        get
        {
            if (ms_instance == null)
            {
                GameObject manager = new GameObject();
                UnityEngine.Object.DontDestroyOnLoad(manager);
                ms_instance = manager.AddComponent<JALVANEXSocialNetworkingManager>();
                GameObject internalManager = new GameObject();
                UnityEngine.Object.DontDestroyOnLoad(internalManager);
                internalManager.AddComponent<FacebookAndroidManager>();
            }
            return ms_instance;
        }
    }
}
