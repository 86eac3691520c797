/*
 * Builds a two-dimensional k-d tree over regions' bounding boxes and returns candidate regions
 * near a point. Each node splits the combined bounds at the midpoint of their longer axis. A
 * region that straddles the split goes to the side it extends into more, and the node records how
 * far such regions overhang, so lookups can visit both children inside that overlap band. Find
 * returns whole leaf contents, not an exact containment test.
 */
using UnityEngine;
using System.Collections.Generic;

public class KDTree2D<T>
{
	// data
	private enum SplitIDs
	{
		NO_SPLIT = -1
	};
	private class Node
	{
		public int m_split;
		public float m_minval;
		public float m_maxval;
		
		/// <summary>
		/// Holds a list of regions for a leaf, or a list of two subtrees (min side first) for an
		/// inner node; the properties choose the cast by IsLeaf.
		/// </summary>
		public object m_contents;
		
		public Node()
		{
			m_split = (int)SplitIDs.NO_SPLIT;
		}
		
		public bool IsLeaf
		{
			get { return m_split == (int)SplitIDs.NO_SPLIT; }
		}
		public List<Region<T>> Regions
		{
			get
			{
				return IsLeaf ? m_contents as List<Region<T>> : null;
			}
		}
		public List<KDTree2D<T>> Children
		{
			get { return IsLeaf ? null : m_contents as List<KDTree2D<T>>; }
		}
	};
	
	Node m_node;
	
	// creation
	
	public KDTree2D()
	{
		Clear();
	}
	
	public void Create(List<Region<T>> regions)
	{
		Create(regions, 0);
	}
	
	const int s_maxDepth = 16;
	const int s_splitCount = 4;
	public void Create(List<Region<T>> regions, int depth)
	{
		// A node with more than four regions is split, up to 16 levels deep; if every region lands
		// on one side, the depth cap is what stops the recursion.
		if (depth < s_maxDepth && regions.Count > s_splitCount)
		{
			List<Region<T>> minRegions = new List<Region<T>>();
			List<Region<T>> maxRegions = new List<Region<T>>();
			SplitRes split = Split(regions, minRegions, maxRegions);
			m_node.m_split = split.m_split;
			m_node.m_minval = split.m_minval;
			m_node.m_maxval = split.m_maxval;
			
			List<KDTree2D<T>> children = new List<KDTree2D<T>>(2);
			children.Add(new KDTree2D<T>());
			children.Add(new KDTree2D<T>());
			++depth;
			children[0].Create(minRegions, depth);
			children[1].Create(maxRegions, depth);
			
			m_node.m_contents = children;
		}
		else
		{
			m_node.m_contents = regions;
		}
	}
	
	struct SplitRes
	{
		public float m_minval;
		public float m_maxval;
		public int m_split;
		
		public SplitRes(float minval, float maxval, int split)
		{
			m_minval = minval;
			m_maxval = maxval;
			m_split = split;
		}
	}
	
	private SplitRes Split(List<Region<T>> regions,
		List<Region<T>> minRegions, List<Region<T>> maxRegions)
	{
		// get bounds
		Vector2 min = regions[0].m_bounds.Min;
		Vector2 max = regions[0].m_bounds.Max;
		for (int i=1; i<regions.Count; ++i)
		{
			Region<T> region = regions[i];
			Vector2 regionMin = region.m_bounds.Min;
			Vector2 regionMax = region.m_bounds.Max;
			min = new Vector2(Mathf.Min(regionMin.x, min.x), Mathf.Min(regionMin.y, min.y));
			max = new Vector2(Mathf.Max(regionMax.x, max.x), Mathf.Max(regionMax.y, max.y));
		}
		
		// get longest axis (1 = y, 0 = x)
		Vector2 len = max - min;
		// Ties go to x.
		int splitAxis = len.x < len.y
			? 1 : 0;
		
		// find split
		float split = (min[splitAxis] + max[splitAxis]) * 0.5f;
		
		// split by against split
		float minval = split;
		float maxval = split;
		
		for (int i=0; i<regions.Count; ++i)
		{
			Region<T> region = regions[i];
			float regMin = region.m_bounds.Min[splitAxis];
			float regMax = region.m_bounds.Max[splitAxis];
			
			if (regMax < split)
			{	// lower part
				minRegions.Add(region);
			}
			else if (regMin >= split)
			{	// upper part
				maxRegions.Add(region);
			}
			else
			{	// boundary
				// Example: with the split at 5, a region from 3 to 6 overhangs 1 to the right and
				// 2 to the left, so it goes to the min side and maxval grows to 6. Equal overhangs
				// go to the max side.
				float lRight = regMax - split;
				float lLeft = split - regMin;
				if (lRight < lLeft)
				{
					minRegions.Add(region);
					if (maxval < regMax)
					{
						maxval = regMax;
					}
				}
				else
				{
					maxRegions.Add(region);
					if (minval > regMin)
					{
						minval = regMin;
					}
				}
			}
		}
		
		return new SplitRes(minval, maxval, splitAxis);
	}
	
	// traversing
	
	public void Find(List<Region<T>> list, Vector2 pos)
	{
		Find(list, pos, 0f);
	}
	public void Find(List<Region<T>> list, Vector2 pos, float tolerance)
	{
		List<Region<T>> contents = m_node.Regions;
		if (contents != null)
		{	// leaf node
			list.AddRange(contents);
		}
		else
		{	// recurse down
			List<KDTree2D<T>> childQuads = m_node.Children;
			if (childQuads != null)
			{
				float val = pos[m_node.m_split];
				// A point below the split can still lie in a max-side region that reaches down to
				// m_minval, and likewise for m_maxval, so both children may be searched.
				if (val >= m_node.m_minval - tolerance)
				{
					childQuads[1].Find(list, pos, tolerance);
				}
				if (val < m_node.m_maxval + tolerance)
				{
					childQuads[0].Find(list, pos, tolerance);
				}
			}
		}
	}
	
	// ~traversing
	
	public void Clear()
	{
		// Starts as an empty leaf with null contents, so Find adds nothing until Create runs.
		m_node = new Node();
	}
	// ~creation
}
