// Stand-in for the Unity edition of the AWS SDK's initializer, which the engine edition needs on a GameObject before any client call.
using UnityEngine;

namespace Amazon
{
    // The engine edition keeps one of these on a persistent GameObject to hand results back to the main thread.
    // Here the frame loop's main-thread queue (EngineLoop.RunOnMainThread) does that, so the component only marks
    // that the game has attached it, once, to the object it names.
    public class UnityInitializer : MonoBehaviour
    {
        public static void AttachToGameObject(GameObject gameObject)
        {
            if (gameObject == null || gameObject.GetComponent<UnityInitializer>() != null) return;
            gameObject.AddComponent<UnityInitializer>();
        }
    }
}
