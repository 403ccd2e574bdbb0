/*
 * Builds every popup dialog for the menu UI and handles what happens when its buttons are pressed.
 * Each static factory stores its callbacks in shared static fields, loads a prefab from Resources,
 * parents it, resets its transform, adds a fresh PopupController, assigns it to _instance and then
 * calls the matching Init method. The Init method fills in the localized text and wires listeners
 * that lead to ProcessYesButton, ProcessNoButton or ProcessClose. Those handlers run the stored
 * callback and then call Close, which clears the callbacks, plays the disappear animation and
 * destroys the object 0.25 real seconds later. The buy-item popup also drives a rewarded video ad:
 * ProcessPlayAD records the reward in instance fields, and the ad manager later calls back into
 * FinishAd, CloseAd or FailAd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The factories add this component at runtime to each popup prefab they create. All Init methods
/// reach their prefab through the static _instance, so they must only be called right after a
/// factory has assigned _instance to the new component.
/// </summary>
public class PopupController : MonoBehaviour
{
	/// <summary>
	/// Holds only the most recently created popup. Each factory overwrites it and DelayDestroy
	/// clears it while it still holds that popup.
	/// </summary>
	private static PopupController _instance = null;

	// CALLBACK
	private static VoidCallback _successCallback;
	/// <summary>
	/// Static like the success callback, so only one set of callbacks exists at a time, shared by
	/// all open popups. ProcessNoButton invokes it, and ProcessBuyItem passes it on to the purchase
	/// manager.
	/// </summary>
	private static VoidCallback _cancelCallback;
	/// <summary>
	/// Only InstanceBuyItem assigns this. ProcessBuyItem hands it to the purchase manager, and
	/// ProcessNoButton only checks whether it is set to decide if it should turn the progress
	/// indicator off. It is never invoked here.
	/// </summary>
	private static VoidCallback _failedCallBack;
	private static IntCallback _intCallBack;
	private Image _background;
	private Button _yesButton;
	private Button _noButton;
	private Button _closeButton;

	private int _mapIndex;
	private int _stageIndex;

	private bool _isItem_1;
	private bool _isItem_2;
	private bool _isItem_3;

	/// <summary>
	/// Set by ProcessPlayAD. FinishAd reads it to choose which per-item ad counter to increase.
	/// </summary>
	private ITEM_TYPE _adType;
	/// <summary>
	/// The reward that FinishAd grants. ProcessPlayAD always builds it with an amount of 1.
	/// </summary>
	private PresentItemType _presentType;

	private bool _isFinish;

	/// <summary>
	/// Returns the most recently created popup. It also returns a popup that is closing but not yet
	/// destroyed. It returns null once DelayDestroy has run for that popup, or if no popup was ever
	/// created.
	/// </summary>
	public static PopupController GetInstance ()
	{
		return _instance;
	}

	//시스템 용
	public static PopupController Instance (Transform parent, PopupType type, VoidCallback successCallback = null, VoidCallback cancelCallback = null)
	{
		// Callbacks are stored before the prefab is created because the Init method wires buttons
		// whose handlers read these static fields. This factory leaves _failedCallBack as it was.
		_successCallback = successCallback;
		_cancelCallback = cancelCallback;
		GameObject popup = Instantiate (Resources.Load (Constants.POPUP_DEFAULT_PATH)) as GameObject;
		// SetParent keeps the world position by default, so the following lines reset the scale,
		// size delta and anchored position. This lays the popup out in the parent's frame from its
		// anchors.
		popup.transform.SetParent (parent);
		popup.transform.localScale = Vector3.one;
		popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
		popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
		// _instance must be overwritten before InitDefault runs, because InitDefault finds every
		// child through _instance rather than through this.
		_instance = popup.AddComponent<PopupController> ();
		_instance.InitDefault (type);
		return _instance;
	}

	/// <summary>
	/// Sets the default button labels and hides every button. The switch then enables only the
	/// buttons and text each PopupType needs. After that, listeners are wired on all four buttons,
	/// whether or not they are visible.
	/// </summary>
	public void InitDefault (PopupType type)
	{
		// These default labels are set before the switch so that cases such as CONFIRM_CHANGE or
		// CLOSE_STAGE can overwrite them with their own keys.
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_OnlyOk/Text").GetComponent<Text> (), "Popup_Ok");
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Positive/Text").GetComponent<Text> (), "Popup_Ok");
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Negative/Text").GetComponent<Text> (), "Popup_No");

		// All buttons start hidden. No case below turns Button_Close back on, so its listener is
		// wired but the button stays hidden.
		_instance.transform.Find ("Popup/Button_OnlyOk").gameObject.SetActive (false);
		_instance.transform.Find ("Popup/Button_Close").gameObject.SetActive (false);
		_instance.transform.Find ("Popup/Button_Positive").gameObject.SetActive (false);
		_instance.transform.Find ("Popup/Button_Negative").gameObject.SetActive (false);

		// A PopupType without a case keeps the default labels and shows no button. STAR_INFO also
		// enables no button, and it leaves Text_Title as the prefab has it.
		switch (type) {
		case PopupType.STAR_INFO:
			// "@" becomes the player's current star count and "*" becomes MAX_STAGE_COUNT ×
			// MAX_MAP_PAGE_COUNT × 3. For example, with 20 stages and 5 pages the "*" is replaced
			// by "300".
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (),
				SystemData.Get.GetLanguageString ("Start_Info").Replace ("@", UserData.Get.CurrentStar ().ToString ()).Replace ("*", (Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT * 3).ToString ()));
			break;
		case PopupType.MORE_STAR_1:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Popup_MoreStart_Title");
			// The three MORE_STAR types differ only in the number put in place of "*": 15, 150 or
			// 300. Each of them shows a single OK button.
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Popup_MoreStart_Text").Replace ("*", "15"));
			_instance.transform.Find ("Popup/Button_OnlyOk").gameObject.SetActive (true);
			break;
		case PopupType.MORE_STAR_2:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Popup_MoreStart_Title");
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Popup_MoreStart_Text").Replace ("*", "150"));
			_instance.transform.Find ("Popup/Button_OnlyOk").gameObject.SetActive (true);
			break;
		case PopupType.MORE_STAR_3:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Popup_MoreStart_Title");
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Popup_MoreStart_Text").Replace ("*", "300"));
			_instance.transform.Find ("Popup/Button_OnlyOk").gameObject.SetActive (true);
			break;
		// Shows a yes/no pair that keeps the default "Popup_Ok" and "Popup_No" labels set above.
		case PopupType.OPEN_SLOT:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Cha_Slot_Title");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "Cha_Slot_Text");

			_instance.transform.Find ("Popup/Button_Positive").gameObject.SetActive (true);
			_instance.transform.Find ("Popup/Button_Negative").gameObject.SetActive (true);
			break;
		case PopupType.HEART_NOT_ZERO:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Popup_Notice_Title");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "Cha_Heart");

			_instance.transform.Find ("Popup/Button_OnlyOk").gameObject.SetActive (true);
			break;
		case PopupType.CONFIRM_CHANGE:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Popup_Warring_Title");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "Popup_Change_Text");
			// Overwrites the Positive label that was set before the switch. The Negative label
			// keeps "Popup_No".
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Positive/Text").GetComponent<Text> (), "Button_Warring");

			_instance.transform.Find ("Popup/Button_Positive").gameObject.SetActive (true);
			_instance.transform.Find ("Popup/Button_Negative").gameObject.SetActive (true);
			break;
		case PopupType.CLOSE_STAGE:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Popup_ExitGame_Tile");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "Popup_ExitGame_Text");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Positive/Text").GetComponent<Text> (), "Popip_Exit_Right");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Negative/Text").GetComponent<Text> (), "Popup_Exit_left");

			_instance.transform.Find ("Popup/Button_Positive").gameObject.SetActive (true);
			_instance.transform.Find ("Popup/Button_Negative").gameObject.SetActive (true);

			// The popup's own Canvas and the canvases on both buttons are raised by 10000 on top
			// of their prefab values. For example, a prefab order of 5 becomes 10005. This draws
			// the exit dialog above other canvases. The two buttons are raised as well because
			// they carry their own Canvas components and would otherwise sort below the raised
			// popup.
			_instance.GetComponent<Canvas> ().sortingOrder += 10000;
			_instance.transform.Find ("Popup/Button_Positive").GetComponent<Canvas> ().sortingOrder += 10000;
			_instance.transform.Find ("Popup/Button_Negative").GetComponent<Canvas> ().sortingOrder += 10000;
			break;
		case PopupType.ITEN_BUY_FAIL:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Popup_Fail_Title1");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "Popup_Fail_Text");

			_instance.transform.Find ("Popup/Button_OnlyOk").gameObject.SetActive (true);
			break;
		case PopupType.REVIEW_POPUP:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Popup_Rate2_Title");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "Popup_Rate2_Text");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Positive/Text").GetComponent<Text> (), "Popup_Rate2_Yes");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Negative/Text").GetComponent<Text> (), "Popup_Rate2_No");

			_instance.transform.Find ("Popup/Button_Positive").gameObject.SetActive (true);
			_instance.transform.Find ("Popup/Button_Negative").gameObject.SetActive (true);
			break;
		// Only the Positive button is shown, labelled OK, so this popup can only end through
		// ProcessYesButton.
		case PopupType.NOT_ENOUGH_AD:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Popup_Fail_Title2");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "Popup_Fail_Ads");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Positive/Text").GetComponent<Text> (), "Popup_Ok");

			_instance.transform.Find ("Popup/Button_Positive").gameObject.SetActive (true);
			break;
		case PopupType.APP_QUIT:
			//App Quit
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Popup_Exit_Tile");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "Popup_Exit_Text");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Positive/Text").GetComponent<Text> (), "Popup_Yes");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Negative/Text").GetComponent<Text> (), "Popup_No");

			_instance.transform.Find ("Popup/Button_Positive").gameObject.SetActive (true);
			_instance.transform.Find ("Popup/Button_Negative").gameObject.SetActive (true);
			break;
		case PopupType.UNPREPARED_START_ITEM:
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "StartShop_Unprepareditem_Title");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "StartShop_Unprepareditem_Text");

			_instance.transform.Find ("Popup/Button_OnlyOk").gameObject.SetActive (true);
			break;
		}
		// Both OnlyOk and Positive run ProcessYesButton, Negative runs ProcessNoButton, and Close
		// runs ProcessClose, which skips every callback. Each handler looks up its button through
		// _instance when it is clicked, not when it is wired.
		_instance.transform.Find ("Popup/Button_OnlyOk").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_OnlyOk").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessYesButton ();
		});
		_instance.transform.Find ("Popup/Button_Positive").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_Positive").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessYesButton ();
		});
		_instance.transform.Find ("Popup/Button_Negative").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_Negative").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessNoButton ();
		});
		_instance.transform.Find ("Popup/Button_Close").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_Close").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessClose ();
		});
	}

	/// <summary>
	/// Shows an item that was received, with a sprite chosen by the caller. Only the success
	/// callback is replaced, so any cancel or failed callback already stored remains until Close
	/// clears it.
	/// </summary>
	public static PopupController InstanceGetItem (Transform parent, ITEM_TYPE type, int amount, Sprite image, VoidCallback successCallback)
	{
		_successCallback = successCallback;
		GameObject popup = Instantiate (Resources.Load (Constants.POPUP_GET_ITEM_PATH)) as GameObject;
		popup.transform.SetParent (parent);
		popup.transform.localScale = Vector3.one;
		popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
		popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
		_instance = popup.AddComponent<PopupController> ();
		_instance.InitGetItem (type, amount, image);
		return _instance;
	}

	/// <summary>
	/// Builds the message from the "Item_Get_Text" template. "@" becomes the item name and "*"
	/// becomes the amount; for example, HEART with amount 5 gives the heart shop name and "5".
	/// Types other than the four listed leave itemText empty, so "@" is removed from the message.
	/// </summary>
	private void InitGetItem (ITEM_TYPE type, int amount, Sprite image)
	{
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Item_Get_Title");
		_instance.transform.Find ("Popup/Image_GetItem").GetComponent<Image> ().sprite = image;
		_instance.transform.Find ("Popup/Image_GetItem").GetComponent<Image> ().SetNativeSize ();
		string itemText = string.Empty;
		if (type == ITEM_TYPE.RAINBOW_BOMB) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Rainbow_Title");
		} else if (type == ITEM_TYPE.WATER_CANNON) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Water_Title");
		} else if (type == ITEM_TYPE.COLOR_BOMB) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Same_Title");
		} else if (type == ITEM_TYPE.HEART) {
			itemText = SystemData.Get.GetLanguageString ("HeartShop_Name");
		}
		_instance.transform.Find ("Popup/Image_GetItem").GetComponent<Image> ().SetNativeSize ();
		SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Item_Get_Text").Replace ("@", itemText).Replace ("*", amount.ToString ()));
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_OK/Text").GetComponent<Text> (), "Popup_Ok");

		// The OK button always goes through ProcessYesButton, so the caller's success callback
		// runs before the popup closes.
		_instance.transform.Find ("Popup/Button_OK").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_OK").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessYesButton ();
		});
	}

	/// <summary>
	/// Starts a store purchase for the chosen product, turns the progress indicator on and closes
	/// the popup straight away. HEART_DEFAULT is sent to the store as HEART_X5. Each other listed
	/// type is sent unchanged. Any other type starts no purchase but still shows the indicator and
	/// closes.
	/// </summary>
	void ProcessBuyItem (BUY_TYPE type)
	{
		NLOG.Nlog (GetType ().Name, "ProcessBuyItem", type.ToString ());
		if (type == BUY_TYPE.HEART_DEFAULT) {
			// The three callbacks are passed as delegate arguments, so the purchase manager keeps
			// them even after Close sets the static fields to null a few lines later.
			UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.HEART_X5, _successCallback, _failedCallBack, _cancelCallback);
		} else if (type == BUY_TYPE.UNLIMIT_3) {
			UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.UNLIMIT_3, _successCallback, _failedCallBack, _cancelCallback);
		} else if (type == BUY_TYPE.UNLIMIT_24) {
			UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.UNLIMIT_24, _successCallback, _failedCallBack, _cancelCallback);
		} else if (type == BUY_TYPE.START_BUBBLE_X3) {
			UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.START_BUBBLE_X3, _successCallback, _failedCallBack, _cancelCallback);
		} else if (type == BUY_TYPE.START_BUBBLE_X45) {
			UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.START_BUBBLE_X45, _successCallback, _failedCallBack, _cancelCallback);
		} else if (type == BUY_TYPE.START_CHICK_X5) {
			UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.START_CHICK_X5, _successCallback, _failedCallBack, _cancelCallback);
		} else if (type == BUY_TYPE.START_CHICK_X75) {
			UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.START_CHICK_X75, _successCallback, _failedCallBack, _cancelCallback);
		} else if (type == BUY_TYPE.START_GUIDE_X3) {
			UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.START_GUIDE_X3, _successCallback, _failedCallBack, _cancelCallback);
		} else if (type == BUY_TYPE.START_GUIDE_X45) {
			UnityInAppPurchaseManager.GetSharedInstance ().InitiatingPurchase (BUY_TYPE.START_GUIDE_X45, _successCallback, _failedCallBack, _cancelCallback);
		}
		ProgressController.GetSharedInstance ().On ();
		Close ();
	}

	/// <summary>
	/// Picks one of three prefabs based on the item type. Any other type creates nothing and
	/// returns whatever _instance already held, which may be an older popup or null. The callbacks
	/// have already been overwritten at that point.
	/// </summary>
	public static PopupController InstanceBuyItem (Transform parent, ITEM_TYPE type, VoidCallback successCallback = null, VoidCallback failedCallback = null, VoidCallback cancelCallback = null)
	{
		_successCallback = successCallback;
		_cancelCallback = cancelCallback;
		_failedCallBack = failedCallback;

		// The three branches differ only in the prefab path. Each one assigns _instance before
		// calling InitBuyItem, because InitBuyItem finds its children through _instance.
		if (type == ITEM_TYPE.PLUS_BALL) {
			GameObject popup = Instantiate (Resources.Load (Constants.POPUP_BUY_PLUS_BALL_PATH)) as GameObject;
			popup.transform.SetParent (parent);
			popup.transform.localScale = Vector3.one;
			popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
			popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
			_instance = popup.AddComponent<PopupController> ();
			_instance.InitBuyItem (type);
		} else if (type == ITEM_TYPE.START_BOMB) {
			GameObject popup = Instantiate (Resources.Load (Constants.POPUP_BUY_BOMB_PATH)) as GameObject;
			popup.transform.SetParent (parent);
			popup.transform.localScale = Vector3.one;
			popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
			popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
			_instance = popup.AddComponent<PopupController> ();
			_instance.InitBuyItem (type);
		} else if (type == ITEM_TYPE.GUIDE) {
			GameObject popup = Instantiate (Resources.Load (Constants.POPUP_BUY_GUIDE_PATH)) as GameObject;
			popup.transform.SetParent (parent);
			popup.transform.localScale = Vector3.one;
			popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
			popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
			_instance = popup.AddComponent<PopupController> ();
			_instance.InitBuyItem (type);
		}
		return _instance;
	}

	/// <summary>
	/// Wires the ad button, the two purchase buttons and the close button, and sets the labels for
	/// the item type. If the player already holds that item, the purchase and ad listeners are
	/// removed again.
	/// </summary>
	public void InitBuyItem (ITEM_TYPE type)
	{
		NLOG.Nlog (GetType ().Name, "InitBuyItem", type.ToString ());
		_instance.GetComponent<Animation> ().Play ("Popup_Appear");
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.POPUP);
		Button playAd = _instance.transform.Find ("Popup/Button_Buy_Ads").GetComponent<Button> ();
		// When clicked, the ad button disables its own Button component so further clicks do
		// nothing. FinishAd, CloseAd and FailAd each enable it again.
		playAd.onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_Buy_Ads").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			NLOG.Nlog (GetType ().Name, "InitBuyItem", "Play ad and receive reward");
			_instance.transform.Find ("Popup/Button_Buy_Ads").GetComponent<Button> ().enabled = false;
			ProcessPlayAD (type);
		});
		// Each item allows 5 ad rewards. At a count of 5 or more, the ad button becomes
		// non-interactable and its badge is hidden. Otherwise the badge shows the remaining count;
		// for example, a count of 3 shows "2".
		if (type == ITEM_TYPE.PLUS_BALL) {
			if (UserData.Get.GetPlusBallAdCount () >= 5) {
				playAd.interactable = false;
				playAd.transform.Find ("Noti").gameObject.SetActive (false);
			}
			SystemData.Get.SetLanguageByString (playAd.transform.Find ("Noti/Text").GetComponent<Text> (), (5 - UserData.Get.GetPlusBallAdCount ()).ToString ());
		} else if (type == ITEM_TYPE.START_BOMB) {
			if (UserData.Get.GetStartBombAdCount () >= 5) {
				playAd.interactable = false;
				playAd.transform.Find ("Noti").gameObject.SetActive (false);
			}
			SystemData.Get.SetLanguageByString (playAd.transform.Find ("Noti/Text").GetComponent<Text> (), (5 - UserData.Get.GetStartBombAdCount ()).ToString ());
		} else if (type == ITEM_TYPE.GUIDE) {
			if (UserData.Get.GetGuideAdCount () >= 5) {
				playAd.interactable = false;
				playAd.transform.Find ("Noti").gameObject.SetActive (false);
			}
			SystemData.Get.SetLanguageByString (playAd.transform.Find ("Noti/Text").GetComponent<Text> (), (5 - UserData.Get.GetGuideAdCount ()).ToString ());
		}

		Button buySmall = _instance.transform.Find ("Popup/Button_3_Buy").GetComponent<Button> ();
		// The small button buys START_BUBBLE_X3 for PLUS_BALL and START_CHICK_X5 for START_BOMB.
		// The else branch gives START_GUIDE_X3, which the factory only reaches with GUIDE.
		buySmall.onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_3_Buy").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			if (type == ITEM_TYPE.PLUS_BALL) {
				ProcessBuyItem (BUY_TYPE.START_BUBBLE_X3);
			} else if (type == ITEM_TYPE.START_BOMB) {
				ProcessBuyItem (BUY_TYPE.START_CHICK_X5);
			} else {
				ProcessBuyItem (BUY_TYPE.START_GUIDE_X3);
			}
		});

		Button buyLarge = _instance.transform.Find ("Popup/Button_45_Buy").GetComponent<Button> ();
		// The large button follows the same mapping as the small one, using the larger products
		// START_BUBBLE_X45, START_CHICK_X75 and START_GUIDE_X45.
		buyLarge.onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_45_Buy").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			if (type == ITEM_TYPE.PLUS_BALL) {
				ProcessBuyItem(BUY_TYPE.START_BUBBLE_X45);
			} else if (type == ITEM_TYPE.START_BOMB) {
				ProcessBuyItem(BUY_TYPE.START_CHICK_X75);			
			} else {
				ProcessBuyItem(BUY_TYPE.START_GUIDE_X45);			
			}
		});

		// The close button calls Close directly, so no callback runs when this popup is dismissed.
		_instance.transform.Find ("Popup/Button_Close").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_Close").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			Close ();
		});

		// Button labels match the products. PLUS_BALL and GUIDE show 3 and 45 with a bonus of 15,
		// while START_BOMB shows 5 and 75 with a bonus of 25. "*" in each template is replaced by
		// that number.
		if (type == ITEM_TYPE.PLUS_BALL) {
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "StartShop_3ball_Title");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "StartShop_3ball_Text");
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_3_Buy/Text").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Shop_Buy").Replace ("*", "3"));
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_45_Buy/Text").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Shop_Buy").Replace ("*", "45"));
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_45_Buy/Text (1)").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Shop_Bonus").Replace ("*", "15"));
			// If the player already owns at least one of the item, the listeners added above are
			// removed. The ad and buy buttons stay visible but do nothing, and only the close
			// button still works. RemoveAllListeners only removes listeners added in code, not
			// ones set in the inspector.
			if (UserData.Get.GetCountPlusBall () > 0) {
				playAd.onClick.RemoveAllListeners ();
				buySmall.onClick.RemoveAllListeners ();
				buyLarge.onClick.RemoveAllListeners ();
			}
		} else if (type == ITEM_TYPE.START_BOMB) {
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "StartShop_Boom_Title");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "StartShop_Boom_Text");
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_3_Buy/Text").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Shop_Buy").Replace ("*", "5"));
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_45_Buy/Text").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Shop_Buy").Replace ("*", "75"));
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_45_Buy/Text (1)").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Shop_Bonus").Replace ("*", "25"));
			if (UserData.Get.GetCountStartBomb () > 0) {
				playAd.onClick.RemoveAllListeners ();
				buySmall.onClick.RemoveAllListeners ();
				buyLarge.onClick.RemoveAllListeners ();
			}
		} else if (type == ITEM_TYPE.GUIDE) {
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "StartShop_Guide_Title");
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "StartShop_Guide_Text");
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_3_Buy/Text").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Shop_Buy").Replace ("*", "3"));
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_45_Buy/Text").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Shop_Buy").Replace ("*", "45"));
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_45_Buy/Text (1)").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Shop_Bonus").Replace ("*", "15"));
			if (UserData.Get.GetCountGuide ()> 0) {
				playAd.onClick.RemoveAllListeners ();
				buySmall.onClick.RemoveAllListeners ();
				buyLarge.onClick.RemoveAllListeners ();
			}
		}

		// The ad button's icon is taken from ItemSpriteSamll, indexed by the ITEM_TYPE value. This
		// requires that array to follow the enum's order.
		_instance.transform.Find ("Popup/Button_Buy_Ads/Image (2)").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().ItemSpriteSamll [(int)type];
		_instance.transform.Find ("Popup/Button_Buy_Ads/Image (2)").GetComponent<Image> ().SetNativeSize ();
		SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_Buy_Ads/Text (1)").GetComponent<Text> (), "x1");
	}

	#region ADS
	/// <summary>
	/// Mutes the music, shows the progress indicator and records a reward of one item of this type
	/// before the ad starts. FinishAd depends on those fields. The three handlers passed to the ad
	/// manager are methods of this popup.
	/// </summary>
	private void ProcessPlayAD (ITEM_TYPE type)
	{
		NLOG.Nlog (GetType ().Name, "ProcessPlayAD", string.Empty);
		AudioPlayManager.GetSharedInstance ().BGMMute (true);
		ProgressController.GetSharedInstance ().On ();
		_presentType = new PresentItemType (type, 1);
		_adType = type;
		AdGenerationManager.Get.ShowDelayedVideoAd (FinishAd, CloseAd, FailAd);

		// Logs a "show_ad" analytics event whose location is the lowercased item type; for
		// example, PLUS_BALL is logged as "plus_ball".
		MinimalJson.JsonObject location = new MinimalJson.JsonObject();
		location.set("location", type.ToString().ToLower());
		NAnalytics.GetSharedInstance().Set("show_ad", location);
	}

	/// <summary>
	/// Grants the reward recorded by ProcessPlayAD, increases the per-type ad counter that
	/// InitBuyItem compares against 5, refreshes the heart and item counts and enables the ad
	/// button again. It neither restores the music nor closes the popup; CloseAd does both.
	/// </summary>
	public void FinishAd ()
	{
		NLOG.Nlog (GetType ().Name, "ProcessPlayAD", "FinishAd");
		UserData.Get.AddReceiveItem (_presentType.GetItemType (), _presentType.GetAmount ());

		// Only the three buy-popup types have counters. Any other _adType grants the item without
		// increasing a counter.
		if (_adType == ITEM_TYPE.PLUS_BALL) {
			UserData.Get.AddPlusBallAdCount ();
		} else if (_adType == ITEM_TYPE.START_BOMB) {
			UserData.Get.AddStartBombAdCount ();
		} else if (_adType == ITEM_TYPE.GUIDE) {
			UserData.Get.AddGuideAdCount ();
		}

		MenuSceneController.Get.RefreshHeartCount ();
		StagePanelController.GetInstance ().RefreshItemCount ();
		_instance.transform.Find ("Popup/Button_Buy_Ads").GetComponent<Button> ().enabled = true;
	}

	/// <summary>
	/// Restores the music to match the setting: when BGM is on, BGMMute(false) is called, otherwise
	/// BGMMute(true). It then hides the progress indicator and closes the popup without running any
	/// callback.
	/// </summary>
	public void CloseAd ()
	{
		NLOG.Nlog (GetType ().Name, "ProcessPlayAD", "CloseAd");
		AudioPlayManager.GetSharedInstance ().BGMMute (SystemData.Get.GetBGM () ? false : true);
		ProgressController.GetSharedInstance ().Off ();
		ProcessClose ();
		// This still finds the button after ProcessClose because Close only schedules Destroy,
		// 0.25 real seconds later.
		_instance.transform.Find ("Popup/Button_Buy_Ads").GetComponent<Button> ().enabled = true;
	}

	/// <summary>
	/// Undoes the music and progress changes just as CloseAd does, but leaves the popup open and
	/// the ad button enabled, so the player can try again.
	/// </summary>
	public void FailAd ()
	{
		NLOG.Nlog (GetType ().Name, "ProcessPlayAD", "FailAd");
		AudioPlayManager.GetSharedInstance ().BGMMute (SystemData.Get.GetBGM () ? false : true);
		ProgressController.GetSharedInstance ().Off ();
		_instance.transform.Find ("Popup/Button_Buy_Ads").GetComponent<Button> ().enabled = true;
	}
	#endregion

	/// <summary>
	/// Shows the details of a character. Only the success callback is set here; it runs when a
	/// character the player does not own yet is confirmed with the USE button.
	/// </summary>
	public static PopupController InstanceCharacterInfo (Transform parent, CharacterInfo info, VoidCallback successCallback)
	{
		_successCallback = successCallback;
		GameObject popup = Instantiate (Resources.Load (Constants.POPUP_NEKO_INFO_PATH)) as GameObject;
		popup.transform.SetParent (parent);
		popup.transform.localScale = Vector3.one;
		popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
		popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
		_instance = popup.AddComponent<PopupController> ();
		_instance.InitCharacterInformation (info);
		return _instance;
	}

	// 네코정보 열기
	private void InitCharacterInformation (CharacterInfo info)
	{
		// Characters whose index is in the used list get an OK button that only closes the popup,
		// and their close button is hidden. Other characters get a USE button that runs the
		// success callback and a visible close button that runs the cancel path.
		NLOG.Nlog (GetType ().Name, "Character info", string.Empty);
		_instance.GetComponent<Animation> ().Play ("Popup_Appear");
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.POPUP);
		string nameKey = "Neko_Name_" + string.Format ("{0:00}", info.GetCharacterIndex () + 1);
		string infoKey = "Neko_Info_" + string.Format ("{0:00}", info.GetCharacterIndex () + 1);
		if (UserData.Get.GetUsedCharacterList ().Contains (info.GetCharacterIndex ())) {
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), info.GetName ());
			_instance.transform.Find ("Popup/Image_NPC").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().CharacterSpriteBig [info.GetCharacterIndex ()];
			_instance.transform.Find ("Popup/Image_NPC").GetComponent<Image> ().SetNativeSize ();
			_instance.transform.Find ("Popup/Image_NPC").GetComponent<Image> ().color = Color.white;
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), info.GetSubscript ());
			// Only in the owned branch, Traditional Chinese turns off best-fit and fixes the
			// message size at 25.
			if (SystemData.Get.GetLanguage () == LANGUAGE.CHINES_TRADITINAL) {
				_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> ().resizeTextForBestFit = false;
				_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> ().fontSize = 25;
			}
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Info/Text_Product").GetComponent<Text> (), "Cha_Make");
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Time").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Cha_Time").Replace ("*", "1"));
			// The UNLIMITE_15 item uses the sprite two slots after its enum value. For example, an
			// enum value of 10 uses ItemSpriteSamll[12]. It shows a minutes label with 15 in place
			// of "*" and moves that label to (-35, -117).
			if (info.GetItemType () == ITEM_TYPE.UNLIMITE_15) {
				_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().ItemSpriteSamll [(int)info.GetItemType () + 2];
				_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().SetNativeSize ();
				SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Amount (1)").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Cha_Time_Min").Replace ("*", "15"));
				_instance.transform.Find ("Popup/Info/Text_Amount (1)").GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-35f, -117);
			} else {
				_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().ItemSpriteSamll [(int)info.GetItemType ()];
				_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().SetNativeSize ();
				SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Amount (1)").GetComponent<Text> (), "x" + info.GetAmount ().ToString ());
			}

			// The time is shown as the raw GetTime value followed by ":00"; for example, 3 becomes
			// "3:00".
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Time (1)").GetComponent<Text> (), info.GetTime ().ToString () + ":00");
			_instance.transform.Find ("Popup/Button_USE").GetComponent<Button> ().onClick.AddListener (() =>
			{
				_instance.transform.Find ("Popup/Button_USE").GetComponent<Animation> ().Play ("Button_Reactor");
				AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
				ProcessClose ();
			});
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_USE/Text").GetComponent<Text> (), "Popup_Ok");
			_instance.transform.Find ("Popup/Button_Close").gameObject.SetActive (false);
		} else {
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), info.GetName ());
			_instance.transform.Find ("Popup/Image_NPC").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().CharacterSpriteBig [info.GetCharacterIndex ()];
			_instance.transform.Find ("Popup/Image_NPC").GetComponent<Image> ().SetNativeSize ();
			_instance.transform.Find ("Popup/Image_NPC").GetComponent<Image> ().color = Color.white;
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), info.GetSubscript ());
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Info/Text_Product").GetComponent<Text> (), "Cha_Make");
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Time").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Cha_Time").Replace ("*", "1"));
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Time (1)").GetComponent<Text> (), info.GetTime ().ToString () + ":00");
			if (info.GetItemType () == ITEM_TYPE.UNLIMITE_15) {
				_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().ItemSpriteSamll [(int)info.GetItemType () + 2];
				_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().SetNativeSize ();
				SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Amount (1)").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Cha_Time_Min").Replace ("*", "15"));
				_instance.transform.Find ("Popup/Info/Text_Amount (1)").GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-35f, -117);
			} else {
				_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().ItemSpriteSamll [(int)info.GetItemType ()];
				_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().SetNativeSize ();
				SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Amount (1)").GetComponent<Text> (), "x" + info.GetAmount ().ToString ());
			}

			// Unlike the owned branch, the USE button here runs ProcessYesButton, and the close
			// button runs ProcessNoButton, so the stored callbacks take effect.
			_instance.transform.Find ("Popup/Button_USE").GetComponent<Button> ().onClick.AddListener (() =>
			{
				_instance.transform.Find ("Popup/Button_USE").GetComponent<Animation> ().Play ("Button_Reactor");
				AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
				ProcessYesButton ();
			});
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_USE/Text").GetComponent<Text> (), "Cha_info_Item");
			_instance.transform.Find ("Popup/Button_Close").gameObject.SetActive (true);
			_instance.transform.Find ("Popup/Button_Close").GetComponent<Button> ().onClick.AddListener (() =>
			{
				_instance.transform.Find ("Popup/Button_Close").GetComponent<Animation> ().Play ("Button_Reactor");
				AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
				ProcessNoButton ();
			});
		}
	}

	/// <summary>
	/// Shows a locked character. This factory does not touch any callback, and its only button runs
	/// ProcessClose, so no stored callback is ever invoked from this popup.
	/// </summary>
	public static PopupController InstanceLockCharacterInfo (Transform parent, CharacterInfo info)
	{
		GameObject popup = Instantiate (Resources.Load (Constants.POPUP_LOCK_NEKO_INFO_PATH)) as GameObject;
		popup.transform.SetParent (parent);
		popup.transform.localScale = Vector3.one;
		popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
		popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
		_instance = popup.AddComponent<PopupController> ();
		_instance.InitLockCharacterInformation (info);
		return _instance;
	}

	// 잠긴네코정보 연기
	private void InitLockCharacterInformation (CharacterInfo info)
	{
		// The character sprite is tinted with LOCK_COLOR and the ray effect is hidden. The message
		// tells the player which stage the character comes from by putting GetStage in place of
		// "*".
		_instance.GetComponent<Animation> ().Play ("Popup_Appear");
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.POPUP);

		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Cha_Get_Title");
		_instance.transform.Find ("Popup/fx_ray (1)").gameObject.SetActive (false);
		_instance.transform.Find ("Popup/Image_NPC").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().CharacterSpriteBig [info.GetCharacterIndex ()];
		_instance.transform.Find ("Popup/Image_NPC").GetComponent<Image> ().SetNativeSize ();
		_instance.transform.Find ("Popup/Image_NPC").GetComponent<Image> ().color = Constants.LOCK_COLOR;
		SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Cha_Get_Howto").Replace ("*", info.GetStage ().ToString ()));
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Info/Text_Product").GetComponent<Text> (), "Cha_Make");
		SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Time").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Cha_Time").Replace ("*", "1"));
		if (info.GetItemType () == ITEM_TYPE.UNLIMITE_15) {
			// For UNLIMITE_15, this replaces the stage message set a few lines above with the
			// fixed "Cha_Get_Howto_1" text.
			SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), "Cha_Get_Howto_1");
			_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().ItemSpriteSamll [(int)info.GetItemType () + 2];
			_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().SetNativeSize ();
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Amount (1)").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Cha_Time_Min").Replace ("*", "15"));
			_instance.transform.Find ("Popup/Info/Text_Amount (1)").GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-35f, -117);
		} else {
			_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().ItemSpriteSamll [(int)info.GetItemType ()];
			_instance.transform.Find ("Popup/Info/Image_ProductItem (1)").GetComponent<Image> ().SetNativeSize ();
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Amount (1)").GetComponent<Text> (), "x" + info.GetAmount ().ToString ());
		}
		SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Info/Text_Time (1)").GetComponent<Text> (), info.GetTime ().ToString () + ":00");
		_instance.transform.Find ("Popup/Button_USE").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_USE").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessClose ();
		});
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_USE/Text").GetComponent<Text> (), "Popup_Ok");
		_instance.transform.Find ("Popup/Button_Close").gameObject.SetActive (false);
	}

	//네코상자 아이템 획득
	public static PopupController InstanceGetItem (Transform parent, CharacterInfo info, VoidCallback successCallback)
	{
		// This overload takes a CharacterInfo in place of the type, amount and sprite. C# picks
		// the overload from the argument types, and both load the same get-item prefab.
		_successCallback = successCallback;
		GameObject popup = Instantiate (Resources.Load (Constants.POPUP_GET_ITEM_PATH)) as GameObject;
		popup.transform.SetParent (parent);
		popup.transform.localScale = Vector3.one;
		popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
		popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
		_instance = popup.AddComponent<PopupController> ();
		_instance.InitGetItem (info);
		return _instance;
	}

	/// <summary>
	/// Unlike the other overload, the sprite comes from ItemSpriteBig indexed by the item type, and
	/// the amount from info. It names eight item types; any other type leaves "@" replaced by an
	/// empty string.
	/// </summary>
	private void InitGetItem (CharacterInfo info)
	{
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Item_Get_Title");
		_instance.transform.Find ("Popup/Image_GetItem").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().ItemSpriteBig [(int)info.GetItemType ()];
		_instance.transform.Find ("Popup/Image_GetItem").GetComponent<Image> ().SetNativeSize ();

		string itemText = string.Empty;
		if (info.GetItemType () == ITEM_TYPE.HEART) {
			itemText = SystemData.Get.GetLanguageString ("HeartShop_Name");
		} else if (info.GetItemType () == ITEM_TYPE.PLUS_BALL) {
			itemText = SystemData.Get.GetLanguageString ("StartShop_3ball_Title");
		} else if (info.GetItemType () == ITEM_TYPE.START_BOMB) {
			itemText = SystemData.Get.GetLanguageString ("StartShop_Boom_Title");
		} else if (info.GetItemType () == ITEM_TYPE.GUIDE) {
			itemText = SystemData.Get.GetLanguageString ("StartShop_Guide_Title");
		} else if (info.GetItemType () == ITEM_TYPE.PLUS_BALL_5) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Continue_Name");
		} else if (info.GetItemType () == ITEM_TYPE.RAINBOW_BOMB) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Rainbow_Title");
		} else if (info.GetItemType () == ITEM_TYPE.WATER_CANNON) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Water_Title");
		} else if (info.GetItemType () == ITEM_TYPE.COLOR_BOMB) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Same_Title");
		}

		SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Text_Message").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Item_Get_Text").Replace ("@", itemText).Replace ("*", info.GetAmount ().ToString ()));
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_OK/Text").GetComponent<Text> (), "Popup_Ok");

		_instance.transform.Find ("Popup/Button_OK").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_OK").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessYesButton ();
		});
	}

	/// <summary>
	/// This factory leaves the static callbacks as they are. Because the close button goes through
	/// ProcessNoButton, any cancel callback still stored from an earlier popup will run when this
	/// one is closed.
	/// </summary>
	public static PopupController InstanceAnimation (Transform parent)
	{
		GameObject popup = Instantiate (Resources.Load (Constants.POPUP_ANIMATION_PATH)) as GameObject;
		popup.transform.SetParent (parent);
		popup.transform.localScale = Vector3.one;
		popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
		popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
		_instance = popup.AddComponent<PopupController> ();
		_instance.InitAnimation ();
		return _instance;
	}

	private void InitAnimation ()
	{
		_instance.GetComponent<Animation> ().Play ("Popup_Appear");
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.POPUP);

		// Each button plays its press animation and sound, then opens a fixed external address.
		// The close button ends the popup through ProcessNoButton.
		_instance.transform.Find ("Popup/Cartoon/Button_Go").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Cartoon/Button_Go").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessCartoon ();
		});

		_instance.transform.Find ("Popup/Animation/Button_Go").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Animation/Button_Go").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessAnimation ();
		});
		_instance.transform.Find ("Popup/Button_Youtube").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_Youtube").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessYoutube ();
		});
		_instance.transform.Find ("Popup/Button_Twitter").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_Twitter").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessTwitter ();
		});
		_instance.transform.Find ("Popup/Button_Close").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Button_Close").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessNoButton ();
		});

		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Feature_Title");
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Cartoon/Text_CARTOON").GetComponent<Text> (), "Feature_Cartoon");
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Cartoon/Button_Go/Text").GetComponent<Text> (), "Feature_View");
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Animation/Text_ANIMATION").GetComponent<Text> (), "Feature_Animation");
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Animation/Button_Go/Text").GetComponent<Text> (), "Feature_View");
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Community").GetComponent<Text> (), "Feature_Community");
		// The label key and the handler name differ here. The button's behaviour is set by
		// ProcessYoutube, which opens whatever address it holds.
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Youtube/Text").GetComponent<Text> (), "Feature_Facebook");
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Button_Twitter/Text").GetComponent<Text> (), "Feature_Twitter");
	}

	/// <summary>
	/// These four handlers only call Application.OpenURL with a hard-coded address. None of them
	/// closes the popup or runs a callback.
	/// </summary>
	private void ProcessCartoon ()
	{
		Application.OpenURL ("http://www.catgame.example/comic/");
	}

	private void ProcessAnimation ()
	{
		Application.OpenURL ("http://catgame-anime.example");
	}

	private void ProcessYoutube ()
	{
		Application.OpenURL ("https://www.facebook.com/catgame.sample/");
	}

	private void ProcessTwitter ()
	{
		Application.OpenURL ("https://twitter.com/catgame_sample");
	}

	//히든 네코 상자 획득
	public static PopupController InstanceOpenHiddenCharacterBox (Transform parent, int characterIndex, VoidCallback successCallback)
	{
		// Shows the animation of opening a hidden character box. Only the success callback is
		// replaced; it runs from the result panel's OK button.
		_successCallback = successCallback;
		GameObject popup = Instantiate (Resources.Load (Constants.POPUP_CLEAR_GIFT_BOX_PATH)) as GameObject;
		popup.transform.SetParent (parent);
		popup.transform.localScale = Vector3.one;
		popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
		popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
		_instance = popup.AddComponent<PopupController> ();
		_instance.InitOpenHiddenCharacterBox (characterIndex);
		return _instance;
	}

	private void InitOpenHiddenCharacterBox (int characterIndex)
	{
		// The character is looked up by its position in UserData's list. The sprite index then
		// comes from info.GetCharacterIndex(), so the two can differ if the list is not stored in
		// index order.
		CharacterInfo info = UserData.Get.GetCharacterInfo () [characterIndex];
		_instance.transform.Find ("Popup/Set").GetComponent<Animation> ().Play ("Direction_NekoOpen");
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Set/2_RESULT/Text_Found_Neko").GetComponent<Text> (), "Open_Box_Title");
		SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Set/2_RESULT/Text_NekoName").GetComponent<Text> (), info.GetName ());
		_instance.transform.Find ("Popup/Set/2_RESULT/Image_Neko").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().CharacterSpriteBig [info.GetCharacterIndex ()];
		_instance.transform.Find ("Popup/Set/2_RESULT/Image_Neko").GetComponent<Image> ().SetNativeSize ();
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Set/2_RESULT/Product/Text_Product").GetComponent<Text> (), "Cha_Make");
		_instance.transform.Find ("Popup/Set/2_RESULT/Product/Image_ProductItem").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().ItemSpriteSamll [(int)info.GetItemType ()];
		_instance.transform.Find ("Popup/Set/2_RESULT/Product/Image_ProductItem").GetComponent<Image> ().SetNativeSize ();
		SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Set/2_RESULT/Product/Text_Amount").GetComponent<Text> (), "x" + info.GetAmount ().ToString ());
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Set/2_RESULT/Text_Message").GetComponent<Text> (), "Open_Box_Text2");
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Set/2_RESULT/Button_OK/Text").GetComponent<Text> (), "Popup_Ok");
		// This OK button has no press animation or sound, unlike the other popups, and goes
		// straight to ProcessYesButton.
		_instance.transform.Find ("Popup/Set/2_RESULT/Button_OK").GetComponent<Button> ().onClick.AddListener (() =>
		{
			ProcessYesButton ();
		});

		StartCoroutine (HiddenBoxOpenSound ());
	}

	/// <summary>
	/// Sound cues are timed to the opening animation: BOX_START at 0.2 s, BOX_OPEN at 1.2 s and
	/// BOX_GET at 3.0 s after start. WaitForSeconds uses scaled time, so a time scale of 0 pauses
	/// them. Destroying the popup stops the coroutine, which skips any cues still pending.
	/// </summary>
	IEnumerator HiddenBoxOpenSound ()
	{
		yield return new WaitForSeconds (0.2f);
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BOX_START);
		yield return new WaitForSeconds (1.0f);
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BOX_OPEN);
		yield return new WaitForSeconds (1.8f);
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BOX_GET);
	}
	// 선물상자 아이템 획득

	public static PopupController InstanceSuccessPlayAd (Transform parent, ITEM_TYPE type, int amount, VoidCallback successCallback = null)
	{
		// Shows a gift reward after an ad. The caller passes the item type and amount; this popup
		// only displays them and does not grant them.
		_successCallback = successCallback;
		GameObject popup = Instantiate (Resources.Load (Constants.POPUP_SUCCESS_PLAY_ADS_PATH)) as GameObject;
		popup.transform.SetParent (parent);
		popup.transform.localScale = Vector3.one;
		popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
		popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
		_instance = popup.AddComponent<PopupController> ();
		_instance.InitSuccessPlayAd (type, amount);
		return _instance;
	}

	private void InitSuccessPlayAd (ITEM_TYPE type, int amount)
	{
		// The gift-box animation plays on the "Popup/Set" child, not on the root, and GIFT_OPEN
		// sounds at once. PresentSound adds the second cue.
		_instance.transform.Find ("Popup/Set").GetComponent<Animation> ().Play ("Direction_GiftBox_Open");
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.GIFT_OPEN);
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Set/2_RESULT/Text_Congratulations").GetComponent<Text> (), "Gift_Get_Title");
		_instance.transform.Find ("Popup/Set/2_RESULT/Image_Gift").GetComponent<Image> ().sprite = MenuSpriteManager.GetSharedInstance ().ItemSpriteBig [(int)type];
		_instance.transform.Find ("Popup/Set/2_RESULT/Image_Gift").GetComponent<Image> ().SetNativeSize ();
		string itemText = string.Empty;
		if (type == ITEM_TYPE.HEART) {
			itemText = SystemData.Get.GetLanguageString ("HeartShop_Name");
		} else if (type == ITEM_TYPE.PLUS_BALL) {
			itemText = SystemData.Get.GetLanguageString ("StartShop_3ball_Title");
		} else if (type == ITEM_TYPE.START_BOMB) {
			itemText = SystemData.Get.GetLanguageString ("StartShop_Boom_Title");
		} else if (type == ITEM_TYPE.GUIDE) {
			itemText = SystemData.Get.GetLanguageString ("StartShop_Guide_Title");
		} else if (type == ITEM_TYPE.PLUS_BALL_5) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Continue_Name");
		} else if (type == ITEM_TYPE.RAINBOW_BOMB) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Rainbow_Title");
		} else if (type == ITEM_TYPE.WATER_CANNON) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Water_Title");
		} else if (type == ITEM_TYPE.COLOR_BOMB) {
			itemText = SystemData.Get.GetLanguageString ("GameShop_Same_Title");
		}

		// Uses the same item naming as the CharacterInfo get-item popup, with the "Gift_Get_Text"
		// template. "@" becomes the name and "*" the amount.
		SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Set/2_RESULT/Text_Get_Info").GetComponent<Text> (), SystemData.Get.GetLanguageString ("Gift_Get_Text").Replace ("@", itemText).Replace ("*", amount.ToString ()));
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Set/2_RESULT/Button_OK/Text").GetComponent<Text> (), "Popup_Ok");
		_instance.transform.Find ("Popup/Set/2_RESULT/Button_OK").GetComponent<Button> ().onClick.AddListener (() =>
		{
			_instance.transform.Find ("Popup/Set/2_RESULT/Button_OK").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);
			ProcessYesButton ();
		});

		StartCoroutine (PresentSound ());
	}

	IEnumerator PresentSound ()
	{
		// GIFT_GET sounds 1.5 scaled seconds after the popup is built, unless the popup is
		// destroyed before then.
		yield return new WaitForSeconds (1.5f);
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.GIFT_GET);
	}
	// 언어 선택

	public static PopupController InstanceSelectLanguage (Transform parent, VoidCallback successCallback = null)
	{
		_successCallback = successCallback;
		GameObject popup = Instantiate (Resources.Load (Constants.POPUP_LANGUAGE_PATH)) as GameObject;
		popup.transform.SetParent (parent);
		popup.transform.localScale = Vector3.one;
		popup.transform.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
		popup.transform.GetComponent<RectTransform> ().anchoredPosition3D = Vector3.zero;
		_instance = popup.AddComponent<PopupController> ();
		_instance.InitSelectLanguage ();
		return _instance;
	}

	/// <summary>
	/// Each language button's label gets the font of the language it names, so every name can be
	/// drawn whatever language is current. Closing runs no callback, while choosing a language runs
	/// the success callback.
	/// </summary>
	private void InitSelectLanguage ()
	{
		SystemData.Get.SetLanguageByKey (_instance.transform.Find ("Popup/Text_Title").GetComponent<Text> (), "Setting_Language");
		_instance.transform.Find ("Popup/Button_Close").GetComponent<Button> ().onClick.AddListener (() =>
		{
			ProcessClose ();
		});

		SystemData.Get.SetLanguageFont (_instance.transform.Find ("Popup/kor/Text").GetComponent<Text> (), LANGUAGE.KOREAN);
		_instance.transform.Find ("Popup/kor").GetComponent<Button> ().onClick.AddListener (() =>
		{
			SelectLanguage (LANGUAGE.KOREAN);
		});
		SystemData.Get.SetLanguageFont (_instance.transform.Find ("Popup/eng/Text").GetComponent<Text> (), LANGUAGE.ENGLISH);
		_instance.transform.Find ("Popup/eng").GetComponent<Button> ().onClick.AddListener (() =>
		{
			SelectLanguage (LANGUAGE.ENGLISH);
		});
		SystemData.Get.SetLanguageFont (_instance.transform.Find ("Popup/jpn/Text").GetComponent<Text> (), LANGUAGE.JAPANES);
		_instance.transform.Find ("Popup/jpn").GetComponent<Button> ().onClick.AddListener (() =>
		{
			SelectLanguage (LANGUAGE.JAPANES);
		});
		SystemData.Get.SetLanguageFont (_instance.transform.Find ("Popup/chi_td/Text").GetComponent<Text> (), LANGUAGE.CHINES_TRADITINAL);
		_instance.transform.Find ("Popup/chi_td").GetComponent<Button> ().onClick.AddListener (() =>
		{
			SelectLanguage (LANGUAGE.CHINES_TRADITINAL);
		});
		SystemData.Get.SetLanguageFont (_instance.transform.Find ("Popup/esp/Text").GetComponent<Text> (), LANGUAGE.SPANISH);
		_instance.transform.Find ("Popup/esp").GetComponent<Button> ().onClick.AddListener (() =>
		{
			SelectLanguage (LANGUAGE.SPANISH);
		});
		SystemData.Get.SetLanguageFont (_instance.transform.Find ("Popup/rus/Text").GetComponent<Text> (), LANGUAGE.RUSIAN);
		_instance.transform.Find ("Popup/rus").GetComponent<Button> ().onClick.AddListener (() =>
		{
			SelectLanguage (LANGUAGE.RUSIAN);
		});
	}

	private void SelectLanguage (LANGUAGE language)
	{
		// The language is changed before ProcessYesButton so that the success callback already
		// sees the new language.
		SystemData.Get.ChangeLanguage (language);
		ProcessYesButton ();
	}

	/// <summary>
	/// GetInstance is checked before GetSharedInstance is used, so the progress indicator is only
	/// turned off when one already exists, and only when a success callback is set.
	/// </summary>
	private void ProcessYesButton ()
	{
		if (_successCallback != null) {
			if (ProgressController.GetInstance () != null) {
				ProgressController.GetSharedInstance ().Off ();
			}
			// The callback must run before Close, because Close sets every static callback to
			// null unless the callback has opened a newer popup.
			_successCallback ();
		}
		Close ();
	}

	public void ProcessNoButton ()
	{
		// When both a cancel and a failed callback are stored, the progress indicator is turned
		// off twice. The failed callback itself is never called here.
		if (_cancelCallback != null) {
			if (ProgressController.GetInstance () != null) {
				ProgressController.GetSharedInstance ().Off ();
			}
			_cancelCallback ();
		}
		if (_failedCallBack != null && ProgressController.GetInstance () != null) {
			ProgressController.GetSharedInstance ().Off ();
		}
		Close ();
	}

	/// <summary>
	/// Closes without running any callback or touching the progress indicator.
	/// </summary>
	private void ProcessClose ()
	{
		Close ();
	}

	/// <summary>
	/// Every popup path ends here, including the button handlers, ProcessBuyItem and CloseAd. The
	/// callbacks are cleared before the coroutine starts, and the object stays alive for another
	/// 0.25 real seconds.
	/// </summary>
	public void Close ()
	{
		NLOG.Nlog (GetType ().Name, "Close", string.Empty);
		// Callbacks are static and shared by every popup. They are cleared only while this is the
		// most recently opened popup, so a follow-up popup opened from a callback keeps its own.
		if (_instance == this) {
			_successCallback = null;
			_cancelCallback = null;
			_failedCallBack = null;
		}

		if (_instance != null) {
			// GetComponent returns null when the prefab has no Animation component, and the
			// disappear clip is then skipped while the delayed destroy still runs.
			if (GetComponent<Animation> () != null) {
				GetComponent<Animation> ().Play ("Popup_Disappear");
			}
		}
		StartCoroutine (DelayDestroy ());
	}

	/// <summary>
	/// Waits in real time so the disappear animation can finish even when Time.timeScale is 0. It
	/// clears _instance only if no newer popup has replaced it, so GetInstance keeps returning the
	/// newer one.
	/// </summary>
	IEnumerator DelayDestroy ()
	{
		yield return new WaitForSecondsRealtime (0.25f);
		if (_instance == this) _instance = null;
		Destroy (gameObject);
	}
}
