using UnityEngine;

namespace ProjectX.AI
{
    /// <summary>
    /// Picks how many child spawners get a guaranteed spawn; all others are set to zero chance so
    /// they never spawn.
    /// </summary>
    public class NPCSpawnGroup : MonoBehaviour
    {
        [SerializeField, Range(0, 4)]
        int minSpawnableNPCS;
        [SerializeField, Range(0, 4)]
        int maxSpawnableNPCS = 1;

        public static bool debug = false;

        void Start()
        {
            // Clamps the minimum so the random range below is never inverted.
            if (minSpawnableNPCS > maxSpawnableNPCS) minSpawnableNPCS = maxSpawnableNPCS;
            NPCSpawner[] spawners = transform.GetComponentsInChildren<NPCSpawner>();
            if (debug) SELDELOR.Utils.DebugLog.Log(this, string.Format("NPCSpawnGroup::Start - found {0} NPCSpawners", spawners.Length));

            int numSpawns = UnityEngine.Random.Range(minSpawnableNPCS, maxSpawnableNPCS + 1);
            // Capped to the spawner count; otherwise the selection loop below could never finish.
            if (numSpawns > spawners.Length) numSpawns = spawners.Length;
            if (debug) SELDELOR.Utils.DebugLog.Log(this, string.Format("NPCSpawnGroup::Start - number of NPCS to spawn is {0}", numSpawns));

            //reset all NPC spawners to zero spawning chance
            foreach (NPCSpawner spawner in spawners) spawner.SpawnChance = 0;

            //keep randomly choosing a random NPC spawner on this group and setting its spawn chance to 100% until we've chosen the appropriate amt of NPCs 
            while (numSpawns > 0)
            {
                // Rejection sampling: already chosen spawners are skipped, so each pick lands on a
                // distinct spawner.
                int randomSpawner = UnityEngine.Random.Range(0, spawners.Length);
                if (spawners[randomSpawner].SpawnChance <= 0)
                {
                    spawners[randomSpawner].SpawnChance = 100f;
                    numSpawns--;
                }
            }
        }
    }
}
