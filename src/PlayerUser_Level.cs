/*
 * Returns the experience needed for a level from the GameConfig resource; levels of 1 or below, or
 * a missing config, give 0.
 */
using UnityEngine;

public class PlayerUser_Level
{
    public static int GetExpForLevel(int level)
    {
        if (level <= 1)
        {
            return 0;
        }
        if (null != SingletonResource<GameConfig>.Instance)
        {
            return SingletonResource<GameConfig>.Instance.GetExpForLevel(level);
        }
        return 0;
    }
}
