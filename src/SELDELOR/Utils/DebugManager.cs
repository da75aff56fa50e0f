using UnityEngine;
using System.Collections.Generic;

using SELDELOR.Utils;

namespace SELDELOR.Utils
{
	/// <summary>
	/// Manages all debug commands and console commands for the game
	/// </summary>
	class DebugManager
	{
		/// <summary>
		/// Implemented by objects registered through RegisterDebugger, whose "DebugEnabled"
		/// property is toggled by reflection.
		/// </summary>
		internal interface IDebugBasic
		{
			bool DebugEnabled { get; set; }
		}

		static DebugManager instance;
		/// <summary>
		/// One DebugCommands per command string; several objects and properties can share one
		/// command.
		/// </summary>
		Dictionary<string, DebugCommands> registeredCommands = new Dictionary<string, DebugCommands>();
		public static DebugManager Instance
		{
			get
			{
				if( instance == null )
				{
					instance = new DebugManager();
				}
				return instance;
			}
		}
		
		/// <summary>
		/// Registers a debug command and callback which is called when run
		/// </summary>
		/// <param name="commandString">Command string - should be unique</param>
		/// <param name="newDebugger">The object to be debugged</param>
		/// <param name="commandCallback">Return bool if Command Successful else Throw exception with the error message</param>
		internal void RegisterCommand( string commandString, object newDebugger,  CommandExecuted commandCallback )
		{
			DebugCommands debugForCommand = GetDebugCommandForCommandString( commandString );
			// Plain command callbacks are stored with an empty property name, so toggling them by
			// reflection is skipped and only the callback runs.
			if( !RegisteredCallbackObject.HasObjectWithProperty( newDebugger, string.Empty, debugForCommand.CallbackObjectList ) )
			{
				RegisteredCallbackObject newObj = new RegisteredCallbackObject( newDebugger, string.Empty );
				debugForCommand.CallbackObjectList.Add( newObj );
				// The callback is added to the console command only on first registration of this
				// object, so a duplicate call does not subscribe it twice.
				debugForCommand.DebugCommand.CommandExecuted += commandCallback;
			}
			else
			{
				Debug.LogErrorFormat( "{0} is already registered for a callback {1}", newDebugger.GetType().ToString(), commandString );
			}
		}

		/// <summary>
		/// Registers a toggle which may be toggled during runtime with a command line param
		/// </summary>
		/// <param name="commandString">Command and command param</param>
		/// <param name="newDebugger">The object which has the debug var</param>
		/// <param name="paramName">The name of the var that is debugged</param>
		internal void RegisterToggle( string commandString, object newDebugger, string paramName )
		{
			//  get existing command
			DebugCommands debugCommand = GetDebugCommandForCommandString( commandString );
			if( !RegisteredCallbackObject.HasObjectWithProperty( newDebugger, paramName, debugCommand.CallbackObjectList ) )
			{
				//  Check any command line param
				RegisteredCallbackObject newObj = new RegisteredCallbackObject( newDebugger, paramName );
				// A matching command line parameter switches the property on at registration,
				// before the object joins the list.
				if( CommandLine.Instance.HasParam( commandString ) )
				{
					newObj.SetProperty( true );
				}
				debugCommand.CallbackObjectList.Add( newObj );
			}
			else
			{
				Debug.LogErrorFormat( "{0} {2} is already registered for a callback {1}", newDebugger.GetType().ToString(), commandString, paramName );
			}
		}

		/// <summary>
		/// Registers a debug toggle that is controlled by the command string mentioned
		/// </summary>
		/// <param name="commandString">Command string var for which debugging should be applied</param>
		/// <param name="newDebugger">The debugger monobehaviour</param>
		internal void RegisterDebugger( string commandString, IDebugBasic newDebugger )
		{
			RegisterToggle( commandString, newDebugger, "DebugEnabled" );
		}

		/// <summary>
		/// Removes a toggle which is registered with command line params before
		/// </summary>
		/// <param name="commandString">The command and params string</param>
		/// <param name="newDebugger">The debugger object</param>
		internal void RemoveDebugger( string commandString, IDebugBasic newDebugger )
		{
			// No entry is created here; removing from an unknown command does nothing.
			DebugCommands debugCommand = GetDebugCommandForCommandString( commandString, false );
			if(	debugCommand != null && RegisteredCallbackObject.RemoveCommandforObject( newDebugger, "DebugEnabled", debugCommand.CallbackObjectList ) )
			{
				CheckDebugCommandStillValid( debugCommand );
			}
		}

		/// <summary>
		/// Remove any toggle registered
		/// </summary>
		/// <param name="commandString">THe command string registered</param>
		/// <param name="newDebugger">Corresponding debugger</param>
		/// <param name="propName">The property name registered for callback</param>
		internal void RemoveToggle( string commandString, object newDebugger, string propName )
		{
			DebugCommands debugCommand = GetDebugCommandForCommandString( commandString, false );
			if(	debugCommand != null && RegisteredCallbackObject.RemoveCommandforObject( newDebugger, propName, debugCommand.CallbackObjectList ) )
			{
				CheckDebugCommandStillValid( debugCommand );
			}
		}

		/// <summary>
		/// Removes a debug command for the object passed
		/// </summary>
		/// <param name="commandString">The command which was used for the command</param>
		/// <param name="newDebugger">The object which is to be debugged</param>
		/// <param name="commandCallback">The callback provided on registration</param>
		internal void RemoveCommand( string commandString, object newDebugger,  CommandExecuted commandCallback )
		{
			DebugCommands debugCommand = GetDebugCommandForCommandString( commandString, false );
			if(	debugCommand != null )
			{
				if( RegisteredCallbackObject.RemoveCommandforObject( newDebugger, string.Empty, debugCommand.CallbackObjectList) )
				{
					debugCommand.DebugCommand.CommandExecuted -= commandCallback;
				}
				// Runs even if no entry matched, so a command left with no objects is still
				// unregistered.
				CheckDebugCommandStillValid( debugCommand );
			}
		}

		/// <summary>
		/// Get Debug command class for command string
		/// </summary>
		/// <param name="commandString">The command string which we have commands for</param>
		/// <param name="createIfNotFound">Create object if command is not found</param>
		/// <returns>Debug commands object</returns>
		private DebugCommands GetDebugCommandForCommandString( string commandString, bool createIfNotFound = true )
		{
			DebugCommands debugCommand = null;
			// With createIfNotFound false a missing command returns null, which callers check for.
			if( !registeredCommands.TryGetValue( commandString, out debugCommand ) && createIfNotFound )
			{
				debugCommand = new DebugCommands( commandString );
				registeredCommands.Add( commandString, debugCommand);
			}
			return debugCommand;
		}

		/// <summary>
		/// Check if debug command is still required else remove it
		/// </summary>
		/// <param name="debugCommand">The command which has the list of object to be toggled</param>
		private bool CheckDebugCommandStillValid( DebugCommands debugCommand )
		{
			// An empty list removes the command from the map and unregisters the console command,
			// so a later registration creates a fresh one.
			if( debugCommand.CallbackObjectList.Count == 0 )
			{
				registeredCommands.Remove( debugCommand.CommandString );
				debugCommand.DebugCommand.Unregister();
				return false;
			}
			return true;
		}
	}
}
