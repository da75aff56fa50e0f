using UnityEngine;
using SELDELOR.Utils;
using UnityEngine.Networking;
using ProjectX.Abilities;
using ProjectX.Characters;
using ProjectX.CoreGameLoop;
using Opsive.ThirdPersonController;
using ServerConfigList;

namespace ProjectX.Player
{
	public partial class PlayerKill : NetworkBehaviour
	{
		/// <summary>
		/// The server's check of an attack, which also starts it on the server when it is allowed.
		/// Refused: an unknown attacker or victim, attacking oneself, a dead or arrested attacker or
		/// victim, a victim already being killed by someone else, an attacker whose own death is
		/// pending. A victim with its riposte up counters instead: the victim's attack on the attacker
		/// is started and usedRiposte is set. An innocent victim (an NPC, or a player who is neither
		/// the attacker's quarry nor hunter while a round runs) is refused with doFailedAttack unless
		/// innocent kills are allowed. Attacking one's hunter (who is not also one's quarry) is a stun.
		/// </summary>
		[Server]
		bool ServerTryStartAttack(NetworkInstanceId attackerID, NetworkInstanceId victimID, AttackDirectionState attackDir, Vector3 attackPos, Quaternion attackRot, out bool usedRiposte, out bool doFailedAttack, out bool doStunAttack)
		{
			usedRiposte = false;
			doFailedAttack = false;
			doStunAttack = false;

			XPlayer attacker = null;
			XActor victim = null;

			// get attacker and victim objects
			if(!GetAttackerAndVictim(attackerID.Value, victimID.Value, out attacker, out victim))
			{
				return false;
			}

			if(attacker.gameObject == victim.gameObject)
			{
				if(debug)
				{
					DebugLog.Log(this, string.Format("ServerTryStartAttack - {0} can't attack themselves.", attackerID.Value));
				}

				return false;
			}

			if(!attacker.IsAlive || !victim.IsAlive)
			{
				if(debug)
				{
					DebugLog.Log(this, string.Format("ServerTryStartAttack - Attacker alive: {0}, Victim alive: {1}", attacker.IsAlive, victim.IsAlive));
				}

				return false;
			}

			if(IsArrested(attacker.gameObject) || IsArrested(victim.gameObject))
			{
				if(debug)
				{
					DebugLog.Log(this, "ServerTryStartAttack - Attacker or Victim is arrested.");
				}

				return false;
			}

			//Someone else is already killing the victim, or someone is already killing the attacker.
			uint victimPendingKillerID = victim.DeathPendingKillerID;
			if((victimPendingKillerID != 0 && victimPendingKillerID != attackerID.Value) || attacker.DeathPendingKillerID != 0)
			{
				if(debug)
				{
					DebugLog.Log(this, string.Format("ServerTryStartAttack - Death pending - Victim's killer: {0}, Attacker's killer: {1}", victimPendingKillerID, attacker.DeathPendingKillerID));
				}

				return false;
			}

			QuarryManager quarryMngr = null;
			if(GameManager.Instance != null)
			{
				quarryMngr = GameManager.Instance.QuarryManager;
			}

			XPlayer victimPlayer = victim as XPlayer;

			//The victim's riposte counters the attack: the victim attacks the attacker instead.
			if(HasRiposteActive(victim.gameObject))
			{
				usedRiposte = true;

				//Countering one's hunter is a stun.
				if(quarryMngr != null && victimPlayer != null)
				{
					doStunAttack = IsVictimHunterOnly(victimID.Value, attackerID.Value);
				}

				if(debugRiposte)
				{
					DebugLog.Log(this, string.Format("ServerTryStartAttack - {0} ripostes {1}, Stun: {2}", victimID.Value, attackerID.Value, doStunAttack));
				}

				StopRiposteAbility(attacker.gameObject);
				StopRiposteAbility(victim.gameObject);
				StopAttackAbility(attacker.gameObject, false);
				StopDeathAbility(victim.gameObject);

				if(StartAttack(victimID, attackerID, attackDir, attackPos, attackRot, true, doStunAttack))
				{
					return true;
				}

				if(debugRiposte)
				{
					DebugLog.LogError(this, string.Format("ServerTryStartAttack - Server failed to start riposte attack on {0}", victim.name));
				}

				XPlayerAttack victimPlayerAttack = victim.gameObject.GetComponentForType<XPlayerAttack>();
				if(victimPlayerAttack != null)
				{
					victimPlayerAttack.Cancel();
				}

				return false;
			}

			if(IsInnocentVictim(attacker, victim, quarryMngr) && !allowInnocentKills)
			{
				if(debug)
				{
					DebugLog.Log(this, string.Format("ServerTryStartAttack - {0} is innocent, {1} fails the attack.", victimID.Value, attackerID.Value));
				}

				doFailedAttack = true;
				return false;
			}

			if(quarryMngr != null && victimPlayer != null)
			{
				doStunAttack = IsVictimHunterOnly(attackerID.Value, victimID.Value);
			}

			return StartAttack(attackerID, victimID, attackDir, attackPos, attackRot, false, doStunAttack);
		}

		//Innocent: an NPC, or - while a round with quarries runs - a player who is neither the attacker's quarry nor hunter.
		private bool IsInnocentVictim(XPlayer attacker, XActor victim, QuarryManager quarryMngr)
		{
			XPlayer victimPlayer = victim as XPlayer;

			//Every kill of an NPC is innocent.
			if(victimPlayer == null)
			{
				return true;
			}

			if(quarryMngr == null)
			{
				return false;
			}

			//With no quarries any kill counts as a quarry kill.
			if(ServerConfigManager.Instance != null && ServerConfigManager.Instance.CurrentServerConfig != null && ServerConfigManager.Instance.CurrentServerConfig.NumberOfQuarries == 0)
			{
				return false;
			}

			return !quarryMngr.IsQuarryForPlayer(attacker.PlayerID, victimPlayer.PlayerID)
				&& !quarryMngr.IsHunterForPlayer(attacker.PlayerID, victimPlayer.PlayerID);
		}

		private bool IsArrested(GameObject actorGO)
		{
			Arrested arrested = actorGO.GetComponentForType<Arrested>();

			return arrested != null && arrested.IsActive;
		}
	}
}
