/*
 * Drives the shooter character's Spine animation and its super bird, and exposes one instance
 * through GetSharedInstance. Each state picks a with-bird or without-bird animation depending on
 * whether CallBird has sent the bird away. Pointing hides the play-count text, and the shooting
 * states show it again when a coroutine returns them to waiting. PlayManager uses CallBird's
 * callback to re-enable play.
 */
using Spine.Unity;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ShotMitanex : MonoBehaviour {
	#region params
	public enum ANIMATION_STATE {
		WAITING,
		POINTING,
		NORMAL_SHOOTING,
		SUPER_SHOOTING
	}
	
	private static ShotMitanex _instance = null;

	public ShotMitanexSuperBird _superBird;

	private SkeletonAnimation _animation;
	private ANIMATION_STATE _animationState;
	
	[SpineAnimation]
	public string waitingAnimationName;
	[SpineAnimation]
	public string waitingNoBirdAnimationName;
	[SpineAnimation]
	public string pointingAnimationName;
	[SpineAnimation]
	public string pointingNoBirdAnimationName;
	[SpineAnimation]
	public string shootingNormalAnimationName;
	[SpineAnimation]
	public string shootingNormalNoBirdAnimationName;
	[SpineAnimation]
	public string shootingSuperAnimationName;

	private bool _isBirdGone;
	#endregion

	#region Getter & Setter
	private static void SetInstance( ShotMitanex instance ) {
		_instance = instance;
	}
	
	public static ShotMitanex GetSharedInstance() {
		return _instance;
	}
	#endregion
	
	#region Unity
	/// <summary>
	/// The animation is fetched in Awake so that Start, which Unity runs after the Awake calls, can
	/// play WAITING.
	/// </summary>
	void Awake() {
		SetInstance( this );
		SetAnimation( GetComponent<SkeletonAnimation>() );
	}
	
	void Start() {
		Play( ANIMATION_STATE.WAITING );
	}
	#endregion

	#region process & implement
	/// <summary>
	/// Marks the bird gone before switching to WAITING, so the no-bird waiting animation is chosen.
	/// The callback fires 1.033 s later.
	/// </summary>
	public void CallBird( Action endListener ) {
		SetIsBirdGone( true );

		GetSuperBird().gameObject.SetActive( true );
		GetSuperBird().Play();
		Play( ANIMATION_STATE.WAITING );
		LeanTween.delayedCall( 1.033f, () => {
			endListener();
		});
	}
	
	/// <summary>
	/// The state is stored after the animation is set. SUPER_SHOOTING has only one animation,
	/// whatever the bird flag.
	/// </summary>
	public void Play( ANIMATION_STATE state ) {
		if( state == ANIMATION_STATE.WAITING ) {
			GetAnimation().loop = true;
			if( !IsBirdGone() ) {
				GetAnimation().AnimationName = waitingAnimationName;
			} else {
				GetAnimation().AnimationName = waitingNoBirdAnimationName;
			}
		} else if( state == ANIMATION_STATE.POINTING ) {
			GetAnimation().loop = false;
			if( !IsBirdGone() ) {
				GetAnimation().AnimationName = pointingAnimationName;
			} else {
				GetAnimation().AnimationName = pointingNoBirdAnimationName;
			}
			PlayManager.GetSharedInstance().GetUIController().HidePlayCountText( true );
		} else if( state == ANIMATION_STATE.NORMAL_SHOOTING ) {
			GetAnimation().loop = false;
			if( !IsBirdGone() ) {
				GetAnimation().AnimationName = shootingNormalAnimationName;
			} else {
				GetAnimation().AnimationName = shootingNormalNoBirdAnimationName;
			}

			// Normal shots return to waiting after 0.667 s and super shots after 1 s. Earlier
			// coroutines are not stopped, so each one still switches back when its own delay ends.
			StartCoroutine( DelayAfterPlayWaiting( 0.667f ) );
		} else if( state == ANIMATION_STATE.SUPER_SHOOTING ) {
			GetAnimation().loop = false;
			GetAnimation().AnimationName = shootingSuperAnimationName;

			StartCoroutine( DelayAfterPlayWaiting( 1f ) );
		}

		SetAnimationState( state );
	}

	/// <summary>
	/// Shows the play-count text again after the delay, then plays WAITING with the current bird
	/// flag.
	/// </summary>
	IEnumerator DelayAfterPlayWaiting( float delay ) {
		yield return new WaitForSeconds( delay );

		PlayManager.GetSharedInstance().GetUIController().HidePlayCountText( false );
		Play( ANIMATION_STATE.WAITING );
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

	/// <summary>
	/// Public; this is the only way to bring the bird back after CallBird.
	/// </summary>
	public void SetIsBirdGone( bool gone ) {
		_isBirdGone = gone;
	}

	private bool IsBirdGone() {
		return _isBirdGone;
	}

	private ShotMitanexSuperBird GetSuperBird() {
		return _superBird;
	}
	#endregion
}
