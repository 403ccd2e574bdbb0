/*
 * Runs the lobby screen where the player picks a stage. Awake finds UI children by path under this
 * object, wires the buttons, builds one map page per page count with its stage buttons, and spawns
 * one physics-driven character object per slot. Start then draws every stage button from UserData
 * progress and picks one path: scroll to a page, play a clear or new-star sequence, show the ad
 * banner, reopen a retried stage, or show the event popup. Update eases the scroll content toward
 * page _minStageMapNum, which EndDrag and the clear coroutine change. Update also ticks the heart
 * timer once a second, sends the back key through a fixed priority chain, and tilts 2D gravity
 * with the accelerometer. Stage numbers travel inside button names ("Stage_N") and are parsed back
 * when a stage is pressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on the menu canvas root; every Find path in this class is resolved relative to this
/// object's transform.
/// </summary>
public class MenuSceneController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake from this object's own component, so Get returns null until a
    /// MenuSceneController has run Awake.
    /// </summary>
    private static MenuSceneController _instance = null;

    // Canvas
    private Transform _canvasTransform;
    // Native Ad
    private GameObject _nativeAdObject = null;
    // StageScroll
    private GameObject _stageScroll;
    // Tutorial
    private GameObject _tutorialObject;
    // Top
    private GameObject _topPanel;
    // Bottom
    private GameObject _bottomPanel;
    /// <summary>
    /// Although public, Awake overwrites it with the Button_Neko button found by path.
    /// </summary>
    public Button _characterButton;
    // StarText
    private Text _starText;
    // Heart & Timer
    private GameObject _normalObject;
    /// <summary>
    /// The HEART group and its texts show the finite heart count and the refill countdown;
    /// RefreshHeartTimer switches between this group and the infinite-heart group below.
    /// </summary>
    private Text _heartText;
    private Text _heartTimerText;
    private GameObject _infinityObject;
    private Text _infinityTimerText;
    // Achievement
    private Button _achievementButton;

    // Usage of points
    private RectTransform _stageScrollRectTransform;
    /// <summary>
    /// Its world x is the reference point InitScrollViewPosition uses to work out which map page
    /// sits nearest the centre of the view.
    /// </summary>
    private RectTransform _centerRectTransform;
    private RectTransform _leftRectTransform;
    private RectTransform _rightRectTransform;
    // Create
    private List<GameObject> _mapObjectList;
    /// <summary>
    /// A flat list in stage order: index i holds the button for stage i + 1, across all pages.
    /// </summary>
    private List<Button> _stageObjectList;

    // Fluid
    private GameObject _fluidTouchObj;
    private GameObject _fluidNekoTop;
    /// <summary>
    /// One object per slot up to MAX_FLUID_NEKO_COUNT; the slot index is the character index passed
    /// to FluidNekoController.Init and used by the replace methods.
    /// </summary>
    private List<GameObject> _fluidNekoList;
    /// <summary>
    /// Multiplies the normalised accelerometer vector, so whenever acceleration is non-zero the
    /// gravity magnitude is 30 whatever the tilt strength.
    /// </summary>
    private int gravityScale = 30;

    // Distance
    private float[] _distance;

    // Swipe
    private bool _isDragging = false;
    /// <summary>
    /// Content local positions recorded at drag start and end; only their x difference decides a
    /// page change.
    /// </summary>
    private Vector3 startPos = new Vector3();
    private Vector3 endPos = new Vector3();

    // Curr Stage Map
    private int _minStageMapNum;
    /// <summary>
    /// Width of one map page in canvas units; it matches the 750 spacing used when Awake lays out
    /// the pages.
    /// </summary>
    private int _stageMapDistance = 750;

    // Animation
    private float heartTime;

    /// <summary>
    /// Gives other panels access to the controller without a scene search.
    /// </summary>
    public static MenuSceneController Get
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Every Find below assumes the canvas hierarchy exactly as named; a missing child makes the
    /// following .gameObject or GetComponent access throw a NullReferenceException. The lists built
    /// here must exist before Start calls InitUI.
    /// </summary>
    void Awake()
    {
        NLOG.Nlog("MenuSceneController", "Awake", string.Empty);
        _instance = GetComponent<MenuSceneController>();
        // The lobby track starts only when a different track was last played, so returning to the
        // lobby does not restart music that is already playing.
        if (AudioPlayManager.GetSharedInstance().GetLastBGMType() != BGMType.LOBBY)
        {
            AudioPlayManager.GetSharedInstance().PlayBGM(BGMType.LOBBY, true);
        }

        // Called only for its side effect of creating the sprite manager before any stage or
        // character sprite is read.
        MenuSpriteManager.GetSharedInstance();

        _canvasTransform = transform;

        _nativeAdObject = _canvasTransform.Find("Panel/NativeAds").gameObject;

        _stageScroll = _canvasTransform.Find("Panel/Scroll View/Viewport/Content").gameObject;

        _tutorialObject = _canvasTransform.Find("Panel/Tutorial_Lobby").gameObject;

        _topPanel = _canvasTransform.Find("Panel/Panel_Top").gameObject;
        _bottomPanel = _canvasTransform.Find("Panel/Panel_Bottom").gameObject;
        _fluidTouchObj = _canvasTransform.Find("Panel/NekoShake/TouchObject").gameObject;
        // The touch object stays hidden until a press; Update shows it, moves it with the pointer
        // and hides it again on release.
        _fluidTouchObj.SetActive(false);

        _fluidNekoTop = _canvasTransform.Find("Panel/NekoShake/Wall_Top").gameObject;
        // On this layout flag, the top bar, bottom bar, the top wall of the shake area and
        // NekoShake_Change are moved to fixed positions.
        if (Constants.IPHONE_X)
        {
            _topPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -80f);
            _bottomPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 130f);
            _fluidNekoTop.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 850f);
            _canvasTransform.Find("Panel/NekoShake_Change").GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 850f);
        }

        _starText = _canvasTransform.Find("Panel/Panel_Top/STAR/Text").GetComponent<Text>();
        _normalObject = _canvasTransform.Find("Panel/Panel_Top/HEART").gameObject;
        _heartText = _canvasTransform.Find("Panel/Panel_Top/HEART/Text").GetComponent<Text>();
        _heartTimerText = _canvasTransform.Find("Panel/Panel_Top/HEART/Text_Time").GetComponent<Text>();
        _infinityObject = _canvasTransform.Find("Panel/Panel_Top/HEART_Infinite").gameObject;
        _infinityTimerText = _canvasTransform.Find("Panel/Panel_Top/HEART_Infinite/Text").GetComponent<Text>();
        _achievementButton = _canvasTransform.Find("Panel/Panel_Top/Button_games_achievements").GetComponent<Button>();

        // Button - Heart
        _canvasTransform.Find("Panel/Panel_Top/HEART/Button_More").GetComponent<Button>().onClick.AddListener(() =>
        {
            _canvasTransform.Find("Panel/Panel_Top/HEART/Button_More").GetComponent<Animation>().Play("Button_Reactor");
            ProcessBuyHeart();
        });

        // Button - Bottom
        _canvasTransform.Find("Panel/Panel_Bottom/Button_Animation").GetComponent<Button>().onClick.AddListener(() =>
        {
            _canvasTransform.Find("Panel/Panel_Bottom/Button_Animation").GetComponent<Animation>().Play("Button_Reactor");
            ProcessBottomMenu(MenuType.ANIMATION);
        });


        _canvasTransform.Find("Panel/Panel_Bottom/Button_Moregames").GetComponent<Button>().onClick.AddListener(() =>
        {
            _canvasTransform.Find("Panel/Panel_Bottom/Button_Moregames").GetComponent<Animation>().Play("Button_Reactor");
            ProcessBottomMenu(MenuType.MORE_GAMES);
        });

        _characterButton = _canvasTransform.Find("Panel/Panel_Bottom/Button_Neko").GetComponent<Button>();
        _characterButton.onClick.AddListener(() =>
        {
            _canvasTransform.Find("Panel/Panel_Bottom/Button_Neko").GetComponent<Animation>().Play("Button_Reactor");
            ProcessBottomMenu(MenuType.CHARACTER);
        });

        _canvasTransform.Find("Panel/Panel_Bottom/Button_Ads_Item").GetComponent<Button>().onClick.AddListener(() =>
        {
            _canvasTransform.Find("Panel/Panel_Bottom/Button_Ads_Item").GetComponent<Animation>().Play("Button_Reactor");
            ProcessBottomMenu(MenuType.GIFT);
        });

        // Sets the gift badge now so it is correct on the first frame, before any present panel
        // refreshes it.
        RefreshAdNotiCount();

        _canvasTransform.Find("Panel/Panel_Bottom/Button_Setting").GetComponent<Button>().onClick.AddListener(() =>
        {
            _canvasTransform.Find("Panel/Panel_Bottom/Button_Setting").GetComponent<Animation>().Play("Button_Reactor");
            ProcessBottomMenu(MenuType.SETTING);
        });

        _stageScrollRectTransform = _canvasTransform.Find("Panel/Scroll View/Viewport/Content").GetComponent<RectTransform>();
        // Content width grows by 750 for each page after the first. For example, 4 pages give
        // offsetMax.x of 3 * 750 = 2250.
        _stageScrollRectTransform.offsetMin = new Vector2(0, -9);
        _stageScrollRectTransform.offsetMax = new Vector2(Constants.MAX_MAP_PAGE_COUNT * 750 - 750, -9);
        _centerRectTransform = _canvasTransform.Find("Panel/Scroll View/CenterToCompare").GetComponent<RectTransform>();
        _leftRectTransform = _canvasTransform.Find("Panel/Scroll View/LeftToCompare").GetComponent<RectTransform>();
        _rightRectTransform = _canvasTransform.Find("Panel/Scroll View/RightToCompare").GetComponent<RectTransform>();

        _mapObjectList = new List<GameObject>();
        _stageObjectList = new List<Button>();
        // Pages alternate between two prefab layouts, A on even indexes and B on odd ones, and are
        // placed 750 apart from x = 0.
        for (int i = 0; i < Constants.MAX_MAP_PAGE_COUNT; i++)
        {
            string path = i % 2 == 0 ? Constants.MAP_TYPE_A : Constants.MAP_TYPE_B;

            int posX = 750 * i;

            GameObject obj = Instantiate(Resources.Load(path)) as GameObject;
            obj.transform.SetParent(_stageScroll.transform);
            obj.transform.localScale = Vector3.one;
            // On this layout flag each page is moved 40 units down, matching the panel shifts made
            // above.
            if (Constants.IPHONE_X)
            {
                obj.transform.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(posX, -40, 0);
            }
            else
            {
                obj.transform.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(posX, 0, 0);
            }

            obj.name = "Map_" + (i + 1);
            _mapObjectList.Add(obj);
        }

        // Each page prefab must contain children STAGEITEM1..STAGEITEM<MAX_STAGE_COUNT>. The stage
        // number runs on across pages; for example, with 15 stages per page, page index 2, item
        // index 2 gives 2 * 15 + 3 = 33.
        for (int page = 0; page < Constants.MAX_MAP_PAGE_COUNT; page++)
        {
            for (int i = 0; i < Constants.MAX_STAGE_COUNT; i++)
            {
                string name = "STAGEITEM" + (i + 1);
                Button btn = _mapObjectList[page].transform.Find(name).GetComponent<Button>();
                int stageNum = (page * Constants.MAX_STAGE_COUNT) + (i + 1);
                // ProcessStageButton reads the number back with Substring(6), so this prefix must
                // stay exactly six characters long.
                btn.name = "Stage_" + stageNum;
                // btn is declared inside the loop, so each lambda captures its own button rather
                // than the last one.
                btn.onClick.AddListener(() =>
                {
                    btn.GetComponent<Animation>().Play("Button_Reactor");
                    ProcessStageButton(btn);
                });

                // All three labels carry the same number; InitUI and the coroutines only switch
                // which one is visible.
                btn.transform.Find("Text").GetComponent<Text>().text = stageNum.ToString();
                btn.transform.Find("Text_Clear").GetComponent<Text>().text = stageNum.ToString();
                btn.transform.Find("Text_Play").GetComponent<Text>().text = stageNum.ToString();

                _stageObjectList.Add(btn);

                // Stage 5 and every multiple of 15 hold a box child with its own button. The box
                // can replace the main image, so it gets the same handler.
                if (stageNum == 5 || stageNum % 15 == 0)
                {
                    btn.transform.Find("Item_NekoBox").GetComponent<Button>().onClick.AddListener(() =>
                    {
                        btn.GetComponent<Animation>().Play("Button_Reactor");
                        ProcessStageButton(btn);
                    });
                }
            }
        }

        // Sized to the page count once and reused on each InitScrollViewPosition call.
        _distance = new float[_mapObjectList.Count];

        // 배너 제거
        _canvasTransform.Find("Panel/POPUP_BANNER/Popup/Button_Close").GetComponent<Button>().onClick.AddListener(() =>
        {
            OffAdBanner();
        });

        _fluidNekoList = new List<GameObject>();
        for (int i = 0; i < Constants.MAX_FLUID_NEKO_COUNT; i++)
        {
            // A slot gets that character's own prefab only when the ownership list reaches index i
            // and the flag is true. The length check keeps a short list from throwing.
            if (i < UserData.Get.GetCharacter().Count && UserData.Get.GetCharacter()[i])
            {
                GameObject ani = Instantiate(MenuSpriteManager.GetSharedInstance().FluidAnimationNekoObject[i]);
                ani.transform.SetParent(transform.Find("Panel/NekoShake"));
                ani.GetComponent<RectTransform>().localScale = new Vector3(100f, 100f);
                ani.name = "FluidNeko_Ani_" + i;

                FluidNekoController fluidNeko = ani.AddComponent<FluidNekoController>();
                fluidNeko.Init(i);

                _fluidNekoList.Add(ani);
            }
            else
            {
                // Unowned slots get a default prefab chosen at random from indexes 0 through 24,
                // since the int overload of Random.Range excludes its upper bound. A new choice is
                // made on every Awake.
                GameObject ani = Instantiate(MenuSpriteManager.GetSharedInstance().FluidAnimationDefaultNekoObject[UnityEngine.Random.Range(0, 25)]);
                ani.transform.SetParent(transform.Find("Panel/NekoShake"));
                ani.GetComponent<RectTransform>().localScale = new Vector3(100f, 100f);
                ani.name = "Default_FluidNeko_Ani_" + i;
                FluidNekoController fluidNeko = ani.AddComponent<FluidNekoController>();
                fluidNeko.Init(i);

                _fluidNekoList.Add(ani);
            }
        }
    }

    /// <summary>
    /// InitUI runs before InitLanguage, so the star info text is built after the progress has been
    /// read.
    /// </summary>
    void Start()
    {
        NLOG.Nlog("MenuSceneController", "Start", string.Empty);

        InitUI();
        InitLanguage();

        // Grants the bonus when the define is missing or stored as zero; the define check comes
        // first, so the parse is skipped when the define is missing. A non-numeric stored value
        // would make int.Parse throw.
        if (!DefineManager.Instance().IsDefine(DefineType.ADD_BONUS_COLORBOMB_ONE) || int.Parse(DefineManager.Instance().GetDefine(DefineType.ADD_BONUS_COLORBOMB_ONE).ToString()) == 0)
        {
            UserData.Get.AddBonusColorBomb();
        }
    }

    /// <summary>
    /// Draws all stage buttons from saved progress, then takes the first matching case in an
    /// if/else chain to decide scroll position, animations and popups. Slot unlocking runs at the
    /// end whichever branch ran.
    /// </summary>
    private void InitUI()
    {
        NLOG.Nlog("MenuSceneController", "InitUI", "Start");

        _achievementButton.onClick.AddListener(() =>
        {
            // When not signed in, the handler tries to sign in first and opens the achievements
            // view only on success; a failed sign-in does nothing.
            if (!Social.localUser.authenticated)
            {
                Social.localUser.Authenticate((bool success) =>
                {
                    if (success)
                    {
                        GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
                    }
                });
            }
            else
            {
                GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
            }
        });

        _achievementButton.gameObject.SetActive(true);

        // Fills the heart labels right away instead of waiting up to one second for the first
        // Update tick.
        RefreshHeartTimer();

        // Reservation
        if (UserData.Get.GetLastStageIndex() >= 5 && !UserData.Get.IsReservationDate())
        {
            transform.Find("Panel/Reservation_Gift").gameObject.SetActive(true);
        }
        else
        {
            transform.Find("Panel/Reservation_Gift").gameObject.SetActive(false);
        }

        // The total is the stage count across all pages times three stars each.
        _starText.text = UserData.Get.CurrentStar() + " / " + (Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT * 3);

        // Every GetLastStageIndex read below happens after this call, so the drawing uses the
        // value as it stands afterwards.
        UserData.Get.SetLastStageIndex();

        // GetLastStageIndex acts as the count of cleared stages: buttons below it show as cleared,
        // the button at it as current, and buttons above it as locked. For example, a value of 7
        // marks buttons 0 to 6 cleared, button 7 (stage 8) current, and the rest locked.
        for (int i = 0; i < _stageObjectList.Count; i++)
        {
            GameObject obj = _stageObjectList[i].gameObject;
            // Outline is reset on every button first, so only the current stage ends up with it.
            obj.transform.Find("Outline").gameObject.SetActive(false);
            if (UserData.Get.GetLastStageIndex() > i)
            {
                // The star count itself indexes StageSprite, so the sprite order must match the
                // star values.
                obj.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[UserData.Get.GetClearStageStar(i)];
                obj.transform.Find("Image").GetComponent<Image>().SetNativeSize();
                obj.transform.Find("Text").gameObject.SetActive(false);
                obj.transform.Find("Text_Play").gameObject.SetActive(false);
                obj.transform.Find("Text_Clear").gameObject.SetActive(true);
            }
            else if (UserData.Get.GetLastStageIndex() == i)
            {
                // The final button gets the plain current look even when its stage number is a
                // multiple of 15, so no box is shown on it.
                if (i == _stageObjectList.Count - 1)
                {
                    obj.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[(int)StageButtonType.CURRENT];
                    obj.transform.Find("Image").GetComponent<Image>().SetNativeSize();
                    obj.transform.Find("Text").gameObject.SetActive(false);
                    obj.transform.Find("Text_Play").gameObject.SetActive(true);
                    obj.transform.Find("Text_Clear").gameObject.SetActive(false);
                    obj.transform.Find("Outline").gameObject.SetActive(true);
                }
                else if (i == 4 || (i + 1) % 15 == 0)
                {
                    obj.transform.Find("Item_NekoBox").gameObject.SetActive(true);

                    obj.transform.Find("Image").gameObject.SetActive(false);
                    obj.transform.Find("Text").gameObject.SetActive(false);
                    obj.transform.Find("Text_Clear").gameObject.SetActive(false);
                    obj.transform.Find("Text_Play").gameObject.SetActive(false);
                }
                else
                {
                    obj.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[(int)StageButtonType.CURRENT];
                    obj.transform.Find("Image").GetComponent<Image>().SetNativeSize();
                    obj.transform.Find("Text").gameObject.SetActive(false);
                    obj.transform.Find("Text_Play").gameObject.SetActive(true);
                    obj.transform.Find("Text_Clear").gameObject.SetActive(false);
                    obj.transform.Find("Outline").gameObject.SetActive(true);
                }
            }
            else
            {
                if (i == _stageObjectList.Count - 1)
                {
                    obj.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[(int)StageButtonType.LOCK];
                    obj.transform.Find("Image").GetComponent<Image>().SetNativeSize();
                    obj.transform.Find("Text").gameObject.SetActive(true);
                    obj.transform.Find("Text_Play").gameObject.SetActive(false);
                    obj.transform.Find("Text_Clear").gameObject.SetActive(false);
                }
                else if (i == 4 || (i + 1) % 15 == 0)
                {
                    obj.transform.Find("Item_NekoBox").gameObject.SetActive(true);
                    obj.transform.Find("Image").gameObject.SetActive(false);
                    obj.transform.Find("Text").gameObject.SetActive(false);
                    obj.transform.Find("Text_Clear").gameObject.SetActive(false);
                    obj.transform.Find("Text_Play").gameObject.SetActive(false);
                }
                else
                {
                    obj.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[(int)StageButtonType.LOCK];
                    obj.transform.Find("Image").GetComponent<Image>().SetNativeSize();
                    obj.transform.Find("Text").gameObject.SetActive(true);
                    obj.transform.Find("Text_Play").gameObject.SetActive(false);
                    obj.transform.Find("Text_Clear").gameObject.SetActive(false);
                }
            }
        }

        // With nothing cleared yet, only the scroll position and the event popup are set up.
        if (UserData.Get.GetLastStageIndex() == 0)
        {
            InitScrollViewPosition();

            // Event
            if (ImageBannerManager.GetSharedInstance().IsOpenDate() && ImageBannerManager.GetSharedInstance().IsAnnouncementOpen())
            {
                transform.Find("Panel/TV_EVENT_POPUP").gameObject.SetActive(true);
            }
        }
        else if (UserData.Get.GetLastStageIndex() == Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT && !UserData.Get.GetClearNewStage())
        {
            InitScrollViewPosition();

            // Event
            if (ImageBannerManager.GetSharedInstance().IsOpenDate() && ImageBannerManager.GetSharedInstance().IsAnnouncementOpen())
            {
                transform.Find("Panel/TV_EVENT_POPUP").gameObject.SetActive(true);
            }
        }
        else if (UserData.Get.GetClearNewStage())
        {
            int stageIndex = UserData.Get.GetLastStageIndex() - 1;
            int lastStageIndex = UserData.Get.GetLastStageIndex();

            Button stage = _stageObjectList[stageIndex];
            // Here lastStageIndex is the stage number of the just-cleared button, so this test
            // picks the same box stages as Awake.
            if (lastStageIndex == 5 || lastStageIndex % 15 == 0)
            {
                stage.transform.Find("Item_NekoBox").gameObject.SetActive(true);

                stage.transform.Find("Image").gameObject.SetActive(false);
                stage.transform.Find("Text").gameObject.SetActive(false);
                stage.transform.Find("Text_Clear").gameObject.SetActive(false);
                stage.transform.Find("Text_Play").gameObject.SetActive(false);
            }
            else
            {
                stage.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[(int)StageButtonType.CURRENT];
                stage.transform.Find("Image").GetComponent<Image>().SetNativeSize();
                stage.transform.Find("Text").gameObject.SetActive(false);
                stage.transform.Find("Text_Play").gameObject.SetActive(true);
                stage.transform.Find("Text_Clear").gameObject.SetActive(false);
                stage.transform.Find("Outline").gameObject.SetActive(true);
            }

            // Once the ad view count has reached the play count, the banner is shown and music
            // muted. The clear sequence is then held back until OffAdBanner runs.
            if (UserData.Get.GetAdViewCount() > 0 && UserData.Get.GetAdViewCount() <= UserData.Get.GetAdPlayCount())
            {
                AudioPlayManager.GetSharedInstance().BGMMute(true);
                transform.Find("Panel/POPUP_BANNER").gameObject.SetActive(true);
                AdmobManager.Get.SetOnOffBanner(true);
            }
            else
            {
                // isPass is true when the cleared stage was the last on its page, so the next
                // stage sits on the next page. For example, with 15 per page and an index of 30,
                // the view starts on page 1, and the coroutine moves it to page 2.
                bool isPass = lastStageIndex % Constants.MAX_STAGE_COUNT == 0 ? true : false;
                // At the very last stage there is no next page, so isPass is forced false.
                if (UserData.Get.GetLastStageIndex() == Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT)
                {
                    isPass = false;
                }

                InitScrollViewPosition(isPass);

                StartCoroutine(CheckClearStageDirection(isPass));
            }
        }
        else if (UserData.Get.GetClearNewStar())
        {
            // GetCurrentStageIndex is treated as a one-based stage number here, hence the - 1 to
            // reach the list index.
            Button stage = _stageObjectList[UserData.Get.GetCurrentStageIndex() - 1];
            stage.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[UserData.Get.GetClearPrevStar()];
            stage.transform.Find("Image").GetComponent<Image>().SetNativeSize();
            stage.transform.Find("Text").gameObject.SetActive(false);
            stage.transform.Find("Text_Play").gameObject.SetActive(false);
            stage.transform.Find("Text_Clear").gameObject.SetActive(true);
            stage.transform.Find("Outline").gameObject.SetActive(false);

            InitScrollViewPosition();

            StartCoroutine(CheckNewStarClearStageDirection());
        }
        // 리플레이
        else if (UserData.Get.GetRetry())
        {
            InitScrollViewPosition();
            // The stage panel for the retried stage opens directly over the lobby.
            StagePanelController.InstanceStage(transform, UserData.Get.GetRetryStageIndex());
        }
        else
        {
            InitScrollViewPosition();

            if (UserData.Get.GetAdViewCount() > 0 && UserData.Get.GetAdViewCount() <= UserData.Get.GetAdPlayCount())
            {
                AudioPlayManager.GetSharedInstance().BGMMute(true);
                transform.Find("Panel/POPUP_BANNER").gameObject.SetActive(true);
                AdmobManager.Get.SetOnOffBanner(true);
            }

            if (ImageBannerManager.GetSharedInstance().IsOpenDate() && ImageBannerManager.GetSharedInstance().IsAnnouncementOpen())
            {
                transform.Find("Panel/TV_EVENT_POPUP").gameObject.SetActive(true);
            }
        }

        // The new-character badge is shown whenever this define exists; NewNekoNotiOff removes the
        // define to clear it.
        if (DefineManager.Instance().IsDefine(DefineType.NEKO_NOTI_COUNT))
        {
            NewNekoNotiOn();
        }

        // Each slot whose star threshold is met is opened on every InitUI run, including slots
        // that are already open.
        for (int i = 0; i < Constants.MAX_UNLOCK_SLOT_COUNT; i++)
        {
            if (UserData.Get.CurrentStar() >= Constants.OPEN_SLOT_STAR_COUNT[i])
            {
                UserData.Get.OpenSlot(i);
            }
        }
    }

    // 배너 창 닫기
    private void OffAdBanner()
    {
        // Hides the banner, restores music to the player's BGM setting rather than simply
        // unmuting, and resets the ad play count. It then runs the clear sequence that InitUI held
        // back, using the same isPass rule.
        AdmobManager.Get.SetOnOffBanner(false);
        transform.Find("Panel/POPUP_BANNER").gameObject.SetActive(false);
        AudioPlayManager.GetSharedInstance().BGMMute(!SystemData.Get.GetBGM());
        UserData.Get.ClearAdPlayCount();
        // 클리어 했다면
        if (UserData.Get.GetClearNewStage())
        {
            int lastStageIndex = UserData.Get.GetLastStageIndex();
            bool isPass = lastStageIndex % Constants.MAX_STAGE_COUNT == 0 ? true : false;

            if (UserData.Get.GetLastStageIndex() == Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT)
            {
                isPass = false;
            }
            InitScrollViewPosition(isPass);
            StartCoroutine(CheckClearStageDirection(isPass));
        }
    }

    // ScrollView 시작 지점 이동 : 시작시 현재 스테이지 위치의 페이지로 이동
    private void InitScrollViewPosition(bool isNewStage = false)
    {
        // Integer division gives the page of the next playable stage. With 15 per page, index 7
        // gives page 0 (pos 0) and index 15 gives page 1 (pos -750).
        int pos = UserData.Get.GetLastStageIndex() / Constants.MAX_STAGE_COUNT * -750;
        // Adding 750 steps back one page: for a page-ending clear this keeps the just-cleared
        // stage in view, and at full completion it turns the page count into the last valid page.
        if (isNewStage || UserData.Get.GetLastStageIndex() == Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT)
        {
            pos += 750;
        }
        _stageScrollRectTransform.anchoredPosition = new Vector2(pos, _stageScrollRectTransform.anchoredPosition.y);

        // After moving the content, _minStageMapNum is recomputed as the page whose world x is
        // nearest the centre marker. The first page wins a tie. Without this, Update would lerp
        // back to the old page.
        for (int i = 0; i < _mapObjectList.Count; i++)
        {
            _distance[i] = Mathf.Abs(_centerRectTransform.transform.position.x - _mapObjectList[i].transform.position.x);
        }

        float minDistance = Mathf.Min(_distance);
        for (int i = 0; i < _mapObjectList.Count; i++)
        {
            if (minDistance == _distance[i])
            {
                _minStageMapNum = i;
                break;
            }
        }
    }

    /// <summary>
    /// Plays the new-star sequence for a replayed stage: effect, then a sound matching the star
    /// count, then the new sprite, and finally the flag is cleared.
    /// </summary>
    private IEnumerator CheckNewStarClearStageDirection()
    {
        // A zero-second wait still resumes on a later frame, so the effect is spawned after InitUI
        // has returned.
        yield return new WaitForSeconds(0f);
        Button stage = _stageObjectList[UserData.Get.GetCurrentStageIndex() - 1];

        GameObject obj = Instantiate(Resources.Load(Constants.STAGE_CLEAR_FX_PATH)) as GameObject;
        obj.transform.SetParent(stage.transform);
        obj.transform.localScale = Vector3.one;
        obj.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;

        yield return new WaitForSeconds(0.8f);
        // A star count outside 1 to 3 plays no sound, but the sprite swap below still happens.
        if (UserData.Get.GetClearStageStar(UserData.Get.GetCurrentStageIndex() - 1) == 1)
        {
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.CLEAR_CAT_FOOT_1);
        }
        else if (UserData.Get.GetClearStageStar(UserData.Get.GetCurrentStageIndex() - 1) == 2)
        {
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.CLEAR_CAT_FOOT_2);
        }
        else if (UserData.Get.GetClearStageStar(UserData.Get.GetCurrentStageIndex() - 1) == 3)
        {
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.CLEAR_CAT_FOOT_3);
        }

        yield return new WaitForSeconds(0.2f);
        stage.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[UserData.Get.GetClearStageStar(UserData.Get.GetCurrentStageIndex() - 1)];
        stage.transform.Find("Image").GetComponent<Image>().SetNativeSize();
        stage.transform.Find("Image").gameObject.SetActive(true);
        stage.transform.Find("Text").gameObject.SetActive(false);
        stage.transform.Find("Text_Play").gameObject.SetActive(false);
        stage.transform.Find("Text_Clear").gameObject.SetActive(true);
        stage.transform.Find("Outline").gameObject.SetActive(false);

        // As at the end of the new-stage animation, the flag is cleared once the stars are shown.
        UserData.Get.SetClearNewStar(false, 0);
    }

    // Next Level Stage Open -> StartCoroutine(CheckClearStageDirection());
    private IEnumerator CheckClearStageDirection(bool isPass)
    {
        yield return new WaitForSeconds(0f);
        Button stage = _stageObjectList[UserData.Get.GetLastStageIndex() - 1];
        stage.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[(int)StageButtonType.CURRENT];
        stage.transform.Find("Image").GetComponent<Image>().SetNativeSize();
        stage.transform.Find("Text").gameObject.SetActive(false);
        stage.transform.Find("Text_Play").gameObject.SetActive(true);
        stage.transform.Find("Text_Clear").gameObject.SetActive(false);
        stage.transform.Find("Outline").gameObject.SetActive(true);

        GameObject obj = Instantiate(Resources.Load(Constants.STAGE_CLEAR_FX_PATH)) as GameObject;
        obj.transform.SetParent(stage.transform);
        obj.transform.localScale = Vector3.one;
        obj.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;

        // The guard keeps the final clear from indexing one past the end of the button list.
        if (UserData.Get.GetLastStageIndex() < Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT)
        {
            Button nextStageObject = _stageObjectList[UserData.Get.GetLastStageIndex()];
            nextStageObject.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[(int)StageButtonType.LOCK];
            nextStageObject.transform.Find("Image").GetComponent<Image>().SetNativeSize();
            nextStageObject.transform.Find("Text").gameObject.SetActive(true);
            nextStageObject.transform.Find("Text_Play").gameObject.SetActive(false);
            nextStageObject.transform.Find("Text_Clear").gameObject.SetActive(false);
            nextStageObject.transform.Find("Outline").gameObject.SetActive(false);
        }

        yield return new WaitForSeconds(0.8f);
        if (UserData.Get.GetClearStageStar(UserData.Get.GetLastStageIndex() - 1) == 1)
        {
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.CLEAR_CAT_FOOT_1);
        }
        else if (UserData.Get.GetClearStageStar(UserData.Get.GetLastStageIndex() - 1) == 2)
        {
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.CLEAR_CAT_FOOT_2);
        }
        else if (UserData.Get.GetClearStageStar(UserData.Get.GetLastStageIndex() - 1) == 3)
        {
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.CLEAR_CAT_FOOT_3);
        }

        yield return new WaitForSeconds(0.2f);
        // When the cleared stage was a box stage, the box is hidden so the star sprite under it
        // shows.
        if (UserData.Get.GetLastStageIndex() == 5 || UserData.Get.GetLastStageIndex() % 15 == 0)
        {
            stage.transform.Find("Item_NekoBox").gameObject.SetActive(false);
        }

        stage.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[UserData.Get.GetClearStageStar(UserData.Get.GetLastStageIndex() - 1)];
        stage.transform.Find("Image").GetComponent<Image>().SetNativeSize();
        stage.transform.Find("Image").gameObject.SetActive(true);
        stage.transform.Find("Text").gameObject.SetActive(false);
        stage.transform.Find("Text_Play").gameObject.SetActive(false);
        stage.transform.Find("Text_Clear").gameObject.SetActive(true);
        stage.transform.Find("Outline").gameObject.SetActive(false);

        // For a page-ending clear, _minStageMapNum is bumped mid-sequence so Update scrolls to the
        // next page before the next stage turns current.
        if (isPass)
        {
            yield return new WaitForSeconds(0.5f);
            _minStageMapNum++;
            yield return new WaitForSeconds(0.2f);
        }
        else
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (UserData.Get.GetLastStageIndex() < Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT)
        {
            Button nextStageObject = _stageObjectList[UserData.Get.GetLastStageIndex()];
            nextStageObject.transform.Find("Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().StageSprite[(int)StageButtonType.CURRENT];
            nextStageObject.transform.Find("Image").GetComponent<Image>().SetNativeSize();
            nextStageObject.transform.Find("Text").gameObject.SetActive(false);
            nextStageObject.transform.Find("Text_Play").gameObject.SetActive(true);
            nextStageObject.transform.Find("Text_Clear").gameObject.SetActive(false);
            nextStageObject.transform.Find("Outline").gameObject.SetActive(true);
        }


        yield return new WaitForSeconds(0.1f);

        // The box at stage 15 * k opens character k + 1; for example, an index of 30 gives index
        // 2, which opens character 3.
        int index = UserData.Get.GetLastStageIndex() / 15;

        // 히든 상자
        if (UserData.Get.GetLastStageIndex() == 5)
        {
            PopupController.InstanceOpenHiddenCharacterBox(transform, 1, ProcessChangeFluidNekoAndTutorial);
            UserData.Get.OpenHiddenCharacter(1);

            // Noti Count
            int notiCount = int.Parse(DefineManager.Instance().GetDefine(DefineType.NEKO_NOTI_COUNT).ToString()) + 1;
            DefineManager.Instance().SetDefine(DefineType.NEKO_NOTI_COUNT, notiCount);

            NewNekoNotiOn();
        }
        // 리뷰
        else if (UserData.Get.GetLastStageIndex() == 9)
        {
            ReviewController.Instance(transform, OpenAppStore);
        }
        else if (UserData.Get.GetLastStageIndex() % 15 == 0 && !CheckHiddenCharacterBox())
        {
            PopupController.InstanceOpenHiddenCharacterBox(transform, index + 1, ProcessChangeFluidNekoAndTutorial);
            UserData.Get.OpenHiddenCharacter(index + 1);

            // Noti Count
            int notiCount = int.Parse(DefineManager.Instance().GetDefine(DefineType.NEKO_NOTI_COUNT).ToString()) + 1;
            DefineManager.Instance().SetDefine(DefineType.NEKO_NOTI_COUNT, notiCount);

            NewNekoNotiOn();
        }

        // Both flags are cleared only after the sequence, so the next InitUI does not replay it.
        UserData.Get.SetClearNewStage(false);
        UserData.Get.SetClearNewStar(false, 0);


        // Event
        if (ImageBannerManager.GetSharedInstance().IsOpenDate() && ImageBannerManager.GetSharedInstance().IsAnnouncementOpen())
        {
            yield return new WaitForSeconds(0.5f);
            transform.Find("Panel/TV_EVENT_POPUP").gameObject.SetActive(true);
        }


    }

    /// <summary>
    /// A true result means no box is opened. Indexes below 5 and exactly 300 return true and
    /// exactly 5 returns false. Otherwise the result is the ownership flag at (last - 1) / 15 + 2,
    /// which for a multiple of 15 is the same character that would be opened: index 30 gives 29 /
    /// 15 + 2 = 3.
    /// </summary>
    private bool CheckHiddenCharacterBox()
    {
        Debug.Log("MenuSceneController CheckHiddenCharacterBox : " + UserData.Get.GetLastStageIndex());
        if (UserData.Get.GetLastStageIndex() < 5)
        {
            return true;
        }
        else if (UserData.Get.GetLastStageIndex() == 5)
        {
            return false;
        }
        else if (UserData.Get.GetLastStageIndex() == 300)
        {
            return true;
        }
        else
        {
            int index = (UserData.Get.GetLastStageIndex() - 1) / 15;
            return UserData.Get.GetCharacter()[index + 2];
        }
    }

    /// <summary>
    /// Callback run after a box popup. It replaces the object in slot index + 1 with the now-owned
    /// character's prefab; stage 5 gives slot 1 and stage 30 gives slot 3. The first time it runs,
    /// it also starts the lobby tutorial and stores that it has been shown.
    /// </summary>
    private void ProcessChangeFluidNekoAndTutorial()
    {
        NLOG.Nlog("MenuSceneController", "ProcessChangeFluidNekoAndTutorial", string.Empty);
        int index = UserData.Get.GetLastStageIndex() / 15;
        // The old object is destroyed and a new one created in the same list slot, so slot
        // positions stay lined up with character indexes.
        GameObject oldFluidNeko = _fluidNekoList[index + 1];
        Destroy(oldFluidNeko);
        _fluidNekoList[index + 1] = Instantiate(MenuSpriteManager.GetSharedInstance().FluidAnimationNekoObject[index + 1]);
        _fluidNekoList[index + 1].transform.SetParent(transform.Find("Panel/NekoShake"));
        _fluidNekoList[index + 1].GetComponent<RectTransform>().localScale = new Vector3(100f, 100f);
        _fluidNekoList[index + 1].name = "FluidNeko_Ani_" + (index + 1);

        FluidNekoController fluidNeko = _fluidNekoList[index + 1].AddComponent<FluidNekoController>();
        fluidNeko.Init(index + 1);

        // 로비 튜토리얼
        if (int.Parse(DefineManager.Instance().GetDefine(DefineType.LOBBY_TUTORIAL).ToString()) == 0)
        {
            _tutorialObject.GetComponent<LobbyTutorialController>().InitUI();
            DefineManager.Instance().SetDefine(DefineType.LOBBY_TUTORIAL, 1);
        }
    }

    /// <summary>
    /// Does the same replacement for slot 0 only, using that character's prefab. It can be called
    /// from outside this class.
    /// </summary>
    public void ChangeFluidNeko()
    {
        NLOG.Nlog("MenuSceneController", "ChangeFluidNeko", string.Empty);
        GameObject oldFluidNeko = _fluidNekoList[0];
        Destroy(oldFluidNeko);
        _fluidNekoList[0] = Instantiate(MenuSpriteManager.GetSharedInstance().FluidAnimationNekoObject[0]);
        _fluidNekoList[0].transform.SetParent(transform.Find("Panel/NekoShake"));
        _fluidNekoList[0].GetComponent<RectTransform>().localScale = new Vector3(100f, 100f);
        _fluidNekoList[0].name = "FluidNeko_Ani_" + 0;

        FluidNekoController fluidNeko = _fluidNekoList[0].AddComponent<FluidNekoController>();
        fluidNeko.Init(0);
    }

    /// <summary>
    /// In the star info text, "@" is replaced with the current star count and "*" with the maximum.
    /// The font size is then chosen per language so each translation fits.
    /// </summary>
    public void InitLanguage()
    {
        SystemData.Get.SetLanguageByString(transform.Find("Panel/Panel_Top/STAR/INFO/Text").GetComponent<Text>(), SystemData.Get.GetLanguageString("Start_Info").Replace("@", UserData.Get.CurrentStar().ToString()).Replace("*", (Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT * 3).ToString()));

        if (SystemData.Get.GetLanguage() == LANGUAGE.KOREAN)
        {
            transform.Find("Panel/Panel_Top/STAR/INFO/Text").GetComponent<Text>().fontSize = 25;
        }
        else if (SystemData.Get.GetLanguage() == LANGUAGE.ENGLISH)
        {
            transform.Find("Panel/Panel_Top/STAR/INFO/Text").GetComponent<Text>().fontSize = 20;
        }
        else if (SystemData.Get.GetLanguage() == LANGUAGE.SPANISH)
        {
            transform.Find("Panel/Panel_Top/STAR/INFO/Text").GetComponent<Text>().fontSize = 19;
        }
        else if (SystemData.Get.GetLanguage() == LANGUAGE.CHINES_TRADITINAL)
        {
            transform.Find("Panel/Panel_Top/STAR/INFO/Text").GetComponent<Text>().fontSize = 18;
        }
        else
        {
            transform.Find("Panel/Panel_Top/STAR/INFO/Text").GetComponent<Text>().fontSize = 17;
        }

        // TOP
        SystemData.Get.SetLanguageByKey(_nativeAdObject.transform.Find("AdButton/Text").GetComponent<Text>(), "Setting_Link");

        // BOTTOM
        SystemData.Get.SetLanguageByKey(transform.Find("Panel/Panel_Bottom/Button_Animation/Text").GetComponent<Text>(), "Main_Feature");

        if (SystemData.Get.GetLanguage() == LANGUAGE.SPANISH)
        {
            transform.Find("Panel/Panel_Bottom/Button_Animation/Text").GetComponent<Text>().fontSize = 20;
        }
        else
        {
            transform.Find("Panel/Panel_Bottom/Button_Animation/Text").GetComponent<Text>().fontSize = 25;
        }
        SystemData.Get.SetLanguageByKey(transform.Find("Panel/Panel_Bottom/Button_Moregames/Text").GetComponent<Text>(), "Main_More");
        SystemData.Get.SetLanguageByKey(transform.Find("Panel/Panel_Bottom/Button_Neko/Text").GetComponent<Text>(), "Main_Character");
        SystemData.Get.SetLanguageByKey(transform.Find("Panel/Panel_Bottom/Button_Ads_Item/Text").GetComponent<Text>(), "Main_Gift");
        SystemData.Get.SetLanguageByKey(transform.Find("Panel/Panel_Bottom/Button_Setting/Text").GetComponent<Text>(), "Main_Setting");

        SystemData.Get.SetLanguageByKey(transform.Find("Panel/Tutorial_Lobby/Button_Neko/Text").GetComponent<Text>(), "Main_Character");

        SystemData.Get.SetLanguageByKey(transform.Find("Panel/Tutorial_Lobby/Tutorial_SpeachBubble/Set/Text").GetComponent<Text>(), "Tuto_Lobby01");


        // Shows the name of character index 1, the same index that stage 5 unlocks.
        SystemData.Get.SetLanguageByString(transform.Find("Panel/Tutorial_Lobby/Neko_Item_New/Text_Name").GetComponent<Text>(), UserData.Get.GetCharacterInfo()[1].GetName());
        SystemData.Get.SetLanguageByKey(transform.Find("Panel/Tutorial_Lobby/Neko_Item_New/Product/Text_Product").GetComponent<Text>(), "Cha_Make");

        Debug.Log("GetName : " + UserData.Get.GetCharacterInfo()[1].GetName());
    }

    /// <summary>
    /// Returns the heart icon's world-space position, read fresh each call.
    /// </summary>
    public Vector3 GetHeartPosition()
    {
        return transform.Find("Panel/Panel_Top/HEART/Image_ICON").position;
    }

    /// <summary>
    /// Opens the heart shop with RefreshHeartCount as its callback, so the label updates after a
    /// purchase.
    /// </summary>
    private void ProcessBuyHeart()
    {
        HeartShopController.InstancePresent(transform, RefreshHeartCount);
    }

    /// <summary>
    /// Below the cap the label shows "n / cap", at the cap it shows "MAX", above it only the
    /// surplus. For example, with a cap of 5, 7 hearts show "+2". Infinite hearts take priority
    /// over all three.
    /// </summary>
    public void RefreshHeartCount()
    {
        if (UserData.Get.GetInfinityHeart())
        {
            _heartText.text = "INFINITY";
        }
        else if (UserData.Get.CurrentHeart() < Constants.MAX_HEART_COUNT)
        {
            _heartText.text = UserData.Get.CurrentHeart() + " / " + Constants.MAX_HEART_COUNT;
        }
        else if (UserData.Get.CurrentHeart() == Constants.MAX_HEART_COUNT)
        {
            _heartText.text = "MAX";
        }
        else
        {
            _heartText.text = "+" + (UserData.Get.CurrentHeart() - Constants.MAX_HEART_COUNT);
        }
    }

    /// <summary>
    /// The badge shows how many presents remain and hides once the count reaches the maximum; its
    /// text is updated in both cases.
    /// </summary>
    public void RefreshAdNotiCount()
    {
        if (UserData.Get.GetPresentCount() >= Constants.MAX_PRESENT_COUNT)
        {
            transform.Find("Panel/Panel_Bottom/Button_Ads_Item/Noti").gameObject.SetActive(false);
        }
        else
        {
            transform.Find("Panel/Panel_Bottom/Button_Ads_Item/Noti").gameObject.SetActive(true);
        }

        transform.Find("Panel/Panel_Bottom/Button_Ads_Item/Noti/Text").GetComponent<Text>().text = (Constants.MAX_PRESENT_COUNT - UserData.Get.GetPresentCount()).ToString();
    }

    public void NewNekoNotiOn()
    {
        transform.Find("Panel/Panel_Bottom/Button_Neko/Noti").gameObject.SetActive(true);
    }

    public void NewNekoNotiOff()
    {
        transform.Find("Panel/Panel_Bottom/Button_Neko/Noti").gameObject.SetActive(false);
        DefineManager.Instance().RemoveDefine(DefineType.NEKO_NOTI_COUNT);
    }

    // StagePanelController StageInstance
    private void ProcessStageButton(Button btn)
    {
        // Skips the six-character "Stage_" prefix set in Awake. Any cleared stage or the next one
        // opens; with an index of 7, stages 1 to 8 respond and the rest ignore the press.
        int stageNum = int.Parse(btn.name.Substring(6));

        if (UserData.Get.GetLastStageIndex() + 1 >= stageNum)
        {
            StagePanelController.InstanceStage(transform, stageNum);
        }
    }

    // MenuController PopupInstance
    public void ProcessBottomMenu(MenuType type)
    {
        if (type == MenuType.ANIMATION)
        {
            PopupController.InstanceAnimation(transform);
        }
        else if (type == MenuType.MORE_GAMES)
        {
            // 더 많은 게임 패널
            Application.OpenURL("https://apps.example/store/apps/dev?id=0000000000000000000");
        }
        else if (type == MenuType.CHARACTER)
        {
            // 네코 패널
            CharacterPanelController.InstanceNeko(transform);
        }
        else if (type == MenuType.GIFT)
        {
            // 아이템 패널
            PresentPanelController.InstancePresent(transform);
        }
        else if (type == MenuType.SETTING)
        {
            SettingPanelController.Get.Open();
        }

    }

    // Native Ad
    public void MoveNativeAd(bool intoParent, Transform parent)
    {
        if (intoParent)
        {
            _nativeAdObject.transform.SetParent(parent);
            _nativeAdObject.transform.localScale = Vector3.one;
            _nativeAdObject.transform.SetSiblingIndex(5);
            _nativeAdObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 120f);
            _nativeAdObject.GetComponent<Canvas>().sortingOrder = 11;
        }
        else
        {
            _nativeAdObject.transform.SetParent(transform.Find("Panel"));
            _nativeAdObject.transform.localScale = Vector3.one;
            _nativeAdObject.transform.SetSiblingIndex(5);
            _nativeAdObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            _nativeAdObject.GetComponent<Canvas>().sortingOrder = 5;
        }
    }

    // Stage Scroll View
    private void LerpToStageMap(int position)
    {
        // Each frame the content covers deltaTime * 10 of its remaining distance, roughly a sixth
        // at 60 fps, so it eases out. Lerp clamps t to 1, so a very slow frame snaps it straight
        // to the target.
        float xLerp = Mathf.Lerp(_stageScrollRectTransform.anchoredPosition.x, position, Time.deltaTime * 10f);
        Vector2 newPosition = new Vector2(xLerp, _stageScrollRectTransform.anchoredPosition.y);
        _stageScrollRectTransform.anchoredPosition = newPosition;
    }

    /// <summary>
    /// While _isDragging is true, Update stops easing so the drag alone moves the content.
    /// </summary>
    public void StartDrag()
    {
        _isDragging = true;
        startPos = _stageScrollRectTransform.localPosition;
    }

    /// <summary>
    /// A move of more than 100 units to the left advances one page, capped at the last page; more
    /// than 100 to the right goes back one, floored at 0. Shorter drags leave the page unchanged,
    /// so Update eases the content back.
    /// </summary>
    public void EndDrag()
    {
        endPos = _stageScrollRectTransform.localPosition;
        if (startPos.x - endPos.x > 0)
        {
            if (Mathf.Abs(startPos.x - endPos.x) > 100f)
            {
                _minStageMapNum = Mathf.Min(Constants.MAX_MAP_PAGE_COUNT - 1, _minStageMapNum + 1);
                AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.MAP_SWIPE);
            }
        }
        else
        {
            if (Mathf.Abs(startPos.x - endPos.x) > 100f)
            {
                _minStageMapNum = Mathf.Max(0, _minStageMapNum - 1);
                AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.MAP_SWIPE);
            }
        }
        _isDragging = false;
    }

    // Stage Update Map, Heart Timer
    void Update()
    {
        if (!_isDragging)
        {
            // The target is the page index times -750, the same sign convention as
            // InitScrollViewPosition.
            LerpToStageMap(_minStageMapNum * -_stageMapDistance);
        }

        heartTime += Time.deltaTime;
        if (heartTime > 1f)
        {
            // Subtracting 1 instead of resetting keeps the leftover time, so ticks average one per
            // second.
            heartTime -= 1f;
            RefreshHeartTimer();
        }

        // Back Key
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ProcessBackButton();
        }

        // Device tilt drives the physics characters on screen.
        Physics2D.gravity = Input.acceleration.normalized * gravityScale;
        // On the press frame the object is only shown; it starts following the pointer from the
        // next frame.
        if (Input.GetMouseButtonDown(0))
        {
            _fluidTouchObj.gameObject.SetActive(true);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            _fluidTouchObj.gameObject.SetActive(false);
        }
        else if (_fluidTouchObj.gameObject.activeInHierarchy)
        {
            // The canvas is laid out 1334 high, so a screen offset from the centre is divided by
            // the screen's height over 1334 to give canvas units.
            float ratio = Screen.height / 1334f;
            // Both axes use the height ratio. For example, on a 2668-pixel-tall screen the ratio
            // is 2, so a pointer 200 pixels right of centre gives x = 100.
            _fluidTouchObj.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2((Input.mousePosition.x - Screen.width * 0.5f) / ratio, (Input.mousePosition.y - Screen.height * 0.5f) / ratio);
        }
    }

    /// <summary>
    /// Refreshes the heart display every second. When infinite hearts have expired it ends them and
    /// switches back to the normal display; when a finite refill is due it grants the hearts
    /// earned. It finishes by redrawing the count label.
    /// </summary>
    public void RefreshHeartTimer()
    {
        if (UserData.Get.GetInfinityHeart())
        {
            _normalObject.SetActive(false);
            _infinityObject.SetActive(true);

            // Expiry is handed to UserData, then the normal heart group is shown again in the same
            // tick.
            if (DateTime.Compare(DateTime.Now, UserData.Get.GetInfinityHeartTime()) >= 0)
            {
                UserData.Get.InfinityTimeOver();
                _normalObject.SetActive(true);
                _infinityObject.SetActive(false);
            }
            else
            {
                TimeSpan gapTime = UserData.Get.GetInfinityHeartTime() - DateTime.Now;
                // Only the Hours component is shown, so any whole days in the remaining time do
                // not appear.
                _infinityTimerText.text = string.Format("{0:00}", gapTime.Hours) + ":" + string.Format("{0:00}", gapTime.Minutes) + ":" + string.Format("{0:00}", gapTime.Seconds);
            }
        }
        else
        {
            _normalObject.SetActive(true);
            _infinityObject.SetActive(false);

            if (UserData.Get.CurrentHeart() >= Constants.MAX_HEART_COUNT)
            {
                _heartTimerText.gameObject.SetActive(false);
            }
            else
            {
                _heartTimerText.gameObject.SetActive(true);

                // GetHeartTime holds the next refill moment. Once it has passed, one heart is
                // added for the due refill plus one for each further 30 minutes, and the moment
                // moves forward by that many periods. For example, due 10:00 and now 11:05 gives
                // 65 / 30 = 2, plus 1 = 3 hearts, with the next refill at 11:30.
                if (DateTime.Compare(UserData.Get.GetHeartTime(), DateTime.Now) <= 0)
                {
                    TimeSpan elapsedTime = DateTime.Now - UserData.Get.GetHeartTime();
                    int addHeartPeriod = (int)elapsedTime.TotalMinutes / 30;
                    addHeartPeriod += 1;
                    UserData.Get.AddHeartFromTime(addHeartPeriod);
                    UserData.Get.SetHeartTime(UserData.Get.GetHeartTime().AddMinutes(addHeartPeriod * 30));
                    // A fixed placeholder until the next tick computes the real remaining time.
                    _heartTimerText.text = "29:59";
                    if (UserData.Get.CurrentHeart() >= Constants.MAX_HEART_COUNT)
                    {
                        _heartTimerText.gameObject.SetActive(false);
                    }
                }
                else
                {
                    TimeSpan gapTime = UserData.Get.GetHeartTime() - DateTime.Now;
                    // Only minutes and seconds are shown, matching the 30-minute refill period.
                    _heartTimerText.text = string.Format("{0:00}", gapTime.Minutes) + ":" + string.Format("{0:00}", gapTime.Seconds);
                }
            }
        }

        RefreshHeartCount();
    }

    private void OpenAppStore()
    {
        Application.OpenURL("https://apps.example/store/apps/details?id=com.example.app");
    }

    private void ProcessBackButton()
    {
        // While a purchase is in progress the back key is ignored entirely.
        if (UnityInAppPurchaseManager.GetSharedInstance().GetIsPurchase())
        {
            return;
        }
        else if (transform.Find("Panel/POPUP_BANNER").gameObject.activeInHierarchy)
        {
            OffAdBanner();
        }
        else if (transform.Find("Panel/Panel_Top/STAR/INFO").gameObject.activeInHierarchy)
        {
            transform.Find("Panel/Panel_Top/STAR/INFO").gameObject.SetActive(false);
        }
        else if (PopupController.GetInstance() != null)
        {
            PopupController.GetInstance().Close();
        }
        else if (StagePanelController.GetInstance() != null)
        {
            StagePanelController.GetInstance().Close();
        }
        else if (CharacterPanelController.GetInstance() != null)
        {
            // Inside the character panel, an open change-character view closes first.
            if (ChangeCharacterController.GetInstance() != null)
            {
                ChangeCharacterController.GetInstance().Close();
            }
            else
            {
                CharacterPanelController.GetInstance().Close();
            }
        }
        else if (PresentPanelController.GetInstance() != null)
        {
            PresentPanelController.GetInstance().ProcessClose();
        }
        else if (SettingPanelController.GetInstance() != null)
        {
            // Inside settings, the web view or the how-to-play view closes before the settings
            // panel itself.
            if (WebviewManager.GetInstance() != null)
            {
                WebviewManager.Get.ProcessClose();
            }
            else if (HowToPlay.GetInstance() != null)
            {
                HowToPlay.GetInstance().ProcessClose();
            }
            else
            {
                SettingPanelController.Get.ProcessClose();
            }
        }
        else if (HeartShopController.GetInstance() != null)
        {
            HeartShopController.GetInstance().ProcessClose();
        }
        else if (transform.Find("Panel/TV_EVENT_POPUP").gameObject.activeInHierarchy)
        {
            transform.Find("Panel/TV_EVENT_POPUP").GetComponent<ImagePopupManager>().ProcessClose();
        }
        else
        {
            PopupController.Instance(transform, PopupType.APP_QUIT, AppQuit, null);
        }
    }

    /// <summary>
    /// Passed as the confirm callback of the quit popup.
    /// </summary>
    private void AppQuit()
    {
        Application.Quit();
    }
}
