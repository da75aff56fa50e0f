/*
 * Behavior Designer action that hands a victim game object to the bot's XPlayerAttack component.
 * The component is looked up once in OnStart. OnUpdate fails if the component was not found or no
 * victim is set, and otherwise calls SetVictim and succeeds.
 */
using SELDELOR.Utils;
using ProjectX.Abilities;
using UnityEngine;
using Opsive.ThirdPersonController;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using BehaviorDesigner.Runtime;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    public class SetBotAttackVictim : Action
    {
        [Tooltip("Attack Victim")]
        public SharedGameObject AttackVictim;

        /// <summary>
        /// Null after a failed lookup or after OnReset, and OnUpdate then returns Failure.
        /// </summary>
        XPlayerAttack cmpXPlayerAttack;

        public override void OnAwake()
        {
            base.OnAwake();
        }
        
        public override void OnStart()
        {
            base.OnStart();

            cmpXPlayerAttack = Utility.GetComponentForType<XPlayerAttack>(gameObject);
            if (cmpXPlayerAttack == null)
            {
                Debug.LogError("SetBotAttackVictim::Couldn't find XPlayerAttack component!");
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (cmpXPlayerAttack == null)
            {
                return TaskStatus.Failure;
            }

            // Only the held value is tested, so AttackVictim must be bound. An empty value fails
            // the task without touching the attack component.
            if (AttackVictim.Value == null)
            {
                return TaskStatus.Failure;
            }

            cmpXPlayerAttack.SetVictim(AttackVictim.Value);

            return TaskStatus.Success;
        }

        public override void OnReset()
        {
            AttackVictim = null;
            cmpXPlayerAttack = null;
            base.OnReset();
        }
    }
} // namespace ProjectX.AI
