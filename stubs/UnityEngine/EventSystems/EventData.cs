// Stand-in for the Unity UI event data (BaseEventData, PointerEventData, AxisEventData, RaycastResult), so the game's scripts run outside the engine.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            eligibleForClick = false;
            pointerId = -1;
            useDragThreshold = true;
            button = InputButton.Left;
        }

        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public bool useDragThreshold { get; set; }
        public InputButton button { get; set; }

    }

    // One hit of a UI raycast. Nothing is drawn here, so raycasts never produce any.
    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
