using UnityEngine;
using TMPro;
using I2.Loc;

namespace SELDELOR.UI
{
	using ProjectX;
	using ProjectX.CoreGameLoop;
	using ProjectX.EventSystem;
	using Opsive.ThirdPersonController;

	/// <summary>
	/// Kill score panel. A quarry kill steps through Weapon, then Bonus, then Total, each shown for
	/// displayTime. Any other kill goes straight to Total and skips the panel when the base total
	/// is 0.
	/// </summary>
	public class UIKillFavourPanel : MonoBehaviour
	{
		// Animator strings
		private const string AnimShowingString = "Showing";
		private const string AnimHidingString = "Hiding";
		private const string AnimChangeString = "Change";
		private const string AnimDeniedString = "Denied";
		private const string AnimResetString = "Reset";

		// Animator hashes
		private int AnimShowingHash;
		private int AnimChangeHash;
		private int AnimDeniedHash;
		private int AnimResetHash;

		// Terms
		private const string killTypeTerm = "HUD/Weapon";
		private const string exposureTypeTerm = "HUD/Exposure";

		private enum FavourPanelState
		{
			None,
			Weapon,
			Bonus,
			Total
		}




		[Tooltip("How long to display the panel (in seconds)")]
		[SerializeField]
		private float displayTime = 3f;


		[Header( "Element Group GameObjects")]
		[SerializeField]
		private GameObject bonusElementsGroup;
		[SerializeField]
		private GameObject totalElementsGroup;
		[SerializeField]
		private GameObject weaponElementsGroup;


		[Header("Separate Elements")]
		[SerializeField]
		private Localize localizeTitleElement;
		private TextMeshProUGUI titleText;
		[SerializeField]
		[Tooltip("The colour the title text should appear in when the message is positive.")]
		private Color titleTextPositiveColour;
		[SerializeField]
		[Tooltip("The colour the title text should appear in when the message is negative.")]
		private Color titleTextNegativeColour;

		[SerializeField]
		private TextMeshProUGUI totalValueText;
		[SerializeField]
		[Tooltip("Text to hold the running total on the weapon screen")]
		private TextMeshProUGUI weaponPanelValueText;

		[Tooltip("The colour the total text should appear in when the value is positive.")]
		[SerializeField]
		private Color totalValuePositiveColour;
		[SerializeField]
		[Tooltip("The colour the total text should appear in when the value is negative.")]
		private Color totalValueNegativeColour;

		[SerializeField][Tooltip("The text and stars relating to the weapons score")]
		private UIKillFavourPanelElement weaponElement;
		[SerializeField][Tooltip("The text and stars relating to the Exposure")]
		private UIKillFavourPanelElement exposureElement;

		[SerializeField]
		private UIKillFavourPanelElement[] panelElements;

		[SerializeField]
		private Localize totalTextElement;

		[SerializeField]
		private Color disableColor;
			 
		private Coroutine displayTimeCoroutine;
		private int totalValue;
		private bool shownArrestedBanner;
		private bool sendRFKMessage;

		private Animator animator;
		
		// Custom wait objects
		private WaitForSeconds fullDisplayWait;
		private WaitForSeconds halfDisplayWait;

		// Current state of the favour pane;
		private FavourPanelState currentState = FavourPanelState.Weapon;
		

		private void Awake()
		{
			// Create custom wait times
			fullDisplayWait = new WaitForSeconds( displayTime);
			halfDisplayWait = new WaitForSeconds( displayTime / 2f);

			// Get hashes for animator states
			AnimShowingHash = Animator.StringToHash( AnimShowingString);
			AnimChangeHash = Animator.StringToHash( AnimChangeString);
			AnimDeniedHash = Animator.StringToHash( AnimDeniedString);
			AnimResetHash = Animator.StringToHash( AnimResetString);

			// The title TextMeshPro must sit on the same object as the Localize component, or
			// colouring the title in SetTitleElement fails.
			titleText = localizeTitleElement.gameObject.GetComponentForType<TextMeshProUGUI>();

			animator = GetComponent<Animator>();
		}

		private void Start()
		{
			// Hide in Start relies on the Animator fetched in Awake. sendRFKMessage is false at
			// first, so nothing is sent.
			Hide();

			EventHandler.RegisterEvent<PlayerRewardRecordStub>( Events.GetEventIDString( EventID.DisplayFavourPanel), Display);
			EventHandler.RegisterEvent( Events.GetEventIDString(EventID.HideFavourPanel), OnHideMessageReceived);
		}


		private void OnDestroy()
		{
			EventHandler.UnregisterEvent<PlayerRewardRecordStub>( Events.GetEventIDString( EventID.DisplayFavourPanel), Display);
			EventHandler.UnregisterEvent( Events.GetEventIDString( EventID.HideFavourPanel), OnHideMessageReceived);
		}


		public void Display( PlayerRewardRecordStub rewardStub)
		{
			// Retrieve the necessary info out of the Record Stub
			NetworkMessageType msgType = rewardStub.msgType;
			KillType killType = rewardStub.killType;

			// Disable all objects
			WeaponElementsEnable( false);
			BonusElementsEnable( false);
			TotalElementsEnable( false);

			//Reset the panel's animator
			animator.SetTrigger( AnimResetHash);

			if( killType != KillType.KILL_QUARRY)
			{
				// Get the total
				currentState = FavourPanelState.Total;

				totalValue = GetBaseTotal( killType, msgType);
				// An unhandled kill/message combination returns 0 here, so nothing is shown and no
				// coroutine starts. A coroutine from an earlier display keeps running in that
				// case.
				if ( totalValue != 0)
				{
					Show( msgType, killType);

				    SetupTotal( rewardStub, false);
				}
			}
			else
			{
				currentState = FavourPanelState.Weapon;

				Show( msgType, killType);

				// Reset before SetupWeapon because the weapon, bonus and total steps all add to
				// totalValue in turn.
				totalValue = 0;

				SetupWeapon( rewardStub);
			}
		}


		/// <summary>
		/// Setup the Bonus section element objects.
		/// </summary>
		private void SetupBonuses( PlayerRewardRecordStub rewardStub)
		{
			// Gets the kill bonuses
			KillBonus bonuses = rewardStub.bonuses;

			// Get the possible bonuses
			KillBonus[] possibleBonuses = RewardManager.Instance.AllKillBonuses;

			// Index 0 of AllKillBonuses is skipped, so panelElements[i-1] lines up with bonus i.
			// With 5 possible bonuses, at least 4 elements are needed.
			if( panelElements != null && panelElements.Length >= possibleBonuses.Length - 1)
			{
				for( int i = 1; i < possibleBonuses.Length; i++)
				{
					if( i-1 < panelElements.Length)
					{
						string killBonusString = string.Format("HUD/KillBonus{0}", possibleBonuses[i].ToString());
						UIKillFavourPanelElement panelElement = panelElements[i-1];
						// If the player has the bonus then activate it and put it into the total
						if( (bonuses & possibleBonuses[i]) == possibleBonuses[i])
						{
							int score = RewardManager.Instance.GetRewardForKillBonus( possibleBonuses[i]);
							totalValue += score;
							panelElement.Set( killBonusString, score);
						}
						// If the player does not have the bonus set it to the disabled state
						else
						{
							panelElement.Disable( killBonusString, disableColor);
						}
					}
				}
			}
			else
			{
				Debug.LogError("UIKillFavourPanel::SetupBonuses - Bonuses have changed?");
			}
			// The Change trigger plays the animation, whose OnChangeAnimation hook swaps Weapon
			// for Bonus; the groups do not change without that hook.
			animator.SetTrigger( AnimChangeHash);

			// wait for a set amount of time and then change display back to normal
			displayTimeCoroutine = StartCoroutine( DisplayBonusCo( rewardStub));
		}

		/// <summary>
		/// Sets up the totals element.
		/// </summary>
		/// <param name="rewardStub">The reward record being displayed</param>
		/// <param name="displayTotalText">If set to <c>true</c> total text is displayed.</param>
		private void SetupTotal( PlayerRewardRecordStub rewardStub, bool displayTotalText)
		{
			totalTextElement.gameObject.SetActive( displayTotalText);

			totalValueText.text = totalValue.ToString();
			totalValueText.color = (totalValue >= 0) ? totalValuePositiveColour : totalValueNegativeColour;

			if( displayTotalText)
			{
				animator.SetTrigger( AnimChangeHash);
			}
			else
			{
				TotalElementsEnable( true);
			}

			displayTimeCoroutine = StartCoroutine( DisplayTotalCo());
		}

		/// <summary>
		/// Setups the weapon margin element.
		/// </summary>
		/// <param name="rewardStub">The reward record being displayed</param>
		private void SetupWeapon( PlayerRewardRecordStub rewardStub)
		{
			int weaponScore = rewardStub.baseValue;
			float exposureScore = rewardStub.exposureMulti;

			weaponElement.Set( killTypeTerm, weaponScore);
			switch( RewardManager.Instance.ExposureScoreCalculation)
			{
				case RewardManager.ExposureScoreTypes.MultiplyWeapon:
				exposureElement.Set( exposureTypeTerm, exposureScore);
				// In multiply mode a multiplier of 1 leaves the score unchanged, and in add mode 0
				// adds nothing, so either one is shown greyed out.
				if( exposureScore == 1f)
				{
					exposureElement.Disable( exposureTypeTerm, disableColor);
				}
				break;

				case RewardManager.ExposureScoreTypes.AddWeapon:
				// Cast the Exposureweighting to an int as it is int by definition
				exposureElement.Set( exposureTypeTerm, (int)exposureScore);
				if ( exposureScore == 0f)
				{
					exposureElement.Disable( exposureTypeTerm, disableColor);
				}
				break;
				// The element is hidden for any other calculation type and never re-enabled in
				// this class.
				default:
				exposureElement.gameObject.SetActive( false);
				break;
			}

			// Weapon score is always added 
			totalValue += RewardManager.Instance.GetWeaponExposureScore( weaponScore, exposureScore);
			// Shows the running total after weapon and exposure only; bonuses are added later in
			// SetupBonuses.
			weaponPanelValueText.text = totalValue.ToString();

			WeaponElementsEnable( true);
			// wait for a set amount of time and then change display back to normal
			displayTimeCoroutine = StartCoroutine( DisplayWeaponsCo( rewardStub));
		}

		/// <summary>
		/// Coroutine for displaying the weapon margin part of the display.
		/// </summary>
		private System.Collections.IEnumerator DisplayWeaponsCo( PlayerRewardRecordStub rewardStub)
		{
			// Wait a time
			yield return fullDisplayWait;

			SetupBonuses( rewardStub);
		}

		/// <summary>
		/// Coroutine for setting the bonus part of the display.
		/// </summary>
		private System.Collections.IEnumerator DisplayBonusCo( PlayerRewardRecordStub rewardStub)
		{
			// Wait a time
			yield return fullDisplayWait;

			SetupTotal( rewardStub, true);
		}

		/// <summary>
		/// Coroutine for displaying the total, showing the denied banner if
		/// needed, and then hiding the panel.
		/// </summary>
		private System.Collections.IEnumerator DisplayTotalCo()
		{
			// With the arrested banner the total still lasts displayTime in all: half before the
			// Denied trigger and half after. With displayTime 3, that is 1.5 s and 1.5 s.
			if( shownArrestedBanner)
			{
				yield return halfDisplayWait;

				animator.SetTrigger( AnimDeniedHash);
				yield return halfDisplayWait;
			}
			else
			{
				yield return fullDisplayWait;
			}

			Hide();
		}

		/// <summary>
		/// Show this instance.
		/// </summary>
		private void Show( NetworkMessageType msgType, KillType killType)
		{
			// If there is a display timeout
			if( displayTimeCoroutine != null)
			{
				OnHidden();
				StopCoroutine( displayTimeCoroutine);
				displayTimeCoroutine = null;
			}

			SetTitleElement( killType, msgType);
			SetArrestedBanner( killType, msgType);

			// Only quarry kills send RFKChanged, once, when the panel next hides or is replaced.
			sendRFKMessage = killType == KillType.KILL_QUARRY;

			animator.SetBool( AnimShowingHash, true);
		}

		private void OnHideMessageReceived()
		{
			// Cleared before Hide so an outside hide request never sends RFKChanged.
			sendRFKMessage = false;
			Hide();
		}

		/// <summary>
		/// Hide this instance.
		/// </summary>
		private void Hide()
		{
			OnHidden();
			animator.SetBool( AnimShowingHash, false);

			BonusElementsEnable( false);
			WeaponElementsEnable( false);
		}

		private void OnHidden()
		{
			if( sendRFKMessage)
			{
				MessageNetworkManager.Instance.ClientSendMessage( NetworkMessageType.RFKChanged);
				sendRFKMessage = false;
			}
		}

		/// <summary>
		/// Enable the Bonus part of the Favour display.
		/// </summary>
		private void BonusElementsEnable( bool set)
		{
			bonusElementsGroup.SetActive( set);
		}

		/// <summary>
		/// Enable the totals part of the favour display.
		/// </summary>
		private void TotalElementsEnable( bool set)
		{
			totalElementsGroup.SetActive( set);
		}

		/// <summary>
		/// Enable the Weapon part of the Favour display.
		/// </summary>
		private void WeaponElementsEnable( bool set)
		{
			// Only toggled when the state differs, which skips a redundant SetActive call.
			if( weaponElementsGroup.activeSelf != set)
			{
				weaponElementsGroup.SetActive( set);
			}
		}

		/// <summary>
		/// Setup the Title element of the display
		/// </summary>
		private void SetTitleElement( KillType killType, NetworkMessageType msgType)
		{
			// Sets if the title is happy or sad
			bool isPositive = true;

			if( killType == KillType.KILL_HUNTER)
			{
				localizeTitleElement.SetTerm( "HUD/HunterKill");
			}
			else if( killType == KillType.KILL_INNOCENT)
			{
				localizeTitleElement.SetTerm( "HUD/Innocent Kill");
				isPositive = false;
			}
			else if( killType == KillType.KILL_QUARRY)
			{
				localizeTitleElement.SetTerm( "HUD/QuarryKill");
			}
			else if( msgType == NetworkMessageType.Humiliate || killType == KillType.NONE)
			{
				localizeTitleElement.SetTerm( "HUD/Humiliate");
			}
			else
			{
				Debug.LogErrorFormat( "UIKillFavourPanel::SetTitleElement - cannot handle KillType/msgType combo; {0}. {1}", killType.ToString(), msgType.ToString());
			}

			titleText.color = isPositive ? titleTextPositiveColour : titleTextNegativeColour;
		}

		private int GetBaseTotal( KillType killType, NetworkMessageType msgType)
		{
			if( killType == KillType.KILL_HUNTER)
			{
				return RewardManager.Instance.GetRewardFor( BonusAction.HunterKill);
			}
			else if( killType == KillType.KILL_INNOCENT)
			{
				// The penalty is negated so the total shows in the negative colour.
				return -RewardManager.Instance.GetPenaltyFor( PenaltyAction.InnocentKill);
			}
			else if( killType == KillType.NONE || msgType == NetworkMessageType.Humiliate)
			{
				return RewardManager.Instance.GetRewardFor( BonusAction.Humiliation);
			}
			else
			{
				Debug.LogErrorFormat( "UIKillFavourPanel::GetBaseTotal - cannot handle KillType/msgType combo; {0}. {1}", killType.ToString(), msgType.ToString());
				return 0;
			}
		}

		/// <summary>
		/// Sets the arrested banner.
		/// </summary>
		/// <param name="msgType">The reason for the current favour</param>
		/// <param name="killType">Kill type for the current situation</param>
		private void SetArrestedBanner( KillType killType, NetworkMessageType msgType)
		{
			// && binds tighter than ||, so an innocent kill suppresses the banner only for
			// ArrestedDuringAttack, not for ArrestedDuringHumiliation.
			shownArrestedBanner = msgType == NetworkMessageType.ArrestedDuringAttack && killType != KillType.KILL_INNOCENT
				|| msgType == NetworkMessageType.ArrestedDuringHumiliation;
		}

		/// <summary>
		/// Animation Hooks
		/// Called to update the display when the panel switches tabs
		/// </summary>
		public void OnChangeAnimation()
		{
			if( currentState == FavourPanelState.Weapon)
			{
				// Weapon -> Bonus
				WeaponElementsEnable( false);
				BonusElementsEnable( true);
				currentState = FavourPanelState.Bonus;
			}
			else if( currentState == FavourPanelState.Bonus)
			{
				// Bonus -> Total
				BonusElementsEnable( false);
				TotalElementsEnable( true);
			}
		}

		#region Audio Animation hooks
		/// <summary>
		/// Animation hook for playing the assigned sound
		/// </summary>
		/// <param name="sound">The name of the animation which is using this to play the audio</param>
		public void OnPlayAudio( string sound)
		{
			switch( sound)
			{
				case AnimChangeString:
				AkSoundEngine.PostEvent( AK.EVENTS.PLAY_SCOREBONUSCOUNT, gameObject);
				break;

				case AnimDeniedString:
				AkSoundEngine.PostEvent( AK.EVENTS.PLAY_SCOREDENY, gameObject);
				break;

				case AnimShowingString:
				AkSoundEngine.PostEvent( AK.EVENTS.PLAY_SCOREMENUIN, gameObject);
				break;

				case AnimHidingString:
				AkSoundEngine.PostEvent( AK.EVENTS.PLAY_SCOREMENUOUT, gameObject);
				break;
			}
		}
		#endregion
	}
}
