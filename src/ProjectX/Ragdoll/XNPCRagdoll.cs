/*
 * Ragdoll variant for NPC characters that names itself after the character type and source network
 * ID. When setup finishes it raises Hide on the source character, so only the ragdoll stays
 * visible. Serialization passes straight through to the base class.
 */
namespace ProjectX.Ragdoll
{
    using ProjectX.Characters;
    using ProjectX.EventSystem;
    using UnityEngine;
    using UnityEngine.Networking;

    public class XNPCRagdoll : XRagdoll
    {
        protected override void SetGameObjectName(CharacterType characterType, uint sourceNetID)
        {
            // For a character type printing as T and source ID 12, the name becomes "XNPCRagdoll
            // (T) (12)".
            name = string.Format("XNPCRagdoll ({0}) ({1})", characterType.ToString(), sourceNetID);
        }

        protected override void FinishSetupRagdoll(GameObject sourceCharacterGO)
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, "FinishSetupRagdoll");
            }

            Opsive.ThirdPersonController.EventHandler.ExecuteEvent(sourceCharacterGO, Events.GetEventIDString(EventID.Hide));
        }

        #region .NET Version

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool success = base.OnSerialize(writer, forceAll);

            return success;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }

        #endregion
    }
}
