/*
 * Runs the clan panel. Start subscribes UpdateClanData to clan updates when a player exists. Each
 * enable also registers a transition delegate on the parent UIPanel; once the transition ends, it
 * starts the Facebook login and rebuilds the data. UpdateClanData rebuilds the clan list, selects
 * the first clan and fills the member list for it. OnCreateClan gathers the toggled invitees.
 */
using UnityEngine;

public class UIClanManager : MonoBehaviour {
	//
	// Public Members
	//
	public string m_ClanLabelString;
	public SpriteText m_ClanLabelSprite;
	public GameObject m_ClanButtonPrefab;
	public GameObject m_ClanMemberPrefab;
	public UIScrollList m_ClanList;
	public UIScrollList m_MemberList;
	public SpriteText m_totInfText;
	public SpriteText m_expText;
	public UITextField m_clanNameTextField;
	public UIScrollList m_createInviteList;

	void OnDestroy() {
		m_ClanLabelSprite = null;
		m_ClanButtonPrefab = null;
		m_ClanMemberPrefab = null;
		m_ClanList = null;
		m_MemberList = null;
		m_totInfText = null;
		m_expText = null;
		m_clanNameTextField = null;
		m_createInviteList = null;
	}

	//
	// MonoBehaviour Functions
	//
	void Start() {
		if(PlayerUser.Instance != null) {
			OnlineClans.Instance.AddNotifyUpdatedDelegate(UpdateClanData);
		}
	}

	void Update() {

	}

	void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition) {
		if(enabled) {
			// Log into Facebook if we haven't already, this will trigger friends retrieval, otherwise call UpdateClanData()
			PlayerUser.Instance.FaceBookLogin();

			UpdateClanData();
		}
	}
			void OnEnable() {
		// Requires the parent to carry a UIPanel; the delegate is registered again on every
		// enable.
		transform.parent.gameObject.GetComponent<UIPanel>().AddTempTransitionDelegate(TransitionCompleteDelegate);
	}

	private void UpdateClanData() {
		// The delegate added in Start is never removed, so it can fire while the panel is hidden;
		// it does nothing then.
		if(!enabled || !gameObject.active) { return; }

		int numClans = OnlineClans.Instance.NumClans;
		// m_ClanLabelString is a format string whose {0} receives the clan count.
		m_ClanLabelSprite.Text = string.Format( m_ClanLabelString, numClans );

		m_ClanList.ClearList(true);

		for(int i = 0; i < numClans; ++i) {
			OnlineClans.ClanData data = OnlineClans.Instance.GetClanData(i);

			UIListItem listItem = (UIListItem)m_ClanList.CreateItem(m_ClanButtonPrefab, data.clanInfo["name"].AsString());

			// Storing the ClanData on the item lets UpdateSelectedClanData cast it back from
			// SelectedItem.Data.
			listItem.data = data;
			listItem.scriptWithMethodToInvoke = this;
			// The item invokes OnSelectClan by name on this script, so renaming that private
			// method breaks selection.
			listItem.methodToInvoke = "OnSelectClan";
		}
		m_ClanList.SetSelectedItem(0);
		UpdateSelectedClanData();
	}

	private void UpdateSelectedClanData() {
		// The member list is cleared before the selection check. With nothing selected it stays
		// empty, while the totals texts keep their previous values.
		m_MemberList.ClearList(true);
		if(m_ClanList != null && m_ClanList.SelectedItem != null) {

			OnlineClans.ClanData data = (OnlineClans.ClanData)m_ClanList.SelectedItem.Data;

			m_totInfText.Text = data.clanInfo["infected"].AsString();
			m_expText.Text = data.clanInfo["exp"].AsString();

			foreach(EvvolorNode node in data.members) {
				UIListItemContainer listItem = (UIListItemContainer)m_MemberList.CreateItem(m_ClanMemberPrefab, node["name"].AsString());
				listItem.data = node;
				long facebookID = node["player"]["facebookid"].AsLong();
				// Profile pictures are requested only for members with a positive Facebook id.
				if(facebookID > 0)
				{
					WWWTexture wwwTexture = listItem.GetComponentInChildren<WWWTexture>();
		    		wwwTexture.enabled = true;
					FacebookUtility.RequestFBProfileTexture(wwwTexture.gameObject, facebookID);
				}				
			}
		}
	}

	private void OnSelectClan() {
		UpdateSelectedClanData();
	}

	private void OnCreateClan() {

		string clanName = m_clanNameTextField.Text;
		string invitees = string.Empty;

		// An item counts as invited when its toggle StateNum is above 0. Names are joined with
		// commas, for example "a,b", and the string stays empty if none are toggled.
		for(int i=0; i<m_createInviteList.Count; ++i) {
			UIListItemContainer container = (UIListItemContainer)m_createInviteList.GetItem(i);
			if( container != null &&
			    container.GetComponentInChildren<UIStateToggleBtn>() != null &&
			    container.GetComponentInChildren<UIStateToggleBtn>().StateNum > 0 ) {

				if( invitees == string.Empty) {
					invitees = container.Text;
				}
				else {
					invitees = invitees + "," + container.Text;
				}
			}
		}

		OnlineClans.Instance.CreateClan(clanName, invitees, null);
	}
}
