/*
 * Loads the mission set in the static ms_nextMissionId when the go button is used, disabling the
 * button first so it cannot be pressed again.
 */
using UnityEngine;

public class NextMissionInventory : MonoBehaviour
{
    public static UISinglePlayerMission.MissionId ms_nextMissionId;
    public UIButton goButton;

    public void OnNextMission()
    {
        goButton.controlIsEnabled = false;
        LoadingHelpers.LoadMission(ms_nextMissionId);
    }

    private void OnDestroy()
    {
        ms_nextMissionId = null;
        goButton = null;
    }
}
