using ProjectX.Weapons;
using System.Collections.Generic;

using UnityEngine;


namespace ProjectX.CoreGameLoop {
	/// <summary>
	/// Tracks structured data about players as quarries and hunters.
	/// </summary>
	public class QuarryHunterData : IQuarryHunterData {

		/// <summary>
		/// Pairs are kept in a flat list with no uniqueness check, so the same pair can be added
		/// twice and a quarry can have many hunters.
		/// </summary>
		List<QuarryHunterPair> players = new List<QuarryHunterPair>(16);
		struct QuarryHunterPair {
			public uint quarryID;
			public uint hunterID;
			public QuarryHunterPair (uint _quarryID, uint _hunterID) {
				this.quarryID = _quarryID;
				this.hunterID = _hunterID;
			}
		}

		public QuarryHunterData () {
		}

		/// <summary>
		/// Let's this interface know about a player connected to the game.
		/// </summary>
		public void PlayerConnected (uint playerID) {
		}

		/// <summary>
		/// Let's the data know a player is gone from the game. This means removing any assignments relating to the player.
		/// </summary>
		public void PlayerDisconnected (uint playerID) {
			for (int i = 0; i < players.Count; i++) {
				if (players[i].quarryID == playerID || players[i].hunterID == playerID) {
					players.RemoveAt(i);
					// Step back after RemoveAt so the element that shifted into this slot is also
					// checked.
					i--;
				}
			}
		}

		/// <summary>
		/// Assigns a Quarry/Hunter relationship for two players.
		/// </summary>
		public void AssignQuarryHunter (uint quarryID, uint hunterID) {
			// No duplicate check; adding an existing pair counts that hunter twice in
			// GetHunterCountForPlayer.
			players.Add(new QuarryHunterPair(quarryID, hunterID));
		}

		/// <summary>
		/// Removes a Quarry/Hunter relationship for two players, if it exists.
		/// </summary>
		public void RemoveHunterFromPlayer (uint quarryID, uint hunterID) {
			for (int i = 0; i < players.Count; i++) {
				if (players[i].quarryID == quarryID && players[i].hunterID == hunterID) {
					players.RemoveAt(i);
					// Only the first matching pair is removed, so a duplicated pair leaves one
					// copy behind.
					return;
				}
			}
		}

		/// <summary>
		/// Removes all Quarry/Hunter relationships for player that match the playerid.
		/// </summary>
		public void RemoveAllHuntersFromPlayer (uint playerID) {
			for (int i = 0; i < players.Count; i++) {
				if (players[i].quarryID == playerID) {
					players.RemoveAt(i);
					i--;
				}
			}
		}

		/// <summary>
		/// Removes a Quarry/Hunter relationship, as defined by the hunter.
		/// </summary>
		public void RemoveQuarryFromPlayer (uint hunterID) {
			for (int i = 0; i < players.Count; i++) {
				// Removes only the first pair where this player is the hunter; any further pairs
				// for the same hunter stay.
				if (players[i].hunterID == hunterID) {
					players.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Determines if a player is a hunter of a player.
		/// </summary>
		public bool IsHunterForPlayer (uint playerID, uint potentialHunterID) {
			for (int i = 0; i < players.Count; i++) {
				if (players[i].quarryID == playerID && players[i].hunterID == potentialHunterID) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines if a player is a player's quarry
		/// </summary>
		public bool IsQuarryForPlayer (uint playerID, uint potentialQuarryID) {
			for (int i = 0; i < players.Count; i++) {
				if (players[i].hunterID == playerID && players[i].quarryID == potentialQuarryID) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the ID of the player being hunted by the given player
		/// </summary>
		public uint GetQuarryForPlayer (uint hunterID) {
			for (int i = 0; i < players.Count; i++) {
				// Returns the first match in insertion order, so a hunter with several pairs
				// reports only the earliest quarry.
				if (players[i].hunterID == hunterID) {
					return players[i].quarryID;
				}
			}
			// 0 means no quarry, so a player ID of 0 cannot be told apart from no assignment.
			return 0;
		}

		/// <summary>
		/// Retrieves player IDs of hunters for a given target player (quarry).
		/// </summary>
		public List<uint> GetHuntersForPlayer (uint quarryID) {
			// A new list is built on every call, so callers may change it without touching the
			// stored pairs.
			List<uint> ret = new List<uint>(8);
			for (int i = 0; i < players.Count; i++) {
				if (players[i].quarryID == quarryID) {
					ret.Add(players[i].hunterID);
				}
			}
			return ret;
		}

		/// <summary>
		/// Gets the number of hunters assigned to a particular quarry. 0 means no one is hunting them (and vice-versa).
		/// </summary>
		public uint GetHunterCountForPlayer (uint quarryID) {
			uint ret = 0;
			for (int i = 0; i < players.Count; i++) {
				if (players[i].quarryID == quarryID) {
					ret++;
				}
			}
			return ret;
		}

		/// <summary>
		/// Removes all quarry/hunter relationships.
		/// </summary>
		public void ClearAllHuntersAndQuarries () {
			players.Clear();
		}

		/// <summary>
		/// Indicates if the given player has a quarry.
		/// </summary>
		public bool HasQuarry (uint playerID) {
			for (int i = 0; i < players.Count; i++) {
				if (players[i].hunterID == playerID) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Indicates if the given player has at least one hunter.
		/// </summary>
		public bool HasHunter (uint playerID) {
			for (int i = 0; i < players.Count; i++) {
				if (players[i].quarryID == playerID) {
					return true;
				}
			}
			return false;
		}

		public override string ToString () {
			if (players == null || players.Count == 0) {
				return "QuarryHunterData is empty.";
			}
			string ret = string.Empty;
			for (int i = 0; i < players.Count; i++) {
				// This counts hunters of the hunter in this pair, not of its quarry. For pairs (1
				// hunts 2) and (3 hunts 1), the line for player 1 reports one hunter.
				uint hunterCount = this.GetHunterCountForPlayer(players[i].hunterID);
				ret += string.Format("Player {0} is hunting {1} and has {2} hunters",
					this.players[i].hunterID, this.players[i].quarryID, hunterCount);
				// Entries are joined with a comma and newline, and the last one ends with a full
				// stop.
				if (i < players.Count - 1) {
					ret += ", \n";
				} else {
					ret += ".";
				}
			}
			return ret;
		}

	}
}
