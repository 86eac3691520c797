/*
 * Singleton wrapper around OpenFeintFacade. StartUpOpenFeint must be called first: until then the
 * facade is null and every launch, score and achievement call does nothing. Logins arrive through
 * NativeCallback.OnUserLoggedInOF into AndroidUserLogInEventHandler, which stores the user id and
 * name in static fields and raises OnUserLoggedIn.
 */
#pragma warning disable 0618
using UnityEngine;


public class JALVANEXOpenFeint : AutoCreatedSingleton<JALVANEXOpenFeint>
{
	public delegate void UserLogInEventHandler( string userId );
	public static event UserLogInEventHandler OnUserLoggedIn;
	public static event UserLogInEventHandler OnUserLoggedOut;
	
	private bool        m_started = false;
	private static string  ms_userId;
	private static string  ms_userName;

	private OpenFeintFacade m_androidOpenFeint;

	private void HandleUserLoggedIn( string userId )
	{
      if( OnUserLoggedIn != null )
      {
         OnUserLoggedIn( userId );
      }
   }
   
   private void HandleUserLoggedOut( string userId )
   {
      if( OnUserLoggedOut != null )
      {
         OnUserLoggedOut( userId );
      }
   }

   public void StartUpOpenFeint( string name, string key, string secret, string id, int orientation = 0 )
   {
      Debug.Log("JALVANEXOpenFeint:StartUpOpenFeint");
      // Repeated calls after a successful start return at once, so the facade is initialized only
      // once.
      if (m_started == true)
      {
         return;
      }

		// The login handler is subscribed only when this method creates the NativeUnityManager
		// object. If an object with that name already exists, no subscription happens here.
		if (GameObject.Find("NativeUnityManager") == null)
		{
			Debug.Log("Setting up NativeUnityManager Game Object");
			GameObject go = new GameObject( "NativeUnityManager" );
			DontDestroyOnLoad( go );
			go.AddComponent<NativeCallback>();
			NativeCallback.OnUserLoggedInOF += AndroidUserLogInEventHandler;
		}

      m_androidOpenFeint = new OpenFeintFacade();
      m_androidOpenFeint.Init( name,key,secret,id,orientation);
      m_started = true;
   }

      
   public bool IsStarted()
   {
      return m_started;
   }

   public string GetLocalUsername()
   {
      return ms_userName;
   }
   public string GetLocalUserId()
   {
      // Returns the empty string unless the facade is started and reports a logged-in user. Even
      // then, it returns null if no login callback has set ms_userId yet.
      if( m_started == true && null!= m_androidOpenFeint && m_androidOpenFeint.isUserLoggedIn())
      {
         return ms_userId;
      }

      return System.String.Empty;
   }



   public void LaunchMainPage()
   {
      if( null != m_androidOpenFeint )
      {
         m_androidOpenFeint.LaunchDashboard();
      }
   }

   /// <summary>
   /// Opens the same dashboard as LaunchMainPage.
   /// </summary>
   public void LaunchLoginPage()
   {
      if( null != m_androidOpenFeint )
      {
         m_androidOpenFeint.LaunchDashboard();
      }
   }

   public void LaunchAchievementsPage()
   {
      if( null != m_androidOpenFeint )
      {
         m_androidOpenFeint.LaunchAchievements();
      }
   }

   public void LaunchLeaderboardsPage()
   {
      if( null != m_androidOpenFeint )
      {
         m_androidOpenFeint.LaunchLeaderboards();
      }
   }

   public void SubmitHighScore( int score, string displayText, string leaderboardId, bool silently )
   {
      if( null != m_androidOpenFeint )
      {
         m_androidOpenFeint.SubmitHighScore( score, displayText, leaderboardId, silently );
      }
   }

   /// <summary>
   /// This overload goes to the facade's SubmitScore with the arguments in reverse order, and has
   /// no display text or silent flag.
   /// </summary>
   public void SubmitHighScore( int score, string leaderboardId )
   {
      if( null != m_androidOpenFeint )
      {
         m_androidOpenFeint.SubmitScore( leaderboardId, score );
      }
   }
   
   public void UnlockAchievement( int achievementId )
   {
      if( null != m_androidOpenFeint )
      {
         m_androidOpenFeint.SubmitAchievement( achievementId );
      }
   }   
   
   /// <summary>
   /// Replaces the stored id and name on every login callback, even when no one is listening to
   /// OnUserLoggedIn.
   /// </summary>
   public void AndroidUserLogInEventHandler( string userId, string userName )
   {
      Debug.Log("AndroidUserLogInEventHandler " + userId  + " " + userName );
      ms_userId = userId;
      ms_userName = userName;
      if( OnUserLoggedIn != null )
      {
         OnUserLoggedIn( userId );
      }
   }
}
