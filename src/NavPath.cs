/*
 * Tracks an agent's polygon on a NavMesh and steers it toward a destination polygon. Prep binds
 * the mesh and start polygon, SetDest resolves the destination polygon, and UpdatePos is called as
 * the agent moves to keep the current polygon right or snap the agent back onto the mesh. GetDir
 * walks the mesh's per-polygon moves toward the destination and narrows a funnel of edge vectors
 * to pick a corner to head for. It caches that target until the start polygon or destination
 * changes. GetPlanes builds wall and corner planes for NavFollower to slide against.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavPath
{
    private NavMesh m_nm;
    
    public int m_currentPolyIdx;
    public int m_destPolyIdx;

    private Vector3 m_dest;
    /// <summary>
    /// The destination in nav space. GetDir aims at it once the walk reaches the destination
    /// polygon.
    /// </summary>
    private Vector3 m_projDest;

    /// <summary>
    /// The world-space step target from GetDir. It stays valid while the agent remains in the same
    /// polygon and the destination is unchanged.
    /// </summary>
    private Vector3 m_cachedStepTarget;
    private bool m_cachedStepTargetValid;
    private NavMesh.MeshEdge m_cachedStepTargetEdge;

    public NavPath()
    {
        m_currentPolyIdx = -1;
        m_destPolyIdx = -1;
    }

    public Vector3 Dest { get { return m_dest; } }

    /// <summary>
    /// True until Prep and SetDest have both found polygons.
    /// </summary>
    public bool Pathless { get { return m_nm == null || m_currentPolyIdx < 0 || m_destPolyIdx < 0; } }

    public void Prep(NavMesh nm, Vector3 src)
    {
        m_nm = nm;
        m_currentPolyIdx = nm.FindMeshPoly(nm.ToNav(src));
    }

    #region Path Finding

    public void SetDest(Vector3 dest)
    {
        // The same destination with a resolved polygon keeps the cached step target. An unresolved
        // destination is looked up again on every call.
        if (dest == m_dest && m_destPolyIdx >= 0)
        {
            return;
        }
        m_cachedStepTargetValid = false;

        m_dest = dest;
        m_projDest = m_nm.ToNav(m_dest);
        m_destPolyIdx = m_nm.FindMeshPoly(m_projDest);
        if (m_destPolyIdx < 0)
        {
            // A destination just off the mesh falls back to a polygon within 5 units.
            m_destPolyIdx = m_nm.FindMeshPolyNear(m_projDest, 5f);
            if (m_destPolyIdx < 0)
            {
                Debug.Log("can't path to target off the navmesh");
            }
        }
    }

    /// <summary>
    /// Returns pos unchanged while it lies on the mesh. Otherwise it returns the closest point on a
    /// polygon within 100 units, keeping the original height.
    /// </summary>
    public Vector3 UpdatePos(Vector3 pos)
    {
        // early out if the start is invalid or changed, don't update the end
        Vector3 navPos = m_nm.ToNav(pos);

        // Checking the current polygon first avoids a full mesh search on most frames.
        if (m_currentPolyIdx >= 0)
        {
            NavMesh.MeshPoly poly = m_nm.PolyList[m_currentPolyIdx];
            if (!poly.IsPosInside(navPos))
            {
                m_currentPolyIdx = -1;
            }
        }

        if (m_currentPolyIdx < 0)
        {
            // A new start polygon invalidates the funnel computed from the old one.
            m_cachedStepTargetValid = false;
            m_currentPolyIdx = m_nm.FindMeshPoly(navPos);
        }

        if (m_currentPolyIdx >= 0)
        {
            return pos;
        }

        // fix up our position
        m_currentPolyIdx = m_nm.FindMeshPolyNear(navPos, 100f);
        if (m_currentPolyIdx < 0)
        {
            Debug.Log("can't find any poly to fix to");
            return pos;
        }

        NavMesh.MeshPoly poly2 = m_nm.PolyList[m_currentPolyIdx];

        Vector3 closest = poly2.ClosestToPos(navPos);
        Vector3 fixedPos = m_nm.ToWorld(closest);
        fixedPos.y = pos.y;

        return fixedPos;
    }

    public Vector3 GetRandomPosAlongPath(Vector3 pos)
    {
        if (Pathless)
        {
            return Vector3.zero;
        }

        // start iterating
        List<NavMesh.MeshEdge> edges = m_nm.EdgeList;

        // The path is rebuilt by asking FindMoveFrom for the edge to take out of each polygon. The
        // list starts with the current polygon.
        int currIdx = m_currentPolyIdx;
        List<int> pathPolys = new List<int>();
        pathPolys.Add(currIdx);
        while (currIdx != m_destPolyIdx)
        {
            int moveIdx = m_nm.FindMoveFrom(currIdx, m_destPolyIdx);

            if (moveIdx >= edges.Count || moveIdx < 0)
            {
                // On a bad move index the walk stops, and the pick is made from the polygons
                // collected so far.
                Debug.LogError("NavMesh.GetRandomPosAlongPath() - error while finding path, moveIdx = " + moveIdx);
                break;
            }

            NavMesh.MeshEdge edge = edges[moveIdx];
            // An edge records both polygons it joins, so the next polygon is whichever side is not
            // the current one.
            currIdx = (edge.m_fromPoly != currIdx) ? edge.m_fromPoly : edge.m_toPoly;
            pathPolys.Add(currIdx);
        }

        if (pathPolys.Count > 0)
        {
            // Random.Range with ints excludes the upper bound, so any collected polygon can be
            // picked, from the start to the destination.
            return m_nm.PolyList[pathPolys[UnityEngine.Random.Range(0, pathPolys.Count)]].GetRandomPos();
        }

        return Vector3.zero; 
    }

    public Vector3 GetDir(Vector3 pos)
    {
        // early out if the start is invalid or changed, don't update the end
        if (Pathless)
        {
            return Vector3.zero;
        }

        // Only rebuilt when invalidated. Between rebuilds the same world target is reused and only
        // the direction from the current pos changes.
        if (!m_cachedStepTargetValid)
        {
            m_cachedStepTargetValid = true;

            Vector3 navPos = m_nm.ToNav(pos);

            // start iterating
            List<NavMesh.MeshEdge> edges = m_nm.EdgeList;

            int currIdx = m_currentPolyIdx;
            Vector3 rawStepTarget = Vector3.zero;

            Vector3 edgeVec1 = Vector3.zero;
            Vector3 edgeVec2 = Vector3.zero;
            // The first edge crossed opens the funnel. Later edges can only narrow it or end the
            // walk.
            bool needsFirstVerts = true;
            
            while (currIdx != m_destPolyIdx)
            {
                int moveIdx = m_nm.FindMoveFrom(currIdx, m_destPolyIdx);

                if (moveIdx >= edges.Count || moveIdx < 0)
                {
                    Debug.LogError("NavMesh.GetDir() - error while finding path, moveIdx = " + moveIdx);
                    break;
                }


                NavMesh.MeshEdge edge = edges[moveIdx];

                int nextIdx = (edge.m_fromPoly != currIdx) ? edge.m_fromPoly : edge.m_toPoly;

                // Vertices are picked by which side of the edge the current polygon is on. This
                // keeps vert1 and vert2 on consistent sides of travel however the edge is stored.
                Vector3 vert1 = m_nm.m_meshVerts[(edge.m_fromPoly == currIdx) ? edge.m_fromVert : edge.m_toVert];
                Vector3 vert2 = m_nm.m_meshVerts[(edge.m_fromPoly != currIdx) ? edge.m_fromVert : edge.m_toVert];
                Vector3 vec1up = vert1 - navPos;
                Vector3 vec2up = vert2 - navPos;

                if (needsFirstVerts)
                {
                    needsFirstVerts = false;
                    edgeVec1 = vec1up;
                    edgeVec2 = vec2up;
                    currIdx = nextIdx;
                }
                else
                {
                    // check to see if we're non-monotonically funnelling
                    if (NavMesh.FCross(vec1up, edgeVec2) < 0)
                    {
                        rawStepTarget = edgeVec2;
                        break;
                    }
                    // check to see if we're pushing the funnel out too fast
                    if (NavMesh.FCross(vec2up, edgeVec1) > 0)
                    {
                        rawStepTarget = edgeVec1;
                        break;
                    }

                    // Each boundary moves inward only when the new vertex narrows the funnel. A
                    // widening vertex is ignored.
                    if (NavMesh.FCross(edgeVec1, vec1up) > 0)
                    {
                        edgeVec1 = vec1up;
                    }
                    if (NavMesh.FCross(edgeVec2, vec2up) < 0)
                    {
                        edgeVec2 = vec2up;
                    }

                    currIdx = nextIdx;
                }
            }

            // Reached without a break, so the destination is tested against the funnel. If it lies
            // outside one side, the agent aims at that corner.
            if (currIdx == m_destPolyIdx)
            {
                Vector3 finalDestVec = (m_projDest - navPos);

                // If needsFirstVerts is still set, the agent already stands in the destination
                // polygon and heads straight for the destination.
                if (!needsFirstVerts && NavMesh.FCross(finalDestVec, edgeVec1) > 0)
                {
                    rawStepTarget = edgeVec1;
                }
                else if (!needsFirstVerts && NavMesh.FCross(finalDestVec, edgeVec2) < 0)
                {
                    rawStepTarget = edgeVec2;
                }
                else
                {
                    rawStepTarget = finalDestVec;
                }
            }

            // The target is pushed 2% past the chosen vector. For example, a raw (10,0,0) from
            // navPos becomes navPos + (10.2,0,0).
            Vector3 scaledStepTarget = navPos + rawStepTarget * 1.02f;

            m_cachedStepTarget = m_nm.ToWorld(scaledStepTarget);
        }

        DebugLines.Line(pos, m_projDest, Color.green, true);

        Vector3 dir = m_cachedStepTarget - pos;
        // Height is dropped so the direction is horizontal and unit length.
        dir.y = 0f;
        return dir.normalized;
    }

    #endregion

    #region Following

    /// <summary>
    /// The plane point is the vertex nudged 0.01 along the normal, taken to world xz. The slide
    /// vector is the world-space image of the unit normal.
    /// </summary>
    private void AddPlane(List<NavFollower.NavPlane> planes, Vector3 vert, Vector2 norm)
    {
        Vector3 n3 = new Vector3(norm.x, 0f, norm.y);
        Vector3 newPos3 = m_nm.ToWorld(vert + n3 * 0.01f);

        Vector2 newVert = new Vector2(newPos3.x, newPos3.z);
        
        Vector3 plus = m_nm.ToWorld(vert + n3);
        Vector3 diff = plus - newPos3;
        Vector2 slide = new Vector2(diff.x, diff.z);

        NavFollower.NavPlane plane = new NavFollower.NavPlane(null, newVert, slide);
        planes.Add(plane);
    }

    /// <summary>
    /// Debug drawing. Offsetting by count*0.01 inward separates overlapping walls, and a white line
    /// marks the inward normal at the midpoint.
    /// </summary>
    private void DrawWall(NavMesh.MeshPoly.Wall wall, int count, Color color)
    {
        Vector3 end1 = wall.m_pos;
        
        Vector3 inward = new Vector3(wall.m_inward.x, 0f, wall.m_inward.y);
        Vector3 poff = inward * (float)count * 0.01f;
        Vector3 cend1 = m_nm.ToWorld(end1 + poff);

        Vector3 along = new Vector3(wall.m_inward.y, 0f, -wall.m_inward.x);
        Vector3 end2 = end1 + along * wall.m_len2d + poff;
        Vector3 cend2 = m_nm.ToWorld(end2);

        Vector3 dest = (end1 + end2) * 0.5f;
        Vector3 cdest = m_nm.ToWorld(dest);
        Vector3 c2dest = m_nm.ToWorld(dest + inward);
        
        Debug.DrawLine(cend1, cend2, color);
        Debug.DrawLine(cdest, c2dest, Color.white);
    }

    public void GetPlanes(List<NavFollower.NavPlane> planes, Vector3 pos, Vector3 move)
    {
        Vector3 navPos = m_nm.ToNav(pos);
        Vector2 navPos2 = new Vector2(navPos.x, navPos.z);

        Vector3 moveLoc = m_nm.ToNav(pos + move);

        // Expects a valid current polygon, as left by UpdatePos.
        int meshIdx = m_currentPolyIdx;

        List<NavMesh.MeshPoly> polyList = m_nm.PolyList;
        NavMesh.MeshPoly poly = polyList[meshIdx];

        // early out if ending in the same poly
        if (poly.IsPosInside(moveLoc))
        {
            return;
        }

        Vector3 navMoveDest = moveLoc - navPos;
        Vector2 moveDest2 = new Vector2(navMoveDest.x, navMoveDest.z);
        // Walls are considered within 110% of the move length. A move of 2 gives 2.2 units, or
        // 4.84 squared.
        float moveDestMagSqr = moveDest2.sqrMagnitude * 1.1f * 1.1f;

        List<NavMesh.MeshPoly.Wall> walls = poly.m_walls;
        for (int wallIdx = 0, wallIdxEnd = walls.Count; wallIdx < wallIdxEnd; ++wallIdx)
        {
            NavMesh.MeshPoly.Wall wall = walls[wallIdx];

            Vector2 wallPos2 = new Vector2(wall.m_pos.x, wall.m_pos.z);
            Vector2 offset2 = new Vector2(navPos2.x - wallPos2.x, navPos2.y - wallPos2.y);

            if (wall.IsVert)
            {
                float distSqr = offset2.sqrMagnitude;

                if (distSqr > moveDestMagSqr)
                {
                    continue;
                }

                // Neighbours wrap around the polygon. With 4 walls, wall 0 has previous 3 and next
                // 1.
                int prevWallIdx = (wallIdx + walls.Count - 1) % walls.Count;
                int nextWallIdx = (wallIdx + 1) % walls.Count;

                Vector2 prevAlong = walls[prevWallIdx].Along;
                Vector2 nextAlong = walls[nextWallIdx].Along;

                if (wall.ReverseLeft)
                {
                    prevAlong = -prevAlong;
                }

                if (wall.ReverseRight)
                {
                    nextAlong = -nextAlong;
                }

                // Both dot products being non-positive places the agent in the corner's outer
                // wedge, where the vertex is the nearest feature.
                if (Vector2.Dot(offset2, prevAlong) <= 0f && Vector2.Dot(offset2, nextAlong) <= 0f)
                {
                    // we are closest to an exterior corner
                    // add a plane facing away from the corner
                    
                    if (distSqr < 1.0000001e-06f)
                    {
                        AddPlane(planes, wall.m_pos, wall.m_inward);
                    }
                    else
                    {
                        offset2.Normalize();
                        AddPlane(planes, wall.m_pos, offset2);
                    }
                }
            }
            else
            {
                // normDist is the perpendicular distance to the wall line. alongDist checks that
                // the agent projects onto the segment itself.
                float normDist = Vector2.Dot(offset2, wall.m_inward);
                float dist2 = normDist * normDist;
                if (dist2 < moveDestMagSqr)
                {
                    Vector2 buttPosOfs = wall.Along;
                    float alongDist = Vector2.Dot(offset2, buttPosOfs);
                    if (alongDist > 0f && alongDist < Mathf.Abs(wall.m_len2d))
                    {
                        AddPlane(planes, wall.m_pos, wall.m_inward);
                    }
                }
            }
        }
    }

    public bool UpdatePath(Vector3 pos, Vector3 move)
    {
        return true;
    }

    public bool PathComplete(Vector3 pos, float limit)
    {
        // Measured in world space to the raw destination, including height.
        return !Pathless && (pos - m_dest).magnitude < limit;
    }

    /// <summary>
    /// True while pos lies inside the destination polygon.
    /// </summary>
    public bool StillValid(Vector3 pos)
    {
        if (Pathless)
        {
            return false;
        }

        NavMesh.MeshPoly poly = m_nm.PolyList[m_destPolyIdx];
        return poly.IsPosInside(m_nm.ToNav(pos));
    }

    #endregion
}
