using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using SELDELOR.AI;
using SELDELOR.Utils;

namespace SELDELOR.Utils
{
	/// <summary>
	/// A class that controls a debug command
	/// </summary>
	class DebugCommands
	{
		string commandString = "command";
		CCommand debugCommand = default( CCommand );
		/// <summary>
		/// Contains list of debuggers to call on execution of this command
		/// </summary>
		List<RegisteredCallbackObject> callbackObjectList = new List<RegisteredCallbackObject>();

		internal DebugCommands( string commandString )
		{
			this.commandString = commandString;
			// The console command shares the debug command's name and is unregistered once its
			// last object is removed.
			debugCommand = new CCommand( commandString, "Generic debugging command", commandString, CCommandFlags.None );
			debugCommand.CommandExecuted += ToggleDebugger;
		}

		/// <summary>
		/// Command string
		/// </summary>
		internal string CommandString
		{
			get
			{
				return commandString;
			}
			set
			{
				commandString = value;
			}
		}

		/// <summary>
		/// The console command registered for this debug command
		/// </summary>
		internal CCommand DebugCommand
		{
			get
			{
				return debugCommand;
			}
		}

		/// <summary>
		/// List of Callback Object registered
		/// </summary>
		internal List<RegisteredCallbackObject> CallbackObjectList
		{
			get
			{
				return callbackObjectList;
			}
			set
			{
				callbackObjectList = value;
			}
		}

		/// <summary>
		/// Handles the console command: "on" sets every registered property true, "get" only logs
		/// current values, any other word sets them false, and no argument flips each one.
		/// </summary>
		internal bool ToggleDebugger( string[] args )
		{
			if( args.Length > 0 && args[0].Length > 0 )
			{
				// Comparison is case-insensitive, so "ON" and "On" also enable.
				bool enable = args[0].ToLower() == "on";
				bool getValue = args[0].ToLower() == "get";
				for( int s = 0; s < callbackObjectList.Count; s++ )
				{
					RegisteredCallbackObject obj = callbackObjectList[s];
					if( getValue )
					{
						obj.GetProperty();
					}
					else
					{
						obj.SetProperty( enable );
					}
				}
			}
			else
			{
				for( int s = 0; s < callbackObjectList.Count; s++ )
				{
					RegisteredCallbackObject obj = callbackObjectList[s];
					obj.ToggleProperty();
				}
			}
			// Always reports success, even when no objects are registered or a property is not
			// found.
			return true;
		}
	}
}
