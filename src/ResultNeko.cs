/*
 * Plays the result character's Spine animation for closed, clear, fail and retry, and reports the
 * end of each timed state through a callback. The last requested state is stored for
 * GetAnimationState. Awake starts in the closed state.
 */
using Spine.Unity;

using System;

using UnityEngine;

public class ResultNeko : MonoBehaviour {
	#region params
	public enum ANIMATION_STATE {
		CLOSED,
		CLEAR_1,
		CLEAR_2,
		CLEAR_3,
		FAIL,
		RETRY
	}

	private SkeletonAnimation _animation;
	private ANIMATION_STATE _animationState;
	
	[SpineAnimation]
	public string closedAnimationName;
	[SpineAnimation]
	public string clearAnimationName;
	[SpineAnimation]
	public string failAnimationName;
	[SpineAnimation]
	public string retryAnimationName;
	#endregion

	#region Unity
	void Awake() {
		SetAnimation( GetComponent<SkeletonAnimation>() );

		Play( ANIMATION_STATE.CLOSED );
	}
	#endregion

	#region processs & implement
	/// <summary>
	/// The state is recorded before branching. CLOSED does not set loop, so it keeps the previous
	/// loop setting. The clear, fail and retry states call endListener without a null check, so
	/// those callers must pass one.
	/// </summary>
	public void Play( ANIMATION_STATE state, Action endListener = null ) {
		SetAnimationState( state );
		if( state == ANIMATION_STATE.CLOSED ) {
			GetAnimation().AnimationName = closedAnimationName;
		} else if( state == ANIMATION_STATE.CLEAR_1 || state == ANIMATION_STATE.CLEAR_2 || state == ANIMATION_STATE.CLEAR_3 ) {
			GetAnimation().loop = false;
			GetAnimation().AnimationName = clearAnimationName;

			LeanTween.delayedCall( 2.6f, () => {
				endListener();
			} );

			LeanTween.delayedCall( 0.4f, () => {
				if( state == ANIMATION_STATE.CLEAR_1 ) {
					AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.FALLING_01 );
				} else if( state == ANIMATION_STATE.CLEAR_2 ) {
					AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.FALLING_02 );
				} else {
					AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.FALLING_03 );
				}
			});
		} else if( state == ANIMATION_STATE.FAIL ) {
			GetAnimation().loop = false;
			GetAnimation().AnimationName = failAnimationName;

			// The fail callback fires at 2.833 s.
			LeanTween.delayedCall( 2.833f, () => {
				endListener();
			} );

			LeanTween.delayedCall( 0.4f, () => {
				AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.FALLING_04 );
			});
		} else if( state == ANIMATION_STATE.RETRY ) {
			GetAnimation().loop = true;
			GetAnimation().AnimationName = retryAnimationName;

			// Retry loops. Its callback fires at 2 s, and 1 s after that the state returns to
			// CLOSED.
			LeanTween.delayedCall( 2f, () => {
				endListener();

				LeanTween.delayedCall( 1f, () => {
					Play( ANIMATION_STATE.CLOSED );
				} );
			} );
		}
	}
	#endregion

	#region Getter & Setter
	private void SetAnimation( SkeletonAnimation animation ) {
		_animation = animation;
	}

	public SkeletonAnimation GetAnimation() {
		return _animation;
	}

	private void SetAnimationState( ANIMATION_STATE state ) {
		_animationState = state;
	}

	public ANIMATION_STATE GetAnimationState() {
		return _animationState;
	}
	#endregion
}
