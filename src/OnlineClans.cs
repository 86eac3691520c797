using System.Collections.Generic;
using UnityEngine;

// The clans shown to the player, read from the server: the player's own clans once logged in, every
// clan before that. The list is read at start and again whenever the login changes or a clan is made.
public class OnlineClans : MonoBehaviour
{
	public class ClanData
	{
		public EvvolorNode clanInfo;				// ["name"], ["infected"], ["exp"]
		public IEnumerable<EvvolorNode> members;	// ["name"], ["player"]
	}

	public delegate void NotifyUpdatedDelegate();
	public delegate void CreateClanDelegate(bool success);

	public static OnlineClans Instance { get; private set; }

	List<ClanData> m_clans = new List<ClanData>();
	NotifyUpdatedDelegate m_notifyUpdated;
	string m_listedToken;

	public int NumClans { get { return m_clans.Count; } }

	public ClanData GetClanData(int index)
	{
		return m_clans[index];
	}

	public void AddNotifyUpdatedDelegate(NotifyUpdatedDelegate del)
	{
		m_notifyUpdated += del;
	}

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void Update()
	{
		string token = PlayerUser.Instance.Token;
		if (token != null && token != m_listedToken)
		{
			m_listedToken = token;
			RequestClans();
		}
	}

	void RequestClans()
	{
		EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
		trans.Method = "infected.clan.getClans";
		if (m_listedToken.Length > 0)
		{
			trans.SetParameter("token", m_listedToken);
		}
		trans.CallbackSuccess = ClansResponse;
		trans.Call();
	}

	void ClansResponse(EvvolorTransaction trans)
	{
		m_clans.Clear();
		foreach (EvvolorNode clan in trans.ResponseData["clans"].AsList())
		{
			ClanData data = new ClanData();
			data.clanInfo = clan;
			data.members = clan["members"].AsList();
			m_clans.Add(data);
		}
		Debug.Log("OnlineClans: " + m_clans.Count + " clans");

		if (m_notifyUpdated != null)
		{
			m_notifyUpdated();
		}
	}

	// invitees: a comma list of friends' names; the list is read again once the clan is made
	public void CreateClan(string name, string invitees, CreateClanDelegate onDone)
	{
		EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
		trans.Method = "infected.clan.createClan";
		trans.SetParameter("token", PlayerUser.Instance.Token);
		trans.SetParameter("name", name);
		trans.SetParameter("invitees", invitees);
		trans.CallbackSuccess = (EvvolorTransaction t) =>
		{
			Debug.Log("OnlineClans: created " + name);
			RequestClans();
			if (onDone != null)
			{
				onDone(true);
			}
		};
		trans.CallbackFailure = (EvvolorTransaction t) =>
		{
			Debug.LogWarning("OnlineClans: couldn't create " + name + ": " + t.ResponseCallMsg);
			if (onDone != null)
			{
				onDone(false);
			}
		};
		trans.Call();
	}
}
