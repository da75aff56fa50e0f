/*
 * Behavior Designer shared-variable type holding a VignetteInteractable. Its implicit conversion
 * wraps a raw value, so fields such as IsVignetteFull.vignette can be assigned one directly.
 */
using System;
using BehaviorDesigner.Runtime;
using ProjectX.Interactions;

namespace ProjectX.AI
{
    [Serializable]
    public class SharedVignetteInteractable : SharedVariable<VignetteInteractable>
    {
        public static implicit operator SharedVignetteInteractable(VignetteInteractable value)
        {
            return new SharedVignetteInteractable { mValue = value };
        }
    }
}
