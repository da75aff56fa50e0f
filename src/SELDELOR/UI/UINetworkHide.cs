/*
 * At Start, deactivates its GameObject when the network role does not match onlyAvailableOn: a
 * Server object hides when no server is active, and a Client object hides when a server is active,
 * including a host.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace SELDELOR.UI
{
    public class UINetworkHide : MonoBehaviour
    {
        public enum NetworkType
        {
            Client = 0,
            Server
        }

        public NetworkType onlyAvailableOn;

        private void Start()
        {
            // Checked only once, so later changes in server state do not show or hide the object.
            bool isServerActive = NetworkServer.active;
            if ((!isServerActive && onlyAvailableOn == NetworkType.Server) ||
                (isServerActive && onlyAvailableOn == NetworkType.Client))
            {
                gameObject.SetActive(false);
            }
        }
    }
}
