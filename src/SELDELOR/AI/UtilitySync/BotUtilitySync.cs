using UnityEngine;
using BehaviorDesigner.Runtime;

namespace SELDELOR.AI.UtilitySync
{
	/// <summary>
	/// Base class for synchronizing game logic with Bot Utility AI
	/// </summary>
	/// <remarks>
	/// Shared Variables are used to pass information between game logic and the Utility AI. This class handles
	/// accessing shared variables and calling methods on the Behavior Tree. It also handles listening for relevant
	/// events from game logic.
	/// </remarks>
	[RequireComponent(typeof(BehaviorTree))]
	public abstract class BotUtilitySync : MonoBehaviour
	{
		#region PUBLIC VARIABLES

		/// <summary>
		/// This bot should output debug messages to console.
		/// </summary>
		public bool debug = false;

		#endregion

		#region PROTECTED VARIABLES

		/// <summary>
		/// Bot's BehaviorTree component
		/// </summary>
		protected BehaviorTree botUtilityTree;

		#endregion

		#region ABSTRACT METHODS

		/// <summary>
		/// Get references to shared variables used by the bot's BehaviorTree
		/// </summary>
		protected abstract void GetSharedVariableRefs();

		/// <summary>
		/// Reset the bot if it is re-used
		/// </summary>
		/// <remarks>
		/// This is particularly useful in games with pooling
		/// </remarks>
		protected abstract void ResetBot();

		#endregion

		#region UNITY EVENTS

		/// <summary>
		/// Shared variable references are fetched in Awake, so subclasses can use them from Start
		/// onward; a later SetVignetteToUse relies on this having run.
		/// </summary>
		protected virtual void Awake()
		{
			botUtilityTree = GetComponent<BehaviorTree>();
			GetSharedVariableRefs();
		}

		/// <summary>
		/// Listeners follow the enabled state, so a disabled bot receives no events and a pooled
		/// bot is subscribed again when it is enabled.
		/// </summary>
		private void OnEnable()
		{
			AddEventListeners();
		}

		private void OnDisable()
		{
			RemoveEventListeners();
		}

		/// <summary>
		/// Subscribe to relevant events
		/// </summary>
		protected virtual void AddEventListeners() {}

		/// <summary>
		/// Unsubscribe from relevant events
		/// </summary>
		protected virtual void RemoveEventListeners() {}

		/// <summary>
		/// Update shared variables with game logic
		/// </summary>
		/// <remarks>
		/// This method should primarily be used to feed information to the BehaviorTree that isn't driven by 
		/// events. Good examples of this would be FOV checks or position/health tracking.
		/// </remarks>
		protected virtual void Update() {}

		#endregion
	}
}
