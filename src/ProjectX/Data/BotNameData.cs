/*
 * Stores the forename and surname pools and the formatting switches used to build bot display
 * names, as a Unity asset. The properties hand out the arrays themselves rather than copies, so a
 * caller that edits an element changes the shared asset for every holder of it.
 */
using UnityEngine;

namespace ProjectX.Data
{
    [CreateAssetMenu(fileName = "BotNameData", menuName = "ProjectX/Bots/BotNameData")]
    public class BotNameData : ScriptableObject
    {
        [Header("Forenames")]
        [Tooltip("List of possible bot forenames to randomly choose from")]
        [SerializeField]
        string[] botForenames;

        [Header("Surnames")]
        [Tooltip("List of possible bot surnames to randomly choose from")]
        [SerializeField]
        string[] botSurnames;

        [Header("Options")]
        [Tooltip("Append (Bot) to bot name")]
        [SerializeField]
        bool appendBotToName = true;
        [Tooltip("Add whitespace between forename/surname")]
        [SerializeField]
        bool addNameWhitespace = true;

        public string[] BotForenames { get { return botForenames; } }
        public string[] BotSurnames { get { return botSurnames; } }

        public bool AppendBotToName { get { return appendBotToName; } }
        public bool AddNameWhitespace { get { return addNameWhitespace; } }
    }
}
