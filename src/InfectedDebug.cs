// Debug switches, set from the debug menus.
public static class InfectedDebug
{
	public static bool m_bAllUnitsAvailable = false;
	public static bool m_bUnlockAllUnits = false;
	public static bool m_bUnlockAllLevels = false;
	public static bool m_bDebugCantLose = false;
	public static bool m_bDebugDrawUnitRadius = false;
	public static bool m_bDebugInfiniteMoney = false;
	public static bool m_bDebugShowFPS = false;
}
