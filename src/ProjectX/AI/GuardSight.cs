using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Opsive.ThirdPersonController;
using SELDELOR.AI;
using ProjectX.Player;
using ProjectX.EventSystem;

namespace ProjectX.AI
{
	/// <summary>
	/// Polls sight every SIGHT_UPDATE_FREQUENCY seconds and raises GuardSightOfPlayerChanged only
	/// on transitions, so each gain or loss of a player is reported once.
	/// </summary>
	public class GuardSight : CharacterSight
	{
		#region CONST

		private const float SIGHT_UPDATE_FREQUENCY = 0.2f; //how often to update visible players

		#endregion

		#region PRIVATE VARIABLES

		private Guard guard; //this character's Guard component
		/// <summary>
		/// Cached so the coroutine does not allocate a new wait object every 0.2 s tick.
		/// </summary>
		private WaitForSeconds sightUpdateWait = new WaitForSeconds(SIGHT_UPDATE_FREQUENCY); //wait for SIGHT_UPDATE_FREQUENCY
		private List<GameObject> visiblePlayers = new List<GameObject>(8); //tracks visible players each update
		private List<GameObject> previouslyVisiblePlayers = new List<GameObject>(8); //tracks visible players previous update

		#endregion

		#region UNITY EVENTS

		private void Start()
		{
			//get refs to necessary components
			guard = Utility.GetComponentForType<Guard>(gameObject);
			if (guard == null)
				Debug.LogErrorFormat("GuardSight::Start - {0} has no Guard component!", name);
			//start updating sight
			StartCoroutine(UpdateSight());
		}

		private void OnDestroy()
		{
			if(debug)
				Debug.LogFormat("GuardSight::OnDestroy - {0}", name);
			
			// Raises a lost-sight event for every player still visible, so listeners are not left
			// believing this guard sees someone after it is destroyed.
			ClearAllVisiblePlayers();
		}

		#endregion

		#region PUBLIC METHODS

		/// <summary>
		/// Can this guard see the given player?
		/// </summary>
		/// <param name="playerObject">Player's GameObject</param>
		public bool CanSeePlayer(GameObject playerObject)
		{
			return visiblePlayers.Contains(playerObject);
		}

		/// <summary>
		/// Returns a list of all the visible players
		/// </summary>
		public void GetVisiblePlayers(out List<GameObject> visible)
		{
			// Hands out the live list, not a copy; it is cleared and refilled on every tick, so
			// callers must not hold or modify it.
			visible = visiblePlayers;
		}

		public override void ToggleSight(bool enable)
		{
			base.ToggleSight(enable);

			if (!sightEnabled)
			{
				// Disabling sight ends in a lost-sight event for each visible player; leaving the
				// list filled would make CanSeePlayer report stale results.
				ClearAllVisiblePlayers();
			}
		}

		#endregion

		#region PRIVATE METHODS

		private IEnumerator UpdateSight()
		{
			//forever
			while (true)
			{
				UpdateVisiblePlayers();
				yield return sightUpdateWait;
			}
		}

		private void UpdateVisiblePlayers()
		{
			// While sight is off the lists stay as ToggleSight left them, so no events fire until
			// it is enabled again.
			if (!sightEnabled)
				return;

			//save previously visible players
			previouslyVisiblePlayers = new List<GameObject>(visiblePlayers);
			visiblePlayers.Clear();

			//iterate all the players
			if (PlayerManager.Instance != null && PlayerManager.Instance.ConnectedPlayerIDs != null)
			{
				for (int i = 0; i < PlayerManager.Instance.ConnectedPlayerIDs.Count; i++)
				{
					//check if player can currently be seen
					XPlayer player = (XPlayer)PlayerManager.Instance.GetPlayerByNetId(PlayerManager.Instance.ConnectedPlayerIDs[i]);
					// Players that GetPlayerByNetId cannot resolve are skipped rather than counted
					// as visible.
					if (player != null && CanSee(player.gameObject, false, false))
					{
						visiblePlayers.Add(player.gameObject);
					}
				}

				//iterate all previously visible players and see which are no longer visible and send event
				for (int i = 0; i < previouslyVisiblePlayers.Count; i++)
				{
					// Lost-sight events are sent before gained-sight events within one tick.
					if (!visiblePlayers.Contains(previouslyVisiblePlayers[i]))
					{
						if (debug)
							Debug.LogFormat(gameObject, "GuardSight::UpdateVisiblePlayers - Guard {0} lost sight of {1}", guard.GuardID, previouslyVisiblePlayers[i].name);

						//execute event
						EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GuardSightOfPlayerChanged), previouslyVisiblePlayers[i], guard.GuardID, false);
					}
				}

				//iterate all currently visible players and see which are new and send event
				for (int i = 0; i < visiblePlayers.Count; i++)
				{
					// A player seen in both ticks raises nothing, so a steady view stays silent.
					if (!previouslyVisiblePlayers.Contains(visiblePlayers[i]))
					{
						if (debug)
							Debug.LogFormat(gameObject, "GuardSight::UpdateVisiblePlayers - Guard {0} can now see {1}", guard.GuardID, visiblePlayers[i].name);

						//execute event
						EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GuardSightOfPlayerChanged), visiblePlayers[i], guard.GuardID, true);
					}
				}
			}
		}

		private void ClearAllVisiblePlayers()
		{
			//if no sight of a visible player, we have to trigger an event to let the Guard component know
			for (int i = 0; i < visiblePlayers.Count; i++)
			{
				if (debug)
					Debug.LogFormat(gameObject, "GuardSight::ClearAllVisiblePlayers - Guard {0} lost sight of {1}", guard.GuardID, visiblePlayers[i].name);

				//execute event
				EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.GuardSightOfPlayerChanged), visiblePlayers[i], guard.GuardID, false);
			}

			// Cleared only after the events have gone out, since the loop reads the list.
			visiblePlayers.Clear();
		}

		#endregion
	}
}
