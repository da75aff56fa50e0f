/*
 * Keeps a persistent singleton that, in debug builds, builds the in-game console from a prefab,
 * registers the sv_cheats console variable once per process and moves input focus between gameplay
 * and the console. Update retries creation each frame until the console controller exists, then
 * subscribes to its toggle and log events. Toggling swaps the active EventSystem and gameplay
 * input, and log events cap how much output builds up.
 */
using System;
using SELDELOR.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using ProjectX.Player;
using System.IO;

namespace ProjectX.Console
{
	using EventSystem = UnityEngine.EventSystems.EventSystem;

	public class ConsoleManager : Singleton<ConsoleManager> 
	{
		public int maxLines = 100;
		[SerializeField]
		private GameObject UConsolePrefab;

		/// <summary>
		/// Static so that repeated Init calls, from Awake or Terminate, create sv_cheats only once
		/// until UnregisterConVars resets the flag.
		/// </summary>
		private static bool convarsInitialised = false;

		private bool consoleEnabled = false;
		public bool ConsoleEnabled { get { return consoleEnabled; } }
		private bool isUConsoleCreated = false;

		private int numLines = 0;

		#region Event System Handling
		GameObject eventSystemObj;
		EventSystem consoleEventSystem;
		EventSystem prevEventSystem;
		#endregion


		bool localInGameplay = false;
		public bool LocalInGameplay { get { return localInGameplay; } set { localInGameplay = value; } }
		bool localInPauseMenu = false;
		public bool LocalInPauseMenu { get { return localInPauseMenu; } set { localInPauseMenu = value; } }

		//Client Console Variables
		public static CVar sv_cheats = null;

		protected void Awake()
		{
			DontDestroyOnLoad (this);

			Init ();
		}

		public override void Terminate()
		{
			// Unregisters and clears the flag first, so the following Init builds a fresh
			// sv_cheats with its change handler.
			UnregisterConVars();
			Init();
		}

		#region Init
		private void Init()
		{
			InitialiseConVars ();
		}

		private void InitialiseConVars()
		{
			if (!convarsInitialised)
			{
				sv_cheats = new CVar("sv_cheats", "Enable cheats in the game by setting it to 1", 0);
				sv_cheats.CVarValueChanged += OnCheatsChanged;

				convarsInitialised = true;
			}
		}
		#endregion Init

		#region Unity Event Overrides
		private void OnDisable()
		{
			if (UConsole.controller != null) {
				UConsole.controller.OnToggleConsole -= ConsoleEnabledHandler;
				UConsole.OnConsoleLog -= HandleConsoleLog;
			}
		}

		private void Update()
		{
			UpdateCreateUConsole ();
		}
		#endregion

		#region Privates
		private void UpdateCreateUConsole()
		{
			// Runs every frame until creation succeeds; in non-debug builds the early return
			// repeats each frame and the console is never built.
			if (!isUConsoleCreated)
			{
				if (!UnityEngine.Debug.isDebugBuild)
					return; //no console except in dev build

				if (UConsolePrefab != null)
				{
					UConsole.Create(UConsolePrefab);

					DefaultCommands.Load();
					DefaultCVars.Load();


					// If the controller is still null, the flag stays false and the prefab is
					// created again on the next frame.
					if (UConsole.controller != null)
					{
						isUConsoleCreated = true;
						UConsole.controller.OnToggleConsole += ConsoleEnabledHandler;
						UConsole.OnConsoleLog += HandleConsoleLog;

						Transform uconsoleCanvas = UConsole.controller.transform.parent;
						
						if(uconsoleCanvas != null)
						{
							// The true argument also finds an EventSystem on an inactive object,
							// which the toggle handler later switches on and off.
							consoleEventSystem = uconsoleCanvas.gameObject.GetComponentInChildren<EventSystem>(true);

							if(consoleEventSystem != null)
								eventSystemObj = consoleEventSystem.gameObject;
						}
					}
				}
			}
		}

		private void ConsoleEnabledHandler(bool isOpen)
		{
			consoleEnabled = isOpen;
			// Gameplay input is only toggled while the player is in gameplay and outside the pause
			// menu, so opening the console there never overrides the pause menu's input state.
			if (LocalInGameplay && !LocalInPauseMenu)
				PlayerManager.Instance.EnableLocalPlayerGameplayInput(!consoleEnabled);

			if(eventSystemObj != null)
			{
				// The current EventSystem is saved before the console's one takes over, so closing
				// can restore it.
				if(isOpen)
					prevEventSystem = EventSystem.current;

				eventSystemObj.SetActive(isOpen);

				if(isOpen)
				{
					if(consoleEventSystem != null)
					{
						EventSystem.current = consoleEventSystem;
						EventSystem.current.SetSelectedGameObject(UConsole.controller.input.gameObject);
					}
				}
				else
				{
					EventSystem.current = prevEventSystem;
				}
			}
		}

		private void HandleConsoleLog(string line)
		{
			numLines++;
			// With maxLines 100, the 101st line clears the output and the counter restarts at
			// zero.
			if (numLines > maxLines)
			{
				if (UConsole.controller != null)
					UConsole.controller.ClearOutput();

				numLines = 0;
			}
		}
		#endregion


		#region CVar validation helpers
		private static void OnCheatsChanged(ValueContainer oldValues, CVar cvar)
		{
			if (!NetworkServer.active) //only do this on the server
				return;

			// Runs only on the server, and only when cheats are set back to 0.
			if (cvar.iVal == 0)
			{
				//revert all cheating cvars by running this console command
				UConsoleDB.ExecuteFromInput("revert_cheats");
			}

		}

		public static bool ValidateCVar_iVal(CVar cvar, int min, int max, bool logFailureToConsole = true)
		{
			// Bounds are inclusive: with min 0 and max 1, a value of 2 fails, is logged and
			// returns false.
			if (cvar.iVal < min || cvar.iVal > max)
			{
				if (logFailureToConsole)
					UConsole.Log(String.Format("{0} is not a valid value for {1}, value must be between {2} and {3}. Reverting to previous value.", cvar.iVal, cvar.alias, min, max));
				return false;
			}
			return true;
		}
		public static bool ValidateCVar_fVal(CVar cvar, float min, float max, bool logFailureToConsole = true)
		{
			if (cvar.fVal < min || cvar.fVal > max)
			{
				if (logFailureToConsole)
					UConsole.Log(String.Format("{0} is not a valid value for {1}, value must be between {2} and {3}. Reverting to previous value.", cvar.fVal, cvar.alias, min, max));
				return false;
			}
			return true;
		}
		#endregion

		public static string CommandStub(params string[] args)
		{
			if (sv_cheats.iVal == 0)
			{
				return "Cheats disabled";
			}

			return "CommandStub";
		}

		private void UnregisterConVars()
		{
			if (sv_cheats != null)
				sv_cheats.Unregister();

			convarsInitialised = false;
		}
	}
}
