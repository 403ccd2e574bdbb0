using System;
using UnityEngine;

/// <summary>
/// One entry of the banner feed. start_at and end_at are Unix times in seconds; an empty banner has
/// both at 0, so it is never open.
/// </summary>
public class ImageBanner
{
    private int _id;
    private int _os;
    private string _image = string.Empty;
    private string _url = string.Empty;
    private double _startAt;
    private double _endAt;
    private Texture _imageTexture;

    public ImageBanner()
    {

    }

    public ImageBanner(int id, int categoryId, int orderNum, int os, string title, string imageURL, string image, string url, int levelBiggerThan, int levelSmallerThan,
        bool firstUser, bool oneTimeAtPeriod, double startAt, double endAt, DateTime createdAt, DateTime updatedAt)
    {
        _id = id;
        _os = os;
        _image = image;
        _url = url;
        _startAt = startAt;
        _endAt = endAt;
    }

    public int GetId()
    {
        return _id;
    }

    public int GetOS()
    {
        return _os;
    }

    /// <summary>
    /// The image's URL, from the feed's "img".
    /// </summary>
    public string GetImage()
    {
        return _image;
    }

    public string GetURL()
    {
        return _url;
    }

    public DateTime GetStartTime()
    {
        return DateTimeOffset.FromUnixTimeMilliseconds((long)(_startAt * 1000)).LocalDateTime;
    }

    public DateTime GetEndTime()
    {
        return DateTimeOffset.FromUnixTimeMilliseconds((long)(_endAt * 1000)).LocalDateTime;
    }

    public void SetImageTexture(Texture texture)
    {
        _imageTexture = texture;
    }

    public Texture GetImageTexture()
    {
        return _imageTexture;
    }
}
