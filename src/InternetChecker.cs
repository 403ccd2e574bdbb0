/*
 * Polls a URL from a coroutine on a persistent GameObject and reports whether the latest request
 * succeeded. GetSharedInstance builds that object once, Start begins the loop, and each pass waits
 * for the response, stores the result, sleeps and starts the next pass.
 */
using UnityEngine;
using System.Collections;

public class InternetChecker : MonoBehaviour {

	bool _isConnected;

	static InternetChecker _instance = null;
	string _checkURL = "http://www.google.com";
	
	public static InternetChecker GetSharedInstance(string checkURL = null)
	{
		if (_instance == null) {
			GameObject manager = new GameObject ();
			manager.name = "InternetChecker";
			manager.AddComponent<InternetChecker> ();
			_instance = manager.GetComponent<InternetChecker>();
            DontDestroyOnLoad(manager);
			
			// The URL argument applies only on the call that creates the instance; later calls
			// ignore it.
			if(checkURL != null)
			{
                _instance._checkURL = checkURL;
            }
		}

		return _instance;
	}

	// Use this for initialization
	void Start () 
    {
        StartCoroutine(CheckConnection());
	}

    IEnumerator CheckConnection()
    {
        bool connect = false;

        WWW www = new WWW(_checkURL);

        yield return www;

        // Any non-null error marks the connection as down.
        if (www.error == null)
        {
            connect = true;
        }

        www.Dispose();

        if (_isConnected != connect)
        {
            _isConnected = connect;
            Debug.Log("[[CheckConnection]] Connection change > " + _isConnected);
        }

        // Checks again after 5 seconds when connected, but after only 3 when not.
        if (connect)
        {
            yield return new WaitForSeconds(5);
        }
        else
        {
            yield return new WaitForSeconds(3);
        }

        // Each pass starts a new coroutine instead of looping, so polling keeps going while the
        // object lives.
        StartCoroutine(CheckConnection());
    }

	public bool GetIsConnected()
	{
		return _isConnected;
	}
}
