/*
 * Classifies player and NPC activity in the environment; values follow declaration order, so
 * inserting a member mid-list shifts every later number, and TOTAL is twenty-four.
 */
namespace ProjectX.EventSystem
{
	public enum EnvironmentEventType
	{
		NONE,
		PlayerIdle,
		PlayerWalking,
		PlayerFastWalking,
		PlayerRunning,
		NPCWalking,
		NPCFastWalking,
		NPCRunning,
		ChargingUpForKill_NOT_USED,
		Kill_NOT_USED,
		Corpse,
		PlayerArrested,
		PickingUpWeapon,
		SearchingForClue,
		PerformingHullabaloo_Illegal,
		Riposte,
		Humiliating,
		Vignetting,
		Attacking,
		PerformingHullabaloo_Legal,
		Disguised,
		FlashBang,
		FailingAttack,
		Reveal,
		TOTAL
	};
}
