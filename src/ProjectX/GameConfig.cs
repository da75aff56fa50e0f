/*
 * Holds game settings on one object that survives scene loads. Most of the settings are set in the
 * Unity inspector or by other code. The region override is filled in from a plain text file. On
 * Start it builds the file path beside the data folder, reads every line into configData, and then
 * scans those lines for pairs where a key line is followed by its value on the next line. Only the
 * region key is read here; if the file is missing or empty, every field keeps its inspector or
 * default value.
 */
using SELDELOR.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectX
{
    public class GameConfig : Singleton<GameConfig>
    {
        public bool debug = false;

        public SpawnLocationType spawnLocationType;
        public bool useNetSimlator = false;
        public int netSimulatorLatency = 0;
        public int netSimulatorPacketLoss = 0;
        private string gameConfigFileName = "game_config.txt";
        private string gameConfigFileLocation = string.Empty;
        private List<string> configData = new List<string>();
        public string playerName = string.Empty;
        public bool disableSecurity = false;
        public bool disableHonour = false;
        public ulong playerSteamID = 0;
        /// <summary>
        /// NonSerialized keeps Unity from storing a value for this field with the object, so it
        /// starts from its initializer of -1 unless code sets it.
        /// </summary>
        [NonSerialized]
        public int gameLengthOverride = -1;

        public float timeForQuarryAfterKill = 5.0f;
        public int maxNPCs = -1;
        public int maxGuards = -1;
        public float flySpeed;
        public float flyFastSpeed;
        public bool hideHUD = false;
        public bool disableVignetteOutlines = false;
        public bool disableWeaponSpawnerEffect = false;
        public bool disableWeaponSpawnerInfo = false;
        public bool unlockAllSkins = false;
        [NonSerialized]
        public string awsRegionOverride = string.Empty;
        [NonSerialized]
        public bool disableAFKKick = false;
        [NonSerialized]
        public float counterCooldownOverride = -1;

        protected void Awake()
        {
            // Keeps the config object, and with it the singleton instance, alive when scenes
            // change.
            UnityEngine.Object.DontDestroyOnLoad(this);
        }

        void Start()
        {
            this.Initialise();
        }

        private void Initialise()
        {
            // Points one folder above Application.dataPath, so the file sits beside the data
            // folder rather than inside it.
            this.gameConfigFileLocation = Application.dataPath + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + this.gameConfigFileName;
            if (this.debug)
            {
                UnityEngine.Debug.Log("Game Config File Location: " + this.gameConfigFileLocation);
            }
            this.ReadConfigDataFromFile(this.gameConfigFileLocation);
            this.ParseConfigData();
        }

        private List<string> ReadFileToList(string filePath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    var lines = new List<string>();
                    while (!reader.EndOfStream)
                    {
                        lines.Add(reader.ReadLine());
                    }
                    return lines;
                }
            }
            catch
            {
                // Any read failure, such as a missing file, gives null instead of throwing, and
                // ParseConfigData checks for that before reading.
                return null;
            }
        }

        private void ReadConfigDataFromFile(string fileName)
        {
            this.configData = this.ReadFileToList(fileName);
        }

        private void ParseConfigData()
        {
            if (null != this.configData && this.configData.Count > 0)
            {
                string data = string.Empty;
                data = this.GetConfigData("region");
                if (!string.IsNullOrEmpty(data))
                {
                    this.awsRegionOverride = data;
                    if (this.debug)
                    {
                        UnityEngine.Debug.LogFormat("Game Config - AWS Region Override: {0}", this.awsRegionOverride);
                    }
                }
            }
        }

        private string GetConfigData(string configName)
        {
            for (int i = 0; i < this.configData.Count; i++)
            {
                string line = this.configData[i];
                // A line matches if it contains the key anywhere, and the first match wins. Its
                // value is the following line, so the lines "region" then "X" return "X". A
                // matching line that is the last line is passed over because it has no value after
                // it.
                if (line.Contains(configName) && this.configData.Count > (i + 1))
                {
                    return this.configData[i + 1];
                }
            }
            return null;
        }
    }
}
