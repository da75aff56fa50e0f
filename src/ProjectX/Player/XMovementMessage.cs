/*
 * Carries one XMovementRecord between client and server and applies it on arrival. A client sends
 * its record to the server; the server checks that the sending connection owns the player object
 * named in the record before passing it on to clients, either directly or through the
 * XMovementBatchMessage queue. A dedicated server also applies the movement locally, while a host
 * only passes it on. Received records are applied by looking up the character by player id and
 * handing it the record. The class also keeps a small pool of used byte arrays for its message
 * buffers.
 */
using System.Collections;
using System.Collections.Generic;
using ProjectX.Networking;
using UnityEngine;

using UnityEngine.Networking;
using System.IO;
using System;

namespace ProjectX.Player{
    [System.Serializable]
    public class XMovementMessage : GenericMessage
    {
        #region Defines
		#endregion
		#region Properties
        #endregion
        #region Vars
        /// <summary>
        /// Pool of used message buffers, filled by ReturnMemory up to 50 entries and emptied by
        /// GetMessageBuffer.
        /// </summary>
        [System.NonSerialized] static Queue<byte[]> oldDataHolder = new Queue<byte[]> (); 

        XMovementRecord movementInfo;
        #endregion
        #region Construction
        public XMovementMessage (XMovementRecord inRecord) {
            movementInfo = inRecord;
        }

        public XMovementMessage (BinaryReader r) {
            Read (r);
        }
        #endregion
        #region Public Functions

        public override void TakeAction () {   

            // If no character is found for the id, the message is dropped without error.
            XCharacterMovement charMove = XCharacterMovement.GetObjectForID (movementInfo.PlayerID);
            if (charMove != null) {

                charMove.SetPostMovementData (movementInfo);

            }
        }

        public override void HostTakeAction (NetworkConnection conn) {
            //If we are host, add the connId to the data
            if (NetworkClient.active && SenderOwnsPlayer (conn)) {
                GenericServerAction ();
            }
        }

        public override void DedicatedTakeAction (NetworkConnection conn) {
            if (!SenderOwnsPlayer (conn)) {
                return;
            }
            GenericServerAction ();
            TakeAction ();
        }

        /// <summary>
        /// Finds the networked object for the record's player id and returns true only when its
        /// NetworkIdentity is owned by the sending connection. This stops one client from moving
        /// another client's player, and a missing object or identity counts as not owned.
        /// </summary>
        bool SenderOwnsPlayer (NetworkConnection conn) {
            GameObject obj = NetworkServer.FindLocalObject (new NetworkInstanceId (movementInfo.PlayerID));
            if (obj == null) {
                return false;
            }
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity> ();
            return identity != null && identity.connectionToClient == conn;
        }

        void GenericServerAction () {

            // The new message wraps the same record object instead of a copy.
            var msg = new XMovementMessage (movementInfo);
            //Send the message to the either gameClients
            if (MessageNetworkManager.Instance.AllowMovementBatching) {
                XMovementBatchMessage.QueueMessage (msg);
            } else {
                MessageNetworkManager.Instance.SendGenericMessageToClients (msg);
            }
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Entry point for locally produced movement: on a server it may be batched, on a client it
        /// always goes straight to the server.
        /// </summary>
        internal static void SendPlayerMovementInfo (XMovementRecord inRecord) {

            var msg = new XMovementMessage (inRecord);

            SendPlayerMovementInfo (msg, true);
        }

        internal static void SendPlayerMovementInfo (XMovementMessage msg, bool allowBatch) {
            if (NetworkServer.active) {

                //Send the message to the either gameClients
                if (allowBatch && MessageNetworkManager.Instance.AllowMovementBatching) {
                    XMovementBatchMessage.QueueMessage (msg);
                } else {
                    MessageNetworkManager.Instance.SendGenericMessageToClients (msg);
                }
            } else {
                //Send Message to server
                MessageNetworkManager.Instance.SendGenericMessageToServer (msg);
            }
        }

        #endregion
        #region Event Handlers

        public void Read (BinaryReader r) {

            movementInfo = new XMovementRecord (r);
        }
      
        internal override void WriteBytesToStream (MemoryStream stream, BinaryWriter writer) {
            movementInfo.Write (writer);
        }

        internal override byte[] GetMessageBuffer () {
            byte[] buffer = null;
            // Returns null when the pool is empty.
            if (oldDataHolder.Count > 0) {
                buffer = oldDataHolder.Dequeue ();
            }
            return buffer;                
        }

        internal override MessageTypes GetMessageWriteType () {
            return MessageTypes.Movement;
        }

        internal override void ReturnMemory (byte[] oldData) {
            if (oldDataHolder.Count < 50) {
                oldDataHolder.Enqueue (oldData);
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds one movement sample: player network id, a server-correction flag, position, facing,
    /// speed and timestamp. Write and Read must stay in the same field order, because they define
    /// the wire format.
    /// </summary>
    [Serializable]
    public class XMovementRecord {
        #region Defines
		#endregion
		#region Properties
        public uint PlayerID {
            get{
                return playerID;
            }
        }
        public double TimeStamp {
            get {
                return timeStamp;
            }
        }

        public Vector3 Position {
            get {
                return position.GetVec ();
            }
        }

        public Vector3 Forward {
            get {
                return forward.GetVec ();
            }
            set {
                forward = new XSerializeVector3 (value);
            }
        }

        public float Speed {
            get {
                return speed;
            }
        }

        public bool ServerCorrection {
            get {
                return serverCorrection;
            }
            set {
                serverCorrection = value;
            }
        }
        #endregion
        #region Vars

        uint playerID;
        bool serverCorrection;
        double timeStamp;
        /// <summary>
        /// Both vectors start non-null, which Read needs because it writes into their components
        /// rather than replacing them.
        /// </summary>
        XSerializeVector3 position = new XSerializeVector3(Vector3.one);
        XSerializeVector3 forward = new XSerializeVector3(Vector3.one);
        float speed;
        #endregion
        #region Construction
        public XMovementRecord () {}

        internal XMovementRecord (uint netID, Vector3 position, Vector3 forward, float speed) {
            playerID = netID;
            // The timestamp is taken from XCharacterMovement.GetNetTime at construction.
            SetUp (XCharacterMovement.GetNetTime (), position, forward, speed);
        }

        internal XMovementRecord (BinaryReader r)
        {
            Read (r);
        }
        #endregion
        #region Public Functions
        /// <summary>
        /// The vector fields are reused when present and only created when null.
        /// </summary>
        public void SetUp (double timestamp, Vector3 position, Vector3 forward, float speed = 0) {
            timeStamp = timestamp;

            if (this.position == null) {
                this.position = new XSerializeVector3 (position);
            } else {
                this.position.Set (position);
            }
            if (this.forward == null) {
                this.forward = new XSerializeVector3 (forward);
            } else {
                this.forward.Set (forward);
            }

            this.speed = speed;
        }

        /// <summary>
        /// Writes 41 bytes: uint id 4, bool 1, position 12, forward 12, float speed 4, double
        /// timestamp 8.
        /// </summary>
        public void Write (BinaryWriter w) {

            w.Write (PlayerID); //playerID
            w.Write (ServerCorrection); //serverCorrection


            //position
            w.Write (Position.x);
            w.Write (Position.y);
            w.Write (Position.z);

            //forward
            w.Write (Forward.x);
            w.Write (Forward.y);
            w.Write (Forward.z);

            //speed
            w.Write (Speed);
            //timestamp
            w.Write (TimeStamp);
        }

        public void Read (BinaryReader r)
        {
            playerID = r.ReadUInt32 ();  //playerID        
            serverCorrection = r.ReadBoolean (); //serverCorrection

            position.x = r.ReadSingle (); //position
            position.y = r.ReadSingle ();
            position.z = r.ReadSingle ();


            forward.x = r.ReadSingle (); //forward
            forward.y = r.ReadSingle ();
            forward.z = r.ReadSingle ();

            speed = r.ReadSingle (); //speed
            timeStamp = r.ReadDouble (); //timestamp
        }
        #endregion
        #region Private Functions

		#endregion
        #region Event Handlers

		#endregion
    }
}
