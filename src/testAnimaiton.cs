using UnityEngine;
using Spine.Unity;

public class testAnimaiton : MonoBehaviour
{
    [SpineAnimation]
    public string waitingAnimationName;
    
    [SpineAnimation]
    public string shooting_superAnimationName;


    // Use this for initialization
    void Start()
    {
        // The shooting_super animation starts looping as soon as this object starts.
        SkeletonAnimation animation = GetComponent<SkeletonAnimation>();
        animation.loop = true;
        animation.AnimationName = shooting_superAnimationName;
    }
	
    // Update is called once per frame
    void Update()
    {
		
    }
}
