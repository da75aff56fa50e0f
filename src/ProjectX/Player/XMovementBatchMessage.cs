/*
 * Groups several movement messages into one network packet to cut down on sends. Callers add
 * messages to a static pending list through QueueMessage, and SendBatchMovement empties that list
 * in chunks, at most once every timeBetweenSends seconds. Each chunk is written as a message-type
 * int, a count and then each record, and sent to clients when this instance is the server,
 * otherwise to the server. On the receiving side the BinaryReader constructor reads the count and
 * the records back, and the TakeAction variants pass each record to the matching XMovementMessage
 * handler in order.
 */
using ProjectX.Networking;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Player
{
    class XMovementBatchMessage : GenericMessage{
        #region Defines

		#endregion
		#region Properties
        List<XMovementMessage> movementInformation;
        #endregion
        #region Vars
        [System.NonSerialized] static bool debug = false;

        /// <summary>
        /// Shared by every caller in the process; it is filled by QueueMessage and emptied only by
        /// SendBatchMovement.
        /// </summary>
        [System.NonSerialized] static List<XMovementMessage> pendingMovementList = new List<XMovementMessage>();
        [System.NonSerialized] static int maxPerBatch = 10;
        [System.NonSerialized] static int maxSendsPerFrame = 20;
        [System.NonSerialized] static float timeBetweenSends = .02f;
        [System.NonSerialized] static double timeAtLastSend = 0;
        #endregion
        #region Construction
        /// <summary>
        /// The reader must be positioned just after the message-type int, since
        /// ReadBatchMovementForData starts at the record count.
        /// </summary>
        internal XMovementBatchMessage (BinaryReader r) {
            movementInformation = ReadBatchMovementForData (r);
        }
        #endregion
        #region Public Functions
        public override void DedicatedTakeAction (NetworkConnection conn) {
            for (int i = 0; i < movementInformation.Count; i++) {
                XMovementMessage currentInfo = movementInformation [i];
                currentInfo.DedicatedTakeAction (conn);
            }
        }

        public override void HostTakeAction (NetworkConnection conn) {
            for (int i = 0; i < movementInformation.Count; i++) {
                XMovementMessage currentInfo = movementInformation [i];
                currentInfo.HostTakeAction (conn);
            }
        }

        public override void TakeAction () {
            for (int i = 0; i < movementInformation.Count; i++) {
                XMovementMessage currentInfo = movementInformation [i];
                currentInfo.TakeAction ();
            }
        }

        #endregion
        #region Private Functions
        internal override MessageTypes GetMessageWriteType () {
            return MessageTypes.BatchMovement;
        }

        internal static void QueueMessage(XMovementMessage msg) {
            pendingMovementList.Add (msg);
        }

        /// <summary>
        /// Throttled by Time.time: with the last send at 1.00 s, a call at 1.01 s returns at once
        /// and a call at 1.03 s goes on.
        /// </summary>
        internal static void SendBatchMovement () {

            if (timeAtLastSend + timeBetweenSends > Time.time) {
                return;
            }
            timeAtLastSend = Time.time;

            if (pendingMovementList.Count > 0) {

                // Each pass either removes a full batch of maxPerBatch messages or empties the
                // list. Example with 25 pending: 10 are sent, then 10 more, then the last 5 go as
                // one batch and the list is cleared. Only more than maxSendsPerFrame × maxPerBatch
                // messages (200 with the defaults) can leave any behind.
                for (int i = 0; i < maxSendsPerFrame && pendingMovementList.Count > 0; i++) {

                    if (pendingMovementList.Count > 1) {
                        SendNextBatchMessage (pendingMovementList, maxPerBatch);
                    } else {
                        var msg = pendingMovementList [0];
                        pendingMovementList.Clear ();
                        // A lone message is sent as a plain movement message, with batching turned
                        // off so SendPlayerMovementInfo does not queue it straight back into this
                        // list.
                        XMovementMessage.SendPlayerMovementInfo (msg, false);
                    }
                }

                if (pendingMovementList.Count > 0) {
                    Debug.LogErrorFormat ("SendBatchMovement Failed : {0} messages remaining", pendingMovementList.Count);
                }
            }

        }

        static void SendNextBatchMessage (List<XMovementMessage> inList, int maxBatch) {
            ByteMessage m = new ByteMessage ();
            // When the list holds no more than maxBatch entries, GetBatchSendList returns the
            // pending list itself, so the Clear below empties the pending queue. Otherwise it
            // clears only the detached copy of the first maxBatch entries.
            var nextList = GetBatchSendList (inList, maxBatch);
            m.data = PrepareBatchMovementForData (nextList);
            nextList.Clear ();

            if (NetworkServer.active) {
                MessageNetworkManager.Instance.SendByteMessageToClients (m);
            } else {
                //Send Message to server
                MessageNetworkManager.Instance.SendByteMessageToServer (m);
            }
        }

        static List<XMovementMessage> GetBatchSendList (List<XMovementMessage> inList, int maxBatch) {
            var nextList = inList;
            // A maxBatch of zero or less turns off splitting, and the whole input list goes out as
            // one batch.
            if( inList.Count > maxBatch && maxBatch > 0 ) {
                if (debug) {
                    Debug.LogFormat ("Splitting Batch Movement inCount {0} maxVal {1}", inList.Count, maxBatch);
                }
                nextList = new List<XMovementMessage> (maxBatch);
                for(int i = 0; i < maxBatch; i++ ) {
                    nextList.Add (inList [i]);
                }
                inList.RemoveRange (0, maxBatch);
            }

            return nextList;
        }

        static byte[] PrepareBatchMovementForData (List<XMovementMessage> messageList) {
            byte[] cloneData = null;

            try {
                // The shared stream is cut back to zero length so the output holds only this
                // batch. The writer is created once over that stream and reused afterward.
                writeStream.SetLength (0);
                var stream = writeStream;

                //Write Basic Header
                if (writer == null) {
                    writer = new BinaryWriter (stream);
                }
                // The layout written here is: message-type int, record count, then each record.
                // ReadBatchMovementForData must read it in the same order, after the type int.
                writer.Write ((int)MessageTypes.BatchMovement);


                //Write Stream Data
                writer.Write (messageList.Count);

                if (debug) {
                    Debug.LogFormat ("Preparing Batch Movement Update for {0} entities", messageList.Count);
                }

                for (int i = 0; i < messageList.Count; i++) {
                    XMovementMessage currentInfo = messageList [i];
                    currentInfo.WriteBytesToStream (stream, writer);
                }

                cloneData = stream.ToArray ();
            } catch (System.Exception exp) {
                Debug.LogError ("SendBatchMovement failed with error:" + exp);
            }

            // If writing throws, the error is logged and null is returned as the data.
            return cloneData;
        }

        static List<XMovementMessage> ReadBatchMovementForData (BinaryReader r) {
            var dataSize = r.ReadInt32 ();

            if (debug) {
                Debug.LogFormat ("Reading Batch Movement Update for {0} entities", dataSize);
            }

            // The starting capacity is clamped to 0..maxPerBatch, so a negative or very large
            // count read from the wire does not cause a large allocation up front; a negative
            // count reads no records.
            var ret = new List<XMovementMessage> (Mathf.Clamp (dataSize, 0, Mathf.Max (maxPerBatch, 0)));

            for(int i = 0; i < dataSize; i++ ) {
                var newMovementInfo = new XMovementMessage (r);
                ret.Add (newMovementInfo);
            }
            
            return ret;
        }
        #endregion
        #region Event Handlers

		#endregion
    }
}
