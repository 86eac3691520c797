/*
 * Leads a column of recruited NavFollowers and raises a global zombie speed multiplier while any
 * general is registered. Start finds the NavFollower, spawns a RecruitArea object at the general's
 * position and attaches it, then adds the general to the static list. OnDisable removes it again,
 * and both add and remove recompute ms_currentGlobalSpeedScale. Each Update relinks the march
 * chain. It also drops a zoo-entrance target override once the general is close to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfectedGeneral : InfectedZombie
{
    public NavFollower m_navFollower;
    private RecruitArea m_recruitArea;
    public float m_recruitRange = 20f;
    public float m_marchGapSize = 3f;
    public int m_maxRecruits = 5;
    public float m_globalZombieSpeedScale = 1.25f;
    public List<NavFollower> m_recruits = new List<NavFollower>();

    /// <summary>
    /// Shared by all generals. Destroyed entries are pruned on every recompute.
    /// </summary>
    public static List<InfectedGeneral> ms_generals = new List<InfectedGeneral>();
    public static float ms_currentGlobalSpeedScale = 1f;

    private static void UpdateCurrentGlobalSpeedScale()
    {
        // Starting from 1 keeps the scale from falling below 1. For example, generals with 1.25
        // and 0.8 give 1.25, and an empty list gives 1.
        ms_currentGlobalSpeedScale = 1f;
        // Unity objects that have been destroyed compare equal to null, so this drops them before
        // they are read.
        ms_generals.RemoveAll(g => g == null);
        foreach (InfectedGeneral general in ms_generals)
        {
            ms_currentGlobalSpeedScale = Mathf.Max(ms_currentGlobalSpeedScale, general.m_globalZombieSpeedScale);
        }
    }

    private static void AddGeneral(InfectedGeneral general)
    {
        ms_generals.Add(general);
        UpdateCurrentGlobalSpeedScale();
    }

    private static void RemoveGeneral(InfectedGeneral general)
    {
        ms_generals.Remove(general);
        UpdateCurrentGlobalSpeedScale();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        m_navFollower = null;
        m_recruits = null;
        m_recruitArea = null;
    }

    public override void Start()
    {
        base.Start();
        m_navFollower = gameObject.GetComponent<NavFollower>();

        GameObject areaObject = new GameObject("RecruitArea");
        areaObject.transform.position = transform.position;
        m_recruitArea = areaObject.AddComponent(typeof(RecruitArea)) as RecruitArea;
        m_recruitArea.AttachToGeneral(this);

        AddGeneral(this);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        RemoveGeneral(this);
    }

    public override void GenerateHUDItems()
    {
        base.GenerateHUDItems();
        MakeHealthBar();
    }

    public override void Update()
    {
        base.Update();
        UpdateMarchTargets();

        // The cast assumes the follower's query is a NavTargetQuery.
        NavTargetQuery targetQuery = (NavTargetQuery)m_navFollower.TargetQuery;
        if (targetQuery.m_targetOverride != null &&
            targetQuery.m_targetOverride.GetComponent<NavTarget>().m_targetType == NavTarget.TargetType.ZOO_ENTRANCE)
        {
            // Within 5 units of the zoo entrance the override is cleared, so the query is free to
            // choose its own target again.
            if ((transform.position - targetQuery.m_targetOverride.transform.position).magnitude < 5f)
            {
                targetQuery.m_targetOverride = null;
            }
        }
    }

    public void UpdateMarchTargets()
    {
        // Pruning first means the chain links only live recruits. With recruits A, B, C: A follows
        // the general, B follows A, and C follows B.
        m_recruits.RemoveAll(r => r == null);
        for (int i = 0; i < m_recruits.Count; ++i)
        {
            if (i == 0)
            {
                m_recruits[i].m_marchTarget = m_navFollower;
            }
            else
            {
                m_recruits[i].m_marchTarget = m_recruits[i - 1];
            }
        }
    }

    public void AddRecruit(NavFollower recruit)
    {
        // The back-reference tells the recruit which general it belongs to. RemoveRecruit clears
        // it.
        recruit.m_recruiter = this;
        m_recruits.Add(recruit);
    }

    public void RemoveRecruit(NavFollower recruit)
    {
        recruit.m_recruiter = null;
        m_recruits.Remove(recruit);
    }
}
