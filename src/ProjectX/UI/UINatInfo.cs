/*
 * On a server hosting an online game, shows a NAT status widget. It starts in a loading state,
 * waits a fixed delay, and then asks a SteamServerList to look up this server by its external
 * address, port and name. It listens for the success and failure events from that lookup. Success
 * sets the status to Open and failure sets it to Strict, and Setup redraws the icons, text,
 * warning and info button to match. For a non-server, without Steam, in arcade mode or in a LAN
 * game, the widget is hidden and no check runs. Clicking the info button opens a help link.
 */
using UnityEngine;
using UnityEngine.UI;
using ProjectX.Matchmaking;
using ProjectX.EventSystem;
using I2.Loc;
using System.Collections;
using Opsive.ThirdPersonController;

namespace ProjectX.UI
{
    public class UINatInfo : MonoBehaviour
    {
        /// <summary>
        /// Static, so one switch turns on the diagnostic logs of every instance.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// Seconds CheckServerVisibility waits after capturing the server's address, before it
        /// sends the first lookup request.
        /// </summary>
        private const float SERVER_VISIBILITY_CHECK_DELAY = 12.0f;

        [SerializeField]
        public string NATHelpURL;

        [SerializeField]
        private GameObject loaderObj;
        [SerializeField][TermsPopup]
        private string loadingToken;

        [SerializeField]
        private GameObject natStatusIndicatorObj;

        [SerializeField]
        private Image strictNATIcon;
        [SerializeField][TermsPopup]
        private string strictToken;

        [SerializeField]
        private Image moderateNATIcon;
        [TermsPopup]
        [SerializeField]
        private string moderateToken;

        [SerializeField]
        private Image openNATIcon;
        [TermsPopup]
        [SerializeField]
        private string openToken;

        [SerializeField]
        private Localize statusText;

        [SerializeField]
        private GameObject warningGO;

        [SerializeField]
        private bool showIfOpenNAT;

        /// <summary>
        /// None means no result yet, and Setup shows the loader for it; Open, Moderate and Strict
        /// each map to one icon and one localisation term.
        /// </summary>
        private enum NATStatus
        {
            None = 0,
            Open,
            Moderate,
            Strict,
            Total
        }

        /// <summary>
        /// Both are read from this same GameObject in Awake; ToggleVisibility allows a missing
        /// CanvasGroup, while Setup uses infoButton directly.
        /// </summary>
        private CanvasGroup canvasGroup;
        private Button infoButton;

        private NATStatus currentNatStatus;

        /// <summary>
        /// Created lazily by CheckServerVisibility and set back to null once a result arrives or
        /// the object is destroyed.
        /// </summary>
        private SteamServerList steamServerList;

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            infoButton = GetComponent<Button>();
        }

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        private void Start()
        {
            // Start runs after Awake, so canvasGroup is already cached when the early exits hide
            // the widget.
            StartCheckNATStatus();
        }

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        private void OnDestroy()
        {
            // Handles destruction while a lookup is still pending, when UpdateNatStatus has not
            // yet removed these handlers.
            EventHandler.UnregisterEvent<ServerDetails>(Events.GetEventIDString(EventID.SteamServerRequestSuccess), OnSteamServerRequestSuccess);
            EventHandler.UnregisterEvent<string>(Events.GetEventIDString(EventID.SteamServerRequestFailed), OnSteamServerRequestFailed);

            steamServerList = null;
        }

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        public void NatInfoClicked()
        {
            // A missing link logs an error and opens nothing.
            if (string.IsNullOrEmpty(NATHelpURL))
            {
                Debug.LogError("No NAT help link set!");
                return;
            }

            if (debug)
            {
                Debug.LogFormat("UINatInfo::NatInfoClicked - Opening URL: {0}", NATHelpURL);
            }

            Application.OpenURL(NATHelpURL);
        }

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        private void ToggleVisibility(bool isVisible)
        {
            // Only alpha changes; the GameObject stays active and the canvas group's other
            // settings are left as they are.
            if (canvasGroup != null)
            {
                canvasGroup.alpha = isVisible ? 1.0f : 0.0f;
            }
        }

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        private void StartCheckNATStatus()
        {
            // Only check for server visibility if this is the server.
            // There shouldn't be a client instance of this class anyway.
            if (!UnityEngine.Networking.NetworkServer.active)
            {
                if (debug)
                {
                    Debug.LogFormat("No need to check NAT status as this is not the server.");
                }

                ToggleVisibility(false);

                return;
            }

            // The lookup goes through the Steam server list, so without Steam the widget is hidden
            // instead of staying in its loading state.
            if (!SteamManager.Initialized)
            {
                if (debug)
                {
                    Debug.LogFormat("Cannot check NAT status as the SteamManager is not initialised.");
                }

                ToggleVisibility(false);

                return;
            }

            // Arcade mode hides the widget before the server type is checked.
            if (Networking.UNetManager.Instance.IsArcadeMode)
            {
                ToggleVisibility(false);

                return;
            }

            // Defaults to LAN, so a missing config manager or current config counts as a LAN game
            // and hides the widget.
            ServerConfigList.ServerConfig.ServerType serverType = ServerConfigList.ServerConfig.ServerType.LAN;
            if ((ServerConfigList.ServerConfigManager.Instance != null) &&
                (ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig != null))
            {
                serverType = (ServerConfigList.ServerConfig.ServerType)ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig.serverType;
            }

            // Both LAN types skip the check and hide the widget.
            if ((serverType == ServerConfigList.ServerConfig.ServerType.LAN) ||
                (serverType == ServerConfigList.ServerConfig.ServerType.DedicatedLAN))
            {
                if (debug)
                {
                    Debug.LogFormat("No need to check NAT status as this is a {0} game.", serverType.ToString());
                }

                ToggleVisibility(false);

                return;
            }

            // Init wee bit of setup
            currentNatStatus = NATStatus.None;
            // With the status at None, Setup makes the widget visible, shows the loader and sets
            // the loading term before the coroutine starts.
            Setup();

            if (debug)
            {
                Debug.LogFormat("Starting NAT status check...");
            }

            // The check runs asynchronously; the status changes only when one of the event
            // handlers fires.
            StartCoroutine(CheckServerVisibility());
        }

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        private IEnumerator CheckServerVisibility()
        {
            // Either early exit leaves the widget in the loading state, because Setup is not
            // called again.
            if (ProjectX.Networking.UNetManager.Instance == null)
            {
                yield break;
            }

            // The address, port and name are captured before the delay, so the lookup uses the
            // values from when the check started.
            var externalIP = Networking.UNetManager.Instance.PublicIPAddress("http://bot.whatismyipaddress.com/");
            ushort port = (ushort)Networking.UNetManager.Instance.networkPort;
            if (ServerConfigList.ServerConfigManager.Instance == null)
            {
                yield break;
            }

            var serverName = ServerConfigList.ServerConfigManager.Instance.CurrentServerConfig.serverName;

            // The delay runs before anything is requested from Steam.
            yield return new WaitForSeconds(SERVER_VISIBILITY_CHECK_DELAY);

            if (steamServerList == null)
            {
                steamServerList = new SteamServerList();
            }

            // Polls once per frame until RequestServerDetails returns true; while it keeps
            // returning false, the loop continues for as long as the object lives.
            bool done = false;
            while (!done)
            {
                yield return null;

                done = steamServerList.RequestServerDetails(externalIP, port, serverName);
            }

            if (debug)
            {
                Debug.LogFormat("Successfully started check for server visibility (IP: {0}, Port: {1}, Name: {2}", externalIP, port, serverName);
            }

            // The handlers are registered only after a request has been accepted, and each handler
            // passes its result on to UpdateNatStatus.
            EventHandler.RegisterEvent<ServerDetails>(Events.GetEventIDString(EventID.SteamServerRequestSuccess), OnSteamServerRequestSuccess);
            EventHandler.RegisterEvent<string>(Events.GetEventIDString(EventID.SteamServerRequestFailed), OnSteamServerRequestFailed);
        }

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        private void OnSteamServerRequestSuccess(ServerDetails serverDeets)
        {
            // The details themselves are ignored; finding the server is enough to count it as
            // visible.
            UpdateNatStatus(true);
        }

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        private void OnSteamServerRequestFailed(string errorStr)
        {
            if (debug)
            {
                Debug.LogFormat("OnSteamServerRequestFailed: Failure: {0}", errorStr);
            }

            UpdateNatStatus(false);
        }

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        private void UpdateNatStatus(bool serverWasVisible)
        {
            // Removing both handlers first makes the result one-shot, so a later success or
            // failure event does not change the status again.
            EventHandler.UnregisterEvent<ServerDetails>(Events.GetEventIDString(EventID.SteamServerRequestSuccess), OnSteamServerRequestSuccess);
            EventHandler.UnregisterEvent<string>(Events.GetEventIDString(EventID.SteamServerRequestFailed), OnSteamServerRequestFailed);

            // Dropping the list here lets a future check create a fresh one.
            steamServerList = null;

            if (serverWasVisible)
            {
                currentNatStatus = NATStatus.Open; // We might report a better NAT status later, but it's better than Strict for now at least
            }
            else
            {
                // Any failure of the lookup is treated as Strict.
                currentNatStatus = NATStatus.Strict;
            }

            if (debug)
            {
                Debug.LogFormat("Nat status determined to be {0}. serverWasVisible = {1}", currentNatStatus.ToString(), serverWasVisible);
            }

            // Redraws the widget from the new status, which takes it out of the loading state.
            Setup();
        }

        // ---------------------------------------------------------------------------
        //
        // ---------------------------------------------------------------------------
        private void Setup()
        {
            // Open is the only status that can hide the widget at this point, and only when
            // showIfOpenNAT is false.
            if (currentNatStatus == NATStatus.Open && !showIfOpenNAT)
            {
                ToggleVisibility(false);
            }
            else
            {
                ToggleVisibility(true);
            }

            // The loader and the icon group are mutually exclusive, so exactly one of them is
            // shown.
            loaderObj.SetActive(currentNatStatus == NATStatus.None);
            natStatusIndicatorObj.SetActive(currentNatStatus != NATStatus.None);

            strictNATIcon.gameObject.SetActive(currentNatStatus == NATStatus.Strict);
            moderateNATIcon.gameObject.SetActive(currentNatStatus == NATStatus.Moderate);
            openNATIcon.gameObject.SetActive(currentNatStatus == NATStatus.Open);

            // NATStatus.Total has no case, so for that value the text keeps its previous term.
            switch(currentNatStatus)
            {
                case NATStatus.None:
                    {
                        statusText.SetTerm(loadingToken);
                        break;
                    }
                case NATStatus.Open:
                    {
                        statusText.SetTerm(openToken);
                        break;
                    }
                case NATStatus.Strict:
                    {
                        statusText.SetTerm(strictToken);
                        break;
                    }
                case NATStatus.Moderate:
                    {
                        statusText.SetTerm(moderateToken);
                        break;
                    }
            }

            // The warning and the button's clicks, and with them the help link, are on only for
            // Moderate or Strict.
            warningGO.SetActive((currentNatStatus == NATStatus.Moderate) || (currentNatStatus == NATStatus.Strict));
            infoButton.enabled = ((currentNatStatus == NATStatus.Moderate) || (currentNatStatus == NATStatus.Strict));
        }
    }
}
