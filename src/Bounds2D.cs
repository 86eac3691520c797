using UnityEngine;

// An axis-aligned box on the XZ ground plane. Extent is the full size of the box, so a box of
// extent (4, 2) reaches 2 to each side of its center along x and 1 along y.
public struct Bounds2D
{
	Vector2 m_min;
	Vector2 m_max;
	bool m_bValid;

	// Bounds2D(false) is empty: the first Add sets both corners to that point.
	public Bounds2D(bool bValid)
	{
		m_min = Vector2.zero;
		m_max = Vector2.zero;
		m_bValid = bValid;
	}

	public Bounds2D(Vector2 center, Vector2 extent)
	{
		m_min = center - extent * 0.5f;
		m_max = center + extent * 0.5f;
		m_bValid = true;
	}

	public void Add(Vector2 p)
	{
		if (!m_bValid)
		{
			m_min = p;
			m_max = p;
			m_bValid = true;
			return;
		}
		m_min = new Vector2(Mathf.Min(m_min.x, p.x), Mathf.Min(m_min.y, p.y));
		m_max = new Vector2(Mathf.Max(m_max.x, p.x), Mathf.Max(m_max.y, p.y));
	}

	public Vector2 Min { get { return m_min; } }
	public Vector2 Max { get { return m_max; } }

	public Vector2 Center
	{
		get { return (m_min + m_max) * 0.5f; }
		set
		{
			Vector2 half = (m_max - m_min) * 0.5f;
			m_min = value - half;
			m_max = value + half;
		}
	}

	public Vector2 Extent
	{
		get { return m_max - m_min; }
		set
		{
			Vector2 center = Center;
			m_min = center - value * 0.5f;
			m_max = center + value * 0.5f;
		}
	}

	public bool Overlaps(Bounds2D other)
	{
		return m_min.x <= other.m_max.x && other.m_min.x <= m_max.x
			&& m_min.y <= other.m_max.y && other.m_min.y <= m_max.y;
	}
}
