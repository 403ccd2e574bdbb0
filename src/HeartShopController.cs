/*
 * Shows a popup where the player gets hearts by in-app purchase or by watching a video ad.
 * InstancePresent loads and parents the prefab, keeps the close callback and component in static
 * fields, and InitUI wires the buy, disabled-buy, ad and close buttons and sets localized texts.
 * Purchase and ad results come back through callbacks that hide the progress indicator, refresh
 * the menu heart count and swap the buy button for its disabled copy. Ad views are capped by
 * comparing the stored heart-ad count with 5, and Update redraws a countdown to local midnight
 * each second.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class HeartShopController : MonoBehaviour {
	/// <summary>
	/// Both statics are shared across instances, so only one popup is tracked at a time;
	/// DelayDestroy runs _callback as closing begins and clears _instance after the delay.
	/// </summary>
	static VoidCallback _callback = null;
	static HeartShopController _instance = null;

	Text _leftTimerText;
	Text _leftCountText;

	/// <summary>
	/// Seconds accumulated by Update; it is reduced by 1 rather than reset, so a leftover fraction
	/// carries into the next second.
	/// </summary>
	float Timer;

	/// <summary>
	/// Set by FinishAd and read by CloseAd, so the reward popup appears only when a finished ad is
	/// closed.
	/// </summary>
	bool _isFinish;

	public static HeartShopController GetInstance() {
		return _instance;
	}

	public static HeartShopController InstancePresent(Transform parent, VoidCallback callback) {
		GameObject clone  = Instantiate(Resources.Load(Constants.POPUP_BUY_HEART_PATH)) as GameObject;
		clone.transform.SetParent(parent);
		clone.transform.localScale = Vector3.one;
		clone.transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		clone.transform.GetComponent<RectTransform>().localPosition = Vector2.zero;

		_callback = callback;
		_instance = clone.AddComponent<HeartShopController>();
		_instance.InitUI ();
		return _instance;
	}

	public void InitUI() {
		// Points the static _instance at this component, because the button handlers below reach
		// the popup through _instance.
		_instance = GetComponent<HeartShopController> ();

		GetComponent<Animation> ().Play ("Popup_Appear");
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.POPUP);

		Button buyHeart = _instance.transform.Find ("Popup/Button_Buy").GetComponent<Button> ();
		buyHeart.onClick.AddListener (delegate {
			_instance.transform.Find ("Popup/Button_Buy").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);

			ProgressController.GetSharedInstance ().On ();
			UnityInAppPurchaseManager.GetSharedInstance().InitiatingPurchase (BUY_TYPE.HEART_X5, SuccessBuyHeart, FailBuyHeart, CancelBuyItem);
		});

		Button disableHeart = _instance.transform.Find ("Popup/Button_Disable").GetComponent<Button> ();
		disableHeart.onClick.AddListener (delegate {
			_instance.transform.Find ("Popup/Spot_Message").gameObject.SetActive(true);
			_instance.transform.Find ("Popup/Spot_Message/Set").GetComponent<Animation>().Play("SpotMessage");
		});

		// The '*' in the localized Shop_Buy text becomes 5; Button_Buy gets the same text further
		// down.
		SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/Button_Disable/Text").GetComponent<Text>(), SystemData.Get.GetLanguageString("Shop_Buy").Replace("*", "5"));

		// A player who still has hearts sees only the disabled button, whose tap shows a spot
		// message instead of starting a purchase.
		if (UserData.Get.CurrentHeart () > 0) {
			buyHeart.gameObject.SetActive (false);
			disableHeart.gameObject.SetActive (true);
			transform.Find ("Popup/Button_Buy").GetComponent<Button> ().interactable = false;
		} else {
			buyHeart.gameObject.SetActive (true);
			disableHeart.gameObject.SetActive (false);
		}

		// Mutes music, shows progress and requests a video ad with FinishAd, CloseAd and FailAd as
		// callbacks, then logs a show_ad event with location heart.
		transform.Find ("Popup/AD_BuyHeart/Button_Buy_Ads").GetComponent<Button> ().onClick.AddListener (delegate {
			_isFinish = false;
			AudioPlayManager.GetSharedInstance ().BGMMute (true);

			ProgressController.GetSharedInstance ().On ();

			AdGenerationManager.Get.ShowDelayedVideoAd (FinishAd, CloseAd, FailAd);

			MinimalJson.JsonObject jsonDic = new MinimalJson.JsonObject ();
			jsonDic.Set ("location", "heart");
			NAnalytics.GetSharedInstance().Set ("show_ad", jsonDic);

			transform.Find ("Popup/AD_BuyHeart/Button_Buy_Ads").GetComponent<Button> ().enabled = true;
		});

		_leftCountText = transform.Find ("Popup/AD_BuyHeart/Disabled/Text_Disabled").GetComponent<Text> ();
		_leftTimerText = transform.Find ("Popup/AD_BuyHeart/Disabled/Text_Time").GetComponent<Text> ();

		// The badge shows views left as 5 minus the count, so a count of 2 shows 3; at 5 or more
		// the disabled panel replaces the ad button.
		if (UserData.Get.GetHeartAdCount () < 5) {
			SystemData.Get.SetLanguageByString (transform.Find ("Popup/AD_BuyHeart/Button_Buy_Ads/Noti/Text").GetComponent<Text> (), (5 - UserData.Get.GetHeartAdCount ()).ToString ());

			transform.Find ("Popup/AD_BuyHeart/Button_Buy_Ads").gameObject.SetActive (true);
			transform.Find ("Popup/AD_BuyHeart/Disabled").gameObject.SetActive (false);
		} else {
			transform.Find ("Popup/AD_BuyHeart/Button_Buy_Ads").gameObject.SetActive (false);
			transform.Find ("Popup/AD_BuyHeart/Disabled").gameObject.SetActive (true);
		}

		Button button = _instance.transform.Find ("Popup/Button_Close").GetComponent<Button> ();
		button.onClick.AddListener (delegate {
			_instance.transform.Find ("Popup/Button_Close").GetComponent<Animation> ().Play ("Button_Reactor");
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUTTON);

			ProcessClose ();
		});

		SystemData.Get.SetLanguageByKey (transform.Find ("Popup/Text_Title").GetComponent<Text> (), "HeartShop_Title");
		SystemData.Get.SetLanguageByKey (transform.Find ("Popup/Text_Message").GetComponent<Text> (), "HeartShop_Text");
		SystemData.Get.SetLanguageByString (transform.Find ("Popup/Button_Buy/Text").GetComponent<Text> (), SystemData.Get.GetLanguageString("Shop_Buy").Replace("*", "5"));
		SystemData.Get.SetLanguageByKey (transform.Find ("Popup/Spot_Message/Set/Text").GetComponent<Text> (), "Cha_Heart");

		SystemData.Get.SetLanguageByKey (transform.Find ("Popup/AD_BuyHeart/Disabled/Text_Disabled").GetComponent<Text> (), "Cha_Heart_info");

		// Called now because _leftTimerText was just looked up and Update redraws only after a
		// full second.
		RefreshTimer ();
	}

	/// <summary>
	/// Raises the ad count, adds one default heart, refreshes the menu count and swaps to the
	/// disabled buy button; audio and progress are restored later in CloseAd.
	/// </summary>
	void FinishAd() {
		_isFinish = true;

		UnityEngine.Debug.Log ("GetHeartAdCount : " + UserData.Get.GetHeartAdCount ());
		UserData.Get.AddHeartAdCount ();
		UnityEngine.Debug.Log ("GetHeartAdCount : " + UserData.Get.GetHeartAdCount ());

		UserData.Get.AddItem (BUY_TYPE.HEART_DEFAULT, 1);
		MenuSceneController.Get.RefreshHeartCount ();

		_instance.transform.Find ("Popup/Button_Buy").gameObject.SetActive (false);
		_instance.transform.Find ("Popup/Button_Disable").gameObject.SetActive (true);
		transform.Find ("Popup/Button_Buy").GetComponent<Button> ().interactable = false;
	}

	void CloseAd() {
		// Music stays muted only when the saved BGM setting is off.
		AudioPlayManager.GetSharedInstance ().BGMMute (!SystemData.Get.GetBGM());

		ProgressController.GetSharedInstance ().Off ();

		if (UserData.Get.GetHeartAdCount () >= 5) {
			transform.Find ("Popup/AD_BuyHeart/Button_Buy_Ads").gameObject.SetActive (false);
			transform.Find ("Popup/AD_BuyHeart/Disabled").gameObject.SetActive (true);
		} else {
			SystemData.Get.SetLanguageByString (_instance.transform.Find ("Popup/AD_BuyHeart/Button_Buy_Ads/Noti/Text").GetComponent<Text> (), (5 - UserData.Get.GetHeartAdCount()).ToString());
		}

		// Cleared first so the one-heart reward popup shows once per finished ad.
		if (_isFinish) {
			_isFinish = false;

			PopupController.InstanceGetItem (transform, ITEM_TYPE.HEART, 1, MenuSpriteManager.GetSharedInstance ().ItemSpriteBig [0], null);
		}
	}

	void FailAd() {
		AudioPlayManager.GetSharedInstance ().BGMMute (!SystemData.Get.GetBGM());

		ProgressController.GetSharedInstance ().Off ();
	}

	/// <summary>
	/// Hides progress, refreshes the menu heart count and swaps to the disabled buy button; this
	/// method adds no item itself.
	/// </summary>
	void SuccessBuyHeart() {
		ProgressController.GetSharedInstance ().Off ();

		MenuSceneController.Get.RefreshHeartCount ();

		_instance.transform.Find ("Popup/Button_Buy").gameObject.SetActive (false);
		_instance.transform.Find ("Popup/Button_Disable").gameObject.SetActive (true);
		transform.Find ("Popup/Button_Buy").GetComponent<Button> ().interactable = false;
	}

	void FailBuyHeart() {
		ProgressController.GetSharedInstance ().Off ();

		PopupController.Instance (transform, PopupType.ITEN_BUY_FAIL, null, null);
	}

	void CancelBuyItem() {
		ProgressController.GetSharedInstance ().Off ();
	}

	/// <summary>
	/// Toggles the ad button and disabled panel like InitUI but leaves the badge text unchanged.
	/// </summary>
	public void UpdateHeartAdCount() {
		if (UserData.Get.GetHeartAdCount () < 5) {
			transform.Find ("Popup/AD_BuyHeart/Button_Buy_Ads").gameObject.SetActive (true);
			transform.Find ("Popup/AD_BuyHeart/Disabled").gameObject.SetActive (false);
		} else {
			transform.Find ("Popup/AD_BuyHeart/Button_Buy_Ads").gameObject.SetActive (false);
			transform.Find ("Popup/AD_BuyHeart/Disabled").gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Time left until the next local midnight, with zero-padded hours for '*' and minutes for '@';
	/// seconds are dropped. At 21:35:20 the span is 2:24:40, giving 02 and 24.
	/// </summary>
	public void RefreshTimer() {
		System.TimeSpan targetTime = System.DateTime.Today.AddDays(1) - System.DateTime.Now;
		SystemData.Get.SetLanguageByString (_leftTimerText, SystemData.Get.GetLanguageString("Cha_Heart_info2").Replace("*", string.Format("{0:00}", targetTime.Hours)).Replace("@", string.Format("{0:00}", targetTime.Minutes)));
	}

	public void ProcessClose() {
		GetComponent<Animation> ().Play ("Popup_Disappear");
		StartCoroutine (DelayDestroy ());
	}

	IEnumerator DelayDestroy() {
		if (_callback != null) {
			_callback ();
		}

		// Gives Popup_Disappear 0.25 s to play before the object is destroyed.
		yield return new WaitForSeconds (0.25f);

		_instance = null;

		GameObject.Destroy (gameObject);
	}

	void Update() {
		Timer += Time.deltaTime;

		if (Timer >= 1f) {
			// Subtracting 1 keeps the remainder, e.g. 1.02 becomes 0.02, so refreshes keep a
			// one-second rhythm.
			Timer--;

			RefreshTimer ();
		}
	}
}
