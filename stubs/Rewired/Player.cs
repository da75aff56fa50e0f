// Stand-in for Rewired's Player (actions read through the player's controller maps) and its controller and map helpers, so the game's input code runs outside the engine.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// A player. An action's value is what was set with SetButton, else what its bound keys, mouse buttons and
    /// mouse axes read through UnityEngine.Input; with nothing set or pressed, buttons are up and axes 0.
    /// Down/Up compare with the value seen the last frame the action was read.
    /// </summary>
    public class Player
    {
        public const float DoublePressSpeed = 0.3f;

        private class ActionState
        {
            public float set;
            public int frame = -1;
            public float value, previous;
            public float lastDownTime = float.NegativeInfinity, prevDownTime = float.NegativeInfinity;
        }

        private readonly Dictionary<int, ActionState> states = new Dictionary<int, ActionState>();

        public int id { get; private set; }
        public bool isPlaying { get; set; }
        public ControllerHelper controllers { get; private set; }

        internal Player(int id, string name, params Controller[] initial)
        {
            this.id = id;
            isPlaying = true;
            controllers = new ControllerHelper(this);
            foreach (Controller c in initial) controllers.AddController(c);
        }

        // ----- setting values (host and tests) -----

        public void SetButton(int actionId, bool pressed) { State(actionId).set = pressed ? 1f : 0f; }
        /// <summary>Releases everything set with SetButton.</summary>
        public void ClearSetValues() { foreach (ActionState s in states.Values) s.set = 0f; }

        // ----- reading -----

        public bool GetButton(int actionId) { return Sample(actionId).value != 0f; }
        public bool GetButton(string actionName) { int a = ActionId(actionName); return a >= 0 && GetButton(a); }
        public bool GetButtonDown(int actionId) { ActionState s = Sample(actionId); return s.value != 0f && s.previous == 0f; }
        public bool GetButtonDown(string actionName) { int a = ActionId(actionName); return a >= 0 && GetButtonDown(a); }
        public bool GetButtonUp(int actionId) { ActionState s = Sample(actionId); return s.value == 0f && s.previous != 0f; }
        public bool GetButtonUp(string actionName) { int a = ActionId(actionName); return a >= 0 && GetButtonUp(a); }
        public bool GetButtonDoublePressDown(int actionId)
        {
            ActionState s = Sample(actionId);
            return s.value != 0f && s.previous == 0f && s.lastDownTime - s.prevDownTime <= DoublePressSpeed;
        }
        public bool GetButtonDoublePressDown(string actionName) { int a = ActionId(actionName); return a >= 0 && GetButtonDoublePressDown(a); }
        public float GetAxis(int actionId) { return Sample(actionId).value; }
        public float GetAxis(string actionName) { int a = ActionId(actionName); return a >= 0 ? GetAxis(a) : 0f; }
        /// <summary>
        /// The same value as GetAxis in this stub; Rewired's GetAxisRaw skips the sensitivity and
        /// smoothing that GetAxis applies.
        /// </summary>
        public float GetAxisRaw(int actionId) { return GetAxis(actionId); }
        public float GetAxisRaw(string actionName) { return GetAxis(actionName); }

        private static int ActionId(string actionName)
        {
            InputAction a = ReInput.mapping.GetAction(actionName);
            if (a == null) Debug.LogError("Rewired: no action named \"" + actionName + "\".");
            return a == null ? -1 : a.id;
        }

        private ActionState State(int actionId)
        {
            ActionState s;
            if (!states.TryGetValue(actionId, out s)) states[actionId] = s = new ActionState();
            return s;
        }

        private ActionState Sample(int actionId)
        {
            ActionState s = State(actionId);
            int frame = Time.frameCount;
            if (s.frame == frame) return s;
            s.frame = frame;
            s.previous = s.value;
            s.value = s.set != 0f ? s.set : FromControllers(actionId);
            if (s.value != 0f && s.previous == 0f)
            {
                s.prevDownTime = s.lastDownTime;
                s.lastDownTime = Time.unscaledTime;
            }
            return s;
        }

        private float FromControllers(int actionId)
        {
            if (!isPlaying) return 0f;
            float sum = 0f;
            foreach (ControllerMap map in controllers.maps.GetAllMaps())
            {
                if (!map.enabled) continue;
                Controller c = map.controller;
                if (c == null || !c.enabled) continue;
                foreach (ActionElementMap m in map.ElementMapsWithAction(actionId))
                {
                    if (!m.enabled) continue;
                    float v = 0f;
                    // Joystick maps are never read here, so joystick bindings always add 0, unlike
                    // Rewired, which reads joystick elements.
                    if (map.controllerType == ControllerType.Keyboard) v = m.keyCode != KeyCode.None && Input.GetKey(m.keyCode) ? 1f : 0f;
                    else if (map.controllerType == ControllerType.Mouse)
                        v = Mouse.IsAxis(m.elementIdentifierId) ? Input.GetAxisRaw(Mouse.AxisName(m.elementIdentifierId)) : (Input.GetKey(Mouse.ButtonKey(m.elementIdentifierId)) ? 1f : 0f);
                    if (v == 0f) continue;
                    if (m.elementType == ControllerElementType.Button || m.axisRange != AxisRange.Full)
                        v = Mathf.Abs(v) * (m.axisContribution == Pole.Negative ? -1f : 1f);
                    sum += v;
                }
            }
            return Mathf.Clamp(sum, -1f, 1f);
        }

        /// <summary>The controllers a player holds, and their maps.</summary>
        public class ControllerHelper
        {
            private readonly Player player;
            private readonly List<Controller> held = new List<Controller>();

            public MapHelper maps { get; private set; }

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(this);
            }

            public IList<Joystick> Joysticks { get { return held.FindAll(c => c is Joystick).ConvertAll(c => (Joystick)c).AsReadOnly(); } }
            public int joystickCount { get { return held.FindAll(c => c is Joystick).Count; } }
            public IList<Controller> Controllers { get { return held.AsReadOnly(); } }

            public Controller GetController(ControllerType type, int controllerId)
            {
                return held.Find(c => c.type == type && c.id == controllerId);
            }

            public bool ContainsController(ControllerType type, int controllerId) { return GetController(type, controllerId) != null; }

            /// <summary>Gives the player a controller (with its default maps), taking it from any other player.</summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers = true)
            {
                if (held.Contains(controller)) return;
                if (removeFromOtherPlayers && ReInput.isReady && ReInput.players != null)
                    foreach (Player p in ReInput.players.AllPlayers) if (p != player) p.controllers.RemoveController(controller);
                held.Add(controller);
                maps.ForgetMaps(controller);
            }

            public bool RemoveController(Controller controller)
            {
                maps.ForgetMaps(controller);
                return held.Remove(controller);
            }
        }

        /// <summary>The controller maps of a player's controllers, made from the defaults on first use.</summary>
        public class MapHelper
        {
            private readonly ControllerHelper helper;
            private readonly Dictionary<Controller, List<ControllerMap>> maps = new Dictionary<Controller, List<ControllerMap>>();

            internal MapHelper(ControllerHelper helper) { this.helper = helper; }

            internal void ForgetMaps(Controller c) { maps.Remove(c); }

            private List<ControllerMap> MapsOf(Controller c)
            {
                List<ControllerMap> list;
                if (!maps.TryGetValue(c, out list)) maps[c] = list = new List<ControllerMap> { DefaultMaps.Create(c) };
                return list;
            }

            public IEnumerable<ControllerMap> GetAllMaps()
            {
                List<ControllerMap> all = new List<ControllerMap>();
                foreach (Controller c in helper.Controllers) all.AddRange(MapsOf(c));
                return all;
            }

            public IEnumerable<ControllerMap> GetMaps(ControllerType type, int controllerId)
            {
                Controller c = helper.GetController(type, controllerId);
                return c == null ? new List<ControllerMap>() : new List<ControllerMap>(MapsOf(c));
            }

            public ControllerMap GetMap(ControllerType type, int controllerId, string categoryName, string layoutName)
            {
                Controller c = helper.GetController(type, controllerId);
                if (c == null) return null;
                return MapsOf(c).Find(m => m.categoryName == categoryName && m.layoutName == layoutName);
            }

            /// <summary>Puts the default maps back on every controller of the type, dropping changes.</summary>
            public void LoadDefaultMaps(ControllerType type)
            {
                foreach (Controller c in helper.Controllers)
                    if (c.type == type) maps[c] = new List<ControllerMap> { DefaultMaps.Create(c) };
            }
        }
    }
}
