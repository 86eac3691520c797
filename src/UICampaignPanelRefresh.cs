using UnityEngine;
using UnityEngine.SocialPlatforms;

public class UICampaignPanelRefresh : MonoBehaviour
{
	//-----------
	//  Members
	//-----------
	public UISinglePlayerMap GameSPMap;
	public UIPanelManager m_mainPanelManager;
	public GameObject m_campaignButton;
	private bool m_gameStarted = false;

	//---------
	//  Statics
	//---------
	private static int m_campaignButtonNumOn = 0;

	//--------------------
	//  MonoBehaviour API
	//--------------------
	void Start()
	{
	}

	void Update()
	{
	}

	public void OnPanelEnable()
	{
		if(!m_gameStarted) {
			m_gameStarted = true;
			m_campaignButtonNumOn = 0;
		}

		// If we are refeshing the district or campaign map we must be coming from 
		// a point up the chain where we shut down our campaign button
		if (m_mainPanelManager.CurrentPanel.index == 1) {
			m_mainPanelManager.CurrentPanel.AddTempTransitionDelegate(EnableCampaignButton);
		}
		if (m_mainPanelManager.CurrentPanel.index == 2) {
			m_mainPanelManager.CurrentPanel.AddTempTransitionDelegate(EnableCampaignButton);

			// Some stuff need to happen right away so we can see it when we arrive
			GameSPMap.RefeshDistrictLockStatus();

		}
		m_campaignButtonNumOn++;
	}

	public void OnDisable()
	{
		if(m_gameStarted) {
			// hide the campaign button on transition to district or the campaign map
			if(m_campaignButtonNumOn <= 1 && m_campaignButton != null) {
				m_campaignButton.SetActiveRecursively(false);
			}
	
			m_campaignButtonNumOn--;
		}
	}

	void EnableCampaignButton(UIPanelBase panel, EZTransition transition)
	{
		m_campaignButton.SetActiveRecursively(true);
	}

}
