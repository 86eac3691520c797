/*
 * Schedules creep spawns from three lists that share one index: emitters, prefabs and request
 * settings (start time, spacing, count). On first use it expands every request into one timed
 * entry per creep and sorts the entries by time. Each frame it advances a clock and fires the
 * entries whose time has just passed. The level must have started and not be over, paused or
 * capped. The cached entries are rebuilt only when ReconstructRequests is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

// manages a list of queues for various enemies.  these queues schedule emit-times for created creatures, and then manage them.
public class ScheduleCreeps : Singleton<ScheduleCreeps>
{
    /// <summary>
    /// The stored settings for one emitter: the first spawn time, the gap between spawns and how
    /// many to spawn.
    /// </summary>
    [Serializable]
    public class _CreepRequest
    {
	    public float m_emitTime;
	    public float m_emitDelay;
        public int m_numEmit;

        public _CreepRequest()
        {
            m_numEmit = 1;
        }

        public _CreepRequest(float emitTime, float emitDelay, int numEmit)
        {
            m_emitTime = emitTime;
            m_emitDelay = emitDelay;
            m_numEmit = numEmit;
        }
    }

    /// <summary>
    /// A view, by index, into the three shared lists. Because _CreepRequest is a class, its setters
    /// write directly into the stored request. The index is fixed when the view is made, so after a
    /// Remove it points at whatever entry now sits at that position.
    /// </summary>
    public struct CreepRequest
    {
        private int m_index;
        private List<EmitCreeps> m_creepEmitters;
        private List<GameObject> m_creepPrefabs;
        private List<_CreepRequest> m_creepRequests;

        public CreepRequest(int index, List<EmitCreeps> creepEmitters, List<GameObject> creepPrefabs, List<_CreepRequest> creepRequests)
        {
            m_index = index;
            m_creepEmitters = creepEmitters;
            m_creepPrefabs = creepPrefabs;
            m_creepRequests = creepRequests;
        }

        private _CreepRequest Request { get { return m_creepRequests[m_index]; } }

        public float EmitTime 
        {
            get { return Request.m_emitTime; }
            set { Request.m_emitTime = value; }
        }
        public int NumEmit
        {
            get { return Request.m_numEmit; }
            set { Request.m_numEmit = value; }
        }
        public float EmitDelay
        {
            get { return Request.m_emitDelay; }
            set { Request.m_emitDelay = value; }
        }
        public EmitCreeps Emitter 
        {
            get { return m_creepEmitters[m_index]; }
            set { m_creepEmitters[m_index] = value; }
        }
        public GameObject Prefab 
        {
            get { return m_creepPrefabs[m_index]; }
            set { m_creepPrefabs[m_index] = value; }
        }

        /// <summary>
        /// False only for the default view that Request returns for an index out of range.
        /// </summary>
        public bool Valid { get { return m_creepRequests != null; } }
    }

    /// <summary>
    /// One scheduled spawn. m_index points back into the shared lists, and m_first marks the first
    /// spawn of its series. It also serves as the comparer used to sort entries by time.
    /// </summary>
    private struct ActiveRequest : IComparer<ActiveRequest>
    {
        public ActiveRequest(float emitTime, int index, bool first)
        {
            m_emitTime = emitTime;
            m_index = index;
            m_first = first;
        }

        public float m_emitTime;
        public int m_index;
        public bool m_first;
        public static readonly ActiveRequest s_comparer = default(ActiveRequest);

        public int Compare(ActiveRequest a, ActiveRequest b)
        {
            return a.m_emitTime < b.m_emitTime ? -1 : a.m_emitTime > b.m_emitTime ? 1 : 0;
        }
    }

    /// <summary>
    /// These three lists must always stay the same length, because every method here indexes them
    /// with the same number.
    /// </summary>
    public List<EmitCreeps> m_creepEmitters = new List<EmitCreeps>();
    public List<GameObject> m_creepPrefabs = new List<GameObject>(); // since prefab name may vary, just track it directly
    public List<_CreepRequest> m_creepRequests = new List<_CreepRequest>();

    public string m_schedulePath;

    private List<ActiveRequest> _m_activeRequests;
    /// <summary>
    /// The index of the next entry to check. Entries before it have already been handled.
    /// </summary>
    private int m_hintIdx;
    private float m_currentTime;

    public int Count { get { return m_creepRequests.Count; } }

    /// <summary>
    /// Times are relative to the current clock, and entries already passed count too. With no
    /// entries, first stays 99999 and last stays 0.
    /// </summary>
    public void GetFirstLastEmitTimes(out float first, out float last)
    {
        first = 99999.0f;
        last = 0.0f;

        List<ActiveRequest> requests = Requests;
        for (int rIdx = 0; rIdx < requests.Count; ++rIdx)
        {
            ActiveRequest req = requests[rIdx];
            float relTime = req.m_emitTime - m_currentTime;
            if (relTime < first)
            {
                first = relTime;
            }
            if (relTime > last)
            {
                last = relTime;
            }
        }
    }

    /// <summary>
    /// Reading this property builds the entry list if it is still null, so callers never have to
    /// build it first.
    /// </summary>
    private List<ActiveRequest> Requests
    {
        get
        {
            ConstructRequests();
            return _m_activeRequests;
        }
    }

    public override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        ConstructRequests();

        // Collects the asset IDs of the prefabs that have a UnitBase and preloads them before any
        // spawns begin.
        List<string> resourceIds = new List<string>();
        foreach( GameObject prefab in m_creepPrefabs )
        {
            UnitBase ubase = prefab.GetComponent<UnitBase>();
            if( ubase != null )
            {
                resourceIds.Add(ubase.m_assetRegistryID);
            }
        }
        SingletonResource<UnitAssetRegistry>.Instance.PreloadResources(resourceIds); // precache the unit data
        
    }

    void OnDestroy()
    {
        m_creepEmitters = null;
        m_creepPrefabs = null;
        m_creepRequests = null;
        _m_activeRequests = null;
    }

    /// <summary>
    /// Builds the entry list only when it is null. For a request at 10 s with a 2 s gap and a count
    /// of 3, it adds entries at 10, 12 and 14, with only the 10 s entry marked first.
    /// </summary>
    private void ConstructRequests()
    {
        if (_m_activeRequests == null)
        {
            // This total covers every request, including ones whose emitter is null, and only sets
            // the starting capacity.
            int totalActivations = 0;
            for (int rIdx = 0; rIdx < m_creepRequests.Count; ++rIdx)
            {
                totalActivations += m_creepRequests[rIdx].m_numEmit;
            }

            _m_activeRequests = new List<ActiveRequest>(totalActivations);

            for (int emIdx = 0; emIdx < m_creepEmitters.Count; ++emIdx)
            {
                if (emIdx >= m_creepEmitters.Count) break;
                EmitCreeps emitter = m_creepEmitters[emIdx];

                if (emitter != null)
                {
                    // Looks up the request by the emitter's index, which relies on the two lists
                    // having the same length.
                    _CreepRequest rqst = m_creepRequests[emIdx];
                    float curTime = rqst.m_emitTime;
                    float staggerTime = rqst.m_emitDelay;

                    // unroll the loop so that we can figure out how long total the series is
                    bool first = true;
                    for (int nIdx = 0; nIdx < rqst.m_numEmit; ++nIdx)
                    {
                        _m_activeRequests.Add(new ActiveRequest(curTime, emIdx, first));
                        first = false;
                        curTime += staggerTime;
                    }

                    // all ready to go
                    emitter.Scheduled = true;
                }
            }

            // List.Sort is not stable, so entries with the same time can end up in any order.
            _m_activeRequests.Sort(ActiveRequest.s_comparer);

        }
    }

    /// <summary>
    /// Drops the cached entries and builds them again. m_hintIdx and m_currentTime are kept, so the
    /// walk carries on from the same index and clock.
    /// </summary>
    public void ReconstructRequests()
    {
        _m_activeRequests = null;
        ConstructRequests();
    }


    private void Update()
    {
        // pause creep emitting if someone else is paused.  happens when viewing bubble-ad
        if (LevelSetup.theLevel == null || !LevelSetup.theLevel.InvasionStarted || LevelSetup.theLevel.GameOver || LevelSetup.theLevel.m_bPauseTimer)
        {
            return;
        }

        // Remembering the previous clock value limits firing to entries in the window from
        // lastTime up to the new time.
        float lastTime = m_currentTime;
        List<ActiveRequest> requests = Requests;
        if (requests == null)
        {
            Debug.Log("Something went wrong.  Trying to update requests w/ no request list.");
            return;
        }
        m_currentTime += Time.deltaTime;
        while (m_hintIdx < requests.Count)
        {
            ActiveRequest req = requests[m_hintIdx];

            // Returns before m_hintIdx is advanced, so the pending entries are checked again on a
            // later frame.
            if (LevelSetup.theLevel.Capped)
            {
                // don't advance anything if capped.
                return;
            }

            if (req.m_emitTime < m_currentTime)
            {
                // An entry that is already behind lastTime only moves the index forward and spawns
                // nothing.
                if (req.m_emitTime >= lastTime)
                {
                    // emit a new creep
                    EmitCreeps emitter = m_creepEmitters[req.m_index];
                    emitter.EmitCreep(m_creepPrefabs[req.m_index]);

                    // keep radar up to date with offscreen attackers
                    if (req.m_first)
                    {
                        // The radar blip is sent once per series, on its first spawn only.
                        HUDManager.Hud.RadarBlip(emitter.transform.position);
                    }
                }
            }
            else
            {
                // this one is done, the next one is in the future
                break;
            }

            ++m_hintIdx;
        }
    }

    /// <summary>
    /// Empties the three lists but leaves the built entries in place until ReconstructRequests is
    /// called.
    /// </summary>
    public void Clear()
    {
        m_creepRequests.Clear();
        m_creepEmitters.Clear();
        m_creepPrefabs.Clear();
    }

    /// <summary>
    /// Adds a request with default settings (spawn one creep at time 0) and takes the prefab from
    /// the emitter.
    /// </summary>
    public void Add(EmitCreeps emitter)
    {
        m_creepRequests.Add(new _CreepRequest());
        m_creepEmitters.Add(emitter);
        m_creepPrefabs.Add(emitter.m_creepPrefab);
    }

    /// <summary>
    /// An index out of range is ignored. Otherwise the same slot is removed from all three lists so
    /// they stay aligned.
    /// </summary>
    public void Remove(int index)
    {
        if (index >= 0 && index < m_creepRequests.Count)
        {
            m_creepRequests.RemoveAt(index);
            m_creepEmitters.RemoveAt(index);
            m_creepPrefabs.RemoveAt(index);
        }
    }

    public CreepRequest Request(int index)
    {
        if (index >= 0 && index < m_creepRequests.Count)
        {
            return new CreepRequest(index, m_creepEmitters, m_creepPrefabs, m_creepRequests);
        }

        // Returns a view whose Valid is false. Reading its other properties would fail because its
        // lists are null.
        return default(CreepRequest);
    }


}
