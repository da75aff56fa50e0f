using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.Abilities;
using ProjectX.Data;

namespace ProjectX.UI.HUD
{
	/// <summary>
	/// HUD class to display a loadout ability
	/// </summary>
    public class LoadoutAbilityHUD : MonoBehaviour
    {
		#region Inspector Fields		
		[Header("General")]
		[SerializeField,
		Tooltip("What loadout ability number this HUD element represents. Starts at 1.")]
		private int loadoutAbilityNum = 1;
		
		public bool debug;

		[Header("Visuals")]
		[SerializeField] private Image[] cardImages;

		[Header("Text")]
        [SerializeField,Tooltip("Localize component for the ability name text")] private Localize abilityName;
		[SerializeField, Tooltip("Localize component for the ability key")] private Localize abilityKey;
		[SerializeField, Tooltip("TextMesh component for the cooldown timer")] private TextMeshProUGUI cooldownText;

		[Header("Audio")]
		[InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
		[SerializeField] private uint abilityReadySound;
		[InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
		[SerializeField] private uint abilityActivateSound;
		[InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
		[SerializeField] private uint abilityErrorSound;

		[Header("Animations")]
		[Tooltip("Animator for this HUD element")]
	    [SerializeField] private Animator animator;							
		[SerializeField] private string usableAnim = "HUD_Ability_Guard";
		[SerializeField] private string notUsableAnim = "HUD_Ability_Card_Disabled";
		[SerializeField] private string cooldownAnim = "HUD_Ability_Card_CoolDown";
		[SerializeField] private string cooldownEndedAnim = "HUD_Ability_Card_CoolDown_Return";
		[SerializeField] private string activeAnim = "HUD_Ability_Card_InUse";
		[SerializeField, Tooltip("The anim to play during the final moments of the active time. See activeEndingAnimTime.")] private string activeEndingAnim = "HUD_Ability_Card_InUse_Fast";
		[SerializeField, Tooltip("If the cooldown time remaining is less than the time defined here (in seconds), the fast version of the animation will play.")] private float activeEndingAnimTime = 3f;
		[SerializeField] private string cantUseAnim = "HUD_Ability_Card_CantUse";
		[SerializeField] private string cantUseCooldowmAnim = "HUD_Ability_Card_CantUse_CoolDown";
		[SerializeField] private string activateRequestedAnim = "HUD_Ability_Card_UseRequested";
		#endregion
		
		#region Private Fields
        private LoadoutAbilityType abilityType;
        private enum AbilityState { None, Usable, NotUsable, CoolingDown, Activated, ActivateRequested, Total };
        private AbilityState currentState;
        private AbilityState lastState;
        private float cooldownEndTime = -1;
        private float activeDuration = 1f;
        private Coroutine cooldownCR;
        private Coroutine activeCR;
        private bool activateRequested;
        private bool canBeUsed;
        private bool isActivated;
        private string targetAnimatorState;
		#endregion

		#region MonoBehaviour callbacks
		private void Awake()
        {
            // Registered in Awake and unregistered only in OnDestroy, so a disabled card still
            // tracks ability events and shows current data when enabled again.
            RegisterEvents();           
        }

        private void OnEnable()
        {
			// Forced so the card's animation is replayed whenever the object becomes active, even
			// if the computed state has not changed.
			UpdateState(true);
        }

        private void OnDestroy()
        {
            if (cooldownCR != null)
            {
                StopCoroutine(cooldownCR);
                cooldownCR = null;
            }

            UnregisterEvents();
        }

        private void Update()
        {
            // Update animator state on main thread
			if(targetAnimatorState != null)				
			{
				if (debug)
					Debug.LogFormat("LoadoutAbilityHUD::Update - state of {0} HUD element changing to {1}.", abilityType.ToString(), targetAnimatorState);
				
				// Play is called with a state name from the inspector fields, so each name must
				// match a state in this animator.
				animator.Play(targetAnimatorState);
				// Cleared so the same state is not restarted every frame.
				targetAnimatorState = null;
			}
        }
		#endregion
		
		#region Event Handling
		/// <summary>
		/// Register for events we are concerned about
		/// </summary>
        private void RegisterEvents()
        {
	        EventHandler.RegisterEvent<int, LoadoutAbilityType, float>(Events.GetEventIDString(EventID.SetLoadoutAbility), OnSetLoadoutAbility);
	        
	        EventHandler.RegisterEvent<LoadoutAbilityType, bool>(Events.GetEventIDString(EventID.AbilityCanUseChanged), OnAbilityCanUseChanged);
            EventHandler.RegisterEvent<LoadoutAbilityType, bool>(Events.GetEventIDString(EventID.AbilityActivatedChanged), OnAbilityActivatedChanged);
            EventHandler.RegisterEvent<LoadoutAbilityType, float>(Events.GetEventIDString(EventID.AbilityCooldownChanged), OnAbilityCooldownChanged);

            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.SettingsUpdateControls), OnSettingsUpdateControls);

            EventHandler.RegisterEvent<LoadoutAbilityType>(Events.GetEventIDString(EventID.AbilityUseFailed), OnAbilityUseFailed);
            EventHandler.RegisterEvent<LoadoutAbilityType>(Events.GetEventIDString(EventID.AbilityActivateRequested), OnAbilityActivateRequested);
            EventHandler.RegisterEvent<LoadoutAbilityType>(Events.GetEventIDString(EventID.AbilityActivateDenied), OnAbilityActivateDenied);
            
            EventHandler.RegisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
        }

        /// <summary>
        /// Unregister events on destroy
        /// </summary>
        private void UnregisterEvents()
        {
            EventHandler.UnregisterEvent<int, LoadoutAbilityType, float>(Events.GetEventIDString(EventID.SetLoadoutAbility), OnSetLoadoutAbility);
            
            EventHandler.UnregisterEvent<LoadoutAbilityType, bool>(Events.GetEventIDString(EventID.AbilityCanUseChanged), OnAbilityCanUseChanged);
            EventHandler.UnregisterEvent<LoadoutAbilityType, bool>(Events.GetEventIDString(EventID.AbilityActivatedChanged), OnAbilityActivatedChanged);
            EventHandler.UnregisterEvent<LoadoutAbilityType, float>(Events.GetEventIDString(EventID.AbilityCooldownChanged), OnAbilityCooldownChanged);
            
            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.SettingsUpdateControls), OnSettingsUpdateControls);

            EventHandler.UnregisterEvent<LoadoutAbilityType>(Events.GetEventIDString(EventID.AbilityUseFailed), OnAbilityUseFailed);
            EventHandler.UnregisterEvent<LoadoutAbilityType>(Events.GetEventIDString(EventID.AbilityActivateRequested), OnAbilityActivateRequested);
            EventHandler.UnregisterEvent<LoadoutAbilityType>(Events.GetEventIDString(EventID.AbilityActivateDenied), OnAbilityActivateDenied);

            EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.GameEnd), OnGameEnd);
        }

        /// <summary>
        /// Only the countdown stops; the card stays in its current state and keeps its last
        /// displayed number.
        /// </summary>
        private void OnGameEnd()
        {
	        // Stop updating the cooldown display when the game ends
            if (cooldownCR != null)
            {
                StopCoroutine(cooldownCR);
                cooldownCR = null;
            }
        }

        /// <summary>
        /// Update HUD element given the new LoadoutAbilityType at the given "slot" 
        /// </summary>
        private void OnSetLoadoutAbility(int num, LoadoutAbilityType type, float activeFor)
        {
	        // Every card receives this event; the number identifies the slot, starting at 1.
	        if (loadoutAbilityNum != num)
		        return;
	        
	        abilityType = type;
	        // Set new ability display name here
            abilityName.SetTerm(string.Format("HUD/{0}", abilityType.ToString()));
            activeDuration = activeFor;

            Sprite hudSprite = GameDataManager.Instance.GetAblityHudSprite(type);
            // When no sprite exists for the type, the card keeps its previous image.
            if (hudSprite != null)
            {
	            SetCardSprite(hudSprite);
            }
            
            UpdateState();
        }
        
        private void SetCardSprite(Sprite sprite)
        {
	        for (int i = 0; i < cardImages.Length; i++)
	        {
		        cardImages[i].sprite = sprite;
	        }
        }

        /// <summary>
        /// Listen for ability can use changes
        /// </summary>
        private void OnAbilityCanUseChanged(LoadoutAbilityType type, bool canUse)
        {
	        // Ignore if this is the event is not related to us
            if (abilityType != type)
                return;
            
            canBeUsed = canUse;
            UpdateState();
        }

        /// <summary>
        /// Listen for ability activated changes
        /// </summary>
        private void OnAbilityActivatedChanged(LoadoutAbilityType type, bool activated)
        {
	        // Ignore if this is the event is not related to us
            if (abilityType != type)
                return;

            isActivated = activated;
            // Activation confirms a pending request, so the request flag is cleared; otherwise
            // ActivateRequested would keep priority over Activated.
            if (isActivated)
            {
                activateRequested = false;
            }

            UpdateState();
        }

        /// <summary>
        /// Listen for ability cooldown changes
        /// </summary>
        private void OnAbilityCooldownChanged(LoadoutAbilityType type, float endTime)
        {
	        // Ignore if this is the event is not related to us
            if (abilityType != type)
                return;

            cooldownEndTime = endTime;
            UpdateState();
        }
        
        /// <summary>
        /// Localize ability key text since control bindings may have changed
        /// </summary>
        private void OnSettingsUpdateControls()
        {
            abilityKey.OnLocalize(true);
        }
        
        /// <summary>
        /// Called when an ability fails to activate; play the fail anim and sound
        /// </summary>
        private void OnAbilityUseFailed(LoadoutAbilityType type)
        {
            if (abilityType != type)
                return;
                   
            // Zero and the template event mean no sound is set in the inspector, so nothing is
            // posted.
            if (abilityErrorSound != 0 && abilityErrorSound != AK.EVENTS._TEMPLATE)
            {
                AkSoundEngine.PostEvent(abilityErrorSound, gameObject);
            }

            // Only the NotUsable and CoolingDown states have a failure animation; in other states
            // only the sound plays.
            if (currentState == AbilityState.NotUsable)
            {
                targetAnimatorState = cantUseAnim;
            }
            else if (currentState == AbilityState.CoolingDown)
            {
                targetAnimatorState = cantUseCooldowmAnim;
            }          
        }

        private void OnAbilityActivateRequested(LoadoutAbilityType type)
        {
            if (abilityType != type)
                return;
                   
            activateRequested = true;
            UpdateState();
        }

        /// <summary>
        /// The server refused the request (or never answered), so the request flag is cleared.
        /// </summary>
        private void OnAbilityActivateDenied(LoadoutAbilityType type)
        {
            if (abilityType != type)
                return;
            
            activateRequested = false;
            UpdateState();
        }
        #endregion

        #region State Change Methods
        private void UpdateState(bool forceUpdate = false)
        {
        	// Update state for the HUD card
            AbilityState desiredState = GetDesiredState();
            // forceUpdate re-runs exit and enter for the current state so the animation is
            // replayed, as when the object is re-enabled.
            if (currentState != desiredState || forceUpdate)
            {
                // Exit must run before lastState is overwritten, and lastState must be set before
                // Enter, because EnterState_Usable reads it to decide whether to skip its
                // animation.
                ExitState(currentState);
                lastState = currentState;
                currentState = desiredState;
                if (debug)
	                Debug.LogFormat("AbilityHUD - {0} going from {1} to {2}.", abilityType.ToString(), lastState.ToString(), currentState.ToString());
                EnterState(currentState);
            }
        }

        private AbilityState GetDesiredState()
        {
        	AbilityState state = AbilityState.NotUsable;
        	
            if (activateRequested)
            {
                state = AbilityState.ActivateRequested;
            }
            else if (isActivated)
            {
                state = AbilityState.Activated;
            }
            else if (Time.time < cooldownEndTime)
            {                
                state = AbilityState.CoolingDown;
            }
            else if (canBeUsed)
            {
                state = AbilityState.Usable;
            }
            
            return state;
        }

        private void EnterState(AbilityState state)
        {
            switch (state)
            {
                case AbilityState.Usable:
                    EnterState_Usable();
                    break;
                case AbilityState.NotUsable:
                    EnterState_NotUsable();    
                    break;
                case AbilityState.Activated:
                    EnterState_Activated();
                    break;
                case AbilityState.CoolingDown:
                    EnterState_CoolingDown();
                    break;
                case AbilityState.ActivateRequested:                    
                    EnterState_ActivateRequested();
                    break;
            }
        }

        private void ExitState(AbilityState state)
        {
            switch (state)
            {
                case AbilityState.Usable:
                    ExitState_Usable();
                    break;
                case AbilityState.NotUsable:
                    ExitState_NotUsable();
                    break;
                case AbilityState.Activated:
                    ExitState_Activated();
                    break;
                case AbilityState.CoolingDown:
                    ExitState_CoolingDown();
                    break;
                case AbilityState.ActivateRequested:
                    ExitState_ActivateRequested();
                    break;
            }
        }
        #endregion

        #region State Methods
        /// <summary>
        /// Entered the NotUsable state, update anim
        /// </summary>
        private void EnterState_NotUsable()
        {
            targetAnimatorState = notUsableAnim;
        }

        /// <summary>
        /// Exited the NotUsable state
        /// </summary>
        private void ExitState_NotUsable()
        {
        }

        /// <summary>
        /// Entered the usable state, update anim
        /// </summary>
        private void EnterState_Usable()
        {
        	// Don't update the anim if we are just coming out of a coooldown
        	// Wait until the cooldown anim is finished
            if (lastState != AbilityState.CoolingDown)
            {
                targetAnimatorState = usableAnim;
            }
        }

        /// <summary>
        /// Exited the usable state
        /// </summary>
        private void ExitState_Usable()
        {
        }

        /// <summary>
        /// Entered the cooling down state, update cooldown timer
        /// </summary>
        private void EnterState_CoolingDown()
        {
            // Guarded so re-entering CoolingDown, for example through a forced update, does not
            // start a second countdown.
            if (cooldownCR == null)
            {
                cooldownCR = StartCoroutine(UpdateCooldown());
            }

            targetAnimatorState = cooldownAnim;
        }

        /// <summary>
        /// Exited the cooling down state, ability is usable again so play appropriate sounds and anim
        /// </summary>
        private void ExitState_CoolingDown()
        {
            // Leaving CoolingDown for any reason, including activation, plays the ready sound and
            // the return animation.
            if (abilityReadySound != 0 && abilityReadySound != AK.EVENTS._TEMPLATE)
            {
                AkSoundEngine.PostEvent(abilityReadySound, gameObject);
            }

            targetAnimatorState = cooldownEndedAnim;

            if (cooldownCR != null)
            {
                StopCoroutine(cooldownCR);
                cooldownCR = null;
            }
        }

        /// <summary>
        /// Entering ability activated requested state, update anim
        /// </summary>
        private void EnterState_ActivateRequested()
        {
            targetAnimatorState = activateRequestedAnim;
        }

        /// <summary>
        /// Exiting ability activate requested state
        /// </summary>
        private void ExitState_ActivateRequested()
        {
        }

        /// <summary>
        /// Entering ability activated state, update anim
        /// </summary>
        private void EnterState_Activated()
        {
        	// Activated state is pretty complicated
        	// If the activated duration (how long the ability will be activated for) is low, the fast version of the active anim will play
        	// If it was long enough, the 'slow' anim will get called and after a specified amount in that time, the fast anim will play
        	// The time remaining is what determines whether to play the fast anim after the first 'slow' anim playing
            if (activeDuration > activeEndingAnimTime)
            {
                targetAnimatorState = activeAnim;
                activeCR = StartCoroutine(UpdateActive(activeDuration - activeEndingAnimTime));
            }
            else
            {
                targetAnimatorState = activeEndingAnim;
            }
        }

        /// <summary>
        /// Exiting ability activated state, stop the pending fast anim switch
        /// </summary>
        private void ExitState_Activated()
        {
            if (activeCR != null)
            {
                // activeCR is not set to null after stopping, so this stops a coroutine that may
                // already have finished; the animation switch it would make is cancelled if
                // activation ends early.
                StopCoroutine(activeCR);
            }
        }

        /// <summary>
        /// Play the fast "active" anim after the given amount of time
        /// </summary>
        private IEnumerator UpdateActive(float timeUntilFastAnim)
        {
            // The wait uses scaled time, so pausing through the time scale delays the switch to
            // the fast animation.
            var wait = new WaitForSeconds(timeUntilFastAnim);
            
            yield return wait;

            targetAnimatorState = activeEndingAnim;
        }

        /// <summary>
        /// Update cooldown for the ability
        /// </summary>
        private IEnumerator UpdateCooldown()
        {
            // One WaitForSeconds is allocated and yielded again on each pass rather than creating
            // a new one per tick.
            var interval = new WaitForSeconds(0.5f);
            float timeLeft = 0f;

            while (timeLeft >= 0)
            {
                timeLeft = cooldownEndTime - Time.time;
                // Rounding up keeps the display from showing 0 while time remains, e.g. 2.3
                // seconds left shows 3 and 0.2 shows 1. The text is refreshed every half second,
                // so the shown number can lag by up to that much.
                timeLeft = Mathf.Ceil(timeLeft);

                // Clamped so a cooldown that has already expired shows 0 and the loop ends through
                // the break below instead of showing a negative number.
                if (timeLeft < 0) 
                    timeLeft = 0;
                    
                cooldownText.SetText("{0}", timeLeft);
                
                if (timeLeft == 0) 
                    break;

                yield return interval;
            }

            // Runs after the countdown reaches zero, so Time.time is past cooldownEndTime and the
            // state leaves CoolingDown. ExitState_CoolingDown still sees this coroutine in
            // cooldownCR and stops it from inside itself, which ends the coroutine here;
            // cooldownCR is already null by then, so the assignment below only matters when the
            // state does not change.
            UpdateState();
            cooldownCR = null;
        }
        #endregion
    }
}
