/*
 * Gathers joinable servers from Steam internet queries and LAN broadcast discovery into one
 * dictionary keyed by identifier plus server type. Being a plain class, it runs its polling
 * coroutines on the MatchmakingManager singleton and keeps their handles so they can be stopped.
 * StartGettingServers starts LAN listening and creates the Steam list. UpdateServerList then
 * clears the requested type, restarts Steam polling, merges LAN broadcasts and asks every entry to
 * update its ping. New or refreshed entries trigger MatchmakingManager.ServerListUpdated, and
 * StopGettingServers stops discovery and the coroutines and empties everything.
 */
namespace ProjectX.Matchmaking
{
    using SELDELOR;
    using SELDELOR.Utils;
    using Networking;
    using Steamworks;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Networking;

    public class ServerList
    {
        public static bool debug = false;
        private SteamServerList steamServerList;
        private IEnumerator updateInternetServersCoroutine;
        private IEnumerator updateLocalDiscoveryCoroutine;
        /// <summary>
        /// Entries are keyed by CreateServerListKey as an identifier followed by a colon and a type
        /// name, so one server seen under two types gets two entries.
        /// </summary>
        private Dictionary<string, ServerDetails> serverList = new Dictionary<string, ServerDetails>();

        public ServerList()
        {
        }

        /// <summary>
        /// Returns the live dictionary itself, so callers see later additions and removals.
        /// </summary>
        public Dictionary<string, ServerDetails> CombinedServerList
        {
            get
            {
                return this.serverList;
            }
        }

        /// <summary>
        /// Empties the combined list and the Steam results and stops both coroutines, but leaves
        /// LAN discovery listening and keeps the steamServerList object.
        /// </summary>
        internal void ClearOldData()
        {
            if (Singleton<MatchmakingManager>.Instance.DebugEnabled)
            {
                UnityEngine.Debug.LogFormat("ClearOldData", new object[0]);
            }
            this.serverList.Clear();
            if (this.updateLocalDiscoveryCoroutine != null)
            {
                Singleton<MatchmakingManager>.Instance.StopCoroutine(this.updateLocalDiscoveryCoroutine);
                this.updateLocalDiscoveryCoroutine = null;
            }
            if (this.updateInternetServersCoroutine != null)
            {
                Singleton<MatchmakingManager>.Instance.StopCoroutine(this.updateInternetServersCoroutine);
                this.updateInternetServersCoroutine = null;
            }
            if (this.steamServerList != null)
            {
                this.steamServerList.ServerList.Clear();
            }
        }

        public void StartGettingServers(bool useSteam, bool useLan)
        {
            if (debug)
            {
                UnityEngine.Debug.Log("StartGettingServers");
            }
            if (useLan)
            {
                if (debug)
                {
                    UnityEngine.Debug.Log("StartGettingServers - Using Lan");
                }
                if (UNetManager.Instance.StartDiscoveryListening())
                {
                    if (debug)
                    {
                        UnityEngine.Debug.Log("StartGettingServers - StartDiscoveryListening");
                    }
                    // The LAN polling coroutine starts only when listening actually began, and it
                    // runs until discovery stops.
                    this.updateLocalDiscoveryCoroutine = this.UpdateDiscovery(UNetManager.Instance.netDiscovery.timeToLive);
                    Singleton<MatchmakingManager>.Instance.StartCoroutine(this.updateLocalDiscoveryCoroutine);
                }
            }
            if (useSteam)
            {
                if (debug)
                {
                    UnityEngine.Debug.Log("StartGettingServers - Using Steam");
                }
                // A new SteamServerList replaces any earlier one. UpdateServerList starts the
                // Steam coroutine only while this object exists and is not already requesting.
                this.steamServerList = new SteamServerList();
            }
            if (debug)
            {
                UnityEngine.Debug.Log("StartGettingServers - Updating Server List ...");
            }
            this.UpdateServerList(ServerType.All);
        }

        public void StopGettingServers()
        {
            if (Singleton<MatchmakingManager>.Instance.DebugEnabled)
            {
                UnityEngine.Debug.LogFormat("StopGettingServers", new object[0]);
            }
            UNetManager.Instance.StopDiscovery();
            if (this.updateLocalDiscoveryCoroutine != null)
            {
                if (Singleton<MatchmakingManager>.Instance.DebugEnabled)
                {
                    UnityEngine.Debug.LogFormat("StopGettingServers updateLocalDiscoveryCoroutine", new object[0]);
                }
                Singleton<MatchmakingManager>.Instance.StopCoroutine(this.updateLocalDiscoveryCoroutine);
                this.updateLocalDiscoveryCoroutine = null;
            }
            if (this.updateInternetServersCoroutine != null)
            {
                if (Singleton<MatchmakingManager>.Instance.DebugEnabled)
                {
                    UnityEngine.Debug.LogFormat("StopGettingServers updateInternetServersCoroutine", new object[0]);
                }
                Singleton<MatchmakingManager>.Instance.StopCoroutine(this.updateInternetServersCoroutine);
                this.updateInternetServersCoroutine = null;
            }
            if (Singleton<MatchmakingManager>.Instance.DebugEnabled)
            {
                UnityEngine.Debug.LogFormat("null steamServerList", new object[0]);
            }
            // ClearOldData finds the coroutine handles already null here, then clears the Steam
            // results before the Steam list object is dropped on the next line.
            this.ClearOldData();
            this.steamServerList = null;
        }

        private IEnumerator UpdateDiscovery(double updateInterval)
        {
            // Waits half of timeToLive seconds between passes; with a timeToLive of 4 the LAN list
            // is refreshed every 2 seconds.
            WaitForSeconds updateWait = new WaitForSeconds(((float)updateInterval) / 2f);
            // The loop, and so the coroutine, ends once the discovery component is destroyed or
            // stops running.
            while (UNetManager.Instance.netDiscovery && UNetManager.Instance.netDiscovery.running)
            {
                yield return updateWait;

                if (debug)
                {
                    UnityEngine.Debug.Log("UpdateDiscovery");
                }
                this.UpdateServerList(ServerType.Lan);
            }
        }

        public void UpdateAllServerLists()
        {
            if (debug)
            {
                UnityEngine.Debug.Log("UpdateAllServerLists");
            }
            this.UpdateServerList(ServerType.All);
        }

        public void UpdateServerList(ServerType typeToUpdate = ServerType.All)
        {
            if (debug)
            {
                UnityEngine.Debug.LogFormat("UpdateServerList - Type: {0}", new object[] { typeToUpdate.ToString() });
            }
            bool isUpdatingAll = typeToUpdate == ServerType.All;
            // Order matters: entries of the requested type are cleared first, then refilled from
            // Steam and LAN, and pings are updated last on whatever remains.
            this.ClearServerList(typeToUpdate);
            if (isUpdatingAll || typeToUpdate == ServerType.Dedicated || typeToUpdate == ServerType.Listen)
            {
                this.UpdateInternetServers(typeToUpdate);
            }
            // DedicatedLAN requests also go through the LAN discovery path, which keys its entries
            // under the Lan type.
            if (isUpdatingAll || typeToUpdate == ServerType.Lan || typeToUpdate == ServerType.DedicatedLAN)
            {
                if (debug)
                {
                    UnityEngine.Debug.Log("UpdateServerList - Updating Local Discovery List");
                }
                this.UpdateLocalDiscoveryList();
            }
            this.UpdatePings();
        }

        public void UpdateInternetServers(ServerType serverType)
        {
            if (debug)
            {
                Debug.Log("UpdateInternetServers");
            }
            // Nothing happens when Steam is not in use or a request is already in flight, so a
            // running refresh is not restarted.
            if (this.steamServerList != null && !this.steamServerList.IsRequestingServers)
            {
                if (this.updateInternetServersCoroutine != null)
                {
                    if (debug)
                    {
                        Debug.Log("UpdateInternetServers - Stopping Coroutine");
                    }
                    Singleton<MatchmakingManager>.Instance.StopCoroutine(this.updateInternetServersCoroutine);
                    this.updateInternetServersCoroutine = null;
                }
                // While MatchmakingManager has a ConnectingServer, no new query starts, even
                // though any running coroutine was already stopped above.
                if (Singleton<MatchmakingManager>.Instance.ConnectingServer == null)
                {
                    // Polls every 1 second. The quickplay name-match flag forces the name and
                    // password filter even when no password is set.
                    this.updateInternetServersCoroutine = this.CheckForInternetServers(serverType, 1f, Singleton<MatchmakingManager>.Instance.QuickplayNameMatch);
                    Singleton<MatchmakingManager>.Instance.StartCoroutine(this.updateInternetServersCoroutine);
                    if (debug)
                    {
                        Debug.Log("UpdateInternetServers - Started Coroutine");
                    }
                }
                else if (debug)
                {
                    Debug.Log("UpdateInternetServers - Tried to start Coroutine but ConnectingServer is set");
                }
            }
        }

        private IEnumerator CheckForInternetServers(ServerType serverType, float updateInterval, bool forceNameCheck)
        {
            if (debug)
            {
                Debug.Log("CheckForInternetServers");
            }
            // Waits frame by frame until a Steam list exists and any earlier request has finished,
            // so the refresh below is not issued on top of another one.
            while (this.steamServerList == null)
            {
                if (debug)
                {
                    UnityEngine.Debug.LogFormat("CheckForInternetServers - Server List is NULL, waiting for next frame ...", new object[0]);
                }
                yield return new WaitForEndOfFrame();
            }

            while (this.steamServerList.IsRequestingServers)
            {
                if (debug)
                {
                    Debug.Log("CheckForInternetServers - Already Requesting Servers, waiting for next frame ...");
                }
                yield return new WaitForEndOfFrame();
            }

            string serverName = string.Empty;
            string serverPassword = string.Empty;
            // Filters apply only when a match password is set or a name check is forced; otherwise
            // empty strings are passed.
            if ((!string.IsNullOrEmpty(UNetManager.Instance.GetPassword())) || forceNameCheck)
            {
                serverName = UNetManager.Instance.NameFilter;
                serverPassword = UNetManager.Instance.MatchPassword;
            }

            this.steamServerList.RefreshInternetServers(serverType, serverName, serverPassword);
            WaitForSeconds updateWait = new WaitForSeconds(updateInterval);
            // Each pass after the wait merges everything Steam has returned so far. The loop ends
            // at the first check after the request finishes, so results that arrive during the
            // last wait are still merged.
            while (this.steamServerList != null && this.steamServerList.IsRequestingServers)
            {
                if (debug)
                {
                    UnityEngine.Debug.LogFormat("CheckForInternetServers - Update Interval: {0}", new object[] { updateInterval });
                }
                yield return updateWait;
                if (debug)
                {
                    UnityEngine.Debug.LogFormat("CheckForInternetServers while after delay", new object[0]);
                }
                if (this.steamServerList != null && this.steamServerList != null && (this.steamServerList.ServerList != null && this.steamServerList.ServerList.Count > 0))
                {
                    bool isListUpdated = false;
                    for (int i = 0; i < this.steamServerList.ServerList.Count; i++)
                    {
                        gameserveritem_t serverData = this.steamServerList.ServerList[i];
                        if (debug)
                        {
                            UnityEngine.Debug.LogFormat("CheckForInternetServers - Server Num: {0}", new object[] { i });
                        }
                        // Tags are matched as substrings, with "listen" checked first. A server
                        // carrying neither tag keeps the requested type, which may be All.
                        ServerType foundServerType = serverType;
                        if (serverData.GetGameTags().Contains("listen"))
                        {
                            foundServerType = ServerType.Listen;
                        }
                        else if (serverData.GetGameTags().Contains("dedicated"))
                        {
                            foundServerType = ServerType.Dedicated;
                        }

                        // Existing entries also count as updated, so ServerListUpdated fires after
                        // every pass that finds at least one Steam server.
                        if (AddToServerList(serverData, foundServerType))
                        {
                            isListUpdated = true;
                        }
                    }
                    if (isListUpdated)
                    {
                        Singleton<MatchmakingManager>.Instance.ServerListUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new SteamServerDetails, or for a known key refreshes its ping and friend count;
        /// both paths return true.
        /// </summary>
        private bool AddToServerList(gameserveritem_t steamServer, ServerType serverType)
        {
            // For example, Steam ID 123 found as a listen server gets the key "123:Listen".
            string serverKey = this.CreateServerListKey(steamServer.m_steamID.ToString(), serverType);
            bool hasUpdated = false;
            if (!this.serverList.ContainsKey(serverKey))
            {
                SteamServerDetails newServerDetails = new SteamServerDetails();
                newServerDetails.Setup(serverKey, steamServer, serverType);
                if (debug)
                {
                    UnityEngine.Debug.LogFormat("Added Server to List - Type:{0}, Unique Key {1}", new object[] { serverType.ToString(), newServerDetails.uniqueKey });
                }
                if (Singleton<MatchmakingManager>.Instance.DebugEnabled)
                {
                    UnityEngine.Debug.Log("ServerList::AddToServerList");
                }
                this.serverList.Add(newServerDetails.uniqueKey, newServerDetails);
                hasUpdated = true;
            }
            else
            {
                ServerDetails existingServerDetails = this.serverList[serverKey];
                existingServerDetails.LastPing = steamServer.m_nPing;
                existingServerDetails.numberOfFriends = existingServerDetails.GetFriendCount();
                if (debug)
                {
                    UnityEngine.Debug.LogFormat("Ping updated on server - Key: {0}, Ping: {1}", new object[] { serverKey, steamServer.m_nPing });
                }
                hasUpdated = true;
            }
            return hasUpdated;
        }

        private void UpdateLocalDiscoveryList()
        {
            NetDiscovery discovery = UNetManager.Instance.netDiscovery;
            if (debug)
            {
                UnityEngine.Debug.LogFormat("UpdateLocalDiscoveryList", new object[0]);
            }
            // Only a running discovery component in client mode is read; otherwise the LAN entries
            // stay as they are.
            if (discovery && discovery.running && discovery.isClient)
            {
                if (debug)
                {
                    UnityEngine.Debug.LogFormat("UpdateLocalDiscoveryList - Net Discovery Running", new object[0]);
                }
                // Expired entries are copied into a separate dictionary first, because removing
                // from expiryTimes while enumerating it would throw.
                Dictionary<string, double> dictionary = (from entry in discovery.expiryTimes
                                                         where entry.Value < UnityEngine.Network.time
                                                         select entry).ToDictionary<KeyValuePair<string, double>, string, double>(entry => entry.Key, entry => entry.Value);
                using (Dictionary<string, double>.Enumerator enumerator = dictionary.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        string key = enumerator.Current.Key;
                        discovery.expiryTimes.Remove(key);
                        discovery.broadcastsReceived.Remove(key);
                        // The removal key must match the one AddToServerList builds, which is the
                        // broadcast key with the Lan type.
                        string serverKey = this.CreateServerListKey(key, ServerType.Lan);
                        this.serverList.Remove(serverKey);
                        if (debug)
                        {
                            UnityEngine.Debug.LogFormat("UpdateLocalDiscoveryList - Removing Server with Key: {0}", new object[] { serverKey });
                        }
                    }
                }
                using (Dictionary<string, NetworkBroadcastResult>.Enumerator enumerator2 = discovery.broadcastsReceived.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        KeyValuePair<string, NetworkBroadcastResult> current = enumerator2.Current;
                        string key2 = current.Key;
                        NetworkBroadcastResult result2 = current.Value;
                        // Broadcast bytes are decoded as UTF-16, so the fields split correctly
                        // only if the sender encoded them the same way.
                        string data = System.Text.Encoding.Unicode.GetString(result2.broadcastData);
                        if (debug)
                        {
                            UnityEngine.Debug.LogFormat("Adding Server - Key: {0}, Address {1}, data: {2}", new object[] { key2, result2.serverAddress, data });
                        }
                        this.AddToServerList(key2, data);
                    }
                }
            }
        }

        /// <summary>
        /// A LAN server already in the list is left untouched. A changed broadcast is not picked up
        /// until its entry is removed by expiry pruning or a full clear.
        /// </summary>
        public void AddToServerList(string key, string roomString)
        {
            if (debug)
            {
                UnityEngine.Debug.LogFormat("AddToServerList - Key: {0}", new object[] { key });
            }
            string serverKey = this.CreateServerListKey(key, ServerType.Lan);
            if (!this.serverList.ContainsKey(serverKey))
            {
                string[] strArray = roomString.Split(new char[] { ':' });
                // Accepts only payloads with exactly 11 colon-separated fields whose first field
                // equals the LAN identifier; any other payload is ignored.
                if ((strArray.Length == 11) && (strArray[0] == UNetManager.Instance.LanIdentifierName))
                {
                    LanServerDetails newServerDetails = new LanServerDetails();
                    newServerDetails.Setup(serverKey, strArray);
                    // Without a password or a quickplay name match, every valid server is listed;
                    // otherwise only a server whose name equals NameFilter is listed.
                    if ((string.IsNullOrEmpty(UNetManager.Instance.GetPassword()) && !Singleton<MatchmakingManager>.Instance.QuickplayNameMatch) || newServerDetails.serverName == UNetManager.Instance.NameFilter)
                    {
                        if (debug)
                        {
                            UnityEngine.Debug.LogFormat("Added Server to List - Unique Key {0}", new object[] { newServerDetails.uniqueKey });
                        }
                        this.serverList.Add(newServerDetails.uniqueKey, newServerDetails);
                        Singleton<MatchmakingManager>.Instance.ServerListUpdated();
                    }
                }
            }
        }

        /// <summary>
        /// Asks each entry to refresh its ping. It is called last in UpdateServerList, so newly
        /// added entries are included.
        /// </summary>
        private void UpdatePings()
        {
            foreach (KeyValuePair<string, ServerDetails> entry in this.serverList)
            {
                entry.Value.UpdatePing();
            }
        }

        /// <summary>
        /// Joins the identifier and type name with a colon, so "abc" with Lan gives "abc:Lan".
        /// </summary>
        private string CreateServerListKey(string serverIdentifier, ServerType serverType)
        {
            return string.Format("{0}:{1}", serverIdentifier, serverType.ToString());
        }

        private void ClearServerList(ServerType typeToClear = ServerType.All)
        {
            // A Lan request clears nothing. LAN entries leave only through expiry pruning, an All
            // clear or ClearOldData.
            if (typeToClear == ServerType.Lan)
            {
                return;
            }
            // Takes a snapshot of the matching entries before removing them, since the dictionary
            // cannot change during its own enumeration; All selects every entry.
            Dictionary<string, ServerDetails> dictionary = (from clearMe in this.serverList
                                                            where (typeToClear == ProjectX.ServerType.All) || (clearMe.Value.typeOfServer == typeToClear)
                                                            select clearMe).ToDictionary<KeyValuePair<string, ServerDetails>, string, ServerDetails>(clearMe => clearMe.Key, clearMe => clearMe.Value);
            using (Dictionary<string, ServerDetails>.Enumerator enumerator = dictionary.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, ServerDetails> current = enumerator.Current;
                    this.serverList.Remove(current.Key);
                }
            }
        }
    }
}
