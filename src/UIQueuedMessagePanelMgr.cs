/*
 * Shows a message in panel 0, first dismissing any panel already shown, so the newest message
 * replaces it.
 */
using UnityEngine;

public class UIQueuedMessagePanelMgr : UIPanelManager
{
    public SpriteText m_textLabel;

    public void QueueMessage(string msg)
    {
        this.m_textLabel.Text = msg;
        if (base.CurrentPanel)
        {
            base.DismissImmediate();
        }
        base.BringIn(0);
    }
}
