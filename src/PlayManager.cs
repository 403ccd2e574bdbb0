/*
 * Runs one stage of the bubble game. Awake registers the shared instance and fits the camera, and
 * Start calls Init. Init loads the stage map asynchronously and then wires two sets of callbacks:
 * MissionScoreProcess reports remaining shots, score, mission state and skill gauge into private
 * fields and the UI, and the board's turn-end listener reacts to those fields. When shots reach
 * zero or the mission is cleared, ProcessResult runs once and branches to ProcessClear, which
 * waits for three parallel steps, or to ProcessFail, which offers a retry. Input is gated through
 * SetIsPlayable, whose refusals depend on the same shared flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;

public class PlayManager : MonoBehaviour {
	#region params
	public enum PLAY_STATE {
		PLAYALBE,
		DIRECTION
	};

	public IngameUIController _uiController;
	public InputController _inputController;
	public BoardController _boardController;
	public AimController _aimController;
	public TutorialController _tutorialController;
	public FallingNeko _fallingNeko;

	public ShotProcess _shotProcess;
	public MoveCollisionProcess _moveCollisionProcess;
	public MissionScoreProcess _missionScoreProcess;
	public Transform _resultNekoParent;
	ResultNeko _resultNeko;

	// Stage Info
	private const float WALL_LEFT		= -3.75f;
	/// <summary>
	/// The walls are symmetric about x = 0, so the playfield is 7.5 units wide; InitApplication
	/// sizes narrow screens so that exactly this half-width of 3.75 is visible.
	/// </summary>
	private const float WALL_RIGHT		= 3.75f;
	private const float WALL_TOP		= 7.5f;
	private const float BUBBLE_RADIUS	= 0.3f;
	/// <summary>
	/// A moving bubble is given a radius 0.03 smaller than a resting one.
	/// </summary>
	private const float BUBBLE_MOVING_RADIUS	= 0.27f;

	/// <summary>
	/// Written only through SetIsPlayable, which may ignore the request.
	/// </summary>
	private bool _isPlayable;
	/// <summary>
	/// Mirrors the allClear flag from the mission callback. It blocks SetIsPlayable(true) and
	/// decides between clear and fail in ProcessResult.
	/// </summary>
	private bool _isClearMission;
	// Score
	private int _score;
	// Skill
	private int _skillGauge;
	/// <summary>
	/// Set when the gauge crosses 100 upward. The next turn end calls the bird and clears it, and
	/// while it is set SetIsPlayable(true) is refused.
	/// </summary>
	private bool _isChangeSkillGauge;
	
	/// <summary>
	/// Null until this component's Awake runs.
	/// </summary>
	private static PlayManager _instance = null;

	/// <summary>
	/// Goes false when the reported shot count reaches 0. While false, SetIsPlayable ignores every
	/// call; a retry sets it true again.
	/// </summary>
	private bool _remainShotBubble = true;
	
	/// <summary>
	/// Re-entry guard for ProcessResult; cleared again only when the player chooses retry.
	/// </summary>
	private bool _isBeginResultProcess;
	// MapData
	private Map _mapData;
	/// <summary>
	/// The initial 100 is nonzero, so the turn-end check cannot see zero before MissionScoreProcess
	/// reports a real count.
	/// </summary>
	private int _remainShotCount = 100;

	/// <summary>
	/// Counts finished clear steps; ProcessClearView starts when it reaches 3.
	/// </summary>
	private int _processClearCount;

	private bool _isSwapAble = true;
	#endregion

	#region Getter & Setter
	public static PlayManager GetSharedInstance() {
		return _instance;
	}

	private static void SetInstance( PlayManager instance ) {
		_instance = instance;
	}
	#endregion

	#region Unity
	private void Awake() {
		SetInstance( this );

		InitApplication();

		// In-app purchases are initialised here only when running in the macOS editor.
		if( Application.platform == RuntimePlatform.OSXEditor ) {
			UnityInAppPurchaseManager.GetSharedInstance().InitInAppPurchase();
		}
	}

	private void Start() {
		AudioPlayManager.GetSharedInstance().PlayBGM( BGMType.GAME, true );
		Init();
		AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.READY_GO );
	}

	private void Update() {
	}
	#endregion

	#region processs & implement
	private void InitApplication() {
		// Scales the screen width to a 1334-pixel height. For 1080x1920, ratio = 750.375, which is
		// at most 751, so the size becomes about 6.663. The visible half-width is then size ×
		// width/height = 5000/1334 ≈ 3.75, matching the walls. A 1536x2048 screen gives 1000.5 and
		// keeps the camera's existing size.
		float ratio = (Screen.width * 1334f) / Screen.height;
		if( ratio <= 751f ) {
			Camera.main.orthographicSize = 5000.0f / ratio;
		}

		Application.targetFrameRate = 60;
	}

	void Init() {
		// Read once and captured by every closure below, including the turn-end listener.
		int stageIndex = UserData.Get.GetCurrentStageIndex();

		GetBoardController().Init();

		NLOG.Nlog("PlayManager", "Init", "stage index : " + stageIndex);

		// Everything in this callback runs only after the map has loaded. The item buttons at the
		// end of Init are wired immediately, before that happens.
		MapIOManager.GetSharedInstance().Load( stageIndex, ( Map map ) => {
			if( UserData.Get.IsUsedPlusBall() ) {
				// The three bonus shots are added before the map is stored and passed to the UI,
				// the mission process and the board.
				map.shotCount += 3;
			}

			SetMapData( map );

			UserData.Get.UseStartItem();

			GetUIController().InitUIWithMap( map );
			GetUIController().UpdateBackgroundTexture( stageIndex );

			// Children named "0" to "3" cycle by stage. Stage 1 picks "0", stage 4 picks "3", and
			// stage 6 picks "1".
			_resultNeko = _resultNekoParent.Find(( ( stageIndex - 1 ) % 4 ).ToString() ).GetComponent<ResultNeko>();
			_resultNeko.gameObject.SetActive( true );

			// Play is enabled only after the mission preview finishes and no tutorial is running
			// for this stage.
			GetUIController().MissionPreview( map.mission, () => {
				if( !GetTutorialController().IsTutorialProgressing( stageIndex ) ) {
					SetIsPlayable( true );
					// With the start bomb, input is blocked again at once while the bird plays.
					if( UserData.Get.IsUsedBomb() ) {
						SetIsPlayable( false );
						GetMissionScoreProcess().BeginSkillBomb();

						ShotMitanex.GetSharedInstance().CallBird( () => {
							// The change flag must be cleared before SetIsPlayable(true), because
							// SetIsPlayable refuses true while the flag is set.
							SetIsChangeSkillGauge( false );
							SetIsPlayable( true );

							GetBoardController().ToggleBomb( BUBBLE_TYPE.SKILL_BOMB, false );

							// On Android with a signed-in user, the achievement is reported once.
							// The PlayerPrefs key is written regardless of the report's result, so
							// later bomb starts skip it.
							if( Application.platform == RuntimePlatform.Android ) {
								if( Social.localUser.authenticated ) {
									if( !PlayerPrefs.HasKey( Constants.ACHIEVEMENTS_1 ) ) {
										Social.ReportProgress( Constants.ACHIEVEMENTS_1, 100, ( bool success ) => {} );
										PlayerPrefs.SetInt( Constants.ACHIEVEMENTS_1, 1 );
									}
								}
							}
						});
					}

					// The pause view can be reached only from this point; ProcessResult removes it
					// again, and a retry after a failure adds it back.
					BackButtonManager.GetSharedInstance().AddEvent( GetUIController().PauseView );
				} else {
					// During a tutorial, control goes to the tutorial phase and play is not
					// enabled here.
					GetTutorialController().NextPhase( stageIndex );
				}
			});

			// The four callbacks report, in order, remaining shots, score, mission state with its
			// all-clear flag, and skill gauge.
			GetMissionScoreProcess().Init( map,
				( int remainShotCount ) => {
					NLOG.Nlog( "PlayManager", "Init", "remain shot " + remainShotCount );

					SetRemainShotCount( remainShotCount );
					// Once shots reach 0, SetIsRemainShotBubble(false) makes SetIsPlayable ignore
					// all further calls until a retry.
					if( remainShotCount <= 0 ) {
						SetIsRemainShotBubble( false );
					}
					
					GetUIController().SetPlayCountText( remainShotCount );
				},
				( int score ) => {
					GetUIController().UpdateScore( score );
					SetScore( score );
				},
				( Mission mission, bool allClear ) => {
					GetUIController().UpdateMission( mission );
					SetIsClearMission( allClear );
				},
				( int gauge ) => {
					NLOG.Nlog( "PlayManager", "Init", "[Skill gauge] " + gauge );

					GetUIController().UpdateSkillGauge( gauge );
					// The check compares with the stored value before SetSkillGauge replaces it,
					// so only an upward crossing counts. Going from 90 to 105 sets the flag; going
					// from 100 to 110 does not.
					if( GetSkillGauge() < 100 && gauge >= 100 ) {
						// Change
						SetIsChangeSkillGauge( true );
					}

					SetSkillGauge( gauge );
				}
			);

			GetBoardController().InitMap( map );
			GetBoardController().SetTurnEndListener( () => {
				// A gauge that filled during this turn blocks input, then calls the bird, which
				// re-arms the skill bomb when it finishes.
				if( IsChangeSkillGauge() ) {
					SetIsPlayable( false );
					ShotMitanex.GetSharedInstance().CallBird( () => {
						SetIsChangeSkillGauge( false );
						SetIsPlayable( true );

						GetBoardController().ToggleBomb( BUBBLE_TYPE.SKILL_BOMB, false );
					});
				}

				// Requires exactly 0 shots or a cleared mission. ProcessResult ignores repeated
				// calls through its guard.
				if( GetRemainShotCount() == 0 || IsClearMission() ) {
					ProcessResult();
				}

				if( GetTutorialController().IsTutorialProgressing( stageIndex ) ) {
					GetTutorialController().NextPhase( stageIndex );
				}
			});
		});

		// The three buttons cover rainbow, water and samesame. Each one toggles its bomb when the
		// player holds stock and otherwise opens the shop for that item.
		GetUIController().AddItemButtonListener(
			() => {
				if( UserData.Get.GetRainbowBomb() > 0 ) {
					GetBoardController().ToggleBomb( BUBBLE_TYPE.INGAME_ITEM_RAINBOW, false );
				} else {
					GetUIController().IngameItemShop( BUBBLE_TYPE.INGAME_ITEM_RAINBOW );
				}
			},
			() => {
				if( UserData.Get.GetWaterCannon() > 0 ) {
					GetBoardController().ToggleBomb( BUBBLE_TYPE.INGAME_ITEM_WARTER, false );
				} else {
					GetUIController().IngameItemShop( BUBBLE_TYPE.INGAME_ITEM_WARTER );
				}
			},
			() => {
				if( UserData.Get.GetColorBomb() > 0 ) {
					GetBoardController().ToggleBomb( BUBBLE_TYPE.INGAME_ITEM_SAMESAME, false );
				} else {
					GetUIController().IngameItemShop( BUBBLE_TYPE.INGAME_ITEM_SAMESAME );
				}
			}
		);
	}

	/// <summary>
	/// Clears leftover bubbles in bands and calls endListener once the board is empty. The first
	/// pass takes rows up to 9. Later passes take rows up to min + 2, where min is the row of the
	/// first bubble in the board's list at that call. After each pass the board moves and, 0.3 s
	/// later, the method calls itself with isFirst false.
	/// </summary>
	void ProcessClearRemainMapBubble( Action endListener, bool isFirst = true ) {
		List<Bubble> totalList = GetBoardController().GetBubbleList();
		int min = totalList[ 0 ].GetPositionIndex().y;
		int standard = 9;

		List<Bubble> targets = null;
		if( isFirst )
			targets = GetBoardController().GetBubbleList().FindAll( ( Bubble bb ) => { return ( bb.GetPositionIndex().y <= standard ); } );
		else
			targets = GetBoardController().GetBubbleList().FindAll( ( Bubble bb ) => { return ( bb.GetPositionIndex().y <= ( min + 2 ) ); } );

		Debug.Log( isFirst + " " + targets.Count + " " + GetBoardController().GetBubbleList().Count );

		List<Bubble> bundleList = targets.FindAll( ( Bubble bb ) => {
			return bb.GetBubbleType() == BUBBLE_TYPE.BUNDLE;
		});
		// Bundles are destroyed in their own step first. The targets are then queried again
		// because the board list has changed.
		if( bundleList.Count > 0 ) {
			GetBoardController().DestroyBubbles( null, bundleList.ToArray(), () => {
				if( isFirst )
					targets = GetBoardController().GetBubbleList().FindAll( ( Bubble bb ) => { return ( bb.GetPositionIndex().y <= standard ); } );
				else
					targets = GetBoardController().GetBubbleList().FindAll( ( Bubble bb ) => { return ( bb.GetPositionIndex().y <= ( min + 2 ) ); } );

				Debug.Log( "2nd " + isFirst + " " + targets.Count + " " + GetBoardController().GetBubbleList().Count );

				GetBoardController().DestroyBubbles( null, targets.ToArray(), () => {
					if( GetBoardController().GetBubbleList().Count == 0 ) {
						endListener();
						return;
					} else {
						int moveIndex = 0;
						// First pass: with min = 3, moveIndex = 3 - 9 + 1 = -5; with min = 12 it
						// would be 4 and is clamped to 0. Later passes always use -3.
						if( isFirst )
							moveIndex = min - standard + 1;
						else
							moveIndex = -3;
					
						if( moveIndex >= 0 ) {
							moveIndex = 0;
						}
						GetBoardController().MoveBoard( moveIndex, false );

						LeanTween.delayedCall( 0.3f, () => {
							ProcessClearRemainMapBubble( endListener, false );
						});
					}
				});
			});
		} else {
			// Same flow as above without the bundle step.
			GetBoardController().DestroyBubbles( null, targets.ToArray(), () => {
				if( GetBoardController().GetBubbleList().Count == 0 ) {
					endListener();
					return;
				} else {
					int moveIndex = 0;
					if( isFirst )
						moveIndex = min - standard + 1;
					else
						moveIndex = -3;
					
					if( moveIndex >= 0 ) {
						moveIndex = 0;
					}
					GetBoardController().MoveBoard( moveIndex, false );

					LeanTween.delayedCall( 0.3f, () => {
						ProcessClearRemainMapBubble( endListener, false );
					});
				}
			});
		}
	}

	/// <summary>
	/// After 0.5 s it hides the shot and sub bubbles; the UI coroutine then plays the count effect
	/// and calls endListener.
	/// </summary>
	void ProcessClearRemainShotBubble( Action endListener ) {
		NLOG.Nlog( "PlayManager", "ProcessClearRemainShotBubble", "[Clear] remain shot bubble" );

		LeanTween.delayedCall( 0.5f, () => {
			GetBoardController().HideShotAndSubBubble( true );
			StartCoroutine( GetUIController().EffectPlayCountText( endListener ) );
		});
	}

	void ProcessClearView() {
		Map mapData = GetMapData();

		ResultNeko.ANIMATION_STATE aniState = ResultNeko.ANIMATION_STATE.CLEAR_1;
		int rate = 1;
		// Star thresholds are strict. With starScore {1000, 2000}, a score of 2000 earns 2 stars
		// and 2001 earns 3.
		if( GetScore() > mapData.starScore[ 1 ] ) {
			rate = 3;
			aniState = ResultNeko.ANIMATION_STATE.CLEAR_3;
		} else if( GetScore() > mapData.starScore[ 0 ] ) {
			rate = 2;
			aniState = ResultNeko.ANIMATION_STATE.CLEAR_2;
		}

		GetUIController().HideMidLowUI( true );

		// The door sound waits 2.2 s for question-box missions and 0.2 s otherwise.
		if( GetMapData().mission.missionType == MISSION_TYPE.QUESTION_BOX ) {
			LeanTween.delayedCall( 2.2f, () => {
				AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.CLEAR_DOOR_OPEN );
			});
		} else {
			LeanTween.delayedCall( 0.2f, () => {
				AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.CLEAR_DOOR_OPEN );
			});
		}

		// The result is saved before any animation, so it is stored even if the player leaves
		// during the sequence.
		UserData.Get.ClearStageInfo( UserData.Get.GetCurrentStageIndex(), rate, GetScore() );

		// The camera drops to y = -12 over 0.75 s. Question-box missions then wait 2 s while the
		// box neko pops, before the result neko plays and the clear view opens.
		LeanTween.moveY( Camera.main.gameObject, -12f, 0.75f ).setOnComplete( () => {
			float delay = 0;
			if( GetMapData().mission.missionType == MISSION_TYPE.QUESTION_BOX ) {
				delay = 2f;
				GetBoardController().GetQuestionBoxNeko().Play( QuestionBoxNeko.ANIMATION_STATE.POP );
			}

			LeanTween.delayedCall( delay, () => {
				_resultNeko.Play( aniState, () => {
					GetUIController().ClearView( rate, GetScore(), new Action(ClearAndExit) );
					BackButtonManager.GetSharedInstance().AddEvent( ClearAndExit );
				});
			});
		});
	}

	/// <summary>
	/// Unmutes the music that ProcessClear muted.
	/// </summary>
	void ClearAndExit() {
		SceneManager.Get.LoadScene( SceneType.SCENE_MENU );
		AudioPlayManager.GetSharedInstance().BGMMute( false );
	}

	void ProcessResult() {
		if( IsBeginResultProcess() ) {
			return;
		}

		SetIsBeginResultProcess( true );

		float delay = 0;
		// Korocke missions wait 0.5 s. Clear or fail is decided after the wait, from the flag at
		// that moment.
		if( GetMapData().mission.missionType == MISSION_TYPE.KOROCKE ) {
			delay = 500 / 1000f;
		}
		BackButtonManager.GetSharedInstance().RemoveEvent( GetUIController().PauseView );
		LeanTween.delayedCall( delay, () => {
			if( IsClearMission() ) {
				ProcessClear();
			} else {
				ProcessFail();
			}
		});
	}

	/// <summary>
	/// Mutes the music and hides the UI. After 0.5 s the fail sound plays, and the stage-failed
	/// sound follows 4 s later. Meanwhile the camera drops, the fail animation plays and the failed
	/// view opens. Its first two callbacks run the same retry sequence; the third loads the menu.
	/// </summary>
	void ProcessFail() {
		GetUIController().HideMidLowUI( true );
		AudioPlayManager.GetSharedInstance().BGMMute( true );
		LeanTween.delayedCall( 0.5f, () => {
			AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.FAIL );
			LeanTween.delayedCall( 4.0f, () => {
				AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.STAGE_FAILED );
			} );
			LeanTween.moveY( Camera.main.gameObject, -12f, 0.75f ).setOnComplete( () => {
				_resultNeko.Play( ResultNeko.ANIMATION_STATE.FAIL, () => {
					GetUIController().FailedView( () => {
						// Clearing the guard lets ProcessResult run again after the retry.
						SetIsBeginResultProcess( false );
						AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.RETRY );

						// The retry resets the local count to 5 and re-enables SetIsPlayable
						// through the remain flag.
						SetRemainShotCount( 5 );
						SetIsRemainShotBubble( true );
						_resultNeko.Play( ResultNeko.ANIMATION_STATE.RETRY, () => {
							AudioPlayManager.GetSharedInstance().BGMMute( false );

							// The skill bomb is re-armed only when the gauge is exactly 100.
							if( GetSkillGauge() == 100 ) {
								GetBoardController().ToggleBomb( BUBBLE_TYPE.SKILL_BOMB, false );
							}

							LeanTween.moveY( Camera.main.gameObject, 0, 0.75f ).setOnComplete( () => {
								GetUIController().HideMidLowUI( false );
							});

							SetIsSwapAble( true );
							BackButtonManager.GetSharedInstance().AddEvent( GetUIController().PauseView );
						} );
					}, () => {
						SetIsBeginResultProcess( false );
						AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.RETRY );
						
						SetRemainShotCount( 5 );
						SetIsRemainShotBubble( true );
						_resultNeko.Play( ResultNeko.ANIMATION_STATE.RETRY, () => {
							AudioPlayManager.GetSharedInstance().BGMMute( false );

							if( GetSkillGauge() == 100 ) {
								GetBoardController().ToggleBomb( BUBBLE_TYPE.SKILL_BOMB, false );
							}

							LeanTween.moveY( Camera.main.gameObject, 0, 0.75f ).setOnComplete( () => {
								GetUIController().HideMidLowUI( false );
							});

							SetIsSwapAble( true );
							BackButtonManager.GetSharedInstance().AddEvent( GetUIController().PauseView );
						} );
					}, () => {
						SceneManager.Get.LoadScene( SceneType.SCENE_MENU );
					});
				});
			});
		});
	}

	/// <summary>
	/// Whichever of the three steps finishes third opens the clear view: the UI effect, clearing
	/// the map bubbles, and clearing the remaining shots. Steps with nothing to do count
	/// immediately. With an empty board and no shots left, the count is 2 when this method returns,
	/// and the EffectClear callback makes it 3.
	/// </summary>
	void ProcessClear() {
		SetIsPlayable( false );

		AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.STAGE_CLEAR );
		AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.INGAME_CLEAR );
		AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.CLEAR_BUBBLE_EFFECT );
		AudioPlayManager.GetSharedInstance().BGMMute( true );
		
		GetUIController().EffectClear( () => {
			_processClearCount++;
			if( _processClearCount == 3 ) {
				ProcessClearView();
			}
		});

		if( GetBoardController().GetBubbleList().Count > 0 ) {
			ProcessClearRemainMapBubble( () => {
				_processClearCount++;
				if( _processClearCount == 3 ) {
					ProcessClearView();
				}
			});
		} else {
			_processClearCount++;
		}
		if( GetMissionScoreProcess().GetPlayCount() > 0 ) {
			ProcessClearRemainShotBubble( () => {
				_processClearCount++;
				if( _processClearCount == 3 ) {
					ProcessClearView();
				}
			});
		} else {
			_processClearCount++;
		}
	}

	/// <summary>
	/// Rules: every call is ignored when no shots remain or a tutorial is running for the current
	/// stage. True is also ignored while the mission is cleared or a gauge change is pending.
	/// Otherwise the value is stored.
	/// </summary>
	public void SetIsPlayable( bool playable = true ) {
		if( !IsRemainShotBubble() || GetTutorialController().IsTutorialProgressing( UserData.Get.GetCurrentStageIndex() ) ) {
			return;
		}

		if( playable && ( IsClearMission() || IsChangeSkillGauge() ) ) {
			return;
		}

		_isPlayable = playable;
	}

	public bool IsPlayable() {
		return _isPlayable;
	}
	#endregion
	
	#region Getter & Setter
	public float GetWallLeft() {
		return WALL_LEFT;
	}

	public float GetWallRight() {
		return WALL_RIGHT;
	}

	public float GetWallTop() {
		return WALL_TOP;
	}

	public float GetBubbleRadius() {
		return BUBBLE_RADIUS;
	}

	public float GetBubbleMovingRadius() {
		return BUBBLE_MOVING_RADIUS;
	}

	public InputController GetInputController() {
		return _inputController;
	}

	public BoardController GetBoardController() {
		return _boardController;
	}

	public AimController GetAimController() {
		return _aimController;
	}

	public TutorialController GetTutorialController() {
		return _tutorialController;
	}

	public ShotProcess GetShotProcess() {
		return _shotProcess;
	}

	public MoveCollisionProcess GetMoveCollisionProcess() {
		return _moveCollisionProcess;
	}

	public IngameUIController GetUIController() {
		return _uiController;
	}
	
	public MissionScoreProcess GetMissionScoreProcess() {
		return _missionScoreProcess;
	}

	public FallingNeko GetFallingNeko() {
		return _fallingNeko;
	}

	public void SetIsRemainShotBubble( bool remain ) {
		_remainShotBubble = remain;
	}

	public bool IsRemainShotBubble() {
		return _remainShotBubble;
	}

	private void SetScore( int score ) {
		_score = score;
	}

	private int GetScore() {
		return _score;
	}
	
	private void SetMapData( Map map ) {
		_mapData = map;
	}

	public Map GetMapData() {
		return _mapData;
	}

	private void SetIsClearMission( bool clear ) {
		_isClearMission = clear;
	}

	private bool IsClearMission() {
		return _isClearMission;
	}

	private void SetSkillGauge( int gauge ) {
		_skillGauge = gauge;
	}

	public int GetSkillGauge() {
		return _skillGauge;
	}

	private void SetIsChangeSkillGauge( bool change ) {
		_isChangeSkillGauge = change;
	}

	private bool IsChangeSkillGauge() {
		return _isChangeSkillGauge;
	}

	/// <summary>
	/// Public, so other components can reset the result guard.
	/// </summary>
	public void SetIsBeginResultProcess( bool begin = true ) {
		_isBeginResultProcess = begin;
	}

	private bool IsBeginResultProcess() {
		return _isBeginResultProcess;
	}

	public void SetIsSwapAble( bool able = true ) {
		_isSwapAble = able;
	}

	public bool IsSwapAble() {
		return _isSwapAble;
	}

	private void SetRemainShotCount( int count ) {
		_remainShotCount = count;
	}

	private int GetRemainShotCount() {
		return _remainShotCount;
	}
	#endregion
}
