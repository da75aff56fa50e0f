/*
 * Makes a ragdoll interactable whose highlight is offered only to the player who killed it, and
 * only while humiliation is allowed. sourceID, killerID and canHumiliate are synchronised from
 * server to clients. Each hook logs on request and writes the new value back to its field, because
 * a SyncVar with a hook is not assigned automatically on the client.
 */
using UnityEngine;
using UnityEngine.Networking;
using ProjectX.Player;
using SELDELOR.Utils;


namespace ProjectX.Interactions
{
    public class RagdollInteractable : XInteractable
    {
        public static bool debugClientHumiliate = false;

        [SyncVar(hook = "OnChangeSourceID")]
        public uint sourceID;

        [SyncVar(hook = "OnChangeKillerID")]
        public uint killerID;
        
        [SyncVar(hook = "OnChangeCanHumiliate")]
        public bool canHumiliate;

      
        [Client]
        private void OnChangeKillerID(uint newKillerID)
        {
            if (debug || debugClientHumiliate)
            {
                DebugLog.Log(this, "OnChangeKillerID: " + newKillerID);
            }
            killerID = newKillerID;
        }

        [Client]
        private void OnChangeSourceID(uint newSourceID)
        {
            if (debug)
            {
                DebugLog.Log(this, "OnChangeSourceID: " + newSourceID);
            }
            sourceID = newSourceID;
        }

        [Client]
        private void OnChangeCanHumiliate(bool newCanHumiliate)
        {
            if (debugClientHumiliate)
            {
                DebugLog.Log(this, "OnChangeCanHumiliate: " + newCanHumiliate);
            }
            canHumiliate = newCanHumiliate;
        }

        public override void EnableHighlightEffect(bool bEnable, uint playerID)
        {
            if (bEnable)
            {
                // Example: with killerID 5 and canHumiliate true, player 5 gets the highlight and
                // player 7 does not. A request to turn the highlight off always passes through.
                if (playerID != killerID || !canHumiliate) return;
            }
            base.EnableHighlightEffect(bEnable, playerID);
        }
    }

}
