/*
 * Banner popup filled in Awake with ImageBannerManager's banner; Go opens its URL, and Close calls
 * SetAnnouncementOnce when the toggle is checked and then deactivates rather than destroys the
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImagePopupManager : MonoBehaviour {
	void Awake() {
		transform.Find ("Popup/Button_Go").GetComponent<Button> ().onClick.AddListener (OpenURL);
		transform.Find ("Popup/Button_Close").GetComponent<Button> ().onClick.AddListener (ProcessClose);
		transform.Find ("Popup/Image").GetComponent<RawImage> ().texture = ImageBannerManager.GetSharedInstance ().GetBanner ();
	}

	void OpenURL() {
		string url = ImageBannerManager.GetSharedInstance ().GetURL ();
		Application.OpenURL (url);
	}

	public void ProcessClose() {
		if (transform.Find ("Popup/Toggle").GetComponent<Toggle> ().isOn) {
			ImageBannerManager.GetSharedInstance ().SetAnnouncementOnce ();
		}

		gameObject.SetActive (false);
	}
}
