using ProjectX.EventSystem;
using ProjectX.Player;
using Opsive.ThirdPersonController;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectX.UI.HUD
{
	/// <summary>
	/// Shows edge-of-screen markers for targets the local player sees. Per target, only the highest
	/// IndicatorType marker stays active; lower ones are kept inactive in the list and re-shown
	/// when the higher one goes.
	/// </summary>
	public class UIIndicators : MonoBehaviour
	{
		public static bool debug = false;

		/// <summary>
		/// Container for Indicator info
		/// </summary>
		[System.Serializable]
		private class IndicatorData
		{
			public IndicatorType indicatorType;
			public UIIndicator indicatorPrefab;
		}


		#region Inspector Assigned Members/Properties

		[SerializeField] private Canvas indicatorCanvas;		//!< The Canvas indicators will be in
		[SerializeField] private float indicatorRadius = 800f;	//!< How far from the centre of the screen indicators will be displayed

		[Tooltip("How much of the screen should be considered \"on screen\". 0 = none, 1 = all")]
		[SerializeField] [Range(0, 1)] private float screenPercentageForOnScreen = 0.9f;	//!< How much of the screen an indicator has to be in
		[SerializeField] private IndicatorData[] indicatorData;

		#endregion


		#region Member/Properties

		private List<UIIndicator> indicators;		//!< All live indicators
		private RectTransform canvasTransform;		//!< Canvas transform needed to calculate on screen position for ui elements
		private XPlayer localPlayer;				//!< Used to find players view position and rotation
		private XPlayerCamera playerCam;			//!< Used to find players view position and rotation

		#endregion



		private void Awake()
		{
			indicators = new List<UIIndicator>( 8);
			RegisterEvents();

			//Subscribe to this event - LocalPlayer has not yet been initialised so we can't get the camera for the player.
			//we will get the LocalPlayer in PlayerConnected where if it is the local player's ID we will grab the player cam.
			localPlayer = PlayerManager.Instance.GetLocalPlayer();
			if( localPlayer != null)
			{
				playerCam = GetPlayerCamera();
			}
			else
			{
				if( debug)
				{
					Debug.Log( "UIIndicators::Awake - localPlayer not set hooking into PlayerConnected event");
				}
				// Registered only when the local player is not known yet; PlayerConnected
				// unregisters itself once it sees the local ID.
				EventHandler.RegisterEvent<uint>( Events.GetEventIDString( EventID.PlayerConnected), PlayerConnected);
			}

			// Grab the canvasTransform component off the Indicators Canvas for calculating display position on the screen
			if( indicatorCanvas != null)
			{
				canvasTransform = indicatorCanvas.GetComponent<RectTransform>();
			}
			else
			{
				Debug.LogErrorFormat( gameObject, "UIIndicators::Awake - No Canvas linked to {0}.", name);
			}
		}

		private void OnDestroy()
		{
			UnregisterEvents();
		}

		private void RegisterEvents()
		{
			EventHandler.RegisterEvent<uint, IndicatorType, uint>( Events.GetEventIDString( EventID.RemoveIndicator), OnRemoveIndicator);
			EventHandler.RegisterEvent<uint, IndicatorType, uint, GameObject>( Events.GetEventIDString( EventID.AddIndicator), OnAddIndicator);
			EventHandler.RegisterEvent<uint, IndicatorType>( Events.GetEventIDString( EventID.ClearIndicators), OnClearIndicators);
			EventHandler.RegisterEvent( Events.GetEventIDString( EventID.GameEnd), OnGameEnd);
		}

		private void UnregisterEvents()
		{
			EventHandler.UnregisterEvent<uint, IndicatorType, uint>( Events.GetEventIDString( EventID.RemoveIndicator), OnRemoveIndicator);
			EventHandler.UnregisterEvent<uint, IndicatorType, uint, GameObject>( Events.GetEventIDString( EventID.AddIndicator), OnAddIndicator);
			EventHandler.UnregisterEvent<uint, IndicatorType>( Events.GetEventIDString( EventID.ClearIndicators), OnClearIndicators);
			// Unregistering is harmless even when Awake never registered this handler.
			EventHandler.UnregisterEvent<uint>( Events.GetEventIDString( EventID.PlayerConnected), PlayerConnected);
			EventHandler.UnregisterEvent( Events.GetEventIDString( EventID.GameEnd), OnGameEnd);
		}

		/// <summary>
		/// An event has been set off to tell us that a player has connected, we use this to identify the local player and their camera
		/// </summary>
		/// <param name="playerID"></param>
		private void PlayerConnected(uint playerID)
		{
			if( playerID == PlayerManager.Instance.LocalPlayerID)
			{
				localPlayer = PlayerManager.Instance.GetLocalPlayer();
				//Get the camera for the local player
				if( localPlayer!= null)
					playerCam = GetPlayerCamera();

				EventHandler.UnregisterEvent<uint>( Events.GetEventIDString( EventID.PlayerConnected), PlayerConnected);
			}
		}

		private XPlayerCamera GetPlayerCamera()
		{
			XPlayerCamera playerCamera = null;

			if( localPlayer != null)
			{
				playerCamera = localPlayer.gameObject.GetComponentForType<XPlayerCamera>();
				if( playerCamera == null)
				{
					SELDELOR.Utils.DebugLog.LogError( this, "Failed to get player cam from localPlayer.gameObject");
				}
			}

			return playerCamera;
		}

		/// <summary>
		/// Destroys every marker regardless of player or type. Awake creates the list, so this
		/// relies on Awake having run.
		/// </summary>
		private void OnGameEnd()
		{
			for( int i=0; i<indicators.Count; ++i)
			{
				Destroy( indicators[i].gameObject);
			}
			indicators.Clear();
		}


		protected void Update()
		{
			// Both are null until PlayerConnected reports the local player, so markers added
			// before then stay in place and are not moved.
			if( playerCam != null && localPlayer != null)
			{
				for( int i=0; i<indicators.Count; ++i)
				{
					UIIndicator indicator = indicators[i];
					// Only update initialised indicators
					if( indicator.IsInitialised)
					{
						// canvasTransform stays null if no Canvas was linked, and is passed on as
						// is.
						indicator.UpdateIndicator( localPlayer, playerCam.PlayerCamera, canvasTransform, indicatorRadius, screenPercentageForOnScreen);
					}
				}
			}
		}

		/// <summary>
		/// Given an indicator type this will attempt to return the associated prefab to make for this indicator type
		/// </summary>
		/// <param name="theType">what type of indicator</param>
		/// <param name="prefabToMake">the prefab to use to make this indicator</param>
		/// <returns>true if a prefab is found for the type false otherwise</returns>
		private bool GetIndicatorPrefabForType( IndicatorType theType, out UIIndicator prefabToMake)
		{
			prefabToMake = null;
			// search through the list of data to find a prefab for the indicator
			for( int i=0; i<indicatorData.Length; ++i)
			{
				if( indicatorData[i] != null
					&& indicatorData[i].indicatorType == theType)
				{
					if( indicatorData[i].indicatorPrefab != null)
					{
						prefabToMake = indicatorData[i].indicatorPrefab;
						return true;
					}
					else
					{
						Debug.LogErrorFormat( "UIIndicators::GetIndicatorPrefabForType - An entry exists for an indicator of type {0} but it has no prefab linked!", theType.ToString());
						return false;
					}
				}
			}

			Debug.LogErrorFormat( "UIIndicators::GetIndicatorPrefabForType - Could not find indicator prefab of type {0}!", theType.ToString());
			return false;
		}

		/// <summary>
		/// Called when a game object is seen and needs to have an indicator added for it.
		/// </summary>
		/// <param name="playerID">the player who sees the gameobject and therefore should have the indicator</param>
		/// <param name="theType">the type of object the gameObject is.</param>
		/// <param name="indicateeID"></param>
		/// <param name="indicatee">the object we saw an other player of local player must have an indicator for</param>
		public void OnAddIndicator( uint playerID, IndicatorType theType, uint indicateeID, GameObject indicatee)
		{
			// If this is the local player then add the indicator
			if( playerID == PlayerManager.Instance.LocalPlayerID)
			{
				// Instantiate a new prefab as the indicator
				UIIndicator prefab;
				if( !GetIndicatorPrefabForType( theType, out prefab))
				{
					Debug.LogError( "No prefab of type: " + theType.ToString() + " to create an indicator for!");
					return;
				}
				UIIndicator NewIndicator = Instantiate( prefab, transform);
				if( NewIndicator != null)
				{
					// Just copy the parameters for the indicator and make it ready
					NewIndicator.PlayerID = playerID;
					NewIndicator.IndicatorKind = theType;
					NewIndicator.IndicateeID = indicateeID;
					NewIndicator.Indicatee = indicatee;
					NewIndicator.IsInitialised = true;

					// Add to the list if it has not already been added
					if( !indicators.Contains( NewIndicator))
					{
						if( debug)
						{
							SELDELOR.Utils.DebugLog.Log( this, string.Format("Indicator Add - Indicatee: {0}", indicatee.name));
							Debug.LogFormat( indicatee, "Indicator Add - Indicatee: {0}", indicatee.name);
						}
						indicators.Add( NewIndicator);
					}

					// If this target has already got a higher priority indicator active, disable the new one. It will be shown when the other indicator 
					// is removed from this target
					if( HasHigherPriorityIndicator( playerID, theType, indicatee))
					{
						NewIndicator.gameObject.SetActive( false);
					}
					// Else the new indicator should be visible, disable all other active indicators for this target with a lower priority
					else
					{
						DisableIndicatorsWithLowerPriority( playerID, theType, indicatee);
					}
				}
			}
		}

		/// <summary>
		/// Called when a game object is no longer seen and needs the indicator removing
		/// </summary>
		/// <param name="playerID">the player who no longer sees the gameobject and therefore should no longer show the indicator</param>
		/// <param name="theType">the type of object the object no longer being seen is</param>
		/// <param name="indicateeID">the id of the object to remove the indicator for</param>
		public void OnRemoveIndicator( uint playerID, IndicatorType theType, uint indicateeID)
		{
			if( PlayerManager.Instance && playerID == PlayerManager.Instance.LocalPlayerID)
			{
				// Look through the list of build indicators this works backwards as it removes objects from the list which would mess
				// up the count order if iterated forwards
				bool indicatorRemoved = false;
				// Only the indicatee of the last match is kept. All matches share an indicateeID,
				// so they are assumed to point at the same GameObject when re-enabling below.
				GameObject target = null;
				for( int i=indicators.Count-1; i>=0; --i)
				{
					// Only delete the indicator if it matches the param requirements
					UIIndicator indicator = indicators[i];
					if( indicator != null && indicator.PlayerID == playerID && indicator.IndicatorKind == theType
						&& indicator.IndicateeID == indicateeID)
					{
						// Remove indicator from the list - must destroy the object to ensure no memory leak
						target = indicator.Indicatee;
						if( debug && indicator.Indicatee != null)
						{
							SELDELOR.Utils.DebugLog.Log( this, string.Format("Indicator Remove - Indicatee: {0}", indicator.Indicatee.name));
							Debug.LogFormat( indicator.Indicatee, "Indicator Remove - Indicatee: {0}", indicator.Indicatee.name);
						}
						indicatorRemoved = true;

						// Clearing IsInitialised first stops Update from driving a marker whose
						// object is only destroyed at the end of the frame.
						indicator.IsInitialised = false;
						indicators.Remove( indicator);
						Destroy( indicator.gameObject);
					}
				}
				// Something has been removed so there may be other indicators for the indicatee which require showing
				if( indicatorRemoved)
				{
					// Runs after the whole loop so a surviving lower-priority marker is chosen
					// only once every matching one is gone.
					EnableHighestPriorityIndicator( playerID, target);
				}
			}
		}

		/// <summary>
		/// Called when all indicators of type need clearing for a player
		/// </summary>
		/// <param name="playerID"></param>
		/// <param name="theType"></param>
		public void OnClearIndicators( uint playerID, IndicatorType theType)
		{
			if( PlayerManager.Instance && playerID == PlayerManager.Instance.LocalPlayerID)
			{
				// Look through the list of build indicators this works backwards as it removes objects from the list which would mess
				// up the count order if iterated forwards
				for( int i=indicators.Count-1; i>=0; --i)
				{
					// Only delete the indicator if it matches the param requirements
					UIIndicator indicator = indicators[i];
					if( indicator != null && indicator.PlayerID == playerID && indicator.IndicatorKind == theType)
					{
						// Remove indicator from the list - must destroy the object to ensure no memory leak
						if( debug && indicator.Indicatee != null)
						{
							SELDELOR.Utils.DebugLog.Log( this, string.Format("Indicator Remove - Indicatee: {0}", indicator.Indicatee.name));
						}
						indicator.IsInitialised = false;
						indicators.Remove( indicator);
						GameObject target = indicator.Indicatee;
						Destroy( indicator.gameObject);

						// Called per removed marker while the list is still being cleared. A
						// marker of the same type re-enabled here is removed in a later iteration
						// anyway.
						EnableHighestPriorityIndicator( playerID, target);
					}
				}
			}
		}


		#region NEW

		/// <summary>
		/// Disables all currently active indicators (for a particular target) apart from ones of a higher priority
		/// </summary>
		/// <param name="playerID">The player which  requested there be an indicator</param>
		/// <param name="indicatorPriority">The priority of the indicator which must be shown</param>
		/// <param name="indicatee">The target for which the indicator should be shown</param>
		private void DisableIndicatorsWithLowerPriority( uint playerID, IndicatorType indicatorPriority, GameObject indicatee)
		{
			if( PlayerManager.Instance && playerID == PlayerManager.Instance.LocalPlayerID)
			{
				for( int i = 0; i < indicators.Count; i++)
				{
					UIIndicator indicator = indicators[i];
					// Priority is the IndicatorType enum order, so reordering that enum changes
					// which marker wins. Equal priorities are left alone, so two markers of the
					// same type on one target can both be visible.
					if( indicator != null && indicator.PlayerID == playerID && indicator.IndicatorKind < indicatorPriority
						&& indicator.Indicatee == indicatee)
					{
						indicator.gameObject.SetActive( false);
					}
				}
			}
		}

		/// <summary>
		/// Will enable the highest priority indicator of the given player for the given target, if one exists
		/// </summary>
		/// <param name="playerID">The player which  requested there be an indicator</param>
		/// <param name="indicatee">The target for which the indicator should be shown</param>
		private void EnableHighestPriorityIndicator( uint playerID, GameObject indicatee)
		{
			if( PlayerManager.Instance && playerID == PlayerManager.Instance.LocalPlayerID)
			{
				// Starting at None means only markers whose type compares above None can be
				// re-enabled; a None-typed marker is never chosen.
				IndicatorType highestPriorityFound = IndicatorType.None;
				UIIndicator highestPriorityIndicator = null;
				// Find the highest priority indicator
				for( int i = 0; i < indicators.Count; i++)
				{
					UIIndicator indicator = indicators[i];
					if( indicator != null && indicator.PlayerID == playerID && indicator.IndicatorKind > highestPriorityFound
						&& indicator.Indicatee == indicatee)
					{
						highestPriorityFound = indicator.IndicatorKind;
						highestPriorityIndicator = indicator;
					}
				}

				// Make the highest priority indicator visible
				if( highestPriorityIndicator != null)
				{
					highestPriorityIndicator.gameObject.SetActive( true);
				}
			}
		}

		/// <summary>
		/// Returns true if a higher priority indicator exists for the given indicatee
		/// </summary>
		/// <param name="playerID">The player which  requested there be an indicator</param>
		/// <param name="indicatorPriority">The priority of the indicator which must be shown</param>
		/// <param name="indicatee">The target for which the indicator should be shown</param>
		private bool HasHigherPriorityIndicator( uint playerID, IndicatorType indicatorPriority, GameObject indicatee)
		{
			if( PlayerManager.Instance && playerID == PlayerManager.Instance.LocalPlayerID)
			{
				for( int i = 0; i < indicators.Count; i++)
				{
					UIIndicator indicator = indicators[i];
					if( indicator != null && indicator.PlayerID == playerID && indicator.IndicatorKind > indicatorPriority 
						&& indicator.Indicatee == indicatee)
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion
	}
}
