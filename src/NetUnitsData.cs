using UnityEngine;

/// <summary>
/// Net units data.  This should be a component on the gameworld
/// The gameworld is *not* serialized/synced by Photon.  Only this component is.  Which makes it
/// rather this class is rather strange, in that it handles multiple sets of data and only sends
/// out its own local data, and updates members of its collection with remote data
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class NetUnitsData : Photon.MonoBehaviour
{
	public class UnitRecords
	{
		public UnitRecord[] recs;		// fixed length collection of records.  Only first N are valid w/ N == numUnits
		
		public int numUnits;
		public int numDeadVIPs;
		
		public bool m_bNewData;		// Dangerous hack of a flag that probably proves some design flaw.
									// It is used to know when new data has been "pushed" to us from a remote
									// client.  To be used by specific UI components when a ix of the local
									// vs remote data can be performed
		
		public UnitRecords(){
			recs = new UnitRecord[MAX_NET_UNITSPERPLAYER];
		}
	}
	
	public const int MAX_NET_PLAYERS = 4;
	public const int MAX_NET_UNITSPERPLAYER = 100;
	
	public struct UnitRecord
	{
		public Vector2 position;
		public int type;
		public int iconID;
	}
	
	private int m_playerTurn = 0;
	
	private double m_netTimeStamp = double.MinValue;

	void Start()
	{
	}
	
	private void OnPhotonInstantiate( PhotonMessageInfo msg )
	{
		if ( photonView.isMine )
		{
			if ( PhotonNetwork.isMasterClient )
			{
				OnscreenLog.Log("Server initialized.  I am it");
			}
		}
		else
		{
			if ( PhotonNetwork.isMasterClient )
				name +=  "[Remote]";		// add sync name to object for visual dignosis on MP tests
			else
				name +=  "[Server Remote]";		// add sync name to object for visual dignosis on MP tests
		}
	}
	
	private void SerializeOutView( PhotonStream bstream, PhotonMessageInfo info, int whichPlayer )
	{
		if ( whichPlayer == NetPlayer.LocalPlayer.GetMyPlayerNumber() )
		{
            UpdateLocalUnits();
		}
		
		BitWrite bwrite = new BitWrite( bstream );
		
		UnitRecords recs = NetPlayer.LocalPlayer.GetPlayerUnitRecords( whichPlayer );
		
		bwrite.WriteUInt( (uint)whichPlayer, 16 );
		
		bwrite.WriteUInt( (uint)recs.numDeadVIPs, 16 );
		
		bwrite.WriteUInt( (uint)recs.numUnits, 32 );	// for safety numUnits could exceed 16 fixed # bits WITHOUT us going over the data bounds
											// to the count number only matter for buffer overflow on the client - so play it safe and go hi
		Vector2 minPos = new Vector2( float.PositiveInfinity, float.PositiveInfinity );
		Vector2 maxPos = new Vector2( float.NegativeInfinity, float.NegativeInfinity );
		
		UnitRecord[] unitRecs = recs.recs;
		
		for ( int iU=0; iU < recs.numUnits; ++iU )
		{
			minPos.x = Mathf.Min( minPos.x, unitRecs[iU].position.x );
			minPos.y = Mathf.Min( minPos.y, unitRecs[iU].position.y );
			maxPos.x = Mathf.Max( maxPos.x, unitRecs[iU].position.x );
			maxPos.y = Mathf.Max( maxPos.y, unitRecs[iU].position.y );
		}
		
		Vector2 posRange = maxPos - minPos;
		posRange.x = Mathf.Max( 0.1f, posRange.x );		// make sure to clamp the range so we don't have a 0 dimension
		posRange.y = Mathf.Max( 0.1f, posRange.y );		// hate devide by 0
		
		bwrite.WriteFloat( minPos.x );
		bwrite.WriteFloat( minPos.y );
		bwrite.WriteFloat( posRange.x );
		bwrite.WriteFloat( posRange.y );
		
		for ( int iU=0; iU < recs.numUnits; ++iU )
		{
			uint px = (uint)Mathf.Clamp( (unitRecs[iU].position.x - minPos.x) / posRange.x * 255.0f, 0, 255);
			uint py = (uint)Mathf.Clamp( (unitRecs[iU].position.y - minPos.y) / posRange.y * 255.0f, 0, 255);
			
			bwrite.WriteUInt( (uint)unitRecs[ iU ].type, 1 );
			bwrite.WriteUInt( (uint)unitRecs[ iU ].iconID, 2 );
			bwrite.WriteUInt( px, 8 );
			bwrite.WriteUInt( py, 8 );
		}
		
		bwrite.Finish();
	}
	
	// To save bandwidth, the server sends out one players data each packet
	// rotating 0, 1, 2, 3, then restarting at 0 ...
	// This is reasonable b/c each player should update maybe 5-10 times per second... servers can
	// do 60Hz
	private void ServerSerializeOutView( PhotonStream bstream, PhotonMessageInfo info )
	{
		int playerNum = m_playerTurn % MAX_NET_PLAYERS;
		++m_playerTurn;
		
		// count past number of missing players to prevent endless loops
		while ( NetPlayer.LocalPlayer.GetPlayerUnitRecords( playerNum ) == null )
		{
			++m_playerTurn;
			playerNum = m_playerTurn % MAX_NET_PLAYERS;
		}
		
		SerializeOutView(bstream, info, playerNum );
	}
	

	/**
	 * UpdateLocalUnits
	 */
	private void UpdateLocalUnits()
	{
		UnitRecords recs = NetPlayer.LocalPlayer.GetPlayerUnitRecords( NetPlayer.LocalPlayer.GetMyPlayerNumber() );
		
		recs.numDeadVIPs = LevelSetup.theLevel.GetVIPCount() - LevelSetup.theLevel.m_NumRemainingVIPs;
		recs.numUnits = 0;      // units changes, so lets count the new total

		GameObject[] units = GameObject.FindGameObjectsWithTag("HumanBlockade");

		UpdateLocalUnitsList(units, recs, 0);

		units = GameObject.FindGameObjectsWithTag("Human");
        UpdateLocalUnitsList(units, recs, recs.numUnits);

		units = GameObject.FindGameObjectsWithTag("Infected");
		UpdateLocalUnitsList(units, recs, recs.numUnits);
	}



    /**
	 * UpdateLocalUnitsList
	 * 
	 * @param records Unit records to update
	 */
    private void UpdateLocalUnitsList(GameObject[] units, UnitRecords records, int starti)
    {
        int count = units.Length;

        // count could exceed fixed array dimension, so play it safe
        int writei = starti;

        UnitRecord[] unitRecs = records.recs;

        // NOTE: never *EVER* let one player put more than MAX_NET_UNITSPERPLAYER units, b/c *all* clients
        // will each have a fixed array of MAX_NET_UNITSPERPLAYER ... to cut back on malloc's
        for (int iU = 0; iU < count && writei < MAX_NET_UNITSPERPLAYER; ++iU)
        {
            GameObject unit = units[iU];
            UnitBase unitBase = unit.GetComponent<UnitBase>();

            if (unitBase != null)
            {
                int type = ((unitBase is InfectedBase) ? 1 : 0);
                int iconId = 0;

                if (type == 0 && !(unitBase is HumanVIP))
                {
                    if (unitBase is HumanBlockade)
                        iconId = 2;
                    else
                        iconId = 1;
                }

                Vector3 pos = unitBase.transform.position;

                unitRecs[writei].type = type;
                unitRecs[writei].iconID = iconId;
                unitRecs[writei].position = new Vector2(pos.x, pos.z);
                ++writei;
            }
        }

        records.numUnits = writei;
    }
	
	private void ClientSerializeOutView( PhotonStream stream, PhotonMessageInfo info )
	{
		SerializeOutView( stream, info, NetPlayer.LocalPlayer.GetMyPlayerNumber() );
	}
	
	private void GeneralSerializeInView( PhotonStream bstream )
	{
		BitRead bread = new BitRead( bstream );
		
		int playerNum = (int)bread.ReadUInt( 16 );
		
		if ( playerNum == NetPlayer.LocalPlayer.GetMyPlayerNumber() )  return;		// never read in our data
		
		UnitRecords recs = NetPlayer.LocalPlayer.GetPlayerUnitRecords( playerNum );
		
		if ( recs == null )  return;
		
		recs.m_bNewData = true;
		
		recs.numDeadVIPs = (int)bread.ReadUInt( 16 );
		
		int numUnits = (int)bread.ReadUInt( 32 );
		numUnits = Mathf.Clamp( numUnits, 0, MAX_NET_UNITSPERPLAYER );	// remote count must fit the fixed record array
		
		float xMin = bread.ReadFloat();
		float zMin = bread.ReadFloat();
		float xRange = bread.ReadFloat();
		float zRange = bread.ReadFloat();
		
		recs.numUnits = numUnits;
		
		UnitRecord[] unitRecs = recs.recs;
		
		for ( int iU=0; iU < numUnits; ++iU )
		{
			unitRecs[iU].type = (int)bread.ReadUInt( 1 );
			unitRecs[iU].iconID = (int)bread.ReadUInt( 2 );

			uint x = bread.ReadUInt( 8 );
			uint z = bread.ReadUInt( 8 );
			
			unitRecs[iU].position = new Vector2( (float)x / 255.0f * xRange + xMin,
			                                     (float)z / 255.0f * zRange + zMin );
		}
	}
	
	private void ServerSerializeInView( PhotonStream stream, PhotonMessageInfo info )
	{
		GeneralSerializeInView( stream );
	}
	
	private void ClientSerializeInView( PhotonStream stream, PhotonMessageInfo info )
	{
		GeneralSerializeInView( stream );
	}
	
	new private void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
	{
		if ( stream.isWriting )
		{
			ClientSerializeOutView( stream, info );
		}
		else
		{
			if ( info.timestamp > m_netTimeStamp )		// always use the packet w/ the largest timestamp
			{											// this lets us only read "live" data
				ClientSerializeInView( stream, info );
				
				m_netTimeStamp = info.timestamp;
			}
		}
	}
}
