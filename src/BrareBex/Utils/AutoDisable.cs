/*
 * Deactivates its own GameObject in Awake, in Start, or when the static TriggerDisable is called,
 * as long as the flag for the current network role allows it. Awake either disables at once or
 * subscribes the instance to a static event shared by all instances, and TriggerDisable raises
 * that event for every subscriber. With no UNet server or client active, PerformDisable leaves the
 * object alone.
 */
using UnityEngine;
using Steamworks;

namespace BrareBex.Utils
{
	public class AutoDisable : MonoBehaviour
	{
		[Header("When to disable: ")]
		public bool disableOnAwake = false;
		public bool disableOnStart = false;
		public bool disableOnEvent = false;

		[Header("Exceptions: ")]
		[Tooltip("Uncheck to prevent this GameObject from being disabled on dedicated servers.")]
		public bool disableOnServer = true;
		[Tooltip("Uncheck to prevent this GameObject from being disabled on hosts.")]
		public bool disableOnHost = true;
		[Tooltip("Uncheck to prevent this GameObject from being disabled on clients.")]
		public bool disableOnClient = true;

		private delegate void DisableDelegate();
		private static event DisableDelegate TriggerDisableEvent;

		public static void TriggerDisable()
		{
			if (TriggerDisableEvent != null)
			{
				TriggerDisableEvent();
			}
		}

		void Awake()
		{
			if (disableOnAwake)
			{
				PerformDisable();
			}
			else if (disableOnEvent)
			{
				// Reached only when disableOnAwake is false, so an object set to disable in Awake
				// never subscribes to the event.
				TriggerDisableEvent += new DisableDelegate(OnDisableTriggered);
			}
		}

		void Start()
		{
			if (disableOnStart)
			{
				PerformDisable();
			}
		}

		void OnDisableTriggered()
		{
			PerformDisable();
		}

		void OnDisable()
		{
			if (disableOnEvent)
			{
				// A new delegate for the same method on the same instance matches the one added in
				// Awake, so the static event drops this component.
				TriggerDisableEvent -= new DisableDelegate(OnDisableTriggered);
			}
		}

		void PerformDisable()
		{
			bool doDisable = false;
			// Host must be tested first, because a host has both server and client active and
			// either later branch would otherwise catch it.
			if (UnityEngine.Networking.NetworkServer.active && UnityEngine.Networking.NetworkClient.active)
			{
				doDisable = disableOnHost;
			}
			else if (UnityEngine.Networking.NetworkServer.active)
			{
				doDisable = disableOnServer;
			}
			else if (UnityEngine.Networking.NetworkClient.active)
			{
				doDisable = disableOnClient;
			}

			if (doDisable)
			{
				gameObject.SetActive(false);
			}
		}

	}
}
