// Stand-in for the VAMP rewarded-video SDK (VAMPUnitySDK). Nothing is shown: a load reports a
// received ad, and a shown ad reports that it played to the end and then closed. Answers go on a
// later frame, by name, to the VAMPDid... methods of the object given to initVAMP, with a
// message of the form "<sdk>,<placement id>".
using UnityEngine;

public static class VAMPUnitySDK
{
    private static GameObject _receiver;
    private static string _placementID;
    private static bool _loaded;

    public static void setTestMode(bool enable)
    {
    }

    public static void setDebugMode(bool enable)
    {
    }

    public static void initVAMP(GameObject obj, string placementID)
    {
        _receiver = obj;
        _placementID = placementID;
        _loaded = false;
    }

    public static void load()
    {
        LaterFrame.Run(() =>
        {
            _loaded = true;
            Send("VAMPDidReceive");
        });
    }

    public static void show()
    {
        if (!_loaded)
        {
            LaterFrame.Run(() => Send("VAMPDidFail"));
            return;
        }

        _loaded = false;
        LaterFrame.Run(() =>
        {
            Send("VAMPDidComplete");
            Send("VAMPDidClose");
        });
    }

    private static void Send(string method)
    {
        if (_receiver != null)
        {
            _receiver.SendMessage(method, "VAMP," + _placementID);
        }
    }
}
