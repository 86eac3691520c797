/*
 * Wraps Android in-app billing behind a small status machine and forwards billing results to
 * JALVANEXStoreKitManager. Awake subscribes handlers to IABAndroidManager events and reads the
 * manager's Instance so the manager exists. Init starts billing and moves the status to
 * Initializing, and the billing-supported callback then sets Available or NotAvailable and reports
 * to the manager. PurchaseProduct proceeds only when the status is Available, and success, cancel
 * and failure callbacks are passed on to the manager. Shutdown stops the billing service and
 * returns the status to Uninitialized, so Init can run again.
 */
using System;
using UnityEngine;
public class JALVANEXStoreKit : AutoCreatedSingleton<JALVANEXStoreKit>
{
    /// <summary>
    /// Real time of the last purchase request, recorded by PurchaseProduct.
    /// </summary>
    private float m_purchaseStartTime;
    private const float SUSPICIOUS_THRESHOLD = 2f;
    private JALVANEXStoreKit.Status m_status;
    public bool m_bLastPurchaseSuspicious;
    public bool m_bValidateReceipts = true;
    private const int VALIDATION_RETRIES = 5;
    private int m_validateRetriesLeft;
    private string m_validatingProductID = string.Empty;
    private string m_validatingReceipt = string.Empty;

    private void billingSupportedEvent(bool supported)
    {
        // Either result moves the status out of Initializing; a false result leaves
        // CanMakePayments false until Shutdown and a new Init.
        this.m_status = !supported ? JALVANEXStoreKit.Status.NotAvailable : JALVANEXStoreKit.Status.Available;
        JALVANEXStoreKitManager.Instance.initializationFinished(supported);
    }

    /// <summary>
    /// True only after billing reported support; false while uninitialized, initializing or
    /// unsupported.
    /// </summary>
    public bool CanMakePayments()
    {
        return (this.m_status == JALVANEXStoreKit.Status.Available);
    }

    private void DestroyDelegates()
    {
    }

    public void Init(string publicKey)
    {
        Debug.EnableChannel("JALVANEXStoreKit", true);
        Debug.Log("JALVANEXStoreKit:Init( " + publicKey + " )", "JALVANEXStoreKit");
        // A second call while Initializing, Available or NotAvailable only logs a warning, so the
        // public key cannot change without Shutdown first.
        if (this.m_status != JALVANEXStoreKit.Status.Uninitialized)
        {
            Debug.LogWarning("Init already called!", "JALVANEXStoreKit");
        }
        else
        {
            IABAndroid.init(publicKey);
            this.m_status = JALVANEXStoreKit.Status.Initializing;
        }
    }

    private void InitializeDelegates()
    {
        // Every billing event gets a handler; refund, signature and restore results reach handlers
        // that do nothing.
        IABAndroidManager.billingSupportedEvent += new System.Action<bool>(this.billingSupportedEvent);
        IABAndroidManager.purchaseSucceededEvent += new System.Action<string>(this.purchaseSucceededEvent);
        IABAndroidManager.purchaseSignatureVerifiedEvent += new System.Action<string, string>(this.purchaseSignatureVerifiedEvent);
        IABAndroidManager.purchaseCancelledEvent += new System.Action<string>(this.purchaseCancelledEvent);
        IABAndroidManager.purchaseRefundedEvent += new System.Action<string>(this.purchaseRefundedEvent);
        IABAndroidManager.purchaseFailedEvent += new System.Action<string>(this.purchaseFailedEvent);
        IABAndroidManager.transactionsRestoredEvent += new System.Action(this.transactionsRestoredEvent);
        IABAndroidManager.transactionRestoreFailedEvent += new System.Action<string>(this.transactionRestoreFailedEvent);
    }

    public void PurchaseProduct(string productIdentifier)
    {
        Debug.Log("JALVANEXStoreKit:PurchaseProduct( " + productIdentifier + " )", "JALVANEXStoreKit");
        if (this.m_status == JALVANEXStoreKit.Status.Uninitialized)
        {
            Debug.LogWarning("not initialized!", "JALVANEXStoreKit");
        }
        else if (this.m_status != JALVANEXStoreKit.Status.Available)
        {
            Debug.LogWarning("not available!", "JALVANEXStoreKit");
            Debug.LogWarning("m_Status = " + this.m_status);
        }
        else
        {
            this.m_purchaseStartTime = JALVANEXTime.realtimeSinceStartup;
            // Product IDs are lowercased before they are sent to billing.
            IABAndroid.purchaseProduct(productIdentifier.ToLower());
        }
    }

    private void purchaseCancelledEvent(string str)
    {
        JALVANEXStoreKitManager.Instance.purchaseCancelled(str);
    }

    private void purchaseFailedEvent(string error)
    {
        JALVANEXStoreKitManager.Instance.purchaseFailed(error);
    }

    private void purchaseRefundedEvent(string str)
    {
    }

    private void purchaseSignatureVerifiedEvent(string signedData, string signature)
    {
    }

    private void purchaseSucceededEvent(string productId)
    {
        JALVANEXStoreKitManager.Instance.purchaseSucceeded(productId);
    }

    public void Shutdown()
    {
        Debug.Log("JALVANEXStoreKit:Shutdown()");
        if (this.m_status == JALVANEXStoreKit.Status.Uninitialized)
        {
            Debug.LogWarning("Init wasn't called");
        }
        else
        {
            IABAndroid.stopBillingService();
            // Returning to Uninitialized lets a later Init call be accepted.
            this.m_status = JALVANEXStoreKit.Status.Uninitialized;
        }
    }

    private void transactionRestoreFailedEvent(string error)
    {
    }

    private void transactionsRestoredEvent()
    {
    }

    public void ValidateReceipt(string receipt)
    {
    }

    public void Awake() {
        Debug.Log("JALVANEXStoreKit:Awake", "JALVANEXStoreKit");
        InitializeDelegates();
        JALVANEXStoreKitManager storeKitManager = JALVANEXStoreKitManager.Instance;
        // Reading Instance creates the manager; the ToString result is discarded.
        storeKitManager.ToString();
    }

    /// <summary>
    /// Uninitialized until Init, Initializing until billing support is reported, then Available or
    /// NotAvailable.
    /// </summary>
    private enum Status
    {
        Uninitialized,
        Initializing,
        Available,
        NotAvailable
    }
}
