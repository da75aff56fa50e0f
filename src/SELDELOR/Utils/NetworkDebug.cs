/*
 * Samples Unity's low-level network transport counters on a fixed interval and optionally logs
 * them. Update checks the elapsed time, and CreateNewRecord takes a snapshot into a
 * NetworkDebugRecord. From the second snapshot on, it also builds a difference record from the
 * previous and new snapshots. The two logging flags are exposed as properties so DebugManager
 * toggles, registered in Awake and removed in OnDestroy, can switch them at runtime. When neither
 * client nor server is active, no snapshot is taken and the interval record is cleared.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace SELDELOR.Utils
{
    public class NetworkDebug : MonoBehaviour
    {
        [Tooltip("prints the Network Debugging running total")]
        [SerializeField]
        private bool debugTotals;

        [Tooltip("prints the difference between records")]
        [SerializeField]
        private bool debugIntervalInfo;

        private double timeAtLastRecord;
        [Tooltip("Time Between Network checks in seconds")]
        [SerializeField]
        private double timeBetweenRecordsSec = 10;

        /// <summary>
        /// Difference between the two most recent snapshots; null until two snapshots exist or
        /// while networking is inactive.
        /// </summary>
        private NetworkDebugRecord lastTimeStepStats;
        /// <summary>
        /// Latest snapshot, logged as the running totals.
        /// </summary>
        private NetworkDebugRecord lastRecord;

        // ----------------- GETTERS --------------------------
        public NetworkDebugRecord LastTimeStepStats
        {
            get { return lastTimeStepStats; }
        }

        public NetworkDebugRecord LastRecord
        {
            get { return lastRecord; }
        }

        public bool DebugTotals
        {
            get
            {
                return debugTotals;
            }

            set
            {
                debugTotals = value;
            }
        }

        public bool DebugIntervalInfo
        {
            get
            {
                return debugIntervalInfo;
            }

            set
            {
                debugIntervalInfo = value;
            }
        }

        //------------------ UNITY MESSAGES ------------------------------

        void Awake()
        {
            timeAtLastRecord = 0;

            // Each toggle is registered with this component and a property name as a string; the
            // same triple is passed to RemoveToggle in OnDestroy.
            DebugManager.Instance.RegisterToggle("net_debug_total", this, "DebugTotals");
            DebugManager.Instance.RegisterToggle("net_debug_int", this, "DebugIntervalInfo");
        }

        void OnDestroy()
        {
            DebugManager.Instance.RemoveToggle("net_debug_total", this, "DebugTotals");
            DebugManager.Instance.RemoveToggle("net_debug_int", this, "DebugIntervalInfo");
        }

        // Update is called once per frame
        void Update()
        {
            // Time.time is scaled game time, so sampling slows or stops with Time.timeScale.
            if(timeAtLastRecord + timeBetweenRecordsSec <= Time.time)
            {
                CreateNewRecord();
                // The timer advances even when no snapshot was taken because networking is
                // inactive, so retries wait a full interval.
                timeAtLastRecord = Time.time;

                //if the records have been initialized to non-null values, print to the console the stat lines
                if (debugTotals && lastRecord != null)
                {
                    lastRecord.PrintToConsole("Network Data Total");
                }

                if (debugIntervalInfo && lastTimeStepStats != null )
                {
                    lastTimeStepStats.PrintToConsole("Last TimeStep Stats");
                }
            }
        }


        //-------------------------- CLASS METHODS --------------------------------
        //Goal is to make a new Network Debug Record out of current values and to make the lastTimeStepStats equal the changed variables
        private void CreateNewRecord()
        {
            if (!NetworkClient.active && !NetworkServer.active)
            {
                // Clearing only the interval record leaves lastRecord in place, so the next
                // snapshot after networking resumes is diffed against that older one.
                lastTimeStepStats = null;
                return;
            }

            NetworkDebugRecord newRecord = new NetworkDebugRecord();
            if (lastRecord != null)
            {
                // Example: a previous snapshot of 100 outgoing packets at 10 s and a new one of
                // 160 at 20 s give a record of 60 packets over 10 seconds.
                lastTimeStepStats = new NetworkDebugRecord(lastRecord, newRecord);
            }
            lastRecord = newRecord;
            this.timeAtLastRecord = Time.time;
        }
    }

    // Class that represents one data line of the network stats
    //------------------------------------------------------------------------
    public class NetworkDebugRecord
    {
        private int outgoingPackets;
        private int incommingPackets;
        private int outgoingBytes;
        private double timeStamp;


        // ----------------------------- GETTERS -------------------------
        
        public int OutgoingPackets
        {
            get { return outgoingPackets; }
        }
        public int IncomingPackets
        {
            get { return incommingPackets; }
        }
        public int OutgoingBytes
        {
            get { return outgoingBytes; }
        }
        public double TimeStamp
        {
            get { return timeStamp; }
        }
        // ---------------------------- CONSTRUCTORS ---------------------------
        public NetworkDebugRecord()
        {
            // Reads the transport's current counters and the current game time at construction.
            outgoingPackets = NetworkTransport.GetOutgoingPacketCount();
            incommingPackets = NetworkTransport.GetIncomingPacketCountForAllHosts();
            outgoingBytes = NetworkTransport.GetOutgoingUserBytesCount();
            timeStamp = Time.time;
        }

        public NetworkDebugRecord(NetworkDebugRecord prevRec, NetworkDebugRecord newRec)
        {
            // This constructor stores differences, so its timeStamp holds an elapsed duration
            // rather than a time.
            outgoingPackets = newRec.outgoingPackets - prevRec.outgoingPackets;
            incommingPackets = newRec.incommingPackets - prevRec.incommingPackets;
            outgoingBytes = newRec.outgoingBytes - prevRec.outgoingBytes;
            timeStamp = newRec.timeStamp - prevRec.timeStamp; //units in seconds
        }

        //--------------------------- CLASS METHODS ------------------------------
        internal void PrintToConsole(string introString)
        {
            Debug.LogFormat("{0}:{1}", introString, ToString());
        }

        public override string ToString()
        {
            // Fields are printed in the order outgoing packets, incoming packets, outgoing bytes,
            // time value.
            return string.Format("outP {0} || inP {1} || OutByte {2} || TimeVal {3}",outgoingPackets, incommingPackets, outgoingBytes, timeStamp);
        }
    }
}
