/*
 * Opens the Tapjoy offer wall for "more games" when a connection exists, and otherwise shows an
 * alert. Dismissing clears the stored PlayHaven notification.
 */
using UnityEngine;

public class PlayHavenMoreGamesHandler : MonoBehaviour
{
	void OnOtherGames()
	{
		if( Application.internetReachability == NetworkReachability.NotReachable )
		{
			AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton( "No Internet", "Please connect to the internet to see more games", "OK" );
			return;
		}
		
		UIZollarManager.Instance.m_tapjoyOfferwallMgr.OnOpenOfferWall();
	}
	
	void OnPHDismiss()
	{
		PlayerPrefs.SetString( "PHNotify", string.Empty );
	}
}
