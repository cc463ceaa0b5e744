namespace NetworkProtocols
{
    using System;
    using System.Text;
    using System.Collections.Generic;

    public static partial class ArrayManager
    {
        /// <summary>
        /// Reads one length-prefixed RequestMarkFriendRequestSeen: an Int32 byte count in host byte
        /// order (BitConverter), then that many bytes. Offset moves past both, however much of the
        /// buffer DeserializeMessage actually uses.
        /// </summary>
        public static RequestMarkFriendRequestSeen ReadRequestMarkFriendRequestSeen(byte[] data, ref int offset)
        {
            int tempLength = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);

            // Rejects a negative length, or one longer than the bytes left after the prefix,
            // before anything is allocated. A corrupt prefix therefore cannot demand a huge
            // buffer. A length of zero passes and yields an empty buffer.
            ArrayManager.CheckLengthInBounds(data, offset, tempLength, 1);

            RequestMarkFriendRequestSeen tempRequestMarkFriendRequestSeen = new RequestMarkFriendRequestSeen();
            byte[] tempBuffer = new byte[tempLength];
            // The nested message gets its own array because DeserializeMessage parses from index
            // 0, not from the outer offset.
            Array.Copy(data, offset, tempBuffer, 0, tempLength);
            offset += tempLength;

            tempRequestMarkFriendRequestSeen.DeserializeMessage(tempBuffer);
            return tempRequestMarkFriendRequestSeen;
        }
        /// <summary>
        /// Layout: an Int32 element count, then each element with its own length prefix. A negative
        /// count yields an empty list: Math.Max hands 0 to the check and the loop never runs.
        /// </summary>
        public static List<RequestMarkFriendRequestSeen> ReadListRequestMarkFriendRequestSeen(byte[] data, ref int offset)
        {
            List<RequestMarkFriendRequestSeen> ret = new List<RequestMarkFriendRequestSeen>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            // Each element takes at least its four-byte prefix, so the count may not exceed the
            // remaining bytes divided by 4. Example: in a 20-byte array with offset 8 after the
            // count, 12 bytes are left, so count 3 passes and 4 throws.
            ArrayManager.CheckLengthInBounds(data, offset, Math.Max(count, 0), sizeof(Int32));

            for (int i = 0; i < count; ++i)
            {
                RequestMarkFriendRequestSeen tempInst = ArrayManager.ReadRequestMarkFriendRequestSeen(data, ref offset);
                ret.Add(tempInst);
            }

            return ret;
        }
        /// <summary>
        /// Must produce the layout the matching Read method expects: an Int32 length, then the
        /// serialized bytes.
        /// </summary>
        public static void WriteRequestSyncSteamFriends(ref byte[] data, ref int offset, RequestSyncSteamFriends value)
        {
            byte[] tempBuffer = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempBuffer);
        }
        /// <summary>
        /// The count is written before the elements so the reader knows how many prefixed elements
        /// follow.
        /// </summary>
        public static void WriteListRequestSyncSteamFriends(ref byte[] data, ref int offset, List<RequestSyncSteamFriends> values)
        {
            // data is passed by ref because growing it may replace the array. Callers must keep
            // using the array handed back through the reference.
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));

            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);

            foreach (RequestSyncSteamFriends tempInst in values)
            {
                ArrayManager.WriteRequestSyncSteamFriends(ref data, ref offset, tempInst);
            }
        }
        public static RequestSyncSteamFriends ReadRequestSyncSteamFriends(byte[] data, ref int offset)
        {
            int tempLength = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);

            // Same prefix rules as ReadRequestMarkFriendRequestSeen. Every single-message and list
            // reader in this class shares that layout.
            ArrayManager.CheckLengthInBounds(data, offset, tempLength, 1);

            RequestSyncSteamFriends tempRequestSyncSteamFriends = new RequestSyncSteamFriends();
            byte[] tempBuffer = new byte[tempLength];
            Array.Copy(data, offset, tempBuffer, 0, tempLength);
            offset += tempLength;

            tempRequestSyncSteamFriends.DeserializeMessage(tempBuffer);
            return tempRequestSyncSteamFriends;
        }
        public static List<RequestSyncSteamFriends> ReadListRequestSyncSteamFriends(byte[] data, ref int offset)
        {
            List<RequestSyncSteamFriends> ret = new List<RequestSyncSteamFriends>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ArrayManager.CheckLengthInBounds(data, offset, Math.Max(count, 0), sizeof(Int32));

            for (int i = 0; i < count; ++i)
            {
                RequestSyncSteamFriends tempInst = ArrayManager.ReadRequestSyncSteamFriends(data, ref offset);
                ret.Add(tempInst);
            }

            return ret;
        }
        public static void WriteResponseSyncSteamFriends(ref byte[] data, ref int offset, ResponseSyncSteamFriends value)
        {
            byte[] tempBuffer = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempBuffer);
        }
        public static void WriteListResponseSyncSteamFriends(ref byte[] data, ref int offset, List<ResponseSyncSteamFriends> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));

            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);

            foreach (ResponseSyncSteamFriends tempInst in values)
            {
                ArrayManager.WriteResponseSyncSteamFriends(ref data, ref offset, tempInst);
            }
        }
        public static ResponseSyncSteamFriends ReadResponseSyncSteamFriends(byte[] data, ref int offset)
        {
            int tempLength = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);

            ArrayManager.CheckLengthInBounds(data, offset, tempLength, 1);

            ResponseSyncSteamFriends tempResponseSyncSteamFriends = new ResponseSyncSteamFriends();
            byte[] tempBuffer = new byte[tempLength];
            Array.Copy(data, offset, tempBuffer, 0, tempLength);
            offset += tempLength;

            tempResponseSyncSteamFriends.DeserializeMessage(tempBuffer);
            return tempResponseSyncSteamFriends;
        }
        public static List<ResponseSyncSteamFriends> ReadListResponseSyncSteamFriends(byte[] data, ref int offset)
        {
            List<ResponseSyncSteamFriends> ret = new List<ResponseSyncSteamFriends>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ArrayManager.CheckLengthInBounds(data, offset, Math.Max(count, 0), sizeof(Int32));

            for (int i = 0; i < count; ++i)
            {
                ResponseSyncSteamFriends tempInst = ArrayManager.ReadResponseSyncSteamFriends(data, ref offset);
                ret.Add(tempInst);
            }

            return ret;
        }
        public static void WriteRequestMetaBatch(ref byte[] data, ref int offset, RequestMetaBatch value)
        {
            byte[] tempBuffer = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempBuffer);
        }
        public static void WriteListRequestMetaBatch(ref byte[] data, ref int offset, List<RequestMetaBatch> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));

            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);

            foreach (RequestMetaBatch tempInst in values)
            {
                ArrayManager.WriteRequestMetaBatch(ref data, ref offset, tempInst);
            }
        }
        public static RequestMetaBatch ReadRequestMetaBatch(byte[] data, ref int offset)
        {
            int tempLength = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);

            ArrayManager.CheckLengthInBounds(data, offset, tempLength, 1);

            RequestMetaBatch tempRequestMetaBatch = new RequestMetaBatch();
            byte[] tempBuffer = new byte[tempLength];
            Array.Copy(data, offset, tempBuffer, 0, tempLength);
            offset += tempLength;

            tempRequestMetaBatch.DeserializeMessage(tempBuffer);
            return tempRequestMetaBatch;
        }
        public static List<RequestMetaBatch> ReadListRequestMetaBatch(byte[] data, ref int offset)
        {
            List<RequestMetaBatch> ret = new List<RequestMetaBatch>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ArrayManager.CheckLengthInBounds(data, offset, Math.Max(count, 0), sizeof(Int32));

            for (int i = 0; i < count; ++i)
            {
                RequestMetaBatch tempInst = ArrayManager.ReadRequestMetaBatch(data, ref offset);
                ret.Add(tempInst);
            }

            return ret;
        }
        public static void WriteResponseMetaBatch(ref byte[] data, ref int offset, ResponseMetaBatch value)
        {
            byte[] tempBuffer = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempBuffer);
        }
        public static void WriteListResponseMetaBatch(ref byte[] data, ref int offset, List<ResponseMetaBatch> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));

            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);

            foreach (ResponseMetaBatch tempInst in values)
            {
                ArrayManager.WriteResponseMetaBatch(ref data, ref offset, tempInst);
            }
        }
        public static ResponseMetaBatch ReadResponseMetaBatch(byte[] data, ref int offset)
        {
            int tempLength = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);

            ArrayManager.CheckLengthInBounds(data, offset, tempLength, 1);

            ResponseMetaBatch tempResponseMetaBatch = new ResponseMetaBatch();
            byte[] tempBuffer = new byte[tempLength];
            Array.Copy(data, offset, tempBuffer, 0, tempLength);
            offset += tempLength;

            tempResponseMetaBatch.DeserializeMessage(tempBuffer);
            return tempResponseMetaBatch;
        }
        public static List<ResponseMetaBatch> ReadListResponseMetaBatch(byte[] data, ref int offset)
        {
            List<ResponseMetaBatch> ret = new List<ResponseMetaBatch>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ArrayManager.CheckLengthInBounds(data, offset, Math.Max(count, 0), sizeof(Int32));

            for (int i = 0; i < count; ++i)
            {
                ResponseMetaBatch tempInst = ArrayManager.ReadResponseMetaBatch(data, ref offset);
                ret.Add(tempInst);
            }

            return ret;
        }
        public static void WriteBaseMessageCarrier(ref byte[] data, ref int offset, BaseMessageCarrier value)
        {
            byte[] tempBuffer = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempBuffer);
        }
        public static void WriteListBaseMessageCarrier(ref byte[] data, ref int offset, List<BaseMessageCarrier> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));

            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);

            foreach (BaseMessageCarrier tempInst in values)
            {
                ArrayManager.WriteBaseMessageCarrier(ref data, ref offset, tempInst);
            }
        }
        public static BaseMessageCarrier ReadBaseMessageCarrier(byte[] data, ref int offset)
        {
            int tempLength = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);

            ArrayManager.CheckLengthInBounds(data, offset, tempLength, 1);

            BaseMessageCarrier tempBaseMessageCarrier = new BaseMessageCarrier();
            byte[] tempBuffer = new byte[tempLength];
            Array.Copy(data, offset, tempBuffer, 0, tempLength);
            offset += tempLength;

            tempBaseMessageCarrier.DeserializeMessage(tempBuffer);
            return tempBaseMessageCarrier;
        }
        public static List<BaseMessageCarrier> ReadListBaseMessageCarrier(byte[] data, ref int offset)
        {
            List<BaseMessageCarrier> ret = new List<BaseMessageCarrier>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ArrayManager.CheckLengthInBounds(data, offset, Math.Max(count, 0), sizeof(Int32));

            for (int i = 0; i < count; ++i)
            {
                BaseMessageCarrier tempInst = ArrayManager.ReadBaseMessageCarrier(data, ref offset);
                ret.Add(tempInst);
            }

            return ret;
        }
        /// <summary>
        /// Guards every length prefix before it is used. offset &gt; data.Length is tested first so
        /// the remaining count is never negative. Dividing the remainder, rather than multiplying
        /// length by minElementSize, cannot overflow int. The division rounds down: 10 bytes left
        /// with an element size of 4 allow at most 2 elements.
        /// </summary>
        private static void CheckLengthInBounds(byte[] data, int offset, int length, int minElementSize)
        {
            if (length < 0 || offset > data.Length || length > (data.Length - offset) / minElementSize)
            {
                throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining message data.");
            }
        }
    }
}
