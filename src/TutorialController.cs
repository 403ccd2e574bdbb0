/*
 * Runs scripted tutorials for particular stage numbers by stepping one shared counter,
 * _tutorialPhase, through a fixed sequence for each stage. An outside caller invokes NextPhase,
 * which runs the step for the current phase through ProcessStage and then increments the counter.
 * Taps come back through TouchEnd, which picks the finger marker nearest the tap and replays the
 * same stage at the current phase. Stages 1 to 3 dim the screen, lift chosen renderers by
 * ADD_DEPTH and place finger markers that fire shots, and stages 1 and 2 also show a description
 * panel. Stage 4 and the other listed stages only show such a panel, closed by its NEXT button or
 * the back button. IsTutorialProgressing reports whether the counter is still below the final
 * value each of these flows reaches.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Keeps all tutorial state in one instance: one phase counter, the stage it belongs to, and the
/// finger markers currently shown.
/// </summary>
public class TutorialController : MonoBehaviour
{
    /// <summary>
    /// Turned on together with _textBalloon while a guided step waits for a tap, and turned off
    /// when the step ends.
    /// </summary>
    public GameObject _blackout;
    /// <summary>
    /// Each copy is created as a child of this object and recorded in _fingers, so GetCloseFinger
    /// can find it and DestroyAllFinger can remove it.
    /// </summary>
    public GameObject _fingerPrefab;
    /// <summary>
    /// The balloon's child Text gets the step's message by language key; stage 2 also moves the
    /// balloon and changes the width of its child Image.
    /// </summary>
    public GameObject _textBalloon;
    /// <summary>
    /// Holds one panel per tutorial key, found by name, plus a shared Button_NEXT child whose click
    /// listener closes the panel.
    /// </summary>
    public GameObject _descriptionUI;


    /// <summary>
    /// One counter serves whichever stage is running. NextPhase, the close handlers and several
    /// stage branches each increment it, and every StageN method branches on its value.
    /// </summary>
    private int _tutorialPhase = 0;
    /// <summary>
    /// Kept so that TouchEnd, which only receives a screen point, can send the tap to the same
    /// stage.
    /// </summary>
    private int _stageIndex = 0;
    /// <summary>
    /// Markers shown for the current step. GetCloseFinger searches this list, and DestroyAllFinger
    /// clears it before a step ends.
    /// </summary>
    private List<GameObject> _fingers = new List<GameObject>();
    /// <summary>
    /// Added to a renderer's sorting order to draw it in front of renderers that were not lifted,
    /// and subtracted again to put it back. Finger particles get ADD_DEPTH + 1 so they sort one
    /// step above lifted items that share their base order.
    /// </summary>
    private const int ADD_DEPTH = 30000;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Entry point from outside. ProcessStage runs first and the increment follows, so each stage
    /// branch sees the phase value from before this call. Callbacks that run later, such as the
    /// delayed call in Stage4, see the incremented value.
    /// </summary>
    public void NextPhase(int stageIndex)
    {
        // Stored before ProcessStage so that taps arriving later through TouchEnd go to this
        // stage.
        _stageIndex = stageIndex;

        ProcessStage(stageIndex);
        // For example, NextPhase(4) at phase 0 runs Stage4's phase 0 branch and leaves the counter
        // at 1.
        ++_tutorialPhase;
    }

    /// <summary>
    /// Returns the marker nearest the tap, but only one closer than 0.55 world units. For example,
    /// with markers 0.3 and 0.5 units from the tap, the first is returned; with every marker 0.6 or
    /// more away, or an empty list, the result is null.
    /// </summary>
    private GameObject GetCloseFinger(Vector2 point)
    {
        // The tap arrives in screen pixels; the camera converts it to world space, and the Vector2
        // assignment keeps only x and y.
        Vector2 convertedPoint = Camera.main.ScreenToWorldPoint(point);
        // The starting value serves as the search radius, so only markers closer than 0.55 can
        // replace it.
        float nearestDistance = 0.55f;
        int fingerIndex = -1;
        for(int i = 0; i < _fingers.Count; ++i)
        {
            float distance = Vector3.Distance(convertedPoint, _fingers[i].transform.position);
            // The comparison is strict, so when two markers are at the same distance the earlier
            // one in the list wins.
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                fingerIndex = i;
            }
        }

        // found finger
        if (fingerIndex > -1)
        {
            return _fingers[fingerIndex];
        }

        // not found finger
        return null;
    }

    /// <summary>
    /// Walks backwards so that RemoveAt never shifts an element that has not been visited yet; the
    /// list ends empty.
    /// </summary>
    private void DestroyAllFinger()
    {
        for(int i = _fingers.Count - 1; i >= 0; --i)
        {
            Destroy(_fingers[i]);
            _fingers.RemoveAt(i);
        }
    }

    /// <summary>
    /// Passed to AddTouchListener as the tap-end callback. The finger may be null, and each stage
    /// branch decides whether a null finger ends its step or is ignored.
    /// </summary>
    private void TouchEnd(Vector2 point)
    {
        GameObject resultFinger = GetCloseFinger(point);
        ProcessStage(_stageIndex, resultFinger);
    }

    /// <summary>
    /// Each threshold equals the value the counter holds once that stage's flow has finished.
    /// Stages 1 and 2 end at 7, stage 3 at 3, and stage 4 and the panel-only stages at 2. Any other
    /// index returns false.
    /// </summary>
    public bool IsTutorialProgressing(int stageIndex)
    {
        // Stage 1 reaches 7 when CloseStage1 increments the counter after phase 6.
        if(stageIndex == 1 && _tutorialPhase < 7)
        {
            return true;
        }
        
        // Stage 2 reaches 7 when its phase 6 branch ends the tap step.
        if(stageIndex == 2 && _tutorialPhase < 7)
        {
            return true;
        }

        // Stage 3 ends at 3 because its phase 2 branch increments the counter itself.
        if(stageIndex == 3 && _tutorialPhase < 3)
        {
            return true;
        }

        // Stage 4 ends at 2: NextPhase moves it to 1 and CloseStage4 moves it to 2.
        if(stageIndex == 4 && _tutorialPhase < 2)
        {
            return true;
        }

        // These 20 indices are the same ones ProcessStage sends to the shared Stage method, which
        // CloseStage finishes at phase 2.
        if(_tutorialPhase < 2)
        {
            if(stageIndex == 5
                || stageIndex == 10
                || stageIndex == 23
                || stageIndex == 8
                || stageIndex == 11
                || stageIndex == 16
                || stageIndex == 31
                || stageIndex == 41
                || stageIndex == 56
                || stageIndex == 76
                || stageIndex == 96
                || stageIndex == 121
                || stageIndex == 26
                || stageIndex == 36
                || stageIndex == 48
                || stageIndex == 151
                || stageIndex == 181
                || stageIndex == 211
                || stageIndex == 241
                || stageIndex == 271
                )
            {
                return true;
            }
            
        }

        // Also returned once a listed stage has passed its threshold.
        return false;
    }

    /// <summary>
    /// Picks the routine for the stage. Stages 1 to 4 have their own step sequences, and the other
    /// listed indices share Stage with the key of the panel to show. An index that matches none of
    /// them does nothing here, but above 4 it still sends the analytics event.
    /// </summary>
    private void ProcessStage(int stageIndex, GameObject finger = null)
    {
        if (stageIndex == 1)
        {
            Stage1(finger);
        }
        else if (stageIndex == 2)
        {
            Stage2(finger);
        }
        else if (stageIndex == 3)
        {
            Stage3(finger);
        }
        else if (stageIndex == 4)
        {
            Stage4(finger);
        }
        else if(stageIndex == 5)
        {
            // The panel key need not follow the stage number, for example stage 5 opens
            // Tuto_Mission04 and stage 10 opens Tuto_Mission02.
            Stage(finger, "Tuto_Mission04");
        }
        else if(stageIndex == 10)
        {
            Stage(finger, "Tuto_Mission02");
        }
        else if(stageIndex == 23)
        {
            Stage(finger, "Tuto_Mission03");
        }
        else if (stageIndex == 8)
        {
            Stage(finger, "Tuto_Compo01");
        }
        else if (stageIndex == 11)
        {
            Stage(finger, "Tuto_Compo02");
        }
        else if (stageIndex == 16)
        {
            Stage(finger, "Tuto_Compo03");
        }
        else if(stageIndex == 31)
        {
            Stage(finger, "Tuto_Compo04");
        }
        else if(stageIndex == 41)
        {
            Stage(finger, "Tuto_Compo05");
        }
        else if(stageIndex == 56)
        {
            Stage(finger, "Tuto_Compo06");
        }
        else if(stageIndex == 76)
        {
            Stage(finger, "Tuto_Compo07");
        }
        else if(stageIndex == 96)
        {
            Stage(finger, "Tuto_Compo08");
        }
        else if(stageIndex == 121)
        {
            Stage(finger, "Tuto_Compo09");
        }
        else if(stageIndex == 26)
        {
            Stage(finger, "Ingame_Item_Bomb");
        }
        else if(stageIndex == 36)
        {
            Stage(finger, "Ingame_Item_Water");
        }
        else if(stageIndex == 48)
        {
            Stage(finger, "Ingame_Item_Rainbow");
        }
        else if(stageIndex == 151)
        {
            Stage(finger, "Tuto_Compo10");
        }
        else if(stageIndex == 181)
        {
            Stage(finger, "Tuto_Compo11");
        }
        else if(stageIndex == 211)
        {
            Stage(finger, "Tuto_Compo12");
        }
        else if(stageIndex == 241)
        {
            Stage(finger, "Tuto_Compo13");
        }
        else if(stageIndex == 271)
        {
            Stage(finger, "Tuto_Compo14");
        }

        // Sent on every call for stages above 4, including the call from NextPhase at phase 0.
        // Stages 1 to 4 send their event from their own final step instead.
        if(stageIndex > 4)
        {
            // The stage number is sent as text with the flag true.
            MobileInsight.SendTutorialEvent(stageIndex.ToString(), true);
        }
    }

    /// <summary>
    /// Shared routine for the panel-only stages, with type as the child panel's name and the prefix
    /// of its language keys. It does work only at phase 0; calls at any other phase do nothing.
    /// </summary>
    private void Stage(GameObject finger = null, string type = "")
    {
        // The PlayManager fetched here is not used further in this method.
        PlayManager playManager = PlayManager.GetSharedInstance();

        // At phase 0 the panel is opened; NextPhase then moves the counter to 1 and CloseStage
        // moves it to 2.
        if (_tutorialPhase == 0)
        {
            // back button
            BackButtonManager.GetSharedInstance().AddEvent(CloseStage);

            // The container is enabled first, then the panel named by type inside it.
            _descriptionUI.SetActive(true);
            // Transform.Find returns null when no child has this name, and the gameObject access
            // then throws, so every type passed in needs a matching child panel.
            _descriptionUI.transform.Find(type).gameObject.SetActive(true);
            // The same NEXT button and the back button both lead to CloseStage, which hands the
            // back button over to the pause view.
            _descriptionUI.transform.Find("Button_NEXT").GetComponent<Button>().onClick.AddListener(CloseStage);

            // The button label is set from the Popup_Next key in the current language.
            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Button_NEXT").GetComponentInChildren<Text>(), "Popup_Next");

            // Each panel names its title child differently, such as Text_Title (5) here, so each
            // type needs its own branch. Text_01 gets the key type + "_1" and Text_02 gets type
            // itself.
            if (type == "Tuto_Mission04")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (5)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Mission02")    // stage 10 need
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (3)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);

            }
            else if (type == "Tuto_Mission03")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (4)").GetComponent<Text>(), "Tuto_Title");

				// In traditional Chinese the same key is used, and the text's largest auto-resize
				// size is also capped.
				if (SystemData.Get.GetLanguage() != LANGUAGE.CHINES_TRADITINAL)
				{
					SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
				}
				else
				{
					SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                    // Limits best-fit text to at most 50 for this language.
                    _descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>().resizeTextMaxSize = 50;
				}

                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);

            }
            else if (type == "Tuto_Compo01")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (6)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);

            }
            else if(type == "Tuto_Compo02")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (7)").GetComponent<Text>(), "Tuto_Title");

				if (SystemData.Get.GetLanguage() != LANGUAGE.CHINES_TRADITINAL)
				{
					SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
				}
				else
				{
					SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
					// Moves the text 25 units up in local space from where it is now, so each run
					// of this branch adds another 25.
					_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<RectTransform>().localPosition = _descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<RectTransform>().localPosition + new Vector3(0, 25);
				}

                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if(type == "Tuto_Compo03")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (8)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo04")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (9)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo05")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (10)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo06")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (11)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo07")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (12)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo08")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (13)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo09")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (14)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo10")
            {
                // Panels Tuto_Compo10 to Tuto_Compo14 all use a title child named Text_Title (14),
                // as Tuto_Compo09 does.
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (14)").GetComponent<Text>(), "Tuto_Title");

                if (SystemData.Get.GetLanguage() != LANGUAGE.CHINES_TRADITINAL)
                {
                    SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");

                    // English also gets the size cap of 34, the same as traditional Chinese below.
                    if (SystemData.Get.GetLanguage() == LANGUAGE.ENGLISH)
                    {
                        _descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>().resizeTextMaxSize = 34;
                    }
                }
                else
                {
                    SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                    _descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>().resizeTextMaxSize = 34;
                }

                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo11")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (14)").GetComponent<Text>(), "Tuto_Title");

                if (SystemData.Get.GetLanguage() != LANGUAGE.CHINES_TRADITINAL)
                {
                    SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                }
                else
                {
                    SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                }

                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo12")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (14)").GetComponent<Text>(), "Tuto_Title");

                if (SystemData.Get.GetLanguage() != LANGUAGE.CHINES_TRADITINAL)
                {
                    SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                }
                else
                {
                    SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                }

                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo13")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (14)").GetComponent<Text>(), "Tuto_Title");

                if (SystemData.Get.GetLanguage() != LANGUAGE.CHINES_TRADITINAL)
                {
                    SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                }
                else
                {
                    SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                }

                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Tuto_Compo14")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (14)").GetComponent<Text>(), "Tuto_Title");

                if (SystemData.Get.GetLanguage() != LANGUAGE.CHINES_TRADITINAL)
                {
                    SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                }
                else
                {
                    SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), type + "_1");
                }

                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), type);
            }
            else if (type == "Ingame_Item_Bomb")
            {
                // The item panels take their Text_01 wording from keys prefixed GameShop_ and
                // their Text_02 wording from Tuto_Item keys, not from type.
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (15)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), "GameShop_Rainbow_Text");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), "Tuto_Item01");
            }
            else if (type == "Ingame_Item_Water")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (17)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), "GameShop_Water_Text");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), "Tuto_Item02");
            }
            else if (type == "Ingame_Item_Rainbow")
            {
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_Title (16)").GetComponent<Text>(), "Tuto_Title");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_01").GetComponent<Text>(), "GameShop_Same_Text");
                SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find(type + "/Set/Text_02").GetComponent<Text>(), "Tuto_Item03");
            }
        }
    }

    /// <summary>
    /// Closes a panel opened by Stage. The counter moves from 1 to 2, which ends the stage for
    /// IsTutorialProgressing, and play is enabled again.
    /// </summary>
    private void CloseStage()
    {
        _descriptionUI.SetActive(false);
        // Ends the stage: IsTutorialProgressing returns false for these stages from 2 on.
        ++_tutorialPhase;

        PlayManager.GetSharedInstance().SetIsPlayable(true);
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);

        // The back button handler is swapped from this close action to the game's pause view, so a
        // later press pauses instead of closing an already hidden panel.
        BackButtonManager.GetSharedInstance().RemoveEvent(CloseStage);
        BackButtonManager.GetSharedInstance().AddEvent(PlayManager.GetSharedInstance().GetUIController().PauseView);

        // When the user data reports the bomb as used, the board's skill bomb is toggled off.
        if (UserData.Get.IsUsedBomb())
        {
            PlayManager.GetSharedInstance().GetBoardController().ToggleBomb(BUBBLE_TYPE.SKILL_BOMB, false);
        }
    }

    /// <summary>
    /// Two steps: at phase 0 it waits half a second and calls itself again, and by then NextPhase
    /// has moved the counter to 1, so the second call opens the Tuto_Game03 panel.
    /// </summary>
    private void Stage4(GameObject finger = null)
    {
        PlayManager playManager = PlayManager.GetSharedInstance();
        BoardController boardController = playManager.GetBoardController();

        if (_tutorialPhase == 0)
        {
            // The delay is what lets the panel open at phase 1. NextPhase increments the counter
            // after this method returns, so an immediate call would still see phase 0.
            LeanTween.delayedCall(0.5f, () =>
            {
                Stage4();
            });
        }
        else if (_tutorialPhase == 1)
        {
            // back button
            BackButtonManager.GetSharedInstance().AddEvent(CloseStage4);

            // The panel's Title, Text_01 and Text_02 children receive Tuto_Title, Tuto_Game03_1
            // and Tuto_Game03.
            _descriptionUI.SetActive(true);
            _descriptionUI.transform.Find("Tuto_Game03").gameObject.SetActive(true);
            _descriptionUI.transform.Find("Button_NEXT").GetComponent<Button>().onClick.AddListener(CloseStage4);

            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Button_NEXT").GetComponentInChildren<Text>(), "Popup_Next");

            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Tuto_Game03/Set/Text_Title (2)").GetComponent<Text>(), "Tuto_Title");
            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Tuto_Game03/Set/Text_01").GetComponent<Text>(), "Tuto_Game03_1");
			SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Tuto_Game03/Set/Text_02").GetComponent<Text>(), "Tuto_Game03");
		}
	}

    /// <summary>
    /// Same closing sequence as CloseStage, plus the stage 4 analytics event; the counter ends at
    /// 2.
    /// </summary>
    private void CloseStage4()
    {
        _descriptionUI.SetActive(false);
        ++_tutorialPhase;

        PlayManager.GetSharedInstance().SetIsPlayable(true);
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
        // Stage 4 is above no threshold in ProcessStage's analytics check, so its event is sent
        // here.
        MobileInsight.SendTutorialEvent("4", true);

        BackButtonManager.GetSharedInstance().RemoveEvent(CloseStage4);
        BackButtonManager.GetSharedInstance().AddEvent(PlayManager.GetSharedInstance().GetUIController().PauseView);

        if (UserData.Get.IsUsedBomb())
        {
            PlayManager.GetSharedInstance().GetBoardController().ToggleBomb(BUBBLE_TYPE.SKILL_BOMB, false);
        }
    }

    /// <summary>
    /// Three phases: phase 0 shows a marker and waits for a tap; a tap on the marker at phase 1
    /// restores sorting and swaps the loaded bubbles; the swap's callback runs phase 2, which ends
    /// the stage.
    /// </summary>
    private void Stage3(GameObject finger = null)
    {
        ShotMitanex shotMitanex = ShotMitanex.GetSharedInstance();
        PlayManager playManager = PlayManager.GetSharedInstance();
        BoardController boardController = playManager.GetBoardController();

        if (_tutorialPhase == 0)
        {
            _blackout.SetActive(true);
            _textBalloon.SetActive(true);
            SystemData.Get.SetLanguageByKey(_textBalloon.GetComponentInChildren<Text>(), "Tuto_Play03_1");

            // The shooter mesh, its SuperBird child, its CCanvas canvas, the shot bubble and the
            // sub bubble are lifted by ADD_DEPTH. Phase 1 lowers the same five by the same amount,
            // so both lists must stay in step.
            shotMitanex.GetComponent<MeshRenderer>().sortingOrder += ADD_DEPTH;

            shotMitanex.transform.Find("SuperBird").GetComponent<MeshRenderer>().sortingOrder += ADD_DEPTH;

            shotMitanex.transform.Find("CCanvas").GetComponent<Canvas>().sortingOrder += ADD_DEPTH;

            boardController.GetShotBubble().GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;

            boardController.GetSubBubble().GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;

            // The marker is placed at a fixed world position instead of on a board cell.
            GameObject newFinger = Instantiate(_fingerPrefab, transform);
            newFinger.transform.position = new Vector3(-0.8f, -3.7f);
            ParticleSystemRenderer[] particleSystemRenderers = newFinger.GetComponentsInChildren<ParticleSystemRenderer>();
            for (int i = 0; i < particleSystemRenderers.Length; ++i)
            {
                particleSystemRenderers[i].sortingOrder += ADD_DEPTH + 1;
            }
            _fingers.Add(newFinger);

            // Only the tap-end callback is registered; the other two arguments are null.
            playManager.GetInputController().AddTouchListener(null, null, TouchEnd);
        }
        else if(_tutorialPhase == 1)
        {
            // Taps farther than 0.55 units from the marker give a null finger and are ignored,
            // leaving the phase and listener in place.
            if (finger == null)
            {
                return;
            }

            shotMitanex.GetComponent<MeshRenderer>().sortingOrder -= ADD_DEPTH;

            shotMitanex.transform.Find("SuperBird").GetComponent<MeshRenderer>().sortingOrder -= ADD_DEPTH;

            shotMitanex.transform.Find("CCanvas").GetComponent<Canvas>().sortingOrder -= ADD_DEPTH;

            boardController.GetShotBubble().GetComponent<SpriteRenderer>().sortingOrder -= ADD_DEPTH;

            boardController.GetSubBubble().GetComponent<SpriteRenderer>().sortingOrder -= ADD_DEPTH;

            DestroyAllFinger();
            _blackout.SetActive(false);
            _textBalloon.SetActive(false);

            // The listener is removed before the swap, so no further tap reaches this stage.
            playManager.GetInputController().RemoveTouchListener(null, null, TouchEnd);

            // The counter rises only when the swap completes, then phase 2 runs at once in the
            // same callback.
            boardController.SwapBubble(() =>
            {
                ++_tutorialPhase;
                Stage3();
            });
        }
        else if(_tutorialPhase == 2)
        {
            // Increments the counter itself, taking it to 3, the end value IsTutorialProgressing
            // expects for stage 3.
            ++_tutorialPhase;
            playManager.SetIsPlayable(true);
            MobileInsight.SendTutorialEvent("3", true);


            BackButtonManager.GetSharedInstance().AddEvent(PlayManager.GetSharedInstance().GetUIController().PauseView);

            if (UserData.Get.IsUsedBomb())
            {
                PlayManager.GetSharedInstance().GetBoardController().ToggleBomb(BUBBLE_TYPE.SKILL_BOMB, false);
            }
        }
    }

    /// <summary>
    /// Steps: phase 0 opens the Tuto_Mission01 panel, and CloseStage2 then runs phase 1, which
    /// shows the first finger. A tap on it at phase 2 fires a shot. NextPhase runs phase 3, which
    /// shows a second finger after a delay, and a tap at phase 4 fires again. NextPhase runs phase
    /// 5, which shows a final message, and any tap at phase 6 ends the stage.
    /// </summary>
    private void Stage2(GameObject finger = null)
    {
        ShotMitanex shotMitanex = ShotMitanex.GetSharedInstance();
        PlayManager playManager = PlayManager.GetSharedInstance();
        BoardController boardController = playManager.GetBoardController();
        // Cells are read as board[x, y], and each cell gives a bubble object and a world position.
        BoardUnit[,] board = boardController.GetBoardArray();

        if (_tutorialPhase == 0)
        {
            // Opened at phase 0; NextPhase then moves the counter to 1, the value CloseStage2
            // relies on when it calls back into this method.
            _descriptionUI.SetActive(true);
            _descriptionUI.transform.Find("Tuto_Mission01").gameObject.SetActive(true);
            // The NEXT button and the back button both lead to CloseStage2.
            _descriptionUI.transform.Find("Button_NEXT").GetComponent<Button>().onClick.AddListener(CloseStage2);

            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Button_NEXT").GetComponentInChildren<Text>(), "Popup_Next");

            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Tuto_Mission01/Set/Text_Title (4)").GetComponent<Text>(), "Tuto_Title");
            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Tuto_Mission01/Set/Text_01").GetComponent<Text>(), "Tuto_Mission01_1");
            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Tuto_Mission01/Set/Text_02").GetComponent<Text>(), "Tuto_Mission01");

            // back button
            BackButtonManager.GetSharedInstance().AddEvent(CloseStage2);
        }
        else if(_tutorialPhase == 1)
        {
            // Runs from CloseStage2, not from NextPhase, so this branch increments the counter
            // itself at the end.
            _blackout.SetActive(true);
            _textBalloon.SetActive(true);
            // Places the balloon at a fixed local position and widens its Image to 600 for this
            // message.
            _textBalloon.GetComponent<RectTransform>().localPosition = new Vector3(50, 170, 0);
            SystemData.Get.SetLanguageByKey(_textBalloon.GetComponentInChildren<Text>(), "Tuto_Play02_1");
            Vector2 balloonSize = _textBalloon.GetComponentInChildren<Image>().GetComponent<RectTransform>().sizeDelta;
            balloonSize.x = 600;
            _textBalloon.GetComponentInChildren<Image>().GetComponent<RectTransform>().sizeDelta = balloonSize;

            shotMitanex.GetComponent<MeshRenderer>().sortingOrder += ADD_DEPTH;

            shotMitanex.transform.Find("SuperBird").GetComponent<MeshRenderer>().sortingOrder += ADD_DEPTH;

            shotMitanex.transform.Find("CCanvas").GetComponent<Canvas>().sortingOrder += ADD_DEPTH;

            // Lifts the seven bubbles in rows 8 to 10 that the first shot is meant for, so they
            // show above the rest.
            board[8, 8].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[10, 8].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[7, 9].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[9, 9].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[11, 9].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[8, 10].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[10, 10].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;

            SpriteRenderer shotBubble = boardController.GetShotBubble().GetComponent<SpriteRenderer>();
            shotBubble.sortingOrder += ADD_DEPTH;

            GameObject newFinger = Instantiate(_fingerPrefab, transform);
            // The finger sits on cell (0, 4); a tap near it fires a shot at that cell's screen
            // position.
            newFinger.transform.position = board[0, 4].position;
            ParticleSystemRenderer[] particleSystemRenderers = newFinger.GetComponentsInChildren<ParticleSystemRenderer>();
            for (int i = 0; i < particleSystemRenderers.Length; ++i)
            {
                particleSystemRenderers[i].sortingOrder += ADD_DEPTH + 1;
            }
            _fingers.Add(newFinger);

            playManager.GetInputController().AddTouchListener(null, null, TouchEnd);
            // The counter moves to 2, so the next tap on the finger runs the phase 2 branch.
            ++_tutorialPhase;
        }
        else if(_tutorialPhase == 2)
        {
            // 1단계 끝
            if (finger == null)
            {
                return;
            }

            // The shot goes to the finger's position converted to screen space, not to where the
            // user tapped.
            playManager.GetShotProcess().Shot(Camera.main.WorldToScreenPoint(finger.transform.position));

            DestroyAllFinger();
            _blackout.SetActive(false);
            _textBalloon.SetActive(false);
            ++_tutorialPhase;

            playManager.GetInputController().RemoveTouchListener(null, null, TouchEnd);
        }
        else if(_tutorialPhase == 3)
        {
            // The shot bubble is lifted as soon as this phase runs; the rest of the step waits
            // half a second.
            SpriteRenderer shotBubble = boardController.GetShotBubble().GetComponent<SpriteRenderer>();
            shotBubble.sortingOrder += ADD_DEPTH;

            // NextPhase raises the counter to 4 before this delayed call runs, so the finger it
            // creates is handled by the phase 4 branch.
            LeanTween.delayedCall(0.5f, () =>
            {
                _blackout.SetActive(true);
                _textBalloon.SetActive(true);
                // The balloon moves to the other side, at x of -50, for the second message.
                _textBalloon.GetComponent<RectTransform>().localPosition = new Vector3(-50, 170, 0);
                SystemData.Get.SetLanguageByKey(_textBalloon.GetComponentInChildren<Text>(), "Tuto_Play02_2");

                // The same seven bubbles as in phase 1 are lifted by ADD_DEPTH again.
                board[8, 8].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
                board[10, 8].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
                board[7, 9].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
                board[9, 9].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
                board[11, 9].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
                board[8, 10].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
                board[10, 10].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;

                GameObject newFinger = Instantiate(_fingerPrefab, transform);
                // The second finger sits on cell (18, 4).
                newFinger.transform.position = board[18, 4].position;
                ParticleSystemRenderer[] particleSystemRenderers = newFinger.GetComponentsInChildren<ParticleSystemRenderer>();
                for (int i = 0; i < particleSystemRenderers.Length; ++i)
                {
                    particleSystemRenderers[i].sortingOrder += ADD_DEPTH + 1;
                }
                _fingers.Add(newFinger);

                playManager.GetInputController().AddTouchListener(null, null, TouchEnd);
                return;
            });
        }
        else if(_tutorialPhase == 4)
        {
            // As in phase 2, a tap that misses the finger does nothing.
            if (finger == null)
            {
                return;
            }

            // Fires at the second finger's cell, then clears the markers and moves the counter to
            // 5.
            playManager.GetShotProcess().Shot(Camera.main.WorldToScreenPoint(finger.transform.position));

            DestroyAllFinger();
            _blackout.SetActive(false);
            _textBalloon.SetActive(false);
            ++_tutorialPhase;

            playManager.GetInputController().RemoveTouchListener(null, null, TouchEnd);
        }
        else if(_tutorialPhase == 5)
        {
            _blackout.SetActive(true);
            _textBalloon.SetActive(true);
            // The final message is centred and widened to 650.
            _textBalloon.GetComponent<RectTransform>().localPosition = Vector3.zero;
            SystemData.Get.SetLanguageByKey(_textBalloon.GetComponentInChildren<Text>(), "Tuto_Play02_3");
            Vector2 balloonSize = _textBalloon.GetComponentInChildren<Image>().GetComponent<RectTransform>().sizeDelta;
            balloonSize.x = 650;
            _textBalloon.GetComponentInChildren<Image>().GetComponent<RectTransform>().sizeDelta = balloonSize;

            // The shooter parts lifted in phase 1 are lowered again here.
            shotMitanex.GetComponent<MeshRenderer>().sortingOrder -= ADD_DEPTH;

            shotMitanex.transform.Find("SuperBird").GetComponent<MeshRenderer>().sortingOrder -= ADD_DEPTH;

            shotMitanex.transform.Find("CCanvas").GetComponent<Canvas>().sortingOrder -= ADD_DEPTH;

            // Any tap counts for the next step: phase 6 does not check the finger.
            playManager.GetInputController().AddTouchListener(null, null, TouchEnd);
        }
        else if(_tutorialPhase == 6)
        {
            // Ends the guided part with the counter at 7, then removes the listener and enables
            // play.
            _blackout.SetActive(false);
            _textBalloon.SetActive(false);
            ++_tutorialPhase;

            playManager.GetInputController().RemoveTouchListener(null, null, TouchEnd);
            playManager.SetIsPlayable(true);
            MobileInsight.SendTutorialEvent("2", true);
        }
    }

    /// <summary>
    /// Closes the Tuto_Mission01 panel, then runs Stage2 at phase 1, which the counter holds after
    /// NextPhase, to start the first guided shot.
    /// </summary>
    private void CloseStage2()
    {
        _descriptionUI.SetActive(false);
        // Does not increment the counter itself; the phase 1 branch does it.
        Stage2();
        
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);

        // The back button is handed from this close action to the pause view.
        BackButtonManager.GetSharedInstance().RemoveEvent(CloseStage2);
        BackButtonManager.GetSharedInstance().AddEvent(PlayManager.GetSharedInstance().GetUIController().PauseView);

        if (UserData.Get.IsUsedBomb())
        {
            PlayManager.GetSharedInstance().GetBoardController().ToggleBomb(BUBBLE_TYPE.SKILL_BOMB, false);
        }
    }

    /// <summary>
    /// Steps: phase 0 lifts two bubbles and shows one finger. A tap on it at phase 1 fires a shot.
    /// NextPhase runs phase 2, which shows six fingers, and a tap at phase 3 fires again. NextPhase
    /// runs phase 4, which shows a message, and any tap at phase 5 hides it and opens the
    /// Tuto_Game01 panel at phase 6. CloseStage1 then moves the counter to 7.
    /// </summary>
    private void Stage1(GameObject finger = null)
    {
        ShotMitanex shotMitanex = ShotMitanex.GetSharedInstance();
        PlayManager playManager = PlayManager.GetSharedInstance();
        BoardController boardController = playManager.GetBoardController();
        BoardUnit[,] board = boardController.GetBoardArray();

        // The phase 0 branch does not change the counter, so the later check for phases 1 and 3 in
        // the same call does not match; NextPhase then moves it to 1.
        if(_tutorialPhase == 0)
        {
            _blackout.SetActive(true);
            _textBalloon.SetActive(true);
            SystemData.Get.SetLanguageByKey(_textBalloon.GetComponentInChildren<Text>(), "Tuto_Play01_1");

            shotMitanex.GetComponent<MeshRenderer>().sortingOrder += ADD_DEPTH;

            shotMitanex.transform.Find("SuperBird").GetComponent<MeshRenderer>().sortingOrder += ADD_DEPTH;

            shotMitanex.transform.Find("CCanvas").GetComponent<Canvas>().sortingOrder += ADD_DEPTH;

            // The two bubbles beside the finger's cell (8, 2) are lifted.
            board[7, 3].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[9, 3].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;

            SpriteRenderer shotBubble = boardController.GetShotBubble().GetComponent<SpriteRenderer>();
            shotBubble.sortingOrder += ADD_DEPTH;

            GameObject newFinger = Instantiate(_fingerPrefab, transform);
            // The finger sits on cell (8, 2).
            newFinger.transform.position = board[8, 2].position;
            ParticleSystemRenderer[] particleSystemRenderers = newFinger.GetComponentsInChildren<ParticleSystemRenderer>();
            for (int i = 0; i < particleSystemRenderers.Length; ++i)
            {
                particleSystemRenderers[i].sortingOrder += ADD_DEPTH + 1;
            }

            _fingers.Add(newFinger);

            playManager.GetInputController().AddTouchListener(null, null, TouchEnd);
        }

        // Phases 1 and 3 share this step: the first finger from phase 0 or any of the six from
        // phase 2 fires a shot, and the counter moves on to 2 or to 4.
        if(_tutorialPhase == 1 || _tutorialPhase == 3)
        {
            // 1, 3단계 핑거 클릭 성공
            if (finger == null)
            {
                // A tap that misses every finger gives null and leaves the phase and listener
                // unchanged.
                return;
            }

            // The shot targets the chosen finger's position in screen space.
            playManager.GetShotProcess().Shot(Camera.main.WorldToScreenPoint(finger.transform.position));
            
            DestroyAllFinger();
            _blackout.SetActive(false);
            _textBalloon.SetActive(false);

            ++_tutorialPhase;

            playManager.GetInputController().RemoveTouchListener(null, null, TouchEnd);
        }
        else if(_tutorialPhase == 2)
        {
            // Run by NextPhase at phase 2; NextPhase then moves the counter to 3 so the next
            // finger tap goes through the shared step above.
            _blackout.SetActive(true);
            _textBalloon.SetActive(true);
            SystemData.Get.SetLanguageByKey(_textBalloon.GetComponentInChildren<Text>(), "Tuto_Play01_2");

            // 2단계로 가기 위해서 화살에 버블 장전된 상태에서 블락스 실행
            board[3, 3].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            // Lifts 18 bubbles across rows 3 to 5, with columns stepping by two in each row.
            board[5, 3].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[7, 3].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[9, 3].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[11, 3].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[13, 3].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[15, 3].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;

            board[4, 4].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[6, 4].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[8, 4].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[10, 4].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[12, 4].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[14, 4].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;

            board[5, 5].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[7, 5].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[9, 5].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[11, 5].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;
            board[13, 5].bubble.GetComponent<SpriteRenderer>().sortingOrder += ADD_DEPTH;

            // The six target cells lie in row 2, columns 4 to 14 in steps of two; any one of them
            // can be tapped.
            Point[] targetPoints = new Point[6] { new Point(4, 2), new Point(6, 2), new Point(8, 2),
                                                new Point(10, 2), new Point(12, 2), new Point(14, 2)  };

            // The count of 6 must match the length of targetPoints.
            for (int i = 0; i < 6; ++i)
            {
                GameObject newFinger = Instantiate(_fingerPrefab, transform);
                newFinger.transform.position = board[targetPoints[i].x, targetPoints[i].y].position;
                ParticleSystemRenderer[] particleSystemRenderers = newFinger.GetComponentsInChildren<ParticleSystemRenderer>();
                for (int j = 0; j < particleSystemRenderers.Length; ++j)
                {
                    particleSystemRenderers[j].sortingOrder += ADD_DEPTH + 1;
                }
                _fingers.Add(newFinger);
            }

            SpriteRenderer shotBubble = boardController.GetShotBubble().GetComponent<SpriteRenderer>();
            shotBubble.sortingOrder += ADD_DEPTH;

            // The shot bubble is lifted after the fingers are placed.
            playManager.GetInputController().AddTouchListener(null, null, TouchEnd);
        }
        else if(_tutorialPhase == 4)
        {
            // 블락스 실행
            _blackout.SetActive(true);
            _textBalloon.SetActive(true);
            // Run by NextPhase at phase 4, which then moves the counter to 5.
            SystemData.Get.SetLanguageByKey(_textBalloon.GetComponentInChildren<Text>(), "Tuto_Play01_3");

            // The shooter parts stay lifted from phase 0 until this point.
            shotMitanex.GetComponent<MeshRenderer>().sortingOrder -= ADD_DEPTH;

            shotMitanex.transform.Find("SuperBird").GetComponent<MeshRenderer>().sortingOrder -= ADD_DEPTH;

            shotMitanex.transform.Find("CCanvas").GetComponent<Canvas>().sortingOrder -= ADD_DEPTH;

            // Any tap now reaches phase 5, finger or not. Phase 5 removes this listener again.
            playManager.GetInputController().AddTouchListener(null, null, TouchEnd);
        }
        else if(_tutorialPhase == 5)
        {
            // Reached from a tap at phase 5, with or without a finger.
            _blackout.SetActive(false);
            _textBalloon.SetActive(false);

            // Taps while the panel is open must not run phase 6 again.
            playManager.GetInputController().RemoveTouchListener(null, null, TouchEnd);

            ++_tutorialPhase;
            // Runs phase 6 at once in the same tap, opening the panel.
            Stage1();
        }
        else if (_tutorialPhase == 6)
        {
            // Opens the Tuto_Game01 panel; the counter stays at 6 until CloseStage1 moves it to 7.
            _descriptionUI.SetActive(true);
            _descriptionUI.transform.Find("Tuto_Game01").gameObject.SetActive(true);
            // The NEXT button and the back button both lead to CloseStage1.
            _descriptionUI.transform.Find("Button_NEXT").GetComponent<Button>().onClick.AddListener(CloseStage1);

            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Button_NEXT").GetComponentInChildren<Text>(), "Popup_Next");

            // back button
            BackButtonManager.GetSharedInstance().AddEvent(CloseStage1);

            // The title child here is named plain Text_Title, unlike the numbered title names in
            // the other panels.
            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Tuto_Game01/Set/Text_Title").GetComponent<Text>(), "Tuto_Title");
            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Tuto_Game01/Set/Text_01").GetComponent<Text>(), "Tuto_Game01_1");
            SystemData.Get.SetLanguageByKey(_descriptionUI.transform.Find("Tuto_Game01/Set/Text_02").GetComponent<Text>(), "Tuto_Game01");

        }
    }

    /// <summary>
    /// Ends stage 1: hides the panel, takes the counter from 6 to 7, enables play and sends the
    /// stage 1 event.
    /// </summary>
    private void CloseStage1()
    {
        _descriptionUI.SetActive(false);
        // Taking the counter to 7 makes IsTutorialProgressing(1) return false.
        ++_tutorialPhase;

        // Removes the listener added in phase 4, if phase 5 has not already removed it.
        PlayManager.GetSharedInstance().GetInputController().RemoveTouchListener(null, null, TouchEnd);
        PlayManager.GetSharedInstance().SetIsPlayable(true);
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUTTON);
        // Stage 1's analytics event is sent only here, when its panel closes.
        MobileInsight.SendTutorialEvent("1", true);


        BackButtonManager.GetSharedInstance().RemoveEvent(CloseStage1);
        // The back button is handed from this close action to the pause view.
        BackButtonManager.GetSharedInstance().AddEvent(PlayManager.GetSharedInstance().GetUIController().PauseView);

        // As in the other close handlers, the skill bomb is toggled off when the user data reports
        // it as used.
        if (UserData.Get.IsUsedBomb())
        {
            PlayManager.GetSharedInstance().GetBoardController().ToggleBomb(BUBBLE_TYPE.SKILL_BOMB, false);
        }
    }
}
