/*
 * Wraps this object's Spine animation, cached in Awake, for a falling buchaiku piece. Play turns
 * looping off, runs the show animation with its sound and switches to the fall animation 0.6 s
 * later; Pause and Resume freeze and restore playback by setting the time scale to 0 and 1.
 */
using Spine.Unity;
using UnityEngine;

public class FallingBuchaiku : MonoBehaviour
{
    [SpineAnimation("", "", true)]
    public string idleAnimationName;

    [SpineAnimation("", "", true)]
    public string showAnimationName;

    [SpineAnimation("", "", true)]
    public string fallAnimationName;

    private SkeletonAnimation _animation;

    private void Awake()
    {
        SetAnimation(GetComponent<SkeletonAnimation>());
    }

    public void Pause()
    {
        GetAnimation().timeScale = 0;
    }

    public void Resume()
    {
        GetAnimation().timeScale = 1;
    }

    public void Play()
    {
        GetAnimation().loop = false;
        GetAnimation().AnimationName = showAnimationName;
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUCHAIKU);
        LeanTween.delayedCall(0.6f, () =>
        {
            GetAnimation().AnimationName = fallAnimationName;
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
