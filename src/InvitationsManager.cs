/*
 * Drives friend invitations by email and Facebook and queues a reward message. For email, OnEmail
 * makes a random code and opens the mail composer with a redeem link that holds it. OnEmailReturn
 * then records a sent result and reports the code to the server; it only receives results while
 * the component is enabled. For Facebook, OnFacebook stores the selected friend's ID and opens a
 * post dialog, and the dialog's callback reports that ID. m_invitingEmailCode and m_invitingFBID
 * also mark an invite as in progress: a nonzero value blocks a new invite of that kind until the
 * flow clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InvitationsManager : MonoBehaviour
{
    public LocalizedString m_InviteSubject;
    public LocalizedString m_InviteBody;
    public LocalizedString m_InviteHTMLBody;
    public UIQueuedMessagePanelMgr m_alertPanelMgr;
    public UIScrollList m_facebookInviteList;
    public LocalizedString m_ReceivedRewardText = new LocalizedString("One or more friends accepted your invitation!  You get {0} Zollars as a reward!");
    public LocalizedString m_AlreadyInvitedText = new LocalizedString("You have already invited this set of friends.");
    /// <summary>
    /// Reward waiting to be shown; Update turns a positive value into one queued message and sets
    /// it back to zero.
    /// </summary>
    private int m_rewardAmount;
    /// <summary>
    /// The email code is appended straight after this prefix as the value of the code parameter.
    /// </summary>
    private string m_redeemUrl = (EvvolorTransaction.BASE_URL + "/redeem?code=");
    private int m_invitingEmailCode;
    private long m_invitingFBID;
    public float m_timeBetweenChecks = 120f;

    private void Awake()
    {
        // The last instance to wake becomes the static Instance.
        Instance = this;
    }

    /// <summary>
    /// Callback from the Facebook post dialog. On success it logs analytics, adds one to the
    /// Socialite goal and sends the invited friend's ID to the server. In both branches
    /// m_invitingFBID goes back to 0, so OnFacebook accepts the next invite.
    /// </summary>
    private void facebokDialogCompleted(bool success)
    {
        if (success)
        {
            Debug.Log("** facebookInviteComplete");
            Util_GameObject.FlurryEventWithPlayerLevel("invite_friend_fb_success");
            GoalsManager.Socialite.Add(1);
            EvvolorTransaction t = PlayerUser.Instance.CreateNewEvvolorTransaction();
            t.Method = "infected.player.inviteFriends";
            t.SetParameter("token", PlayerUser.Instance.Token);
            t.SetParameter("facebook", this.m_invitingFBID.ToString());
            t.Call();
            this.m_invitingFBID = 0L;
        }
        else
        {
            this.m_invitingFBID = 0L;
        }
    }

    private void OnDisable()
    {
        // Paired with the subscription in OnEnable, so OnEmailReturn stays attached only while
        // this component is enabled.
        EtceteraManager.mailComposerFinished -= new Action<string>(this.OnEmailReturn);
    }

    private void OnEmail()
    {
        // A positive code means an email invite is still waiting for the composer result, so
        // further calls are ignored until OnEmailReturn resets it.
        if (this.m_invitingEmailCode <= 0)
        {
            Util_GameObject.FlurryEventWithPlayerLevel("invite_friend_email");
            if (JALVANEXEtcetera.Instance.IsEmailAvailable() || Application.isEditor)
            {
                // Codes range from 10000 up to, but not including, int.MaxValue, so they are
                // always positive and also mark the flow as busy.
                this.m_invitingEmailCode = UnityEngine.Random.Range(0x2710, 0x7fffffff);
                string url = this.m_redeemUrl + this.m_invitingEmailCode;
                // The HTML body's {0} placeholder receives the full redeem URL.
                string bodyHTML = String.Format(this.m_InviteHTMLBody, url);
                JALVANEXEtcetera.Instance.ShowMailComposer(string.Empty, this.m_InviteSubject, bodyHTML, true);
            }
            else
            {
                JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton("Email is not available", string.Empty, "OK");
            }
        }
    }

    private void OnEmailReturn(string result)
    {
        if (result.StartsWith("Sent"))
        {
            Debug.Log("EMAIL SENT: " + result);
            // The hash of the composer result string, combined with the player ID, keys a
            // PlayerPrefs flag. A result string seen before counts as the same set of friends and
            // shows the already-invited alert without a server call.
            int resultID = result.GetHashCode();
            if (PlayerPrefs.GetInt("ei_" + PlayerUser.Instance.PID + resultID, 0) > 0)
            {
                JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton(string.Empty, this.m_AlreadyInvitedText, "OK");
                this.m_invitingEmailCode = 0;
            }
            else
            {
                PlayerPrefs.SetInt("ei_" + PlayerUser.Instance.PID + resultID, 1);
                EvvolorTransaction t = PlayerUser.Instance.CreateNewEvvolorTransaction();
                t.Method = "infected.player.inviteFriends";
                t.SetParameter("token", PlayerUser.Instance.Token);
                t.SetParameter("codes", string.Empty + this.m_invitingEmailCode);
                t.Call();
                Util_GameObject.FlurryEventWithPlayerLevel("invite_friend_email_success");
                GoalsManager.Socialite.Add(1);
            }
        }
        // Runs for every result, sent or not, so a new email invite can always start afterwards.
        this.m_invitingEmailCode = 0;
    }

    private void OnEnable()
    {
        EtceteraManager.mailComposerFinished += new Action<string>(this.OnEmailReturn);
    }

    private void OnFacebook()
    {
        // Zero means no Facebook invite is pending; while one is pending, repeated presses do
        // nothing.
        if (this.m_invitingFBID <= 0L)
        {
            Util_GameObject.FlurryEventWithPlayerLevel("invite_friend_fb");
            // Needs a selected list item whose Data is an OnlineFriends.Friend, otherwise the cast
            // throws.
            OnlineFriends.Friend friend = (OnlineFriends.Friend) this.m_facebookInviteList.SelectedItem.Data;
            this.m_invitingFBID = friend.m_fbID;
            Debug.Log("Inviting: " + friend.m_name);
            Dictionary<string, string> options = new Dictionary<string, string>();
            options.Add("link", EvvolorTransaction.REDIRECT_URL);
            options.Add("picture", OnlineUtility.WebImageURL);
            options.Add("name", "Play Infected!");
            options.Add("caption", "Infected for Android");
            options.Add("description", "Come help me Infect the World with Infected on Android!");
            // The "to" option aims the post at the chosen friend.
            options.Add("to", friend.m_fbID.ToString());
            JALVANEXFacebook.Instance.ShowPostMessageDialogWithOptions(new Action<bool>(this.facebokDialogCompleted), options);
        }
    }

    private void OnGameCenter()
    {
        JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton("invite via GC not yet implemented", string.Empty, "OK");
    }

    private void OnOpenFeint()
    {
        JALVANEXEtcetera.Instance.ShowAlertWithTitleMessageOneButton("invite via OF not yet implemented", string.Empty, "OK");
    }

    private void Update()
    {
        if (this.m_rewardAmount > 0)
        {
            // The reward amount fills the {0} slot of the received-reward text.
            this.m_alertPanelMgr.QueueMessage(string.Format(this.m_ReceivedRewardText, this.m_rewardAmount));
            this.m_rewardAmount = 0;
        }
    }

    public static InvitationsManager Instance { get; private set; }
}
