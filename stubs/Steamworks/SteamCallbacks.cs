// Stand-in for the Steamworks API's Callback<T> and CallResult<T> and the queue that delivers them on SteamAPI.RunCallbacks / GameServer.RunCallbacks, as Steam does.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>
	/// The two callback pumps of this process (0 = client, 1 = game server). Everything the stand-in
	/// answers later is queued here and runs when the matching RunCallbacks is called.
	/// </summary>
	internal static class SteamDispatch
	{
		internal static readonly object Gate = new object();
		internal const int Client = 0, Server = 1;

		private static readonly List<Action>[] queues = { new List<Action>(), new List<Action>() };
		private static readonly Dictionary<Type, List<ICallbackTarget>>[] handlers =
			{ new Dictionary<Type, List<ICallbackTarget>>(), new Dictionary<Type, List<ICallbackTarget>>() };
		private static readonly Dictionary<ulong, ICallbackTarget> callResults = new Dictionary<ulong, ICallbackTarget>();
		private static ulong nextApiCall = 1;

		internal interface ICallbackTarget { void Deliver(object payload, bool ioFailure); }

		/// <summary>Queues a callback of type T for every Callback&lt;T&gt; registered on that side.</summary>
		internal static void Post<T>(int side, T payload) where T : struct
		{
			Enqueue(side, () => Broadcast(side, typeof(T), payload));
		}

		/// <summary>Starts an API call whose result T reaches the CallResult set on the handle (and the Callback&lt;T&gt;s too if broadcast).</summary>
		internal static SteamAPICall_t PostCall<T>(T payload, bool broadcast) where T : struct
		{
			ulong handle;
			lock (Gate) handle = nextApiCall++;
			Enqueue(Client, () =>
			{
				ICallbackTarget target;
				lock (Gate)
				{
					if (callResults.TryGetValue(handle, out target)) callResults.Remove(handle);
				}
				if (target != null) Invoke(target, payload);
				if (broadcast) Broadcast(Client, typeof(T), payload);
			});
			return new SteamAPICall_t(handle);
		}

		internal static void Enqueue(int side, Action action)
		{
			lock (Gate) queues[side].Add(action);
		}

		internal static void Run(int side)
		{
			Action[] batch;
			lock (Gate)
			{
				batch = queues[side].ToArray();
				queues[side].Clear();
			}
			foreach (Action action in batch)
			{
				try { action(); }
				catch (Exception e) { CallbackDispatcher.ExceptionHandler(e); }
			}
		}

		internal static void ClearQueue(int side)
		{
			lock (Gate) queues[side].Clear();
		}

		private static void Broadcast(int side, Type type, object payload)
		{
			ICallbackTarget[] targets;
			lock (Gate)
			{
				if (!handlers[side].TryGetValue(type, out List<ICallbackTarget> list)) return;
				targets = list.ToArray();
			}
			foreach (ICallbackTarget target in targets) Invoke(target, payload);
		}

		private static void Invoke(ICallbackTarget target, object payload)
		{
			try { target.Deliver(payload, false); }
			catch (Exception e) { CallbackDispatcher.ExceptionHandler(e); }
		}

		internal static void Register(int side, Type type, ICallbackTarget target)
		{
			lock (Gate)
			{
				if (!handlers[side].TryGetValue(type, out List<ICallbackTarget> list)) handlers[side][type] = list = new List<ICallbackTarget>();
				if (!list.Contains(target)) list.Add(target);
			}
		}

		internal static void Unregister(int side, Type type, ICallbackTarget target)
		{
			lock (Gate)
			{
				if (handlers[side].TryGetValue(type, out List<ICallbackTarget> list)) list.Remove(target);
			}
		}

		internal static void SetCallResult(ulong handle, ICallbackTarget target)
		{
			lock (Gate) callResults[handle] = target;
		}

		internal static void ClearCallResult(ulong handle, ICallbackTarget target)
		{
			lock (Gate)
			{
				if (callResults.TryGetValue(handle, out ICallbackTarget current) && current == target) callResults.Remove(handle);
			}
		}
	}

	/// <summary>A handler for every callback of type T; it stays registered until Unregister or Dispose.</summary>
	public sealed class Callback<T> : SteamDispatch.ICallbackTarget, IDisposable where T : struct
	{
		public delegate void DispatchDelegate(T param);

		private event DispatchDelegate m_Func;
		private readonly bool m_bGameServer;
		private bool m_bIsRegistered;
		private bool m_bDisposed;

		public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func, false);

		public static Callback<T> CreateGameServer(DispatchDelegate func) => new Callback<T>(func, true);

		public Callback(DispatchDelegate func, bool bGameServer = false)
		{
			m_bGameServer = bGameServer;
			Register(func);
		}

		private int Side => m_bGameServer ? SteamDispatch.Server : SteamDispatch.Client;

		public void Register(DispatchDelegate func)
		{
			if (func == null) throw new ArgumentNullException(nameof(func), "Callback function must not be null.");
			if (m_bIsRegistered) Unregister();
			m_Func = func;
			m_bDisposed = false;
			SteamDispatch.Register(Side, typeof(T), this);
			m_bIsRegistered = true;
		}

		public void Unregister()
		{
			SteamDispatch.Unregister(Side, typeof(T), this);
			m_bIsRegistered = false;
		}

		public void Dispose()
		{
			if (m_bDisposed) return;
			if (m_bIsRegistered) Unregister();
			m_Func = null;
			m_bDisposed = true;
		}

		void SteamDispatch.ICallbackTarget.Deliver(object payload, bool ioFailure)
		{
			DispatchDelegate func = m_Func;
			if (m_bIsRegistered && func != null) func((T)payload);
		}
	}

	/// <summary>Receives the result of one API call (the SteamAPICall_t given to Set).</summary>
	public sealed class CallResult<T> : SteamDispatch.ICallbackTarget, IDisposable where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private event APIDispatchDelegate m_Func;
		private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

		public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

		public CallResult(APIDispatchDelegate func = null)
		{
			m_Func = func;
		}

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null) m_Func = func;
			if (m_Func == null) throw new Exception("CallResult function was null, you must either set it in the CallResult Constructor or in Set()");
			if (m_hAPICall != SteamAPICall_t.Invalid) SteamDispatch.ClearCallResult(m_hAPICall.m_SteamAPICall, this);
			m_hAPICall = hAPICall;
			if (hAPICall != SteamAPICall_t.Invalid) SteamDispatch.SetCallResult(hAPICall.m_SteamAPICall, this);
		}

		public void Cancel()
		{
			if (m_hAPICall != SteamAPICall_t.Invalid) SteamDispatch.ClearCallResult(m_hAPICall.m_SteamAPICall, this);
			m_hAPICall = SteamAPICall_t.Invalid;
		}

		public void Dispose()
		{
			Cancel();
			m_Func = null;
		}

		void SteamDispatch.ICallbackTarget.Deliver(object payload, bool ioFailure)
		{
			m_hAPICall = SteamAPICall_t.Invalid;
			APIDispatchDelegate func = m_Func;
			if (func != null) func((T)payload, ioFailure);
		}
	}
}
