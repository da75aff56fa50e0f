/*
 * Displays one row of the lobby player list, for either a human player described by
 * LobbyPlayerData or a bot, and remembers the ID of whoever the row shows. Setup and SetupBot fill
 * in the name, the colours, the ready tick, the bot icon and the level card. Clear blanks the row
 * to its unused look, Hide deactivates it, and both reset the ID to 0, which IsUnused checks. When
 * a bot's name cannot be found yet, SetupBot listens for PlayerNameSet, and OnPlayerNameSet fills
 * in the name once the matching ID arrives. The read-only properties read their values back from
 * the UI elements, and Copy moves a row's shown state onto another row.
 */
using SELDELOR.AI;
using SELDELOR.Utils;
using ProjectX;
using ProjectX.EventSystem;
using ProjectX.Player;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

namespace SELDELOR.UI
{
    public class UILobbyPlayerElement : MonoBehaviour
    {
        /// <summary>
        /// Static, so a single flag turns debug logging on or off for every row at once.
        /// </summary>
        public static bool debug = false;

        [SerializeField]
        private TextMeshProUGUI levelTextElement = null;
        [SerializeField]
        private TextMeshProUGUI nameTextElement = null;
        [SerializeField]
        private Image levelImageElement = null;
        [SerializeField]
        private Image nameImageElement = null;
        [SerializeField]
        private Image readyImageElement = null;
        [SerializeField]
        private Image readyImageBox = null;
        [SerializeField]
        private Image botImage = null;

        [SerializeField]
        private Color selectedColor = Color.black;
        [SerializeField]
        private Color selectedFontColor = Color.white;
        [SerializeField]
        private Color botColor = Color.gray;
        [SerializeField]
        private Color botFontColor = Color.yellow;
        [SerializeField]
        private Color unusedColor = Color.black;
        /// <summary>
        /// Captured in Awake from the level image and name text before any setup recolours them.
        /// These colours are used for rows the local client does not own and for the ready box.
        /// </summary>
        private Color defaultColor;
        private Color defaultFontColor;

        /// <summary>
        /// Holds the network ID for a player row and the bot ID for a bot row. Clear and Hide set
        /// it to 0, and OnPlayerNameSet matches incoming events against it.
        /// </summary>
        private uint associatedNetID;
        
        private bool isBot = false;
        public bool IsBot
        {
            get
            {
                return isBot;
            }
        }

        public string PlayerName
        {
            get
            {
                if(nameTextElement != null)
                {
                    return nameTextElement.text;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses the level back from the displayed text. It returns 1 when the element is missing
        /// or the text is not an integer; for example, the empty text left by Clear gives 1.
        /// </summary>
        public int PlayerLevel
        {
            get
            {
                if(levelTextElement != null)
                {
                    int levelInt = 1;
                    if (int.TryParse(levelTextElement.text, out levelInt))
                    {
                        return levelInt;
                    }
                }
                return 1;
            }
        }

        /// <summary>
        /// Reports whether the ready tick is visible. A bot row that finished setup always has the
        /// tick on, so it reads as ready.
        /// </summary>
        public bool PlayerReady
        {
            get
            {
                if(readyImageElement != null)
                {
                    return readyImageElement.gameObject.activeSelf;
                }
                return false;
            }
        }

        public uint AssociatedNetID
        {
            get
            {
                return associatedNetID;
            }
        }

        private void Awake()
        {
            defaultColor = levelImageElement.color;
            defaultFontColor = nameTextElement.color;
        }

        private void OnDestroy()
        {
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint, string>(Events.GetEventIDString(EventID.PlayerNameSet), OnPlayerNameSet);
        }

        public void Setup(LobbyPlayerData data)
        {
            // Stops before changing anything if any of the five references checked by
            // InspectorElementsAreNull is unassigned.
            if (InspectorElementsAreNull())
            {
                Debug.LogError("UILobbyPlayerElement - Element was not set up properly");
                return;
            }

            isBot = false;

            // The row the local client has authority over is highlighted with the selected
            // colours; every other player row gets the colours captured in Awake.
            if (data.hasAuthority)
            {
                //set colour to selected
                levelImageElement.color = selectedColor;
                nameImageElement.color = selectedColor;
                nameTextElement.color = selectedFontColor;
            }
            else
            {
                levelImageElement.color = defaultColor;
                nameImageElement.color = defaultColor;
                nameTextElement.color = defaultFontColor;
            }

            associatedNetID = data.netId.Value;

            // Drops any name listener left over from an earlier SetupBot call on this reused row,
            // because a player row takes its name straight from the data.
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint, string>(Events.GetEventIDString(EventID.PlayerNameSet), OnPlayerNameSet);

            levelTextElement.text   = UIUtils.BuildDigitLevel(data.PlayerLevel, 3);
            nameTextElement.text    = data.PlayerName;

            //Apply ready state to ready element
            readyImageBox.color     = defaultColor;//normal ready colour
            readyImageElement.gameObject.SetActive(data.IsReady);//set ready tick on or off
            botImage.enabled        = false;//turn off bots van
            levelImageElement.enabled = true;//ensure level card is always up
            levelTextElement.enabled = true;                   
        }

        /// <summary>
        /// Finds the bot's name in this order: the given name, then a random display name from
        /// BotManager, then the XBotPlayer that PlayerManager finds by ID. If the last step fails,
        /// or there is no PlayerManager, the name is left blank, a PlayerNameSet listener is added,
        /// and the method returns before the tick, bot icon and level card are updated.
        /// </summary>
        public void SetupBot(int botID, string botName)
        {
            if(InspectorElementsAreNull())
            {
                Debug.LogError("UILobbyPlayerElement - Element was not set up properly");
                return;
            }

            isBot = true;

            levelImageElement.color = botColor;
            nameImageElement.color = botColor;
            nameTextElement.color = botFontColor;

            // The bot ID doubles as the ID that PlayerNameSet events are matched against, and as
            // the ID that PlayerManager looks up.
            associatedNetID = (uint)botID;
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint, string>(Events.GetEventIDString(EventID.PlayerNameSet), OnPlayerNameSet);

            if (!string.IsNullOrEmpty(botName))
            {
                nameTextElement.text = botName;
            }
            else if (BotManager.Instance != null)
            {
                // The bot name list is indexed from zero, so bot ID 1 reads index 0.
                nameTextElement.text = BotManager.Instance.GetRandomBotDisplayName(botID-1);
            }
            else if (PlayerManager.Instance != null)
            {
                XBotPlayer xPlayer = PlayerManager.Instance.GetPlayerByNetId(associatedNetID) as XBotPlayer;
                if (xPlayer != null)
                {
                    nameTextElement.text = xPlayer.DisplayName;
                    if (debug)
                    {
                        DebugLog.Log(this, string.Format("SetupBot - Bot Name: {0}", nameTextElement.text));
                    }
                }
                else
                {
                    nameTextElement.text = string.Empty;
                    if(debug)
                    {
                        DebugLog.Log(this, "SetupBot - XBotPlayer Not Valid!");
                    }

                    Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint, string>(Events.GetEventIDString(EventID.PlayerNameSet), OnPlayerNameSet);

                    return;
                }
            }
            else
            {
                nameTextElement.text = string.Empty;
                if (debug)
                {
                    DebugLog.Log(this, "SetupBot - PlayerManager Not Valid!");
                }
                
                Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint, string>(Events.GetEventIDString(EventID.PlayerNameSet), OnPlayerNameSet);

                return;
            }

            //Apply ready state to ready element
            readyImageBox.color     = defaultColor;//normal ready colour
            readyImageElement.gameObject.SetActive(true);//set ready tick on
            botImage.enabled        = true;//turn on bots van
            levelImageElement.enabled = false;//turn off level card
            levelTextElement.enabled = false;
        }

        /// <summary>
        /// Ignores events for other IDs. On a match it unsubscribes before checking the name, so an
        /// empty name leaves the row blank and no later event will fill it. This path turns the
        /// tick and bot icon on but leaves the level card as it was.
        /// </summary>
        private void OnPlayerNameSet(uint playerID, string playerName)
        {
            if(associatedNetID == playerID)
            {
                Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint, string>(Events.GetEventIDString(EventID.PlayerNameSet), OnPlayerNameSet);
                if (string.IsNullOrEmpty(playerName))
                {
                    Debug.LogWarningFormat("UILobbyPlayerElement::OnPlayerNameSet - Player with ID: {0} has invalid name!", playerID);
                    return;
                }

                nameTextElement.text = playerName;
                if (debug)
                {
                    DebugLog.Log(this, string.Format("OnPlayerNameSet - ID: {0}, Name: {1}", playerID, nameTextElement.text));
                }

                readyImageBox.color = defaultColor;//normal ready colour
                readyImageElement.gameObject.SetActive(true);//set ready tick on
                botImage.enabled = true;//turn on bots van
            }
        }

        /// <summary>
        /// Resets the contents but not the object's active state or the isBot flag, so a cleared
        /// row stays usable and IsUnused becomes true for it.
        /// </summary>
        public void Clear()
        {
            nameTextElement.text = string.Empty;
            readyImageBox.color = unusedColor;//unused colour
            readyImageElement.gameObject.SetActive(false);//set ready tick off
            nameImageElement.color = unusedColor;//unused colour
            botImage.enabled = false;//turn off bots van
            levelImageElement.enabled = false;
            levelTextElement.enabled = false;
            // Zero marks the row as free; together with an empty name and an active object it makes
            // IsUnused true.
            associatedNetID = 0;
        }

        /// <summary>
        /// A hidden row is inactive, so IsUsable and IsUnused both return false until something
        /// reactivates it.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            associatedNetID = 0;
        }

        /// <summary>
        /// All three conditions must hold. For example, a row after Clear qualifies, but an active
        /// row that still shows a name, or has a non-zero ID, does not.
        /// </summary>
        public bool IsUnused()
        {
            return nameTextElement.text == string.Empty && associatedNetID == 0 && IsUsable();
        }

        public bool IsUsable()
        {
            return gameObject.activeSelf;
        }

        private bool InspectorElementsAreNull()
        {
            if (levelTextElement == null ||
                nameTextElement == null ||
                levelImageElement == null ||
                nameImageElement == null ||
                botImage == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes from this row onto otherElement: texts, colours, ID, ready-tick visibility and
        /// the bot flag. The target's bot icon and level card keep whatever enabled state they
        /// already had.
        /// </summary>
        public void Copy(UILobbyPlayerElement otherElement)
        {
            otherElement.levelTextElement.text  = levelTextElement.text;
            otherElement.nameTextElement.text   = nameTextElement.text;

            otherElement.levelImageElement.color    = levelImageElement.color;
            otherElement.nameImageElement.color     = nameImageElement.color;
            otherElement.nameTextElement.color      = nameTextElement.color;
            
            otherElement.associatedNetID = AssociatedNetID;
            otherElement.readyImageBox.color        = readyImageBox.color;
            otherElement.readyImageElement.gameObject.SetActive(readyImageElement.gameObject.activeSelf);

            otherElement.isBot = IsBot;
        }
    }
}
