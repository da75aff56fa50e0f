/*
 * Wraps the Steam Controller API as a singleton that registers named digital and analogue actions,
 * samples them each frame and answers input queries by name. Awake looks up the two action set
 * handles and registers every action. Update starts the controller API lazily, picks the in-game
 * or menu action set by whether a local player exists, refreshes the connected controllers and
 * then samples digital and analogue state. The static getters read these cached values, so they
 * reflect the last Update, and only the first connected controller is read. ActionSetFrameChange
 * hides press and release edges right after an action set switch, and GetActionAssignment turns an
 * action's bindings into rich-text sprite tags.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SELDELOR.Utils;
using ProjectX.Player;
using System.Linq;
using Steamworks;

namespace ProjectX
{
	/// <summary>
	/// Steam controller singleton.  Can be used to access Steam Controller integration features.
	/// </summary>
	public class XSteamController : Singleton<XSteamController> 
	{
		/// <summary>
		/// Returns 0 unless Steam is initialised and SteamController.Init has succeeded on the
		/// instance; otherwise it is the count from the last UpdateConnectedControllers call.
		/// </summary>
		public static int ControllerCount
		{
			get
			{
				return SteamManager.Initialized ? (Instance != null && Instance.isInitialised ? Instance.controllerCount : 0) : 0;
			}
		}

		/// <summary>
		/// True only while ControllerCount is positive, so it follows the controller connects and
		/// disconnects that Update sees.
		/// </summary>
		public static bool UsingController
		{
			get
			{
				return ControllerCount > 0;
			}
		}

		/// <summary>
		/// Logs action set switches and changes to ActionSetFrameChange.
		/// </summary>
		public static bool debug = false;
		/// <summary>
		/// Logs each press and release edge, with the bound buttons, during UpdateDigitalActions.
		/// </summary>
		public static bool debugJustPressed = false;

		/// <summary>
		/// One registered button action: handle is resolved from name once at registration, state
		/// is this frame's pressed value and lastState is the value used for edge detection.
		/// </summary>
		public class DigitalAction
		{
			public string name;
			public ControllerDigitalActionHandle_t handle;
			public bool state;
			public bool lastState;
		}

		/// <summary>
		/// Registered digital actions, searched by name ignoring case; stays null if Awake returned
		/// early without Steam.
		/// </summary>
		List<DigitalAction> digitalActions;

		/// <summary>
		/// Maps one axis of a Steam analogue action to an input name; several entries may share one
		/// action handle, each taking x or y times its scale.
		/// </summary>
		public class AnalogueAction
		{
			public string actionName;
			public string inputName;
			public ControllerAnalogActionHandle_t handle;
			public bool isXAxis;
			public float value;
			public float scale;
		}

		List<AnalogueAction> analogueActions;

		/// <summary>
		/// Filled by GetConnectedControllers; every read in this class uses slot 0 only.
		/// </summary>
		ControllerHandle_t[] controllerHandles;

		/// <summary>
		/// Set once SteamController.Init succeeds; Update retries Init every frame until then.
		/// </summary>
		bool isInitialised;
		int controllerCount;

		ControllerActionSetHandle_t inGameActionSetHandle;
		ControllerActionSetHandle_t inMenuActionSetHandle;

		/// <summary>
		/// Frames left in which digital edges are hidden after an action set switch; set to 2 on a
		/// switch and decremented at the end of each Update.
		/// </summary>
		protected int actionSetFrameChange;
		private int ActionSetFrameChange 
		{ 
			get
			{
				return actionSetFrameChange;
			}

			// Clamps at 0 so the per-frame decrement never goes negative, and logs only real
			// changes.
			set
			{
				if (value < 0) value = 0;
				if (actionSetFrameChange != value)
				{
					if (debug) Debug.Log("ActionSetFrameChange = " + value + " (" + Time.time + ")");
					actionSetFrameChange = value;
				}
			}
		}

		/// <summary>
		/// Resolves the Steam handle at registration. Unlike AddDigitalAction it does not check for
		/// an existing inputName, and GetAnalogueActionState reads the first match.
		/// </summary>
		public static void AddAnalogueAction(string inputName, string actionName, bool isXAxis, float scale)
		{
			AnalogueAction a = new AnalogueAction();
			a.inputName = inputName;
			a.actionName = actionName;
			a.handle = SteamController.GetAnalogActionHandle(actionName);
			a.isXAxis = isXAxis;
			a.scale = scale;
			Instance.analogueActions.Add(a);
		}

		/// <summary>
		/// Returns the value stored by the last UpdateAnalogueActions, matched by inputName
		/// ignoring case; 0 with no controller or an unknown name. For example "mouse y" returns
		/// the Camera y times -0.2.
		/// </summary>
		public static float GetAnalogueActionState(string inputName)
		{
			if (Instance.controllerCount > 0 && Instance.analogueActions.Any(a => string.Equals(a.inputName, inputName, StringComparison.OrdinalIgnoreCase)))
			{
				AnalogueAction action = Instance.analogueActions.First(a => string.Equals(a.inputName, inputName, StringComparison.OrdinalIgnoreCase));
				if (action != null)
				{
					return action.value;
				}
			}

			return 0f;
		}

		/// <summary>
		/// Queries Steam once per distinct handle and copies the result to every entry sharing it.
		/// With the Awake setup, Move is read once: Horizontal gets x*1.0 and Vertical gets y*1.0;
		/// a Camera y of 0.5 gives Mouse Y -0.1.
		/// </summary>
		private void UpdateAnalogueActions()
		{
			List<ControllerAnalogActionHandle_t> analogueHandles = analogueActions.Select(a => a.handle).Distinct().ToList();

			foreach (var actionHandle in analogueHandles)
			{
				var actions = analogueActions.Where(a => a.handle == actionHandle).ToList();

				var analogState = SteamController.GetAnalogActionData(Instance.controllerHandles[0], actionHandle);

				foreach (var action in actions)
				{
					if (action.isXAxis)
					{
						action.value = analogState.x * action.scale;
					}
					else
					{
						action.value = analogState.y * action.scale;
					}
				}
			}
		}

		/// <summary>
		/// Skips registration outside play mode and ignores names already present (ignoring case),
		/// so repeated calls keep one entry.
		/// </summary>
		public static void AddDigitalAction(string actionName)
		{
			if (Application.isPlaying && !Instance.digitalActions.Any(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase)))
			{
				DigitalAction a = new DigitalAction();
				a.name = actionName;
				a.handle = SteamController.GetDigitalActionHandle(actionName);
				a.state = false;
				a.lastState = false;
				Instance.digitalActions.Add(a);
			}
		}

		/// <summary>
		/// Linear, case-insensitive search; returns null when the name is not registered or the
		/// list was never created.
		/// </summary>
		public static DigitalAction GetDigitalAction(string actionName)
		{
			if (Instance.digitalActions != null)
			{
				DigitalAction action = Instance.digitalActions.Find((DigitalAction item) => { return item.name.Equals(actionName, StringComparison.OrdinalIgnoreCase); });

				return action;
			}
			return null;
		}

		public static bool GetDigitalActionState(string actionName)
		{
			DigitalAction action = GetDigitalAction(actionName);

			if (action == null)
			{
				return false;
			}

			return action.state;
		}

		/// <summary>
		/// True only on the Update where state went from false to true; during ActionSetFrameChange
		/// frames lastState equals state, so it stays false.
		/// </summary>
		public static bool GetDigitalActionJustPressed(string actionName)
		{
			DigitalAction action = GetDigitalAction(actionName);

			if (action == null)
			{
				return false;
			}

			return action.state && !action.lastState;
		}

		/// <summary>
		/// True only on the Update where state went from true to false; it is likewise hidden right
		/// after an action set switch.
		/// </summary>
		public static bool GetDigitalActionJustReleased(string actionName)
		{
			DigitalAction action = GetDigitalAction(actionName);

			if (action == null)
			{
				return false;
			}

			return !action.state && action.lastState;
		}

		/// <summary>
		/// Reads live from Steam for the first controller; true only when the action is active in
		/// the current action set and pressed, so actions outside the active set read as released.
		/// </summary>
		public bool GetDigitalActionState(DigitalAction digitalAction)
		{
			if (controllerCount > 0)
			{
				ControllerDigitalActionData_t d  = SteamController.GetDigitalActionData(controllerHandles[0], digitalAction.handle);

				if (d.bActive != 0 && d.bState != 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Opens Steam's binding panel for the first controller; returns false when no controller
		/// is connected.
		/// </summary>
		public static bool ShowBindingPanel()
		{
			if (ControllerCount > 0)
			{
				return SteamController.ShowBindingPanel(Instance.controllerHandles[0]);
			}
			return false;
		}

		/// <summary>
		/// Called from Update after the controller list is refreshed and only when a controller is
		/// connected.
		/// </summary>
		void UpdateDigitalActions()
		{
			for (int i = 0; i < digitalActions.Count; i++)
			{
				// On normal frames, keep last frame's state before reading, so state and lastState
				// can show an edge.
				if (ActionSetFrameChange == 0)
				{
					digitalActions[i].lastState = digitalActions[i].state;
				}

				// Get the latest state for the action
				digitalActions[i].state = GetDigitalActionState(digitalActions[i]);

				// Right after a set switch, copy the fresh state into lastState, so a button held
				// across the switch is not reported as just pressed or released. A value of 2 set
				// during a frame covers that frame and the next; the third frame compares
				// normally.
				if (ActionSetFrameChange > 0)
				{
					digitalActions[i].lastState = digitalActions[i].state;
				}

				if (debugJustPressed)
				{
					if (digitalActions[i].lastState && !digitalActions[i].state)
					{
						Debug.Log("Button Released (" + Time.time + ") + : " + digitalActions[i].name + " (" + GetActionAssignment(digitalActions[i].name) + ")");
					}

					if (!digitalActions[i].lastState && digitalActions[i].state)
					{
						Debug.Log("Button Pressed (" + Time.time + ") + : " + digitalActions[i].name + " (" + GetActionAssignment(digitalActions[i].name) + ")");
					}
				}
			}
		}

		/// <summary>
		/// Must be called before any calls to get controller input.
		/// </summary>
		void UpdateConnectedControllers()
		{
			// RunFrame refreshes Steam's input state before the controllers are counted; that
			// count gates every other read in this class.
			SteamController.RunFrame();
			controllerCount = SteamController.GetConnectedControllers(controllerHandles);
		}

		/// <summary>
		/// Activates only when the current set differs, so calling it every frame does not restart
		/// the edge-hiding window.
		/// </summary>
		void UseGameActionSet()
		{
			if(controllerCount > 0 && SteamController.GetCurrentActionSet(controllerHandles[0]) != inGameActionSetHandle)
			{
				SteamController.ActivateActionSet(controllerHandles[0], inGameActionSetHandle);
				if (debug) Debug.Log("Switched to in-game action set.");
				// Starts the two-frame window in which UpdateDigitalActions ignores edges.
				ActionSetFrameChange = 2;
			}
		}

		void UseMenuActionSet()
		{
			if (controllerCount > 0 && SteamController.GetCurrentActionSet(controllerHandles[0]) != inMenuActionSetHandle)
			{
				SteamController.ActivateActionSet(controllerHandles[0], inMenuActionSetHandle);
				if (debug) Debug.Log("Switched to menu action set.");
				ActionSetFrameChange = 2;
			}
		}

		private void UpdateEventSystem()
		{
		}

		/// <summary>
		/// Order matters: controllers are refreshed before actions are read, and the counter is
		/// decremented last, so a switch made in this frame still hides edges in this frame's
		/// sampling.
		/// </summary>
		void Update() 
		{
			if (!SteamManager.Initialized)
				return;

			// Init is retried each frame until it succeeds; controllers are counted straight away
			// so the menu set can be activated.
			if (!isInitialised)
			{
				isInitialised = SteamController.Init();
				UpdateConnectedControllers();
				if (isInitialised)
					UseMenuActionSet();
			}

			// A local player selects the in-game set; otherwise the menu set is used.
			if (PlayerManager.Instance && PlayerManager.Instance.GetLocalPlayer() != null)
				UseGameActionSet();
			else
				UseMenuActionSet();

			if (isInitialised)
			{
				UpdateConnectedControllers();

				if (controllerCount > 0)
				{
					UpdateEventSystem();

					UpdateDigitalActions();

					UpdateAnalogueActions();
				}
			}

			// Runs on every Update, even with no controller; the setter clamps the value at 0.
			ActionSetFrameChange--;
		}

		/// <summary>
		/// Collects the action's bound origins from the menu set first and then the in-game set, up
		/// to 8 each, drops duplicates while keeping first-seen order, and converts them to sprite
		/// tags. Returns an empty string with no controller or an unregistered action;
		/// SubstituteActions then falls back to its other sources.
		/// </summary>
		public static string GetActionAssignment(string actionName)
		{
			string actionAssignment = string.Empty;

			if (Instance.controllerCount > 0)
			{
				DigitalAction action = GetDigitalAction(actionName);

				if (action != null)
				{
					EControllerActionOrigin[] actionOriginsA = new EControllerActionOrigin[8];
					EControllerActionOrigin[] actionOriginsB = new EControllerActionOrigin[8];

					int countB = SteamController.GetDigitalActionOrigins(Instance.controllerHandles[0], Instance.inMenuActionSetHandle, action.handle, actionOriginsB);
					int countA = SteamController.GetDigitalActionOrigins(Instance.controllerHandles[0], Instance.inGameActionSetHandle, action.handle, actionOriginsA);

					List<EControllerActionOrigin> actionOrigins = new List<EControllerActionOrigin>();

					for (int i = 0; i < countB; i++)
					{
						actionOrigins.Add(actionOriginsB[i]);
					}

					for (int i = 0; i < countA; i++)
					{
						actionOrigins.Add(actionOriginsA[i]);
					}

					actionOrigins = actionOrigins.Distinct().ToList();

					actionAssignment = ActionOriginsToSpriteTag(actionOrigins);
				}
			}

			return actionAssignment;
		}

		/// <summary>
		/// Each origin becomes " &lt;size=+4&gt;tag&lt;/size&gt; ", joined with ", ". For example A
		/// then B yields " &lt;size=+4&gt;&lt;sprite='button_a'&gt;&lt;/size&gt; ,
		/// &lt;size=+4&gt;&lt;sprite='button_b'&gt;&lt;/size&gt; ". None and unmapped origins still
		/// add an empty wrapper and a separator, and all four gyro origins share one sprite.
		/// </summary>
		public static string ActionOriginsToSpriteTag(List<EControllerActionOrigin> actionOrigins)
		{
			string actionString = string.Empty;

			int count = actionOrigins.Count;

			for (int i = 0; i < count; i++)
			{
				if (actionString.Length > 0)
					actionString += ", ";

				string tag = string.Empty;

				switch (actionOrigins[i]) {
				case EControllerActionOrigin.k_EControllerActionOrigin_None:
					tag = string.Empty;
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_A:
					tag = "<sprite=\"button_a\">";
                    break;
				case EControllerActionOrigin.k_EControllerActionOrigin_B:
					tag = "<sprite=\"button_b\">";
                    break;
				case EControllerActionOrigin.k_EControllerActionOrigin_X:
					tag = "<sprite=\"button_x\">";
                    break;
				case EControllerActionOrigin.k_EControllerActionOrigin_Y:
					tag = "<sprite=\"button_y\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftBumper:
					tag = "<sprite=\"shoulder_l\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightBumper:
					tag = "<sprite=\"shoulder_r\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftGrip:
					tag = "<sprite=\"grip_l\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightGrip:
					tag = "<sprite=\"grip_r\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_Start:
					tag = "<sprite=\"button_start\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_Back:
					tag = "<sprite=\"button_back\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftPad_Touch:
					tag = "<sprite=\"pad_l_touch\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftPad_Swipe:
					tag = "<sprite=\"pad_l_swipe\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftPad_Click:
					tag = "<sprite=\"pad_l_click\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftPad_DPadNorth:
					tag = "<sprite=\"pad_l_dpad_n\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftPad_DPadSouth:
					tag = "<sprite=\"pad_l_dpad_s\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftPad_DPadWest:
					tag = "<sprite=\"pad_l_dpad_w\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftPad_DPadEast:
					tag = "<sprite=\"pad_l_dpad_e\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightPad_Touch:
					tag = "<sprite=\"pad_r_touch\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightPad_Swipe:
					tag = "<sprite=\"pad_r_swipe\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightPad_Click:
					tag = "<sprite=\"pad_r_click\">";
                    break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightPad_DPadNorth:
					tag = "<sprite=\"pad_r_dpad_n\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightPad_DPadSouth:
					tag = "<sprite=\"pad_r_dpad_s\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightPad_DPadWest:
					tag = "<sprite=\"pad_r_dpad_w\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightPad_DPadEast:
					tag = "<sprite=\"pad_r_dpad_e\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftTrigger_Pull:
					tag = "<sprite=\"trigger_l_pull\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftTrigger_Click:
					tag = "<sprite=\"trigger_l_click\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightTrigger_Pull:
					tag = "<sprite=\"trigger_r_pull\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_RightTrigger_Click:
					tag = "<sprite=\"trigger_r_click\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftStick_Move:
					tag = "<sprite=\"stick_move\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftStick_Click:
					tag = "<sprite=\"stick_click\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftStick_DPadNorth:
					tag = "<sprite=\"stick_dpad_n\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftStick_DPadSouth:
					tag = "<sprite=\"stick_dpad_s\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftStick_DPadWest:
					tag = "<sprite=\"stick_dpad_w\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_LeftStick_DPadEast:
					tag = "<sprite=\"stick_dpad_e\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_Gyro_Move:
					tag = "<sprite=\"gyro\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_Gyro_Pitch:
					tag = "<sprite=\"gyro\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_Gyro_Yaw:
					tag = "<sprite=\"gyro\">";
					break;
				case EControllerActionOrigin.k_EControllerActionOrigin_Gyro_Roll:
					tag = "<sprite=\"gyro\">";
					break;
				default:
					tag = string.Empty;
					break;
				}

                actionString = actionString + " <size=+4>" + tag + "</size> ";
            }

			return actionString;
		}

		/// <summary>
		/// Returns early without Steam, leaving the lists and handles unset; ControllerCount then
		/// reports 0 and name lookups return null. With debug on, it first fetches the navigation
		/// singleton and logs its object name.
		/// </summary>
		protected void Awake()
		{
			if (debug) Debug.Log(XSteamControllerNavigation.Create().gameObject.name);

			if (!SteamManager.Initialized)
			{
				if (debug) Debug.LogError("Steam Manager Not Initialised!");
				return;
			}

			digitalActions = new List<DigitalAction>();
			analogueActions = new List<AnalogueAction>();

			inGameActionSetHandle = SteamController.GetActionSetHandle("InGameControls");
			inMenuActionSetHandle = SteamController.GetActionSetHandle("MenuControls");

			// Room for 16 connected controllers, though only the first is read.
			controllerHandles = new ControllerHandle_t[16];
				
			// Handles are resolved here once per name; later lookups in this class compare names
			// ignoring case.
			AddDigitalAction("Attack");
			AddDigitalAction("SetNextWeapon");
			AddDigitalAction("SetPrevWeapon");
			AddDigitalAction("ClearWeapon");
			AddDigitalAction("Zoom");
			AddDigitalAction("Reload");
			AddDigitalAction("Jump");
			AddDigitalAction("Crouch");
			AddDigitalAction("Run");

			AddDigitalAction("Interact");
			AddDigitalAction("Accept1");
			AddDigitalAction("Accept2");
			AddDigitalAction("Pause");

			AddDigitalAction("Menu");
			AddDigitalAction("Toggle3rdPerson");
			AddDigitalAction("ScoreBoard");
			AddDigitalAction("Holster");
			AddDigitalAction("ShowMFKTable");
			AddDigitalAction("ShowLeaderboard");
			AddDigitalAction("ShowInventory");
			AddDigitalAction("DropItem");
			AddDigitalAction("ShowDeckplan");
			AddDigitalAction("ShowHints");
			AddDigitalAction("ShowNeeds");
			AddDigitalAction("Chat");
			AddDigitalAction("TeamChat");
			AddDigitalAction("IdentityChat");
			AddDigitalAction("VoteYes");
			AddDigitalAction("VoteNo");
			AddDigitalAction("ChatShortcut1");
			AddDigitalAction("ChatShortcut2");
			AddDigitalAction("ChatShortcut3");
			AddDigitalAction("ChatShortcut4");
			AddDigitalAction("ChatShortcut5");
			AddDigitalAction("ChatShortcut6");
			AddDigitalAction("HotItem1");
			AddDigitalAction("HotItem2");
			AddDigitalAction("HotItem3");
			AddDigitalAction("HotItem4");
			AddDigitalAction("ThrowWeapon");
			AddDigitalAction("TakeScreenshot");
			AddDigitalAction("PauseMenu");
			AddDigitalAction("menu_select");
			AddDigitalAction("menu_cancel");
			AddDigitalAction("pause_menu");

			AddDigitalAction("MenuUp");
			AddDigitalAction("MenuDown");
			AddDigitalAction("MenuLeft");
			AddDigitalAction("MenuRight");
			AddDigitalAction("MenuSelect1");
			AddDigitalAction("MenuSelect2");
			AddDigitalAction("MenuDropItem");

			AddDigitalAction("ToggleConsole");

			// Speed multipliers just in case we want them.
			AddAnalogueAction("Vertical", "Move", false, 1.0f);
			AddAnalogueAction("Horizontal", "Move", true, 1.0f);
			// Camera values are scaled by 0.2 and Mouse Y is negated, so a y of 1.0 reads as -0.2.
			AddAnalogueAction("Mouse X", "Camera", true, 0.2f);
			AddAnalogueAction("Mouse Y", "Camera", false, -0.2f);
				
			// Fills controllerHandles once so a count is available before the first Update.
			UpdateConnectedControllers();
		}
	}
}
