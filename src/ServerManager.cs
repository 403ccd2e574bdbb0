/*
 * Sends server requests one at a time through WebProtocolManager. Send queues each request with
 * its callback, and it sends right away only when nothing else is pending. When a response comes
 * in, CallQueueResponse drops the finished request and sends the next one. Every request goes to
 * whatever _connectUrl holds when it is sent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WebProtocol;

public class ServerManager : MonoBehaviour 
{
    public static ServerManager GetSharedInstance()
    {
        if (_instance == null) {
            GameObject serverManagerObj = new GameObject();
            serverManagerObj.name = "ServerManager";
            _instance = serverManagerObj.AddComponent<ServerManager>();
            DontDestroyOnLoad(serverManagerObj);
        }

        return _instance;
    }
    
    void Start() 
	{
        InternetChecker.GetSharedInstance();
	}

	// Update is called once per frame
	void Update () 
	{

	}

	/// <summary>
	/// The finished request is at the head of the queue. The loop only reads the new head and
	/// breaks, so that entry stays queued until its own response arrives.
	/// </summary>
	private void CallQueueResponse(Response res)
	{
        _protocolQueue.Dequeue();
        
        if (_protocolQueue.Count > 0)
        {
            foreach (KeyValuePair<Request, WebProtocolManager.ResponseDelegate> pair in _protocolQueue)
            {
                WebProtocolManager webProtocol = WebProtocolManager.Instance();
                webProtocol.SendRequest(_connectUrl, pair.Key, pair.Value);
                break;
            }
        }
    }

    /// <summary>
    /// True while a request is in flight or waiting in the queue.
    /// </summary>
    public bool GetIsProtocol()
    {
        if (_protocolQueue.Count == 0)
            return false;

        return true;
    }

    private void Send(Request request, WebProtocolManager.ResponseDelegate callback)
    {
        // Delegates run in the order they were combined, so the caller's callback runs first and
        // then the queue moves on.
        callback += CallQueueResponse;
        KeyValuePair<Request, WebProtocolManager.ResponseDelegate> pair = new KeyValuePair<Request, WebProtocolManager.ResponseDelegate>(request, callback);
        
        _protocolQueue.Enqueue(pair);

        // A count of one means the queue was empty, so this request is sent now; later ones wait
        // their turn.
        if (_protocolQueue.Count == 1)
        {
            WebProtocolManager webProtocol = WebProtocolManager.Instance();
            webProtocol.SendRequest(_connectUrl, request, callback);
        }
    }

    public void Authorize(string uniqueId, WebProtocolManager.ResponseDelegate callback)
	{
        WebProtocol.ToServer.Authorize authorize = new WebProtocol.ToServer.Authorize();

		Send(authorize, callback);
	}

    public void SetConnectURL(string url)
    {
        _connectUrl = url;
    }

    public string GetConnectURL()
    {
        return _connectUrl;
    }

    static ServerManager _instance = null;

    // 서버 통신을 Queue 형태로 대기
    Queue<KeyValuePair<Request, WebProtocolManager.ResponseDelegate>> _protocolQueue = new Queue<KeyValuePair<Request, WebProtocolManager.ResponseDelegate>>();
    
    string _connectUrl = string.Empty;
}
