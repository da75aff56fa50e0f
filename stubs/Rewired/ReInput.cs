// Stand-in for Rewired's ReInput entry point, its helpers, enums and action info, so the game's input code runs outside the engine.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }
    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
    public enum Pole { Positive = 0, Negative = 1 }
    public enum ControllerElementType { Axis = 0, Button = 1 }
    public enum InputActionType { Axis = 0, Button = 1 }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public readonly string name;
        public readonly int controllerId;
        public readonly ControllerType controllerType;
    }

    /// <summary>An action of the input configuration.</summary>
    public class InputAction
    {
        public int id { get; private set; }
        public string name { get; private set; }
        public string descriptiveName { get; private set; }

        public InputAction(int id, string name, string descriptiveName, string categoryName, InputActionType type)
        {
            this.id = id;
            this.name = name;
            this.descriptiveName = descriptiveName;
        }

        public override string ToString() { return name; }
    }

    /// <summary>
    /// The input system. It is ready from first use: one player (id 0, "Player0") holding the keyboard and the mouse,
    /// no joysticks, and the actions of the game's generated RewiredConsts.Action class (read from its constants and
    /// their ActionIdFieldInfo), with the default maps of DefaultMaps.
    /// </summary>
    public static class ReInput
    {
        private static bool s_Ready;
        private static PlayerHelper s_Players;
        private static ControllerHelper s_Controllers;
        private static MappingHelper s_Mapping;
        private static UserDataStore s_UserDataStore;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static bool isReady { get { Init(); return s_Ready; } }
        public static PlayerHelper players { get { Init(); return s_Players; } }
        public static ControllerHelper controllers { get { Init(); return s_Controllers; } }
        public static MappingHelper mapping { get { Init(); return s_Mapping; } }
        public static UserDataStore userDataStore { get { Init(); return s_UserDataStore; } set { Init(); s_UserDataStore = value; } }

        private static void Init()
        {
            if (s_Ready) return;
            s_Ready = true;
            s_Mapping = new MappingHelper();
            s_Controllers = new ControllerHelper();
            s_Players = new PlayerHelper();
            s_Players.Add(new Player(0, "Player0", s_Controllers.Keyboard, s_Controllers.Mouse));
            s_UserDataStore = new Data.UserDataStore_PlayerPrefs();
        }

        /// <summary>Forgets the players and what they read, as the engine starts over (the frame count restarts with it).</summary>
        internal static void Reset() { s_Ready = false; }

        public class PlayerHelper
        {
            private readonly List<Player> players = new List<Player>();

            internal void Add(Player p) { players.Add(p); }

            public IList<Player> AllPlayers { get { return players.AsReadOnly(); } }

            public Player GetPlayer(int playerId)
            {
                foreach (Player p in players) if (p.id == playerId) return p;
                return null;
            }
        }

        public class ControllerHelper
        {
            private readonly List<Joystick> joysticks = new List<Joystick>();

            public Keyboard Keyboard { get; private set; }
            public Mouse Mouse { get; private set; }

            internal ControllerHelper()
            {
                Keyboard = new Keyboard();
                Mouse = new Mouse();
            }

            public Controller GetController(ControllerType type, int controllerId)
            {
                if (type == ControllerType.Keyboard) return controllerId == 0 ? Keyboard : null;
                if (type == ControllerType.Mouse) return controllerId == 0 ? Mouse : null;
                foreach (Joystick j in joysticks) if (j.id == controllerId && type == ControllerType.Joystick) return j;
                return null;
            }

            public bool IsControllerAssigned(ControllerType type, int controllerId)
            {
                foreach (Player p in ReInput.players.AllPlayers) if (p.controllers.ContainsController(type, controllerId)) return true;
                return false;
            }


        }

        public class MappingHelper
        {
            private List<InputAction> actions;

            public IEnumerable<InputAction> Actions { get { return ActionList; } }

            /// <summary>By name or descriptive name, ignoring case, spaces and underscores.</summary>
            public InputAction GetAction(string actionName)
            {
                if (string.IsNullOrEmpty(actionName)) return null;
                string key = Simplify(actionName);
                foreach (InputAction a in ActionList)
                    if (Simplify(a.name) == key || Simplify(a.descriptiveName) == key) return a;
                return null;
            }

            private static string Simplify(string s) { return s == null ? "" : s.Replace(" ", "").Replace("_", "").ToLowerInvariant(); }

            // The game's RewiredConsts.Action is in the game's assembly; it is looked up once that assembly is loaded.
            internal List<InputAction> ActionList
            {
                get
                {
                    if (actions != null) return actions;
                    Type consts = null;
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        consts = asm.GetType("RewiredConsts.Action", false);
                        if (consts != null) break;
                    }
                    if (consts == null) return new List<InputAction>();
                    actions = new List<InputAction>();
                    foreach (FieldInfo f in consts.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (!f.IsLiteral || f.FieldType != typeof(int)) continue;
                        Dev.ActionIdFieldInfo info = f.GetCustomAttribute<Dev.ActionIdFieldInfo>();
                        string descriptive = info != null && !string.IsNullOrEmpty(info.friendlyName) ? info.friendlyName : f.Name;
                        InputActionType type = DefaultMaps.IsAxisAction(f.Name) ? InputActionType.Axis : InputActionType.Button;
                        actions.Add(new InputAction((int)f.GetRawConstantValue(), f.Name, descriptive, info != null ? info.categoryName : "Default", type));
                    }
                    return actions;
                }
            }
        }
    }
}

namespace Rewired.Dev
{
    /// <summary>Names the category and display name of a generated action id constant.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ActionIdFieldInfo : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }

    /// <summary>Names a generated player id constant.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PlayerIdFieldInfo : Attribute
    {
        public string friendlyName;
    }
}
