// Stand-in for the Unity engine (UnityEngine.EventSystems): EventSystem (selection, the input
// module, raycasts through the enabled raycasters), BaseInputModule, StandaloneInputModule,
// BaseInput and BaseRaycaster.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private BaseInputModule m_CurrentInputModule;
        private bool m_SelectionGuard;

        /// <summary>The first enabled EventSystem, as in Unity.</summary>
        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
        }

        public BaseInputModule currentInputModule
        {
            // This stub picks a module the first time the property is read. In Unity the getter
            // only returns the module chosen by the last Update, and it is null before that.
            get
            {
                if (m_CurrentInputModule == null)
                {
                    UpdateModules();
                }
                return m_CurrentInputModule;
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

        /// <summary>Picks the first active input module on this object.</summary>
        private void UpdateModules()
        {
            m_CurrentInputModule = null;
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
            {
                if (module.IsActive())
                {
                    m_CurrentInputModule = module;
                    break;
                }
            }
        }

        /// <summary>Sends OnDeselect to the old selection and OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>
        /// Asks every enabled raycaster. Nothing is laid out, so the UI raycaster finds nothing;
        /// a driver adds its own BaseRaycaster to report hits.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster module in BaseRaycaster.s_Raycasters.ToArray())
            {
                if (module != null && module.IsActive())
                {
                    module.Raycast(eventData, raycastResults);
                }
            }
            raycastResults.Sort(CompareResults);
        }

        /// <summary>
        /// Higher sortingOrder comes first, then higher depth, then smaller distance and smaller
        /// index. Unity first compares the raycasters' cameras, their priorities and the sorting
        /// layer, which this stub leaves out.
        /// </summary>
        private static int CompareResults(RaycastResult a, RaycastResult b)
        {
            if (a.sortingOrder != b.sortingOrder)
            {
                return b.sortingOrder.CompareTo(a.sortingOrder);
            }
            if (a.depth != b.depth)
            {
                return b.depth.CompareTo(a.depth);
            }
            if (a.distance != b.distance)
            {
                return a.distance.CompareTo(b.distance);
            }
            return a.index.CompareTo(b.index);
        }

        public bool IsPointerOverGameObject()
        {
            return currentInputModule != null && currentInputModule.IsPointerOverGameObject(-1);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            m_CurrentInputModule = null;
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// Unity also calls UpdateModule on every module each frame and switches to the first
        /// module whose ShouldActivateModule is true, calling DeactivateModule and ActivateModule.
        /// Here the first active module is processed without those calls.
        /// </summary>
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            UpdateModules();
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.Process();
            }
        }
    }

    /// <summary>Reads the text input state for the input modules and fields.</summary>
    public class BaseInput : UIBehaviour
    {
        public virtual string compositionString
        {
            get { return Input.compositionString; }
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        private BaseInput m_DefaultInput;

        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }

        public BaseInput input
        {
            get
            {
                if (m_DefaultInput == null)
                {
                    m_DefaultInput = GetComponent<BaseInput>();
                    if (m_DefaultInput == null)
                    {
                        m_DefaultInput = gameObject.AddComponent<BaseInput>();
                    }
                }
                return m_DefaultInput;
            }
        }

        public abstract void Process();

        public virtual bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }
    }

    /// <summary>
    /// Sends the per-frame update to the selected object (text fields read their keys there).
    /// Pointer events are not produced from the mouse: nothing is laid out to hit.
    /// </summary>
    public class StandaloneInputModule : BaseInputModule
    {
        /// <summary>
        /// Unity's version also sends Move, Submit and Cancel events to the selection. Here only
        /// UpdateSelected is sent.
        /// </summary>
        public override void Process()
        {
            EventSystem system = eventSystem;
            if (system == null || system.currentSelectedGameObject == null)
            {
                return;
            }
            BaseEventData data = new BaseEventData(system);
            ExecuteEvents.Execute(system.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        public abstract Camera eventCamera { get; }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }
    }
}
