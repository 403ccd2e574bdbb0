/*
 * Runs a gift popup in which the player watches a video ad to open the next of a fixed row of gift
 * boxes. InstancePresent loads the prefab under a parent and calls InitUI, which wires the boxes
 * and close button, fills the texts and sets box states from the stored present count. A box click
 * disables that box and starts the ad, and the ad manager later calls FinishAd, CloseAd or FailAd.
 * FinishAd must run before CloseAd for the reward popup to show. Update refreshes the countdown to
 * midnight each second until ProcessClose destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class PresentPanelController : MonoBehaviour
{
    private static PresentPanelController _instance = null;

    private List<GameObject> _presentList;
    private Text _leftTimerText;

    /// <summary>
    /// Default reward, kept until FinishAd replaces it with the stored present item; CloseAd reads
    /// it for the success popup.
    /// </summary>
    private PresentItemType _presentType = new PresentItemType(ITEM_TYPE.HEART, 1);

    public static PresentPanelController GetInstance()
    {
        return _instance;
    }
    public static PresentPanelController InstancePresent(Transform parent)
    {
        GameObject obj =
            Instantiate(Resources.Load(Constants.POPUP_ADS_PRESENT_PATH)) as GameObject;
        obj.transform.SetParent(parent);
        obj.transform.localScale = Vector3.one;
        obj.transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        obj.transform.GetComponent<RectTransform>().localPosition = Vector2.zero;
        // The component is added at runtime rather than taken from the prefab. InitUI must follow
        // before any other member is used, since it builds the box list and the timer text.
        _instance = obj.AddComponent<PresentPanelController>();
        _instance.InitUI();

        return _instance;
    }

    public void InitUI()
    {
        _instance = GetComponent<PresentPanelController>();
        GetComponent<Animation>().Play("Popup_Appear");

        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.POPUP);

        _presentList = new List<GameObject>();

        // Box i is found by its numbered child path, so the prefab needs children numbered 0 to
        // MAX_PRESENT_COUNT - 1; if one is missing, Find returns null and reading gameObject
        // throws.
        for (int i = 0; i < Constants.MAX_PRESENT_COUNT; ++i)
        {
            string path = "Popup/Item_GiftBox_" + i.ToString();
            GameObject obj = transform.Find(path).gameObject;
            obj.GetComponent<Button>().onClick.AddListener(delegate
            {
                // Disabling the clicked button blocks repeat clicks while the ad runs; each of the
                // three ad callbacks enables every box again.
                obj.GetComponent<Button>().enabled = false;
                ProcessPlayAD();
            });
            _presentList.Add(obj);
        }

        _leftTimerText = transform.Find("Popup/Time/Text_ItemInfo").GetComponent<Text>();

        transform.Find("Popup/Button_Close").GetComponent<Button>().onClick.AddListener(delegate
        {
            transform.Find("Popup/Button_Close").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            ProcessClose();
        });

        InitLanguage();

        // RefreshTimer runs after InitLanguage and rewrites the timer text set there, using the
        // exact span to midnight.
        UpdatePresentCount();
        RefreshTimer();
    }

    public void InitLanguage()
    {
        SystemData.Get.SetLanguageByKey(transform.Find("Popup/Text_Title").GetComponent<Text>(), "Gift_Title");
		SystemData.Get.SetLanguageByKey (transform.Find("Popup/Text_Message").GetComponent<Text>(), "Gift_Text");

        for (int i = 0; i < _presentList.Count; ++i)
		{
			// Each box's three state children get the same label, with * replaced by the one-based
			// box number, so box 0 shows 1.
			SystemData.Get.SetLanguageByString(_presentList[i].transform.Find ("Alreay/Text_Count").GetComponent<Text>(),
			                                   SystemData.Get.GetLanguageString("Gift_Count").Replace("*", (i + 1).ToString()));
			SystemData.Get.SetLanguageByString(_presentList[i].transform.Find ("Set/Text_Count").GetComponent<Text>(),
			                                   SystemData.Get.GetLanguageString("Gift_Count").Replace("*", (i + 1).ToString()));
			SystemData.Get.SetLanguageByString(_presentList[i].transform.Find ("NotYet/Text_Count").GetComponent<Text>(),
			                                   SystemData.Get.GetLanguageString("Gift_Count").Replace("*", (i + 1).ToString()));
        }

        int currHour, currMinute, leftHour, leftMinute;
        currHour = DateTime.Now.Hour;
        currMinute = DateTime.Now.Minute;

        // Rough time to midnight from the hour and minute only: at 21:15 this gives 2 hours and 45
        // minutes.
        leftHour = (23 - currHour);
        leftMinute = (60 - currMinute);

        SystemData.Get.SetLanguageByString(_leftTimerText,
                                           SystemData.Get.GetLanguageString("Gift_Nexttime").Replace("*", leftHour.ToString()).Replace("@", leftMinute.ToString()));
    }

    private void ProcessPlayAD()
    {
        AudioPlayManager.GetSharedInstance().BGMMute(true);
        ProgressController.GetSharedInstance().On();
        _presentType = new PresentItemType(ITEM_TYPE.HEART, 1);
		AdGenerationManager.Get.ShowDelayedVideoAd (FinishAd,
												    CloseAd,
												    FailAd);

		// The analytics event is sent right after the ad is requested, whatever its outcome.
		MinimalJson.JsonObject data = new MinimalJson.JsonObject ();
		data.set ("location", "present");
		NAnalytics.GetSharedInstance ().Set ("show_ad", data);
    }

    private bool _isFinish = false;
    public void FinishAd()
    {
        // Flag for CloseAd, which shows the success popup once and then clears it; FailAd leaves
        // the flag untouched.
        _isFinish = true;
        // The stored count is raised before UpdatePresentCount runs, so the open box moves one
        // step right.
        UserData.Get.AddPresentCount();

        UpdatePresentCount();
        MenuSceneController.Get.RefreshHeartCount();
        MenuSceneController.Get.RefreshAdNotiCount();

        // The reward is read from user data and granted at once; the popup that shows it waits for
        // CloseAd.
        _presentType = UserData.Get.GetPresentItem();
        UserData.Get.AddReceiveItem(_presentType.GetItemType(), _presentType.GetAmount());

        for (int i = 0; i < Constants.MAX_PRESENT_COUNT; ++i)
        {
            string path = "Popup/Item_GiftBox_" + i.ToString();
            GameObject obj = transform.Find(path).gameObject;
            obj.GetComponent<Button>().enabled = true;
        }
    }

    public void CloseAd()
    {
        // Background music comes back only if the BGM setting is on.
        AudioPlayManager.GetSharedInstance().BGMMute(!SystemData.Get.GetBGM());
        ProgressController.GetSharedInstance().Off();

        if(_isFinish)
        {
            _isFinish = false;
            PopupController.InstanceSuccessPlayAd(transform, _presentType.GetItemType(), _presentType.GetAmount(), null);
        }

        for (int i = 0; i < Constants.MAX_PRESENT_COUNT; ++i)
        {
            string path = "Popup/Item_GiftBox_" + i.ToString();
            GameObject obj = transform.Find(path).gameObject;
            obj.GetComponent<Button>().enabled = true;
        }
    }

    public void FailAd()
    {
        AudioPlayManager.GetSharedInstance().BGMMute(!SystemData.Get.GetBGM());
        ProgressController.GetSharedInstance().Off();

        for (int i = 0; i < Constants.MAX_PRESENT_COUNT; ++i)
        {
            string path = "Popup/Item_GiftBox_" + i.ToString();
            GameObject obj = transform.Find(path).gameObject;
            obj.GetComponent<Button>().enabled = true;
        }
    }

    /// <summary>
    /// Box states follow the stored count. With a count of 2, boxes 0 and 1 show Alreay and cannot
    /// be pressed, box 2 shows Set and is the only pressable one, and later boxes show NotYet. A
    /// count at or above the number of boxes leaves every box in Alreay.
    /// </summary>
    public void UpdatePresentCount()
    {
        int currCount = UserData.Get.GetPresentCount();

        for (int i = 0; i < _presentList.Count; ++i)
        {
            if (i == currCount)
            {
                _presentList[i].transform.Find("Alreay").gameObject.SetActive(false);
                _presentList[i].transform.Find("Set").gameObject.SetActive(true);
                _presentList[i].transform.Find("NotYet").gameObject.SetActive(false);
                _presentList[i].GetComponent<Button>().interactable = true;
            }
            else if (i < currCount)
            {
                _presentList[i].transform.Find("Alreay").gameObject.SetActive(true);
                _presentList[i].transform.Find("Set").gameObject.SetActive(false);
                _presentList[i].transform.Find("NotYet").gameObject.SetActive(false);
                _presentList[i].GetComponent<Button>().interactable = false;
            }
            else
            {
                _presentList[i].transform.Find("Alreay").gameObject.SetActive(false);
                _presentList[i].transform.Find("Set").gameObject.SetActive(false);
                _presentList[i].transform.Find("NotYet").gameObject.SetActive(true);
                _presentList[i].GetComponent<Button>().interactable = false;
            }
        }
    }

    public void RefreshTimer()
    {
        // Span to the next local midnight: at 21:15:30 it is 2:44:30, shown as 2 and 44, with the
        // seconds dropped.
        TimeSpan ts = DateTime.Today.AddDays(1) - System.DateTime.Now;

        SystemData.Get.SetLanguageByString(_leftTimerText,
                                           SystemData.Get.GetLanguageString("Gift_Nexttime").Replace("*", ts.Hours.ToString()).Replace("@", ts.Minutes.ToString()));
    }

    public void ProcessClose()
    {
        GetComponent<Animation>().Play("Popup_Disappear");
        StartCoroutine(DelayDestroy());
    }

    private IEnumerator DelayDestroy()
    {
        // Waits in scaled time so the disappear animation can play before the object goes;
        // clearing _instance makes GetInstance return null afterwards.
        yield return new WaitForSeconds(0.25f);

        _instance = null;

        Destroy(this.gameObject);
    }

    private float Timer = 0;

    void Update()
    {
        Timer += Time.deltaTime;

        // Subtracting one second rather than zeroing keeps the remainder, so refreshes stay about
        // one per second even when frame times vary.
        if (Timer >= 1f)
        {
            Timer -= 1f;
            RefreshTimer();
        }
    }
}
