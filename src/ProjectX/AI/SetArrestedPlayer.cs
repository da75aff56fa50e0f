/*
 * Points the bot's Guard at the arrested player by passing that player's PlayerID to
 * Guard.SetArrestedPlayer. The Guard is looked up once in OnAwake. OnUpdate succeeds only when
 * that Guard, the arrested object and its XPlayer all exist, and fails otherwise.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;
using ProjectX.Player;

namespace ProjectX.AI
{
    [TaskCategory("ProjectX/Security")]
    [TaskDescription("Sets the arrestedPlayer SyncVar on the Guard script, ensuring that players rotate towards this guard during the arrested state.")]
    public class SetArrestedPlayer : Action
    {
        [RequiredField]
        public SharedGameObject arrestedPlayerObject;

        private Guard guard;
        
        public override void OnAwake()
        {
            base.OnAwake();
            // Looked up only once, so if it is absent every OnUpdate returns Failure without
            // retrying.
            guard = gameObject.GetComponentForType<Guard>();
            if (guard == null)
            {
                Debug.LogErrorFormat(gameObject, "{0} does not appear to have a Guard component attached - this must be present for the SetArrestedPlayer action to function.", gameObject.name);
            }
        }

        public override TaskStatus OnUpdate()
        {
            if ((guard != null) && (arrestedPlayerObject.Value!=null))
            {
                XPlayer arrestedPlayer = arrestedPlayerObject.Value.GetComponentForType<XPlayer>();
                // Unity's bool conversion also treats a destroyed XPlayer as missing.
                if ( arrestedPlayer )
                {
                    guard.SetArrestedPlayer( arrestedPlayer.PlayerID );
                    return TaskStatus.Success;
                }

            }

            return TaskStatus.Failure;
        }
    }
}
