using System.Collections.Generic;
using UnityEngine;
using SELDELOR;

namespace ProjectX.Interactions
{
	public class Whim : MonoBehaviour
	{
		/// <summary>
		/// Players that should try to interact with this clue. Clues will assign a player that requests this whim.
		/// </summary>
		private List<Player.XPlayer> assignedPlayers = new List<Player.XPlayer>( 8 );



		private void Start() {

		}

        private void Update() {

		}


        /// <summary>
        /// Add a player to the list of players that know about this WHIM.
        /// This is called by the player investigator and the clue manager.
        /// </summary>
        /// <param name="player"></param>
        public void AssignPlayer( Player.XPlayer player ) {
            // A player is added at most once.
            if ( !assignedPlayers.Contains(player) ) {
                assignedPlayers.Add( player );
            }
        }


        /// <summary>
        /// Remove a player from the assigned list.
        /// </summary>
        /// <param name="player"></param>
        public void UnassignPlayer( Player.XPlayer player ) {
            // Removing a player who is not assigned is not an error. It is only logged.
            if ( !assignedPlayers.Remove(player) ) {
                SELDELOR.Utils.DebugLog.Log( this, "couldn't unassign player " + player.name + " from a clue" );
            }
        }
    }
}
