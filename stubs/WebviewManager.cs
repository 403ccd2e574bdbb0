// Stand-in for the web-view plugin's WebviewManager: nothing is shown, but whether the help page
// is open is kept, since the menu's back key reads it through GetInstance().
using UnityEngine;

public class WebviewManager
{
    private static WebviewManager _get;
    private static WebviewManager _open;

    public static WebviewManager Get
    {
        get
        {
            if (_get == null)
            {
                _get = new WebviewManager();
            }
            return _get;
        }
    }

    // Null while no page is open.
    public static WebviewManager GetInstance()
    {
        return _open;
    }

    public void Init()
    {
        _open = this;
        Debug.Log("WebviewManager: help page opened");
    }

    public void ProcessClose()
    {
        _open = null;
        Debug.Log("WebviewManager: closed");
    }
}
