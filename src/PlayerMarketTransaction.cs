// The player's market and tutorial offers; TutorialResult values are stored in PlayerData["extra"]["MPTut"].
public class PlayerMarketTransaction
{
	public enum TutorialResult
	{
		NONE = 0,		// not offered yet
		STARTED = 1,	// MissionTutorial.StartMPTutorial
		ACCEPTED = 2,	// MenuTutorialManager runs TUTORIAL_MP
	}
}
