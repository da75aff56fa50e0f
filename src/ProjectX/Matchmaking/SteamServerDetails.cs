/*
 * Turns one Steam server query result into the shared ServerDetails fields and performs the
 * Steam-side actions for that server. Setup must run first, because the friend count, advertising
 * and rules query all read the stored gameserveritem_t. ServerJoined starts a rules query whose
 * per-rule callback moves the player into the server's Steam lobby. The finalizer cancels that
 * query if a handle is still held.
 */
namespace ProjectX.Matchmaking
{
    using System;
    using System.Linq;
    using UnityEngine;
    using Networking;
    using Steamworks;
    using System.Net;
    using SELDELOR.SteamLobby;

    internal class SteamServerDetails : ServerDetails
    {
        private gameserveritem_t serverData;
        private ISteamMatchmakingRulesResponse ruleResponse;
        /// <summary>
        /// Holds the handle of the rules query; Invalid means no query has been started.
        /// </summary>
        private HServerQuery rulesQuery = HServerQuery.Invalid;
        private bool debug;

        public SteamServerDetails()
        {
        }

        ~SteamServerDetails()
        {
            if (rulesQuery != HServerQuery.Invalid)
            {
                SteamMatchmakingServers.CancelServerQuery(rulesQuery);
            }
        }

        public void Setup(string key, gameserveritem_t steamServer, ServerType serverType)
        {
            string address = steamServer.m_NetAdr.GetConnectionAddressString();
            // The connection address is split on ':' and only the host part is kept. If the host
            // does not parse as an IP address, loopback is used instead.
            string[] ipAddressParts = address.Split(char.Parse(":"));
            serverData = steamServer;
            if (IPAddress.TryParse(ipAddressParts[0], out IPAddress ipResult))
            {
                serverIP = ipAddressParts[0];
            }
            else
            {
                serverIP = IPAddress.Loopback.ToString();
            }
            serverPort = serverData.m_NetAdr.GetConnectionPort();
            ipAddressBuilder.Length = 0;
            ipAddressBuilder.Append(serverIP);
            ipAddressBuilder.Append(':');
            ipAddressBuilder.Append(serverPort);
            ipAddress = ipAddressBuilder.ToString();
            serverName = serverData.GetServerName();
            hasPassword = serverData.m_bPassword;
            serverID = serverData.m_steamID.m_SteamID;
            string tags = serverData.GetGameTags();
            // The split is limited to 7 parts: index 0 is the game mode, 4 the status, 5 the
            // rating and 6 the password. Any later commas stay inside part 6.
            string[] tagParts = tags.Split(new char[] { ',' }, 7);
            if (tagParts.Length > 4 && tagParts[4] == STATUS_INGAME_TAG)
            {
                inGame = true;
            }
            else
            {
                inGame = false;
            }
            // A rating that is not a number becomes -1. With fewer than six parts, rating keeps
            // its earlier value.
            if (tagParts.Length > 5 && !int.TryParse(tagParts[5], out rating))
            {
                rating = -1;
            }
            if (tagParts.Length > 6 && hasPassword)
            {
                serverPassword = tagParts[6];
            }
            level = serverData.GetMap();
            gameMode = tagParts[0];
            numberOfHumans = serverData.m_nPlayers;
            numberOfPlayers = serverData.m_nMaxPlayers;
            numberOfFriends = GetFriendCount();
            typeOfServer = serverType;
            int ping = serverData.m_nPing;
            // Negative pings are shown as 0.
            if (ping < 0)
            {
                ping = 0;
            }
            latency = ping.ToString();
            uniqueKey = key;
        }

        internal override int GetFriendCount()
        {
            return GetFriendCountByFriendCheck();
        }

        internal int GetFriendCountByFriendCheck()
        {
            int numFriends = 0;
            string address = serverData.m_NetAdr.GetConnectionAddressString();
            string matchString = string.Format("+connect {0}", address);
            int iNumFriends = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            for (int i = 0; i < iNumFriends; i++)
            {
                FriendGameInfo_t pFriendGameInfo;
                CSteamID friend = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                string rich = SteamFriends.GetFriendRichPresence(friend, "connect");
                if (SteamFriends.GetFriendGamePlayed(friend, out pFriendGameInfo) && pFriendGameInfo.m_gameID.AppID() == SteamUtils.GetAppID() && rich.Contains(matchString))
                {
                    numFriends++;
                }
            }
            return numFriends;
        }

        internal override void AdvertiseGame()
        {
            if (SteamManager.Initialized)
            {
                // Tells Steam the local user is playing on this server, using the server's Steam
                // ID, IP and query port.
                SteamUser.AdvertiseGame(serverData.m_steamID, serverData.m_NetAdr.GetIP(), serverData.m_NetAdr.GetQueryPort());
            }
        }

        internal static void StopAdvertisingGame()
        {
            if (SteamManager.Initialized)
            {
                // Replaces the advertised server with a fixed ID and a zero address and port.
                SteamUser.AdvertiseGame(CSteamID.OutofDateGS, 0, 0);
            }
        }

        /// <summary>
        /// The response object and the query are each created at most once. Because rulesQuery is
        /// not reset to Invalid anywhere in this class, a repeated call starts no new query.
        /// </summary>
        internal override void ServerJoined()
        {
            if (serverData != null)
            {
                if (ruleResponse == null)
                {
                    // Failure and completion both route to ServerRulesUpdated; only the individual
                    // rules are acted on.
                    ruleResponse = new ISteamMatchmakingRulesResponse(new ISteamMatchmakingRulesResponse.RulesResponded(ServerRuleResponded), new ISteamMatchmakingRulesResponse.RulesFailedToRespond(ServerRulesUpdated), new ISteamMatchmakingRulesResponse.RulesRefreshComplete(ServerRulesUpdated));
                }
                if (rulesQuery == HServerQuery.Invalid)
                {
                    rulesQuery = SteamMatchmakingServers.ServerRules(serverData.m_NetAdr.GetIP(), serverData.m_NetAdr.GetQueryPort(), ruleResponse);
                }
            }
        }

        private void ServerRulesUpdated()
        {

        }

        private void ServerRuleResponded(string pchRule, string pchValue)
        {
            if (debug)
            {
                Debug.LogFormat("ServerRuleResponded {0}:{1}", pchRule, pchValue);
            }
            // Only the server_lobby rule is acted on. A parsed ID that differs from the current
            // server lobby makes the player leave that lobby. The player then joins the new lobby
            // if ServerLobby reads null and the ID is above 0, so a value of "0" only leaves any
            // current lobby.
            if (pchRule == "server_lobby")
            {
                ulong lobbySteamID = 0UL;
                if (ulong.TryParse(pchValue, out lobbySteamID))
                {
                    if (SteamManager.LobbyManager.ServerLobby != null)
                    {
                        if (SteamManager.LobbyManager.ServerLobby.LobbyID.m_SteamID != lobbySteamID)
                        {
                            SteamManager.LobbyManager.LeaveLobby(SteamManager.LobbyManager.ServerLobby);
                        }
                    }
                    if (SteamManager.LobbyManager.ServerLobby == null && lobbySteamID > 0)
                    {
                        SteamManager.LobbyManager.JoinLobby(SteamLobbyManager.LobbyTypes.ServerLobby, lobbySteamID);
                    }
                }
                else
                {
                    // A value that cannot be parsed leaves any current server lobby.
                    if (SteamManager.LobbyManager.ServerLobby != null)
                    {
                        SteamManager.LobbyManager.LeaveLobby(SteamManager.LobbyManager.ServerLobby);
                    }
                }
            }
        }

        public static string GetIPString(uint unIP)
        {
            if (unIP == 0)
            {
                return string.Empty;
            }
            else
            {
                return string.Format("{0}.{1}.{2}.{3}", (uint)(unIP >> 24 & 255), (uint)(unIP >> 16 & 255), (uint)(unIP >> 8 & 255), (uint)(unIP >> 0 & 255));
            }
        }
    }
}
