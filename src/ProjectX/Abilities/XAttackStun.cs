namespace ProjectX.Abilities
{
	using System.Collections;
	using UnityEngine;
	using UnityEngine.Networking;

	using Opsive.ThirdPersonController;

	using SELDELOR.Utils;
	using ProjectX.CoreGameLoop;
	using ProjectX.EventSystem;
	using ProjectX.Networking;
	using ProjectX.Player;
	using ProjectX.Weapons;

	/// <summary>
	/// This ability is the Stumble Backwards when you are Attacked
	/// </summary>
	public class XAttackStun : CharacterAbility
	{
		public bool debug = false;
		public bool debugAttack = false;
		private WeaponType attackerWeaponType;		// the type of attackingWeapon (NONE=bullet)

		private IEnumerator waitForAnimCR;
		private Coroutine screenShakeAfterDelayCR;

		private bool isRiposteAttack				= false;   // is attack a Riposte (Execution) or a regular attack

		public GameObject Attacker					{ get { return attacker; } }
		public uint AttackerPlayerID				{ get { return attackerPlayerID; } }    // Attacker Player uNet Network ID (for syncVar test)

		// private cache..
		private GameObject attacker					= null;                                 // to teleport attacked player towards attacker
		private uint attackerPlayerID				= 0;                                    // Attacker Player uNet Network ID (for syncVar test)
		private XPlayer _player;

		private XPlayer Player
		{
			get
			{
				if (_player == null)
				{
					_player = Utility.GetComponentForType<XPlayer>(this.gameObject);
				}
				return _player;
			}
		}

		protected override void AbilityStarted()
		{
			if (debug) { DebugLog.Log(this, "Started"); }
			base.AbilityStarted();

			Enable(true);
		}

		protected override void AbilityStopped()
		{
			if (debug) { DebugLog.Log(this, "Stopped"); }
			base.AbilityStopped();

			Enable(false);
		}

		void Enable(bool bEnable)
		{
			if (debug) { DebugLog.Log(this, string.Format("Enable: {0}", bEnable )); }

			if (bEnable)
			{
				// massive hack - to OnXOtherPlayerDamaged in PlayerEffects
				uint id = 0;
				if( this.Player != null)
				{
					// The player's own network ID is sent with the Attacked event; it stays 0 when
					// there is no XPlayer.
					id = this.Player.netId.Value;
				}
				// send local event
				EventHandler.ExecuteEvent<uint>(m_GameObject, Events.GetEventIDString(EventID.Attacked), id);

				// detetermine correct states for animatinos
				m_AnimatorMonitor.DetermineStates();

				// Only need to update the local string
				// clear out interaction string
				if (this.Player != null && this.Player.isLocalPlayer)
				{
					EventHandler.ExecuteEvent<string,string>(Events.GetEventIDString(EventID.InteractionChange),null,null);
				}
					
				// Face attacker
				TurnToFaceAttacker();

				// Wait until animation length
				WaitForAnimation();

				// ShakeScreen
				StunScreenShake();
			}
			else
			{
				if (debugAttack)
				{
					DebugLog.Log(this, string.Format("Disabling XAttackStun - attackerPlayerID: {0}", attackerPlayerID));
				}

				// Attacker, ID and riposte flag are reset on every stop so the next stun cannot
				// reuse stale data.
				attacker = null;
				attackerPlayerID = 0;
				SetRiposte( false );

				// Should not be reached (coroutine returns on this, incase the coroutine is still active we reet..
				if ( waitForAnimCR != null)
				{
					StopCoroutine(waitForAnimCR);
					waitForAnimCR = null;
				}

				if (screenShakeAfterDelayCR != null)
				{
					StopCoroutine(screenShakeAfterDelayCR);
					screenShakeAfterDelayCR = null;
				}
			}
		}

		void WaitForAnimation()
		{
			// For a riposte the riposte animation plays first, so its length is added; for example
			// a 1.2 s stun plus a 0.8 s riposte waits 2.0 s.
			float animTime = WeaponManager.Instance.GetStunAnimLenth();
			if( isRiposteAttack)
			{
				animTime += WeaponManager.Instance.GetRiposteAnimLenth();
			}

			// With a zero or negative length no wait runs, so AnimComplete is never called and the
			// ability is not stopped from here.
			if (animTime > 0f) 
			{
				// and start again
				if (waitForAnimCR != null)
				{
					StopCoroutine(waitForAnimCR);
				}
				waitForAnimCR = WaitForAnimation(animTime);

				StartCoroutine(waitForAnimCR);
			}
			else
			{
				if (debug) { DebugLog.LogWarning(this, "animTime is zero!"); }
			}
		}

		// Shake the screen if the stun (and potentially riposte) animation has a ScreenShake
		void StunScreenShake()
		{
			// get the screen shake data from the weapon
			WeaponScreenShake shakeData = WeaponManager.Instance.GetStunScreenShake();
			if (shakeData != null)
			{
				// stop any other screen shake coroutine that could be running
				if(screenShakeAfterDelayCR != null)
				{
					StopCoroutine(screenShakeAfterDelayCR);
				}

				// start a wait for delay coroutine
				float waitTime = shakeData.StartTime;
				// The shake start time is measured from the stun animation, so a preceding riposte
				// pushes it back by the riposte length.
				if (isRiposteAttack)
				{
					// add in the time for the riposte animation
					waitTime += WeaponManager.Instance.GetRiposteAnimLenth();
				}

				screenShakeAfterDelayCR = StartCoroutine(ScreenShakeAfterDelay( waitTime, shakeData.Duration ));
			}
		}

		// wait for stun (plus potentially riposte) animation then send event to shake screen
		IEnumerator ScreenShakeAfterDelay( float waitTime, float shakeTime )
		{
			yield return new WaitForSeconds( waitTime );

			EventHandler.ExecuteEvent<float>(
				this.gameObject,
				Events.GetEventIDString(EventID.ShakeScreen),
				shakeTime);

			// mark as ended
			screenShakeAfterDelayCR = null;
		}

		// Wait to play out the animation, then complete the stun
		IEnumerator WaitForAnimation( float waitTime )
		{
			if (debug) { DebugLog.Log(this, string.Format("Waiting For Animation for {0} secs", waitTime)); }

			m_AnimatorMonitor.DetermineStates();

			yield return new WaitForSeconds(waitTime);
			AnimComplete();
			// The handle is cleared after AnimComplete, which may already have stopped the ability
			// and nulled it in Enable.
			waitForAnimCR = null;
		}
		

		/// <summary>
		/// Makes the character face the Attacker (so the wrong way when attacked from behind)
		/// NOTE!! Cannot use XPlayerController.OnAimStart if you want this, as it'll correct this.
		/// </summary>
		void TurnToFaceAttacker()
		{
			if( attacker != null)
			{
				if (debug) { DebugLog.Log(this, "Turn To Face Attacker"); }

				// Only the yaw is kept after LookAt, so a player hit from behind spins round to
				// face the attacker.
				this.transform.LookAt(attacker.transform.position, Vector3.up);
					
				// don't pitch player
				Vector3 rot = this.transform.rotation.eulerAngles;
				rot.x = 0;
				this.transform.rotation = Quaternion.Euler(rot);
			}
		}

		public override bool Move() { return false; }       // Allow Ability to Move?

		/// <summary>
		/// used by AnimatorMonitor to determine which state we should be using after this ability stops..
		/// </summary>
		/// <param name="layer"></param>
		/// <returns></returns>
		public override string GetDestinationState( int layer)
		{
			// Only the base layer gets a destination state; the riposte victim state replaces the
			// normal stun state within the same stun animation.
			if (layer == m_AnimatorMonitor.BaseLayerIndex)
			{
				if( isRiposteAttack)
				{
					return string.Format("{0}.{1}", WeaponManager.Instance.GetStunAnim(), WeaponManager.Instance.GetRiposteVictimAnim() );
				}
				else
				{
					return string.Format("{0}.{1}", WeaponManager.Instance.GetStunAnim(), animStateName);
				}
			}
			return string.Empty;
		}

		// Animation Complete - return control to player
		void AnimComplete()
		{
			if (debug) {  DebugLog.Log(this, "Anim Complete"); }

			// create data to send
			NetworkIdentity victimIdentity = Utility.GetComponentForType<NetworkIdentity>(this.gameObject);
			if (victimIdentity != null)
			{
				// Stun data is only sent when the attacker was found; otherwise the stun ends
				// without a report.
				if (attacker)
				{
					NetworkIdentity attackerIdentity = Utility.GetComponentForType<NetworkIdentity>(attacker);
					if (attackerIdentity != null)
					{
						// generate stun kill data
						KillData stunKillData = GameManager.GenerateKillData(attackerIdentity, victimIdentity, attackerWeaponType, null);

						// tell the server that the player has been stunned
						EventHandler.ExecuteEvent<KillData>(this.gameObject, Events.GetEventIDString(EventID.Stun), stunKillData);
					}
				}
				else
				{
					DebugLog.LogError(this, "XAttackStun::AnimComplete - Attacker is Invalid!");
				}
			}
			else
			{
				Debug.LogErrorFormat(this.gameObject, "XAttackStun::AnimComplete - {0} does not have a NetworkIdentity component?", this.name);
			}

			// end ability
			if( this.CharacterAbilities != null)
			{
				// The ability is stopped even when no stun was reported, so the player always
				// regains control.
				this.CharacterAbilities.TryStopAbility(this, true);
			}
		}

		/// <summary>
		/// Set the attacker for the stun
		/// </summary>
		/// <param name="attackerID"></param>
		/// <param name="weaponType"></param>
		public void SetAttacker( NetworkInstanceId attackerID, WeaponType weaponType)
		{
			if( debugAttack)
			{
				DebugLog.Log(this, string.Format("Attacker: {0}, Weapon: {1}", attackerID.Value, weaponType ));
			}

			// The attacker may not exist locally yet; the ID is still cached below so the value is
			// kept even when the lookup fails.
			attacker = UNetManager.Instance.FindLocalObject(attackerID);
			if (attacker == null)
			{
				DebugLog.LogError(this, string.Format("Attacker Not Found! - ID: {0}", attackerID.ToString()));
			}

			attackerPlayerID = attackerID.Value;            // Cache for sync Var test
			attackerWeaponType = weaponType;
		}

		public void SetRiposte( bool bEnable )
		{
			isRiposteAttack = bEnable;

			if (debug)
			{
				DebugLog.Log(this, string.Format("isRiposteAttack: {0}", bEnable));
			}
		}
	}
}
