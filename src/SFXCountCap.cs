using UnityEngine;
using System;
using System.Collections.Generic;

public class SFXCountCapMgr
{
    public static List<float>[] ms_cappedTimes;
    public static int[] ms_playingCount;
    public static Dictionary<GameObject, List<GameObject>> ms_sfxCache;	// if we start looking up sfx prefabs for other reasons, just add referencing directly to SFXCountCap and use that instead of prefab as key

    // called by LoadingHelpers static cleanup
    public static void Cleanup()
    {
            Debug.Log("-- Static cleanup: SFXCountCapMgr");

        if (ms_sfxCache != null)
        {
            ms_sfxCache.Clear();
            ms_sfxCache = null;
            ms_playingCount = null;
        }
    }
}

public class SFXCountCap : MonoBehaviour
{
    public enum eCapGroups
    {
        GUNSHOTS,
        SPLATS,
        VO,
        SPAWN,
        HOWMANY
    };

    public eCapGroups m_capGroup;

    // why do we not want to spawn more than 3 splats at a time?  
    // We allow unlimited numbers, as long as we can instantiate the clip of sound we're using for next splat...
    // that's why they're in the same groups, will only spawn 3 per capgroup at a time.
    // that means there can sometimes be a lot of splats and only 3 sfx though
    // also why they should recycle the splat sfx gameobject instead of deleting it
    // (vs actual splat prefab which does get removed)

    //capgroup type,numbervals
    static readonly int[] ms_caps = { 5, 5, 1, 1 };

    private GameObject m_myPrefab = null;

    private static void InitLists()
    {
        if (SFXCountCapMgr.ms_sfxCache != null)
        {
            return;
        }
        SFXCountCapMgr.ms_sfxCache = new Dictionary<GameObject, List<GameObject>>();
        SFXCountCapMgr.ms_playingCount = new int[(int)eCapGroups.HOWMANY];
        SFXCountCapMgr.ms_cappedTimes = new List<float>[(int)eCapGroups.HOWMANY];
        for (int i = 0; i < (int)eCapGroups.HOWMANY; ++i)
        {
            SFXCountCapMgr.ms_cappedTimes[i] = new List<float>();
        }

        // register to know when we should clear static data pools
        LoadingHelpers.m_staticCleanupDel += SFXCountCapMgr.Cleanup;
    }

    void OnDestroy()
    {
        m_myPrefab = null;
    }

    public static GameObject TrySpawnSFX(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        InitLists();
        SFXCountCap capCmp = prefab.GetComponent<SFXCountCap>();
        if (capCmp != null && !ClaimSlot(capCmp.m_capGroup, null))
        {
            return null;
        }
        GameObject go = null;
        if (SFXCountCapMgr.ms_sfxCache.ContainsKey(prefab))
        {
            List<GameObject> list = SFXCountCapMgr.ms_sfxCache[prefab];
            while (list.Count > 0 && go == null)
            {
                go = list[0];
                list.RemoveAt(0);
            }
            if (go != null)
            {
                go.transform.position = pos;
                go.transform.rotation = rot;
                go.SetActiveRecursively(true);
                return go;
            }
        }
        else
        {
            SFXCountCapMgr.ms_sfxCache.Add(prefab, new List<GameObject>());
        }
        go = UnityEngine.Object.Instantiate(prefab, pos, rot) as GameObject;
        if (capCmp != null)
        {
            go.GetComponent<SFXCountCap>().m_myPrefab = prefab;
        }
        return go;
    }

    void Start()
    {
        if (m_capGroup >= eCapGroups.HOWMANY)
        {
            Debug.LogError("ERR: invalid sfx cap capgroup set");
        }
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        if (SFXCountCapMgr.ms_sfxCache != null && m_myPrefab != null)
        {
            SFXCountCapMgr.ms_sfxCache[m_myPrefab].Add(this.gameObject);
            SFXCountCapMgr.ms_playingCount[(int)m_capGroup]--;
        }
    }

    private static bool ClaimSlot(eCapGroups capgroup, AudioClip clip)
    {
        InitLists();
        int index = (int)capgroup;
        for (int i = 0; i < ms_caps[index]; i++)
        {
            int count = SFXCountCapMgr.ms_cappedTimes[index].Count;
            for (int ii = 0; ii < count; ii++)
            {
                if (SFXCountCapMgr.ms_cappedTimes[index][ii] < Time.time)
                { // anything that's finished playing kill right off
                    SFXCountCapMgr.ms_cappedTimes[index].RemoveAt(ii);
                    SFXCountCapMgr.ms_playingCount[index]--;
                    break;
                }
            }
            if (SFXCountCapMgr.ms_playingCount[index] < ms_caps[index])
            {
                SFXCountCapMgr.ms_playingCount[index]++;
                if (clip != null)
                {
                    SFXCountCapMgr.ms_cappedTimes[index].Add(Time.time + clip.length);
                }
                return true;
            }
        }
        return false;
    }

    // when caller spawns stuff, routine should play clip and register duration with cap manager
    // if registered count is higher than cap, dont return sound
    public static bool PlayOneShot(eCapGroups capgroup, GameObject go, AudioClip clip)
    {
        if (!ClaimSlot(capgroup, clip))
        {
            return false;
        }
        go.audio.PlayOneShot(clip);
        return true;
    }

    // this is so dirty.  this should be the responsibility of the unit code.
    public static bool PlayRandomOneShot(eCapGroups capgroup, GameObject go, AudioClip[] clips)
    {
        if (clips == null || clips.Length <= 0)
        {
            return true;	// we just forgot to fill in sfx! 
        }
        AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];
        return PlayOneShot(capgroup, go, clip);
    }
}
