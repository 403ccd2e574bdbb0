// Stand-in for the Unity engine (namespace UnityEngine): a plain engine without scenes or drawing.
// It holds only the members the game's scripts call. What the game's logic reads back is real:
// the object model with Unity's fake null, the transform tree, messages found by reflection, the
// frame loop with coroutines, math, PlayerPrefs, Resources, input, the camera, 2D raycasts and
// WWW. What only draws or sounds keeps its values and does nothing else. Scene content that is
// not written anywhere comes out as blank objects (see Blanks below).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    // ------------------------------------------------------------------ attributes
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    // ------------------------------------------------------------------ object model
    public class Object
    {
        private static int _nextId = 1;
        internal readonly int _id = _nextId++;
        internal bool _destroyed;
        private string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }


        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }
        public override int GetHashCode() { return _id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Engine.Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }

        /// <summary>
        /// The mark goes on the root of target's hierarchy, so passing a child keeps the child's
        /// whole tree across scene loads; Unity applies DontDestroyOnLoad only to root objects and
        /// warns for a child.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._keep = true;
        }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true, position, rotation); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type)
        {
            foreach (Component c in Engine.LiveComponents())
                if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) return c;
            return null;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal Transform _transform;
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _blank;
        internal bool _keep;
        internal bool _asset;
        internal HashSet<Type> _blankAdded;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool blank)
        {
            this.name = name;
            _blank = blank;
            _transform = blank ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            Engine.AddRoot(this);
        }

        internal static GameObject Blank(string name, Transform parent)
        {
            GameObject go = new GameObject(name, true);
            if (parent != null) go._transform.SetParent(parent, false);
            return go;
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return _transform; } }
        /// <summary>
        /// Any string is accepted; Unity throws when the tag is not defined in the project's tag
        /// list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform t = _transform;
                for (; t != null; t = t._parent)
                    if (!t._gameObject._activeSelf) return false;
                return !_destroyed && !_transform.root._gameObject._asset;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.ActiveChanged(this, after);
        }


        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(_transform)) return _transform;
                // A RectTransform takes the place of the plain Transform, as in Unity.
                Transform old = _transform;
                RectTransform rt = new RectTransform();
                rt._gameObject = this;
                rt.CopyTreeFrom(old);
                _components[_components.IndexOf(old)] = rt;
                _transform = rt;
                return rt;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
                if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            // On a blank object, a concrete component type that isn't there is added on the first
            // ask and returned, so content that isn't written anywhere still answers; Unity
            // returns null. _blankAdded allows this once per type: after that component is
            // destroyed, asking again gives null.
            if (_blank && !_destroyed && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                _blankAdded = _blankAdded ?? new HashSet<Type>();
                if (_blankAdded.Add(type)) return AddComponent(type);
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in _components)
                if (!c._destroyed && c.GetType().Name == type) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public T[] GetComponents<T>()
        {
            return _components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in _transform.Walk())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go._components)
                    if (!c._destroyed && c is T t) return t;
            }
            // If nothing matched, a blank falls back to its own GetComponent, which adds the
            // component to the blank itself even when includeInactive is false; Unity returns null
            // here.
            if (_blank && typeof(Component).IsAssignableFrom(typeof(T)))
                return GetComponent<T>();
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            foreach (GameObject go in _transform.Walk())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go._components)
                    if (!c._destroyed && c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Walks up through inactive objects too, where Unity's form without includeInactive
        /// returns only components on active objects; unlike GetComponent, it never adds a
        /// component to a blank.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                T c = t._gameObject.GetComponents<T>().FirstOrDefault();
                if (c != null) return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (Component c in _components.ToArray())
                if (c is MonoBehaviour mb && !c._destroyed)
                    found |= Messages.Call(mb, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>Finds an active object by name, or by path from a root.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject root in Engine.Roots())
            {
                if (!root.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                    if (root.name == parts[0])
                    {
                        Transform t = root._transform.FindExisting(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                    continue;
                }
                foreach (GameObject go in root._transform.Walk())
                    if (go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }


    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject?._transform; } }
        public override string name { get { return _gameObject?.name; } set { if (_gameObject != null) _gameObject.name = value; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return _gameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
        public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && _gameObject != null && _gameObject.activeInHierarchy && mb._awoken)
                    Messages.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        internal int _order;


        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            IEnumerator e = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            Coroutine c = Engine.StartCoroutine(this, e);
            if (c != null) c._methodName = methodName;
            return c;
        }


        public static void print(object message) { Debug.Log(message); }
    }


    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition = Vector3.zero;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        internal void CopyTreeFrom(Transform old)
        {
            _parent = old._parent;
            _children.AddRange(old._children);
            foreach (Transform c in _children) c._parent = this;
            if (_parent != null) _parent._children[_parent._children.IndexOf(old)] = this;
            _localPosition = old._localPosition;
            _localRotation = old._localRotation;
            _localScale = old._localScale;
        }

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount { get { return _children.Count; } }

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.FromToRotation(Vector3.forward, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = _localRotation * Vector3.Scale(_localScale, p) + _localPosition;
            return _parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = _parent == null ? p : _parent.InverseTransformPoint(p);
            v = Quaternion.Inverse(_localRotation) * (v - _localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            for (Transform t = p; t != null; t = t._parent)
                if (t == this) return;
            bool wasActive = _gameObject.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            if (_parent != null) _parent._children.Remove(this);
            else Engine.RemoveRoot(_gameObject);
            _parent = p;
            if (p != null) p._children.Add(this);
            else Engine.AddRoot(_gameObject);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                _localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool isActive = _gameObject.activeInHierarchy;
            if (wasActive != isActive) Engine.ActiveChanged(_gameObject, isActive);
        }


        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count) throw new UnityException("Transform child out of bounds");
            return _children[index];
        }

        /// <summary>
        /// Does nothing on a root object, whose order among the scene's roots Unity would change.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            List<Transform> list = _parent._children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        /// <summary>
        /// Finds a child by name or path (inactive children too). A path that isn't there is scene
        /// content that isn't written anywhere: it is made as blank child objects.
        /// </summary>
        public Transform Find(string n)
        {
            Transform found = FindExisting(n);
            if (found != null) return found;
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = t.Child(part);
                t = next ?? GameObject.Blank(part, t)._transform;
            }
            return t;
        }


        internal Transform FindExisting(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.Child(part);
                if (t == null) return null;
            }
            return t;
        }

        private Transform Child(string part)
        {
            foreach (Transform c in _children)
                if (c._gameObject.name == part && !c._gameObject._destroyed) return c;
            return null;
        }

        internal IEnumerable<GameObject> Walk()
        {
            yield return _gameObject;
            foreach (Transform c in _children.ToArray())
                foreach (GameObject g in c.Walk())
                    yield return g;
        }

        public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        // The stand-in has no layout pass: the anchored position is the local position.
        public Vector2 anchoredPosition
        {
            get { return new Vector2(_localPosition.x, _localPosition.y); }
            set { _localPosition = new Vector3(value.x, value.y, _localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        /// <summary>
        /// The size is sizeDelta alone: sizeDelta (100, 100) with pivot (0.5, 0.5) gives (-50, -50,
        /// 100, 100), and pivot (0, 1) gives (0, -100, 100, 100). Unity adds the parent's size
        /// times (anchorMax - anchorMin), so anchors stretched over a 750 by 1334 parent with
        /// sizeDelta zero give 750 by 1334 there but 0 by 0 here.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }

    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    // ------------------------------------------------------------------ the frame loop
    /// <summary>
    /// Not Unity API: the part of the player that runs frames. The host calls Step once a frame
    /// with the elapsed time, and registers the scene loader; stand-ins register per-frame ticks.
    /// </summary>
    public static class Engine
    {
        private static readonly List<GameObject> _roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Action> _systems = new List<Action>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _pendingDestroys = new List<Object>();
        private static readonly List<KeyValuePair<float, Object>> _timedDestroys = new List<KeyValuePair<float, Object>>();
        private static List<Component> _batch;
        private static int _order;
        private static int _pendingScene = -1;

        /// <summary>Builds the scene with this build index (set by the host).</summary>
        public static Action<int> SceneLoader;
        public static int ActiveScene { get; private set; } = -1;
        public static bool QuitRequested { get; set; }

        private static readonly List<Action> _resets = new List<Action>();

        /// <summary>Runs tick once a frame; Reset calls reset, which forgets the system's pending work.</summary>
        public static void AddSystem(Action tick, Action reset)
        {
            _systems.Add(tick);
            _resets.Add(reset);
        }

        /// <summary>A scene-placed root object whose content isn't written anywhere: it hands out blanks.</summary>
        public static GameObject SceneObject(string name) { return new GameObject(name, true); }

        internal static void AddRoot(GameObject go) { if (!_roots.Contains(go)) _roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { _roots.Remove(go); }
        public static IEnumerable<GameObject> Roots() { return _roots.Where(r => !r._destroyed).ToArray(); }

        internal static IEnumerable<Component> LiveComponents()
        {
            foreach (GameObject root in Roots())
                foreach (GameObject go in root._transform.Walk())
                    foreach (Component c in go._components.ToArray())
                        if (!c._destroyed) yield return c;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb._order = _order++;
                _behaviours.Add(mb);
            }
            if (_batch != null) { _batch.Add(c); return; }
            Blanks.Fill(c);
            if (c is MonoBehaviour m && c.gameObject.activeInHierarchy) Wake(m);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (mb._awoken || mb._destroyed) return;
            mb._awoken = true;
            Messages.Send(mb, "Awake");
            if (mb._enabled && !mb._destroyed && mb.gameObject.activeInHierarchy) Messages.Send(mb, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (GameObject g in go._transform.Walk().ToArray())
            {
                if (g.activeInHierarchy != active) continue;
                foreach (Component c in g._components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb._destroyed) continue;
                    if (active)
                    {
                        if (!mb._awoken) Wake(mb);
                        else if (mb._enabled) Messages.Send(mb, "OnEnable");
                    }
                    else
                    {
                        StopAllCoroutines(mb);
                        if (mb._awoken && mb._enabled) Messages.Send(mb, "OnDisable");
                    }
                }
            }
        }

        /// <summary>Builds objects as a scene does: every component exists before any Awake runs.</summary>
        public static void BuildScene(Action build)
        {
            List<Component> batch = _batch = new List<Component>();
            try { build(); }
            finally { _batch = null; }
            foreach (Component c in batch) Blanks.Fill(c);
            foreach (Component c in batch)
                if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Wake(mb);
        }

        public static void LoadScene(int index)
        {
            if (SceneLoader == null) throw new InvalidOperationException("no scene loader registered");
            _pendingScene = index;
        }

        private static void SwitchScene()
        {
            int index = _pendingScene;
            _pendingScene = -1;
            foreach (GameObject root in Roots())
                if (!root._keep) DestroyNow(root);
            ActiveScene = index;
            BuildScene(() => SceneLoader(index));
        }

        /// <summary>Loads a scene at once (the host's first scene, tests).</summary>
        public static void LoadSceneNow(int index)
        {
            _pendingScene = index;
            SwitchScene();
        }

        /// <summary>Destroys every object and forgets all running work (tests start from here).</summary>
        public static void Reset()
        {
            foreach (GameObject root in Roots()) DestroyNow(root);
            _roots.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _pendingDestroys.Clear();
            _timedDestroys.Clear();
            foreach (Action reset in _resets) reset();
            _pendingScene = -1;
            ActiveScene = -1;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
        }

        /// <summary>Runs one frame that lasted the given seconds.</summary>
        public static void Step(float seconds)
        {
            Time.Advance(seconds);
            Input.BeginFrame();

            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._started || !mb._awoken || mb._destroyed || !mb._enabled || !mb.gameObject.activeInHierarchy) continue;
                mb._started = true;
                Messages.Send(mb, "Start");
            }

            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (mb._started && !mb._destroyed && mb._enabled && mb.gameObject.activeInHierarchy)
                    Messages.Send(mb, "Update", false);

            foreach (Coroutine c in _coroutines.ToArray())
                if (!c._done && c.Ready()) Resume(c);
            _coroutines.RemoveAll(c => c._done);

            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (mb._started && !mb._destroyed && mb._enabled && mb.gameObject.activeInHierarchy)
                    Messages.Send(mb, "LateUpdate", false);

            foreach (Action tick in _systems.ToArray())
            {
                try { tick(); }
                catch (Exception ex) { Debug.LogException(ex); }
            }

            foreach (KeyValuePair<float, Object> d in _timedDestroys.ToArray())
                if (Time.time >= d.Key) { _timedDestroys.Remove(d); _pendingDestroys.Add(d.Value); }
            while (_pendingDestroys.Count > 0)
            {
                Object[] list = _pendingDestroys.ToArray();
                _pendingDestroys.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
            _behaviours.RemoveAll(b => b._destroyed);

            if (_pendingScene >= 0) SwitchScene();
            Input.EndFrame();
        }

        internal static void Destroy(Object obj, float t)
        {
            if (Object.IsNull(obj)) return;
            if (t > 0f) _timedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
            else if (!_pendingDestroys.Contains(obj)) _pendingDestroys.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                GameObject[] all = go._transform.Walk().ToArray();
                foreach (GameObject g in all)
                    foreach (Component c in g._components.ToArray())
                        if (c is MonoBehaviour mb && !mb._destroyed)
                        {
                            StopAllCoroutines(mb);
                            if (active && g.activeInHierarchy && mb._awoken && mb._enabled) Messages.Send(mb, "OnDisable");
                        }
                foreach (GameObject g in all)
                    foreach (Component c in g._components.ToArray())
                        if (c is MonoBehaviour mb && !mb._destroyed && mb._awoken) Messages.Send(mb, "OnDestroy");
                if (go._transform._parent != null) go._transform._parent._children.Remove(go._transform);
                else RemoveRoot(go);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g._components) c._destroyed = true;
                    g._destroyed = true;
                }
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (comp is MonoBehaviour mb)
                {
                    StopAllCoroutines(mb);
                    if (mb.gameObject.activeInHierarchy && mb._awoken && mb._enabled) Messages.Send(mb, "OnDisable");
                    if (mb._awoken) Messages.Send(mb, "OnDestroy");
                }
                comp._destroyed = true;
                comp.gameObject._components.Remove(comp);
            }
            else obj._destroyed = true;
        }

        // ---- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine);
            Resume(c);
            if (!c._done) _coroutines.Add(c);
            return c;
        }

        private static void Resume(Coroutine c)
        {
            while (c._stack.Count > 0)
            {
                IEnumerator top = c._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    c._done = true;
                    return;
                }
                if (c._done) return;
                if (!more) { c._stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c._stack.Push(nested); continue; }
                c.Wait(y);
                return;
            }
            c._done = true;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine, IEnumerator e, string method)
        {
            foreach (Coroutine c in _coroutines)
                if (c._owner == owner && (c == routine || (e != null && c._root == e) || (method != null && c._methodName == method)))
                    c._done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in _coroutines)
                if (c._owner == owner) c._done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal string _methodName;
        internal bool _done;
        private object _wait;
        private float _until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _root = routine;
            _stack.Push(routine);
        }

        internal void Wait(object y)
        {
            _wait = y;
            if (y is WaitForSeconds w) _until = Time.time + w._seconds;
            else if (y is WaitForSecondsRealtime r) _until = Time.realtimeSinceStartup + r.waitTime;
        }

        internal bool Ready()
        {
            if (_owner._destroyed) { _done = true; return false; }
            switch (_wait)
            {
                case WaitForSeconds _: return Time.time >= _until;
                case WaitForSecondsRealtime _: return Time.realtimeSinceStartup >= _until;
                case Coroutine c: return c._done;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return true;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }


    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        private readonly float _until;
        public WaitForSecondsRealtime(float time) { waitTime = time; _until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < _until; } }
    }



    /// <summary>Finds and calls the scripts' messages by name, private ones too, as Unity does.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> _cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (_cache.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
            if (m == null && args == 1) m = Find(type, name, 0);
            _cache[key] = m;
            return m;
        }

        /// <summary>Sends a message; a message method that returns IEnumerator runs as a coroutine.</summary>
        internal static void Send(MonoBehaviour mb, string name, bool startCoroutine = true)
        {
            MethodInfo m = Find(mb.GetType(), name, 0);
            if (m == null || m.DeclaringType.Assembly == typeof(Engine).Assembly && m.DeclaringType == typeof(MonoBehaviour)) return;
            object r = Invoke(mb, m, null);
            if (startCoroutine && r is IEnumerator e) mb.StartCoroutine(e);
        }

        internal static bool Call(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = Find(mb.GetType(), name, arg == null ? 0 : 1);
            if (m == null) return false;
            object r = Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            if (r is IEnumerator e) mb.StartCoroutine(e);
            return true;
        }

        private static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (Exception ex) { Debug.LogException(ex); }
            return null;
        }
    }

    /// <summary>
    /// Scene content that isn't written anywhere. When a component is added, its null public and
    /// [SerializeField] fields of engine object types get blanks, as a scene would have filled them.
    /// </summary>
    internal static class Blanks
    {
        /// <summary>The one length of every blank array or list.</summary>
        internal const int ArrayLength = 64;

        private static readonly Assembly _engine = typeof(Object).Assembly;

        internal static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        /// <summary>
        /// Where Unity leaves an unassigned object reference null, here a script with public Text
        /// label gets a blank child named label carrying a Text, and public GameObject[] items gets
        /// a child items holding 64 blanks named 0 to 63. A single field typed as one of the game's
        /// own scripts takes the first live one in the scene, else a blank carrying a new one. An
        /// existing array keeps its length and only its null slots are filled; a List is filled
        /// only when the field is null.
        /// </summary>
        internal static void Fill(Component c)
        {
            if (c.GetType().Assembly == _engine && !(c is MonoBehaviour)) return;
            foreach (FieldInfo f in Fields(c.GetType()))
            {
                if (!Serialized(f)) continue;
                Type ft = f.FieldType;
                object value = f.GetValue(c);
                if (typeof(Events.UnityEventBase).IsAssignableFrom(ft))
                {
                    if (value == null && !ft.IsAbstract) f.SetValue(c, Activator.CreateInstance(ft));
                    continue;
                }
                if (ft.IsArray && IsEngineObject(ft.GetElementType()))
                {
                    Type et = ft.GetElementType();
                    Array a = (Array)value ?? Array.CreateInstance(et, ArrayLength);
                    Transform holder = null;
                    for (int i = 0; i < a.Length; ++i)
                        if (a.GetValue(i) == null || Object.IsNull((Object)a.GetValue(i)))
                            a.SetValue(Make(et, i.ToString(), holder = holder ?? Holder(c, f.Name), false), i);
                    f.SetValue(c, a);
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && IsEngineObject(ft.GetGenericArguments()[0]))
                {
                    if (value != null) continue;
                    Type et = ft.GetGenericArguments()[0];
                    IList list = (IList)Activator.CreateInstance(ft);
                    Transform holder = Holder(c, f.Name);
                    for (int i = 0; i < ArrayLength; ++i) list.Add(Make(et, i.ToString(), holder, false));
                    f.SetValue(c, list);
                }
                else if (IsEngineObject(ft) && Object.IsNull((Object)value))
                {
                    f.SetValue(c, Make(ft, f.Name, c.transform, true));
                }
            }
        }

        private static Transform Holder(Component c, string name)
        {
            return GameObject.Blank(name, c.transform)._transform;
        }

        private static bool IsEngineObject(Type t)
        {
            return typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && !t.IsAbstract || t == typeof(Component) || t == typeof(Behaviour);
        }

        private static object Make(Type t, string name, Transform parent, bool sceneLookup)
        {
            if (t == typeof(GameObject)) return GameObject.Blank(name, parent);
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (sceneLookup && t.Assembly != _engine && typeof(MonoBehaviour).IsAssignableFrom(t))
                {
                    Object found = Engine.LiveComponents().FirstOrDefault(x => t.IsInstanceOfType(x));
                    if (found != null) return found;
                }
                GameObject go = GameObject.Blank(name, parent);
                if (t == typeof(Transform) || t == typeof(RectTransform)) return go._transform;
                return go.GetComponent(t == typeof(Component) || t == typeof(Behaviour) ? typeof(Transform) : t);
            }
            Object asset = (Object)Activator.CreateInstance(t, true);
            asset.name = name;
            return asset;
        }
    }

    /// <summary>Instantiate: copies a whole hierarchy and points references inside the copy at the copy.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                foreach (FieldInfo f in AllFields(original.GetType())) f.SetValue(copy, f.GetValue(original));
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(source, map);
            List<(Component from, Component to)> pairs = new List<(Component, Component)>();
            foreach (GameObject g in source._transform.Walk())
            {
                GameObject cg = (GameObject)map[g];
                foreach (Component c in g._components)
                {
                    if (c._destroyed || c is Transform) continue;
                    Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc._gameObject = cg;
                    cg._components.Add(cc);
                    map[c] = cc;
                    pairs.Add((c, cc));
                }
            }
            foreach (var p in pairs) CopyFields(p.from, p.to, map);

            root.name = source.name + "(Clone)";
            Transform rt = root._transform;
            if (position.HasValue)
            {
                if (parent != null) rt.SetParent(parent, false);
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                if (worldSpace)
                {
                    Vector3 pos = source._transform.position;
                    Quaternion rot = source._transform.rotation;
                    rt.SetParent(parent, false);
                    rt.position = pos;
                    rt.rotation = rot;
                }
                else rt.SetParent(parent, false);
            }

            foreach (var p in pairs) Engine.ComponentAdded(p.to);
            return original is GameObject ? (Object)root : map[original];
        }

        private static GameObject CopyTree(GameObject g, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(g.name, g._blank);
            copy._activeSelf = g._activeSelf;
            copy.tag = g.tag;
            copy.layer = g.layer;
            if (g._blankAdded != null) copy._blankAdded = new HashSet<Type>(g._blankAdded);
            if (g._transform is RectTransform && !(copy._transform is RectTransform)) copy.AddComponent<RectTransform>();
            Transform t = copy._transform, s = g._transform;
            t._localPosition = s._localPosition;
            t._localRotation = s._localRotation;
            t._localScale = s._localScale;
            if (s is RectTransform sr && t is RectTransform tr)
            {
                tr.anchorMin = sr.anchorMin;
                tr.anchorMax = sr.anchorMax;
                tr.pivot = sr.pivot;
                tr.sizeDelta = sr.sizeDelta;
            }
            map[g] = copy;
            map[s] = t;
            foreach (Transform child in s._children)
            {
                if (child._gameObject._destroyed) continue;
                GameObject cc = CopyTree(child._gameObject, map);
                Engine.RemoveRoot(cc);
                cc._transform._parent = t;
                t._children.Add(cc._transform);
            }
            return copy;
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engine = from.GetType().Assembly == typeof(Object).Assembly && !(from is MonoBehaviour);
            if (from is Behaviour b) ((Behaviour)to)._enabled = b._enabled;
            foreach (FieldInfo f in Blanks.Fields(from.GetType()))
            {
                if (f.IsStatic || f.IsLiteral) continue;
                if (!engine && !Blanks.Serialized(f)) continue;
                object v = f.GetValue(from);
                if (v is Events.UnityEventBase ev) { f.SetValue(to, ev.CopyPersistent()); continue; }
                f.SetValue(to, Remap(v, map));
            }
        }

        private static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; ++i) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) copy.Add(Remap(e, map));
                return copy;
            }
            return v;
        }
    }

    // ------------------------------------------------------------------ math
    public struct Vector2 : IEquatable<Vector2>
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
        public static Vector2 up { get { return new Vector2(0f, 1f); } }
        public static Vector2 down { get { return new Vector2(0f, -1f); } }
        public static Vector2 left { get { return new Vector2(-1f, 0f); } }
        public static Vector2 right { get { return new Vector2(1f, 0f); } }

        public float this[int i]
        {
            get { return i == 0 ? x : i == 1 ? y : throw new IndexOutOfRangeException(); }
            set { if (i == 0) x = value; else if (i == 1) y = value; else throw new IndexOutOfRangeException(); }
        }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public float sqrMagnitude { get { return x * x + y * y; } }
        public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? new Vector2(x / m, y / m) : zero; } }

        public void Set(float nx, float ny) { x = nx; y = ny; }

        public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }
        public static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
        public static float Angle(Vector2 from, Vector2 to)
        {
            float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            return d < 1e-15f ? 0f : (float)Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
        }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
        public static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator *(float d, Vector2 a) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
        public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }

        public bool Equals(Vector2 o) { return x == o.x && y == o.y; }
        public override bool Equals(object o) { return o is Vector2 v && Equals(v); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y); }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
        public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

        public float this[int i]
        {
            get { return i == 0 ? x : i == 1 ? y : i == 2 ? z : throw new IndexOutOfRangeException(); }
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException(); }
        }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

        public void Set(float nx, float ny, float nz) { x = nx; y = ny; z = nz; }

        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
        public static float Angle(Vector3 from, Vector3 to)
        {
            float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            return d < 1e-15f ? 0f : (float)Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
        }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public bool Equals(Vector3 o) { return x == o.x && y == o.y && z == o.z; }
        public override bool Equals(object o) { return o is Vector3 v && Equals(v); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z); }
    }


    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        /// <summary>Rotation by z, then x, then y degrees, as Unity applies Euler angles.</summary>
        public static Quaternion Euler(float ex, float ey, float ez)
        {
            return AngleAxis(ey, Vector3.up) * AngleAxis(ex, Vector3.right) * AngleAxis(ez, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            double h = angle * Mathf.Deg2Rad * 0.5;
            float s = (float)Math.Sin(h);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
        }

        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            Vector3 a = from.normalized, b = to.normalized;
            float d = Vector3.Dot(a, b);
            if (d > 0.999999f) return identity;
            if (d < -0.999999f)
            {
                Vector3 axis = Vector3.Cross(Vector3.right, a);
                if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
                return AngleAxis(180f, axis);
            }
            Vector3 c = Vector3.Cross(a, b);
            return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
        }


        private static Quaternion Normalize(Quaternion q)
        {
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1e-9f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            if (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0f) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
        }


        public static float Angle(Quaternion a, Quaternion b)
        {
            float d = Math.Min(Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w), 1f);
            return d > 0.999999f ? 0f : (float)(Math.Acos(d) * 2.0 * Mathf.Rad2Deg);
        }

        public Vector3 eulerAngles
        {
            get
            {
                // Inverse of Euler(): y, then x, then z.
                double sinx = 2.0 * (w * x - y * z);
                double ex = Math.Abs(sinx) >= 1 ? Math.PI / 2 * Math.Sign(sinx) : Math.Asin(sinx);
                double ey = Math.Atan2(2.0 * (w * y + x * z), 1.0 - 2.0 * (x * x + y * y));
                double ez = Math.Atan2(2.0 * (w * z + x * y), 1.0 - 2.0 * (x * x + z * z));
                return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
            }
            set { this = Euler(value); }
        }

        private static float Wrap(double rad)
        {
            float d = (float)(rad * Mathf.Rad2Deg) % 360f;
            if (d < 0f) d += 360f;
            return d;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        public static bool operator ==(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w > 0.999999f; }
        public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }
        public bool Equals(Quaternion o) { return x == o.x && y == o.y && z == o.z && w == o.w; }
        public override bool Equals(object o) { return o is Quaternion q && Equals(q); }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2 ^ w.GetHashCode() >> 1; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int v) { return Math.Abs(v); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Min(params float[] values) { return values.Min(); }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static int Min(params int[] values) { return values.Min(); }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Max(params float[] values) { return values.Max(); }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static int Max(params int[] values) { return values.Max(); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Log(float f) { return (float)Math.Log(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Round(float f) { return (float)Math.Round(f); }
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    }

    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
        public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
        public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static Color operator *(Color c, float f) { return new Color(c.r * f, c.g * f, c.b * f, c.a * f); }
        public static Color operator *(Color x, Color y) { return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a); }
        public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }
        public static bool operator ==(Color x, Color y) { return x.Equals(y); }
        public static bool operator !=(Color x, Color y) { return !x.Equals(y); }
        public bool Equals(Color o) { return r == o.r && g == o.g && b == o.b && a == o.a; }
        public override bool Equals(object o) { return o is Color c && Equals(c); }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode() >> 1; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }


    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
        public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }
        public Vector2 size { get { return new Vector2(width, height); } }
        public Vector2 position { get { return new Vector2(x, y); } }
        public bool Contains(Vector2 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
        public bool Contains(Vector3 p) { return Contains((Vector2)p); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
    }


    public static class Random
    {
        private static System.Random _random = new System.Random();

        /// <summary>
        /// A seed gives System.Random's sequence, not the numbers Unity's generator gives for the
        /// same seed.
        /// </summary>
        public static void InitState(int seed) { _random = new System.Random(seed); }

        /// <summary>An int between min (inclusive) and max (exclusive); min when they meet.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return _random.Next(min, max);
        }

        /// <summary>A float between min and max, both inclusive.</summary>
        public static float Range(float min, float max) { return min + (float)_random.NextDouble() * (max - min); }

        public static float value { get { return (float)_random.NextDouble(); } }
        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = _random.NextDouble() * Math.PI * 2, r = Math.Sqrt(_random.NextDouble());
                return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
            }
        }
    }

    // ------------------------------------------------------------------ time, logging, platform
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = Math.Min(seconds, maximumDeltaTime);
            unscaledTime += unscaledDeltaTime;
            // Grows by the full seconds given to Step rather than by the wall clock that Unity
            // reads, so WaitForSecondsRealtime waits on frames. Step(0.5) with the default
            // maximumDeltaTime of 0.3333 adds 0.3333 to time and unscaledTime but 0.5 here.
            realtimeSinceStartup += seconds;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Not Unity API: where log lines go (the host prints them; tests may read them).</summary>
        public static Action<LogType, string> Sink = (type, text) => Console.WriteLine(type == LogType.Log ? text : type + ": " + text);

        public static void Log(object message) { Sink(LogType.Log, message?.ToString() ?? "Null"); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Sink(LogType.Warning, message?.ToString() ?? "Null"); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Sink(LogType.Error, message?.ToString() ?? "Null"); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Sink(LogType.Exception, exception.ToString()); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = Hugarian
    }

    /// <summary>The legacy networking API: only the local player's address is read.</summary>
    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }

    public struct NetworkPlayer
    {
        /// <summary>
        /// Always the loopback address; Unity reports the device's own.
        /// </summary>
        public string ipAddress { get { return "127.0.0.1"; } }
    }


    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        /// <summary>
        /// Always Android, and version and identifier below are fixed too, whatever machine runs
        /// this; Unity reports the real platform and the build's settings.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool isPlaying { get { return true; } }
        public static string version { get { return "1.0.0"; } }
        public static string identifier { get { return "com.example.app"; } }
        /// <summary>
        /// Stored only: how often frames run is up to the host calling Engine.Step, not this value
        /// as in Unity.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>A folder of this machine; the environment variable GAME_DATA_PATH points it elsewhere.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "game");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return System.IO.Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>Not Unity API: the addresses OpenURL was asked to open.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        /// <summary>
        /// Opens nothing: Unity hands the address to the system, here it is only recorded and
        /// logged.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>
        /// Only logs and sets Engine.QuitRequested, leaving the end of the program to the host,
        /// where Unity closes the player.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitRequested = true; }

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            delegateMethod?.Invoke("", false, "tracking is off");
            return true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed, settable sizes; Unity's are read-only and come from the display.
        /// </summary>
        public static int width { get; set; } = 750;
        public static int height { get; set; } = 1334;
    }


    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in Device"; } }
        public static string deviceName { get { return "stand-in"; } }
        public static string operatingSystem { get { return "Android OS 9 / API-28"; } }
    }

    /// <summary>PlayerPrefs persisted to one file under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> _values;
        private static string _file;

        private static Dictionary<string, object> Values
        {
            get
            {
                string file = System.IO.Path.Combine(Application.persistentDataPath, "playerprefs.txt");
                if (_values == null || _file != file)
                {
                    _file = file;
                    _values = new Dictionary<string, object>();
                    if (File.Exists(file))
                        foreach (string line in File.ReadAllLines(file))
                        {
                            string[] p = line.Split('\t');
                            if (p.Length != 3) continue;
                            string key = Unescape(p[0]), v = Unescape(p[2]);
                            _values[key] = p[1] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                                         : p[1] == "f" ? (object)float.Parse(v, CultureInfo.InvariantCulture) : v;
                        }
                }
                return _values;
            }
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; ++i)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        /// <summary>
        /// Rewrites the whole file, one line per key: the escaped key, a tab, i, f or s for the
        /// type, a tab, the escaped value; SetInt("lives", 3) then Save writes lives, tab, i, tab,
        /// 3. Until Save runs the file is untouched, and Application.Quit here does not call it,
        /// while Unity also saves on quit.
        /// </summary>
        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kv in Values)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : (string)kv.Value;
                sb.Append(Escape(kv.Key)).Append('\t').Append(type).Append('\t').Append(Escape(v)).Append('\n');
            }
            File.WriteAllText(_file, sb.ToString());
        }

        /// <summary>Not Unity API: forgets what is in memory so the next read loads the file again.</summary>
        public static void Reload() { _values = null; }
    }

    // ------------------------------------------------------------------ assets and Resources
    public class TextAsset : Object
    {
        private readonly string _text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _text = text; }
        public string text { get { return _text; } }
        public byte[] bytes { get { return Encoding.UTF8.GetBytes(_text ?? ""); } }
        public override string ToString() { return _text; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
    }

    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        /// <summary>
        /// Decodes nothing: any non-empty data gives true and width and height stay as they were (2
        /// by 2 for a new texture); Unity decodes PNG or JPG data, resizes the texture to the image
        /// and returns false for data it can't read.
        /// </summary>
        public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; } = new Texture2D();
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
    }

    public class Font : Object { }
    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip reports one second; Unity gives the clip's real length.
        /// </summary>
        public float length { get { return 1f; } }
    }

    public static class Resources
    {
        /// <summary>Loads a file under the output's Resources folder as a TextAsset; anything else is a blank.</summary>
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        /// <summary>
        /// A file wins only for Object or TextAsset requests: the first file, in name order, in the
        /// Resources folder beside the program whose name is the path's last part plus any
        /// extension, so Load("Levels/one") reads one.json before one.txt. With no file a TextAsset
        /// request gives null as in Unity, while other types give a blank prefab, a blank component
        /// on one, or a new empty asset, where Unity gives null.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            string dir = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", System.IO.Path.GetDirectoryName(path) ?? "");
            string name = System.IO.Path.GetFileName(path);
            if (Directory.Exists(dir) && (type == typeof(Object) || type == typeof(TextAsset)))
            {
                string file = Directory.GetFiles(dir, name + ".*").OrderBy(f => f).FirstOrDefault();
                if (file != null)
                    return new TextAsset(File.ReadAllText(file)) { name = name };
            }
            if (type == typeof(Object) || type == typeof(GameObject))
            {
                // A prefab: a blank object kept out of the scene.
                GameObject prefab = new GameObject(name, true) { _asset = true };
                Engine.RemoveRoot(prefab);
                return prefab;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = new GameObject(name, true) { _asset = true };
                Engine.RemoveRoot(prefab);
                return prefab.GetComponent(type);
            }
            if (type == typeof(TextAsset)) return null;
            Object asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// Always an empty array; Unity returns every asset of the type under the path.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }
        public static T GetBuiltinResource<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
    }

    // ------------------------------------------------------------------ input, camera, physics
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Mouse0 = 323, Mouse1 = 324 }

    /// <summary>Fed by the host (or a test): a queue of mouse and key changes, one taken each frame.</summary>
    public static class Input
    {
        private static readonly Queue<Action> _queue = new Queue<Action>();
        private static Vector3 _mouse, _lastMouse;
        private static bool _button, _lastButton;
        private static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();

        /// <summary>Not Unity API: the mouse (the finger) moves to a screen point, pressed or not.</summary>
        public static void QueueMouse(Vector3 position, bool pressed)
        {
            _queue.Enqueue(() => { _mouse = position; _button = pressed; });
        }

        /// <summary>Not Unity API: a key goes down in the next frame.</summary>
        public static void QueueKey(KeyCode key) { _queue.Enqueue(() => _pressed.Add(key)); }

        public static bool Pending { get { return _queue.Count > 0; } }

        /// <summary>
        /// One queued change per frame: queuing a press at (100, 100), a pressed move to (100, 130)
        /// and a release makes GetMouseButtonDown true in the first Step only, GetAxis("Mouse Y") 3
        /// in the second and GetMouseButtonUp true in the third, since EndFrame keeps this frame's
        /// state as the last one; with the queue empty the state stays.
        /// </summary>
        internal static void BeginFrame()
        {
            if (_queue.Count > 0) _queue.Dequeue()();
        }

        internal static void EndFrame()
        {
            _lastMouse = _mouse;
            _lastButton = _button;
            _pressed.Clear();
        }

        internal static void Reset()
        {
            _queue.Clear();
            _mouse = _lastMouse = Vector3.zero;
            _button = _lastButton = false;
            _pressed.Clear();
        }

        public static Vector3 mousePosition { get { return _mouse; } }
        /// <summary>
        /// Always zero; Unity reads the device's accelerometer.
        /// </summary>
        public static Vector3 acceleration { get { return Vector3.zero; } }

        /// <summary>
        /// Only button 0 exists: buttons 1 and 2 always read false, where Unity reports them.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && _button; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && _button && !_lastButton; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && !_button && _lastButton; }

        public static bool GetButtonDown(string name) { return name == "Fire1" && GetMouseButtonDown(0); }
        public static bool GetButtonUp(string name) { return name == "Fire1" && GetMouseButtonUp(0); }

        /// <summary>"Mouse X"/"Mouse Y": the pointer's movement this frame (0.1 per pixel, as Unity's default).</summary>
        public static float GetAxis(string name)
        {
            if (name == "Mouse X") return (_mouse.x - _lastMouse.x) * 0.1f;
            if (name == "Mouse Y") return (_mouse.y - _lastMouse.y) * 0.1f;
            return 0f;
        }

        public static bool GetKeyDown(KeyCode key) { return _pressed.Contains(key); }
    }


    /// <summary>An orthographic camera looking down +z, showing the whole Screen.</summary>
    public class Camera : Behaviour
    {
        private static Camera _main;

        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;
        public float depth { get; set; }
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The scene's camera; a scene without one gets a camera at (0, 0, -10).</summary>
        public static Camera main
        {
            get
            {
                if (_main == null || !_main.gameObject.activeInHierarchy)
                {
                    // Any active Camera is taken, tagged or not, where Unity takes only an enabled
                    // camera tagged MainCamera; the one found is kept until it is destroyed or
                    // deactivated.
                    _main = Object.FindObjectOfType<Camera>();
                    if (_main == null)
                    {
                        GameObject go = new GameObject("Main Camera");
                        go.tag = "MainCamera";
                        go.transform.position = new Vector3(0f, 0f, -10f);
                        _main = go.AddComponent<Camera>();
                    }
                }
                return _main;
            }
        }

        /// <summary>
        /// Ignores the camera's rotation and the orthographic flag, which Unity would use. With the
        /// default 750 by 1334 screen, size 5 and the camera at (0, 0, -10), screen point (375,
        /// 667, 10) maps to (0, 0, 0) and (0, 0, 10) to about (-2.81, -5, 0).
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3(c.x + (p.x / Screen.width * 2f - 1f) * w, c.y + (p.y / Screen.height * 2f - 1f) * h, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3(((p.x - c.x) / w + 1f) * 0.5f * Screen.width, ((p.y - c.y) / h + 1f) * 0.5f * Screen.height, p.z - c.z);
        }

    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        /// <summary>
        /// The base shape never reports a hit, and of the colliders here only CircleCollider2D
        /// overrides it, so raycasts see circles alone; Unity tests every collider shape.
        /// </summary>
        internal virtual bool Hit(Vector2 origin, Vector2 dir, out float distance, out Vector2 normal) { distance = 0f; normal = Vector2.zero; return false; }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        /// <summary>Where a ray from origin along dir (normalized) first meets this circle, in world space.</summary>
        internal override bool Hit(Vector2 origin, Vector2 dir, out float distance, out Vector2 normal)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            Vector2 center = (Vector2)transform.TransformPoint(offset);
            Vector2 m = origin - center;
            float b = Vector2.Dot(m, dir), c = m.sqrMagnitude - r * r;
            distance = 0f;
            normal = Vector2.zero;
            if (c > 0f && b > 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            distance = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            Vector2 point = origin + dir * distance;
            normal = c <= 0f ? -dir : (point - center).normalized;
            return true;
        }
    }



    public class Rigidbody2D : Component
    {
        /// <summary>
        /// Holds the value only: nothing moves the body, where Unity's physics would make it fall.
        /// </summary>
        public float gravityScale { get; set; } = 1f;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    /// <summary>Raycasts against the active CircleCollider2Ds of the scene.</summary>
    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity); }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance);
            return hits.Length > 0 ? hits[0] : default(RaycastHit2D);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity); }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            Vector2 dir = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            if (dir == Vector2.zero) return hits.ToArray();
            foreach (Component c in Engine.LiveComponents())
            {
                if (!(c is Collider2D col) || !col.enabled || !col.gameObject.activeInHierarchy) continue;
                if (col.Hit(origin, dir, out float d, out Vector2 n) && d <= distance)
                    hits.Add(new RaycastHit2D { collider = col, distance = d, point = origin + dir * d, normal = n,
                                                fraction = float.IsInfinity(distance) ? 0f : d / distance });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

    }

    // ------------------------------------------------------------------ components that draw or sound
    public class Renderer : Component
    {
        private bool _enabledValue = true;
        public bool enabled { get { return _enabledValue; } set { _enabledValue = value; } }
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        private bool _playing = true;

        public bool isPlaying { get { return _playing; } }
        public bool loop { get; set; }
        public float duration { get; set; } = 1f;
        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        internal readonly Dictionary<int, Burst> _bursts = new Dictionary<int, Burst>();

        public void Play() { _playing = true; }
        public void Play(bool withChildren) { _playing = true; }
        public void Stop() { _playing = false; }
        public void Stop(bool withChildren) { _playing = false; }
        public void Pause() { _playing = false; }
        public void Clear() { }

        public struct Burst
        {
            public float time;
            public short minCount, maxCount;
            public Burst(float time, short count) { this.time = time; minCount = maxCount = count; }
            public Burst(float time, short minCount, short maxCount) { this.time = time; this.minCount = minCount; this.maxCount = maxCount; }
            public Burst(float time, float count) : this(time, (short)count) { }
            /// <summary>
            /// cycleCount and repeatInterval are dropped, so the burst fires once; Unity's burst
            /// repeats that many times at that interval.
            /// </summary>
            public Burst(float time, float count, int cycleCount, float repeatInterval) : this(time, (short)count) { }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public bool loop { get { return _ps.loop; } set { _ps.loop = value; } }
            public float duration { get { return _ps.duration; } set { _ps.duration = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            /// <summary>
            /// The value lives only in this struct copy, and emission makes a fresh copy on each
            /// read, so it reads false on every new copy whatever was set; Unity's module writes
            /// through to the system and starts enabled.
            /// </summary>
            public bool enabled { get; set; }
            public void SetBurst(int index, Burst burst) { _ps._bursts[index] = burst; }
        }
    }


    /// <summary>The legacy Animation: Play records the clip's name and answers true.</summary>
    public class Animation : Behaviour
    {
        /// <summary>Not Unity API: the clips played so far, in order.</summary>
        public readonly List<string> Played = new List<string>();

        public bool Play(string animation) { Played.Add(animation); return true; }
        public AnimationState PlayQueued(string animation) { Played.Add(animation); return new AnimationState(); }
    }

    public class AnimationState { }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float time { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying turns true only with a clip and stays true, as no playback runs, until Stop or
        /// Pause; Unity clears it when a clip that doesn't loop ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Play(ulong delay) { Play(); }
        /// <summary>
        /// Plays nothing; Unity plays the clip once over the source.
        /// </summary>
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }


    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }


    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

    public static class Handheld
    {
        /// <summary>Shows nothing; the movie counts as played.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie: " + path);
            return true;
        }

    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }


    public class GUIStyleState { public Color textColor { get; set; } }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Labels draw nothing, and Button never reports a click; Unity draws both and Button
        /// returns true in the frame it is clicked.
        /// </summary>
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text) { return false; }
    }

    // ------------------------------------------------------------------ web
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(CultureInfo.InvariantCulture)); }

        public byte[] data
        {
            get
            {
                return Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            }
        }
    }

    /// <summary>
    /// Real HTTP. The game's server hosts can't be reached here: when the environment variable
    /// GAME_SERVER names a server of this machine, every http(s) address is sent there with its path
    /// and query; without it a request fails at once, as it would offline. file:// reads a local file.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public const string ServerSetting = "GAME_SERVER";
        /// <summary>
        /// Requests give up after 15 seconds with the error "Request timeout"; Unity's WWW has no
        /// timeout.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private readonly Task _task;
        private byte[] _bytes = new byte[0];
        private string _error;
        private Dictionary<string, string> _headers = new Dictionary<string, string>();

        public string url { get; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = url.Substring("file://".Length);
                if (path.StartsWith("//")) path = path.Substring(1);
                if (File.Exists(path)) _bytes = File.ReadAllBytes(path);
                else _error = "Couldn't open file " + path;
                _task = Task.CompletedTask;
                return;
            }
            string server = Environment.GetEnvironmentVariable(ServerSetting);
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                _error = "Cannot resolve destination host";
                _task = Task.CompletedTask;
                return;
            }
            string target = server.TrimEnd('/') + uri.PathAndQuery;
            _task = Send(target, postData, headers);
        }

        private async Task Send(string target, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
                string contentType = "application/x-www-form-urlencoded";
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                using (HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false))
                {
                    _bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    Dictionary<string, string> hs = new Dictionary<string, string>();
                    hs["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var h in response.Headers.Concat(response.Content.Headers))
                        hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    _headers = hs;
                    if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                _error = ex is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
        }

        public bool isDone { get { return _task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        /// <summary>
        /// Only 0 or 1; Unity reports the share received so far.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? _error : null; } }
        public byte[] bytes { get { return isDone ? _bytes : new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(_bytes) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return isDone ? _headers : new Dictionary<string, string>(); } }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D();
                t.LoadImage(bytes);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }
        public void Dispose() { }
    }
}
