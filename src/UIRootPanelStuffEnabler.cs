/*
 * Brings the satellite map back when the root panel is enabled. It shows the dots, restores the
 * saved camera, brings in panel 1 and dismisses the district panels. On disable it saves the
 * camera position and hides the dots, so the next enable returns to the same view.
 */
using UnityEngine;

public class UIRootPanelStuffEnabler : MonoBehaviour
{
	//-----------
	//  Members
	//-----------
	public UIMapManager m_mapControl;
	public UICampaignPanelSelector m_campaignController;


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
		m_mapControl.ShowDots();	//satelite map coming back to front
		m_mapControl.RevertCameraToSaved();
		m_campaignController.mainPanelManager.BringIn(1);
		m_campaignController.DismissDistrictPanels();
	}


	public void OnDisable()
	{
		m_mapControl.SaveCameraPos();
		m_mapControl.HideDots();
	}


}
