/*
 * Keeps an indicator object hovering at a fixed world-space offset above the character's head
 * bone. Awake finds the indicator, either a child with an Indicator component or a child named
 * Indicator, and places it at the offset locally. The head bone is looked up only when the
 * CharacterReset event fires and is dropped on CharacterPreDestroy. Update moves the indicator
 * every frame while both references are set, so between a pre-destroy and the next reset it stays
 * where it last was.
 */
namespace ProjectX.Characters
{
    using SELDELOR.Utils;
    using Opsive.ThirdPersonController;
    using ProjectX;
    using ProjectX.EventSystem;
    using System;
    using UnityEngine;
    using EventHandler = Opsive.ThirdPersonController.EventHandler;

    public class CharacterIndicatorHandler : MonoBehaviour
    {
        private Transform indicatorTransform;
        [SerializeField, Tooltip("Where the indicator transform should be positioned relative to the head bone.")]
        private Vector3 indicatorOffset = new Vector3(0f, 0.4f, 0f);
        /// <summary>
        /// Null until the first CharacterReset; Update does nothing while it is null.
        /// </summary>
        private Transform headBone;

        private void Awake()
        {
            // GetComponentInChildren also checks this GameObject itself. The name lookup is only a
            // fallback, and Find with a plain name searches direct children.
            Indicator componentInChildren = base.GetComponentInChildren<Indicator>();
            if (componentInChildren)
            {
                this.indicatorTransform = componentInChildren.transform;
            }
            else
            {
                this.indicatorTransform = base.transform.Find("Indicator");
            }
            if (this.indicatorTransform)
            {
                // Gives the indicator a starting spot before the head bone is known.
                this.indicatorTransform.localPosition = this.indicatorOffset;
            }
            else
            {
                Debug.LogErrorFormat(base.gameObject, "CharacterIndicatorHandler::Awake - {0} does not have a child that has an Indicator component or is named Indicator. CharacterIndicatorHandler will not work.", new object[] { base.name });
            }
            EventHandler.RegisterEvent(base.gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterReset), new Action(this.OnCharacterReset));
            EventHandler.RegisterEvent(base.gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterPreDestroy), new Action(this.OnCharacterPreDestroy));
        }

        private void OnCharacterPreDestroy()
        {
            this.headBone = null;
        }

        /// <summary>
        /// Skipped when Awake found no indicator. It needs a humanoid Animator, since
        /// GetBoneTransform returns null on non-humanoid rigs and that case is logged as a missing
        /// head bone.
        /// </summary>
        private void OnCharacterReset()
        {
            if (this.indicatorTransform)
            {
                Animator component = base.GetComponent<Animator>();
                if (component)
                {
                    this.headBone = component.GetBoneTransform(HumanBodyBones.Head);
                    if (!this.headBone)
                    {
                        Debug.LogErrorFormat(base.gameObject, "CharacterIndicatorHandler::OnCharacterReset - Failed to find head bone on {0}", new object[] { base.name });
                    }
                }
                else
                {
                    Debug.LogErrorFormat(base.gameObject, "CharacterIndicatorHandler::OnCharacterReset - No Animator component attached to {0}", new object[] { base.name });
                }
            }
        }

        private void OnDestroy()
        {
            EventHandler.UnregisterEvent(base.gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterReset), new Action(this.OnCharacterReset));
            EventHandler.UnregisterEvent(base.gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterPreDestroy), new Action(this.OnCharacterPreDestroy));
        }

        private void Update()
        {
            if (this.indicatorTransform && this.headBone)
            {
                // The offset is added in world space, so head rotation does not tilt it. A head at
                // (1, 1.7, 2) with the default offset puts the indicator at (1, 2.1, 2).
                this.indicatorTransform.position = this.headBone.position + this.indicatorOffset;
            }
        }
    }
}
