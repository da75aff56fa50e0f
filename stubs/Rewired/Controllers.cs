// Stand-in for Rewired's controllers, controller maps and element maps (Controller, Keyboard, Mouse, Joystick, ControllerMap, ActionElementMap, ElementAssignment) and the default maps, so the game's bindings work outside the engine.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Rewired
{
    public abstract class Controller
    {
        public int id { get; protected set; }
        public ControllerType type { get; protected set; }
        public string name { get; protected set; }
        public string hardwareName { get { return name; } }
        public string hardwareIdentifier { get { return name; } }
        public string tag { get; set; }
        public bool isConnected { get; internal set; }
        public bool enabled { get; set; }
        public string mapTypeString { get { return type.ToString(); } }

        protected Controller(int id, ControllerType type, string name)
        {
            this.id = id;
            this.type = type;
            this.name = name;
            isConnected = true;
            enabled = true;
        }

        /// <summary>The name of one of the controller's elements.</summary>
        public abstract string ElementName(int elementIdentifierId);
    }

    public class Keyboard : Controller
    {
        internal Keyboard() : base(0, ControllerType.Keyboard, "Keyboard") { }

        public override string ElementName(int elementIdentifierId) { return KeyName((KeyCode)elementIdentifierId); }

        /// <summary>A key's display name: "Left Shift", "Up Arrow", "1", "Keypad 1".</summary>
        public static string KeyName(KeyCode key)
        {
            string s = key.ToString();
            if (s.StartsWith("Alpha") && s.Length == 6) return s.Substring(5);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (i > 0 && (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(s[i - 1]))) && !char.IsUpper(s[i - 1])) sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public class Mouse : Controller
    {
        public const int AxisX = 0, AxisY = 1, Wheel = 2, LeftButton = 3;
        private static readonly string[] s_Names = { "Mouse Horizontal", "Mouse Vertical", "Mouse Wheel", "Left Mouse Button", "Right Mouse Button", "Mouse Button 3", "Mouse Button 4", "Mouse Button 5", "Mouse Button 6", "Mouse Button 7" };
        private static readonly string[] s_Axes = { "Mouse X", "Mouse Y", "Mouse ScrollWheel" };

        internal Mouse() : base(0, ControllerType.Mouse, "Mouse") { }

        public override string ElementName(int elementIdentifierId)
        {
            return elementIdentifierId >= 0 && elementIdentifierId < s_Names.Length ? s_Names[elementIdentifierId] : "Mouse Element " + elementIdentifierId;
        }

        internal static bool IsAxis(int elementIdentifierId) { return elementIdentifierId >= AxisX && elementIdentifierId <= Wheel; }
        internal static string AxisName(int elementIdentifierId) { return s_Axes[elementIdentifierId]; }
        internal static KeyCode ButtonKey(int elementIdentifierId) { return KeyCode.Mouse0 + (elementIdentifierId - LeftButton); }
        internal static int ElementOfKey(KeyCode key) { return LeftButton + (key - KeyCode.Mouse0); }
    }

    public class Joystick : Controller
    {
        private static readonly string[] s_Names = { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger", "Action Bottom Row 1", "Action Bottom Row 2", "Action Top Row 1", "Action Top Row 2", "Left Shoulder 1", "Right Shoulder 1", "Back", "Start" };

        internal Joystick(int id, string name) : base(id, ControllerType.Joystick, name) { }

        public override string ElementName(int elementIdentifierId)
        {
            return elementIdentifierId >= 0 && elementIdentifierId < s_Names.Length ? s_Names[elementIdentifierId] : "Joystick Element " + elementIdentifierId;
        }

        internal static int ElementOf(string name) { return Array.IndexOf(s_Names, name); }
    }

    /// <summary>One binding: an element of a controller that drives an action.</summary>
    public class ActionElementMap
    {
        private static int s_NextId = 1;

        public int id { get; private set; }
        public int actionId { get; internal set; }
        public ControllerElementType elementType { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public int elementIndex { get { return elementIdentifierId; } }
        public KeyCode keyCode { get; internal set; }
        public AxisRange axisRange { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public bool enabled { get; set; }

        internal ActionElementMap()
        {
            id = s_NextId++;
            enabled = true;
        }

        /// <summary>Whether a UI field for the given range of the action shows this binding.</summary>
        public bool ShowInField(AxisRange fieldAxisRange)
        {
            if (elementType == ControllerElementType.Button || axisRange != AxisRange.Full)
            {
                if (fieldAxisRange == AxisRange.Full) return false;
                Pole pole = elementType == ControllerElementType.Button ? axisContribution : (axisRange == AxisRange.Positive ? axisContribution : Invert(axisContribution));
                return fieldAxisRange == AxisRange.Positive ? pole == Pole.Positive : pole == Pole.Negative;
            }
            return fieldAxisRange == AxisRange.Full;
        }

        private static Pole Invert(Pole p) { return p == Pole.Positive ? Pole.Negative : Pole.Positive; }

        internal void CopyFrom(ElementAssignment a, Controller controller)
        {
            actionId = a.actionId;
            elementType = a.elementType;
            elementIdentifierId = a.elementIdentifierId;
            keyCode = a.keyboardKey;
            axisRange = a.axisRange;
            axisContribution = a.axisContribution;
            elementIdentifierName = controller != null ? controller.ElementName(a.elementIdentifierId) : a.elementDisplayName;
        }
    }

    /// <summary>What an element map should become (made by the input mapper, or by hand).</summary>
    public class ElementAssignment
    {
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public Pole axisContribution;
        public int actionId;
        public int elementMapId = -1;
        public string elementDisplayName;
    }

    /// <summary>The bindings of one controller for one category and layout.</summary>
    public class ControllerMap
    {
        private readonly List<ActionElementMap> maps = new List<ActionElementMap>();

        public ControllerType controllerType { get; private set; }
        public int controllerId { get; private set; }
        public string categoryName { get; private set; }
        public string layoutName { get; private set; }
        public bool enabled { get; set; }
        public Guid hardwareGuid { get { return Guid.Empty; } }
        public Controller controller { get { return ReInput.controllers.GetController(controllerType, controllerId); } }

        public IList<ActionElementMap> AllMaps { get { return maps.AsReadOnly(); } }

        internal ControllerMap(ControllerType type, int controllerId, string category, string layout)
        {
            controllerType = type;
            this.controllerId = controllerId;
            categoryName = category;
            layoutName = layout;
            enabled = true;
        }

        public ActionElementMap[] ElementMapsWithAction(int actionId)
        {
            return maps.FindAll(m => m.actionId == actionId).ToArray();
        }


        public ActionElementMap GetElementMap(int elementMapId) { return maps.Find(m => m.id == elementMapId); }

        public bool DeleteElementMap(int elementMapId) { return maps.RemoveAll(m => m.id == elementMapId) > 0; }

        public bool DeleteElementMapsWithAction(int actionId) { return maps.RemoveAll(m => m.actionId == actionId) > 0; }

        public void ClearElementMaps() { maps.Clear(); }

        /// <summary>Changes the element map named by assignment.elementMapId, or adds a new one.</summary>
        public bool ReplaceOrCreateElementMap(ElementAssignment assignment)
        {
            ActionElementMap map = assignment.elementMapId >= 0 ? GetElementMap(assignment.elementMapId) : null;
            if (map == null)
            {
                map = new ActionElementMap();
                maps.Add(map);
            }
            map.CopyFrom(assignment, controller);
            assignment.elementMapId = map.id;
            // Always true in this stub, with no check of the element or action; Rewired returns
            // false when the assignment cannot be made.
            return true;
        }

        /// <summary>The element maps of other actions bound to the same element.</summary>
        public List<ActionElementMap> ElementMapsWithElement(ControllerElementType type, int elementIdentifierId)
        {
            return maps.FindAll(m => m.elementType == type && m.elementIdentifierId == elementIdentifierId);
        }

        internal ActionElementMap Add(int actionId, ControllerElementType type, int elementIdentifierId, KeyCode key, AxisRange range, Pole contribution)
        {
            ElementAssignment a = new ElementAssignment { actionId = actionId, elementType = type, elementIdentifierId = elementIdentifierId, keyboardKey = key, axisRange = range, axisContribution = contribution };
            ReplaceOrCreateElementMap(a);
            return maps[maps.Count - 1];
        }
    }

    /// <summary>
    /// The stand-in's default maps ("Default" category and layout), by action name of RewiredConsts.Action. The game's
    /// own input configuration is editor data that is not in the repository, so these bindings are the stand-in's choice.
    /// </summary>
    public static class DefaultMaps
    {
        public const string Category = "Default";
        public const string Layout = "Default";

        private static readonly (string action, KeyCode key)[] s_Keyboard =
        {
            ("MoveForward", KeyCode.W), ("MoveBack", KeyCode.S), ("MoveLeft", KeyCode.A), ("MoveRight", KeyCode.D),
            ("Sprint", KeyCode.LeftShift), ("Fast_Walk", KeyCode.LeftControl),
            ("Interact", KeyCode.E), ("Ability_1", KeyCode.Q), ("Ability_2", KeyCode.R),
            ("Menu", KeyCode.Escape), ("Show_Scoreboard", KeyCode.Tab), ("Show_Favour", KeyCode.F), ("Close_Hint", KeyCode.H),
            ("Menu_Left", KeyCode.LeftArrow), ("Menu_Right", KeyCode.RightArrow), ("Chat", KeyCode.T),
        };

        private static readonly (string action, int element, ControllerElementType type)[] s_Mouse =
        {
            ("LookHorizontal", Mouse.AxisX, ControllerElementType.Axis), ("LookVertical", Mouse.AxisY, ControllerElementType.Axis),
            ("Attack_Target", Mouse.LeftButton, ControllerElementType.Button),
        };

        private static readonly (string action, string element, ControllerElementType type)[] s_Joystick =
        {
            ("JoystickMoveHorizontal", "Left Stick X", ControllerElementType.Axis), ("JoystickMoveVertical", "Left Stick Y", ControllerElementType.Axis),
            ("JoystickLookHorizontal", "Right Stick X", ControllerElementType.Axis), ("JoystickLookVertical", "Right Stick Y", ControllerElementType.Axis),
            ("Attack_Target", "Right Trigger", ControllerElementType.Button), ("Interact", "Action Bottom Row 1", ControllerElementType.Button),
            ("Ability_1", "Left Shoulder 1", ControllerElementType.Button), ("Ability_2", "Right Shoulder 1", ControllerElementType.Button),
            ("Sprint", "Left Trigger", ControllerElementType.Button), ("Menu", "Start", ControllerElementType.Button),
            ("Show_Scoreboard", "Back", ControllerElementType.Button),
        };

        internal static bool IsAxisAction(string actionName) { return actionName.Contains("Look") || actionName.StartsWith("Joystick"); }

        /// <summary>A new map of the controller holding its default bindings.</summary>
        public static ControllerMap Create(Controller controller)
        {
            ControllerMap map = new ControllerMap(controller.type, controller.id, Category, Layout);
            if (controller.type == ControllerType.Keyboard)
                foreach (var b in s_Keyboard) AddIfAction(map, b.action, ControllerElementType.Button, (int)b.key, b.key);
            else if (controller.type == ControllerType.Mouse)
                foreach (var b in s_Mouse) AddIfAction(map, b.action, b.type, b.element, b.type == ControllerElementType.Button ? Mouse.ButtonKey(b.element) : KeyCode.None);
            else if (controller.type == ControllerType.Joystick)
                foreach (var b in s_Joystick) AddIfAction(map, b.action, b.type, Joystick.ElementOf(b.element), KeyCode.None);
            return map;
        }

        private static void AddIfAction(ControllerMap map, string actionName, ControllerElementType type, int element, KeyCode key)
        {
            InputAction action = ReInput.mapping.GetAction(actionName);
            if (action == null) return;
            map.Add(action.id, type, element, key, type == ControllerElementType.Axis ? AxisRange.Full : AxisRange.Positive, Pole.Positive);
        }
    }
}
