/*
 * Runs a three-step lobby tutorial. InitUI finds and hides the child pieces, activates the object
 * and runs Step_1, which dims the background and shows a copy of the menu's character button under
 * a finger guide. Tapping it starts Step_2, which opens the character menu, waits half a second
 * and places a neko item at the panel's tutorial position; tapping that runs Step_3, which opens
 * the second character's info and hides the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LobbyTutorialController : MonoBehaviour {
	private Image _background;

	private GameObject _effect;

	private GameObject _textObject;
	private RectTransform _textRect;
	private Text _text;

	private GameObject _characterButton;
	private GameObject _nekoObject;

	private void Awake() {
		_characterButton.GetComponent<Button> ().onClick.AddListener (delegate {

			StartCoroutine(Step_2());
		});
		_nekoObject.GetComponent<Button> ().onClick.AddListener (delegate {

			Step_3();
		});
	}

	public void InitUI() {
		_background = GetComponent<Image> ();
		_textObject = transform.Find ("Tutorial_SpeachBubble").gameObject;
		_textRect = transform.Find ("Tutorial_SpeachBubble").GetComponent<RectTransform> ();
		_text = transform.Find ("Tutorial_SpeachBubble/Set/Text").GetComponent<Text> ();
		_effect = transform.Find ("FingerTouch_Guide").gameObject;
		_characterButton = transform.Find ("Button_Neko").gameObject;
		_nekoObject = transform.Find ("Neko_Item_New").gameObject;

		_textObject.SetActive (false);
		_effect.SetActive (false);
		_characterButton.SetActive (false);
		_nekoObject.SetActive (false);

		// If this object starts inactive, Awake runs here, after the fields its listeners use have
		// been set.
		gameObject.SetActive (true);

		Step_1 ();
	}

	void Step_1() {		
		_background.color = new Color (_background.color.r, _background.color.g, _background.color.b, 0.65f);

		_textObject.SetActive (true);
		_textRect.anchoredPosition = new Vector2 (0.0f, 200.0f);

		// Puts the copy exactly over the real menu button; the finger guide then follows it.
		_characterButton.transform.position = MenuSceneController.Get._characterButton.transform.position;

		_characterButton.SetActive (true);

		_effect.SetActive (true);
		_effect.transform.position = _characterButton.transform.position;
	}

	IEnumerator Step_2() {
		_characterButton.SetActive (false);

		MenuSceneController.Get.ProcessBottomMenu (MenuType.CHARACTER);

		// Waits half a second after opening the character menu before reading the panel's tutorial
		// position.
		yield return new WaitForSeconds (0.5f);

		SystemData.Get.SetLanguageByKey (_text, "Tuto_Lobby02");

		_nekoObject.GetComponent<RectTransform>().position = CharacterPanelController.GetInstance ().GetTutorialPosition ();
		_nekoObject.SetActive (true);
		_effect.transform.position = _nekoObject.transform.position;
	}

	void Step_3() {
		UnityEngine.Debug.Log ("GetName : " + UserData.Get.GetCharacterInfo () [1].GetName () + " : " + UserData.Get.GetCharacterInfo () [1].GetItemType ().ToString ());

		CharacterPanelController.GetInstance ().OpenNekoInfo (UserData.Get.GetCharacterInfo () [1]);

		gameObject.SetActive (false);
	}
}
