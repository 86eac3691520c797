/*
 * Turns off the PlayMakerGUI on this object in built players, leaving it running in the editor,
 * then switches itself off.
 */
using UnityEngine;

/// <summary>
/// Disables the PlayMakerGUI outside the editor
/// </summary>
[AddComponentMenu("VALRANIX_2025_BossFight/Skits/PlayMakerGUI Disabler")]
public class PlayMakerGUIDisabler : MonoBehaviour
{
    private void Start()
    {
        // Disable the PlayMakerGUI when not in editor
        if (!Application.isEditor )
        {
            GetComponent<PlayMakerGUI>().enabled = false;
        }

        // Just disable this script
        enabled = false;
    }

    private void Update()
    {
    }
}
