// The multiplayer trace log, switched on from the debug menu.
public static class OnscreenLog
{
	public static bool m_bEnableLog = false;

	public static void Log(string message)
	{
		if (m_bEnableLog)
		{
			Debug.Log(message);
		}
	}
}
