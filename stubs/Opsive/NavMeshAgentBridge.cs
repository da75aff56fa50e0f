// Stand-in for the Third Person Controller library's NavMeshAgentBridge, the component linking a NavMeshAgent to the character.
using UnityEngine;

namespace Opsive.ThirdPersonController
{
    /// <summary>
    /// Present on AI characters that steer through a NavMeshAgent; the game only looks it up and removes it.
    /// </summary>
    public class NavMeshAgentBridge : MonoBehaviour
    {
    }
}
