// Stand-in for the Unity engine's low-level NetworkTransport: an in-process loopback (no sockets) whose packets are delivered in the frame loop, so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public sealed class NetworkTransport
    {
        NetworkTransport() { }

        static int s_OutgoingPackets, s_IncomingPackets, s_OutgoingUserBytes, s_OutgoingFullBytes;

        internal static void CountSend(int bytes)
        {
            s_OutgoingPackets++;
            s_OutgoingUserBytes += bytes;
            s_OutgoingFullBytes += bytes + 4;
        }

        internal static void CountReceive() { s_IncomingPackets++; }

        // Tears down every server, client and pending packet of this process (the engine's state between runs).
        public static void Shutdown()
        {
            NetworkClient.ShutdownAll();
            NetworkServer.Reset();
            NetworkManager.ResetStatics();
            Loopback.Clear();
            NetworkDiscovery.s_Running.Clear();
            NetworkIdentity.clientAuthorityCallback = null;
        }

        public static int GetOutgoingPacketCount() => s_OutgoingPackets;
        public static int GetIncomingPacketCountForAllHosts() => s_IncomingPackets;
        public static int GetOutgoingUserBytesCount() => s_OutgoingUserBytes;

        // Loopback packets arrive on the next frame: no measurable round trip.
        public static int GetCurrentRTT(int hostId, int connectionId, out byte error)
        {
            error = (byte)(NetworkServer.FindConnection(connectionId) == null && hostId >= 0 ? NetworkError.WrongConnection : NetworkError.Ok);
            return 0;
        }

        public static bool IsBroadcastDiscoveryRunning()
        {
            foreach (var d in NetworkDiscovery.s_Running) if (d.isServer) return true;
            return false;
        }

    }

    // The wire of this process: every send becomes a queued delivery, run after the update phase of each frame.
    internal static class Loopback
    {
        static readonly List<Action> s_Queue = new List<Action>();
        static bool s_Hooked;
        static bool s_Pumping;

        internal static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.AfterUpdate += Pump;
        }

        internal static void Clear() { lock (s_Queue) s_Queue.Clear(); }

        internal static void Post(Action a)
        {
            Hook();
            lock (s_Queue) s_Queue.Add(a);
        }

        // Queues the bytes of one message for the other end of the link.
        internal static bool Send(NetworkConnection from, byte[] bytes, int channelId, int serial)
        {
            var to = from.m_Peer;
            if (to == null || !from.m_Connected) return false;
            NetworkTransport.CountSend(bytes.Length);
            Post(() =>
            {
                if (!to.m_Connected) return;
                NetworkTransport.CountReceive();
                to.TransportReceive(bytes, bytes.Length, channelId, serial);
            });
            return true;
        }

        // Runs what was queued before this frame's delivery started; what it sends goes out next frame.
        internal static void Pump()
        {
            if (s_Pumping) return;
            s_Pumping = true;
            try
            {
                Action[] batch;
                lock (s_Queue)
                {
                    batch = s_Queue.ToArray();
                    s_Queue.Clear();
                }
                foreach (var a in batch)
                {
                    try { a(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                try { NetworkServer.Update(); } catch (Exception e) { Debug.LogException(e); }
                try { NetworkManager.UpdateScene(); } catch (Exception e) { Debug.LogException(e); }
                try { NetworkDiscovery.Tick(); } catch (Exception e) { Debug.LogException(e); }
            }
            finally { s_Pumping = false; }
        }
    }
}
