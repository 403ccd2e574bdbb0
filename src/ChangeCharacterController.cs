/*
 * Shows a popup for choosing which unlocked slot a character goes into. The static Instance method
 * builds it from a prefab and keeps the callback and the new component in static fields. Start
 * then wires a close button and one button per unlocked slot. A tap reads the slot number from the
 * button's name. An empty slot reports to the callback at once, while a used slot asks for
 * confirmation first. Close clears the callback, plays the disappear animation and destroys the
 * object a quarter second later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
//ネコ変更ポップアップのクラス. 
public class ChangeCharacterController : MonoBehaviour
{
	/// <summary> 変更するコールバック関数 </summary>
	private static IntCallback _successCallback;

	/// <summary> インスタンス </summary>
	private static ChangeCharacterController _instance = null;

	private int _selected;

	/// <summary>
	/// インスタンス. 
	/// </summary>
	public static ChangeCharacterController GetInstance()
	{
		return _instance;
	}

	/// <summary>
	/// ネコ変更ポップアップを表示. 
	/// </summary>
	public static ChangeCharacterController Instance(Transform parent, CharacterInfo info, IntCallback successCallBack)
	{
		// The callback is static, so opening a second popup replaces the callback of the first.
		_successCallback = successCallBack;
		GameObject popupChangeNeko = Instantiate(Resources.Load(Constants.POPUP_CHANGE_NEKO_PATH)) as GameObject;
		popupChangeNeko.transform.SetParent(parent);
		popupChangeNeko.transform.localScale = Vector3.one;
		popupChangeNeko.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		popupChangeNeko.GetComponent<RectTransform>().localPosition = Vector2.zero;
		// The component is added at runtime, so its Start, and with it InitUI, runs after this
		// method returns.
		_instance = popupChangeNeko.AddComponent<ChangeCharacterController>();
		return _instance;
	}

	void Start()
	{
		InitUI();
	}

	private void InitUI()
	{
		GetComponent<Animation>().Play("Popup_Appear");
		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.POPUP);

		SystemData.Get.SetLanguageByKey(transform.Find("Popup/Text_Title").GetComponent<Text>(), "Cha_Slot_Select");
		SystemData.Get.SetLanguageByKey(transform.Find("Popup/Button_Negative/Text").GetComponent<Text>(), "Popup_Close");
		transform.Find("Popup/Button_Negative").GetComponent<Button>().onClick.AddListener(() =>
		{
			transform.Find("Popup/Button_Negative").GetComponent<Animation>().Play("Button_Reactor");
			AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
			Close();
		});
		// Buttons are named Item_ChangeGuide_1 upward, one per unlock flag. Each is moved onto the
		// character image of the slot with the same index in the character panel, so the panel
		// needs at least as many slots as there are flags.
		for (int i = 0; i < UserData.Get.GetUnlockSlotList().Count; i++)
		{
			string itemPath = "Popup/Item_ChangeGuide_" + (i + 1);
			GameObject item = transform.Find(itemPath).gameObject;
			item.transform.position = CharacterPanelController.GetInstance()._slotList[i].transform.Find("Character/Image_Neko").position;
			if (!UserData.Get.GetUnlockSlotList()[i])
			{
				item.SetActive(false);
			}
			else
			{
				item.SetActive(true);
				item.GetComponent<Button>().onClick.AddListener(() =>
				{
					// Restores the handle if it has been cleared.
					if (_instance == null)
					{
						_instance = GetComponent<ChangeCharacterController>();
					}
					item.GetComponent<Animation>().Play("Button_Reactor");
					AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
					ProcessChangeNeko(item.name);
				});
				string selectTextPath = "Popup/Item_ChangeGuide_" + (i + 1) + "/Text_SELECT";
				SystemData.Get.SetLanguageByKey(transform.Find(selectTextPath).GetComponent<Text>(), string.Empty);
			}
		}
	}

	/// <summary>
	/// ネコ変更実施. 
	/// </summary>
	private void ProcessChangeNeko(string selectName)
	{
		NLOG.Nlog("ChangeCharacterController", "ProcessChangeNeko", selectName);
		// This strips the 17-character prefix "Item_ChangeGuide_"; for example
		// "Item_ChangeGuide_3" yields 3, which becomes slot index 2.
		_selected = int.Parse((selectName.Substring(17)));
		_selected -= 1;
		// A value of -1 marks an empty slot, which is filled without asking. Otherwise a confirm
		// popup calls ConfirmChangeNeko.
		if (UserData.Get.GetUsedCharacterList()[_selected] == -1)
		{
			// A tap during the disappear animation finds the callback already cleared by Close.
			if (_successCallback != null) _successCallback(_selected);
			Close();
		}
		else
		{
			PopupController.Instance(transform, PopupType.CONFIRM_CHANGE, ConfirmChangeNeko, null);
		}
	}

	private void ConfirmChangeNeko()
	{
		_successCallback(_selected);
		Close();
	}

	/// <summary>
	/// 閉じる処理. 
	/// </summary>
	public void Close()
	{
		// Clearing the callback first keeps later taps from reporting a second choice while the
		// popup fades out.
		_successCallback = null;
		if (_instance != null && GetComponent<Animation>() != null)
			GetComponent<Animation>().Play("Popup_Disappear");
		StartCoroutine(DelayDestroy());
	}

	private IEnumerator DelayDestroy()
	{
		// The quarter-second wait lets the disappear animation play before the object is
		// destroyed.
		yield return new WaitForSeconds(0.25f);
		// This clears the static handle only if no newer popup has replaced it.
		if (_instance == this) _instance = null;
		Destroy(gameObject);
	}
}
