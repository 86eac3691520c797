/*
 * Tracks items in a 2D grid, each wrapped in a token whose square region is sized from the item's
 * Bloat, and builds symmetric overlap lists at most once per frame. Add wraps an item and places
 * it through Move, while Move and Remove keep the grid in step with the token set. Find and
 * UpdateOverlaps share one scratch list of grid results.
 */
using UnityEngine;
using System.Collections.Generic;

public class OverlapDatabase<T> where T : OverlapDatabase<T>.OverlapDBQuery {
	public abstract class OverlapDBQuery {
		public abstract float Bloat { get; }
	}
	
	public class Token {
		public T m_item;
		
		protected Dictionary<T,T> m_overlaps; 
		public Dictionary<T,T> Overlaps { get { return m_overlaps; } }
	}
	
	private class ODToken : Token {
		public Region<ODToken> m_region;
		public int m_intervalI;

		public int m_frameCount{get; private set;}
		public int m_prio;
		
		private const int _s_initNumOverlaps = 4;
		/// <summary>
		/// A list counts as stale once its stamp is older than the priority allows: with priority 1
		/// and a stamp of 10, the list is still kept at frame 11 (10 &lt; 10 is false) and is
		/// cleared at frame 12.
		/// </summary>
		public new Dictionary<T,T> Overlaps { get {
			if(m_overlaps == null)
				m_overlaps = new Dictionary<T, T>(_s_initNumOverlaps);
			else if(m_frameCount < Time.frameCount - m_prio) {
				m_frameCount = Time.frameCount;
				m_overlaps.Clear();
			}
			return m_overlaps;
		} }
	}
	
	private HGrid2D<ODToken> m_grid;
	private Dictionary<ODToken,ODToken> m_set = new Dictionary<ODToken, ODToken>();
	private List<Region<ODToken>> _m_gridReturn = new List<Region<ODToken>>(_s_initNumGridReturn);
	private const int _s_initNumGridReturn = 16;
	private int m_frameCount;

	public OverlapDatabase(Vector2 center, float minInterval) {
		m_grid = new HGrid2D<ODToken>(center, minInterval);
	}
	
	public Token Add(T item, Vector2 pos, int priority) {
		ODToken token = new ODToken();
		token.m_item = item;
		// Clamping to 1 keeps the staleness test from passing every frame.
		token.m_prio = Mathf.Max(1, priority);
		m_set[token] = token;
		
		Move(token, pos);
		return token;
	}

	public void Move(Token token, Vector2 pos) {
		ODToken t = (ODToken)token;
		if(m_set.ContainsKey(t)) {
			float d = t.m_item.Bloat;
			Vector2 extent = new Vector2(d, d) * 2;
		
			// The region is taken out of the grid before its bounds change and is then re-added,
			// so the grid is filed under the new bounds.
			if(t.m_region != null) {
				m_grid.Remove(t.m_region);
				
				t.m_region.m_bounds.Center = pos;
				t.m_region.m_bounds.Extent = extent;
			} else {
				t.m_region = new Region<ODToken>(new Bounds2D(pos, extent), t);
			}

			t.m_intervalI = m_grid.Add(t.m_region);
		}
	}
	
	public void Remove(Token token) {
		ODToken t = (ODToken)token;
		// The key goes, so the set doesn't grow and later Move or Remove calls on this token do
		// nothing.
		if(m_set.Remove(t)) {
			m_grid.Remove(t.m_region);
		}
	}
	
	public void Find(List<T> list, Vector2 pos) {
		_m_gridReturn.Clear();
		m_grid.Find(_m_gridReturn, pos);
		for(int i = 0; i < _m_gridReturn.Count; ++i) {
			Region<ODToken> r = _m_gridReturn[i];
			// Grid results are only candidates, so each one is tested against the point.
			if(r != null && r.Inside(pos)) {
				ODToken token = r.m_item;
				list.Add(token.m_item);
			}
		}
	}
	
	public void UpdateOverlaps() {
		if(m_frameCount != Time.frameCount) {
			m_frameCount = Time.frameCount;

			foreach(KeyValuePair<ODToken,ODToken> kvp in m_set) {
				ODToken a = kvp.Key;
				Region<ODToken> theReg = a.m_region;

				if(a.m_frameCount < Time.frameCount - a.m_prio) {
					_m_gridReturn.Clear();
					m_grid.Find(_m_gridReturn, theReg.m_bounds.Center, a.m_intervalI);
	
					if(_m_gridReturn.Count > 0) {
						Dictionary<T,T> aOverlaps = a.Overlaps;
						for(int i = 0; i < _m_gridReturn.Count; ++i) {
							Region<ODToken> r = _m_gridReturn[i];
							if(r != theReg) {
								ODToken b = r.m_item;
								// Each pair is recorded on both sides. b's list is added to as it stands:
								// only b's own pass clears it, so no pass loses a pair another one found.
								if(r.m_bounds.Overlaps(theReg.m_bounds)) {
									Dictionary<T,T> bOverlaps = ((Token)b).Overlaps ?? b.Overlaps;
									aOverlaps[b.m_item] = b.m_item;
									bOverlaps[a.m_item] = a.m_item;
								}
							}
						}
					}
				}
			}
		}
	}
}
