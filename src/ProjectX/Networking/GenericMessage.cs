/*
 * Turns game messages into byte arrays and back. Each payload is a 4-byte type id followed by a
 * body, which is either a BinaryFormatter graph or fields a subclass writes itself through the
 * shared BinaryWriter. ReadData reads the id, then either deserializes a GenericMessage through a
 * binder that limits which types may appear, or hands the reader to the constructor of the
 * matching message class. ByteMessage carries these bytes inside a UNet MessageBase and, on
 * receipt, decodes them and forwards to the message's TakeAction variants. The write stream and
 * writer are static, so every message serializes into the same buffer and one serialization must
 * finish before the next starts.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;
using SELDELOR.Utils;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ProjectX.Player;
using ProjectX.Chat;

namespace ProjectX.Networking {
    /// <summary>
    /// Base for networked messages. Subclasses override the TakeAction variants they handle, and
    /// may override the write type, output buffer and WriteBytesToStream to replace the formatter
    /// body with hand-written fields.
    /// </summary>
    [Serializable]
    public class GenericMessage
    {

        /// <summary>
        /// Wire id written as the first int32 of every payload. Values start at 1, so an id of 0 or
        /// any unlisted value makes ReadData return null.
        /// </summary>
        internal enum MessageTypes
        {
            Generic = 1,
            Movement,
            BatchMovement,
            Chat
        }

        /// <summary>
        /// Used for writing and by DeserializeMessage. It has no binder, unlike readFormatter.
        /// </summary>
        [NonSerialized]
        protected static BinaryFormatter binFormatter = new BinaryFormatter();
        /// <summary>
        /// Scratch stream reused by every GetBytesForMessage call. Its length is reset to 0 at the
        /// start of each call.
        /// </summary>
        [NonSerialized]
        protected static MemoryStream writeStream = new MemoryStream();
        /// <summary>
        /// Created on first use over writeStream and kept, so it stays bound to that same stream.
        /// </summary>
        [NonSerialized]
        protected static BinaryWriter writer = null;
        /// <summary>
        /// Used only by ReadData for Generic messages. Its binder rejects any type that
        /// MessageTypeBinder does not allow.
        /// </summary>
        [NonSerialized]
        private static BinaryFormatter readFormatter = new BinaryFormatter() { Binder = new MessageTypeBinder() };

        private sealed class MessageTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the type from its assembly-qualified name. An unknown name or a disallowed
            /// type throws SerializationException, which ReadData does not catch, so it reaches
            /// ReadData's caller.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not allowed in message: " + typeName);
                return type;
            }

            /// <summary>
            /// Strips array ranks first, so int[][] is judged as int. It then accepts primitives,
            /// enums, string, decimal, and any type defined in the same assembly as GenericMessage.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                while (type.IsArray)
                    type = type.GetElementType();
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type.Assembly == typeof(GenericMessage).Assembly;
            }
        }

        public GenericMessage()
        {

        }

        /// <summary>
        /// The base versions throw, so each subclass must override whichever of the three it will
        /// be dispatched to.
        /// </summary>
        virtual public void TakeAction()
        {
            throw new NotImplementedException();
        }

        virtual public void HostTakeAction(NetworkConnection conn)
        {
            throw new NotImplementedException();
        }

        virtual public void DedicatedTakeAction(NetworkConnection conn)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null if serialization failed, since GetBytesForMessage catches and logs the
        /// exception.
        /// </summary>
        internal byte[] GetData()
        {
            return GetBytesForMessage();
        }



        #region Instance MemoryPool
        internal virtual void ReturnMemory(byte[] oldData)
        {
        }
        #endregion

        #region Serialize/Deserialize
        /// <summary>
        /// Default body is the whole object graph through the binary formatter. The writer goes
        /// unused here; overrides can use it to write fields directly after the type id.
        /// </summary>
        internal virtual void WriteBytesToStream(MemoryStream stream, BinaryWriter writer)
        {
            SerializeBasic(this, stream);
        }

        public static void SerializeBasic<T>(T obj, MemoryStream stream)
        {
            binFormatter.Serialize(stream, obj);
        }

        /// <summary>
        /// Clearing the stream, then writing the id, then the body yields [int32 id][body]. A
        /// 16-byte buffer from GetMessageBuffer is filled in place when the id plus body come to
        /// exactly 16 bytes; 20 bytes makes ToArray allocate a new array instead.
        /// </summary>
        byte[] GetBytesForMessage()
        {
            byte[] setData = GetMessageBuffer();
            byte[] foundData = null;
            try
            {
                // SetLength(0) also moves the position back to 0, so the id lands at offset 0.
                writeStream.SetLength(0);
                MemoryStream memStream = writeStream;
                //we can use the null-coalescing operator here but it generates garbage
                if (writer == null)
                    writer = new BinaryWriter(memStream);

                writer.Write((int)GetMessageWriteType());
                WriteBytesToStream(memStream, writer);
                // Reuse needs an exact length match. GetBuffer exposes the stream's backing array,
                // which may be longer than the data, so only Length bytes are copied.
                if (setData != null && setData.Length == memStream.Length)
                {
                    Array.Copy(memStream.GetBuffer(), setData, memStream.Length);
                    foundData = setData;
                }
                else
                {
                    foundData = memStream.ToArray();
                }

            }
            catch (Exception e)
            {
                Debug.LogError("GetBytesForMessage failed on type" + ToString() + " with error:" + e.ToString());
            }

            return foundData;
        }



        /// <summary>
        /// Decodes a payload made by GetBytesForMessage. The BinaryReader sits on the same stream,
        /// so after ReadInt32 the formatter and the subclass constructors continue from offset 4.
        /// </summary>
        internal static GenericMessage ReadData(byte[] input)
        {
            GenericMessage foundMsg = null;
            // Nothing here catches exceptions: null input throws from the MemoryStream
            // constructor, and input shorter than 4 bytes throws from ReadInt32.
            using (MemoryStream memStream = new MemoryStream(input))
            {
                using (BinaryReader reader = new BinaryReader(memStream))
                {
                    MessageTypes messageId = (MessageTypes)reader.ReadInt32();
                    switch (messageId)
                    {
                        case MessageTypes.Generic:
                            {
                                foundMsg = (GenericMessage)readFormatter.Deserialize(memStream);
                                break;
                            }
                        case MessageTypes.Movement:
                            {
                                foundMsg = new XMovementMessage(reader);
                                break;
                            }
                        case MessageTypes.BatchMovement:
                            {
                                foundMsg = new XMovementBatchMessage(reader);
                                break;
                            }
						case MessageTypes.Chat:
							{
								foundMsg = new ChatMessage(reader);
								break;
							}
                        default:
                            {
                                // For an unknown id this returns null, and the ?. calls in
                                // ByteMessage then do nothing. The using blocks still dispose the
                                // reader and stream.
                                return null;
                            }

                    }

                    reader.Close();
                }
                memStream.Close();
            }

            return foundMsg;
        }

        /// <summary>
        /// Subclasses with a hand-written body return their own id, so that ReadData picks their
        /// reader constructor.
        /// </summary>
        internal virtual MessageTypes GetMessageWriteType()
        {
            return MessageTypes.Generic;
        }
        /// <summary>
        /// Optional reusable output array. Null makes GetBytesForMessage allocate a new array.
        /// </summary>
        internal virtual byte[] GetMessageBuffer()
        {
            return null;
        }

        /// <summary>
        /// Reads from the first byte, so it expects a bare formatter graph without the 4-byte id
        /// that GetBytesForMessage prepends. A failed read or cast is logged and null is returned.
        /// </summary>
        public static T DeserializeMessage<T>(byte[] input) where T : GenericMessage
        {

            T returnObject = default(T);

            try
            {
                using (MemoryStream memStream = new MemoryStream(input))
                {
                    returnObject = (T)binFormatter.Deserialize(memStream);
                    memStream.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("DeserializeMessage failed with error:" + e.ToString());
            }

            return returnObject;
        }
        #endregion

    }

    //outside of GenericMessage so we can properly overload calls and manage in MsgDictionary
    public class ByteMessage : MessageBase
    {
        /// <summary>
        /// Full encoded payload, type id then body, as produced by GenericMessage.GetData.
        /// </summary>
        public byte[] data;

        public ByteMessage() : base()
        {

        }

        protected ByteMessage(GenericMessage inMsg)
        {
            data = inMsg.GetData();
        }

        /// <summary>
        /// A null data field here means the message failed to serialize; Serialize then logs an
        /// error.
        /// </summary>
        internal static ByteMessage GetByteMessage(GenericMessage inMsg)
        {
            ByteMessage msg = new ByteMessage()
            {
                data = inMsg.GetData()
            };
            return msg;
        }

        /// <summary>
        /// Each call decodes the bytes afresh, so calling more than one variant builds separate
        /// message instances.
        /// </summary>
        virtual public void TakeAction()
        {
            GenericMessage.ReadData(data)?.TakeAction();
        }

        virtual public void HostTakeAction(NetworkConnection conn)
        {
            GenericMessage.ReadData(data)?.HostTakeAction(conn);
        }

        virtual public void DedicatedTakeAction(NetworkConnection conn)
        {
            GenericMessage.ReadData(data)?.DedicatedTakeAction(conn);
        }

        /// <summary>
        /// WriteBytesFull writes a length prefix then the bytes, which ReadBytesAndSize in
        /// Deserialize reads back, so the two calls must stay paired.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            if (data == null)
                Debug.LogError("Byte message not properly assigned");

            writer.WriteBytesFull(data);
        }

        public override void Deserialize(NetworkReader reader)
        {
            data = reader.ReadBytesAndSize();
        }
    }

    /// <summary>
    /// Plain three-float copy of a Vector3. Because it is defined in this assembly, it passes
    /// MessageTypeBinder inside Generic messages.
    /// </summary>
    [Serializable]
    class XSerializeVector3
    {
        public float x;
        public float y;
        public float z;

        internal XSerializeVector3(Vector3 inVec)
        {
            Set(inVec);
        }

        internal void Set(Vector3 inVec)
        {
            this.x = inVec.x;
            this.y = inVec.y;
            this.z = inVec.z;
        }

        internal Vector3 GetVec()
        {
            return new Vector3(this.x, this.y, this.z);
        }
    }
}
