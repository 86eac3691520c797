/*
 * Fills the instabuy offer panel from the level's current offer each time the panel is enabled,
 * then keeps its countdown text current every frame. OnPanelEnable reads
 * LevelSetup.theLevel.m_currInstabuy once. If there is no offer, it only sets a flag, and Update
 * then closes the panel at once. While an offer exists, Update rewrites the remaining time. Once
 * the level clears the offer, the panel is dismissed with a normal Dismiss.
 */
using UnityEngine;

public class HUDManager_Instabuy : MonoBehaviour
{
    public SpriteText m_instabuyTitle;
    public SpriteText m_instabuyDesc;
    public SpriteText m_instabuyCost;
    public SpriteText m_instabuyTime;
    public SpriteText m_instabuyPlacePrompt;
    public UICurrencyIcon m_currencyIcon;
    public GameObject[] m_powerIcons;
    public UIPanel m_myPanel;
    public LocalizedString m_FreeText = new LocalizedString("FREE!");

    /// <summary>
    /// Set when the panel opens with no offer. Update checks it before anything else and uses
    /// DismissImmediate instead of Dismiss.
    /// </summary>
    bool m_bKillMeNow = false;
    void OnPanelEnable()
    {
        Power_Base currInstabuy = LevelSetup.theLevel.m_currInstabuy;
       
        if (currInstabuy == null)
        {
            m_bKillMeNow = true;
            return;
        }

        m_bKillMeNow = false;

        if (m_instabuyTitle != null)
        {
            m_instabuyTitle.Text = currInstabuy.m_title.ToString();
        }

        if (m_instabuyDesc != null)
        {
            m_instabuyDesc.Text = currInstabuy.m_desc.ToString();
        }

        if (m_instabuyCost != null)
        {
            // Three cases are tried in order. A free offer wins and leaves the currency icon
            // unchanged. Otherwise a positive m_specialCost is shown as ZIOMONDS. Otherwise
            // m_zcost is shown as ZOLLARS.
            if (currInstabuy.IsFree())
            {
                m_instabuyCost.Text = (string)m_FreeText;
            }
            else if (currInstabuy.m_specialCost > 0)
            {
                m_currencyIcon.SelectType(UICurrencyIcon.eType.ZIOMONDS);
                m_instabuyCost.Text = currInstabuy.m_specialCost.ToString();
            }
            else
            {
                m_currencyIcon.SelectType(UICurrencyIcon.eType.ZOLLARS);
                m_instabuyCost.Text = currInstabuy.m_zcost.ToString();
            }
        }

        // All icons are switched off first, so only the one at iconID stays active.
        if (m_powerIcons[currInstabuy.iconID] != null)
        {
            foreach (GameObject g in m_powerIcons)
                g.active = false;
            m_powerIcons[currInstabuy.iconID].active = true;
        }

        if (m_instabuyTime != null)
        {
            // "{0:f}" prints fixed-point with the culture's default number of decimals, usually
            // two, so 12.5 shows as "12.50".
            m_instabuyTime.Text = string.Format("{0:f}", LevelSetup.theLevel.m_currInstabuyTime);
        }

        if (m_instabuyPlacePrompt != null)
        {
            m_instabuyPlacePrompt.Text = (string)currInstabuy.m_placeDesc;
        }
    }

    void Update()
    {
        if (m_bKillMeNow)
        {
            UIPanelManager man = m_myPanel.transform.parent.GetComponent<UIPanelManager>();
            if (man.CurrentPanel == m_myPanel)
            {
                man.DismissImmediate();
            }
            return;
        }

        LevelSetup ls = LevelSetup.theLevel;

        // The text stops updating once the timer reaches zero, so the last value shown stays on
        // screen.
        if (ls.m_currInstabuyTime > 0 && m_instabuyTime != null)
        {
            m_instabuyTime.Text = string.Format("{0:f}", ls.m_currInstabuyTime);
        }

        if (ls.m_currInstabuy == null)
        {
            UIPanelManager man = m_myPanel.transform.parent.GetComponent<UIPanelManager>();
            // Dismisses only while this panel is still the manager's current panel, so a panel
            // that has since taken over is left open.
            if (man.CurrentPanel == m_myPanel)
            {
                man.Dismiss();
            }
        }
    }
}
