/*
 * Plays this object's Spine animation, cached in Awake, together with the enter sound when Play is
 * called, then 0.4 s later calls the caller's listener and destroys itself, so the listener must
 * be non-null.
 */
using Spine.Unity;
using UnityEngine;

public class EmptyNeko : MonoBehaviour
{
    [SpineAnimation("", "", true)]
    public string animationName;

    private SkeletonAnimation _animation;

    private void Awake()
    {
        SetAnimation(GetComponent<SkeletonAnimation>());
    }

    public void Play(System.Action endListener)
    {
        GetAnimation().AnimationName = animationName;
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.ENTER_EMPTY);
        LeanTween.delayedCall(0.4f, () =>
        {
            endListener();
            Destroy(gameObject);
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
