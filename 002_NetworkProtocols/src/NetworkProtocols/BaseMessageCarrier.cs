/*
 * Wraps another message for transport as a name string, a body string and a raw byte array, placed
 * after the common header: packet type, session token, security token, request ID and two zero
 * words. The writer and reader share no framing other than a running index, so both methods must
 * visit the fields in exactly the same order.
 */
using System;

namespace NetworkProtocols
{
    public class BaseMessageCarrier : BotNetMessage
    {
        /// <summary>
        /// Both constructors run InitRefTypes first and then stamp cPacketType, so every new
        /// carrier identifies itself correctly before any field is filled; the second constructor
        /// also binds a session token.
        /// </summary>
        public BaseMessageCarrier()
        {
            InitRefTypes();
            PacketType = cPacketType;
        }

        public BaseMessageCarrier(UInt64 sessionToken)
        {
            InitRefTypes();
            SessionToken = sessionToken;
            PacketType = cPacketType;
        }


        public string CarriedMessageName
        {
            get;
            set;
        }

        public string CarriedMessageBody
        {
            get;
            set;
        }

        public byte[] CarriedMessage
        {
            get;
            set;
        }

        public override byte[] SerializeMessage()
        {
            byte[] buffer = ArrayManager.GetNewArray();
            int currentIndex = 0;

            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, PacketType);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, SessionToken);
            ArrayManager.WriteUInt64(ref buffer, ref currentIndex, SecurityToken);
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, RequestID);
            // Two UInt32 zeros fill these header slots. The reader consumes and discards the same
            // two values, so dropping either side would shift every later field.
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            ArrayManager.WriteUInt32(ref buffer, ref currentIndex, 0);
            ArrayManager.WriteString(ref buffer, ref currentIndex, CarriedMessageName);
            ArrayManager.WriteString(ref buffer, ref currentIndex, CarriedMessageBody);
            ArrayManager.WriteByteArray(ref buffer, ref currentIndex, CarriedMessage);

            // Shrinks the working array to the bytes actually written, so the returned length
            // equals the final index.
            Array.Resize(ref buffer, currentIndex);
            return buffer;
        }

        public override void DeserializeMessage(byte[] data)
        {
            int currentIndex = 0;

            // PacketType is taken from the incoming data, so after a read it holds whatever header
            // arrived, not necessarily cPacketType.
            PacketType = ArrayManager.ReadUInt32(data, ref currentIndex);
            SessionToken = ArrayManager.ReadUInt64(data, ref currentIndex);
            SecurityToken = ArrayManager.ReadUInt64(data, ref currentIndex);
            RequestID = ArrayManager.ReadUInt32(data, ref currentIndex);
            ArrayManager.ReadUInt32(data, ref currentIndex);
            ArrayManager.ReadUInt32(data, ref currentIndex);
            CarriedMessageName = ArrayManager.ReadString(data, ref currentIndex);
            CarriedMessageBody = ArrayManager.ReadString(data, ref currentIndex);
            // The byte array is read last because it was written last; reordering only one side
            // would misread the strings as well.
            CarriedMessage = ArrayManager.ReadByteArray(data, ref currentIndex);
        }

        void InitRefTypes()
        {
            CarriedMessageName = string.Empty;
            CarriedMessageBody = string.Empty;
            CarriedMessage = null;
            RequestID = UInt32.MaxValue;
        }

        public const UInt32 cPacketType = 4049143667;
    }
}
