/*
 * Points a host object's WWWTexture component, reusing one already there or adding one, at the
 * Graph API picture path for the given Facebook user ID.
 */
using UnityEngine;

public class FacebookUtility
{
    public const string GRAPH_API_URL = "http://graph.facebook.com";

    public static WWWTexture RequestFBProfileTexture(GameObject hostObject, long fbid)
    {
        WWWTexture fbRequest = hostObject.GetComponent<WWWTexture>();
        if (fbRequest == null)
        {
            fbRequest = hostObject.AddComponent<WWWTexture>();
        }
        fbRequest.m_serverPath = "http://graph.facebook.com/" + fbid + "/picture";
        return fbRequest;
    }
}
