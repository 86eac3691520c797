/*
 * Keeps the crowd apart. On Start a deflector hangs a NavDeflectorArea, a trigger sphere of radius
 * m_nearness, under its object; the area reports the other deflectors' areas that come and go, and
 * the deflector keeps them as its neighbours. Deflection pushes away from each neighbour, more the
 * closer it stands, and Nearest names the closest one.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavDeflector : MonoBehaviour
{
    // Unity's "Ignore Raycast" layer: the area is a helper trigger, not something to pick or hit.
    const int AREA_LAYER = 2;

    public float m_nearness = 1.0f;

    protected List<NavDeflector> m_neighbours = new List<NavDeflector>();
    NavDeflectorArea m_area;

    protected virtual void Start()
    {
        if (m_area == null && m_nearness > 0f)
        {
            GameObject areaObject = new GameObject("NavDeflectorArea");
            areaObject.layer = AREA_LAYER;
            areaObject.transform.position = transform.position;
            m_area = areaObject.AddComponent(typeof(NavDeflectorArea)) as NavDeflectorArea;
            m_area.AttachToDeflector(this);
        }
    }

    protected virtual void OnDestroy()
    {
        if (m_area != null)
        {
            Destroy(m_area.gameObject);
        }
        m_area = null;
        m_neighbours.Clear();
    }

    public void OnChildTriggerEnter(NavDeflector other)
    {
        if (other != null && other != this && !m_neighbours.Contains(other))
        {
            m_neighbours.Add(other);
        }
    }

    public void OnChildTriggerExit(NavDeflector other)
    {
        m_neighbours.Remove(other);
    }

    protected virtual bool Deflects(NavDeflector other)
    {
        return true;
    }

    /// <summary>
    /// The push on the ground plane away from the neighbours within reach: from each, a unit
    /// vector scaled by how far inside the combined nearness it stands (1 when touching, 0 at the
    /// edge).
    /// </summary>
    protected Vector3 Deflection(Vector3 pos)
    {
        Vector3 push = Vector3.zero;
        m_neighbours.RemoveAll(n => n == null);
        foreach (NavDeflector other in m_neighbours)
        {
            if (!Deflects(other))
            {
                continue;
            }
            Vector3 away = pos - other.transform.position;
            away.y = 0f;
            float reach = m_nearness + other.m_nearness;
            float dist = away.magnitude;
            if (dist >= reach || dist < 0.0001f)
            {
                continue;
            }
            push += away * ((1f - dist / reach) / dist);
        }
        return push;
    }

    protected NavDeflector Nearest()
    {
        NavDeflector nearest = null;
        float nearestDistSqr = 0f;
        m_neighbours.RemoveAll(n => n == null);
        foreach (NavDeflector other in m_neighbours)
        {
            float distSqr = (other.transform.position - transform.position).sqrMagnitude;
            if (nearest == null || distSqr < nearestDistSqr)
            {
                nearest = other;
                nearestDistSqr = distSqr;
            }
        }
        return nearest;
    }
}
