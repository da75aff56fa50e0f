/*
 * Behavior Designer action that makes the bot's XBotInteract component recompute its closest
 * interaction. It can optionally log the result. The component is fetched once in OnAwake. The
 * task returns Success whether or not an interaction object was found.
 */
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.Interactions;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [RequireComponent(typeof(XBotInteract))]
    public class SetBotClosestInteraction : Action
    {
        /// <summary>
        /// When true, each update logs either the chosen interaction object's name or that it is
        /// null.
        /// </summary>
        public bool debug = false;

        /// <summary>
        /// Set in OnAwake from the task's own game object. OnUpdate uses it without a null check,
        /// so the component must be present.
        /// </summary>
        XBotInteract xBotInteract;


        public override void OnAwake()
        {
            base.OnAwake();
            xBotInteract = gameObject.GetComponent<XBotInteract>();
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            {
                //grab the closest interaction again
                xBotInteract.ForceGetClosestInteraction();
                
                if(debug == true)
                {
                    if(xBotInteract.InteractionObj != null)
                    {
                        Debug.LogFormat(gameObject, "SetBotClosestInteraction::OnUpdate - {0}'s interaction object set to {1}.", gameObject.name, xBotInteract.InteractionObj.name);
                    }
                    else
                    {
                        Debug.LogFormat(gameObject, "SetBotClosestInteraction::OnUpdate - {0}'s interaction object is NULL.", gameObject.name);
                    }
                }
            }

            return TaskStatus.Success;
        }

    }
}
