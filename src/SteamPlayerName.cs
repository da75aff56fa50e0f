/*
 * Keeps an input field showing the local Steam persona name. The field is filled when the
 * component is enabled and again whenever Steam reports a name change. Nothing happens when
 * SteamManager is not initialized.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;


public class SteamPlayerName : MonoBehaviour
{
    public InputField playerNameInput;
    public string personaName = string.Empty;

	protected Callback<PersonaStateChange_t> personaStateChange;

    private void OnEnable()
    {
        if (SteamManager.Initialized)
        {
            // Keeping the Callback in a field holds the registration alive for as long as the
            // component exists.
            personaStateChange = Callback<PersonaStateChange_t>.Create(OnPersonaStateChanged);
            this.SetPersonaName(string.Empty);
        }
    }

    private void OnPersonaStateChanged(PersonaStateChange_t callback)
    {
        // The change flags are a bitmask, so only the name bit triggers a refresh; the refresh
        // always reads the local user's name.
        if ((callback.m_nChangeFlags & EPersonaChange.k_EPersonaChangeName) == EPersonaChange.k_EPersonaChangeName)
        {
            this.SetPersonaName(string.Empty);
        }
    }

    private void SetPersonaName(string addDebug = "")
    {
        if (SteamManager.Initialized)
        {
            this.personaName = SteamFriends.GetPersonaName();
            if (this.playerNameInput != null)
            {
                // The optional suffix is appended after the name; callers here pass an empty
                // string.
                this.playerNameInput.text = this.personaName + addDebug;
            }
        }
    }

}
