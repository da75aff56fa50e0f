// Stand-in for the Steamworks API's SteamController: no controller is ever connected, so every query answers "no controller".
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamController
	{
		private static bool initialized;
		private static readonly Dictionary<string, ulong> actionSets = new Dictionary<string, ulong>();
		private static readonly Dictionary<string, ulong> digitalActions = new Dictionary<string, ulong>();
		private static readonly Dictionary<string, ulong> analogActions = new Dictionary<string, ulong>();

		public static bool Init()
		{
			initialized = true;
			return true;
		}

		public static void RunFrame() { }

		/// <summary>Writes no handles and returns 0: no controller is connected.</summary>
		public static int GetConnectedControllers(ControllerHandle_t[] handlesOut) => 0;

		private static ulong HandleFor(Dictionary<string, ulong> table, string name)
		{
			if (!initialized || string.IsNullOrEmpty(name)) return 0;
			lock (SteamDispatch.Gate)
			{
				if (!table.TryGetValue(name, out ulong handle)) table[name] = handle = (ulong)table.Count + 1;
				return handle;
			}
		}

		public static ControllerActionSetHandle_t GetActionSetHandle(string pszActionSetName) => new ControllerActionSetHandle_t(HandleFor(actionSets, pszActionSetName));

		public static ControllerDigitalActionHandle_t GetDigitalActionHandle(string pszActionName) => new ControllerDigitalActionHandle_t(HandleFor(digitalActions, pszActionName));

		public static ControllerAnalogActionHandle_t GetAnalogActionHandle(string pszActionName) => new ControllerAnalogActionHandle_t(HandleFor(analogActions, pszActionName));

		// With no controller these have nothing to act on.
		public static void ActivateActionSet(ControllerHandle_t controllerHandle, ControllerActionSetHandle_t actionSetHandle) { }

		public static ControllerActionSetHandle_t GetCurrentActionSet(ControllerHandle_t controllerHandle) => new ControllerActionSetHandle_t(0);

		public static ControllerDigitalActionData_t GetDigitalActionData(ControllerHandle_t controllerHandle, ControllerDigitalActionHandle_t digitalActionHandle) => default(ControllerDigitalActionData_t);

		public static ControllerAnalogActionData_t GetAnalogActionData(ControllerHandle_t controllerHandle, ControllerAnalogActionHandle_t analogActionHandle) => default(ControllerAnalogActionData_t);

		public static int GetDigitalActionOrigins(ControllerHandle_t controllerHandle, ControllerActionSetHandle_t actionSetHandle, ControllerDigitalActionHandle_t digitalActionHandle, EControllerActionOrigin[] originsOut) => 0;


		public static bool ShowBindingPanel(ControllerHandle_t controllerHandle) => false;
	}
}
