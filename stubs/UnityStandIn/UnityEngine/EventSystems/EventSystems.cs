// Stand-in of Unity's UnityEngine.EventSystems: UIBehaviour, event data, handler interfaces, EventSystem.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            currentInputModule = null;
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
        public object currentInputModule { get; }
        public GameObject selectedObject { get; set; }
        public bool used { get; private set; }
        public void Use() => used = true;
        public void Reset() => used = false;
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public float distance;
        public int depth;
        public Vector2 screenPosition;
        public Vector3 worldPosition;
        /// <summary>
        /// Only the object is checked here. Unity's isValid also needs a raycaster module.
        /// </summary>
        public bool isValid => gameObject != null;
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        /// <summary>
        /// Starts at 1 here, where Unity's constructor starts it at 0.
        /// </summary>
        public int clickCount { get; set; } = 1;
        public float clickTime { get; set; }
        public int pointerId { get; set; } = -1;
        public bool dragging { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerClick { get; set; }
        public GameObject rawPointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered { get; } = new List<GameObject>();
    }

    /// <summary>The stand-in event system: selection and what the console player's pointer is over.</summary>
    public partial class EventSystem : UIBehaviour
    {
        static EventSystem s_fallback;
        [System.NonSerialized]
        GameObject m_selected;

        /// <summary>The object the pointer is over (set by the console player's hover/click).</summary>
        public static GameObject PointerTarget { get; set; }

        /// <summary>Never null: an object-less instance serves when the scene has no EventSystem.</summary>
        public static EventSystem current
        {
            get
            {
                EventSystem es = FindObjectOfType<EventSystem>();
                return es != null ? es : s_fallback ?? (s_fallback = new EventSystem());
            }
            // Assignment is ignored, unlike Unity, where it makes the given system current.
            set { }
        }

        public GameObject currentSelectedGameObject => m_selected;
        public GameObject firstSelectedGameObject { get; set; }
        public bool sendNavigationEvents { get; set; } = true;
        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData data)
        {
            // A nested call returns silently here. Unity logs an error first.
            if (alreadySelecting || selected == m_selected)
            {
                return;
            }
            alreadySelecting = true;
            try
            {
                GameObject old = m_selected;
                if (old != null)
                {
                    // Handlers run on every matching component, enabled or not. Unity's
                    // ExecuteEvents skips behaviours that are not active and enabled.
                    foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>())
                    {
                        h.OnDeselect(data);
                    }
                }
                m_selected = selected;
                if (selected != null)
                {
                    foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>())
                    {
                        h.OnSelect(data);
                    }
                }
            }
            finally
            {
                alreadySelecting = false;
            }
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        /// <summary>
        /// pointerId is ignored; only the console player's single pointer target is checked.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => HitsUi(PointerTarget);

        /// <summary>UI under the pointer catches it unless a CanvasGroup above lets rays through (a hidden window).</summary>
        static bool HitsUi(GameObject t)
        {
            if (t == null || !t.activeInHierarchy || t.GetComponentInParent<Canvas>() == null)
            {
                return false;
            }
            return CanvasGroup.Allows(t.transform, g => g.blocksRaycasts);
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // Unlike Unity, which queries every raycaster and sorts the hits, this gives at most
            // one result: the pointer target.
            raycastResults.Clear();
            GameObject t = PointerTarget;
            if (HitsUi(t))
            {
                raycastResults.Add(new RaycastResult { gameObject = t, screenPosition = eventData.position });
            }
        }

        internal static void ResetState()
        {
            PointerTarget = null;
            s_fallback = null;
        }
    }
}
