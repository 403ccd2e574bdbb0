// Stand-in for the push-notification plugin's PushController: registers nothing.
using UnityEngine;

public class PushController
{
    private static PushController _get;

    public static PushController Get
    {
        get
        {
            if (_get == null)
            {
                _get = new PushController();
            }
            return _get;
        }
    }

    public void Init()
    {
        Debug.Log("PushController: Init");
    }
}
