using Opsive.ThirdPersonController;
using ProjectX.CoreGameLoop;
using ProjectX.Characters;
using ProjectX.Interactions;
using UnityEngine;
using SELDELOR.Utils;

namespace ProjectX
{
    public class EndGameTrasformHook : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            // If an EndGameData already sits under this object, the hookup is skipped and an error
            // is logged. EndGamePrefabHookup only runs on a transform without one.
            EndGameData existingInstance = this.GetComponentInChildren<EndGameData>();
            if (existingInstance != null) // Run Time check; did this object survive connection into scene?
            {
                Debug.LogError("EndGameTransformHook::Start - EndGameData already exists; something is very wrong.");
                return;
            }

            Singleton<ProjectX.CoreGameLoop.EndGameManager>.Instance.EndGamePrefabHookup(this.transform);
        }
    }
}
