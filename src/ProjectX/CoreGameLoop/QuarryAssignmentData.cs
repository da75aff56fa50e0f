/*
 * Holds designer-tuned settings for giving hunters their quarries, as a Unity asset created from
 * the ProjectX menu. The reset flags choose which attack and death outcomes give a player a new
 * quarry. The limits cap hunters per quarry and retries, and the weights and distance bounds feed
 * the scoring of candidate quarries. Each private serialized field is exposed through a get-only
 * property, so code reading the asset can't change it at run time, and every holder of the same
 * asset reads the same values.
 */
using UnityEngine;

namespace ProjectX.CoreGameLoop
{
    /// <summary>
    /// Once an asset is saved, its inspector values replace these field defaults; the defaults only
    /// seed a newly created asset.
    /// </summary>
    [CreateAssetMenu(fileName = "QuarryAssignmentData", menuName = "ProjectX/QuarryAssignmentData")]
    public class QuarryAssignmentData : ScriptableObject
    {
        [Tooltip("If a player attempts an attack but fails (e.g. when near a guard), should their quarry get reset?")]
        [SerializeField]
        bool resetQuarryAfterFailedAttack = false;
        [Tooltip("If a player attacks an innocent, should their quarry get reset?")]
        [SerializeField]
        bool resetQuarryAfterInnocentKill = false;
        [Tooltip("Should a player have their quarry reset after being killed innocently?")]
        [SerializeField]
        bool resetQuarryAfterBeingKilledInnocently = false;
        /// <summary>
        /// Defaults to true, unlike the failed-attack and innocent-kill flags above, which default
        /// to false so those outcomes keep the quarry unless a designer turns them on.
        /// </summary>
        [Tooltip("If true then ALL hunters of the killed quarry get given new quarries, if false then when a quarry has multiple hunters only the Hunter that killed is given a new hunter.")]
        [SerializeField]
        bool resetQuarryForMultipleHunters = true; 
        [Tooltip("Should a player have their quarry reset after being killed by their hunter?")]
        [SerializeField]
        bool resetQuarryAfterBeingKilledByHunter = true;
        [Tooltip("Should a player have their quarry reset after being killed by their quarry?")]
        [SerializeField]
        bool resetQuarryAfterBeingKilledByQuarry = true;
        [Tooltip("Players who are killed wait until they respawn before they start the assignment timer")]
        [SerializeField]
        bool quarryAssignmentAfterRespawn = true;

        /// <summary>
        /// Nothing here bounds maxHunters, aliveQuarryAttemps or deadQuarryRetryDelay; a zero or
        /// negative value is stored as is, so any check is left to the code that reads them.
        /// </summary>
        [SerializeField]
        int maxHunters = 3;
        [SerializeField]
        int aliveQuarryAttemps = 3;
        [SerializeField]
        float deadQuarryRetryDelay = 3;

        /// <summary>
        /// At these defaults the distance weight, 10, is larger than the other three weights
        /// together, 1 + 1.5 + 1.8 = 4.3.
        /// </summary>
        [Tooltip("The multiplier that is applied to each potential quarry's score compared to the min/max scores. e.g. if the quarry has the min score they will get 0 x overallScoreWeight, if they have the max score it will be 1 x overallScoreWeight.")]
        [SerializeField]
        float overallScoreWeight = 1;
        [SerializeField]
        [Tooltip("The multiplier that is applied to each potential quarry's score compared to the min/max difference to the hunter's score. e.g. if the quarry has the min score difference they will get 1 x scoreDifferenceWeight, if they have the max score difference it will be 0 x scoreDifferenceWeight.")]
        float scoreDifferenceWeight = 1.5f;
        [SerializeField]
        [Tooltip("The multiplier that is applied to each potential quarry's score based on how many hunters they have. e.g. if the quarry has no hunters they will get 1 x hunterCountWeight, if they have the max hunters it will be 0 x hunterCountWeight (though they will never actually be considered if they have max hunters).")]
        float hunterCountWeight = 1.8f;
        [Tooltip("The multiplier that is applied based on the distance to the target. e.g. if they are at the minDistance or less they will have 0 x distanceWeight, if they are at the maxDistance or more they will have 1 x distanceWeight.")]
        [SerializeField]
        float distanceWeight = 10f;
        
        /// <summary>
        /// No check keeps minDistance below maxDistance; the defaults give a 35-unit span, from 15
        /// to 50, between the zero and the full distance value.
        /// </summary>
        [Tooltip("Targets at or under this distance will have a value of 0 x Distance Weight.")]
        [SerializeField]
        float minDistance = 15;
        [SerializeField]
        [Tooltip("Targets at or over this distance will have a value of 1 x Distance Weight.")]
        float maxDistance = 50;

        public bool ResetQuarryAfterFailedAttack { get { return resetQuarryAfterFailedAttack; } }
        public bool ResetQuarryAfterInnocentKill { get { return resetQuarryAfterInnocentKill; } }
        public bool ResetQuarryForMultipleHunters { get { return resetQuarryForMultipleHunters; } }
        public bool ResetQuarryAfterBeingKilledByHunter { get { return resetQuarryAfterBeingKilledByHunter; } }
        public bool ResetQuarryAfterBeingKilledByQuarry { get { return resetQuarryAfterBeingKilledByQuarry; } }
        public bool ResetQuarryAfterBeingKilledInnocently { get { return resetQuarryAfterBeingKilledInnocently; } }
        public bool QuarryAssignmentAfterRespawn { get { return quarryAssignmentAfterRespawn; } }
        
        public int MaxHunters { get { return maxHunters; } }
        /// <summary>
        /// The public name AliveQuarryAttempts reads the serialized field aliveQuarryAttemps, so
        /// renaming that field would drop values saved in existing assets unless the old name is
        /// kept with FormerlySerializedAs.
        /// </summary>
        public int AliveQuarryAttempts { get { return aliveQuarryAttemps; } }
        public float DeadQuarryRetryDelay { get { return deadQuarryRetryDelay; } }

        public float OverallScoreWeight { get { return overallScoreWeight; } }
        public float ScoreDifferenceWeight { get { return scoreDifferenceWeight; } }
        public float HunterCountWeight { get { return hunterCountWeight; } }
        public float DistanceWeight { get { return distanceWeight; } }
        public float MinDistance { get { return minDistance; } }
        public float MaxDistance { get { return maxDistance; } }
    }
}
