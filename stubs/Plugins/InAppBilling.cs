// Stands in for the Android in-app billing plug-in: billing is there but never paid; each purchase is answered as failed, next frame, as the store would.
using System;
using System.Collections;
using UnityEngine;

public static class IABAndroid
{
	static string ms_publicKey;

	public static void init(string publicKey)
	{
		ms_publicKey = publicKey;
		UnityEngine.Debug.Log("IAB: billing service started");
		IABAndroidManager.Send(m => m.billingSupported(true));
	}

	public static void purchaseProduct(string productId)
	{
		UnityEngine.Debug.Log("IAB: purchase of " + productId + " asked");
		string error = ms_publicKey == null ? "billing service not started" : "payment declined";
		IABAndroidManager.Send(m => m.purchaseFailed(productId + ": " + error));
	}

	public static void stopBillingService()
	{
		ms_publicKey = null;
		UnityEngine.Debug.Log("IAB: billing service stopped");
	}
}

// The plug-in's event half: the store's answers arrive on this object, a frame after the question.
public class IABAndroidManager : MonoBehaviour
{
	public static event Action<bool> billingSupportedEvent;
	public static event Action<string> purchaseSucceededEvent;
	public static event Action<string, string> purchaseSignatureVerifiedEvent;
	public static event Action<string> purchaseCancelledEvent;
	public static event Action<string> purchaseRefundedEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action transactionsRestoredEvent;
	public static event Action<string> transactionRestoreFailedEvent;

	static IABAndroidManager ms_live;

	void Awake()
	{
		ms_live = this;
	}

	// the plug-in's listeners go with its manager (an engine reset)
	void OnDestroy()
	{
		if (ms_live != this)
			return;
		ms_live = null;
		billingSupportedEvent = null;
		purchaseSucceededEvent = null;
		purchaseSignatureVerifiedEvent = null;
		purchaseCancelledEvent = null;
		purchaseRefundedEvent = null;
		purchaseFailedEvent = null;
		transactionsRestoredEvent = null;
		transactionRestoreFailedEvent = null;
	}

	internal static void Send(Action<IABAndroidManager> message)
	{
		if (ms_live == null)
			UnityEngine.Debug.Log("IAB: no IABAndroidManager, the answer is lost");
		else
			ms_live.StartCoroutine(NextFrame(message));
	}

	static IEnumerator NextFrame(Action<IABAndroidManager> message)
	{
		yield return null;
		if (ms_live != null)
			message(ms_live);
	}

	public void billingSupported(bool supported)
	{
		if (billingSupportedEvent != null)
			billingSupportedEvent(supported);
	}

	public void purchaseFailed(string error)
	{
		UnityEngine.Debug.Log("IAB: purchase failed: " + error);
		if (purchaseFailedEvent != null)
			purchaseFailedEvent(error);
	}
}
