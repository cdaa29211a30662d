// Stand-in for Unity's UI and event system (UnityEngine.Events, UnityEngine.EventSystems,
// UnityEngine.UI): events with listeners, the five pointer handlers and ExecuteEvents, graphics
// with their rects, Selectable's colour tint, Button, EventTrigger, and a GraphicRaycaster that
// hit-tests the active graphics under its canvas by their rects. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub. Unity's BaseEventData keeps it for
        /// later use by the event.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public Vector2 position;
        public InputButton button;
        public RaycastResult pointerCurrentRaycast;
        public RaycastResult pointerPressRaycast;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);

        /// <summary>Hands the event to every active handler of type T on the target; true if one took it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            bool handled = false;
            foreach (Component c in target.components.ToArray())
            {
                if (!(c is T) || (c is Behaviour && !((Behaviour)c).isActiveAndEnabled)) continue;
                // A handler that throws stops the loop here, and the exception reaches the caller.
                // Unity's ExecuteEvents catches each handler's exception, logs it and goes on to
                // the next handler.
                functor((T)(object)c, eventData);
                handled = true;
            }
            return handled;
        }
    }

    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1 }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Fire(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry e in triggers) if (e.eventID == id) e.callback.Invoke(data);
        }

        public void OnPointerEnter(PointerEventData eventData) { Fire(EventTriggerType.PointerEnter, eventData); }
        public void OnPointerExit(PointerEventData eventData) { Fire(EventTriggerType.PointerExit, eventData); }
    }
}

namespace UnityEngine.UI
{
    public class Canvas : Behaviour { }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
    }

    /// <summary>Tints its target graphic while the pointer is over it (by default in Unity's colours).</summary>
    public class Selectable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Graphic targetGraphic;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f) };

        /// <summary>
        /// Sets Graphic.color outright in this stub, and does not check interactable. Unity's
        /// colour-tint transition instead cross-fades the rendered tint and leaves the graphic's
        /// color field as it was.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (targetGraphic != null) targetGraphic.color = colors.highlightedColor;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (targetGraphic != null) targetGraphic.color = colors.normalColor;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// Invokes onClick for any button and state in this stub. Unity's Button ignores clicks
        /// that are not from the left button, and clicks while it is inactive or not interactable.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { onClick.Invoke(); }
    }

    public class GraphicRaycaster : Behaviour
    {
        /// <summary>Appends the active raycast-target graphics under this canvas whose rect holds
        /// the position, topmost (drawn last) first.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            List<RaycastResult> hits = new List<RaycastResult>();
            Collect(transform, eventData.position, hits);
            hits.Reverse();
            resultAppendList.AddRange(hits);
        }

        static void Collect(Transform t, Vector2 position, List<RaycastResult> hits)
        {
            if (!t.gameObject.activeInHierarchy) return;
            Graphic g = t.gameObject.GetComponent<Graphic>();
            if (g != null && g.enabled && g.raycastTarget && g.rectTransform != null && g.rectTransform.rect.Contains(position))
                hits.Add(new RaycastResult { gameObject = t.gameObject });
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), position, hits);
        }
    }
}
