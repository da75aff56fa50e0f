using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using System.Collections.Generic;
using UnityEngine;
using ProjectX.Characters;

namespace ProjectX.Abilities
{
    /// <summary>
    /// Base for this game's character abilities: adds an optional base-layer anim state, head-look
    /// constraint overrides and a check for running non-interruptible abilities.
    /// </summary>
    public class CharacterAbility : Ability
    {
        [SerializeField]
        [Tooltip("The name of the animation state. Can be empty.")]
        protected string animStateName;

        [SerializeField]
        [Tooltip("should this ability override headlook constraints while active.")]
        private bool overrideHeadlookConstraints;
        public bool OverrideHeadlookConstraints { get { return overrideHeadlookConstraints; } }

        [SerializeField]
        [Tooltip("headlook constraints to use id this ability should override them.")]
        private HeadLookConstraints headlookConstraints;
        public HeadLookConstraints HeadlookConstraints { get { return headlookConstraints; } }

        /// <summary>
        /// The game action this ability records with the game stats manager; none unless the ability says otherwise.
        /// </summary>
        internal virtual CoreGameLoop.GameStatsManager.RecordedGameActionTypes RecordedGameActionType
        {
            get { return CoreGameLoop.GameStatsManager.RecordedGameActionTypes.none; }
        }

        private CharacterAbilities characterAbilities;
        /// <summary>
        /// Looked up lazily on first use and cached, so callers before Start still get the
        /// component.
        /// </summary>
        public CharacterAbilities CharacterAbilities { get { if (characterAbilities == null) { characterAbilities = gameObject.GetComponentForType<CharacterAbilities>(); } return characterAbilities; } }

        private OffsetPosition _offsetPos;
        protected OffsetPosition OffsetPos
        {
            get
            {
                if (_offsetPos == null)
                    _offsetPos = gameObject.GetComponentForType<OffsetPosition>();
                return _offsetPos;
            }
        }

        //if false, then another loadout ability or ability on a timer can start
        public virtual bool CanBeInterruptedLocal()
        {
            // Default is non-interruptible, so any active ability that does not override this
            // blocks loadout and timed abilities from starting.
            return false;
        }

        //if false, then a player action ability cannot start
        public virtual bool CanBeInterrupted()
        {
            return false;
        }

        /// <summary>
        /// Returns the name of the state that should be entered.
        /// </summary>
        /// <param name="layer">The layer of the destination state.</param>
        /// <returns>The name of the state that should be entered.</returns>
        public override string GetDestinationState(int layer)
        {
            // The state is on the base layer and the ability has an anim state name.
            if (layer > m_AnimatorMonitor.BaseLayerIndex) { return string.Empty; }

            // Only the base layer gets a state; any other layer returns empty so this ability
            // drives no other layer.
            if (layer == m_AnimatorMonitor.BaseLayerIndex)
            {
                return animStateName;
            }

            return string.Empty;
        }

        /// <summary>
        /// is a non-interruptable action ability active (e.g reload, punch, emp blast, power kill animation & death experience).
        /// default is all.
        /// </summary>
        /// <param name="ignoreAbilities">the ability indexes to ignore. can be null</param>
        /// <returns></returns>
        public bool IsNonInterruptableAbilityActive(List<int> ignoreAbilities = null)
        {
            CharacterAbilities abils = gameObject.GetComponentForType<CharacterAbilities>();
            if (abils != null)
            {
                // The index i is what the ignore list matches against, so callers must pass
                // indexes into Abilities, not ability types.
                for (int i = 0; i < abils.Abilities.Length; i++)
                {
                    if (abils.Abilities[i] != null)
                    {
                        //check ignore list
                        if (ignoreAbilities == null || !ignoreAbilities.Contains(i))
                        {
                            if (abils.Abilities[i].IsActive)
                            {
                                // Abilities that do not derive from CharacterAbility have no
                                // interrupt rule and are skipped here.
                                CharacterAbility ab = abils.Abilities[i] as CharacterAbility;
                                if (ab != null && !ab.CanBeInterruptedLocal())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
