/*
 * Plays footstep sounds for a player character. In Awake it subscribes to the walking,
 * fast-walking and running events, and turns each one into a StepSpeed switch state of Walk,
 * FastWalk or Run through SwitchSound. It unsubscribes in OnDestroy. In debug builds, when the
 * local player starts, it also creates two console commands that play a named sound or set any
 * switch group to a state. The command fields are static, so all instances share them, and any
 * instance's OnDestroy unregisters whatever commands they currently hold.
 */
using ProjectX.EventSystem;
using ProjectX.Player;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Audio
{
    public class PlayerAudioEvent : CharacterAudio
    {
        // sound_play [name], sound_switch [sound name] [new state]
        static CCommand sound_play = null;
        static CCommand sound_switch = null;

        #region Network
        // only runs on local player, not server
        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();

            // The commands are created only from here, so copies of the player that are not local
            // never create them.
            InitialiseConCommands();
        }
        #endregion

        #region Events
        /// <summary>
        /// Events are subscribed in Awake for every copy of the player, local or not, unlike the
        /// console commands.
        /// </summary>
        void Awake()
        {
            RegisterEvents();
        }

        void OnDestroy()
        {
            UnregisterEvents();

            UnregisterConCommands();
        }

        void InitialiseConCommands()
        {
            // Release builds skip command creation entirely, so the static fields stay null there.
            if (Debug.isDebugBuild && isLocalPlayer)
            {
                sound_play = new CCommand("sound_play", "Plays sound for local player", "sound_play <event_name> e.g. sound_play Play_Footstep", CCommandFlags.RequireArgs);
                sound_play.CommandExecuted += CCPlaySound;

                sound_switch = new CCommand("sound_switch", "Switches sound state for local player", "sound_switch <group> <state> e.g. sound_switch StepSpeed Run", CCommandFlags.RequireArgs);
                sound_switch.CommandExecuted += CCSwitchSound;
            } // debug build
        }

        void UnregisterConCommands()
        {
            // The null checks cover instances destroyed before any local player created the
            // commands.
            if (Debug.isDebugBuild)
            {
                if (sound_play != null)
                    sound_play.Unregister();
                if (sound_switch != null)
                    sound_switch.Unregister();
            } // debug build
        }

        /// <summary>
        /// Returns true only for exactly one non-empty argument. For example, "sound_play
        /// Play_Footstep" plays Play_Footstep, while zero or two arguments return false without
        /// playing anything.
        /// </summary>
        bool CCPlaySound(string[] args)
        {
            if (args.Length == 1)
            {
                var name = args[0];
                if (name != string.Empty)
                {
                    PlaySound(name);
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Needs exactly two non-empty arguments. "sound_switch StepSpeed Run" calls
        /// SwitchSound("StepSpeed", "Run"), and any other argument count returns false without
        /// switching.
        /// </summary>
        bool CCSwitchSound(string[] args)
        {
            if (args.Length == 2)
            {
                var group = args[0];
                if (group != string.Empty)
                {
                    var state = args[1];
                    if (state != string.Empty)
                    {
                        SwitchSound(group, state);
                        return true;
                    }
                }
            }

            return false;
        }

        void RegisterEvents()
        {
            // One handler serves all three movement events and tells them apart by the event's
            // EventType, not by which event name fired.
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Walking), HandlePlayerEvent);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.FastWalking), HandlePlayerEvent);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Running), HandlePlayerEvent);
        }

        void UnregisterEvents()
        {
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Walking), HandlePlayerEvent);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.FastWalking), HandlePlayerEvent);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Running), HandlePlayerEvent);
        }

        void HandlePlayerEvent(XPlayer xPlayer, EnvironmentEvent ev)
        {
            // Only events sent by the player this instance belongs to change its StepSpeed state.
            if (xPlayer != GetComponent<XPlayer>())
                return;

            // Any other event type leaves the current StepSpeed state unchanged.
            switch (ev.EventType)
            {
                case EnvironmentEventType.PlayerWalking:
                    SwitchSound("StepSpeed", "Walk");
                    break;
                case EnvironmentEventType.PlayerFastWalking:
                    SwitchSound("StepSpeed", "FastWalk");
                    break;
                case EnvironmentEventType.PlayerRunning:
                    SwitchSound("StepSpeed", "Run");
                    break;
            }
        }

        #endregion

        #region SerializeDeserialize
        new void UNetVersion()
        {
            // used to generate CRC protection
        }

        /// <summary>
        /// This class syncs no fields of its own, so the result is just whatever the base call
        /// reports.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool wroteSyncVar = false;

            wroteSyncVar = wroteSyncVar || base.OnSerialize(writer, forceAll);

            return wroteSyncVar;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
        #endregion

    }
}
