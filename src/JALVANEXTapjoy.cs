/*
 * Singleton bridge between the Tapjoy Android plugin and the game. Awake hooks the plugin's point
 * events and touches JALVANEXTapjoyManager.Instance, which creates the manager and the plugin's
 * listener object. Each plugin callback is then forwarded to the manager, which raises the static
 * events that game code subscribes to. Init starts the plugin and turns on this class's log
 * channel.
 */
using UnityEngine;

public class JALVANEXTapjoy : AutoCreatedSingleton<JALVANEXTapjoy>
{
   public void Awake()
   {	
      Debug.Log( "JALVANEXTapJoy:Awake", "JALVANEXTapJoy" );
      InitializeDelegates();
      //force load the tapjoy manager
      JALVANEXTapjoyManager rtm = JALVANEXTapjoyManager.Instance;
      // ToString only makes sure the local variable is used. The Instance getter above is what
      // creates the objects.
      rtm.ToString();
   }

   public void Init( string applicationId, string secretKey, bool shouldInitVideo )
   {
      Debug.EnableChannel( "JALVANEXTapJoy", true );
      TapjoyAndroid.init( applicationId, secretKey, shouldInitVideo );
   }
   
   public void Shutdown()
   {
   }
   
   public void SetVideoCacheCount( int count )
   {
      TapjoyAndroid.setVideoCacheCount( count );
   }
		
	public void GetTapPoints()
	{
		TapjoyAndroid.getTapPoints();
	}
	
	public void ShowOffers()
	{
		TapjoyAndroid.showOffers();
	}

	public void SpendTapPoints(int points)
	{
		TapjoyAndroid.spendTapPoints( points );
	}

   //***********************
   //** Internal Functions
   //***********************
   private void InitializeDelegates()
   {
      TapjoyAndroidManager.getUpdatePointsEvent += getUpdatePoints;
	  TapjoyAndroidManager.getUpdatePointsFailedEvent += getUpdatePointsFailed;
      TapjoyAndroidManager.getSpendPointsResponseEvent += getSpendPointsResponse;
		TapjoyAndroidManager.getSpendPointsResponseFailedEvent += getSpendPointsResponseFailed;
		
   }
   
   void DestroyDelegates()
	{
	}
	
	private void getUpdatePoints( int totalPoints )
	{
		JALVANEXTapjoyManager.Instance.tapPointsReceived( totalPoints );
	}
	
	private void getUpdatePointsFailed( string s )
	{
		JALVANEXTapjoyManager.Instance.receiveTapPointsFailed();
	}
	
	/// <summary>
	/// The spend response arrives as a string. int.Parse throws FormatException if it is not a
	/// plain integer.
	/// </summary>
	private void getSpendPointsResponse( string totalPoints )
	{
		JALVANEXTapjoyManager.Instance.tapPointsSpent( int.Parse(totalPoints) );
	}
	
	private void getSpendPointsResponseFailed( string s )
	{
		JALVANEXTapjoyManager.Instance.spentTapPointsFailed();
	}
	
}
