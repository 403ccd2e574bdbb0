/*
 * Shows up to three one-time reward tiers and lets the player claim each one once. Awake records
 * the component as the shared instance, hides tiers already claimed and wires each tier button to
 * open its reward popup. Each popup's receive button marks its tier claimed, grants the reward,
 * then hides the tier and closes every popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReservationGiftController : MonoBehaviour
{
    public static ReservationGiftController _instance;

    public static ReservationGiftController GetSharedInstance()
    {
        return _instance;
    }

    internal void Awake()
    {
        _instance = GetComponent<ReservationGiftController>();

        RefreshReservationButton();

        // Tier buttons only show the popup; nothing is granted until the popup's receive button is
        // pressed.
        transform.Find("1M/Set/Button").GetComponent<Button>().onClick.AddListener(delegate
        {
            transform.Find("1M_REWARD_POPUP").gameObject.SetActive(true);
        });

        transform.Find("3M/Set/Button").GetComponent<Button>().onClick.AddListener(delegate
        {
            transform.Find("3M_REWARD_POPUP").gameObject.SetActive(true);
        });

        transform.Find("5M/Set/Button").GetComponent<Button>().onClick.AddListener(delegate
        {
            transform.Find("5M_REWARD_POPUP").gameObject.SetActive(true);
        });

        transform.Find("1M_REWARD_POPUP/Popup/Button_Recieve").GetComponent<Button>().onClick.AddListener(delegate
        {
            // SetTvItem runs before RefreshReservationButton, so the tier just claimed is hidden
            // by that refresh.
            UserData.Get.SetTvItem(1);
			UserData.Get.AddReceiveItem(ITEM_TYPE.UNLIMITE_30, 1);
            
			// The first tier grants an item of type UNLIMITE_30, so the heart timer display is
			// refreshed at once.
			MenuSceneController.Get.RefreshHeartTimer();

            RefreshReservationButton();
            ProcessConfirmButton();
        });

        transform.Find("3M_REWARD_POPUP/Popup/Button_Recieve").GetComponent<Button>().onClick.AddListener(delegate
        {
            UserData.Get.SetTvItem(2);
			UserData.Get.AddItem(BUY_TYPE.START_BUBBLE_X3, 10);
			UserData.Get.AddItem(BUY_TYPE.START_CHICK_X5, 10);
			UserData.Get.AddItem(BUY_TYPE.START_GUIDE_X3, 10);

            RefreshReservationButton();
            ProcessConfirmButton();
        });

        transform.Find("5M_REWARD_POPUP/Popup/Button_Recieve").GetComponent<Button>().onClick.AddListener(delegate
        {
            UserData.Get.SetTvItem(3);
			UserData.Get.OpenHiddenCharacter(0);

            RefreshReservationButton();
            ProcessConfirmButton();

			// ChangeFluidNeko runs only after the hidden character is opened and the popups are
			// closed.
			MenuSceneController.Get.ChangeFluidNeko();
        });
    }

    /// <summary>
    /// Each tier object stays active only while its IsTVItem check returns false, so a claimed tier
    /// disappears.
    /// </summary>
    public void RefreshReservationButton()
    {
        if (UserData.Get.IsTVItem1() == false)
        {
            transform.Find("1M").gameObject.SetActive(true);
        }
        else
        {
            transform.Find("1M").gameObject.SetActive(false);
        }

        if (UserData.Get.IsTVItem2() == false)
        {
            transform.Find("3M").gameObject.SetActive(true);
        }
        else
        {
            transform.Find("3M").gameObject.SetActive(false);
        }

        if (UserData.Get.IsTVItem3() == false)
        {
            transform.Find("5M").gameObject.SetActive(true);
        }
        else
        {
            transform.Find("5M").gameObject.SetActive(false);
        }
    }

    private void ProcessConfirmButton()
    {
        transform.Find("1M_REWARD_POPUP").gameObject.SetActive(false);
        transform.Find("3M_REWARD_POPUP").gameObject.SetActive(false);
        transform.Find("5M_REWARD_POPUP").gameObject.SetActive(false);
    }
}
