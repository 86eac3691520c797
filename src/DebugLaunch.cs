using UnityEngine;
using System;
using LitJson;

// implements the startup (debug launch) scene.
// control which level to start into, and simulate logged-in user


public class DebugLaunch : MonoBehaviour
{
    public SpriteText m_loginStatus;
    public UITextField m_loginID;

    // keep track of current login state
    private long pid;
    private string playerName = String.Empty;

    // Use this for initialization
    void Start()
    {
        long.TryParse(m_loginID.Text, out pid);
    }

    void Update()
    {

        if (pid != PlayerUser.Instance.PID || playerName != PlayerUser.Instance.PlayerData["name"].AsString())
        {
            pid = PlayerUser.Instance.PID;
            playerName = PlayerUser.Instance.PlayerData["name"].AsString();
            m_loginStatus.Text = PlayerUser.Instance.PlayerData["name"].AsString() + " (" + pid + ")";
        }
    }

    void GoLogin()
    {
        PlayerUser.Instance.AuthTransaction("id", m_loginID.Text, playerName);
    }
}
