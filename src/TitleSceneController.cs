/*
 * Runs the title screen. Awake starts the login, ad, analytics and server-setting services, swaps
 * in the English title art for any language but Japanese, and wires two start buttons. The first
 * button goes to the game or the menu, after a loading pause on the first run only. The second
 * starts server setup, shows the loading panel and repeats loading sounds; it does not change
 * scene here. GPLAYLogin takes the same route as the first button but skips the pause. Escape
 * closes an open popup or asks whether to quit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TitleSceneController : MonoBehaviour
{
    /// <summary> ローディング表示 </summary>
    private GameObject _loadingObject;

    /// <summary>
    /// This sprite replaces the title image when the language is not Japanese.
    /// </summary>
    public Sprite _titleEng;

    /// <summary> インスタンス </summary> 
    private static TitleSceneController instance = null;

    public static TitleSceneController GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        Debug.Log("TitleSceneController Awake");
        //初期化処理


        FacebookManager.Get.Init();


        //モバイル用広告
        AdGenerationManager.Get.InitAdGeneration();

        AdmobManager.Get.InitPopupBanner();

        GmData.Get.ReceiveAdRatio();        //GMから広告率を取得. 

        GmData.Get.ReceiveReviewPopup();        //GMからユーザーレビューポップアップ表示設定を受け取る. 

        MobileInsight.SendSessionStartEvent();


        // The instance is stored so that Loading can check it before it reschedules itself.
        instance = GetComponent<TitleSceneController>();

        if (SystemData.Get.GetLanguage() != LANGUAGE.JAPANES)
        {
            transform.Find("Panel/Image_Title").GetComponent<Image>().sprite = _titleEng;
            transform.Find("Panel/Image_Title").GetComponent<Image>().SetNativeSize();
            // Scaling after SetNativeSize shows the English art at 70% of its pixel size.
            transform.Find("Panel/Image_Title").GetComponent<RectTransform>().localScale = new Vector3(0.7f, 0.7f, 0.7f);
        }
        // ゲームスタートSE
        transform.Find("Panel/Button_Gameplay_Apple").GetComponent<Button>().onClick.AddListener(() =>
        {
            Debug.Log("Button_Gameplay_Apple");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);

            StartCoroutine(ProcessMenuScene());
            // Disabling the button after a click stops a second tap from starting another scene
            // change.
            transform.Find("Panel/Button_Gameplay_Apple").GetComponent<Button>().interactable = false;
        });
        transform.Find("Panel/Button_Gameplay_Google").GetComponent<Button>().onClick.AddListener(() =>
        {
            Debug.Log("Button_Gameplay_Google");
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
            transform.Find("Panel/Button_Gameplay_Google").GetComponent<Button>().interactable = false;
            ServerDataManager.Get.InitServerDataManager();
            StartCoroutine(Loading());
            _loadingObject.SetActive(true);
        });
        // The listeners above only run on later clicks, so _loadingObject is already set when they
        // use it. It stays hidden until a start button is pressed.
        _loadingObject = transform.Find("Popup_Loading").gameObject;
        _loadingObject.SetActive(false);
    }

    void Start()
    {
        AudioPlayManager.GetSharedInstance().PlayBGM(BGMType.LOBBY, true);
        AudioPlayManager.GetSharedInstance().BGMMute(!SystemData.Get.GetBGM());
        InitLanguage();
        // DelayButton activates the second start button 1.2 s after Start.
        StartCoroutine(DelayButton());
        StartCoroutine(DelayPlayTitleSound());
    }

    private void InitLanguage()
    {
        SystemData.Get.SetLanguageByKey(transform.Find("Panel/Button_Gameplay_Apple/Text").GetComponent<Text>(), "Enter_Start");
        SystemData.Get.SetLanguageByKey(transform.Find("Panel/Button_Gameplay_Google/Text").GetComponent<Text>(), "Enter_Start");
    }

    private IEnumerator DelayButton()
    {
        yield return new WaitForSeconds(1.2f);
        transform.Find("Panel/Button_Gameplay_Google").gameObject.SetActive(true);
    }

    private IEnumerator DelayPlayTitleSound()
    {
        yield return new WaitForSeconds(0.2f);
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.TITLE);
    }

    private IEnumerator ProcessMenuScene()
    {
        yield return new WaitForSeconds(0.0f);
        // The FIRST_RUN key marks that the first-run pause has played. Without it, three loading
        // sounds play over 2.6 s (0.5 + 0.5 + 1.6) before the key is saved and the scene changes.
        if (!PlayerPrefs.HasKey(DefineType.FIRST_RUN.ToString()))
        {
            _loadingObject.SetActive(true);
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.LOADING);
            yield return new WaitForSeconds(0.5f);
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.LOADING);
            yield return new WaitForSeconds(0.5f);
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.LOADING);
            yield return new WaitForSeconds(1.6f);
            PlayerPrefs.SetInt(DefineType.FIRST_RUN.ToString(), 1);
            PlayerPrefs.Save();
        }
        // A last stage index of 0 sends a new player straight into stage 1 with no items and retry
        // reset; any other value opens the menu.
        if (UserData.Get.GetLastStageIndex() == 0)
        {
            UserData.Get.SetCurrentStageIndex(1);
            UserData.Get.SetPlayItem(false, false, false);
            UserData.Get.SetRetry(false, 1);
            SceneManager.Get.LoadScene(SceneType.SCENE_GAME);
        }
        else
        {
            SceneManager.Get.LoadScene(SceneType.SCENE_MENU);
        }
    }
    private IEnumerator Loading()
    {
        yield return new WaitForSeconds(0.0f);
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.LOADING);
        yield return new WaitForSeconds(0.5f);
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.LOADING);
        yield return new WaitForSeconds(0.5f);
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.LOADING);
        yield return new WaitForSeconds(0.5f);
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.LOADING);
        yield return new WaitForSeconds(1.1f);
        // Each pass lasts 2.6 s (0.5 × 3 + 1.1) and starts another while the static instance is
        // set, so the sounds repeat until this object is destroyed.
        if (GetInstance() != null)
        {
            StartCoroutine(Loading());
        }
    }
    /// <summary>
    /// GPLAY接続ボタン押下時のイベント. 
    /// </summary>
    public void GPLAYLogin()
    {
        StartCoroutine(ProcessGPLAYLogin());
    }

    /// <summary>
    /// メニューシーンに遷移. 
    /// ※ ユーザーがタイトル画面でGPLAYボタンを押した際のイベント. 
    /// </summary>
    private IEnumerator ProcessGPLAYLogin()
    {
        yield return new WaitForSeconds(0.0f);
        // This sets the same first-run key as ProcessMenuScene, but without the loading pause.
        if (!PlayerPrefs.HasKey(DefineType.FIRST_RUN.ToString()))
        {
            PlayerPrefs.SetInt(DefineType.FIRST_RUN.ToString(), 1);
            PlayerPrefs.Save();
        }
        if (UserData.Get.GetLastStageIndex() == 0)
        {
            UserData.Get.SetCurrentStageIndex(1);
            UserData.Get.SetPlayItem(false, false, false);
            UserData.Get.SetRetry(false, 1);
            SceneManager.Get.LoadScene(SceneType.SCENE_GAME);
        }
        else
        {
            SceneManager.Get.LoadScene(SceneType.SCENE_MENU);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ProcessBackButton();
        }
    }

    private void ProcessBackButton()
    {
        // Escape closes any open popup first. Only when none is open does it show the quit
        // confirmation, which calls AppQuit when accepted.
        if (PopupController.GetInstance() != null)
        {
            PopupController.GetInstance().Close();
        }
        else
        {
            PopupController.Instance(transform, PopupType.APP_QUIT, AppQuit, null);
        }
    }

    private void AppQuit()
    {
        Application.Quit();
    }
}
