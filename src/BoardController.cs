/*
 * Runs the play board of a bubble-shooting stage: a 20 × 100 grid of BoardUnit cells in offset
 * rows, the bubbles in them, cloud and ice overlays on those bubbles, and the shot and next
 * ("sub") bubbles at the launcher. Init builds the cell grid, InitMap fills it from a Map or at
 * random and loads the launcher, and ModificationBoard and MoveBoard scroll rows so the lowest
 * bubble row sits near a fixed height. During a turn, outside code calls AttachBubbleAtFront,
 * DestroyBubbles, DropBubblesAtPoint and the Process* handlers for special bubbles. PushBubble
 * then runs the end-of-turn board actions, refills the launcher and fires the turn-end listener.
 * Most steps are timed with LeanTween or iTween callbacks and report back through System.Action
 * listeners, and all of them share the bubble list, the board array, the per-colour counts and the
 * floor and roof row indices, so a change to one usually needs a matching change to the others.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MinimalJson;

public class BoardController : MonoBehaviour {

	/// <summary>
	/// Template for every board bubble, korocke, launcher bubble and ghost cell; callers read its
	/// Bubble and SpriteRenderer components and often remove its CircleCollider2D after
	/// instantiating it.
	/// </summary>
	public GameObject _bubblePrefab;

	/// <summary>
	/// _backBoard holds the faint ghost cells from InitBoard and moves with the grid in MoveBoard
	/// and MoveBoardFromMaptool; _bubbleBorad is the parent for board bubbles, korocke and most
	/// effects.
	/// </summary>
	public Transform _backBoard;
	public Transform _bubbleBorad;
	public Transform _shotPoint;
	public Transform _subPoint;
	/// <summary>
	/// _shelf and _line are the two roof markers: GetRoofGameobject returns the shelf in korocke
	/// stages and the line otherwise.
	/// </summary>
	public GameObject _shelf;
	public GameObject _line;
	public GameObject _bubbleDestroyParticle;
	public GameObject _beeCatPrefab;
	public GameObject _ninjaBambooPrefab;
	public GameObject _ninjaBambooEffectPrefab;
	public GameObject _ninjaDaggerPrefab;
	public GameObject _shotSubBubbleBackground;
	public GameObject _subBubbleWrap;
	public GameObject _subBubbleExplosionWrap;
	public GameObject _itemChainExplosionlEffect;
	public GameObject _rainbowItemIdleEffect;
	public GameObject _rainbowItemExplosionEffect;
	public GameObject _samesameItemIdleEffect;
	public GameObject _samesameItemExplosionEffect;
	public GameObject _skillIdleEffect;
	public GameObject _skillExplosionEffect;
	public GameObject _skillExpandEffect;
	public GameObject _beeTargetEffect;
	/// <summary>
	/// Indexed by the int value of the colour an EMPTY bubble turns into in ProcessEmpty, so it
	/// needs one entry for every colour up to PURPLE.
	/// </summary>
	public GameObject[] _emptyEffect;
	public GameObject _cloudExplosionEffect;
	public GameObject _cameleonChangeEffect;
	public GameObject _cameleonExplosionEffect;
	public GameObject _korockeExplosionEffect;
	public GameObject _oilExplosionEffect;
	public GameObject _honeycomExplosionEffect;
	public GameObject _questionNeko;
	public GameObject _buchaikuNeko;
	public GameObject _iceIdleEffect;
	public GameObject _iceDestroyEffect;
	public GameObject _bundleBubbleIdle;
	public GameObject _bundleBubbleExplosion;
	public GameObject _bundleBubbleExpand;
	public GameObject _plusBubbleMove;
	public GameObject _bulletIdle;
	public GameObject _bulletTrail;

	/// <summary>
	/// Cell spacing in board-local units: same-row neighbours are 0.74 apart, odd rows are shifted
	/// by half of that (0.37), and rows are 0.64 apart. Row 0, column 0 sits at (BEGIN_X, BEGIN_Y).
	/// </summary>
	private const float BUBBLE_X_INTERVAL = 0.74f;
	private const float BUBBLE_Y_INTERVAL = 0.64f;
	private const float BEGIN_X = -3.33f;
	private const float BEGIN_Y = -1.8399999f;

	/// <summary>
	/// Every bubble that occupies a cell. Clouds and ice are overlays held in their own lists and
	/// are never stored in _board.
	/// </summary>
	private List<Bubble> _bubbleList = new List<Bubble>();
	private List<Bubble> _cloudList = new List<Bubble>();
	private List<Bubble> _iceList = new List<Bubble>();

	/// <summary>
	/// Cells indexed [x, y] with a doubled column: a row uses only even or only odd x, which one
	/// depending on row parity and _beginTen, and the six neighbours of (x, y) are (x ± 2, y) and
	/// (x ± 1, y ± 1). After RelocationBoard, slots of the wrong parity have point (0, 0) and a
	/// zero position.
	/// </summary>
	private BoardUnit[,] _board = new BoardUnit[20, 100];

	/// <summary>
	/// Live count per colour key; GetRandomTypeSeed reads keys 0–4 to decide which colours may
	/// still be dealt. AddBubbleTypeDictionary folds SAMESAME and CAMELEON types onto other keys
	/// before counting.
	/// </summary>
	private Dictionary<BUBBLE_TYPE, int> _bubbleTypeDictionary = new Dictionary<BUBBLE_TYPE, int>();

	private List<Bubble> _korockeList = new List<Bubble>();

	/// <summary>
	/// _floorIndex is the lowest occupied row and _roofIndex the highest. PushBubble, InitWithMap
	/// and InitRandomMap rescan them, and MoveBoard shifts both by the rows moved.
	/// </summary>
	private int _floorIndex = 13;
	/// <summary>
	/// Chooses which column parity even rows use in RelocationBoard. Each odd-length MoveBoard
	/// flips it, because the bubbles change row parity while keeping their x.
	/// </summary>
	private bool _beginTen = true;

	/// <summary>
	/// Queue of launcher types from the map. AddShotBubble and AddSubBubble take from its front,
	/// and a RANDOM entry is replaced by a weighted draw.
	/// </summary>
	private List<BUBBLE_TYPE> _bubbleSeed = new List<BUBBLE_TYPE>();

	private Bubble _shotBubble;
	private Bubble _subBubble;
	/// <summary>
	/// Shot colour saved so that ToggleBomb can restore it when an armed item is cancelled.
	/// </summary>
	private BUBBLE_TYPE _oldShotBubbleType;

	private GameObject _shotEffectBubble;
	private GameObject _subEffectBubble;

	/// <summary>
	/// Stored by SwapBubble and fired only by OnSubSwapEnd through BroadcastSwapEnd.
	/// </summary>
	private System.Action _callSwapEnd;

	/// <summary>
	/// Bubbles listed here pop with _beeTargetEffect instead of the usual particle in
	/// EffectDestroyBubble, which removes each one from the list as it pops.
	/// </summary>
	private List<Bubble> _beeTargetBubble = new List<Bubble>();

	private List<List<Bubble>> _beeTargetChainBubble = new List<List<Bubble>>();

	private int _roofIndex;

	private bool _isKorocke;

	/// <summary>
	/// FallingBuchaiku objects made for BUCHAIKU bubbles in GenerateBubble; DropBubblesAtPoint
	/// removes each one it hands to GetFallingNeko.
	/// </summary>
	private List<FallingBuchaiku> _buchaikuList = new List<FallingBuchaiku>();

	/// <summary>
	/// Set by SetTurnEndListener and fired by PushBubble once the launcher has been refilled.
	/// </summary>
	private System.Action _turnEnd;

	/// <summary>
	/// _usedBubbleSeed is the recent-pick history that GetRandomType uses to damp repeated colours.
	/// _ratioCount sets both the length limit of that history and the damping scale.
	/// </summary>
	private List<BUBBLE_TYPE> _usedBubbleSeed = new List<BUBBLE_TYPE>();
	private int _ratioCount;

	private QuestionBoxNeko _questionBoxNeko;

	/// <summary>
	/// Ghost-cell Bubbles from InitBoard, made only when display is on. They are kept out of the
	/// bubble list, and MoveBoard moves them directly.
	/// </summary>
	private List<Bubble> _bgBubbles = new List<Bubble>();

	/// <summary>
	/// True while an animated MoveBoard is running; OnMoveBoardEnd clears it.
	/// </summary>
	private bool _isMovingBoard = false;

	void Start () {
	}

	void Update () {
	}

	/// <summary>
	/// Must run once before any other method. It creates every BoardUnit with point (x, y) and
	/// seeds the colour counts 0–4 at zero; a second call would throw on the duplicate Dictionary
	/// keys. It then lays out cell positions. Without a PlayManager the ghost grid is shown and the
	/// roof is set to 100, so GetCloseBoardUnit accepts every row.
	/// </summary>
	public void Init () {
		for (int i = 0; i < 20; i++) {
			for (int j = 0; j < 100; j++) {
				_board[i, j] = new BoardUnit ();
				_board[i, j].point = new Point (i, j);
			}
		}
				
		for (int i = 0; i < 5; i++) {
			GetBubbleDictionary ().Add ((BUBBLE_TYPE)i, 0);
		}

		InitBoard (PlayManager.GetSharedInstance () == null);

		if (PlayManager.GetSharedInstance () == null) {
			SetRoofIndex (100);
		}
	}

	/// <summary>
	/// Places a korocke on the row above the roof, at column slot index: x = BEGIN_X + index ×
	/// 0.74, so index 3 gives −1.11. Its GameObject name is the index as text, which
	/// ProcessExtraDestroy matches against x / 2 of a roof-row bubble. With its collider removed it
	/// takes no part in collisions, and the caller must add it to the korocke list.
	/// </summary>
	public Bubble GenerateKorocke (int index) {
		GameObject obj = Instantiate (_bubblePrefab, GetBubbleBoard ());
		obj.transform.localPosition = new Vector3 (BEGIN_X + (BUBBLE_X_INTERVAL * (index)) , BEGIN_Y + (BUBBLE_Y_INTERVAL * (GetRoofIndex () + 1)));
		obj.name = index.ToString ();
		Destroy (obj.GetComponent<CircleCollider2D> ());
		Bubble bubble = obj.GetComponent<Bubble> ();
		bubble.SetType (BUBBLE_TYPE.KOROCKE);

		bubble.GetComponent<SpriteRenderer> ().sortingOrder = 1;

		return bubble;
	}

	/// <summary>
	/// After a random 5–10 s wait, shakes the object left 0.05, right 0.1 and left 0.05, a net move
	/// of zero, and then schedules itself again. Every step checks go against null, which in Unity
	/// is also true once the object is destroyed, so the loop stops with the object.
	/// </summary>
	private void QuakeBuchaiku (GameObject go) {
		if (go == null) {
			return;
		}
	
		LeanTween.delayedCall (Random.Range (5f, 10f), () => {
			if (go == null) {
				return;
			}	

			LeanTween.moveX (go, go.transform.position.x - 0.05f, 0.05f).setOnComplete (() => {
				if (go == null) {
					return;
				}	

				LeanTween.moveX (go, go.transform.position.x + 0.1f, 0.1f).setOnComplete (() => {
					if (go == null) {
						return;
					}	

					LeanTween.moveX (go, go.transform.position.x - 0.05f, 0.05f).setOnComplete (() => {
						QuakeBuchaiku (go);
					});
				});
			});
		});
	}

	/// <summary>
	/// Turns the ice idle effect off and on after a random 1–10 s wait, repeating until the object
	/// has been destroyed.
	/// </summary>
	private void FlashingIce (GameObject go) {
		if (go == null) {
			return;
		}

		LeanTween.delayedCall (Random.Range (1f, 10f), () => {
			if (go == null) {
				return;
			}	

			go.SetActive (false);
			go.SetActive (true);
			FlashingIce (go);
		});


	}

	/// <summary>
	/// Creates a bubble of type at cell pt and counts it. CLOUD, DARK_CLOUD and ICE are overlays:
	/// they attach to the bubble already in that cell, so the cell must be filled first or
	/// unit.bubble is null, and they go to their own lists and pause any buchaiku beneath them.
	/// Every other type takes the cell and joins the bubble list, and some special types get extra
	/// visuals.
	/// </summary>
	public Bubble GenerateBubble (Point pt, BUBBLE_TYPE type) {
		BoardUnit unit = GetBoardArray () [pt.x, pt.y];
		GameObject obj = Instantiate (_bubblePrefab, GetBubbleBoard ());
		obj.transform.localPosition = unit.position;
		Bubble bubble = obj.GetComponent<Bubble> ();

		bubble.SetPositionIndex (pt);
		bubble.SetType (type);

		if (type == BUBBLE_TYPE.CLOUD || type == BUBBLE_TYPE.DARK_CLOUD) {
			unit.bubble.AddCloud (bubble);
			GetCloudList ().Add (bubble);
			TweenCloudIdle (bubble);
			// Clouds made later draw above earlier ones: the first cloud gets sortingOrder 22, the
			// next 23, and so on, until ActDarkCloud re-layers them all.
			bubble.GetComponent<SpriteRenderer> ().sortingOrder = GetCloudList ().Count + 21;
			FallingBuchaiku buchaiku = unit.bubble.GetComponentInChildren<FallingBuchaiku> ();
			if (buchaiku != null) {
				buchaiku.Pause ();
			}
		} else if (type == BUBBLE_TYPE.ICE) {

			unit.bubble.AddIce (bubble);
			GetIceList ().Add (bubble);
			bubble.GetComponent<SpriteRenderer> ().sortingOrder = 10;
			FallingBuchaiku buchaiku = unit.bubble.GetComponentInChildren<FallingBuchaiku> ();
			if (buchaiku != null) {
				buchaiku.Pause ();
			}

			// Each ice overlay gets its own idle effect child, which FlashingIce restarts at
			// random intervals.
			GameObject iceIdle = Instantiate (_iceIdleEffect, bubble.transform);
			FlashingIce (iceIdle);
		} else {
			unit.bubble = bubble;
			GetBubbleList ().Add (bubble);

			if (type == BUBBLE_TYPE.BUCHAIKU) {

					// Only when a PlayManager exists is the BUCHAIKU sprite hidden and replaced by
					// the buchaiku neko; otherwise the plain sprite stays.
					if (PlayManager.GetSharedInstance () != null) {
						obj.GetComponent<SpriteRenderer> ().enabled = false;
						GameObject buchaiku = Instantiate (_buchaikuNeko, obj.transform);
						_buchaikuList.Add (buchaiku.GetComponent<FallingBuchaiku> ());
					}
				
			} else if (type == BUBBLE_TYPE.QUESTION_BOX) {
				obj.GetComponent<SpriteRenderer> ().enabled = false;
				GameObject question = Instantiate (_questionNeko, obj.transform);
				// Only the most recent question box's neko is kept, and DropBubblesAtPoint uses
				// this single field for any QUESTION_BOX it drops.
				_questionBoxNeko = question.GetComponent<QuestionBoxNeko> ();
			} else if (type >= BUBBLE_TYPE.SAMESAME_1 && type <= BUBBLE_TYPE.SAMESAME_5) {
				// Reports the platform achievement once on Android. The PlayerPrefs key marks it
				// as done and is written right after the request, whatever the callback later
				// reports.
				if (Application.platform == RuntimePlatform.Android && Social.localUser.authenticated && !PlayerPrefs.HasKey (Constants.ACHIEVEMENTS_7)) {
					Social.ReportProgress (Constants.ACHIEVEMENTS_7, 100.0d, (bool success) => {
						if (!success)
							return;
					});
				
					PlayerPrefs.SetInt (Constants.ACHIEVEMENTS_7, 1);
				}
			} else if (type == BUBBLE_TYPE.BUNDLE) {
				GameObject bundle = Instantiate (_bundleBubbleIdle, bubble.transform);
				bundle.GetComponentInChildren<Animation> ().Play ("ColorlessBubble_Idle");
			} else if (type == BUBBLE_TYPE.BULLET_LEFT || type == BUBBLE_TYPE.BULLET_RIGHT) {
				GameObject bullet = Instantiate (_bulletIdle, bubble.transform);
				bubble.SetRandomBulletDirection ();
			}
		}

		// Overlays are counted under their own type as well, and AddBubbleTypeDictionary adds a
		// key for a type not yet present.
		AddBubbleTypeDictionary (bubble.GetBubbleType (), 1);

		return bubble;
	}

	/// <summary>
	/// Endless bob: moves to local y −0.1 over 1.5 s and back, and repeats until StopCloudIdle
	/// cancels every tween on the cloud.
	/// </summary>
	private void TweenCloudIdle (Bubble cloud) {
		LeanTween.moveLocalY (cloud.gameObject, -0.1f, 1.5f).setOnComplete (() => {
			LeanTween.moveLocalY (cloud.gameObject, 0.0f, 1.5f).setOnComplete (() => {
				TweenCloudIdle (cloud);
			});
		});
	}

	private void StopCloudIdle (Bubble cloud) {
		LeanTween.cancel (cloud.gameObject);
	}

	/// <summary>
	/// Pops one cloud. It stops the bob and squashes the cloud to (1.3, 0.7) in 0.15 s. Then it
	/// resumes any buchaiku under the cloud, plays the burst, drops the cloud from the list and has
	/// the host bubble destroy it. The host is taken as the cloud's transform parent. The burst is
	/// removed 0.5 s later, and only then does endListener run.
	/// </summary>
	private void TweenCloudExplosion (Bubble cloud, System.Action endListener = null) {
		StopCloudIdle (cloud);
		LeanTween.scale (cloud.gameObject, new Vector3 (1.3f, 0.7f), 0.15f).setOnComplete (() => {
			FallingBuchaiku buchaiku = cloud.transform.parent.GetComponentInChildren<FallingBuchaiku> ();
			if (buchaiku != null) {
				buchaiku.Resume ();
			}
			GameObject effect = Instantiate (_cloudExplosionEffect, cloud.transform.parent);
			GetCloudList ().Remove (cloud);
			cloud.transform.parent.GetComponent<Bubble> ().DestroyCloud ();
			LeanTween.delayedCall (0.5f, () => {
				Destroy (effect);
				if (endListener != null) {
					endListener ();
				}
			});
		});
	}

	/// <summary>
	/// Calls ChangeBulletDirection on every BULLET_LEFT and BULLET_RIGHT bubble on the board;
	/// PushBubble passes an empty listener.
	/// </summary>
	public void ProcessBulletChange (System.Action endListener) {
		List<Bubble> list = GetBubbleList ().FindAll ((Bubble bb) => {
			return bb.GetBubbleType () == BUBBLE_TYPE.BULLET_LEFT || bb.GetBubbleType () == BUBBLE_TYPE.BULLET_RIGHT;
		});

		for (int i = 0; i < list.Count; i++) {
			list[i].ChangeBulletDirection ();
		}
	}

	/// <summary>
	/// Recolours every CAMELEON_BLUE..CAMELEON_PURPLE bubble, using a weighted pick over
	/// mapRandomRatio. Counts move at once, but the sprite changes 0.3 s later with the effect.
	/// endListener runs when the last bubble's effect is destroyed, or at once when there is none.
	/// </summary>
	public void ProcessCameleonChange (System.Action endListener) {
		List<Bubble> list = GetBubbleList ().FindAll ((Bubble bb) => {
			return bb.GetBubbleType () >= BUBBLE_TYPE.CAMELEON_BLUE && bb.GetBubbleType () <= BUBBLE_TYPE.CAMELEON_PURPLE;
		});

		for (int i = 0; i < list.Count; i++) {
			// Uniform fallback colour. It stands only if the weighted loop below picks nothing,
			// for example when every weight in mapRandomRatio is zero.
			BUBBLE_TYPE type = BUBBLE_TYPE.CAMELEON_BLUE + Random.Range (0, 5);

			int[] ratio = PlayManager.GetSharedInstance ().GetMapData ().mapRandomRatio;
			int sum = 0;

			for (int j = 0; j < ratio.Length; j++) {
				sum += ratio [j];
			}

			// Weighted pick: select runs from 1 to sum, and the first colour whose running total
			// reaches it wins. With weights {2, 0, 3, 0, 5}, sum is 10; select 4 gives totals 2,
			// 2, 5 and picks index 2, which is CAMELEON_BLUE + 2.
			int select = Random.Range (0, sum) + 1;
			sum = 0;

			for (int j = 0; j < ratio.Length; j++) {
				sum += ratio [j];

				if (sum >= select && ratio [j] != 0) {
					type = BUBBLE_TYPE.CAMELEON_BLUE + j;
					break;
				}
			}

			// Drawing the current colour repeats the draw for the same bubble, so each bubble ends
			// on a different colour, unless the map weights that one colour alone.
			if (type == list [i].GetBubbleType () && System.Array.FindAll (ratio, (int r) => r != 0).Length != 1) {
				i--;
				continue;
			}

			RemoveBubbleTypeDictionary (list [i].GetBubbleType (), 1);
			AddBubbleTypeDictionary (type, 1);

			GameObject effect = Instantiate (_cameleonChangeEffect, GetBubbleBoard ());
			effect.transform.position = list [i].transform.position;

			if (list.Count - 1 == i) {
				DelayDestroy (effect.gameObject, 0.4f, endListener);
			} else {
				DelayDestroy (effect.gameObject, 0.4f);
			}

			DelayChangeType (0.3f, list [i], type);

			// The change sound is scheduled only for the first three bubbles in the list.
			if (i < 3) {
				LeanTween.delayedCall (0.3f, () => {
					AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.CAMELEON_CHANGE);
				});
			}
		}

		// With no cameleons on the board, the listener runs at once inside this call.
		if (list.Count == 0) {
			endListener.Invoke ();
		}
	}

	/// <summary>
	/// Shows or hides both launcher bubbles by switching their GameObjects; an empty slot is
	/// skipped.
	/// </summary>
	public void HideShotAndSubBubble (bool hide = true) {
		if (GetShotBubble () != null) {
			GetShotBubble ().gameObject.SetActive (!hide);
		}
		if (GetSubBubble () != null) {
			GetSubBubble ().gameObject.SetActive (!hide);
		}
	}

	/// <summary>
	/// Removes one layer per call: the cloud if there is one, else the ice, else the bubble itself,
	/// which leaves the list and the cell. The colour counts are left as they are.
	/// </summary>
	public void DeleteBubble (BoardUnit unit) {
		if (unit.bubble != null) {
			Bubble cloud = unit.bubble.GetCloud ();
			Bubble ice = unit.bubble.GetIce ();
			if (cloud != null) {
				unit.bubble.DestroyCloud ();
				GetCloudList ().Remove (cloud);
			} else if (ice != null) {
				unit.bubble.DestroyIce ();
				GetIceList ().Remove (ice);
			} else {
				GetBubbleList ().Remove (unit.bubble);
				if (unit.bubble.gameObject != null) {
					Destroy (unit.bubble.gameObject);
				}
				unit.bubble = null;			
			}
		}
	}

	/// <summary>
	/// Shifts the ghost board, every bubble and every stored cell position by y rows (y × 0.64).
	/// Row indices, floor, roof and parity stay unchanged.
	/// </summary>
	public void MoveBoardFromMaptool (int y) {
		GetBackBoard ().transform.localPosition = GetBackBoard ().transform.localPosition + new Vector3 (0, y * BUBBLE_Y_INTERVAL);

		List<Bubble> bubList = GetBubbleList ();
		for (int i = 0; i < bubList.Count; i++) {
			bubList[i].transform.position = bubList[i].transform.position + new Vector3 (0, y * BUBBLE_Y_INTERVAL);
		}

		for (int i = 0; i < 100; i++) {
			for (int j = 0; j < 20; j++) {
				GetBoardArray () [j, i].position += new Vector3 (0, y * BUBBLE_Y_INTERVAL);
			}
		}
	}

	/// <summary>
	/// Scrolls the board by y rows; a positive y moves it up. In both modes the indices of bubbles,
	/// clouds and ice, along with floor and roof, shift by y at once. The immediate mode also moves
	/// transforms and rebuilds the cells now. The animated mode tweens bubbles, korocke and roof at
	/// speed 5 and leaves the rebuild to OnMoveBoardEnd. In the immediate mode the ghost board and
	/// stored cell positions move only when there is no PlayManager.
	/// </summary>
	public void MoveBoard (int y, bool immediately = true) {
		
		if (immediately) {
			if (PlayManager.GetSharedInstance () == null) {
				GetBackBoard ().transform.localPosition = GetBackBoard ().transform.localPosition + new Vector3 (0, y * BUBBLE_Y_INTERVAL);

				for (int i = 0; i < 100; i++) {
					for (int j = 0; j < 20; j++) {
						GetBoardArray () [j, i].position += new Vector3 (0, y * BUBBLE_Y_INTERVAL);
					}
				}

				for (int i = 0; i < _bgBubbles.Count; i++) {
					_bgBubbles[i].transform.position += new Vector3 (0, y * BUBBLE_Y_INTERVAL);
				}
			}

			List<Bubble> bubList = GetBubbleList ();

			for (int i = 0; i < bubList.Count; i++) {
				bubList[i].SetPositionIndex (bubList[i].GetPositionIndex ().x, bubList[i].GetPositionIndex ().y + y);
				if (bubList[i].GetCloud () != null) {
					bubList[i].GetCloud ().SetPositionIndex (bubList[i].GetPositionIndex ().x, bubList[i].GetPositionIndex ().y);
				}
				if (bubList[i].GetIce () != null) {
					bubList[i].GetIce ().SetPositionIndex (bubList[i].GetPositionIndex ().x, bubList[i].GetPositionIndex ().y);
				}

				bubList[i].transform.position = bubList[i].transform.position + new Vector3 (0, y * BUBBLE_Y_INTERVAL);
			}

			for (int i = 0; i < GetKorockeList ().Count; i++) {
				GetKorockeList () [i].transform.position += new Vector3 (0, y * BUBBLE_Y_INTERVAL);
			}

			GetRoofGameobject ().transform.position = GetRoofGameobject ().transform.position + new Vector3 (0, y * BUBBLE_Y_INTERVAL);
			
			// Mathf.Abs keeps the parity test right for downward moves, because C# % of a negative
			// number is negative. An odd shift changes each bubble's row parity while its x stays
			// the same: (6, 4) moved by 1 becomes (6, 5), so odd rows must now use even x, and the
			// flag flips.
			if (Mathf.Abs (y) % 2 == 1) {
				ChangeBeginTen ();
			}

			SetFloorIndex (GetFloorIndex () + y);
			SetRoofIndex (GetRoofIndex () + y);

			// RelocationBoard rebuilds every cell from the updated indices and _beginTen, so it
			// must come after both updates.
			RelocationBoard ();

		} else {

			// Indices move before the tweens start, so code reading them during the move already
			// sees the new rows, while the cells are rebuilt only at the end.
			SetIsMovingBoard (true);

			List<Bubble> bubList = GetBubbleList ();
			for (int i = 0; i < bubList.Count; i++) {
				bubList[i].SetPositionIndex (bubList[i].GetPositionIndex ().x, bubList[i].GetPositionIndex ().y + y);
				if (bubList[i].GetCloud () != null) {
					bubList[i].GetCloud ().SetPositionIndex (bubList[i].GetPositionIndex ().x, bubList[i].GetPositionIndex ().y);
				}
				if (bubList[i].GetIce () != null) {
					bubList[i].GetIce ().SetPositionIndex (bubList[i].GetPositionIndex ().x, bubList[i].GetPositionIndex ().y);
				}

				Hashtable ht = new Hashtable ();
				ht.Add ("y", y * BUBBLE_Y_INTERVAL);
				ht.Add ("speed", 5);
				ht.Add ("easetype", iTween.EaseType.easeInSine);
				// Only the last bubble's tween carries the completion callback, and iTween calls
				// OnMoveBoardEnd by name on this GameObject. All the tweens share the same
				// distance and speed, so they finish together.
				if (i == bubList.Count - 1) {
					ht.Add ("oncomplete", "OnMoveBoardEnd");
					ht.Add ("oncompletetarget", this.gameObject);
					ht.Add ("oncompleteparams", this.gameObject);
				}
				iTween.MoveBy (bubList[i].gameObject, ht);
			}

			if (Mathf.Abs (y) % 2 == 1) {
				ChangeBeginTen ();
			}

			// Ghost cells jump at once instead of tweening.
			for (int i = 0; i < _bgBubbles.Count; i++) {
				_bgBubbles[i].transform.position += new Vector3 (0, y * BUBBLE_Y_INTERVAL);
			}

			List<Bubble> korockeList = GetKorockeList ();
			for (int i = 0; i < korockeList.Count; i++) {
				Hashtable ht = new Hashtable ();
				ht.Add ("y", y * BUBBLE_Y_INTERVAL);
				ht.Add ("speed", 5);
				ht.Add ("easetype", iTween.EaseType.easeInSine);
				iTween.MoveBy (korockeList[i].gameObject, ht);
			}

			// The roof marker moves by the same distance, speed and ease as the bubbles.
			Hashtable ht2 = new Hashtable ();
			ht2.Add ("y", y * BUBBLE_Y_INTERVAL);
			ht2.Add ("speed", 5);
			ht2.Add ("easetype", iTween.EaseType.easeInSine);
			iTween.MoveBy (GetRoofGameobject (), ht2);

			SetFloorIndex (GetFloorIndex () + y);
			SetRoofIndex (GetRoofIndex () + y);
		}
	}

	/// <summary>
	/// iTween completion for the last bubble tween of an animated MoveBoard: clears the moving flag
	/// and rebuilds the cells.
	/// </summary>
	private void OnMoveBoardEnd (object obj) {
		SetIsMovingBoard (false);
		RelocationBoard ();
	}

	// flush position
	private void RelocationBoard () {
		// Rebuilds every cell in three steps: it clears them all, gives valid slots point (i, j)
		// and their laid-out position, and then writes each listed bubble back into the cell at
		// its index. With _beginTen set, even rows use even i at BEGIN_X + (i/2) × 0.74 and odd
		// rows use odd i up to 17 at −2.96 + (i/2) × 0.74; without it the parities swap. For
		// example, i = 7 on an odd row gives −2.96 + 3 × 0.74 = −0.74.
		List<Bubble> bubList = GetBubbleList ();
		BoardUnit[,] board = GetBoardArray ();

		for (int j = 0; j < 100; j++) {
			for (int i = 0; i < 20; i++) {
				board [i, j].point.x = 0; 
				board [i, j].point.y = 0; 
				board [i, j].position = Vector3.zero;
				board[i, j].bubble = null;

				Vector3 position = Vector3.zero;

				if (GetBeginTen ()) {
					if (j % 2 == 0 && i % 2 == 0) {
						board[i, j].point.x = i;
						board[i, j].point.y = j;

						position = new Vector3 (BEGIN_X + Mathf.Floor ((float)(i / 2)) * BUBBLE_X_INTERVAL, BEGIN_Y + j * BUBBLE_Y_INTERVAL);
					} else if (j % 2 == 1 && i % 2 == 1 && i <= 18) {
						board[i, j].point.x = i;
						board[i, j].point.y = j;

						position = new Vector3 (-2.96f + Mathf.Floor ((float)(i / 2)) * BUBBLE_X_INTERVAL, BEGIN_Y + j * BUBBLE_Y_INTERVAL);
					}
				} else {
					if (j % 2 == 1 && i % 2 == 0) {
						board[i, j].point.x = i;
						board[i, j].point.y = j;

						position = new Vector3 (BEGIN_X + Mathf.Floor ((float)(i / 2)) * BUBBLE_X_INTERVAL, BEGIN_Y + j * BUBBLE_Y_INTERVAL);
					} else if (j % 2 == 0 && i % 2 == 1 && i <= 18) {
						board[i, j].point.x = i;
						board[i, j].point.y = j;

						position = new Vector3 (-2.96f + Mathf.Floor ((float)(i / 2)) * BUBBLE_X_INTERVAL, BEGIN_Y + j * BUBBLE_Y_INTERVAL);
					}
				}

				board[i, j].position = position;
			}
		}

		// An occupied cell takes its bubble's index and world-space transform position, so after a
		// move the stored positions follow the bubbles.
		for (int i = 0; i < bubList.Count; i++) {
			Point pt = bubList[i].GetPositionIndex ();

			board[pt.x, pt.y].point = pt;
			board[pt.x, pt.y].position = bubList[i].transform.position;
			board[pt.x, pt.y].bubble = bubList[i];

		}

	}

	/// <summary>
	/// Swaps the shot and sub bubbles along two opposite arcs at iTween speed 8. Nothing moves when
	/// the play count is at most 1 and there is no sub, or while an item bomb is loaded; those
	/// cases call callEnd at once. Otherwise callEnd is stored and runs when OnSubSwapEnd fires.
	/// The aim display switches to the incoming bubble right away.
	/// </summary>
	public void SwapBubble (System.Action callEnd = null) {

		if (PlayManager.GetSharedInstance ().GetMissionScoreProcess ().GetPlayCount () <= 1 && GetSubBubble () == null) {
			callEnd ();
			return;
		}

			Bubble shotBubble = GetShotBubble ();
			Bubble subBubble = GetSubBubble ();

			if (shotBubble != null) {
				if (shotBubble.GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_RAINBOW ||
					shotBubble.GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_WARTER ||
					shotBubble.GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_SAMESAME) {
					callEnd ();
					return;
				}
			}


			// Reports the same kind of one-time Android achievement as GenerateBubble, here on a
			// swap.
			if (Application.platform == RuntimePlatform.Android && Social.localUser.authenticated && !PlayerPrefs.HasKey (Constants.ACHIEVEMENTS_2)) {
				Social.ReportProgress (Constants.ACHIEVEMENTS_2, 100.0d, (bool success) => {
					if (!success)
						return;
				});
				PlayerPrefs.SetInt (Constants.ACHIEVEMENTS_2, 1);
			}

			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUBBLE_CHANGE);

			Vector3 shotPoint = GetShotPoint ().transform.position;
			Vector3 subPoint = GetSubPoint ().transform.position;
			float distance = Vector3.Distance (shotPoint, subPoint);
			// direction points from the sub point towards the shot point.
			Vector2 direction = (shotPoint - subPoint).normalized;

			if (shotBubble != null) {
				Vector3[] path = new Vector3[2];
				path [1] = subPoint;
				// Rotating Vector3.forward by −90° about direction gives a vector in the screen
				// plane that is perpendicular to the swap line. The waypoint is the midpoint
				// between the two points, pushed sideways by half their distance, so the path
				// bends out to one side.
				Vector2 perp = Quaternion.AngleAxis (-90, direction) * Vector3.forward;

				path [0] = shotPoint - (Vector3)direction * distance / 2;
				path [0] = path [0] + (Vector3)perp * distance / 2;

				Hashtable ht = new Hashtable ();
				ht.Add ("path", path);
				ht.Add ("speed", 8);
				ht.Add ("easetype", iTween.EaseType.easeInSine);
				ht.Add ("oncomplete", "OnShotSwapEnd");
				ht.Add ("oncompletetarget", this.gameObject);
				ht.Add ("oncompleteparams", shotBubble);
				iTween.MoveTo (shotBubble.gameObject, ht);
			}

			if (subBubble != null) {
				iTween.Stop (subBubble.gameObject);
				// Reversing direction also reverses the perpendicular, so this waypoint lies on
				// the other side of the midpoint and the two bubbles circle past each other.
				direction = (subPoint - shotPoint).normalized;
				Vector3[] path2 = new Vector3[2];
				path2 [1] = shotPoint;
				Vector2 perp2 = Quaternion.AngleAxis (-90, direction) * Vector3.forward;

				path2 [0] = shotPoint + (Vector3)direction * distance / 2;
				path2 [0] = path2 [0] + (Vector3)perp2 * distance / 2;

				Hashtable ht = new Hashtable ();
				ht.Add ("path", path2);
				ht.Add ("speed", 8);
				ht.Add ("easetype", iTween.EaseType.easeInSine);
				ht.Add ("oncomplete", "OnSubSwapEnd");
				ht.Add ("oncompletetarget", this.gameObject);
				ht.Add ("oncompleteparams", subBubble);
				iTween.MoveTo (subBubble.gameObject, ht);
			}

			// The stored callback is replaced by each SwapBubble call that gets this far.
			SetSwapEndListener (callEnd);
			PlayManager.GetSharedInstance ().GetAimController ().UpdateTexture (subBubble);
	}

	/// <summary>
	/// Arms or cancels an item on the shot bubble, so a second call undoes the first. Arming needs
	/// a plain colour shot (type below RANDOM) and no SKILL_BOMB in the sub slot. It saves the
	/// colour, changes the type, hides the sub bubble (shown again for SKILL_BOMB) and adds the
	/// idle effect. A loaded SKILL_BOMB is never cancelled here, and isForce skips the IsPlayable
	/// check.
	/// </summary>
	public void ToggleBomb (BUBBLE_TYPE bombType, bool isForce = false) {
		if (!PlayManager.GetSharedInstance ().IsPlayable () && !isForce) {
			return;	
		}

		Bubble shot = GetShotBubble ();

		if (shot.GetBubbleType () < BUBBLE_TYPE.RANDOM && ((GetSubBubble () != null && GetSubBubble().GetBubbleType () != BUBBLE_TYPE.SKILL_BOMB) || GetSubBubble () == null)) {
			SetOldShotBubbleType (shot.GetBubbleType ());
			shot.SetType (bombType);
			if (GetSubBubble () != null) {
				GetSubBubble ().gameObject.SetActive (false);
			}

			if (bombType == BUBBLE_TYPE.INGAME_ITEM_RAINBOW) {
				GameObject bombParticle = Instantiate (_rainbowItemIdleEffect, shot.transform);
				bombParticle.transform.localPosition = Vector3.zero;
				shot.GetComponent<SpriteRenderer> ().sprite = null;
				AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.ITEM_BOMB_SET);

			} else if (bombType == BUBBLE_TYPE.INGAME_ITEM_WARTER) {
				AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.ITEM_BOMB_SET);
			} else if (bombType == BUBBLE_TYPE.INGAME_ITEM_SAMESAME) {
				GameObject bombParticle = Instantiate (_samesameItemIdleEffect, shot.transform);
				bombParticle.transform.localPosition = Vector3.zero;
				AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.ITEM_BOMB_SET);
			} else if (bombType == BUBBLE_TYPE.SKILL_BOMB) {
				GameObject bombParticle = Instantiate (_skillIdleEffect, shot.transform);
				bombParticle.transform.localPosition = Vector3.zero;
				shot.GetComponent<SpriteRenderer> ().sprite = null;
				if (GetSubBubble () != null) {
					GetSubBubble ().gameObject.SetActive (true);
				}
			}
		} else {
			if (shot.GetBubbleType () == BUBBLE_TYPE.SKILL_BOMB) {
				return;
			}

			shot.SetType (GetOldShotBubbleType ());
			SetOldShotBubbleType (shot.GetBubbleType ());
			if (GetSubBubble () != null) {
				GetSubBubble ().gameObject.SetActive (true);
			}
			// Idle effects are found by instance name, which is the prefab name plus "(Clone)", so
			// these strings must match the effect prefabs' names.
			for (int i = GetShotBubble ().transform.childCount - 1; i >= 0; i--) {
				if (GetShotBubble ().transform.GetChild (i).name == "Fx_Item_Bomb_Idle(Clone)" ||
				    GetShotBubble ().transform.GetChild (i).name == "Fx_Item_RainbowBomb_Idle(Clone)") {
					Destroy (GetShotBubble ().transform.GetChild (i).gameObject);
				}
			}

		}
	}

	/// <summary>
	/// After delay, plays one chain explosion at the bubble's cell, with the position read when the
	/// timer fires and the inner sprite cleared, and removes it 1 s later. The bubble itself is not
	/// touched.
	/// </summary>
	private void DelayDestroyParticle (float delay, Bubble bubble) {
		LeanTween.delayedCall (delay, () => {
			GameObject effect = Instantiate (_itemChainExplosionlEffect, transform);
			effect.transform.position = GetBoardArray () [bubble.GetPositionIndex ().x, bubble.GetPositionIndex ().y].position;
			effect.transform.Find ("Set/New Sprite").GetComponent<SpriteRenderer> ().sprite = null;

			LeanTween.delayedCall (1.0f, () => {
				Destroy (effect);
			});
		});

	}

	/// <summary>
	/// Shows the bamboo slash 0.9 s later: the two halves slide 5 units apart over 0.3 s and the
	/// effect is then destroyed. Each hit bubble gets a burst 0.1 s apart per side, nearest first,
	/// because left and right arrive sorted outward from the ninja.
	/// </summary>
	private void ProcessNinjaBambooEffect (Vector3 position, List<Bubble> left, List<Bubble> right) {
		GameObject effect = Instantiate (_ninjaBambooEffectPrefab, transform);
		effect.transform.position = position;
		effect.SetActive (false);

		LeanTween.delayedCall (0.9f, () => {
			effect.SetActive (true);

			LeanTween.moveLocalX (effect.transform.Find ("Set_Right").gameObject, -5f, 0.3f);
			LeanTween.moveLocalX (effect.transform.Find ("Set_Left").gameObject, 5f, 0.3f).setOnComplete (() => {
				Destroy (effect);
			});

			for (int i = 0; i < left.Count; i++) {
				DelayDestroyParticle (i * 0.1f, left [i]);
			}
			for (int i = 0; i < right.Count; i++) {
				DelayDestroyParticle (i * 0.1f, right [i]);
			}
		});
	}

	/// <summary>
	/// Switches the sprite type after delay; the caller has already adjusted the counts.
	/// </summary>
	private void DelayChangeType (float delay, Bubble bubble, BUBBLE_TYPE type) {
		LeanTween.delayedCall (delay, () => {
			bubble.SetType (type);
		});
	}

	/// <summary>
	/// Turns a hidden EMPTY bubble into type once the neko animation finishes. The bubble reappears
	/// at half alpha and fades in over 0.1 s, and one count moves from EMPTY to type. A bubble
	/// destroyed in the meantime is skipped, but if it was the last one, endListener still runs.
	/// </summary>
	private void DelayChangeType (float delay, EmptyNeko neko, Bubble bubble, BUBBLE_TYPE type, bool isLast, System.Action endListener) {
		LeanTween.delayedCall (delay, () => {
			if (bubble == null) {
				if (isLast) {
					endListener ();
				}
				return;
			}

			neko.Play (() => {
				if (bubble == null) {
					if (isLast) {
						endListener ();
					}
					return;
				}

				bubble.gameObject.SetActive (true);
				bubble.SetType (type);
				bubble.GetComponent<SpriteRenderer> ().color = new Color (1, 1, 1, 0.5f);
				LeanTween.alpha (bubble.gameObject, 1, 0.1f);

				RemoveBubbleTypeDictionary (BUBBLE_TYPE.EMPTY, 1);
				AddBubbleTypeDictionary (type, 1);

				if (isLast) {
					NLOG.Nlog ("BoardController", "DelayChangeType", "endlistener");
					endListener ();
				}
			});
		});
	}

	/// <summary>
	/// For each EMPTY bubble whose next colour is PURPLE or lower, spawns the matching neko, hides
	/// the bubble and converts it j × 0.1 s later. Only the last list entry reports: a converting
	/// one through DelayChangeType, any other one with a timer of j × 0.1 + 0.4 s. Entries with a
	/// later next type stay as they are.
	/// </summary>
	public void ProcessEmpty (List<Bubble> emptyList, System.Action endListener) {
		int i = 0;
		for (int j = 0; j < emptyList.Count; j++) {
			BUBBLE_TYPE nextType = emptyList [j].GetNextBubbleType ();
			if (nextType <= BUBBLE_TYPE.PURPLE && emptyList [j] != null) {
				GameObject emptyNeko = Instantiate (_emptyEffect [(int)nextType], transform);
				emptyNeko.transform.position = emptyList [j].transform.position;
				emptyList [j].gameObject.SetActive (false);
				DelayChangeType (j * 0.1f, emptyNeko.GetComponent<EmptyNeko> (), emptyList [j], nextType, j == emptyList.Count - 1, endListener);
				i++;
			} else {
				if (j == emptyList.Count - 1) {
					NLOG.Nlog ("BoardController", "ProcessEmpty", "endlistener");
					LeanTween.delayedCall (j * 0.1f + 0.4f, () => {
						endListener ();
					});
				}
			}
		}
	}

	/// <summary>
	/// Each bullet fires along its stored direction and collects the bubbles on that line, and the
	/// bullets leave the board now. endListener gets the collected list 2 s later, or at once if
	/// every entry was null. The trail appears at 2 s and lasts 1 s.
	/// </summary>
	public void ProcessBullet (List<Bubble> bulletList, System.Action<List<Bubble>> endListener) {
		BoardUnit[,] board = GetBoardArray ();
		List<Bubble> addList = new List<Bubble> ();
		int roof = PlayManager.GetSharedInstance ().GetBoardController ().GetRoofIndex ();
		int topEnableIndex = PlayManager.GetSharedInstance ().GetUIController ().GetEnableTopIndex ();

		int bulletCount = 0;

		for (int i = 0; i < bulletList.Count; i++) {
			if (bulletList[i] == null) {
				continue;
			}

			bulletCount++;

			GameObject effect = Instantiate (_bulletTrail, transform);
			LeanTween.alpha (effect, 0f, 0f);
			effect.SetActive (false);
			effect.transform.localPosition = bulletList[i].transform.localPosition; 

			LeanTween.delayedCall (2f, () => {
				LeanTween.alpha (effect, 1f, 0f);
				effect.SetActive (true);
				DelayDestroy (effect, 1.0f);
			});


			// Trail angle per direction, indexed by the BULLET_DIRECTION value, so this order must
			// follow the enum's order.
			int[] rotations = new int[] {
				30,
				90,
				150,
				-30,
				-90,
				-150
			};

			effect.transform.localRotation = Quaternion.Euler (new Vector3 (0, 0, rotations [(int)bulletList [i].GetBulletDirection ()]));

			// Walks up to 19 steps. A diagonal step (x ± j, y ± j) lands on a real cell every
			// time, because x and y parity change together. A same-row step of 1 alternates onto
			// unused slots with no bubble, so only every second step can hit. All walks stop at
			// column −1 or 20; upward walks also stop on reaching row topEnableIndex, and downward
			// ones below row 0.
			for (int j = 1; j < 20; j++) {
				int px = 0, py = 0;
				if (bulletList[i].GetBulletDirection () == BULLET_DIRECTION.ONE) {
					px = bulletList[i].GetPositionIndex ().x - j;
					py = bulletList[i].GetPositionIndex ().y + j;

					if (px == -1 || topEnableIndex == py) {
						break;
					}

				} else if (bulletList[i].GetBulletDirection () == BULLET_DIRECTION.NINE) {
					px = bulletList[i].GetPositionIndex ().x - j;
					py = bulletList[i].GetPositionIndex ().y;

					if (px == -1) {
						break;
					}

				} else if (bulletList[i].GetBulletDirection () == BULLET_DIRECTION.SEVEN) {
					px = bulletList[i].GetPositionIndex ().x - j;
					py = bulletList[i].GetPositionIndex ().y - j;

					if (px == -1 || py < 0) {
						break;
					}

				} else if (bulletList[i].GetBulletDirection () == BULLET_DIRECTION.TWO) {
					px = bulletList[i].GetPositionIndex ().x + j;
					py = bulletList[i].GetPositionIndex ().y + j;

					if (px == 20 || topEnableIndex == py) {
						break;
					}

				} else if (bulletList[i].GetBulletDirection () == BULLET_DIRECTION.THREE) {
					px = bulletList[i].GetPositionIndex ().x + j;
					py = bulletList[i].GetPositionIndex ().y;

					if (px == 20) {
						break;
					}

				} else if (bulletList[i].GetBulletDirection () == BULLET_DIRECTION.FIVE) {
					px = bulletList[i].GetPositionIndex ().x + j;
					py = bulletList[i].GetPositionIndex ().y - j;

					if (px == 20 || py < 0) {
						break;
					}
				}

				// Skips empty cells, bubbles already collected, other bullets, and the buchaiku
				// and question-box types.
				if (board [px, py].bubble != null && 
					!addList.Exists ((Bubble bb) => {
						return bb == board[px, py].bubble;
					}) &&  
					!bulletList.Exists ((Bubble bb) => {
						return bb == board[px, py].bubble;
					}) && 
					board[px, py].bubble.GetBubbleType () != BUBBLE_TYPE.BUCHAIKU &&
					board[px, py].bubble.GetBubbleType () != BUBBLE_TYPE.QUESTION_BOX &&
					board[px, py].bubble.GetBubbleType () != BUBBLE_TYPE.QUESTION_BOX_CHILD) {

					addList.Add (board[px, py].bubble);
				}
			}

			// Before leaving the board, a bullet on the roof row may release the korocke above it
			// through ProcessExtraDestroy.
			GunNeko.GetSharedInstance ().Play (bulletList[i].transform.localPosition);
			ProcessExtraDestroy (bulletList[i]);
			GetBoardArray () [bulletList[i].GetPositionIndex ().x, bulletList[i].GetPositionIndex ().y].bubble = null;
			GetBubbleList ().Remove (bulletList[i]);
			RemoveBubbleTypeDictionary (bulletList[i].GetBubbleType (), 1);
			if (bulletList [i] != null) {
				Destroy (bulletList [i].gameObject);
			}
		}

		LeanTween.delayedCall ((bulletCount != 0 ? 2 : 0f), () => {
			endListener (addList);
		});
	}

	/// <summary>
	/// NINJA_BAMBOO clears its whole row; any other ninja type acts as a dagger and takes its six
	/// neighbours. Collection skips other ninjas, duplicates, and the buchaiku and question-box
	/// types. Each ninja then leaves the board, and 1 s after the last index is reached,
	/// endListener gets the list.
	/// </summary>
	public void ProcessNinja (List<Bubble> ninjaList, System.Action<List<Bubble>> endListener) {
		BoardUnit[,] board = GetBoardArray ();
		List<Bubble> addList = new List<Bubble> ();

		for (int i = 0; i < ninjaList.Count; i++) {
			if (ninjaList [i] == null) {
				// A null last entry still schedules the listener, so the call reports even when
				// the final ninja is gone.
				if (i == ninjaList.Count - 1) {
					LeanTween.delayedCall (1.0f, () => {
						endListener (addList);
					});
				}
				continue;
			}

			GameObject prefab = null;
			Vector3 position = ninjaList [i].transform.position;

			if (ninjaList [i].GetBubbleType () == BUBBLE_TYPE.NINJA_BAMBOO) {
				prefab = _ninjaBambooPrefab;
				AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.NINJA_BAMBOO);
				int py = ninjaList [i].GetPositionIndex ().y;
				List<Bubble> left = new List<Bubble> ();
				List<Bubble> right = new List<Bubble> ();
				// j runs over 0–18 of that row; slots of the wrong parity hold no bubble and are
				// skipped.
				for (int j = 0; j <= 18; j++) {
					if (board [j, py].bubble != null &&
					    !addList.Exists ((Bubble bb) => {
						    return bb == board [j, py].bubble;
						}) &&
					    !ninjaList.Exists ((Bubble bb) => {
						    return bb == board [j, py].bubble;
						}) &&
					    board [j, py].bubble.GetBubbleType () != BUBBLE_TYPE.BUCHAIKU &&
					    board [j, py].bubble.GetBubbleType () != BUBBLE_TYPE.QUESTION_BOX &&
					    board [j, py].bubble.GetBubbleType () != BUBBLE_TYPE.QUESTION_BOX_CHILD) {
								
						if (board [j, py].bubble.GetPositionIndex ().x < ninjaList [i].GetPositionIndex ().x) {
							left.Add (board [j, py].bubble);
						} else {
							right.Add (board [j, py].bubble);
						}
					} 
				}

				// Both sides are sorted outward from the ninja and then interleaved nearest first.
				// Left x {2, 6} and right x {10, 14} around a ninja at 8 give 6, 10, 2, 14.
				left.Sort (delegate (Bubble a, Bubble b) {
					return b.GetPositionIndex ().x.CompareTo (a.GetPositionIndex ().x);
				});
				right.Sort (delegate (Bubble a, Bubble b) {
					return a.GetPositionIndex ().x.CompareTo (b.GetPositionIndex ().x);
				});

				int max = right.Count;
				if (left.Count > right.Count) {
					max = left.Count;
				}

				for (int j = 0; j < max; j++) {
					if (left.Count > j) {
						addList.Add (left [j]);

					}

					if (right.Count > j) {
						addList.Add (right [j]);
						
					}
				}

				ProcessNinjaBambooEffect (position, left, right);
			} else {
				prefab = _ninjaDaggerPrefab;
				AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.NINJA_DAGGER);
				Point pt = ninjaList [i].GetPositionIndex ();
				List<Point> explorerList = new List<Point> ();

				// Dagger targets: x ± 2 in the same row and x ± 1 in the rows above and below.
				explorerList.Add (new Point (pt.x - 1, pt.y + 1));
				explorerList.Add (new Point (pt.x + 1, pt.y + 1));
				explorerList.Add (new Point (pt.x + 2, pt.y));
				explorerList.Add (new Point (pt.x + 1, pt.y - 1));
				explorerList.Add (new Point (pt.x - 1, pt.y - 1));
				explorerList.Add (new Point (pt.x - 2, pt.y));
				int topEnableIndex = PlayManager.GetSharedInstance ().GetUIController ().GetEnableTopIndex ();

				for (int j = 0; j < explorerList.Count; j++) {
					// Rejects cells off the board (x 0–18, y 0 to topEnableIndex inclusive), other
					// ninjas, empty cells, bubbles already taken, and the buchaiku and
					// question-box types. The bounds tests come first, and || stops at the first
					// true test, so the board is indexed only in range.
					if (explorerList [j].x < 0 ||
						explorerList [j].x > 18 ||
						explorerList [j].y < 0 ||
						explorerList [j].y > topEnableIndex ||
						ninjaList.Exists ((Bubble bb) => {
							return bb == board [explorerList [j].x, explorerList [j].y].bubble;
						}) || 
						board [explorerList [j].x, explorerList [j].y].bubble == null || 
						addList.Exists ((Bubble bb) => {
							return bb == board [explorerList [j].x, explorerList [j].y].bubble;
						}) ||
						board [explorerList [j].x, explorerList [j].y].bubble.GetBubbleType () == BUBBLE_TYPE.BUCHAIKU ||
						board [explorerList [j].x, explorerList [j].y].bubble.GetBubbleType () == BUBBLE_TYPE.QUESTION_BOX ||
						board [explorerList [j].x, explorerList [j].y].bubble.GetBubbleType () == BUBBLE_TYPE.QUESTION_BOX_CHILD) {
						continue;
					}

					addList.Add (board [explorerList [j].x, explorerList [j].y].bubble);
					// Bursts follow the neighbour order, 0.2 s apart.
					DelayDestroyParticle (j * 0.2f, board [explorerList [j].x, explorerList [j].y].bubble);
				}
			}

			GameObject effect = Instantiate (prefab, transform);
			effect.transform.position = board [ninjaList [i].GetPositionIndex ().x, ninjaList [i].GetPositionIndex ().y].position;

			// addList is one shared object, so bubbles added for any ninja in this call are in it
			// when the listener fires.
			if (i == ninjaList.Count - 1) {
				LeanTween.delayedCall (1.0f, () => {
					endListener (addList);
				});
			}

			// The ninja effect is removed after 1.667 s, while the ninja bubble leaves the board
			// now.
			DelayDestroy (effect, 1.667f);
			ProcessExtraDestroy (ninjaList [i]);
			GetBoardArray () [ninjaList [i].GetPositionIndex ().x, ninjaList [i].GetPositionIndex ().y].bubble = null;
			GetBubbleList ().Remove (ninjaList [i]);
			RemoveBubbleTypeDictionary (ninjaList [i].GetBubbleType (), 1);
			if (ninjaList [i] != null) {
				Destroy (ninjaList [i].gameObject);
			}
		}
	}

	/// <summary>
	/// Korocke stages only: a bubble on the roof row releases the korocke above it, found by name
	/// as column slot x / 2 (x = 7 gives "3"). Returns true when one was found and set to pop in
	/// 0.2 s.
	/// </summary>
	private bool ProcessExtraDestroy (Bubble bubble) {
		if (IsKorocke ()) {
			if (bubble.GetPositionIndex ().y == GetRoofIndex ()) {
				List<Bubble> korockeList = GetKorockeList ();
				for (int j = korockeList.Count - 1; j >= 0; j--) {
					if (korockeList [j].name == (bubble.GetPositionIndex ().x / 2).ToString ()) {
						float delayTime = 0.2f;
						DestroyBubblesKorocke (korockeList [j], delayTime);
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Destroys go after delay and then runs endListener if one was given.
	/// </summary>
	private void DelayDestroy (GameObject go, float delay, System.Action endListener = null) {
		LeanTween.delayedCall (delay, () => {
			Destroy (go);
			if (endListener != null) {
				endListener ();
			}
		});
	}

	/// <summary>
	/// Sends one bee per position to a target and gives endListener the bubbles the bees will
	/// clear, after the last bee lands. Candidates are all board bubbles except those matching,
	/// dropping or ninja this turn, those at or above topEnableIndex, and the buchaiku and
	/// question-box types; the candidates are shuffled. Each bee takes a HONEYCOMB first, otherwise
	/// the next shuffled bubble, and flies to (0, 5) when none is left.
	/// </summary>
	public void ProcessBeeCat (List<Vector3> beePositionList, List<Bubble> matchingList, List<Bubble> dropList, List<Bubble> ninjaList, System.Action<List<Bubble>> endListener) {
		NLOG.Nlog ("BoardController", "ProcessBeeCat", "beePositionList.Count");

		// Works on a copy, so the removals here leave the board list unchanged.
		List<Bubble> bubbles = new List<Bubble> (GetBubbleList ());

		for (int i = bubbles.Count - 1; i >= 0; i--) {
			if (matchingList.Count > 0) {
				Bubble find = matchingList.Find ((Bubble bb) => {
					return bb == bubbles [i];
				});

				if (find != null) {
					bubbles.Remove (find);
					continue;
				}
			}

			if (dropList != null && dropList.Count > 0) {
				Bubble find = dropList.Find ((Bubble bb) => {
					return bb == bubbles [i];
				});

				if (find != null) {
					bubbles.Remove (find);
					continue;
				}
			}

			if (bubbles [i].GetPositionIndex ().y >= PlayManager.GetSharedInstance ().GetUIController ().GetEnableTopIndex () ||
				bubbles[i].GetBubbleType () == BUBBLE_TYPE.BUCHAIKU ||
				bubbles[i].GetBubbleType () == BUBBLE_TYPE.QUESTION_BOX ||
				bubbles[i].GetBubbleType () == BUBBLE_TYPE.QUESTION_BOX_CHILD) {
				bubbles.RemoveAt (i);
				continue;
			}

			if (ninjaList.Count > 0) {
				Bubble find = ninjaList.Find ((Bubble bb) => {
					return bb == bubbles [i];
				});

				if (find != null) {
					bubbles.Remove (find);
					continue;
				}
			}
		}

		// Shuffles with bubbles.Count random pair swaps.
		for (int i = 0; i < bubbles.Count; i++) {
			int head = Random.Range (0, bubbles.Count);
			int tail = Random.Range (0, bubbles.Count);
			if (head != tail) {
				Bubble swap = bubbles [head];
				bubbles [head] = bubbles [tail];
				bubbles [tail] = swap;
			}
		}

		List<Bubble> addList = new List<Bubble> ();
		for (int i = 0; i < beePositionList.Count; i++) {
			GameObject beeCat = Instantiate (_beeCatPrefab, transform);
			beeCat.transform.position = beePositionList [i];
			BeeCat bee = beeCat.GetComponent<BeeCat> ();
			bee.Play (BeeCat.ANIMATION_STATE.SHOW);

			Bubble target = null;
			if (bubbles.Count > 0) {
				Bubble findHoney = bubbles.Find ((Bubble bb) => {
					return bb.GetBubbleType () == BUBBLE_TYPE.HONEYCOMB;
				});

				Bubble findempty = bubbles.Find ((Bubble bb) => {
					return bb.GetBubbleType () == BUBBLE_TYPE.EMPTY;
				});

				if (findHoney != null) {
					target = findHoney;
					bubbles.Remove (target);
				} else {
					target = bubbles [0];
					bubbles.RemoveAt (0);
				}
			} 


			Vector3 pos = new Vector3 (0, 5);
			if (target != null) {
				pos = target.transform.position;
				if (!addList.Exists ((Bubble bb) => {
					return bb == target;
				})) {
					// If FindExplosionList returns three or more bubbles for the target, all of
					// them are added unless that list's first bubble is already in addList;
					// otherwise only the target is added.
					List<Bubble> chain = PlayManager.GetSharedInstance ().GetMoveCollisionProcess ().FindExplosionList (target);
					if (chain.Count >= 3) {
						if (!addList.Exists ((Bubble bb) => {return bb == chain[0];}))  {
							addList.AddRange (chain);
						}
					} else {
						addList.Add (target);
					}
				}
			}


			// Only the last bee's landing calls endListener, so it runs once.
			if (i == beePositionList.Count - 1) {
				bee.Move (pos, () => {
					endListener (addList);
				});
			} else {
				bee.Move (pos, null);
			}

		}
	}

	public void NothingSkillBomb () {
		Bubble shotBubble = GetShotBubble ();
		Destroy (shotBubble.gameObject);
		SetShotBubble (null);
	}

	/// <summary>
	/// Each dark cloud at or below topEnableIndex spreads one new cloud. It finds a connected group
	/// of cloud-covered cells around itself, gathers the uncovered bubbles next to that group,
	/// shuffles them and takes the first one not already chosen this turn. New clouds grow from
	/// scale 0 to 1 between 0.5 s and 1 s, and all clouds are then re-layered.
	/// </summary>
	private void ActDarkCloud () {
		List<Bubble> darkCloudList = GetCloudList ().FindAll ((Bubble bb) => {
			return bb.GetBubbleType () == BUBBLE_TYPE.DARK_CLOUD;
		});

		BoardUnit[,] board = GetBoardArray ();

		List<Bubble> list = new List<Bubble> ();

		int topEnableIndex = PlayManager.GetSharedInstance ().GetUIController ().GetEnableTopIndex ();

		for (int i = 0; i < darkCloudList.Count; i++) {
			if (darkCloudList [i].GetPositionIndex ().y > topEnableIndex) {
				continue;
			}

			Point pt = darkCloudList [i].GetPositionIndex ();
			List<Point> explorer = new List<Point> ();
			// The search starts from the cloud's own cell and its six neighbours. exploredList is
			// shared across these starts, so a connected group is collected only once, and
			// targetList keeps the last non-empty group found.
			explorer.Add (new Point (pt.x - 1, pt.y + 1));
			explorer.Add (new Point (pt.x + 1, pt.y + 1));
			explorer.Add (new Point (pt.x - 2, pt.y));
			explorer.Add (new Point (pt.x, pt.y));
			explorer.Add (new Point (pt.x + 2, pt.y));
			explorer.Add (new Point (pt.x - 1, pt.y - 1));
			explorer.Add (new Point (pt.x + 1, pt.y - 1));

			List<Point> targetList = new List<Point> ();
			List<Point> exploredList = new List<Point> ();

			for (int j = 0; j < explorer.Count; j++) {
				List<Point> chain = new List<Point> ();
				ExploreChainCloudBubbles (exploredList, chain, explorer [j]);

				if (chain.Count > 0) {
					targetList = chain;
				}
			}

			List<Bubble> candidates = new List<Bubble> ();
			for (int j = 0; j < targetList.Count; j++) {
				List<Bubble> candidate = GetChainCloudTargetBubbles (targetList [j]);

				if (candidate.Count > 0) {
					for (int k = 0; k < candidate.Count; k++) {
						
						if (!candidates.Exists ((Bubble bb) => {
							return bb == candidate [k];
						})) {
							candidates.Add (candidate [k]);
						}
					}
				}
			}

			candidates = ShuffleList (candidates);


			for (int j = 0; j < candidates.Count; j++) {
				if (!list.Exists ((Bubble bb) => {
					return bb == candidates [j];
				})) {
					list.Add (candidates [j]);
					break;
				}
			}

		}

		for (int i = 0; i < list.Count; i++) {
			Bubble newCloud = GenerateBubble (list [i].GetPositionIndex (), BUBBLE_TYPE.CLOUD);
			newCloud.transform.localScale = Vector3.zero;

			LeanTween.delayedCall (0.5f, () => {
				LeanTween.scale (newCloud.gameObject, Vector3.one, 0.5f);
			});

		}

		// Sorts higher rows first, then left to right, so the sortingOrder of i + 21 makes clouds
		// on lower rows draw over higher ones.
		GetCloudList ().Sort (delegate (Bubble a, Bubble b) {
			if (a.GetPositionIndex ().y == b.GetPositionIndex ().y) {
				return a.GetPositionIndex ().x.CompareTo (b.GetPositionIndex ().x);
			} else {
				return b.GetPositionIndex ().y.CompareTo (a.GetPositionIndex ().y);
			}
		});

		for (int i = 0; i < GetCloudList ().Count; i++) {
			GetCloudList () [i].GetComponent<SpriteRenderer> ().sortingOrder = i + 21;
		}

	}

	/// <summary>
	/// Shuffles in place by swapping each position with a random one, and returns the same list.
	/// </summary>
	private List<Bubble> ShuffleList (List<Bubble> bubbles) {
		for (int i = 0; i < bubbles.Count; i++) {
			int k = Random.Range (0, bubbles.Count);
			Bubble b = bubbles [k];
			bubbles [k] = bubbles [i];
			bubbles [i] = b;
		}

		return bubbles;
	}

	/// <summary>
	/// Returns the occupied, cloud-free neighbours of pt within x 0–18 and rows from 0 up to both
	/// the roof and topEnable.
	/// </summary>
	private List<Bubble> GetChainCloudTargetBubbles (Point pt) {
		BoardUnit[,] board = GetBoardArray ();
		int roof = GetRoofIndex();
		int topEnable = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
		List<Point> explorerList = new List<Point> ();
		explorerList.Add (new Point (pt.x - 1, pt.y + 1));
		explorerList.Add (new Point (pt.x + 1, pt.y + 1));
		explorerList.Add (new Point (pt.x - 2, pt.y));
		explorerList.Add (new Point (pt.x + 2, pt.y));
		explorerList.Add (new Point (pt.x - 1, pt.y - 1));
		explorerList.Add (new Point (pt.x + 1, pt.y - 1));

		List<Bubble> candidates = new List<Bubble> ();

		for (int i = 0; i < explorerList.Count; i++) {
			pt = explorerList [i];

			// index boundary
			if (pt.x < 0 ||
				pt.x > 18 ||
				pt.y < 0 ||
				pt.y > roof ||
				pt.y > topEnable ||
				board [pt.x, pt.y].bubble == null ||
				board[pt.x, pt.y].bubble.GetCloud () != null) {
				continue;
			}

			candidates.Add (board [pt.x, pt.y].bubble);
		}

		return candidates;
	}

	/// <summary>
	/// Depth-first flood fill over cloud-covered cells. Each in-range cell that holds a bubble with
	/// a cloud and has not been explored is added to both lists, and its six neighbours are
	/// visited. aloneList collects this one group, and exploredList is shared with the caller so
	/// cells are not revisited.
	/// </summary>
	private void ExploreChainCloudBubbles (List<Point> exploredList, List<Point> aloneList, Point pt) {
		BoardUnit[,] board = GetBoardArray ();
		int roof = GetRoofIndex ();

		int topEnableIndex = PlayManager.GetSharedInstance ().GetUIController ().GetEnableTopIndex ();

		if (pt.x < 0 ||
			pt.x > 18 ||
			pt.y < 0 ||
			pt.y > roof ||
			pt.y > topEnableIndex ||
			board [pt.x, pt.y].bubble == null ||
			exploredList.Exists ((Point item) => {
				return item.x == pt.x && item.y == pt.y;
			}) ||
			board [pt.x, pt.y].bubble.GetCloud () == null) {
			return;
		}
			
		exploredList.Add (pt);
		aloneList.Add (pt);

		Point[] explorer = new Point[] {
			new Point (pt.x - 1, pt.y + 1),
			new Point (pt.x + 1, pt.y + 1),
			new Point (pt.x - 2, pt.y),
			new Point (pt.x + 2, pt.y),
			new Point (pt.x - 1, pt.y - 1),
			new Point (pt.x + 1, pt.y - 1)
		};

		for (int i = 0; i < explorer.Length; i++) {
			ExploreChainCloudBubbles (exploredList, aloneList, explorer [i]);
		}
	}

	/// <summary>
	/// End-of-turn step. Dark clouds spread and bullets turn first; the rest waits for the cameleon
	/// recolour listener. In that listener, play and swap are locked, a sub bubble whose colour is
	/// no longer dealt is redrawn, and the launcher is refilled. With shots left, the sub swaps in,
	/// or on the last shot with no sub a new shot appears, and play, the turn-end listener and, 0.9
	/// s later, swapping are re-enabled. Finally floor and roof are rescanned and ModificationBoard
	/// scrolls the board.
	/// </summary>
	public void PushBubble () {
		NLOG.Nlog ("BoardController", "PushBubble", "[SHOT] PUSH BUBBLE ");
		if (GetCloudList().Exists ((Bubble bb) => { return bb.GetBubbleType() == BUBBLE_TYPE.DARK_CLOUD; })) {
			ActDarkCloud ();	
		}

		ProcessBulletChange (() => {
			
		});

		ProcessCameleonChange (() => {
			PlayManager.GetSharedInstance ().SetIsPlayable (false);

			PlayManager.GetSharedInstance ().SetIsSwapAble (false);

			// A sub bubble is redrawn when its type is not among the colours GetRandomTypeSeed
			// still allows, unless it is a SKILL_BOMB.
			if (GetSubBubble () != null &&
			    GetSubBubble ().GetBubbleType () != BUBBLE_TYPE.SKILL_BOMB &&
			    GetRandomTypeSeed ().FindAll ((int sd) => { return sd == (int)GetSubBubble ().GetBubbleType (); }).Count == 0) {

				ChangeSubBubble ();
			}

			// Switches to the last-shots music once the play count is 5 or less, but only from the
			// normal game track.
			if (PlayManager.GetSharedInstance ().GetMissionScoreProcess ().GetPlayCount () <= 5 &&
				AudioPlayManager.GetSharedInstance ().GetLastBGMType () == BGMType.GAME) {
				AudioPlayManager.GetSharedInstance ().PlayBGM (BGMType.GMAE_LAST5, true);
			}


			if (PlayManager.GetSharedInstance ().GetMissionScoreProcess ().GetPlayCount () > 0) {

				// A water item shot is destroyed here; a samesame shot is only unlinked from the
				// launcher.
				if (GetShotBubble () != null && GetShotBubble ().GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_WARTER) {
					Destroy (GetShotBubble ().gameObject);
					SetShotBubble (null);
				}

				if (GetShotBubble () != null && GetShotBubble ().GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_SAMESAME) {
					SetShotBubble (null);
				}

				if (GetSubBubble () != null) {
					GetSubBubble ().gameObject.SetActive (true);
				}

				// On the last shot with no sub there is nothing to swap in, so a fresh shot is
				// made directly and play resumes at once.
				if (PlayManager.GetSharedInstance ().GetMissionScoreProcess ().GetPlayCount () == 1 && GetSubBubble () == null) {
					AddShotBubble ();

					PlayManager.GetSharedInstance ().SetIsPlayable (true);
					BroadcastTurnEnd ();
				} else {
					SwapBubble (() => {

						AddSubBubble ();
						float swapDelay = 0.9f;
						PlayManager.GetSharedInstance ().SetIsPlayable (true);
						BroadcastTurnEnd ();
						LeanTween.delayedCall (swapDelay, () => {
						PlayManager.GetSharedInstance ().SetIsSwapAble (true);
						});
					});
				}


			} else {
				BroadcastTurnEnd ();
			}

			// An empty board sets the floor to row 8 before scrolling, and the roof keeps its
			// value.
			if (GetBubbleList ().Count == 0) {
				SetFloorIndex (8);
				ModificationBoard ();
			} else {
				SetFloorIndex (13);
				SetRoofIndex (0);
				BoardUnit[,] board = GetBoardArray ();

				// Rescans starting from floor 13 and roof 0, so floor becomes the lowest occupied
				// row and roof the highest; bubbles on rows 4–9 give floor 4 and roof 9.
				for (int j = 0; j < 100; j++) {
					for (int i = 0; i < 20; i++) {
						if (board [i, j].bubble == null) {
							continue; 
						}

						if (GetFloorIndex () > j) {
							SetFloorIndex (j);
						}
						if (GetRoofIndex () < j) {
							SetRoofIndex (j);
						}
					}
				}

				ModificationBoard ();
			}
		});
	}

	/// <summary>
	/// Lists the colours 0–4 that may be dealt: those still on the board plus those whose
	/// missionRemainCount at the same index is above 0. The list is in ascending order, which
	/// GetRandomType relies on to line up weights with colours.
	/// </summary>
	private List<int> GetRandomTypeSeed () {
		List<int> randomTypeSeed = new List<int> ();
		
		Dictionary<BUBBLE_TYPE, int> flagDictionary = new Dictionary<BUBBLE_TYPE, int> ();
		for (int i = 0; i < 5; i++) {
			flagDictionary.Add ((BUBBLE_TYPE)i, 0);
		}

		// Only the first five entries of missionRemainCount are read, one per colour index.
		int[] remain = PlayManager.GetSharedInstance ().GetMissionScoreProcess ().GetMission ().missionRemainCount;
		for (int i = 0; i < remain.Length; i++) {
			if (i >= 5) {
				break;
			}

			if (remain [i] > 0 && flagDictionary.ContainsKey ((BUBBLE_TYPE)i)) {
				flagDictionary [(BUBBLE_TYPE)i]++;
			}
		}

		Dictionary<BUBBLE_TYPE, int> countDictionary = GetBubbleDictionary ();
		for (int i = 0; i < 5; i++) {
			if (countDictionary [(BUBBLE_TYPE)i] > 0 || flagDictionary [(BUBBLE_TYPE)i] > 0) {
				randomTypeSeed.Add (i);
			}
		}

		return randomTypeSeed;
	}

	/// <summary>
	/// Weighted colour draw. In play (isMap false) it uses randomRatio only over the colours from
	/// GetRandomTypeSeed, damps recently picked colours, and gives an allowed colour whose weight
	/// is 0 the smallest positive weight. In map mode it uses mapRandomRatio over all five colours.
	/// AddUsedBubbleSeed records every result, and when the weights sum to zero a uniform colour
	/// 0–4 is returned.
	/// </summary>
	private BUBBLE_TYPE GetRandomType (bool isMap = false) {
		List<int> randomTypeSeed = new List<int> ();

		if (!isMap) {
			randomTypeSeed = GetRandomTypeSeed ();
		}	

		int sum = 0;
		List<int> ratioList = new List<int> ();

		int[] ratio = new int[5];
		if (!isMap) {
			// CopyTo fills a fresh array, so the damping below leaves the map data's weights
			// unchanged.
			PlayManager.GetSharedInstance ().GetMapData ().randomRatio.CopyTo (ratio, 0);
		} else {
			PlayManager.GetSharedInstance ().GetMapData ().mapRandomRatio.CopyTo (ratio, 0);
		}
		// minRatio becomes the smallest positive weight before damping, or stays 100000 if there
		// is none.
		int minRatio = 100000;
		for (int i = 0; i < 5; i++) {
			if (ratio [i] > 0 && minRatio > ratio [i]) {
				minRatio = ratio [i];
			}
		}

		// Recency damping: k is the colour's last position in the history, and its weight is
		// scaled by (ratioCount − k) / ratioCount using integer division. With ratioCount 3 and
		// weight 30, k = 2 (the latest) gives 10 and k = 0 gives 30. A colour missing from the
		// history (k = −1) keeps its weight.
		if (!isMap) {
			for (int i = 0; i < 5; i++) {
				int k = GetUsedBubbleSeed ().FindLastIndex ((BUBBLE_TYPE bt) => {
					return (int)bt == i;
				});
				if (k != -1) {
					ratio [i] *= (GetRatioCount () - k);
					ratio [i] /= (GetRatioCount ());
				}
			}
		}

		// ratioList holds one entry per allowed colour in ascending order, so list index i matches
		// randomTypeSeed[i].
		for (int i = 0; i < 5; i++) {
			if (!isMap) {
				if (randomTypeSeed.Exists ((int se) => { return se == i; })) {
					if (ratio [i] != 0) {
						ratioList.Add (ratio [i]);
						sum += ratio [i];
					} else {
						// An allowed colour whose weight is zero, including one damped to zero,
						// still gets minRatio; weight 1 with ratioCount 3 and k = 2 damps to 0.
						ratioList.Add (minRatio);
						sum += minRatio;
					}
				}
			} else {
				ratioList.Add (ratio [i]);
				sum += ratio [i];
			}
		}

		// select runs from 0 to sum − 1, and the first running total above it wins: weights {4, 6}
		// with select 5 give totals 4, 10, so the second colour is picked.
		int select = UnityEngine.Random.Range (0, sum);
		int sum2 = 0;
		for (int i = 0; i < ratioList.Count; i++) {
			sum2 += ratioList [i];
			if (select < sum2) {
				if (!isMap) {
					AddUsedBubbleSeed ((BUBBLE_TYPE)randomTypeSeed [i]);
					return (BUBBLE_TYPE)randomTypeSeed [i];
				} else {
					AddUsedBubbleSeed ((BUBBLE_TYPE)i);
					return (BUBBLE_TYPE)i;
				}
			}
		}

		// Reached only when no running total exceeds select, for example when sum is 0.
		BUBBLE_TYPE random = (BUBBLE_TYPE)UnityEngine.Random.Range (0, 5);

		AddUsedBubbleSeed (random);

		return random;
	}

	/// <summary>
	/// Appends to the history and drops the oldest entry once it holds ratioCount or more, so after
	/// ModificationSeedRatio has filled it, its length stays at ratioCount. With ratioCount 0 every
	/// entry is dropped at once, so k stays −1 and the damping step never divides.
	/// </summary>
	private void AddUsedBubbleSeed (BUBBLE_TYPE type) {
		GetUsedBubbleSeed ().Add (type);

		if (GetUsedBubbleSeed ().Count >= GetRatioCount ()) {
			GetUsedBubbleSeed ().RemoveAt (0);
		}
	}

	/// <summary>
	/// Loads a new shot bubble at the shot point unless one is already there. Its type comes from
	/// the front of the map's seed queue, where a RANDOM entry means a weighted draw, or from a
	/// weighted draw once the queue is empty. The collider is removed, and the aim display and the
	/// saved colour are set from the result.
	/// </summary>
	public void AddShotBubble () {
		if (GetShotBubble () != null) {
			return;
		}
		GameObject obj = Instantiate (_bubblePrefab, GetShotPoint ());
		obj.transform.localPosition = Vector3.zero;
		Destroy (obj.GetComponent<CircleCollider2D> ());
		Bubble bubble = obj.GetComponent<Bubble> ();
		if (GetBubbleSeed ().Count > 0) {
			if (GetBubbleSeed () [0] != BUBBLE_TYPE.RANDOM) {
				AddUsedBubbleSeed (GetBubbleSeed () [0]);
				bubble.SetType (GetBubbleSeed () [0]);
			} else {
				bubble.SetType (GetRandomType ());
			}
			GetBubbleSeed ().RemoveAt (0);
		} else {
			bubble.SetType (GetRandomType ());
		}
		SetShotBubble (bubble);
		PlayManager.GetSharedInstance().GetAimController().UpdateTexture(bubble);

		Instantiate (_shotSubBubbleBackground, bubble.transform);
		SetOldShotBubbleType (bubble.GetBubbleType ());
	}

	/// <summary>
	/// Loads the next bubble, or empties the sub slot when at most one shot is left. It takes its
	/// type the same way as AddShotBubble. It then rises from one unit below the sub point while
	/// fading in over 0.75 s, swaps its wrap for a burst that is removed after 2 s, dips 0.05 and
	/// back, and starts the idle bob.
	/// </summary>
	public void AddSubBubble () {
		if (PlayManager.GetSharedInstance ().GetMissionScoreProcess ().GetPlayCount () <= 1) {
			SetSubBubble (null);
			return;
		}
		GameObject obj = Instantiate (_bubblePrefab, GetSubPoint ());
		obj.transform.localPosition = Vector3.zero;
		Destroy (obj.GetComponent<CircleCollider2D> ());
		Bubble bubble = obj.GetComponent<Bubble> ();
		if (GetBubbleSeed ().Count > 0) {
			if (GetBubbleSeed () [0] != BUBBLE_TYPE.RANDOM) {
				AddUsedBubbleSeed (GetBubbleSeed () [0]);
				bubble.SetType (GetBubbleSeed () [0]);
			} else {
				bubble.SetType (GetRandomType ());
			}
			GetBubbleSeed ().RemoveAt (0);
		} else {
			bubble.SetType (GetRandomType ());
		}
		SetSubBubble (bubble);
		bubble.transform.localPosition = new Vector3 (0, -1);
		bubble.GetComponent<SpriteRenderer> ().color = new Color (1, 1, 1, 0);
		Instantiate (_shotSubBubbleBackground, bubble.transform);
		GameObject wrap = Instantiate(_subBubbleWrap, bubble.transform);
		LeanTween.moveY (bubble.gameObject, GetSubPoint ().position.y, 0.75f).setOnComplete (() => {
			Destroy (wrap);
			GameObject wrapEffect = Instantiate(_subBubbleExplosionWrap, bubble.transform);
			LeanTween.delayedCall (2f, () => {
				Destroy (wrapEffect);
			});
			LeanTween.moveY (bubble.gameObject, GetSubPoint ().position.y - 0.05f, 0.12083333f).setOnComplete (() => {
				LeanTween.moveY (bubble.gameObject, GetSubPoint ().position.y, 0.12083333f).setOnComplete (() => {
					SubShotBubbleIdleTween (bubble);
				});
			});
		});
		LeanTween.alpha (bubble.gameObject, 1, 0.75f);
	}


	/// <summary>
	/// Endless idle bob: 0.05 down over 0.5 s, then 0.05 up in OnIdleHalf, after which OnIdleEnd
	/// starts again. iTween calls these by name on this GameObject, so the method names must match
	/// the strings, and iTween.Stop in Shot or SwapBubble ends the loop.
	/// </summary>
	private void SubShotBubbleIdleTween (Bubble bubble) {
		Hashtable ht = new Hashtable ();
		ht.Add ("y", -0.05f);
		ht.Add ("time", 0.5f);
		ht.Add ("easetype", iTween.EaseType.linear);
		ht.Add ("oncomplete", "OnIdleHalf");
		ht.Add ("oncompletetarget", this.gameObject);
		ht.Add ("oncompleteparams", bubble);
		iTween.MoveBy (bubble.gameObject, ht);
	}

	public void OnIdleHalf (object obj) {
		Bubble bubble = (Bubble)obj;
		Hashtable ht = new Hashtable ();
		ht.Add ("y", 0.05f);
		ht.Add ("time", 0.5f);
		ht.Add ("easetype", iTween.EaseType.linear);
		ht.Add ("oncomplete", "OnIdleEnd");
		ht.Add ("oncompletetarget", this.gameObject);
		ht.Add ("oncompleteparams", bubble);
		iTween.MoveBy (bubble.gameObject, ht);
	}

	public void OnIdleEnd (object obj) {
		Bubble bubble = (Bubble)obj;
		SubShotBubbleIdleTween (bubble);
	}

	/// <summary>
	/// Coroutine: after delay, queues the NextBubbleIdle clip on the effect's Animation.
	/// </summary>
	private IEnumerator DelayChangeAnimationIdle (GameObject effect, float delay) {
		yield return new WaitForSeconds (delay);
		effect.GetComponent<Animation> ().PlayQueued ("NextBubbleIdle");
	}



	/// <summary>
	/// Depth-limited search over occupied cells. It returns length when the cell holds two. It
	/// returns 10 when the cell holds one, when length is over 2, or when no occupied in-range
	/// neighbour exists. Otherwise it returns the smallest of its neighbours' results at length +
	/// 1.
	/// </summary>
	int ExploreBetweenLengthRecursive (Bubble one, Bubble two, Point pt, int length) {
		BoardUnit[,] board = GetBoardArray ();

		if (board [pt.x, pt.y].bubble == two) {
			// last
			return length;
		}

		if (board [pt.x, pt.y].bubble == one) {
			// loop
			return 10;
		}

		if (length > 2) {
			return 10;
		}

		List<Point> explorerList = new List<Point> ();
		explorerList.Add (new Point (pt.x - 1, pt.y + 1));
		explorerList.Add (new Point (pt.x + 1, pt.y + 1));
		explorerList.Add (new Point (pt.x - 2, pt.y));
		explorerList.Add (new Point (pt.x + 2, pt.y));
		explorerList.Add (new Point (pt.x - 1, pt.y - 1));
		explorerList.Add (new Point (pt.x + 1, pt.y - 1));

		List<int> list = new List<int> ();

		int topEnableIndex = PlayManager.GetSharedInstance ().GetUIController ().GetEnableTopIndex ();

		for (int i = 0; i < explorerList.Count; i++) {
			pt = explorerList [i];

			// index boundary
			if (pt.x < 0 ||
				pt.x > 18 ||
				pt.y < 0 ||
				pt.y > GetRoofIndex () ||
				pt.y > topEnableIndex ||
				board [pt.x, pt.y].bubble == null) {
				continue;
			}

			int result = ExploreBetweenLengthRecursive (one, two, pt, length + 1);
			list.Add (result);
		}

		if (list.Count > 0) {
			list.Sort (delegate (int a, int b) {
				return a.CompareTo (b);
			});
			length = list [0];

			return length;
		} else {
			return 10;
		}
	}


	/// <summary>
	/// Starts the search at one's own cell with length 0.
	/// </summary>
	int ExploreBetweenLength (Bubble one, Bubble two) {
		Point pt = one.GetPositionIndex ();

		return ExploreBetweenLengthRecursive (one, two, pt, 0);
	}

	/// <summary>
	/// Nudges nearby bubbles when a shot lands. The six neighbours move 0.2 units at once, and the
	/// twelve cells two steps out move 0.1 after 0.025 s; each goes out and back over 0.1 s. The
	/// push is the unit vector away from the landed bubble plus the shot direction from
	/// MoveCollisionProcess.
	/// </summary>
	private void AttachEffect (Bubble bubble) {
		Point pt = bubble.GetPositionIndex ();
		BoardUnit[,] board = GetBoardArray ();
		List<Point> explorerList = new List<Point> ();
		Vector2 facingDirection = PlayManager.GetSharedInstance ().GetMoveCollisionProcess ().GetDirection ();

		explorerList.Add (new Point (pt.x - 1, pt.y + 1));
		explorerList.Add (new Point (pt.x + 1, pt.y + 1));
		explorerList.Add (new Point (pt.x - 2, pt.y));
		explorerList.Add (new Point (pt.x + 2, pt.y));
		explorerList.Add (new Point (pt.x - 1, pt.y - 1));
		explorerList.Add (new Point (pt.x + 1, pt.y - 1));

		explorerList.Add (new Point (pt.x - 2, pt.y + 2));
		explorerList.Add (new Point (pt.x, pt.y + 2));
		explorerList.Add (new Point (pt.x + 2, pt.y + 2));
		explorerList.Add (new Point (pt.x - 3, pt.y + 1));
		explorerList.Add (new Point (pt.x + 3, pt.y + 1));
		explorerList.Add (new Point (pt.x - 4, pt.y));
		explorerList.Add (new Point (pt.x + 4, pt.y));
		explorerList.Add (new Point (pt.x - 3, pt.y - 1));
		explorerList.Add (new Point (pt.x + 3, pt.y - 1));
		explorerList.Add (new Point (pt.x - 2, pt.y - 2));
		explorerList.Add (new Point (pt.x, pt.y - 2));
		explorerList.Add (new Point (pt.x + 2, pt.y - 2));

		int topEnableIndex = PlayManager.GetSharedInstance ().GetUIController ().GetEnableTopIndex ();

		for (int i = 0; i < explorerList.Count; i++) {
			pt = explorerList [i];

			// index boundary
			if (pt.x < 0 ||
				pt.x > 18 ||
				pt.y < 0 ||
				pt.y > GetRoofIndex () ||
				pt.y > topEnableIndex ||
				board [pt.x, pt.y].bubble == null) {
				continue;
			}

			Bubble target = board [pt.x, pt.y].bubble;

			Vector2 directionToTarget = ((target.transform.position - bubble.transform.position).normalized + (Vector3)facingDirection);

			Vector3 origin = target.transform.position;
			Vector3 to = target.transform.position + (Vector3)directionToTarget * 0.1f;

			if (i < 6) {
				to = target.transform.position + (Vector3)directionToTarget * 0.2f;
				LeanTween.move (target.gameObject, to, 0.1f).setOnComplete (() => {
					LeanTween.move (target.gameObject, origin, 0.1f);
				});
			} else {
				LeanTween.delayedCall (0.025f, () => {
					if (target != null) {
						LeanTween.move (target.gameObject, to, 0.1f).setOnComplete (() => {
							LeanTween.move (target.gameObject, origin, 0.1f);
						});
					}
				});
			}

		}
	}

	/// <summary>
	/// Places a landed shot. Rainbow, samesame and skill bombs only play their effect and are not
	/// added to the board, and the shot slot stays set here. Any other bubble takes its cell's
	/// point, is stored in the cell and the list, gets a collider of the play radius and is
	/// counted, and the shot slot is cleared.
	/// </summary>
	public void AttachBubbleAtFront (Bubble bubble) {
		bubble.transform.parent = GetBubbleBoard ();
		AttachEffect (bubble);

		if (bubble.GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_RAINBOW) {
			GameObject explosionRainbow = Instantiate (_rainbowItemExplosionEffect, transform);
			explosionRainbow.transform.position = bubble.transform.position;
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.ITEM_RAINBOW);

			LeanTween.delayedCall (1.3f, () => {
				LeanTween.alpha (explosionRainbow, 0f, 0.3f).setOnComplete (() => {
					Destroy (explosionRainbow);
				});
			});

		} else if (bubble.GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_SAMESAME) {
			AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.ITEM_COLOR);
		} else if (bubble.GetBubbleType () == BUBBLE_TYPE.SKILL_BOMB) {
			GameObject explosionSkill = Instantiate (_skillExplosionEffect, transform);
			explosionSkill.transform.position = bubble.transform.position;
			bubble.gameObject.SetActive (false);

			// The skill explosion scales 1.4 → 0.7 → 1.0, then fades out over 0.1 s and is
			// destroyed.
			LeanTween.scale (explosionSkill, Vector3.one * 1.4f, 0.1f).setOnComplete (() => {
				LeanTween.scale (explosionSkill, Vector3.one * 0.7f, 0.1f).setOnComplete (() => {
					LeanTween.scale (explosionSkill, Vector3.one * 1.0f, 0.3f).setOnComplete (() => {
						LeanTween.alpha (explosionSkill, 0f, 0.1f).setOnComplete (() => {
							Destroy (explosionSkill);
						});
					});
				});
			});
		} else {
			GetBubbleList ().Add (bubble);
			bubble.SetPositionIndex (GetBoardArray () [bubble.GetPositionIndex ().x, bubble.GetPositionIndex ().y].point);
			GetBoardArray () [bubble.GetPositionIndex ().x, bubble.GetPositionIndex ().y].bubble = bubble;
			bubble.gameObject.AddComponent<CircleCollider2D> ().radius = PlayManager.GetSharedInstance ().GetBubbleRadius ();
			NLOG.Nlog ("BoardController", "AttachBubbleAtFront", "[SHOT] Attach point " + bubble.GetPositionIndex ().x + " " + bubble.GetPositionIndex ().y);
			AddBubbleTypeDictionary (bubble.GetBubbleType (), 1);
			SetShotBubble (null);
		}
	}

	/// <summary>
	/// Fades a bubble's cloud out over 0.5 s, then drops it from the list and destroys it through
	/// its host.
	/// </summary>
	private void ProcessMatchingCloudDestroy (Bubble bubble) {
		LeanTween.alpha (bubble.GetCloud ().gameObject, 0, 0.5f).setOnComplete (() => {
			GetCloudList ().Remove (bubble.GetCloud ());
			bubble.DestroyCloud ();
		});
	}

	/// <summary>
	/// Pops each DUST bubble with the staggered destroy effect; the last one's timer runs
	/// endListener, and an empty list runs it at once.
	/// </summary>
	public void ProcessMatchingDust (List<Bubble> dustList, System.Action endListener) {
		if (dustList.Count == 0) {
			endListener ();
			return;
		}

		for (int i = 0; i < dustList.Count; i++) {
			EffectDestroyBubble (null, dustList [i], i, dustList.Count - 1 == i, endListener);
		}
	}

	/// <summary>
	/// Pops the cloud on each listed bubble. Only the last carries endListener, so it runs 0.15 +
	/// 0.5 s after the call.
	/// </summary>
	public void ProcessMatchingCloud (List<Bubble> hasCloudList, System.Action endListener) {

		if (hasCloudList.Count == 0) {
			endListener ();
			return;
		}
		
		for (int i = 0; i < hasCloudList.Count; i++) {
			if (i == hasCloudList.Count - 1) {
				TweenCloudExplosion (hasCloudList [i].GetCloud (), endListener);
			} else {
				TweenCloudExplosion (hasCloudList [i].GetCloud ());
			}
		}
	}

	/// <summary>
	/// Clears a matched or hit set. Each bubble leaves the board bookkeeping now; ice leaves only
	/// the ice list and its host stays in the cell. Plus bubbles fly to the play counter, and the
	/// visuals are staggered through EffectDestroyBubble. actionEnd comes from the last bubble's
	/// effect timer in the plain case, or after 1 s with a bundle or 0.8 s with a korocke, and each
	/// case adds 0.8 s when plus bubbles were hit.
	/// </summary>
	public void DestroyBubbles (Bubble seed, Bubble[] bubbles, System.Action actionEnd) {
		if (bubbles.Length == 0) {
			// An empty set ends at once, and the rest of the method then does nothing.
			actionEnd ();
		}

		bool existKorocke = false;
		bool existBundle = false;
		Bubble bundle = null;

		for (int i = 0; i < bubbles.Length; i++) {
			if (bubbles [i] != null && bubbles [i].GetBubbleType () == BUBBLE_TYPE.BUNDLE) {
				bundle = bubbles [i];
				existBundle = true;
			}
		}

		int plusCount = 0;

		int prevPlayCount = PlayManager.GetSharedInstance ().GetMissionScoreProcess ().GetPlayCount ();

		for (int i = 0; i < bubbles.Length; i++) {
			// A null last entry ends the plain case here, with the same plus delay.
			if (bubbles [i] == null) {
				if (i == bubbles.Length - 1 && !existKorocke && !existBundle) {
					float delay = 0.0f;
					if (plusCount > 0) {
						delay = 0.8f;
					}
					LeanTween.delayedCall (delay, () => {
						actionEnd ();
					});
				}
				continue;
			}

			if (bubbles [i].GetBubbleType () == BUBBLE_TYPE.ICE) {
				GetIceList ().Remove (bubbles [i]);
			} else {


				Bubble cloud = bubbles [i].GetCloud ();
				if (cloud != null) {
					GetCloudList ().Remove (cloud);
				}
				// Only non-ice bubbles give up their cell, list entry, count and collider here.
				GetBoardArray () [bubbles [i].GetPositionIndex ().x, bubbles [i].GetPositionIndex ().y].bubble = null;
				GetBubbleList ().Remove (bubbles [i]);
				RemoveBubbleTypeDictionary (bubbles [i].GetBubbleType (), 1);
				Destroy (bubbles [i].GetComponent<CircleCollider2D> ());
			}

			// PLUS_1 to PLUS_3 add 1 to 3 shots, taken from their offset to PLUS_1: PLUS_1 and
			// PLUS_3 in one set give plusCount 4, which is added to the play count 0.8 s later.
			if ((bubbles [i].GetBubbleType () == BUBBLE_TYPE.PLUS_1 || bubbles [i].GetBubbleType () == BUBBLE_TYPE.PLUS_2 || bubbles [i].GetBubbleType () == BUBBLE_TYPE.PLUS_3)) {
				int playCount = PlayManager.GetSharedInstance ().GetMissionScoreProcess ().GetPlayCount ();

				int add = (int)bubbles [i].GetBubbleType () - (int)BUBBLE_TYPE.PLUS_1 + 1;

				plusCount += add;

				GameObject plusGo = Instantiate (_plusBubbleMove, GetBubbleBoard ());
				plusGo.transform.position = bubbles [i].transform.position;
				plusGo.transform.GetComponentInChildren<SpriteRenderer> ().sprite = bubbles [i].GetComponent<SpriteRenderer> ().sprite;

				LeanTween.delayedCall (0.3f, () => {
					LeanTween.move (plusGo, new Vector2 (1.1f, -1.5f), 0.4f).setOnComplete (() => {
						LeanTween.alpha (plusGo, 0f, 0.5f).setOnComplete (() => {
							Destroy (plusGo);
						});
					});
				});

			}

			// The lambda reads existKorocke and plusCount when it fires, after this loop has
			// finished, so it sees the final values even when a korocke is found at a later index.
			EffectDestroyBubble (seed, bubbles [i], i, i == bubbles.Length - 1, () => {
				if (!existKorocke && !existBundle) {
					float delay = 0.0f;
					if (plusCount > 0) {
						delay = 0.8f;
					}
					LeanTween.delayedCall (delay, () => {
						actionEnd ();
					});
				}
			});

			if (ProcessExtraDestroy (bubbles [i])) {
				existKorocke = true;
			}
		}

		// Going from 5 or fewer shots to more than 5 switches to the normal game track.
		if (prevPlayCount <= 5 && prevPlayCount + plusCount > 5) {
			AudioPlayManager.GetSharedInstance ().PlayBGM (BGMType.GAME, true);
		}


		float plusDelay = 0.0f;
		if (plusCount > 0) {
			plusDelay = 0.8f;

			LeanTween.delayedCall (0.8f, () => {
				PlayManager.GetSharedInstance ().GetMissionScoreProcess ().SetPlayCount (PlayManager.GetSharedInstance ().GetMissionScoreProcess ().GetPlayCount () +  plusCount);
				PlayManager.GetSharedInstance ().GetUIController ().SetPlayCountText (PlayManager.GetSharedInstance ().GetMissionScoreProcess ().GetPlayCount ());
				// An empty sub slot is refilled once the new play count applies, since
				// AddSubBubble checks that count.
				if (GetSubBubble () == null) {
					AddSubBubble ();
				}
			});
		}

		if (existBundle) {
			ExpandBundle (bundle);
			if (!existKorocke) {
				LeanTween.delayedCall (1f + plusDelay, () => {
					actionEnd ();
				});
			}
		} 

		if (existKorocke) {
			LeanTween.delayedCall (0.8f + plusDelay, () => {
				actionEnd ();
			});
		}
	}

	/// <summary>
	/// Fills the bundle's own cell and its six neighbours with new random bubbles. Cells off the
	/// board (x 0–18, rows 0 to roof) and filled cells are dropped first; the bundle's own cell is
	/// free because DestroyBubbles cleared it before this call. For each target, a burst plays at
	/// the bundle, a piece flies to the target from 0.2 s, and the bubble is generated at 0.35 s.
	/// Emptiness is checked now, not when the bubble is made.
	/// </summary>
	public void ExpandBundle (Bubble bundle) {
		BoardUnit[,] board = GetBoardArray ();
		Point pt = bundle.GetPositionIndex ();
		List<Point> explorerList = new List<Point> ();

		explorerList.Add (new Point (pt.x - 1, pt.y + 1));
		explorerList.Add (new Point (pt.x + 1, pt.y + 1));
		explorerList.Add (new Point (pt.x - 2, pt.y));
		explorerList.Add (new Point (pt.x, pt.y));
		explorerList.Add (new Point (pt.x + 2, pt.y));
		explorerList.Add (new Point (pt.x - 1, pt.y - 1));
		explorerList.Add (new Point (pt.x + 1, pt.y - 1));

		for (int i = explorerList.Count - 1; i >= 0; i--) {
			if (explorerList [i].x >= 0 && explorerList [i].x <= 18 && explorerList [i].y >= 0 && explorerList [i].y <= GetRoofIndex () && board [explorerList[i].x, explorerList[i].y].bubble == null) {
				
			} else {
				explorerList.RemoveAt (i);
			}
		}

		for (int i = 0; i < explorerList.Count; i++) {
			GameObject explosion = Instantiate (_bundleBubbleExplosion, GetBubbleBoard ());
			// Every burst starts at the bundle's cell; only the flying piece moves to its target.
			explosion.transform.position = board [pt.x, pt.y].position;
			LeanTween.delayedCall (0.5f, () => {
				Destroy (explosion);
			});

			GameObject expand = Instantiate (_bundleBubbleExpand, GetBubbleBoard ());
			expand.transform.position = board [pt.x, pt.y].position;
			DelayExpandBundle (0.2f, expand, explorerList [i]);
			DelayGenerateRandomBubble (0.35f, explorerList [i]);
		}
	}

	/// <summary>
	/// Starting after delay, moves the piece to the target cell over 0.1 s and then destroys it.
	/// </summary>
	private void DelayExpandBundle (float delay, GameObject expand, Point target) {
		BoardUnit[,] board = GetBoardArray ();
		LeanTween.delayedCall (delay, () => {
			LeanTween.move (expand, board [target.x, target.y].position, 0.1f).setOnComplete (() => {
				Destroy (expand);
			});
		});
	}

	/// <summary>
	/// Generates a weighted-random colour at pt after delay, counted like any other new bubble.
	/// </summary>
	private void DelayGenerateRandomBubble (float delay, Point pt) {
		LeanTween.delayedCall (delay, () => {
			GenerateBubble (pt, GetRandomType ());
		});

	}

	/// <summary>
	/// After delayTime the korocke leaves the list and the count at once while its pop plays: scale
	/// 1.8 → 0.4 → 1.3 at 0.1 s each, then it shrinks to 0.6 while flying to the mission counter in
	/// 0.3 s, is passed to CountingKorocke and is destroyed.
	/// </summary>
	private void DestroyBubblesKorocke (Bubble korocke, float delayTime) {
		List<Bubble> korockeList = GetKorockeList ();
		LeanTween.delayedCall (delayTime, () => {
			GameObject effect = Instantiate (_korockeExplosionEffect, GetBubbleBoard ());
			effect.transform.position = korocke.transform.position;
			korocke.GetComponent<SpriteRenderer> ().sortingOrder = 100;
			LeanTween.scale (korocke.gameObject, Vector3.one * 1.8f, 0.1f).setOnComplete (() => {
				LeanTween.scale (korocke.gameObject, Vector3.one * 0.4f, 0.1f).setOnComplete (() => {
					LeanTween.scale (korocke.gameObject, Vector3.one * 1.3f, 0.1f).setOnComplete (() => {
						AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.KOROCKE);
						Destroy (effect);
						LeanTween.scale (korocke.gameObject, Vector3.one * 0.6f, 0.15f);
						LeanTween.move (korocke.gameObject, PlayManager.GetSharedInstance ().GetUIController ().GetMissionPosition (), 0.3f).setOnComplete (() => {
							PlayManager.GetSharedInstance ().GetMissionScoreProcess ().CountingKorocke (korocke);
							Destroy (korocke.gameObject);
						});
					});
				});
			});
			korockeList.Remove (korocke);
			RemoveBubbleTypeDictionary (BUBBLE_TYPE.KOROCKE, 1);
		});
	}

	/// <summary>
	/// Pop visuals for one bubble, starting delayCount × 0.05 s after the call. The effect depends
	/// first on the seed or the shot: with rainbow or water, a chain burst lasts 1 s; with samesame
	/// or skill bomb, a spark travels from the seed and then bursts, for 1.3 s. Otherwise it
	/// depends on the bubble type and lasts 0.5 s. When isLast is set, actionEnd runs after
	/// destroyDelay, which equals effectDuration unless it was set to 0.1 s for ice and plain
	/// bubbles.
	/// </summary>
	private void EffectDestroyBubble (Bubble seed, Bubble bubble, int delayCount, bool isLast, System.Action actionEnd = null) {
		LeanTween.delayedCall (delayCount * 0.05f, () => {
			float effectDuration = 0.0f;
			float destroyDelay = 0.0f;
			float soundDelay = 0.0f;

			GameObject effect = null;
			if (bubble.GetBubbleType () == BUBBLE_TYPE.OIL) {
				GameObject oilExplosion = Instantiate (_oilExplosionEffect, GetBubbleBoard ());
				oilExplosion.transform.position = GetBoardArray () [bubble.GetPositionIndex ().x, bubble.GetPositionIndex ().y].position;
				DelayDestroy (oilExplosion, 0.75f);
			} else if (bubble.GetBubbleType () == BUBBLE_TYPE.HONEYCOMB) {
				GameObject honeycomb = Instantiate (_honeycomExplosionEffect, GetBubbleBoard ());
				honeycomb.transform.position = GetBoardArray () [bubble.GetPositionIndex ().x, bubble.GetPositionIndex ().y].position;
				DelayDestroy (honeycomb, 0.45f);
			} else if (bubble.GetBubbleType () == BUBBLE_TYPE.ICE) {
				GameObject ice = Instantiate (_iceDestroyEffect, GetBubbleBoard ());
				ice.transform.position = bubble.transform.position;
				DelayDestroy (ice, 0.45f);
			}

			// The branch is chosen by the seed or the current shot, not by the popped bubble.
			if ((seed != null && seed.GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_RAINBOW) || (GetShotBubble () != null && GetShotBubble ().GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_WARTER)) {
				effectDuration = 1.0f;
				effect = Instantiate (_itemChainExplosionlEffect, GetBubbleBoard ());
				effect.transform.position = GetBoardArray () [bubble.GetPositionIndex ().x, bubble.GetPositionIndex ().y].position;
				effect.GetComponentInChildren<SpriteRenderer> ().sprite = null;

				if (bubble.GetBubbleType () == BUBBLE_TYPE.ICE) {
					effect.SetActive (false);
				}

				// The last bubble of a rainbow or water set releases the seed or the water shot,
				// and the shot slot, 0.5 s later.
				if (isLast) {
					LeanTween.delayedCall (0.5f, () => {
						if (seed != null && seed.GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_RAINBOW) {
							Destroy (seed.gameObject);
						}
						if (GetShotBubble () != null && GetShotBubble ().GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_WARTER) {
							Destroy (GetShotBubble ().gameObject);
						}
						SetShotBubble (null);
					});
				}

			} else {
				if (seed != null && (seed.GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_SAMESAME || seed.GetBubbleType () == BUBBLE_TYPE.SKILL_BOMB)) {
					effectDuration = 1.3f;
					soundDelay = 0.2f;
					if (bubble != null) {
						GameObject samesameItemEffect = Instantiate (_samesameItemExplosionEffect, GetBubbleBoard ());
						samesameItemEffect.transform.position = seed.transform.position;
						float duration = 0.35f;
						if (seed.GetBubbleType () == BUBBLE_TYPE.SKILL_BOMB) {
							duration = 0.2f;
							soundDelay = 0.1f;
						}
						LeanTween.move (samesameItemEffect, bubble.transform.position, duration).setOnComplete (() => {
						LeanTween.delayedCall (0.5f, () => {
						Destroy (samesameItemEffect);
						});

						effect = Instantiate (_itemChainExplosionlEffect, GetBubbleBoard ());
						effect.transform.position = GetBoardArray () [bubble.GetPositionIndex ().x, bubble.GetPositionIndex ().y].position;
						effect.GetComponentInChildren<SpriteRenderer> ().sprite = null;

						if (bubble.GetBubbleType () == BUBBLE_TYPE.ICE) {
							effect.SetActive (false);
						}
						});
					}

					if (isLast) {
						LeanTween.delayedCall (0.5f, () => {
							SetShotBubble (null);
							Destroy (seed.gameObject);
						});
					}
				} else {
					if (bubble.GetBubbleType () >= BUBBLE_TYPE.CAMELEON_BLUE && bubble.GetBubbleType () <= BUBBLE_TYPE.CAMELEON_PURPLE) {
						effectDuration = 0.5f;
						effect = Instantiate (_cameleonExplosionEffect, GetBubbleBoard ());
						effect.transform.position = GetBoardArray () [bubble.GetPositionIndex ().x, bubble.GetPositionIndex ().y].position;
					} else if (bubble.GetBubbleType () == BUBBLE_TYPE.ICE) {
						effectDuration = 0.5f;
						destroyDelay = 0.1f;
					} else {
						effectDuration = 0.5f;
						destroyDelay = 0.1f;


						if (GetBeeTargetBubble ().Exists ((Bubble bb) => { return bb == bubble; })) {
							effect = Instantiate (_beeTargetEffect, GetBubbleBoard ());
							GetBeeTargetBubble ().Remove (bubble);
						} else {
							effect = Instantiate (_bubbleDestroyParticle, GetBubbleBoard ());
						}
						effect.transform.position = GetBoardArray () [bubble.GetPositionIndex ().x, bubble.GetPositionIndex ().y].position;
					}
				}

			}

			if (destroyDelay == 0) {
				destroyDelay = effectDuration;
			}

			if (isLast) {
				LeanTween.delayedCall (destroyDelay, () => {
					actionEnd ();
				});
			}

			// Destroy reads effect when the timer fires. In the samesame branch, effect is
			// assigned when the spark arrives at 0.2–0.35 s, before this 1.3 s timer, so that
			// burst is the one removed.
			LeanTween.delayedCall (effectDuration, () => {
				Destroy (effect);
			});

			// After soundDelay, the pop sound for the type plays. The bubble then swells to 1.5
			// and shrinks to 0.8 at 0.1 s each before fading. Ice is detached through its host,
			// ninja types are left to ProcessNinja, and every other type is destroyed.
			LeanTween.delayedCall (soundDelay, () => {
				if (bubble.GetBubbleType () == BUBBLE_TYPE.HONEYCOMB) {
					AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.HONEYCOMB);
				} else if (bubble.GetBubbleType () == BUBBLE_TYPE.DUST) {
					AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.DUST_POP);
				} else if (bubble.GetBubbleType () >= BUBBLE_TYPE.CAMELEON_BLUE && bubble.GetBubbleType () <= BUBBLE_TYPE.CAMELEON_PURPLE) {
					AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.CAMELEON_POP);
				} else if (bubble.GetBubbleType () == BUBBLE_TYPE.OIL) {
					AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.OIL);
				} else {
					AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUBBLE_POP);
				}

				if (bubble != null) {
					LeanTween.scale (bubble.gameObject, new Vector3 (1.5f, 1.5f), 0.1f).setOnComplete (() => {
				
						LeanTween.scale (bubble.gameObject, new Vector3 (0.8f, 0.8f), 0.1f).setOnComplete (() => {
							LeanTween.scale (bubble.gameObject, Vector3.one, effectDuration);
							LeanTween.alpha (bubble.gameObject, 0.0f, effectDuration);
							if (bubble.GetBubbleType () == BUBBLE_TYPE.ICE) {
								bubble.transform.parent.GetComponent<Bubble> ().DestroyIce ();
							} else if (bubble.GetBubbleType () != BUBBLE_TYPE.NINJA_BAMBOO && bubble.GetBubbleType () != BUBBLE_TYPE.NINJA_DAGGER) {
								Destroy (bubble.gameObject);
							}
						});
					});
				}
			});

		});
	}

	/// <summary>
	/// Removes the bubbles at the given cells at once, and every point must hold a bubble. The
	/// question-box and buchaiku neko objects are reparented to the board first, which keeps them
	/// alive when the bubble's GameObject is destroyed: the box plays its explosion, and the
	/// buchaiku goes to GetFallingNeko. The count, cloud list entry, list entry and cell are then
	/// cleared.
	/// </summary>
	public void DropBubblesAtPoint (Point[] points) {
		BoardUnit[,] board = GetBoardArray ();

		for (int i = 0; i < points.Length; i++) {
			if (board [points [i].x, points [i].y].bubble.GetBubbleType () == BUBBLE_TYPE.QUESTION_BOX) {
				_questionBoxNeko.transform.parent = GetBubbleBoard ();
				_questionBoxNeko.Play (QuestionBoxNeko.ANIMATION_STATE.EXPLOSION, null);
			} else if (board [points [i].x, points [i].y].bubble.GetBubbleType () == BUBBLE_TYPE.BUCHAIKU) {
				FallingBuchaiku buchaiku = board [points [i].x, points [i].y].bubble.GetComponentInChildren<FallingBuchaiku> ();
				buchaiku.transform.parent = GetBubbleBoard ();
				_buchaikuList.Remove (buchaiku);
				PlayManager.GetSharedInstance ().GetFallingNeko ().BeginFallingBuchaiku (buchaiku);
			}
			RemoveBubbleTypeDictionary (board [points [i].x, points [i].y].bubble.GetBubbleType (), 1);
			Bubble cloud = board [points [i].x, points [i].y].bubble.GetCloud ();
			if (cloud != null) {
				GetCloudList ().Remove (cloud);
			}
			Destroy (board [points [i].x, points [i].y].bubble.gameObject);
			GetBubbleList ().Remove (board [points [i].x, points [i].y].bubble);
			board [points [i].x, points [i].y].bubble = null;

		}
	}

	/// <summary>
	/// Finds the cell nearest to position among those within 3 radii on each axis and on or below
	/// the roof row, and only empty cells when empty is true. Unused slots, which have a zero
	/// position, are skipped, and null is returned when no cell qualifies. The radius is 0.33
	/// without a PlayManager, which gives a 0.99 window.
	/// </summary>
	public BoardUnit GetCloseBoardUnit (Vector2 position, bool empty = true) {
		BoardUnit[,] board = GetBoardArray ();
		float r = 0.33f;
		if (PlayManager.GetSharedInstance () != null) {
			r = PlayManager.GetSharedInstance ().GetBubbleRadius ();
		}
		float minDistance = 1000;
		BoardUnit closeUnit = null;
		for (int j = 0; j < 100; j++) {
			for (int i = 0; i < 20; i++) {
				BoardUnit unit = board [i, j];
				if (unit.position.x == 0 && unit.position.y == 0) {
					continue;
				}

				if (Mathf.Abs (unit.position.x - position.x) > r * 3 || Mathf.Abs (unit.position.y - position.y) > r * 3) {
					continue;
				}

				if (GetRoofIndex () < unit.point.y) {
					continue;
				}

				if (empty && unit.bubble != null) {
					continue;
				}

				float d = Vector3.Distance (position, unit.position);

				if (d < minDistance) {
					minDistance = d;
					closeUnit = unit;
				}
			}
		}

		return closeUnit;
	}

	private void OnDropBubbleEnd (object obj) {
		Bubble bubble = (Bubble)obj;
		Destroy (bubble.gameObject);
	}

	/// <summary>
	/// iTween callback: the old shot becomes the sub, parented at the sub point, and starts
	/// bobbing.
	/// </summary>
	private void OnShotSwapEnd (object obj) {
		Bubble bubble = (Bubble)obj;
		bubble.transform.parent = GetSubPoint ();
		bubble.transform.localPosition = Vector3.zero;
		SetSubBubble (bubble);
		SubShotBubbleIdleTween (bubble);
	}

	/// <summary>
	/// iTween callback: the old sub becomes the shot and its colour is saved for ToggleBomb. This
	/// is the only place the stored swap listener runs.
	/// </summary>
	private void OnSubSwapEnd (object obj) {
		Bubble bubble = (Bubble)obj;
		bubble.transform.parent = GetShotPoint ();
		bubble.transform.localPosition = Vector3.zero;
		SetShotBubble (bubble);
		SetOldShotBubbleType (bubble.GetBubbleType ());
		BroadcastSwapEnd ();

	}

	/// <summary>
	/// Runs as the shot leaves. It removes the background child by instance name, charges for a
	/// skill or item bomb (gauge reset or one item used) and stops any iTween on the shot bubble,
	/// such as the idle bob.
	/// </summary>
	public void Shot () {
		AudioPlayManager.GetSharedInstance ().PlaySFX (SFXType.BUBBLE_SHOT);

		for (int i = GetShotBubble ().transform.childCount - 1; i >= 0; i--) {
			if (GetShotBubble ().transform.GetChild (i).name == "Fx_BubbleBackground(Clone)") {
				Destroy (GetShotBubble ().transform.GetChild (i).gameObject);
			}
		}

		if (GetShotBubble().GetBubbleType () == BUBBLE_TYPE.SKILL_BOMB) {
			PlayManager.GetSharedInstance ().GetMissionScoreProcess ().ResetSkillGauge ();
			ShotMitanex.GetSharedInstance ().SetIsBirdGone (false);
		} else if (GetShotBubble ().GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_RAINBOW) {
			UserData.Get.UseItem (ITEM_TYPE.RAINBOW_BOMB);
			PlayManager.GetSharedInstance ().GetUIController ().UpdateItemShopCount ();
		} else if (GetShotBubble ().GetBubbleType () == BUBBLE_TYPE.INGAME_ITEM_SAMESAME) {
			
			UserData.Get.UseItem (ITEM_TYPE.COLOR_BOMB);
			PlayManager.GetSharedInstance ().GetUIController ().UpdateItemShopCount ();
		}

		iTween.Stop (GetShotBubble ().gameObject);
	}

	/// <summary>
	/// Tries up to 10 weighted draws for a colour different from the current sub colour and keeps
	/// the colour if all draws match. Every draw is recorded in the recent-pick history.
	/// </summary>
	public void ChangeSubBubble () {
		BUBBLE_TYPE currentType = GetSubBubble ().GetBubbleType ();

		for (int i = 0; i < 10; i++) {	
			BUBBLE_TYPE newType = GetRandomType ();
			if (newType != currentType) {
				GetSubBubble ().SetType (newType);
				break;
			}
		}
	}

	/// <summary>
	/// Lays out cell positions for all 100 rows in the starting parity: even rows have 10 cells at
	/// x 0, 2, …, 18, and odd rows have 9 cells at x 1, 3, …, 17, shifted 0.37 to the right. Row 1,
	/// k = 3 gives x 7 at (−0.74, −1.2). With display on, a quarter-alpha ghost bubble named "x-y"
	/// and without a collider marks each cell.
	/// </summary>
	private void InitBoard (bool display = true) {
		for (int j = 0; j < 100; j++) {
			for (int k = 0; k < 10; k++) {
				
				if (j % 2 == 1 && k == 9) {
					continue;
				}

				Vector3 position = Vector3.zero;

				if (j % 2 == 0) {
					position = new Vector3 (BEGIN_X + k * BUBBLE_X_INTERVAL, BEGIN_Y + j * BUBBLE_Y_INTERVAL);
				} else {
					position = new Vector3 (BEGIN_X + 0.37f + k * BUBBLE_X_INTERVAL, BEGIN_Y + j * BUBBLE_Y_INTERVAL);
				}

				// x doubles k and adds 1 on odd rows: k = 4 gives x 8 on even rows and 9 on odd
				// rows.
				int x = j % 2 == 1 ? k * 2 + 1 : k * 2;
				GetBoardArray ()[x, j].position = position;

				if (display) {
					GameObject obj = Instantiate (_bubblePrefab, _backBoard);
					obj.transform.localPosition = position;
					obj.GetComponent<SpriteRenderer> ().color = new Color (1, 1, 1, 0.25f);

					Destroy (obj.GetComponent<CircleCollider2D> ());
					if (j % 2 == 1) {
						obj.name = (k * 2 + 1).ToString ();
					} else {
						obj.name = (k * 2).ToString ();
					}
					obj.name = obj.name + "-" + j.ToString ();

					_bgBubbles.Add (obj.GetComponent<Bubble> ());
				}
			}
		}
	}

	public void InitMap (Map map = null) {
		if (map == null) {
			InitRandomMap ();
			AddShotBubble ();
			AddSubBubble ();
		} else {
			InitWithMap (map);
			// ModificationSeedRatio must run before AddShotBubble, so the first launcher draws see
			// the scaled weights and the filled history.
			ModificationSeedRatio (map);
			AddShotBubble ();
			AddSubBubble ();
		}

		for (int i = 0; i < GetRoofGameobject ().transform.childCount; i++) {
			GetRoofGameobject ().transform.GetChild (i).GetComponent<SpriteRenderer> ().sortingOrder = -1;
		}

		ModificationBoard (true);
	}

	/// <summary>
	/// Queues the launcher seed and creates the map's bubbles in three passes: ordinary ones by row
	/// then column, then HONEYCOMB, then ICE and BULLET_LEFT entries. Since an ICE overlay needs a
	/// bubble already in its cell, it is created after the ordinary pass. Floor and roof are then
	/// set from every entry's y, korocke are added and the roof marker is placed.
	/// </summary>
	private void InitWithMap (Map map) {
		for (int i = 0; i < map.bubbleSeed.Length; i++) {
			GetBubbleSeed ().Add ((BUBBLE_TYPE)map.bubbleSeed [i]);
		}
			

		List<JsonObject> tenRandom = new List<JsonObject> ();
		List<JsonObject> ice = new List<JsonObject> ();
		List<JsonObject> honey = new List<JsonObject> ();

		foreach (JsonObject obj in map.bubblesData) {
			// BULLET_LEFT entries are grouped with ICE in the last pass.
			if (obj.get ("type").asInt () == (int)BUBBLE_TYPE.ICE || obj.get ("type").asInt () == (int)BUBBLE_TYPE.BULLET_LEFT) {
				ice.Add (obj);
			} else if (obj.get ("type").asInt () == (int)BUBBLE_TYPE.HONEYCOMB) {
				honey.Add (obj);
			} else {
				tenRandom.Add (obj);
			}
		}

		tenRandom.Sort (delegate (JsonObject a, JsonObject b) {
			if (a.get ("y").asInt () == b.get ("y").asInt ()) {
				return a.get ("x").asInt ().CompareTo (b.get ("x").asInt ());
			} else {
				return a.get ("y").asInt ().CompareTo (b.get ("y").asInt ());
			}
		});

		// The honeycomb and ice passes run from the top row down, the opposite of the ordinary
		// pass.
		ice.Sort (delegate (JsonObject a, JsonObject b) {
			if (a.get ("y").asInt () == b.get ("y").asInt ()) {
				return a.get ("x").asInt ().CompareTo (b.get ("x").asInt ());
			} else {
				return b.get ("y").asInt ().CompareTo (a.get ("y").asInt ());
			}
		});

		honey.Sort (delegate (JsonObject a, JsonObject b) {
			if (a.get ("y").asInt () == b.get ("y").asInt ()) {
				return a.get ("x").asInt ().CompareTo (b.get ("x").asInt ());
			} else {
				return b.get ("y").asInt ().CompareTo (a.get ("y").asInt ());
			}
		});

		foreach (JsonObject ob in tenRandom) {
			BUBBLE_TYPE type = (BUBBLE_TYPE)ob.get ("type").asInt ();
			if (type == BUBBLE_TYPE.RANDOM) {
				// RANDOM cells draw from mapRandomRatio, with no history damping.
				GenerateBubble (new Point (ob.get ("x").asInt (), ob.get ("y").asInt ()), GetRandomType (true));
			} else if (type == BUBBLE_TYPE.CAMELEON_BLUE) {
				int[] ratio = PlayManager.GetSharedInstance ().GetMapData ().mapRandomRatio;

				int randomCnt = Random.Range (0, 5);
				// Redraws until it hits a colour with non-zero map weight, then offsets
				// CAMELEON_BLUE by it. With no weight at all, the first draw stands.
				while (true) {
					if (ratio [randomCnt] == 0 && System.Array.Exists (ratio, (int r) => r != 0)) {
						randomCnt = Random.Range (0, 5);
					} else {
						GenerateBubble (new Point (ob.get ("x").asInt (), ob.get ("y").asInt ()), (BUBBLE_TYPE)((int)type + randomCnt));
						break;
					}
				}
			} else {
				GenerateBubble (new Point (ob.get ("x").asInt (), ob.get ("y").asInt ()), type);

			}
		}

		foreach (JsonObject ob in honey) {
			BUBBLE_TYPE type = (BUBBLE_TYPE)ob.get ("type").asInt ();
			GenerateBubble (new Point (ob.get ("x").asInt (), ob.get ("y").asInt ()), type);
		}

		foreach (JsonObject ob in ice) {
			BUBBLE_TYPE type = (BUBBLE_TYPE)ob.get ("type").asInt ();
			GenerateBubble (new Point (ob.get ("x").asInt (), ob.get ("y").asInt ()), type);
		}

		foreach (JsonObject ob in map.bubblesData) {
			if (GetFloorIndex () > ob.get ("y").asInt ()) {
				SetFloorIndex (ob.get ("y").asInt ());
			}
			if (GetRoofIndex () < ob.get ("y").asInt ()) {
				SetRoofIndex (ob.get ("y").asInt ());
			}
		}

		// Any korocke index switches the stage to korocke mode, which uses the shelf as roof
		// marker, places it one row higher and makes ModificationBoard aim at row 7.
		if (map.korockeIndexes.Count > 0) {
			SetIsKorocke (true);
			for (int i = 0; i < map.korockeIndexes.Count; i++) {
				GetKorockeList ().Add (GenerateKorocke (map.korockeIndexes [i]));
			}
		}

		// The roof marker sits at BEGIN_Y + g + 0.64 × h, with h = roof + 1 and g = −0.28, or h
		// one row higher and g = −0.8 with korocke. Roof 10 without korocke gives about −1.84 −
		// 0.28 + 7.04 = 4.92.
		GetRoofGameobject().SetActive (true);

		float g = 0f;

		int h = GetRoofIndex () + 1;
		if (IsKorocke ()) {
			h += 1;
			g = -0.8f;
		} else {
			g = -0.28f;
		}
		
		GetRoofGameobject ().transform.position = new Vector3 (0, BEGIN_Y + g + BUBBLE_Y_INTERVAL * h);

	}

	/// <summary>
	/// ratioCount becomes the number of non-zero weights, each positive weight is multiplied by it,
	/// and one BUCHAIKU entry per positive weight pre-fills the history. Weights {10, 0, 20, 0, 30}
	/// give ratioCount 3, weights {30, 0, 60, 0, 90} and a history of 3. This changes
	/// map.randomRatio itself.
	/// </summary>
	private void ModificationSeedRatio (Map map) {
		int count = 0;
		for (int i = 0; i < 5; i++) {
			if (map.randomRatio [i] != 0) {
				count++;
			}
		}
		SetRatioCount (count);
			
		for (int i = 0; i < 5; i++) {
			if (map.randomRatio [i] > 0) {
				map.randomRatio [i] *= count;
				GetUsedBubbleSeed ().Add (BUBBLE_TYPE.BUCHAIKU);
			}
		}
	}

	/// <summary>
	/// Scrolls so that the floor row sits near 3. At the start, a floor below 3 is moved up at
	/// once. Otherwise a floor at 0 moves up one row with animation. A floor above 3 moves down
	/// when the stack is short (roof − floor ≤ 4) or when the roof would still reach row 8 (7 with
	/// korocke); it moves by 3 − floor, or only far enough to bring the roof to that row. Floor 6
	/// with roof 12 moves down 3; floor 6 with roof 9 moves down 1, bringing the roof to 8.
	/// </summary>
	public void ModificationBoard (bool begin = false) {
		int roof = GetRoofIndex ();
		int floor = GetFloorIndex ();

		int min = 3;

		int max = 0;
		int eYIndex = 8;

		if (IsKorocke ()) {
			eYIndex = 7;
		}

		if (begin && floor < min) {
			MoveBoard (min - floor, true);
		} else if (floor == max) {
			MoveBoard (1, false);
		} else if (floor > min) {
			if (roof + (min - floor) >= eYIndex || roof - floor <= 4) {
				int toMove = min - floor;
				if (roof + toMove <= eYIndex) {
					toMove = eYIndex - roof;
				} 
				MoveBoard (toMove, false);
			}
		}
		
		// An empty board resets floor and roof to row 8 (7 with korocke) and rebuilds the cells.
		if (GetBubbleList ().Count == 0) {
			if (!IsKorocke ()) {
				SetFloorIndex (8);
				SetRoofIndex (8);
			} else {
				SetFloorIndex (7);
				SetRoofIndex (7);
			}
			RelocationBoard ();
		}
	}

	/// <summary>
	/// Fills rows 1–11 with random bubbles, skipping the last slot of odd rows and about one cell
	/// in ten. Since &amp;&amp; binds tighter than ||, either condition alone skips the cell. Floor
	/// and roof track the lowest and highest filled rows.
	/// </summary>
	private void InitRandomMap () {
		for (int j = 1; j < 12; j++) {
			for (int k = 0; k < 10; k++) {
				if (j % 2 == 1 && k == 9 || Random.Range (0, 10) == 0) {
					continue;
				}

				GameObject obj = Instantiate (_bubblePrefab, GetBubbleBoard ());
				if (j % 2 == 0) {
					obj.transform.localPosition = new Vector3 (BEGIN_X + k * BUBBLE_X_INTERVAL, BEGIN_Y + j * BUBBLE_Y_INTERVAL);
				} else {
					obj.transform.localPosition = new Vector3 (BEGIN_X + 0.37f + k * BUBBLE_X_INTERVAL, BEGIN_Y + j * BUBBLE_Y_INTERVAL);
				}
				Bubble bubble = obj.GetComponent<Bubble> ();
				bubble.SetRandomType ();
				GetBubbleList ().Add (bubble);
				AddBubbleTypeDictionary (bubble.GetBubbleType (), 1);
				int x = j % 2 == 1 ? k * 2 + 1 : k * 2;
				GetBoardArray ()[x, j].bubble = bubble;
				bubble.SetPositionIndex (x, j);

				if (GetFloorIndex () > j) {
					SetFloorIndex (j);
				}
				if (GetRoofIndex () < j) {
					SetRoofIndex (j);
				}
			}
		}
	}

	private Transform GetSubPoint () {
		return _subPoint;
	}

	public Transform GetShotPoint () {
		return _shotPoint;
	}

	public Transform GetBackBoard () {
		return _backBoard;
	}
	
	private Transform GetBubbleBoard () {
		return _bubbleBorad;
	}

	private void SetSubBubble (Bubble bubble) {
		_subBubble = bubble;
	}

	public Bubble GetSubBubble () {
		return _subBubble;
	}

	private void SetShotBubble (Bubble bubble) {
		_shotBubble = bubble;
	}

	public Bubble GetShotBubble () {
		return _shotBubble;
	}

	private void SetOldShotBubbleType (BUBBLE_TYPE type) {
		_oldShotBubbleType = type;
	}

	private BUBBLE_TYPE GetOldShotBubbleType () {
		return _oldShotBubbleType;
	}

	private void SetSubEffectBubble (GameObject bubble) {
		_subEffectBubble = bubble;
	}

	private GameObject GetSubEffectBubble () {
		return _subEffectBubble;
	}

	private void SetShotEffectBubble (GameObject bubble) {
		_shotEffectBubble = bubble;
	}

	public GameObject GetShotEffectBubble () {
		return _shotEffectBubble;
	}

	public List<Bubble> GetBubbleList () {
		return _bubbleList;
	}

	public List<Bubble> GetCloudList () {
		return _cloudList;
	}

	public List<Bubble> GetIceList () {
		return _iceList;
	}

	public List<Bubble> GetKorockeList () {
		return _korockeList;
	}

	private Dictionary<BUBBLE_TYPE, int> GetBubbleDictionary () {
		return _bubbleTypeDictionary;
	}

	/// <summary>
	/// SAMESAME_1–5 and CAMELEON_BLUE–PURPLE are counted under the key at the same offset from
	/// BUBBLE_TYPE.ONE, so SAMESAME_3 shares the count of ONE + 2. A key not yet present is added
	/// with count.
	/// </summary>
	private void AddBubbleTypeDictionary (BUBBLE_TYPE type, int count) {
		if (type >= BUBBLE_TYPE.SAMESAME_1 && type <= BUBBLE_TYPE.SAMESAME_5) {
			type -= (BUBBLE_TYPE.SAMESAME_1 - BUBBLE_TYPE.ONE);
		}
		if (type >= BUBBLE_TYPE.CAMELEON_BLUE && type <= BUBBLE_TYPE.CAMELEON_PURPLE) {
			type -= (BUBBLE_TYPE.CAMELEON_BLUE - BUBBLE_TYPE.ONE);
		}
		Dictionary<BUBBLE_TYPE, int> dictionary =  GetBubbleDictionary ();

		if (dictionary.ContainsKey(type)) {
			dictionary [type] += count;
		} else {
			dictionary.Add (type, count);
		}
	}

	/// <summary>
	/// Uses the same folding as AddBubbleTypeDictionary; a key not yet present is added at 0
	/// instead of going negative.
	/// </summary>
	private void RemoveBubbleTypeDictionary (BUBBLE_TYPE type, int count) {
		if (type >= BUBBLE_TYPE.SAMESAME_1 && type <= BUBBLE_TYPE.SAMESAME_5) {
			type -= (BUBBLE_TYPE.SAMESAME_1 - BUBBLE_TYPE.ONE);
		}
		if (type >= BUBBLE_TYPE.CAMELEON_BLUE && type <= BUBBLE_TYPE.CAMELEON_PURPLE) {
			type -= (BUBBLE_TYPE.CAMELEON_BLUE - BUBBLE_TYPE.ONE);
		}
		
		Dictionary<BUBBLE_TYPE, int> dictionary =  GetBubbleDictionary ();
		if (dictionary.ContainsKey (type)) {
			dictionary [type] -= count;
		} else {
			dictionary.Add (type, 0);
		}
	}

	/// <summary>
	/// Returns a copy of the bubble list as an array.
	/// </summary>
	public Bubble[] GetBubbleArray () {
		return GetBubbleList ().ToArray ();
	}

	public BoardUnit[,] GetBoardArray () {
		return _board;
	}

	/// <summary>
	/// Adds to the bubble list only; the cell, index and counts are untouched.
	/// </summary>
	public void AddBubbleToBoard (Bubble bubble) {
		GetBubbleList ().Add (bubble);
	}

	private void SetSwapEndListener (System.Action action) {
		_callSwapEnd = action;
	}
		
	private void BroadcastSwapEnd () {
		if (_callSwapEnd != null) {
			_callSwapEnd();
		}
	}

	public void SetTurnEndListener (System.Action action) {
		_turnEnd = action;
	}

	private void BroadcastTurnEnd () {
		if (_turnEnd != null) {
			_turnEnd();
		}
	}

	/// <summary>
	/// Y of the roof row: taken from column 0 when that row uses even x, otherwise from column 1,
	/// told apart by the unused slot's zero y.
	/// </summary>
	public float GetRoofPositionY () {
		int roof = GetRoofIndex ();
		BoardUnit[,] board = GetBoardArray ();

		if (board [0, roof].position.y == 0) {
			return board [1, roof].position.y;
		} else {
			return board [0, roof].position.y;
		}
	}

	public int GetRoofIndex () {
		return _roofIndex;
	}

	private void SetRoofIndex (int index) {
		_roofIndex = index;
	}

	public int GetFloorIndex () {
		return _floorIndex;
	}

	public void SetFloorIndex (int index) {
		_floorIndex = index;
	}

	/// <summary>
	/// Flips the parity flag and returns the new value.
	/// </summary>
	private bool ChangeBeginTen () {
		_beginTen = !_beginTen;
		return _beginTen;
	}

	private bool GetBeginTen () {
		return _beginTen;
	}

	private void SetIsKorocke (bool isKorocke = true) {
		_isKorocke = isKorocke;
	}

	private bool IsKorocke () {
		return _isKorocke;
	}

	private List<BUBBLE_TYPE> GetBubbleSeed () {
		return _bubbleSeed;
	}

	private GameObject GetShelf () {
		return _shelf;
	}

	private GameObject GetLine () {
		return _line;
	}

	private GameObject GetRoofGameobject () {
		if (IsKorocke ()) {
			return GetShelf ();
		} else {
			return GetLine ();
		}
	}

	private void AddBeeTargetBubble (Bubble bubble) {
		_beeTargetBubble.Add (bubble);
	}

	private List<Bubble> GetBeeTargetBubble () {
		return _beeTargetBubble;
	}

	public void AddBeeTargetChainBubble (List<Bubble> bubbles) {
		_beeTargetChainBubble.Add (bubbles);
	}

	private List<List<Bubble>> GetBeeTargetChainBubble () {
		return _beeTargetChainBubble;
	}

	private List<BUBBLE_TYPE> GetUsedBubbleSeed () {
		return _usedBubbleSeed;
	}

	private void SetRatioCount (int count) {
		_ratioCount = count;
	} 

	private int GetRatioCount () {
		return _ratioCount;
	}

	public QuestionBoxNeko GetQuestionBoxNeko () {
		return _questionBoxNeko;
	}

	private void SetIsMovingBoard (bool isMoving) {
		_isMovingBoard = isMoving;
	}

	private bool IsMovingBoard () {
		return _isMovingBoard;
	}
}
