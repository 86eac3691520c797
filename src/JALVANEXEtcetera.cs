using UnityEngine;

// Native alerts and the mail composer through the Etcetera plug-in. The buttons pressed come back
// through JALVANEXEtceteraManager.alertButtonClickedEvent.
public class JALVANEXEtcetera : AutoCreatedSingleton<JALVANEXEtcetera>
{
	public void Awake()
	{
		Debug.Log("JALVANEXEtcetera:Awake");
		//force load the etcetera manager, so the plug-in's answers are heard
		JALVANEXEtceteraManager manager = JALVANEXEtceteraManager.Instance;
		manager.ToString();
	}

	public void ShowAlertWithTitleMessageOneButton(string title, string message, string button)
	{
		EtceteraAndroid.showAlert(title, message, button);
	}

	public void ShowAlertWithTitleMessageAndTwoButtons(string title, string message, string button1, string button2)
	{
		EtceteraAndroid.showAlert(title, message, button1, button2);
	}

	// Android hands the mail to whichever mail app the device has
	public bool IsEmailAvailable()
	{
		return true;
	}

	public void ShowMailComposer(string toAddress, string subject, string body, bool isHTML)
	{
		EtceteraAndroid.showEmailComposer(toAddress, subject, body, isHTML);
	}
}
