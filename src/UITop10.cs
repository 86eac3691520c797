/*
 * Shows the player's own infection map or a top-10 infector leaderboard (everyone or Facebook
 * friends), and moves the map camera onto whoever is being viewed. Radio buttons and the panel's
 * enable transition call the mode methods, which toggle three UI groups and keep
 * m_displayingAllTop10 and m_displayingFriends in step. RetrieveTopTransaction sends a server
 * request, and RetrieveTopResponse writes the result into the list rows. Picking a row hands that
 * entry to UIMapManager as the infector override, then WaitForNewGuy polls until the map query
 * settles and aims the camera.
 */
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;
using System.Diagnostics;
using UnityEngine;

public class UITop10 : MonoBehaviour 
{
	public UIScrollList m_leaderBoardList;
	
	public UIRadioBtn m_allRadioButton;
	public UIRadioBtn m_FriendRadioButton;
	public UIRadioBtn m_youRadioButton;
	
	private bool	m_displayingAllTop10 = false;
	
	public GameObject m_playerInfoArea;
	public GameObject m_leaderboardObjects;
	public GameObject m_timeSliderObj;
	
	public UIPanelManager m_mainPanelManager;
	
	public SpriteText m_nowViewingText;
	
	public bool m_displayingFriends = false;
	
	public SpriteText m_playerInfCount;
	public SpriteText m_playerCarryCount;
	
	/// <summary>
	/// Added to the player dot's x before the camera moves there: with the default -10, a dot at x
	/// 40 gives a target x of 30.
	/// </summary>
	public float m_playerFocusXOffset = -10;
	// Use this for initialization
	void Start () 
	{
	}
	
	/// <summary>
	/// Hides all three groups at once, then runs StuffOnEnabled only after the current panel's
	/// transition ends; with no panel manager set, the groups stay hidden.
	/// </summary>
	public void OnPanelEnable()
	{
		m_timeSliderObj.SetActiveRecursively(false);
		m_playerInfoArea.SetActiveRecursively(false);
    	m_leaderboardObjects.SetActiveRecursively(false);
		if (m_mainPanelManager != null)
		{
			m_mainPanelManager.CurrentPanel.AddTempTransitionDelegate(StuffOnEnabled);
		}
	}
	private void StuffOnEnabled(UIPanelBase panel, EZTransition transition)
	{
		Util_GameObject.FlurryEventWithPlayerLevel("menu_online");
		OnSelectedSelf();
		m_allRadioButton.Value = false;
		m_FriendRadioButton.Value = false;
		m_youRadioButton.Value = true;
	}
	/// <summary>
	/// Clears the row selection and the map override, so the map shows the player's own infections
	/// again.
	/// </summary>
	public void OnDisable()
	{
		m_leaderBoardList.SelectedItem = null;
		SingletonPhotonBehavior<UIMapManager>.Instance.OverrideInfectorId(null);
	}
	private void OnAllTop10ButtonPress()
	{
		Debug.Log("OnAllTop10ButtonPress");
		

		
		// Pressing the button again while this mode is showing sends no new request.
		if( m_displayingAllTop10 )
		{
			return;	
			
			
		}
		
		m_displayingFriends = false;
		m_timeSliderObj.SetActiveRecursively(false);
		m_playerInfoArea.SetActiveRecursively(false);
    	m_leaderboardObjects.SetActiveRecursively(true);
		m_displayingAllTop10 = true;
		
		m_leaderBoardList.ScrollPosition = 0;
		RefreshData();
		
	}
	private void OnFriendsTop10ButtonPress()
	{
		Debug.Log("OnFriendsTop10ButtonPress");

		
		if (m_displayingFriends)
		{
			Debug.Log("returning, displaying friends is true");
			return;	
		}
		if (MustBeLoggedInScreen.Instance == null)
		{
			Debug.Log("returning, mustbeloggedinscreen is null");
			return;
		}
		
		
		// When not logged in, the friends radio button is switched back off and the login prompt
		// is shown, leaving the current mode unchanged.
		if (MustBeLoggedInScreen.Instance.IsLoggedIntoFacebook())
		{
			Debug.Log("displaying friends list");
			m_displayingAllTop10 = false;
			m_displayingFriends = true;
			m_timeSliderObj.SetActiveRecursively(false);
			m_playerInfoArea.SetActiveRecursively(false);
			m_leaderboardObjects.SetActiveRecursively(true);
			
			m_leaderBoardList.ScrollPosition = 0;
			
			RefreshData();
		}
		else
		{
			Debug.Log("dispalying need to login screen");
			m_FriendRadioButton.Value = false;
			
			MustBeLoggedInScreen.Instance.DisplayNeedToLoginScreen(true);
		}
		
	}
	private void RefreshData()
	{
		RetrieveTopTransaction();
	}
	
	/// <summary>
	/// Re-fetches using whichever mode the flags currently hold.
	/// </summary>
	public void ClanButtonValueChangedDelegate(IUIObject obj)
	{
		RetrieveTopTransaction();
		
		
	}
	
	
	public void RetrieveTopTransaction()
	{
		EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
		trans.CallbackSuccess = RetrieveTopResponse;
		
		trans.Method = "infected.leaderboard.getByInfected";

		// The extra parameters are sent only outside "all" mode, so the friends request carries
		// count 10, the player id and the token, while the "all" request sends the method name
		// alone.
		if (!m_displayingAllTop10)
		{
			trans.SetParameter("count", 10);
			trans.SetParameter("playerId", PlayerUser.Instance.PID);
			trans.SetParameter("token", PlayerUser.Instance.Token);
		}
		
		trans.Call();
	}
	/// <summary>
	/// Fills rows in order and stores each entry in item.data for OnPlayerSelected. Any row that
	/// GetItem returns as null is skipped without advancing count. For example, 7 entries in a
	/// 10-row list fill rows 0 to 6, and the loop below blanks rows 7 to 9 and detaches their
	/// script.
	/// </summary>
	public void RetrieveTopResponse(EvvolorTransaction trans)
	{
		EvvolorNode node = trans.ResponseData;
		List<EvvolorNode> list = node["leaderboard"].AsList();
		
		
		int count = 0;
		foreach(EvvolorNode info in list)
		{
			UIListItem item = (UIListItem)m_leaderBoardList.GetItem(count);
			if (item != null)
			{
				count++;
				item.data = info;
				SpriteText text = item.transform.FindChild("playerName").GetComponent<SpriteText>();
				text.Text = info["name"].AsString();
				text = item.transform.FindChild("infCount").GetComponent<SpriteText>();
				text.Text = info["infected"].AsString();
				text = item.transform.FindChild("carryCount").GetComponent<SpriteText>();
				text.Text = info["carrying"].AsString();
				item.scriptWithMethodToInvoke = this;
				m_leaderBoardList.RepositionItems();
			}
		}
		//clear out unused rows
		for (int i = count; i < m_leaderBoardList.Count; ++i)
		{
			UIListItem item = (UIListItem)m_leaderBoardList.GetItem(i);
			
			SpriteText text = item.transform.FindChild("playerName").GetComponent<SpriteText>();
			text.Text = string.Empty;
			text = item.transform.FindChild("infCount").GetComponent<SpriteText>();
			text.Text = string.Empty;
			text = item.transform.FindChild("carryCount").GetComponent<SpriteText>();
			text.Text = string.Empty;
			item.scriptWithMethodToInvoke = null;
		}
		
	}

	
	/// <summary>
	/// The row's data is the leaderboard entry stored by RetrieveTopResponse. Overriding the map
	/// with it and starting WaitForNewGuy moves the camera to that player, and the view switches to
	/// the map with a "VIEWING:" label.
	/// </summary>
	public void OnPlayerSelected()
	{
		Debug.Log("show player infection map");
		UIListItem item = (UIListItem)m_leaderBoardList.SelectedItem;
		
		if (item != null)
		{
			EvvolorNode node = (EvvolorNode)item.data;
			SingletonPhotonBehavior<UIMapManager>.Instance.OverrideInfectorId(node);

			StartCoroutine(WaitForNewGuy());
			
			m_allRadioButton.Value = false;
			m_displayingAllTop10 = false;
			m_FriendRadioButton.Value = false;
			m_timeSliderObj.SetActiveRecursively(true);
			m_playerInfoArea.SetActiveRecursively(false);
			m_leaderboardObjects.SetActiveRecursively(false);
			m_displayingFriends = false;
			
			 m_nowViewingText.Text = "VIEWING: " + node["name"].AsString();
			
			
			m_playerInfCount.Text = string.Empty + node["infected"].AsString();
			m_playerCarryCount.Text = string.Empty + node["carrying"].AsString();
		}
		
		
		
	}
	/// <summary>
	/// Passing null to the override returns the map to the player's own data, and the player info
	/// area is shown.
	/// </summary>
	private void OnSelectedSelf()
	{
		m_leaderBoardList.SelectedItem = null;
		SingletonPhotonBehavior<UIMapManager>.Instance.OverrideInfectorId(null);
		StartCoroutine(WaitForNewGuy());
		m_displayingAllTop10 = false;
		m_displayingFriends = false;
		
		m_youRadioButton.Value = true;
		m_timeSliderObj.SetActiveRecursively(true);
		m_playerInfoArea.SetActiveRecursively(true);
		m_leaderboardObjects.SetActiveRecursively(false);
		
		m_nowViewingText.Text = string.Empty;
		
		
		m_playerInfCount.Text = string.Empty;
		m_playerCarryCount.Text = string.Empty;
		
	}
	
	/// <summary>
	/// Checks every half second and keeps waiting while m_infectionQueryPending stays set. A zero
	/// dot position is treated as no dot, and the camera is left where it is. Otherwise the camera
	/// goes to the dot at the level's far snap height with the x offset applied.
	/// </summary>
	private IEnumerator WaitForNewGuy()
	{
		while(true)
		{
			yield return new WaitForSeconds(.5f);	
			
			if(!SingletonPhotonBehavior<UIMapManager>.Instance.m_infectionQueryPending)
			{
				Vector3 pos = SingletonPhotonBehavior<UIMapManager>.Instance.PlayerDotPosition;
				if (pos != Vector3.zero)
				{
					pos.y = LevelSetup.theLevel.m_CamsnapFarHeight;
					pos.x += m_playerFocusXOffset;
					SingletonPhotonBehavior<UIMapManager>.Instance.m_camera.SetTargetPos(pos);
				}
				break;	
			}
		}
		
		
	}
	
}
