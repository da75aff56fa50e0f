/*
 * Holds one pending update as five values fixed at construction and read back through get-only
 * properties, so a request cannot change after it is created.
 */
namespace ProjectX.CoreGameLoop
{
    internal class UpdateQuarryInfoRequest
    {
        double timeForUpdate = 0;
        uint playerID = 0;
        uint additionalID = 0;
        bool sendMessage = false;
        uint numAttempts = 0;

        /// <summary>
        /// Copies each argument into its field unchanged; no value is checked, so a zero player ID
        /// or attempt count is stored as given.
        /// </summary>
        public UpdateQuarryInfoRequest(double timeForUpdate, uint playerID, uint additionalID, bool sendMessage, uint numAttempts)
        {
            this.timeForUpdate = timeForUpdate;
            this.playerID = playerID;
            this.additionalID = additionalID;
            this.sendMessage = sendMessage;
            this.numAttempts = numAttempts;
        }

        #region -- Properties --
        public double TimeForUpdate
        {
            get { return timeForUpdate; }
        }

        public uint PlayerID
        {
            get { return playerID; }
        }

        public uint AdditionalID
        {
            get { return additionalID; }
        }

        public bool SendMessage
        {
            get { return sendMessage; }
        }

        public uint NumAttempts
        {
            get { return numAttempts; }
        }
        #endregion
    }
}
