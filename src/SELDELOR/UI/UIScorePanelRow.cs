/*
 * Holds one score board row: its text and image components, the player bound to it and that
 * player's cached stats. A player ID of 0 marks the row as free. SetupRow binds a player and shows
 * the row's elements, and Disable hides them, unbinds the player and recolours the row. Each stat
 * update is ignored with a warning on an unbound row.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SELDELOR.Utils;


namespace SELDELOR.UI
{
    /// <summary>
    /// Controls each row of the in game score board.  Holds the components that need to be updated,
    /// and the reference to the player. 
    /// </summary>
    public class UIScorePanelRow : MonoBehaviour
    {

        [SerializeField] private TextMeshProUGUI rankTMP = default;
        [SerializeField] private TextMeshProUGUI nameTMP = default;
        [SerializeField] private TextMeshProUGUI scoreTMP = default;
        [SerializeField] private TextMeshProUGUI killsTMP = default;
        [SerializeField] private TextMeshProUGUI hunterStunsTMP = default;
        [SerializeField] private TextMeshProUGUI deathsTMP = default;
        [SerializeField] private TextMeshProUGUI pingTMP = default;
        /// <summary>
        /// SetBarColour tints every non-null entry and skips null ones.
        /// </summary>
        [SerializeField] private Image[] backgroundBarImages = default;
        [SerializeField] private Image isBotImage = default;

        /// <summary>
        /// The level backing and level text are optional, and every use checks them for null first.
        /// </summary>
        [SerializeField] private Image levelBacking = default;
        [SerializeField] private TextMeshProUGUI levelTMP = default;

        private uint associatedPlayerID = NoAssociatedPlayer;
        public uint AssociatedPlayerID
        {
            get { return associatedPlayerID; }
        }

        /// <summary>
        /// Zero is the unbound marker, so IsUsed reports a row bound to ID 0 as free.
        /// </summary>
        private const uint NoAssociatedPlayer = 0;

        private int rank = 0;
        public int Rank
        {
            get { return rank; }
        }

        private int score = 0;
        public int Score
        {
            get { return score; }
        }

        private int kills = 0;
        public int Kills
        {
            get { return kills; }
        }

        private int deaths = 0;
        public int Deaths
        {
            get { return deaths; }
        }

        private int hunterStuns = 0;
        public int HunterStuns
        {
            get { return hunterStuns; }
        }

        private int ping = 0;
        public int Ping
        {
            get { return ping; }
        }

        private bool isBot = false;
        public bool IsBot
        {
            get { return isBot; }
        }


        #region Rows

        public bool IsUsed()
        {
            return (associatedPlayerID != NoAssociatedPlayer);
        }

        /// <summary>
        /// Hides the elements and unbinds the player before recolouring. The panel passes its
        /// unselected colours here, which undoes the local player's highlight. The stat fields keep
        /// their old values until the next SetupRow overwrites them.
        /// </summary>
        public void Disable(Color textColour, Color rowColor)
        {
            // Disable row appearance
            SetRowActiveState(false);

            // Disable row information

            associatedPlayerID = NoAssociatedPlayer;
            SetTextElementsColour(textColour);
            SetBarColour(rowColor);
        }

        /// <summary>
        /// Toggles only the child elements and not this GameObject. The text fields and isBotImage
        /// must be assigned, and only the two level elements may be missing.
        /// </summary>
        private void SetRowActiveState(bool state)
        {
            rankTMP.gameObject.SetActive(state);
            nameTMP.gameObject.SetActive(state);
            scoreTMP.gameObject.SetActive(state);
            killsTMP.gameObject.SetActive(state);
            hunterStunsTMP.gameObject.SetActive(state);
            deathsTMP.gameObject.SetActive(state);
            pingTMP.gameObject.SetActive(state);
            isBotImage.gameObject.SetActive(state);

            if (levelBacking != null)
                levelBacking.gameObject.SetActive(state);

            if (levelTMP != null)
                levelTMP.gameObject.SetActive(state);
        }


        /// <summary>
        /// Each update method stores the value and writes it as text. A call on an unbound row logs
        /// a warning and changes nothing.
        /// </summary>
        public void UpdateScore(int setScore)
        {
            if (IsUsed() == false)
            {
                Debug.LogWarning("UIScorePanelRow - Trying to update score on an unused row.");
                return;
            }

            score = setScore;
            scoreTMP.text = score.ToString();
        }


        /// <summary>
        /// The panel passes the row's sorted position plus one, so ranks start at 1.
        /// </summary>
        public void UpdateRank(int setRank)
        {
            if (IsUsed() == false)
            {
                Debug.LogWarning("UIScorePanelRow - Trying to update score on an unused row.");
                return;
            }

            rank = setRank;
            rankTMP.text = rank.ToString();
        }


        public void UpdateKills(int setKills)
        {
            if (IsUsed() == false)
            {
                Debug.LogWarning("UIScorePanelRow - Trying to update score on an unused row.");
                return;
            }

            kills = setKills;
            killsTMP.text = kills.ToString();
        }


        public void UpdateDeaths(int setDeaths)
        {
            if (IsUsed() == false)
            {
                Debug.LogWarning("UIScorePanelRow - Trying to update score on an unused row.");
                return;
            }

            deaths = setDeaths;
            deathsTMP.text = deaths.ToString();
        }


        public void UpdateHunterStuns(int setStuns)
        {
            if (IsUsed() == false)
            {
                Debug.LogWarning("UIScorePanelRow - Trying to update score on an unused row.");
                return;
            }

            hunterStuns = setStuns;
            hunterStunsTMP.text = hunterStuns.ToString();

        }


        public void UpdatePing(int setPing)
        {
            if (IsUsed() == false)
            {
                Debug.LogWarning("UIScorePanelRow - Trying to update score on an unused row.");
                return;
            }

            ping = setPing;
            pingTMP.text = ping.ToString();
        }

        /// <summary>
        /// The level is formatted for display only and, unlike the other stats, is not kept in a
        /// field.
        /// </summary>
        public void UpdateLevel(int setLevel)
        {
            if (IsUsed() == false)
            {
                Debug.LogWarning("UIScorePanelRow - Trying to update level on an unused row.");
                return;
            }

            if (levelTMP != null)
            {
                levelTMP.text = UIUtils.BuildDigitLevel(setLevel, 3);
            }
        }


        /// <summary>
        /// Bots show the bot icon and hide the level backing and text, and players get the reverse.
        /// These set component enabled flags, which are separate from the active state that
        /// SetRowActiveState sets, so both must be on for an element to show.
        /// </summary>
        public void UpdateIsBot(bool setIsBot)
        {
            if (IsUsed() == false)
            {
                Debug.LogWarning("UIScorePanelRow - Trying to update isBot on an unused row.");
                return;
            }

            isBot = setIsBot;

            if(isBotImage != null)
            {
                isBotImage.enabled = isBot;
            }

            if (levelBacking)
            {
                levelBacking.enabled = !isBot;
            }

            if (levelTMP)
            {
                levelTMP.enabled = !isBot;
            }
        }


        /// <summary>
        /// The ID is assigned after activation and before the update calls, because each of those
        /// returns early on an unbound row.
        /// </summary>
        public void SetupRow(uint setPlayerID, string setName, int setScore, int setKills, int setDeaths, int setPing, int setLevel, bool setIsBot)
        {
            SetRowActiveState(true);
            associatedPlayerID = setPlayerID;

            nameTMP.text = setName;

            UpdateScore(setScore);
            UpdateKills(setKills);
            UpdateDeaths(setDeaths);
            UpdatePing(setPing);
            UpdateIsBot(setIsBot);
            // SetupRow has no stuns argument, so the stun count starts at zero until a stuns event
            // arrives.
            UpdateHunterStuns(0);
            UpdateLevel(setLevel);
        }


        /// <summary>
        /// Unlike the update methods, this writes the name even on an unbound row.
        /// </summary>
        public void SetRowName(string setName)
        {
            nameTMP.text = setName;
        }

        /// <summary>
        /// The level backing gets the same colour, set again for each non-null bar image. If there
        /// are no non-null bars, it keeps its old colour.
        /// </summary>
        public void SetBarColour(Color barColour)
        {
            if(backgroundBarImages != null)
            {
                for (int i = 0; i < backgroundBarImages.Length; i++)
                {
                    if (backgroundBarImages[i] != null)
                    {
                        backgroundBarImages[i].color = barColour;
                        if (levelBacking)
                            levelBacking.color = barColour;
                    }
                }
            }
        }


        /// <summary>
        /// Ping and level text are not recoloured, so they keep their scene colours when a row is
        /// highlighted.
        /// </summary>
        public void SetTextElementsColour(Color textElementsColour)
        {
            rankTMP.color = textElementsColour;
            nameTMP.color = textElementsColour;
            scoreTMP.color = textElementsColour;
            killsTMP.color = textElementsColour;
            deathsTMP.color = textElementsColour;
            hunterStunsTMP.color = textElementsColour;
        }

        #endregion

    }
}
