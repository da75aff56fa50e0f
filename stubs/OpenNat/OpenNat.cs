// Stand-in for Open.NAT's Mapping and the NAT Traversal asset's NATHelper, so the game's port forwarding code runs outside the engine: there is no network here, so no router is ever found.
using System;
using System.Collections;
using UnityEngine;

namespace Open.Nat
{
    public enum Protocol { Tcp = 0, Udp = 1 }

    /// <summary>A port mapping on a router.</summary>
    public class Mapping
    {
        public int PrivatePort { get; private set; }
        public int PublicPort { get; private set; }
        public DateTime Expiration { get; private set; }

        public Mapping(Protocol protocol, int privatePort, int publicPort, int lifetime, string description)
        {
            PrivatePort = privatePort;
            PublicPort = publicPort;
            Expiration = lifetime <= 0 || lifetime == int.MaxValue ? DateTime.MaxValue : DateTime.Now.AddSeconds(lifetime);
        }
    }
}

namespace NATTraversal
{
    public enum Protocol { TCP = 0, UDP = 1, Both = 2 }

    /// <summary>
    /// NAT punch-through and UPnP port forwarding. This machine has no network: the facilitator is never reached
    /// (hasFailedToConnectToFacilitator, guid 0) and no router is found, so every port mapping reports failure.
    /// </summary>
    public class NATHelper : MonoBehaviour
    {
        public bool portForwardingEnabled = true;
        public float punchthroughTimeout = 10f;
        public float portForwardingTimeOut = 10f;

        public ulong guid { get; private set; }
        public bool isConnectingToFacilitator { get; private set; }
        public bool isConnectedToFacilitator { get; private set; }
        public bool hasFailedToConnectToFacilitator { get; private set; }
        public bool isDoneFindingNATDevice { get; private set; }
        public bool isForwardingPort { get; private set; }
        public bool isListeningForPunchthrough { get; private set; }
        public bool isPunchingThrough { get; private set; }

        public event Action<ulong> OnDoneConnectingToFacilitator;

        private void Start()
        {
            // Router discovery: nothing answers.
            isDoneFindingNATDevice = true;
        }

        /// <summary>Tries to reach the facilitator; with no network it fails on the next frame.</summary>
        public IEnumerator connectToNATFacilitator()
        {
            isConnectingToFacilitator = true;
            yield return null;
            isConnectingToFacilitator = false;
            isConnectedToFacilitator = false;
            hasFailedToConnectToFacilitator = true;
            if (OnDoneConnectingToFacilitator != null) OnDoneConnectingToFacilitator(guid);
        }

        /// <summary>Asks the router to forward the port; with no router found the callback gets false.</summary>
        public void mapPort(int externalPort, int internalPort, int lifetime, Protocol protocol, string description, Action<Open.Nat.Mapping, bool> onDone = null)
        {
            isDoneFindingNATDevice = true;
            Open.Nat.Mapping mapping = new Open.Nat.Mapping(protocol == Protocol.UDP ? Open.Nat.Protocol.Udp : Open.Nat.Protocol.Tcp, internalPort, externalPort, lifetime, description);
            if (onDone != null) onDone(mapping, false);
        }

        public void RemoveAllPortMappings()
        {
            isForwardingPort = false;
        }
    }
}
