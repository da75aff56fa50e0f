/*
 * Behavior tree conditional that succeeds when the bot and a target player share at least one
 * sector. On awake it caches the bot's own PlayerSector, and each update it looks up the player's
 * PlayerSector and compares the two sector lists.
 */
using System.Collections.Generic;

using UnityEngine;
using Opsive.ThirdPersonController;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using TooltipAttribute = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

using ProjectX.Player;

namespace ProjectX.AI
{
	[TaskCategory("ProjectX/Security")]
	public class BotInPlayerSector : Conditional
	{
		[TooltipAttribute("The player we want to check if we're in the same sector as.")]
		public SharedGameObject playerObject;

		private PlayerSector botSector;
		public override void OnAwake()
		{
			base.OnAwake();

			botSector = Utility.GetComponentForType<PlayerSector>(gameObject);
			if(botSector == null)
			{
				Debug.LogError("BotInPlayerSector::OnAwake couldn't find bot sector component");
			}
		}

		public override TaskStatus OnUpdate()
		{
			// A missing shared variable, an unset player or a missing bot component fails the
			// check without logging here; only a missing player component is logged below.
			if(playerObject == null || playerObject.Value == null || botSector == null)
			{
				return TaskStatus.Failure;
			}
			
			PlayerSector sector = Utility.GetComponentForType<PlayerSector>(playerObject.Value);
			if(sector == null)
			{
				Debug.LogError("BotInPlayerSector::OnUpdate couldn't find player sector component");
				return TaskStatus.Failure;
			}

			List<SECTR_Sector> botSectors = botSector.PlayerMember.Sectors;
			List<SECTR_Sector> playerSectors = sector.PlayerMember.Sectors;

			// Pairwise scan over both lists, so cost grows with the product of their lengths; the
			// first shared sector gives Success, and an empty list on either side gives Failure.
			foreach(SECTR_Sector bSect in botSectors)
			{
				foreach(SECTR_Sector pSect in playerSectors)
				{
					if(bSect == pSect)
					{
						return TaskStatus.Success;
					}
				}
			}

			return TaskStatus.Failure;
		}
	}
}
