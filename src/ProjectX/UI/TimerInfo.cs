using System;
using UnityEngine;
using UnityEngine.Networking;
using ProjectX.EventSystem;

namespace ProjectX.UI
{
    /// <summary>
    /// Serialised timer description whose start is stamped with Network.time, so remaining time is
    /// measured on the shared network clock.
    /// </summary>
    [Serializable]
    public struct TimerInfo
    {
        public TimerID timerID;
        public UITimerElement.TimerType timerEvent;
        public float timerDuration;
        [HideInInspector] public double startTime;

        public TimerInfo(UITimerElement.TimerType setTimerEvent, TimerID setTimerID, float setTimerDuration)
        {
            timerEvent = setTimerEvent;
            timerID = setTimerID;
            timerDuration = setTimerDuration;
            startTime = Network.time;
        }

        public double EndTime
        {
            get { return startTime + timerDuration; }
        }

        /// <summary>
        /// Goes negative once the timer has passed its end; callers must clamp if they need a
        /// non-negative value.
        /// </summary>
        public double TimeRemaining
        {
            get { return EndTime - Network.time; }
        }

        public enum TimerID
        {
            LobbyCountdown, // Seconds until game start
            LeaderboardWinnerCountdown, // Seconds left to wait for leaderboard winner countdown
            LeaderboardAccoladesCountdown, // Seconds left to wait for leaderboard accolades
            LeaderboardStatsCountdown, // Seconds left to wait for leaderboard stats
            GameCountdown, // How long until the game is over (usually in minutes)
            GameStart, // How long until the game starts (usually in seconds)
            LobbyAllPlayersReady, // Seconds left until game start when all players are ready
        }
    }
}
