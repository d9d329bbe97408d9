// Stand-in for Unity's engine API: UnityEngine.EventSystems (UIBehaviour, EventSystem with selection and a
// plain pointer pass over the UI driven by Input, event data, handler interfaces, ExecuteEvents).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnValidate() { }
        protected virtual void Reset() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() => used = true;
        public void Reset() => used = false;
        public GameObject selectedObject { get => m_EventSystem?.currentSelectedGameObject; set => m_EventSystem?.SetSelectedGameObject(value); }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool dragging { get; set; }
        public bool eligibleForClick { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool IsPointerMoving() => delta.sqrMagnitude > 0;
    }

    public enum MoveDirection { Left, Up, Right, Down, None }
    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; } = MoveDirection.None;
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        /// <summary>Calls the handler on every active, enabled component of the object implementing T.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (var h in handlers)
                try { functor(h, eventData); } catch (Exception e) { Debug.LogException(e); }
            return handlers.Count > 0;
        }
        /// <summary>Goes up from the object to the first one with a T handler and executes it there.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var h = GetEventHandler<T>(root);
            if (h != null) Execute(h, eventData, functor);
            return h;
        }
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (t.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler => (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<ISelectHandler> selectHandler => (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler => (h, d) => h.OnDeselect(d);
        public static EventFunction<ISubmitHandler> submitHandler => (h, d) => h.OnSubmit(d);
    }

    public abstract class BaseRaycaster : UIBehaviour { }
    public abstract class BaseInputModule : UIBehaviour { }
    /// <summary>
    /// Empty here and reads no input, unlike Unity, where the input module turns input into events;
    /// in this stub EventSystem.Update does its own mouse pass instead.
    /// </summary>
    public class StandaloneInputModule : BaseInputModule { }

    /// <summary>Keeps the selection; each frame, with Input's mouse, sends enter/exit, down, up and click to
    /// the topmost UI graphic under the pointer (see UnityEngine.UI.GraphicRaycaster.RaycastAll).</summary>
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        public static EventSystem current { get => s_Current; set => s_Current = value; }
        GameObject m_Selected;
        readonly PointerEventData[] m_Pointers = new PointerEventData[3];
        GameObject m_Hover;

        public GameObject currentSelectedGameObject => m_Selected;
        public GameObject firstSelectedGameObject { get; set; }
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public bool alreadySelecting { get; private set; }

        protected override void OnEnable() { if (s_Current == null) s_Current = this; }
        /// <summary>
        /// Disabling the current system leaves current null even while another EventSystem is
        /// enabled; Unity keeps a list of enabled systems, so the next one becomes current.
        /// </summary>
        protected override void OnDisable() { if (s_Current == this) s_Current = null; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call made while a selection is in progress returns silently here; Unity
            // logs an error for it before returning.
            if (alreadySelecting || selected == m_Selected) return;
            alreadySelecting = true;
            try
            {
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                m_Selected = selected;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        public bool IsPointerOverGameObject(int pointerId)
        {
            var p = pointerId >= 0 && pointerId < Input.touchCount ? (Vector2)Input.GetTouch(pointerId).position : (Vector2)Input.mousePosition;
            return UI.GraphicRaycaster.RaycastAll(p).Count > 0;
        }
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(UI.GraphicRaycaster.RaycastAll(eventData.position).Select(g => new RaycastResult { gameObject = g, screenPosition = eventData.position }));
        }

        protected virtual void Update()
        {
            if (s_Current != this) return;
            Vector2 pos = Input.mousePosition;
            var hits = UI.GraphicRaycaster.RaycastAll(pos);
            var hit = hits.Count > 0 ? hits[0] : null;
            var data = m_Pointers[0] ?? (m_Pointers[0] = new PointerEventData(this) { pointerId = -1 });
            data.delta = pos - data.position; data.position = pos;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = hit, screenPosition = pos };
            if (hit != m_Hover)
            {
                // Exit goes to every object from the old hover target up to the root, and enter to
                // every object from the new target up, shared ancestors included; Unity stops both
                // walks at the common ancestor, so shared parents get neither event.
                for (var t = m_Hover != null ? m_Hover.transform : null; t != null; t = t.parent) ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                m_Hover = hit; data.pointerEnter = hit;
                for (var t = hit != null ? hit.transform : null; t != null; t = t.parent) ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            }
            if (Input.GetMouseButtonDown(0))
            {
                data.pressPosition = pos; data.eligibleForClick = true; data.rawPointerPress = hit;
                data.pointerPressRaycast = data.pointerCurrentRaycast;
                var pressed = ExecuteEvents.ExecuteHierarchy(hit, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                data.pointerPress = pressed;
                // The object under the press that handles select becomes selected here; Unity's
                // module only sets the selection to null when it differs, leaving the select
                // itself to the pressed component, and does so before sending pointer down.
                var sel = ExecuteEvents.GetEventHandler<ISelectHandler>(hit);
                if (sel != m_Selected) SetSelectedGameObject(sel, data);
            }
            if (Input.GetMouseButtonUp(0))
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                // clickCount only ever grows here, one per click, and changes on release; Unity
                // sets it on press, raising it only when the press comes soon after the last one
                // on the same object and resetting it to 1 otherwise.
                if (data.pointerPress != null && clickHandler == data.pointerPress && data.eligibleForClick)
                { data.clickCount++; data.clickTime = Time.unscaledTime; ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler); }
                data.eligibleForClick = false; data.pointerPress = null; data.rawPointerPress = null;
            }
        }
    }
}
