using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

namespace SELDELOR.Utils
{
	/// <summary>
	/// One object and one bool property name to be read or written by reflection; an empty name
	/// marks an entry that has no property.
	/// </summary>
	class RegisteredCallbackObject
	{
		object callbackObject = null;
		string propertyName = null;
		System.Type objectType = null;

		internal RegisteredCallbackObject( object callbackObject, string propertyName )
		{
			objectType = callbackObject.GetType();
			this.propertyName = propertyName;
			this.callbackObject = callbackObject;
		}

		internal void ToggleProperty()
		{
			// Entries from RegisterCommand carry an empty name and have nothing to toggle.
			if( propertyName.Length <= 0 )
			{
				return;
			}
			PropertyInfo info = objectType.GetProperty( propertyName );
			if( info != default(PropertyInfo) )
			{
				MethodInfo get = info.GetGetMethod();
				// The property must be a public bool with getter and setter; any other type fails
				// the cast.
				bool newVal = (bool)get.Invoke( callbackObject, null );
				newVal = !newVal;
				
				MethodInfo set = info.GetSetMethod();
				set.Invoke( callbackObject, new object[] {newVal} );
				LogPropertySet( newVal );
			}
			else
			{
				UConsole.Log( string.Format( "failed to find {0} in {1}", propertyName, objectType.ToString() ) );
			}
		}

		internal void SetProperty( bool newVal )
		{
			if( propertyName.Length <= 0 )
			{
				return;
			}
			PropertyInfo info = objectType.GetProperty( propertyName );
			if( info != default(PropertyInfo) )
			{
				MethodInfo set = info.GetSetMethod();
				set.Invoke( callbackObject, new object[] {newVal} );
				LogPropertySet( newVal );
			}
			else
			{
				UConsole.Log( string.Format( "failed to find {0} in {1}", propertyName, objectType.ToString() ) );
			}
		}

		internal void GetProperty()
		{
			if( propertyName.Length <= 0 )
			{
				return;
			}
			PropertyInfo info = objectType.GetProperty( propertyName );
			if( info != default(PropertyInfo) )
			{
				MethodInfo get = info.GetGetMethod();
				bool newVal = (bool)get.Invoke( callbackObject, null );
				LogPropertySet( newVal );
			}
			else
			{
				UConsole.Log( string.Format( "failed to find {0} in {1}", propertyName, objectType.ToString() ) );
			}
		}

		private void LogPropertySet( bool newVal )
		{
			if( newVal )
			{
				UConsole.Log( string.Format( "{1} {0}: ON", propertyName, objectType.ToString() ) );
			}
			else
			{
				UConsole.Log( string.Format( "{1} {0}: OFF", propertyName, objectType.ToString() ) );
			}
		}

		/// <summary>
		/// Does the debug manager have a callback for this object and this property
		/// </summary>
		/// <param name="searchObject">Object which to be searched</param>
		/// <param name="propName">The property having callback registered</param>
		/// <param name="commandList">The debug manager command list</param>
		internal static bool HasObjectWithProperty( object searchObject, string propName, List<RegisteredCallbackObject> commandList )
		{
			for( int s = commandList.Count - 1; s >= 0; s-- )
			{
				RegisteredCallbackObject callback = commandList[s];
				// Objects match by reference, and the property name must match exactly.
				if( callback.callbackObject == searchObject && callback.propertyName == propName )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes all registered entries for the passed object from the command list
		/// </summary>
		/// <param name="searchObject">The object to be cleaned up</param>
		internal static void RemoveAllCommandsforObject( object searchObject, List<RegisteredCallbackObject> commandList )
		{
			for( int s = commandList.Count - 1; s >= 0; s-- )
			{
				RegisteredCallbackObject callback = commandList[s];
				if( callback.callbackObject == searchObject )
				{
					// Walking backwards keeps earlier indices valid while entries are removed.
					commandList.Remove( callback );
				}
			}
		}

		/// <summary>
		/// Removes only the property specific registered object
		/// </summary>
		/// <param name="searchObject">The Object whose property is registered</param>
		/// <param name="propName">The property name</param>
		/// <param name="commandList">The command list</param>
		internal static bool RemoveCommandforObject( object searchObject, string propName, List<RegisteredCallbackObject> commandList )
		{
			for( int s = commandList.Count - 1; s >= 0; s-- )
			{
				RegisteredCallbackObject callback = commandList[s];
				if( callback.callbackObject == searchObject && callback.propertyName == propName )
				{
					commandList.Remove( callback );
					return true;
				}
			}
			// Returns true whether or not an entry was found.
			return true;
		}
	}
}
