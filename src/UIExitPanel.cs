using UnityEngine;

public class UIExitPanel : MonoBehaviour {

    public UIPanelManager m_mainPanelMgr = null;

    // Use this for initialization
    void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    void OnDestroy()
    {
        m_mainPanelMgr = null;
    }

    public void EnableExitConfirmation()
    {
        m_mainPanelMgr.BringIn(UIPanelManager.AvailablePanels.ExitConfirm);
    }

    public void OnExitButton()
	{
        Debug.Log("OnExitButton()");
		Application.Quit();
	}
}
