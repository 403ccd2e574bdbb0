/*
 * Starts the app's shared managers and analytics at launch, caps the frame rate at 60, and moves
 * on to the animation scene once the logo time has passed.
 */
using System.Collections;
using UnityEngine;

public class LogoSceneController : MonoBehaviour
{
    private void Awake()
    {
        Application.targetFrameRate = 60;

        UnityInAppPurchaseManager.GetSharedInstance().InitInAppPurchase();

        UserData.Get.GetInstance();
        SystemData.Get.GetInstance();

        AudioPlayManager.GetSharedInstance();

        ImageBannerManager.GetSharedInstance();

        NAnalytics.GetSharedInstance().SetAppKey("YOUR_ANALYTICS_APP_KEY");


    }
    private void Start()
    {
        StartCoroutine(EndLogoScene());
    }


    private IEnumerator EndLogoScene()
    {
        // The wait length comes from Constants.LOGO_DURATION.
        yield return new WaitForSeconds(Constants.LOGO_DURATION);
        SceneManager.Get.LoadScene(SceneType.SCENE_ANIMATION);
    }


}
