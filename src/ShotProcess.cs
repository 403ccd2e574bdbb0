/*
 * Turns touch input into bubble shots: the handlers registered in Start get screen points, and the
 * world Y of each point decides whether a gesture aims, fires or swaps. Moving above the shooter
 * band draws the aim from GetShotRayResults or from the water-laser bubble set, and releasing
 * there fires. Firing hands the traced path to the move-collision process or, for the water
 * cannon, hands the hit bubbles to its water bomb. A quick tap inside the band swaps bubbles
 * instead. A freeze state times how long the finger rests between moves and is advanced in Update
 * only while play is allowed. All handlers return early while PlayManager reports the game
 * unplayable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShotProcess : MonoBehaviour
{
	/// <summary>
	/// ENTER counts rest time after a move, FREEZING follows 0.25 s of rest, and ESCAPE counts 0.15
	/// s after a move out of FREEZING before going back to NONE.
	/// </summary>
	private enum FREEZE_STATE
	{
		NONE,
		ENTER,
		FREEZING,
		ESCAPE
	}

	/// <summary>
	/// World Y band (-5.3, -3) around the shooter: touches that begin and end in it can swap, and
	/// releases above -3 fire.
	/// </summary>
	private const float TOUCH_AREA_TOP = -3f;

	private const float TOUCH_AREA_BOTTOM = -5.3f;

	/// <summary>
	/// Longest gap, measured with DateTime.Now from touch begin to release, for a release in the
	/// band to count as a swap tap.
	/// </summary>
	private const int VALID_SWAP_INPUT_INTERVAL_MILLISECONDS = 300;

	/// <summary>
	/// The aim is drawn only once the touch is at least this old, so taps shorter than 100 ms draw
	/// no guide.
	/// </summary>
	private const int DISPLAY_AIM_DELAY_MILLISECONDS = 100;

	private bool _isValidTouch;

	private float _maxBounceDistance;

	private Vector2 _beginTouch = Vector3.zero;

	private DateTime _beginTouchTime;

	private const float ENTER_FREEZE_DURATION = 0.25f;

	private const float ESCAPE_FREEZE_DURATION = 0.15f;

	/// <summary>
	/// Seconds accumulated in the current ENTER or ESCAPE phase; reset whenever a phase starts or
	/// the finger moves during ENTER.
	/// </summary>
	private float _freezeCursor;

	private FREEZE_STATE _freezeState;

	/// <summary>
	/// Screen point of the latest move seen while entering the rest phase.
	/// </summary>
	private Vector2 _freezeTouch = Vector3.zero;

	private void Start()
	{
		PlayManager.GetSharedInstance().GetInputController().AddTouchListener(this.OnTouchBegin, this.OnTouchMove, this.OnTouchEnd);
	}

	private void Update()
	{
		this.ProcessFreezing();
	}

	/// <summary>
	/// Advances the freeze timer by frame time. Example: with no further moves, ENTER turns into
	/// FREEZING on the first frame where the summed deltaTime reaches 0.25 s, around the 15th frame
	/// at 60 fps.
	/// </summary>
	private void ProcessFreezing()
	{
		if (!PlayManager.GetSharedInstance().IsPlayable())
		{
			return;
		}
		if (this.GetFreezeState() == FREEZE_STATE.NONE)
		{
			return;
		}
		if (this.GetFreezeState() == FREEZE_STATE.ENTER)
		{
			this.AddFreezeCursor(Time.deltaTime);
			if (this.GetFreezeCursor() >= ENTER_FREEZE_DURATION)
			{
				NLOG.Nlog("ShotProcess", "ProcessFreezing", "[FREEZE] FREEZING");
				this.SetFreezeState(FREEZE_STATE.FREEZING);
			}
		}
		else if (this.GetFreezeState() == FREEZE_STATE.ESCAPE)
		{
			this.AddFreezeCursor(Time.deltaTime);
			if (this.GetFreezeCursor() >= ESCAPE_FREEZE_DURATION)
			{
				NLOG.Nlog("ShotProcess", "ProcessFreezing", "[FREEZE] NONE");
				this.SetFreezeState(FREEZE_STATE.NONE);
			}
		}
	}

	private void OnTouchBegin(Vector2 point)
	{
		if (!PlayManager.GetSharedInstance().IsPlayable())
		{
			return;
		}
		// A begin point counts as valid only strictly inside the band; the swap check at release
		// requires this flag.
		if (Camera.main.ScreenToWorldPoint(point).y < TOUCH_AREA_TOP && Camera.main.ScreenToWorldPoint(point).y > TOUCH_AREA_BOTTOM)
		{
			this.SetValidTouch(true);
			this.SetFreezeState(FREEZE_STATE.ENTER);
			this.ResetFreezeCursor();
			this.SetFreezeTouch(point);
			NLOG.Nlog("ShotProcess", "OnTouchBegin", "[FREEZE] begin : " + this.GetFreezeTouch());
		}
		else
		{
			// A touch begun above the zone keeps nothing from the one before it.
			this.SetValidTouch(false);
			this.SetFreezeState(FREEZE_STATE.NONE);
		}
		// Timestamp and point are stored for every touch, valid or not, so the aim delay and the
		// swap window are measured from the latest touch.
		this.SetBeginTouchTime(DateTime.Now);
		this.SetBeginTouch(point);
	}

	private void OnTouchMove(Vector2 point)
	{
		if (!PlayManager.GetSharedInstance().IsPlayable())
		{
			return;
		}
		// A move during ENTER restarts the rest timer at the new point, a move while frozen starts
		// the escape timer, and moves during ESCAPE leave that timer running.
		if (this.GetFreezeState() == FREEZE_STATE.ENTER)
		{
			this.ResetFreezeCursor();
			this.SetFreezeTouch(point);
		}
		else if (this.GetFreezeState() == FREEZE_STATE.NONE)
		{
			this.SetFreezeState(FREEZE_STATE.ENTER);
			this.ResetFreezeCursor();
			this.SetFreezeTouch(point);
		}
		else if (this.GetFreezeState() == FREEZE_STATE.FREEZING)
		{
			this.SetFreezeState(FREEZE_STATE.ESCAPE);
			this.ResetFreezeCursor();
		}
		// Only points above the band aim; at or below its top the aim is hidden and the shooter
		// waits.
		if (Camera.main.ScreenToWorldPoint(point).y > TOUCH_AREA_TOP)
		{
			if ((DateTime.Now - this.GetBeginTouchTime()).TotalMilliseconds >= DISPLAY_AIM_DELAY_MILLISECONDS)
			{
				// The preview path is traced with the full bubble radius (isShot false).
				List<ShotRayResult> list = this.GetShotRayResults(point, false);
				Bubble shotBubble = PlayManager.GetSharedInstance().GetBoardController().GetShotBubble();
				if (shotBubble != null && shotBubble.GetBubbleType() != BUBBLE_TYPE.INGAME_ITEM_WARTER)
				{
					PlayManager.GetSharedInstance().GetAimController().SetDirection(list);
				}
				else
				{
					List<Bubble> waterLaserRayResult = this.GetWaterLaserRayResult(point);
					// list[0] always exists because every pass of GetShotRayResults adds one
					// entry; its newDirection is the first segment's direction, used to orient the
					// laser.
					PlayManager.GetSharedInstance().GetAimController().SetDirection(waterLaserRayResult, list[0].newDirection);
				}
			}
			ShotMitanex.GetSharedInstance().Play(ShotMitanex.ANIMATION_STATE.POINTING);
		}
		else
		{
			PlayManager.GetSharedInstance().GetAimController().HideAim(false);
			ShotMitanex.GetSharedInstance().Play(ShotMitanex.ANIMATION_STATE.WAITING);
		}
	}

	/// <summary>
	/// The order of checks decides the outcome of a release: a swap tap first, then a cancel for
	/// any release at or below the band top, otherwise a shot.
	/// </summary>
	private void OnTouchEnd(Vector2 point)
	{
		if (!PlayManager.GetSharedInstance().IsPlayable() || PlayManager.GetSharedInstance().GetBoardController().GetShotBubble() == null)
		{
			return;
		}
		// Freeze tracking ends with every release that gets past the guard.
		this.SetFreezeState(FREEZE_STATE.NONE);
		// A swap needs a release in the band, a begin in the band, at most 300 ms elapsed and
		// swapping allowed. For example, a 250 ms tap in the band swaps, while a 350 ms one falls
		// through to the cancel branch below.
		if (Camera.main.ScreenToWorldPoint(point).y <= TOUCH_AREA_TOP && Camera.main.ScreenToWorldPoint(point).y > TOUCH_AREA_BOTTOM && this.IsValidTouch() && (DateTime.Now - this.GetBeginTouchTime()).TotalMilliseconds <= VALID_SWAP_INPUT_INTERVAL_MILLISECONDS && PlayManager.GetSharedInstance().IsPlayable() && PlayManager.GetSharedInstance().IsSwapAble())
		{
			// Input stays locked until SwapBubble invokes its callback, which turns play back on.
			PlayManager.GetSharedInstance().SetIsPlayable(false);
			PlayManager.GetSharedInstance().GetAimController().HideAim(false);
			PlayManager.GetSharedInstance().GetBoardController().SwapBubble(delegate
			{
				PlayManager.GetSharedInstance().SetIsPlayable(true);
			});
			return;
		}
		// Long presses in the band and releases below it also land here, and nothing is fired.
		if (Camera.main.ScreenToWorldPoint(point).y <= TOUCH_AREA_TOP)
		{
			PlayManager.GetSharedInstance().GetAimController().HideAim(false);
			return;
		}
		if (this.GetFreezeState() == FREEZE_STATE.FREEZING || this.GetFreezeState() == FREEZE_STATE.ESCAPE)
		{
			NLOG.Nlog("ShotProcess", "OnTouchEnd", "[FREEZE] shot : " + this.GetFreezeTouch());
			point = this.GetFreezeTouch();
		}
		if (PlayManager.GetSharedInstance().GetBoardController().GetShotBubble().GetBubbleType() != BUBBLE_TYPE.INGAME_ITEM_WARTER)
		{
			// isShot true traces with 90% of the radius, so the fired path can differ slightly
			// from the preview drawn with the full radius.
			List<ShotRayResult> shotRayResults = this.GetShotRayResults(point, true);
			BoardController boardController = PlayManager.GetSharedInstance().GetBoardController();
			boardController.Shot();
			for (int i = 0; i < shotRayResults.Count; i++)
			{
				if (shotRayResults[i].collider != null)
				{
					NLOG.Nlog("ShotProcess", "OnTouchEnd", "[SHOT] collision name" + shotRayResults[i].collider.name);
					if (shotRayResults[i].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE)
					{
						NLOG.Nlog("ShotProcess", "OnTouchEnd", "[SHOT] collision type" + shotRayResults[i].collider.GetComponent<Bubble>().GetBubbleType());
					}
				}
			}
			// The move-collision process receives the whole segment list, which ends at a bubble,
			// at the roof or at the fifth wall bounce.
			PlayManager.GetSharedInstance().GetMoveCollisionProcess().ShotBubble(shotRayResults);
		}
		else
		{
			// Water cannon: the hit bubbles go to WaterBomb, the laser is shown along the same
			// clamped direction, and one WATER_CANNON item is consumed.
			List<Bubble> waterLaserRayResult = this.GetWaterLaserRayResult(point);
			PlayManager.GetSharedInstance().GetMoveCollisionProcess().WaterBomb(waterLaserRayResult);
			Vector2 shotPosition = PlayManager.GetSharedInstance().GetBoardController().GetShotPoint().position;
			Vector2 direction = Util.LimitShotDirection(point - (Vector2)Camera.main.WorldToScreenPoint(shotPosition)).normalized;
			PlayManager.GetSharedInstance().GetAimController().SetDirection(waterLaserRayResult, direction);
			PlayManager.GetSharedInstance().GetAimController().ActiveLaser(direction);
			UserData.Get.UseItem(ITEM_TYPE.WATER_CANNON);
			PlayManager.GetSharedInstance().GetUIController().UpdateItemShopCount();
		}
		PlayManager.GetSharedInstance().GetAimController().HideAim(true);
		// Play stays locked after a shot, and this method does not turn it back on.
		PlayManager.GetSharedInstance().SetIsPlayable(false);
		// A SKILL_BOMB bubble gets the super shooting animation, and every other type gets the
		// normal one.
		if (PlayManager.GetSharedInstance().GetBoardController().GetShotBubble().GetBubbleType() != BUBBLE_TYPE.SKILL_BOMB)
		{
			ShotMitanex.GetSharedInstance().Play(ShotMitanex.ANIMATION_STATE.NORMAL_SHOOTING);
		}
		else
		{
			ShotMitanex.GetSharedInstance().Play(ShotMitanex.ANIMATION_STATE.SUPER_SHOOTING);
		}
	}

	/// <summary>
	/// Fires toward a screen point with the same path logic as a normal release, but skips the
	/// input checks, the playable lock, the water-cannon branch and the shooter animation.
	/// </summary>
	public void Shot(Vector2 point)
	{
		List<ShotRayResult> shotRayResults = this.GetShotRayResults(point, true);
		BoardController boardController = PlayManager.GetSharedInstance().GetBoardController();
		boardController.Shot();
		for (int i = 0; i < shotRayResults.Count; i++)
		{
			if (shotRayResults[i].collider != null)
			{
				NLOG.Nlog("ShotProcess", "Shot", "[SHOT] collision name" + shotRayResults[i].collider.name);
				if (shotRayResults[i].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE)
				{
					NLOG.Nlog("ShotProcess", "Shot", "[SHOT] collision type" + shotRayResults[i].collider.GetComponent<Bubble>().GetBubbleType());
				}
			}
		}
		PlayManager.GetSharedInstance().GetMoveCollisionProcess().ShotBubble(shotRayResults);
	}

	/// <summary>
	/// Collects the bubbles a water laser would hit with three parallel rays: two offset 0.4 to the
	/// sides and one starting one unit ahead. Each uses RaycastAll, so bubbles behind the first are
	/// included. Duplicates are dropped, as are bubbles whose row index is above the UI's
	/// enable-top index and BUCHAIKU or question-box types. The list comes out in ray order: left,
	/// right, center.
	/// </summary>
	private List<Bubble> GetWaterLaserRayResult(Vector2 point)
	{
		Vector2 shotPosition = PlayManager.GetSharedInstance().GetBoardController().GetShotPoint().position;
		// The direction runs in screen space from the shot point's screen position to the touch,
		// clamped by Util.LimitShotDirection and normalized.
		Vector2 direction = Util.LimitShotDirection(point - (Vector2)Camera.main.WorldToScreenPoint(shotPosition)).normalized;
		// Rotating the forward axis 90 degrees about the direction gives a unit vector
		// perpendicular to it in the XY plane, and the two signs give the two sides.
		Vector2 leftNormal = Quaternion.AngleAxis(-90f, direction) * Vector3.forward;
		Vector2 rightNormal = Quaternion.AngleAxis(90f, direction) * Vector3.forward;
		int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
		float laserOffset = 0.4f;
		Vector3 leftOrigin = shotPosition + leftNormal * laserOffset;
		Vector3 rightOrigin = shotPosition + rightNormal * laserOffset;
		Vector3 centerOrigin = shotPosition + direction;
		Vector3[] origins = new Vector3[]
		{
			leftOrigin,
			rightOrigin,
			centerOrigin
		};
		List<Bubble> list = new List<Bubble>();
		for (int i = 0; i < origins.Length; i++)
		{
			RaycastHit2D[] hits = Physics2D.RaycastAll(origins[i], direction);
			for (int j = 0; j < hits.Length; j++)
			{
				if (hits[j].collider != null)
				{
					Bubble bubble = hits[j].collider.GetComponent<Bubble>();
					if (bubble != null)
					{
						if (!list.Exists((Bubble bb) => bb == bubble))
						{
							if (bubble.GetPositionIndex().y <= enableTopIndex && bubble.GetBubbleType() != BUBBLE_TYPE.BUCHAIKU && bubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX && bubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX_CHILD)
							{
								list.Add(bubble);
							}
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Traces the bubble path as up to five straight segments from the shot point. Each pass casts
	/// three rays, one on each side at the bubble radius and one from a radius ahead, and keeps the
	/// nearest hit. A hit ends the path with a BUBBLE segment. Without a hit, the path either
	/// bounces off the side wall it reaches below the roof or ends with a ROOF segment.
	/// </summary>
	public List<ShotRayResult> GetShotRayResults(Vector2 point, bool isShot = false)
	{
		Vector2 origin = PlayManager.GetSharedInstance().GetBoardController().GetShotPoint().position;
		Vector2 direction = Util.LimitShotDirection(point - (Vector2)Camera.main.WorldToScreenPoint(origin)).normalized;
		List<ShotRayResult> list = new List<ShotRayResult>();
		for (int i = 0; i < 5; i++)
		{
			Vector2 leftNormal = Quaternion.AngleAxis(-90f, direction) * Vector3.forward;
			Vector2 rightNormal = Quaternion.AngleAxis(90f, direction) * Vector3.forward;
			float radius = PlayManager.GetSharedInstance().GetBubbleRadius();
			if (isShot)
			{
				radius *= 0.9f;
			}
			Vector3 leftOrigin = origin + leftNormal * radius;
			Vector3 rightOrigin = origin + rightNormal * radius;
			Vector3 centerOrigin = origin + direction * radius;
			Vector3[] origins = new Vector3[]
			{
				leftOrigin,
				rightOrigin,
				centerOrigin
			};
			// 1000 serves as the no-hit distance, so hits at 1000 or farther are never chosen.
			float nearestDistance = 1000f;
			RaycastHit2D nearestHit = default(RaycastHit2D);
			for (int j = 0; j < origins.Length; j++)
			{
				RaycastHit2D hit = Physics2D.Raycast(origins[j], direction);
				if (hit.collider != null && nearestDistance > hit.distance)
				{
					nearestDistance = hit.distance;
					nearestHit = hit;
				}
			}
			if (nearestHit.collider == null)
			{
				float wallLeft = PlayManager.GetSharedInstance().GetWallLeft();
				float wallRight = PlayManager.GetSharedInstance().GetWallRight();
				// roofY is the roof plus one radius, so roofY - radius below is the roof line
				// itself.
				float roofY = PlayManager.GetSharedInstance().GetBoardController().GetRoofPositionY() + radius;
				float distance = 0f;
				// The distance along the ray to the wall is inset by one radius so the bubble edge
				// touches it. Example: origin (0, -4), direction (0.6, 0.8), right wall 3 and
				// radius 0.5 give (3 - 0.5 - 0) / 0.6 ≈ 4.17, reaching y ≈ -0.67.
				if (direction.x < 0f)
				{
					distance = (wallLeft + radius - origin.x) / direction.x;
				}
				else
				{
					distance = (wallRight - radius - origin.x) / direction.x;
				}
				// If the wall is reached below the roof, a wall segment is recorded and the next
				// pass starts from the wall point with X mirrored. In the example, with the roof
				// at 5, the next pass starts at (2.5, -0.67) heading (-0.6, 0.8).
				if (origin.y + direction.y * distance < roofY - radius)
				{
					if (direction.x < 0f)
					{
						list.Add(new ShotRayResult(origin, origin + direction * distance, direction, distance, SHOT_RAY_RESULT_COLLISION_TYPE.LEFT, null));
					}
					else
					{
						list.Add(new ShotRayResult(origin, origin + direction * distance, direction, distance, SHOT_RAY_RESULT_COLLISION_TYPE.RIGHT, null));
					}
					// The segment was recorded before the flip, so its newDirection is the
					// direction travelled along it, not the one after the bounce.
					origin += direction * distance;
					direction.x *= -1f;
				}
				else
				{
					distance = (roofY - radius - origin.y) / direction.y;
					list.Add(new ShotRayResult(origin, origin + direction * distance, direction, distance, SHOT_RAY_RESULT_COLLISION_TYPE.ROOF, null));
					break;
				}
			}
			else
			{
				// The segment stops half a radius short of the hit distance.
				list.Add(new ShotRayResult(origin, origin + direction * (nearestHit.distance - radius / 2f), direction, nearestHit.distance - radius / 2f, SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE, nearestHit.collider));
				break;
			}
		}
		return list;
	}

	private void SetBeginTouchTime(DateTime time)
	{
		this._beginTouchTime = time;
	}

	private DateTime GetBeginTouchTime()
	{
		return this._beginTouchTime;
	}

	private void SetValidTouch(bool valid = true)
	{
		this._isValidTouch = valid;
	}

	public bool IsValidTouch()
	{
		return this._isValidTouch;
	}

	private Vector2 GetBeginTouch()
	{
		return this._beginTouch;
	}

	private void SetBeginTouch(Vector2 touch)
	{
		this._beginTouch = touch;
	}

	private void SetMaxBounceDistance(float distance)
	{
		this._maxBounceDistance = distance;
	}

	private float GetMaxBounceDistance()
	{
		return this._maxBounceDistance;
	}

	private void SetFreezeTouch(Vector2 touch)
	{
		this._freezeTouch = touch;
	}

	private Vector2 GetFreezeTouch()
	{
		return this._freezeTouch;
	}

	private void AddFreezeCursor(float tick)
	{
		this._freezeCursor += tick;
	}

	private void ResetFreezeCursor()
	{
		this._freezeCursor = 0f;
	}

	private float GetFreezeCursor()
	{
		return this._freezeCursor;
	}

	private void SetFreezeState(FREEZE_STATE state)
	{
		this._freezeState = state;
	}

	private FREEZE_STATE GetFreezeState()
	{
		return this._freezeState;
	}
}
