/*
 * MonoBehaviour that sends one request per instance: Instance creates a fresh GameObject,
 * SendRequest serializes the request into a "request" form field and starts a coroutine, and the
 * coroutine destroys the object after the delegate has run. The reply becomes the request's own
 * Response type, with code -1 for time-outs, network errors and bodies lacking "code" or "data".
 * Stored cookies go out as headers, and the request and delegate are held in fields between send
 * and reply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using WebProtocol;

using MinimalJson;


public class WebProtocolManager : MonoBehaviour
{
    /// <summary>
    /// Seconds of frame time summed in AsyncProtocol; at 60 frames per second that is about 300
    /// frames.
    /// </summary>
    private const float _timeout = 5.0f;

    public delegate void ResponseDelegate(Response response);

    private ResponseDelegate _responseDelegate;
    private Request _request;

    private bool _isEncrypt = false;

    private string _url = string.Empty;


    public WebProtocolManager()
    {

    }

    /// <summary>
    /// Every call creates a new object rather than returning a shared one.
    /// </summary>
    public static WebProtocolManager Instance()
    {
        GameObject go = new GameObject();
        go.name = "WebProtocolManager";

        return go.AddComponent<WebProtocolManager>();
    }

    void Awake()
    {
        // Keeps the object alive across scene loads until Close runs after the reply.
        DontDestroyOnLoad(gameObject);
    }

    void Close()
    {
        Destroy(gameObject);
    }

    public void SetURL(string url)
    {
        _url = url;
    }


    // send request
    public bool SendRequest(Request request, ResponseDelegate responseDelegate)
    {
        // With no stored URL the call fails without destroying the object.
        if (string.IsNullOrEmpty(_url))
        {
            return false;
        }

        return SendRequest(_url, request, responseDelegate);
    }

    /// <summary>
    /// The URL posted to; it replaces the stored one.
    /// </summary>
    public bool SendRequest(string url, Request request, ResponseDelegate responseDelegate)
    {
        Debug.Log("SendRequest : " + url);

        _url = url;

        _request = request;
        _responseDelegate = responseDelegate;

        JsonObject json = request.GetRequestData();

        if (json == null)
        {
            // A null body destroys this instance, so another attempt needs a new one from
            // Instance.
            Close();
            return false;
        }

        // request.ToString() gives the full type name unless overridden; everything up to the last
        // '.' is dropped, then everything from the last 'v' on, unless that 'v' is the first
        // letter. "WebProtocol.Memory.ToServer.Login" gives "login", which has no 'v' and stays as
        // is.
        string api = request.ToString().ToLower();

        int index = api.LastIndexOf('.') + 1;
        api = api.Substring(index);

        index = api.LastIndexOf('v');

        if (index > 0)
        {
            api = api.Substring(0, index);
        }

        json.add("api", api);

        string serializedPacketData = json.ToString();

        WWWForm form = new WWWForm();

        if (_isEncrypt)
        {
            serializedPacketData = Encoder.AES_encrypt(serializedPacketData);
        }

        form.AddField("request", serializedPacketData);


        // AsyncProtocol reads _request and _responseDelegate later, so a second SendRequest on the
        // same instance before the reply replaces them.
        StartCoroutine(AsyncProtocol(_url, form));

        return true;
    }

    // WWW async protocol
    IEnumerator AsyncProtocol(string connectUrl, WWWForm addingForm)
    {
        Dictionary<string, string> header = Cookie.GetSharedInstance().GetCookie();
        WWW www = null;

        // With stored cookies, the raw form bytes are posted together with those headers.
        if (header != null)
        {
            www = new WWW(connectUrl, addingForm.data, header);
        }
        else
        {
            www = new WWW(connectUrl, addingForm);
        }

        float progressTime = 0f;
        // Stops on completion, on an error, or after about five seconds; an unfinished WWW is
        // reported as a time-out by PreProcessResponse.
        while (!www.isDone && www.error == null && progressTime < _timeout)
        {
            progressTime += Time.deltaTime;
            yield return 0;
        }

        if (_responseDelegate != null)
        {
            _responseDelegate(PreProcessResponse(www));
        }
        else
        {
            Debug.LogError("response delegate is null");
        }

        // Runs whether the reply succeeded or not, so the instance never outlives one request.
        Close();
    }

    Response PreProcessResponse(WWW www)
    {
        Response response = _request.GetResponseInstance();

        // The message is "request time out" unless the WWW carries error text, which replaces it.
        if (www == null || www.error != null || !www.isDone)
        {
            response.code = -1;
            response.message = "request time out";
            if (www != null && www.error != null)
            {
                response.message = www.error;
            }

            return response;
        }

        string serializedPacketData = www.text;

        if (_isEncrypt)
        {
            serializedPacketData = Encoder.AES_decrypt(serializedPacketData);
        }

        // A body that is not a JSON object, such as an error page, is left null here.
        JsonObject packet = null;

        try
        {
            packet = JsonObject.readFrom(serializedPacketData);
        }
        catch (System.Exception)
        {
        }

        Debug.Log("[[ProcessResponse]] ( " + response.ToString() + " ) received!");

        // A body that is not a JSON object, or one lacking "code" or "data", returns -1 before any
        // cookie processing.
        if (packet == null || packet["code"] == null || packet["data"] == null)
        {
            response.code = -1;
            response.message = "invalid response data";

            return response;
        }


        // Cookie handling runs for every well-formed packet, whatever its code.
        if (_request.isReceivedCookie)
        {
            response.ProcessWWW(www);
        }

        response.code = packet["code"].asInt();

        if (response.code == 0)
        {
            // data is cast with as, so a data value that is not an object reaches ProcessResponse
            // as null.
            response.ProcessResponse(packet["data"] as JsonObject);
        }
        else
        {
            // On a non-zero code, data is read as a string only for the log.
            Debug.Log("[[ProcessResponse]] protocol error message : " + packet["data"].asString());
        }

        return response;
    }
}
