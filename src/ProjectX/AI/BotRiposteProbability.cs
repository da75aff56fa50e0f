using UnityEngine;
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using ProjectX.Player;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace ProjectX.AI
{
    /// <summary>
    /// returns success if the bot's riposte probability is met;
    /// takes into account whether the suspected hunter exists and is exposed
    /// </summary>
    [TaskCategory("EMS"), TaskDescription("Find the probability of the bot activating their riposte ability. Returns Success if ability should be activated.")]
    public class BotRiposteProbability: Conditional
    {
        // Suspect hunter object.
        [Tooltip("The suspect hunter obect.")]
        public SharedGameObject suspectedHunterObject;

        // Debug output.
        [Tooltip("Output debug information")]
        public bool debug;

        // What's the chance the riposte will be activated if the hunter isn't exposed
        [Tooltip("The chance the riposte will be activated if the hunter isn't exposed.")]
        public SharedFloat unexposedSuccessProbability = 0.4f;

        // What's the chance the riposte will be activated if the hunter is exposed
        [Tooltip("The chance the riposte will be activated if the hunter is exposed beyond it's minimum value.")]
        public SharedFloat exposedSuccessProbability = 0.8f;        
        
        // Minimum exposure value hunter has to display
        [Tooltip("Suspect hunter's minimum exposure value.")]
        public SharedFloat minimumExposureValue = 25f;

        // Set up the starting state of the task.
        public override void OnStart() {
            base.OnStart();
            
        }

        /// <summary>
        /// Find the probability of the bot activating their riposte ability. Returns Success only if ability should be activated.
        /// takes into account whether the suspected hunter exists and is exposed
        /// </summary>
        /// <returns></returns>
        public override TaskStatus OnUpdate()
        {
            
            //assume hunter is unexposed
            bool isSuspectExposed = false;

            // check for raised exposure of suspect if possible
            if(suspectedHunterObject.Value != null 
                && ExposureManager.Instance != null)
            {
                XPlayer suspect = Utility.GetComponentForType<XPlayer>(suspectedHunterObject.Value);
                if(suspect == null)
                {
                    // A missing component is logged and the roll falls back to the unexposed
                    // chance.
                    Debug.LogError("BotRiposteProbability::OnUpdate couldn't find XPlayer component for suspected hunter.");
                }
                else
                { 
                    float exposure = ExposureManager.Instance.GetExposure(suspect.PlayerID);
                    // Strictly greater, so exposure equal to the minimum still counts as
                    // unexposed.
                    if(exposure > minimumExposureValue.Value)
                    {
                        isSuspectExposed = true;
                    }

                    if(debug)
                    {
                        Debug.Log("BotRiposteProbability::currentExposure is " + exposure);
                    }
                }
            }
            
            //if randomly selected number is less than specified probability number
            float value = UnityEngine.Random.Range(0f, 1f);
            if(isSuspectExposed)
            {
                if(value < exposedSuccessProbability.Value)
                {
                    return TaskStatus.Success;
                }
            }
            else   
            {   
                if(value < unexposedSuccessProbability.Value)
                {
                    return TaskStatus.Success;   
                }
            }

            return TaskStatus.Failure;
        }

        public override void OnReset() {
            // Reset the public properties back to their original values
            exposedSuccessProbability = 0.8f;
            unexposedSuccessProbability = 0.4f;
        }
    }
}
