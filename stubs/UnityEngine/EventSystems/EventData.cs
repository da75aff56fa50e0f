// Stand-in for the Unity UI event data (BaseEventData, PointerEventData, RaycastResult), so the game's scripts run outside the engine.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            pointerId = -1;
            button = InputButton.Left;
        }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }

    }

    // One hit of a UI raycast. Nothing is drawn here, so raycasts never produce any.
    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
