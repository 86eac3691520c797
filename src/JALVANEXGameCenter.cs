// Game Center's events as the game reaches them: JALVANEXGameCenter.GameCenterManager is the plug-in's GameCenterManager.
public class JALVANEXGameCenter
{
	public class GameCenterManager : global::GameCenterManager
	{
	}
}
