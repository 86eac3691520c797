using UnityEngine;

// Sits on the "NativeUnityManager" object, where the Java side sends its messages.
public class NativeCallback : MonoBehaviour
{
	public delegate void UserLoggedInHandler(string userId, string userName);
	public static event UserLoggedInHandler OnUserLoggedInOF;

	// sent by Java once a user logs in to OpenFeint: "<userId>|<userName>"
	public void UserLoggedInOF(string message)
	{
		int split = message.IndexOf('|');
		string userId = split < 0 ? message : message.Substring(0, split);
		string userName = split < 0 ? string.Empty : message.Substring(split + 1);
		Debug.Log("NativeCallback:UserLoggedInOF " + userId);
		if (OnUserLoggedInOF != null)
		{
			OnUserLoggedInOF(userId, userName);
		}
	}
}
