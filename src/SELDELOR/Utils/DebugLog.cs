/*
 * Writes tagged log lines through UberDebug's channel calls, using the component's runtime type
 * name as the channel and its GameObject as context. Each line holds the local wall-clock time to
 * the millisecond, Time.time, the type name, the message and the object name. NetLog also adds the
 * network id and the isServer, isClient, authority and local-player flags.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;

namespace SELDELOR.Utils
{
	public static class DebugLog
	{
		public static void Log(MonoBehaviour mb, string msg)
		{
			// The custom format {1:00:000} rounds Time.time to whole seconds and pads it to five
			// digits around a literal colon, so 75.6 becomes 00:076.
			UberDebug.LogChannel(mb.gameObject, mb.GetType().Name, "[{0}] [{1:00:000}] [{2}] - [{3}] - [{4}]", DateTime.Now.ToString("M/d/yyyy HH:mm:ss.fff"), Time.time, mb.GetType().Name, msg, mb.name);
		}

		public static void LogWarning(MonoBehaviour mb, string msg)
		{
			UberDebug.LogWarningChannel(mb.gameObject, mb.GetType().Name, "[{0}] [{1:00:000}] [{2}] - [{3}] - [{4}]", DateTime.Now.ToString("M/d/yyyy HH:mm:ss.fff"), Time.time, mb.GetType().Name, msg, mb.name);
		}

		public static void LogError(MonoBehaviour mb, string msg)
		{
			UberDebug.LogErrorChannel(mb.gameObject, mb.GetType().Name, "[{0}] [{1:00:000}] [{2}] - [{3}] - [{4}]", DateTime.Now.ToString("M/d/yyyy HH:mm:ss.fff"), Time.time, mb.GetType().Name, msg, mb.name);
		}

		public static void NetLog(NetworkBehaviour nb, string msg)
		{
			string lExtra = string.Format ("ID: {0}, isServer: {1}, isClient: {2}, hasAuth: {3}, isLocalPlayer: {4}", nb.netId.Value, nb.isServer, nb.isClient, nb.hasAuthority, nb.isLocalPlayer);

			UberDebug.LogChannel(nb.gameObject, nb.GetType().Name, "[{0}] [{1:00:000}] [{2}] - [{3}], [{4}], [{5}]", DateTime.Now.ToString("M/d/yyyy HH:mm:ss.fff"), Time.time, nb.GetType().Name, msg, nb.name, lExtra);
		}
	}
}
