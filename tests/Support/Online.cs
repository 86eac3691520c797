// Logging the game's player in to the backend stand-in, as the game does: PlayerUser.AuthTransaction and its reply.
using UnityEngine;
using Xunit;

public static class Online
{
	/// Logs in by a login type and its id ("facebook", "9001"; or "id" with a player the backend holds) and steps frames until the reply is in.
	public static PlayerUser Login(string type, string id, string name)
	{
		Backend.BackendServer server = TestBackend.Server;
		PlayerUser user = PlayerUser.Instance;
		user.AuthTransaction(type, id, name);
		GameTest.RunUntil(() => !user.AuthInProgress);
		Assert.True(user.Token.Length > 0, "the login failed");
		return user;
	}

	/// The backend's record of the logged-in player.
	public static Backend.Player Me
	{
		get { return TestBackend.Server.State.Players[PlayerUser.Instance.PID]; }
	}
}
