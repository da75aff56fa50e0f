/*
 * Looks up which controller element is bound to an input action for player 0 and returns that
 * element's name, or an empty string if none is found. Input tokens are first turned into action
 * ids through a fixed dictionary. The integer overload then tries keyboard, mouse and joystick
 * maps in that order. The overloads that take a controller type write selectedControllerType
 * before reading controllerMap, because that property and controller both resolve the controller
 * from this field.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

namespace ProjectX.Controls
{
	using Player = Rewired.Player;
	public class RewiredUtils : SELDELOR.Utils.Singleton<RewiredUtils>
	{
		public static bool debug = false;
		public static bool debugGetinputAction = false;


		/// <summary>
		/// Only maps in this category and layout are searched; maps stored under other names are
		/// never consulted.
		/// </summary>
		private const string category = "Default";
		private const string layout = "Default";


		public class InputActionMap
		{
			public int actionId;
			public InputActionMap(int actionId)
			{
				this.actionId = actionId;
			}
		}


		/// <summary>
		/// Holds whatever type the most recent two-argument call searched, since each of those
		/// calls overwrites it.
		/// </summary>
		ControllerType selectedControllerType;

		/// <summary>
		/// Stays 0 in this class, so the search always uses the first controller of the selected
		/// type.
		/// </summary>
		int selectedControllerId = 0;

		private Player player { get { return ReInput.players.GetPlayer(0); } }
		private Rewired.ControllerMap controllerMap {
			get {
				// Yields null when player 0 has no controller of the selected type and id, and
				// each lookup checks for that before searching.
				return (controller == null) ? null : player.controllers.maps.GetMap(controller.type, controller.id, category, layout);
			}
		}
		private Rewired.Controller controller { get { return player.controllers.GetController(selectedControllerType, selectedControllerId); } }



		//-------------Control Token to Action ID-----------------
		Dictionary<string, InputActionMap> controlActionIDs = new Dictionary<string, InputActionMap>
		{
			{"Input/Input_Move_Forward", new InputActionMap(0)},
			{"Input/Input_Move_Back", new InputActionMap(24)},
			{"Input/Input_Move_Right", new InputActionMap(26)},
			{"Input/Input_Move_Left", new InputActionMap(25)},

			{"Input/Input_Sprint", new InputActionMap(4)},
			{"Input/Input_Fast_Walk", new InputActionMap(5)},

			{"Input/Input_Attack", new InputActionMap(8)},
			{"Input/Input_Interact", new InputActionMap(18)},
			{"Input/Input_Ability1", new InputActionMap(19)},
			{"Input/Input_Ability2", new InputActionMap(10)},

			{"Input/Input_Game_Menu", new InputActionMap(12)},
			{"Input/Input_Scoreboard", new InputActionMap(13)},
			{"Input/Input_Show_Favour", new InputActionMap(14)},
			{"Input/Input_Close_Hints", new InputActionMap(15)},
			{"Input/Input_Chat", new InputActionMap(28)},
		};

		/// <summary>
		/// Returns the default Action button name for the provided action
		/// </summary>
		/// <param name="inputToken"></param>
		/// <returns></returns> 
		public string GetInputActionName(string inputToken)
		{
			if (debug)
				Debug.LogFormat("KeybindingLocalisationParameters - GetParameterValue - Input Token: {0}", inputToken);


			// An unknown token returns an empty string rather than throwing.
			if (controlActionIDs.ContainsKey(inputToken))
			{
				InputActionMap actionMap = controlActionIDs[inputToken];

				return GetInputActionName(actionMap.actionId);
			}
			return string.Empty;
		}

		public string GetInputActionName(int actionId)
		{
			if (debug)
				Debug.LogFormat("KeybindingLocalisationParameters - GetParameterValue - Action ID: {0}", actionId);

			// Keyboard wins when an action is bound on several devices. For example, if an action
			// has no keyboard binding but has a mouse button, the keyboard pass returns empty and
			// the mouse pass supplies the name.
			string actionName = GetInputActionName(actionId, ControllerType.Keyboard);

			if (string.IsNullOrEmpty(actionName))
				actionName = GetInputActionName(actionId, ControllerType.Mouse);

			if (string.IsNullOrEmpty(actionName))
				actionName = GetInputActionName(actionId, ControllerType.Joystick);


			if (!string.IsNullOrEmpty(actionName))
			{
				if (debug)
					Debug.LogFormat("KeybindingLocalisationParameters - GetParameterValue - Action Name: {0}", actionName);

				return actionName;
			}
			else
			{
				return string.Empty;

			}
		}

		public string GetInputActionName(string inputToken, ControllerType contType)
		{
			// This must be set before controllerMap is read below, or the map of the previously
			// searched type would be used.
			selectedControllerType = contType;

			string actionName = string.Empty;

			if (controlActionIDs.ContainsKey(inputToken) && controllerMap != null)
			{
				InputActionMap actionMap = controlActionIDs[inputToken];

				ActionElementMap[] actionElementMaps = controllerMap.ElementMapsWithAction(actionMap.actionId);
				// Only the first element map is taken, because the loop breaks after one
				// iteration. If an action is bound to several keys, only one name is reported.
				foreach (var actionElementMap in actionElementMaps)
				{
					if (debugGetinputAction)
						Debug.LogFormat("GetInputActionName - Action ID: {0}, Element Id Name: {1}",
					actionMap.actionId, actionElementMap.elementIdentifierName);

					actionName = actionElementMap.elementIdentifierName;

					if (debugGetinputAction)
						Debug.LogFormat("GetInputActionName - Found - Action ID: {0}, Name: {1}",
							actionMap.actionId, actionElementMap.elementIdentifierName);
					break;

				}
			}
			return actionName;
		}

		/// <summary>
		/// Retrieves the default Action button name for the paramter id provided
		/// </summary>
		/// <param name="actionId"></param>
		/// <returns></returns> 
		public string GetInputActionName(int actionId, ControllerType contType)
		{
			selectedControllerType = contType;
			string actionName = string.Empty;
			// A missing map leaves the result empty, which lets the fallback chain in
			// GetInputActionName(int) move on to the next controller type.
			if (controllerMap != null)
			{
				ActionElementMap[] actionElementMaps = controllerMap.ElementMapsWithAction(actionId);
				foreach (var actionElementMap in actionElementMaps)
				{

					if (debugGetinputAction)
						Debug.LogFormat("GetInputActionName - Action ID: {0}, Element Id Name: {1}",
						actionId, actionElementMap.elementIdentifierName);

					actionName = actionElementMap.elementIdentifierName;

					if (debugGetinputAction)
						Debug.LogFormat("GetInputActionName - Found - Action ID: {0}, Name: {1}",
							actionId, actionElementMap.elementIdentifierName);
					break;

				}
			}
			return actionName;
		}
	}
}
