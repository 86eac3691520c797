// Stands in for Unity's immediate-mode GUI layout: the loop calls OnGUI once a frame; nothing is drawn, but a pass keeps the
// text of what it showed, and a control the host or a test clicks answers as pressed in the next pass.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUILayout
	{
		static readonly List<string> ms_drawing = new List<string>();
		static readonly List<string> ms_shown = new List<string>();
		static readonly HashSet<string> ms_clicks = new HashSet<string>();

		public static void BeginArea(Rect screenRect) { }

		public static void EndArea() { }

		public static void Label(string text) { ms_drawing.Add(text); }

		public static void Space(float pixels) { }

		public static bool Button(string text)
		{
			ms_drawing.Add(text);
			return ms_clicks.Remove(text);
		}

		public static bool Toggle(bool value, string text)
		{
			ms_drawing.Add(text);
			return ms_clicks.Remove(text) ? !value : value;
		}

		public static int SelectionGrid(int selected, string[] texts, int xCount)
		{
			int result = selected;
			for (int i = 0; i < texts.Length; i++)
			{
				ms_drawing.Add(texts[i]);
				if (ms_clicks.Remove(texts[i])) result = i;
			}
			return result;
		}

		// --- for the host or a test ---

		// the texts of the labels and controls the last OnGUI pass showed, in order
		public static IList<string> Shown { get { return ms_shown.AsReadOnly(); } }

		// the control showing this text is pressed (a toggle flips, a grid cell is chosen) in the next pass
		public static void Click(string text) { ms_clicks.Add(text); }

		// the loop runs every OnGUI between these; a click no control took is dropped
		internal static void BeginPass() { ms_drawing.Clear(); }

		internal static void EndPass()
		{
			ms_shown.Clear();
			ms_shown.AddRange(ms_drawing);
			ms_clicks.Clear();
		}

		internal static void Reset()
		{
			ms_drawing.Clear();
			ms_shown.Clear();
			ms_clicks.Clear();
		}
	}
}
