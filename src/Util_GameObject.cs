/*
 * Static helpers for GameObjects and for analytics events that carry the current mission and
 * player level.
 */
using UnityEngine;
using System.Collections.Generic;


public class Util_GameObject {
    /// <summary>
    /// Sets the layer depth-first on the object and every descendant.
    /// </summary>
    public static void SetLayerRecursively( GameObject go, int layer ){
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayerRecursively( child.gameObject, layer );
    }

    public static void FlurryEventWithPlayerLevel(string eventName)
    {
        FlurryEventWithParamsAndPlayerLevel(eventName, null, false);
    }

    public static void FlurryEventWithParamsAndPlayerLevel(string eventName, Dictionary<string, string> inParams, bool bTimed)
    {
        Dictionary<string,string> dict ;
        if (inParams != null)
            dict = inParams;
        else
	        dict = new Dictionary<string, string>();

        // A dictionary supplied by the caller is modified in place. It must not already hold
        // "mission" or "level", because Dictionary.Add throws on duplicate keys.
        dict.Add("mission", Application.loadedLevelName);
        dict.Add("level", PlayerUser.Instance.PlayerData["level"].AsInt().ToString());


        JALVANEXFlurry.LogEventWithParameters(eventName, dict, bTimed);
    }
}
