// The local multiplayer player; only its PlayerInfo name is still referred to.
public class MPPlayer_Local
{
	public class PlayerInfo
	{
	}
}
