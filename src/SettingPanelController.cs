/*
 * A settings popup that is built from a prefab the first time it is asked for and placed under the
 * scene's Canvas. Open reads the stored BGM, SFX and push flags and shows the matching button of
 * each On/Off pair. Each button of a pair toggles its flag: the cached bool is flipped, written
 * back through SystemData, the visible button is swapped, and for the two sound settings
 * AudioPlayManager is muted or unmuted. InitLanguage localizes every label, and it runs again,
 * together with the menu scene's labels, after a language is picked. Closing plays a disappear
 * animation and destroys the panel after a short delay, clearing the static instance so the next
 * Get builds a fresh one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingPanelController : MonoBehaviour
{
    /// <summary>
    /// Shared by Get and GetInstance, and set back to null only in DelayDestroy once the panel is
    /// destroyed.
    /// </summary>
    static SettingPanelController _instance = null;
    /// <summary>
    /// Loads the prefab at Constants.SETTING_PATH, parents it to the object named "Canvas", and
    /// resets scale, size delta and local position. It then adds this component, which runs Awake
    /// before Get returns when the prefab is active. A scene without an object named "Canvas" makes
    /// Find return null, and SetParent then throws.
    /// </summary>
    public static SettingPanelController Get
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = Instantiate(Resources.Load(Constants.SETTING_PATH)) as GameObject;
                go.transform.SetParent(GameObject.Find("Canvas").transform);
                go.transform.localScale = Vector3.one;
                go.transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
                go.transform.GetComponent<RectTransform>().localPosition = Vector2.zero;
                _instance = go.AddComponent<SettingPanelController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Unlike Get, this never creates the panel, so it returns null whenever no panel exists.
    /// </summary>
    public static SettingPanelController GetInstance()
    {
        return _instance;
    }
    private Button _bgmOn;
    private Button _bgmOff;
    private Button _sfxOn;
    private Button _sfxOff;
    private Button _pushOn;
    private Button _pushOff;
    private Text _howToPlay;
    /// <summary>
    /// These defaults of true only hold until Open replaces them with the stored values, so call
    /// Open after Get before relying on them.
    /// </summary>
    private bool _isBgm = true;
    private bool _isSfx = true;
    private bool _isPush = true;

    /// <summary>
    /// Awake wires the listeners but does not sync the switches. Both buttons of a pair call the
    /// same toggle, because only one of them is shown at a time; clicking the visible On button
    /// turns the setting off. Each handler plays the press animation and the click sound before
    /// toggling.
    /// </summary>
    void Awake()
    {
        _bgmOn = transform.Find("Popup/BGM/Button_Switch_On").GetComponent<Button>();
        _bgmOff = transform.Find("Popup/BGM/Button_Switch_Off").GetComponent<Button>();
        _bgmOn.onClick.AddListener(delegate
        {
            gameObject.transform.Find("Popup/BGM/Button_Switch_On").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            ProcessChangeBGM();
        });
        _bgmOff.onClick.AddListener(delegate
        {
            gameObject.transform.Find("Popup/BGM/Button_Switch_Off").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            ProcessChangeBGM();
        });

        _sfxOn = transform.Find("Popup/SFX/Button_Switch_On").GetComponent<Button>();
        _sfxOff = transform.Find("Popup/SFX/Button_Switch_Off").GetComponent<Button>();
        _sfxOn.onClick.AddListener(delegate
        {
            gameObject.transform.Find("Popup/SFX/Button_Switch_On").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            ProcessChangeSFX();
        });
        _sfxOff.onClick.AddListener(delegate
        {
            gameObject.transform.Find("Popup/SFX/Button_Switch_Off").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            ProcessChangeSFX();
        });

        _pushOn = transform.Find("Popup/PUSH/Button_Switch_On").GetComponent<Button>();
        _pushOff = transform.Find("Popup/PUSH/Button_Switch_Off").GetComponent<Button>();
        _pushOn.onClick.AddListener(delegate
        {
            gameObject.transform.Find("Popup/PUSH/Button_Switch_On").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            ProcessChangePush();
        });
        _pushOff.onClick.AddListener(delegate
        {
            gameObject.transform.Find("Popup/PUSH/Button_Switch_Off").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            ProcessChangePush();
        });

        // Opens the help view through WebviewManager after the usual press feedback.
        transform.Find("Popup/HELP/Button").GetComponent<Button>().onClick.AddListener(delegate
        {
            Debug.Log("Help");
            gameObject.transform.Find("Popup/HELP/Button").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);

            WebviewManager.Get.Init();
        });

        // Opens the how-to-play screen under this panel's transform; this handler plays no press
        // animation or click sound.
        Button howBtn = transform.Find("Popup/LANGUAGE/Button").GetComponent<Button>();
        howBtn.onClick.AddListener(delegate
        {
            Debug.Log("How To Play");
            HowToPlay.InstancePresent(transform);
        });
        _howToPlay = transform.Find("Popup/LANGUAGE/Button/Text").GetComponent<Text>();

        Button termBtn = transform.Find("Popup/Button_TermOfUse").GetComponent<Button>();
        Button closeBtn = transform.Find("Popup/Button_Close").GetComponent<Button>();
        closeBtn.onClick.AddListener(delegate
        {
            gameObject.transform.Find("Popup/Button_Close").GetComponent<Animation>().Play("Button_Reactor");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            ProcessClose();
        });

        // Hands ProcessSelectLanguage to the language picker, which refreshes the labels of this
        // panel and of the menu scene.
        Button languageBtn = transform.Find("Popup/LANGUAGE_CHANGE/Button").GetComponent<Button>();
        languageBtn.onClick.AddListener(delegate
        {
            PopupController.InstanceSelectLanguage(transform,ProcessSelectLanguage);
        });
    }

    /// <summary>
    /// Plays the appear animation and sound, then makes each pair show exactly one button to match
    /// the stored flag. For example, GetBGM returning false shows only Popup/BGM/Button_Switch_Off.
    /// </summary>
    public void Open()
    {
        transform.GetComponent<Animation>().Play("Popup_Appear");
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.POPUP);

        _isBgm = SystemData.Get.GetBGM();
        _isSfx = SystemData.Get.GetSFX();
        _isPush = SystemData.Get.GetPUSH();
        if (_isBgm)
        {
            _bgmOn.gameObject.SetActive(true);
            _bgmOff.gameObject.SetActive(false);
        }
        else
        {
            _bgmOn.gameObject.SetActive(false);
            _bgmOff.gameObject.SetActive(true);
        }

        if (_isSfx)
        {
            _sfxOn.gameObject.SetActive(true);
            _sfxOff.gameObject.SetActive(false);
        }
        else
        {
            _sfxOn.gameObject.SetActive(false);
            _sfxOff.gameObject.SetActive(true);
        }

        if (_isPush)
        {
            _pushOn.gameObject.SetActive(true);
            _pushOff.gameObject.SetActive(false);
        }
        else
        {
            _pushOn.gameObject.SetActive(false);
            _pushOff.gameObject.SetActive(true);
        }
        InitLanguage();
    }

    /// <summary>
    /// Most labels are set through a localization key. The language button instead shows the
    /// current language's name as a literal string, and the version text shows Application.version.
    /// </summary>
    public void InitLanguage()
    {
        SystemData sd = SystemData.Get;
        Transform trans = transform;
        sd.SetLanguageByKey(trans.Find("Popup/Text_Title").GetComponent<Text>(), "Main_Setting");
        sd.SetLanguageByKey(trans.Find("Popup/Text_Sound").GetComponent<Text>(), "Setting_Sound");
        sd.SetLanguageByKey(trans.Find("Popup/BGM/Text").GetComponent<Text>(), "Setting_Bgm");
        sd.SetLanguageByKey(trans.Find("Popup/BGM/Button_Switch_On/Text").GetComponent<Text>(), "Setting_On");
        sd.SetLanguageByKey(trans.Find("Popup/BGM/Button_Switch_Off/Text").GetComponent<Text>(), "Setting_Off");

        sd.SetLanguageByKey(trans.Find("Popup/SFX/Text").GetComponent<Text>(), "Setting_Sfx");
        sd.SetLanguageByKey(trans.Find("Popup/SFX/Button_Switch_On/Text").GetComponent<Text>(), "Setting_On");
        sd.SetLanguageByKey(trans.Find("Popup/SFX/Button_Switch_Off/Text").GetComponent<Text>(), "Setting_Off");

        sd.SetLanguageByKey(trans.Find("Popup/Text_Sound (1)").GetComponent<Text>(), "Setting_Setting");
        sd.SetLanguageByKey(trans.Find("Popup/PUSH/Text").GetComponent<Text>(), "Setting_PushTitle");
        sd.SetLanguageByKey(trans.Find("Popup/PUSH/Button_Switch_On/Text").GetComponent<Text>(), "Setting_On");
        sd.SetLanguageByKey(trans.Find("Popup/PUSH/Button_Switch_Off/Text").GetComponent<Text>(), "Setting_Off");

        sd.SetLanguageByKey(trans.Find("Popup/HELP/Text").GetComponent<Text>(), "Setting_Help");
        sd.SetLanguageByKey(trans.Find("Popup/HELP/Button/Text").GetComponent<Text>(), "Setting_Link");
        sd.SetLanguageByKey(trans.Find("Popup/LANGUAGE/Text").GetComponent<Text>(), "Setting_How");
        sd.SetLanguageByKey(trans.Find("Popup/LANGUAGE/Button/Text").GetComponent<Text>(), "Setting_Link");
        sd.SetLanguageByKey(trans.Find("Popup/LANGUAGE_CHANGE/Text").GetComponent<Text>(), "Setting_Language");
        // GetLanguage() returns the current LANGUAGE, and passing it to the GetLanguage overload
        // gives the display text set on the button.
        sd.SetLanguageByString(trans.Find("Popup/LANGUAGE_CHANGE/Button/Text").GetComponent<Text>(), sd.GetLanguage(sd.GetLanguage()));

        sd.SetLanguageByString(trans.Find("Popup/Text").GetComponent<Text>(), Application.version);

        Text helpText = trans.Find("Popup/HELP/Button/Text").GetComponent<Text>();
        Text howToPlayText = trans.Find("Popup/LANGUAGE/Button/Text").GetComponent<Text>();
        // Russian shrinks the help and how-to-play link texts from 25 to 20. Every other language
        // sets them back to 25, so switching away from Russian restores the size.
        if (SystemData.Get.GetLanguage() == LANGUAGE.RUSIAN) {
            helpText.fontSize = 20;
            howToPlayText.fontSize = 20;
        } else {
            helpText.fontSize = 25;
            howToPlayText.fontSize = 25;
        }
        Text label = trans.Find("Popup/LANGUAGE_CHANGE/Button/Text").GetComponent<Text>();
        // Only traditional Chinese shrinks the language button label, to 20.
        if (SystemData.Get.GetLanguage() == LANGUAGE.CHINES_TRADITINAL) {            
            label.fontSize = 20;
        } else {            
            label.fontSize = 25;
        }
        
    }

    /// <summary>
    /// The log prints the value from before the flip. The order is flip, persist, swap buttons,
    /// then mute. The mute argument is the inverse of the flag, so turning BGM off calls
    /// BGMMute(true).
    /// </summary>
    private void ProcessChangeBGM()
    {
        Debug.Log("ProcessChangeBGM : "+_isBgm);
        _isBgm = !_isBgm;
        SystemData.Get.SetBGM(_isBgm);
        if (_isBgm)
        {
            _bgmOn.gameObject.SetActive(true);
            _bgmOff.gameObject.SetActive(false);
        }
        else
        {
            _bgmOn.gameObject.SetActive(false);
            _bgmOff.gameObject.SetActive(true);
        }
        AudioPlayManager.GetSharedInstance().BGMMute(!_isBgm);
    }

    /// <summary>
    /// Same sequence as the BGM toggle: flip, persist, swap the visible button, then SFXMute with
    /// the inverse of the new flag.
    /// </summary>
    private void ProcessChangeSFX()
    {
        _isSfx = !_isSfx;
        SystemData.Get.SetSFX(_isSfx);
        if (_isSfx)
        {
            _sfxOn.gameObject.SetActive(true);
            _sfxOff.gameObject.SetActive(false);
        }
        else
        {
            _sfxOn.gameObject.SetActive(false);
            _sfxOff.gameObject.SetActive(true);
        }
        AudioPlayManager.GetSharedInstance().SFXMute(!_isSfx);
    }

    /// <summary>
    /// Public, and unlike the sound toggles it changes only the stored flag and the visible button,
    /// with no audio call.
    /// </summary>
    public void ProcessChangePush()
    {
        _isPush = !_isPush;
        SystemData.Get.SetPUSH(_isPush);
        if (_isPush)
        {
            _pushOn.gameObject.SetActive(true);
            _pushOff.gameObject.SetActive(false);
        }
        else
        {
            _pushOn.gameObject.SetActive(false);
            _pushOff.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Relocalizes this panel first, then the menu scene through MenuSceneController.Get.
    /// </summary>
    public void ProcessSelectLanguage()
    {
        InitLanguage();
        MenuSceneController.Get.InitLanguage();
    }

    /// <summary>
    /// Closing does not clear the instance at once: until DelayDestroy finishes, Get still returns
    /// this closing panel.
    /// </summary>
    public void ProcessClose()
    {
        GetComponent<Animation>().Play("Popup_Disappear");
        StartCoroutine(DelayDestroy());
    }

    private IEnumerator DelayDestroy()
    {
        // The 0.25 second wait gives Popup_Disappear time to play before the object is removed.
        yield return new WaitForSeconds(0.25f);
        // Cleared before Destroy, so a Get right after the delay builds a new panel instead of
        // returning a destroyed one.
        _instance = null;
        Destroy(gameObject);
    }
}
