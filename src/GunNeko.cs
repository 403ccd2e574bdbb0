/*
 * Drives one Spine-animated character; the last instance to run Awake becomes the shared instance
 * other code reaches through GetSharedInstance. Play moves it just below the given position, shows
 * it, restarts its animation and runs the timed music and sound sequence.
 */
using Spine.Unity;
using UnityEngine;

public class GunNeko : MonoBehaviour
{
    [SpineAnimation("", "", true)]
    public string animationName;
	
    public static GunNeko GetSharedInstance()
    {
        return _instance;
    }
	
    private static void SetInstance(GunNeko instance)
    {
        _instance = instance;
    }
	
    private void Awake()
    {
        SetInstance(this);
        SetAnimation(GetComponent<SkeletonAnimation>());
        // Shown at three-quarter scale.
        transform.localScale = Vector3.one * 0.75f;
    }
	
    public void Play(Vector3 pos)
    {
        transform.localPosition = pos + new Vector3(0, -0.7f);
        GetComponent<MeshRenderer>().enabled = true;

        // Clearing the name first makes the next assignment restart the animation even when the
        // name is unchanged.
        GetAnimation().AnimationName = null;
        GetAnimation().AnimationName = animationName;
        // Music is muted for the sequence. The shot sound plays at 1.9 s and music goes back to the
        // player's BGM setting 1.2 s later, 3.1 s after Play.
        AudioPlayManager.GetSharedInstance().BGMMute(true);
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.COWBOY);
        LeanTween.delayedCall(1.9f, () =>
        {
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.COWBOY_SHOT);
            LeanTween.delayedCall(1.2f, () =>
            {
                AudioPlayManager.GetSharedInstance().BGMMute(!SystemData.Get.GetBGM());
            });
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
	private static GunNeko _instance = null;
    private SkeletonAnimation _animation;
}
