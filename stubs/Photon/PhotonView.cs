// Stand-in for Photon's PhotonView: a networked object's id and owner, the script whose stream it sends, and the RPCs sent from it.
// A view of the scene gets its viewID (1..999, the same on every client) from whoever builds the scene, as the editor would have
// saved it; PhotonNetwork.Instantiate gives owner actor id * 1000 + n. The observed script's OnPhotonSerializeView is sent
// from the owner's client and read on the others; a view that observes nothing sends no stream.
using System.Collections.Generic;
using UnityEngine;

public class PhotonView : UnityEngine.MonoBehaviour
{
	static readonly List<PhotonView> ms_views = new List<PhotonView>();

	public int viewID;
	public Component observed;

	// This client's own view; a view of the scene belongs to the master client.
	public bool isMine
	{
		get
		{
			int ownerId = viewID / 1000;
			return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID;
		}
	}

	void Awake() { ms_views.Add(this); }

	void OnDestroy() { ms_views.Remove(this); }

	internal static PhotonView[] All { get { return ms_views.FindAll(v => v).ToArray(); } }

	internal static PhotonView Find(int id) { return ms_views.Find(v => v && v.viewID == id); }

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.RPC(this, methodName, target, null, parameters);
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		if (targetPlayer == null) { UnityEngine.Debug.LogError("PhotonView.RPC " + methodName + ": no target player"); return; }
		PhotonNetwork.RPC(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
	}
}

namespace Photon
{
	// The base of the game's networked scripts.
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
	}
}

// Who sent an RPC, a stream or an instantiation, and when (the relay's clock, in seconds).
public class PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly double timestamp;

	internal PhotonMessageInfo(PhotonPlayer sender, double timestamp)
	{
		this.sender = sender;
		this.timestamp = timestamp;
	}
}

// Stand-in for Photon's PhotonStream: what an observed script writes on its owner's client and reads, in the same order, on the others.
public class PhotonStream
{
	internal readonly List<object> m_values;
	int m_next;

	public bool isWriting { get; private set; }

	internal PhotonStream(bool writing, List<object> values)
	{
		isWriting = writing;
		m_values = values;
	}

	public void Serialize(ref int value)
	{
		if (isWriting) m_values.Add(value);
		else value = (int)m_values[m_next++];
	}

	public void Serialize(ref float value)
	{
		if (isWriting) m_values.Add(value);
		else value = (float)m_values[m_next++];
	}
}
