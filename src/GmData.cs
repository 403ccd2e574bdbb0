/*
 * Holds values fetched from remote JSON files, on one persistent GameObject reached through Get.
 * ReceiveAdRatio starts a coroutine that downloads an encrypted file and decrypts it. It then
 * selects the entry for the current platform and language, stores one integer per NativeAdNetwork
 * member for GetNativeAdSeed, and passes an ad count to UserData. ReceiveReviewPopup fetches a
 * plain JSON file and keeps two version strings. On a network error, either fetch logs the error
 * and changes nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GmData : MonoBehaviour
{
    #region Singleton
    private static GmData instance = null;

	public static GmData Get
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject();
				go.name = "GmData";
				instance = go.AddComponent<GmData>();

				DontDestroyOnLoad(go);
			}
			return instance;
		}
	}
    #endregion
    #region AD Func

    // サーバーから広告比率を取ってくる
    public enum NativeAdNetwork
    {
        IMobile,
        Nend,
        AudienceNetwork,
        Applovin,
    }

    /// <summary>
    /// Indexed by NativeAdNetwork, so its length must match the enum's member count; every entry
    /// stays 0 until a fetch succeeds.
    /// </summary>
    int[] _nativeAdNetworkSeed = new int[4];

    string _iosReviewVersionStr = string.Empty;

    string _aosReviewVersionStr = string.Empty;
    
    public void ReceiveAdRatio()
    {
        StartCoroutine(ReceiveAdRatioCoroutine());
    }

    
    IEnumerator ReceiveAdRatioCoroutine()
    {
        // The random query value makes each request URL differ, so a cached copy of the file is
        // not reused.
        string url = "https://static.example/json/IGMNB.json?a=" + UnityEngine.Random.Range(0, 1000000);

        WWW www = new WWW(url);
        // Yielding the WWW object resumes the coroutine once the download has finished or failed.
        yield return (www);
        if (www.error != null)
        {
            NLOG.Nlog("GmData", "ReceiveAdRatioCoroutine", "Get Ad Ratio error : " + www.error);
            yield break;
        }

        string jsonStr = Encoder.AES_decrypt(www.text, "YOUR_AES_KEY", "YOUR_AES_IV");
        MinimalJson.JsonObject jsonObject = MinimalJson.JsonObject.readFrom(jsonStr);

		NLOG.Nlog ("GmData", "ReceiveAdRatioCoroutine", jsonStr);

        string nativeFieldName = string.Empty;

        // Devices set to Japanese read one field; every other language reads the global field.
        if (Application.systemLanguage == SystemLanguage.Japanese)
        {
            nativeFieldName = "native";
        }
        else
        {
            nativeFieldName = "native_global";
        }

        // Every platform other than iPhone, including the editor, reads the android entry.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            MinimalJson.JsonObject iosObject = jsonObject.get("ios").asObject().get(nativeFieldName).asObject();
            _nativeAdNetworkSeed[(int)NativeAdNetwork.IMobile] = iosObject.get("i-mobile").asInt();
            _nativeAdNetworkSeed[(int)NativeAdNetwork.Nend] = iosObject.get("nend").asInt();
            _nativeAdNetworkSeed[(int)NativeAdNetwork.AudienceNetwork] = iosObject.get("FAN").asInt();
            _nativeAdNetworkSeed[(int)NativeAdNetwork.Applovin] = iosObject.get("applovin").asInt();
        }
        else
        {
            MinimalJson.JsonObject androidObject = jsonObject.get("android").asObject().get(nativeFieldName).asObject();
            _nativeAdNetworkSeed[(int)NativeAdNetwork.IMobile] = androidObject.get("i-mobile").asInt();
            _nativeAdNetworkSeed[(int)NativeAdNetwork.Nend] = androidObject.get("nend").asInt();
            _nativeAdNetworkSeed[(int)NativeAdNetwork.AudienceNetwork] = androidObject.get("FAN").asInt();
            _nativeAdNetworkSeed[(int)NativeAdNetwork.Applovin] = androidObject.get("applovin").asInt();
        }

        UserData.Get.SetAdViewCount(jsonObject.get("ad").asInt());
    }

    public int GetNativeAdSeed(NativeAdNetwork adNetwork)
    {
        return _nativeAdNetworkSeed[(int)adNetwork];
    }

    #endregion

    public void ReceiveReviewPopup()
    {
        StartCoroutine(ReceiveReviewPopupCoroutine());
    }

    IEnumerator ReceiveReviewPopupCoroutine()
    {
        string url = "https://cs-static.example/jsons/review/6/review.json?a=" + UnityEngine.Random.Range(0, 1000000);

        WWW www = new WWW(url);
        yield return (www);
        if (www.error != null)
        {
            NLOG.Nlog("GmData", "ReceiveReviewPopupCoroutine", www.error);
            yield break;
        }

        // Unlike the ad file, this response is parsed without decryption.
        string jsonStr = www.text;
        MinimalJson.JsonObject jsonObject = MinimalJson.JsonObject.readFrom(jsonStr);

        _iosReviewVersionStr = jsonObject.get("iOS").asString();
        _aosReviewVersionStr = jsonObject.get("Android").asString();
        Debug.Log(_iosReviewVersionStr + " " + _aosReviewVersionStr);
        NLOG.Nlog("GmData", "ReceiveReviewPopupCoroutine", _iosReviewVersionStr + " " + _aosReviewVersionStr);
    }

}
