/*
 * Plays a flash throw that takes effect after a delay: starting the ability schedules
 * ImpactAfterDelay, which after throwDownTime seconds turns on the effects, starts a FlashBang
 * environment event on the server and posts the throw sound. Stopping, disabling or being attacked
 * cancels a pending impact. Start and stop raise FlashAbilityStarted and FlashAbilityStopped on
 * this gameObject, which XDisguise uses to hold its disguise during the throw.
 */
using System;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using System.Collections;
using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using Events = ProjectX.EventSystem.Events;
using UnityEngine;

namespace ProjectX.Abilities
{
	public class XFlash : LoadoutAbility
	{				
		/// <summary>
		/// Clamped in OnEnable to stay below ActiveDuration.
		/// </summary>
		[Tooltip("how long after enabling the ability does it have an impact")]
		[SerializeField]
		private float throwDownTime = 0.8f;
		/// <summary>
		/// Sound event id posted at impact; zero means no sound.
		/// </summary>
		[SerializeField]
		[InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
		private uint throwDownSound;
		
		/// <summary>
		/// The pending impact coroutine; null when none is waiting or after it has run.
		/// </summary>
		private IEnumerator impactAfterDelayCR = null;

		
		public XFlash() 
		{

		}

		public override LoadoutAbilityType AbilityType
		{
			get { return LoadoutAbilityType.Flash; }
		}


		protected override void OnEnable()
		{
			// For example ActiveDuration 0.5 and throwDownTime 0.8 gives max(0, 0.4) = 0.4; a
			// duration under 0.1 clamps the delay to 0.
			if( this.throwDownTime > this.ActiveDuration )
			{
				if( this.debug )
				{
					Debug.Log( "throwDownTime must be less than the ActiveDuration" );
				}
				this.throwDownTime = Mathf.Max( 0f, this.ActiveDuration - 0.1f );
			}
			
			EventHandler.RegisterEvent<uint>( this.gameObject, Events.GetEventIDString(EventID.Attacked), OnAttacked );

			base.OnEnable();
		}


		protected override void OnDisable()
		{
			if( impactAfterDelayCR != null )
			{
				StopCoroutine( impactAfterDelayCR );
				impactAfterDelayCR = null;
			}

			EventHandler.UnregisterEvent<uint>( this.gameObject, Events.GetEventIDString(EventID.Attacked), OnAttacked );

			base.OnDisable();
		}
		
		
		public override bool Move()
		{
			return false;
		}


		public override bool CanBeInterrupted()
		{
			return true;
		}
		
		
		protected override void AbilityStarted()
		{
			base.AbilityStarted();
			
			// The impact runs when effects are not limited to the local side, or when this side
			// has control; any earlier pending impact is stopped first so only one runs.
			if( !UserVFXLocalOnly || ( this.CharacterAbilities != null && this.CharacterAbilities.HasControl() ) )
			{
				if( impactAfterDelayCR != null )
				{
					StopCoroutine( impactAfterDelayCR );
				}
				impactAfterDelayCR = ImpactAfterDelay( this.throwDownTime );
				StartCoroutine( impactAfterDelayCR );
			}
			
			EventHandler.ExecuteEvent( this.gameObject, Events.GetEventIDString( ProjectX.EventSystem.EventID.FlashAbilityStarted ) );
		}


		protected override void AbilityStopped()
		{
			base.AbilityStopped();
			
			if( impactAfterDelayCR != null )
			{
				StopCoroutine( impactAfterDelayCR );
				impactAfterDelayCR = null;
			}
			
			EventHandler.ExecuteEvent( this.gameObject, Events.GetEventIDString( ProjectX.EventSystem.EventID.FlashAbilityStopped ) );
		}


		private IEnumerator ImpactAfterDelay( float delay )
		{
			yield return new WaitForSeconds( delay );

			ToggleVFX(true);

			// Only the active server starts the environment event; clients just show effects and
			// play the sound.
			if( UnityEngine.Networking.NetworkServer.active )
			{
				//generate an event so that it gets checked by npcs
				EnvironmentEventGenerator eventGenerator = Utility.GetComponentForType<EnvironmentEventGenerator>(this.gameObject);
				if( eventGenerator != null )
				{
					eventGenerator.StartGeneratingEvent( EnvironmentEventType.FlashBang );
				}
			}

			//play the sound
			if( throwDownSound != 0 )
			{
				AkSoundEngine.PostEvent (throwDownSound, gameObject);
			}

			this.impactAfterDelayCR = null;
		}

		/// <summary>
		/// Being attacked cancels a pending impact without stopping the ability itself.
		/// </summary>
		private void OnAttacked( uint playerID )
		{
			if( impactAfterDelayCR != null )
			{
				StopCoroutine( impactAfterDelayCR );
				impactAfterDelayCR = null;
			}
		}
		
		
		internal override GameStatsManager.RecordedGameActionTypes RecordedGameActionType 
		{
			get
			{
				return GameStatsManager.RecordedGameActionTypes.flash;
			}
		}
	}
}
