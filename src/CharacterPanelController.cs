/*
 * Runs a popup that shows the player's character slots and a scrollable grid of every character.
 * InstanceNeko builds the panel from a prefab and stores it as a static singleton; Start then
 * calls InitUI, which lays out the star count, the three production slots, the collection count
 * and one tile per character, and wires the button listeners. Each assigned slot counts down to a
 * saved finish time, and once that time passes the player collects the item through
 * ProcessReceiveItem and ReceiveItem, which restart the timer. Picking an unlocked tile leads
 * through OpenNekoInfo, OpenSelected and ChangeNeko to place that character in a slot. Update
 * redraws the slots every second through RefreshSlotItemTimer, and Close animates the panel out
 * before destroying it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class CharacterPanelController : MonoBehaviour
{
	/// <summary>
	/// Set by InstanceNeko and cleared by DelayDestroy after the close animation, so GetInstance
	/// returns null before the first panel is created and after it has gone.
	/// </summary>
	private static CharacterPanelController _instance = null;							//singleton

	private Text _starText;																//스타 갯수 확인 텍스트
	public List<GameObject> _slotList;													//슬롯리스트
	/// <summary>
	/// Zero-based slot index chosen in ProcessReceiveItem and read later by ReceiveItem when the
	/// get-item popup calls back.
	/// </summary>
	private int _selectedItemSlotIndex;													//선택된 아이템슬롯
	/// <summary>
	/// Seconds accumulated by Update; each time it passes one second the slot timers are redrawn.
	/// </summary>
	private float _slotItemTime;														//아이템슬롯 시간체크

	private GameObject _scrollView;														//스크롤뷰
	public List<GameObject> _characterList;												//캐릭터리스트
	private CharacterInfo _selectedInfo;												//선택된 정보

	/// <summary>
	/// Grid layout for the character tiles in pixels: a column step of 232 + 12 = 244 and a row
	/// step of 304 + 30 = 334.
	/// </summary>
	private int characterWidth = 232;													//캐릭터 넓이
	private int characterWidthGap = 12;													//캐릭터 넓이 갭
	private int characterHeight = 304;													//캐릭터 높이
	private int characterHeightGap = 30;												//캐릭터 높이 갭
	
	
	public static CharacterPanelController GetInstance()
	{
		return _instance;
	}

	/// <summary>
	/// Loads the prefab at Constants.POPUP_NEKO_PATH, parents it under parent, and resets its
	/// scale, size delta and position so it sits in the parent's frame. Start, and with it InitUI,
	/// runs before the first Update, so _slotList is filled before the per-second refresh touches
	/// it.
	/// </summary>
	public static CharacterPanelController InstanceNeko(Transform parent)
	{
		GameObject obj = Instantiate(Resources.Load(Constants.POPUP_NEKO_PATH)) as GameObject;
		obj.transform.SetParent(parent);
		obj.transform.localScale = Vector3.one;
		obj.transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		obj.transform.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
		
		// The controller is added in code rather than found on the prefab, and the static
		// reference is replaced on each call.
		_instance = obj.AddComponent<CharacterPanelController>();
		return _instance;
	}

	private void Start ()
	{
		// Moves the native ad relative to the Popup child; DelayDestroy makes the opposite call
		// with false when the panel closes.
		MenuSceneController.Get.MoveNativeAd(true, transform.Find ("Popup"));
		InitUI();
	}

	private void InitUI()
	{
		GetComponent<Animation>().Play("Popup_Appear");
		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.POPUP);

		// Screen-specific layout. The Scroll View height set here is read back when the scroll
		// content height is computed further down.
		if(Constants.IPHONE_X == true)
		{
			transform.Find("Popup/Panel_Top").GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -135f);
			transform.Find("Popup/SlotObject").GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 400f);
			transform.Find("Popup/Scroll View").GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 387f);
			transform.Find("Popup/Scroll View").GetComponent<RectTransform>().sizeDelta = new Vector2(750f, 773.5f);
			transform.Find("Popup/Scroll View/Viewport").GetComponent<RectTransform>().anchoredPosition = new Vector2(-375f, 773.5f);
			transform.Find("Popup/Scroll View/Viewport").GetComponent<RectTransform>().sizeDelta = new Vector2(750f, 773.5f);
		}
		
		//별상태체크
		SystemData.Get.SetLanguageByString(transform.Find("Popup/Panel_Top/STAR/Text").GetComponent<Text>(), 
		                                   UserData.Get.CurrentStar().ToString() + 
		                                   " / " +  
		                                   (Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT * 3).ToString());

		//슬롯세팅
		_slotList = new List<GameObject>();
		// The three slot objects are named Slot1 to Slot3. The click handlers pass slot.name, and
		// ProcessReceiveItem and ProcessOpenSlot read the digit after the first four characters,
		// so these names carry the slot number.
		_slotList.Add(transform.Find("Popup/SlotObject/Slot1").gameObject);
		_slotList.Add(transform.Find("Popup/SlotObject/Slot2").gameObject);
		_slotList.Add(transform.Find("Popup/SlotObject/Slot3").gameObject);

		//슬롯에 할당하기
		int count = UserData.Get.GetUnlockSlotList().Count;
		// Slot positions follow the unlock list, so its count must not exceed the three slots
		// added above. Each iteration declares its own slot variable, so the lambdas below capture
		// that slot and not the last one.
		for(int ii = 0; ii < count; ++ii)
		{
			bool unlocked = UserData.Get.GetUnlockSlot(ii);		//슬롯 Open 여부 체크
			GameObject slot = _slotList[ii];

			//Language
			SystemData.Get.SetLanguageByKey(slot.transform.Find("Character/RecieveProductButton/Text").GetComponent<Text>(), "Cha_Item_Get");
			SystemData.Get.SetLanguageByKey(slot.transform.Find("Character/EmptySlotMessage/Text_Message").GetComponent<Text>(), "Cha_Slot_Empty");
			
			//Show or Hide Object
			slot.transform.Find("Character").gameObject.SetActive(unlocked);
			slot.transform.Find("Unlock").gameObject.SetActive(!unlocked);

			//슬롯에 캐릭터 할당
			if(unlocked == true)
			{
				// A used-character value of -1 marks an unlocked slot with no character assigned.
				if(UserData.Get.GetUsedCharacter(ii) == -1)
				{
					//할당된 캐릭터 없음
					slot.transform.Find("Character/Image_Neko").gameObject.SetActive(false);
					slot.transform.Find("Character/Product").gameObject.SetActive(false);
					slot.transform.Find("Character/ProductItem").gameObject.SetActive(false);
					slot.transform.Find("Character/RecieveProductButton").gameObject.SetActive(false);
					slot.transform.Find("Character/EmptySlotMessage").gameObject.SetActive(true);
				}
				else
				{
					//할당된 캐릭터 있음
					CharacterInfo info = UserData.Get.GetCharacterInfo(UserData.Get.GetUsedCharacter(ii));
					slot.transform.Find("Character/Image_Neko").gameObject.SetActive(true);
					slot.transform.Find("Character/Product").gameObject.SetActive(true);
					
					//캐릭터 이미지 세팅
					slot.transform.Find("Character/Image_Neko").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().CharacterSprite[info.GetCharacterIndex()];
					slot.transform.Find("Character/Image_Neko").GetComponent<Image>().SetNativeSize();

					//아이템 이미지 세팅
					slot.transform.Find("Character/ProductItem/Set/Image").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().ItemSpriteSamll[(int)info.GetItemType()];
					slot.transform.Find("Character/ProductItem/Set/Image").GetComponent<Image>().SetNativeSize();
					// PLUS_BALL and PLUS_BALL_5 hide the extra Image_ProductItem in the
					// ready-to-collect set; every other type shows it.
					if(info.GetItemType() == ITEM_TYPE.PLUS_BALL || info.GetItemType() == ITEM_TYPE.PLUS_BALL_5)
					{
						slot.transform.Find("Character/ProductItem/Set/Image_ProductItem").gameObject.SetActive(false);
					}
					else
					{
						slot.transform.Find("Character/ProductItem/Set/Image_ProductItem").gameObject.SetActive(true);
					}
					
					slot.transform.Find("Character/EmptySlotMessage").gameObject.SetActive(false);
					
					//타이머 체크
					if(DateTime.Compare(DateTime.Now, UserData.Get.GetSlotTimer(ii)) >= 0)
					{
						// Compare returns zero or more once the stored finish time is at or before
						// now. In that case the receive button and the finished item show and the
						// countdown hides; otherwise the countdown stays.
						slot.transform.Find("Character/RecieveProductButton").gameObject.SetActive(true);
						slot.transform.Find("Character/Product").gameObject.SetActive(false);
						slot.transform.Find("Character/ProductItem").gameObject.SetActive(true);
					}
					else
					{
						slot.transform.Find("Character/RecieveProductButton").gameObject.SetActive(false);
						slot.transform.Find("Character/Product").gameObject.SetActive(true);
						slot.transform.Find("Character/ProductItem").gameObject.SetActive(false);
						
						// Remaining time is shown as hours:minutes. When the span holds whole days
						// they are folded into hours, e.g. 1 day 3 h 5 min gives 27:05; under a
						// day, 3 h 5 min gives 03:05. Seconds are dropped.
						TimeSpan span = UserData.Get.GetSlotTimer(ii) - DateTime.Now;
						if(span.Days > 0)
						{
							int hour = span.Days * 24 + span.Hours;
							SystemData.Get.SetLanguageByString(slot.transform.Find("Character/Product/Text_Time").GetComponent<Text>(), 
							                                   string.Format("{0:00}", hour) + ":" + string.Format("{0:00}", span.Minutes));
						}
						else
						{
							SystemData.Get.SetLanguageByString(slot.transform.Find("Character/Product/Text_Time").GetComponent<Text>(), 
							                                   string.Format("{0:00}", span.Hours) + ":" + string.Format("{0:00}", span.Minutes));
						}
						
						// UNLIMITE_15 takes the super-small sprite two entries past its enum value
						// and shows the localized minutes text with its * replaced by 15. Other
						// types use their own enum value as the index and show the amount as x
						// followed by the number.
						if(info.GetItemType() == ITEM_TYPE.UNLIMITE_15)
						{
							slot.transform.Find("Character/Product/Image_ProductItem").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().ItemSpriteSuperSamll[(int)info.GetItemType() + 2];
							slot.transform.Find("Character/Product/Image_ProductItem").GetComponent<Image>().SetNativeSize();
							SystemData.Get.SetLanguageByString(slot.transform.Find("Character/Product/Text_Amount").GetComponent<Text>(), SystemData.Get.GetLanguageString("Cha_Time_Min").Replace("*", "15"));
						}
						else
						{
							slot.transform.Find("Character/Product/Image_ProductItem").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().ItemSpriteSuperSamll[(int)info.GetItemType()];
							slot.transform.Find("Character/Product/Image_ProductItem").GetComponent<Image>().SetNativeSize();
							SystemData.Get.SetLanguageByString(slot.transform.Find("Character/Product/Text_Amount").GetComponent<Text>(), 
							                                   "x" + info.GetAmount().ToString());
						}
					}
				}

				//프로덕트리시브버튼
				slot.transform.Find("Character/RecieveProductButton").GetComponent<Button>().onClick.AddListener(() => 
				                {
					slot.transform.Find("Character/RecieveProductButton").GetComponent<Animation>().Play("Button_Reactor");
					AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
					
					// The slot name is passed rather than ii, because the for-loop variable is
					// shared by all iterations and a lambda reading it would see its final value.
					ProcessReceiveItem(slot.name);
				});
			}
			else
			{
				//잠긴슬롯
				slot.transform.Find("Unlock/Button_Open").GetComponent<Button>().onClick.AddListener(() =>
				{
					AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
					// Both the Button_Open child and the whole Unlock panel open the same star
					// popup for this slot.
					ProcessOpenSlot(slot.name);
				});

				slot.transform.Find("Unlock").GetComponent<Button>().onClick.AddListener(() =>
				{
					AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
					ProcessOpenSlot(slot.name);
				});

				// The open button shows the entry of OPEN_SLOT_STAR_COUNT at this slot's index.
				SystemData.Get.SetLanguageByString(slot.transform.Find("Unlock/Button_Open/Text").GetComponent<Text>(), 
				                                   Constants.OPEN_SLOT_STAR_COUNT[ii].ToString());
			}
		}
		
		//수집도
		SystemData.Get.SetLanguageByKey(transform.Find("Popup/NekoCount/Text_NekoCollection").GetComponent<Text>(), "Cha_Book_Title");
		// The localized collection text gets * replaced by the number of open characters and @ by
		// MAX_CHARACTER_COUNT.
		SystemData.Get.SetLanguageByString(transform.Find("Popup/NekoCount/Text_Count").GetComponent<Text>(), 
		                                   SystemData.Get.GetLanguageString("Cha_Book_Text").Replace("*", UserData.Get.GetOpenCharacterCount().ToString()).Replace("@", Constants.MAX_CHARACTER_COUNT.ToString()));



		//캐릭터 리스트 스크롤뷰
		int lastPageIndex = UserData.Get.GetLastStageIndex() / 15;
		// Content height is the number of full rows (MAX_CHARACTER_COUNT / 3, integer division)
		// times the 334-pixel row step, plus one 30-pixel gap, minus the Scroll View height. With
		// 9 characters and a 773.5 view: 3 × 334 + 30 − 773.5 = 258.5.
		float scrollViewHeight = Constants.MAX_CHARACTER_COUNT / 3 * (characterHeight + characterHeightGap) + characterHeightGap - transform.Find("Popup/Scroll View").GetComponent<RectTransform>().sizeDelta.y;

		_scrollView = transform.Find("Popup/Scroll View/Viewport/Content").gameObject;
		_scrollView.GetComponent<RectTransform>().sizeDelta = new Vector2(_scrollView.GetComponent<RectTransform>().sizeDelta.x, scrollViewHeight);
		// The content is shifted down by half its height from its anchor.
		_scrollView.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, -scrollViewHeight / 2f, 0f);

		List<CharacterInfo> characterInfoList = UserData.Get.GetCharacterInfo();
		_characterList = new List<GameObject>();
		// characterInfoList and GetCharacter() are indexed by ii directly, so each must hold at
		// least MAX_CHARACTER_COUNT entries in grid order.
		for(int ii = 0; ii < Constants.MAX_CHARACTER_COUNT; ++ii)
		{
			// Columns sit at x = -244, 0 and 244 for ii % 3 = 0, 1 and 2. Rows start at half the
			// content height plus half a tile (152) and step down 334 per row, so ii = 4 sits at x
			// 0, one row below the first.
			float x = -244 + ii % 3 * (characterWidth + characterWidthGap);
			float y = scrollViewHeight / 2f + characterHeight / 2 - (characterHeight + characterHeightGap) * (ii / 3);
			if(Constants.IPHONE_X == true)
			{
				// Same row formula moved up by two gaps, 60 pixels, on this layout.
				y = scrollViewHeight / 2f + characterHeight / 2 - (characterHeight + characterHeightGap) * (ii / 3) + characterHeightGap * 2;
			}


			CharacterInfo info = characterInfoList[ii];
			GameObject obj = Instantiate(Resources.Load(Constants.CHARACTER_ITEM_PATH)) as GameObject;
			obj.transform.SetParent(_scrollView.transform);
			obj.transform.localScale = Vector3.one;
			obj.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(x, y);
			
			// obj and info are declared inside the loop body, so each listener opens the info
			// popup for its own tile.
			obj.GetComponent<Button>().onClick.AddListener(() =>
			{
				obj.GetComponent<Animation>().Play("Button_Reactor");
				OpenNekoInfo(info);
			});
			
			//캐릭터 이미지
			obj.transform.Find("Image_Neko").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().CharacterSprite[info.GetCharacterIndex()];
			obj.transform.Find("Image_Neko").GetComponent<Image>().SetNativeSize();

			//캐릭터 획득 여부
			if(UserData.Get.GetCharacter()[ii] == true)
			{
				// Acquired characters are drawn in normal color; the others are tinted with
				// LOCK_COLOR.
				obj.transform.Find("Image_Neko").GetComponent<Image>().color = Color.white;
			}
			else
			{
				obj.transform.Find("Image_Neko").GetComponent<Image>().color = Constants.LOCK_COLOR;
			}
			
			//유즈 오브젝트
			if(UserData.Get.GetUsedCharacterList().Contains(ii) == true)
			{
				// A tile is marked in use when its index appears in the used-character list;
				// ChangeNeko repeats this check after each swap.
				obj.transform.Find("Use_Object").gameObject.SetActive(true);
			}
			else
			{
				obj.transform.Find("Use_Object").gameObject.SetActive(false);
			}

			//캐릭터 이름
			SystemData.Get.SetLanguageByString(obj.transform.Find("Text_Name").GetComponent<Text>(), info.GetName());
			
			//랭귀지
			SystemData.Get.SetLanguageByKey(obj.transform.Find("Product/Text_Product").GetComponent<Text>(), "Cha_Make");
			SystemData.Get.SetLanguageByKey(obj.transform.Find("Use_Object/Text_Using").GetComponent<Text>(), "Cha_State");
			
			//아이템 종류
			if(info.GetItemType() == ITEM_TYPE.UNLIMITE_15)
			{
				// Same sprite-index and amount-text rule as the slot countdown above.
				obj.transform.Find("Product/Image_ProductItem").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().ItemSpriteSuperSamll[(int)info.GetItemType() + 2];
				obj.transform.Find("Product/Image_ProductItem").GetComponent<Image>().SetNativeSize();
				SystemData.Get.SetLanguageByString(obj.transform.Find("Product/Text_Amount").GetComponent<Text>(), SystemData.Get.GetLanguageString("Cha_Time_Min").Replace("*", "15"));
			}
			else
			{
				obj.transform.Find("Product/Image_ProductItem").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().ItemSpriteSuperSamll[(int)info.GetItemType()];
				obj.transform.Find("Product/Image_ProductItem").GetComponent<Image>().SetNativeSize();
				SystemData.Get.SetLanguageByString(obj.transform.Find("Product/Text_Amount").GetComponent<Text>(), "x" + info.GetAmount().ToString());
			}

			// Tiles are stored in grid order; ChangeNeko and GetTutorialPosition walk this list by
			// the same index.
			_characterList.Add(obj);
		}
		
		//Exit
		transform.Find("Popup/Panel_Top/Button_Exit").GetComponent<Button>().onClick.AddListener(() =>
		{
			transform.Find("Popup/Panel_Top/Button_Exit").GetComponent<Animation>().Play("Button_Reactor");
			AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);

			Close();
		});


		// Clears the new-character notice in the menu scene when this panel opens.
		MenuSceneController.Get.NewNekoNotiOff();


		// Runs the same slot drawing that Update repeats every second, so the slots reflect the
		// current time from the start.
		RefreshSlotItemTimer();
	}

	/// <summary>
	/// 아이템 받기
	/// </summary>
	private void ProcessReceiveItem(string name)
	{
		// "Slot2".Substring(4) is "2"; minus one gives slot index 1.
		_selectedItemSlotIndex = int.Parse(name.Substring(4)) - 1;

		// The info list is indexed by character index, taken from the slot's used character.
		// ReceiveItem is handed to the popup as its callback and relies on _selectedItemSlotIndex
		// still holding this slot when it runs.
		CharacterInfo info = UserData.Get.GetCharacterInfo()[UserData.Get.GetUsedCharacter(_selectedItemSlotIndex)];
		PopupController.InstanceGetItem(transform, info, ReceiveItem);
	}

	private void ReceiveItem()
	{
		// Re-reads the character assigned to the slot chosen in ProcessReceiveItem.
		CharacterInfo info = UserData.Get.GetCharacterInfo()[UserData.Get.GetUsedCharacter(_selectedItemSlotIndex)];

		//무한하트체크
		if(info.GetItemType() == ITEM_TYPE.UNLIMITE_15 || info.GetItemType() == ITEM_TYPE.UNLIMITE_30  || info.GetItemType() == ITEM_TYPE.UNLIMITE_60)
		{
			// The three UNLIMITE types add no stored item; instead the infinite-heart end time is
			// set to now plus 15, 30 or 60 minutes.
			if(info.GetItemType() == ITEM_TYPE.UNLIMITE_15)
			{
				UserData.Get.SetInfinityHeart(System.DateTime.Now.AddMinutes(15));
			}
			else if(info.GetItemType() == ITEM_TYPE.UNLIMITE_30)
			{
				UserData.Get.SetInfinityHeart(System.DateTime.Now.AddMinutes(30));
			}
			else if(info.GetItemType() == ITEM_TYPE.UNLIMITE_60)
			{
				UserData.Get.SetInfinityHeart(System.DateTime.Now.AddMinutes(60));
			}

			// The heart display is refreshed only when the menu scene controller exists.
			if(MenuSceneController.Get != null)
			{
				MenuSceneController.Get.RefreshHeartCount();
				MenuSceneController.Get.RefreshHeartTimer();
			}
		}
		else
		{
			// Every other type adds its amount of that item.
			UserData.Get.AddReceiveItem(info.GetItemType(), info.GetAmount());
		}
		
		// Restarts production: the next finish time is now plus the character's GetTime() in
		// hours, so a value of 4 gives four hours from now.
		UserData.Get.SetSlotTimer(_selectedItemSlotIndex, DateTime.Now.AddHours(info.GetTime()));
		// RefreshSlotItemTimer's countdown branch does not touch ProductItem, so the collected
		// item is hidden here first; the refresh then shows the countdown and hides the receive
		// button.
		_slotList[_selectedItemSlotIndex].transform.Find("Character/ProductItem").gameObject.SetActive(false);
		
		RefreshSlotItemTimer();
	}

	/// <summary>
	/// 슬롯아이템 타이머 리프레시
	/// </summary>
	private void RefreshSlotItemTimer()
	{
		// Redraws slot state from saved data. Unlike InitUI it adds no listeners, so it can run
		// every second; lock state, empty state, sprites and countdown text are all set again.
		int count = UserData.Get.GetUnlockSlotList().Count;
		for(int ii = 0; ii < count; ++ii)
		{
			bool unlocked = UserData.Get.GetUnlockSlot(ii);		//슬롯 Open 여부 체크
			GameObject slot = _slotList[ii];

			//Show or Hide Object
			slot.transform.Find("Character").gameObject.SetActive(unlocked);
			slot.transform.Find("Unlock").gameObject.SetActive(!unlocked);

			//슬롯에 캐릭터 할당
			if(unlocked == true)
			{
				if(UserData.Get.GetUsedCharacter(ii) == -1)
				{
					//할당된 캐릭터 없음
					slot.transform.Find("Character/Image_Neko").gameObject.SetActive(false);
					slot.transform.Find("Character/Product").gameObject.SetActive(false);
					slot.transform.Find("Character/ProductItem").gameObject.SetActive(false);
					slot.transform.Find("Character/EmptySlotMessage").gameObject.SetActive(true);
				}
				else
				{
					//할당된 캐릭터 있음
					CharacterInfo info = UserData.Get.GetCharacterInfo(UserData.Get.GetUsedCharacter(ii));
					slot.transform.Find("Character/Image_Neko").gameObject.SetActive(true);
					slot.transform.Find("Character/Product").gameObject.SetActive(true);

					//캐릭터 이미지 세팅
					slot.transform.Find("Character/Image_Neko").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().CharacterSprite[info.GetCharacterIndex()];
					slot.transform.Find("Character/Image_Neko").GetComponent<Image>().SetNativeSize();
					slot.transform.Find("Character/EmptySlotMessage").gameObject.SetActive(false);

					//슬롯에 아이템 이미지 세팅
					slot.transform.Find("Character/Product/Image_ProductItem").GetComponent<Image>().sprite = MenuSpriteManager.GetSharedInstance().ItemSpriteSuperSamll[(int)info.GetItemType() + (info.GetItemType() == ITEM_TYPE.UNLIMITE_15 ? 2 : 0)];
					// The sprite index adds 2 only for UNLIMITE_15, the same rule as in InitUI;
					// that type also hides its amount text.
					slot.transform.Find("Character/Product/Image_ProductItem").GetComponent<Image>().SetNativeSize();
					if(info.GetItemType() == ITEM_TYPE.UNLIMITE_15)
					{
						slot.transform.Find("Character/Product/Text_Amount").gameObject.SetActive(false);
					}
					else
					{
						slot.transform.Find("Character/Product/Text_Amount").gameObject.SetActive(true);
					}

					if(info.GetItemType() == ITEM_TYPE.PLUS_BALL || info.GetItemType() == ITEM_TYPE.PLUS_BALL_5)
					{
						slot.transform.Find("Character/ProductItem/Set/Image_ProductItem").gameObject.SetActive(false);
					}
					else
					{
						slot.transform.Find("Character/ProductItem/Set/Image_ProductItem").gameObject.SetActive(true);
					}
					
					//타이머 체크
					if(DateTime.Compare(DateTime.Now, UserData.Get.GetSlotTimer(ii)) >= 0)
					{
						// Same ready test as InitUI: once the stored time is reached, the receive
						// button shows and the countdown hides.
						slot.transform.Find("Character/RecieveProductButton").gameObject.SetActive(true);
						slot.transform.Find("Character/Product").gameObject.SetActive(false);
						slot.transform.Find("Character/ProductItem").gameObject.SetActive(true);
					}
					else
					{
						slot.transform.Find("Character/RecieveProductButton").gameObject.SetActive(false);
						slot.transform.Find("Character/Product").gameObject.SetActive(true);
						
						TimeSpan span = UserData.Get.GetSlotTimer(ii) - DateTime.Now;
						if(span.Days > 0)
						{
							int hour = span.Days * 24 + span.Hours;
							SystemData.Get.SetLanguageByString(slot.transform.Find("Character/Product/Text_Time").GetComponent<Text>(), 
							                                   string.Format("{0:00}", hour) + ":" + string.Format("{0:00}", span.Minutes));
						}
						else
						{
							SystemData.Get.SetLanguageByString(slot.transform.Find("Character/Product/Text_Time").GetComponent<Text>(), 
							                                   string.Format("{0:00}", span.Hours) + ":" + string.Format("{0:00}", span.Minutes));
						}
						
						if(info.GetItemType() == ITEM_TYPE.UNLIMITE_15)
						{
							SystemData.Get.SetLanguageByString(slot.transform.Find("Character/Product/Text_Amount").GetComponent<Text>(), 
							                                   SystemData.Get.GetLanguageString("Cha_Time_Min").Replace("*", "15"));
						}
						else
						{
							SystemData.Get.SetLanguageByString(slot.transform.Find("Character/Product/Text_Amount").GetComponent<Text>(), 
							                                   "x" + info.GetAmount().ToString());
						}

						if(info.GetItemType() == ITEM_TYPE.PLUS_BALL || info.GetItemType() == ITEM_TYPE.PLUS_BALL_5)
						{
							slot.transform.Find("Character/ProductItem/Set/Image_ProductItem").gameObject.SetActive(false);
						}
						else
						{
							slot.transform.Find("Character/ProductItem/Set/Image_ProductItem").gameObject.SetActive(true);
						}
					}
				}
			}
			else
			{
				// Locked slots only get their star cost text refreshed.
				SystemData.Get.SetLanguageByString(slot.transform.Find("Unlock/Button_Open/Text").GetComponent<Text>(), Constants.OPEN_SLOT_STAR_COUNT[ii].ToString());
			}
		}
	}
	
	/// <summary>
	/// Slot 오픈
	/// </summary>
	private void ProcessOpenSlot(string name)
	{
		NLOG.Nlog("ChangeCharacterController", "ProcessOpenSlot", name);
		
		// Reads the digit after the first four characters, so Slot1 to Slot3 give 1 to 3, each
		// mapped to its MORE_STAR popup with no callbacks; any other number opens nothing.
		int index = int.Parse(name.Substring(4));
		if(index == 1)
		{
			PopupController.Instance(transform, PopupType.MORE_STAR_1, null, null);
		}
		else if(index == 2)
		{
			PopupController.Instance(transform, PopupType.MORE_STAR_2, null, null);
		}
		else if(index == 3)
		{
			PopupController.Instance(transform, PopupType.MORE_STAR_3, null, null);
		}
	}
	
	private void OpenSlot()
	{
		NLOG.Nlog("ChangeCharacterController", "OpenSlot", string.Empty);

		// Opens the first locked slot in the unlock list; if none is locked, index stays 0.
		int index = 0;
		int count = UserData.Get.GetUnlockSlotList().Count;
		for(int ii = 0; ii < count; ++ii)
		{
			if(UserData.Get.GetUnlockSlotList()[ii] == false)
			{
				index = ii;
				break;
			}
		}
		
		//슬롯 열림
		UserData.Get.OpenSlot(index);

		//슬롯 UI
		_slotList[index].transform.Find("Character").gameObject.SetActive(true);
		// Shows the newly opened slot as empty, matching the no-character state drawn by InitUI.
		_slotList[index].transform.Find("Unlock").gameObject.SetActive(false);
		
		//슬롯아이템 UI
		_slotList[index].transform.Find("Character/Image_Neko").gameObject.SetActive(false);
		_slotList[index].transform.Find("Character/Product").gameObject.SetActive(false);
		_slotList[index].transform.Find("Character/ProductItem").gameObject.SetActive(false);
		_slotList[index].transform.Find("Character/RecieveProductButton").gameObject.SetActive(false);
		_slotList[index].transform.Find("Character/EmptySlotMessage").gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Neko 정보 확인
	/// </summary>
	public void OpenNekoInfo(CharacterInfo info)
	{
		// Kept in a field so OpenSelected and ChangeNeko, which run later as callbacks, know which
		// character was picked. Locked characters get an info popup with no way to place them.
		_selectedInfo = info;
		if(UserData.Get.GetCharacter()[info.GetCharacterIndex()] == true)
		{
			PopupController.InstanceCharacterInfo(transform, _selectedInfo, OpenSelected);
		}
		else
		{
			//해금되지 않은 캐릭터 정보
			PopupController.InstanceLockCharacterInfo(transform, _selectedInfo);
		}
	}
	
	/// <summary>
	/// 선택 계속
	/// </summary>
	private void OpenSelected()
	{
		NLOG.Nlog("ChangeCharacterController", "OpenSelected", string.Empty);
		ChangeCharacterController.Instance(transform, _selectedInfo, ChangeNeko);
	}
	
	/// <summary>
	/// 고양이 교체
	/// </summary>
	private void ChangeNeko(int index)
	{
		NLOG.Nlog("ChangeCharacterController", "ChangeNeko", index.ToString());
		
		// index is the slot number passed back by ChangeCharacterController; the selected
		// character is stored in that slot.
		UserData.Get.SetUsedCharacter(index, _selectedInfo.GetCharacterIndex());

		//슬롯 갱신
		_slotList[index].transform.Find("Character/Image_Neko").gameObject.SetActive(true);
		// The sprite index is read back from the saved slot, which now equals the selected
		// character's index.
		_slotList[index].transform.Find("Character/Image_Neko").GetComponent<Image>().sprite = 
				MenuSpriteManager.GetSharedInstance().CharacterSprite[UserData.Get.GetUsedCharacter(index)];
		_slotList[index].transform.Find("Character/Image_Neko").GetComponent<Image>().SetNativeSize();
		
		_slotList[index].transform.Find("Character/Product").gameObject.SetActive(true);
		_slotList[index].transform.Find("Character/RecieveProductButton").gameObject.SetActive(false);
		// Placing a character starts its production timer at now plus its GetTime() hours, and the
		// refresh below draws the countdown.
		UserData.Get.SetSlotTimer(index, DateTime.Now.AddHours(_selectedInfo.GetTime()));

		RefreshSlotItemTimer();

		//지금 쓰는 캐릭터 체크
		for(int ii = 0; ii < _characterList.Count; ++ii)
		{
			// Redraws the in-use marker on every tile, since the swap can free one character and
			// assign another.
			CharacterInfo info = UserData.Get.GetCharacterInfo()[ii];
			GameObject characterObject = _characterList[ii];
			if(UserData.Get.GetUsedCharacterList().Contains(info.GetCharacterIndex()) == true)
			{
				characterObject.transform.Find("Use_Object").gameObject.SetActive(true);
			}
			else
			{
				characterObject.transform.Find("Use_Object").gameObject.SetActive(false);
			}
		}

		// Sends the changed status to the server after the local update.
		ServerDataManager.Get.UploadStatus();
	}
	
	private void Update()
	{
		// Subtracting one second rather than resetting keeps the overshoot, so 1.02 seconds
		// becomes 0.02 and the refresh stays on a one-second beat.
		_slotItemTime += Time.deltaTime;
		if(_slotItemTime > 1f)
		{
			_slotItemTime--;
			RefreshSlotItemTimer();
		}
	}

	public void Close() 
	{
		// The disappear animation plays while DelayDestroy waits 0.25 seconds before removing the
		// object.
		GetComponent<Animation>().Play("Popup_Disappear");
		StartCoroutine(DelayDestroy());
	}
	
	private IEnumerator DelayDestroy()
	{
		MenuSceneController.Get.MoveNativeAd(false, transform);
		yield return new WaitForSeconds(0.25f);
		// Clearing the static reference before Destroy makes GetInstance return null once the
		// panel is gone.
		_instance = null;
		Destroy(gameObject);
	}

	/// <summary>
	/// Returns the world position of the first tile whose sprite is entry 1 of CharacterSprite, or
	/// Vector3.zero when no tile matches.
	/// </summary>
	public Vector3 GetTutorialPosition()
	{
		for(int ii = 0; ii < _characterList.Count; ++ii)
		{
			if(_characterList[ii].transform.Find("Image_Neko").GetComponent<Image>().sprite == MenuSpriteManager.GetSharedInstance().CharacterSprite[1])
			{
				return _characterList[ii].transform.position;
			}
		}

		return Vector3.zero;
	}
}
