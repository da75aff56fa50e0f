/*
 * A timed investigation ability that blocks movement and refuses to stop until investigateDuration
 * seconds have passed since it started. On start it stamps the start time, raises two
 * AttachmentChange events (Notepad, then Pencil) and then raises AttachmentShow for the left and
 * right hands. On stop it raises AttachmentShow with false for both hands. All attachment work is
 * done by raising events on gameObject, so nothing here touches attachment objects directly.
 */
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using ProjectX.Characters;
using ProjectX.EventSystem;
using UnityEngine;

namespace ProjectX.Abilities
{
    public class InvestigateCorpse : CharacterAbility
    {
        /// <summary>
        /// Measured against Time.time: with the default of 8, a start at 20 s allows stopping from
        /// 28 s on.
        /// </summary>
        [SerializeField, Tooltip("Number of seconds this Ability will run for after it is started.")]
        private float investigateDuration = 8f;
        public bool debug;
        float investigateStartTime;

        public override bool Move()
        {
            return false;
        }


        /// <summary>
        /// Stays false until the duration has elapsed, so earlier stop requests are refused. Before
        /// the first start the stamp is 0, so this returns true once game time reaches
        /// investigateDuration.
        /// </summary>
        public override bool CanStopAbility()
        {
            return Time.time - investigateStartTime >= investigateDuration;
        }


        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            if(debug)
            {
                DebugLog.Log(this, string.Format("PerformArrest::AbilityStarted - {0} started performing arrest.", name));
            }

            // CanStopAbility reads this stamp to enforce the minimum run time.
            investigateStartTime = Time.time;

            SetAttachments();
            ShowAttachments();
        }

        protected override void AbilityStopped()
        {
            base.AbilityStopped();

            if(debug)
            {
                DebugLog.Log(this, "Stopped");
            }

            // Only the show state is reverted here; the Notepad and Pencil attachment types chosen
            // at start are not changed back.
            HideAttachments();
        }

        void SetAttachments()
        {
            if(debug)
            {
                DebugLog.Log(this, "Set Attachments");
            }

            EventHandler.ExecuteEvent<CharacterAttachmentType>(gameObject, Events.GetEventIDString(EventID.AttachmentChange), CharacterAttachmentType.Notepad);
            EventHandler.ExecuteEvent<CharacterAttachmentType>(gameObject, Events.GetEventIDString(EventID.AttachmentChange), CharacterAttachmentType.Pencil);
        }

        void ShowAttachments()
        {
            if (debug)
            {
                DebugLog.Log(this, "Show Attachments");
            }

            EventHandler.ExecuteEvent<bool, CharacterAttachmentHand>(gameObject, Events.GetEventIDString(EventID.AttachmentShow), true, CharacterAttachmentHand.Left);
            EventHandler.ExecuteEvent<bool, CharacterAttachmentHand>(gameObject, Events.GetEventIDString(EventID.AttachmentShow), true, CharacterAttachmentHand.Right);
        }

        void HideAttachments()
        {
            if (debug)
            {
                DebugLog.Log(this, "Hide Attachments");
            }

            EventHandler.ExecuteEvent<bool, CharacterAttachmentHand>(gameObject, Events.GetEventIDString(EventID.AttachmentShow), false, CharacterAttachmentHand.Left);
            EventHandler.ExecuteEvent<bool, CharacterAttachmentHand>(gameObject, Events.GetEventIDString(EventID.AttachmentShow), false, CharacterAttachmentHand.Right);
        }
    }
}
