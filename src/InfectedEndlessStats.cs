/*
 * Difficulty multipliers for infected health, speed and damage per second, each fixed at 1 while
 * connected to Photon. Otherwise each grows by 15% per playthrough and is multiplied by the
 * level's zombie multiplier. Speed and DPS stay at 1 on survival levels, and speed caps the level
 * multiplier at 3.5.
 */
using UnityEngine;

public class InfectedEndlessStats 
{
    //scalar of extra health and strength per total win
    public const float m_growthHealth = 0.15f;
    public const float m_growthSpeed = 0.15f;
    public const float m_growthDps = 0.15f;
    public static float ScaleHealth
    {
        get
        {
            if (PhotonNetwork.connected)
                return 1f; //no scaling for multiplayer

            // Example: playthrough 2 and a level multiplier of 1.5 give (0.3 + 1) * 1.5 = 1.95.
            return (m_growthHealth * UISinglePlayerMission.GetPlaythroughNum()+1f)
                * LevelSetup.theLevel.m_zombieMultiplier;
        }
    }

    public static float ScaleSpeed
    {
        get
        {
            if (PhotonNetwork.connected)
                return 1f; //no scaling for multiplayer
            if (LevelSetup.theLevel is LevelSetup_Survival)
                return 1f;

            return (m_growthSpeed * UISinglePlayerMission.GetPlaythroughNum()+1f)
                * Mathf.Min(LevelSetup.theLevel.m_zombieMultiplier, 3.5f);
        }
    }

    public static float ScaleDps
    {
        get
        {
            if (PhotonNetwork.connected)
                return 1f; //no scaling for multiplayer
            if (LevelSetup.theLevel is LevelSetup_Survival)
                return 1f;

            return (m_growthDps * UISinglePlayerMission.GetPlaythroughNum()+1f)
                * LevelSetup.theLevel.m_zombieMultiplier;
        }
    }
}
