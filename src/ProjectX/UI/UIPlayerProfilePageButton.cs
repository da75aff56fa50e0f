/*
 * Page tab for the player profile. On click it tells the profile to show its page and moves the
 * shared underline to its own x position. On enable, the tab whose page is the profile's default
 * clicks itself, so the default page and underline come back each time the tabs are enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectX.UI
{
    public class UIPlayerProfilePageButton : MonoBehaviour
    {
        [SerializeField]
        private UIPlayerProfile.PlayerProfilePage buttonPage;
        [SerializeField]
        private UIPlayerProfile playerProfile;
        [SerializeField]
        private GameObject buttonUnderscore;

        private void Awake()
        {
            Button associatedButton = GetComponent<Button>();
            if (associatedButton != null)
            {
                // The listener is added once in Awake and is never removed.
                associatedButton.onClick.AddListener(() => {
                    OnButtonClick();
                });
            }
        }

        private void OnEnable()
        {
            if (buttonPage == playerProfile.DefaultPage)
            {
                OnButtonClick();
            }
        }

        private void OnButtonClick()
        {
            if (playerProfile != null)
            {
                playerProfile.OnPlayerProfileButtonPressed(buttonPage);
            }
            
            if (buttonUnderscore != null)
            {
                Vector3 targetPosition = buttonUnderscore.transform.position;
                // Only x follows this button; the underline keeps its own y and z.
                targetPosition.x = this.transform.position.x;
                buttonUnderscore.transform.position = targetPosition;
            }
        }
    }
}
