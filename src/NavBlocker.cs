/*
 * Turns its object into a circle or rectangle footprint on the XZ plane and keeps it in one static
 * overlap database shared by every blocker. ConstructBlocker builds the shape from bounds and a
 * world matrix. While m_blocking is positive, OnEnable and Update add the shape to the database
 * and Update moves it to the object's position each frame. OnDisable removes it. GetPlanes walks
 * the shapes the database reports as overlapping this one and asks a per-pair function for a
 * blocking plane against each, keeping only planes near enough to the requested move. Only a
 * circle source yields planes, so rectangles act purely as obstacles.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class NavBlocker : MonoBehaviour
{
    private const float _s_overlapDBMinInterval = 4.0f;

    public abstract class BlockerShape : OverlapDatabase<BlockerShape>.OverlapDBQuery
    {
        public GameObject m_gameObject;
        public float m_maxMove;

        /// <summary>
        /// NeedsConstruct says whether Construct must run again, and Construct fills the shape from
        /// local bounds mapped through localToWorld.
        /// </summary>
        public abstract bool NeedsConstruct(GameObject go);
        public abstract void Construct(GameObject go, Bounds localBounds, Matrix4x4 localToWorld);

        protected float m_bloat;

        BlockerType m_type;

        public BlockerShape(GameObject gameObject, BlockerType type)
        {
            m_gameObject = gameObject;
            m_type = type;
            if (type == BlockerType.CIRCLE)
            {
                // Only circles get this extra reach; rectangles keep m_maxMove at 0.
                m_maxMove = 2.0f;
            }
        }

        public override float Bloat
        {
            get
            {
                // Example: a circle of radius 1.5 reports 1.5 + 2.0 = 3.5, while a rectangle with
                // half extents (2, 1) reports 2.
                return m_bloat + m_maxMove;
            }
        }

        public BlockerType Type
        {
            get
            {
                return m_type;
            }
        }
    }

    class BlockerCircle : BlockerShape
    {
        /// <summary>
        /// Negative means not built yet. Once Construct sets it, NeedsConstruct stays false, so the
        /// radius is computed only once and does not follow later scaling or rotation.
        /// </summary>
        public float m_radius = -1.0f;

        public BlockerCircle( GameObject gameObject ) : base( gameObject, BlockerType.CIRCLE ) { }

        public override bool NeedsConstruct(GameObject go)
        {
            return m_radius < 0;
        }

        public override void Construct(GameObject go, Bounds localBounds, Matrix4x4 localToWorld)
        {
            if ( m_radius < 0 )
            {
                // Each matrix column scaled by half the bounds size is one half-axis of the box in
                // world space, flattened here to XZ.
                Vector3 major3 = localToWorld.GetColumn(0) * (localBounds.size.x * 0.5f);
                Vector2 major = new Vector2(major3.x, major3.z);

                Vector3 minor3 = localToWorld.GetColumn(1) * (localBounds.size.y * 0.5f);
                Vector2 minor = new Vector2(minor3.x, minor3.z);

                Vector3 height3 = localToWorld.GetColumn(2) * (localBounds.size.z * 0.5f);
                Vector2 height = new Vector2(height3.x, height3.z);

                // The radius is the longest flattened half-axis. Example: an identity matrix and
                // size (2, 4, 1) give half-axes (1, 0), (0, 0) and (0, 0.5), so the radius is 1.
                Vector2 biggestBasisVector = ((major.sqrMagnitude > minor.sqrMagnitude) ?
                                        ((major.sqrMagnitude > height.sqrMagnitude) ? major : height) :
                                        (minor.sqrMagnitude > height.sqrMagnitude) ? minor : height);

                m_radius = biggestBasisVector.magnitude;
                m_bloat = m_radius;
            }
        }
    }

    class BlockerRect : BlockerShape
    {
        /// <summary>
        /// This is the rotation the shape was last built for. The default all-zero quaternion
        /// compares unequal to any real rotation, so the first NeedsConstruct is true.
        /// </summary>
        Quaternion m_rotation;

        public Vector2 m_offset;
        public Vector2 m_halfExtent;
        public Vector2 m_major;
        public Vector2 m_minor;

        public BlockerRect( GameObject gameObject ) : base( gameObject, BlockerType.RECT ) { }

        /// <summary>
        /// Only a rotation change triggers a rebuild; scale changes do not, and moves are covered
        /// because the offset is stored relative to the pivot.
        /// </summary>
        override public bool NeedsConstruct( GameObject go )
        {
            return go.transform.rotation != m_rotation;
        }

        override public void Construct( GameObject go, Bounds localBounds, Matrix4x4 localToWorld )
        {
            m_rotation = go.transform.rotation;

            // The offset is the bounds center relative to the object's pivot, so later moves only
            // need the current position added back.
            Vector3 center = localToWorld.MultiplyPoint( localBounds.center ) - go.transform.position;
            m_offset = new Vector2( center.x, center.z );

            Vector3 major3 = localToWorld.GetColumn(0) * (localBounds.size.x * 0.5f);
            Vector2 major = new Vector2(major3.x, major3.z);

            Vector3 minor3 = localToWorld.GetColumn(1) * (localBounds.size.y * 0.5f);
            Vector2 minor = new Vector2(minor3.x, minor3.z);

            Vector3 height3 = localToWorld.GetColumn(2) * (localBounds.size.z * 0.5f);
            Vector2 height = new Vector2(height3.x, height3.z);

            Vector2 biggestBasisVector = ( (major.sqrMagnitude > minor.sqrMagnitude) ?
                                    ((major.sqrMagnitude > height.sqrMagnitude) ? major : height ) :
                                      (minor.sqrMagnitude > height.sqrMagnitude) ? minor : height );
            // The longest flattened half-axis sets the rectangle's main direction and its
            // perpendicular sets the second, both as unit vectors.
            biggestBasisVector.Normalize();
            Vector2 secondBasis = new Vector2( biggestBasisVector.y, -biggestBasisVector.x );

            float major0 = Vector2.Dot(biggestBasisVector, major );
            float major1 = Vector2.Dot(biggestBasisVector, minor );
            float major2 = Vector2.Dot(biggestBasisVector, height);
            float minor0 = Vector2.Dot(secondBasis, major );
            float minor1 = Vector2.Dot(secondBasis, minor );
            float minor2 = Vector2.Dot(secondBasis, height );

            // Summing the absolute projections of all three half-axes gives the half-size, along
            // those directions, of the rectangle enclosing the flattened box. Example: an identity
            // matrix and size (2, 4, 1) give major (1, 0), minor (0, -1) and half extents (1,
            // 0.5).
            float halfMajor = Mathf.Abs(major0) + Mathf.Abs(major1) + Mathf.Abs(major2);
            float halfMinor = Mathf.Abs(minor0) + Mathf.Abs(minor1) + Mathf.Abs(minor2);

            m_halfExtent = new Vector2(halfMajor, halfMinor);
            m_major = biggestBasisVector;
            m_minor = secondBasis;
            m_bloat = Mathf.Max( Mathf.Abs( m_halfExtent.x ), Mathf.Abs( m_halfExtent.y ) );
        }
    }

    public enum BlockerType {
        RECT,
        CIRCLE
    };

    /// <summary>
    /// The table is indexed by source type times type count plus test type. With RECT 0 and CIRCLE
    /// 1, the slots are rect-rect, rect-circle, circle-rect and circle-circle, so a rectangle
    /// source gets no planes. Reordering or adding enum values requires this table to change to
    /// match.
    /// </summary>
    private delegate NavFollower.NavPlane BlockerFunc( BlockerShape src, BlockerShape test, Vector2 start );
    static readonly int BLOCKERTYPE_COUNT = System.Enum.GetValues( typeof(BlockerType) ).Length;
    static BlockerFunc[] s_blockerFuncs = {
        null, null, BlockCircleRect, BlockCircleCircle
    };

    /// <summary>
    /// Positive keeps the blocker in the overlap database; zero or less makes Update take it out.
    /// </summary>
    public int m_blocking;

    public BlockerType m_blockerType;

    /// <summary>
    /// Passed to CreateBounds and replaced by the flag it returns each time the shape is rebuilt.
    /// </summary>
    public bool m_override;
    public Vector3 m_overrideMin;
    public Vector3 m_overrideMax;

    /// <summary>
    /// Handed to the database when the shape is added.
    /// </summary>
    public int m_blockerPriority;

    BlockerShape m_blocker;

    static OverlapDatabase<BlockerShape> _s_overlapDB;

    /// <summary>
    /// A single database serves all blockers, created on first use with origin zero and the 4.0
    /// minimum interval.
    /// </summary>
    public static OverlapDatabase<BlockerShape> OverlapDB
    {
        get
        {
            if (_s_overlapDB == null)
            {
                _s_overlapDB = new OverlapDatabase<BlockerShape>((Vector3.zero), _s_overlapDBMinInterval);
            }

            return _s_overlapDB;
        }
    }

    /// <summary>
    /// Non-null while the shape is in the database; GetPlanes returns nothing without it.
    /// </summary>
    OverlapDatabase<BlockerShape>.Token m_blockerToken;

    static BlockerFunc GetBlockerFunc(BlockerShape src, BlockerShape test)
    {
        return s_blockerFuncs[ (int)src.Type * BLOCKERTYPE_COUNT + (int)test.Type ];
    }

    /// <summary>
    /// Works in the rectangle's frame, where x and y are start's coordinates along m_major and
    /// m_minor from the rectangle center. Which slabs start lies within decides between a face
    /// plane and a corner plane.
    /// </summary>
    private static NavFollower.NavPlane BlockCircleRect(
            BlockerShape src,
            BlockerShape test,
            Vector2 start)
    {
        BlockerCircle A = (BlockerCircle)src;
        BlockerRect B = (BlockerRect)test;
        if ( B.m_gameObject != null )
        {
            float r = A.m_radius;

            Vector3 centerTemp = B.m_gameObject.transform.position;
            Vector2 center = new Vector2(centerTemp.x, centerTemp.z) + B.m_offset;
            Vector2 startOffset = start - center;
            Vector2 halfExtent = B.m_halfExtent;
            Vector2 major = B.m_major;
            Vector2 minor = B.m_minor;

            float x = Vector2.Dot(startOffset, B.m_major);
            float y = Vector2.Dot(startOffset, B.m_minor);

            float fabsx = Mathf.Abs(x);
            float fabsy = Mathf.Abs(y);
            float signx = Mathf.Sign(x);
            float signy = Mathf.Sign(y);

            // The small tolerance counts points lying right on an edge as inside that slab.
            bool basevec0 = fabsx < halfExtent.x + 0.000001f;
            bool basevec1 = fabsy < halfExtent.y + 0.000001f;

            Vector2 normal;
            Vector2 point;
            // Inside both slabs the test compares fabsy/halfExtent.y with fabsx/halfExtent.x and
            // picks the face start is proportionally nearer. Example: half extents (2, 1) and
            // offset (1, 0.9) give 1.8 > 1, so the minor face is chosen.
            if ( basevec0 && basevec1 )
            {
                // inside

                // choose normal closest to rounded corner
                if ( fabsy * halfExtent.x > halfExtent.y * fabsx )
                {
                    normal = minor * signy;
                }
                else
                {
                    normal = major * signx;
                }

                // start is in rect, so don't change it at all
                point = start;
            }
            else if ( basevec0 )
            {
                normal = minor * signy;
                // Along the normal, start sits at fabsy. When that exceeds r + halfExtent.y the
                // point is pulled back to exactly r beyond the face; otherwise it stays at start.
                // Example: half extent 1, r 0.5 and fabsy 3 put the point 1.5 out.
                point = start + normal * Mathf.Min( r + halfExtent.y - fabsy, 0.0f );
            }
            else if ( basevec1 )
            {
                normal = major * signx;
                // The same rule applies to the major faces.
                point = start + normal * Mathf.Min( r + halfExtent.x - fabsx, 0.0f );
            }
            else
            {
                // Outside both slabs the nearest corner faces start. The normal points from that
                // corner to start, and the point sits min(r, distance) from the corner.
                Vector2 centerToStart = major * (halfExtent.x * signx) + minor * (halfExtent.y * signy);
                Vector2 corner = center + centerToStart;
                normal = start - corner;
                float normalMag = normal.magnitude;
                normal *= 1.0f / normalMag;
                point = corner + normal * Mathf.Min( r, normalMag );
            }

            return new NavFollower.NavPlane(
                test.m_gameObject,
                point,
                normal );
        }

        // Returns invalid when the rectangle's object is gone.
        return NavFollower.NavPlane.s_invalid;
    }

    private static NavFollower.NavPlane BlockCircleCircle(
            BlockerShape src,
            BlockerShape test,
            Vector2 start)
    {
        BlockerCircle A = (BlockerCircle)src;
        BlockerCircle B = (BlockerCircle)test;

        if ( B.m_gameObject != null )
        {
            Vector3 posV3 = B.m_gameObject.transform.position;
            Vector2 pos = new Vector2(posV3.x, posV3.z);

            // The plane faces start and lies at the combined radius from B's center, or at start
            // when start is already closer than that. Example: radii 0.5 and 1 with start 3 away
            // put the point 1.5 out; with start 1 away, the point is start.
            Vector2 normal = start - pos;
            float normalDistSq = normal.sqrMagnitude;
            float bR = A.m_radius + B.m_radius;
            float dist = normalDistSq < bR * bR ? Mathf.Sqrt(normalDistSq) : bR;

            // A start sitting on B's center has no direction, so no plane is made.
            if (dist > 0.000001f)
            {
                // normalize
                normal.Normalize();

                Vector2 point = pos + normal * dist;

                return new NavFollower.NavPlane(
                    test.m_gameObject,
                    point,
                    normal);
            }
        }

        return NavFollower.NavPlane.s_invalid;
    }

    /// <summary>
    /// Appends to planes without clearing it, adding one plane per overlapping shape whose pair
    /// function exists and returns a valid plane.
    /// </summary>
    public void GetPlanes( List<NavFollower.NavPlane> planes, Vector3 pos, Vector3 move )
    {
        if ( m_blockerToken == null )
        {
            return;
        }

        Vector2 queryPos = new Vector2(pos.x, pos.y);
        Dictionary<BlockerShape,BlockerShape> overlaps = m_blockerToken.Overlaps;
        // A plane is kept when the query point is behind it or its squared distance is under 1.1
        // times the squared move length. Example: a move of length 1 gives 1.1, so a plane 1 away
        // (1.0) is kept and one 1.1 away (1.21) is not.
        float maxDot = move.sqrMagnitude * 1.1f;
        // The dictionary values are the overlapping shapes, and a null dictionary yields no
        // planes.
        if ( overlaps != null )
        {
            foreach ( KeyValuePair<BlockerShape,BlockerShape> entry in overlaps )
            {
                BlockerShape entryShape = entry.Value;
                // apply blocking to the entry based on its type
                BlockerFunc bf = GetBlockerFunc(m_blocker, entryShape);
                if ( bf != null )
                {
                    NavFollower.NavPlane plane = bf( m_blocker, entryShape, queryPos );
                    if ( !plane.Invalid )
                    {
                        float dot = Vector2.Dot(queryPos - plane.m_pos, plane.m_norm);
                        if ( dot < 0.0f || dot * dot < maxDot )
                        {
                            planes.Add( plane );
                        }
                    }
                }
            }
        }
    }

    private void AddToOverlapDB()
    {
        // Adds only while no token is held, so the shape is in the database at most once.
        if ( m_blocker != null && m_blockerToken == null )
        {
            Vector3 posV3 = gameObject.transform.position;
            Vector2 pos = new Vector2(posV3.x, posV3.z);
            // NOTE: add to global database for GetPlanes to find it later
            m_blockerToken = OverlapDB.Add( m_blocker, pos, m_blockerPriority );
        }
    }

    /// <summary>
    /// Prefers the first direct child with a SkinnedMeshRenderer, ending the child search there
    /// even if its mesh is missing, then falls back to this object's MeshRenderer and MeshFilter.
    /// localToWorld is set only when a mesh is returned and is left as given on null.
    /// </summary>
    public Mesh FindMesh( ref Matrix4x4 localToWorld )
    {
        SkinnedMeshRenderer skinnedMeshRenderer = null;
        foreach ( Transform child in transform )
        {
            skinnedMeshRenderer = child.gameObject.GetComponent<SkinnedMeshRenderer>();
            if ( skinnedMeshRenderer != null )
            {
                break;
            }
        }

        if ( skinnedMeshRenderer != null && skinnedMeshRenderer.sharedMesh != null )
        {
            localToWorld = skinnedMeshRenderer.localToWorldMatrix;
            return skinnedMeshRenderer.sharedMesh;
        }

        MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();
        if ( renderer != null )
        {
            MeshFilter filter = gameObject.GetComponent<MeshFilter>();
            if ( filter != null && filter.sharedMesh != null )
            {
                localToWorld = renderer.localToWorldMatrix;
                return filter.sharedMesh;
            }
        }

        return null;
    }

    private void ConstructBlocker()
    {
        // The shape is created only once, so changing m_blockerType later keeps the first shape.
        if ( m_blocker == null )
        {
            switch ( m_blockerType )
            {
                case BlockerType.CIRCLE:
                {
                    m_blocker = new BlockerCircle( gameObject );
                    break;
                }
                case BlockerType.RECT:
                {
                    m_blocker = new BlockerRect( gameObject );
                    break;
                }
            }
        }

        // Rebuilds only when the shape asks: once for circles, and on each rotation change for
        // rectangles.
        if ( m_blocker != null && m_blocker.NeedsConstruct( gameObject ) )
        {
            Bounds localBounds;
            Matrix4x4 localToWorld;

            m_override = CreateBounds(out localBounds, out localToWorld, m_override);

            m_blocker.Construct( gameObject, localBounds, localToWorld );
        }
    }

    /// <summary>
    /// Runs every frame while blocking so the database entry follows the object across the XZ
    /// plane.
    /// </summary>
    void MoveInOverlapDB()
    {
        if (m_blockerToken != null && m_blocker != null)
        {
            Vector3 posV3 = gameObject.transform.position;
            Vector2 pos = new Vector2(posV3.x, posV3.z);
            OverlapDB.Move(m_blockerToken, pos);
        }
    }

    /// <summary>
    /// Unity calls OnEnable before Start, so the shape is usually built already and this call often
    /// has nothing to do.
    /// </summary>
    void Start()
    {
        ConstructBlocker();
    }

    private void OnEnable()
    {
        ConstructBlocker();

        if ( m_blocking > 0 )
        {
            AddToOverlapDB();
        }
    }

    void OnDisable()
    {
        if ( m_blockerToken != null )
        {
            OverlapDB.Remove( m_blockerToken );
            m_blockerToken = null;
        }
    }

    /// <summary>
    /// ConstructBlocker must run first, because AddToOverlapDB does nothing while m_blocker is
    /// null.
    /// </summary>
    void Update()
    {
        ConstructBlocker();

        if ( m_blocking > 0 )
        {
            AddToOverlapDB();
            MoveInOverlapDB();
        }
        else if ( m_blockerToken != null )
        {
            OverlapDB.Remove( m_blockerToken );
            m_blockerToken = null;
        }
    }
}
