/*
 * Holds the player's social-network friends in static lists and keeps the game server's copy of
 * that list in sync. ReceiveFBFriends builds a list sorted by name. CompareStoredFriends then
 * compares it against the ids saved locally for this player, sends add and remove calls for the
 * differences, saves the new list and asks the server which friends play the game.
 * GetFriendsResponseData copies the server ids onto those friends and collects them in the
 * infected-friend list used by CiviliansManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OnlineFriends
{
	public class Friend
	{
		public string		m_name;
		public long			m_PID;
		public long			m_fbID;
		public WWWTexture			m_Tex;
	}
	
	/// <summary>
	/// Set by ReceiveFBFriends; CompareStoredFriends does nothing until it is true.
	/// </summary>
	static bool			m_bFriendsSet = false;
	public static List<Friend>	m_infectedFriends;
	
	public static List< Friend > ms_friends;

	public static int	NumFriends		{ get { return ( ms_friends == null ) ? 0 : ms_friends.Count; } }
	public static int	NumInfectedFriends		{ get { return ( m_infectedFriends != null ) ? m_infectedFriends.Count : 0; } }

	public static Friend GetFriend( int which )
	{
		// Returns null for an index past the end of the list.
		if( which < ms_friends.Count )
		{
			return ms_friends[ which ];
		}
		else
		{
			return null;
		}
	}
	
	public static Friend GetFriendByFbId( long fbId )
	{
		if( ms_friends == null )
		{
			return null;
		}
		
		foreach( Friend friend in ms_friends )
		{
			if( friend.m_fbID == fbId )
			{
				return friend;
			}
		}
		
		return null;
	}
	
	public static void ReceiveFBFriends( ArrayList friends )
	{
		Debug.Log( "ReceiveFBFriends" );
		m_bFriendsSet = true;
		ms_friends = new List< Friend >();
		m_infectedFriends = new List<Friend>();
		//convert the arraylist into something easier to use
		foreach( Dictionary< string, string > item in friends )
		{
			Debug.Log( "item[id]:" + item["id"] );
			Debug.Log( "item[name]:" + item["name"] );
			
			Friend newFriend = new Friend();
			
			// An id that fails to parse leaves m_fbID at 0.
			long.TryParse( item["id"], out newFriend.m_fbID );
			newFriend.m_name = item["name"];
			
			//resort while we're at it
			int i = 0;
			// Insertion sort: the new friend goes before the first name that compares greater or
			// equal. Adding Bob to [Ann, Cy] stops at Cy (i=1) and gives [Ann, Bob, Cy]; a tied
			// name goes before its twin.
			for( i = 0; i < ms_friends.Count; ++i )
			{
				if( newFriend.m_name.CompareTo( ms_friends[ i ].m_name ) <= 0 )
				{
					break;
				}
			}
			if( i >= ms_friends.Count )
			{
				ms_friends.Add( newFriend );
			}
			else
			{
				ms_friends.Insert( i, newFriend );
			}
		}
	}
	
	//sends an addFriends or removeFriends evvolor call
	static void EvvolorAddRemoveHelper( string friends, bool bAdd )
	{
		EvvolorTransaction		trans = PlayerUser.Instance.CreateNewEvvolorTransaction();
		Debug.Log("Trying to add/remove this string of friends: " + friends);
		if (!bAdd)
			trans.Method = "infected.player.removeFriends";
		else
			trans.Method = "infected.player.addFriends";
		trans.SetParameter( "token", PlayerUser.Instance.Token );
		trans.SetParameter( "facebook", friends );
		trans.Call();
	}
	
	//called when we have all our fb friends coming in [ ReceiveFBFriends ], and we've cached our fb friends list [ mp_postLevelManager setFriends ]
	public static void CompareStoredFriends( )
	{
		//first make sure we have both lists we need
		if( ms_friends == null || !m_bFriendsSet )
		{
			return;
		}
		
		
		//compare stored friends with new friends, and add/remove friends if necessary
		string friendsListRaw = PlayerPrefs.GetString( "friends_" + PlayerUser.Instance.PID );
		string[] friendsList = friendsListRaw.Split( new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries );

		//storing both the fbId and a bool telling us whether or not we've found that id yet
		Dictionary< long, bool > storedFriendsDict = new Dictionary< long, bool >();
		foreach( string id in friendsList )
		{
			long idLong;
			long.TryParse( id, out idLong );
			// A repeated stored id is kept once and only logged.
			if( !storedFriendsDict.ContainsKey( idLong ) )
			{
				storedFriendsDict.Add( idLong, false );
			}
			else
			{
				Debug.LogWarning( "WARN: found dupe id in stored friends: " + idLong );
			}
		}
		
		string addFriends = String.Empty;
		int numFriendsInList = 0;
		foreach( Friend friend in ms_friends )
		{
			if( storedFriendsDict.ContainsKey( friend.m_fbID ) )
			{
				storedFriendsDict[ friend.m_fbID ] = true;
			}
			else
			{
				if( addFriends.Length > 0 )
				{
					addFriends += ",";
				}
				addFriends += friend.m_fbID.ToString();
				
				// Ids go out in batches of at most 1000 per call, so 2500 new friends produce
				// three add calls of 1000, 1000 and 500.
				if( ++numFriendsInList >= 1000 )
				{
					EvvolorAddRemoveHelper( addFriends, true );
					numFriendsInList = 0;
					addFriends = String.Empty;
				}
			}
		}
		
		if( addFriends.Length > 0 )
		{
			EvvolorAddRemoveHelper( addFriends, true );
		}
				
		string remFriends = String.Empty;
		numFriendsInList = 0;
		// Stored ids that no current friend marked true are no longer friends and are sent for
		// removal, with the same batching.
		foreach( KeyValuePair< long, bool > pair in storedFriendsDict )
		{
			if( !pair.Value )
			{
				if( remFriends.Length > 0 )
				{
					remFriends += ",";
				}
				remFriends += pair.Key.ToString();
				
				if( ++numFriendsInList >= 1000 )
				{
					EvvolorAddRemoveHelper( remFriends, false );
					numFriendsInList = 0;
					remFriends = String.Empty;
				}
			}
		}
		
		if( remFriends.Length > 0 )
		{
			EvvolorAddRemoveHelper( remFriends, false );
		}
		
		//resave our fb friends
		WriteStoredFriends();
		
		//make the request
		EvvolorTransaction		trans = PlayerUser.Instance.CreateNewEvvolorTransaction();
		trans.Method = "infected.player.getFriends";
		// The server reply arrives later through GetFriendsResponseData.
		trans.CallbackSuccess = GetFriendsResponseData;
		trans.SetParameter( "token", PlayerUser.Instance.Token );
		trans.Call();
	}
	
	//called when we get the infected.player.getFriends evvolor callback
	public static void GetFriendsResponseData( EvvolorTransaction trans )
	{
		EvvolorNode	node = trans.ResponseData;
		Debug.Log( "Got friends data: " + node.ToString() );
		List< EvvolorNode >	friendsData = node[ "friends" ].AsList();
		foreach( EvvolorNode data in friendsData )
		{
			for( int i = 0; i < ms_friends.Count; ++i )
			{
				if( ms_friends[ i ].m_fbID == data[ "facebookid" ].AsLong() )
				{
					ms_friends[ i ].m_PID = data[ "id" ].AsLong();
					// Appends without clearing; only ReceiveFBFriends resets this list, so a
					// repeated reply adds the same friends again.
					m_infectedFriends.Add( ms_friends[ i ]);
					break;
				}
			}
		}
	}
	
	static void WriteStoredFriends()
	{
		string friendsList = string.Empty;
		for( int i = 0; i < ms_friends.Count; ++i )
		{
			// Each id is followed by '|', including the last.
			friendsList += ms_friends[ i ].m_fbID + "|";
		}

		PlayerPrefs.SetString( "friends_" + PlayerUser.Instance.PID, friendsList );
	}
	
	public static WWWTexture RequestFriendTexture( GameObject hostObject, Friend friend )
	{
		if( friend != null )
		{
			// Replaces any earlier texture on this friend.
			friend.m_Tex = FacebookUtility.RequestFBProfileTexture( hostObject, friend.m_fbID );
			return friend.m_Tex;
		}
		// A null friend gives a null texture.
		return null;
	}
	
	public static WWWTexture RequestRandomFriendTexture( GameObject hostObject )
	{
		Friend friend;
		
		//check to see if it matters - friends ordering based on profile pic isn't in yet
		int tries = UnityEngine.Random.Range( 0, ms_friends.Count );
		friend = ms_friends[ tries ];
		if( friend.m_fbID <= 0 )
		{
			for( tries = 0; tries < ms_friends.Count; ++tries )
			{
				friend = ms_friends[ tries ];
				if( friend.m_fbID > 0 )
				{
					break;
				}
			}
		}
		
		return RequestFriendTexture( hostObject, friend );
	}
	
}
