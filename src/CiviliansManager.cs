/*
 * Builds the identities of the game's civilians from a pool of save entries. Each entry marks a
 * real friend or a made-up one, holds a numeric id and a level, and is stored as flat numbered
 * keys in the "extra" section of the player's online record. GetNextCivilianIdentity loads the
 * pool on first use and hands out entries in order, growing the pool through AddNewToPool when the
 * index runs past its end. GetCivilianIdentity turns each entry into a new object with level stats
 * and a face icon. UpdateAndSave raises VIP levels after a win and writes the whole pool back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// the save data for all civilians (and zombies) is stored in the extra-data on the players record
/// when civilians are created originally, a random set of saved friends is chosen and they created with that data
///  each time a civilian is created, m_nextCivilianIndex increments on it's own
///  if there are more civilians needed than civilians in the pool, new save data is added to the pool
///   and that data gets saved when a level ends in any way but death
/// </summary>
public class CiviliansManager : Singleton< CiviliansManager >
{
	//faces of the default civilian icons
	public PackedSprite		m_defaultFriendIcons;
	
	public SimpleSprite		m_friendFacePrefab;
	
	public bool				m_bFakeFriendsOnly;
	
	//fake friends list
	[Serializable] public class FakeFriends
	{
		public LocalizedString						m_name;
	}
	public FakeFriends[]		m_fakeFriends;
	
	//the data for each of the palyer levels, indexed by: civilianID.m_level
	public CivilianIdentity.LevelStats[] m_levelStats;
	/// <summary>
	/// Highest index into m_levelStats; with five stats entries the maximum level is 4.
	/// </summary>
	public int		MaxCivilianLevel	{ get { return m_levelStats.Length - 1; } }
	
	//the pool of civilians
	public List< CivilianIdentity.SaveData >		m_civilianDataPool;
	
	//the next index
	int		m_nextCivilianIndex;
	
	public void OnDestroy()
	{
		m_defaultFriendIcons = null;
		m_friendFacePrefab = null;
		m_fakeFriends = null;
		m_levelStats = null;
		m_civilianDataPool = null;
	}
	
	public override void Awake()
	{
		base.Awake();
	}
	
	/// <summary>
	/// load civilian data pool from the extra data on the player's save data 
	/// </summary>
	private void Load()
	{
		//load the civilian pool array
		List< EvvolorNode >		loaded = new List< EvvolorNode >();
		
		// The count key bounds the read, so entries past it that an earlier, larger save left
		// behind are never read back.
		int numCivilians = PlayerUser.Instance.PlayerData[ "extra" ][ "civilianPoolSize4" ].AsInt();
		Debug.Log( "LOADING CIVIES " + numCivilians );
		for( int i = 0; i < numCivilians; ++i )
		{	
			EvvolorNode	civilianData = new EvvolorNode();
			civilianData.SetValue( new Dictionary< string, EvvolorNode >() );
			civilianData[ "bRealFriend" ].SetValue( PlayerUser.Instance.PlayerData[ "extra" ][ String.Format( "civilianPool_{0}_bRealFriend", i ) ].AsInt() );
			civilianData[ "fbOrFakeId" ].SetValue( PlayerUser.Instance.PlayerData[ "extra" ][ String.Format( "civilianPool_{0}_fbOrFakeId", i ) ].AsLong() );
			civilianData[ "level" ].SetValue( PlayerUser.Instance.PlayerData[ "extra" ][ String.Format( "civilianPool_{0}_level", i ) ].AsInt() );
			loaded.Add( civilianData );
		}
		
		//process the civilians that were just loaded
		m_civilianDataPool = new List< CivilianIdentity.SaveData >();
		// With fake friends only, the stored entries are read but dropped, which leaves the pool
		// empty so that every civilian is generated fresh.
		if( !m_bFakeFriendsOnly )
		{
			foreach( EvvolorNode civilianData in loaded )
			{
				CivilianIdentity.SaveData	newSaveData = new CivilianIdentity.SaveData();
				newSaveData.m_bRealFriend = civilianData[ "bRealFriend" ].AsBool();
				newSaveData.m_fbOrFakeId = civilianData[ "fbOrFakeId" ].AsLong();
				newSaveData.m_level = civilianData[ "level" ].AsInt();
	
				//skip this one if we can't find the facebook friend with this data
				//because it probably means the facebook login token expired
				if( newSaveData.m_bRealFriend && OnlineFriends.GetFriendByFbId( newSaveData.m_fbOrFakeId ) == null )
				{
					continue;
				}
				
				m_civilianDataPool.Add( newSaveData );					
				Debug.Log( String.Format( "loaded civie {0} {1} {2}", 
					newSaveData.m_bRealFriend, newSaveData.m_fbOrFakeId, newSaveData.m_level ) );
			}
		}
	}
	
	//take the current pool of civiliean save data and save it to the extra data on the player's save data
	public void Save()
	{
		// Fake-only sessions never write, so the record keeps whatever real-friend pool it had.
		if( m_bFakeFriendsOnly )
		{
			return;
		}
		
		//save the civilian pool array
		List< EvvolorNode >		saveData = new List< EvvolorNode >();
		foreach( CivilianIdentity.SaveData data in m_civilianDataPool )
		{
			EvvolorNode	civilianData = new EvvolorNode();
			civilianData.SetValue( new Dictionary< string, EvvolorNode >() );
			civilianData[ "bRealFriend" ].SetValue( data.m_bRealFriend ? 1 : 0 );
			civilianData[ "fbOrFakeId" ].SetValue( data.m_fbOrFakeId );
			civilianData[ "level" ].SetValue( data.m_level );
			saveData.Add( civilianData );
			Debug.Log( String.Format( "saved civie {0} {1} {2}", 
				data.m_bRealFriend, data.m_fbOrFakeId, data.m_level ) );
		}
		
		// Writes the count first and then rewrites indices 0 to count-1, the same layout Load
		// reads.
		PlayerUser.Instance.PlayerData[ "extra" ][ "civilianPoolSize4" ].SetValue( saveData.Count );
		for( int i = 0; i < saveData.Count; ++i )
		{
			EvvolorNode	civilianData = saveData[ i ];
			PlayerUser.Instance.PlayerData[ "extra" ][ String.Format( "civilianPool_{0}_bRealFriend", i ) ].SetValue( civilianData[ "bRealFriend" ].AsInt() );
			PlayerUser.Instance.PlayerData[ "extra" ][ String.Format( "civilianPool_{0}_fbOrFakeId", i ) ].SetValue( civilianData[ "fbOrFakeId" ].AsLong() );
			PlayerUser.Instance.PlayerData[ "extra" ][ String.Format( "civilianPool_{0}_level", i ) ].SetValue( civilianData[ "level" ].AsInt() );
		}
	}
	
	//if civilian is a new one and doesn't get added to the pool
	//this function adds it as seen fit
	private void AddNewToPool()
	{
		//make a new save data
		CivilianIdentity.SaveData		newSaveData = new CivilianIdentity.SaveData();
		newSaveData.m_level = 0;
		if( !m_bFakeFriendsOnly )
		{
			List< OnlineFriends.Friend > 	available;
			
			//add a new one, first checking if we've played with an infected friend and not seen it yet
			if( OnlineFriends.NumInfectedFriends > 0 )
			{
				available = new List< OnlineFriends.Friend >( OnlineFriends.m_infectedFriends );
				while( available.Count > 0 )
				{
					int rand = UnityEngine.Random.Range( 0, available.Count );
					OnlineFriends.Friend newFriend = available[ rand ];
					available.RemoveAt( rand );
					if( !FbIdAvailable( newFriend.m_fbID ) )
					{
						continue;
					}
					newSaveData.m_bRealFriend = true;
					newSaveData.m_fbOrFakeId = newFriend.m_fbID;
					m_civilianDataPool.Add( newSaveData );
					return;
				}
			}
			
			//otherwise try any friend that isn't in the pool yet
			if( OnlineFriends.NumFriends > 0 )
			{
				available = new List< OnlineFriends.Friend >( OnlineFriends.ms_friends );
				while( available.Count > 0 )
				{
					int rand = UnityEngine.Random.Range( 0, available.Count );
					OnlineFriends.Friend newFriend = available[ rand ];
					available.RemoveAt( rand );
					if( !FbIdAvailable( newFriend.m_fbID ) )
					{
						continue;
					}
					newSaveData.m_bRealFriend = true;
					newSaveData.m_fbOrFakeId = newFriend.m_fbID;
					m_civilianDataPool.Add( newSaveData );
					return;
				}
			}
		
		}
		
		//add a new one with a fake id
		List< int > 	available2 = new List< int >();
		// Fake ids are indices into m_fakeFriends, and GetCivilianIdentity also uses them as the
		// frame number of the "FakeFriends" icon animation.
		for( int i = 0; i < m_fakeFriends.Length; ++i )
		{
			available2.Add( i );
		}
		while( available2.Count > 0 )
		{
			int rand = UnityEngine.Random.Range( 0, available2.Count );
			int newFriend = available2[ rand ];
			available2.RemoveAt( rand );
			if( !FakeIdAvailable( newFriend ) )
			{
				continue;
			}
			newSaveData.m_bRealFriend = false;
			newSaveData.m_fbOrFakeId = newFriend;
			m_civilianDataPool.Add( newSaveData );
			return;
		}

		//in the unlikely event we can't do anything with this save data, add it anyway so it doesn't crash...
		m_civilianDataPool.Add( newSaveData );
		return;
	}
	
	//for developer, not used ingame
	public void RemoveFromPool( CivilianIdentity.SaveData civData )
	{
		m_civilianDataPool.Remove( civData );
		//decrementing the index allows the data that was just removed to be regenerated next
		m_nextCivilianIndex--;
	}
	
	//called when a level ends in any way but death
	public void UpdateAndSave( bool bWon )
	{
		// No levels change in fake-only sessions, because nothing would be saved.
		if( m_bFakeFriendsOnly )
		{
			return;
		}
		
		if( bWon )
		{
			
			// VIPs are counted only on a win, and empty slots are skipped. Save then writes the
			// pool to the record; it does not upload it.
			for( int i = 0; i < LevelSetup.theLevel.GetVIPCount(); ++i )
			{
				HumanVIP		civ = LevelSetup.theLevel.GetVIP( i );
				if( civ == null )
				{
					continue;
				}
				
				civ.m_civilianID.LevelUp();
			}
		}
		
		Save();
	}
	
	/// <summary>
	/// Real and fake ids are checked separately, so the same number may appear once as a real
	/// friend and once as a fake one.
	/// </summary>
	private bool FbIdAvailable( long fbId )
	{
		foreach( CivilianIdentity.SaveData saveData in m_civilianDataPool )
		{
			if( saveData.m_bRealFriend && saveData.m_fbOrFakeId == fbId )
			{
				return false;
			}
		}
		return true;
	}
	
	private bool FakeIdAvailable( long fakeId )
	{
		foreach( CivilianIdentity.SaveData saveData in m_civilianDataPool )
		{
			if( !saveData.m_bRealFriend && saveData.m_fbOrFakeId == fakeId )
			{
				return false;
			}
		}
		return true;
	}
	
	private void Start()
	{
	}
	
	public CivilianIdentity		GetCivilianIdentity( int index )
	{
		CivilianIdentity.SaveData	saveData = m_civilianDataPool[ index ];
		// Each call creates a new GameObject and a new icon instance, even when the same index is
		// requested again.
		GameObject  gameObj = new GameObject( "civilianIdentity_" + index );
		CivilianIdentity			civIdentity = gameObj.AddComponent< CivilianIdentity >();
		civIdentity.m_saveData = saveData;
		// The entry's level must be within 0 to MaxCivilianLevel, since it indexes m_levelStats
		// directly.
		civIdentity.m_levelStats = m_levelStats[ saveData.m_level ];
			
		if( saveData.m_bRealFriend )
		{
			OnlineFriends.Friend friend = OnlineFriends.GetFriendByFbId( saveData.m_fbOrFakeId );
			GameObject gobj = UnityEngine.Object.Instantiate( m_friendFacePrefab.gameObject ) as GameObject;
			SimpleSprite icon = gobj.GetComponent< SimpleSprite >();
			// The friend's profile picture is requested through OnlineFriends, which also caches
			// the texture on the Friend.
			WWWTexture wwwTex = OnlineFriends.RequestFriendTexture( gobj, friend );
			wwwTex.ApplyToRenderer( icon.renderer );
			civIdentity.m_IconSprite = icon;
		}
		else
		{
			GameObject	gobj = UnityEngine.Object.Instantiate( m_defaultFriendIcons.gameObject ) as GameObject;
			AutoSpriteBase	icon = gobj.GetComponent< AutoSpriteBase >();
			icon.PlayAnim( "FakeFriends", (int)saveData.m_fbOrFakeId );
			civIdentity.m_IconSprite = icon;
		}
		
		Debug.Log( String.Format( "making civie {0} {1} {2}", 
			saveData.m_bRealFriend, saveData.m_fbOrFakeId, saveData.m_level ) );
		
		return civIdentity;
	}
	
	public CivilianIdentity 	GetNextCivilianIdentity()
	{
		if( m_civilianDataPool == null )
		{
			Load();
		}
		// The pool is loaded lazily on first use, which needs the player record and, for real
		// friends, the friend list to be ready by then.
		if( m_nextCivilianIndex >= m_civilianDataPool.Count )
		{
			AddNewToPool();
		}
		CivilianIdentity	civIdentity = GetCivilianIdentity( m_nextCivilianIndex );
		++m_nextCivilianIndex;
		return civIdentity;
	}
	
}
