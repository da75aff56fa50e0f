// Stand-in for the Unity engine's legacy networking names (Network, NetworkPlayer, the connection enums, NetworkMessageInfo) and Ping, so the game's scripts run outside the engine; nothing here opens a connection.
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }

    public enum NetworkConnectionError
    {
        NoError = 0, RSAPublicKeyMismatch = 21, CreateSocketOrThreadFailure = -1, IncorrectParameters = -2,
        EmptyConnectTarget = -3, InternalDirectConnectFailed = -4, AlreadyConnectedToAnotherServer = -5,
        ConnectionFailed = 15, AlreadyConnectedToServer = 16, TooManyConnectedPlayers = 18, ConnectionBanned = 22,
        InvalidPassword = 23, NATTargetNotConnected = 69, NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
    }

    public enum MasterServerEvent
    {
        RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationFailedNoServer = 2,
        RegistrationSucceeded = 3, HostListReceived = 4
    }

    public struct NetworkPlayer
    {
        readonly int m_Index;
        readonly string m_Ip;
        readonly int m_Port;

        public string ipAddress => m_Ip ?? string.Empty;
        public int port => m_Port;

        public override string ToString() => m_Index.ToString();
        public override bool Equals(object other) => other is NetworkPlayer p && p.m_Index == m_Index && p.ipAddress == ipAddress && p.m_Port == m_Port;
        public override int GetHashCode() => HashCode.Combine(m_Index, ipAddress, m_Port);
    }

    public struct NetworkMessageInfo
    {
        public NetworkPlayer sender { get; set; }
    }

    public static class Network
    {
        // Seconds since the engine started; with no session this is the local clock.
        public static double time => Time.realtimeSinceStartup;
    }

    // An echo request to an address. The answer comes a frame later: this machine's own addresses answer
    // at once (0 ms); any other host is not in this world, so it never answers and time stays -1.
    public sealed class Ping
    {
        readonly int m_Frame;
        readonly bool m_Local;

        public Ping(string address)
        {
            ip = address ?? string.Empty;
            m_Frame = Time.frameCount;
            m_Local = IsOwnAddress(ip);
        }

        public string ip { get; }
        public bool isDone => Time.frameCount > m_Frame;
        public int time => isDone && m_Local ? 0 : -1;


        static bool IsOwnAddress(string address)
        {
            if (!IPAddress.TryParse(address, out var ip)) return false;
            if (IPAddress.IsLoopback(ip)) return true;
            try
            {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                    foreach (var a in nic.GetIPProperties().UnicastAddresses)
                        if (a.Address.Equals(ip)) return true;
            }
            catch (NetworkInformationException) { }
            return false;
        }
    }
}
