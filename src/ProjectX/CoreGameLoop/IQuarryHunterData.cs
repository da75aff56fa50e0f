using System.Collections.Generic;

namespace ProjectX.CoreGameLoop
{
	/// <summary>
	/// Interface for quarry + hunter target association management.
	/// Allows for access to and alteration of targets.
	/// </summary>
	interface IQuarryHunterData
	{
		/// <summary>
		/// Tell the system about a new player, add them to the system and prep for use in target assignment
		/// </summary>
		void				PlayerConnected				(uint playerID);
		/// <summary>
		/// Tell the system a player has disconnected, unassign them and their targets
		/// </summary>
		void				PlayerDisconnected			(uint playerID);
		/// <summary>
		/// Unassign all target associations
		/// </summary>
		void				ClearAllHuntersAndQuarries	();
		/// <summary>
		/// Assign a player to be the quarry for the second player
		/// </summary>
		/// <param name="quarryID"> The target playerID </param>
		/// <param name="hunterID"> The hunter playerID </param>
		void				AssignQuarryHunter			(uint quarryID, uint hunterID);
		/// <summary>
		/// Unassign a player from being the quarry for the second player
		/// </summary>
		/// <param name="quarryID"> The target playerID </param>
		/// <param name="hunterID"> The hunter playerID </param>
		void				RemoveHunterFromPlayer		(uint quarryID, uint hunterID);
		/// <summary>
		/// Unassign all hunters for a given player
		/// </summary>
		/// <param name="playerID"> The player to have their "hunter" flagged as not assigned </param>
		void				RemoveAllHuntersFromPlayer	(uint playerID);
		/// <summary>
		/// Unassign the quarry of a given player
		/// </summary>
		/// <param name="hunterID"> The player to have their "quarry" flagged as not assigned </param>
		void				RemoveQuarryFromPlayer		(uint hunterID);
		/// <summary>
		/// Check if potentialHunterID is assigned as the hunter to playerID
		/// </summary>
		/// <param name="playerID">	The target of the hunter </param>
		/// <param name="potentialHunterID"> The hunter </param>
		/// <returns> True if the hunter is assigned to the player </returns>
		bool				IsHunterForPlayer			(uint playerID, uint potentialHunterID);
		/// <summary>
		/// Check if potentialQuarryID is assigned as the quarry for playerID
		/// </summary>
		/// <param name="playerID"> The hunter </param>
		/// <param name="potentialQuarryID"> The target of the hunter </param>
		/// <returns> True if the target is assigned to the player </returns>
		bool				IsQuarryForPlayer			(uint playerID, uint potentialQuarryID);
		/// <summary>
		/// Get the target of playerID
		/// </summary>
		/// <param name="hunterID"> The hunter </param>
		/// <returns> Target player's playerID or zero if the target isn't assigned </returns>
		uint				GetQuarryForPlayer			(uint hunterID);
		/// <summary>
		/// Get all the hunters of playerID
		/// </summary>
		/// <param name="quarryID"> The target </param>
		/// <returns> List of hunter playerIDs or an empty list </returns>
		List<uint>			GetHuntersForPlayer			(uint quarryID);
		/// <summary>
		/// Count how many hunters a given target has
		/// </summary>
		/// <param name="quarryID"> The target playerID </param>
		/// <returns> Number of hunters assigned to the target </returns>
		uint				GetHunterCountForPlayer		(uint quarryID);
		/// <summary>
		/// Check if the local player is hunter for another player
		/// </summary>
		/// <returns> True if this client has been assigned a target </returns>
		bool				HasQuarry					(uint playerID);
		/// <summary>
		/// Check if the local player is the target for another player
		/// </summary>
		/// <returns> True if this client has an assigned hunter </returns>
		bool				HasHunter					(uint playerID);
		/// <summary>
		/// Debug print of the target associations
		/// </summary>
		string				ToString					();
	}
}
