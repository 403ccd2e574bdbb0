// Stand-in for LeanTween, a tweening library (LeanTween, LTDescr): the calls the scripts make, run
// as real timed tweens on the engine's frame loop. The value moves over the duration, then the
// final value is set exactly and the on-complete runs; tweens ending in one frame complete in the
// order of their end times. A tween whose object was destroyed is dropped without completing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    private static long _nextId;

    internal readonly long id = _nextId++;
    // A tween first moves in the frame after the one it was started in.
    internal readonly int frame = Time.frameCount;
    internal readonly bool hasTarget;
    internal readonly Transform trans;
    internal readonly GameObject gameObject;
    internal readonly float time;
    // Reads the start value when the tween first runs, and returns the setter for an eased ratio.
    internal readonly Func<Transform, Action<float>> begin;
    internal Action<float> update;
    internal float passed;
    internal bool canceled;
    internal Func<float, float> ease = Linear;
    internal Action onComplete;

    internal LTDescr(bool hasTarget, Transform trans, float time, Func<Transform, Action<float>> begin)
    {
        this.hasTarget = hasTarget;
        this.trans = trans;
        gameObject = trans == null ? null : trans.gameObject;
        this.time = time;
        this.begin = begin;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setEaseInCubic()
    {
        ease = t => t * t * t;
        return this;
    }

    public LTDescr setEaseInOutBounce()
    {
        ease = t => t < 0.5f ? (1f - BounceOut(1f - 2f * t)) * 0.5f : (1f + BounceOut(2f * t - 1f)) * 0.5f;
        return this;
    }

    private static float Linear(float t)
    {
        return t;
    }

    private static float BounceOut(float t)
    {
        const float k = 7.5625f;
        if (t < 1f / 2.75f)
        {
            return k * t * t;
        }
        if (t < 2f / 2.75f)
        {
            t -= 1.5f / 2.75f;
            return k * t * t + 0.75f;
        }
        if (t < 2.5f / 2.75f)
        {
            t -= 2.25f / 2.75f;
            return k * t * t + 0.9375f;
        }
        t -= 2.625f / 2.75f;
        return k * t * t + 0.984375f;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> _tweens = new List<LTDescr>();
    private static bool _registered;

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Push(false, null, delayTime, t => r => { }).setOnComplete(callback);
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        return Push(true, TransformOf(gameObject), time, t =>
        {
            Vector3 from = t.position;
            return r => t.position = Lerp(from, to, r);
        });
    }

    public static LTDescr moveX(GameObject gameObject, float to, float time)
    {
        return Push(true, TransformOf(gameObject), time, t =>
        {
            float from = t.position.x;
            return r => { Vector3 p = t.position; p.x = Lerp(from, to, r); t.position = p; };
        });
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        return Push(true, TransformOf(gameObject), time, t =>
        {
            float from = t.position.y;
            return r => { Vector3 p = t.position; p.y = Lerp(from, to, r); t.position = p; };
        });
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        return Push(true, TransformOf(gameObject), time, t =>
        {
            float from = t.localPosition.x;
            return r => { Vector3 p = t.localPosition; p.x = Lerp(from, to, r); t.localPosition = p; };
        });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        return Push(true, TransformOf(gameObject), time, t =>
        {
            float from = t.localPosition.y;
            return r => { Vector3 p = t.localPosition; p.y = Lerp(from, to, r); t.localPosition = p; };
        });
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Push(true, TransformOf(gameObject), time, Scale(to));
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
    {
        return Push(true, rectTrans, time, Scale(to));
    }

    // Turns each axis the short way round to the given euler angles.
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        return Push(true, TransformOf(gameObject), time, t =>
        {
            Vector3 from = t.eulerAngles;
            Vector3 way = new Vector3(from.x + ShortTurn(from.x, to.x), from.y + ShortTurn(from.y, to.y), from.z + ShortTurn(from.z, to.z));
            return r => t.eulerAngles = r >= 1f ? to : Lerp(from, way, r);
        });
    }

    // Fades the sprites of the object and of its children.
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        return Push(true, TransformOf(gameObject), time, t =>
        {
            SpriteRenderer[] sprites = t.GetComponentsInChildren<SpriteRenderer>(true);
            float from = sprites.Length > 0 ? sprites[0].color.a : to;
            return r =>
            {
                float a = Lerp(from, to, r);
                foreach (SpriteRenderer sprite in sprites)
                {
                    if (sprite == null)
                    {
                        continue;
                    }
                    Color c = sprite.color;
                    c.a = a;
                    sprite.color = c;
                }
            };
        });
    }

    // Drops every tween of the object, without their on-complete calls.
    public static void cancel(GameObject gameObject)
    {
        for (int i = _tweens.Count - 1; i >= 0; i--)
        {
            if (_tweens[i].hasTarget && ReferenceEquals(_tweens[i].gameObject, gameObject))
            {
                _tweens[i].canceled = true;
                _tweens.RemoveAt(i);
            }
        }
    }

    private static Func<Transform, Action<float>> Scale(Vector3 to)
    {
        return t =>
        {
            Vector3 from = t.localScale;
            return r => t.localScale = Lerp(from, to, r);
        };
    }

    private static Transform TransformOf(GameObject gameObject)
    {
        return gameObject == null ? null : gameObject.transform;
    }

    private static LTDescr Push(bool hasTarget, Transform trans, float time, Func<Transform, Action<float>> begin)
    {
        if (!_registered)
        {
            _registered = true;
            UnityEngine.Engine.AddSystem(Tick, _tweens.Clear);
        }
        LTDescr tween = new LTDescr(hasTarget, trans, time, begin);
        _tweens.Add(tween);
        return tween;
    }

    private static void Tick()
    {
        float dt = Time.deltaTime;
        List<LTDescr> ended = new List<LTDescr>();
        foreach (LTDescr tween in _tweens.ToArray())
        {
            if (tween.canceled || tween.frame == Time.frameCount)
            {
                continue;
            }
            if (Gone(tween))
            {
                _tweens.Remove(tween);
                continue;
            }
            if (tween.update == null)
            {
                tween.update = tween.begin(tween.trans);
            }
            tween.passed += dt;
            if (tween.passed >= tween.time)
            {
                ended.Add(tween);
            }
            else
            {
                tween.update(tween.ease(tween.passed / tween.time));
            }
        }

        // The tween that ended earliest (the most overdue) completes first.
        ended.Sort((a, b) =>
        {
            int c = (b.passed - b.time).CompareTo(a.passed - a.time);
            return c != 0 ? c : a.id.CompareTo(b.id);
        });
        foreach (LTDescr tween in ended)
        {
            if (tween.canceled)
            {
                continue;
            }
            _tweens.Remove(tween);
            if (Gone(tween))
            {
                continue;
            }
            try
            {
                tween.update(1f);
                if (tween.onComplete != null)
                {
                    tween.onComplete();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // The tween's object was destroyed (or never given).
    private static bool Gone(LTDescr tween)
    {
        return tween.hasTarget && (tween.trans == null || tween.gameObject == null);
    }

    private static float ShortTurn(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f)
        {
            d -= 360f;
        }
        else if (d < -180f)
        {
            d += 360f;
        }
        return d;
    }

    // Gives the end value itself at r = 1.
    private static float Lerp(float from, float to, float r)
    {
        return r >= 1f ? to : from + (to - from) * r;
    }

    private static Vector3 Lerp(Vector3 from, Vector3 to, float r)
    {
        return r >= 1f ? to : new Vector3(Lerp(from.x, to.x, r), Lerp(from.y, to.y, r), Lerp(from.z, to.z, r));
    }
}
