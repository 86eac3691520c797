/*
 * Shows one page of online friends, filtered by m_type. UpdateFriends builds items for the current
 * page's index range from OnlineFriends, and the forward and back buttons move the page.
 * UpdateButtonStates enables each button from the page count. The list is built in Start only when
 * the parent has no UIPanel; otherwise OnPanelEnable resets to page 0 and builds it.
 */
using UnityEngine;

public class UIFriendsList : MonoBehaviour
{
	public enum eListType { All, PlayingInfected, NotPlayingInfected }
	public eListType m_type;
	public GameObject m_friendsItemPrefab;
	public UIScrollList m_uiList;
	private int m_currentPage = 0;
	public int m_maxPerPage=50;
	public UIButton m_forwardButton;
	public UIButton m_backwardButton;
	
	
	void Start() {
		if(transform.parent.GetComponent<UIPanel>() == null) {
			UpdateFriends();
		}
	}

	void OnDestroy() {
		m_friendsItemPrefab = null;
	}

	void OnPanelEnable()
	{
		// setup
		m_forwardButton.RemoveValueChangedDelegate(OnPressListForwardButton);
		m_backwardButton.RemoveValueChangedDelegate(OnPressListBackwardButton);
		// Handlers are removed first, so repeated panel enables never register them twice.
		m_forwardButton.AddValueChangedDelegate(OnPressListForwardButton);
		m_backwardButton.AddValueChangedDelegate(OnPressListBackwardButton);
		
		m_currentPage= 0;
		UpdateFriends();
		UpdateButtonStates();
		
	}

	void UpdateFriendsTex() {
		for(int i=0; i < m_uiList.Count; ++i)
		{
			WWWTexture photo = m_uiList.GetItem(i).gameObject.GetComponentInChildren<WWWTexture>();
			// Requests a picture only for photos that have no texture yet, using the list position
			// as the friend index.
			if(photo != null && photo.RemoteTexture == null) {
				photo.enabled = true;
				OnlineFriends.Friend friend = OnlineFriends.GetFriend(i);
				FacebookUtility.RequestFBProfileTexture(photo.gameObject, friend.m_fbID);
			}
		}
	}

	void OnPressListBackwardButton(IUIObject obj)
	{
		m_currentPage--;
		
		if(m_currentPage == 0) {
			m_backwardButton.controlIsEnabled = false;
		}
		
		m_forwardButton.controlIsEnabled = true;
		UpdateFriends();
		UpdateButtonStates();
	}
	
	void OnPressListForwardButton(IUIObject obj)
	{
		m_currentPage++;
		
		// The last page index is (NumFriends-1)/m_maxPerPage. For example, 120 friends at 50 per
		// page gives 119/50 = 2, so pages 0 to 2.
		if(m_currentPage == (OnlineFriends.NumFriends-1)/m_maxPerPage) {
			m_forwardButton.controlIsEnabled = false;
		}
		
		m_backwardButton.controlIsEnabled = true;
		UpdateFriends();
		UpdateButtonStates();
	}

	void UpdateButtonStates()
	{
		if(m_forwardButton != null) {
			if(m_currentPage >= (OnlineFriends.NumFriends-1)/m_maxPerPage) {
				m_forwardButton.controlIsEnabled = false;
			}
			else {
				m_forwardButton.controlIsEnabled = true;
			}
		}
		
		if(m_backwardButton != null) {
			// With a single page, back stays disabled whatever the page number.
			if(OnlineFriends.NumFriends <= m_maxPerPage) {
				m_backwardButton.controlIsEnabled = false;
			}
			else if(m_currentPage == 0) {
				Debug.Log("disable back button");
				m_backwardButton.controlIsEnabled = false;
			}
			else {
				m_backwardButton.controlIsEnabled = true;
			}
		}
	}
	
	void UpdateFriends()
	{
		m_uiList.ClearList(false);
		
		int count = 0;

		int numFriends = OnlineFriends.NumFriends;
		if(numFriends > 0) {
			int fStart = m_currentPage*m_maxPerPage;
			// Example: page 1 covers indices 50 to 99; on page 2, fEnd = min(119, 149) = 119 for
			// 120 friends.
			int fEnd = (m_currentPage*m_maxPerPage)+m_maxPerPage-1;
			fEnd = Mathf.Min(numFriends-1,fEnd);
			for (int i = fStart; i <= fEnd; ++i)
			{
				OnlineFriends.Friend data = OnlineFriends.GetFriend( i );
				// Filtering happens inside the page range, so a filtered page can show fewer than
				// m_maxPerPage items. PlayingInfected needs m_PID > 0, and NotPlayingInfected
				// needs m_PID == 0.
				if(m_type == eListType.All ||
				   (m_type == eListType.PlayingInfected && data.m_PID > 0) ||
				   (m_type == eListType.NotPlayingInfected && data.m_PID == 0) ) {
					
					count++;
					
					GameObject friendItem = (GameObject)GameObject.Instantiate( m_friendsItemPrefab);
					
					WWWTexture wwwTexture = friendItem.GetComponentInChildren<WWWTexture>();
					if(wwwTexture != null) {
						wwwTexture.enabled = true;
						FacebookUtility.RequestFBProfileTexture(wwwTexture.gameObject, data.m_fbID);
					}
					
					SpriteText text = friendItem.GetComponentInChildren<SpriteText>();
					if(text != null) {
						text.Text = data.m_name;
					}
					
					IUIListObject uiListObject = (IUIListObject)friendItem.GetComponent(typeof(IUIListObject));
					uiListObject.Data = data;
					
					m_uiList.AddItem( uiListObject );
				}
			}
			m_uiList.SetSelectedItem(0);
		}
	}
}
