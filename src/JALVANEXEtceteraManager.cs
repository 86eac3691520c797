/*
 * Relays native alert and mail-composer results to static events that game code subscribes to. The
 * Instance getter lazily creates a persistent object for this relay and a separate persistent
 * EtceteraAndroidManager. It wires that manager's alert click and cancel events to the handlers
 * here. Mail results come in through the public handleMailComposerFinishedEvent.
 */
using System;
using UnityEngine;

public class JALVANEXEtceteraManager : MonoBehaviour
{
    public static event Action<string> alertButtonClickedEvent;
    public static event Action alertButtonCancelledEvent;
    public static event Action<string> mailComposerFinished;

    private void handleAlertButtonClickedEvent(string buttonName)
    {
        if (alertButtonClickedEvent != null)
        {
            // The delegate is copied to a local before it is invoked, so the call uses the same
            // list that passed the null check.
            Action<string> alertButton = alertButtonClickedEvent;
            alertButton(buttonName);
        }
    }

    private void handleAlertButtonCancelledEvent()
    {
        if (alertButtonCancelledEvent != null)
        {
            Action alertButtonCancelled = alertButtonCancelledEvent;
            alertButtonCancelled();
        }
    }

    public void handleMailComposerFinishedEvent(string result)
    {
        if (mailComposerFinished != null)
        {
            Action<string> mailFinish = mailComposerFinished;
            mailFinish(result);
        }
    }

    /// <summary>
    /// Stays null until Instance is first read.
    /// </summary>
    private static JALVANEXEtceteraManager ms_instance = null;
    public static JALVANEXEtceteraManager Instance
    {
        get
        {
            if (null == ms_instance)
            {
                GameObject instanceObject = new GameObject();
                DontDestroyOnLoad(instanceObject);
                ms_instance = instanceObject.AddComponent<JALVANEXEtceteraManager>();
                GameObject internalManager = new GameObject();
                DontDestroyOnLoad(internalManager);
                internalManager.AddComponent<EtceteraAndroidManager>();
                EtceteraAndroidManager.alertButtonClickedEvent += ms_instance.handleAlertButtonClickedEvent;
                EtceteraAndroidManager.alertCancelledEvent += ms_instance.handleAlertButtonCancelledEvent;
            }
            return ms_instance;
        }
    }
}
