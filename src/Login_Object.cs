/*
 * Runs the one-time startup for the app: it allocates and releases a memory block early, sets the
 * debug flag on test builds, creates a local player when none is saved, and starts analytics,
 * Facebook and Tapjoy. It also starts a coroutine that finds the player's location. The static
 * m_bAppStarted flag keeps these steps from running again when the object is loaded a second time.
 * Location falls back from GPS to the last saved position and then to a random point in New York.
 */
using UnityEngine;
using System.Collections;

public class Login_Object : MonoBehaviour
{
	/// <summary>
	/// Static, so the flag outlives scene reloads. Awake checks it before Start sets it, which
	/// means the allocation also runs in the first scene.
	/// </summary>
	private static bool 	m_bAppStarted;

	public LocalizedString m_localNotify1  = new LocalizedString("Kill some zombies in Infected today to get your daily bonus!");
	public LocalizedString m_localNotify3  = new LocalizedString("Help! Your favorite restaurant is in danger! Play Infected and help take back the city!");
	public LocalizedString m_localNotify5  = new LocalizedString("The Infected zombies are feeling neglected. Come back and hug them with your shotgun!");
	public LocalizedString m_localNotifyMP = new LocalizedString("Keep your Infected spreading!  Play more multiplayer to Infect the World!");
	public static LocalizedString m_localNotifyOK = new LocalizedString("OK!");

	public static LocalizedString m_locationDenied	 	  = new LocalizedString("Using default location.");
	public static LocalizedString m_locationDeniedText   = new LocalizedString("Looks like you have GPS turned off. You will appear in NYC until you enable GPS in your device Settings.");
	

	void Awake()
	{
	    if (!m_bAppStarted)
	    {
	        ///We're gonna allocate 6 MB right off the bat in order to avoid OOM crashes due to the way big storage arrays are allocated during gameplay
	        object[] stuff = new object[6 * 1024];
	        for (int i = 0; i < 6 * 1024; ++i)
	        {
	            stuff[i] = new byte[1024];
	        }
	        // Dropping the only reference right away turns the whole block into garbage.
	        stuff = null;
	    }
	}

	public void SetToNYC()
	{ 
		// The longitude range is given high to low. The value falls between 73.58 and 74.12 and is
		// stored negated as a western longitude. Saving it means later failures reuse the same
		// point.
		float lat = Random.Range(40.56f, 40.95f);
		float lon = Random.Range(74.12f, 73.58f);
	    PlayerUser.SetLocation(lat, -lon);
	    PlayerPrefs.SetFloat("lastLat", lat);
	    PlayerPrefs.SetFloat("lastLng", -lon);
	}
	
	
	IEnumerator GetLocation()
	{
	    Debug.LogWarning("GetLocation starting");

	    iPhoneSettings.StartLocationServiceUpdates();
	    // Checks the status once a second, up to 20 times. A service still initializing after that
	    // is handled as a failure below.
	    int maxWait = 20;
	    while (iPhoneSettings.locationServiceStatus == LocationServiceStatus.Initializing && maxWait > 0)
	    {
	        yield return new WaitForSeconds(1);
	        maxWait--;
	    }

		if (iPhoneSettings.locationServiceStatus == LocationServiceStatus.Failed || iPhoneSettings.locationServiceStatus == LocationServiceStatus.Initializing)
	    {
			Debug.LogWarning("GetLocation failed");
	        if (PlayerPrefs.HasKey("lastLat"))
	        {
	      	  	float lat = PlayerPrefs.GetFloat("lastLat"), lng = PlayerPrefs.GetFloat("lastLng");
				// A saved position of exactly 0,0 is treated as no position, and a new New York
				// point is chosen.
				if (lat == 0 && lng == 0)
				{
					SetToNYC();
				}
				else 
				{
	      	 	 	PlayerUser.SetLocation(lat, lng);
				}
	        }
			else
			{
				Debug.Log("location services could not get location. Setting to NYC");
				
				SetToNYC();
				
				// The alert appears only when there is no saved position and the user has turned
				// location services off.
				if( !iPhoneSettings.locationServiceEnabledByUser )
			    {
			    	AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton( m_locationDenied, m_locationDeniedText, m_localNotifyOK );
			    }
			}
	    } 
	    else
	    {
			Debug.LogWarning("GetLocation success " + iPhoneInput.lastLocation.latitude + " " + iPhoneInput.lastLocation.longitude);
			
	        PlayerUser.SetLocation(iPhoneInput.lastLocation.latitude, iPhoneInput.lastLocation.longitude);
	        PlayerPrefs.SetFloat("lastLat", iPhoneInput.lastLocation.latitude);
	        PlayerPrefs.SetFloat("lastLng", iPhoneInput.lastLocation.longitude);
	    }

	    // Every branch reaches this line, so updates are stopped whether the lookup succeeded or
	    // not.
	    iPhoneSettings.StopLocationServiceUpdates();
	}
	
	void Start()
	{
	    //Make sure that debug logs are enabled on test builds and in editor.
	    if (GlobalSettings.GetApplicationVersion().StartsWith("0.") || Application.isEditor)
	    {
	        // Builds whose version string starts with "0." count as test builds.
	        Debug.isDebugBuild = true;
	    }

	    if (!m_bAppStarted)
	    {			
			m_bAppStarted = true;
			
	        string version = GlobalSettings.GetApplicationVersion();
	        //in case we need any special actions for new versions, this is how we'd do it
	        PlayerUser User = PlayerUser.Instance;
	        if (User.PID < 0) User.SetLocalPlayer(); // no saved player: play as the local one until a login

	        JALVANEXFlurry.StartSession("YOUR_FLURRY_API_KEY");

			Debug.Log("StartCoroutine( GetLocation() );");
			StartCoroutine(GetLocation());
			
			AutoCreatedSingleton<JALVANEXFacebook>.Instance.Init( "YOUR_FACEBOOK_APP_ID" );

			Debug.Log("JALVANEXTapjoyManager.tapPointsReceivedEvent += tapPointsReceived;");
			// Subscriptions happen only on the first run, but OnDisable removes them each time, so
			// the manager's static events don't keep a disabled component alive.
			JALVANEXTapjoyManager.tapPointsReceivedEvent += tapPointsReceived;
			JALVANEXTapjoyManager.receiveTapPointsFailedEvent += receiveTapPointsFailed;
			AutoCreatedSingleton<JALVANEXTapjoy>.Instance.Init( "YOUR_TAPJOY_APP_ID", "YOUR_TAPJOY_SECRET_KEY", true );
			AutoCreatedSingleton<JALVANEXTapjoy>.Instance.SetVideoCacheCount( 2 );			
	    }
	}
	
	void OnDisable()
	{
		JALVANEXTapjoyManager.tapPointsReceivedEvent -= tapPointsReceived;
		JALVANEXTapjoyManager.receiveTapPointsFailedEvent -= receiveTapPointsFailed;
	}
	
	private void tapPointsReceived( int totalPoints )
	{
		Debug.Log( "tapPointsReceived: " + totalPoints );
	}

	private void receiveTapPointsFailed()
	{
		Debug.Log( "receiveTapPointsFailed" );
	}	
}
