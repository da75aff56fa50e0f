/*
 * Extends Unity's LAN broadcast discovery so it remembers when each sending address was last
 * heard, and can join a game announced in a broadcast. Each received broadcast moves that
 * address's expiry to the current network time plus timeToLive seconds. AutoJoinFirstLanGameFound
 * reads a colon-separated announcement. When it matches this game's LAN identifier and no client
 * exists yet, it sets UNetManager up as a LAN client and queues the announced scene.
 */
using ProjectX.Levels;
using UnityEngine;
using UnityEngine.Networking;
using SELDELOR.Utils;
using System.Collections.Generic;

namespace ProjectX.Networking
{
	public class NetDiscovery : NetworkDiscovery 
	{
        public static bool bDebug = false;
        public const char DataSplitChar = ':';
        public const char DataReplacementChar = ' ';
        public double timeToLive = 6;
        /// <summary>
        /// Keyed by sender address, each value is an absolute Network.time deadline: a broadcast
        /// heard at time 100 with timeToLive 6 stores 106.
        /// </summary>
        public Dictionary<string, double> expiryTimes = new Dictionary<string, double>();

        public override void OnReceivedBroadcast(string fromAddress, string data)
        {
            if (bDebug)
            {
                Debug.LogFormat("NetworkDiscovery - fromAddress: {0} data: {1}", fromAddress, data);
            }

            base.OnReceivedBroadcast(fromAddress, data);

            double time;
            // A first broadcast from an address adds an entry, and a repeat overwrites the
            // deadline, so each address has one entry.
            if (expiryTimes.TryGetValue(fromAddress, out time))
            {
                expiryTimes[fromAddress] = Network.time + timeToLive;
            }
            else
            {
                expiryTimes.Add(fromAddress, Network.time + timeToLive);
            }
        }

        public void AutoJoinFirstLanGameFound(string fromAddress, string data)
        {
            // Fields read are 0 the LAN identifier, 1 the address, 2 the port, 4 the password and
            // 5 the scene name. A message that does not split into exactly 11 parts is ignored.
            var nameSplit = data.Split(DataSplitChar);

            if (nameSplit.Length == 11)
            {
                if (nameSplit[0] == UNetManager.Instance.LanIdentifierName)
                {
                    if (UNetManager.Instance != null && UNetManager.Instance.client == null)
                    {
                        UNetManager.Instance.networkAddress = nameSplit[1];
                        UNetManager.Instance.networkPort = System.Convert.ToInt32(nameSplit[2]);
                        UNetManager.Instance.GameType = CreatedGameType.LanClient;
                        UNetManager.Instance.SetPassword(nameSplit[4]);
                        string sceneName = nameSplit[5];

                        Singleton<LevelManager>.Instance.SetNextLevel(sceneName, true);
                    }
                }
            }
        }
	}
}
