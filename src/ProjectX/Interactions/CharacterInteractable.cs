/*
 * Makes a character interactable, exposing the character and its interaction collider, and sets up
 * highlight renderers once the networked object starts on a client. The interaction range depends
 * on who interacts: an interactor with a PlayerWeapons component gets the WeaponManager
 * singleton's kill range for its current weapon type, and any other interactor gets the base class
 * range.
 */
using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using ProjectX.Weapons;
using ProjectX.Characters;
using SELDELOR.Utils;

namespace ProjectX.Interactions
{
    public class CharacterInteractable : XInteractable
    {
        [Tooltip("Character")]
        [SerializeField]
        protected BaseCharacter character;
        [Tooltip("Interaction Collider")]
        [SerializeField]
        protected Collider interactionCollider;

        public BaseCharacter Character
        {
            get
            {
                return character;
            }
        }

        public Collider InteractionCollider
        {
            get
            {
                return interactionCollider;
            }
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // Runs after the base client start-up, so the highlight renderers are prepared once
            // the client object is initialised.
            SetHighlightRenderers();
        }

        public override float GetInteractionRange(GameObject interactor)
        {
            PlayerWeapons weapons = Utility.GetComponentForType<PlayerWeapons>(interactor);
            if(weapons != null)
            {
                return Singleton<WeaponManager>.Instance.GetKillRange(weapons.CurrentWeaponType);
            }
            return base.GetInteractionRange(interactor);
        }
    }
}
