using UnityEngine;

public class JALVANEXStoreKitManager : MonoBehaviour {

	public static event System.Action<string> purchaseSucceededEvent;
	public static event System.Action<string> purchaseFailedEvent;
	public static event System.Action<string> purchaseCancelledEvent;

	private static JALVANEXStoreKitManager ms_instance;
	public static JALVANEXStoreKitManager Instance
	{
		get
		{
			if( null == ms_instance )
			{
				GameObject go = new GameObject();
				DontDestroyOnLoad( go );
				
				ms_instance = go.AddComponent<JALVANEXStoreKitManager>();

				GameObject go2 = new GameObject();
				DontDestroyOnLoad( go2 );
				go2.AddComponent<IABAndroidManager>();
			}
			return ms_instance;
		}
	}
	
	public void initializationFinished( bool billingSupported )
	{
		Debug.Log( "JALVANEXStoreKitManager:initializationFinished( " + billingSupported + " )", "JALVANEXStoreKit" );
	}

	public void purchaseSucceeded( string productId )
	{
		if( null != purchaseSucceededEvent )
		{
			purchaseSucceededEvent( productId );
		}
	}

	public void purchaseFailed( string error )
	{
		if( null != purchaseFailedEvent )
		{
			purchaseFailedEvent( error );
		}
	}

	public void purchaseCancelled( string error )
	{
		if( null != purchaseCancelledEvent )
		{
			purchaseCancelledEvent( error );
		}
	}
}
