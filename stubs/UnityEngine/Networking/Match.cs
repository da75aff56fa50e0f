// Stand-in for the Unity engine's UNet matchmaker (NetworkMatch, MatchInfo, MatchInfoSnapshot) and its id types: the online matchmaking service can't be reached from here, so every request answers with a failure on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
    public enum NodeID : ushort { Invalid = 0 }

    public class NetworkAccessToken
    {
        const int k_Length = 64;
        public byte[] array;

        public NetworkAccessToken() { array = new byte[k_Length]; }
    }

    // The engine's networking Utility (declared here rather than in UnityEngine.Networking, where its name would clash
    // with Opsive.ThirdPersonController.Utility in the many game files that import both namespaces).
    public class Utility
    {
        static readonly Dictionary<NetworkID, NetworkAccessToken> s_Tokens = new Dictionary<NetworkID, NetworkAccessToken>();

        Utility() { }

        public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken) { s_Tokens[netId] = accessToken; }

        public static NetworkAccessToken GetAccessTokenForNetwork(NetworkID netId)
        {
            return s_Tokens.TryGetValue(netId, out var token) ? token : new NetworkAccessToken();
        }
    }
}

namespace UnityEngine.Networking.Match
{
    public class MatchInfo
    {
        public string address { get; private set; }
        public int port { get; private set; }
        public int domain { get; private set; }
        public NetworkID networkId { get; private set; } = NetworkID.Invalid;
        public NetworkAccessToken accessToken { get; private set; } = new NetworkAccessToken();
        public NodeID nodeId { get; private set; } = NodeID.Invalid;
        public bool usingRelay { get; private set; }

        public MatchInfo() { }

        public override string ToString() =>
            string.Format("{0} @ {1}:{2} [{3},{4}]", networkId, address, port, nodeId, usingRelay);
    }

    /// <summary>
    /// Holds no fields, unlike Unity's, which describes a listed match.
    /// </summary>
    public class MatchInfoSnapshot
    {
    }

    public class NetworkMatch : MonoBehaviour
    {
        public delegate void BasicResponseDelegate(bool success, string extendedInfo);
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        const string k_Unreachable = "Cannot resolve destination host";

        public Uri baseUri { get; set; } = new Uri("https://mm.unet.unity3d.com");


        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
            => Fail(() => callback?.Invoke(false, k_Unreachable, null));

        public Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress,
            int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
            => Fail(() => callback?.Invoke(false, k_Unreachable, null));

        public Coroutine DestroyMatch(NetworkID networkId, int requestDomain, BasicResponseDelegate callback)
            => Fail(() => callback?.Invoke(false, k_Unreachable));

        public Coroutine DropConnection(NetworkID netId, NodeID dropNodeId, int requestDomain, BasicResponseDelegate callback)
            => Fail(() => callback?.Invoke(false, k_Unreachable));

        Coroutine Fail(Action answer)
        {
            if (isActiveAndEnabled) return StartCoroutine(AnswerNextFrame(answer));
            // On an inactive matchmaker the answer still comes, through Loopback, and null is
            // returned; Unity's StartCoroutine on an inactive object logs an error and runs
            // nothing.
            Loopback.Post(answer);
            return null;
        }

        static IEnumerator AnswerNextFrame(Action answer)
        {
            yield return null;
            answer();
        }
    }
}
