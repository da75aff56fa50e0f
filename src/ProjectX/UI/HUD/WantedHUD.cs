/*
 * Shows or hides its CanvasGroup by alpha when the local player's wanted status changes. It starts
 * hidden unless hideOnAwake is cleared, and listens from Awake until OnDestroy.
 */
using UnityEngine;
using ProjectX.EventSystem;
using Opsive.ThirdPersonController;
using ProjectX.Player;
using SELDELOR.Utils;


namespace ProjectX.UI.HUD
{
    [RequireComponent(typeof(CanvasGroup))]
    public class WantedHUD : MonoBehaviour
    {

        CanvasGroup canvasGroup;

        [SerializeField]
        bool hideOnAwake = true;

        void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (hideOnAwake)
            {
                canvasGroup.alpha = 0f;
            }
            EventHandler.RegisterEvent<uint, bool>(Events.GetEventIDString(EventSystem.EventID.WantedStatusChanged), OnWantedStatusChanged);
        }

        void OnDestroy()
        {
            EventHandler.UnregisterEvent<uint, bool>(Events.GetEventIDString(EventSystem.EventID.WantedStatusChanged), OnWantedStatusChanged);
        }

        void OnWantedStatusChanged(uint playerID, bool wanted)
        {
            // Events about other players are ignored. Only alpha changes; raycast and interactable
            // settings are left as they are.
            if (playerID == PlayerManager.Instance.LocalPlayerID)
            {
                canvasGroup.alpha = wanted ? 1f : 0f;
            }
        }
    }
}
