/*
 * Converts party and friend-request message objects to and from one flat byte array, either one
 * value at a time or as counted lists. Each single-value writer asks the message for its own bytes
 * through SerializeMessage and hands them to WriteByteArray. Each single-value reader reads a
 * 4-byte length through ReadBlockLength, copies that many bytes out and passes them to a new
 * instance's DeserializeMessage. List writers put a 4-byte element count ahead of the elements,
 * and list readers read that count and then call the single-value reader once per element. Every
 * method shares one cursor, the ref offset, which each call moves past what it consumed, so reads
 * must follow the same order as the writes that built the array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;
using UnityEngine;
using System.Net.Sockets;
using WebSocketSharp;
using NetworkProtocols;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    {
        /// <summary>
        /// Reads the 4-byte length prefix at offset and rejects any value that is negative or
        /// larger than the bytes that follow the prefix. It returns the length without moving
        /// offset, so each caller adds 4 itself.
        /// </summary>
        private static int ReadBlockLength(byte[] data, int offset)
        {
            // BitConverter decodes in the machine's native byte order and throws on its own if
            // fewer than four bytes remain at offset, so a truncated prefix fails here before the
            // range test.
            int length = BitConverter.ToInt32(data, offset);
            // The payload starts at offset + 4, so at most data.Length - offset - 4 bytes are
            // available. For example, with a 20-byte array and offset 8, the prefix fills bytes 8
            // to 11 and the payload can be at most 8 bytes (12 to 19). A length of 9 throws, and a
            // length of 8 passes.
            if (length < 0 || length > data.Length - offset - 4)
            {
                // Throwing here, before any buffer is allocated, keeps a bad length from sizing
                // the new byte[] or driving Array.Copy past the end of data.
                throw new ArgumentOutOfRangeException("data", "Block length exceeds the available data.");
            }
            return length;
        }
        /// <summary>
        /// Reads a 4-byte element count and then that many NewLeaderSelected values, each through
        /// ReadNewLeaderSelected, which must leave offset just past the element it read.
        /// </summary>
        public static List<NewLeaderSelected> ReadListNewLeaderSelected(byte[] data, ref int offset)
        {
            List<NewLeaderSelected> values = new List<NewLeaderSelected>();
            // The count is not range-checked. A count of zero or a negative count skips the loop
            // and returns an empty list, with offset still moved past the 4 count bytes.
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Elements sit back to back, so each iteration starts where the previous read left
            // offset.
            for (int i = 0; i < size; i++)
            {
                NewLeaderSelected value = ReadNewLeaderSelected(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one NetworkPartyMember as a block. The message chooses its own byte layout, and
        /// this method only places the resulting bytes at offset through WriteByteArray.
        /// </summary>
        public static void WriteNetworkPartyMember(ref byte[] data, ref int offset, NetworkPartyMember value)
        {
            // The bytes are opaque here. The only rule is that DeserializeMessage on the reading
            // side must accept exactly what SerializeMessage returns.
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a 4-byte count, then one block per member in list order.
        /// ReadListNetworkPartyMember undoes this by reading the count and the same number of
        /// blocks.
        /// </summary>
        public static void WriteListNetworkPartyMember(ref byte[] data, ref int offset, List<NetworkPartyMember> values)
        { 
            // Room for the count is reserved before the copy. Because data is passed by ref, the
            // array that EnsureArrayIsLargeEnough leaves in data is the one this copy and every
            // later write use, so callers must keep using their own variable rather than an
            // earlier reference to it.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            // values must be non-null because values.Count is read first. For a list of three
            // members, four count bytes holding 3 come first, followed by the three member blocks.
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            // Each element write moves offset itself, so the loop needs no arithmetic of its own.
            foreach(NetworkPartyMember value in values)
            {
                ArrayManager.WriteNetworkPartyMember(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads the block at offset and rebuilds a NetworkPartyMember from it. On return, offset
        /// points at the first byte after the block.
        /// </summary>
        public static NetworkPartyMember ReadNetworkPartyMember(byte[] data, ref int offset)
        { 
            // The length is checked against the array before it is used to size the copy buffer.
            int length = ReadBlockLength(data, offset);
            // Skips the 4 prefix bytes so that offset points at the payload.
            offset += 4;
            NetworkPartyMember value = new NetworkPartyMember();
            // The payload is copied into its own array so that DeserializeMessage sees exactly
            // this block and none of the data that follows it.
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            // offset moves past the block before DeserializeMessage runs, so it already sits after
            // the block if deserialization throws.
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Rebuilds the list that WriteListNetworkPartyMember wrote: a 4-byte count followed by
        /// that many member blocks.
        /// </summary>
        public static List<NetworkPartyMember> ReadListNetworkPartyMember(byte[] data, ref int offset)
        { 
            List<NetworkPartyMember> values = new List<NetworkPartyMember>();
            // If the data runs out before the count is reached, the next ReadNetworkPartyMember
            // throws, and no partial list is returned.
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                NetworkPartyMember value = ReadNetworkPartyMember(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one RequestPartyStatus as a block at offset through WriteByteArray.
        /// </summary>
        public static void WriteRequestPartyStatus(ref byte[] data, ref int offset, RequestPartyStatus value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a counted list of RequestPartyStatus blocks. The layout is the same as the other
        /// list writers: the count first, then the elements in list order.
        /// </summary>
        public static void WriteListRequestPartyStatus(ref byte[] data, ref int offset, List<RequestPartyStatus> values)
        { 
            // The count is always 4 bytes, whatever the list size, so reserving 4 here covers it.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(RequestPartyStatus value in values)
            {
                ArrayManager.WriteRequestPartyStatus(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one RequestPartyStatus block. For example, a 10-byte payload at offset 0 occupies
        /// bytes 0 to 13 (a 4-byte prefix plus 10 bytes), and offset ends at 14.
        /// </summary>
        public static RequestPartyStatus ReadRequestPartyStatus(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            RequestPartyStatus value = new RequestPartyStatus();
            // A buffer sized from the checked length cannot make Array.Copy run past the end of
            // data.
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads the count and then the RequestPartyStatus blocks that WriteListRequestPartyStatus
        /// produced, in the same order.
        /// </summary>
        public static List<RequestPartyStatus> ReadListRequestPartyStatus(byte[] data, ref int offset)
        { 
            List<RequestPartyStatus> values = new List<RequestPartyStatus>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                RequestPartyStatus value = ReadRequestPartyStatus(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one ResponsePartyStatus through SerializeMessage and WriteByteArray.
        /// </summary>
        public static void WriteResponsePartyStatus(ref byte[] data, ref int offset, ResponsePartyStatus value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// An empty list writes only the four count bytes (a count of 0), and
        /// ReadListResponsePartyStatus then returns an empty list after moving offset by 4.
        /// </summary>
        public static void WriteListResponsePartyStatus(ref byte[] data, ref int offset, List<ResponsePartyStatus> values)
        { 
            // The count space is reserved first, and each element write that follows handles its
            // own space.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(ResponsePartyStatus value in values)
            {
                ArrayManager.WriteResponsePartyStatus(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one ResponsePartyStatus block and returns a new instance filled by
        /// DeserializeMessage.
        /// </summary>
        public static ResponsePartyStatus ReadResponsePartyStatus(byte[] data, ref int offset)
        { 
            // A negative prefix, or one longer than the rest of the array, throws
            // ArgumentOutOfRangeException before anything is allocated.
            int length = ReadBlockLength(data, offset);
            offset += 4;
            ResponsePartyStatus value = new ResponsePartyStatus();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads back a counted list of ResponsePartyStatus. The list comes back in the order the
        /// elements were written.
        /// </summary>
        public static List<ResponsePartyStatus> ReadListResponsePartyStatus(byte[] data, ref int offset)
        { 
            List<ResponsePartyStatus> values = new List<ResponsePartyStatus>();
            // The count is taken as written. A zero count gives an empty list, and offset ends 4
            // bytes further on.
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                ResponsePartyStatus value = ReadResponsePartyStatus(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one RequestPartyChatID block at offset.
        /// </summary>
        public static void WriteRequestPartyChatID(ref byte[] data, ref int offset, RequestPartyChatID value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count followed by the RequestPartyChatID blocks. Afterwards, offset points just
        /// past the last block, ready for the next field.
        /// </summary>
        public static void WriteListRequestPartyChatID(ref byte[] data, ref int offset, List<RequestPartyChatID> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(RequestPartyChatID value in values)
            {
                ArrayManager.WriteRequestPartyChatID(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one RequestPartyChatID. A fresh instance is created with its parameterless
        /// constructor and filled only by DeserializeMessage.
        /// </summary>
        public static RequestPartyChatID ReadRequestPartyChatID(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            // The instance is created before its bytes are copied, but it is not returned unless
            // DeserializeMessage completes.
            RequestPartyChatID value = new RequestPartyChatID();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of RequestPartyChatID by repeated calls to ReadRequestPartyChatID.
        /// </summary>
        public static List<RequestPartyChatID> ReadListRequestPartyChatID(byte[] data, ref int offset)
        { 
            List<RequestPartyChatID> values = new List<RequestPartyChatID>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                RequestPartyChatID value = ReadRequestPartyChatID(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one ResponsePartyChatID block at offset.
        /// </summary>
        public static void WriteResponsePartyChatID(ref byte[] data, ref int offset, ResponsePartyChatID value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes the ResponsePartyChatID count and then each element block.
        /// </summary>
        public static void WriteListResponsePartyChatID(ref byte[] data, ref int offset, List<ResponsePartyChatID> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(ResponsePartyChatID value in values)
            {
                ArrayManager.WriteResponsePartyChatID(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one ResponsePartyChatID block. A zero-length block passes ReadBlockLength, so
        /// DeserializeMessage receives an empty array and offset moves by exactly 4.
        /// </summary>
        public static ResponsePartyChatID ReadResponsePartyChatID(byte[] data, ref int offset)
        { 
            // A length of 0 is allowed because the check rejects only values below zero or above
            // the remaining bytes.
            int length = ReadBlockLength(data, offset);
            offset += 4;
            ResponsePartyChatID value = new ResponsePartyChatID();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of ResponsePartyChatID values back in their written order.
        /// </summary>
        public static List<ResponsePartyChatID> ReadListResponsePartyChatID(byte[] data, ref int offset)
        { 
            List<ResponsePartyChatID> values = new List<ResponsePartyChatID>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                ResponsePartyChatID value = ReadResponsePartyChatID(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one RequestKickPlayerFromParty block at offset.
        /// </summary>
        public static void WriteRequestKickPlayerFromParty(ref byte[] data, ref int offset, RequestKickPlayerFromParty value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count and then the RequestKickPlayerFromParty blocks. The list reader consumes
        /// 4 bytes for the count plus, for each element, 4 prefix bytes and its payload.
        /// </summary>
        public static void WriteListRequestKickPlayerFromParty(ref byte[] data, ref int offset, List<RequestKickPlayerFromParty> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(RequestKickPlayerFromParty value in values)
            {
                ArrayManager.WriteRequestKickPlayerFromParty(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one RequestKickPlayerFromParty block and moves offset past its prefix and payload.
        /// </summary>
        public static RequestKickPlayerFromParty ReadRequestKickPlayerFromParty(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            RequestKickPlayerFromParty value = new RequestKickPlayerFromParty();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// For a count of 2 with payloads of 6 and 9 bytes, this reads 4 + (4 + 6) + (4 + 9) = 27
        /// bytes, so offset ends 27 bytes after where it started.
        /// </summary>
        public static List<RequestKickPlayerFromParty> ReadListRequestKickPlayerFromParty(byte[] data, ref int offset)
        { 
            List<RequestKickPlayerFromParty> values = new List<RequestKickPlayerFromParty>();
            // The count is read from the current cursor, so the list must begin exactly where
            // offset points.
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                RequestKickPlayerFromParty value = ReadRequestKickPlayerFromParty(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one ResponseKickPlayerFromParty block at offset.
        /// </summary>
        public static void WriteResponseKickPlayerFromParty(ref byte[] data, ref int offset, ResponseKickPlayerFromParty value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count of ResponseKickPlayerFromParty elements followed by each element's block.
        /// </summary>
        public static void WriteListResponseKickPlayerFromParty(ref byte[] data, ref int offset, List<ResponseKickPlayerFromParty> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(ResponseKickPlayerFromParty value in values)
            {
                ArrayManager.WriteResponseKickPlayerFromParty(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one ResponseKickPlayerFromParty block and returns the rebuilt instance.
        /// </summary>
        public static ResponseKickPlayerFromParty ReadResponseKickPlayerFromParty(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            ResponseKickPlayerFromParty value = new ResponseKickPlayerFromParty();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// If any element read throws, the exception leaves this method, the partly filled list is
        /// discarded, and offset is left inside the list data.
        /// </summary>
        public static List<ResponseKickPlayerFromParty> ReadListResponseKickPlayerFromParty(byte[] data, ref int offset)
        { 
            List<ResponseKickPlayerFromParty> values = new List<ResponseKickPlayerFromParty>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Each pass depends on the previous element having moved offset past exactly its own
            // block.
            for (int i = 0; i < size; i++)
            {
                ResponseKickPlayerFromParty value = ReadResponseKickPlayerFromParty(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one PushPlayerKickedFromParty block at offset.
        /// </summary>
        public static void WritePushPlayerKickedFromParty(ref byte[] data, ref int offset, PushPlayerKickedFromParty value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes the PushPlayerKickedFromParty count and blocks. values must be non-null, because
        /// values.Count is read before anything else.
        /// </summary>
        public static void WriteListPushPlayerKickedFromParty(ref byte[] data, ref int offset, List<PushPlayerKickedFromParty> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(PushPlayerKickedFromParty value in values)
            {
                ArrayManager.WritePushPlayerKickedFromParty(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one PushPlayerKickedFromParty block. Its payload bytes are copied out before
        /// deserialization, so later changes to data do not reach the instance through that buffer.
        /// </summary>
        public static PushPlayerKickedFromParty ReadPushPlayerKickedFromParty(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            PushPlayerKickedFromParty value = new PushPlayerKickedFromParty();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of PushPlayerKickedFromParty values.
        /// </summary>
        public static List<PushPlayerKickedFromParty> ReadListPushPlayerKickedFromParty(byte[] data, ref int offset)
        { 
            List<PushPlayerKickedFromParty> values = new List<PushPlayerKickedFromParty>();
            // If fewer than four bytes remain at offset, BitConverter throws here, before any
            // element is read.
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                PushPlayerKickedFromParty value = ReadPushPlayerKickedFromParty(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one RemovePlayerFromPartyLeftGameEarly block at offset.
        /// </summary>
        public static void WriteRemovePlayerFromPartyLeftGameEarly(ref byte[] data, ref int offset, RemovePlayerFromPartyLeftGameEarly value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes the count and then each RemovePlayerFromPartyLeftGameEarly block in list order.
        /// </summary>
        public static void WriteListRemovePlayerFromPartyLeftGameEarly(ref byte[] data, ref int offset, List<RemovePlayerFromPartyLeftGameEarly> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(RemovePlayerFromPartyLeftGameEarly value in values)
            {
                ArrayManager.WriteRemovePlayerFromPartyLeftGameEarly(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one RemovePlayerFromPartyLeftGameEarly block and advances the shared cursor past
        /// it.
        /// </summary>
        public static RemovePlayerFromPartyLeftGameEarly ReadRemovePlayerFromPartyLeftGameEarly(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            RemovePlayerFromPartyLeftGameEarly value = new RemovePlayerFromPartyLeftGameEarly();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads back the counted RemovePlayerFromPartyLeftGameEarly list. The value read after it
        /// must start where this method leaves offset.
        /// </summary>
        public static List<RemovePlayerFromPartyLeftGameEarly> ReadListRemovePlayerFromPartyLeftGameEarly(byte[] data, ref int offset)
        { 
            List<RemovePlayerFromPartyLeftGameEarly> values = new List<RemovePlayerFromPartyLeftGameEarly>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                RemovePlayerFromPartyLeftGameEarly value = ReadRemovePlayerFromPartyLeftGameEarly(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one RequestPushPartyMemberUpdate block at offset.
        /// </summary>
        public static void WriteRequestPushPartyMemberUpdate(ref byte[] data, ref int offset, RequestPushPartyMemberUpdate value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count and then each RequestPushPartyMemberUpdate block.
        /// </summary>
        public static void WriteListRequestPushPartyMemberUpdate(ref byte[] data, ref int offset, List<RequestPushPartyMemberUpdate> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(RequestPushPartyMemberUpdate value in values)
            {
                ArrayManager.WriteRequestPushPartyMemberUpdate(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one RequestPushPartyMemberUpdate block and rebuilds it through DeserializeMessage.
        /// </summary>
        public static RequestPushPartyMemberUpdate ReadRequestPushPartyMemberUpdate(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            RequestPushPartyMemberUpdate value = new RequestPushPartyMemberUpdate();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of RequestPushPartyMemberUpdate values in their written order.
        /// </summary>
        public static List<RequestPushPartyMemberUpdate> ReadListRequestPushPartyMemberUpdate(byte[] data, ref int offset)
        { 
            List<RequestPushPartyMemberUpdate> values = new List<RequestPushPartyMemberUpdate>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                RequestPushPartyMemberUpdate value = ReadRequestPushPartyMemberUpdate(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one PushPartyMemberUpdate block at offset.
        /// </summary>
        public static void WritePushPartyMemberUpdate(ref byte[] data, ref int offset, PushPartyMemberUpdate value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count and then each PushPartyMemberUpdate block. A list of one element writes a
        /// count of 1 followed by that single block.
        /// </summary>
        public static void WriteListPushPartyMemberUpdate(ref byte[] data, ref int offset, List<PushPartyMemberUpdate> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(PushPartyMemberUpdate value in values)
            {
                ArrayManager.WritePushPartyMemberUpdate(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one PushPartyMemberUpdate block and moves offset past it.
        /// </summary>
        public static PushPartyMemberUpdate ReadPushPartyMemberUpdate(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            PushPartyMemberUpdate value = new PushPartyMemberUpdate();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of PushPartyMemberUpdate values.
        /// </summary>
        public static List<PushPartyMemberUpdate> ReadListPushPartyMemberUpdate(byte[] data, ref int offset)
        { 
            List<PushPartyMemberUpdate> values = new List<PushPartyMemberUpdate>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                PushPartyMemberUpdate value = ReadPushPartyMemberUpdate(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one FriendRequestItem block at offset.
        /// </summary>
        public static void WriteFriendRequestItem(ref byte[] data, ref int offset, FriendRequestItem value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count and then the FriendRequestItem blocks. ReadListFriendRequestItem must be
        /// called at the same cursor position to read them back.
        /// </summary>
        public static void WriteListFriendRequestItem(ref byte[] data, ref int offset, List<FriendRequestItem> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(FriendRequestItem value in values)
            {
                ArrayManager.WriteFriendRequestItem(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one FriendRequestItem block into a new instance.
        /// </summary>
        public static FriendRequestItem ReadFriendRequestItem(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            FriendRequestItem value = new FriendRequestItem();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of FriendRequestItem values. Each element's bytes are validated
        /// separately by ReadBlockLength.
        /// </summary>
        public static List<FriendRequestItem> ReadListFriendRequestItem(byte[] data, ref int offset)
        { 
            List<FriendRequestItem> values = new List<FriendRequestItem>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                FriendRequestItem value = ReadFriendRequestItem(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one FriendItem block at offset.
        /// </summary>
        public static void WriteFriendItem(ref byte[] data, ref int offset, FriendItem value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count and then the FriendItem blocks in list order.
        /// </summary>
        public static void WriteListFriendItem(ref byte[] data, ref int offset, List<FriendItem> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(FriendItem value in values)
            {
                ArrayManager.WriteFriendItem(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one FriendItem block and returns the rebuilt instance.
        /// </summary>
        public static FriendItem ReadFriendItem(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            FriendItem value = new FriendItem();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of FriendItem values, one block per counted element.
        /// </summary>
        public static List<FriendItem> ReadListFriendItem(byte[] data, ref int offset)
        { 
            List<FriendItem> values = new List<FriendItem>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                FriendItem value = ReadFriendItem(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one RequestCreateFriendRequest block at offset.
        /// </summary>
        public static void WriteRequestCreateFriendRequest(ref byte[] data, ref int offset, RequestCreateFriendRequest value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count and then the RequestCreateFriendRequest blocks.
        /// </summary>
        public static void WriteListRequestCreateFriendRequest(ref byte[] data, ref int offset, List<RequestCreateFriendRequest> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(RequestCreateFriendRequest value in values)
            {
                ArrayManager.WriteRequestCreateFriendRequest(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one RequestCreateFriendRequest block and advances offset past its prefix and
        /// payload.
        /// </summary>
        public static RequestCreateFriendRequest ReadRequestCreateFriendRequest(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            RequestCreateFriendRequest value = new RequestCreateFriendRequest();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of RequestCreateFriendRequest values.
        /// </summary>
        public static List<RequestCreateFriendRequest> ReadListRequestCreateFriendRequest(byte[] data, ref int offset)
        { 
            List<RequestCreateFriendRequest> values = new List<RequestCreateFriendRequest>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                RequestCreateFriendRequest value = ReadRequestCreateFriendRequest(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one RequestCreateFriendRequestByName block at offset.
        /// </summary>
        public static void WriteRequestCreateFriendRequestByName(ref byte[] data, ref int offset, RequestCreateFriendRequestByName value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count and then the RequestCreateFriendRequestByName blocks.
        /// </summary>
        public static void WriteListRequestCreateFriendRequestByName(ref byte[] data, ref int offset, List<RequestCreateFriendRequestByName> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(RequestCreateFriendRequestByName value in values)
            {
                ArrayManager.WriteRequestCreateFriendRequestByName(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one RequestCreateFriendRequestByName block into a new instance.
        /// </summary>
        public static RequestCreateFriendRequestByName ReadRequestCreateFriendRequestByName(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            RequestCreateFriendRequestByName value = new RequestCreateFriendRequestByName();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of RequestCreateFriendRequestByName values in written order.
        /// </summary>
        public static List<RequestCreateFriendRequestByName> ReadListRequestCreateFriendRequestByName(byte[] data, ref int offset)
        { 
            List<RequestCreateFriendRequestByName> values = new List<RequestCreateFriendRequestByName>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                RequestCreateFriendRequestByName value = ReadRequestCreateFriendRequestByName(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one ResponseCreateFriendRequestByName block at offset.
        /// </summary>
        public static void WriteResponseCreateFriendRequestByName(ref byte[] data, ref int offset, ResponseCreateFriendRequestByName value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count and then the ResponseCreateFriendRequestByName blocks.
        /// </summary>
        public static void WriteListResponseCreateFriendRequestByName(ref byte[] data, ref int offset, List<ResponseCreateFriendRequestByName> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(ResponseCreateFriendRequestByName value in values)
            {
                ArrayManager.WriteResponseCreateFriendRequestByName(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one ResponseCreateFriendRequestByName block and moves offset past it.
        /// </summary>
        public static ResponseCreateFriendRequestByName ReadResponseCreateFriendRequestByName(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            ResponseCreateFriendRequestByName value = new ResponseCreateFriendRequestByName();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of ResponseCreateFriendRequestByName values.
        /// </summary>
        public static List<ResponseCreateFriendRequestByName> ReadListResponseCreateFriendRequestByName(byte[] data, ref int offset)
        { 
            List<ResponseCreateFriendRequestByName> values = new List<ResponseCreateFriendRequestByName>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                ResponseCreateFriendRequestByName value = ReadResponseCreateFriendRequestByName(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one RequestCreateFriendRequestByAccountSUID block at offset.
        /// </summary>
        public static void WriteRequestCreateFriendRequestByAccountSUID(ref byte[] data, ref int offset, RequestCreateFriendRequestByAccountSUID value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count and then the RequestCreateFriendRequestByAccountSUID blocks.
        /// </summary>
        public static void WriteListRequestCreateFriendRequestByAccountSUID(ref byte[] data, ref int offset, List<RequestCreateFriendRequestByAccountSUID> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(RequestCreateFriendRequestByAccountSUID value in values)
            {
                ArrayManager.WriteRequestCreateFriendRequestByAccountSUID(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one RequestCreateFriendRequestByAccountSUID block into a new instance.
        /// </summary>
        public static RequestCreateFriendRequestByAccountSUID ReadRequestCreateFriendRequestByAccountSUID(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            RequestCreateFriendRequestByAccountSUID value = new RequestCreateFriendRequestByAccountSUID();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
        /// <summary>
        /// Reads a counted list of RequestCreateFriendRequestByAccountSUID values.
        /// </summary>
        public static List<RequestCreateFriendRequestByAccountSUID> ReadListRequestCreateFriendRequestByAccountSUID(byte[] data, ref int offset)
        { 
            List<RequestCreateFriendRequestByAccountSUID> values = new List<RequestCreateFriendRequestByAccountSUID>();
            int size = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < size; i++)
            {
                RequestCreateFriendRequestByAccountSUID value = ReadRequestCreateFriendRequestByAccountSUID(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Writes one ResponseCreateFriendRequestByAccountSUID block at offset.
        /// </summary>
        public static void WriteResponseCreateFriendRequestByAccountSUID(ref byte[] data, ref int offset, ResponseCreateFriendRequestByAccountSUID value)
        {
            byte[] serialized = value.SerializeMessage();
            WriteByteArray(ref data, ref offset,  serialized);
        }
        /// <summary>
        /// Writes a count and then the ResponseCreateFriendRequestByAccountSUID blocks, leaving
        /// offset after the last one.
        /// </summary>
        public static void WriteListResponseCreateFriendRequestByAccountSUID(ref byte[] data, ref int offset, List<ResponseCreateFriendRequestByAccountSUID> values)
        { 
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(ResponseCreateFriendRequestByAccountSUID value in values)
            {
                ArrayManager.WriteResponseCreateFriendRequestByAccountSUID(ref data, ref offset, value);
            }
        }
        /// <summary>
        /// Reads one ResponseCreateFriendRequestByAccountSUID block. As with every reader here, the
        /// length is checked, the payload is copied out, offset moves past the block, and only then
        /// does DeserializeMessage run.
        /// </summary>
        public static ResponseCreateFriendRequestByAccountSUID ReadResponseCreateFriendRequestByAccountSUID(byte[] data, ref int offset)
        { 
            int length = ReadBlockLength(data, offset);
            offset += 4;
            ResponseCreateFriendRequestByAccountSUID value = new ResponseCreateFriendRequestByAccountSUID();
            byte[] serialized = new byte[length];
            Array.Copy(data, offset, serialized, 0, length);
            offset += length;
            value.DeserializeMessage(serialized);
            return value;
        }
    }
}
