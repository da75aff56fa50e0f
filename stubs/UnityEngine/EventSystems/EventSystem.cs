// Stand-in for the Unity UI EventSystem, UIBehaviour and raycasters (selection kept and Select/Deselect events sent; no pointer is over anything), so the game's scripts run outside the engine.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;

    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            set
            {
                int i = s_Systems.IndexOf(value);
                if (i >= 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); }
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Systems.Contains(this)) s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_CurrentSelected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        // Sends OnDeselect to the old selection and OnSelect to the new one, as the engine does.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                // A null pointer becomes fresh event data here, while Unity passes the null on to
                // the handlers.
                var data = pointer ?? new BaseEventData(this);
                var old = m_CurrentSelected;
                if (old != null) EventDispatch.Send<IDeselectHandler>(old, h => h.OnDeselect(data));
                m_CurrentSelected = selected;
                if (selected != null) EventDispatch.Send<ISelectHandler>(selected, h => h.OnSelect(data));
            }
            finally { m_SelectionGuard = false; }
        }

        public override string ToString() => "EventSystem, selected: " + (m_CurrentSelected != null ? m_CurrentSelected.name : "none");
    }
}
