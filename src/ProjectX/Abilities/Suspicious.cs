/*
 * An ability that can always start and always stop, blocks movement while active, and leaves
 * animator control to the base class.
 */
using Opsive.ThirdPersonController.Abilities;
using UnityEngine;

namespace ProjectX.Abilities
{
    public class Suspicious : CharacterAbility
    {
        public override bool CanStartAbility()
        {
            return true;
        }

        public override bool CanStopAbility()
        {
            return true;
        }

        public override bool Move()
        {
            return false;
        }

        public override bool HasAnimatorControl()
        {
            return base.HasAnimatorControl();
        }
    }
}
