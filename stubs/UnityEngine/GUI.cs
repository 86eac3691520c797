// Stands in for Unity's immediate-mode GUI layout: OnGUI is never called, so controls draw nothing and are never pressed.
namespace UnityEngine
{
	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }

		public static void EndArea() { }

		public static void Label(string text) { }

		public static void Space(float pixels) { }

		public static bool Button(string text)
		{
			return false;
		}

		public static bool Toggle(bool value, string text)
		{
			return value;
		}

		public static int SelectionGrid(int selected, string[] texts, int xCount)
		{
			return selected;
		}
	}
}
