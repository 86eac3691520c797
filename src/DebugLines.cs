/*
 * Collects debug line segments in static lists, and a hidden, auto-created component redraws them
 * each frame. Persistent lines are redrawn until Clear is called; temp lines are drawn once and
 * then dropped. Nothing is recorded until the hidden component's Start has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugLines : MonoBehaviour
{
	private static int s_frame = -1;
	private struct LineData
	{
		public Vector3 m_start;
		public Vector3 m_end;
		public Color m_color;
	}
	private static List<LineData> s_lines = new List<LineData>();
	private static List<LineData> s_templines = new List<LineData>();
	
	// public functions
	
	private static DebugLines Inst;
	private static void CheckExists()
	{
		if (Inst == null)
		{
			// create object with hideflags
			GameObject g = new GameObject("_DebugLines") { hideFlags = HideFlags.HideAndDontSave };
			Inst = g.AddComponent<DebugLines>();
		}
	}
	
	public static void Line(Vector3 start, Vector3 end, Color color, bool temp)
	{
		CheckExists();
		
		// s_frame stays -1 until Start runs, so lines added in the frame the helper object is
		// created are discarded.
		if (s_frame != -1)
		{
			List<LineData> lineData = temp
				? s_templines
				: s_lines;
			
			lineData.Add(new LineData(){ m_start = start, m_end = end, m_color = color });
		}
	}
	public static void Circle(Vector3 center, float radius, Color color, bool temp)
	{
		CheckExists();
		
		if (s_frame != -1)
		{
			const int step = 24;
			
			Vector3 r = center + new Vector3(radius, 0f, 0f);
			// d is advanced before it is used, so the segments end at 24, 48 ... 360 degrees: 15
			// chords in the XZ plane, the last one closing back on the start point.
			for (int d=0; d<360;)
			{
				d += step;
				float angle = Mathf.PI / 180f * d;
				Vector3 s = center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;

				Line(r, s, color, temp);
				
				r = s;
			}
		}
	}
	
	public static void Clear()
	{
		s_lines.Clear();
		s_templines.Clear();
	}
	
	// MonoBehaviour functions
	
	void Start()
	{
		s_frame = 0;
	}
	
	void Update()
	{
		// Keeps the lines from being drawn twice in one frame.
		if (s_frame != Time.frameCount)
		{
			for (int i=0; i<s_lines.Count; ++i)
			{
				Debug.DrawLine(s_lines[i].m_start, s_lines[i].m_end, s_lines[i].m_color);
			}
			for (int i=0; i<s_templines.Count; ++i)
			{
				Debug.DrawLine(s_templines[i].m_start, s_templines[i].m_end, s_templines[i].m_color);
			}
			s_templines.Clear();
			
			s_frame = Time.frameCount;
		}
	}
}
