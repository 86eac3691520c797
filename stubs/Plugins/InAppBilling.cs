// Stands in for the Android in-app billing plug-in: billing is there but never paid; each purchase is answered as failed, next frame, as the store would.
using System;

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
public class IABAndroidManager : PluginManager<IABAndroidManager>
{
	public static event Action<bool> billingSupportedEvent;
	public static event Action<string> purchaseSucceededEvent;
	public static event Action<string, string> purchaseSignatureVerifiedEvent;
	public static event Action<string> purchaseCancelledEvent;
	public static event Action<string> purchaseRefundedEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action transactionsRestoredEvent;
	public static event Action<string> transactionRestoreFailedEvent;

	protected override void ClearEvents()
	{
		billingSupportedEvent = null;
		purchaseSucceededEvent = null;
		purchaseSignatureVerifiedEvent = null;
		purchaseCancelledEvent = null;
		purchaseRefundedEvent = null;
		purchaseFailedEvent = null;
		transactionsRestoredEvent = null;
		transactionRestoreFailedEvent = null;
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
