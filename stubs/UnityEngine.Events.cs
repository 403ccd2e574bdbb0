// Stand-in for UnityEngine.Events: events that call their listeners, persistent ones included.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase CopyPersistent();
        public void RemoveAllListeners() { Clear(); }
        protected abstract void Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); }
        protected override void Clear() { _listeners.Clear(); }
        /// <summary>
        /// Gives an empty event of the same type, so a copy made by Instantiate hears no listener;
        /// Unity's copy keeps the persistent calls set in the scene.
        /// </summary>
        internal override UnityEventBase CopyPersistent() { return (UnityEventBase)Activator.CreateInstance(GetType()); }

        /// <summary>Calls a copy of the listeners, so one removed inside a handler still hears this call.</summary>
        public void Invoke()
        {
            foreach (UnityAction a in _listeners.ToArray()) a();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); }
        protected override void Clear() { _listeners.Clear(); }
        internal override UnityEventBase CopyPersistent() { return (UnityEventBase)Activator.CreateInstance(GetType()); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in _listeners.ToArray()) a(arg0);
        }
    }
}
