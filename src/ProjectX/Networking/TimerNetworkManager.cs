/*
 * Keeps the server's list of running countdown timers and mirrors them to clients as timer events.
 * A timer is started by ID from the serialized TimerData table, and the game and lobby countdowns
 * take their length from the current server config. Each frame on an active server, any timer past
 * its EndTime raises TimerFinished and is stopped. Clients only hear about the soonest-ending
 * timer of each TimerType. Starting, replacing or stopping a timer sends that timer again, or
 * sends a stop when no timer of the type remains. ServerUpdateTimers sends the current soonest
 * timers for one player.
 */
using SELDELOR.Utils;
using ProjectX.EventSystem;
using ProjectX.Player;
using ProjectX.UI;
using ServerConfigList;
using System;
using UnityEngine;
using UnityEngine.Networking;
using Opsive.ThirdPersonController;
using System.Collections.Generic;

namespace ProjectX.Networking
{
	public class TimerNetworkManager : NetworkBehaviour
	{
        /// <summary>
        /// Set in Awake, so the instance that woke most recently wins, and it is kept across scene
        /// loads.
        /// </summary>
        private static TimerNetworkManager instance;
        public static TimerNetworkManager Instance { get { return instance; } }

        [SerializeField]
        private TimerData timersData = null;
        /// <summary>
        /// Holds at most one entry per TimerID when filled through ServerStartTimer, which removes
        /// any entry with the same ID first.
        /// </summary>
        private List<TimerInfo> runningTimers = new List<TimerInfo>();

        private void Awake()
        {
            instance = this;
            DontDestroyOnLoad(this);
        }

        private void Update()
        {
            UpdateTimers();
        }

        private void UpdateTimers()
        {
            // Only the server expires timers, and the list is only filled by server-side methods.
            if (NetworkServer.active == false)
            {
                return;
            }

            for (int i = 0; i < runningTimers.Count; ++i)
            {
                if (Network.time > runningTimers[i].EndTime)
                {
                    ServerTimerFinished(runningTimers[i]);
                    // ServerTimerFinished removes the entry through ServerStopTimer, which shifts
                    // later entries down, so i is stepped back to recheck the same slot.
                    i--;
                }
            }
        }

        [Server]
        public void ServerStartTimer(TimerInfo.TimerID timerId)
        {
            if (timersData != null)
            {
                // The enum value is used directly as an index into timerInfo, so entry N is used
                // for the TimerID whose value is N.
                if (timersData.timerInfo.Length > (int)timerId)
                {
                    TimerInfo info = timersData.timerInfo[(int)timerId];

                    float duration = info.timerDuration;
                    // This may replace the table's duration with a server config value.
                    CheckForServerConfigDuration(timerId, ref duration);

                    ServerStartTimer(info.timerEvent, info.timerID, duration);
                }
                else
                {
                    DebugLog.LogError(this, string.Format("TimerNetworkManager - timersData does not contain info for TimerID '{0}'.", timerId.ToString()));
                }
            }
            else
            {
                DebugLog.LogError(this, string.Format("TimerNetworkManager - timersData is null, cannot load any timer data."));
            }
        }

        [Server]
        private void CheckForServerConfigDuration(TimerInfo.TimerID timerID, ref float duration)
        {
            switch (timerID)
            {
                case TimerInfo.TimerID.GameCountdown:
                    // The config gives minutes, so 5 becomes 300 seconds. Timer IDs not listed
                    // here keep the table's duration.
                    duration = Singleton<ServerConfigManager>.Instance.CurrentServerConfig.gameCountdownMins * 60;
                    break;
                case TimerInfo.TimerID.LobbyCountdown:
                    duration = Singleton<ServerConfigManager>.Instance.CurrentServerConfig.lobbyCountdownSecs;
                    break;
            }
        }

        [Server]
        private void ServerStartTimer(UITimerElement.TimerType timerType, TimerInfo.TimerID timerID, float timerDuration)
        {
            TimerInfo timerInfo;
            bool replacedSoonest = false;
            if (GetTimer(timerID, out timerInfo))
            {
                TimerInfo displayedTimerInfo;
                // Worked out before the old entry is removed, because after that there is no way
                // to tell whether the replaced timer was the one clients were showing.
                replacedSoonest = GetSoonestEndingTimer(timerType, out displayedTimerInfo) && displayedTimerInfo.timerID == timerID;
                runningTimers.Remove(timerInfo);
            }

            TimerInfo soonestTimerInfo;
            bool hasSoonestTimer = GetSoonestEndingTimer(timerType, out soonestTimerInfo);
            timerInfo = new TimerInfo(timerType, timerID, timerDuration);

            runningTimers.Add(timerInfo);

            if (!hasSoonestTimer || (hasSoonestTimer && soonestTimerInfo.EndTime > timerInfo.EndTime))
            {//first timer of type being started or timer being started is the soonest ending timer == do client start timer
                // Clients are told when the new timer becomes the soonest of its type;
                // otherwise their display keeps the earlier one unless the replaced timer was shown.
                RpcStartTimer(timerType, timerID, timerInfo.timerDuration);
            }
            else if (replacedSoonest)
            {//replaced timer was the displayed one == switch clients to the timer now ending soonest
                // Example: A ends at 100 and is shown, and B ends at 120. Restarting A to end at
                // 150 leaves B as the soonest, so clients switch to B with 120 minus the current
                // time remaining.
                RpcStartTimer(soonestTimerInfo.timerEvent, soonestTimerInfo.timerID, soonestTimerInfo.EndTime - Network.time);
            }
        }

        [Server]
        private void ServerTimerFinished(TimerInfo timer)
        {
            // The finish event is raised before the timer is removed and clients are updated.
            Opsive.ThirdPersonController.EventHandler.ExecuteEvent<TimerInfo.TimerID>(Events.GetEventIDString(EventID.TimerFinished), timer.timerID);
            ServerStopTimer(timer);
        }

        [Server]
        public void ServerStopTimer(TimerInfo.TimerID timerId)
        {
            TimerInfo timerInfo;
            if (GetTimer(timerId, out timerInfo))
            {
                ServerStopTimer(timerInfo);
            }
        }

        [Server]
        private void ServerStopTimer(TimerInfo timer)
        {
            runningTimers.Remove(timer); //remove timer that wanted to be stopped

            TimerInfo soonestTimer;
            if (GetSoonestEndingTimer(timer.timerEvent, out soonestTimer))
            {//another timer of same type exists == update clients with new timer data 
                // Clients get the remaining seconds, not an end time.
                double time = soonestTimer.EndTime - Network.time;
                RpcStartTimer(soonestTimer.timerEvent, soonestTimer.timerID, time);
            }
            else
            {//stopped timer was the last timer of that type == stop client timer
                RpcStopTimer(timer.timerEvent);
            }
        }

        [ClientRpc] //should only run on clients so can use non server checks
        private void RpcStartTimer(UITimerElement.TimerType timerType, TimerInfo.TimerID timerId, double timeRemaining)
        {
            // Raises a local StartTimer event carrying the type, ID and remaining seconds.
            Opsive.ThirdPersonController.EventHandler.ExecuteEvent<UITimerElement.TimerType, TimerInfo.TimerID, double>(Events.GetEventIDString(EventID.StartTimer), timerType, timerId, timeRemaining);
        }

        [ClientRpc] //should only run on clients so can use non server checks
        private void RpcStopTimer(UITimerElement.TimerType timerType)
        {
            Opsive.ThirdPersonController.EventHandler.ExecuteEvent<UITimerElement.TimerType>(Events.GetEventIDString(EventID.StopTimer), timerType);
        }

        [Server]
        public void ServerUpdateTimers(uint playerID)
        {
            TimerInfo timerInfo;
            // Each TimerType that has a running timer is sent on its own. Types with none send
            // nothing, so no stop reaches that player.
            foreach (var timerType in Enum.GetValues(typeof(UITimerElement.TimerType)))
            {
                UITimerElement.TimerType tt = (UITimerElement.TimerType)timerType;

                if (GetSoonestEndingTimer(tt, out timerInfo))
                {
                    // A ClientRpc reaches every client, so the player ID is sent along and
                    // RpcUpdateConnection checks it.
                    RpcUpdateConnection(playerID, timerInfo.timerID, tt, (timerInfo.EndTime - Network.time));
                }
            }
        }

        [ClientRpc]
        private void RpcUpdateConnection(uint playerID, TimerInfo.TimerID timerId, UITimerElement.TimerType timerType, double timeRemaining)
        {
            XPlayer player = Singleton<PlayerManager>.Instance.GetLocalPlayer();

            // Only the client whose local player has this ID raises the event, and the others
            // ignore it.
            if (player != null && player.PlayerID == playerID)
            {
                Opsive.ThirdPersonController.EventHandler.ExecuteEvent<UITimerElement.TimerType, TimerInfo.TimerID, double>(Events.GetEventIDString(EventID.StartTimer), timerType, timerId, timeRemaining);
            }
        }

        public bool GetSoonestEndingTimer(UITimerElement.TimerType timerEvent, out TimerInfo timerInfo)
        {
            bool foundTimerInfo = false;
            timerInfo = new TimerInfo();

            if (runningTimers.Count > 0)
            {
                for (int i = 0; i < runningTimers.Count; ++i)
                {
                    if (runningTimers[i].timerEvent == timerEvent)
                    {
                        if (foundTimerInfo == false)
                        {
                            foundTimerInfo = true;
                            timerInfo = runningTimers[i];
                        }
                        else if (runningTimers[i].EndTime < timerInfo.EndTime)
                        {
                            timerInfo = runningTimers[i];
                        }
                    }
                }
            }

            return foundTimerInfo;
        }

        public bool GetTimer(TimerInfo.TimerID timerId, out TimerInfo timerInfo)
        {
            // Returns the first entry with this ID, or false and a default TimerInfo when that
            // timer is not running.
            timerInfo = new TimerInfo();

            for (int i = 0; i < runningTimers.Count; ++i)
            {
                if (runningTimers[i].timerID == timerId)
                {
                    timerInfo = runningTimers[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the same search as GetTimer without returning the entry.
        /// </summary>
        public bool IsTimerRunning(TimerInfo.TimerID timerId)
        {
            for (int i = 0; i < runningTimers.Count; ++i)
            {
                if (runningTimers[i].timerID == timerId)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
