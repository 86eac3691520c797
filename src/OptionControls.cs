/*
 * Keeps the music and sound toggle buttons matched to the saved mute settings, both on Start and
 * on every panel enable, and writes the mute state back when a button is toggled. The buttons are
 * looked up by the names "musicBtn" and "soundBtn" on every call.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class OptionControls : MonoBehaviour
{

	//
	// Static Variables
	//

	public static string HELP_DISABLED = "OptionsHelpDisabled";


	//
	// MonoBehaviour Functions
	//
	void OnPanelEnable()
	{
		SyncButtonsWithSave();

	}

	void Start()
	{
		SyncButtonsWithSave();
	}

	void Update()
	{
	}

	//
	// Other Functions
	//

	void SyncButtonsWithSave()
	{
		UIStateToggleBtn button = GameObject.Find("musicBtn").GetComponent<UIStateToggleBtn>();
		// A saved mute shows the "Off" state.
		button.SetToggleState(AudioManager.Instance.GetTypeSavedMuted(AudioSourceExtras.eType.MUSIC) ? "Off" : "On", false);
		UIStateToggleBtn soundBtn = GameObject.Find("soundBtn").GetComponent<UIStateToggleBtn>();
		soundBtn.SetToggleState(AudioManager.Instance.GetTypeSavedMuted(AudioSourceExtras.eType.SFX) ? "Off" : "On", false);
	}

	public void OptionsMusicToggle()
	{
		UIStateToggleBtn button = GameObject.Find("musicBtn").GetComponent<UIStateToggleBtn>();
		// Reads the state the button already holds after the press: "Off" mutes, and any other
		// state unmutes.
		bool mute = (button.StateName == "Off") ? true : false;
		AudioManager.Instance.SetTypeMuted(AudioSourceExtras.eType.MUSIC, mute);
	}
	public void OptionsSoundToggle()
	{
		UIStateToggleBtn button = GameObject.Find("soundBtn").GetComponent<UIStateToggleBtn>();
		bool mute = (button.StateName == "Off") ? true : false;
		AudioManager.Instance.SetTypeMuted(AudioSourceExtras.eType.SFX, mute);

	}
}
