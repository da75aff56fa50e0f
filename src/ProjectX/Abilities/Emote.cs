using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController.Abilities.Items;
using Opsive.ThirdPersonController.Abilities.Aiming;

using ProjectX.Player;

namespace ProjectX.Abilities
{
	/// <summary>
	/// Emote ability: plays one clip from emoteAnims as the destination state and stops when the
	/// animator reports the emote complete.
	/// </summary>
	public class Emote : Opsive.ThirdPersonController.Abilities.Ability
	{
		public bool debug;
        [SerializeField] private List<string> emoteAnims;
        /// <summary>
        /// -1 means nothing chosen yet, so the first emote_next picks index 0 and the first
        /// emote_prev picks the last entry.
        /// </summary>
        private int emoteAnimNum = -1;
		private string emoteAnimName = string.Empty;

        /// <summary>
        /// Static, so only one set of commands exists however many Emote components there are; the
        /// last local player to register owns them.
        /// </summary>
        private static CCommand emote = null;    // emote anim_name command
		private static CCommand emote_prev = null;   // previos emote anim command
		private static CCommand emote_next = null;   // next emote anim command

        // Called when the script instance is being loaded.
        //------------------------------------------------------------------------------
        protected override void Awake()
        {
            base.Awake();
        }

        // Start is called just before any of the Update methods is called the first time.
        //------------------------------------------------------------------------------
        protected override void Start()
        {
            base.Start();

            InitialiseConCommands();
        }

        // OnDestroy is called when the MonoBehaviour will be destroyed.
        //------------------------------------------------------------------------------
        private void OnDestroy()
        {
            UnregisterConCommands();
        }

		// Init console commands
		//------------------------------------------------------------------------------
		private void InitialiseConCommands()
		{
            // only register make emote concommand on the server in debug builds
            if (NetworkServer.active && Debug.isDebugBuild)
            {
                // only the local player makes these commands
                XPlayer localPlayer = Utility.GetComponentForType<XPlayer>(this.gameObject);
                // Remote players' copies never register, so the console only drives the local
                // character.
                if (localPlayer != null && localPlayer.isLocalPlayer)
                {
                    emote = new CCommand("emote", "Play an emote animation for local player", "emote <anim_name>"
                                                    , CCommandFlags.RequireArgs);
                    emote.CommandExecuted += CCEmote;

					emote_prev = new CCommand("emote_prev", "Play previous emote animation for local player", "emote_prev", CCommandFlags.None);
					emote_prev.CommandExecuted += CCEmotePrev;

					emote_next = new CCommand("emote_next", "Play next emote animation for local player", "emote_next", CCommandFlags.None);
					emote_next.CommandExecuted += CCEmoteNext;
                }
            }
		}

        // Unregister the CCommands 
        //------------------------------------------------------------------------------
        private void UnregisterConCommands()
        {
            // Same condition as registration; if the server stopped or the build changed in
            // between, commands are left registered.
            if (NetworkServer.active && Debug.isDebugBuild)
            {
                if (emote != null) { emote.Unregister(); }
                if (emote_prev != null) { emote_prev.Unregister(); }
                if (emote_next != null) { emote_next.Unregister(); }
            }
        }

		// Execute the emote anim_name command
		//------------------------------------------------------------------------------
		private bool CCEmote(string[] args)
		{
			// Exactly one argument is accepted; extra words make the command fail.
			if (args.Length == 1)
			{
				string emoteAnim = args[0];
                if (SetEmote(emoteAnim))
                {
					UConsole.Log(string.Format("emote: player killed"));
					// Started only after SetEmote succeeds, so the destination state is never an
					// unknown name.
					StartAbility();
					return true;
				}
			}
	
			UConsole.Log(string.Format("emote - failed!"));
			return false;
		}

		// Execute the emote_prev
		//------------------------------------------------------------------------------
		private bool CCEmotePrev(string[] args)
		{
			UConsole.Log(string.Format("Emote Previous"));
            // With an empty or null list the name stays as before, and the ability still starts
            // with that state (empty on first use).
            SetPreviousEmote();
			StartAbility();

			return true;
		}

		// Execute the emote_next
		//------------------------------------------------------------------------------
		private bool CCEmoteNext(string[] args)
		{
			UConsole.Log(string.Format("Emote Next"));
			SetNextEmote();
			StartAbility();

			return true;
		}

        /// <summary>
        /// Register for events
        /// </summary>
        private void OnEnable()
        {
            // Paired with OnDisable so a disabled component does not stop the ability when the
            // animator finishes.
            EventHandler.RegisterEvent(m_GameObject, "OnAnimatorEmoteComplete", OnEmoteComplete); 
        }

        /// <summary>
        /// Unregister for events
        /// </summary>
        private void OnDisable()
        {
            EventHandler.UnregisterEvent(m_GameObject, "OnAnimatorEmoteComplete", OnEmoteComplete); 
        }

		// Gets the animation state that the character is set to
		//------------------------------------------------------------------------------
		public override string GetDestinationState(int layer)
		{
			// Only the base layer, or a layer the item routes through this ability, takes the
			// emote; other layers keep their own state.
			if (layer != m_AnimatorMonitor.BaseLayerIndex && !m_AnimatorMonitor.ItemUsesAbilityLayer(this, layer))
				return string.Empty;

			return this.emoteAnimName;
		}

		// The ability has started
		//------------------------------------------------------------------------------
		protected override void AbilityStarted()
		{
			if (debug)
				Debug.Log("Emote Test Started");

			base.AbilityStarted();
		}

		// The ability has stopped
		//------------------------------------------------------------------------------
		protected override void AbilityStopped()
		{
			if (debug)
				Debug.Log("Emote Test Stopped");

			base.AbilityStopped();
		}

		// Prevent the character from moving while doing the emote
		//------------------------------------------------------------------------------
		public override bool Move()
		{
			// Returning false stops the controller's movement while the emote plays.
			return false;
		}

		// Set emote to the next in the list
		//------------------------------------------------------------------------------
		private void SetNextEmote()
		{
			if (this.emoteAnims != null && this.emoteAnims.Count > 0)
			{
				// Wraps forward: with 3 emotes the index goes 0, 1, 2, 0.
				this.emoteAnimNum++;
				if (this.emoteAnimNum >= this.emoteAnims.Count)
					this.emoteAnimNum = 0;

				this.emoteAnimName = this.emoteAnims[this.emoteAnimNum];

				if (this.debug)
					Debug.LogFormat("Next Emote Anim: [{0}] {1}", this.emoteAnimNum, this.emoteAnimName);
			}
		}

		// Set emote to the previous in the list
		//------------------------------------------------------------------------------
		private void SetPreviousEmote()
		{
			if (this.emoteAnims != null && this.emoteAnims.Count > 0)
			{
				// Wraps backward: with 3 emotes from index 0 it goes to 2.
				this.emoteAnimNum--;
				if (this.emoteAnimNum < 0)
					this.emoteAnimNum = this.emoteAnims.Count-1;

				this.emoteAnimName = this.emoteAnims[this.emoteAnimNum];

				if (this.debug)
					Debug.LogFormat("Previoius Emote Anim: [{0}] {1}", this.emoteAnimNum, this.emoteAnimName);
			}
		}

		// Set the emote by name, return true if set otherwise false
		//------------------------------------------------------------------------------
		private bool SetEmote(string emoteAnim)
		{
			if (this.emoteAnims != null && this.emoteAnims.Count > 0 && this.emoteAnims.Contains(emoteAnim))
			{
                // Duplicate names resolve to the first match.
                this.emoteAnimNum = this.emoteAnims.IndexOf(emoteAnim);
				this.emoteAnimName = this.emoteAnims[emoteAnimNum];

                if (this.debug)
                    Debug.LogFormat("Next Emote Anim: [{0}] {1}", this.emoteAnimNum, this.emoteAnimName);

				return true;
			}

			return false;
		}

		/// <summary>
		/// The emote has completed
		/// </summary>
		private void OnEmoteComplete()
		{
			if (this.debug)
				Debug.Log("Emote Complete");

			// Stops the ability whenever the animator event fires, even if the ability was started
			// another way.
			StopAbility();
		}

	}
}
