// Stand-in for iTween, a tweening library driven by Hashtables (iTween, iTween.EaseType): the calls
// the scripts make, run as real timed tweens on the engine's frame loop. Keys read: x, y, time,
// speed, delay, easetype, path, alpha, oncomplete, oncompletetarget, oncompleteparams. At the end
// the final value is set and the oncomplete method is called by name (private too) on the
// oncompletetarget, else on the tweened object. Stop cancels an object's tweens and their calls.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween
{
    public enum EaseType
    {
        linear,
        easeInSine,
        easeOutSine,
        easeOutExpo
    }

    private const float DefaultTime = 1f;
    private const EaseType DefaultEase = EaseType.easeOutExpo;

    private class Tween
    {
        public long id;
        // A tween first moves in the frame after the one it was started in.
        public int frame;
        public GameObject target;
        public float delay;
        public float time;
        public float speed;
        public EaseType ease;
        // Reads the start value once the delay is over; returns the setter for an eased ratio
        // and the distance covered (for speed).
        public Func<Transform, KeyValuePair<Action<float>, float>> begin;
        public Action<float> update;
        public float passed;
        public bool canceled;
        public string onComplete;
        public GameObject onCompleteTarget;
        public object onCompleteParams;
    }

    private static readonly List<Tween> _tweens = new List<Tween>();
    private static bool _registered;
    private static long _nextId;

    // Moves by x/y, along the object's own axes, adding to any other movement.
    public static void MoveBy(GameObject target, Hashtable args)
    {
        Vector3 amount = new Vector3(Number(args, "x", 0f), Number(args, "y", 0f), 0f);
        Push(target, args, t =>
        {
            float done = 0f;
            Action<float> update = r =>
            {
                t.position += t.rotation * (amount * (r - done));
                done = r;
            };
            return new KeyValuePair<Action<float>, float>(update, amount.magnitude);
        });
    }

    // Moves to x/y (the other axes kept), or from the current position along the curve through path.
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Vector3[] path = args["path"] as Vector3[];
        Push(target, args, t =>
        {
            Vector3 from = t.position;
            if (path != null)
            {
                Vector3[] points = new Vector3[path.Length + 1];
                points[0] = from;
                Array.Copy(path, 0, points, 1, path.Length);
                return new KeyValuePair<Action<float>, float>(r => t.position = PointOnPath(points, r), PathLength(points));
            }
            Vector3 to = new Vector3(Number(args, "x", from.x), Number(args, "y", from.y), from.z);
            return new KeyValuePair<Action<float>, float>(r => t.position = Lerp(from, to, r), Vector3.Distance(from, to));
        });
    }

    // Fades the sprites of the object and of its children to alpha.
    public static void FadeTo(GameObject target, Hashtable args)
    {
        float to = Number(args, "alpha", 0f);
        Push(target, args, t =>
        {
            SpriteRenderer[] sprites = t.GetComponentsInChildren<SpriteRenderer>(true);
            float from = sprites.Length > 0 ? sprites[0].color.a : to;
            Action<float> update = r =>
            {
                float a = r >= 1f ? to : from + (to - from) * r;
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
            return new KeyValuePair<Action<float>, float>(update, Mathf.Abs(to - from));
        });
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        Hashtable args = new Hashtable();
        args["time"] = time;
        Push(target, args, t =>
        {
            Vector3 from = t.localScale;
            return new KeyValuePair<Action<float>, float>(r => t.localScale = Lerp(from, scale, r), Vector3.Distance(from, scale));
        });
    }

    public static void Stop(GameObject target)
    {
        for (int i = _tweens.Count - 1; i >= 0; i--)
        {
            if (ReferenceEquals(_tweens[i].target, target))
            {
                _tweens[i].canceled = true;
                _tweens.RemoveAt(i);
            }
        }
    }

    private static void Push(GameObject target, Hashtable args, Func<Transform, KeyValuePair<Action<float>, float>> begin)
    {
        if (!_registered)
        {
            _registered = true;
            UnityEngine.Engine.AddSystem(Tick, _tweens.Clear);
        }
        Tween tween = new Tween();
        tween.id = _nextId++;
        tween.frame = Time.frameCount;
        tween.target = target;
        tween.delay = Number(args, "delay", 0f);
        tween.time = Number(args, "time", DefaultTime);
        tween.speed = Number(args, "speed", 0f);
        tween.ease = DefaultEase;
        object ease = args["easetype"];
        if (ease is EaseType)
        {
            tween.ease = (EaseType)ease;
        }
        else if (ease is string)
        {
            tween.ease = (EaseType)Enum.Parse(typeof(EaseType), (string)ease, true);
        }
        tween.begin = begin;
        tween.onComplete = args["oncomplete"] as string;
        tween.onCompleteTarget = args["oncompletetarget"] as GameObject;
        tween.onCompleteParams = args["oncompleteparams"];
        _tweens.Add(tween);
    }

    private static void Tick()
    {
        float dt = Time.deltaTime;
        List<Tween> ended = new List<Tween>();
        foreach (Tween tween in _tweens.ToArray())
        {
            if (tween.canceled || tween.frame == Time.frameCount)
            {
                continue;
            }
            if (tween.target == null)
            {
                _tweens.Remove(tween);
                continue;
            }
            // A tween lives on its object, so it waits while the object is inactive.
            if (!tween.target.activeInHierarchy)
            {
                continue;
            }
            tween.passed += dt;
            if (tween.passed < tween.delay)
            {
                continue;
            }
            if (tween.update == null)
            {
                KeyValuePair<Action<float>, float> started = tween.begin(tween.target.transform);
                tween.update = started.Key;
                if (tween.speed > 0f)
                {
                    tween.time = started.Value / tween.speed;
                }
            }
            float run = tween.passed - tween.delay;
            if (run >= tween.time)
            {
                ended.Add(tween);
            }
            else
            {
                tween.update(Ease(tween.ease, run / tween.time));
            }
        }

        // The tween that ended earliest (the most overdue) completes first.
        ended.Sort((a, b) =>
        {
            int c = (b.passed - b.delay - b.time).CompareTo(a.passed - a.delay - a.time);
            return c != 0 ? c : a.id.CompareTo(b.id);
        });
        foreach (Tween tween in ended)
        {
            if (tween.canceled)
            {
                continue;
            }
            _tweens.Remove(tween);
            if (tween.target == null)
            {
                continue;
            }
            try
            {
                tween.update(1f);
                GameObject receiver = tween.onCompleteTarget != null ? tween.onCompleteTarget : tween.target;
                if (tween.onComplete != null && receiver != null)
                {
                    receiver.SendMessage(tween.onComplete, tween.onCompleteParams, SendMessageOptions.DontRequireReceiver);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // A number given as int, float or double.
    private static float Number(Hashtable args, string key, float otherwise)
    {
        return args.Contains(key) ? Convert.ToSingle(args[key]) : otherwise;
    }

    private static float Ease(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.easeInSine:
                return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case EaseType.easeOutSine:
                return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeOutExpo:
                return 1f - Mathf.Pow(2f, -10f * t);
            default:
                return t;
        }
    }

    private static Vector3 Lerp(Vector3 from, Vector3 to, float r)
    {
        return r >= 1f ? to : from + (to - from) * r;
    }

    // Catmull-Rom curve through the points, the ends extended straight; r = 1 is the last point.
    private static Vector3 PointOnPath(Vector3[] points, float r)
    {
        int last = points.Length - 1;
        if (r >= 1f || last == 0)
        {
            return points[last];
        }
        float s = Mathf.Max(r, 0f) * last;
        int i = Mathf.Min((int)s, last - 1);
        float u = s - i;
        Vector3 p0 = i > 0 ? points[i - 1] : points[0] * 2f - points[1];
        Vector3 p1 = points[i];
        Vector3 p2 = points[i + 1];
        Vector3 p3 = i + 2 <= last ? points[i + 2] : points[last] * 2f - points[last - 1];
        return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
    }

    private static float PathLength(Vector3[] points)
    {
        int steps = 20 * (points.Length - 1);
        float length = 0f;
        Vector3 previous = points[0];
        for (int i = 1; i <= steps; i++)
        {
            Vector3 point = PointOnPath(points, (float)i / steps);
            length += Vector3.Distance(previous, point);
            previous = point;
        }
        return length;
    }
}
