// Stands in for the Etcetera plug-in (native alerts and the mail composer): alerts and mails are logged and kept; a test presses an alert's button as the user would.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	public class Alert
	{
		public string Title;
		public string Message;
		public string[] Buttons;
	}

	public class Mail
	{
		public string Body;
	}

	// alerts on screen, the topmost last
	public static readonly List<Alert> Alerts = new List<Alert>();
	// every mail composer opened
	public static readonly List<Mail> Mails = new List<Mail>();

	public static Alert OpenAlert
	{
		get { return Alerts.Count > 0 ? Alerts[Alerts.Count - 1] : null; }
	}

	public static void showAlert(string title, string message, string positiveButton)
	{
		Show(title, message, new string[] { positiveButton });
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		Show(title, message, new string[] { positiveButton, negativeButton });
	}

	static void Show(string title, string message, string[] buttons)
	{
		Alerts.Add(new Alert { Title = title, Message = message, Buttons = buttons });
		UnityEngine.Debug.Log("Etcetera alert: " + title + " | " + message + " [" + string.Join("] [", buttons) + "]");
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
	{
		Mails.Add(new Mail { Body = text });
		UnityEngine.Debug.Log("Etcetera mail to '" + toAddress + "': " + subject);
	}

	// The user taps a button of the topmost alert: the alert closes and the button's text comes back through EtceteraAndroidManager.
	public static void PressAlertButton(string buttonText)
	{
		Alert alert = OpenAlert;
		if (alert == null || Array.IndexOf(alert.Buttons, buttonText) < 0)
			throw new InvalidOperationException("no open alert has the button '" + buttonText + "'");
		Alerts.Remove(alert);
		UnityEngine.Debug.Log("Etcetera alert button pressed: " + buttonText);
		EtceteraAndroidManager.Send(m => m.alertButtonClicked(buttonText), nextFrame: false);
	}

	// The user leaves the mail composer: its result ("Sent", "Cancelled"...) comes back through EtceteraManager.
	public static void FinishMail(string result)
	{
		UnityEngine.Debug.Log("Etcetera mail composer finished: " + result);
		EtceteraManager.RaiseMailComposerFinished(result);
	}
}

// The plug-in's Android event half: the device's answers arrive on this object.
public class EtceteraAndroidManager : PluginManager<EtceteraAndroidManager>
{
	public static event Action<string> alertButtonClickedEvent;
	public static event Action alertCancelledEvent;

	protected override void ClearEvents()
	{
		alertButtonClickedEvent = null;
		alertCancelledEvent = null;
	}

	public void alertButtonClicked(string buttonText)
	{
		if (alertButtonClickedEvent != null)
			alertButtonClickedEvent(buttonText);
	}
}

// The plug-in's mail composer result event.
public class EtceteraManager : MonoBehaviour
{
	public static event Action<string> mailComposerFinished;

	internal static void RaiseMailComposerFinished(string result)
	{
		if (mailComposerFinished != null)
			mailComposerFinished(result);
	}
}
