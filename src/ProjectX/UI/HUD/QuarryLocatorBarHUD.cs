/*
 * Points a horizontal HUD bar at the quarry from the local player. Handlers registered with
 * EventHandler store player and quarry positions, the quarry ID and a wait time, and raise
 * doLocatorUpdate. LateUpdate then works from the flattened player-to-quarry vector. It picks a
 * BarState, places the indicator by the angle from the camera's forward, scales it with scaleCurve
 * over distance and pulses it when it covers the bar's centre. SetBarState swaps text term,
 * visible graphics and sounds. Update counts down the wait timer. Each registration made in Awake
 * is removed in OnDestroy.
 */
using SELDELOR.Utils;
using I2.Loc;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.Levels;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ProjectX.UI.HUD
{
	using Camera = UnityEngine.Camera;
	public class QuarryLocatorBarHUD : MonoBehaviour
	{
		/// <summary>
		/// None is the field's default before Awake, and SetBarState's switch has no case for None
		/// or Total.
		/// </summary>
		public enum BarState
		{
			None = 0,
			Waiting = 1,
			Active = 2,
			Above = 3,
			Below = 4,
			Nearby = 5,
			Total = 6,
		}

		public bool debug;
		
		[Tooltip("Allow the quarry to move inside the red bar without repositioning it")]
		public bool lowAccuracyMode;
		[Tooltip("Show quarry assignment timer")]
		public bool showTimerText;

		// bar state display colours
		[SerializeField] private float barRegularAlpha = 1.0f;
		[SerializeField] private float barWaitingAlpha = 0.5f;

		[SerializeField, Header("Bar Graphics")]
		private Image quarryNearby;

		[SerializeField]
		private Image quarryNearbyBar;

		[SerializeField, Header("UI elements for the quarry")]
		private RectTransform quarryIndicatorGroup;
		[SerializeField]
		private CanvasGroup barGroup;
		[SerializeField]
		private Image quarryIndicatorCentre;
		[SerializeField]
		private Image quarryIndicatorLeft;
		[SerializeField]
		private Image quarryIndicatorRight;
		[SerializeField]
		private Animator quarryAnimator;

		[SerializeField, Header("Initialisation")]
		private bool hideOnAwake = true;
		private Vector3 playerLocation;
		/// <summary>
		/// Holds NetworkInstanceId.Invalid.Value while no quarry is assigned, which stops
		/// LateUpdate early.
		/// </summary>
		private uint quarryID;
		private Vector3 quarryLocation;
		/// <summary>
		/// Set by every position or facing event and cleared only when LateUpdate actually
		/// recomputes.
		/// </summary>
		private bool doLocatorUpdate;

		[SerializeField, Tooltip("a time after changing state that the quarry bar will next update its state, to stop it flickering between states on distance boundaries")]
		private float stateChangeDelay = 0.5f;
		/// <summary>
		/// LateUpdate skips recomputing until Time.time reaches this, so a state can't change again
		/// within stateChangeDelay.
		/// </summary>
		private float nextBarStateChangeTime;

		private BarState barState;

		private bool isPulsing;

		/// <summary>
		/// Half the centre image's width: the x offset for a quarry directly behind, and half the
		/// width of an indicator at scale 1.
		/// </summary>
		private float halfBarWidth;

		/// <summary>
		/// Last whole-second value written to the timer text, or -1 after hiding so the next tick
		/// always rewrites it.
		/// </summary>
		private int currentWaitTimeSeconds;

		[Header("Distance Values")]
		private float nearbyDistance = 12f;
		[SerializeField, Tooltip("Y difference for a player to show as above or below you")]
		private float showAboveHeight = 2f;

		[SerializeField, Header("Text")]
		private Localize textLocalizeComponent;
		[SerializeField, TermsPopup]
		private string watingToken;
		[SerializeField, TermsPopup]
		private string quarryLevelToken;
		[SerializeField, TermsPopup]
		private string quarryAboveToken;
		[SerializeField, TermsPopup]
		private string quarryBelowToken;
		[SerializeField, TermsPopup]
		private string quarryNearbyToken;

		[SerializeField]
		private TextMeshProUGUI timerText;
		[SerializeField, Tooltip("scale of the quarry pip based on distance to quarry - scale 1 = full bar")]
		private AnimationCurve scaleCurve;

		// Sound Effects
		[InspectorDropdownAttribute(typeof(uint), typeof(AK.EVENTS))]
		[SerializeField, Header("Sound Effects")]
		private uint pulseAudio = AK.EVENTS.PLAY_QUARRYTICK;

		[InspectorDropdownAttribute(typeof(uint), typeof(AK.EVENTS))]
		[SerializeField]
		private uint nearbyAudio = AK.EVENTS.PLAY_QUARRYNEARBY;

		[InspectorDropdownAttribute(typeof(uint), typeof(AK.EVENTS))]
		[SerializeField]
		private uint evadeAudio = AK.EVENTS.PLAY_QUARRYEVADE;

		[SerializeField,Header("Nearby sight")]
		private LayerMask nearbySightBlockers;
		[SerializeField]
		private Vector3 sightOffset = new Vector3(0.0f, 1.75f, 0.0f); // offset added to player and quarry positions for linecast checks

		[SerializeField, Header("Additional")]
		private CanvasGroup canvasGroup;

		// quarry wait time vars
		private float quarryWaitEndTime = -1; // the end time for the quarry wait timer

		// low accuracy mode vars
		private Vector3 lastDirToQuarry;

		private void Awake()
		{
			if ( hideOnAwake )
			{
				canvasGroup.alpha = 0;
			}
			
			EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.ShowHideQuarryLocatorMeter), OnShowHide);
			EventHandler.RegisterEvent<float>(Events.GetEventIDString(EventID.UpdateLocalPlayerFaceDirection), OnUpdatePlayerFaceDirection);
			EventHandler.RegisterEvent<Vector3>(Events.GetEventIDString(EventID.UpdateLocalPlayerPosition), OnUpdatePlayerPosition);
			EventHandler.RegisterEvent<uint, Vector3>(Events.GetEventIDString(EventID.UpdateLocalQuarryPosition), OnUpdateQuarryPosition);
			EventHandler.RegisterEvent<float>(Events.GetEventIDString(EventID.SetQuarryWaitTime), OnSetQuarryWaitTime);

			SetupQuarryNearDistance();

			timerText.text = string.Empty;

			if ( !showTimerText )
			{
				timerText.gameObject.SetActive(false);
			}

			// barState starts at None, so this call is never skipped by SetBarState's same-state
			// check.
			SetBarState(BarState.Waiting);

			// Keeps LateUpdate idle until OnUpdateQuarryPosition supplies a valid ID.
			quarryID = NetworkInstanceId.Invalid.Value;

			// Forced so the animator plays "Stop" even though isPulsing is already false.
			UpdatePulsing(false, true);

			halfBarWidth = 0.5f * quarryIndicatorCentre.rectTransform.rect.width;
		}

		private void OnDestroy()
		{
			EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.ShowHideQuarryLocatorMeter), OnShowHide);
			EventHandler.UnregisterEvent<float>(Events.GetEventIDString(EventID.UpdateLocalPlayerFaceDirection), OnUpdatePlayerFaceDirection);
			EventHandler.UnregisterEvent<Vector3>(Events.GetEventIDString(EventID.UpdateLocalPlayerPosition), OnUpdatePlayerPosition);
			EventHandler.UnregisterEvent<uint, Vector3>(Events.GetEventIDString(EventID.UpdateLocalQuarryPosition), OnUpdateQuarryPosition);
			EventHandler.UnregisterEvent<float>(Events.GetEventIDString(EventID.SetQuarryWaitTime), OnSetQuarryWaitTime);
		}

		private void LateUpdate()
		{
			if ( quarryID == NetworkInstanceId.Invalid.Value )
			{
				return;
			}

			// If the state delay hasn't run out, the method returns with the flag still set, so
			// the update happens on a later frame.
			if ( doLocatorUpdate )
			{
				// if we haven't reached next change time then do nothing
				if ( UnityEngine.Time.time < nextBarStateChangeTime )
				{
					return;
				}

				doLocatorUpdate = false;

				Vector3 toQuarry = quarryLocation - playerLocation;
				// Dropping y makes direction, distance and the scale curve purely horizontal, and
				// height is judged separately.
				toQuarry.y = 0;

				UpdateAboveBelowNearby(toQuarry);

				float indicatorScale = scaleCurve.Evaluate(toQuarry.magnitude);

				// low accuracy mode update dir to quarry
				if ( lowAccuracyMode )
				{
					if ( lastDirToQuarry.sqrMagnitude != 0 )
					{
						// Example: scale 0.1 gives an 18 degree window, and a direction 30 degrees
						// off rotates the old one by only 12 degrees, leaving it at the window's
						// edge.
						float angleWindow = indicatorScale * 180.0f;
						float angle = Vector3.Angle(toQuarry, lastDirToQuarry);

						if ( angle <= angleWindow )
						{
							toQuarry = lastDirToQuarry;
						}
						else
						{
							toQuarry = Vector3.RotateTowards(lastDirToQuarry, toQuarry, (angle - angleWindow) * Mathf.Deg2Rad, float.MaxValue);
						}

					}

					lastDirToQuarry = toQuarry;
				}

				Vector3 pos = quarryIndicatorGroup.localPosition;
				pos.x = CalculateIndicatorPositionX(toQuarry);

				// In Nearby the indicator group is hidden, so the pulse state is left as it was.
				if ( barState != BarState.Nearby )
				{
					float right = pos.x + indicatorScale * halfBarWidth;
					float left = pos.x - indicatorScale * halfBarWidth;

					// The indicator spans pos.x plus or minus scale*halfBarWidth, and it pulses
					// when that span covers 0: with halfBarWidth 100, scale 0.2 and x 10 it runs
					// from -10 to 30, so it pulses.
					bool doPulse = left < 0 && right > 0;
					UpdatePulsing(doPulse, false);
				}

				quarryIndicatorGroup.localPosition = pos;

				quarryIndicatorCentre.rectTransform.localScale = new Vector3(indicatorScale, 1, 1);
				quarryIndicatorLeft.rectTransform.localScale = new Vector3(indicatorScale, 1, 1);
				quarryIndicatorRight.rectTransform.localScale = new Vector3(indicatorScale, 1, 1);
			}
		}

		private void UpdatePulsing(bool pulse, bool forceUpdate = false)
		{
			// Repeated calls with the same value do not restart the animation unless forced.
			if ( pulse == isPulsing && !forceUpdate )
			{
				return;
			}

			isPulsing = pulse;

			if ( isPulsing )
			{
				quarryAnimator.Play("Pulse");
			}
			else
			{
				quarryAnimator.Play("Stop");
			}
		}

		private float CalculateIndicatorPositionX(Vector3 toQuarry)
		{
			Vector3 camForward = Camera.main.transform.forward;
			camForward.y = 0.0f;

			Vector3.Normalize(camForward);

			// Angle runs from 0 to 180, and its sign comes from the cross product's y, positive
			// when the quarry is to the camera's right.
			float angle = Vector3.Angle(camForward, toQuarry);
			if ( Vector3.Cross(camForward, toQuarry).y < 0.0f )
			{
				angle = -angle;
			}

			// Example: halfBarWidth 100 and a quarry 90 degrees to the right gives x 50, and 180
			// degrees gives 100, the bar's edge.
			return halfBarWidth * angle / 180.0f;
		}
		
		private void UpdateAboveBelowNearby(Vector3 toQuarry)
		{
			bool isNearby = false;
			float dist = toQuarry.magnitude; // check magnitude against nearby distance
			// Positive when the player is higher than the quarry.
			float yDiff = (playerLocation.y - quarryLocation.y);

			if ( dist <= nearbyDistance )
			{
				isNearby = true;
			}

			// The linecast only runs for a nearby quarry at about the same height and a non-empty
			// mask, and a hit clears nearby.
			if ( isNearby && Mathf.Abs(yDiff) < showAboveHeight && nearbySightBlockers != 0 )
			{
				// perform a linecast to see if we have line of sight to the quarry to decide of we whould show the nearby dialog
				if ( Physics.Linecast(playerLocation + sightOffset, quarryLocation + sightOffset, nearbySightBlockers, QueryTriggerInteraction.Ignore) )
				{
					isNearby = false;
				}
			}

			// Height wins over nearness: with showAboveHeight 2, a player at y 5 and a quarry at y
			// 2 gives yDiff 3 and shows Below even at close range.
			if ( yDiff > showAboveHeight )
			{
				// we are above the quarry
				SetBarState(BarState.Below);
			}
			else if ( yDiff < -showAboveHeight )
			{
				// we are below the quarry
				SetBarState(BarState.Above);
			}
			else if ( isNearby )
			{
				// we are nearby quarry and at the same height
				SetBarState(BarState.Nearby);
			}
			else
			{
				// we are at a longer distance from the quarry and at the same height
				SetBarState(BarState.Active);
			}
		}

		private void OnShowHide(bool show)
		{
			// Hiding clears the timer, and showing leaves the countdown state as it was.
			canvasGroup.alpha = (show) ? 1.0f : 0.0f;

			if ( !show )
			{
				// reset
				timerText.text = string.Empty;
				quarryWaitEndTime = -1;
				currentWaitTimeSeconds = -1;
			}
		}

		private void OnUpdatePlayerFaceDirection(float faceDir)
		{
			// faceDir itself is only logged, because the indicator position comes from the main
			// camera's forward.
			doLocatorUpdate = true;

			if ( debug )
			{
				Debug.Log("OnUpdatePlayerFaceDirection faceDir: " + faceDir);
			}
		}

		private void OnUpdatePlayerPosition(Vector3 playerPos)
		{
			playerLocation = playerPos;
			doLocatorUpdate = true;

			if ( debug )
			{
				Debug.Log("OnUpdatePlayerPosition playerPos: " + playerPos.ToString());
			}
		}

		private void OnUpdateQuarryPosition(uint setQuarryID, Vector3 quarryPos)
		{
			// True when an ID was already assigned before this event.
			var wasWaiting = !(quarryID == NetworkInstanceId.Invalid.Value);

			// assign quarry ID to our id if it differs
			if ( quarryID != setQuarryID )
			{
				quarryID = setQuarryID;
			}

			// check if we are in waiting mode and show hide it if we are
			var isWaiting = !(quarryID == NetworkInstanceId.Invalid.Value);

			// The state only changes when assignment flips, so later position updates leave the
			// current BarState to LateUpdate.
			if ( wasWaiting != isWaiting )
			{
				if ( !isWaiting )
				{
					SetBarState(BarState.Waiting);
					UpdatePulsing(false);
				}
				else
				{
					SetBarState(BarState.Active);
				}
			}

			quarryLocation = quarryPos;
			doLocatorUpdate = true;

			if ( debug )
			{
				DebugLog.Log(this, string.Format("Quarry Position changed to: {0}", quarryLocation.ToString()));
			}
		}

		private void OnSetQuarryWaitTime(float waitDuration)
		{
			// Measured against Time.time, so Update can turn it into whole seconds left.
			quarryWaitEndTime = UnityEngine.Time.time + waitDuration;
			UpdateTimerText();
		}

		private void SetupQuarryNearDistance()
		{
			if ( LevelManager.Instance == null )
			{
				Debug.LogError("QuarryLocatorBarHUD::SetupQuarryNearDistance - LevelManager not setup.");
				return;
			}

			// Replaces the 12 unit default, which stays when LevelManager.Instance is null.
			nearbyDistance = LevelManager.Instance.GetNearRange();

			if( debug )
			{
				Debug.LogFormat( "QuarryLocatorBarHUD::SetupQuarryNearDistance - set near distance to {0}.", nearbyDistance );
			}
		}

		private void SetItemsVisible(bool text, bool indicators, bool nearby, bool timer, float barAlpha)
		{
			textLocalizeComponent.gameObject.SetActive(text);
			// The timer only shows when both the state asks for it and showTimerText allows it.
			timerText.gameObject.SetActive(timer && showTimerText);

			quarryNearby.gameObject.SetActive(nearby); 
			quarryNearbyBar.gameObject.SetActive(nearby); 

			quarryIndicatorGroup.gameObject.SetActive(indicators);
			barGroup.alpha = barAlpha;
		}

		private void SetBarState(BarState targetState)
		{
			if ( barState == targetState )
			{
				return;
			}

			// Set before the early sound and visual changes, so every real change starts a new
			// delay.
			nextBarStateChangeTime = UnityEngine.Time.time + stateChangeDelay;

			// Leaving Nearby for any state except Waiting posts the evade sound.
			if ( barState == BarState.Nearby && targetState != BarState.Waiting )
			{
				// An event ID of 0 or AK.EVENTS._TEMPLATE is treated as no sound.
				if ( evadeAudio != 0 && evadeAudio != AK.EVENTS._TEMPLATE )
				{
					AkSoundEngine.PostEvent(evadeAudio, gameObject);
				}
			}

			barState = targetState;

			switch ( barState )
			{
				case BarState.Waiting:
					textLocalizeComponent.SetTerm(watingToken);
					SetItemsVisible(true, false, false, true, barWaitingAlpha );
					break;
				case BarState.Active:
					textLocalizeComponent.SetTerm(quarryLevelToken);
					SetItemsVisible(true, true, false, false, barRegularAlpha);
					// Replays "Pulse" or "Stop" to match isPulsing now that the indicator group is
					// active again.
					UpdatePulsing(isPulsing, true);
					break;
				case BarState.Above:
					textLocalizeComponent.SetTerm(quarryAboveToken);
					SetItemsVisible(true, true, false, false, barRegularAlpha);
					UpdatePulsing(isPulsing, true);
					break;
				case BarState.Below:
					textLocalizeComponent.SetTerm(quarryBelowToken);
					SetItemsVisible(true, true, false, false, barRegularAlpha);
					UpdatePulsing(isPulsing, true);
					break;
				case BarState.Nearby:
					textLocalizeComponent.SetTerm(quarryNearbyToken);
					// Nearby hides the directional indicators and shows the nearby graphics
					// instead.
					SetItemsVisible(true, false, true, false, barRegularAlpha);

					// replay the nearby animation
					quarryAnimator.Play("nearbyPulse");
					
					if ( nearbyAudio != 0 && nearbyAudio != AK.EVENTS._TEMPLATE )
					{
						AkSoundEngine.PostEvent(nearbyAudio, gameObject);
					}					
					break;
			}
		}

		private void Update()
		{
			if ( quarryWaitEndTime > 0 )
			{
				int nextWaitSeconds = CalculateRemainingQuarryWaitSeconds();
				// The text is only rewritten when the whole-second value changes.
				if ( nextWaitSeconds != currentWaitTimeSeconds )
				{
					UpdateTimerText();
				}

				// Reaching 0 sets the end time back to -1, ending the countdown.
				if ( nextWaitSeconds == 0 )
				{
					quarryWaitEndTime = -1;
				}
			}
		}

		private void UpdateTimerText()
		{
			if ( !showTimerText )
			{
				return;
			}

			currentWaitTimeSeconds = CalculateRemainingQuarryWaitSeconds();
			// Example: 66 seconds shows as "01:06".
			timerText.text = string.Format("{0:00}:{1:00}", currentWaitTimeSeconds / 60, currentWaitTimeSeconds % 60);
		}

		private int CalculateRemainingQuarryWaitSeconds()
		{
			// Rounds up, so 65.2 seconds left gives 66, and a past end time clamps to 0.
			int result = Mathf.CeilToInt( quarryWaitEndTime - UnityEngine.Time.time );
			if ( result < 0 ) result = 0;
			return result;
		}

		public void playQuarryPulseAudio()
		{
			// Posts pulseAudio on this object unless it is 0 or AK.EVENTS._TEMPLATE.
			if ( pulseAudio != 0 && pulseAudio != AK.EVENTS._TEMPLATE )
			{
				AkSoundEngine.PostEvent(pulseAudio, gameObject);
			}
		}
	}
}
