// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, the EventSystem that holds the current selection and
// sends select/deselect events, the event data classes, the handler interfaces, ExecuteEvents, and the input module
// bases (the EventSystem runs its module's Process each frame, as Unity does).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() { m_Used = false; }
        public virtual void Use() { m_Used = true; }
        public virtual bool used { get { return m_Used; } }
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Holds no pointer state (position, button, delta, press or drag targets) in this stub,
        /// unlike Unity's PointerEventData.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);
        public static readonly EventFunction<ICancelHandler> cancelHandler = (h, d) => h.OnCancel(d);
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);

        // Calls functor on every component of target that implements T and is enabled and active; true if any did.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
            List<T> handlers = new List<T>();
            foreach (Component component in target.GetComponents<Component>())
            {
                Behaviour behaviour = component as Behaviour;
                if (component is T && (behaviour == null || behaviour.isActiveAndEnabled))
                {
                    handlers.Add((T)(object)component);
                }
            }
            foreach (T handler in handlers)
            {
                // Handlers run with no try/catch here, so an exception skips the remaining
                // handlers and reaches the caller; Unity's Execute catches each one and logs it
                // with Debug.LogException.
                functor(handler, eventData);
            }
            return handlers.Count > 0;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [System.NonSerialized]
        GameObject m_CurrentSelected;
        [System.NonSerialized]
        bool m_SelectionGuard;

        // The first enabled EventSystem is current; setting current moves that one to the front.
        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(e => e == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
            set
            {
                if (s_EventSystems.Remove(value))
                {
                    s_EventSystems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected)
            {
                return;
            }
            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            // Only Process of the first active module runs here; Unity also calls UpdateModule on
            // every module each frame and switches the current module through
            // ShouldActivateModule, ActivateModule and DeactivateModule.
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
            {
                if (module.isActiveAndEnabled)
                {
                    module.Process();
                    break;
                }
            }
        }
    }

    // Input modules live beside the EventSystem; the first enabled one is processed every frame.
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }

        /// <summary>
        /// A new BaseEventData is made on every call here; Unity keeps one instance per module and
        /// calls Reset on it before returning it.
        /// </summary>
        protected virtual BaseEventData GetBaseEventData()
        {
            return new BaseEventData(eventSystem);
        }

        /// <summary>
        /// Does nothing unless overridden; Unity declares Process abstract, so each module there
        /// must implement it.
        /// </summary>
        public virtual void Process() { }
    }

    public abstract class PointerInputModule : BaseInputModule { }
}
