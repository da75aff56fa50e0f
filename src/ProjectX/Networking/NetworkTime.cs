/*
 * Gives server and clients a shared clock that counts seconds since the server first started in
 * this process. The server recomputes serverTime on a coroutine every serverTimeUpdateRate
 * seconds, and the SyncVar carries it to clients. The client hook records the local Network.time
 * at which each value arrived. ServerTime then adds the local time that has passed since that
 * arrival, so the clock keeps moving between updates.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using ProjectX.UI;
using SELDELOR.Utils;
using ServerConfigList;

namespace ProjectX.Networking
{
    [NetworkSettings(channel = 2, sendInterval = 0.1f)]
    public class NetworkTime : NetworkBehaviour
    {
        public bool debug;
        private static float serverStartTime = 0;

        [SerializeField]
        [Tooltip("Time to wait between updates to network time on server.")]
        private float serverTimeUpdateRate = 1;
        [SyncVar(hook = "OnServerTimeChanged")]
        private float serverTime = 0;

        private float serverUpdateTime = 0;
        /// <summary>
        /// Example: serverTime 40 received at local time 200 and read at local time 201.5 gives
        /// 41.5.
        /// </summary>
        public float ServerTime { get { return (float)Network.time - (serverUpdateTime) + serverTime; } }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Static, with 0 meaning unset, so a server started again in the same process keeps
            // counting from the first start.
            if (serverStartTime == 0)
            {
                serverStartTime = (float)Network.time;
            }

            StartCoroutine(UpdateServerTimeCR());
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            if (!isServer)
            {
                // Pairs the serverTime received at spawn with its arrival time. A host skips this
                // because UpdateServerTime sets both values.
                serverUpdateTime = (float)Network.time;
            }
        }

        private IEnumerator UpdateServerTimeCR()
        {
            // The wait object is created once, so later edits to serverTimeUpdateRate do not
            // change a running coroutine.
            WaitForSeconds updateWait = new WaitForSeconds(serverTimeUpdateRate);

            while (true)
            {
                yield return updateWait;

                UpdateServerTime();
            }
        }

        private void UpdateServerTime()
        {
            serverTime = (float)Network.time - serverStartTime;
            serverUpdateTime = (float)Network.time;
            if (debug)
            {
                DebugLog.Log(this, string.Format("UpdateServerTime - Server Time: {0}", serverTime));
            }
        }

        [Client]
        private void OnServerTimeChanged(float newServerTime)
        {
            // Assigns the received value and stamps its local arrival time, which ServerTime
            // measures from.
            serverTime = newServerTime;
            serverUpdateTime = (float)Network.time;
            if (debug)
            {
                DebugLog.Log(this, string.Format("OnServerTimeChanged - Server Time: {0}, Update Time: {1}", serverTime, serverUpdateTime));
            }
        }

        public override int GetNetworkChannel()
        {
            // Matches channel 2 given in the NetworkSettings attribute.
            return 2;
        }
    }
}
