/*
 * Plays a one-shot Spine animation and a sound on this object, then clears the animation and
 * deactivates the object; Awake must run first so the cached SkeletonAnimation is set.
 */
using UnityEngine;

using Spine.Unity;

public class ShotMitanexSuperBird : MonoBehaviour
{
	[SpineAnimation("", "", true)]
	public string superBirdAnimation;

	private SkeletonAnimation _animation;

	private void Awake()
	{
		SetAnimation(GetComponent<SkeletonAnimation>());
	}

	public void Play()
	{
		GetAnimation().AnimationName = superBirdAnimation;
		AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.SKILL_BOMB_SET);
		// Each Play call schedules its own callback, so replaying within 1.233 s still hides the
		// object at the first call's deadline.
		LeanTween.delayedCall(1.233f, () =>
		{
			GetAnimation().AnimationName = string.Empty;
			gameObject.SetActive(false);
		});
	}

	private void SetAnimation(SkeletonAnimation animation)
	{
		_animation = animation;
	}

	public SkeletonAnimation GetAnimation()
	{
		return _animation;
	}
}
