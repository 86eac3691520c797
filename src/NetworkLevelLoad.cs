/*
 * Synchronizes a level change across a Photon room. LoadLevel sends an RPC to every player,
 * including the sender. Each receiver notifies all Photon.MonoBehaviours, starts the load and
 * waits in RPCLoadLevelWait. That coroutine pauses the message queue until the level is in, then
 * notifies again and destroys its own object.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(PhotonView))]
public class NetworkLevelLoad : Photon.MonoBehaviour {

	void Awake()
	{
	}

	public void LoadLevel (string level)
	{
		OnscreenLog.Log("NETWORK: Asking to launch: " + level);
		if (PhotonNetwork.room != null && !Application.isLoadingLevel)
		{
			OnscreenLog.Log("NETWORK: Sending launch RPC");
			DontDestroyOnLoad(this);
			photonView.RPC("RPCLoadLevel", PhotonTargets.All, level);
		}
	}

	string pendingLevel;

	private IEnumerator RPCLoadLevelWait()
	{
		yield return new WaitForSeconds(3.5f);
		
		// Pausing holds incoming network messages until the new level's objects exist to receive
		// them.
		PhotonNetwork.isMessageQueueRunning = false;
		
		while (Application.isLoadingLevel || Application.loadedLevelName != pendingLevel)
		{
			yield return 1;
			yield return 1;
		}
		
		PhotonNetwork.isMessageQueueRunning = true;
		
		Photon.MonoBehaviour[] objs = FindObjectsOfType(typeof(Photon.MonoBehaviour)) as Photon.MonoBehaviour[];
		foreach (Photon.MonoBehaviour mb in objs)
		{
			mb.Invoke("OnNetworkLoadedLevel", 0.0f);
		}
		
		Destroy(this.gameObject);
	}
	
	[RPC]
	private void RPCLoadLevel (string level)
	{
		OnscreenLog.Log("RPC Recvd: Loading level " + level);
		Photon.MonoBehaviour[] objs = FindObjectsOfType(typeof(Photon.MonoBehaviour)) as Photon.MonoBehaviour[];
		foreach (Photon.MonoBehaviour mb in objs)
		{
			mb.Invoke("OnNetworkLoadingBegin", 0.0f);
		}
		
		DontDestroyOnLoad(this);
		
		pendingLevel = level;
		LoadingHelpers.LoadWithFancyTransition(level);
		
		StartCoroutine(RPCLoadLevelWait());
	}
}
