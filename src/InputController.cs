/*
 * Turns the primary button and mouse movement into touch begin, move and end callbacks that carry
 * the pointer's screen position. Update polls once per frame. A press sets the held flag and
 * broadcasts begin, and a release clears it and broadcasts end. Move fires only while the button
 * is held and either mouse axis is nonzero. Each phase has its own multicast delegate, which
 * listeners join and leave separately.
 */
using UnityEngine;
using UnityEngine.Events;

public class InputController : MonoBehaviour
{
	const string INPUT_BUTTON_NAME = "Fire1";
	const string INPUT_X_NAME = "Mouse X";
	const string INPUT_Y_NAME = "Mouse Y";

	UnityAction<Vector2> _onTouchBeginAction;
	UnityAction<Vector2> _onTouchMoveAction;
	UnityAction<Vector2> _onTouchEndAction;

	/// <summary>
	/// Set on press and cleared on release; move broadcasts are sent only while it is true.
	/// </summary>
	bool _isTouchBegin;

	void Start()
	{
	}

	void Update()
	{
		InputProcess();
	}

	void InputProcess()
	{
		// Press is checked first, so a press and release in the same frame fires begin and then
		// end.
		if (Input.GetButtonDown(INPUT_BUTTON_NAME))
		{
			SetIsTouchBegin(true);
			BroadcastTouchBegin(Input.mousePosition);
		}
		if (Input.GetButtonUp(INPUT_BUTTON_NAME))
		{
			SetIsTouchBegin(false);
			BroadcastTouchEnd(Input.mousePosition);
		}

		// The axes serve only as a motion test; the position sent is always Input.mousePosition,
		// with its z dropped by the conversion to Vector2.
		if (Input.GetAxis(INPUT_X_NAME) != 0 || Input.GetAxis(INPUT_Y_NAME) != 0)
		{
			if (IsTouchBegin()) 
			{
				BroadcastTouchMove(Input.mousePosition);
			}
		}
	}

	/// <summary>
	/// Null arguments are skipped, so one phase can be unsubscribed without touching the others.
	/// </summary>
	public void RemoveTouchListener(UnityAction<Vector2> begin = null, UnityAction<Vector2> move = null, UnityAction<Vector2> end = null)
	{
		if (begin != null) 
		{
			_onTouchBeginAction -= begin;
		}

		if (move != null) 
		{
			_onTouchMoveAction -= move;
		}

		if (end != null) 
		{
			_onTouchEndAction -= end;
		}
	}

	public void AddTouchListener(UnityAction<Vector2> begin = null, UnityAction<Vector2> move = null, UnityAction<Vector2> end = null)
	{
		if (begin != null) 
		{
			_onTouchBeginAction += begin;
		}

		if (move != null) 
		{
			_onTouchMoveAction += move;
		}

		if (end != null) 
		{
			_onTouchEndAction += end;
		}
	}

	void BroadcastTouchBegin(Vector2 point)
	{
		// The delegate is null once it has no subscribers, so it is checked before it is invoked.
		if (_onTouchBeginAction != null) 
		{
			_onTouchBeginAction(point);
		}
	}

	void BroadcastTouchMove(Vector2 point)
	{
		if (_onTouchMoveAction != null) 
		{
			_onTouchMoveAction(point);
		}
	}

	void BroadcastTouchEnd(Vector2 point)
	{
		if (_onTouchEndAction != null) 
		{
			_onTouchEndAction(point);
		}
	}

	void SetIsTouchBegin(bool begin = true)
	{
		_isTouchBegin = begin;
	}

	bool IsTouchBegin()
	{
		return _isTouchBegin;
	}
}
