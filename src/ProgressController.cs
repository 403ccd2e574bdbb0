using UnityEngine;

/// <summary>
/// Busy overlay shown while a purchase or an ad is under way. GetSharedInstance makes it from
/// Constants.LOADING_PATH the first time; GetInstance stays null until then, and again once a
/// scene change has destroyed it.
/// </summary>
public class ProgressController : MonoBehaviour
{
    private static ProgressController _instance = null;

    public static ProgressController GetSharedInstance()
    {
        if (_instance == null)
        {
            GameObject obj = Instantiate(Resources.Load(Constants.LOADING_PATH)) as GameObject;
            obj.name = "ProgressController";
            _instance = obj.AddComponent<ProgressController>();
        }
        return _instance;
    }

    public static ProgressController GetInstance()
    {
        return _instance;
    }

    public void On()
    {
        gameObject.SetActive(true);
    }

    public void Off()
    {
        gameObject.SetActive(false);
    }
}
