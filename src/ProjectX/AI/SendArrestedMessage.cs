/*
 * Broadcasts an arrest event for one player from the server, choosing the message by what that
 * player was doing when arrested. OnUpdate reads the player's XPlayer for its PlayerID, then
 * checks XHumiliate and XPlayerFailedAttack in that order. Only an active one of these produces a
 * message. Any other state sends nothing but still returns Success, so the task fails only when
 * the player object or its XPlayer is missing.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using ProjectX.Abilities;
using ProjectX.Player;

namespace ProjectX.AI
{
    [TaskCategory("ProjectX/Security")]
    [TaskDescription("Sends a network message to all players to let them know the supplied player has been arrested. Will NOT send a message if you are arrested during a (successful) attack, as it is handled elsewhere.")]
    public class SendArrestedMessage : Action
    {
        /// <summary>
        /// The player that has been arrested.
        /// </summary>
        [Tooltip("The player who has been arrested.")]
        [RequiredField]
        public SharedGameObject arrestedPlayerGO;

        public override TaskStatus OnUpdate()
        {
            // if no arrestedPlayerGO supplied then bail
            if (arrestedPlayerGO.Value == null)
            {
                Debug.LogErrorFormat(gameObject, "{0} unable to send arrest message as the arrestedPlayerGO was null!", gameObject.name);
                return TaskStatus.Failure;
            }

            XPlayer arrestedPlayer = arrestedPlayerGO.Value.GetComponentForType<XPlayer>();
            if (arrestedPlayer == null)
            {
                Debug.LogErrorFormat(gameObject, "{0} unable to send arrest message as the arrestedPlayerGO ({1}) did not have a player component!", gameObject.name, arrestedPlayerGO.Value.name);
                return TaskStatus.Failure;
            }

            MessageNetworkManager.NetworkMsgManagerIntMessage message = null;

            XHumiliate humiliate = arrestedPlayerGO.Value.GetComponentForType<XHumiliate>();
            // Humiliation is checked first, so if both abilities are active the humiliation
            // message wins.
            if ((humiliate != null) && humiliate.IsActive)
            {
                message = new MessageNetworkManager.NetworkMsgManagerIntMessage();
                message.messageType = NetworkMessageType.ArrestedDuringHumiliation;
            }
            else
            {
                XPlayerFailedAttack failedAttack = arrestedPlayerGO.Value.GetComponentForType<XPlayerFailedAttack>();
                if ((failedAttack != null) && failedAttack.IsActive)
                {
                    message = new MessageNetworkManager.NetworkMsgManagerIntMessage();
                    message.messageType = NetworkMessageType.ArrestedPreAttack;
                }
            }

            // message stays null when neither ability is active; that case is not treated as an
            // error.
            if (message != null)
            {
                // PlayerID is cast to int to fit the message's int value field.
                message.value = (int)arrestedPlayer.PlayerID;
                // SendToAll sends the message to every connection the server holds, under the
                // numeric message id given as the first argument.
                NetworkServer.SendToAll(57, message);
            }

            return TaskStatus.Success;
        }
    }
}
