/*
 * Relays Tapjoy results to static events that other code subscribes to. The Instance getter builds
 * the manager lazily on first access. At the same time it creates a second persistent object with
 * TapjoyAndroidManager, so both survive scene loads.
 */
using UnityEngine;

public class JALVANEXTapjoyManager : MonoBehaviour {

	public static GameObject ms_internalManager = null;

	public static event System.Action<int> tapPointsReceivedEvent;
	public static event System.Action receiveTapPointsFailedEvent;
	public static event System.Action<int> tapPointsSpentEvent;
	public static event System.Action spendTapPointsFailedEvent;

	private static JALVANEXTapjoyManager ms_instance;
	public static JALVANEXTapjoyManager Instance
	{
		get
		{
			// Both objects are created only on the first access, so repeated access never
			// duplicates the plugin listener.
			if( null == ms_instance )
			{
				GameObject go = new GameObject();
				DontDestroyOnLoad( go );
				
				ms_instance = go.AddComponent<JALVANEXTapjoyManager>();

				GameObject go2 = new GameObject();
				DontDestroyOnLoad( go2 );
				go2.AddComponent<TapjoyAndroidManager>();
			}
			return ms_instance;
		}
	}
	
	public void tapPointsReceived( int points )
	{
      // Each relay checks for null first, so raising an event with no subscribers does nothing.
      if( null != tapPointsReceivedEvent )
      {
         tapPointsReceivedEvent( points );
      }
	}


	public void receiveTapPointsFailed()
	{
		if( null != receiveTapPointsFailedEvent )
		{
			receiveTapPointsFailedEvent();
		}
	}

	public void tapPointsSpent( int remainingTapPoints )
	{
		if( null != tapPointsSpentEvent )
		{
			tapPointsSpentEvent( remainingTapPoints );
		}
	}
	
	public void spentTapPointsFailed()		
	{
		if( null != spendTapPointsFailedEvent )
		{
			spendTapPointsFailedEvent();
		}
	}	
}
