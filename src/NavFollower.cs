/*
 * Walks a unit over the NavMesh. The follower asks the mesh's path scheduler for its path: each
 * time its turn comes, PathRequest says where it wants to go (its march target, an attack spot
 * of its target, the target itself, or a wander step), and when that changes under it, it asks
 * at once through EmergencyNeedPath. Each frame it takes the path's direction (or WanderFunc's),
 * bends it away from close neighbours (NavDeflector), smooths it into m_avgDir, turns towards it
 * no faster than m_maxFacingDelta, moves at m_speed * m_speedMod * m_logicSpeedScale (backwards
 * when negative) and slides along the walls of the path and the planes of the NavBlockers it
 * touches. A move cut short for long is Stuck, and the blocker in the way the Obstruction.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavFollower : NavDeflector
{
    /// <summary>
    /// Says which object the follower should head for, if any.
    /// </summary>
    public abstract class DestQuery
    {
        private bool m_bUseFallback = true;

        public bool UseFallback
        {
            get { return m_bUseFallback; }
            set { m_bUseFallback = value; }
        }

        public abstract bool HasDest { get; }
        public abstract GameObject Dest { get; }
    }

    /// <summary>
    /// A line on the ground plane (x, z) that a move may reach but not cross: m_pos lies on it and
    /// m_norm points to the free side. m_obj is the blocker it comes from, null for a wall.
    /// </summary>
    public struct NavPlane
    {
        public GameObject m_obj;
        public Vector2 m_pos;
        public Vector2 m_norm;

        public NavPlane(GameObject obj, Vector2 pos, Vector2 norm)
        {
            m_obj = obj;
            m_pos = pos;
            m_norm = norm;
        }

        public static readonly NavPlane s_invalid = new NavPlane(null, Vector2.zero, Vector2.zero);

        public bool Invalid { get { return m_norm.sqrMagnitude == 0.0f; } }
    }

    public delegate Vector3 WanderFuncType();

    enum PathMode
    {
        NONE,
        DEST,
        WANDER
    }

    const float s_stuckTime = 0.5f;
    const float s_stuckRatio = 0.25f;
    const float s_emergencyInterval = 1.0f;
    const float s_attackSpotCompletion = 0.05f;
    const int s_slideIterations = 4;

    public float m_speed = 1.0f;
    public float m_speedMod = 1.0f;
    public float m_marchSpeedScale = 1.0f;
    public float m_logicSpeedScale = 1.0f;

    /// <summary>
    /// Radians per second the heading may turn.
    /// </summary>
    public float m_maxFacingDelta = 10.0f;

    /// <summary>
    /// Share of the previous average heading kept each frame: 0 follows the new direction at once.
    /// </summary>
    public float m_averageDirFactor = 0.5f;
    [System.NonSerialized] public Vector3 m_avgDir = Vector3.zero;

    public float m_completionDistance = 0.5f;

    public bool m_bPause = false;
    public bool m_bUseAttackSpots = true;
    public bool m_bForceWander = false;
    public bool m_bGeneralRecruitable = false;
    public int m_group = 0;

    [System.NonSerialized] public NavTarget m_destTarget;
    [System.NonSerialized] public NavTargetAttackSpot m_destAttackSpot;
    [System.NonSerialized] public GameObject m_prevDest;
    [System.NonSerialized] public NavFollower m_marchTarget;
    [System.NonSerialized] public InfectedGeneral m_recruiter;
    [System.NonSerialized] public NavPath m_creepPath;

    NavMesh m_nm;
    bool m_bPrepped;
    DestQuery m_query;
    ScheduleToken m_scheduleToken;
    PathMode m_pathMode = PathMode.NONE;
    GameObject m_pathDestObj;
    float m_lastEmergencyTime = -1000.0f;

    NavBlocker m_blocker;
    bool m_bBlockerEnabled;
    bool m_bInfected;

    Vector3 m_heading = Vector3.zero;
    Vector3 m_lastVel = Vector3.zero;
    Vector3 m_lastWallNormal = Vector3.zero;
    GameObject m_obstruction;
    float m_stuckTime;
    List<NavPlane> m_planes = new List<NavPlane>();

    public EmitCreeps Emitter { get; set; }

    public WanderFuncType WanderFunc { get; set; }

    public NavTargetQuery TargetQuery { get { return m_query as NavTargetQuery; } }

    public NavMesh Nav { get { return m_nm; } }

    public Vector3 LastVel { get { return m_lastVel; } }

    /// <summary>
    /// Inward normal of the wall that cut the last move short, zero when none did.
    /// </summary>
    public Vector3 LastWallNormal { get { return m_lastWallNormal; } }

    public GameObject Obstruction { get { return m_obstruction; } }

    public bool Stuck { get { return m_stuckTime >= s_stuckTime; } }

    public GameObject NearestFollower
    {
        get
        {
            NavDeflector nearest = Nearest();
            return nearest != null ? nearest.gameObject : null;
        }
    }

    bool Marching
    {
        get { return m_marchTarget != null && m_marchTarget != this && m_marchTarget.enabled; }
    }

    #region Setup

    public void PrepNav(NavMesh nm)
    {
        m_nm = nm;
        m_bPrepped = false;
        m_pathMode = PathMode.NONE;
        if (m_creepPath == null)
        {
            m_creepPath = new NavPath();
        }
        TryPrep();
    }

    void TryPrep()
    {
        // the mesh builds its polys over a few frames; the path can start once they stand
        if (m_nm == null || m_nm.PolyTree == null)
        {
            return;
        }
        m_creepPath.Prep(m_nm, transform.position);
        m_bPrepped = true;
        AddToSchedule();
    }

    public void Seek(DestQuery query)
    {
        m_query = query;
        m_pathMode = PathMode.NONE;
        NeedPath();
    }

    protected override void Start()
    {
        base.Start();

        if (m_blocker == null)
        {
            m_blocker = GetComponent<NavBlocker>();
        }
        m_bInfected = GetComponent<InfectedBase>() != null;

        if (m_heading == Vector3.zero)
        {
            m_heading = Flat(transform.forward);
        }
    }

    void OnEnable()
    {
        if (m_bPrepped)
        {
            AddToSchedule();
        }
    }

    void OnDisable()
    {
        RemoveFromSchedule();
        m_lastVel = Vector3.zero;
    }

    protected override void OnDestroy()
    {
        RemoveFromSchedule();
        EnableBlocker(false);

        if (Emitter != null)
        {
            Emitter.RemoveCreep(gameObject);
        }
        Emitter = null;

        if (m_recruiter != null && m_recruiter.m_recruits != null)
        {
            m_recruiter.RemoveRecruit(this);
        }
        m_recruiter = null;
        m_marchTarget = null;

        m_query = null;
        m_creepPath = null;
        m_destTarget = null;
        m_destAttackSpot = null;
        m_prevDest = null;
        m_pathDestObj = null;
        m_obstruction = null;
        WanderFunc = null;

        base.OnDestroy();
    }

    /// <summary>
    /// Makes the unit's own NavBlocker an obstacle to others or not. The follower adds one count to
    /// the blocker's m_blocking while enabled and takes it back when disabled, so the blocker's own
    /// setting still counts.
    /// </summary>
    public void EnableBlocker(bool enable)
    {
        if (m_blocker == null)
        {
            m_blocker = GetComponent<NavBlocker>();
        }
        if (m_blocker == null || enable == m_bBlockerEnabled)
        {
            return;
        }
        m_blocker.m_blocking += enable ? 1 : -1;
        m_bBlockerEnabled = enable;
    }

    #endregion

    #region Path scheduling

    void AddToSchedule()
    {
        if (m_scheduleToken == null && m_nm != null && enabled)
        {
            m_scheduleToken = m_nm.Schedule(PathRequest, PathDone);
        }
    }

    void RemoveFromSchedule()
    {
        if (m_scheduleToken != null)
        {
            if (m_nm != null)
            {
                m_nm.Unschedule(m_scheduleToken);
            }
            m_scheduleToken = null;
        }
    }

    void NeedPath()
    {
        if (m_bPrepped && m_nm != null && Time.time - m_lastEmergencyTime >= s_emergencyInterval)
        {
            m_lastEmergencyTime = Time.time;
            m_nm.EmergencyNeedPath(PathRequest, PathDone);
        }
    }

    NavMesh.PathRequest PathRequest()
    {
        NavMesh.PathRequest request = new NavMesh.PathRequest();
        request.m_type = NavMesh.PathReqType.KEEP;

        if (this == null || !m_bPrepped || m_creepPath == null)
        {
            return request;
        }

        Vector3 pos = transform.position;
        request.m_path = m_creepPath;
        request.m_start = pos;

        Vector3 dest;
        if (ChooseDest(out dest))
        {
            request.m_type = NavMesh.PathReqType.DEST;
            request.m_dest = dest;
        }
        else if (WanderFunc == null
            && (m_pathMode != PathMode.WANDER || m_creepPath.PathComplete(pos, m_completionDistance)))
        {
            // the mesh picks a spot in a neighbouring poly, favouring the way the unit faces
            request.m_type = NavMesh.PathReqType.WANDER;
            request.m_dest = pos + (m_heading != Vector3.zero ? m_heading : Flat(transform.forward));
        }
        return request;
    }

    void PathDone(NavMesh.PathResult result)
    {
        if (this == null)
        {
            return;
        }

        switch (result.m_request.m_type)
        {
            case NavMesh.PathReqType.DEST:
            case NavMesh.PathReqType.ALT:
                m_pathMode = result.m_result == NavMesh.PathReqResult.SUCCESS ? PathMode.DEST : PathMode.NONE;
                break;
            case NavMesh.PathReqType.WANDER:
                m_pathMode = result.m_result == NavMesh.PathReqResult.SUCCESS ? PathMode.WANDER : PathMode.NONE;
                break;
        }
    }

    /// <summary>
    /// The object the follower heads for now: its march target, else its query's dest.
    /// </summary>
    GameObject WantedDest()
    {
        if (Marching)
        {
            return m_marchTarget.gameObject;
        }
        if (!m_bForceWander && m_query != null && m_query.HasDest)
        {
            return m_query.Dest;
        }
        return null;
    }

    bool ChooseDest(out Vector3 dest)
    {
        dest = Vector3.zero;

        GameObject destObj = WantedDest();
        m_pathDestObj = destObj;
        if (destObj == null)
        {
            m_destAttackSpot = null;
            return false;
        }

        if (Marching)
        {
            m_destAttackSpot = null;
            dest = destObj.transform.position;
            return true;
        }

        if (m_destTarget == null || m_prevDest != destObj)
        {
            m_destTarget = destObj.GetComponent<NavTarget>();
        }
        m_prevDest = destObj;

        if (m_bUseAttackSpots && m_destTarget != null && m_destTarget.m_hasAttackSpots)
        {
            // keep the spot already chosen while it stays free
            if (m_destAttackSpot == null || !m_destAttackSpot.SpotEnabled)
            {
                m_destAttackSpot = m_destTarget.HasFreeSpot
                    ? m_destTarget.ClosestFreeAttackSpot(transform.position)
                    : null;
            }
            if (m_destAttackSpot != null)
            {
                dest = m_destAttackSpot.transform.position;
                return true;
            }
        }
        else
        {
            m_destAttackSpot = null;
        }

        dest = destObj.transform.position;
        return true;
    }

    #endregion

    #region Moving

    static Vector3 Flat(Vector3 v)
    {
        v.y = 0.0f;
        return v.normalized;
    }

    protected override bool Deflects(NavDeflector other)
    {
        NavFollower follower = other as NavFollower;
        return follower == null || follower.m_group == m_group;
    }

    /// <summary>
    /// Asks for a new path at once when the one held no longer serves what the follower wants.
    /// </summary>
    void CheckPath(Vector3 pos)
    {
        GameObject destObj = WantedDest();
        if (destObj != null)
        {
            if (m_pathMode != PathMode.DEST || destObj != m_pathDestObj
                || (m_destAttackSpot == null && !m_creepPath.StillValid(destObj.transform.position)))
            {
                NeedPath();
            }
        }
        else if (WanderFunc == null)
        {
            if (m_pathMode != PathMode.WANDER || m_creepPath.PathComplete(pos, m_completionDistance))
            {
                NeedPath();
            }
        }
    }

    /// <summary>
    /// Unit direction to go in on the ground plane, zero when there and nothing to do;
    /// remaining is how far off the end of the path is.
    /// </summary>
    Vector3 WantedDir(Vector3 pos, out float remaining)
    {
        remaining = float.MaxValue;

        if (WanderFunc != null && WantedDest() == null)
        {
            return Flat(WanderFunc());
        }

        if (m_pathMode == PathMode.NONE || m_creepPath.Pathless)
        {
            return Vector3.zero;
        }

        float completion = m_destAttackSpot != null && m_pathMode == PathMode.DEST
            ? s_attackSpotCompletion
            : m_completionDistance;
        if (m_creepPath.PathComplete(pos, completion))
        {
            return Vector3.zero;
        }

        Vector3 toEnd = m_creepPath.Dest - pos;
        toEnd.y = 0.0f;
        remaining = toEnd.magnitude;

        return Flat(m_creepPath.GetDir(pos));
    }

    float Speed(Vector3 pos)
    {
        float speed = m_speed * m_speedMod * m_logicSpeedScale;

        if (m_bInfected)
        {
            speed *= InfectedGeneral.ms_currentGlobalSpeedScale;
        }

        if (Marching)
        {
            // close the column up to the recruiter's gap behind the one ahead, then wait there
            float gap = m_recruiter != null ? m_recruiter.m_marchGapSize : 0.0f;
            Vector3 toLeader = m_marchTarget.transform.position - pos;
            toLeader.y = 0.0f;
            float dist = toLeader.magnitude;
            float scale = gap > 0.0f ? Mathf.Clamp01(dist / gap - 1.0f) : 1.0f;
            speed *= m_marchSpeedScale * scale;
        }
        return speed;
    }

    /// <summary>
    /// Cuts move so that it crosses none of the planes: a move ending behind a plane stops on it
    /// and keeps its part along it. Records the wall and the blocker that cut it.
    /// </summary>
    Vector2 Slide(Vector2 pos, Vector2 move, int wallCount)
    {
        bool clipped = false;
        for (int iter = 0; iter < s_slideIterations; ++iter)
        {
            clipped = false;
            for (int i = 0; i < m_planes.Count; ++i)
            {
                NavPlane plane = m_planes[i];
                if (plane.Invalid)
                {
                    continue;
                }
                Vector2 norm = plane.m_norm.normalized;

                float endDist = Vector2.Dot(pos + move - plane.m_pos, norm);
                float into = Vector2.Dot(move, norm);
                if (endDist >= -0.0001f || into >= 0.0f)
                {
                    continue;
                }

                // from in front, stop on the plane; from behind, go no deeper
                float startDist = Vector2.Dot(pos - plane.m_pos, norm);
                move -= norm * (startDist >= 0.0f ? endDist : into);
                clipped = true;

                if (i < wallCount)
                {
                    m_lastWallNormal = new Vector3(norm.x, 0.0f, norm.y);
                }
                else if (plane.m_obj != null)
                {
                    m_obstruction = plane.m_obj;
                }
            }
            if (!clipped)
            {
                break;
            }
        }

        // still cutting after every pass: caught in a corner
        return clipped ? Vector2.zero : move;
    }

    void Update()
    {
        m_lastVel = Vector3.zero;

        if (m_nm == null || m_bPause)
        {
            m_lastWallNormal = Vector3.zero;
            m_obstruction = null;
            m_stuckTime = 0.0f;
            return;
        }
        if (!m_bPrepped)
        {
            TryPrep();
            if (!m_bPrepped)
            {
                return;
            }
            NeedPath();
        }

        float dt = Time.deltaTime;
        if (dt <= 0.0f)
        {
            return;
        }

        Vector3 start = transform.position;
        Vector3 pos = m_creepPath.UpdatePos(start);

        CheckPath(pos);

        float remaining;
        Vector3 dir = WantedDir(pos, out remaining);

        float step = 0.0f;
        Vector3 move = Vector3.zero;
        if (dir != Vector3.zero)
        {
            Vector3 wanted = Flat(dir + Deflection(pos));
            if (wanted == Vector3.zero)
            {
                wanted = dir;
            }

            m_avgDir = Flat(m_avgDir * m_averageDirFactor + wanted * (1.0f - m_averageDirFactor));
            if (m_avgDir == Vector3.zero)
            {
                m_avgDir = wanted;
            }

            if (m_heading == Vector3.zero)
            {
                m_heading = m_avgDir;
            }
            m_heading = Flat(Vector3.RotateTowards(m_heading, m_avgDir, m_maxFacingDelta * dt, 0.0f));

            // slow down while turning hard, so a tight turn is made nearly on the spot
            float along = Mathf.Clamp01(Vector3.Dot(m_heading, m_avgDir));
            step = Speed(pos) * dt * along;
            if (step > remaining)
            {
                step = remaining;
            }
            move = m_heading * step;
        }

        // kept until now for WanderFunc, which looks at the last move's wall
        m_lastWallNormal = Vector3.zero;
        m_obstruction = null;

        Vector3 end = pos;
        if (move != Vector3.zero)
        {
            Vector2 pos2 = new Vector2(pos.x, pos.z);
            Vector2 move2 = new Vector2(move.x, move.z);

            m_planes.Clear();
            if (m_creepPath.m_currentPolyIdx >= 0)
            {
                m_creepPath.GetPlanes(m_planes, pos, move);
            }
            int wallCount = m_planes.Count;
            if (m_blocker != null && m_blocker.enabled)
            {
                // the blocker works on the ground plane: x and z go in as x and y
                m_blocker.GetPlanes(m_planes, pos2, move2);
            }

            move2 = Slide(pos2, move2, wallCount);
            move = new Vector3(move2.x, 0.0f, move2.y);

            if (!m_creepPath.UpdatePath(pos, move))
            {
                NeedPath();
            }
            end = m_creepPath.UpdatePos(pos + move);
        }

        float wantedLen = Mathf.Abs(step);
        Vector3 moved = end - pos;
        moved.y = 0.0f;
        if (wantedLen > 0.0001f && moved.magnitude < wantedLen * s_stuckRatio)
        {
            m_stuckTime += dt;
        }
        else
        {
            m_stuckTime = 0.0f;
        }

        if (end != start)
        {
            transform.position = end;
        }
        m_lastVel = moved / dt;

        if (m_heading != Vector3.zero && step != 0.0f)
        {
            transform.rotation = Quaternion.LookRotation(m_heading);
        }
    }

    #endregion
}
