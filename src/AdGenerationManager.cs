/*
 * Wraps the VAMPUnitySDK video-ad calls in one persistent object. Awake picks a placement ID from
 * the system language and platform, and InitAdGeneration hands that ID and this game object to the
 * SDK. ShowDelayedVideoAd stores three caller callbacks and starts a load. The VAMP* handlers show
 * the ad once it has loaded, run the matching callback and clear it. The failure and completion
 * handlers also report a placement string, parsed from the message, to MemoryKPIManager.
 * InitAdGeneration must run before ShowDelayedVideoAd so the SDK has the placement.
 */
using UnityEngine;

public class AdGenerationManager : MonoBehaviour
{
    public delegate void VoidCallback();
    public delegate void StringCallback( string str );

    private string _placementID = string.Empty;

    private float _reloadTime = 1.0f;

    private VoidCallback _adFinishCallback;
    private VoidCallback _adFailedCallback;
    private VoidCallback _adClosedCallback;

    /// <summary>
    /// Shared instance: set by Awake of the last component to wake, or created on demand by Get.
    /// </summary>
    private static AdGenerationManager instance = null;

    public static AdGenerationManager Get
    {
        get
        {
            // Creates a named, persistent host object when none exists; AddComponent runs Awake at
            // once, so the placement ID is already chosen when Get returns.
            if (instance == null)
            {
                GameObject obj = new GameObject();
                obj.name = "AdGenerationManager";
                instance = obj.AddComponent<AdGenerationManager>();

                DontDestroyOnLoad(obj);
            }

            return instance;
        }
    }

    private void Awake()
    {
        instance = GetComponent<AdGenerationManager>();
        DontDestroyOnLoad(this.gameObject);
        
        // Korean, Traditional Chinese, Russian, Spanish and Japanese each get their own pair of
        // IDs, and every other language takes the default pair; any platform other than iPhone
        // takes the Android ID.
        switch( Application.systemLanguage )
		{
        case SystemLanguage.Korean:   
            if( Application.platform == RuntimePlatform.IPhonePlayer )
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_KOREAN_IOS";
            }
            else
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_KOREAN_ANDROID";
            }
            break;
        case SystemLanguage.ChineseTraditional:
            if( Application.platform == RuntimePlatform.IPhonePlayer )
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_CHINESE_IOS";
            }
            else
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_CHINESE_ANDROID";
            }
            break;
        case SystemLanguage.Russian:
            if( Application.platform == RuntimePlatform.IPhonePlayer )
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_RUSSIAN_IOS";
            }
            else
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_RUSSIAN_ANDROID";
            }
            break;
        case SystemLanguage.Spanish:
            if( Application.platform == RuntimePlatform.IPhonePlayer )
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_SPANISH_IOS";
            }
            else
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_SPANISH_ANDROID";
            }
            break;
        case SystemLanguage.Japanese:
            if( Application.platform == RuntimePlatform.IPhonePlayer )
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_JAPANESE_IOS";
            }
            else
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_JAPANESE_ANDROID";
            }
            break;
		default:
            if( Application.platform == RuntimePlatform.IPhonePlayer )
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_DEFAULT_IOS";
            }
            else
            {
                _placementID = "YOUR_VAMP_PLACEMENT_ID_DEFAULT_ANDROID";
            }
			break;
		}
    }

    public void InitAdGeneration()
    {
        VAMPUnitySDK.setTestMode(false);
        VAMPUnitySDK.setDebugMode(false);
        VAMPUnitySDK.initVAMP(this.gameObject, _placementID);
    }

    public void ShowDelayedVideoAd( VoidCallback finishCallback, VoidCallback closeCallback, VoidCallback failedCallback )
    {
        // Overwrites callbacks still pending from an earlier request; each is cleared after it
        // runs, so it fires at most once per call.
        _adFinishCallback = finishCallback;
        _adClosedCallback = closeCallback;
        _adFailedCallback = failedCallback;
        VAMPUnitySDK.load();
    }

    private void VAMPDidReceive( string msg )
    {
        // Shows the ad as soon as loading succeeds, so one ShowDelayedVideoAd call both loads and
        // shows.
        VAMPUnitySDK.show();
    }

    private void VAMPDidFail( string msg )
    {
        if( _adFailedCallback != null )
        {
            _adFailedCallback();
            _adFailedCallback = null;
        }

        // Takes the text after the first comma, or the whole message when there is no comma
        // (IndexOf gives -1, so Substring(0)); on iPhone the text after the last space replaces
        // it. Example: "err,slot" gives "slot".
        string placementStr = msg.Substring(msg.IndexOf(",")+1);

        if( Application.platform == RuntimePlatform.IPhonePlayer )
        {
            placementStr = msg.Substring( msg.LastIndexOf(" ") + 1 );
        }

        MemoryKPIManager.GetSharedInstance().Movie(placementStr, MemoryKPIManager.MOVIE_STATE.WATCHING_FAIL );
    }

    private void VAMPDidComplete( string msg )
    {
        NLOG.Nlog( "AdGenerationManager", "VAMPDidComplete", msg );

        if( _adFinishCallback != null )
        {
            _adFinishCallback();
            _adFinishCallback = null;
        }

        string placementStr = msg.Substring(msg.IndexOf(",")+1);
        if( Application.platform == RuntimePlatform.IPhonePlayer )
        {
            // On iPhone the message loses its last character and then its first 16; a message
            // shorter than 17 characters makes Substring throw before the KPI call.
            placementStr = msg.Substring(0, msg.Length - 1);
            placementStr = placementStr.Substring(16);
        }

        MemoryKPIManager.GetSharedInstance().Movie(placementStr, MemoryKPIManager.MOVIE_STATE.WATCHING_FINISH );
    }

    private void VAMPDidClose( string msg )
    {
        NLOG.Nlog( "AdGenerationManager", "VAMPDidClose", msg );

        // Close is handled separately from completion, so one ad can run both the finish callback
        // and the close callback.
        if( _adClosedCallback != null )
        {
            _adClosedCallback();
            _adClosedCallback = null;
        }
    }
}
