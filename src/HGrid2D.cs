using UnityEngine;
using System.Collections.Generic;

// A stack of uniform grids on the ground plane. Level i has square cells of minInterval * 2^i,
// and a region is filed once, by its center, in the first level whose cells are at least as big
// as the region. A query looks at every level, in the cells near enough to hold a region that
// may reach the query; the caller makes the exact test.
public class HGrid2D<T>
{
	private Vector2 m_center;
	private float m_minInterval;

	private List<Dictionary<long, List<Region<T>>>> m_levels = new List<Dictionary<long, List<Region<T>>>>();
	private Dictionary<Region<T>, List<Region<T>>> m_cellOf = new Dictionary<Region<T>, List<Region<T>>>();
	private HashSet<Region<T>> _m_found = new HashSet<Region<T>>();

	public HGrid2D(Vector2 center, float minInterval)
	{
		m_center = center;
		m_minInterval = minInterval;
	}

	private float Interval(int intervalI)
	{
		return m_minInterval * (float)(1 << intervalI);
	}

	private static long Key(int x, int y)
	{
		return ((long)x << 32) ^ (uint)y;
	}

	private int Cell(float v, float interval)
	{
		return Mathf.FloorToInt(v / interval);
	}

	// Files the region and returns the level it went to.
	public int Add(Region<T> r)
	{
		Remove(r);

		Vector2 extent = r.m_bounds.Extent;
		float size = Mathf.Max(extent.x, extent.y);
		int intervalI = 0;
		while (Interval(intervalI) < size && intervalI < 30)
		{
			++intervalI;
		}
		while (m_levels.Count <= intervalI)
		{
			m_levels.Add(new Dictionary<long, List<Region<T>>>());
		}

		float interval = Interval(intervalI);
		Vector2 c = r.m_bounds.Center - m_center;
		long key = Key(Cell(c.x, interval), Cell(c.y, interval));

		List<Region<T>> cell;
		if (!m_levels[intervalI].TryGetValue(key, out cell))
		{
			cell = new List<Region<T>>();
			m_levels[intervalI][key] = cell;
		}
		cell.Add(r);
		m_cellOf[r] = cell;

		return intervalI;
	}

	public void Remove(Region<T> r)
	{
		List<Region<T>> cell;
		if (r != null && m_cellOf.TryGetValue(r, out cell))
		{
			cell.Remove(r);
			m_cellOf.Remove(r);
		}
	}

	// Regions that may hold pos.
	public void Find(List<Region<T>> results, Vector2 pos)
	{
		Find(results, pos, 0.0f);
	}

	// Regions that may overlap a region centered at pos and filed at level intervalI.
	public void Find(List<Region<T>> results, Vector2 pos, int intervalI)
	{
		Find(results, pos, Interval(intervalI) * 0.5f);
	}

	private void Find(List<Region<T>> results, Vector2 pos, float reach)
	{
		_m_found.Clear();
		Vector2 p = pos - m_center;
		for (int i = 0; i < m_levels.Count; ++i)
		{
			Dictionary<long, List<Region<T>>> level = m_levels[i];
			if (level.Count == 0)
			{
				continue;
			}

			// a region filed here reaches at most half a cell from its center
			float interval = Interval(i);
			float r = reach + interval * 0.5f;
			int x0 = Cell(p.x - r, interval);
			int x1 = Cell(p.x + r, interval);
			int y0 = Cell(p.y - r, interval);
			int y1 = Cell(p.y + r, interval);
			for (int x = x0; x <= x1; ++x)
			{
				for (int y = y0; y <= y1; ++y)
				{
					List<Region<T>> cell;
					if (level.TryGetValue(Key(x, y), out cell))
					{
						for (int j = 0; j < cell.Count; ++j)
						{
							if (_m_found.Add(cell[j]))
							{
								results.Add(cell[j]);
							}
						}
					}
				}
			}
		}
	}
}
