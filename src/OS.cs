/// <summary>
/// The banner feed's "os" value. It follows the backend's numbering, where 0 is iPhone (see the
/// "os" field of the Memory requests).
/// </summary>
public enum OS
{
    IPHONE,
    ANDROID,
}
