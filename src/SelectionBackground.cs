using UnityEngine;


public class SelectionBackground : MonoBehaviour, IUIButtonResponder {

    public UIPanelTab[] panelTabButtons;

    public GameObject m_storeBG;
    public Color[] m_panelColors;

	// Use this for initialization
	void Start ()
    {
	}

	// Update is called once per frame
	void Update () 
    {
	}

    public void OnPanelEnable()
    {
    }

    public void OnUIButtonPressed(int buttonID)
    {
        // analytics
        if (buttonID == 0)
        {
            Util_GameObject.FlurryEventWithPlayerLevel("store_v_type");
        }
        else if (buttonID == 2)
    {
			Util_GameObject.FlurryEventWithPlayerLevel("store_v_clothing");
		}
		else if( buttonID == 1 )
		{
			// analytics
			Util_GameObject.FlurryEventWithPlayerLevel("store_v_virus");
		}
		
        SwitchSelectionBackground(buttonID);
    }
    
    // Update color based on Tab Button pressed.
    public void SwitchSelectionBackground(int panelNumber)
    {
        foreach (UIPanelTab tab in panelTabButtons)
        {
            if (tab.m_buttonId == panelNumber)
            {
                m_storeBG.transform.renderer.material.color = m_panelColors[panelNumber];
            }
        }
    }

    public void ActivatePanelTabButton(int buttonNum)
    {
        // Set the selected panel to active.
        // Panel tabs handle deactivating other panels.
        foreach (UIPanelTab dat in panelTabButtons)
        {
            dat.Value = false;
            if (dat.m_buttonId == buttonNum)
            {
                dat.Value = true;
            }            
        }
    }
}
