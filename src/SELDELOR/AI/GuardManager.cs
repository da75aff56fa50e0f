using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using ProjectX;
using ProjectX.Characters;
using ProjectX.Player;
using ProjectX.AI;
using ProjectX.Abilities;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using BehaviorDesigner.Runtime;
using UnityEngine.AI;
using SELDELOR.AI.Pathing;
using SELDELOR.Utils;

namespace SELDELOR.AI
{
	/// <summary>
	/// Handles monitoring AI objects in the scene.
	/// </summary>
	public class GuardManager : NetworkBehaviour
	{
		// Whether to show debug logs or not.
		public static bool debug = false;
		/// <summary>
		/// Singleton instance.
		/// </summary>
		static GuardManager instance;
		/// <summary>
		/// List of ignored gameobjects. Key is the GameObject, and the value is the time at which the listener should respond to
		/// this object again.
		/// </summary>
		Dictionary<GameObject, float> ignoredObjects = new Dictionary<GameObject, float>(8);
		/// <summary>
		/// Objects keys (as list for editing)
		/// </summary>
		List<GameObject> ignoredObjectKeys;

		// Consoles variables and contants.
		CVar securityEnable;
		/// <summary>
		/// Freeze and unfreeze commands check their argument against guardIDs, so a guard added to
		/// theGuards only would not be reachable from the console.
		/// </summary>
		CCommand guardFreeze, guardUnfreeze, guardFreezeAll, guardUnfreezeAll;
		List<uint> guardIDs = new List<uint>();

		// All the Guards
		Dictionary<uint, Guard> theGuards = new Dictionary<uint, Guard>();

		/// <summary>
		/// Singleton static accessor.
		/// </summary>
		public static GuardManager Instance {
			get { return instance; }
		}

		/// <summary>
		/// Returns the live dictionary, not a copy; callers that add or remove entries bypass
		/// guardIDs and the reparenting in AddGuard.
		/// </summary>
		public Dictionary<uint, Guard> AllGuards {
			get { return theGuards; }
		}

		public bool SecurityEnabled
		{
			// Only debug builds honour security_enable; release builds, or a debug build before
			// the CVar exists, always report security as enabled.
			get { return UnityEngine.Debug.isDebugBuild && securityEnable != null ? (securityEnable.iVal != 0) : true; }
		}

		/// <summary>
		/// Called when the components are woken up.
		/// </summary>
		void Awake()
		{
			// The last GuardManager to wake becomes the instance; a second one in the scene
			// silently replaces the first.
			instance = this;
		}

		/// <summary>
		/// Called when the object is destroyed.
		/// </summary>
		void OnDestroy()
		{
			// Runs on clients too, so every unregister is null-safe because commands and handlers
			// are only created on the server in debug builds.
			UnregisterCCommands();

			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
			EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.PlayerKilled), OnPlayerKilled);
			EventHandler.UnregisterEvent<KillData>(Events.GetEventIDString(EventID.NPCKilled), OnNPCKilled);	
		}

		/// <summary>
		/// Called when the object powers up.
		/// </summary>
		public override void OnStartServer()
		{
			// Event handlers and console commands are wired here rather than in Awake so they
			// exist only on the server.
			base.OnStartServer();

			// Register for all the events we need.
			EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.Arrested), OnPlayerArrested);
			EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.PlayerKilled), OnPlayerKilled);
			EventHandler.RegisterEvent<KillData>(Events.GetEventIDString(EventID.NPCKilled), OnNPCKilled);

			// Register for all CCommands
			InitialiseCCommands();
		}

		/// <summary>
		/// Registers all needed CCommands.
		/// </summary>
		[Server]
		void InitialiseCCommands()
		{
			// Security enabled.
			if (UnityEngine.Debug.isDebugBuild)
			{
				// The initial value comes from GameConfig, so a config with disableSecurity set
				// starts with the CVar at 0.
				securityEnable = new CVar("security_enable", "Turns security on or off. 1 = enabled, 0 = disabled.", SELDELOR.Utils.Singleton<GameConfig>.Instance.disableSecurity ? 0 : 1);
				securityEnable.CVarValueChanged += OnSecurityEnableChanged;

				guardFreeze = new CCommand("guardFreeze", "Freezes Guard with given ID.", "guardFreeze <guard_id>", CCommandFlags.RequireArgs);
				guardFreeze.CommandExecuted += CCGuardFreeze;

				guardUnfreeze = new CCommand("guardUnfreeze", "Freezes Guard with given ID.", "guardUnfreeze <guard_id>", CCommandFlags.RequireArgs);
				guardUnfreeze.CommandExecuted += CCGuardUnFreeze;

				guardFreezeAll = new CCommand("guardFreezeAll", "Freezes All Guards.", "guardFreezeAll", CCommandFlags.None);
				guardFreezeAll.CommandExecuted += CCGuardFreezeAll;

				guardUnfreezeAll = new CCommand("guardUnfreezeAll", "Un-freezes All Guards.", "guardUnfreezeAll", CCommandFlags.None);
				guardUnfreezeAll.CommandExecuted += CCGuardUnFreezeAll;

			}
		}

		void UnregisterCCommands()
		{
			if (securityEnable != null) { securityEnable.Unregister(); }
			if (guardFreeze != null) { guardFreeze.Unregister(); }
			if (guardUnfreeze != null) { guardUnfreeze.Unregister(); }
			if (guardFreezeAll != null) { guardFreezeAll.Unregister(); }
			if (guardUnfreezeAll != null) { guardUnfreezeAll.Unregister(); }
		}

		/// <summary>
		/// Is the given object currently ignored by guards?
		/// </summary>
		/// <param name="objectToCheck">The object to check.</param>
		/// <returns></returns>
		[Server]
		public bool IsObjectIgnored(GameObject objectToCheck)
		{
			// An entry stays in the dictionary until Update sees its expiry time pass, so this can
			// still return true for up to one frame after expiry.
			return ignoredObjects.ContainsKey(objectToCheck);
		}

		/// <summary>
		/// Called when a player is arrested.
		/// </summary>
		/// <param name="playerID">The player identifier.</param>
		[Server]
		void OnPlayerArrested(uint playerID)
		{
			XPlayer player = SELDELOR.Utils.Singleton<PlayerManager>.Instance.GetPlayerByNetId(playerID);
			if (player == null)
			{
				UnityEngine.Debug.LogErrorFormat("GuardManager::OnPlayerArrested - Could not get player with ID {0}?", playerID);
				return;
			}

			// We are going to stop guards from attacking the player for a short while.
			Arrested arrested = Opsive.ThirdPersonController.Utility.GetComponentForType<Arrested>(player.gameObject);
			if (arrested == null)
			{
				UnityEngine.Debug.LogErrorFormat(player.gameObject, "GuardManager::OnPlayerArrested - Arrested player {0} does not have an Arrested ability?", player.PlayerID);
				return;
			}

			// Arrested and killed players get the same two-second window; as StartIgnoringObject
			// keeps the first entry, a later call does not extend it.
			StartIgnoringPlayer(player, 2.0f);
		}

		/// <summary>
		/// Called when a player is killed.
		/// </summary>
		/// <param name="killData">The kill data.</param>
		[Server]
		void OnPlayerKilled(KillData killData)
		{
			// We are going to stop guards from attacking the player for a short while.
			XPlayer player = SELDELOR.Utils.Singleton<PlayerManager>.Instance.GetPlayerByNetId(killData.deceasedID);
			if (player == null)
			{
				if (debug)
				{
					// Kill events for NPCs also arrive here with an ID PlayerManager does not
					// know, so this is logged only in debug mode.
					UnityEngine.Debug.LogFormat("GuardManager::OnPlayerKilled - Could not get player with ID {0}? Probably an NPC.", killData.deceasedID);
				}
				return;
			}

			// We are going to stop guards from attacking the player for a short while.
			StartIgnoringPlayer(player, 2.0f);
		}

		/// <summary>
		/// Starts ignoring a players.
		/// </summary>
		/// <param name="player">The player.</param>
		/// <param name="ignoreDuration">Duration that should be ignored.</param>
		[Server]
		public void StartIgnoringPlayer(XPlayer player, float ignoreDuration)
		{
			if (player == null)
			{
				if (debug)
				{
					UnityEngine.Debug.Log("GuardManager::StartIgnoringPlayer - Null player cannot be ignored.");
				}
				return;
			}

			StartIgnoringObject(player.gameObject, ignoreDuration);
		}

		/// <summary>
		/// Starts ignoring an object.
		/// </summary>
		/// <param name="ignoreObject">The object to ignore.</param>
		/// <param name="ignoreDuration">Duration of time to ignore the object.</param>
		[Server]
		public void StartIgnoringObject(GameObject ignoreObject, float ignoreDuration)
		{
			// Duplicates are dropped rather than refreshed, so the original expiry time stands
			// even if the new duration is longer.
			if (ignoredObjects.ContainsKey(ignoreObject))
			{
				return;
			}

			if (debug)
			{
				UnityEngine.Debug.LogFormat("GuardManager::StartIgnoringObject - starting to ignore {0}.", ignoreObject.name);
			}
			// Expiry is stored as an absolute game time; for example a call at Time.time 10.5 with
			// duration 2 stops ignoring at 12.5.
			ignoredObjects.Add(ignoreObject, Time.time + ignoreDuration);
		}

		/// <summary>
		/// Stops ignoring an object.
		/// </summary>
		/// <param name="ignoredObject">The object to stop ignoring.</param>
		[Server]
		public void StopIgnoringObject(GameObject ignoredObject)
		{
			bool removedAny = ignoredObjects.Remove(ignoredObject);
			if (debug && removedAny)
			{
				UnityEngine.Debug.LogFormat("GuardManager::StopIgnoringObject - stoping ignoring {0}.", ignoredObject.name);
			}
		}

		/// <summary>
		/// Called when an NPC is killed.
		/// </summary>
		/// <param name="killData">The kill data.</param>
		[Server]
		void OnNPCKilled(KillData killData)
		{
			return;
		}

		// Registers a guard with the class.
		public void AddGuard(uint id, Guard guard)
		{
			// Replacing an existing ID removes it first so guardIDs never holds the same ID twice.
			if (theGuards.ContainsKey(id)) { RemoveGuard(id); }

			theGuards.Add(id, guard);
			guardIDs.Add(id);

			// Guards are reparented under the manager, so destroying the manager also destroys
			// every registered guard.
			guard.transform.parent = transform;
		}

		// Removes a guard from the class.
		public void RemoveGuard(uint id)
		{
			theGuards.Remove(id);
			guardIDs.Remove(id);
		}

		public Guard GetGuardByID(uint id)
		{
			Guard tmp;

			if (theGuards.TryGetValue(id, out tmp))
			{
				return tmp;
			}

			return null;
		}


		/// <summary>
		/// Update is called once per frame
		/// </summary>
		void Update()
		{
			if (NetworkServer.active && ignoredObjects != null && ignoredObjects.Count > 0)
			{
				// Keys are copied because removing from a Dictionary while enumerating its Keys
				// throws.
				ignoredObjectKeys = new List<GameObject>(ignoredObjects.Keys);
				for (int i = 0; i < ignoredObjectKeys.Count; ++i)
				{
					// The comparison is inclusive, so a zero or negative duration is cleared on
					// the next server frame.
					if (ignoredObjects[ignoredObjectKeys[i]] <= Time.time)
					{
						if (debug)
						{
							UnityEngine.Debug.LogFormat("Object {0} is no longer being ignored.", ignoredObjectKeys[i].name);
						}
						ignoredObjects.Remove(ignoredObjectKeys[i]);
					}
				}

				ignoredObjectKeys.Clear();
			}			
		}

		/// <summary>
		/// Changes the wanted status of a player.
		/// </summary>
		/// <param name="playerID">The player identifier.</param>
		/// <param name="wanted">if set to <c>true</c> player is wanted.</param>
		void ChangeWantedStatusOfPlayer(uint playerID, bool wanted)
		{
			EventHandler.ExecuteEvent<uint, bool>(Events.GetEventIDString(EventID.WantedStatusChanged), playerID, wanted);
		}
		/// <summary>
		/// Resolves the XPlayer on the object and forwards its PlayerID; null objects and objects
		/// without XPlayer only log an error.
		/// </summary>
		void ChangeWantedStatusOfPlayer(GameObject playerObj, bool wanted)
		{
			if (playerObj == null)
			{
				UnityEngine.Debug.LogError("GuardManager::ChangeWantedStatusOfPlayer - null player object passed in!");
				return;
			}

			XPlayer player = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(playerObj);
			if (player)
			{
				ChangeWantedStatusOfPlayer(player.PlayerID, wanted);
			}
			else
			{
				UnityEngine.Debug.LogErrorFormat(playerObj, "GuardManager::ChangeWantedStatusOfPlayer - No XPlayer component found on {0}.", playerObj.name);
			}
		}
		
		/// <summary>
		/// Values other than 0 or 1 are reset to 1 without raising the change again, so security
		/// falls back to enabled.
		/// </summary>
		void OnSecurityEnableChanged(ValueContainer oldValues, CVar cvar)
		{
			// Catch the -1's that are allowed to be temporarily used to force save CVars.
			if (cvar.iVal < 0 || cvar.iVal > 1)
			{
				UConsole.LogWarn(string.Format("{0} is not a valid value for security_enable. 0 = off, 1 = on", cvar.iVal));
				cvar.SetValue(1, false);
				return;
			}

			if (cvar.iVal == 0)
			{
				UConsole.Log("Security disabled.");
			}
			else
			{
				UConsole.Log("Security enabled.");
			}
		}	

		public void FreezeAllGuards()
		{
			if(debug){ Debug.Log("FreezeAllGuards");}
			// Iterates guardIDs rather than theGuards so the list order is used and the dictionary
			// is not enumerated.
			for(int i = 0; i<guardIDs.Count; i++)
			{
				Guard thisGuard = theGuards[guardIDs[i]];

				FreezeGuard(guardIDs[i]);
			}
		}

		public void UnFreezeAllGuards()
		{
			if(debug){ Debug.Log("UnFreezeAllGuards");}
			for(int i = 0; i<guardIDs.Count; i++)				
			{
				Guard thisGuard = theGuards[guardIDs[i]];

				UnFreezeGuard(guardIDs[i]);
			}
		}

		public void FreezeGuard(uint guardID)
		{

			if(debug){Debug.Log("FreezeGuard");}
			Guard thisGuard = GetGuardByID(guardID);

			if (thisGuard != null)
			{
				// The Freeze event is sent before the tree and agent are stopped, mirroring
				// UnFreezeGuard, which restarts the agent before the tree.
				EventHandler.ExecuteEvent(thisGuard.gameObject, Events.GetEventIDString(EventID.Freeze));

				BehaviorTree thisTree = Opsive.ThirdPersonController.Utility.GetComponentForType<BehaviorTree>(thisGuard.gameObject); 
				if(thisTree != null)
				{ 
					thisTree.DisableBehavior(); 
				}
				
				NavMeshAgent thisAgent = Opsive.ThirdPersonController.Utility.GetComponentForType<NavMeshAgent>(thisGuard.gameObject);
				if(thisAgent != null)
				{
					thisAgent.isStopped = true;		
				}
			}
		}

		public void UnFreezeGuard(uint guardID)
		{

			if(debug){Debug.Log("UnFreezeGuard");}
			Guard thisGuard = GetGuardByID(guardID);

			if (thisGuard != null)
			{
				EventHandler.ExecuteEvent(thisGuard.gameObject, Events.GetEventIDString(EventID.UnFreeze));

				NavMeshAgent thisAgent = Opsive.ThirdPersonController.Utility.GetComponentForType<NavMeshAgent>(thisGuard.gameObject);
				if(thisAgent)
				{
					thisAgent.isStopped = false;
				}
				
				BehaviorTree thisTree = Opsive.ThirdPersonController.Utility.GetComponentForType<BehaviorTree>(thisGuard.gameObject); 
				if(thisTree != null)
				{ 
					thisTree.EnableBehavior(); 
				}
			}
		}
		#region CCOMMANDS

		bool CCGuardFreeze(string[] args)
		{
			if (!NetworkServer.active)
			{
				UConsole.LogErr("Server Only!");
				return false;
			}

			if (args.Length == 1)
			{	
				uint thisID = 0;
				// Input that does not parse as an unsigned integer, or an ID not registered, falls
				// through to the error message.
				if (uint.TryParse(args[0], out thisID))
				{
					foreach(uint guardID in guardIDs)	
					{
						if(thisID == guardID)
						{
							FreezeGuard(guardID);
							UConsole.Log(string.Format("Freezeing Guard: {0}", guardID));
							return true;
						}
					}
				}
			}
			
			UConsole.LogErr("Can't Freeze Guard!!");
			return false;
		}

		bool CCGuardUnFreeze(string[] args)
		{
			if (!NetworkServer.active)
			{
				UConsole.LogErr("Server Only!");
				return false;
			}

			if (args.Length == 1)
			{	
				uint thisID = 0;
				if (uint.TryParse(args[0], out thisID))
				{
					foreach(uint guardID in guardIDs)	
					{
						if(thisID == guardID)
						{
							UnFreezeGuard(guardID);
							UConsole.Log(string.Format("UnFreezeing Guard: {0}", guardID));
							return true;
						}
					}
				}
			}
			
			UConsole.LogErr("Can't UnFreeze Guard!!");
			return false;
		}

		bool CCGuardFreezeAll(string[] args)
		{
			if (!NetworkServer.active)
			{
				UConsole.LogErr("Server Only!");
				return false;
			}

			FreezeAllGuards();
			UConsole.Log("Freezed All Guards");

			return true;
		}

		bool CCGuardUnFreezeAll(string[] args)
		{
			if (!NetworkServer.active)
			{
				UConsole.LogErr("Server Only!");
				return false;
			}

			UnFreezeAllGuards();
			UConsole.Log("Unfreezed All Guards");

			return true;
		}

		#endregion  // CCOMMANDS
	}
}
