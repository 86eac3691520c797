using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Facebook login, the logged-in user, friends and wall posts through the Facebook plug-in.
// Each request's callback is called once, with success or failure, when the plug-in answers.
public class JALVANEXFacebook : AutoCreatedSingleton<JALVANEXFacebook>
{
	public class UserInfo
	{
		public string m_name;
		public long m_id;
	}

	private bool m_initialized;
	private Action<bool> m_loginDone;
	private Action<bool> m_dialogDone;
	private Dictionary<string, Queue<Action<bool, object>>> m_graphRequests = new Dictionary<string, Queue<Action<bool, object>>>();

	public void Awake()
	{
		Debug.Log("JALVANEXFacebook:Awake");
		//force load the social networking manager, so the plug-in's answers are heard
		JALVANEXSocialNetworkingManager manager = JALVANEXSocialNetworkingManager.Instance;
		manager.ToString();

		FacebookAndroidManager.loginSucceededEvent += loginSucceeded;
		FacebookAndroidManager.loginFailedEvent += loginFailed;
		FacebookAndroidManager.graphRequestCompletedEvent += graphRequestCompleted;
		FacebookAndroidManager.graphRequestFailedEvent += graphRequestFailed;
		FacebookAndroidManager.dialogCompletedEvent += dialogCompleted;
		FacebookAndroidManager.dialogFailedEvent += dialogFailed;
	}

	public void Init(string appId)
	{
		FacebookAndroid.init(appId);
		m_initialized = true;
	}

	public bool IsLoggedIn()
	{
		return FacebookAndroid.isSessionValid();
	}

	// false when the login can't be asked for (Init not called); onDone is called later otherwise
	public bool LoginWithRequestedPermissions(Action<bool> onDone, string permissions)
	{
		if (!m_initialized)
		{
			return false;
		}
		m_loginDone += onDone;
		FacebookAndroid.loginWithRequestedPermissions(permissions.Split(','));
		return true;
	}

	public void Logout()
	{
		FacebookAndroid.logout();
	}

	public void GetLoggedInUserInfo(Action<bool, UserInfo> onDone)
	{
		GraphRequest("me", "GET", new Dictionary<string, string>(), (success, result) =>
		{
			UserInfo info = null;
			Dictionary<string, object> me = result as Dictionary<string, object>;
			if (success && me != null)
			{
				info = new UserInfo();
				info.m_name = me["name"] as string;
				long.TryParse(me["id"] as string, out info.m_id);
			}
			onDone(info != null, info);
		});
	}

	// the friends as a list of dictionaries with "id" and "name"
	public void GetFriends(Action<bool, ArrayList> onDone)
	{
		GraphRequest("me/friends", "GET", new Dictionary<string, string>(), (success, result) =>
		{
			ArrayList friends = new ArrayList();
			Dictionary<string, object> page = result as Dictionary<string, object>;
			if (success && page != null && page.ContainsKey("data"))
			{
				foreach (object entry in (IEnumerable)page["data"])
				{
					Dictionary<string, object> friend = (Dictionary<string, object>)entry;
					Dictionary<string, string> item = new Dictionary<string, string>();
					item["id"] = friend["id"] as string;
					item["name"] = friend["name"] as string;
					friends.Add(item);
				}
			}
			onDone(success && page != null, friends);
		});
	}

	public void PostMessageWithLinkAndLinkToImage(Action<bool> onDone, string message, string link, string linkName, string imageUrl, string caption)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters["message"] = message;
		parameters["link"] = link;
		parameters["name"] = linkName;
		parameters["picture"] = imageUrl;
		parameters["caption"] = caption;
		GraphRequest("me/feed", "POST", parameters, (success, result) => onDone(success));
	}

	public void ShowPostMessageDialogWithOptions(Action<bool> onDone, Dictionary<string, string> options)
	{
		m_dialogDone += onDone;
		FacebookAndroid.showDialog("feed", options);
	}

	//***********************
	//** Internal Functions
	//***********************
	private void GraphRequest(string graphPath, string httpMethod, Dictionary<string, string> parameters, Action<bool, object> onDone)
	{
		if (!m_graphRequests.ContainsKey(graphPath))
		{
			m_graphRequests[graphPath] = new Queue<Action<bool, object>>();
		}
		m_graphRequests[graphPath].Enqueue(onDone);
		FacebookAndroid.graphRequest(graphPath, httpMethod, parameters);
	}

	private void AnswerGraphRequest(string graphPath, bool success, object result)
	{
		Queue<Action<bool, object>> waiting;
		if (m_graphRequests.TryGetValue(graphPath, out waiting) && waiting.Count > 0)
		{
			waiting.Dequeue()(success, result);
		}
	}

	// calls and forgets the callbacks waiting for a login or a dialog
	private static void Answer(ref Action<bool> waiting, bool success)
	{
		Action<bool> done = waiting;
		waiting = null;
		if (done != null)
		{
			done(success);
		}
	}

	private void loginSucceeded()
	{
		Answer(ref m_loginDone, true);
	}

	private void loginFailed(string error)
	{
		Debug.Log("JALVANEXFacebook:loginFailed " + error);
		Answer(ref m_loginDone, false);
	}

	private void graphRequestCompleted(string graphPath, object result)
	{
		AnswerGraphRequest(graphPath, true, result);
	}

	private void graphRequestFailed(string graphPath, string error)
	{
		Debug.Log("JALVANEXFacebook:graphRequestFailed " + graphPath + " " + error);
		AnswerGraphRequest(graphPath, false, null);
	}

	private void dialogCompleted()
	{
		Answer(ref m_dialogDone, true);
	}

	private void dialogFailed(string error)
	{
		Debug.Log("JALVANEXFacebook:dialogFailed " + error);
		Answer(ref m_dialogDone, false);
	}
}
