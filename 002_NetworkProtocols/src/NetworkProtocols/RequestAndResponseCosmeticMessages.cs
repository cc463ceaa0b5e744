/*
 * Defines a request and response pair for setting an avatar key, each turning itself into a byte
 * array and back through ArrayManager. Both use the same header: packet type, session token,
 * security token, request ID and two zero UInt32 slots. The request then carries a UInt32 key and
 * the response a Boolean flag. Each serialize and deserialize method walks this layout in the same
 * order with a running index, so a change to one must be mirrored in the other.
 */
using System;

namespace NetworkProtocols
{
    public class RequestSetAvatarKey : BotNetMessage
    {
        /// <summary>
        /// Identifies this message on the wire; both constructors copy it into PacketType.
        /// </summary>
        public const UInt32 cPacketType = 0x8B88B3D0;

        /// <summary>
        /// SessionToken is not set here; use the other constructor when the session is known.
        /// </summary>
        public RequestSetAvatarKey()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public RequestSetAvatarKey(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        #region properties
        public UInt32 AvatarKey { get; set; }
        #endregion
        #region methods
        /// <summary>
        /// Each ArrayManager write takes writeIdx by ref and is given the running index, so fields
        /// land one after another in call order.
        /// </summary>
        public override byte[] SerializeMessage()
        {
            byte[] serializedData = ArrayManager.GetNewArray();

            int writeIdx = 0;

            ArrayManager.WriteUInt32(ref serializedData, ref writeIdx, PacketType);
            ArrayManager.WriteUInt64(ref serializedData, ref writeIdx, SessionToken);
            ArrayManager.WriteUInt64(ref serializedData, ref writeIdx, SecurityToken);
            ArrayManager.WriteUInt32(ref serializedData, ref writeIdx, RequestID);
            // These two slots are always written as zero; DeserializeMessage reads past them at
            // the same position.
            ArrayManager.WriteUInt32(ref serializedData, ref writeIdx, 0u);
            ArrayManager.WriteUInt32(ref serializedData, ref writeIdx, 0u);
            ArrayManager.WriteUInt32(ref serializedData, ref writeIdx, AvatarKey);

            // Trims the buffer to writeIdx so the returned array holds only the bytes written.
            Array.Resize(ref serializedData, writeIdx);
            return serializedData;
        }

        /// <summary>
        /// PacketType is stored from the data as read; it is not compared with cPacketType.
        /// </summary>
        public override void DeserializeMessage(byte[] data)
        {
            int readIdx = 0;
            PacketType = ArrayManager.ReadUInt32(data, ref readIdx);
            SessionToken = ArrayManager.ReadUInt64(data, ref readIdx);
            SecurityToken = ArrayManager.ReadUInt64(data, ref readIdx);
            RequestID = ArrayManager.ReadUInt32(data, ref readIdx);
            // The values are discarded, but the reads are still needed to move readIdx up to
            // AvatarKey, or the key would be read from the wrong offset.
            ArrayManager.ReadUInt32(data, ref readIdx);
            ArrayManager.ReadUInt32(data, ref readIdx);
            AvatarKey = ArrayManager.ReadUInt32(data, ref readIdx);
        }

        /// <summary>
        /// RequestID starts as 0xffffffff, the all-ones UInt32, until a caller assigns one.
        /// </summary>
        private void InitRefTypes()
        {
            AvatarKey = 0;
            RequestID = 0xffffffff;
        }
        #endregion
    }

    /// <summary>
    /// Same header as the request, with a Boolean where the request has the key.
    /// </summary>
    public class ResponseSetAvatarKey : BotNetMessage
    {
        public const UInt32 cPacketType = 0x3CD52C15;

        public ResponseSetAvatarKey()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public ResponseSetAvatarKey(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }

        #region properties
        public Boolean WasSet { get; set; }
        #endregion
        #region methods
        public override byte[] SerializeMessage()
        {
            byte[] serializedData = ArrayManager.GetNewArray();

            int writeIdx = 0;

            ArrayManager.WriteUInt32(ref serializedData, ref writeIdx, PacketType);
            ArrayManager.WriteUInt64(ref serializedData, ref writeIdx, SessionToken);
            ArrayManager.WriteUInt64(ref serializedData, ref writeIdx, SecurityToken);
            ArrayManager.WriteUInt32(ref serializedData, ref writeIdx, RequestID);
            ArrayManager.WriteUInt32(ref serializedData, ref writeIdx, 0u);
            ArrayManager.WriteUInt32(ref serializedData, ref writeIdx, 0u);
            ArrayManager.WriteBoolean(ref serializedData, ref writeIdx, WasSet);

            Array.Resize(ref serializedData, writeIdx);
            return serializedData;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int readIdx = 0;
            PacketType = ArrayManager.ReadUInt32(data, ref readIdx);
            SessionToken = ArrayManager.ReadUInt64(data, ref readIdx);
            SecurityToken = ArrayManager.ReadUInt64(data, ref readIdx);
            RequestID = ArrayManager.ReadUInt32(data, ref readIdx);
            // Skipped as in the request, so readIdx lands on WasSet.
            ArrayManager.ReadUInt32(data, ref readIdx);
            ArrayManager.ReadUInt32(data, ref readIdx);
            WasSet = ArrayManager.ReadBoolean(data, ref readIdx);
        }

        private void InitRefTypes()
        {
            // A new response reports false until WasSet is assigned.
            WasSet = false;
            RequestID = 0xffffffff;
        }
        #endregion
    }
}
