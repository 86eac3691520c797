/*
 * Turns serialized navigation-mesh arrays into runtime polygons with edges and wall data, indexes
 * them in a 2D KD tree, and answers spatial queries on them: which polygon holds a point, the
 * nearest polygon, the closest on-mesh point, line of sight, single-polygon walking steps and
 * box-collider containment. ConstructPolys runs as a coroutine from Start and fills _m_polyList,
 * _m_polyTree and the nav/world matrices. Queries that use PolyList or PolyTree need that build to
 * have finished, and scheduled requests are skipped until the tree exists. Path requests wait in a
 * Scheduler, and Update runs a few of them per frame: each one pulls a PathRequest from its
 * callback, resolves it through Wander or NavPath.SetDest and reports a PathResult. Positions go
 * into the mesh's local space with ToNav before tests and come back with ToWorld, and tree lookups
 * use only x and z.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class NavMesh : Singleton<NavMesh>
{
    /// <summary>
    /// Vertex positions in the mesh's local space; edges refer to them by index.
    /// </summary>
    [HideInInspector][SerializeField] public List<Vector3> m_meshVerts;
    /// <summary>
    /// Shared edges; an edge with NO_POLY on either side is treated as a wall.
    /// </summary>
    [HideInInspector][SerializeField] public List<MeshEdge> m_meshEdges;
    /// <summary>
    /// Flattened per-polygon edge index lists, stored back to back in polygon order and read with a
    /// running cursor in ConstructPolys.
    /// </summary>
    [SerializeField][HideInInspector] public List<int> m_meshPolyEdgeIndices;
    /// <summary>
    /// Number of edges for each polygon; its length is the polygon count. Example: counts 3 and 4
    /// mean polygon 0 uses entries 0 to 2 of the index list and polygon 1 uses entries 3 to 6.
    /// </summary>
    [SerializeField][HideInInspector] public List<int> m_meshPolyEdgeCounts;
    /// <summary>
    /// Square table of first moves, read by FindMoveFrom at row startPoly and column endPoly.
    /// </summary>
    [HideInInspector][SerializeField] public List<int> m_firstMoveIndices;
    	
	/// <summary>
	/// Runtime polygons built by ConstructPolys; null until a build starts, and set back to null to
	/// force a new build.
	/// </summary>
	List<MeshPoly> _m_polyList = null;
	/// <summary>
	/// Tree of per-polygon xz bounds; stays null until ConstructPolys completes, which
	/// RunScheduledPath checks before doing any work.
	/// </summary>
	KDTree2D<int> _m_polyTree = null;	

	/// <summary>
	/// Identity until the build finishes, then set once from the transform; later moves of the
	/// object do not change it.
	/// </summary>
	Matrix4x4 m_toNav = Matrix4x4.identity;
	Matrix4x4 m_toWorld = Matrix4x4.identity;
	/// <summary>
	/// Scratch list for tree queries, shared by FindMeshPoly, FindMeshPolyNear and ColliderInside;
	/// each query clears it, so a caller must finish reading its own results before starting
	/// another query.
	/// </summary>
	List<Region<int>> _m_findPolyList = new List<Region<int>>();

	/// <summary>
	/// Dropping the runtime lists lets the next ConstructPolys rebuild them from the serialized
	/// data.
	/// </summary>
	void Reset()
	{
		_m_polyList = null;
		_m_polyTree = null;
	}

	#region version

	/// <summary>
	/// Compared in Awake with the serialized m_NavMeshVersion.
	/// </summary>
	public const int NM_VERSION = 10001;
	public int m_NavMeshVersion = NavMesh.NM_VERSION;

	#endregion
	        
    #region NV Mgr
    /// <summary>
    /// Initial capacity of the path scheduler.
    /// </summary>
    const int s_scheduleInitCap = 16;
    /// <summary>
    /// Most scheduled path requests that UpdateScheduler runs in one frame.
    /// </summary>
    const int s_scheduleConsume = 4;

    public enum PolyIDs
    {
        NO_POLY = -1,
    }

    public enum EdgeIDs
    {
        NO_EDGE = -1,
    }
    public enum MoveIDs
    {
        AT_DEST = -1,
        UNREACHABLE = -2
    }

    /// <summary>
    /// One step of a walk: a polygon, and the index of an edge within that polygon's own edge list
    /// rather than the global edge list.
    /// </summary>
    public struct NavStep
    {
        public int m_polyIdx;
        public int m_outEdgeIdx;

        public NavStep(int polyIdx, int outEdgeIdx)
        {
            m_polyIdx = polyIdx;
            m_outEdgeIdx = outEdgeIdx;
        }

        public enum NavStepIDs
        {
            NO_POLY = -1,
            NO_EDGE = -1,
        }

        public static readonly NavStep s_invalid = new NavStep((int)NavStepIDs.NO_POLY, (int)NavStepIDs.NO_EDGE);

        /// <summary>
        /// Only the polygon is checked; a real polygon with NO_EDGE marks a step that stays inside
        /// that polygon.
        /// </summary>
        public bool Invalid { get { return m_polyIdx == (int)NavStepIDs.NO_POLY; } }
    }

    public struct WalkResult
    {
        public NavStep m_fwdstep;
        public NavStep m_backstep;

        public WalkResult(NavStep fwdstep, NavStep backstep)
        {
            m_fwdstep = fwdstep;
            m_backstep = backstep;
        }

        public static WalkResult s_invalid = new WalkResult(NavStep.s_invalid, NavStep.s_invalid);

        /// <summary>
        /// True when both steps name the same polygon, which is what WalkNavMesh returns when no
        /// edge is crossed.
        /// </summary>
        public bool Terminal { get { return m_fwdstep.m_polyIdx == m_backstep.m_polyIdx; } }
    }

    /// <summary>
    /// Queue entry: the callback that builds the request when the entry runs, and the callback that
    /// receives the result.
    /// </summary>
    struct ScheduledPath
    {
        public PathReqCallback m_pathReqCallback;
        public PathCallback m_pathCallback;

        public ScheduledPath(PathReqCallback pathReqCallback, PathCallback pathCallback)
        {
            m_pathReqCallback = pathReqCallback;
            m_pathCallback = pathCallback;
        }
    }

    private const int _s_initNumWanderPos = 3;

    /// <summary>
    /// Candidate wander target in a neighbouring polygon, weighted by m_chance; m_move holds the
    /// edge crossed to reach it.
    /// </summary>
    struct WanderPos
    {
        public Vector3 m_pos;
        public float m_chance;
        public int m_poly;
        public int m_move;

        public WanderPos(Vector3 pos, float chance, int poly, int move)
        {
            m_pos = pos;
            m_chance = chance;
            m_poly = poly;
            m_move = move;
        }
    }

    /// <summary>
    /// Static scratch list reused by every Wander call.
    /// </summary>
    static List<WanderPos> _s_wanderPosList = new List<WanderPos>(_s_initNumWanderPos);

    Scheduler<ScheduledPath> _m_scheduler = null;
    /// <summary>
    /// Creates the scheduler on first access, so Schedule and Unschedule work even before Start has
    /// run.
    /// </summary>
    private Scheduler<ScheduledPath> Scheduler
    {
        get
        {
            if (_m_scheduler == null)
                StartScheduler();

            return _m_scheduler;
        }
    }

	public List<Vector3>		VertList	{ get { return m_meshVerts; } }
	public List<MeshEdge>		EdgeList	{ get { return m_meshEdges; } }
	public List<MeshPoly>		PolyList	{ get { return _m_polyList;	} }
	public KDTree2D<int>		PolyTree	{ get { return _m_polyTree; } }

    /// <summary>
    /// A mismatch only logs and shows an alert; loading carries on with the stored data.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        if (m_NavMeshVersion != NavMesh.NM_VERSION)
        {
            Debug.LogError("WARN: NavMesh - stored navmesh version != newest navmesh version!!  Reimport " + name);
            AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton("NavMesh ver mismatch", "reimport navmesh " + name, "DOH!");            
        }
    }

    /// <summary>
    /// Replaces any scheduler made earlier through the lazy property with a fresh one, then begins
    /// the polygon build.
    /// </summary>
    void Start ()
    {
        StartScheduler();

        StartCoroutine(ConstructPolys());
	}

    /// <summary>
    /// If we failed earlier due to being in transit, we can try again
    /// </summary>
    public void Rebuild()
    {
        // ConstructPolys does nothing while _m_polyList is set, so this only rebuilds after
        // OnDisable has cleared the list.
        if (!m_bBuildingPolys)
        {
            StartCoroutine(ConstructPolys());
        }
    }

    void OnDisable()
    {
        // deactivating the object stops the build, so Rebuild starts it over
        if (m_bBuildingPolys && !gameObject.active)
        {
            m_bBuildingPolys = false;
            _m_polyList = null;
        }
    }

    void Update()
    {
        UpdateScheduler();
    }

    void LateUpdate()
    {
        // Skips the update when NavBlocker has no overlap database.
        if (NavBlocker.OverlapDB != null)
            NavBlocker.OverlapDB.UpdateOverlaps();
    }

    public void StartScheduler()
    {
        // Discards the previous scheduler together with all its queued entries.
        _m_scheduler = new Scheduler<ScheduledPath>(s_scheduleInitCap);
    }

    public delegate PathRequest PathReqCallback();
    public delegate void PathCallback(PathResult result);
    public enum PathReqResult
    {
        SUCCESS,
        FAIL,
        KEEP
    }
    public enum PathReqType
    {
        DEST,
        WANDER,
        KEEP,
        ALT
    }

    public struct PathRequest
    {
        public PathReqType m_type;
        public Vector3 m_start;
        public Vector3 m_dest;
        public NavPath m_path;
    }

    /// <summary>
    /// Runs the request at once, outside the queue and its per-frame limit; it still does nothing
    /// until the tree is built.
    /// </summary>
    public void EmergencyNeedPath(PathReqCallback pathReqCallback, PathCallback pathCallback)
    {
        Debug.Log("NavMesh: EmergencyNeedPath");
        RunScheduledPath(new ScheduledPath(pathReqCallback, pathCallback));
    }

    /// <summary>
    /// Returns the token that Unschedule takes to remove the entry.
    /// </summary>
    public ScheduleToken Schedule (PathReqCallback pathReqCallback, PathCallback pathCallback)
    {
		Scheduler<ScheduledPath> scheduler = Scheduler;

		if (scheduler == null)
        {		
			Debug.Log("Something went wrong.  Trying to Schedule w/ no m_scheduler");
            return null;
        }

        ScheduledPath scheduledPath = new ScheduledPath(pathReqCallback, pathCallback);
        ScheduleToken token = scheduler.Add(scheduledPath);
				
		return token;	
    }

    public void Unschedule(ScheduleToken token)
    {
        Scheduler<ScheduledPath> scheduler = Scheduler;

        if (scheduler == null)
        {
            Debug.Log("Something went wrong.  Trying to Schedule w/ no m_scheduler");
            return;
        }

        scheduler.Remove(token);
    }

    public void UpdateScheduler()
    {
        Scheduler<ScheduledPath> scheduler = Scheduler;
        // Runs up to s_scheduleConsume entries and stops early when nothing is pending; with 10
        // entries pending, 4 run this frame.
        for (int s = s_scheduleConsume; s > 0 && scheduler.Pending; --s)
        {
            RunScheduledPath(scheduler.CycleSchedule());
        }
    }

    void RunScheduledPath(ScheduledPath scheduledPath)
    {
        // Before the tree exists, the entry is dropped without calling the result callback.
        if (scheduledPath.m_pathReqCallback == null || _m_polyTree == null)
            return;

        PathRequest request = scheduledPath.m_pathReqCallback();
        // KEEP is reported when the request has no path or asks to keep the current one.
        PathReqResult result = PathReqResult.KEEP;
        if (request.m_path != null && request.m_type != PathReqType.KEEP)
        {
            // Wander gets a unit direction from start toward m_dest; DEST and ALT both go to
            // SetPathDest.
            bool found = (request.m_type == PathReqType.WANDER)
                ? Wander(request.m_path, request.m_start, (request.m_dest - request.m_start).normalized)
                : SetPathDest(request.m_path, request.m_dest);
            result = found ? PathReqResult.SUCCESS : PathReqResult.FAIL;
        }

        if (scheduledPath.m_pathCallback != null)
            scheduledPath.m_pathCallback(new PathResult(request, result));
    }

    /// <summary>
    /// Success means NavPath.SetDest found a polygon for the destination.
    /// </summary>
    static bool SetPathDest(NavPath path, Vector3 dest)
    {
        path.SetDest(dest);
        return path.m_destPolyIdx != (int)PolyIDs.NO_POLY;
    }	
    #endregion

    /// <summary>
    /// Signed xz cross product, whose sign tells which side of a the vector b lies on. Example:
    /// a=(1,0,0) and b=(0,0,1) give 0*0 - 1*1 = -1.
    /// </summary>
    static public float FCross(Vector3 a, Vector3 b)
    {
        return a.z * b.x - a.x * b.z;
    }

    public Vector3 ToWorld(Vector3 a)
    {
        return m_toWorld.MultiplyPoint3x4(a);
    }

    public Vector3 ToNav(Vector3 a)
    {
        return m_toNav.MultiplyPoint3x4(a);
    }

    /// <summary>
    /// Drops y, so the KD tree works in the xz plane.
    /// </summary>
    public Vector2 ToTree(Vector3 a)
    {
        return new Vector2(a.x, a.z);
    }

    /// <summary>
    /// Imported NavMesh has too much "stuff" to be accessed quickly at runtime
    /// This function pulls out just the things we need.
    /// </summary>
    IEnumerator ConstructPolys()
    {
		// Builds only when no list exists; OnDisable resets the list to allow a restart.
		if (_m_polyList == null)
		{
			// Set before the first yield, so Rebuild does not start a second coroutine.
			m_bBuildingPolys = true;

			int numPolys = m_meshPolyEdgeCounts.Count;            
			List<Region<int>> regions = new List<Region<int>>();            
			// Maps each vertex index to the wall edges touching it; filled in the first pass and
			// read in the second.
			Dictionary<int, List<int>> wallsDict = new Dictionary<int, List<int>>();


			_m_polyList = new List<MeshPoly>(numPolys);

			float startTime = Time.time;
			// Running cursor into m_meshPolyEdgeIndices; it advances once per edge across all
			// polygons.
			int m = 0;
			for (int i = 0; i < numPolys; ++i)
			{
				#region iterative load
				// Yields a frame once Time.time is more than 0.15 seconds past the last yield; the
				// same check repeats in the later loops.
				if ((Time.time - startTime) > .15f)
				{
					yield return true;
					startTime = Time.time;
				}
				#endregion

				// xz bounds of the polygon, inserted into the tree as its region.
				Bounds2D bounds = new Bounds2D(false);

				int numEdges = m_meshPolyEdgeCounts[i];
				MeshPoly mp = new MeshPoly();
				mp.m_edges = new List<MeshPoly.Edge>(numEdges);
				mp.m_verts = new List<MeshPoly.Vert>(numEdges);
				mp.m_walls = new List<MeshPoly.Wall>();

				for (int j = 0; j < numEdges; ++j)
				{
					int edgeIndex = m_meshPolyEdgeIndices[m];
					MeshEdge me = m_meshEdges[edgeIndex];					
					bool wall = (me.m_fromPoly == (int)PolyIDs.NO_POLY || me.m_toPoly == (int)PolyIDs.NO_POLY);
					// v is this polygon's starting vertex of the edge and ov is its far end,
					// chosen by which side of the edge the polygon is on; so vertex j is the start
					// of edge j.
					Vector3 v = (i == me.m_fromPoly) ? m_meshVerts[me.m_fromVert] : m_meshVerts[me.m_toVert];
					Vector3 ov = (i == me.m_fromPoly) ? m_meshVerts[me.m_toVert] : m_meshVerts[me.m_fromVert];
					Vector3 ov_v = ov - v;
					Vector2 ov_v2d = new Vector2(ov_v.x, ov_v.z);

					// Both endpoints record the wall edge, so a vertex on a simple boundary ends
					// up with two entries.
					if (wall)
					{
						if (!wallsDict.ContainsKey(me.m_fromVert))
							wallsDict[me.m_fromVert] = new List<int>();

						if (!wallsDict.ContainsKey(me.m_toVert))
							wallsDict[me.m_toVert] = new List<int>();

						wallsDict[me.m_fromVert].Add(edgeIndex);
						wallsDict[me.m_toVert].Add(edgeIndex);
					}

					// The 2D length is passed so that Edge can keep its reciprocal.
					mp.m_edges.Add(new MeshPoly.Edge(this, i, m_meshPolyEdgeIndices[m], wall, ov_v2d.magnitude));
					mp.m_verts.Add(new MeshPoly.Vert(v));
					Vector2 v2D = ToTree(v);	
					bounds.Add(v2D);
					++m;
				}
				// Only the first three vertices are checked.
				mp.Verify();
				_m_polyList.Add(mp);
				regions.Add(new Region<int>(bounds, i));
			}

			// Second pass: builds each polygon's wall list from the shared wall edges at its
			// corners, once every polygon exists.
			for (int i = 0; i < numPolys; ++i)
			{
				#region iterative load
				if ((Time.time - startTime) > .15f)
				{
					yield return true;
					startTime = Time.time;
				}
				#endregion

				MeshPoly npp = _m_polyList[i];
				// Wall edges chosen at the previous corner and at the first corner, used to avoid
				// adding the same wall twice where consecutive corners share it.
				int firstWallEdgeIdx0 = -1;
				int lastWallEdgeIdx1 = -1;
				List<int> wallEdgeIndices = new List<int>();
				
				for (int j = 0; j < npp.m_edges.Count; ++j)
				{
					#region iterative load
					if ((Time.time - startTime) > .15f)
					{
						yield return true;
						startTime = Time.time;
					}
					#endregion

					int edgeIndex = npp.m_edges[j].Index;
					MeshEdge me = m_meshEdges[edgeIndex];

					int vertIndex = (i == me.m_fromPoly) ? me.m_fromVert : me.m_toVert;
                    // Vertices without any wall edge are logged and skipped.
                    if (!wallsDict.ContainsKey(vertIndex))
                    {
						Debug.LogWarning("NavMesh: encountered vertIndex " + vertIndex + " not in walls Dictionary");
                    }
					else
					{
                        List<int> walls = wallsDict[vertIndex];

                        Vector3 vpos = npp.m_verts[j].m_pos;

						// A boundary vertex normally touches exactly two wall edges; with more,
						// only the first two are used, and with fewer the corner is skipped.
						if (walls.Count != 0 && walls.Count != 2)
							Debug.Log("Unusual number of walls at vert " + vertIndex + ". Probably an incorrect vert collapse. Wall Count = " + walls.Count);
						if (walls.Count < 2)
							continue;
						MeshPoly.Wall wall0 = new MeshPoly.Wall();
						MeshPoly.Wall wall1 = new MeshPoly.Wall();
						Vector3 otherWallPos0 = Vector3.zero;
						Vector3 otherWallPos1 = Vector3.zero;
						int wallEdgeIdx0 = -1;
						int wallEdgeIdx1 = -1;

						for (int k = 0; k < 2; ++k)
						{
							int wallEdgeIdx = walls[k];
							MeshEdge we = m_meshEdges[wallEdgeIdx];
							Vector3 ov_v = m_meshVerts[we.m_toVert] - m_meshVerts[we.m_fromVert];
							Vector2 ov_v2d = new Vector2(ov_v.x, ov_v.z);
							float wallLen2d = ov_v2d.magnitude;
							// Perpendicular to the wall in xz, flipped when the edge's from
							// polygon is set, then scaled to unit length.
							Vector2 inward = new Vector2(-ov_v2d.y, ov_v2d.x);
							bool neg = (we.m_fromPoly != (int)PolyIDs.NO_POLY);
							if (neg)
								inward = -inward;
							inward *= 1.0f / wallLen2d;
							// The length becomes negative depending on whether this corner is the
							// edge's to or from vertex and on which side the polygon lies; Along
							// and OtherPos use this sign.
							if ((neg && vertIndex != we.m_toVert) ||
								(!neg && vertIndex == we.m_toVert))
								wallLen2d = -wallLen2d;
							if (k == 0)
							{
								wall0 = new MeshPoly.Wall(vpos, inward, wallLen2d);
								wallEdgeIdx0 = wallEdgeIdx;
								// otherWallPos is the wall's far end as seen from this corner.
								otherWallPos0 = (vertIndex == we.m_toVert) ? m_meshVerts[we.m_fromVert] : m_meshVerts[we.m_toVert];
							}
							else
							{
								wall1 = new MeshPoly.Wall(vpos, inward, wallLen2d);
								wallEdgeIdx1 = wallEdgeIdx;
								otherWallPos1 = (vertIndex == we.m_toVert) ? m_meshVerts[we.m_fromVert] : m_meshVerts[we.m_toVert];
							}							
						}
						MeshPoly.Vert vert = npp.m_verts[j];
						// Unit bisector of the two inward normals.
						Vector2 half = wall0.m_inward + wall1.m_inward;
						half.Normalize();
						Vector3 wp0_vp = otherWallPos0 - vert.m_pos;
						Vector3 wp1_vp = otherWallPos1 - vert.m_pos;

						Vector3 halfV3 = new Vector3(half.x, 0.0f, half.y);
						// wp0 right of wp1 switch  
						if (FCross(wp0_vp, halfV3) > 0.0f)
						{
							MeshPoly.Wall tw = wall0;
							wall0 = wall1;
							wall1 = tw;

							int ti = wallEdgeIdx0;
							wallEdgeIdx0 = wallEdgeIdx1;
							wallEdgeIdx1 = ti;

							Vector3 tv = wp0_vp;
							wp0_vp = wp1_vp;
							wp1_vp = tv;
						}

						// Skips wall0 when the previous corner already added the same edge as its
						// wall1.
						bool addleft = (wallEdgeIdx0 != lastWallEdgeIdx1);
						// At the last corner, wall1 is skipped if the first corner added it as
						// wall0, which closes the loop without a duplicate.
						bool addright = (j != npp.m_edges.Count - 1 || wallEdgeIdx1 != firstWallEdgeIdx0);

						if (addleft)
						{
							npp.m_walls.Add(wall0);
							wallEdgeIndices.Add(wallEdgeIdx0);
						}

						// A corner wall along the bisector is added only when the two far ends
						// give a positive cross; its reverse flags record which neighbouring walls
						// were skipped.
						if (FCross(wp0_vp, wp1_vp) > 0.0f)
						{
							npp.m_walls.Add(new MeshPoly.Wall(vpos, half, !addleft, !addright));
						}

						if (addright)
						{
							npp.m_walls.Add(wall1);
							wallEdgeIndices.Add(wallEdgeIdx1);
						}

						lastWallEdgeIdx1 = wallEdgeIdx1;

						if (j == 0)
							firstWallEdgeIdx0 = wallEdgeIdx0;
					}
				}

				_m_polyList[i] = npp;

				// Logs once per polygon if any wall edge index repeats; the lists are kept either
				// way, and setting j to Count ends the outer loop.
				for (int j = 0; j < wallEdgeIndices.Count; ++j)
				{
					for (int k = j + 1; k < wallEdgeIndices.Count; ++k)
					{
						if (wallEdgeIndices[j] == wallEdgeIndices[k])
						{
							#region iterative load
							if ((Time.time - startTime) > .15f)
							{
								yield return true;
								startTime = Time.time;
							}
							#endregion

							Debug.Log("Duplicate walls");
							j = wallEdgeIndices.Count;
							break;
						}
					}
				}
			}
			// The tree is built only after all polygons exist, so queries see either a complete
			// index or none.
			_m_polyTree = new KDTree2D<int>();
			_m_polyTree.Create(regions);
			m_toNav = gameObject.transform.worldToLocalMatrix;
			m_toWorld = gameObject.transform.localToWorldMatrix;

			m_bBuildingPolys = false;
		}
	}
    bool m_bBuildingPolys = false; 

    /// <summary>
    /// Returns true when the box centre is on the mesh and no nearby wall edge overlaps the box in
    /// xz. Nearby polygons are those whose bounds fall within the box's xz half-diagonal of its
    /// centre. Each of their wall edges is tested in the collider's local space with
    /// separating-axis checks on the box's x and z axes and on the edge's perpendicular. Any wall
    /// edge that none of these checks separates makes the result false.
    /// </summary>
    public bool ColliderInside(BoxCollider collider)
    {
        Vector3 e = collider.size / 2;
        Vector3 cpos = ToNav(collider.gameObject.transform.TransformPoint(collider.center));

		// Called before filling _m_findPolyList, because FindMeshPoly clears that same list.
		int cidx = FindMeshPoly(cpos);
		if (cidx < 0)			
			return false;
		

        // Half-diagonal in xz. Example: size (2,1,2) gives e=(1,0.5,1) and a radius of about
        // 1.414.
        float extent = Mathf.Sqrt(e.x * e.x + e.z * e.z);

        _m_findPolyList.Clear();
        PolyTree.Find(_m_findPolyList, new Vector2(cpos.x, cpos.z), extent);

        foreach (Region<int> r in _m_findPolyList)
        {
			MeshPoly mp = PolyList[r.m_item];
			foreach (MeshPoly.Edge me in mp.m_edges)
            {
                if (!me.Wall)
                    continue;

                // Despite its name, this holds the edge direction, taken into the collider's local
                // space.
                Vector3 localNormal = collider.gameObject.transform.InverseTransformDirection(transform.TransformDirection(me.m_edgeDir));
                Vector3 localMid = collider.gameObject.transform.InverseTransformPoint(ToWorld(me.m_mid));
                Vector3 dtr = localMid - collider.center;

                // Box x axis: the two are separated when the midpoint offset exceeds the box
                // half-width plus the edge's half-length projected onto x.
                if (Mathf.Abs(dtr.x) > e.x + me.m_len / 2.0f * Math.Abs(localNormal.x))
                    continue;

                if (Mathf.Abs(dtr.z) > e.z + me.m_len / 2.0f * Math.Abs(localNormal.z))
                    continue;

                // r2 is the box's half-extent across the edge, and r3 is the centre's distance
                // from the edge line.
                float r2 = (e.x * Math.Abs(localNormal.z) +
                            e.z * Math.Abs(localNormal.x));

                float r3 = Mathf.Abs(dtr.x * localNormal.z - dtr.z * localNormal.x);

                if (r3 > r2)
                    continue;

                return false;
            }
        }

        return true;
    }

    public bool OnMeshPoly(Vector3 pos)
    {
        Vector3 proj = ToNav(pos);
		int polyIndex = FindMeshPoly(proj);
		return polyIndex != (int)NavMesh.PolyIDs.NO_POLY;
    }

    /// <summary>
    /// Candidates come from tree regions containing the point; the first one whose exact inside
    /// test passes is returned, in the tree's result order.
    /// </summary>
    public int FindMeshPoly(Vector3 proj)
    {
        List<MeshPoly> pl = PolyList;

		Vector2 a = ToTree(proj);

		_m_findPolyList.Clear();
		PolyTree.Find(_m_findPolyList, a);

		for (int i = 0; i < _m_findPolyList.Count; ++i)
		{
			int j = _m_findPolyList[i].m_item;

			MeshPoly mpi = pl[j];
			if (mpi.IsPosInside(proj))
				return j;
		}

        return (int)PolyIDs.NO_POLY;
    }

	#region FindClosestMeshPoly
	/// <summary>
	/// Returns pos itself when it is already on a polygon or when no polygon lies within 100 units;
	/// otherwise returns the closest point on the nearest polygon, converted back to world space.
	/// </summary>
	public Vector3 ClosestOnMesh(Vector3 pos)
	{
		Vector3 proj = ToNav(pos);

		if (FindMeshPoly(proj) >= 0)
			return pos;

		const float tolerance = 100.0f;
			
		int polyIndex = FindMeshPolyNear(proj, tolerance);
		if (polyIndex < 0)
			return pos;

		MeshPoly meshPoly = PolyList[polyIndex];
		Vector3 closestPoint = meshPoly.ClosestToPos(proj);
		return ToWorld(closestPoint);
	}

    /// <summary>
    /// Among polygons whose tree regions lie within tolerance, picks the lowest DistToPos; ties
    /// keep the earlier candidate, and -1 means none was found.
    /// </summary>
    public int FindMeshPolyNear(Vector3 proj, float tolerance)
    {
        List<MeshPoly> pl = PolyList;

        Vector2 a = ToTree(proj);

        _m_findPolyList.Clear();
        PolyTree.Find(_m_findPolyList, a, tolerance);

        int polyIndex = -1;
        float dist = 0.0f;
        for (int i = 0; i < _m_findPolyList.Count; ++i)
        {
            int j = _m_findPolyList[i].m_item;

			MeshPoly mpi = pl[j];
			float thisDist = mpi.DistToPos(proj);
			if (polyIndex < 0 || thisDist < dist)
			{
				polyIndex = j;
				dist = thisDist;
			}
        }
		return polyIndex;
    }
	#endregion
			
    /// <summary>
    /// Reads the row-major table: with 10 polygons, start 3 and end 7 read entry 37. The stored
    /// value is returned unchanged.
    /// </summary>
    public int FindMoveFrom(int startPoly, int endPoly)
    {
        int numPolys = PolyList.Count;

        int ind = numPolys * startPoly + endPoly;
        return m_firstMoveIndices[ind];
    }

    /// <summary>
    /// Picks a random target in a neighbouring polygon, favouring those in dir, and sets it on
    /// path. Each non-wall edge adds one candidate with weight dot(direction to candidate, dir) +
    /// 1.1, which lies between 0.1 and 2.1 for a unit dir, so every neighbour stays possible.
    /// Example: one neighbour straight ahead (2.1) and one behind (0.1) are chosen about 95% and 5%
    /// of the time. Returns false only when start is not on a polygon.
    /// </summary>
    public bool Wander(NavPath path, Vector3 start, Vector3 dir)
    {
        Vector3 proj = ToNav(start);
        int startPolyIdx = FindMeshPoly(proj);

        if (startPolyIdx != (int)PolyIDs.NO_POLY)
        {
			List<MeshPoly> pl = PolyList;
			List<MeshEdge> el = EdgeList;

			MeshPoly p = pl[startPolyIdx];
			float totalChance = 0.0f;
            _s_wanderPosList.Clear();
            for (int i = 0; i < p.m_edges.Count; ++i)
            {
                MeshPoly.Edge j = p.m_edges[i];
                if (!j.Wall)
                {
                    int edgeIdx = j.Index;
                    MeshEdge e = el[edgeIdx];
                    // lead is the polygon on the other side of the edge.
                    int lead = (e.m_fromPoly == startPolyIdx) ? e.m_toPoly : e.m_fromPoly;
                    MeshPoly lp = pl[lead];
                    Vector3 rpos = lp.GetRandomPos();
                    Vector3 rdir = rpos - proj;
                    rdir.Normalize();
					float chance = Vector3.Dot(rdir, dir) + 1.1f;
                    _s_wanderPosList.Add(new WanderPos(rpos, chance, lead, edgeIdx));
                    totalChance += chance;
                }
            }
            Vector3 wanderPos = Vector3.zero;
            int wanderMove = (int)MoveIDs.AT_DEST;

            if (totalChance > 0.0f)
            {
                // Walks the cumulative weights until the random value is used up.
                float randchance = UnityEngine.Random.Range(0.0f, totalChance);
                for (int i = 0; i < _s_wanderPosList.Count; ++i)
                {
                    WanderPos o = _s_wanderPosList[i];
                    randchance -= o.m_chance;

                    if (randchance <= 0.0f)
                    {
                        wanderPos = o.m_pos;
                        wanderMove = o.m_move;
                        break;
                    }
                }
            }

            // Used when there are no neighbours, and also when rounding leaves randchance above
            // zero after the last candidate.
            if (wanderMove == (int)MoveIDs.AT_DEST)
            {
				wanderPos = p.GetRandomPos();
				
            }
			
            Vector3 result = ToWorld(wanderPos);
            path.SetDest(result);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Finds the edge of polyIdx through which a straight move from proj toward desiredProj leaves.
    /// Edge iv0 runs from vertex iv0 to vertex iv1; wall edges, and edges with desiredProj on the
    /// wrong side of their normal, are ignored. Among the rest, the edge with the smallest crossing
    /// parameter is kept. The back step names the same edge by its index in the neighbour's list.
    /// When no edge is crossed, both steps stay in polyIdx with NO_EDGE.
    /// </summary>
    public WalkResult WalkNavMesh(int polyIdx, Vector3 proj, Vector3 desiredProj)
    {
        if (proj == desiredProj)
        {
            return new WalkResult(new NavStep(polyIdx, (int)EdgeIDs.NO_EDGE), new NavStep(polyIdx, (int)EdgeIDs.NO_EDGE));
        }
        List<MeshPoly> pl = PolyList;
        List<MeshEdge> el = EdgeList;

        MeshPoly p = pl[polyIdx];
        Vector3 delta = desiredProj - proj;
        List<MeshPoly.Vert> verts = p.m_verts;
        List<MeshPoly.Edge> pedges = p.m_edges;
        int leveredge = (int)EdgeIDs.NO_EDGE;
        float leveredgeDist = 0.0f;
        int ic = verts.Count;
        for (int iv1 = 0; iv1 < ic; ++iv1)
        {
            int iv0 = (iv1 + ic - 1) % ic;
            if (pedges[iv0].Wall)
                continue;

            Vector3 v0 = verts[iv0].m_pos;
            Vector3 v1 = verts[iv1].m_pos;

            Vector3 normal = new Vector3(v1.z - v0.z, 0.0f, v0.x - v1.x);
            if (Vector3.Dot(normal, desiredProj - v0) < 0.0f)
            {
                continue;
            }
            float ndotd = Vector3.Dot(delta, normal);
            if (ndotd == 0.0f)
                continue;
            // Fraction of delta at which the move meets the edge line: 0 at proj, 1 at
            // desiredProj.
            float dist = Vector3.Dot(normal, v0 - proj) / ndotd;

            if (leveredge != (int)EdgeIDs.NO_EDGE && dist > leveredgeDist)
                continue;
            leveredge = iv0;
            leveredgeDist = dist;
        }
        if (leveredge == (int)EdgeIDs.NO_EDGE)
        {
            return new WalkResult(new NavStep(polyIdx, (int)EdgeIDs.NO_EDGE), new NavStep(polyIdx, (int)EdgeIDs.NO_EDGE));
        }

        int edge = pedges[leveredge].Index;
        MeshEdge e = el[edge];
        int rpindex = polyIdx != e.m_fromPoly ? e.m_fromPoly : e.m_toPoly;
        int edgeindex = (int)EdgeIDs.NO_EDGE;

        MeshPoly rp = pl[rpindex];
        List<MeshPoly.Edge> redges = rp.m_edges;
        int ir = redges.Count;
        // Linear search for the shared edge in the neighbour's list; the result stays NO_EDGE if
        // the edge is absent.
        for (int j = 0; j < ir; ++j)
        {
            MeshPoly.Edge re = redges[j];
            if (re.Index == edge)
            {
                edgeindex = j;
                break;
            }
        }
        return new WalkResult(new NavStep(polyIdx, leveredge), new NavStep(rpindex, edgeindex));
    }

    /// <summary>
    /// Returns true when the segment is blocked, meaning losStart is off the mesh or the walk
    /// reaches a wall edge. It moves from polygon to polygon through the edge with the smallest
    /// crossing parameter toward b. When no edge qualifies, b lies in the current polygon and the
    /// result is false.
    /// </summary>
    public bool LosIntersect(Vector3 losStart, Vector3 losEnd)
    {
        Vector3 a = ToNav(losStart);
        Vector3 b = ToNav(losEnd);

        Vector3 apb = b - a;
        int startpi = FindMeshPoly(a);
        if (startpi == (int)PolyIDs.NO_POLY)
        {
            return true;
        }

        List<MeshPoly> pl = PolyList;
        List<MeshEdge> el = EdgeList;
        int pi = startpi;
        while (true)
        {
            MeshPoly p = pl[pi];
            List<MeshPoly.Vert> verts = p.m_verts;
            List<MeshPoly.Edge> edges = p.m_edges;

            int levedge = (int)EdgeIDs.NO_EDGE;
            float leveng = 0.0f;
            int ic = verts.Count;
            for (int iv1 = 0; iv1 < ic; ++iv1)
            {
                MeshPoly.Edge edge = edges[iv1];
                Vector3 v0 = edge.m_v0;
                Vector3 v1 = edge.m_v1;

                Vector3 norm;
                norm.x = v1.z - v0.z;
                norm.z = v0.x - v1.x;
                norm.y = 0.0f;

                // Only edges with b on the side that -norm points to are considered.
                if (Vector3.Dot(-norm, b - v0) < 0.0f)
                    continue;

                float ndotd = Vector3.Dot(apb, norm);
                // Near-parallel edges are skipped to avoid dividing by almost zero.
                if (Mathf.Abs(ndotd) < 0.00001f)
                    continue;
                float eng = Vector3.Dot(norm, v0 - a) / ndotd;
                if (levedge >= 0 && eng > leveng)
                    continue;
                levedge = iv1;
                leveng = eng;
            }
            if (levedge < 0)
            {
                return false;
            }

            if (edges[levedge].Wall)
            {
                return true;
            }

            MeshEdge e = el[edges[levedge].Index];
            // Continues in the polygon on the other side of the chosen edge.
            int npi = pi != e.m_fromPoly ? e.m_fromPoly : e.m_toPoly;
            pi = npi;
        }
    }
	#region dataStuff
	/// <summary>
	/// Serialized edge: its two vertex indices and the polygons on each side, with NO_POLY on a
	/// boundary.
	/// </summary>
	[System.Serializable]
	public class MeshEdge
	{
		public int m_fromVert;
		public int m_toVert;
		public int m_fromPoly;
		public int m_toPoly;
		public float m_distance;
	}
	#endregion
    #region Classes
    public class MeshPoly
    {
        /// <summary>
        /// Edge as seen from one polygon: m_v0 is that polygon's start vertex, so the same mesh
        /// edge runs in opposite directions in its two polygons.
        /// </summary>
        public struct Edge
        {
            /// <summary>
            /// Edge index shifted left one bit, with the wall flag in bit 0. Example: index 5 as a
            /// wall stores 11; Index gives 5 and Wall gives true.
            /// </summary>
            private int m_data;

            public float m_1_len2d;
            public Vector3 m_v0;
            public Vector3 m_v1;
            public Vector3 m_mid;
            public float m_len;

            /// <summary>
            /// Unit xz direction from m_v0 to m_v1; Min and Max are the positions of the two ends
            /// along it.
            /// </summary>
            public Vector3 m_edgeDir;
            public float m_edgeDirMin;
            public float m_edgeDirMax;

            /// <summary>
            /// Perpendicular in xz, with m_normalDist as its offset, so Dot(m_normal, p) -
            /// m_normalDist is the signed distance from the edge line; MeshPoly treats a positive
            /// value as outside.
            /// </summary>
            public Vector3 m_normal;
            public float m_normalDist;

            public Edge(NavMesh nm, int polyIdx, int index, bool wall, float len2d)
            {
                m_data = (index << 1) | (wall ? 1 : 0);
                m_1_len2d = 1.0f / len2d;

                MeshEdge me = nm.EdgeList[index];
                Vector3 v0 = nm.m_meshVerts[me.m_fromPoly == polyIdx ? me.m_fromVert : me.m_toVert];
                Vector3 v1 = nm.m_meshVerts[me.m_fromPoly != polyIdx ? me.m_fromVert : me.m_toVert];

                m_edgeDir = v1 - v0;
                m_edgeDir.y = 0.0f;
                m_edgeDir.Normalize();

                m_edgeDirMin = Vector3.Dot(m_edgeDir, v0);
                m_edgeDirMax = Vector3.Dot(m_edgeDir, v1);

                m_normal.x = -m_edgeDir.z;
                m_normal.z = m_edgeDir.x;
                m_normal.y = 0.0f;

                m_normalDist = Vector3.Dot(m_normal, v0);

                m_v0 = v0;
                m_v1 = v1;
                m_mid = (m_v0 + m_v1) * 0.5f;
                // Equals the edge's xz length, since m_edgeDir is horizontal.
                m_len = m_edgeDirMax - m_edgeDirMin;
            }

            public int Index { get { return m_data >> 1; } }
            public bool Wall { get { return (m_data & 0x1) == 0x1; } }
        }

        /// <summary>
        /// Wall segment or corner of a polygon: m_inward is a unit normal to the wall, and the sign
        /// of m_len2d gives the direction along it. Bit 0 of m_data marks a corner made at a
        /// vertex, and bits 1 and 2 hold its reverse flags.
        /// </summary>
        public class Wall
        {
            public Vector3 m_pos;
            public Vector2 m_inward;
            public float m_len2d;
            private int m_data;

            public Wall() { }
            public Wall(Vector3 pos, Vector2 inward, float len2d)
            {
                m_pos = pos;
                m_inward = inward;
                m_len2d = len2d;
                m_data = 0;
            }
            public Wall(Vector3 pos, Vector2 inward, bool revleft, bool revright)
            {
                m_pos = pos;
                m_inward = inward;
                m_len2d = 0.0f;
                m_data = (revleft ? 0x2 : 0) | (revright ? 0x4 : 0) | 0x1;
            }

            public bool IsVert { get { return (m_data & 0x1) == 0x1; } }
            /// <summary>
            /// Unit direction along the wall: the inward normal rotated a quarter turn and signed
            /// by m_len2d.
            /// </summary>
            public Vector2 Along
            {
                get
                {
                    Vector2 al = new Vector2(m_inward.y, -m_inward.x);
                    return al*Mathf.Sign(m_len2d);
                }
            }
            /// <summary>
            /// The wall's other end, m_len2d along the rotated normal from m_pos.
            /// </summary>
            public Vector3 OtherPos
            {
                get
                {
                    Vector3 al = new Vector3(m_inward.y, 0.0f, -m_inward.x);
                    return m_pos + al * m_len2d;
                }
            }
            public bool ReverseLeft { get { return (m_data & 0x2) == 0x2; } }
            public bool ReverseRight { get { return (m_data & 0x4) == 0x4; } }
        }

        public struct Vert
        {
            public Vector3 m_pos;

            public Vert(Vector3 pos)
            {
                m_pos = pos;
            }
        }

        public List<MeshPoly.Edge>  m_edges;
        public List<MeshPoly.Vert>  m_verts;
        public List<MeshPoly.Wall>  m_walls;

        /// <summary>
        /// Treats the polygon as convex: the point is inside unless it lies on the positive FCross
        /// side of some edge, and points exactly on an edge count as inside. Only x and z matter.
        /// </summary>
        public bool IsPosInside(Vector3 proj)
        {
            List<MeshPoly.Vert> verts = m_verts;
            Vector3 p = verts[verts.Count - 1].m_pos;
            int nc = verts.Count;
            for (int i = 0; i < nc; ++i)
            {
                Vector3 c = verts[i].m_pos;

                Vector3 lineToVert;
                lineToVert.y = c.y;
                lineToVert.x = c.x - p.x;
                lineToVert.z = c.z - p.z;

                Vector3 lineToPos;
                lineToPos.y = proj.y;
                lineToPos.x = proj.x - p.x;
                lineToPos.z = proj.z - p.z;

                float side = FCross(lineToPos, lineToVert);
                if (side > 0.0f)
                    return false;
				p = c;
            }
            return true;
        }

		/// <summary>
		/// Zero when the point is inside every edge. Otherwise it is the smallest distance to an
		/// edge the point lies outside of: to the nearer endpoint beyond the edge's span, or
		/// perpendicular within it. Zero also serves as the not-yet-set marker.
		/// </summary>
		public float DistToPos(Vector3 proj)
		{
			float dist = 0.0f;

			foreach(Edge e in m_edges)
			{
				float nce = Vector3.Dot(e.m_normal, proj) - e.m_normalDist;

				if(nce <= 0.0f)
					continue;

				float edp = Vector3.Dot(e.m_edgeDir, proj);

				float tdist;
				if(edp < e.m_edgeDirMin)
					tdist = (e.m_v0-proj).magnitude;
				else if(edp > e.m_edgeDirMax)
					tdist = (e.m_v1-proj).magnitude;
				else
					tdist = nce;

				if(dist != 0.0f && tdist >= dist)
					continue;

				dist = tdist;
			}
			return dist;
		}

		/// <summary>
		/// Projects the point onto each edge it lies outside of, in edge order, carrying the moved
		/// point on to later edges; a point already inside is returned unchanged.
		/// </summary>
		public Vector3 ClosestToPos(Vector3 proj)
		{
			Vector3 pos = proj;

			foreach(Edge e in m_edges)
			{
				float nce = Vector3.Dot(e.m_normal, pos) - e.m_normalDist;

				if (nce <= 0.0f)
					continue;

				float edp = Vector3.Dot(e.m_edgeDir, pos);

				if (edp < e.m_edgeDirMin)
					pos = e.m_v0;
				else if (edp > e.m_edgeDirMax)
					pos = e.m_v1;
				else
					pos = pos - e.m_normal * nce;
			}
			return pos;
		}

		/// <summary>
		/// Random weighted average of the vertices; the weights are positive, so the point lies
		/// inside the convex polygon, though it is not evenly spread over it.
		/// </summary>
		public Vector3 GetRandomPos()
		{
			float totalWeight = 0.0f;
			Vector3 pos = Vector3.zero;
			int nc = m_verts.Count;

			for (int i = 0; i < nc; ++i)
			{
				float weight = UnityEngine.Random.Range(0.000001f, 1.0f);
				pos += m_verts[i].m_pos * weight;
				totalWeight += weight;
			}

			pos *= 1.0f / totalWeight;

			return pos;
		}

        /// <summary>
        /// Logs when any two of the first three vertices are closer than 0.0001.
        /// </summary>
        public void Verify()
        {
            if ((m_verts[0].m_pos - m_verts[1].m_pos).magnitude < 0.0001f ||
                (m_verts[1].m_pos - m_verts[2].m_pos).magnitude < 0.0001f ||
                (m_verts[2].m_pos - m_verts[0].m_pos).magnitude < 0.0001f)
            {
                Debug.LogError("Degenerate triangle in NavMesh");
            }
        }
    }

	/// <summary>
	/// Passed to PathCallback together with the request that was resolved.
	/// </summary>
	public struct	PathResult
	{
		public PathRequest			m_request;
		public PathReqResult		m_result;
		public PathResult(PathRequest request, PathReqResult result)
		{
			m_request	= request;
			m_result	= result;
		}
	}
	#endregion
}
