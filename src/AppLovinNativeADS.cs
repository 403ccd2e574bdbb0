/*
 * Fetches a native ad as NAST XML from an AppLovin endpoint and fills Unity UI with it.
 * InitNativeAds completes BaseURL with platform fields, adding the advertising ID and device IP
 * only when tracking is on, and wires the install button to OnURLCallEvent. LoadNativeAds
 * downloads BaseURL through NativeAdsGet and parses it with XmlLoad into RootLoader. It then reads
 * the icon, headline, call-to-action, click and impression values and loads the icon through
 * LoadIconImage. Loading and the button share ClickCallUrl: it is cleared whenever a download or
 * the icon fails, and OnURLCallEvent opens it only when set.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Linq;

public class AppLovinNativeADS : MonoBehaviour
{
    [Header("INSTALL : ")]
    public Button OnButton; // Install Button
    [Header("ADS_IMG : ")]
    public Image AdsImg; // Target Image
    [Header("TEXT : ")]
    public Text MainText; // Task Text
    public Text CallText; // Call Text
    [Header("ICON[ FAN[AD_CHOICE] 사용하지않음 ] : ")]
    public Image IconImg; // AppLovin Round Icon

    protected XElement RootLoader;

    /// <summary>
    /// InitNativeAds finishes this query string and appends to it each time it runs.
    /// </summary>
    protected string BaseURL = "https://a.applovin.com/ad?sdk_key=YOUR_APPLOVIN_SDK_KEY&package_name=com.example.nativeapp&format=nast&";
    protected string Cookie = string.Empty;
    protected string ClickCallUrl = string.Empty;
    protected Sprite IconSprite; // the last icon sprite made here; the next one destroys it and its texture

    public GameObject[] _enableObj;
    public GameObject[] _disableObj;

    public delegate void OnTimeUpdate(double Time);
    public event OnTimeUpdate OnUpdateTimeEventHandler;

    public delegate void OnVoidEvent();
    public event OnVoidEvent OnRefreshNativeEvent;

    public void Start()
    {
        InitNativeAds("ApplovinNativeID");
    }

    public void InitNativeAds(string ID, Button OnEvent = null, Image TargetSpr = null, Text TitleText = null, Text CommentText = null, Text CallbackText = null, Image FIconImg = null)
    {
        if (UnityEngine.Application.platform.Equals(UnityEngine.RuntimePlatform.IPhonePlayer))
        {
            BaseURL += "platform=ios";

            BaseURL += "&size=NATIVE";

            BaseURL += "&brand=Apple";

        }
        else
        {
            BaseURL += "platform=android";

            BaseURL += "&size=NATIVE";

            BaseURL += "&brand=Google";


        }

        // The tracking fields and the button listener are added only inside this callback, and
        // only when tracking is on; a LoadNativeAds call made before the callback runs requests
        // the URL without them.
        UnityEngine.Application.RequestAdvertisingIdentifierAsync((string PlatformID, bool Tracking, string Error) => {
            // Tracking On 일 시
            if (Tracking)
            {
                BaseURL += "&idfa=" + PlatformID;
                BaseURL += "&device_ip=" + UnityEngine.Network.player.ipAddress + "&dnt=0&network=mobile";

                // Inspector-assigned fields win; the parameters fill only fields left empty.
                OnButton = OnButton ?? OnEvent;
                AdsImg = AdsImg ?? TargetSpr;
                MainText = MainText ?? TitleText;
                CallText = CallText ?? CallbackText;
                IconImg = IconImg ?? FIconImg;

                OnButton.onClick.AddListener(OnURLCallEvent);
            }
        });
    }

    public void LoadNativeAds(double UpdateTime, UnityEngine.Events.UnityAction ClickEvent = null)
    {
        // Center S Update (실시간 업데이트는 ClickURL 로 업데이트 못함.. 따로 체크해야됨..)
        StartCoroutine(NativeAdsGet((string Callback) =>
        {
            if (!string.IsNullOrEmpty(Callback))
            {
                if (!XmlLoad(Callback))
                {
                    return;
                }

                if (RootLoader == null)
                {
                    return;
                }

                // These objects switch before the icon check below, so they stay switched even
                // when the ad turns out to have no icon.
                for (int i = 0 ; i < _enableObj.Length ; ++i )
                {
                    _enableObj[i].SetActive(true);
                }

                for( int i = 0 ; i < _disableObj.Length ; ++i )
                {
                    _disableObj[i].SetActive(false);
                }

                XElement AssetsElement = RootLoader.Element("Assets");

                IEnumerable<XElement> Elements = GetTargetTagTableDataList(AssetsElement, "Image");
                    
                string IconURL = string.Empty;

                // The first Image asset whose type attribute is "icon" gives the icon URL; an ad
                // without one stops here, leaving the UI text unchanged.
                foreach (XElement Ele in Elements)
                {
                    // 엘리멘트가 타입속성을 가지고 있다면
                    if (Ele.GetString("type").Equals("icon"))
                    {
                        IconURL = Ele.Value.ToString();
                        break;
                    }
                }

                if (string.IsNullOrEmpty(IconURL))
                {
                    return;
                }

                Elements = GetTargetTagTableDataList(AssetsElement, "Text");

                // A later headline or cta entry overwrites an earlier one, so the last of each
                // type is shown.
                foreach (XElement Ele in Elements)
                {
                    // Task Text
                    if (Ele.GetString("type").Equals("headline"))
                    {
                        MainText.text = Ele.Value.ToString();
                    }
                    else if (Ele.GetString("type").Equals("cta"))
                    {
                        CallText.text = Ele.Value.ToString();
                    }
                }

                XElement ActionsElement = RootLoader.Element("Actions");

                Elements = GetTargetTagTableDataList(ActionsElement, "Action");

                // The first click action sets ClickCallUrl; without one, the previous value stays.
                foreach (XElement Ele in Elements)
                {
                    // 엘리멘트가 타입속성을 가지고 있다면
                    if (Ele.GetString("type").Equals("click"))
                    {
                        ClickCallUrl = Ele.Value.ToString();
                        break;
                    }
                }

                // Impression URL
                string ImpURL = string.Empty;
                XElement TrackersElement = RootLoader.Element("Trackers");
                Elements = GetTargetTagTableDataList(TrackersElement, "Tracker");

                foreach (XElement Ele in Elements)
                {
                    // 엘리멘트가 타입속성을 가지고 있다면
                    if (Ele.GetString("type").Equals("impression"))
                    {
                        ImpURL = Ele.Value.ToString();

                        // Clears every listener, including any added elsewhere, and adds
                        // OnURLCallEvent once, but only when an impression tracker exists.
                        OnButton.onClick.RemoveAllListeners();
                        OnButton.onClick.AddListener(OnURLCallEvent);
                        break;
                    }
                }
                    
                // The impression URL is requested only after the icon loads, so a failed icon
                // records no impression; the reply is only logged.
                StartCoroutine(LoadIconImage(IconURL, (bool Loaded) =>
                {
                    if (Loaded)
                    {
                       CallText.gameObject.SetActive(true);
                       // 아이콘 Load 가 문제가없을 시 Fan 오브젝트를 비활성화
                            if (IconImg != null)
                            {
                                IconImg.gameObject.SetActive(false);
                            }

                            // 노출 Impression URL Call
                            if (!string.IsNullOrEmpty(ImpURL))
                            {
                                StartCoroutine(NativeAdsGet((string ImpCallback) =>
                                {
                            if (!string.IsNullOrEmpty(ImpCallback))
                            {
                                Debug.Log(ImpCallback);
                            }

                                }, ImpURL));
                            }
                    }
                    else
                    {
                        // With the click URL cleared, the button only raises OnRefreshNativeEvent.
                        ClickCallUrl = string.Empty;
                        Debug.Log("[AppLovin ICon Load Failed !!");
                    }

                    return;

                }));
            }
            else
            {
                ClickCallUrl = string.Empty;
                return;
            }

        }, null));
    }

    // Center S URL Data Get
    IEnumerator NativeAdsGet(System.Action<string> Callback, string Url = null)
    {
        Hashtable Table = new Hashtable();

        Table["Cookie"] = Cookie;

        // A null Url means the ad request itself; impression calls pass their own URL.
        WWW Getwww = new WWW((Url == null) ? BaseURL : Url);

        yield return Getwww;

        if (Getwww == null)
        {
            yield return null;
        }

        if (Getwww != null)
        {
            // Success..
            if (Getwww.isDone && Getwww.error == null)
            {
                if (Cookie == null && Getwww.responseHeaders.ContainsKey("SET-COOKIE"))
                {
                    Cookie = Getwww.responseHeaders["SET-COOKIE"];
                }

                // Callers get the body text on success and an empty string on any error, which
                // LoadNativeAds treats as no ad.
                if (Callback != null)
                {
                    Callback(Getwww.text);
                }
            }
            else
            {
                Debug.Log("[GET_ERR] = [APP_LOVIN_PARAMS] : [ERROR_CODE] :" + Getwww.error);
                if (Callback != null)
                {
                    Callback(string.Empty);
                }
            }

            Getwww.Dispose();
        }
        else
        {
            if (Callback != null)
            {
                Callback(string.Empty);
            }
        }

    }

    /// <summary>
    /// Opens the stored click URL when there is one and raises OnRefreshNativeEvent either way, so
    /// listeners can request a new ad.
    /// </summary>
    public void OnURLCallEvent()
    {
        if (!string.IsNullOrEmpty(ClickCallUrl))
        {
            Application.OpenURL(ClickCallUrl);
        }

        if (OnRefreshNativeEvent != null)
        {
            OnRefreshNativeEvent();
        }
    }

    // XML Node Data Load
    public bool XmlLoad(string XmlData)
    {
        XDocument XmlDoc = null;
        // Xml Format 이 정상이 아닐 시.
        try
        {
            XmlReaderSettings Settings = new XmlReaderSettings();
            // A DOCTYPE makes the reader throw XmlException, which returns false below; with no
            // resolver, nothing outside the string is loaded.
            Settings.DtdProcessing = DtdProcessing.Prohibit;
            Settings.XmlResolver = null;
            using (XmlReader Reader = XmlReader.Create(new StringReader(XmlData), Settings))
            {
                XmlDoc = XDocument.Load(Reader, LoadOptions.SetLineInfo);
            }
        }
        catch (XmlException)
        {
            return false;
        }

        if (XmlDoc == null)
        {
            return false;
        }

        // The document root must be NAST with an Ad child; on any failure RootLoader keeps its
        // earlier value and the caller stops.
        XElement LoadData = XmlDoc.Element("NAST");

        if (LoadData == null)
        {
            return false;
        }

        if (LoadData.Element("Ad") == null)
        {
            return false;
        }

        RootLoader = LoadData.Element("Ad");

        return true;
    }

    //TableRow Get
    public IEnumerable<XElement> GetTargetTagTableDataList(XElement ParentTag, string TableTag)
    {
        // An empty sequence when the parent tag is missing.
        if (ParentTag == null)
        {
            return new XElement[0];
        }

        // Only direct children with that tag, in document order.
        return ParentTag.Elements(TableTag);
    }

    public IEnumerator LoadIconImage(string Url , System.Action<bool> Callback)
    {
        // The 4x4 size is only a starting size; LoadImage resizes the texture to the downloaded
        // image, and fails on a failed download or bytes that are no image.
        Texture2D Texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);

        WWW www = new WWW(Url);

        yield return www;

        if (www.error == null && Texture.LoadImage(www.bytes))
        {
            // Only one downloaded icon is kept: the previous sprite and its texture are destroyed
            // before the new one replaces them.
            if (IconSprite != null)
            {
                Destroy(IconSprite.texture);
                Destroy(IconSprite);
            }

            // The sprite covers the whole texture with a centred pivot; LoadImage has already
            // resized the texture, so a 64x64 image gives a 64x64 rect.
            AdsImg.sprite = IconSprite = Sprite.Create(Texture,new Rect(0,0,Texture.width,Texture.height),new Vector2(0.5f,0.5f));
            
            if( Callback != null )
            {
                Callback(true);
                Callback = null;
            }
        }
        else
        {
            // The unused texture is destroyed here, since no sprite will own it.
            Destroy(Texture);

            if (Callback != null)
            {
                Callback(false);
            }
        }

        www.Dispose();
    }

}

/// <summary>
/// GetString returns empty rather than null, so the type checks above can call Equals on elements
/// that lack the attribute.
/// </summary>
static class XElementExtension
{
    // The attribute's value, empty when the element lacks it.
    public static string GetString(this XElement element, string attributeName)
    {
        XAttribute attribute = element.Attribute(attributeName);
        return attribute != null ? attribute.Value : string.Empty;
    }
}
