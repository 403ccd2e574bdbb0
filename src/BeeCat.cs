/*
 * Plays a Spine bee that appears, flies to a target and leaves. Move only stores the target and
 * end listener; Play(SHOW) starts the sequence. After 0.333 s the bee switches to the looping fly
 * animation and tweens to the target. On arrival it plays the out animation, calls the listener
 * 0.533 s later and destroys itself 0.2 s after that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class BeeCat : MonoBehaviour
{
    public enum ANIMATION_STATE
    {
        SHOW,
        FLY,
        OUT
    }

    private SkeletonAnimation _animation = null;
    private ANIMATION_STATE _animationState = ANIMATION_STATE.SHOW;
    private Vector3 _moveTo = Vector3.zero;
    private Action _endListener = null;
    
    [SpineAnimation] public string showAnimationName;
    [SpineAnimation] public string flyAnimationName;
    [SpineAnimation] public string outNormalAnimationName;

    void Awake()
    {
        SetAnimation(GetComponent<SkeletonAnimation>());
    }

    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// Must be called before SHOW's 0.333 s delay ends, because RealMove reads the stored target at
    /// that point; otherwise the bee flies to the world origin.
    /// </summary>
    public void Move(Vector3 position, Action endListener = null)
    {
        _moveTo = position;
        _endListener = endListener;
    }

    private void RealMove()
    {
        var distance = Vector3.Distance(transform.position, _moveTo);
        // Duration grows with distance at 0.15 s per unit, so 10 units take 1.5 s.
        LeanTween.move(gameObject, _moveTo, distance* 0.15f).setOnComplete(()=>{
            Play(ANIMATION_STATE.OUT);
        });
    }

    public void Play(ANIMATION_STATE state)
    {
        switch(state)
        {
            case ANIMATION_STATE.SHOW:
                AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BEE_START);
                GetAnimation().AnimationName = showAnimationName;
                StartCoroutine(DelayFly());
                break;
            case ANIMATION_STATE.FLY:
                // Fly loops until the tween ends; OUT turns looping off so the leave animation
                // plays once.
                GetAnimation().loop = true;
                GetAnimation().AnimationName = flyAnimationName;
                break;
            case ANIMATION_STATE.OUT:
                GetAnimation().loop = false;
                GetAnimation().AnimationName = outNormalAnimationName;
                StartCoroutine(DelayDestroy());
                break;
        }
        SetAnimationState(state);
    }

    private IEnumerator DelayFly()
    {
        yield return new WaitForSeconds(0.333f);
        Play(ANIMATION_STATE.FLY);
        RealMove();
    }

    private IEnumerator DelayDestroy()
    {
        yield return new WaitForSeconds(0.533f);
        if(_endListener != null) _endListener();
        yield return new WaitForSeconds(0.2f);
        Destroy(gameObject);
    }

    private void SetAnimation(SkeletonAnimation animation) { _animation = animation; }
    public SkeletonAnimation GetAnimation() { return _animation; }

    private void SetAnimationState(ANIMATION_STATE state) { _animationState = state; }
    public ANIMATION_STATE GetAnimationState() { return _animationState; }
}
