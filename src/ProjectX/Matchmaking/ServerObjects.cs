namespace ProjectX.Matchmaking
{
    using System;
    using System.Text;
    using UnityEngine;
    using UnityEngine.Networking;
    using SELDELOR.Utils;

    /// <summary>
    /// One server entry in the matchmaking list. A MatchCompatibility of -1 means it has not been
    /// computed yet, and ping changes reset it to that.
    /// </summary>
    public class ServerDetails
    {
        public string serverName;
        public int numberOfPlayers; // for display
        public int numberOfHumans; // for matchmaking calcs
        public string level;
        public string latency;

        internal const int PING_NOT_SET_SORT_VALUE = 9000; 


        internal const string STATUS_LOBBY_TAG = "lobby";

        internal const string STATUS_INGAME_TAG = "in_game";

        public string ipAddress; // used to match up with incoming connection messages.
        public ServerType typeOfServer;
        public string serverPassword = string.Empty;
        private float matchCompatibility = -1.0f;
        public bool hasPassword;
        public int numberOfFriends;

        protected StringBuilder ipAddressBuilder = new StringBuilder(32);

        public string gameMode;

        public string serverIP;
        public int serverPort;
        public ulong serverID;

        public bool inGame;
        // this is used for a server hopping.
        private bool hostChanging;
        private bool startServerWhenReady;

        public int rating = -1; // higher is better.

        public float lastPing = -1.0f;

        public DateTime lastConnectionAttempt = new DateTime(); // last time we tried to connect to this server. 

        public string uniqueKey = "none"; // steam lobby Id, or unique key in the dictionary will be ip:port.

		public int FriendCount {
			get { return this.numberOfFriends; }
		}

		public bool HostChanging {
			get { return this.hostChanging; }
			set { this.hostChanging = value; }
		}

        public float MatchCompatibility
        {
            get { return this.matchCompatibility; }
            set { this.matchCompatibility = value; }
        }

        public float LastPing
        {
            get { return this.lastPing; }
            // Only an actual change clears the cached compatibility, so repeated identical
            // readings keep it.
            set { if (this.lastPing != value) { this.lastPing = value; this.ResetMatchCompatibility(); } }
        }
        public bool StartServerWhenReady
        {
            get { return this.startServerWhenReady; }
            set { this.startServerWhenReady = value; }
        }
        public virtual void UpdatePing() { }

        internal void ResetMatchCompatibility()
        {
            this.MatchCompatibility = -1.0f;
        }

        internal virtual void AdvertiseGame()
        {
        }

        internal virtual void ServerJoined()
        {

        }

        internal virtual int GetFriendCount()
        {
            return 0;
        }

        /// <summary>
        /// ipAddress is rebuilt only when the IP or port really changes. Port 7777 gives
        /// "&lt;ip&gt;:7777".
        /// </summary>
        internal void UpdateServerIPandPort(string newIP, int newPort)
        {
            if (newIP != this.serverIP || newPort != this.serverPort)
            {
                // update our internals
                this.serverIP = newIP;
                this.serverPort = newPort;
                // The shared builder is cleared first, or the new address would be appended to the
                // old one.
                ipAddressBuilder.Length = 0;
                ipAddressBuilder.Append(this.serverIP);
                ipAddressBuilder.Append(':');
                ipAddressBuilder.Append(this.serverPort);
                this.ipAddress = ipAddressBuilder.ToString();
            }
        }

        public override string ToString()
        {
            return string.Format("server:{0},{1} {2} {3}:{4}", this.serverName, this.serverPassword, this.typeOfServer.ToString(), this.ipAddress, this.serverPort);
        }
    }

    class LanServerDetails : ServerDetails
    {
        internal const int BROADCAST_ELEMENT_COUNT = 11; // make this >= elements sent out including command(9+1); // so LAN doesn't have any special appending.

        private Ping ping = null;

        public LanServerDetails()
        {

        }
        /// <summary>
        /// Reads a positional broadcast: index 0 is skipped and fields 1 to 10 are read by
        /// position. Missing or unparsable fields become an empty string or the given fallback, so
        /// a short array never throws.
        /// </summary>
        public void Setup(string key, string[] gameDetails)
        {
            
            this.serverIP = GetDetail(gameDetails, 1); // ip;
            this.serverPort = ParseDetail(gameDetails, 2, 0); // port
            this.ipAddressBuilder.Length = 0;
            this.ipAddressBuilder.Append(this.serverIP);
            this.ipAddressBuilder.Append(':');
            this.ipAddressBuilder.Append(this.serverPort);
            this.ipAddress = this.ipAddressBuilder.ToString();
            this.serverName = GetDetail(gameDetails, 3); // name
            this.serverPassword = GetDetail(gameDetails, 4); // password
            this.hasPassword = !(this.serverPassword.Equals(string.Empty));
            this.level = GetDetail(gameDetails, 5); // level
            this.gameMode = GetDetail(gameDetails, 6);
            this.numberOfHumans = ParseDetail(gameDetails, 7, 0);
            this.numberOfPlayers = ParseDetail(gameDetails, 8, 0);
            // Any other value, including a missing field, counts as not in game.
            if (GetDetail(gameDetails, 9) == STATUS_INGAME_TAG) // was a thing with a 9 field lenght, but leaving as a 10 len to keep it backwards compatible.
            {
                this.inGame = true;
            }
            else
            {
                this.inGame = false;
            }

            // A rating of -1 marks a rating that was not sent.
            this.rating = ParseDetail(gameDetails, 10, -1);

            this.typeOfServer = ServerType.Lan;
            this.ping = new Ping(this.serverIP); // start a ping running
            // A Unity Ping reports -1 until it completes, so the first latency here is normally 0.
            int pingInMs = this.ping.time;
            if (pingInMs < 0)
            {
                pingInMs = 0;
            }
            this.latency = pingInMs.ToString();  // Unet doesn't do Pings (did this way so normalized in the string no matter which backend is used.
			this.uniqueKey = key;
        }

        /// <summary>
        /// A null array, an index out of range and a null element all read as an empty string.
        /// </summary>
        private static string GetDetail(string[] gameDetails, int index)
        {
            if (gameDetails == null || index < 0 || index >= gameDetails.Length)
            {
                return string.Empty;
            }
            return gameDetails[index] ?? string.Empty;
        }

        private static int ParseDetail(string[] gameDetails, int index, int fallback)
        {
            int value;
            return int.TryParse(GetDetail(gameDetails, index), out value) ? value : fallback;
        }

        /// <summary>
        /// Polls the running ping. Each completed ping records its time and starts the next one, so
        /// pinging keeps going for as long as this is called.
        /// </summary>
        public override void UpdatePing()
        {
            if (this.ping != null)
            {
                if (this.ping.isDone)
                {
                    int pingInMs = this.ping.time;
                    if (pingInMs < 0)
                    {
                        pingInMs = 0;
                    }
                    this.latency = pingInMs.ToString(); // Unet doesn't do Pings (did this way so normalized in the string no matter which backend is used.
                    // This writes the field directly, bypassing the LastPing setter, so the
                    // compatibility reset has to be done explicitly below.
                    this.lastPing = pingInMs;
                    this.ping = new Ping(this.serverIP); // start a ping running
                    if (MatchmakingManager.Instance.DebugEnabled)
                        Debug.Log("LanServerDetails::UpdatePing pingUpdated");
                    this.ResetMatchCompatibility();
                    MatchmakingManager.Instance.ServerListUpdated();
                }
            }
        }
    }
}
