/*
 * Disguises a character as a randomly chosen different character type and skin while the ability
 * runs, then restores the saved type and skin when it stops. AbilityStarted and AbilityStopped do
 * the swap only on the side that has control, toggle a Disguised environment event and broadcast
 * the Disguise event with this character's network id. Event handlers registered in OnEnable end
 * the disguise early by setting the inherited interrupted flag on attacks, flashes, death, arrest
 * or full exposure. Flash, pickup and humiliation events set disguiseHeld, which keeps ShouldStop
 * from ending the ability while that action plays out.
 */
using SELDELOR.Utils;
using System;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using Opsive.ThirdPersonController;
using ProjectX.Characters;
using ProjectX.CoreGameLoop;
using ProjectX.EventSystem;
using ProjectX.Player;
using ProjectX.Weapons;
using Events = ProjectX.EventSystem.Events;
using UnityEngine;

namespace ProjectX.Abilities
{
	/// <summary>
	/// currently works for both bots and players
	/// </summary>
	public class XDisguise : LoadoutAbility
	{
		[Tooltip("if the player becomes exposed after enabling disguise then cancel it")]
		[SerializeField]
		private bool cancelDisguiseIfExposed = true;
		
		/// <summary>
		/// Found in Awake; while it is null InternalCanStart refuses to start, so ApplyDisguise and
		/// RemoveDisguise can use it without checks.
		/// </summary>
		private BaseCharacter character = null;
		/// <summary>
		/// Saved by ApplyDisguise before the swap and read back by RemoveDisguise, so a disguise
		/// must be applied before it can be removed correctly.
		/// </summary>
		private CharacterType originalArchetype;
		private int originalSkin = 0;

		/// <summary>
		/// True while a flash, pickup or humiliation is under way; ShouldStop then returns false so
		/// the disguise is not stopped midway through that action.
		/// </summary>
		private bool disguiseHeld = false;
		
		/// <summary>
		/// Lazily filled by Player; stays null on characters without an XPlayer, in which case the
		/// lookup is repeated on each access.
		/// </summary>
		private XPlayer _player = null;
		
		
		public XDisguise ()
		{

		}

		public override LoadoutAbilityType AbilityType
		{
			get { return LoadoutAbilityType.Disguise; }
		}


		private XPlayer Player
		{
			get
			{
				if( _player == null )
				{
					_player = Utility.GetComponentForType<XPlayer>(this.gameObject);
				}
				return _player;
			}
		}


		protected override void Awake()
		{
			base.Awake();
			
			// Without a BaseCharacter the error is logged and the ability stays unusable, because
			// InternalCanStart checks this field.
			this.character = Utility.GetComponentForType<BaseCharacter>( gameObject );
			if( this.character == null )
			{
				Debug.LogErrorFormat( this.gameObject, "XDisguise::Awake - {0} cannot use the XDisguise ability as it has no BaseCharacter component.", this.name );
				return;
			}
		}
		
		
		protected override void OnEnable()
		{
			base.OnEnable();
			
			// Handlers passed a gameObject only hear events raised on this character; the uint
			// ones registered without it are global and compare the id argument themselves.
			EventHandler.RegisterEvent( gameObject, Events.GetEventIDString(EventID.FlashVictimAbilityStarted), OnFlashVictimAbilityStarted );
			EventHandler.RegisterEvent( gameObject, Events.GetEventIDString(EventID.AttackStarted), OnAttackStarted );
			EventHandler.RegisterEvent<uint>( Events.GetEventIDString(EventID.FailedAttackStart), OnStartFailedAttack );
			EventHandler.RegisterEvent<uint>( gameObject, Events.GetEventIDString(EventID.Attacked), OnAttacked );
			
			EventHandler.RegisterEvent<KillData>( gameObject, Events.GetEventIDString(EventID.Die), OnDeath );
			EventHandler.RegisterEvent<uint>( Events.GetEventIDString(EventID.Arrested), OnPlayerArrested );
			EventHandler.RegisterEvent( gameObject, Events.GetEventIDString(EventID.AwaitingArrest), OnArrestWaitStart );
			
			EventHandler.RegisterEvent( gameObject, Events.GetEventIDString(EventID.FlashAbilityStarted), OnFlashAbilityStarted );
			EventHandler.RegisterEvent( gameObject, Events.GetEventIDString(EventID.FlashAbilityStopped), OnFlashAbilityStopped );
			
			EventHandler.RegisterEvent( gameObject, Events.GetEventIDString(EventID.PickupWeaponStarted), OnPickupAbilityStarted );
			EventHandler.RegisterEvent<WeaponSet>( gameObject, Events.GetEventIDString(EventID.PickupWeaponComplete), OnPickupAbilityStopped );
			
			EventHandler.RegisterEvent<uint>( Events.GetEventIDString(EventID.HumiliationStarted), OnHumiliateAbilityStarted );
			EventHandler.RegisterEvent<uint>( Events.GetEventIDString(EventID.HumiliationStopped), OnHumiliateAbilityStopped );
			
			EventHandler.RegisterEvent<float, bool>( Events.GetEventIDString(EventID.ExposureValueChanged), OnExposureValueChanged );
			EventHandler.RegisterEvent<uint, float>( Events.GetEventIDString(EventID.BotExposureValueChanged), OnBotExposureValueChanged );
		}


		protected override void OnDisable()
		{
			// Each registration here must match its OnEnable counterpart in target, event id and
			// type arguments, otherwise the handler stays registered after the component is
			// disabled.
			base.OnDisable();
			
			EventHandler.UnregisterEvent( gameObject, Events.GetEventIDString(EventID.FlashVictimAbilityStarted), OnFlashVictimAbilityStarted );
			EventHandler.UnregisterEvent( gameObject, Events.GetEventIDString(EventID.AttackStarted), OnAttackStarted );
			EventHandler.UnregisterEvent<uint>( Events.GetEventIDString(EventID.FailedAttackStart), OnStartFailedAttack );
			EventHandler.UnregisterEvent<uint>( gameObject, Events.GetEventIDString(EventID.Attacked), OnAttacked );
			
			EventHandler.UnregisterEvent<KillData>( gameObject, Events.GetEventIDString(EventID.Die), OnDeath );
			EventHandler.UnregisterEvent<uint>( Events.GetEventIDString(EventID.Arrested), OnPlayerArrested );
			EventHandler.UnregisterEvent( gameObject, Events.GetEventIDString(EventID.AwaitingArrest), OnArrestWaitStart );
			
			EventHandler.UnregisterEvent( gameObject, Events.GetEventIDString(EventID.FlashAbilityStarted), OnFlashAbilityStarted );
			EventHandler.UnregisterEvent( gameObject, Events.GetEventIDString(EventID.FlashAbilityStopped), OnFlashAbilityStopped );
			
			EventHandler.UnregisterEvent( gameObject, Events.GetEventIDString(EventID.PickupWeaponStarted), OnPickupAbilityStarted );
			EventHandler.UnregisterEvent<WeaponSet>( gameObject, Events.GetEventIDString(EventID.PickupWeaponComplete), OnPickupAbilityStopped );
			
			EventHandler.UnregisterEvent<uint>( Events.GetEventIDString(EventID.HumiliationStarted), OnHumiliateAbilityStarted );
			EventHandler.UnregisterEvent<uint>( Events.GetEventIDString(EventID.HumiliationStopped), OnHumiliateAbilityStopped );

			EventHandler.UnregisterEvent<float, bool>( Events.GetEventIDString(EventID.ExposureValueChanged), OnExposureValueChanged );
			EventHandler.UnregisterEvent<uint, float>( Events.GetEventIDString(EventID.BotExposureValueChanged), OnBotExposureValueChanged );
		}
		
		
		public override bool CanBeInterrupted()
		{
			return true;
		}


		public override bool CanBeInterruptedLocal()
		{
			return true;
		}


		public override bool IsConcurrentAbility()
		{
			return true;
		}


		protected override bool InternalCanStart()
		{
			if( this.character == null )
				return false;

			return base.InternalCanStart();
		}


		public override bool HasAnimatorControl()
		{
			return false;
		}


		protected override void AbilityStarted()
		{
			base.AbilityStarted();
			
			// Cleared on each start so a hold flag left from an earlier activation cannot block
			// ShouldStop.
			disguiseHeld = false;

			// disguise
			if( this.CharacterAbilities != null && 
				this.CharacterAbilities.HasControl() )
			{
				// Only the side with control swaps the character; other copies still run the event
				// generator and broadcast below.
				ApplyDisguise();
			}

			// generate an environment event in range to alert guards
			EnvironmentEventGenerator eventGenerator = Utility.GetComponentForType<EnvironmentEventGenerator>(this.gameObject);
			if( eventGenerator != null )
			{
				eventGenerator.StartGeneratingEvent( EnvironmentEventType.Disguised );
			}
			
			if( CharacterAbilities != null )
			{
				// Listeners receive this character's network id and true on start; AbilityStopped
				// sends the same id with false.
				EventHandler.ExecuteEvent<uint, bool>( ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.Disguise ), CharacterAbilities.netId.Value, true );
			}
		}


		protected override void AbilityStopped()
		{
			base.AbilityStopped();

			// remove disguise
			if( this.CharacterAbilities != null && 
				this.CharacterAbilities.HasControl() )
			{
				RemoveDisguise();
			}
			
			// stop generating an environment event in range to alert guards
			EnvironmentEventGenerator eventGenerator = Utility.GetComponentForType<EnvironmentEventGenerator>(this.gameObject);
			if( eventGenerator != null )
			{
				eventGenerator.StopGeneratingEvent( EnvironmentEventType.Disguised );
			}
			
			if( CharacterAbilities != null )
			{
				EventHandler.ExecuteEvent<uint, bool>( ProjectX.EventSystem.Events.GetEventIDString( ProjectX.EventSystem.EventID.Disguise ), CharacterAbilities.netId.Value, false );
			}
		}


		private void ApplyDisguise()
		{
			// Must be read before the change below, since the character reports the disguised type
			// and skin afterwards.
			this.originalArchetype = this.character.CharacterType;
			this.originalSkin = this.character.SkinIdx;
			
			// get a random archetype
			CharacterType randomCharacter = GetRandomArchetype();
			// Re-rolls until the type differs from the current one; for example if the original
			// type has value 3, a roll of 3 loops again and a roll of 5 is kept.
			while( randomCharacter == this.originalArchetype )
			{
				// if we get the character we arleady are then re-roll the random character
				randomCharacter = GetRandomArchetype();
			}
			
			// get a skin for this character
			int newSkin = CharacterManager.Instance.GetRandomCharacterSkin(randomCharacter);
			
			if( this.debug )
			{
				Debug.LogFormat( this.gameObject, "XDisguise::ApplyDisguise - {0} applying disguise, changing to {1}, skin {2}.", this.name, randomCharacter.ToString(), newSkin );
			}
			
			// change character, rigid body, anim controller
			if( CharacterAbilities.isLocalPlayer )
			{
				// The local player changes its own character on the client and earns the ability
				// achievement; any other controlled character is changed through the server call.
				this.character.ClientChangeCharacter( randomCharacter, newSkin );

				// player stats
				if( Player != null )
				{
					Player.AbilityAchievement( LoadoutAbilityType.Disguise );
				}
			}
			else
			{				
				this.character.ServerChangeCharacter( randomCharacter, newSkin );
			}
		}


		private void RemoveDisguise()
		{
			if( this.debug )
			{
				Debug.LogFormat( this.gameObject, "XDisguise::RemoveDisguise - {0} removing disguise and returning to be a {1} (skin: {2}).", this.name, this.originalArchetype.ToString(), this.originalSkin );
			}
			
			if( CharacterAbilities.isLocalPlayer ) // can either be a player or a NPC
			{
				// change back to our original character
				this.character.ClientChangeCharacter( this.originalArchetype, this.originalSkin );
			}
			else
			{				
				// change back to our original character
				this.character.ServerChangeCharacter( this.originalArchetype, this.originalSkin );
			}
		}
		
		
		private CharacterType GetRandomArchetype()
		{
			// Unity's integer Random.Range excludes the upper bound, so this yields a value from 1
			// to 8 cast to CharacterType.
			int idx = UnityEngine.Random.Range( 1, 9 );
			return (CharacterType)idx;
		}
		
		
		protected override bool ShouldStop()
		{
			// Holding overrides every stop condition of the base class until the matching stopped
			// event clears the flag.
			if( this.disguiseHeld )
			{
				return false;
			}
			
			return base.ShouldStop();
		}
		
		
		private void OnFlashVictimAbilityStarted()
		{
			if( IsActive )
			{
				// A flash hitting this character ends the disguise.
				abilityInterrupted = true;
			}
		}
		
		
		private void OnAttackStarted()
		{
			if( IsActive )
			{
				if( debug )
				{
					Debug.LogFormat( "XDisguise::OnAttackStarted - {0} started to attack, ending their disguise ability.", this.name );
				}
				abilityInterrupted = true;
			}
		}


		private void OnStartFailedAttack(uint playerID)
		{
			if( IsActive && CharacterAbilities != null )
			{
				// FailedAttackStart is global, so only the attacker whose network id matches this
				// character ends its disguise.
				if( this.CharacterAbilities.netId.Value == playerID )
				{
					if( this.debug )
					{
						Debug.LogFormat( "XDisguise::OnStartFailedAttack - playerID {0} started a failed attack, ending their disguise ability.", playerID );
					}
					abilityInterrupted = true;
				}
			}
		}

		/// <summary>
		/// Registered on this gameObject, so the id argument is not checked.
		/// </summary>
		private void OnAttacked(uint playerID)
		{
			if( IsActive )
			{
				abilityInterrupted = true;
			}
		}


		private void OnDeath( KillData killData )
		{
			if( IsActive )
			{
				abilityInterrupted = true;
			}
		}


		private void OnArrestWaitStart()
		{
			if( IsActive )
			{
				abilityInterrupted = true;
			}
		}
		
		
		private void OnPlayerArrested(uint arrestedPlayerID)
		{
			if( IsActive && CharacterAbilities != null )
			{
				// Arrested is global; only the arrest of this character's network id ends the
				// disguise.
				if( this.CharacterAbilities.netId.Value == arrestedPlayerID )
				{
					abilityInterrupted = true;
				}
			}
		}


		private void OnExposureValueChanged( float newExposureValue, bool lerpToValue )
		{
			if( IsActive )
			{
				if( cancelDisguiseIfExposed )
				{
					// An exposure value of 100 or more counts as fully exposed; lower values leave
					// the disguise active.
					if( newExposureValue >= 100f )
					{
						abilityInterrupted = true;
					}
				}
			}
		}


		private void OnBotExposureValueChanged( uint playerID, float newExposureValue )
		{
			if( IsActive )
			{
				if( cancelDisguiseIfExposed )
				{
					if( newExposureValue >= 100f )
					{
						// Bot exposure is global and keyed by XPlayer.PlayerID rather than the
						// network id, so characters without an XPlayer never match.
						XPlayer xPlayer = Utility.GetComponentForType<XPlayer>(this.gameObject);
						if( xPlayer != null )
						{
							if( xPlayer.PlayerID == playerID )
							{
								abilityInterrupted = true;
							}
						}
					}
				}
			}
		}


		private void OnFlashAbilityStarted()
		{
			if( IsActive )
			{
				// character is holding the flash out in front of them
				disguiseHeld = true;
			}
		}


		private void OnFlashAbilityStopped()
		{
			// Cleared even when inactive so a hold set during one activation cannot outlive the
			// action that set it.
			disguiseHeld = false;
		}


		private void OnPickupAbilityStarted()
		{
			if( IsActive )
			{
				// character is bending down to pick up the weapon
				disguiseHeld = true;
			}
		}


		private void OnPickupAbilityStopped( WeaponSet weaponSet )
		{
			disguiseHeld = false;
		}


		private void OnHumiliateAbilityStarted( uint playerID )
		{
			if( CharacterAbilities != null )
			{
				// Humiliation events are global, so only the event for this character's network id
				// sets or clears the hold.
				if( CharacterAbilities.netId.Value == playerID )
				{
					if( IsActive )
					{
						disguiseHeld = true;
					}
				}
			}
		}


		private void OnHumiliateAbilityStopped( uint playerID )
		{
			if( CharacterAbilities != null )
			{
				if( CharacterAbilities.netId.Value == playerID )
				{
					disguiseHeld = false;
				}
			}
		}
		
		
		internal override GameStatsManager.RecordedGameActionTypes RecordedGameActionType 
		{
			get
			{
				return GameStatsManager.RecordedGameActionTypes.disguise;
			}
		}
	}
}
