using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/**
 * <summary>
 * Defines a new EVVOLOR transaction to process and manages its state. A transaction acts more or less as an authenticated HTTP request.
 * </summary>
 */
public class EvvolorTransaction : MonoBehaviour
{
    public delegate void CallbackDel(EvvolorTransaction transaction);
    public const int maxRetries = 2;
    private const string secretKey = "YOUR_SECRET_KEY";

    public static string VERSION = "1";
    public static string BASE_URL
    {
        get
        {
            //set to live url time if version string != 0.n or [editor]
            string s = GlobalSettings.GetApplicationVersion();
            if(s.StartsWith("0.") ||  s == "[editor]")
                return "http://debugsvc.evvolor-host.example";
            else
                return "http://svc.evvolor-host.example";
        }
    }
    public static string REDIRECT_URL = BASE_URL + "/redirect?platform=1";

    /** <summary> Success callback. </summary> */
    public CallbackDel CallbackSuccess
    {
        get;
        set;
    }

    /** <summary> Failure callback. </summary> */
    public CallbackDel CallbackFailure
    {
        get;
        set;
    }

    /** <summary> Remote EVVOLOR endpoint to reach (<code>BASE_URL+"/api/call"</code> for standard server methods). <strong>Implicitly set to <code>BASE_URL+"/api/call"</code> on intialization.</strong> </summary> */
    public string Endpoint
    {
        get;
        set;
    }

    /** <summary> EVVOLOR method to call. </summary> */
    public string Method
    {
        get;
        set;
    }

    /** <summary> List of provided EVVOLOR transactions parameters. </summary> **/
    public SortedDictionary<string, string> Parameters
    {
        get;
        private set;
    }

    /** <summary> Remaining automatic retries thru network/store failures (<code>2</code> on initialization). </summary> */
    public int Retries
    {
        get;
        set;
    }

    /** <summary> Raw response text. </summary> */
    public string Response
    {
        get;
        private set;
    }

    /** <summary> Numerical code of the method response. </summary> */
    public int ResponseCallCode
    {
        get;
        private set;
    }

    /** <summary> Description of the API-level response status (linked to the response call code). </summary> */
    public string ResponseCallMsg
    {
        get;
        private set;
    }

    public string ResponseCallEnv
    {
        get;
        private set;
    }

    /** <summary> Nested response data storage. </summary> */
    public EvvolorNode ResponseData
    {
        get;
        private set;
    }

    /** <summary> HTTP status code of the transaction. </summary> */
    public int ResponseStatusCode
    {
        get;
        private set;
    }

    /** <summary> Whether or not the HTTP request is signed with an MD5 signature (<code>true</code> on initialization). </summary> */
    public bool Signed
    {
        get;
        set;
    }

    /** <summary> Whether or not this is a tracking trip. </summary> **/
    public bool Tracking
    {
        get;
        private set;
    }

    /** <summary> Debug: set the response data. </summary> */
    public void DebugSetResponseData(EvvolorNode data)
    {
        ResponseData = data;
    }

    public void Awake()
    {
        CallbackSuccess = null;
        Endpoint = BASE_URL + "/api/call";
        Parameters = new SortedDictionary<string, string>();
        Response = string.Empty;
        ResponseCallCode = 0;
        ResponseCallEnv = "dev";
        ResponseStatusCode = 0;
        ResponseData = new EvvolorNode();
        Retries = maxRetries;
        Signed = true;
        Tracking = false;
    }

    /** <summary> Asynchronously reads and parses of the transaction (coroutine caller). </summary> */
    public void Call()
    {
        StartCoroutine(CallImpl());
    }

    /** <summary> Sets a (string) transaction parameter. </summary> */
    public void SetParameter(string name, string val)
    {
        Parameters[name] = val;
    }

    /** <summary> Sets a (integer) transaction parameter. </summary> */
    public void SetParameter(string name, int val)
    {
        SetParameter(name, val + string.Empty);
    }

    /** <summary> Sets a (integer/long) transaction parameter. </summary> */
    public void SetParameter(string name, long val)
    {
        SetParameter(name, val + string.Empty);
    }

    /** <summary> Sets many (string) transaction parameters at once. </summary> */
    public void SetParameters(Dictionary<string, string> values)
    {
        foreach (KeyValuePair<string, string> item in values)
            Parameters[item.Key] = item.Value;
    }

    private IEnumerator CallImpl()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if(CallbackFailure != null)
                CallbackFailure(this);
            Object.Destroy(this);
            yield break;
        }

        // append standard request parameters
        WWWForm form = new WWWForm();

        string parameters = string.Empty;
        // WARNING
        // If this JSON encoding scheme ever changes then we are hosed, and will be unable to recover
        // required for snychronization purposes with EVVOLOR, and keep JSON method vs. XML method responses
        Parameters["format"] = "json";
        Parameters["method"] = Method;

        foreach (KeyValuePair<string, string> item in Parameters)
        {
            if (item.Value == null)
                Debug.LogError("NULL ARG TO KAPITRANSACTION for key: " + item.Key);
            else
            {
                form.AddField(item.Key, item.Value);
                parameters += item.Key + "=" + item.Value + ";";
            }
        }
        if (Signed)
        {
            string signature = OnlineUtility.Md5Sum(parameters + secretKey);
            Debug.Log("Evvolor:Request:Signature:" + signature);
            form.AddField("signature", signature);
        }

        string url = Endpoint;
        Debug.Log("Evvolor:Request:Url: " + url);
        Debug.Log("Evvolor:Request:Params: " + parameters);

        //start timing call so we can perform roundtrip timing
        System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        long timeStart = (long)(System.DateTime.UtcNow - epochStart).TotalMilliseconds;

        WWW www = new WWW(url, form);
        yield return www;

        //end of call timing -- if successful call tracking method w/ timings
        long timeEnd = (long)(System.DateTime.UtcNow - epochStart).TotalMilliseconds;

        Debug.Log("Evvolor:Response: " + Method + " " + www.text);

        Response = www.text;
        JSONObject response = new JSONObject(www.text);
        www.Dispose();

        bool roundTrip = false;
        if (response.type != JSONObject.Type.NULL && response["meta"] != null)
        {
            Dictionary<string, string> metadata = response["meta"].ToDictionary();

            if (metadata != null)
            {
                int status = -1;
                int.TryParse(metadata["status"], out status);
                ResponseStatusCode = status;

                int code = -1;
                string hex = metadata["code"];
                if (hex.StartsWith("0x"))
                    hex = hex.Substring(2);
                int.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code);
                ResponseCallCode = code;

                ResponseCallMsg = metadata["msg"];
                ResponseCallEnv = metadata["environment"];
                ResponseData = BuildResponseData(response);
                roundTrip = metadata.ContainsKey("track");
            }
        }

        Debug.Log("Evvolor:Response: StatusCode " + ResponseStatusCode + " CallCode " + ResponseCallCode + " CallMsg " + ResponseCallMsg);

        if (ResponseStatusCode == 200 || Retries <= 0)
        {
            if (ResponseStatusCode != 200)
                Debug.LogWarning("Evvolor:Failure Transaction failed too many times :(");
            if (ResponseStatusCode == 200 && ResponseCallCode == 0)
            {
                if(CallbackSuccess != null)
                    CallbackSuccess(this);
            }
            else
            {
                if (CallbackFailure != null)
                    CallbackFailure(this);
            }

            if (!Tracking && roundTrip)// re-implementing original roundtrip upon network success
            {
                EvvolorTransaction trans = gameObject.AddComponent<EvvolorTransaction>();
                trans.Method = "infected.track.trip";
                trans.Tracking = true;
                trans.SetParameter("time", (timeEnd - timeStart));
                trans.CallbackSuccess = DestroyRequest;
                trans.CallbackFailure = DestroyRequest;
                trans.Call();
            }
            else
            {
                Object.Destroy(this);
            }
        }
        else
        {
            Debug.LogWarning("Evvolor:Failure " + Retries + " retries remaining");
            Retries--;
            Call();
        }
    }

    /** <summary> Recursive method to build the response data object. </summary> */
    private EvvolorNode BuildResponseData(JSONObject response)
    {
        // process raw type
        EvvolorNode data = new EvvolorNode();
        switch (response.type)
        {
            case JSONObject.Type.STRING: data.SetValue(response.str); data.Dirty = false; break;
            case JSONObject.Type.NUMBER: data.SetValue(response.n + string.Empty); data.Dirty = false; break;
            case JSONObject.Type.BOOL: data.SetValue(response.b + string.Empty); data.Dirty = false; break;
            case JSONObject.Type.OBJECT:
                Dictionary<string, EvvolorNode> dictionary = new Dictionary<string, EvvolorNode>();
                foreach (string key in response.keys)
                {
                    EvvolorNode child = BuildResponseData(response[key]);
                    child.Parent = data;
                    dictionary[key] = child;
                }
                data.SetValue(dictionary);
                data.Dirty = false;
                break;
            case JSONObject.Type.ARRAY:
                List<EvvolorNode> list = new List<EvvolorNode>();
                foreach (JSONObject entry in response.list)
                {
                    EvvolorNode child = BuildResponseData(entry);
                    child.Parent = data;
                    list.Add(child);
                }
                data.SetValue(list);
                data.Dirty = false;
                break;
        }
        return data;
    }

    public void DestroyRequest(EvvolorTransaction trans)
    {
        Object.Destroy(this);
    }


}
