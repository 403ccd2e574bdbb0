/*
 * Shows a tutorial popup as a sequence of pages. InstancePresent loads and parents the prefab and
 * adds this component, whose Awake wires the OK and NEXT buttons and collects six page objects in
 * display order. Start then shows the first page and fills every label from localized keys. Each
 * NEXT tap hides all pages and shows the next; after the last page NEXT is replaced by OK, which
 * destroys the popup at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class HowToPlay : MonoBehaviour {
	static HowToPlay _instance = null;

	/// <summary>
	/// Index of the page the next NextPage call will show, one past the visible page.
	/// </summary>
	int _index = 0;

	List<GameObject> _howToPlayList;

	public static HowToPlay GetInstance() {
		return _instance;
	}

	public static HowToPlay InstancePresent(Transform parent) {
		GameObject clone  = Instantiate(Resources.Load(Constants.HOW_TO_PLAY_PATH)) as GameObject;
		clone.transform.SetParent(parent);
		clone.transform.localScale = Vector3.one;
		clone.transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		clone.transform.GetComponent<RectTransform>().localPosition = Vector2.zero;

		// When the clone is active, Awake runs inside AddComponent, so buttons and pages are ready
		// before this returns; Start follows later.
		_instance = clone.AddComponent<HowToPlay>();
		return _instance;
	}

	void Awake() {
		Debug.Log ("Awake");

		Button okButton = transform.Find ("Button_OK").GetComponent<Button> ();
		okButton.onClick.AddListener (delegate {

			Debug.Log ("Button_OK");
			ProcessClose();
		});

		Button nextButton = transform.Find ("Button_NEXT").GetComponent<Button> ();
		nextButton.onClick.AddListener (delegate {

			Debug.Log ("Button_NEXT : " + _index);
			NextPage();
		});

		// List order is page order: three game pages, then the bomb, rainbow and water item pages.
		// A missing child makes .gameObject throw here.
		_howToPlayList = new List<GameObject> ();
		_howToPlayList.Add(transform.Find("Tuto_Game01").gameObject);
		_howToPlayList.Add(transform.Find("Tuto_Game02").gameObject);
		_howToPlayList.Add(transform.Find("Tuto_Game03").gameObject);
		_howToPlayList.Add(transform.Find("Ingame_Item_Bomb").gameObject);
		_howToPlayList.Add(transform.Find("Ingame_Item_Rainbow").gameObject);
		_howToPlayList.Add(transform.Find("Ingame_Item_Water").gameObject);
	}

	void Start() {
		InitUI ();
		InitLanguage ();
	}

	void InitUI() {
		Debug.Log ("InitUI");

		transform.Find ("Button_OK").gameObject.SetActive (false);
		transform.Find ("Button_NEXT").gameObject.SetActive (true);

		// Resets to only NEXT visible, so NextPage shows page 0 and leaves _index at 1.
		_index = 0;
		NextPage ();
	}

	void InitLanguage() {
		SystemData.Get.SetLanguageByKey (transform.Find ("Button_OK/Text").GetComponent<Text> (), "Popup_Ok");
		SystemData.Get.SetLanguageByKey (transform.Find ("Button_NEXT/Text").GetComponent<Text> (), "Popup_Next");

		SystemData.Get.SetLanguageByKey (transform.Find ("Tuto_Game01/Set/Text_Title").GetComponent<Text> (), "Tuto_Title");
		SystemData.Get.SetLanguageByKey (transform.Find ("Tuto_Game01/Set/Text_01").GetComponent<Text> (), "Tuto_Game01_1");
		SystemData.Get.SetLanguageByKey (transform.Find ("Tuto_Game01/Set/Text_02").GetComponent<Text> (), "Tuto_Game01");

		// Child paths must match the hierarchy exactly, including the numbered Text_Title
		// suffixes.
		SystemData.Get.SetLanguageByKey (transform.Find ("Tuto_Game02/Set/Text_Title (1)").GetComponent<Text> (), "Tuto_Title");
		SystemData.Get.SetLanguageByKey (transform.Find ("Tuto_Game02/Set/Text_01").GetComponent<Text> (), "Tuto_Game02_1");
		SystemData.Get.SetLanguageByKey (transform.Find ("Tuto_Game02/Set/Text_02").GetComponent<Text> (), "Tuto_Game02");
		SystemData.Get.SetLanguageByKey (transform.Find ("Tuto_Game02/Set/Text_03").GetComponent<Text> (), "Tuto_Game02_2");

		SystemData.Get.SetLanguageByKey (transform.Find ("Tuto_Game03/Set/Text_Title (2)").GetComponent<Text> (), "Tuto_Title");
		SystemData.Get.SetLanguageByKey (transform.Find ("Tuto_Game03/Set/Text_01").GetComponent<Text> (), "Tuto_Game03_1");
		SystemData.Get.SetLanguageByKey (transform.Find ("Tuto_Game03/Set/Text_02").GetComponent<Text> (), "Tuto_Game03");

		SystemData.Get.SetLanguageByKey (transform.Find ("Ingame_Item_Bomb/Set/Text_Title (15)").GetComponent<Text> (), "Tuto_Title");
		SystemData.Get.SetLanguageByKey (transform.Find ("Ingame_Item_Bomb/Set/Text_01").GetComponent<Text> (), "Tuto_Item01");
		SystemData.Get.SetLanguageByKey (transform.Find ("Ingame_Item_Bomb/Set/Text_02").GetComponent<Text> (), "GameShop_Rainbow_Text");

		SystemData.Get.SetLanguageByKey (transform.Find ("Ingame_Item_Rainbow/Set/Text_Title (16)").GetComponent<Text> (), "Tuto_Title");
		SystemData.Get.SetLanguageByKey (transform.Find ("Ingame_Item_Rainbow/Set/Text_01").GetComponent<Text> (), "Tuto_Item03");
		SystemData.Get.SetLanguageByKey (transform.Find ("Ingame_Item_Rainbow/Set/Text_02").GetComponent<Text> (), "GameShop_Same_Text");

		SystemData.Get.SetLanguageByKey (transform.Find ("Ingame_Item_Water/Set/Text_Title (17)").GetComponent<Text> (), "Tuto_Title");
		SystemData.Get.SetLanguageByKey (transform.Find ("Ingame_Item_Water/Set/Text_01").GetComponent<Text> (), "Tuto_Item02");
		SystemData.Get.SetLanguageByKey (transform.Find ("Ingame_Item_Water/Set/Text_02").GetComponent<Text> (), "GameShop_Water_Text");
	}

	/// <summary>
	/// Hides every page, shows the one at _index and advances it. With six pages, showing index 5
	/// makes _index 6, which swaps NEXT for OK; a further call would index past the list, so only
	/// the NEXT button, hidden by then, may call it.
	/// </summary>
	void NextPage() {
		for (int i = 0; i < _howToPlayList.Count; i++) {
			_howToPlayList [i].SetActive (false);
		}

		_howToPlayList [_index].SetActive (true);

		_index++;

		if (_index >= _howToPlayList.Count) {
			transform.Find ("Button_OK").gameObject.SetActive (true);
			transform.Find ("Button_NEXT").gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Destroys immediately with no disappear animation and clears the static so GetInstance
	/// returns null.
	/// </summary>
	public void ProcessClose() {
		_instance = null;

		GameObject.Destroy (gameObject);
	}

	/// <summary>
	/// Waits 0.25 s before clearing the static and destroying the object.
	/// </summary>
	IEnumerator DelayDestroy() {
		yield return new WaitForSeconds (0.25f);

		_instance = null;

		GameObject.Destroy (gameObject);
	}
}
