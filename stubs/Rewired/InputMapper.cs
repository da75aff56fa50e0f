// Stand-in for Rewired's InputMapper (binding an action to the next key, button or axis pressed), so the game's control remapping works outside the engine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Listens, after Start(context), for the next keyboard key or mouse button/axis (read from UnityEngine.Input each
    /// frame, or handed in with Assign) and binds it to the context's action in the context's map: the element map to
    /// replace, or a new one. A binding already used by another action raises ConflictFoundEvent, answered through
    /// its responseCallback. Then InputMappedEvent, and StoppedEvent when it stops (done, cancelled or timed out).
    /// </summary>
    public class InputMapper
    {
        public enum ConflictResponse { Cancel = 0, Replace = 1, Add = 2, Ignore = 3 }
        public enum Status { Idle = 0, Listening = 1, Waiting = 2 }

        public class Options
        {
            public float timeout = 5f;
            public bool ignoreMouseXAxis = true;
            public bool ignoreMouseYAxis = true;
            public bool checkForConflicts = true;
        }

        public class Context
        {
            public int actionId;
            public AxisRange actionRange;
            public ControllerMap controllerMap;
            public ActionElementMap actionElementMapToReplace;
        }

        public class InputMappedEventData
        {
            public ActionElementMap actionElementMap;
        }

        public class ConflictFoundEventData
        {
            public ElementAssignment assignment;
            public List<ActionElementMap> conflicts;
            public Action<ConflictResponse> responseCallback;
        }

        public class StoppedEventData
        {
        }

        private static readonly List<InputMapper> s_Active = new List<InputMapper>();
        private static GameObject s_Updater;

        private Context context;
        private float startTime;
        private ConflictFoundEventData pending;

        public Options options { get; set; }
        public Status status { get; private set; }

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;
        public event Action<StoppedEventData> StoppedEvent;

        public InputMapper() { options = new Options(); }

        public bool Start(Context mappingContext)
        {
            if (mappingContext == null || mappingContext.controllerMap == null) return false;
            context = mappingContext;
            pending = null;
            startTime = Time.unscaledTime;
            status = Status.Listening;
            if (!s_Active.Contains(this)) s_Active.Add(this);
            EnsureUpdater();
            return true;
        }

        public void Stop()
        {
            if (status == Status.Idle) return;
            status = Status.Idle;
            context = null;
            pending = null;
            s_Active.Remove(this);
            if (StoppedEvent != null) StoppedEvent(new StoppedEventData());
        }

        public void RemoveAllEventListeners()
        {
            InputMappedEvent = null;
            ConflictFoundEvent = null;
            StoppedEvent = null;
        }

        /// <summary>Hands the listening mapper a key (keyboard map) or mouse button (mouse map).</summary>
        public bool Assign(KeyCode key)
        {
            if (status != Status.Listening) return false;
            ControllerType type = context.controllerMap.controllerType;
            bool mouseKey = key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;
            if (type == ControllerType.Keyboard && !mouseKey && key != KeyCode.None)
                return Offer(ControllerElementType.Button, (int)key, key, Pole.Positive);
            if (type == ControllerType.Mouse && mouseKey)
                return Offer(ControllerElementType.Button, Mouse.ElementOfKey(key), key, Pole.Positive);
            return false;
        }

        private bool Offer(ControllerElementType type, int element, KeyCode key, Pole pole)
        {
            ControllerMap map = context.controllerMap;
            ElementAssignment a = new ElementAssignment
            {
                elementType = type,
                elementIdentifierId = element,
                keyboardKey = key,
                actionId = context.actionId,
                axisRange = type == ControllerElementType.Axis ? context.actionRange : AxisRange.Positive,
                axisContribution = context.actionRange == AxisRange.Negative ? Pole.Negative : pole,
                elementMapId = context.actionElementMapToReplace != null ? context.actionElementMapToReplace.id : -1,
            };
            Controller controller = map.controller;
            a.elementDisplayName = controller != null ? controller.ElementName(element) : element.ToString();

            List<ActionElementMap> conflicts = options.checkForConflicts
                ? map.ElementMapsWithElement(type, element).FindAll(m => m.id != a.elementMapId && !(m.actionId == a.actionId && m.axisContribution == a.axisContribution))
                : new List<ActionElementMap>();
            if (conflicts.Count > 0 && ConflictFoundEvent != null)
            {
                status = Status.Waiting;
                ConflictFoundEventData data = new ConflictFoundEventData { assignment = a, conflicts = conflicts };
                data.responseCallback = r => Respond(data, r);
                pending = data;
                ConflictFoundEvent(data);
                return true;
            }
            Apply(a, null);
            return true;
        }

        private void Respond(ConflictFoundEventData data, ConflictResponse response)
        {
            if (data == null || data != pending || status != Status.Waiting) return;
            pending = null;
            switch (response)
            {
                case ConflictResponse.Replace: Apply(data.assignment, data.conflicts); break;
                case ConflictResponse.Add: Apply(data.assignment, null); break;
                case ConflictResponse.Ignore: status = Status.Listening; break;
                default: Stop(); break;
            }
        }

        private void Apply(ElementAssignment a, List<ActionElementMap> remove)
        {
            ControllerMap map = context.controllerMap;
            if (remove != null) foreach (ActionElementMap m in remove) map.DeleteElementMap(m.id);
            map.ReplaceOrCreateElementMap(a);
            ActionElementMap result = map.GetElementMap(a.elementMapId);
            if (InputMappedEvent != null) InputMappedEvent(new InputMappedEventData { actionElementMap = result });
            Stop();
        }

        private void Poll()
        {
            if (status == Status.Idle) return;
            if (options.timeout > 0f && Time.unscaledTime - startTime >= options.timeout && status == Status.Listening) { Stop(); return; }
            if (status != Status.Listening) return;
            // Only keyboard and mouse maps are polled here, so a joystick map gets no input and
            // stops only on timeout; Rewired's InputMapper also listens to joysticks.
            ControllerType type = context.controllerMap.controllerType;
            if (type == ControllerType.Keyboard)
            {
                foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                    if (k != KeyCode.None && k < KeyCode.Mouse0 && Input.GetKeyDown(k)) { Assign(k); return; }
            }
            else if (type == ControllerType.Mouse)
            {
                for (KeyCode k = KeyCode.Mouse0; k <= KeyCode.Mouse6; k++)
                    if (Input.GetKeyDown(k)) { Assign(k); return; }
                if (!options.ignoreMouseXAxis && Mathf.Abs(Input.GetAxisRaw("Mouse X")) > 0.5f) { OfferAxis(Mouse.AxisX, Input.GetAxisRaw("Mouse X")); return; }
                if (!options.ignoreMouseYAxis && Mathf.Abs(Input.GetAxisRaw("Mouse Y")) > 0.5f) { OfferAxis(Mouse.AxisY, Input.GetAxisRaw("Mouse Y")); return; }
            }
        }

        private void OfferAxis(int element, float value)
        {
            Offer(ControllerElementType.Axis, element, KeyCode.None, value < 0f ? Pole.Negative : Pole.Positive);
        }

        internal static void UpdateAll()
        {
            foreach (InputMapper m in s_Active.ToArray()) m.Poll();
        }

        private static void EnsureUpdater()
        {
            if (s_Updater != null) return;
            s_Updater = new GameObject("Rewired InputMapper");
            s_Updater.hideFlags = HideFlags.HideAndDontSave;
            s_Updater.AddComponent<InputMapperUpdater>();
            UnityEngine.Object.DontDestroyOnLoad(s_Updater);
        }
    }

    /// <summary>Polls the listening input mappers once per frame.</summary>
    [AddComponentMenu("")]
    public class InputMapperUpdater : MonoBehaviour
    {
        private void Update() { InputMapper.UpdateAll(); }
    }
}
