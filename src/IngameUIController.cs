/*
 * Drives the in-game HUD and its popups: pause, mission preview, stage clear, the continue offer,
 * game over and the three item shops. Start wires the fixed buttons, adjusts layout to the camera
 * and device, and fills item counts; the play logic then calls InitUIWithMap, MissionPreview,
 * UpdateScore, UpdateSkillGauge and the result views as the stage runs. Popups share two pieces of
 * global state, Time.timeScale and PlayManager's playable flag, and each popup that opens
 * registers a close action with BackButtonManager and removes it again on every other way out.
 * InitUIWithMap must run before UpdateScore, because it sets the score divisor. The first
 * FailedView shows the continue offer and every later one goes straight to game over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MinimalJson;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Public fields are serialized references set on the scene object. Much of the code also finds
/// children by hierarchy path, such as "Popup/Button_Pause", so renaming objects in the scene
/// breaks those Find calls at run time.
/// </summary>
public class IngameUIController : MonoBehaviour
{
	/// <summary>
	/// The preview is moved to world origin when shown, and Update only accepts a skip tap while
	/// its world x is exactly 0.
	/// </summary>
	public GameObject _missionPreview;
	public GameObject _clearView;
	public GameObject _continueView;
	public GameObject _gameoverView;
	public GameObject _ingameShopPlusShotView;
	public GameObject _ingameShopRainbowBombView;
	public GameObject _ingameShopWaterBombView;
	public GameObject _ingameShopSameSameBombView;
	public GameObject _pauseView;
	/// <summary>
	/// Fill amount runs from 0 to 1, set by UpdateScore as score over the map's full-bar score.
	/// </summary>
	public Image _scoreProgress;
	public Text _score;
	public Button _system;
	/// <summary>
	/// Indexed by (stageIndex - 1) % 4 in UpdateBackgroundTexture, so it needs at least four
	/// entries.
	/// </summary>
	public Sprite[] _backgroundSprites;
	/// <summary>
	/// Two entries per background, left then right, so it needs at least eight; background n uses
	/// entries 2n and 2n+1.
	/// </summary>
	public Sprite[] _backgroundBlurSprites;

	public Button _maptoolBackButton;
	public Button _cheatSubBubbleButton;
	public Button _clearCheatButton;

	public GameObject _clearTextEffect;
	public GameObject _clearBubbleEffect;

	public GameObject _clearViewStarEffect;
	public Sprite[] _clearViewStarSprite;

	/// <summary>
	/// Indexed by the mission slot index in Mission.missionCount, not by HUD position, so it needs
	/// at least as many entries as that array has slots.
	/// </summary>
	public Sprite[] _missionSprites = new Sprite[8];
	public Sprite[] _itemSprite;
	/// <summary>
	/// Index 1 is shown while music is on and index 0 while it is off; the SFX sprites follow the
	/// same rule.
	/// </summary>
	public Sprite[] _bgmSprites;
	public Sprite[] _sfxSprites;

	/// <summary>
	/// HUD mission slots, filled in order by the missions whose count is non-zero, so a map may use
	/// at most three of them.
	/// </summary>
	public GameObject[] _missions = new GameObject[3];
	public Image[] _scoreStarPoint = new Image[2];

	/// <summary>
	/// Index 0 is the rainbow bomb, 1 the water item and 2 the same-same bomb, matching
	/// AddItemButtonListener and UpdateItemShopCount.
	/// </summary>
	public Button[] _itemButton = new Button[3];
	public Text[] _itemAmount = new Text[3];

	public Text _playCountText;
	public GameObject _skillGague;

	public GameObject[] _background = new GameObject[2];

	/// <summary>
	/// Stored by MissionPreview and called only on the skip path through BroadcastMissionViewEnd;
	/// the automatic close calls the listener it was given directly.
	/// </summary>
	private System.Action _missionViewEndListener;
	/// <summary>
	/// Set to true by SkipMissionView. It stops the preview's automatic close and makes Update
	/// ignore further skip taps.
	/// </summary>
	private bool _isMissionViewSkip;
	/// <summary>
	/// False until the first FailedView. It decides between showing the continue offer and going
	/// straight to game over.
	/// </summary>
	private bool _isContinue;

	private const int MISSION_ITEM_COUNT = 3;
	private const int FLOOR_ITEM_COUNT = 3;

	/// <summary>
	/// Starts at 12 and is raised by ModificationBackground by the number of bubble rows the taller
	/// camera adds; other code reads it through GetEnableTopIndex.
	/// </summary>
	private int _enableTopIndex = 12;
	/// <summary>
	/// Stays zero when the main camera has the reference orthographic size, because
	/// ModificationBackground returns before setting it.
	/// </summary>
	private Vector3 _missionPosition = Vector3.zero;

	/// <summary>
	/// The map's full-bar score, starScore[1]. It stays 0 until InitUIWithMap runs.
	/// </summary>
	private int _maxScore;

	/// <summary>
	/// Set by GameoverView and run by CloseGameoverView once the close animation finishes.
	/// </summary>
	private System.Action _gameoverViewOnEnd;
	/// <summary>
	/// Kept from the first FailedView so that closing the continue offer can hand it on to
	/// GameoverView.
	/// </summary>
	private System.Action _failedViewOnEnd;

	/// <summary>
	/// Runs once per scene load, so listeners added here are not duplicated.
	/// </summary>
	void Start()
	{
		// Opens the pause view only while no tutorial is running for the current stage and play is
		// allowed, which keeps pause from cutting into a tutorial step or a running animation.
		_system.onClick.AddListener(() => {

			if ((!PlayManager.GetSharedInstance().GetTutorialController().IsTutorialProgressing (UserData.Get.GetCurrentStageIndex()))
				&& (PlayManager.GetSharedInstance ().IsPlayable ())) {
				AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
				PauseView();
			}
		});

		// Asks the board to change the sub bubble. The button is made visible only off Android and
		// iPhone, in the block below.
		_cheatSubBubbleButton.onClick.AddListener (() => {
			PlayManager.GetSharedInstance().GetBoardController().ChangeSubBubble();
		});

		// Records the current stage as cleared, passing 3 and 0 to ClearStageInfo, and returns to
		// the menu. Its visibility is not set in this class.
		_clearCheatButton.onClick.AddListener (() => {
			UserData.Get.ClearStageInfo(UserData.Get.GetCurrentStageIndex(), 3 , 0);
			SceneManager.Get.LoadScene(SceneType.SCENE_MENU);
		});

		// In the editor and on desktop players, the sub-bubble button and the map tool back button
		// are shown, and the back button is wired to load the map tool scene.
		if ((Application.platform != RuntimePlatform.Android)
		    && (Application.platform != RuntimePlatform.IPhonePlayer)) {

			_cheatSubBubbleButton.gameObject.SetActive (true);

			_maptoolBackButton.gameObject.SetActive (true);

			_maptoolBackButton.onClick.AddListener (() => {
				SceneManager.Get.LoadScene(SceneType.SCENE_MAPTOOL);
			});
		}

		// Writes "0" into the first Text under each item button. UpdateItemShopCount, called just
		// after, writes the saved counts into each button's Amount/Text label.
		for (int i = 0; i < MISSION_ITEM_COUNT; i++) {
			SystemData.Get.SetLanguageByString (_itemButton [i].GetComponentInChildren<Text> (), "0");
		}

		// Must run before anything reads GetEnableTopIndex or GetMissionPosition, since it sets
		// both from the camera size.
		ModificationBackground ();
		InitSkillGauge ();
		UpdateItemShopCount ();

		ModificateIPhoneX ();
	}

	/// <summary>
	/// Lets a tap or click skip the mission preview, but only once and only while the preview is
	/// showing.
	/// </summary>
	private void Update(){

		if (Input.GetButtonUp ("Fire1") && (!IsMissionViewSkip ()) && _missionPreview.activeSelf) {

			// The x check passes only after MissionPreview has placed the preview at world origin.
			// The back-button skip is removed first, so the back key cannot start a second skip.
			if (_missionPreview.transform.position.x == 0) {

				BackButtonManager.GetSharedInstance ().RemoveEvent (SkipMissionView);
				SkipMissionView ();
			}
		}
	}

	/// <summary>
	/// For the two listed device model strings, shifts TopUI down by 60 local units, and BottomUI
	/// and the four pause popup buttons up by 70. It runs only from Start, so the shifts are not
	/// applied twice. The device model is logged on every platform.
	/// </summary>
	private void ModificateIPhoneX(){

		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			if (SystemInfo.deviceModel == "iPhone10,3" || SystemInfo.deviceModel == "iPhone10,6" ) {

				Vector3 localPos = (transform.Find ("TopUI").GetComponent<RectTransform> ())
					.localPosition;
				transform.Find ("TopUI").GetComponent<RectTransform> ().localPosition = localPos + new Vector3 (0, -60);

				localPos = (transform.Find ("BottomUI").GetComponent<RectTransform> ())
					.localPosition;
				transform.Find ("BottomUI").GetComponent<RectTransform> ().localPosition = localPos + new Vector3 (0, 70);

				localPos = (transform.Find ("PausedUI/Popup/Button_Pause")
					.GetComponent<RectTransform> ())
					.localPosition;
				transform.Find ("PausedUI/Popup/Button_Pause").GetComponent<RectTransform> ().localPosition = localPos + new Vector3 (0, 70);

				localPos = (transform.Find ("PausedUI/Popup/Button_SFX")
					.GetComponent<RectTransform> ())
					.localPosition;
				transform.Find ("PausedUI/Popup/Button_SFX").GetComponent<RectTransform> ().localPosition = localPos + new Vector3 (0, 70);

				localPos = (transform.Find ("PausedUI/Popup/Button_Music")
					.GetComponent<RectTransform> ())
					.localPosition;
				transform.Find ("PausedUI/Popup/Button_Music").GetComponent<RectTransform> ().localPosition = localPos + new Vector3 (0, 70);
				
				localPos = (transform.Find ("PausedUI/Popup/Button_Exit")
					.GetComponent<RectTransform> ())
					.localPosition;
				transform.Find ("PausedUI/Popup/Button_Exit").GetComponent<RectTransform> ().localPosition = localPos + new Vector3 (0, 70);
			}
		}

		NLOG.Nlog ("IngameUIController", "ModificateIPhoneX", SystemInfo.deviceModel);
	}

	/// <summary>
	/// Undoes each step of PauseView in reverse: it hides the view, restores normal time, allows
	/// play again and registers PauseView, so the next back press pauses again.
	/// </summary>
	private void ClosePauseView(){

		_pauseView.SetActive (false);

		Time.timeScale = 1f;

		PlayManager.GetSharedInstance().SetIsPlayable (true);

		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);

		BackButtonManager.GetSharedInstance ().AddEvent (PauseView);
	}

	/// <summary>
	/// Disables the four pause buttons so they cannot be pressed under the confirm popup, then
	/// opens that popup with CloseStage for confirm and CancelCloseStage for cancel. The pause view
	/// stays open behind it.
	/// </summary>
	private void ExitGame(){

		UnityEngine.Debug.Log ("ExitGame");

		NLOG.Nlog ("IngameUIController", "ExitGame", string.Empty);

		_pauseView.transform.Find ("Popup/Button_Pause").GetComponent<Button>().enabled = false;
		_pauseView.transform.Find ("Popup/Button_Music").GetComponent<Button>().enabled = false;
		_pauseView.transform.Find ("Popup/Button_SFX").GetComponent<Button>().enabled = false;
		_pauseView.transform.Find ("Popup/Button_Exit").GetComponent<Button>().enabled = false;

		PopupController.Instance(transform, PopupType.CLOSE_STAGE, CloseStage, CancelCloseStage);

		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
	}

	/// <summary>
	/// Time.timeScale is global and survives a scene load, so it is reset to 1 here; otherwise the
	/// menu would start frozen by the pause.
	/// </summary>
	private void CloseStage(){

		Time.timeScale = 1f;

		SceneManager.Get.LoadScene(SceneType.SCENE_MENU);
	}

	/// <summary>
	/// Re-enables the four pause buttons disabled by ExitGame, leaving the game paused.
	/// </summary>
	private void CancelCloseStage(){
		_pauseView.transform.Find ("Popup/Button_Pause").GetComponent<Button>().enabled = true;
		_pauseView.transform.Find ("Popup/Button_Music").GetComponent<Button>().enabled = true;
		_pauseView.transform.Find ("Popup/Button_SFX").GetComponent<Button>().enabled = true;
		_pauseView.transform.Find ("Popup/Button_Exit").GetComponent<Button>().enabled = true;

		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
	}

	/// <summary>
	/// Freezes play and shows the pause popup. While a tutorial runs or play is not allowed, it
	/// only registers PauseView with the back-button manager again and returns, so a later back
	/// press can retry.
	/// </summary>
	public void PauseView(){

		UnityEngine.Debug.Log ("PauseView");

		if ((PlayManager.GetSharedInstance().GetTutorialController().IsTutorialProgressing(UserData.Get.GetCurrentStageIndex()))
			|| (!PlayManager.GetSharedInstance().IsPlayable())) {

			BackButtonManager.GetSharedInstance ().AddEvent (PauseView);
			return;

		} else {
			BackButtonManager.GetSharedInstance ().AddEvent (ClosePauseView);
		}

		// The view is placed at local origin below and nothing in this class moves it away, so
		// this wiring runs only on the first pause. That keeps the listeners from being added
		// twice.
		if (_pauseView.GetComponent<RectTransform> ().localPosition != Vector3.zero) {
			_pauseView.transform.Find ("Popup/Button_Pause").GetComponent<Button>().onClick.AddListener (ClosePauseView);

			// Sprite index 1 means the setting is on and index 0 means off.
			if (SystemData.Get.GetBGM ()) {
				_pauseView.transform.Find ("Popup/Button_Music").GetComponent<Image>().sprite = _bgmSprites [1];
			} else {
				_pauseView.transform.Find ("Popup/Button_Music").GetComponent<Image>().sprite = _bgmSprites [0];
			}

			// Shows the sprite for the new state, flips the saved setting, and then mutes music
			// when the new setting is off. For example, with music on, the sprite becomes index 0,
			// the setting becomes off and BGMMute(true) is called.
			_pauseView.transform.Find ("Popup/Button_Music").GetComponent<Button>().onClick.AddListener (() => {
				AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
				Image bgmImage = _pauseView.transform.Find ("Popup/Button_Music").GetComponent<Image>();
				if (SystemData.Get.GetBGM ()) {
					bgmImage.sprite = _bgmSprites [0];
				} else {
					bgmImage.sprite = _bgmSprites [1];
				}
				SystemData.Get.SetBGM (!SystemData.Get.GetBGM ());
				AudioPlayManager.GetSharedInstance().BGMMute(!SystemData.Get.GetBGM());
			});

			if (SystemData.Get.GetSFX ()) {
				_pauseView.transform.Find ("Popup/Button_SFX").GetComponent<Image>().sprite = _sfxSprites [1];
			} else {
				_pauseView.transform.Find ("Popup/Button_SFX").GetComponent<Image>().sprite = _sfxSprites [0];
			}

			SystemData.Get.SetLanguageByKey (_pauseView.transform.Find ("Popup/Text_Paused").GetComponent<Text>(), "Game_Pause_Title");

			// Same toggle as music, applied to sound effects: it swaps the sprite, flips the saved
			// flag and mutes SFX when the flag ends up off.
			_pauseView.transform.Find ("Popup/Button_SFX").GetComponent<Button>().onClick.AddListener (() => {
				AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
				Image sfxImage = _pauseView.transform.Find ("Popup/Button_SFX").GetComponent<Image>();
				if (SystemData.Get.GetSFX ()) {
					sfxImage.sprite = _sfxSprites [0];
				} else {
					sfxImage.sprite = _sfxSprites [1];
				}
				SystemData.Get.SetSFX (!SystemData.Get.GetSFX ());
				AudioPlayManager.GetSharedInstance().SFXMute(!SystemData.Get.GetSFX());
			});

			_pauseView.transform.Find ("Popup/Button_Exit").GetComponent<Button>().onClick.AddListener (ExitGame);
		}

		_pauseView.GetComponent<RectTransform> ().localPosition = Vector3.zero;

		_pauseView.SetActive (true);

		// Time scale 0 halts time-scaled motion, and the playable flag set to false blocks the
		// system and item buttons while paused.
		Time.timeScale = 0f;

		PlayManager.GetSharedInstance().SetIsPlayable (false);
	}

	/// <param name="hide">If set to <c>true</c> hide.</param>
	public void HideMidLowUI(bool hide = true){

		_skillGague.SetActive (!hide);
		_playCountText.gameObject.SetActive (!hide);
		_system.gameObject.SetActive (!hide);

		for (int i = 0; i < _itemButton.Length; i++) {
			_itemButton [i].gameObject.SetActive (!hide);
		}
	}

	/// <summary>
	/// Expects the label to hold a plain integer, or int.Parse throws. It changes visibility only
	/// when the current state differs from the one requested and at least one shot remains, so at 0
	/// shots the label is left as it is.
	/// </summary>
	public void HidePlayCountText(bool hide = true){

		int remainShotCount = int.Parse (_playCountText.text);

		if ((_playCountText.gameObject.activeSelf == hide) &&
			(remainShotCount > 0)) {
			
			_playCountText.gameObject.SetActive (!hide); 
		}
	}

	/// <summary>
	/// Resets the gauge to an empty fill and a "0%" label, before any UpdateSkillGauge call.
	/// </summary>
	private void InitSkillGauge(){
		_skillGague.transform.Find ("Set/Image_Full").GetComponent<Image> ().fillAmount = 0f;
		SystemData.Get.SetLanguageByString (_skillGague.GetComponentInChildren<Text>(), "0%");
	}

	/// <summary>
	/// Takes the gauge as a percentage. Below 10 the guide line is hidden, and at exactly 0 the
	/// gauge plays its disappear animation and is deactivated 1 second later. From 10 up, the gauge
	/// reappears with its appear animation if hidden, and the guide line moves to y = -110 + gauge
	/// * 1.5; for example, 10 gives -95, 60 gives -20 and 100 gives 40.
	/// </summary>
	public void UpdateSkillGauge(int gauge){
		GameObject guideGameObject = _skillGague.transform.Find ("Set/Particle_GaugeLine").gameObject;
		if (gauge < 10) {
			guideGameObject.SetActive (false);
			if (gauge == 0) {
				_skillGague.GetComponentInChildren<Animation> ().Play ("FeverGaugeDisapear");
				LeanTween.delayedCall (1f, () => {
					_skillGague.SetActive (false);
				});
			}
		} else {
			Animation anim = _skillGague.GetComponentInChildren<Animation> ();
			if (!_skillGague.activeSelf) {
				_skillGague.SetActive (true);
				anim.Play ("FeverGaugeApear");
			}
			float guideY = -110 + gauge * 1.5f;

			// The full animation plays only when the guide is not already at y 40, so it plays
			// once on reaching 100 and not on every later update at 100.
			if (gauge == 100) {
				if (guideGameObject.GetComponent<RectTransform> ().localPosition.y != guideY) {
					anim.Play ("FeverGaugeFull");
				}
			}

			guideGameObject.SetActive (true);
			guideGameObject.GetComponent<RectTransform> ().localPosition = new Vector3 (0, guideY);
		}

		_skillGague.transform.Find ("Set/Particle_GuageFull").gameObject.SetActive ((gauge >= 100));

		SystemData.Get.SetLanguageByString (_skillGague.GetComponentInChildren<Text>(), gauge.ToString() + "%");
		// The fill is gauge / 117.6, so 50 gives about 0.43 and 100 gives about 0.85; the image is
		// never completely filled.
		_skillGague.transform.Find ("Set/Image_Full").GetComponent<Image> ().fillAmount = gauge / 117.6f;
	}

	/// <summary>
	/// Each call adds another listener per button, so calling it twice would run each callback
	/// twice per tap. Callbacks run only while no tutorial is active and play is allowed.
	/// </summary>
	public void AddItemButtonListener(System.Action onRainbowBomb, System.Action onWaterBomb, System.Action onSameSameBomb){
		_itemButton [0].onClick.AddListener (() => {

			if ((!PlayManager.GetSharedInstance().GetTutorialController().IsTutorialProgressing (UserData.Get.GetCurrentStageIndex())) 
			    && (PlayManager.GetSharedInstance().IsPlayable ())) {
				onRainbowBomb ();
				AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
			}
		});

		_itemButton [1].onClick.AddListener (() => {

			if ((!PlayManager.GetSharedInstance().GetTutorialController().IsTutorialProgressing (UserData.Get.GetCurrentStageIndex())) 
				&& (PlayManager.GetSharedInstance().IsPlayable ())) {
				onWaterBomb ();
				AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
			}
		});

		_itemButton [2].onClick.AddListener (() => {

			if ((!PlayManager.GetSharedInstance().GetTutorialController().IsTutorialProgressing (UserData.Get.GetCurrentStageIndex())) 
				&& (PlayManager.GetSharedInstance().IsPlayable ())) {
				onSameSameBomb ();
				AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
			}
		});
	}

	public void SetPlayCountText(int count){

		SystemData.Get.SetLanguageByString (_playCountText, count.ToString());
	}

	/// <summary>
	/// Counts the remaining shots down into bonus score one at a time. Each step waits 0.15 seconds
	/// of scaled time, lowers the label by one, pulses the label and score, and scores the new
	/// remaining count. For example, a label of "3" scores 2, then 1, then 0, and calls endListener
	/// after about 0.45 seconds. A label of "0" becomes -1 and ends after one step.
	/// </summary>
	public IEnumerator EffectPlayCountText(System.Action endListener){

		yield return new WaitForSeconds (0.15f);

		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.CLEAR_SHOT_COUNT);

		int remainShotCount = int.Parse (_playCountText.text);

		remainShotCount--;

		SystemData.Get.SetLanguageByString (_playCountText, remainShotCount.ToString());

		_playCountText.GetComponent<RectTransform> ().localScale = Vector3.one * 2f;
		_score.GetComponent<RectTransform> ().localScale = Vector3.one * 2f;
		LeanTween.scale (_playCountText.GetComponent<RectTransform>(), Vector3.one, 0.1f).setEaseInOutBounce();
		LeanTween.scale (_score.GetComponent<RectTransform>(), Vector3.one, 0.1f).setEaseInOutBounce();

		PlayManager.GetSharedInstance ().GetMissionScoreProcess ().AddExtraShotBubbleScore (remainShotCount);

		if (remainShotCount > 0) {
			// Each step starts a fresh coroutine instead of looping, so the chain ends only
			// through endListener on the last step.
			StartCoroutine (EffectPlayCountText (endListener));
		} else {
			endListener ();
		}
	}

	/// <summary>
	/// Shows the clear text for 0.8 seconds, then the bubble effect, and calls endListener 4
	/// seconds after that, about 4.8 seconds in all.
	/// </summary>
	public void EffectClear(System.Action endListener){

		_clearTextEffect.SetActive (true);
		SystemData.Get.SetLanguageByKey(_clearTextEffect.GetComponentInChildren<Text> (), "Game_Clear_Title");
		_clearTextEffect.GetComponentInChildren<Text> ().fontSize = 90;
		LeanTween.delayedCall (0.8f, () => {
			_clearTextEffect.SetActive (false);
			_clearBubbleEffect.SetActive (true);

			LeanTween.delayedCall (4f, () => {
				endListener ();
			});
		});
	}

	/// <summary>
	/// Must run before UpdateScore, since it sets _maxScore from starScore.
	/// </summary>
	public void InitUIWithMap(Map map){
		InitStarScore (map.starScore);
		UpdateMission (map.mission);
		SetPlayCountText (map.shotCount);
	}

	/// <summary>
	/// Places the first star marker along a 200-unit bar centred on 0, at starScore[0] /
	/// starScore[1] of its width. For example, [3000, 6000] gives xValue 100 and local x 0, the
	/// bar's middle. The array needs at least two entries.
	/// </summary>
	private void InitStarScore(int[] starScore){
		float scoreWidth = 200;
		float xValue = scoreWidth * starScore[0] / starScore[1];
		_scoreStarPoint[0].transform.localPosition = new Vector3 (xValue - 100, _scoreStarPoint[0].transform.localPosition.y);
		_maxScore = starScore [1];
	}

	/// <summary>
	/// Fills HUD slots only for mission types with a non-zero target, in slot order, so an empty
	/// slot between them leaves no gap. For a target of 10 with 4 remaining the label reads "6/10",
	/// and the clear mark shows once the remaining count reaches 0. More than three active missions
	/// would run past the three HUD slots.
	/// </summary>
	public void UpdateMission(Mission mission){

		int missionIndex = 0;

		for(int i = 0; i < mission.missionCount.Length; i++){

			if(mission.missionCount[i] > 0){ // executable condition

				if (mission.missionRemainCount [i] == 0) {

					_missions [missionIndex].transform.Find ("Image_MissionClear").gameObject.SetActive (true);
				}

				_missions[missionIndex].gameObject.SetActive(true);
				SystemData.Get.SetLanguageByString (_missions[missionIndex].GetComponentInChildren<Text>(),
					(mission.missionCount[i] - mission.missionRemainCount[i]).ToString() + "/" + mission.missionCount[i].ToString());

				// The icon comes from the mission slot index i, while missionIndex only advances
				// through the HUD slots.
				_missions[missionIndex++].transform.Find ("Image_ICON").GetComponent<Image>().sprite = _missionSprites[i];
			}
		}
	}

	/// <summary>
	/// For a full-bar score of 6000, a score of 3000 fills half the bar and 9000 gives 1.5, which
	/// is clamped to a full bar.
	/// </summary>
	public void UpdateScore(int score){

		SystemData.Get.SetLanguageByString(_score, score.ToString());
		float fullScore = _maxScore;
		float progress = score / fullScore;

		if (progress > 1) {
			progress = 1;
		}

		_scoreProgress.fillAmount = progress;
	}

	/// <summary>
	/// Shows the stage's mission targets, then closes itself or waits for a skip; in either case
	/// the end listener runs once the popup has shrunk away. The back key is registered to skip
	/// first, so it works for the whole preview.
	/// </summary>
	public void MissionPreview(Mission mission, System.Action endListener){

		BackButtonManager.GetSharedInstance ().AddEvent (SkipMissionView);

		// World origin here is what the skip check in Update looks for.
		_missionPreview.transform.position = Vector3.zero;

		// The localized title holds "*" as the place for the current stage number.
		SystemData.Get.SetLanguageByString (_missionPreview.transform.Find ("Popup/Text_Title").GetComponentInChildren<Text> (),
			SystemData.Get.GetLanguageString ("Start_StageNo").Replace ("*", UserData.Get.GetCurrentStageIndex ().ToString ()));

		// Normal, BUCHAIKU, KOROCKE and QUESTION_BOX map to info texts 1 to 4; any other type
		// falls back to text 1.
		int stageInfoIndex = 1;
		if (mission.missionType == MISSION_TYPE.NORMAL) {
			stageInfoIndex = 1;
		} else if (mission.missionType == MISSION_TYPE.BUCHAIKU) {
			stageInfoIndex = 2;
		} else if (mission.missionType == MISSION_TYPE.KOROCKE) {
			stageInfoIndex = 3;
		} else if (mission.missionType == MISSION_TYPE.QUESTION_BOX) {
			stageInfoIndex = 4;
		}

		SystemData.Get.SetLanguageByString (_missionPreview.transform.Find ("Popup/Text_Message").GetComponentInChildren<Text> (),
			SystemData.Get.GetLanguageString ("Start_Stageinfo_" + stageInfoIndex.ToString ()));

		// All three preview slots are hidden first, so slots left over from an earlier preview do
		// not stay visible.
		for (int i = 1; i <= MISSION_ITEM_COUNT; i++) {
			_missionPreview.transform.Find ("Popup/Mission_" + i.ToString()).gameObject.SetActive (false);
		}

		int itemCount = 1;

		// Fills Mission_1, Mission_2 and so on in order for non-zero targets only, labelled as "x"
		// plus the target. A fourth non-zero target would look for a Mission_4 that the loop above
		// never sets up.
		for(int i = 0; i < mission.missionCount.Length; i++){

			if(mission.missionCount[i] == 0) continue;

			Transform t = _missionPreview.transform.Find ("Popup/Mission_" + itemCount.ToString());

			t.gameObject.SetActive (true);
			SystemData.Get.SetLanguageByString (t.GetComponentInChildren<Text>(), "x" + mission.missionCount[i].ToString());
			t.Find ("Image_Mission_Icon")
				.GetComponent<Image>().sprite = _missionSprites[i];
			itemCount++;
		}

		// Centres fewer missions over the three slots. With one, Mission_1 takes Mission_2's spot.
		// With two, each slot moves halfway toward its right neighbour; slots at x -2, 0 and 2
		// become -1 and 1.
		int missionCount = itemCount - 1;
		if (missionCount == 1) {
			_missionPreview.transform.Find ("Popup/Mission_1").position 
				= _missionPreview.transform.Find ("Popup/Mission_2").position;
		} else if (missionCount == 2) {
			for (int i = 1; i <= missionCount; i++) {
				_missionPreview.transform.Find ("Popup/Mission_" + i.ToString ()).position =
					(_missionPreview.transform.Find ("Popup/Mission_" + i.ToString ()).position
						+ _missionPreview.transform.Find ("Popup/Mission_" + (i + 1).ToString ()).position) / 2f;
			}
		}

		_missionPreview.GetComponent<RectTransform> ().localPosition = Vector3.zero;

		SetMissionViewEndListener (endListener);
		
		RectTransform popup = _missionPreview.transform.GetChild(0).GetComponent<RectTransform>();

		popup.localScale = Vector3.zero;

		// The popup grows for 0.3 seconds and holds for 1.3 seconds. If no skip has happened by
		// then, it shrinks for 0.15 seconds, hides and calls endListener, and removes the skip
		// action from the back button.
		LeanTween.scale (popup, Vector3.one, 0.3f).setOnComplete(()=>{
			
			LeanTween.delayedCall(1.3f, () =>{

				if(!IsMissionViewSkip()){

					LeanTween.scale(popup, Vector3.zero, 0.15f).setOnComplete(() => {
						_missionPreview.gameObject.SetActive(false);
						endListener();
						BackButtonManager.GetSharedInstance().RemoveEvent(SkipMissionView);
					});
				}
			});
		});
	}

	/// <summary>
	/// After a 0.25-second delay the popup shrinks for 0.15 seconds, hides, and calls the listener
	/// stored by MissionPreview. The skip flag set first stops the automatic close in
	/// MissionPreview if its hold has not yet ended.
	/// </summary>
	private void SkipMissionView(){
		SetIsMissionViewSkip (true);

		LeanTween.delayedCall (0.25f, () => {
			RectTransform popup = _missionPreview.transform.GetChild (0).GetComponent<RectTransform> ();

			LeanTween.scale (popup, Vector3.zero, 0.15f).setOnComplete (() => {
				_missionPreview.gameObject.SetActive (false);
				BroadcastMissionViewEnd ();
			});
		});
	}

	/// <summary>
	/// Star i appears after i * 0.15 seconds, so stars 1 to 3 appear at 0.15, 0.3 and 0.45. Half a
	/// second after each appears, its sound plays and the star image switches to the filled sprite;
	/// the effect object is destroyed 1.5 seconds after it spawns.
	/// </summary>
	private void ClearViewStarEffect(int i){

		LeanTween.delayedCall (i * 0.15f, () => {
			GameObject starEffect = Instantiate(_clearViewStarEffect, _clearView.transform.Find("Popup/Image_Star" + i.ToString()));

			starEffect.transform.localPosition = Vector3.zero;

			LeanTween.delayedCall(0.5f, ()=>{
				AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.GOT_STAR);
				starEffect.transform.parent.GetComponent<Image>().sprite = _clearViewStarSprite[1];
			});

			LeanTween.delayedCall(1.5f, ()=>{
				Destroy(starEffect);
			});
		});
	}

	/// <summary>
	/// Earns rate stars, so stars 1 to rate are animated, and shows the score with thousands
	/// separators; for example, 12345 becomes "12,345" in cultures that group with commas.
	/// </summary>
	public void ClearView(int rate, int score, System.Action onListener){

		_clearView.SetActive (true);

		SystemData.Get.SetLanguageByKey (_clearView.transform.Find ("Popup/Text_Title").GetComponent<Text>(), "Game_Success_Title");

		for (int i = 1; i <= rate; i++) {
			ClearViewStarEffect (i);
		}

		SystemData.Get.SetLanguageByString (_clearView.transform.Find ("Popup/Text_Score").GetComponent<Text> (), string.Format("{0:n0}", score));

		RectTransform popup = _clearView.transform.GetChild(0).GetComponent<RectTransform>();
		popup.localScale = Vector3.zero;

		SystemData.Get.SetLanguageByKey (_clearView.GetComponentInChildren<Button> ().GetComponentInChildren<Text> (), "Popup_Ok");

		// For Russian, best-fit sizing is turned off and the score label is fixed at size 20.
		if (SystemData.Get.GetLanguage () == LANGUAGE.RUSIAN) {
			_clearView.transform.Find("Popup/Text").GetComponent<Text> ().resizeTextForBestFit = false;
			_clearView.transform.Find("Popup/Text").GetComponent<Text> ().fontSize = 20;
		}

		SystemData.Get.SetLanguageByKey (_clearView.transform.Find("Popup/Text").GetComponent<Text> (), "Game_Score");

		// The OK button calls onListener at once, then shrinks and hides the popup.
		_clearView.GetComponentInChildren<Button> ().onClick.AddListener (() => {

			onListener ();

			LeanTween.scale (popup, Vector3.zero, 0.15f).setOnComplete (() => {
				_clearView.gameObject.SetActive (false);
			});
			AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
		});

		_clearView.GetComponent<RectTransform> ().localPosition = Vector3.zero;

		LeanTween.scale (popup, Vector3.one, 0.3f);
	}

	/// <summary>
	/// The end callback runs when the shrink finishes, just before the view is deactivated.
	/// </summary>
	private void CloseGameoverView(){
		LeanTween.scale (_gameoverView.transform.GetChild (0).GetComponent<RectTransform>(), Vector3.zero, 0.15f).setOnComplete (() => {
			_gameoverViewOnEnd ();
			_gameoverView.gameObject.SetActive(false);
		});

		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
	}

	/// <summary>
	/// Shows the fail popup and stores onEnd for CloseGameoverView. Close ends the stage through
	/// that callback, while retry marks the current stage for retry and goes back to the menu.
	/// </summary>
	private void GameoverView(System.Action onEnd){

		_gameoverView.GetComponent<RectTransform> ().localPosition = Vector3.zero;

		BackButtonManager.GetSharedInstance ().AddEvent (CloseGameoverView);

		RectTransform popup = _gameoverView.transform.GetChild (0).GetComponent<RectTransform>();

		popup.localScale = Vector3.zero;

		LeanTween.scale (popup, Vector3.one, 0.3f);

		_gameoverViewOnEnd = onEnd;

		SystemData.Get.SetLanguageByKey (_gameoverView.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Game_Fail_Title");

		SystemData.Get.SetLanguageByKey (_gameoverView.transform.Find ("Popup/Text_Bubble (1)").GetComponent<Text> (), "Game_Fail_Text");

		SystemData.Get.SetLanguageByKey (popup.Find ("Button_RETRY").GetComponentInChildren<Text>(), "Game_Fail_Retry");


		popup.Find ("Button_Close").GetComponent<Button> ().onClick.AddListener (() => {
			CloseGameoverView();
			BackButtonManager.GetSharedInstance().RemoveEvent(CloseGameoverView);
		});

		popup.Find ("Button_RETRY").GetComponent<Button> ().onClick.AddListener (() => {

			UserData.Get.SetRetry (true, UserData.Get.GetCurrentStageIndex());

			SceneManager.Get.LoadScene(SceneType.SCENE_MENU);

			AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
		});
	}

	/// <summary>
	/// Declining the continue offer is not the end: once the popup has shrunk, the game over view
	/// opens with the end callback stored by the first FailedView.
	/// </summary>
	private void CloseContinueView(){

		LeanTween.scale (_continueView.transform.GetChild (0).GetComponent<RectTransform>(), Vector3.zero, 0.15f).setOnComplete (() => {
			_continueView.gameObject.SetActive(false);
			GameoverView(_failedViewOnEnd);
		});

		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
	}

	/// <summary>
	/// On the first failure it offers to continue, either by spending a +5 shots item, buying more
	/// of them, or watching a video ad. Each later failure goes straight to game over. Because the
	/// offer is wired only on that first call, its listeners are never added twice.
	/// </summary>
	public void FailedView(System.Action onUseItem, System.Action onAds, System.Action onEnd){

		if (!IsContinue ()) {

			SetIsContinue ();
			_failedViewOnEnd = onEnd;

			_continueView.GetComponent<RectTransform> ().localPosition = Vector3.zero;

			RectTransform popup = _continueView.transform.GetChild (0).GetComponent<RectTransform>();
			popup.localScale = Vector3.zero;
			LeanTween.scale (popup, Vector3.one, 0.3f);

			BackButtonManager.GetSharedInstance().AddEvent(CloseContinueView);

			SystemData.Get.SetLanguageByKey (_continueView.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Game_Cont_Title");

			SystemData.Get.SetLanguageByKey (_continueView.transform.Find ("Popup/Text_Bubble (1)").GetComponent<Text> (), "Game_Cont_Text");

			_continueView.transform.Find ("Popup/Button_Close").GetComponent<Button> ().onClick.AddListener (() => {
				CloseContinueView();
				BackButtonManager.GetSharedInstance().RemoveEvent(CloseContinueView);
			});

			// Captured by the listeners below and re-read after a purchase, so the use button sees
			// the new count without reopening the offer.
			int plus5ItemCount = UserData.Get.GetPlusBall5();
			SystemData.Get.SetLanguageByString (_continueView.transform.Find ("Popup/Button_Bubble_5/Amount (2)").GetComponentInChildren<Text> (), plus5ItemCount.ToString());
			SystemData.Get.SetLanguageByKey (_continueView.transform.Find ("Popup/Button_Bubble_5/Text (1)").GetComponent<Text> (), "StartShop_Button_Use");

			if (SystemData.Get.GetLanguage () == LANGUAGE.RUSIAN) {
				_continueView.transform.Find ("Popup/Button_Bubble_5/Text (1)").GetComponent<Text> ().fontSize = 21;
			}

			_continueView.transform.Find ("Popup/Button_Bubble_5").GetComponent<Button> ().onClick.AddListener (() => {
				AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);

				// With an item in stock, the popup shrinks first. Then the item is spent, the shot
				// count is set to 5 on both the label and the score process, the shot and sub
				// bubbles are restored, and play resumes.
				if (plus5ItemCount > 0) {

					// Play resumes, so the back key no longer closes the continue offer.
					BackButtonManager.GetSharedInstance().RemoveEvent(CloseContinueView);

					LeanTween.scale (popup, Vector3.zero, 0.15f).setOnComplete (() => {
						UserData.Get.UseItem (ITEM_TYPE.PLUS_BALL_5);
						onUseItem ();
						_continueView.gameObject.SetActive (false);
						SystemData.Get.SetLanguageByString (_playCountText, "5");
						PlayManager.GetSharedInstance().GetMissionScoreProcess().SetPlayCount(5);
						PlayManager.GetSharedInstance ().GetBoardController ().AddShotBubble ();
						PlayManager.GetSharedInstance ().GetBoardController ().AddSubBubble ();
						PlayManager.GetSharedInstance ().SetIsRemainShotBubble (true);
						PlayManager.GetSharedInstance ().SetIsPlayable (true);
					});

				} else {

					// With no item in stock, the purchase store opens on top of the continue
					// offer, which stays open underneath.
					BackButtonManager.GetSharedInstance ().AddEvent (ClosePlusBallStore);

					_ingameShopPlusShotView.GetComponent<RectTransform> ().localPosition = Vector3.zero;
					_ingameShopPlusShotView.SetActive (true);

					SystemData.Get.SetLanguageByKey (_ingameShopPlusShotView.transform.Find ("Popup/Text_Title").GetComponentInChildren<Text> (), "GameShop_Continue_Name");

					SystemData.Get.SetLanguageByKey (_ingameShopPlusShotView.transform.Find ("Popup/Text_Message").GetComponentInChildren<Text> (), "GameShop_Continue_Text");

					RectTransform plus5popup = _ingameShopPlusShotView.transform.GetChild(0).GetComponent<RectTransform>();
					plus5popup.localScale = Vector3.zero;
					LeanTween.scale (plus5popup, Vector3.one, 0.3f);

					// Each opening wires the store's buttons anew, so the listeners of earlier
					// openings are dropped first.
					plus5popup.Find ("Button_Close").GetComponent<Button> ().onClick.RemoveAllListeners ();
					plus5popup.Find ("Button_3_Buy").GetComponent<Button> ().onClick.RemoveAllListeners ();
					plus5popup.Find ("Button_45_Buy").GetComponent<Button> ().onClick.RemoveAllListeners ();

					plus5popup.Find ("Button_Close").GetComponent<Button> ().onClick.AddListener (() => {
						ClosePlusBallStore();
						BackButtonManager.GetSharedInstance().RemoveEvent(ClosePlusBallStore);
					});

					SystemData.Get.SetLanguageByString (plus5popup.Find ("Button_3_Buy")
						.GetComponentInChildren<Text>(), SystemData.Get.GetLanguageString("Shop_Buy").Replace("*", "3"));

					// Shows the progress indicator during the purchase. The first callback
					// re-reads the item count into the offer's amount label and closes the store.
					// The second closes it and shows the buy-failure popup. The third only closes
					// it. All three remove the store's back-button action and hide the indicator.
					plus5popup.Find ("Button_3_Buy")
						.GetComponent<Button> ().onClick.AddListener (() => {

							ProgressController.GetSharedInstance().On();
							UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.CONTINUE_X3, () => {

								plus5ItemCount = UserData.Get.GetPlusBall5();
								SystemData.Get.SetLanguageByString (_continueView.transform.Find ("Popup/Button_Bubble_5/Amount (2)")
									.GetComponentInChildren<Text>(), plus5ItemCount.ToString());

								ClosePlusBallStore();

								BackButtonManager.GetSharedInstance().RemoveEvent(ClosePlusBallStore);

								ProgressController.GetSharedInstance().Off();
							}, () => {
								ClosePlusBallStore();

								BackButtonManager.GetSharedInstance().RemoveEvent(ClosePlusBallStore);

								ProgressController.GetSharedInstance().Off();

								PopupController.Instance(transform, PopupType.ITEN_BUY_FAIL, null, null);
							}, () => {
								ClosePlusBallStore();

								BackButtonManager.GetSharedInstance().RemoveEvent(ClosePlusBallStore);

								ProgressController.GetSharedInstance().Off();
							});
						});
					
					SystemData.Get.SetLanguageByString (plus5popup.Find ("Button_45_Buy")
						.GetComponentInChildren<Text>(), SystemData.Get.GetLanguageString("Shop_Buy").Replace("*", "45"));

					SystemData.Get.SetLanguageByString (plus5popup.Find ("Button_45_Buy/Text (1)")
						.GetComponent<Text>(), SystemData.Get.GetLanguageString("Shop_Bonus").Replace("*", "15"));

					// Same three outcomes as the smaller pack; only the purchase type and the "45"
					// and bonus "15" labels differ.
					plus5popup.Find ("Button_45_Buy")
						.GetComponent<Button> ().onClick.AddListener (() => {
						
							ProgressController.GetSharedInstance().On();
							UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.CONTINUE_X45, () => {
								
								plus5ItemCount = UserData.Get.GetPlusBall5();
								SystemData.Get.SetLanguageByString (_continueView.transform.Find ("Popup/Button_Bubble_5/Amount (2)")
									.GetComponentInChildren<Text>(), plus5ItemCount.ToString());
								
								ClosePlusBallStore();

								BackButtonManager.GetSharedInstance().RemoveEvent(ClosePlusBallStore);

								ProgressController.GetSharedInstance().Off();
							}, () => {
								ClosePlusBallStore();

								BackButtonManager.GetSharedInstance().RemoveEvent(ClosePlusBallStore);

								ProgressController.GetSharedInstance().Off();

								PopupController.Instance(transform, PopupType.ITEN_BUY_FAIL, null, null);
							}, () => {
								ClosePlusBallStore();

								BackButtonManager.GetSharedInstance().RemoveEvent(ClosePlusBallStore);

								ProgressController.GetSharedInstance().Off();
							});
						});
				}
			});
		
			// The button is disabled until one of the ad callbacks runs, so repeated taps cannot
			// start a second ad.
			_continueView.transform.Find ("Popup/Button_Bubble_3_Ads").GetComponent<Button> ().onClick.AddListener (() => {

					_continueView.transform.Find ("Popup/Button_Bubble_3_Ads").GetComponent<Button> ().enabled = false;

					ProgressController.GetSharedInstance().On();
					// The first callback removes the continue offer's back-button action, grants 3
					// shots the same way the item grants 5, logs a show_ad event with location
					// shot3, and re-enables the button. The second restores the saved music mute
					// state, hides the progress indicator, calls onAds and re-enables the button.
					// The third only hides the indicator and re-enables the button.
					AdGenerationManager.Get.ShowDelayedVideoAd (()=>{
						BackButtonManager.GetSharedInstance().RemoveEvent(CloseContinueView);
						LeanTween.scale (popup, Vector3.zero, 0.15f).setOnComplete (() => {
							_continueView.gameObject.SetActive (false);
							SystemData.Get.SetLanguageByString (_playCountText, "3");
							PlayManager.GetSharedInstance().GetMissionScoreProcess().SetPlayCount(3);
							PlayManager.GetSharedInstance ().GetBoardController ().AddShotBubble ();
							PlayManager.GetSharedInstance ().GetBoardController ().AddSubBubble ();
							PlayManager.GetSharedInstance ().SetIsRemainShotBubble (true);
							PlayManager.GetSharedInstance ().SetIsPlayable (true);
						});

						JsonObject location = new JsonObject();
						location.set ("location", "shot3");

						NAnalytics.GetSharedInstance ().Set ("show_ad", location);

						_continueView.transform.Find ("Popup/Button_Bubble_3_Ads").GetComponent<Button> ().enabled = true;
					}, () => {
						
						AudioPlayManager.GetSharedInstance().BGMMute(!SystemData.Get.GetBGM());
						ProgressController.GetSharedInstance().Off();

						onAds();

						_continueView.transform.Find ("Popup/Button_Bubble_3_Ads").GetComponent<Button> ().enabled = true;
					}, () => {

						ProgressController.GetSharedInstance().Off();

						_continueView.transform.Find ("Popup/Button_Bubble_3_Ads").GetComponent<Button> ().enabled = true;
					});
				});
		} else {

			GameoverView (onEnd);
		}
	}
		

	/// <summary>
	/// Only hides the store; the continue offer behind it stays open, and play remains blocked.
	/// </summary>
	private void ClosePlusBallStore(){

		LeanTween.scale (_ingameShopPlusShotView.transform.GetChild (0).GetComponent<RectTransform>(), Vector3.zero, 0.15f).setOnComplete (() => {
			_ingameShopPlusShotView.SetActive(false);
		});

		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
	}

	/// <summary>
	/// Blocks play and opens the shop for one of the three in-game item types; any other type
	/// leaves shopView null and fails further on. "many" is the large pack (75 with bonus 25 for
	/// rainbow, 45 with bonus 15 for the others) and "few" is the small one (5 or 3).
	/// </summary>
	public void IngameItemShop(BUBBLE_TYPE itemType){

		PlayManager.GetSharedInstance ().SetIsPlayable (false);

		GameObject shopView = null;
		RectTransform popup = null;
		Button many = null;
		Button few = null;

		if (itemType == BUBBLE_TYPE.INGAME_ITEM_RAINBOW) {
			
			BackButtonManager.GetSharedInstance ().AddEvent (CloseRainbowPopup);

			shopView = _ingameShopRainbowBombView;
			popup = shopView.transform.GetChild (0).GetComponent<RectTransform> ();
			many = popup.Find ("Button_75_Buy").GetComponent<Button> ();
			few = popup.Find ("Button_5_Buy").GetComponent<Button>();

			SystemData.Get.SetLanguageByKey (shopView.transform.Find ("Popup/Text_Title").GetComponentInChildren<Text> (), "GameShop_Rainbow_Title");

			SystemData.Get.SetLanguageByKey (shopView.transform.Find ("Popup/Text_Message").GetComponentInChildren<Text> (), "GameShop_Rainbow_Text");

			SystemData.Get.SetLanguageByString (many.transform.Find("Text").GetComponent<Text>(),
				SystemData.Get.GetLanguageString("Shop_Buy").Replace ("*", "75"));

			SystemData.Get.SetLanguageByString (many.transform.Find("Text (1)").GetComponent<Text>(),
				SystemData.Get.GetLanguageString("Shop_Bonus").Replace ("*", "25"));

			SystemData.Get.SetLanguageByString (few.GetComponentInChildren<Text>(),
				SystemData.Get.GetLanguageString("Shop_Buy").Replace ("*", "5"));
		
		} else if (itemType == BUBBLE_TYPE.INGAME_ITEM_WARTER) {
			
			BackButtonManager.GetSharedInstance ().AddEvent (CloseWaterPopup);

			shopView = _ingameShopWaterBombView;
			popup = shopView.transform.GetChild (0).GetComponent<RectTransform> ();
			many = popup.Find ("Button_45_Buy").GetComponent<Button> ();
			few = popup.Find ("Button_3_Buy").GetComponent<Button>();

			SystemData.Get.SetLanguageByKey (shopView.transform.Find ("Popup/Text_Title").GetComponentInChildren<Text> (), "GameShop_Water_Title");

			SystemData.Get.SetLanguageByKey (shopView.transform.Find ("Popup/Text_Message").GetComponentInChildren<Text> (), "GameShop_Water_Text");

			SystemData.Get.SetLanguageByString (many.transform.Find("Text").GetComponent<Text>(),
				SystemData.Get.GetLanguageString("Shop_Buy").Replace ("*", "45"));

			SystemData.Get.SetLanguageByString (many.transform.Find("Text (1)").GetComponent<Text>(),
				SystemData.Get.GetLanguageString("Shop_Bonus").Replace ("*", "15"));

			SystemData.Get.SetLanguageByString (few.GetComponentInChildren<Text>(),
				SystemData.Get.GetLanguageString("Shop_Buy").Replace ("*", "3"));
			
		} else if (itemType == BUBBLE_TYPE.INGAME_ITEM_SAMESAME) {
			
			BackButtonManager.GetSharedInstance ().AddEvent (CloseSameSamePopup);

			shopView = _ingameShopSameSameBombView;
			popup = shopView.transform.GetChild (0).GetComponent<RectTransform> ();
			many = popup.Find ("Button_45_Buy").GetComponent<Button> ();
			few = popup.Find ("Button_3_Buy").GetComponent<Button>();

			SystemData.Get.SetLanguageByKey (shopView.transform.Find ("Popup/Text_Title").GetComponentInChildren<Text> (), "GameShop_Same_Title");

			SystemData.Get.SetLanguageByKey (shopView.transform.Find ("Popup/Text_Message").GetComponentInChildren<Text> (), "GameShop_Same_Text");

			SystemData.Get.SetLanguageByString (many.transform.Find("Text").GetComponent<Text>(),
				SystemData.Get.GetLanguageString("Shop_Buy").Replace ("*", "45"));

			SystemData.Get.SetLanguageByString (many.transform.Find("Text (1)").GetComponent<Text>(),
				SystemData.Get.GetLanguageString("Shop_Bonus").Replace ("*", "15"));

			SystemData.Get.SetLanguageByString (few.GetComponentInChildren<Text>(),
				SystemData.Get.GetLanguageString("Shop_Buy").Replace ("*", "3"));
		}

		// For Russian, the first Text under the large-pack button uses size 24.
		if (SystemData.Get.GetLanguage () == LANGUAGE.RUSIAN) {
			many.GetComponentInChildren<Text> ().fontSize = 24;
		}

		shopView.GetComponent<RectTransform> ().localPosition = Vector3.zero;
		shopView.SetActive (true);

		popup.localScale = Vector3.zero;

		LeanTween.scale (popup, Vector3.one, 0.3f);

		// Listeners of an earlier opening that was closed without a purchase tap are dropped.
		many.onClick.RemoveAllListeners ();
		few.onClick.RemoveAllListeners ();
		popup.Find ("Button_Close").GetComponent<Button> ().onClick.RemoveAllListeners ();

		// The tapped button removes its own listeners first, so a second tap during the purchase
		// does nothing. All three purchase outcomes close the shop through CloseItemShopView,
		// which allows play again. The first outcome also refreshes the item counts, and the
		// second shows the buy-failure popup.
		many.onClick.AddListener (() => {

			AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);

			many.onClick.RemoveAllListeners();

			if (itemType == BUBBLE_TYPE.INGAME_ITEM_RAINBOW) {

				ProgressController.GetSharedInstance().On();
				UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.RAINBOW_BOMB_75, () => {

					CloseItemShopView(popup, shopView);

					UpdateItemShopCount();

					ProgressController.GetSharedInstance().Off();
				}, () => {
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();

					PopupController.Instance(transform, PopupType.ITEN_BUY_FAIL, null, null);
				}, () => {
					
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();
				});

			} else if (itemType == BUBBLE_TYPE.INGAME_ITEM_WARTER) {

				ProgressController.GetSharedInstance().On();
				UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.WATER_BOMB_45, () => {

					CloseItemShopView(popup, shopView);

					UpdateItemShopCount();

					ProgressController.GetSharedInstance().Off();
				}, () => {
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();

					PopupController.Instance(transform, PopupType.ITEN_BUY_FAIL, null, null);
				}, () => {
					
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();
				});

			} else if (itemType == BUBBLE_TYPE.INGAME_ITEM_SAMESAME) {

				ProgressController.GetSharedInstance().On();
				UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.COLOR_BOMB_45, () => {
					CloseItemShopView(popup, shopView);

					UpdateItemShopCount();

					ProgressController.GetSharedInstance().Off();
				}, () => {
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();

					PopupController.Instance(transform, PopupType.ITEN_BUY_FAIL, null, null);
				}, () => {
					
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();
				});

			}
		});

		// Mirrors the large-pack listener with the small-pack purchase types.
		few.onClick.AddListener (() => {

			AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);

			few.onClick.RemoveAllListeners();

			if (itemType == BUBBLE_TYPE.INGAME_ITEM_RAINBOW) {

				ProgressController.GetSharedInstance().On();
				UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.RAINBOW_BOMB_5, () => {

					CloseItemShopView(popup, shopView);

					UpdateItemShopCount();

					ProgressController.GetSharedInstance().Off();
				}, () => {
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();

					PopupController.Instance(transform, PopupType.ITEN_BUY_FAIL, null, null);
				}, () => {
					
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();
				});

			} else if (itemType == BUBBLE_TYPE.INGAME_ITEM_WARTER) {

				ProgressController.GetSharedInstance().On();
				UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.WATER_BOMB_3, () => {

					CloseItemShopView(popup, shopView);

					UpdateItemShopCount();

					ProgressController.GetSharedInstance().Off();
				}, () => {
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();

					PopupController.Instance(transform, PopupType.ITEN_BUY_FAIL, null, null);
				}, () => {
					
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();
				});

			} else if (itemType == BUBBLE_TYPE.INGAME_ITEM_SAMESAME) {

				ProgressController.GetSharedInstance().On();
				UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.COLOR_BOMB_3, () => {
					CloseItemShopView(popup, shopView);

					UpdateItemShopCount();

					ProgressController.GetSharedInstance().Off();
				}, () => {
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();

					PopupController.Instance(transform, PopupType.ITEN_BUY_FAIL, null, null);
				}, () => {
					
					CloseItemShopView(popup, shopView);

					ProgressController.GetSharedInstance().Off();
				});
			}
		});

		// Closes through CloseItemShopView, which also allows play again and removes the shop's
		// back-button action.
		popup.Find ("Button_Close").GetComponent<Button> ().onClick.AddListener (() => {
			AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);

			popup.Find ("Button_Close").GetComponent<Button> ().onClick.RemoveAllListeners();

			CloseItemShopView(popup, shopView);
		});
	}

	/// <summary>
	/// Writes the three saved item counts, then handles each item's unlock. While the furthest
	/// stage reached is below an item's unlock stage, the lock shows and the amount hides. On the
	/// stage just after the unlock stage, the first time only, 3 of that item are granted. For
	/// example, with an unlock stage of 10, the last index 10 and the current index 11 grant the
	/// item once.
	/// </summary>
	public void UpdateItemShopCount(){

		SystemData.Get.SetLanguageByString (_itemButton [0].transform.Find ("Amount/Text").GetComponent<Text>(), UserData.Get.GetRainbowBomb().ToString());
		SystemData.Get.SetLanguageByString (_itemButton [1].transform.Find ("Amount/Text").GetComponent<Text>(), UserData.Get.GetWaterCannon().ToString());
		SystemData.Get.SetLanguageByString (_itemButton [2].transform.Find ("Amount/Text").GetComponent<Text>(), UserData.Get.GetColorBomb().ToString());

		if (UserData.Get.GetLastStageIndex () < Constants.ITEM_READY_STAGE_1) {
			_itemButton [0].transform.Find ("ITEM_1_LOCK").gameObject.SetActive (true);
			_itemButton [0].transform.Find ("Amount").gameObject.SetActive (false);
		} else if (UserData.Get.GetLastStageIndex () == Constants.ITEM_READY_STAGE_1 &&
			UserData.Get.GetCurrentStageIndex () == Constants.ITEM_READY_STAGE_1 + 1 &&
			!DefineManager.Instance ().IsDefine (DefineType.FIRST_ITEM_READY_STAGE_1)) {
			// The define flag is set before the grant, so later calls on the same stage do not
			// grant again.
			DefineManager.Instance ().SetDefine (DefineType.FIRST_ITEM_READY_STAGE_1, 1);
			UserData.Get.AddReceiveItem (ITEM_TYPE.RAINBOW_BOMB, 3);
			SystemData.Get.SetLanguageByString (_itemButton [0].GetComponentInChildren<Text> (), UserData.Get.GetRainbowBomb ().ToString ());
		}

		if (UserData.Get.GetLastStageIndex () < Constants.ITEM_READY_STAGE_2) {
			_itemButton [1].transform.Find ("ITEM_2_LOCK").gameObject.SetActive (true);
			_itemButton [1].transform.Find ("Amount").gameObject.SetActive (false);
		} else if (UserData.Get.GetLastStageIndex () == Constants.ITEM_READY_STAGE_2 &&
			UserData.Get.GetCurrentStageIndex () == Constants.ITEM_READY_STAGE_2 + 1 &&
			!DefineManager.Instance ().IsDefine (DefineType.FIRST_ITEM_READY_STAGE_2)) {
			DefineManager.Instance ().SetDefine (DefineType.FIRST_ITEM_READY_STAGE_2, 1);
			UserData.Get.AddReceiveItem (ITEM_TYPE.WATER_CANNON, 3);
			SystemData.Get.SetLanguageByString (_itemButton [1].GetComponentInChildren<Text> (), UserData.Get.GetWaterCannon ().ToString ());
		}

		if (UserData.Get.GetLastStageIndex () < Constants.ITEM_READY_STAGE_3) {
			_itemButton [2].transform.Find ("ITEM_3_LOCK").gameObject.SetActive (true);
			_itemButton [2].transform.Find ("Amount").gameObject.SetActive (false);
		} else if (UserData.Get.GetLastStageIndex () == Constants.ITEM_READY_STAGE_3 &&
			UserData.Get.GetCurrentStageIndex () == Constants.ITEM_READY_STAGE_3 + 1 &&
			!DefineManager.Instance ().IsDefine (DefineType.FIRST_ITEM_READY_STAGE_3)) {
			DefineManager.Instance ().SetDefine (DefineType.FIRST_ITEM_READY_STAGE_3, 1);
			UserData.Get.AddReceiveItem (ITEM_TYPE.COLOR_BOMB, 3);
			SystemData.Get.SetLanguageByString (_itemButton [2].GetComponentInChildren<Text> (), UserData.Get.GetColorBomb ().ToString ());
		}
	}

	/// <summary>
	/// Back-button close for the rainbow shop. Play is allowed again only after the shrink
	/// finishes, so the board is not touched while the popup is still visible.
	/// </summary>
	private void CloseRainbowPopup(){
		
		LeanTween.scale (_ingameShopRainbowBombView.transform.GetChild (0).GetComponent<RectTransform> (),
			Vector3.zero, 0.15f).setOnComplete (() => {

			PlayManager.GetSharedInstance().SetIsPlayable(true);

			_ingameShopRainbowBombView.SetActive(false);
		});
	}

	private void CloseWaterPopup(){

		LeanTween.scale (_ingameShopWaterBombView.transform.GetChild (0).GetComponent<RectTransform> (),
			Vector3.zero, 0.15f).setOnComplete (() => {

				PlayManager.GetSharedInstance().SetIsPlayable(true);

				_ingameShopWaterBombView.SetActive(false);
			});
	}

	private void CloseSameSamePopup(){

		LeanTween.scale (_ingameShopSameSameBombView.transform.GetChild (0).GetComponent<RectTransform> (),
			Vector3.zero, 0.15f).setOnComplete (() => {

				PlayManager.GetSharedInstance().SetIsPlayable(true);

				_ingameShopSameSameBombView.SetActive(false);
			});
	}

	/// <summary>
	/// Removes the back-button close actions of all three shops, whichever one is open, then
	/// shrinks the popup and allows play again once it is hidden.
	/// </summary>
	private void CloseItemShopView(RectTransform popup, GameObject shopView){

		// The shop's back-button close is no longer needed once the shop closes another way.
		BackButtonManager.GetSharedInstance ().RemoveEvent (CloseRainbowPopup);
		BackButtonManager.GetSharedInstance ().RemoveEvent (CloseWaterPopup);
		BackButtonManager.GetSharedInstance ().RemoveEvent (CloseSameSamePopup);

		LeanTween.scale (popup, Vector3.zero, 0.15f).setOnComplete (() => {

			PlayManager.GetSharedInstance().SetIsPlayable(true);

			shopView.SetActive (false);
		});
	}

	/// <summary>
	/// Fits the scene to a camera taller or shorter than the reference size. With d = current size
	/// minus reference size, it shifts the backgrounds by d in world y, adds round(d / bubble
	/// diameter) to the top row index, and places the mission marker at (-0.6, 6.3 + d). For
	/// example, d = 1.2 with bubble radius 0.3 adds 2 rows, giving 14.
	/// </summary>
	private void ModificationBackground(){
		float U3DOriginalOrthographicSize = 6.665015f;
		float mainOrthographicSize = Camera.main.orthographicSize;

		// The sizes are compared for exact equality, so a size only slightly different still takes
		// the adjusting path, shifting by a tiny d and adding 0 rows.
		if (U3DOriginalOrthographicSize == mainOrthographicSize)
			return; // unity original size

		for (int i = 0; i < _background.Length; i++) {
			_background [i].transform.position = _background [i].transform.position 
				+ new Vector3 (0, mainOrthographicSize - U3DOriginalOrthographicSize);
		}

		float enableRaw = Mathf.Round ((mainOrthographicSize - U3DOriginalOrthographicSize) / 
			(PlayManager.GetSharedInstance().GetBubbleRadius() * 2));

		SetEnableTopIndex (GetEnableTopIndex() + (int)(enableRaw));

		Vector3 missionPosition = new Vector3 (-0.6f, 6.3f);
		missionPosition += new Vector3 (0, mainOrthographicSize - U3DOriginalOrthographicSize);
		SetMissionPosition (missionPosition);
	}

	/// <summary>
	/// Stage indexes start at 1, and the four backgrounds repeat every four stages. Stage 6 gives 5
	/// % 4 = 1, which selects background 1 and blur sprites 2 and 3. C# % keeps the sign, so a
	/// stage index of 0 would give -1.
	/// </summary>
	public void UpdateBackgroundTexture(int stageIndex){

		Transform t = _background [0].transform.parent;

		stageIndex--;

		t.Find ("Default").GetComponent<SpriteRenderer>().sprite = _backgroundSprites[stageIndex % 4];
		t.Find ("BlurBackground/Left").GetComponent<SpriteRenderer>().sprite 
			= _backgroundBlurSprites[stageIndex % 4 * 2];
		t.Find ("BlurBackground/Right").GetComponent<SpriteRenderer>().sprite 
			= _backgroundBlurSprites[stageIndex % 4 * 2 + 1];
	}

	#region Utility Method
	private void SetMissionViewEndListener(System.Action listener){
		_missionViewEndListener = listener;
	}

	/// <summary>
	/// Calls the listener stored by MissionPreview; MissionPreview stores it before its popup can
	/// be skipped by a tap.
	/// </summary>
	private void BroadcastMissionViewEnd(){
		_missionViewEndListener ();
	}

	private void SetIsMissionViewSkip(bool skip){
		_isMissionViewSkip = skip;
	}

	private bool IsMissionViewSkip(){
		return _isMissionViewSkip;
	}

	private void SetIsContinue(){
		_isContinue = true;
	}

	private bool IsContinue(){
		return _isContinue;
	}

	private void SetEnableTopIndex(int index){
		_enableTopIndex = index;
	}

	/// <summary>
	/// Returns 12, plus any rows that ModificationBackground added for the camera size.
	/// </summary>
	public int GetEnableTopIndex(){
		return _enableTopIndex;
	}

	private void SetMissionPosition(Vector3 pos){
		_missionPosition = pos;
	}

	public Vector3 GetMissionPosition(){
		return _missionPosition;
	}
	#endregion
}
