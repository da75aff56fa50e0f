/*
 * Picks a random weapon pickup from InteractionManager and makes its object the seek target, after
 * the inherited SetBotPath start logic has run.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Opsive.ThirdPersonController;
using ProjectX.AI;
using ProjectX.Interactions;
using ProjectX.Player;
using SELDELOR.Utils;

namespace ProjectX.AI
{
    [TaskCategory("EMS")]
    [RequireComponent(typeof(PlayerSector))]
    [RequireComponent(typeof(BotPathHelper))]
    public class SetBotWeaponPickup: SetBotPath
    {
        // Set up the starting state of the task.
        public override void OnStart() {
            base.OnStart();

            // Retries up to 20 times in case the manager returns null. If every attempt fails, an
            // error is logged and SeekTarget is left unchanged.
            int counter = 0;
            WeaponPickupInteractable interactable = null;
            do
            {
                interactable = InteractionManager.Instance.GetRandomWeaponPickup();
                counter++; //safety
            }
            while(interactable == null && counter < 20);

            if(interactable == null)
            {
                Debug.LogErrorFormat("SetBotWeaponPickup::OnStart - failed to get random weapon pickup for {0}!", 
                gameObject.name);
                return;
            }
            
            Debug.LogFormat(interactable.gameObject, "WeaponPickup: {0} for bot: {1}", 
                interactable.name, gameObject.name);

            SeekTarget.Value = interactable.gameObject;
        }       
    }
}
