/*
 * Holds global gameplay tuning and a persistent singleton that hands out shared configuration
 * assets. GameData carries hunter distance thresholds, the delay before a new quarry is assigned
 * and the lobby's player minimum. GameDataManager keeps references to the interaction, quarry
 * assignment, bot name, ability HUD and GameData assets and survives scene loads. It answers
 * lookups for interaction data by type, for ability sprites and terms through a linear search, and
 * for a Near/Far hunter classification built from height, squared distance and an optional
 * line-of-sight cast.
 */
using System.Linq;
using SELDELOR.Utils;
using I2.Loc;
using ProjectX.Abilities;
using ProjectX.CoreGameLoop;
using ProjectX.Interactions;
using SELDELOR.UI;
using UnityEngine;

namespace ProjectX.Data
{
    [CreateAssetMenu(fileName = "GameData", menuName = "ProjectX/Game/GameData", order = 1)]
    public class GameData : ScriptableObject
    {
        [Tooltip("Reference to the layers that will block line of sight when determining whether a Quarry/Hunter is 'Far' or 'Near'.")]
        [Header("Hunter/Quarry Distance Values")]
        public LayerMask nearSightBlockers;
        /// <summary>
        /// Compared against the absolute vertical gap; with the default of 0, any height difference
        /// at all makes a hunter Far.
        /// </summary>
        [Tooltip("Reference to the height difference at which a hunter will swap 'Far' to 'Near'.")]
        public float hunterNearHeight;
        /// <summary>
        /// Lazily filled cache of hunterNearDistance squared. It is private without SerializeField,
        /// so Unity does not save it in the asset.
        /// </summary>
        private float hunterNearDistSqr;
        [Tooltip("Reference to the distance at which a hunter will swap from 'Far' to 'Near'.")]
        public float hunterNearDistance = 12.0f;

        [Tooltip("Reference to the time taken between killing a quarry and being reassigned one.")]
        [Header("Gameplay")]
        public float timeForQuarryAfterKill = 5.0f;

        [Tooltip("Refrence to the minimum number of human players and bots required to start a game.")]
        [Header("Lobby")]
        public int minNumberOfPlayers = 4;

        #region Properties

        public float HunterNearDistSqr
        {
            get
            {
                // Zero means not yet computed. With the default 12.0 the first read stores 144 and
                // later reads reuse it, so changes to hunterNearDistance after that have no
                // effect. A distance of 0 recomputes 0 on every read.
                if(hunterNearDistSqr == 0)
                {
                    hunterNearDistSqr = hunterNearDistance * hunterNearDistance;
                }

                return hunterNearDistSqr;
            }
        }
        #endregion

    }

    public class GameDataManager : Singleton<GameDataManager>
    {
        [SerializeField]
        [Tooltip("Reference to Scriptable Object containing all data for levels in game.")]
        private InteractionData interactionConfig;
        [SerializeField]
        private QuarryAssignmentData quarryAssData;
        [SerializeField]
        [Tooltip("Reference to Scriptable Object containing all data for bot names in game.")]
        private BotNameData botNameData;
        [SerializeField]
        private AbilityHudData abilityData;
        [SerializeField]
        [Tooltip("Reference to the GameValuesData ScriptableObject")]
        private GameData gameData;


        #region Properties

        /// <summary>
        /// Logs an error on each read while unassigned and returns null instead of throwing.
        /// </summary>
        public InteractionData InteractionConfig
        {
            get
            {
                if (interactionConfig == null)
                {
                    DebugLog.LogError(this, "no interaction configuration data assigned");
                    return null;
                }

                return interactionConfig;
            }
        }

        public QuarryAssignmentData QuarryAssignmentData
        {
            get { return quarryAssData; }
        }

        public BotNameData BotNameData
        {
            get { return botNameData; }
        }

        #endregion

        /// <summary>
        /// Keeps this object across scene loads so the assigned data assets stay reachable after a
        /// scene change.
        /// </summary>
        protected void Awake()
        {
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// Returns null for InteractionType.None or when no config is assigned. Otherwise LINQ
        /// First throws InvalidOperationException if no entry matches, so every other type needs an
        /// entry in interactionData. If several entries match, the first one listed wins.
        /// </summary>
        public InteractionTypeData FindInteractionData(InteractionType iType)
        {
            InteractionTypeData iData = null;

            if (iType == InteractionType.None)
                return iData;

            if (InteractionConfig != null)
            {
                iData = InteractionConfig.interactionData.First(i => i.InteractionType == iType);
            }

            return iData;
        }

        public Sprite GetClueSprite()
        {
            return InteractionConfig.ClueSprite;
        }
        /// <summary>
        /// All four ability lookups share one pattern: a missing asset logs and returns null;
        /// otherwise the first entry whose AbilityType matches supplies the result; a miss logs an
        /// error naming the type and returns null.
        /// </summary>
        public Sprite GetAblityHudSprite(LoadoutAbilityType type)
        {
            if (abilityData == null)
            {
                DebugLog.LogError(this, "no abilityData assigned to GameDataManager");
                return null;
            }
            for (int i = 0; i < abilityData.AbilitySprites.Length; ++i)
            {
                if (abilityData.AbilitySprites[i].AbilityType == type)
                {
                    return abilityData.AbilitySprites[i].HudSprite;
                }
            }
            DebugLog.LogError(this, string.Format("no ability HUD sprite for ability type {0}", type.ToString()));

            return null;
        }

        public Sprite GetAblityIconTexture(LoadoutAbilityType type)
        {
            if (abilityData == null)
            {
                DebugLog.LogError(this, "no abilityData assigned to GameDataManager");
                return null;
            }
            for (int i = 0; i < abilityData.AbilitySprites.Length; ++i)
            {
                if (abilityData.AbilitySprites[i].AbilityType == type)
                {
                    return abilityData.AbilitySprites[i].IconTexture;
                }
            }
            DebugLog.LogError(this, string.Format("no ability Icon texture for ability type {0}", type.ToString()));

            return null;
        }

        /// <summary>
        /// Returns the stored term key, not translated text.
        /// </summary>
        public string GetAbilityTitleTerm( LoadoutAbilityType type)
        {
            if (abilityData == null)
            {
                DebugLog.LogError(this, "no abilityData assigned to GameDataManager");
                return null;
            }
            for (int i = 0; i < abilityData.AbilitySprites.Length; ++i)
            {
                if (abilityData.AbilitySprites[i].AbilityType == type)
                {
                    return abilityData.AbilitySprites[i].TitleLocalisation;
                }
            }
            DebugLog.LogError(this, string.Format("no ability title localisation term for ability type {0}", type.ToString()));

            return null;
        }

        public string GetAbilityDescriptionTerm(LoadoutAbilityType type)
        {
            if (abilityData == null)
            {
                DebugLog.LogError(this, "no abilityData assigned to GameDataManager");
                return null;
            }
            for (int i = 0; i < abilityData.AbilitySprites.Length; ++i)
            {
                if (abilityData.AbilitySprites[i].AbilityType == type)
                {
                    return abilityData.AbilitySprites[i].DescriptionLocalisation;
                }
            }
            DebugLog.LogError(this, string.Format("no ability description localisation term for ability type {0}", type.ToString()));

            return null;
        }

        /// <summary>
        /// A hunter counts as Near only when three conditions hold: the height gap is at most
        /// hunterNearHeight, the squared distance is strictly below HunterNearDistSqr, and no
        /// blocker is hit. With distance 12 and equal heights, a hunter 10 units away gives 100
        /// &lt; 144 and is Near unless something blocks sight, while one 13 units away gives 169
        /// and is Far.
        /// </summary>
        public HunterHUDElement.HunterDistance GetHunterDistance(Vector3 playerPosition, Vector3 hunterPosition)
        {
            if (Mathf.Abs(hunterPosition.y - playerPosition.y) > gameData.hunterNearHeight)
            {
                return HunterHUDElement.HunterDistance.Far;
            }

            if ((hunterPosition - playerPosition).sqrMagnitude < gameData.HunterNearDistSqr)
            {
                
                // A mask of 0 selects no layers, so the cast is skipped and a close hunter counts
                // as Near. Trigger colliders never block the line, and both ends are raised by the
                // chest offset.
                if(gameData.nearSightBlockers != 0 &&
                    Physics.Linecast(playerPosition+SharedDefs.ChestOffset, hunterPosition+SharedDefs.ChestOffset, gameData.nearSightBlockers, QueryTriggerInteraction.Ignore))
                {
                    return HunterHUDElement.HunterDistance.Far;
                } 
                return HunterHUDElement.HunterDistance.Near;
            }

            return HunterHUDElement.HunterDistance.Far;
        }

        /// <summary>
        /// True when playerCount is at least minNumberOfPlayers; with the default of 4, three
        /// players give false and four give true.
        /// </summary>
        public bool MinimumNumberOfPlayersReached(int playerCount)
        {
            if(playerCount >= gameData.minNumberOfPlayers)
            {
                return true;
            }

            return false;
        }

        public int GetMinimumNumberOfPlayers()
        {
            return gameData.minNumberOfPlayers;
        }
    }
}
