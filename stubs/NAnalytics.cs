// Stand-in for the NAnalytics analytics SDK: each event is written to the log.
using MinimalJson;
using UnityEngine;

public class NAnalytics
{
    private static NAnalytics _sharedInstance;

    private string _appKey;

    public static NAnalytics GetSharedInstance()
    {
        if (_sharedInstance == null)
        {
            _sharedInstance = new NAnalytics();
        }
        return _sharedInstance;
    }

    public void SetAppKey(string appKey)
    {
        _appKey = appKey;
    }

    public void Set(string eventName, JsonObject data)
    {
        Debug.Log("NAnalytics(" + _appKey + "): " + eventName + " " + data);
    }
}
