/*
 * Server-side bot population control: it tops a match up to the server config's bot count while
 * keeping bots plus connected players within eight. OnStartServer first fixes the synced name
 * seed, rolling a new one and storing it on UNetManager or reusing the stored one, so bot names
 * hash the same for the same indexes. InitBots adds or removes bots in one pass, and CreateBot
 * builds each bot from a spawn point, weighted type and skin, prefab, name and network spawn.
 * PlayerJoinedGameInProgress and PlayerDisconnected then trim or refill one bot, using lastBotIdx
 * and the spawned-bot list that InitBots resets.
 */
using SELDELOR.Utils;
using ProjectX;
using ProjectX.Characters;
using ProjectX.Data;
using ProjectX.Networking;
using ProjectX.Player;
using ServerConfigList;
using UnityEngine;
using UnityEngine.Networking;

namespace SELDELOR.AI
{
    public class BotManager : NetworkBehaviour
    {
        /// <summary>
        /// Static switches for verbose logging; debug covers seed, spawn and removal messages,
        /// debugRandomSkin the skin selection trace.
        /// </summary>
        private static bool debug = false;
        private static bool debugRandomSkin = false;
        /// <summary>
        /// Set by Awake, so the last BotManager to awake is the one Instance returns.
        /// </summary>
        private static BotManager instance;

        [SerializeField]
        [Tooltip("Max distance used for sorting bots when kicking, distance greater than this is counted as equal")]
        private float maxSortDist = 20f;

        /// <summary>
        /// Seed for bot display names; as a SyncVar the server's value is replicated to clients.
        /// </summary>
        [SyncVar]
        private int randomBotNameSeed;

        /// <summary>
        /// Loop index of the last bot InitBots spawned, or -1 when none did; PlayerDisconnected
        /// advances it so a replacement bot hashes to the next name slot.
        /// </summary>
        private int lastBotIdx = -1;
        
        /// <summary>
        /// Type and skin of one bot this manager spawned, compared against new picks so repeats get
        /// lower weight.
        /// </summary>
        class SpawnedBotData
        {
            public ProjectX.Characters.CharacterType type;
            public int skinIdx;

            public SpawnedBotData(ProjectX.Characters.CharacterType charType, int skin)
            {
                type = charType;
                skinIdx = skin;
            }
        }
        /// <summary>
        /// Cleared by InitBots and appended by CreateBot whenever the bot prefab has a
        /// PlayerCharacter.
        /// </summary>
        private System.Collections.Generic.List<SpawnedBotData> botSpawnedData = new System.Collections.Generic.List<SpawnedBotData>();

        #region UPROPERTIES
        static public BotManager Instance { get { return instance; } }
        public float MaxSortDist { get { return maxSortDist; } }

        public int RandomBotNameSeed { get { return randomBotNameSeed; } }
        #endregion

        #region UNITY FUNCTIONS
        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
        }
        #endregion

        #region NetworkBehavior
        /// <summary>
        /// On the first start it rolls a new seed, stores it on UNetManager and marks it done; on
        /// later starts it reuses the stored seed when that is zero or more, otherwise the current
        /// value is kept. Without a UNetManager the seed keeps its default.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();

            if (UNetManager.Instance != null)
            {
                if (!UNetManager.Instance.HasResetBotNames)
                {
                    ResetRandomBotNameSeed();
                    UNetManager.Instance.SetSavedRandomBotNameSeed(randomBotNameSeed);
                    UNetManager.Instance.SetHasResetBotNames(true);
                }
                else if (UNetManager.Instance.SavedRandomBotNameSeed >= 0)
                {
                    SetRandomBotNameSeed(UNetManager.Instance.SavedRandomBotNameSeed);
                }
            }
        }
        #endregion

        private void ResetRandomBotNameSeed()
        {
            // Random.Range with int bounds excludes the maximum, so the seed lies between 0 and
            // int.MaxValue - 1.
            randomBotNameSeed = UnityEngine.Random.Range(0, int.MaxValue);
            if (debug)
            {
                DebugLog.Log(this, string.Format("ResetRandomBotNameSeed: {0}", randomBotNameSeed));
            }
        }

        private void SetRandomBotNameSeed(int nameSeed)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("SetRandomBotNameSeed: {0}", nameSeed));
            }
            randomBotNameSeed = nameSeed;
        }

        /// <summary>
        /// Reconciles the bot count with the server config and returns how many bots this call
        /// spawned; a call that removes bots returns 0. The cap of eight players is fixed here in
        /// both branches, not read from the config.
        /// </summary>
        public int InitBots()
        {
            int botsToSpawn = 0;
            int maxPlayers = 8;
            lastBotIdx = -1;
            botSpawnedData.Clear();

            // Without a config the target stays 0, so the subtraction below turns every existing
            // bot into a removal.
            if (ServerConfigManager.Instance != null && ServerConfigManager.Instance.CurrentServerConfig != null)
            {
                botsToSpawn = ServerConfigManager.Instance.CurrentServerConfig.numberOfBots;
                maxPlayers = 8;
            }
            else
            {
                Debug.LogError("BotManager::CreateBots - CurrentServerConfig is null!");
            }

            //Subract any bots we already have
            botsToSpawn -= PlayerManager.Instance.BotCount;

            //Check for total players and if spawning more bots would exceed maxplayers, reduce numBots accordingly
            int currPlayers = PlayerManager.Instance.ConnectedPlayerIDs.Count;

            // Example: config asks for 5 bots, 2 already exist and 6 IDs are connected, so 3 are
            // wanted but only 2 slots are free.
            int availableSpawns = maxPlayers - currPlayers;

            // Removals are limited to eight per call. With more than eight IDs connected the upper
            // bound is negative; for 10 connected it is -2, so at least two bots are removed.
            botsToSpawn = Mathf.Clamp(botsToSpawn, -8, availableSpawns);

            if (debug)
            {
                Debug.LogFormat("BotManager::CreateBots - starting new game with {0} bots.", botsToSpawn);
            }

            // The counts are computed first, but nothing is spawned or removed unless this is the
            // active server; lastBotIdx and the spawned list are already reset by then.
            if (!NetworkServer.active)
            {
                Debug.LogError("BotManager::CreateBots called but NetworkServer is not active!");
                return 0;
            }

            if (botsToSpawn == 0)
            {
                return 0;
            }

            int botsSpawned = 0;
            if (botsToSpawn < 0)
            {
                int numToRemove = Mathf.Abs(botsToSpawn);
                for (int i = 0; i < numToRemove; ++i)
                {
                    RemoveBot();
                }
            }
            else
            {
                for (int i = 0; i < botsToSpawn; ++i)
                {
                    // CreateBot returns 0 on failure, so failed attempts are skipped and
                    // lastBotIdx holds the index of the last success, not the number of attempts.
                    if (CreateBot(currPlayers, i) != 0)
                    {
                        lastBotIdx = i;
                        botsSpawned += 1;
                    }
                }
            }
            return botsSpawned;
        }

        /// <summary>
        /// Builds one bot and returns its PlayerID, or 0 when any step fails. numPlayers + spawnIdx
        /// is set as the spawn sequence index before the location lookup and stored on the bot,
        /// while spawnIdx alone selects its name.
        /// </summary>
        public uint CreateBot(int numPlayers, int spawnIdx)
        {
            Vector3 spawnPosition = Vector3.zero;
            Quaternion spawnRotation = Quaternion.identity;

            SpawnLocationManager.debugSpawnSequenceIndex = numPlayers + spawnIdx;
            SpawnLocation spawnLocation = SpawnLocationManager.GetSpawnLocation();

            if (spawnLocation != null)
            {
                spawnPosition = spawnLocation.transform.position;
                spawnRotation = spawnLocation.transform.rotation;
            }
            else
            {
                Debug.LogError("No Random Spawn Location Found!!");
                return 0;
            }


            CharacterType charTypeToSpawn = GetCharacterTypeToSpawn();

            // None comes back only when no character type is enabled.
            if (charTypeToSpawn == CharacterType.None)
            {
                if (debug)
                {
                    Debug.LogFormat(gameObject, "BotSpawner ({0}) succeeded spawn chance roll but no Bots available to spawn.", name);
                }
                return 0u;
            }

            int skinToSpawn = GetCharacterSkinToSpawn(charTypeToSpawn);


            if (debug)
            {
                Debug.LogFormat(gameObject, "BotSpawner will spawn type {0} with skin {1}.", charTypeToSpawn.ToString(), skinToSpawn);
            }

            if (CharacterManager.Instance == null || CharacterManager.Instance.BotPrefab == null)
            {
                Debug.LogError("BotSpawner::CreateBots - No bot prefab linked to CharacterManager!", gameObject);
                return 0u;
            }

            if (debug)
            {
                Debug.LogFormat("Instantiate bot prefab at spawn position {0}", spawnPosition);
            }
        
            GameObject botGO = Instantiate(CharacterManager.Instance.BotPrefab, spawnPosition, spawnRotation);

            if (botGO == null)
            {
                Debug.LogError("BotSpawner::CreateBots - Failed to instantiate bot Prefab?", gameObject);
                return 0u;
            }

            // Parented under this manager so spawned bots sit under its transform in the scene.
            botGO.transform.parent = transform;

            ProjectX.Player.PlayerCharacter characterPC = Opsive.ThirdPersonController.Utility.GetComponentForType<ProjectX.Player.PlayerCharacter>(botGO);
            if (characterPC != null)
            {
                characterPC.SetCharacterType(charTypeToSpawn);
                characterPC.SetCharacterSkin(skinToSpawn);

                // Recorded so later type and skin picks this round weigh against this combination.
                botSpawnedData.Add(new SpawnedBotData(charTypeToSpawn, skinToSpawn));
            }

            ProjectX.Player.XBotPlayer bot = Opsive.ThirdPersonController.Utility.GetComponentForType<ProjectX.Player.XBotPlayer>(botGO);
            if (bot == null)
            {
                Debug.LogError("BotSpawner::CreateBots - No XBotPlayer component on bot Prefab!", gameObject);
                return 0u;
            }
            bot.DebugSpawnSequenceIndex = numPlayers + spawnIdx;
            bot.SetDisplayName(GetRandomBotDisplayName(spawnIdx));

            //Flag for lobby data update
            XSteamServer.ServerDataNeedsUpdating = true;
            // Spawned on the network last, after type, skin, sequence index and name are set on
            // the server object.
            NetworkServer.Spawn(botGO);

            // InitBots and PlayerDisconnected treat a nonzero PlayerID as success.
            return bot.PlayerID;
        }

        /// <summary>
        /// The name depends only on the seed and botIdx, so the same seed and index always yield
        /// the same name.
        /// </summary>
        public string GetRandomBotDisplayName(int botIdx)
        {
            // The implicit bool checks treat both missing and destroyed Unity objects as absent.
            if (!GameDataManager.Instance || !GameDataManager.Instance.BotNameData)
            {
                return "NameError";
            }

            //Apply random hash function to seed to generate different name for each player id.
            ProjectX.Data.BotNameData botNameData = GameDataManager.Instance.BotNameData;

            // Precedence groups this as ((a + botIdx * b) * seed + c) >> 8, then & int.MaxValue;
            // the product wraps on overflow and the mask clears the sign bit, so the modulo below
            // gives 0 to Length - 1. Example: seed 1, botIdx 0 gives 10650132 >> 8 = 41602, and
            // with 20 forenames 41602 % 20 = 2.
            int hashedForenameIdx = (8253729 + botIdx * 2183) * randomBotNameSeed + 2396403 >> 8 & int.MaxValue;
            // An empty name array makes this modulo throw DivideByZeroException.
            hashedForenameIdx = hashedForenameIdx % (botNameData.BotForenames.Length);

            int hashedSurnameIdx = (1953731 + botIdx * 8117) * randomBotNameSeed + 1344109 >> 8 & int.MaxValue;
            hashedSurnameIdx = hashedSurnameIdx % (botNameData.BotSurnames.Length);

            // With whitespace and the bot suffix enabled the result reads as forename, space,
            // surname, then (Bot); without whitespace the two names are joined directly.
            string nameFormat = "{0}";
            if (botNameData.AddNameWhitespace)
            {
                nameFormat += " {1}";
            }
            else
            {
                nameFormat += "{1}";
            }
            if (botNameData.AppendBotToName)
            {
                nameFormat += " (Bot)";
            }

            string randForename = botNameData.BotForenames[hashedForenameIdx];
            string randSurname = botNameData.BotSurnames[hashedSurnameIdx];
            string displayName = string.Format(nameFormat, randForename, randSurname);

            return displayName;
        }

        /// <summary>
        /// Picks a character type weighted toward unused ones. Each enabled type among enum values
        /// 1 to 8 is listed once, and a second time when no bot from this round and no connected
        /// player has it. Example: A and B enabled with A in use gives [A, B, B], so B wins two
        /// times in three.
        /// </summary>
        private CharacterType GetCharacterTypeToSpawn()
        {
            System.Collections.Generic.List<CharacterType> possibleCharacterTypes = new System.Collections.Generic.List<CharacterType>();

            System.Collections.Generic.List<uint> connectedPlayerIDs = PlayerManager.Instance.ConnectedPlayerIDs;
            for (int i = 1; i < 9; ++i)
            {
                CharacterType charType = (CharacterType)i;
                if (CharacterManager.Instance.IsCharacterEnabled(charType))
                {
                    possibleCharacterTypes.Add(charType);

                    bool isCharInUse = false;
                    for (int j = 0; j < botSpawnedData.Count && !isCharInUse; ++j)
                    {
                        if (botSpawnedData[j].type == charType)
                        {
                            isCharInUse = true;
                        }
                    }

                    // Player IDs with no player object are skipped rather than counted as using
                    // the type.
                    for (int j = 0; j < connectedPlayerIDs.Count && !isCharInUse; ++j)
                    {
                        ProjectX.Player.XPlayer player = PlayerManager.Instance.GetPlayerByNetId(connectedPlayerIDs[j]);
                        if (player)
                        {
                            ProjectX.Characters.BaseCharacter humanCharEntity = Opsive.ThirdPersonController.Utility.GetComponentForType<ProjectX.Characters.BaseCharacter>(player.gameObject);
                            if (humanCharEntity.CharacterType == charType)
                            {
                                isCharInUse = true;
                            }
                        }
                    }

                    if (!isCharInUse)
                    {
                        possibleCharacterTypes.Add(charType);
                    }
                }
            }

            if (possibleCharacterTypes.Count > 0)
            {
                // Random.Range with int bounds excludes the upper bound, so every list entry can
                // be drawn.
                return possibleCharacterTypes[UnityEngine.Random.Range(0, possibleCharacterTypes.Count)];
            }

            if (debug)
            {
                Debug.LogWarningFormat(gameObject, "No characters available for spawner {0}.", name);
            }
            return CharacterType.None;
        }

        /// <summary>
        /// Picks a skin index for the type with the same weighting: each available skin is listed
        /// once, and again when no bot from this round or connected player of this type wears it.
        /// Example: skin data 1, 2, 3 with shifted index 1 in use gives [0, 0, 1, 2, 2]. Returns 0
        /// when the type has no available skins.
        /// </summary>
        private int GetCharacterSkinToSpawn(CharacterType type)
        {
            if (debugRandomSkin)
            {
                DebugLog.Log(this, string.Format("GetCharacterSkinToSpawn - Name: {0}, CharType: {1}", name, type.ToString()));
            }
            System.Collections.Generic.List<int> possibleSkins = new System.Collections.Generic.List<int>();

            System.Collections.Generic.List<uint> connectedPlayerIDs = PlayerManager.Instance.ConnectedPlayerIDs;

            System.Collections.Generic.List<CharacterSkinData> availableSkins = CharacterManager.Instance.GetAvailableCharacterSkins(type);
            if (debugRandomSkin)
            {
                DebugLog.Log(this, string.Format("GetCharacterSkinToSpawn - Num Skins: {0}", availableSkins.Count));
            }

            for (int i = 0; i < availableSkins.Count; ++i)
            {
                CharacterSkinData skinData = availableSkins[i];
                // Skin data numbers are shifted down by one; this shifted value is what bots store
                // and what is compared with players' SkinIdx.
                int index = skinData.SkinIndex - 1;
                possibleSkins.Add(index);
                bool skinInUse = false;

                for (int j = 0; j < botSpawnedData.Count && !skinInUse; ++j)
                {
                    if (botSpawnedData[j].type == type && botSpawnedData[j].skinIdx == index)
                    {
                        if (debugRandomSkin)
                        {
                            DebugLog.Log(this, string.Format("GetCharacterSkinToSpawn - Skin In Use: {0} by Bot: {1}", index, j));
                        }
                        skinInUse = true;
                        break;
                    }
                }

                for (int j = 0; j < connectedPlayerIDs.Count && !skinInUse; ++j)
                {
                    ProjectX.Player.XPlayer player = PlayerManager.Instance.GetPlayerByNetId(connectedPlayerIDs[j]);
                    if (player)
                    {
                        ProjectX.Characters.BaseCharacter humanCharEntity = Opsive.ThirdPersonController.Utility.GetComponentForType<ProjectX.Characters.BaseCharacter>(player.gameObject);
                        if (humanCharEntity.CharacterType == type && humanCharEntity.SkinIdx == index)
                        {
                            if (debugRandomSkin)
                            {
                                DebugLog.Log(this, string.Format("GetCharacterSkinToSpawn - Skin In Use: {0} by Player: {1}, Name: {2}", index, j, player.name));
                            }
                            skinInUse = true;
                            break;
                        }
                    }
                }

                if (!skinInUse)
                {
                    if (debugRandomSkin)
                    {
                        DebugLog.Log(this, string.Format("GetCharacterSkinToSpawn - Skin Not Used: {0} so added again to possibles.", index));
                    }
                    possibleSkins.Add(index);
                }
            }

            if (debugRandomSkin)
            {
                DebugLog.Log(this, string.Format("GetCharacterSkinToSpawn - Num Possible Skins: {0}", possibleSkins.Count));
                for (int i = 0; i < possibleSkins.Count; ++i)
                {
                    DebugLog.Log(this, string.Format("GetCharacterSkinToSpawn - Possible Skin: {0}: {1}", i, possibleSkins[i]));
                }
            }

            if (possibleSkins.Count > 0)
            {
                int randomSkinIdx = possibleSkins[UnityEngine.Random.Range(0, possibleSkins.Count)];
                if (debugRandomSkin)
                {
                    DebugLog.Log(this, string.Format("GetCharacterSkinToSpawn - Random Skin Chosen: {0}", randomSkinIdx));
                }
                return randomSkinIdx;
            }

            if (debugRandomSkin)
            {
                Debug.LogWarningFormat(gameObject, "No skins available for spawner {0} characterType {1}.", name, type.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Removes one bot when a joiner pushes PlayerCount past eight and a bot remains; nothing
        /// happens while no server config is loaded.
        /// </summary>
        public void PlayerJoinedGameInProgress()
        {
            if (ServerConfigManager.Instance != null && ServerConfigManager.Instance.CurrentServerConfig != null)
            {
                if (PlayerManager.Instance.PlayerCount > 8 && PlayerManager.Instance.BotCount > 0)
                {
                    RemoveBot();
                }
            }
        }

        /// <summary>
        /// PlayerManager chooses which bot goes; its behavior tree is disabled first so the AI
        /// stops before the network object is destroyed and the player entry is dropped.
        /// </summary>
        private void RemoveBot()
        {
            ProjectX.Player.XPlayer botToKick = null;
            NetworkInstanceId botId = new NetworkInstanceId(PlayerManager.Instance.GetBotToKick());
            botToKick = PlayerManager.Instance.GetPlayerByNetId(botId);

            BehaviorDesigner.Runtime.BehaviorTree tree = Opsive.ThirdPersonController.Utility.GetComponentForType<BehaviorDesigner.Runtime.BehaviorTree>(botToKick.gameObject);
            if (tree != null)
            {
                tree.DisableBehavior();
            }
            
            if (debug)
            {
                DebugLog.Log(this, string.Format("RemoveBot - ID:{0}, Name: {1}", botId, botToKick.gameObject.name));
            }

            NetworkServer.Destroy(botToKick.gameObject);
            PlayerManager.Instance.RemovePlayer(botId, false);

            //Flag for lobby data update
            XSteamServer.ServerDataNeedsUpdating = true;
        }

        public void RemoveAllBots()
        {
            // Walks BotIDs from the end, so if RemovePlayer drops an entry from that list the
            // lower indexes still point at unvisited bots.
            for (int i = PlayerManager.Instance.BotCount - 1; i >= 0; --i)
            {
                NetworkInstanceId botId = new NetworkInstanceId(PlayerManager.Instance.BotIDs[i]);
                ProjectX.Player.XPlayer botToKick = PlayerManager.Instance.GetPlayerByNetId(botId);
                // IDs with no player object are skipped.
                if (botToKick != null)
                {
                    BehaviorDesigner.Runtime.BehaviorTree tree = Opsive.ThirdPersonController.Utility.GetComponentForType<BehaviorDesigner.Runtime.BehaviorTree>(botToKick.gameObject);
                    if (tree != null)
                    {
                        tree.DisableBehavior();
                    }

                    if (debug)
                    {
                        DebugLog.Log(this, string.Format("RemoveAllBots - ID:{0}, Name: {1}", botId, botToKick.gameObject.name));
                    }

                    NetworkServer.Destroy(botToKick.gameObject);
                    PlayerManager.Instance.RemovePlayer(botId, false);
                }
            }

            //Flag for lobby data update
            XSteamServer.ServerDataNeedsUpdating = true;
        }

        /// <summary>
        /// Adds one replacement bot when bots are below the configured count and PlayerCount is
        /// eight or less; returns the new bot's PlayerID, or 0 when nothing was spawned.
        /// </summary>
        public uint PlayerDisconnected()
        {
            if (ServerConfigManager.Instance != null && ServerConfigManager.Instance.CurrentServerConfig != null)
            {
                //Add replacement bot if we still have spawn spots available
                int maxBots = ServerConfigManager.Instance.CurrentServerConfig.numberOfBots;
                if (PlayerManager.Instance.BotCount < maxBots && PlayerManager.Instance.PlayerCount <= 8)
                {
                    // Advanced before CreateBot runs, even if it then fails. Example: after
                    // InitBots spawned indexes 0 to 2, the replacement uses index 3 for its name.
                    ++lastBotIdx;
                    return CreateBot(PlayerManager.Instance.PlayerCount, lastBotIdx);
                }
            }
            return 0;
        }
    }
}
