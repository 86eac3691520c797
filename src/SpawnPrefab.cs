/*
 * When the network level finishes loading, creates the player prefab through Photon at this spawn
 * point's position and rotation.
 */
using UnityEngine;

public class SpawnPrefab : Photon.MonoBehaviour 
{
    public Transform playerPrefab;
	
    void OnNetworkLoadedLevel()
    {

        PhotonNetwork.Instantiate(playerPrefab, transform.position, transform.rotation,0);
	}
	
	
	void OnDestroy()
	{
		playerPrefab = null;
	}
}
