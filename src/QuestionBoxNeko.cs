/*
 * Plays the question-box character's Spine animations from a small state enum and chains some
 * states into others with LeanTween timers. Awake plays the looping idle state, which requires a
 * SkeletonAnimation on the same object. Explosion leads into fall, and pop leads into walk.
 */
using Spine.Unity;

using System;

using UnityEngine;

public class QuestionBoxNeko : MonoBehaviour {
	#region params
	public enum ANIMATION_STATE {
		IDLE,
		EXPLOSION,
		FALL,
		POP,
		WALK
	}

	private SkeletonAnimation _animation;
	
	[SpineAnimation]
	public string idleAnimationName;
	[SpineAnimation]
	public string explosionAnimationName;
	[SpineAnimation]
	public string fallAnimationName;
	[SpineAnimation]
	public string popAnimationName;
	[SpineAnimation]
	public string walkAnimationName;
	#endregion

	#region Unity
	void Awake() {
		SetAnimation( GetComponent<SkeletonAnimation>() );

		Play( ANIMATION_STATE.IDLE );
	}
	#endregion

	#region processs & implement
	/// <summary>
	/// Only EXPLOSION uses endListener, calling it if non-null after 0.6 s and then switching to
	/// FALL.
	/// </summary>
	public void Play( ANIMATION_STATE state, Action endListener = null ) {
		if( state == ANIMATION_STATE.IDLE ) {
			GetAnimation().loop = true;
			GetAnimation().AnimationName = idleAnimationName;
		} else if( state == ANIMATION_STATE.EXPLOSION ) {
			AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.QUESTION_BOX );

			GetAnimation().loop = false;
			GetAnimation().AnimationName = explosionAnimationName;

			LeanTween.delayedCall( 0.6f, () => {
				if( endListener != null ) {
					endListener();
				}
				Play( ANIMATION_STATE.FALL );
			} );

			AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.GOT_QUESTION_BOX );
		} else if( state == ANIMATION_STATE.FALL ) {
			GetAnimation().loop = true;
			GetAnimation().AnimationName = fallAnimationName;

			// Falls to y = -16.5 over 1.2 s while the fall animation loops.
			LeanTween.moveY( gameObject, -16.5f, 1.2f );
		} else if( state == ANIMATION_STATE.POP ) {
			// After 1 s the pop animation starts; 0.8 s later the state switches to WALK.
			LeanTween.delayedCall( 1f, () => {
				GetAnimation().AnimationName = popAnimationName;
				GetAnimation().loop = true;

				LeanTween.delayedCall( 0.8f, () => {
					Play( ANIMATION_STATE.WALK );
				} );
			} );
		} else if( state == ANIMATION_STATE.WALK ) {
			GetAnimation().loop = true;
			GetAnimation().AnimationName = walkAnimationName;

			// Walks to x = -5.5 over 1.5 s.
			LeanTween.moveX( gameObject, -5.5f, 1.5f );
			AudioPlayManager.GetSharedInstance().PlaySFX( SFXType.WALK_QUESTION_BOX );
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
	#endregion
}
