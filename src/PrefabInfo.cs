using System;
using UnityEngine;

// this just exists so we can tell what prefab something was created from after it is instantiated.
// it is primarily intended to be used for avatars.
public class PrefabInfo : MonoBehaviour
{
    public GameObject m_prefab;

    void Start()
    {
    }

    void OnDestroy()
    {
        m_prefab = null;
    }

    public static GameObject Instantiate(GameObject prefab, Vector3 pos, Quaternion quat)
    {
        GameObject go = UnityEngine.Object.Instantiate(prefab, pos, quat) as GameObject;
        if (go != null)
        {
            PrefabInfo pi = go.AddComponent<PrefabInfo>(); // this should never have PrefabInfo, in the editor there are "outside references" that need to be resolved.
            // which is why we can't just instatiate gameobjects from a prefab instance and get valid components from them
            // (we have to manually relink everything)
            pi.m_prefab = prefab;
        }
        return go;
    }
}
