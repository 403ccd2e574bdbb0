// Not a stand-in itself: the service stand-ins (store, sign-in, ads) give their answers through
// this on a later frame, after the caller's own code has run, as the real services answer
// asynchronously.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class LaterFrame
{
    static List<Action> _pending = new List<Action>();
    static bool _ticking;

    public static void Run(Action answer)
    {
        _pending.Add(answer);
        if (!_ticking)
        {
            _ticking = true;
            Engine.AddSystem(Tick, () => _pending.Clear());
        }
    }

    // Answers queued while these run wait for the next frame.
    static void Tick()
    {
        List<Action> due = _pending;
        _pending = new List<Action>();
        foreach (Action answer in due)
        {
            try
            {
                answer();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
