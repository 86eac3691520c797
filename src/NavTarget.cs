/*
 * Something zombies attack. Start looks up the NavMesh singleton, or registers for level-ready if
 * it is not there yet, and builds a Marker. If m_hasAttackSpots is set, it also spawns six trigger
 * spots evenly around the target. The marker sits in one static OverlapDatabase shared by all
 * targets: it is added on enable and removed on disable. Update re-adds it and moves it when the
 * transform moves, dragging the spots along. The spots keep m_freeAttackSpotCount current, and
 * HasFreeSpot, ClosestFreeAttackSpot and GetSurroundingAttackers read their state.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavTarget : MonoBehaviour
{
    public enum TargetType
    {
        HUMAN,
        BLOCKADE,
        VIP,
        ZOO,
        ZOO_ENTRANCE
    }

    private const float s_overlapDBMinInterval = 4.0f;

    public float m_priorityDistanceWeight = 1.0f;

    public float m_radius = 0f;
    public bool m_hasAttackSpots = true;
    public float m_attackSpotRadius = 1.0f;
    public float m_attackSpotDistance = 2.0f;
    public TargetType m_targetType = TargetType.HUMAN;
    public float m_oneShotChance = 0.0f;

    List<NavTargetAttackSpot> m_attackSpots = null;
    public int m_freeAttackSpotCount = 0;
    /// <summary>
    /// A target without attack spots always counts as having room.
    /// </summary>
    public bool HasFreeSpot { get { return !m_hasAttackSpots || m_freeAttackSpotCount > 0; } }

    public bool m_bValid = false;

    public bool Valid
    {
        get { return m_bValid; }
        set { m_bValid = value; }
    }

    /// <summary>
    /// Entry stored in the overlap database. IsPosInside tests xz distance to the target's live
    /// transform with a strict bound. With radius 2 and the target at the origin, (1,1) is inside
    /// because 2 &lt; 4.
    /// </summary>
    public class Marker : OverlapDatabase<Marker>.OverlapDBQuery
    {
        public Vector3 m_position;
        public NavTarget m_target;
        public float m_radius;
        private float m_radiusSqr;

        public Marker(NavTarget target, float radius)
        {
            m_target = target;
            m_radius = radius;
            m_radiusSqr = radius * radius;
        }

        public bool IsPosInside(Vector2 pos)
        {
            Vector3 targetPos = m_target.gameObject.transform.position;
            Vector2 target2D = new Vector2(targetPos.x, targetPos.z);
            return (pos - target2D).sqrMagnitude < m_radiusSqr;
        }

        public override float Bloat { get { return m_radius; } }
    }

    public static OverlapDatabase<Marker> OverlapDB
    {
        get
        {
            // Created lazily on first use and then shared.
            if (_s_overlapDB == null)
            {
                _s_overlapDB = new OverlapDatabase<Marker>(Vector3.zero, s_overlapDBMinInterval);
            }
            return _s_overlapDB;
        }
    }
    static OverlapDatabase<Marker> _s_overlapDB = null;

    Marker m_marker;
    OverlapDatabase<Marker>.Token m_markerToken;
    NavMesh m_navMesh;

    void ConstructMarker()
    {
        if (m_marker == null)
        {
            // The radius is captured once, so later changes to m_radius do not reach an existing
            // marker.
            m_marker = new Marker(this, m_radius);
        }
    }

    void AddToOverlapDB()
    {
        // The null-token check stops a second add when both OnEnable and Update call this.
        if (m_marker != null && m_markerToken == null)
        {
            Vector3 pos = gameObject.transform.position;
            Vector2 pos2D = new Vector2(pos.x, pos.z);

            m_marker.m_position = pos;
            m_markerToken = OverlapDB.Add(m_marker, pos2D, 0);
        }
    }

    void MoveInOverlapDB()
    {
        if (m_markerToken != null && m_marker != null)
        {
            Vector3 pos = gameObject.transform.position;
            // Only an exact change of position moves the entry and the spots.
            if (m_marker.m_position != pos)
            {
                Vector2 pos2D = new Vector2(pos.x, pos.z);
                OverlapDB.Move(m_markerToken, pos2D);
                m_marker.m_position = pos;
                if (m_attackSpots != null)
                {
                    NavMesh navMesh = Singleton<NavMesh>.Instance;
                    foreach (NavTargetAttackSpot spot in m_attackSpots)
                    {
                        spot.gameObject.transform.position = pos + spot.Offset;
                        // The new on-mesh flag takes effect when Update runs SpotEnableCheck.
                        spot.m_onNav = navMesh.OnMeshPoly(spot.gameObject.transform.position);
                    }
                }
            }
        }
    }

    void OnEnable()
    {
        ConstructMarker();
        AddToOverlapDB();
    }

    void OnDisable()
    {
        if (m_markerToken != null)
        {
            // Clearing the token lets the next OnEnable or Update add the marker again.
            OverlapDB.Remove(m_markerToken);
            m_markerToken = null;
        }
    }

    void OnDestroy()
    {
        if (m_attackSpots != null)
        {
            foreach (NavTargetAttackSpot spot in m_attackSpots)
            {
                if (spot != null)
                {
                    // The spots are separate scene objects, so they are destroyed explicitly with
                    // the target.
                    Destroy(spot.gameObject);
                }
            }
            m_attackSpots.Clear();
        }

        m_attackSpots = null;
        m_marker = null;
        m_markerToken = null;
        m_navMesh = null;
    }

    void OnLevelReady()
    {
        m_navMesh = Singleton<NavMesh>.Instance;
    }

	// Use this for initialization
	void Start()
	{
        m_navMesh = Singleton<NavMesh>.Instance;

        // The nav mesh may not be available yet; pick it up once the level is ready.
        if (m_navMesh == null)
        {
            LevelSetup.theLevel.AddLevelReadyDelegate(OnLevelReady);
        }
        
        ConstructMarker();

        if (m_hasAttackSpots)
        {
            m_attackSpots = new List<NavTargetAttackSpot>();
            const int numSpots = 6;
            for (int i = 0; i < numSpots; ++i)
            {
                // Spots sit every 60 degrees. For i=1 with distance 2, the angle is pi/3 and the
                // offset is (1, 0, 1.732).
                float angle = i / (float)(numSpots) * Mathf.PI * 2f;
                Vector3 offset = new Vector3(
                    Mathf.Cos(angle),
                    0f,
                    Mathf.Sin(angle)) * m_attackSpotDistance;

                GameObject spotObject = new GameObject("NavTargetArea");
                spotObject.transform.position = transform.position + offset;
                NavTargetAttackSpot spot = spotObject.AddComponent(typeof(NavTargetAttackSpot)) as NavTargetAttackSpot;
                spot.Offset = offset;
                spot.AttachToTarget(this);

                m_attackSpots.Add(spot);
            }
        }
	}

	// Update is called once per frame
	void Update()
	{
        // Nothing is updated until the nav mesh is known, because moving the spots queries it.
        if (m_navMesh == null)
        {
            return;
        }

        ConstructMarker();
        AddToOverlapDB();
        MoveInOverlapDB();

        if (m_attackSpots != null)
        {
            foreach (NavTargetAttackSpot spot in m_attackSpots)
            {
                spot.SpotEnableCheck();
            }
        }
    }

    public NavTargetAttackSpot ClosestFreeAttackSpot(Vector3 attackerPos)
    {
        if (!m_hasAttackSpots)
        {
            return null;
        }

        // The first enabled spot seeds the search. The method returns null when no spot is
        // enabled.
        float closestDistSqr = 0;
        NavTargetAttackSpot closestSpot = null;
        foreach (NavTargetAttackSpot spot in m_attackSpots)
        {
            if (!spot.SpotEnabled) continue;

            float distSqr = (spot.gameObject.transform.position - attackerPos).sqrMagnitude;
            if (closestSpot == null || distSqr < closestDistSqr)
            {
                closestDistSqr = distSqr;
                closestSpot = spot;
            }
        }

        return closestSpot;
    }

    public List<GameObject> GetSurroundingAttackers()
    {
        // A new list each call, empty when there are no spots.
        List<GameObject> attackers = new List<GameObject>();
        if (m_attackSpots == null)
        {
            return attackers;
        }
        foreach (NavTargetAttackSpot spot in m_attackSpots)
        {
            if (spot.m_claimer != null)
            {
                attackers.Add(spot.m_claimer);
            }
        }
        return attackers;
    }
}
