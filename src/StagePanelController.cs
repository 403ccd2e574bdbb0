/*
 * Builds and runs the stage start popup. A static factory instantiates the popup prefab under a
 * parent, attaches this component and fills in the localized stage, mission and gauge text from
 * UserData. While the popup is open, the three start-item buttons either toggle an item's
 * selection or open a purchase popup, and the purchase callbacks refresh the displayed counts.
 * Pressing play either opens the heart shop or runs a timed heart sequence, which stores the
 * stage, the chosen items and the retry flag in UserData, then loads the game scene and destroys
 * the popup. One static reference tracks the most recently created popup and is cleared when that
 * popup is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class StagePanelController : MonoBehaviour
{
	/*
	 *  인스턴스 객체
	 */
	private static StagePanelController _instance = null;

	/// <summary>
	/// Creates a popup from the prefab at Constants.POPUP_STAGE_START_PATH, adds a new controller
	/// to it and initializes it for the given 1-based stage number. The static reference is
	/// overwritten, so after two calls GetInstance returns only the second popup.
	/// </summary>
	public static StagePanelController InstanceStage(Transform parent, int stageIndex) {
		GameObject obj = Instantiate(Resources.Load(Constants.POPUP_STAGE_START_PATH)) as GameObject;
		obj.transform.SetParent(parent);
		obj.transform.localScale = Vector3.one;
		// With stretched anchors, a zero sizeDelta and a zero local position make the popup fill
		// its parent's rect.
		obj.transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		obj.transform.GetComponent<RectTransform>().localPosition = Vector2.zero;

		// The class defines no Awake or Start, so the InitStageStart call right after AddComponent
		// is what sets up its fields and button listeners.
		_instance = obj.AddComponent<StagePanelController>();
		_instance.InitStageStart(stageIndex);

		return _instance;
	}

	/// <summary>
	/// Returns null before any popup is created and after the tracked popup is destroyed through
	/// Close or the start sequence.
	/// </summary>
	public static StagePanelController GetInstance() {
		return _instance;
	}

	/*
	 *  스테이지 번호
	 */
	private int _stageIndex = 1;

	/// <summary>
	/// Start-item selections for this popup. All start false and are handed to UserData when the
	/// game starts.
	/// </summary>
	private bool _isPlusBall = false;
	private bool _isStartBomb = false;
	private bool _isGuide = false;

	/*
	 *  프로그레스바에 필요한 만큼 남은 개수
	 */
	private int _gaugeCount = 0;

	/*
	 *  최초 시작 때, 동작이 필요한 UI
	 */
	private GameObject _rewardObj;
	private Image _gaugeImage;
	private Text _gaugeText;

	/*
	 *  게임시작 > 연출 여부
	 */
	private bool _isDirection = false;
	private Button _startButton;

	/// <summary>
	/// stageIndex is 1-based, which is why stage data is read at stageIndex - 1 (stage 1 reads
	/// entry 0).
	/// </summary>
	public void InitStageStart(int stageIndex)
	{
		Debug.Log("InitStageStart : " + stageIndex);
		Debug.Log("ClearStageList : " + UserData.Get._playerState.ClearStageList.Count);
		gameObject.GetComponent<Animation>().Play("Popup_Appear");
		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.POPUP);

		_stageIndex = stageIndex;

		// The flags are reset before the Image_Selected overlays are synced to them below, so
		// every new popup opens with no items chosen.
		_isPlusBall = false;
		_isStartBomb = false;
		_isGuide = false;

		// The '*' placeholder in the localized title is replaced by the stage number; for stage 12
		// it becomes '12'.
		SystemData.Get.SetLanguageByString(gameObject.transform.Find("Popup/Text_Title").GetComponent<Text>(),
			SystemData.Get.GetLanguageString("Start_StageNo").Replace("*", stageIndex.ToString()));
		SystemData.Get.SetLanguageByKey(gameObject.transform.Find("Popup/Text_MissionObject").GetComponent<Text>(), "Game_Mission");
		SystemData.Get.SetLanguageByKey(gameObject.transform.Find("Popup/Text_Bubble").GetComponent<Text>(), "Start_BubbleCount");

		// In Korean only, the bubble label is resized to 45 and centered. Other languages keep the
		// font size and alignment the Text already has.
		if (SystemData.Get.GetLanguage() == LANGUAGE.KOREAN)
		{
			gameObject.transform.Find("Popup/Text_Bubble").GetComponent<Text>().fontSize = 45;
			gameObject.transform.Find("Popup/Text_Bubble").GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
		}
		SystemData.Get.SetLanguageByString(gameObject.transform.Find("Popup/Text_BubbleCount").GetComponent<Text>(), UserData.Get.GetStageData(_stageIndex - 1).GetShotCount().ToString());
		// The icon is chosen by casting the stage's MISSION_TYPE to int and using it as an index
		// into MissionSprite, so that array must follow the enum's order.
		gameObject.transform.Find("Popup/Mission_Icon/Image (1)").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().MissionSprite[(int)UserData.Get.GetStageData(_stageIndex - 1).GetType()];
		// Only SCORE, BUCHAIKU, KOROCKE and QUESTION_BOX set a mission message. Any other type
		// leaves Text_MissionMessage unchanged.
		if (UserData.Get.GetStageData(_stageIndex - 1).GetType() == MISSION_TYPE.SCORE)
		{
			SystemData.Get.SetLanguageByKey(gameObject.transform.Find("Popup/Text_MissionMessage").GetComponent<Text>(), "Start_Stageinfo_1");
		}
		else if (UserData.Get.GetStageData(_stageIndex - 1).GetType() == MISSION_TYPE.BUCHAIKU)
		{
			SystemData.Get.SetLanguageByKey(gameObject.transform.Find("Popup/Text_MissionMessage").GetComponent<Text>(), "Start_Stageinfo_2");
		}
		else if (UserData.Get.GetStageData(_stageIndex - 1).GetType() == MISSION_TYPE.KOROCKE)
		{
			SystemData.Get.SetLanguageByKey(gameObject.transform.Find("Popup/Text_MissionMessage").GetComponent<Text>(), "Start_Stageinfo_3");
		}
		else if (UserData.Get.GetStageData(_stageIndex - 1).GetType() == MISSION_TYPE.QUESTION_BOX)
		{
			SystemData.Get.SetLanguageByKey(gameObject.transform.Find("Popup/Text_MissionMessage").GetComponent<Text>(), "Start_Stageinfo_4");
		}

		_rewardObj = gameObject.transform.Find("Popup/Gauge/Reward").gameObject;
		_gaugeImage = gameObject.transform.Find("Popup/Gauge/Image_GaugeFull").GetComponent<Image>();
		_gaugeText = gameObject.transform.Find("Popup/Gauge/Text (1)").GetComponent<Text>();

		// The gauge is driven by GetLastStageIndex: first a 5-stage segment, then a 10-stage one,
		// then 15-stage blocks. _gaugeCount ends as the number of stages still needed, or 0 when
		// the gauge is full.
		_gaugeCount = 0;
		if (UserData.Get.GetLastStageIndex() == 0) {
			SystemData.Get.SetLanguageByString(_gaugeText, "0 / 5");
			_gaugeImage.fillAmount = 0f;
			_gaugeCount = 5;
			SystemData.Get.SetLanguageByString(transform.Find("Popup/Text_Message").GetComponent<Text>(), SystemData.Get.GetLanguageString("Start_NextBox").Replace("*", _gaugeCount.ToString()));
		} else if (UserData.Get.GetLastStageIndex() > 0 && UserData.Get.GetLastStageIndex() < 5) {
			SystemData.Get.SetLanguageByString(_gaugeText, UserData.Get.GetLastStageIndex() + " / 5");
			// Example: a last index of 3 gives '3 / 5', a fill of 0.6 and 2 stages to go.
			_gaugeImage.fillAmount = (UserData.Get.GetLastStageIndex() % 5) * 0.2f;
			_gaugeCount = 5 - (UserData.Get.GetLastStageIndex() % 5);
			SystemData.Get.SetLanguageByString(transform.Find("Popup/Text_Message").GetComponent<Text>(), SystemData.Get.GetLanguageString("Start_NextBox").Replace("*", _gaugeCount.ToString()));	
		} else {
			// quotient and remainder place the last index within 15-stage blocks counted from 1.
			// For example, 30 gives quotient 1 and remainder 14, the end of the second block.
			// stageQuotient does the same for the stage being opened.
			int quotient = (UserData.Get.GetLastStageIndex() - 1) / 15;
			int remainder = (UserData.Get.GetLastStageIndex() - 1) % 15;
			int stageQuotient = (_stageIndex - 1) / 15;
			// For a last index of 5 to 14, stages above 5 show the 10-stage segment; a last index
			// of 8 gives '3 / 10', a fill of 0.3 and 7 to go. Stages 1 to 5 show their segment as
			// full, with character 1's name.
			if (UserData.Get.GetLastStageIndex() > 4 && UserData.Get.GetLastStageIndex() < 15) {
				if (_stageIndex > 5) {
					SystemData.Get.SetLanguageByString(_gaugeText, (UserData.Get.GetLastStageIndex() - 5) + " / 10");	
					_gaugeImage.fillAmount = ((UserData.Get.GetLastStageIndex() - 5) % 10) * 0.1f;
					_gaugeCount = 10 - ((UserData.Get.GetLastStageIndex() - 5) % 10);
					SystemData.Get.SetLanguageByString(transform.Find("Popup/Text_Message").GetComponent<Text>(), SystemData.Get.GetLanguageString("Start_NextBox").Replace("*", _gaugeCount.ToString()));
				} else {
					SystemData.Get.SetLanguageByString(_gaugeText, "5 / 5");	
					_gaugeImage.fillAmount = 1f;
					_gaugeCount = 0;
					SystemData.Get.SetLanguageByString(transform.Find("Popup/Text_Message").GetComponent<Text>(), SystemData.Get.GetLanguageString("Open_Box_Text1").Replace("*", UserData.Get.GetCharacterInfo(1).GetName()));	
				}
			} else if (stageQuotient == 19) {
				Debug.Log("else if ( stageQuotient == 19 )");
			} else if (remainder == 14) {
				if (stageQuotient <= quotient) {
					SystemData.Get.SetLanguageByString(_gaugeText, "15 / 15");	
					_gaugeImage.fillAmount = 1f;
					_gaugeCount = 0;
					SystemData.Get.SetLanguageByString(transform.Find("Popup/Text_Message").GetComponent<Text>(), SystemData.Get.GetLanguageString("Open_Box_Text1").Replace("*", UserData.Get.GetCharacterInfo(stageQuotient + 2).GetName()));		
				} else {
					SystemData.Get.SetLanguageByString(_gaugeText, (UserData.Get.GetLastStageIndex() % 15) + " / 15");	
					_gaugeImage.fillAmount = (UserData.Get.GetLastStageIndex() % 15) * 0.067f;
					_gaugeCount = 15 - (UserData.Get.GetLastStageIndex() % 15);
					SystemData.Get.SetLanguageByString(transform.Find("Popup/Text_Message").GetComponent<Text>(), SystemData.Get.GetLanguageString("Start_NextBox").Replace("*", _gaugeCount.ToString()));	
				}
			} else if (stageQuotient < quotient) {
				SystemData.Get.SetLanguageByString(_gaugeText, "15 / 15");	
				_gaugeImage.fillAmount = 1f;
				_gaugeCount = 0;
				SystemData.Get.SetLanguageByString(transform.Find("Popup/Text_Message").GetComponent<Text>(), SystemData.Get.GetLanguageString("Open_Box_Text1").Replace("*", UserData.Get.GetCharacterInfo(stageQuotient + 2).GetName()));	
			} else {
				SystemData.Get.SetLanguageByString(_gaugeText, (UserData.Get.GetLastStageIndex() % 15) + " / 15");	
				_gaugeImage.fillAmount = (UserData.Get.GetLastStageIndex() % 15) * 0.067f;
				_gaugeCount = 15 - (UserData.Get.GetLastStageIndex() % 15);
				SystemData.Get.SetLanguageByString(transform.Find("Popup/Text_Message").GetComponent<Text>(), SystemData.Get.GetLanguageString("Start_NextBox").Replace("*", _gaugeCount.ToString()));	
			}
		}

		SystemData.Get.SetLanguageByKey(transform.Find("Popup/Text_ItemInfo").GetComponent<Text>(), "Start_item");

		// Each item button shows the owned count from UserData and an Image_Selected overlay that
		// mirrors its flag, which is false at this point.
		Button plusBallButton = gameObject.transform.Find("Popup/START_ITEM_BUBBLE").GetComponent<Button>();
		SystemData.Get.SetLanguageByString(plusBallButton.transform.Find("Count/Text").GetComponent<Text>(), UserData.Get.GetCountPlusBall().ToString());
		plusBallButton.transform.Find("Image_Selected").gameObject.SetActive(_isPlusBall);

		SystemData.Get.SetLanguageByKey(plusBallButton.transform.Find("Text_ItemName").GetComponent<Text>(), "StartShop_3ball_Title");
		SystemData.Get.SetLanguageByKey(plusBallButton.transform.Find("Image_Use/Text_MissionMessage (1)").GetComponent<Text>(), "StartShop_Button_Use");

		Button startBombButton = gameObject.transform.Find("Popup/START_ITEM_BOMB").GetComponent<Button>();
		SystemData.Get.SetLanguageByString(startBombButton.transform.Find("Count/Text").GetComponent<Text>(), UserData.Get.GetCountStartBomb().ToString());
		startBombButton.transform.Find("Image_Selected").gameObject.SetActive(_isStartBomb);

		SystemData.Get.SetLanguageByKey(startBombButton.transform.Find("Text_ItemName").GetComponent<Text>(), "StartShop_Boom_Title");
		SystemData.Get.SetLanguageByKey(startBombButton.transform.Find("Image_Use/Text_MissionMessage (1)").GetComponent<Text>(), "StartShop_Button_Use");

		Button guideButton = gameObject.transform.Find("Popup/START_ITEM_GUIDE").GetComponent<Button>();
		SystemData.Get.SetLanguageByString(guideButton.transform.Find("Count/Text").GetComponent<Text>(), UserData.Get.GetCountGuide().ToString());
		guideButton.transform.Find("Image_Selected").gameObject.SetActive(_isGuide);

		SystemData.Get.SetLanguageByKey(guideButton.transform.Find("Text_ItemName").GetComponent<Text>(), "StartShop_Guide_Title");
		SystemData.Get.SetLanguageByKey(guideButton.transform.Find("Image_Use/Text_MissionMessage (1)").GetComponent<Text>(), "StartShop_Button_Use");

		_startButton = gameObject.transform.Find("Popup/Button_Play").GetComponent<Button>();
		// Taps do nothing while _isDirection is set by the heart sequence.
		_startButton.onClick.AddListener(() => {
			if (!_isDirection) {
				gameObject.transform.Find("Popup/Button_Play").GetComponent<Animation>().Play("Button_Reactor");
				AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
				ProcessStartButton();
			}
		});
		
		gameObject.transform.Find("Popup/Button_Close").GetComponent<Button>().onClick.AddListener(() => {	
			gameObject.transform.Find("Popup/Button_Close").GetComponent<Animation>().Play("Button_Reactor");	
			AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
			Close();
		});

		// Start items work only above stage 5. On stages 1 to 5 every Image under the three
		// buttons is tinted gray, and a tap opens the UNPREPARED_START_ITEM popup instead of
		// toggling the item.
		if (stageIndex > 5) {
			plusBallButton.onClick.AddListener(() => {
				plusBallButton.GetComponent<Animation>().Play("Button_Reactor");
				SetIsItem(ITEM_TYPE.PLUS_BALL, plusBallButton);
			});
			
			startBombButton.onClick.AddListener(() => {
				startBombButton.GetComponent<Animation>().Play("Button_Reactor");
				SetIsItem(ITEM_TYPE.START_BOMB, startBombButton);
			});
			
			guideButton.onClick.AddListener(() => {
				guideButton.GetComponent<Animation>().Play("Button_Reactor");
				SetIsItem(ITEM_TYPE.GUIDE, guideButton);
			});
		} else {
			foreach ( Image image in plusBallButton.GetComponentsInChildren<Image>() ) {
				image.color = Color.gray;
			}
			
			foreach ( Image image in startBombButton.GetComponentsInChildren<Image>() ) {
				image.color = Color.gray;
			}
			
			foreach ( Image image in guideButton.GetComponentsInChildren<Image>() ) {
				image.color = Color.gray;
			}

			plusBallButton.onClick.AddListener(() => {
				PopupController.Instance(transform, PopupType.UNPREPARED_START_ITEM);
			});

			startBombButton.onClick.AddListener(() => {
				PopupController.Instance(transform, PopupType.UNPREPARED_START_ITEM);
			});

			guideButton.onClick.AddListener(() => {
				PopupController.Instance(transform, PopupType.UNPREPARED_START_ITEM);
			});
		}

		// For stage numbers above MAX_STAGE_COUNT × MAX_MAP_PAGE_COUNT − 15, this overrides
		// whatever the gauge logic above produced with a full '15 / 15' and the Start_FoundBox
		// message.
		if (stageIndex > Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT - 15) {
			Debug.Log("if ( stageIndex > Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT )");
			_gaugeImage.fillAmount = 1f;
			_gaugeCount = 0;
			SystemData.Get.SetLanguageByString(_gaugeText, "15 / 15");
			SystemData.Get.SetLanguageByString(transform.Find("Popup/Text_Message").GetComponent<Text>(), SystemData.Get.GetLanguageString("Start_FoundBox"));
		}

		SystemData.Get.SetLanguageByKey(transform.Find("Popup/Button_Play/Text").GetComponent<Text>(), "Start_GameStart");
	}

	/*
	 *  아이템 버튼
	 */
	private void SetIsItem( ITEM_TYPE type, Button btn ) {
		// The same rule applies in all three branches. Selecting an item needs UserData to report
		// it usable, or else a purchase popup opens with RefreshItemCount for success and the
		// callbacks below for failure or cancel. Deselecting always works, because the check
		// applies only while the flag is false.
		if ( type == ITEM_TYPE.PLUS_BALL ) {
			if ( !_isPlusBall && !UserData.Get.UsePossiblePlusBall() ) {
				PopupController.InstanceBuyItem( transform, ITEM_TYPE.PLUS_BALL, RefreshItemCount, FailedCallBack, CancelCallBack );
			} else {
				// Each toggle also switches Text_ItemInfo between the item's description and the
				// generic Start_item text, and plays the on or off sound.
				_isPlusBall = !_isPlusBall;
				
				btn.transform.Find( "Image_Selected" ).gameObject.SetActive( _isPlusBall );

				if ( _isPlusBall )  {
					AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.ITEM_ON );
					SystemData.Get.SetLanguageByKey(transform.Find("Popup/Text_ItemInfo").GetComponent<Text>(), "StartShop_3ball_Text");
				} else {
					AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.ITEM_OFF );
					SystemData.Get.SetLanguageByKey(transform.Find("Popup/Text_ItemInfo").GetComponent<Text>(), "Start_item");
				}
			}
		} else if ( type == ITEM_TYPE.START_BOMB ) {
			if ( !_isStartBomb && !UserData.Get.UsePossibleStartBomb() ) {
				PopupController.InstanceBuyItem( transform, ITEM_TYPE.START_BOMB, RefreshItemCount, FailedCallBack, CancelCallBack );
			} else {
				_isStartBomb = !_isStartBomb;
				
				btn.transform.Find( "Image_Selected" ).gameObject.SetActive( _isStartBomb );
				
				if ( _isStartBomb )  {
					SystemData.Get.SetLanguageByKey(transform.Find("Popup/Text_ItemInfo").GetComponent<Text>(), "StartShop_Boom_Text");
					AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.ITEM_ON );
				} else {
					SystemData.Get.SetLanguageByKey(transform.Find("Popup/Text_ItemInfo").GetComponent<Text>(), "Start_item");
					AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.ITEM_OFF );
				}
			}
		} else if ( type == ITEM_TYPE.GUIDE ) {
			if ( !_isGuide && !UserData.Get.UsePossibleGuide() ) {
				PopupController.InstanceBuyItem( transform, ITEM_TYPE.GUIDE, RefreshItemCount, FailedCallBack, CancelCallBack );
			} else {
				_isGuide = !_isGuide;
				
				btn.transform.Find( "Image_Selected" ).gameObject.SetActive( _isGuide );
				
				if ( _isGuide )  {
					SystemData.Get.SetLanguageByKey(transform.Find("Popup/Text_ItemInfo").GetComponent<Text>(), "StartShop_Guide_Text");
					AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.ITEM_ON );
				} else {
					SystemData.Get.SetLanguageByKey(transform.Find("Popup/Text_ItemInfo").GetComponent<Text>(), "Start_item");
					AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.ITEM_OFF );
				}
			}
		}
	}

	/// <summary>
	/// On a failed purchase, hides the progress indicator at once, then shows the failure popup
	/// from a coroutine.
	/// </summary>
	private void FailedCallBack() {
		/*
		 *  구매실패시 인디케이터 종료
		 */
		ProgressController.GetInstance().Off();

		StartCoroutine( DelayFailedCallBack() );
	}

	/// <summary>
	/// WaitForSeconds(0) still suspends the coroutine until a later frame, so the ITEN_BUY_FAIL
	/// popup is created after the purchase callback has returned.
	/// </summary>
	private IEnumerator DelayFailedCallBack() {
		yield return new WaitForSeconds( 0 );
		PopupController.Instance( transform, PopupType.ITEN_BUY_FAIL, null );
	}

	/// <summary>
	/// Cancelling only hides the indicator; item counts and selections stay as they were.
	/// </summary>
	private void CancelCallBack() {
		ProgressController.GetInstance().Off();
	}

	/// <summary>
	/// Purchase success callback: re-reads all three counts and hides the indicator if one exists.
	/// Selection flags are not changed, so the player must tap again to select the bought item.
	/// </summary>
	public void RefreshItemCount() {
		Button plusBallButton = gameObject.transform.Find("Popup/START_ITEM_BUBBLE").GetComponent<Button>();
		SystemData.Get.SetLanguageByString(plusBallButton.transform.Find("Count/Text").GetComponent<Text>(), UserData.Get.GetCountPlusBall().ToString());

		Button startBombButton = gameObject.transform.Find("Popup/START_ITEM_BOMB").GetComponent<Button>();
		SystemData.Get.SetLanguageByString(startBombButton.transform.Find("Count/Text").GetComponent<Text>(), UserData.Get.GetCountStartBomb().ToString());

		Button guideButton = gameObject.transform.Find("Popup/START_ITEM_GUIDE").GetComponent<Button>();
		SystemData.Get.SetLanguageByString(guideButton.transform.Find("Count/Text").GetComponent<Text>(), UserData.Get.GetCountGuide().ToString());

        if (ProgressController.GetInstance() != null)
        {
            ProgressController.GetInstance().Off();
        }
	}

	/*
	 *  게임시작 버튼
	 */
	private void ProcessStartButton() {
		// Starting needs a usable heart. With one, the Image_NonClick blocker is shown and the
		// heart sequence runs; without one, the heart shop opens with RefreshHeartCount as its
		// callback.
		if ( UserData.Get.PossibleToUseItem( ITEM_TYPE.HEART ) ) {
			transform.Find( "Popup/Image_NonClick" ).gameObject.SetActive(true);
			StartCoroutine(HeartDirection());
		} else {
			HeartShopController.InstancePresent(transform, RefreshHeartCount);
		}
	}

	/// <summary>
	/// The sequence takes about 3.5 s. A heart effect flies from the menu's heart icon to the play
	/// button over 1 s and bursts. A loading screen then appears and UserData is written. After
	/// three loading sounds 0.5 s apart, the game scene is loaded.
	/// </summary>
	private IEnumerator HeartDirection() {
		// This is set before the first yield, so the play button ignores taps from this frame
		// onward.
		_isDirection = true;

		yield return new WaitForSeconds(0f);

		GameObject obj = Instantiate(Resources.Load(Constants.FX_HEART_USE_PATH)) as GameObject;
		// The effect is parented to the popup's parent, not to the popup, and is placed in world
		// space at the position MenuSceneController returns.
		obj.transform.SetParent(transform.parent);
		obj.transform.localScale = Vector3.one;
		obj.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		obj.transform.position = MenuSceneController.Get.GetHeartPosition();
		LeanTween.move(obj, transform.Find("Popup/Button_Play").position, 1f);

		yield return new WaitForSeconds(0.1f);

		AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.USE_HEART );

		yield return new WaitForSeconds(0.9f);

		// One second in, the 1 s tween has reached the button, so the Image and Move children are
		// hidden and Explosion is shown.
		obj.transform.Find("Set/Image").gameObject.SetActive(false);
		obj.transform.Find("Set/Move").gameObject.SetActive(false);
		obj.transform.Find("Set/Explosion").gameObject.SetActive(true);

		yield return new WaitForSeconds(1f);

		GameObject loading = Instantiate(Resources.Load(Constants.LOADING_PATH)) as GameObject;
		loading.transform.SetParent(MenuSceneController.Get.transform);
		loading.GetComponent<RectTransform>().localScale = Vector3.one;
		loading.GetComponent<RectTransform>().sizeDelta = Vector3.zero;
		loading.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;

		// These are stored before the scene loads: the 1-based stage index, the three item flags,
		// and a retry flag of false for this stage.
		UserData.Get.SetCurrentStageIndex(_stageIndex);
		UserData.Get.SetPlayItem(_isPlusBall, _isStartBomb, _isGuide);
		UserData.Get.SetRetry(false, _stageIndex);

		_isDirection = false;
		
		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.LOADING);
		yield return new WaitForSeconds(0.5f);
		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.LOADING);
		yield return new WaitForSeconds(0.5f);
		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.LOADING);
		yield return new WaitForSeconds(0.5f);
		SceneManager.Get.LoadScene(SceneType.SCENE_GAME);

		// The static reference is cleared here without checking which popup it points to.
		_instance = null;
		Destroy(gameObject);
	}

	/// <summary>
	/// Does nothing when no MenuSceneController exists.
	/// </summary>
	public void RefreshHeartCount()
	{
		if ( MenuSceneController.Get != null )
		{
			MenuSceneController.Get.RefreshHeartCount();
		}
	}

	/// <summary>
	/// Called by the close button. The object is destroyed 0.25 s after the disappear animation
	/// starts.
	/// </summary>
	public void Close()
	{
		GetComponent<Animation>().Play("Popup_Disappear");
		StartCoroutine(DelayDestroy());
	}

	private IEnumerator DelayDestroy() {
		yield return new WaitForSeconds(0.25f);
		// The reference is cleared only if it still points to this popup, so closing an older
		// popup leaves a newer popup's reference intact.
		if (_instance == this) _instance = null;
		Destroy(gameObject);
	}
}
