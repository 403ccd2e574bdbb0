/*
 * Shows a two-button rating prompt built from the default popup prefab. Instance stores the
 * success callback in a static field, loads the prefab under the parent and calls Init, which
 * hides the single OK and close buttons, sets the texts and wires the two choices. Yes opens a
 * review popup with that callback and destroys this prompt at once. No plays the disappear
 * animation and destroys the prompt a quarter second later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ReviewController : MonoBehaviour
{
    private static ReviewController _instance = null;
    /// <summary>
    /// This field is static, so a later Instance call replaces the callback that an open prompt
    /// passes on when Yes is pressed.
    /// </summary>
    private static VoidCallback _successCallback = null;

    public static ReviewController GetInstance()
    {
        return _instance;
    }
    public static ReviewController Instance(Transform parent, VoidCallback successCallback)
    {
        _successCallback = successCallback;

        GameObject obj =
            Instantiate(Resources.Load(Constants.POPUP_DEFAULT_PATH)) as GameObject;
        obj.transform.SetParent(parent);
        obj.transform.localScale = Vector3.one;
        obj.transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        obj.transform.GetComponent<RectTransform>().anchoredPosition3D = Vector2.zero;
        _instance = obj.AddComponent<ReviewController>();
        _instance.Init(parent);

        return _instance;
    }

    private void Init(Transform parent)
    {
        // These Popup_Ok and Popup_No labels are overwritten by the Rate1 texts set below for the
        // two buttons that are shown.
        SystemData.Get.SetLanguageByKey(_instance.transform.Find("Popup/Button_OnlyOk/Text").GetComponent<Text>(), "Popup_Ok");
        SystemData.Get.SetLanguageByKey(_instance.transform.Find("Popup/Button_Positive/Text").GetComponent<Text>(), "Popup_Ok");
        SystemData.Get.SetLanguageByKey(_instance.transform.Find("Popup/Button_Negative/Text").GetComponent<Text>(), "Popup_No");

        _instance.transform.Find("Popup/Button_OnlyOk").gameObject.SetActive(false);
        _instance.transform.Find("Popup/Button_Close").gameObject.SetActive(false);
        _instance.transform.Find("Popup/Button_Positive").gameObject.SetActive(true);
        _instance.transform.Find("Popup/Button_Negative").gameObject.SetActive(true);

        SystemData.Get.SetLanguageByKey(_instance.transform.Find("Popup/Text_Title").GetComponent<Text>(), "Popup_Rate1_Title");
        SystemData.Get.SetLanguageByKey(_instance.transform.Find("Popup/Text_Message").GetComponent<Text>(), "Popup_Rate1_Text");
        SystemData.Get.SetLanguageByKey(_instance.transform.Find("Popup/Button_Positive/Text").GetComponent<Text>(), "Popup_Rate1_Yes");
        SystemData.Get.SetLanguageByKey(_instance.transform.Find("Popup/Button_Negative/Text").GetComponent<Text>(), "Popup_Rate1_No");

        _instance.transform.Find("Popup/Button_Positive").GetComponent<Button>().onClick.AddListener(delegate
        {
            _instance.transform.Find("Popup/Button_Positive").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            // The review popup is created before this prompt is destroyed, and parent is captured
            // from Init, so the new popup appears under the same transform.
            PopupController.Instance(parent, PopupType.REVIEW_POPUP, _successCallback, null);

            ProcessOk();
        });

        _instance.transform.Find("Popup/Button_Negative").GetComponent<Button>().onClick.AddListener(delegate
        {
            _instance.transform.Find("Popup/Button_Negative").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            ProcessClose();
        });
    }

    private void ProcessOk()
    {
        // Unlike Close, this plays no disappear animation, so the prompt vanishes in the same
        // frame the review popup opens.
        _instance = null;

        Destroy(this.gameObject);
    }

    private void ProcessClose()
    {
       Close();
    }

    public void Close()
    {
        // The animation plays only if the component exists, but destruction is scheduled either
        // way.
        if (_instance != null && _instance.GetComponent<Animation>() != null)
        {
            _instance.GetComponent<Animation>().Play("Popup_Disappear");
        }
        StartCoroutine(DelayDestroy());
    }

    private IEnumerator DelayDestroy()
    {
        // The wait uses real time, so a paused time scale does not keep the popup on screen.
        yield return new WaitForSecondsRealtime(0.25f);

        _instance = null;

        Destroy(this.gameObject);
    }
}
