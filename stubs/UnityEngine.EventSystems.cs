// Stand-in for UnityEngine.EventSystems: the event system that turns the pointer (Input) into drag
// events, the drag handler interfaces, and EventTrigger, through which a scene wires such events to
// its scripts. There is no UI raycast: a drag goes to the newest active object that handles drags.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public enum EventTriggerType { Drag = 5, BeginDrag = 13, EndDrag = 14 }

    public class EventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.Drag;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
                if (entry.eventID == id) entry.callback.Invoke(eventData);
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
        public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
        public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
    }

    /// <summary>
    /// Together with Unity's input module: a press that moves past the drag threshold begins a drag,
    /// each move while pressed drags, the release ends it.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        public int pixelDragThreshold { get; set; } = 10;

        private bool _pressed;
        private Vector2 _pressPosition, _lastPosition;
        private GameObject _dragged;

        /// <summary>
        /// Unity's EventSystem hands this work to an input module; here Update reads Input itself,
        /// and only the left button (button 0) can begin, move or end a drag.
        /// </summary>
        private void Update()
        {
            Vector2 position = Input.mousePosition;
            if (Input.GetMouseButtonDown(0))
            {
                _pressed = true;
                _pressPosition = _lastPosition = position;
            }
            else if (_pressed && Input.GetMouseButton(0))
            {
                if (_dragged == null && (position - _pressPosition).magnitude >= pixelDragThreshold)
                {
                    _dragged = DragTarget();
                    Send<IBeginDragHandler>(h => h.OnBeginDrag(Data(position, Vector2.zero)));
                }
                if (_dragged != null && position != _lastPosition)
                    Send<IDragHandler>(h => h.OnDrag(Data(position, position - _lastPosition)));
                _lastPosition = position;
            }
            else if (_pressed && !Input.GetMouseButton(0))
            {
                if (_dragged != null) Send<IEndDragHandler>(h => h.OnEndDrag(Data(position, Vector2.zero)));
                _pressed = false;
                _dragged = null;
            }
        }

        private static PointerEventData Data(Vector2 position, Vector2 delta)
        {
            return new PointerEventData { position = position, delta = delta };
        }

        private void Send<T>(System.Action<T> call) where T : class
        {
            if (_dragged == null) return;
            foreach (Component c in _dragged.GetComponents<Component>())
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) call(handler);
        }

        /// <summary>
        /// Scans every root and its active children in order and keeps the last drag handler found,
        /// not the object under the pointer that Unity's raycast would pick.
        /// </summary>
        private static GameObject DragTarget()
        {
            GameObject target = null;
            foreach (GameObject root in Engine.Roots())
                foreach (IBeginDragHandler handler in root.GetComponentsInChildren<IBeginDragHandler>())
                    target = ((Component)handler).gameObject;
            return target;
        }
    }
}
