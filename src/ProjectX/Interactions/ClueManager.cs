using System.Collections.Generic;
using System;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using UnityEngine;
using UnityEngine.Networking;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.Player;
using ServerConfigList;
using ProjectX.Levels;

namespace ProjectX.Interactions
{
	/// <summary>
	/// used on the server to manage clues
	/// </summary>
	public class ClueManager : NetworkBehaviour
	{
		[SerializeField, Tooltip("The minimum distance clues will try to be away from each other and from the player")]
		private float minDistance = 15f;

		public static bool debug = false;
		public static bool clueAssignmentDebug = false;
		/// <summary>
		/// Every clue method returns early while this is true, so no events or console commands do
		/// anything.
		/// </summary>
		public static bool CluesDisabled = true;
		private int cluesToGive = 3;
		private List<Clue> allClues = new List<Clue>(64);
		private List<Clue> possibleClues = new List<Clue>(64);
		private List<int> clueIndices = new List<int>(64);
		private List<Clue> assignedClues = new List<Clue>(64);

		//Console Commands
		private static CCommand assignCluesCC = null;
		private CVar cluesShowAllPossibleCV = null;
		private bool ShowAllPossibleClues
		{
			get
			{
				// The CVar is only created on the server in debug builds with clues enabled, so
				// clients always report false here.
				if (isServer)
					return cluesShowAllPossibleCV.iVal != 0;
				else
					return false;
			}
		}

		/// <summary>
		/// Called on server side when the game object is constructed we register for levelLoaded events
		/// </summary>
		public override void OnStartServer()
		{
			base.OnStartServer();

			if (debug)
				DebugLog.Log(this, "ClueManager.OnStartServer");

			//register for events
			EventHandler.RegisterEvent<LevelType>(EventSystem.Events.GetEventIDString(EventSystem.EventID.LevelLoaded), OnLevelLoaded);
			// Both events carry (player ID, quarry ID) and end in the same assignment path.
			EventHandler.RegisterEvent<uint, uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReassignClues), ReassignClues);
			EventHandler.RegisterEvent<uint, uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.QuarryChanged), OnQuarryChanged);

			InitialiseConCommands();
		}

		public override void OnStartClient()
		{
			base.OnStartClient();
		}

		/// <summary>
		/// Called on the by unity when the ClueManager gameObject is destroyed
		/// </summary>
		private void OnDestroy()
		{
			EventHandler.UnregisterEvent<LevelType>(EventSystem.Events.GetEventIDString(EventSystem.EventID.LevelLoaded), OnLevelLoaded);
			EventHandler.UnregisterEvent<uint, uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ReassignClues), ReassignClues);
			EventHandler.UnregisterEvent<uint, uint>(EventSystem.Events.GetEventIDString(EventSystem.EventID.QuarryChanged), OnQuarryChanged);

			if (isServer)
				UnregisterConCommands();
		}

		[Server]
		private void InitialiseConCommands()
		{
			// Console commands are only registered in debug builds with clues enabled;
			// UnregisterConCommands mirrors the same checks.
			if(CluesDisabled)
				return;

			if (Debug.isDebugBuild)
			{
				assignCluesCC = new CCommand("clues_assign", "assign clues to the given player netid", "clues_assign <playerID>", CCommandFlags.RequireArgs);
				assignCluesCC.CommandExecuted += CCAssignClues;

				cluesShowAllPossibleCV = new CVar("clues_show_all_possible", "Show all possible clues in a sector when a player walks into it.  1 = show enabled, 0 = disabled.", 0);
				cluesShowAllPossibleCV.CVarValueChanged += OnCluesShowAllPossibleChanged;
			}
		}

		[Server]
		private void UnregisterConCommands()
		{
			if(CluesDisabled)
				return;

			if (Debug.isDebugBuild)
			{

				if (assignCluesCC != null)
					assignCluesCC.Unregister();
				assignCluesCC = null;


				if (cluesShowAllPossibleCV != null)
					cluesShowAllPossibleCV.Unregister();
				cluesShowAllPossibleCV = null;
			}
		}

		/// <summary>
		/// RpcUnassignAllClues is called on the client-side by the server when the player's quarry changes and the player's clues should be removed
		/// </summary>
		/// <param name="playerID"></param>
		[ClientRpc]
		private void RpcUnassignAllClues(uint playerID)
		{
			if(CluesDisabled)
				return;

			// Every client receives the RPC, and only the named player's client acts. The host is
			// skipped because UnassignAllClues already raised the event on the server.
			if (PlayerManager.Instance != null && playerID == PlayerManager.Instance.LocalPlayerID && isClient && !isServer)
			{
				//trigger the unassign clues event locally for the specified player - this function is called on each client, but the event is only executed for the relevant player's client
				EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.UnassignClues), playerID);
			}
		}

		/// <summary>
		/// Called by the server when a player's quarry changes which means that the player's clues should be removed
		/// </summary>
		/// <param name="playerID"></param>
		[Server]
		private void UnassignAllClues(uint playerID)
		{
			if(CluesDisabled)
				return;

			//first trigger the function locally on the server too
			EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.UnassignClues), playerID);

			//makes an rpc client call to the RpcUnassignAllClues function on the client to ensure it is called on the right client - the function will only execute the event on the correct client though
			this.RpcUnassignAllClues(playerID);
		}

		/// <summary>
		/// Called server side basically to assign clues to the player when a player's quarry changes - either when a target is killed or stolen or when the server assigns a player a target
		/// </summary>
		/// <param name="playerID"></param>
		[Server]
		private void AssignClues(XPlayer player, XPlayer quarry, float minimumDistance)
		{
			if(CluesDisabled)
				return;

			// Needs at least one more candidate than clues to hand out, so with cluesToGive = 3 a
			// level with only 3 possible clues gives none at all.
			if (possibleClues.Count < cluesToGive + 1) //make sure we have enough clues
			{
				if (debug)
					DebugLog.LogWarning(this, "possible clues and/or clueindices are empty - no clues in level");
				return;
			}

			List<SECTR_Sector> sectorsToCheck;
			SECTR_Member playerMember = null;
			SECTR_Member quarryMember = null;
			//first set up the disallowed sectors - currently this is just the player's sector and the quarry's sector
			PlayerSector playerSector = Utility.GetComponentForType<PlayerSector>(player.gameObject);
			if(playerSector != null)
				playerMember = playerSector.PlayerMember;
			if(quarry != null)
			{
				PlayerSector quarrySector = Utility.GetComponentForType<PlayerSector>(quarry.gameObject);
				if(quarrySector != null)
					quarryMember = quarrySector.PlayerMember;
			}

			//then shuffle the list of clues
			ShuffleClues();

			int givenClues = 0;
			assignedClues.Clear();
			for (int i = 0; i < clueIndices.Count; i++)
			{
				if (givenClues >= cluesToGive)
					break; //enough found

				bool cluesValid = true;

				// clueIndices holds exactly 0..possibleClues.Count-1 (built in GetPossibleClues),
				// so this lookup stays in range.
				Clue currentClue = possibleClues[clueIndices[i]];

				if (currentClue.Vignette == null)
				{
					DebugLog.LogWarning(this, "Vignette is not valid for Clue!");
					cluesValid = false;
				}

				else if (currentClue.Vignette.SectorMember == null)
				{
					DebugLog.LogWarning(this, "Vignette SectorMember is not valid for Clue!");
					cluesValid = false;
				}

				else if (currentClue.Vignette.IsFull())
				{
					if (debug)
					{
						DebugLog.Log(this, string.Format("Vignette is full so it is not valid for Clue - Vignette: {0}", currentClue.Vignette.name));
					}
					cluesValid = false;
				}


				if (cluesValid)
				{
					sectorsToCheck = currentClue.Vignette.SectorMember.Sectors;
					//then check for illegal sectors
					for (int j = 0; j < sectorsToCheck.Count; j++)
					{
						SECTR_Sector curSector = sectorsToCheck[j];
						// Any sector the clue shares with the player or quarry disqualifies it. A
						// missing PlayerSector leaves the member null, and Contains(null) is then
						// tested instead.
						if (curSector.Members.Contains(playerMember) || curSector.Members.Contains(quarryMember))
						{
							cluesValid = false;
							break;
						}

						// Two clues never share a sector, so the given clues are spread across
						// different sectors.
						for(int k = 0; k < assignedClues.Count; k++)
						{
							// The break only leaves this inner loop; the outer sector loop keeps
							// checking, but cluesValid is already false.
							if(curSector.Members.Contains(assignedClues[k].Vignette.SectorMember))
							{
								cluesValid = false;
								break;
							}
						}
					}
				}


				if (!cluesValid)
				{
					if (debug)
						DebugLog.Log(this, "Found a bad clue - continue");
				}
				else
				{
					currentClue.AssignPlayer(player.PlayerID);
					if (debug || clueAssignmentDebug)
						DebugLog.Log(this, "Clue assigned, from parent: " + currentClue.transform.parent.name);
					assignedClues.Add(currentClue);
					givenClues++;

					if(debug)
						DebugLog.Log(this, assignedClues.ToString());
				}
			}

			//if we still don't have enough clues try again once with half the minimum distance
			if (assignedClues.Count < cluesToGive && minimumDistance > minDistance / 2)
			{
				if (debug)
					DebugLog.LogWarning(this, "didn't find enough clues when distance " + minimumDistance + " Trying again");
				// The retry passes half the distance, but minimumDistance is never read by the
				// checks above, so the same filters run again on a fresh shuffle. It runs only
				// once, and clues assigned on this pass are released before it.
				UnassignAllClues(player.PlayerID);
				AssignClues(player, quarry, minimumDistance / 2);
			}
		}

		/// <summary>
		/// called on the server - this assigns new clues to the given player's client, this is called by QuarryChanged and ReassignClues events on the server
		/// </summary>
		/// <param name="playerID"></param>
		[Server]
		private void AssignClues(uint playerID, uint quarryID)
		{
			if(CluesDisabled)
				return;

			if (debug || clueAssignmentDebug)
				DebugLog.Log(this, "quarry event received - assigning clues for player id " + playerID + " and quarry id " + quarryID);
			//we need to tell that player's client to remove any old clues they already have (if any)
			UnassignAllClues(playerID);

			if (quarryID == 0) //if no quarry then just unassign all clues
				return;

			if (ServerConfigManager.Instance.CurrentServerConfig == null)
			{
				DebugLog.LogWarning(this, "ClueManager.AssignClues - CurrentServerConfig is NULL!");
				return;
			}

			//Read num of clues to give.
			cluesToGive = ServerConfigManager.Instance.CurrentServerConfig.NumberOfClues;

			// Zero or a negative count gives no clues, after the old ones were still cleared
			// above.
			if (cluesToGive <= 0)
				return;

			//then call the AssignCLues method mentioned above:
			XPlayer p = PlayerManager.Instance.GetPlayerByNetId(playerID);
			XPlayer q = PlayerManager.Instance.GetPlayerByNetId(quarryID);
			AssignClues(p, q, minDistance);
		}

		
		/// <summary>
		/// called on the server - triggered whenever a player's quarry changes i.e. once per quarry
		/// </summary>
		/// <param name="playerID"></param>
		/// <param name="newQuarryID"></param>
		[Server]
		private void OnQuarryChanged(uint playerID, uint newQuarryID)
		{
			if(CluesDisabled)
				return;

			if (debug)
				DebugLog.Log(this, "ClueManager.OnQuarryChanged playerID: " + playerID + " newQuarryID: " + newQuarryID);
			AssignClues(playerID, newQuarryID);
		}
		
		/// <summary>
		/// called on the server - reassigns clues for the given hunter and their current quarry
		/// </summary>
		/// <param name="hunterID"></param>
		/// <param name="currentQuarryID"></param>
		[Server]
		private void ReassignClues(uint hunterID, uint currentQuarryID)
		{
			if(CluesDisabled)
				return;

			if (debug)
				DebugLog.Log(this, "ClueManager.ReassignClues hunterID: " + hunterID + " currentQuarryID: " + currentQuarryID);
			AssignClues(hunterID, currentQuarryID);
		}

		/// <summary>
		/// called on the client
		/// </summary>
		/// <param name="playerID"></param>
		/// <param name="playerMember"></param>
		/// <param name="sectors"></param>
		[Client]
		private void CheckSector(uint playerID, SECTR_Member playerMember, List<SECTR_Sector> sectors)
		{
			if(CluesDisabled)
				return;

			for(int i = 0; i < sectors.Count; i++)
			{
				SECTR_Sector curSector = sectors[i];
				for(int j = 0; j < curSector.Members.Count; j++)
				{
					SECTR_Member curMember = curSector.Members[j];
					Clue clue = curMember.GetComponent<Clue>();
					if(clue != null)
					{
						// Hides the marker when the player is no longer in the sector, which is
						// why left sectors are checked as well as joined ones.
						clue.ShowExclaim(clue.IsAssigned(playerID) && curSector.Members.Contains(playerMember) || ShowAllPossibleClues);
					}
				}
			}
		}

		/// <summary>
		/// called on the client
		/// </summary>
		/// <param name="playerID"></param>
		/// <param name="playerMember"></param>
		/// <param name="leftSectors"></param>
		/// <param name="joinedSectors"></param>
		[Client]
		private void OnPlayerSectorChange(uint playerID, SECTR_Member playerMember, List<SECTR_Sector> leftSectors, List<SECTR_Sector> joinedSectors)
		{
			if(CluesDisabled)
				return;

			//if the local player has updated their sector memebership then check if clues exist in their sector so that we can show them via exclamation marks
			if (PlayerManager.Instance != null && playerID == PlayerManager.Instance.LocalPlayerID)
			{
				CheckSector(playerID, playerMember, leftSectors);
				CheckSector(playerID, playerMember, joinedSectors);
			}
		}

		/// <summary>
		/// called on the server
		/// </summary>
		[Server]
		private void GetPossibleClues()
		{
			if(CluesDisabled)
				return;

			possibleClues.Clear();
			for(int i = 0; i < allClues.Count; i++)
			{
				Clue clue = allClues[i];
				// Drops nulls, clues with no type and duplicates, so each clue appears once among
				// the candidates.
				if(clue != null && clue.ClueType != ClueType.Off && !possibleClues.Contains(clue))
					possibleClues.Add(clue);
			}

			clueIndices.Clear();
			for (int i = 0; i < possibleClues.Count; i++)
				clueIndices.Add(i);

			if (debug)
				DebugLog.Log(this, "Possible clues: " + possibleClues.Count + " (indices " + clueIndices.Count);
		}

		/// <summary>
		/// called on the server
		/// </summary>
		[Server]
		private void GetAllCluesFromInteractables()
		{
		}
		
		/// <summary>
		/// called on the server - just after level is loaded
		/// </summary>
		/// <param name="levelType"></param>
		[Server]
		private void OnLevelLoaded(LevelType levelType)
		{
			if(CluesDisabled)
				return;

			if (debug)
				DebugLog.Log(this, "Setting up clues after level loaded");
			GetAllCluesFromInteractables();
			GetPossibleClues();
		}

		/// <summary>
		/// suffles the order of clue indices which is what tells the clues manager where to find the clue XD
		/// </summary>
		[Server]
		private void ShuffleClues()
		{
			if(CluesDisabled)
				return;

			// Fisher-Yates shuffle over the index list: each pass picks from the first i entries
			// and moves the pick to slot i - 1, so every order is equally likely. Only the indices
			// move, and possibleClues keeps its order.
			for (var i = clueIndices.Count; i > 0; i--)
			{
				// Range(int, int) excludes the upper bound, so ind lies in 0..i-1.
				var ind = UnityEngine.Random.Range(0, i);
				//where we swap i - 1 and ind
				var element = clueIndices[ind];
				clueIndices[ind] = clueIndices[i - 1];
				clueIndices[i - 1] = element;
			}
		}

		//Console command functionality
		[Server]
		private bool CCAssignClues(string[] args)
		{
			if(CluesDisabled)
				return false;

			if (!NetworkServer.active)
			{
				UConsole.Log("Only available on server.");
				return false;
			}

			// Anything other than exactly one argument does nothing but still returns success.
			if (args.Length == 1)
			{
				uint id;
				if (!uint.TryParse(args[0], out id))
				{
					UConsole.LogErr(args[0] + " is not a valid player ID");
					return false;
				}

				// Uses the player's own ID as the quarry so that a nonzero quarry ID gets past the
				// quarry check.
				OnQuarryChanged (id, id);
			}

			return true;
		}

		private void OnCluesShowAllPossibleChanged(ValueContainer oldValues, CVar cvar)
		{
			if(CluesDisabled)
				return;

			if(!NetworkServer.active)
			{
				UConsole.Log("Only available on server.");
				return;
			}

			// Out-of-range values are reset to 0 before anything is shown.
			if (cvar.iVal < 0 || cvar.iVal > 1)
			{
				UConsole.LogWarn(String.Format("{0} is not a valid value for clues_show_all_possible. 0 = off, 1 = show", cvar.iVal));
				cvar.SetValue(0, false);
				return;
			}

			if(cvar.iVal == 0)
				UConsole.Log("Now HIDING positions of all possible clue positions.");
			else
				UConsole.Log("Now SHOWING positions of all possible clue positions.");

			for (int i = 0; i < possibleClues.Count; i++)
			{
				Clue clue = possibleClues[i];
				if(clue != null)
					clue.ShowExclaim(cvar.iVal == 0 ? false : true);
			}
		}
	}
}
