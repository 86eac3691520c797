/*
 * Sends a leaderboard request for the "test" level when the component starts, logs each returned
 * entry's player id, name and score, and then destroys the transaction component.
 */
using UnityEngine;

public class EvvolorSandbox : MonoBehaviour
{
	void Start()
	{
		EvvolorTransaction evvolorTransaction = gameObject.AddComponent<EvvolorTransaction>();
		evvolorTransaction.CallbackSuccess = new EvvolorTransaction.CallbackDel( Response );
		evvolorTransaction.Method = "infected.leaderboard.GetLeaderboard";
		evvolorTransaction.SetParameter( "level", "test" );
		evvolorTransaction.Call();
	}

	void Response( EvvolorTransaction transaction )
	{
		EvvolorNode node = transaction.ResponseData;
		foreach( EvvolorNode leaderboard in node[ "leaderboard" ].AsList() )
		{
			int score 				= leaderboard["score"].AsInt();
			Debug.Log( "Score: " + leaderboard["player"]["id"] + " " + leaderboard["player"]["name"] + " " + score );
		}
		Destroy( transaction );
	}
}
