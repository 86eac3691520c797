/*
 * Handles Unity device messages: on resume, a game that is offline, running, unpaused, not over
 * and not loading gets paused, while the foreground message only logs.
 */
using UnityEngine;

public class DeviceResumeHandler : MonoBehaviour
{
    private void OnDeviceResume()
    {
        if (!PhotonNetwork.connected && ((((PauseHandler.Instance != null) && !PauseHandler.bIsPaused) && ((LevelSetup.theLevel != null) && !LevelSetup.theLevel.GameOver)) && (GameObject.FindGameObjectWithTag("Loading") == null)))
        {
            PauseHandler.PauseGameNoPH();
        }
    }
    private void OnDeviceEnterForeground()
    {
        Debug.Log("Device resumed from background");
        if (PhotonNetwork.connected)
        {
            return;
        }
    }

}
