/*
 * Tracks one lobby's members and the game server address it points to. Members sit in a list and
 * are looked up by their 64-bit Steam ID; each CSteamID overload unwraps m_SteamID and calls the
 * ulong version. SetGameServer stores a new address and raises readyForReconnect when that address
 * differs from the one the network manager holds and no local server is running. The flag can be
 * read and cleared through ReadyForReconnect.
 */
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

namespace SELDELOR.SteamLobby
{
    internal class SteamLobbyData
    {
        private List<SteamLobbyMember> m_lobbyMembers = new List<SteamLobbyMember>();
        private CSteamID lobbyID;
        
        //connect params
        private string gameIP = string.Empty;
        /// <summary>
        /// Only SetGameServer sets this to true, and only the ReadyForReconnect setter sets it back
        /// to false.
        /// </summary>
        private bool readyForReconnect = false;
        private uint gamePort = 0;

        internal SteamLobbyData(CSteamID newLobbyID)
        {
            lobbyID = newLobbyID;
        }

        internal CSteamID LobbyID
        {
            get { return lobbyID; }
        }

        public bool ReadyForReconnect
        {
            get
            {
                return readyForReconnect;
            }
            set
            {
                readyForReconnect = value;
            }
        }

        public string GameIP
        {
            get { return gameIP; }
            set { gameIP = value; }
        }

        public uint GamePort
        {
            get { return gamePort; }
            set { gamePort = value; }
        }

        /// <summary>
        /// Duplicates are not checked, so the same member added twice stays in the list twice until
        /// RemoveMember is called for each copy.
        /// </summary>
        internal void AddMember(SteamLobbyMember newMember)
        {
            m_lobbyMembers.Add(newMember);
        }

        internal int MemberCount()
        {
            return m_lobbyMembers.Count;
        }

        internal void RemoveMember(CSteamID memberID)
        {
            RemoveMember(memberID.m_SteamID);
        }

        internal void RemoveMember(ulong memberID)
        {
            // A missing ID is ignored rather than treated as an error.
            SteamLobbyMember memberToRemove = GetMemberForSteamID(memberID);
            if (memberToRemove != null)
            {
                m_lobbyMembers.Remove(memberToRemove);
            }
        }

        internal void ClearLobbyData()
        {
            m_lobbyMembers.Clear();
        }

        internal SteamLobbyMember GetMemberForSteamID(CSteamID memberID)
        {
            return GetMemberForSteamID(memberID.m_SteamID);
        }

        /// <summary>
        /// Returns null when no member matches, including when the list is empty; with several
        /// matches, the first one added wins.
        /// </summary>
        internal SteamLobbyMember GetMemberForSteamID(ulong memberID)
        {
            SteamLobbyMember member = null;
            if (m_lobbyMembers.Count > 0)
            {
                member = m_lobbyMembers.FirstOrDefault(s => s.MemberSteamID.m_SteamID == memberID);
            }

            return member;
        }

        internal void SetGameServer(string serverIP, uint serverPort)
        {
            // Acts only on a change: two calls with the same IP and port 7777 update the data on
            // the first call and log an error on the second.
            if (gameIP != serverIP || gamePort != serverPort)
            {
                gameIP = serverIP;
                gamePort = serverPort;
                // An empty IP clears the stored server without raising the reconnect flag.
                if (gameIP.Length > 0)
                {
                    //check if already on the server, might be handling this message twice as a member only
                    if (ProjectX.Networking.UNetManager.Instance.networkAddress != serverIP ||
                        ProjectX.Networking.UNetManager.Instance.networkPort != serverPort)
                    {
                        // A machine already running the server never flags itself for reconnect.
                        if (!NetworkServer.active)
                        {
                            readyForReconnect = true;
                        }
                    }
                }

                if (SteamLobbyManager.Instance.LobbyDebug)
                {
                    Debug.Log(string.Format("SetGameServer called {0}:{1} readyForReconnect:{2}", gameIP, gamePort, readyForReconnect));
                }
            }
            else
            {
                Debug.LogErrorFormat("SetGameServer called but data not changed {0}:{1} readyForReconnect:{2}", gameIP, gamePort, readyForReconnect);
            }
        }
    }
}
