/*
 * Opens the zollar panel through its manager and hides that panel's watch-video button.
 */
using UnityEngine;

public class UIZollarPanelRequester : MonoBehaviour {
    public void OnRequestZollarPanel()
    {
        UIZollarManager.Instance.BringInPanel();
        
        UIZollarManager.Instance.m_watchVideoButton.SetActiveRecursively(false);
    }
}
