/*
 * Coordinates a networked melee attack between a player and a target actor, with the server
 * deciding the outcome and clients mirroring it. A local player or server AI calls the public
 * StartAttack. On a client it starts the attack locally as a prediction and sends CmdStartAttack.
 * On the server, ServerStartAttack decides and broadcasts RpcStartAttack, RpcCancelAttack or
 * RpcDoFailedAttack, so each client starts and stops the same abilities through
 * CharacterAbilities. Death and respawn events clear the owning player's DeathPendingKillerID and
 * set IsAlive, and debug builds add a console command that kills the local player.
 */
using UnityEngine;
using System.Collections;
using ProjectX.Characters;
using SELDELOR.Utils;
using ProjectX.Weapons;
using UnityEngine.Networking;
using ProjectX.Abilities;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;

namespace ProjectX.Player
{
	public partial class PlayerKill : NetworkBehaviour
	{
		/// <summary>
		/// Each of these three flags only gates log output: general attack flow, riposte handling
		/// and attack cancellation, in that order. None of them changes behaviour.
		/// </summary>
		public bool debug = false;
		public bool debugRiposte = false;
		public bool debugCancelAttack = false;

		[SerializeField]
		private bool allowInnocentKills = false;

		/// <summary>
		/// Static, so shared by every PlayerKill instance. Only the local player's instance creates
		/// it in a debug build, but UnregisterConCommands on any instance unregisters it when it is
		/// non-null.
		/// </summary>
		private static CCommand kill = null;

		/// <summary>
		/// Set once in Start. GameTime measures from it, and that value is only used in log
		/// messages.
		/// </summary>
		private float startTime;
		private uint playerID = 0;
		private XPlayer player;
		/// <summary>
		/// Starts true, becomes false when the Die event reaches OnDeath and true again on
		/// OnRespawn.
		/// </summary>
		private bool isAlive = true;

		public bool IsAlive
		{
			get{return isAlive;}
		}

		/// <summary>
		/// Seconds since this component's Start. For example, Start at Time.time 12.5 and a read at
		/// 20.0 give 7.5.
		/// </summary>
		private float GameTime
		{	
			get {return Time.time - startTime;}
		}


		public uint PlayerID
		{
			get {return playerID;}
		}

		public XPlayer Player
		{
			get{return player;}
		}

		/// <summary>
		/// Caches the XPlayer found on this object through the Opsive lookup. If none is found,
		/// Player stays null and PlayerID stays 0.
		/// </summary>
		private void Start()
		{
			startTime = Time.time;

			player = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(gameObject);

			if(player != null)
			{
				playerID = player.PlayerID;
			}
		}

		private void OnEnable()
		{
			// Both handlers are registered on this gameObject, so only Die and OnRespawn events
			// fired for this object reach them.
			EventHandler.RegisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);
			EventHandler.RegisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
		}


		private void OnDisable()
		{
			// Mirrors the registrations in OnEnable, so a disabled component no longer resets
			// death state or IsAlive.
			EventHandler.UnregisterEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), OnDeath);

			EventHandler.UnregisterEvent(gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
		}

		/// <summary>
		/// Runs only on the owning client's copy of the object, so the console command is created
		/// once, for the local player.
		/// </summary>
		public override void OnStartLocalPlayer()
		{
			base.OnStartLocalPlayer();

			InitialiseConCommands();
		}

		private void OnDestroy ()
		{
			UnregisterConCommands();
		}

		/// <summary>
		/// The command exists only in debug builds and only for the local player. Its handler is
		/// CCKillLocal on this instance.
		/// </summary>
		private void InitialiseConCommands()
		{
			if(Debug.isDebugBuild)
			{
				if(isLocalPlayer)
				{
					kill = new CCommand("kill", "Kills local player", "kill", CCommandFlags.None);
					kill.CommandExecuted += CCKillLocal;
				}
			}
		}

		private void UnregisterConCommands()
		{
			if(Debug.isDebugBuild && kill != null)
			{
				kill.Unregister();
			}
		}

		/// <summary>
		/// Uses the current weapon type so the self-kill records which weapon was held. Without a
		/// PlayerWeapons component nothing is sent, yet true is still returned, so the console
		/// treats the command as handled.
		/// </summary>
		private bool CCKillLocal(string[] args)
		{
			var playerWeapons = gameObject.GetComponentForType<ProjectX.Weapons.PlayerWeapons>();

			if(playerWeapons != null)
			{
				CmdKillLocalPlayer(playerWeapons.CurrentWeaponType);
			}

			return true;
		}

		/// <summary>
		/// Runs on the server's copy of the sending client's object, so the kill event below fires
		/// there.
		/// </summary>
		[Command]
		void CmdKillLocalPlayer(WeaponType weaponType)
		{
			KillLocalPlayer(weaponType);
		}

		/// <summary>
		/// Builds KillData with the same PlayerID as both killer and deceased, marking a self-kill.
		/// It then fires Die on this object, which reaches OnDeath here and any other listener on
		/// the object. It returns true even when Player is null and no event is fired.
		/// </summary>
		public bool KillLocalPlayer(WeaponType weaponType)
		{
			if(Player != null)
			{
				KillData killData = new KillData();
				killData.killerID = this.PlayerID;
				killData.deceasedID = this.PlayerID;
				killData.weaponType = weaponType;


				EventHandler.ExecuteEvent<KillData>(gameObject, Events.GetEventIDString(EventID.Die), killData);
			}

			return true;
		}

		/// <summary>
		/// Returns true only when QuarryManager reports IsHunterForPlayer(attacker, victim) and not
		/// IsQuarryForPlayer(attacker, victim). A missing GameManager or QuarryManager logs an
		/// error and yields false.
		/// </summary>
		[Server]
		bool IsVictimHunterOnly( uint attackerID, uint victimID)
		{
			if( GameManager.Instance != null )
			{
				QuarryManager quarryMngr = GameManager.Instance.QuarryManager;

				if(quarryMngr != null)
				{
					if(quarryMngr.IsHunterForPlayer(attackerID, victimID) 
						&& !quarryMngr.IsQuarryForPlayer(attackerID, victimID))
					{
						if(debug)
						{
							DebugLog.Log(this, string.Format("PlayerKill::IsVictimHunterOnly - Victim {0} is a hunter of {1}", victimID, attackerID));
						}

						return true;
					}
				}
				else
				{
					Debug.LogErrorFormat( gameObject, "PlayerKill::IsVictimHunterOnly - QuarryManager is null! cannot check if this is a hunter" );
				}
			}
			else
			{
				Debug.LogErrorFormat( gameObject, "PlayerKill::IsVictimHunterOnly - GameManager is null! cannot check if this is a hunter" );
			}

			return false;
		}

		/// <summary>
		/// Applies an attack on this machine: on clients when an RPC arrives, or as the attacking
		/// client's prediction. It returns true and changes nothing when the attacker is already
		/// attacking the same victim with the same stun mode. That way a repeat start for an attack
		/// already running does not restart it.
		/// </summary>
		bool StartAttack(NetworkInstanceId attackerID, NetworkInstanceId victimID, AttackDirectionState attackDir, Vector3 attackPos, Quaternion attackRot, bool doRiposte, bool doStunAttack)
		{
			if(debug)
			{
				DebugLog.Log(this, string.Format("StartAttack - Game Time: {0}", GameTime));
			}

			XPlayer attacker = null;
			XActor victim = null;

			// get attacker and victim objects
			if(!GetAttackerAndVictim(attackerID.Value, victimID.Value, out attacker, out victim))
			{
				Debug.LogErrorFormat("PlayerKill::StartAttack - Failed as either attackerID {0} or victimID {1} was invalid!", attackerID.Value, victimID.Value);
				return false;
			}

			XPlayerAttack attackPlayerAttack = attacker.gameObject.GetComponentForType<XPlayerAttack>();
			CharacterAbilities attackAbilities = attacker.gameObject.GetComponentForType<CharacterAbilities>();

			// A different victim or a different stun mode falls through to the forced stop below,
			// so the setters can configure a fresh attack.
			if(attackPlayerAttack.IsActive)
			{
				if(attackPlayerAttack.Victim == victim.gameObject)
				{
					if (attackPlayerAttack.UseStunAttack == doStunAttack)
					{
						if (debug)
						{
							Debug.LogFormat(gameObject, "PlayerKill::StartAttack - {0} is already attacking {1}, taking no action.", attackerID.Value, victimID.Value);
						}

						return true;
					}
				}

				if (debug)
				{
					Debug.LogWarningFormat(gameObject, "PlayerKill::StartAttack - {0} is already attacking but victim is {1} (should be {2}).", attackerID.Value, (attackPlayerAttack.Victim == null)?"null":attackPlayerAttack.Victim.name, victim.name);
				}

				attackAbilities.TryStopAbility(attackPlayerAttack, true);
			}



			// Victim, direction, riposte and stun flags are set before TryStartAbility, so the
			// ability starts with them already in place. The result of TryStartAbility is what
			// this method returns.
			if(attackPlayerAttack != null && attackAbilities != null)
			{
				attackPlayerAttack.SetVictim(victim.gameObject);
				attackPlayerAttack.SetDirection(attackDir);
				attackPlayerAttack.SetRiposte(doRiposte);
				attackPlayerAttack.SetStun(doStunAttack);

				//Queue Up the Attack
				return attackAbilities.TryStartAbility(attackPlayerAttack);
			}
			else
			{
				if(debug)
				{
					DebugLog.LogError(this, "StartAttack - XPlayerAttack or CharacterAbilities is invalid!");
				}
			}

			return false;
		}

		/// <summary>
		/// Undoes an attack on whichever machine runs it. It stops the attacker's attack without
		/// touching any death, then cancels the victim's XAttackDeath only when that death belongs
		/// to this attacker. This leaves a death caused by a different player running. Finally it
		/// clears the victim's pending killer if it still names this attacker's netId.
		/// </summary>
		void CancelAttack(NetworkInstanceId attackerID, NetworkInstanceId victimID)
		{
			if(debugCancelAttack)
			{
				DebugLog.Log(this, string.Format("CancelAttackAbility - AttackerID: {0}, VictimID: {1}", attackerID, victimID));
			}

			XPlayer attacker = null;
			XActor victim = null;

			// get attacker and victim objects
			GetAttackerAndVictim(attackerID.Value, victimID.Value, out attacker, out victim);

			if(attacker == null)
			{
				if(debugCancelAttack)
				{
					DebugLog.LogError(this, "CancelAttackAbility - Attacker is Invalid!");
				}

				return;
			}

			//Stop Attcker's Attack
			StopAttackAbility(attacker.gameObject, false);

			if(victim == null)
			{
				if(debugCancelAttack)
				{
					DebugLog.LogError(this, "CancelAttackAbility - Victim is Invalid!");
				}

				return;
			}

			//Cancel the death ability
			XAttackDeath deathAbility = victim.gameObject.GetComponentForType<XAttackDeath>();
			if(deathAbility != null)
			{
				if(deathAbility.AttackerPlayerID == attacker.PlayerID)
				{
					if(debugCancelAttack)
					{
						DebugLog.Log(this, string.Format("CancelAttackAbility - Attacker: {0} matches Victim's XAttackDeath Attacker: {1}", attacker.PlayerID, deathAbility.AttackerPlayerID));
					}

					deathAbility.Cancel();

					// Cancel may already end the ability. TryStopAbility is only needed, and only
					// called, when it is still active.
					if(deathAbility.IsActive)
					{
						var charAbilities = victim.gameObject.GetComponentForType<CharacterAbilities>();

						if(charAbilities != null)
						{
							charAbilities.TryStopAbility(deathAbility, true);
						}
						else if(debugCancelAttack)
						{
							DebugLog.LogError(this, string.Format("CancelAttackAbility - Victim: {0} does not have a CharacterAbilities component?!?", victim.name));
						}
					}

					victim.DeathPendingKillerID = 0;
				}
				else
				{
					if(debugCancelAttack)
					{
						DebugLog.Log(this, string.Format("CancelAttackAbility - Attacker: {0} doesn't match Victim's XAttackDeath Attacker: {1}", attacker.PlayerID, deathAbility.AttackerPlayerID));
					}

					if(debugCancelAttack)
					{
						DebugLog.Log(this, string.Format("CancelAttackAbility DeathPending Values Attacker: {0} Victim: {1} , attacker.DeathPendingKillerID: {2} victim.DeathPendingKillerID: {3}", attackerID.Value, victimID.Value, attacker.DeathPendingKillerID, victim.DeathPendingKillerID));
					}
				}
			}
			else if(debugCancelAttack)
			{
				DebugLog.LogError(this, "CancelAttackAbility - Victim's Attack Death Ability is Invalid!");
			}


			//reset death pending
			if(victim.DeathPendingKillerID == attackerID.Value)
			{
				victim.DeathPendingKillerID = 0;
			}
		}



		/// <summary>
		/// Clears riposte on both sides, the attacker's attack and the victim's death on every
		/// machine that runs it. Only the server then starts the counter-attack, which the victim
		/// makes against the original attacker. It announces this through RpcStartAttack with the
		/// IDs swapped and doRiposte true, so clients start the counter-attack when that RPC
		/// arrives, not here.
		/// </summary>
		void Riposte(NetworkInstanceId attackerID, NetworkInstanceId victimID, AttackDirectionState attackDir, Vector3 attackPos, Quaternion attackRot, bool doStunAttck)
		{
			if(debugRiposte)
			{
				DebugLog.Log(this, string.Format("Riposte - Attacker: {0}, Victim: {1}, Game Time: {2}", attackerID, victimID, GameTime));
			}


			XPlayer attacker = null;
			XActor victim = null;

			// get attacker and victim objects
			if(!GetAttackerAndVictim(attackerID.Value, victimID.Value, out attacker, out victim))
			{
				Debug.LogErrorFormat(gameObject, "PlayerKill::Riposte - Failed as either attackerID {0} or victimID {1} was invalid!", attackerID.Value, victimID.Value);
				return;
			}



			//Stop Riposte on Attacker
			StopRiposteAbility(attacker.gameObject);

			//Stop Riposte on Victim
			StopRiposteAbility(victim.gameObject);

			//Stop Attack on Attacker
			StopAttackAbility(attacker.gameObject, false);

			//Stop Death on Victim
			StopDeathAbility(victim.gameObject);


			//The Server is the only one allowed to start the victim's riposte attack.
			//That will cause a cascade of start attack events on all clients.
			if(NetworkServer.active)
			{
				XPlayerAttack victimPlayerAttack = victim.gameObject.GetComponentForType<XPlayerAttack>();
				CharacterAbilities victimAbilities = victim.gameObject.GetComponentForType<CharacterAbilities>();

				if(victimPlayerAttack != null && victimAbilities != null)
				{
					if(debugRiposte)
					{
						DebugLog.Log(this, string.Format("Riposte - Starting Victim's Attack Ability: {0}", victimID));
					}

					victimPlayerAttack.SetVictim(attacker.gameObject);
					victimPlayerAttack.SetDirection(attackDir);
					//do not allow victim to riposte as a riposte.
					victimPlayerAttack.SetRiposte(true);
					victimPlayerAttack.SetStun(doStunAttck);

					//Queue Up the Attack
					if(victimAbilities.TryStartAbility(victimPlayerAttack))
					{
						// Sends the original attacker's current position and rotation, not the
						// attackPos and attackRot received. The original attacker is now the
						// target.
						RpcStartAttack(victimID, attackerID, attackDir, attacker.transform.position, attacker.transform.rotation, true, doStunAttck);
					}
					else
					{
						if(debugRiposte)
						{
							DebugLog.LogError(this, string.Format("Riposte - Server failed to start attack ability on {0}", victim.name));
						}

						// On a failed start no RPC is sent, so clients never begin this
						// counter-attack.
						victimPlayerAttack.Cancel();
					}
				}
				else if(debugRiposte)
				{
					DebugLog.LogError(this, "Riposte - New Attack Ability is Invalid!");
				}
			}
		}

		//server can handle start attack with or without victimPos
		[Server]
		void ServerStartAttack(NetworkInstanceId attackerID, NetworkInstanceId victimID, AttackDirectionState attackDir, Vector3 attackPos, Quaternion attackRot)
		{
			// Server entry point for an attack. An attacker whose attack is already active is
			// refused. ServerTryStartAttack decides the outcome and reports riposte, failed-attack
			// and stun flags through out parameters. On success the roles are swapped for a
			// riposte, the victim's pending killer is set and the attack is broadcast. On failure
			// the attack is cancelled everywhere and, if flagged, a failed attack is played.
			if(debug)
			{
				DebugLog.Log(this, string.Format("ServerStartAttack - Attacker: {0}, Victim: {1}, Dir: {2}, Pos: {3}, Rot: {4}, Game Time: {5}", 
						attackerID, 
						victimID, 
						attackDir, 
						attackPos, 
						attackRot, 
						GameTime));
			}

			//If we are already attacking - don't do anything.
			XPlayer attacker = null;
			XActor victim = null;

			// get attacker and victim objects
			GetAttackerAndVictim(attackerID.Value, victimID.Value, out attacker, out victim);

			// The lookup result is not checked. If the attacker cannot be found, the active-attack
			// guard is skipped and the attempt continues.
			if(attacker != null)
			{
				XPlayerAttack playerAttack = attacker.gameObject.GetComponentForType<XPlayerAttack>();

				if(playerAttack != null && playerAttack.IsActive)
				{
					if(debug)
					{
						DebugLog.Log(this, "ServerStartAttack - Can't start Attack Ability, Attack is Active");
					}

					return;
				}
			}

			//try to start
			bool usedRiposte = false;
			bool doFailedAttack = false;
			bool doStunAttack = false;

			if(ServerTryStartAttack(attackerID, victimID, attackDir, attackPos, attackRot, out usedRiposte, out doFailedAttack, out doStunAttack))
			{
				if(debug)
				{
					DebugLog.Log(this, "ServerStartAttack - Success");
				}

				//set victim and attacker properly for usedRiposte
				if(usedRiposte)
				{
					// Example: player 5 attacks player 9 and 9 ripostes. After the swap,
					// attackerID is 9 and victimID is 5, so 5 gets the pending killer and the RPC
					// describes 9 attacking 5.
					NetworkInstanceId swapAttackerID = attackerID;
					NetworkInstanceId swapVictimID =  victimID;

					attackerID = swapVictimID;
					victimID = swapAttackerID;

					GetAttackerAndVictim(attackerID.Value, victimID.Value, out attacker, out victim);

					if(debugRiposte)
					{
						DebugLog.Log(this, "ServerStartAttack - Switched Attacker and Victim");
					}
				}

				//Don't necessarily succeed in Deathpending
				if(victim != null)
				{
					if(debug)
					{
						DebugLog.Log(this, string.Format("ServerStartAttack - Setting DeathPendingKillerID - Attacker ID: {0}, Victim ID: {1}", attackerID, victimID));
					}

					// Stores the attacker's netId value. CancelAttack and RpcStartAttack compare
					// pending killers against netId values too.
					victim.DeathPendingKillerID = attackerID.Value;
				}

				RpcStartAttack(attackerID, victimID, attackDir, attackPos, attackRot, usedRiposte, doStunAttack);
			}
			else
			{
			
				if(debug)
				{
					DebugLog.Log(this, "ServerStartAttack - Fail");
				}

				// Runs CancelAttack here and on all other clients, undoing any attack the
				// attacking client started as a prediction.
				ServerCancelAttack(attackerID, victimID);

				//start failed attack
				if(doFailedAttack)
				{
					if(debug)
					{
						DebugLog.Log(this, string.Format("ServerStartAttack - {0} will perform failed attack on {1}!", attackerID.Value, victimID.Value));
					}
					// Uses the attacker and victim from the first lookup, before any riposte swap,
					// which only happens on success.
					ServerDoFailedAttack(attacker, victim);
				}
			}

		}

		//cmd - attacker (client) initiates the attack and sends its position to server
		[Command]
		void CmdStartAttack(NetworkInstanceId attackerID, NetworkInstanceId victimID, AttackDirectionState attackDir, float attackDist, Vector3 attackPos, Quaternion attackRot, Vector3 victimPos)
		{
			if(debug)
			{
				DebugLog.Log(this, "CmdStartAttack");
			}

			// A command runs on the server's copy of the sender's object, so this check keeps each
			// client to attacks made by its own player. A mismatch or a missing Player is dropped
			// with a warning.
			if(Player == null || attackerID != Player.netId)
			{
				Debug.LogWarningFormat(gameObject, "PlayerKill::CmdStartAttack - attackerID {0} does not belong to {1}, ignoring.", attackerID.Value, name);
				return;
			}

			ServerStartAttack(attackerID, victimID, attackDir, attackPos, attackRot);
		}

		//rpc - server (only) tells everyone about the attack.
		[ClientRpc]
		void RpcStartAttack(NetworkInstanceId attackerID, NetworkInstanceId victimID, AttackDirectionState attackDir, Vector3 attackPos, Quaternion attackRot, bool doRiposte, bool doStunAttack)
		{

			// Runs on every client, host included. It ends the attacker's own death and any attack
			// the victim is making, together with that attack's victim's death. It stops the
			// victim's death unless it comes from this same attacker and this is not a stun
			// attack. Every machine then starts the victim's wait-to-die.
			XPlayer attacker = null;
			XActor victim = null;

			// get attacker and victim objects
			if(!GetAttackerAndVictim(attackerID.Value, victimID.Value, out attacker, out victim))
			{
				Debug.LogErrorFormat(gameObject, "PlayerKill::RpcStartAttack - Failed as either attackerID {0} or victimID {1} was invalid!", attackerID.Value, victimID.Value);
				return;
			}

			//Close the Attacker's Death if it is there.
			StopDeathAbility(attacker.gameObject);

			//Close the Attack if it is there.
			StopAttackAbility(victim.gameObject, true);
			XAttackDeath deathAbility = victim.gameObject.GetComponentForType<XAttackDeath>();
			if(deathAbility != null && deathAbility.IsActive)
			{
				//if the attacker is the same as the one from the previous attack - don't stop it.
				if (deathAbility.Attacker != attacker.gameObject || doStunAttack)
				{
					StopDeathAbility(victim.gameObject);
				}
			}


			// Only non-host clients replay the attack. The client that owns this object already
			// ran a predicted StartAttack in the public StartAttack, so it replays only riposte
			// and stun attacks.
			if( !isServer)
			{
				if(!isLocalPlayer || doRiposte || doStunAttack)
				{
					if(debug)
					{
						DebugLog.Log(this, "RpcStartAttack");
					}

					bool attackStarted = StartAttack(attackerID, victimID, attackDir, attackPos, attackRot, doRiposte, doStunAttack);

					if(debug)
					{
						if(attackStarted)
						{
							DebugLog.Log(this, string.Format("RpcStartAttack - {0}'s attack on {1} started successfully.", attackerID.Value, victimID.Value));
						}
						else
						{
							DebugLog.LogError(this, string.Format("RpcStartAttack - {0}'s attack on {1} failed to start!", attackerID.Value, victimID.Value));
						}
					}
				}
			}

			// Runs on the host too, so every machine puts the victim into XWaitToDie tagged with
			// the attacker's netId value.
			StartVictimWaitingForDeath(victim.gameObject, attackerID.Value);
		}

		/// <summary>
		/// Uses this object's own player as the attacker, by netId value, the same kind of ID
		/// RpcStartAttack passes.
		/// </summary>
		private void StartVictimWaitingForDeath(GameObject victim)
		{
			StartVictimWaitingForDeath(victim, Player.netId.Value);
		}

		/// <summary>
		/// Does nothing unless the victim has both CharacterAbilities and XWaitToDie. AttackerID is
		/// set before the ability starts, and the start result is only logged.
		/// </summary>
		private void StartVictimWaitingForDeath(GameObject victim, uint attackerID)
		{
			if(victim != null)
			{
				CharacterAbilities charAbilities = victim.GetComponentForType<CharacterAbilities>();
				XWaitToDie waitAbility = victim.GetComponentForType<XWaitToDie>();

				if(charAbilities != null && waitAbility != null)
				{
					waitAbility.AttackerID = attackerID;

					//Queue the Wait Ability
					var succeeded = charAbilities.TryStartAbility(waitAbility);

					if(debug)
					{
						DebugLog.Log(this, string.Format("Starting WaitToDie on Victim: {0}, Victim Pos: {1} success = {2}", victim.name, victim.transform.position, succeeded));
					}
				}
			}
		}

		//only server can cancel an attack
		[Server]
		void ServerCancelAttack(NetworkInstanceId attackerID, NetworkInstanceId victimID)
		{
			// Cancels locally on the server first, then tells clients. RpcCancelAttack skips the
			// host so the cancel does not run twice there.
			if(debug)
			{
				DebugLog.Log(this, string.Format("ServerCancelAttack - AttackerID: {0}, VictimID: {1}", attackerID, victimID));
			}

			CancelAttack(attackerID, victimID);

			RpcCancelAttack(attackerID, victimID);
		}

		//rpc - server (only) tells everyone about the attack.
		[ClientRpc]
		void RpcCancelAttack(NetworkInstanceId attackerID, NetworkInstanceId victimID)
		{
			// The host already ran CancelAttack in ServerCancelAttack.
			if(!isServer)
			{
				if(debug)
				{
					DebugLog.Log(this, string.Format("RpcCancelAttack - AttackerID: {0}, VictimID: {1}", attackerID, victimID));
				}

				CancelAttack(attackerID, victimID);
			}
		}

		public void StartAttack(NetworkInstanceId attackerID, GameObject victim, AttackDirectionState attackDir, float attackDist, Vector3 attackPos, Quaternion attackRot, bool IsLocalPlayerOrServerAI, bool useStunAttack)
		{
			//only local player and server ai's will try to attack
			if(IsLocalPlayerOrServerAI)
			{
				// Only a local player or a server-side AI may start an attack. Any other caller is
				// ignored. The victim must carry a NetworkIdentity so its netId can be sent.
				if(debug)
				{
					DebugLog.Log(this, string.Format("StartAttack - Attacker: {0}, Victim: {1}, Dir: {2}, Dist: {3}, Attack Pos: {4}, Attack Rot: {5}, Game Time: {6}", 
							attackerID, 
							victim.name, 
							attackDir, 
							attackDist, 
							attackPos, 
							attackRot, 
							GameTime));
				}

				XPlayer attacker = PlayerManager.Instance.GetPlayerByNetId(attackerID);

				if(attacker != null && victim != null)
				{
					NetworkIdentity victimIdentity = victim.GetComponentForType<NetworkIdentity>();

					if(victimIdentity != null)
					{
						NetworkInstanceId victimID = victimIdentity.netId;

						// The server decides immediately. A client first applies the attack
						// locally with doRiposte false and then asks the server.
						if(isServer)
						{
							ServerStartAttack(attackerID, victimID, attackDir, attackPos, attackRot);
						}
						else
						{
							bool attackStarted = StartAttack(attackerID, victimID, attackDir, attackPos, attackRot, false, useStunAttack);

							if(debug)
							{
								DebugLog.Log(this, string.Format("StartAttack - attackStarted = {0}", attackStarted));
							}

							// The command is sent whether or not the local start succeeded. The
							// server's answer, by RPC, is what all clients follow.
							CmdStartAttack(attackerID, victimID, attackDir, attackDist, attackPos, attackRot, victim.transform.position);
						}
					}
				}
			}
		}


		[Server]
		private void ServerDoFailedAttack(XPlayer attacker, XActor victim)
		{
			// Broadcasts only when the failed attack actually started on the server, identifying
			// both sides by netId.
			if(DoFailedAttack(attacker, victim))
			{
				RpcDoFailedAttack(attacker.netId, victim.netId);
			}
		}

		[ClientRpc]
		private void RpcDoFailedAttack(NetworkInstanceId attackerID, NetworkInstanceId victimID)
		{
			// The host already played the failed attack in ServerDoFailedAttack.
			if(!isServer)
			{
				XPlayer attacker = null;
				XActor victim = null;

				// get attacker and victim objects
				if(GetAttackerAndVictim(attackerID.Value, victimID.Value, out attacker, out victim))
				{
					DoFailedAttack(attacker, victim);
				}
				else
				{
					DebugLog.LogError(this, "RpcDoFailedAttack - Failed to get attacker or victim.");
				}
			}

		}

		bool DoFailedAttack(XPlayer attacker, XActor victim)
		{
			// Starts the attacker's XPlayerFailedAttack aimed at the victim, calling
			// TryStartAbility with its second argument true. It returns true only when the ability
			// starts. A missing component or a refused start is logged as an error and returns
			// false.
			CharacterAbilities charAbilities = attacker.gameObject.GetComponentForType<CharacterAbilities>();

			if(charAbilities != null)
			{
				XPlayerFailedAttack attackerFailAttack = attacker.gameObject.GetComponentForType<XPlayerFailedAttack>();

				if(attackerFailAttack != null)
				{
					attackerFailAttack.SetVictim(victim.gameObject);
				
					if(charAbilities.TryStartAbility(attackerFailAttack, true))
					{
						if(debug)
						{
							DebugLog.Log(this, string.Format("DoFailedAttack - Attacker {0} successfully started failed attack on {1}!", attacker.name, victim.name));
						}

						return true;
					}
					else
					{
						DebugLog.LogError(this, string.Format("DoFailedAttack - Attacker {0} was unable to start failed attack on {1}!", attacker.name, victim.name));
					}
				}
				else
				{
					DebugLog.LogError(this, string.Format("DoFailedAttack - Attacker {0} does not have a XPlayerFailedAttack component!", attacker.name));
				}

			}
			else
			{
				DebugLog.LogError(this, string.Format("DoFailedAttack - Attacker {0} does not have a CharacterAbilities component!", attacker.name));
			}

			return false;
		}


		//either local client - server (via incoming command) or command from client to sever.
		public void LocalCompleteHumiliate( uint victimID )
		{
			// On the server, the humiliation is resolved directly. On a client it goes through
			// CmdCompleteHumiliate, so the event is always fired on the server.
			if(debug)
			{
				Debug.LogFormat(gameObject, "PlayerKill::LocalCompleteHumiliate - {0}", name);
			}

			//call command or server function
			if(isServer)
			{
				ServerCompleteHumiliate(victimID);	
			}
			else
			{
				CmdCompleteHumiliate(victimID);
			}
		}

		//client calls this to execute humiliation
		[Command]
		void CmdCompleteHumiliate( uint victimID )
		{
			if(debug)
			{
				Debug.LogFormat(gameObject, "PlayerKill::CmdCompleteHumiliate - {0}", name);
			}

			// Runs on the server's copy of the sender's object, so Player below is the sending
			// client's player.
			ServerCompleteHumiliate(victimID);
		}

		[Server]
		void ServerCompleteHumiliate( uint victimID )
		{
			if(debug)
			{
				Debug.LogFormat(gameObject, "PlayerKill::ServerCompleteHumiliate - {0}", name);
			}

			// Global event with no target object. It passes this object's PlayerID as the first
			// argument and victimID, as given by the caller, as the second.
			EventHandler.ExecuteEvent<uint, uint>(Events.GetEventIDString(EventID.HumiliationResolved), Player.PlayerID, victimID);
		}

		//player is killed, we do reset.
		void OnDeath (KillData killData)
		{
			if(debug)
			{
				DebugLog.Log(this, "OnDeath - Player is Dead");
			}

			// The KillData contents are not inspected. Any Die event on this object clears the
			// pending killer and marks the player dead.
			ResetDeathPending();

			isAlive = false;
		}

		void OnRespawn()
		{
			if(debug)
			{
				DebugLog.Log(this, "OnRespawn - Player is Alive");
			}

			// Clears the pending killer again so a respawned player does not carry one over from
			// before its death.
			ResetDeathPending();

			isAlive = true;
		}

		void ResetDeathPending()
		{
			if(debug)
			{
				DebugLog.Log(this, "Reset DeathPendingKillerID");
			}

			// Zero means no pending killer, the same value CancelAttack and StopDeathAbility
			// write.
			if(Player != null)
			{
				Player.DeathPendingKillerID = 0;
			}
		}

		private bool GetAttackerAndVictim(uint attackerID, uint victimID, out XPlayer attacker, out XActor victim)
		{
			// Both outputs are nulled first, so callers that ignore the result still see null for
			// anything not found.
			attacker = null;
			victim = null;

			if(PlayerManager.Instance == null)
			{
				Debug.LogErrorFormat(gameObject, "PlayerKill::GetAttackerAndVictim - PlayerManager Instance is NULL!");
				return false;
			}

			// The attacker must be an XPlayer known to PlayerManager, while the victim may be any
			// XActor known to GameManager. Lookups stop at the first failure. For example, if the
			// attacker is found and the victim is not, attacker is set, victim is null and the
			// result is false.
			attacker = PlayerManager.Instance.GetPlayerByNetId(attackerID);

			if(attacker == null)
			{
				Debug.LogErrorFormat(gameObject, "PlayerKill::GetAttackerAndVictim - Could not get attacker player with ID {0}.", attackerID);
				return false;
			}


			if(GameManager.Instance == null)
			{
				Debug.LogErrorFormat(gameObject, "PlayerKill::GetAttackerAndVictim - GameManager Instance is NULL!");
				return false;
			}

			victim = GameManager.Instance.GetActorByNetId(victimID);

			if(victim == null)
			{
				Debug.LogErrorFormat(gameObject, "PlayerKill::GetAttackerAndVictim - Could not get victim actor with ID {0}.", victimID);
				return false;
			}

			return true;
		}



		/// <summary>
		/// True only when the object has an active XPlayerRiposte. A null object logs an error and
		/// returns false.
		/// </summary>
		private bool HasRiposteActive(GameObject actorGO)
		{
			if(actorGO == null)
			{
				Debug.LogErrorFormat(gameObject, "PlayerKill::HasRiposteActive - Null GO supplied!");
				return false;
			}

			XPlayerRiposte playerRiposte = actorGO.GetComponentForType<XPlayerRiposte>();

			if(playerRiposte != null && playerRiposte.IsActive)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Acts only on an active riposte, stopping it through CharacterAbilities with the second
		/// argument true. A failure is logged and nothing is returned to the caller.
		/// </summary>
		private void StopRiposteAbility(GameObject actorGO)
		{
			if(actorGO == null)
			{
				Debug.LogError("PlayerKill::StopRiposteAbility - Null GameObject passed in.");
				return;
			}

			XPlayerRiposte playerRiposte = actorGO.GetComponentForType<XPlayerRiposte>();

			if(playerRiposte != null && playerRiposte.IsActive)
			{
				if(debugRiposte)
				{
					Debug.LogFormat(actorGO, "PlayerKill::StopRiposteAbility - {0}'s Riposte ability is active, stopping.", actorGO.name);
				}

				CharacterAbilities charAbilities = actorGO.GetComponentForType<CharacterAbilities>();

				if(charAbilities != null)
				{
					if(charAbilities.TryStopAbility(playerRiposte, true))
					{
						if(debugRiposte)
						{
							Debug.LogFormat(actorGO, "PlayerKill::StopRiposteAbility - {0}'s Riposte ability stopped successfully.", actorGO.name);
						}
					}
					else
					{
						Debug.LogErrorFormat(actorGO, "PlayerKill::StopRiposteAbility - {0}'s Riposte ability failed to stop!", actorGO.name);
					}
				}
				else
				{
					Debug.LogErrorFormat(actorGO, "PlayerKill::StopRiposteAbility - {0} does not have a CharacterAbilities component?!?", actorGO.name);
				}
			}
		}

		/// <summary>
		/// Acts when IsAttackActive is true. It calls Cancel and asks CharacterAbilities to stop
		/// the ability only if IsActive is still true afterwards. RpcStartAttack passes true to
		/// also end the attack's victim's death. CancelAttack and Riposte pass false because they
		/// deal with the death themselves.
		/// </summary>
		private void StopAttackAbility(GameObject actorGO, bool alsoStopVictimsDeath)
		{
			if(actorGO == null)
			{
				Debug.LogError("PlayerKill::StopAttackAbility - Null GameObject passed in.");
				return;
			}

			XPlayerAttack playerAttack = actorGO.GetComponentForType<XPlayerAttack>();

			if(playerAttack != null && playerAttack.IsAttackActive)
			{
				// The victim's death is stopped before Cancel, while playerAttack.Victim still
				// names the current target.
				if (alsoStopVictimsDeath && playerAttack.Victim != null)
				{
					StopDeathAbility(playerAttack.Victim);
				}

				playerAttack.Cancel();
				
				if(playerAttack.IsActive)
				{
					CharacterAbilities charAbilities = actorGO.GetComponentForType<CharacterAbilities>();

					if(charAbilities != null)
					{
						if(charAbilities.TryStopAbility(playerAttack, true))
						{
							if(debug)
							{
								Debug.LogFormat(actorGO, "PlayerKill::StopAttackAbility - {0}'s Attack ability stopped successfully.", actorGO.name);
							}
						}
						else
						{
							Debug.LogErrorFormat(actorGO, "PlayerKill::StopAttackAbility - {0}'s Attack ability failed to stop!", actorGO.name);
						}
					}
					else
					{
						Debug.LogErrorFormat(actorGO, "PlayerKill::StopAttackAbility - {0} does not have a CharacterAbilities component?!?", actorGO.name);
					}
				}
			}
		}

		/// <summary>
		/// Cancels an active XAttackDeath and stops it through CharacterAbilities. The actor's
		/// DeathPendingKillerID is cleared only after a successful stop. A missing death ability
		/// logs a warning, and an inactive one is only logged when debug is on.
		/// </summary>
		private void StopDeathAbility(GameObject actorGO)
		{
			if(actorGO == null)
			{
				Debug.LogError("PlayerKill::StopDeathAbility - Null GameObject passed in.");
				return;
			}

			if(debug)
			{
				Debug.LogFormat(actorGO, "PlayerKill::StopDeathAbility - Will try to stop death of {0}", actorGO.name);
			}

			XAttackDeath deathAbility = actorGO.GetComponentForType<XAttackDeath>();

			if(deathAbility != null)
			{
				if(deathAbility.IsActive)
				{
					deathAbility.Cancel();

					CharacterAbilities charAbilities = actorGO.GetComponentForType<CharacterAbilities>();

					if(charAbilities != null)
					{
						if(charAbilities.TryStopAbility(deathAbility, true))
						{
							if(debug)
							{
								Debug.LogFormat(actorGO, "PlayerKill::StopDeathAbility - {0}'s Death ability stopped successfully.", actorGO.name);
							}
							
							XActor actor = actorGO.GetComponentForType<XActor>();
							// Unity's bool conversion is false for a missing or destroyed
							// component, so the reset is skipped in that case.
							if((bool)actor)
							{
								actor.DeathPendingKillerID = 0;
							}
						}
						else
						{
							Debug.LogErrorFormat(actorGO, "PlayerKill::StopDeathAbility - {0}'s Death ability failed to stop!", actorGO.name);
						}
					}
					else
					{
						Debug.LogErrorFormat(actorGO, "PlayerKill::StopDeathAbility - {0} does not have a CharacterAbilities component?!?", actorGO.name);
					}
				}
				else if(debug)
				{
					Debug.LogFormat(actorGO, "PlayerKill::StopDeathAbility - {0}'s Death ability was not active.", actorGO.name);
				}
			}
			else
			{
				Debug.LogWarningFormat(actorGO, "PlayerKill::StopDeathAbility - {0} had no AttackDeath ability?", actorGO.name);
			}
		}
	}
}
