// Stand-in for the Third Person Controller library's NetworkEventManager, the NetworkManager the game's own manager extends.
using UnityEngine.Networking;

namespace Opsive.ThirdPersonController
{
    public class NetworkEventManager : NetworkManager
    {
    }
}
