/*
 * Downloads a JSON list of image banners when the component starts, turns each entry into an
 * ImageBanner and loads its picture, either from the network or from a copy cached on disk.
 * GetInformation drives the flow: it parses the list, starts one image coroutine per banner and
 * picks the banner shown on iPhone. GetImage and LoadImage each set a banner's texture, increment
 * the shared _completeImage counter and call CheckLoadImage. GetURL, GetBanner and IsOpenDate read
 * the chosen banner, while IsAnnouncementOpen and SetAnnouncementOnce keep a once-per-day flag in
 * DefineManager.
 */
using UnityEngine;
using System.Collections.Generic;
using MinimalJson;
using System;
using System.Collections;
using System.IO;

public class ImageBannerManager : MonoBehaviour
{
    private static ImageBannerManager _instance = null;

    /// <summary>
    /// Incremented by each finished image coroutine; it reaches _list.Count once every banner image
    /// is loaded.
    /// </summary>
    private int _completeImage = 0;

    /// <summary>
    /// Starts as an empty banner, so the getters have an object before the download finishes or
    /// when no iPhone banner exists.
    /// </summary>
    private ImageBanner _imageBanner = new ImageBanner();
    private VoidCallback _callback;
    List<ImageBanner> _list;

    public static ImageBannerManager GetSharedInstance()
    {
        if (_instance == null)
        {
            var gameObject = new GameObject();
            gameObject.name = "ImageBannerManager";
            _instance = gameObject.AddComponent<ImageBannerManager>();
            MonoBehaviour.DontDestroyOnLoad(gameObject);
        }

        return _instance;
    }

    /// <summary>
    /// The download starts on the component's first frame, shortly after GetSharedInstance adds it.
    /// </summary>
    void Start()
    {
        StartCoroutine(GetInformation());
    }

    IEnumerator GetInformation()
    {
        string defaultURL = "https://cs-static.banner-host.example/banner/jsons/production/product_6/lang_1/1.json";

        WWW www = new WWW(defaultURL);
        // Suspends until the request finishes. _list is created after this even on error, so when
        // the request fails it is an empty list rather than null.
        yield return www;
        _list = new List<ImageBanner>();

        if (www.error != null)
        {
            www.Dispose();
            yield break;
        }

        var banners = JsonArray.readFrom(www.text.Trim());
        www.Dispose();

        // Every key is optional: a missing one keeps the default set above, such as 0, false or
        // the current time. Convert.ToDateTime parses with the current culture and throws on a
        // string it cannot read, which ends the coroutine.
        foreach (JsonObject item in banners)
        {
            int id = 0;
            int categoryId = 0;
            int orderNum = 0;
            int os = 0;
            string title = string.Empty;
            string imageURL = string.Empty;
            string image = string.Empty;
            string url = string.Empty;
            int levelBiggerThan = 0;
            int levelSmallerThan = 0;
            bool firstUser = false;
            bool oneTimeAtPeriod = false;
            double startAt = 0;
            double endAt = 0;
            DateTime createdAt = DateTime.Now;
            DateTime updatedAt = DateTime.Now;

            if (item["id"] != null)
                id = item["id"].asInt();

            if (item["category_id"] != null)
                categoryId = item["category_id"].asInt();

            if (item["order_num"] != null)
                orderNum = item["order_num"].asInt();

            if (item["os"] != null)
                os = item["os"].asInt();

            if (item["title"] != null)
                title = item["title"].asString();

            if (item["img"] != null)
                image = item["img"].asString();

            if (item["url"] != null)
                url = item["url"].asString();

            if (item["level_bigger_than"] != null)
                levelBiggerThan = item["level_bigger_than"].asInt();

            if (item["level_smaller_than"] != null)
                levelSmallerThan = item["level_smaller_than"].asInt();

            if (item["first_user"] != null)
                firstUser = item["first_user"].asBool();

            if (item["one_time_at_period"] != null)
                oneTimeAtPeriod = item["one_time_at_period"].asBool();

            if (item["start_at"] != null)
                startAt = item["start_at"].asDouble();

            if (item["end_at"] != null)
                endAt = item["end_at"].asDouble();

            if (item["created_at"] != null)
                createdAt = Convert.ToDateTime(item["created_at"].asString());

            if (item["updated_at"] != null)
                updatedAt = Convert.ToDateTime(item["updated_at"].asString());

            ImageBanner imageBanner = new ImageBanner(id, categoryId, orderNum, os, title, imageURL, image, url, levelBiggerThan, levelSmallerThan,
                                                        firstUser, oneTimeAtPeriod, startAt, endAt, createdAt, updatedAt);

            _list.Add(imageBanner);
        }

        // A PlayerPrefs key equal to the banner id marks a cached image, because GetImage writes
        // that key only after the file is saved. A banner with id 7 and key "7" is read from disk;
        // without the key it is downloaded.
        for (int i = 0; i < _list.Count; i++)
        {
            if (!PlayerPrefs.HasKey(_list[i].GetId().ToString()))
            {
                StartCoroutine(GetImage(_list[i], new VoidCallback(CheckLoadImage)));
            }
            else
            {
                StartCoroutine(LoadImage(_list[i], new VoidCallback(CheckLoadImage)));
            }
        }

        // Android entries are skipped and each iPhone entry overwrites the previous one, so the
        // last iPhone banner in list order is chosen; other OS values are ignored.
        for (int i = 0; i < _list.Count; i++)
        {
            if (_list[i].GetOS() == (int)OS.ANDROID)
            {
                continue;
            }
            else if (_list[i].GetOS() == (int)OS.IPHONE)
            {
                _imageBanner = _list[i];
            }
        }
    }

    /// <summary>
    /// Called after every image coroutine; the counts are equal only after the last one has
    /// incremented _completeImage.
    /// </summary>
    void CheckLoadImage()
    {
        if (_list.Count == _completeImage)
        {
        }
    }

    /// <summary>
    /// Downloads the image and, on success, saves the raw bytes to a file named by the banner id in
    /// the publisher folder, then records the id in PlayerPrefs. The texture and the counter are
    /// updated even when the request failed, so the completion count still advances.
    /// </summary>
    IEnumerator GetImage(ImageBanner imageBanner, VoidCallback callback)
    {
        NLOG.Nlog("ImageBannerManager", "GetImage", imageBanner.GetId().ToString());

        String publisherDir = Application.persistentDataPath + "/" + Constants.PUBLISER_NAME;

        if (!Directory.Exists(publisherDir))
        {
            Directory.CreateDirectory(publisherDir);
        }

        WWW www = new WWW(imageBanner.GetImage());

        yield return www;

        if (www.error == null)
        {
            File.WriteAllBytes(publisherDir + "/" + imageBanner.GetId(), www.bytes);
            PlayerPrefs.SetInt(imageBanner.GetId().ToString(), 1);
            PlayerPrefs.Save();
        }

        imageBanner.SetImageTexture(www.texture);

        www.Dispose();
        www = null;

        _completeImage++;

        callback();
    }

    IEnumerator LoadImage(ImageBanner imageBanner, VoidCallback callback)
    {
        NLOG.Nlog("ImageBannerManager", "LoadImage", imageBanner.GetId().ToString());

        String publisherDir = Application.persistentDataPath + "/" + Constants.PUBLISER_NAME;

        WWW www = new WWW("file://" + publisherDir + "/" + imageBanner.GetId());

        yield return www;

        imageBanner.SetImageTexture(www.texture);

        www.Dispose();
        www = null;

        _completeImage++;

        callback();
    }

    public string GetURL()
    {
        return _imageBanner.GetURL();
    }

    public Texture GetBanner()
    {
        return _imageBanner.GetImageTexture();
    }

    public bool IsOpenDate()
    {
        // Both bounds are inclusive: the banner is open from its start time through its end time.
        if ((DateTime.Now >= _imageBanner.GetStartTime()) && (DateTime.Now <= _imageBanner.GetEndTime()))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Without the once flag the announcement always shows. With it, the stored date is parsed and
    /// the announcement stays hidden through that day; on a later day both flags are cleared and it
    /// shows again. If the flag is set on day D, this returns false for the rest of D and true from
    /// D+1.
    /// </summary>
    public bool IsAnnouncementOpen()
    {
        if (!DefineManager.Instance().IsDefine(DefineType.ANNOUNCEMENT_ONCE))
        {
            return true;
        }
        else
        {
            DateTime nextDateTime = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.ANNOUNCEMENT_DATE).ToString());

            if (DateTime.Today > nextDateTime)
            {
                DefineManager.Instance().RemoveDefine(DefineType.ANNOUNCEMENT_DATE);
                DefineManager.Instance().RemoveDefine(DefineType.ANNOUNCEMENT_ONCE);

                return true;
            }

            return false;
        }
    }

    public void SetAnnouncementOnce()
    {
        DefineManager.Instance().SetDefine(DefineType.ANNOUNCEMENT_ONCE, 1);
        // The date is written with DateTime.Today.ToString and read back with DateTime.Parse, both
        // in the current culture.
        DefineManager.Instance().SetDefine(DefineType.ANNOUNCEMENT_DATE, DateTime.Today.ToString());
    }
}
