using UnityEngine;

// A box on the ground plane tagged with the item it stands for (a nav poly index, an overlap
// token), as stored in KDTree2D leaves and HGrid2D cells.
public class Region<T>
{
	public Bounds2D m_bounds;
	public T m_item;

	public Region(Bounds2D bounds, T item)
	{
		m_bounds = bounds;
		m_item = item;
	}

	public bool Inside(Vector2 pos)
	{
		Vector2 min = m_bounds.Min;
		Vector2 max = m_bounds.Max;
		return pos.x >= min.x && pos.x <= max.x && pos.y >= min.y && pos.y <= max.y;
	}
}
