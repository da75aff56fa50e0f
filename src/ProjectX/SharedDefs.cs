/*
 * Holds shared game constants and converts ServerType flag values to and from a 1-based bit index.
 * For single-bit values the two converters undo each other: 4 maps to 3, and 3 maps back to 4.
 * Both fall back to UNetManager's default server type when a value is not a defined ServerType.
 */
using ProjectX.Networking;
using System.Collections.Generic;
using UnityEngine;


namespace ProjectX
{
    public class SharedDefs
    {
        public const int MAX_PLAYERS = 8;
        public const float PLAYER_USE_RADIUS = 2.2f;
        public const int MAX_PERSON_FORENAME = 12;
        public const int MAX_PERSON_LASTNAME = 15;
        public const int MAX_PERSON_NAME = 41;
        public const int MAX_SHIP_SURNAME_COUNT = 4096;
        public const int MAX_SHIP_FORENAME_COUNT = 1024;
        public const string CHATCMD_PASSENGER = "/p";
        public const string CHATCMD_IDENTITY = "/i";
        public const string CHATCMD_YELL = "/y";
        public const string CHATCMD_SAY = "/s";
        public const string CHATCMD_WHISPER = "/w";
        public const string CHATCMD_TEAM = "/t";
        public const double SHIP_TALK_INTERVAL = 0.66;
        public const string CHATPREFIX_YELL = " yells";
        public const string CHATPREFIX_WHISPER = " whispers";

        public const int MAX_INTERACTION_POINTS = 5;
        public const int MAX_INTERACTION_EFFECT_POINTS = 6;
        public const float MAX_EXPOSURE_VALUE = 100.0f;
        /// <summary>
        /// Exposed only through a getter; Vector3 is a struct, so callers get a copy and cannot
        /// change the stored offset.
        /// </summary>
        private static Vector3 chestOffset = new Vector3(0, 1.4f, 0);
        public static Vector3 ChestOffset
        {
            get { return chestOffset; }
        }

        // key is server type bit value, value is display name
        public static Dictionary<ServerType, string> ServerTypeDisplayNames = new Dictionary<ServerType, string>()
        {
            { ServerType.All, "Not Used" },
            { ServerType.None, "Not Used" },
            { ServerType.Dedicated, "Dedicated" },
            { ServerType.Listen, "Listen" },
            { ServerType.Relay, "Relay" },
            { ServerType.Lan, "Lan" },
            { ServerType.Arcade, "Arcade" },
        };

        /// <summary>
        /// Get the original value of the ServerType enum value.
        /// </summary>
        /// <param name="newServerTypeValue">The new server type value.</param>
        /// <returns>The original ServerType value.</returns>
        public static int GetOriginalServerTypeValue(int newServerTypeValue)
        {
            int originalServerTypeValue = 0;
            // An undefined value is replaced by the default server type, which is then converted.
            if (!System.Enum.IsDefined(typeof(ServerType), newServerTypeValue))
            {
                originalServerTypeValue = GetOriginalServerTypeValue((int)UNetManager.Instance.DefaultServerType());
            }

            else if (newServerTypeValue > 0)
            {
                // Shifts right until one bit is left, counting the shifts, which gives the 1-based
                // position of the highest set bit: 1 gives 1, 8 gives 4, and a combined 6 gives 3.
                int origVal = 1;
                while (newServerTypeValue != 1)
                {
                    newServerTypeValue >>= 1;
                    origVal++;
                }
                originalServerTypeValue = origVal;
            }
            // Defined values of 0 or below return 0.
            return originalServerTypeValue;
        }

        /// <summary>
        /// Get the new value of the ServerType enum value.
        /// </summary>
        /// <param name="originalServerTypeValue">The original ServerType value.</param>
        /// <returns>The new ServerType value.</returns>
        public static int GetNewServerTypeValue(int originalServerTypeValue)
        {
            // 0 stays 0, and anything outside 1 to 31 starts as -1. Values from 1 to 31 become 1
            // << (n - 1), so 1 gives 1 and 5 gives 16, and the shift stays inside a 32-bit int.
            int newServerTypeValue = (originalServerTypeValue == 0) ? 0 : -1;
            if (originalServerTypeValue > 0 && originalServerTypeValue < 32)
            {
                newServerTypeValue = 1 << (originalServerTypeValue - 1);
            }

            // Any result that is not defined in ServerType is replaced by the default server type.
            if (!System.Enum.IsDefined(typeof(ServerType), newServerTypeValue))
            {
                newServerTypeValue = (int)UNetManager.Instance.DefaultServerType();
            }
            return newServerTypeValue;
        }
    }
}
