/*
 * Converts matchmaking and party messages to and from a shared byte buffer, with one group of
 * static methods per message type. A single-message writer serializes the message with its own
 * SerializeMessage and passes the bytes to WriteByteArray. A list writer writes a 4-byte element
 * count, then each element through the single-message writer. Readers work the other way: they
 * take a 4-byte length or count with BitConverter, check it in CheckMatchmakingPrefix, and hand a
 * copy of the framed bytes to a new instance's DeserializeMessage. The offset is passed by ref
 * through these calls, so both sides must use the same call order for positions to line up.
 */
using UnityEngine;
using System;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    {
		/// <summary>
		/// Frames a list as a 4-byte count from values.Count, followed by each element in list
		/// order. An empty list writes only a zero count. A null list throws at values.Count before
		/// anything is written. Because data is passed by ref to EnsureArrayIsLargeEnough and to
		/// the element writers, callers should keep using the array left in data afterwards.
		/// </summary>
		public static void WriteListPushMatchmakingGameFoundComplete(ref byte[] data, ref int offset, System.Collections.Generic.List<PushMatchmakingGameFoundComplete> values) {
            // Room for the count is requested before the copy; otherwise Array.Copy throws when
            // offset + 4 runs past the end of the array.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            // BitConverter uses the machine's byte order, so the reading side must share that
            // endianness. GetBytes on an int always returns exactly 4 bytes, which matches the
            // length copied.
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            // Moving past the count before the loop lets the first element start where the count
            // ends. Example: offset 10 becomes 14, and the first of two elements is written at 14.
            offset = offset+4;
            foreach (var value in values)
            {
                // Each element goes through the single-message writer, so its bytes are framed on
                // their own and the list reader can step through them one element at a time.
                WritePushMatchmakingGameFoundComplete(ref data, ref offset, value);
            }
        }
		/// <summary>
		/// Reads one framed message: a 4-byte length, then that many bytes, which go to a new
		/// instance's DeserializeMessage. On return, offset sits just past the payload, ready for
		/// the next field.
		/// </summary>
		public static PushMatchmakingGameFoundComplete ReadPushMatchmakingGameFoundComplete(byte[] data, ref int offset) {
            // ToInt32 throws if fewer than 4 bytes remain at offset, so a truncated buffer fails
            // here before anything is allocated.
            int size = BitConverter.ToInt32 (data, offset);
			// The offset is advanced before the check. If the check throws, the caller's offset
			// already points past the length prefix.
			offset = offset + 4;
			// Unit 1 is used because the payload is raw bytes, so the length can be at most the
			// number of bytes left. Example: in a 30-byte buffer with offset now 12, 18 bytes
			// remain; sizes 0 to 18 pass, while 19 or a negative length throws
			// ArgumentOutOfRangeException before new byte[size] runs.
			CheckMatchmakingPrefix(data, offset, size, 1);
			PushMatchmakingGameFoundComplete value = new PushMatchmakingGameFoundComplete();
            // Copying the payload into its own array means DeserializeMessage sees only this
            // message's bytes, starting at index 0. A size of 0 gives an empty array.
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            // The offset moves by the framed size no matter how many bytes DeserializeMessage
            // uses. This keeps the next read aligned, and if DeserializeMessage throws, the offset
            // is already past this frame.
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        /// <summary>
        /// Reads a 4-byte count, then that many framed messages in order, and returns them in a new
        /// list. A count of 0 returns an empty list with offset advanced by 4.
        /// </summary>
        public static System.Collections.Generic.List<PushMatchmakingGameFoundComplete> ReadListPushMatchmakingGameFoundComplete(byte[] data, ref int offset) {
            System.Collections.Generic.List<PushMatchmakingGameFoundComplete> var = new System.Collections.Generic.List<PushMatchmakingGameFoundComplete>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // Unit 4 is used because every element starts with its own 4-byte length, so a count
            // of n needs at least 4 * n bytes. Example: 13 bytes left allows at most 13 / 4 = 3
            // elements, and a count of 4 throws before the loop starts.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                // Each call moves offset past one element, so the next pass reads the following
                // element's length. If an element's length is bad, the call throws inside the loop
                // and the partly filled list is lost.
                var value = ReadPushMatchmakingGameFoundComplete(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        /// <summary>
        /// Serializes the message into a separate array first, then frames it into the shared
        /// buffer. The matching reader expects a 4-byte length followed by exactly these bytes, so
        /// a round trip depends on WriteByteArray producing that layout.
        /// </summary>
        public static void WriteStartMatchmakingSolo(ref byte[] data, ref int offset, StartMatchmakingSolo value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		public static void WriteListStartMatchmakingSolo(ref byte[] data, ref int offset, System.Collections.Generic.List<StartMatchmakingSolo> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            // The count comes before any element, so the reader can check it against the remaining
            // bytes before reading a single element.
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteStartMatchmakingSolo(ref data, ref offset, value);
            }
        }
		/// <summary>
		/// Mirrors WriteStartMatchmakingSolo: it reads the length and payload and fills a new
		/// StartMatchmakingSolo from the copied bytes.
		/// </summary>
		public static StartMatchmakingSolo ReadStartMatchmakingSolo(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// Worked case: a frame of length 5 read at offset 0 of a 9-byte buffer moves offset to
			// 4 and leaves 5 bytes, so the check passes and offset ends at 9.
			CheckMatchmakingPrefix(data, offset, size, 1);
			StartMatchmakingSolo value = new StartMatchmakingSolo();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        /// <summary>
        /// Example trace: a count of 2 followed by frames of length 3 and 0 spans 4 + (4 + 3) + (4
        /// + 0) = 15 bytes, so offset grows by 15.
        /// </summary>
        public static System.Collections.Generic.List<StartMatchmakingSolo> ReadListStartMatchmakingSolo(byte[] data, ref int offset) {
            System.Collections.Generic.List<StartMatchmakingSolo> var = new System.Collections.Generic.List<StartMatchmakingSolo>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadStartMatchmakingSolo(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        /// <summary>
        /// SerializeMessage is called on value directly, so a null message throws
        /// NullReferenceException before the buffer is touched.
        /// </summary>
        public static void WriteStartMatchmakingParty(ref byte[] data, ref int offset, StartMatchmakingParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		public static void WriteListStartMatchmakingParty(ref byte[] data, ref int offset, System.Collections.Generic.List<StartMatchmakingParty> values) {
            // The count is written at the current offset even when values is empty, so the reader
            // always finds a count to read.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteStartMatchmakingParty(ref data, ref offset, value);
            }
        }
		public static StartMatchmakingParty ReadStartMatchmakingParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// The limit is data.Length, not the end of the bytes actually written. In an oversized
			// buffer, unused bytes past the written region still count as available.
			CheckMatchmakingPrefix(data, offset, size, 1);
			StartMatchmakingParty value = new StartMatchmakingParty();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<StartMatchmakingParty> ReadListStartMatchmakingParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<StartMatchmakingParty> var = new System.Collections.Generic.List<StartMatchmakingParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // This is where negative counts are rejected. Without the check, the for loop would
            // run zero times and return an empty list with no error.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadStartMatchmakingParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteStopMatchmaking(ref byte[] data, ref int offset, StopMatchmaking value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// Elements are written in index order. The reader rebuilds the list in that same order, so
		/// positions match after a round trip.
		/// </summary>
		public static void WriteListStopMatchmaking(ref byte[] data, ref int offset, System.Collections.Generic.List<StopMatchmaking> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteStopMatchmaking(ref data, ref offset, value);
            }
        }
		public static StopMatchmaking ReadStopMatchmaking(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			CheckMatchmakingPrefix(data, offset, size, 1);
			StopMatchmaking value = new StopMatchmaking();
            // Each message gets a new array, so the returned object is built from a copy and not
            // from data. The caller can reuse or overwrite the buffer afterwards.
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<StopMatchmaking> ReadListStopMatchmaking(byte[] data, ref int offset) {
            System.Collections.Generic.List<StopMatchmaking> var = new System.Collections.Generic.List<StopMatchmaking>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // Integer division rounds down, so a remaining byte count that is not a multiple of 4
            // lowers the limit. Example: 7 bytes left allows only 1 element.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadStopMatchmaking(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteMatchmakingUserUpdate(ref byte[] data, ref int offset, MatchmakingUserUpdate value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// A list costs 4 bytes plus each element's frame. Three payloads of 8, 8 and 2 bytes, each
		/// framed with a 4-byte length as the reader expects, take 4 + 12 + 12 + 6 = 34 bytes.
		/// </summary>
		public static void WriteListMatchmakingUserUpdate(ref byte[] data, ref int offset, System.Collections.Generic.List<MatchmakingUserUpdate> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteMatchmakingUserUpdate(ref data, ref offset, value);
            }
        }
		/// <summary>
		/// Frames carry no type marker, so this reader would also accept a frame written for
		/// another message type and pass its bytes to MatchmakingUserUpdate's DeserializeMessage.
		/// Writer and reader must be used as a pair.
		/// </summary>
		public static MatchmakingUserUpdate ReadMatchmakingUserUpdate(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// The size is read from the data itself, so a corrupt length is reported here as
			// ArgumentOutOfRangeException instead of failing later in Array.Copy.
			CheckMatchmakingPrefix(data, offset, size, 1);
			MatchmakingUserUpdate value = new MatchmakingUserUpdate();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<MatchmakingUserUpdate> ReadListMatchmakingUserUpdate(byte[] data, ref int offset) {
            System.Collections.Generic.List<MatchmakingUserUpdate> var = new System.Collections.Generic.List<MatchmakingUserUpdate>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                // Each item is a separate instance read from its own frame, so the list holds
                // independent objects.
                var value = ReadMatchmakingUserUpdate(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteServerInviteToParty(ref byte[] data, ref int offset, ServerInviteToParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// Nothing separates the elements apart from their own frames; the count alone tells the
		/// reader when to stop.
		/// </summary>
		public static void WriteListServerInviteToParty(ref byte[] data, ref int offset, System.Collections.Generic.List<ServerInviteToParty> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteServerInviteToParty(ref data, ref offset, value);
            }
        }
		/// <summary>
		/// Each call returns a new ServerInviteToParty; no instance is reused between reads.
		/// </summary>
		public static ServerInviteToParty ReadServerInviteToParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			CheckMatchmakingPrefix(data, offset, size, 1);
			ServerInviteToParty value = new ServerInviteToParty();
            byte[] tempArray = new byte[size];
            // This copy cannot run past the end of data, because the check has already ensured
            // offset + size <= data.Length.
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<ServerInviteToParty> ReadListServerInviteToParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<ServerInviteToParty> var = new System.Collections.Generic.List<ServerInviteToParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // This check only limits the count against the bytes left. Each element read still
            // checks its own length, so both layers are needed to reject a buffer that is too
            // short.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadServerInviteToParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        /// <summary>
        /// It uses the same framing as the other writers, so this message can appear anywhere in a
        /// larger record, as long as the reader reads the fields in the same order.
        /// </summary>
        public static void WriteServerAckInviteToParty(ref byte[] data, ref int offset, ServerAckInviteToParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		public static void WriteListServerAckInviteToParty(ref byte[] data, ref int offset, System.Collections.Generic.List<ServerAckInviteToParty> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteServerAckInviteToParty(ref data, ref offset, value);
            }
        }
		/// <summary>
		/// Worked failure: a length field of -1 fails size &lt; 0, and 2147483647 exceeds the
		/// remaining bytes of any array, so both throw before allocation.
		/// </summary>
		public static ServerAckInviteToParty ReadServerAckInviteToParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			CheckMatchmakingPrefix(data, offset, size, 1);
			ServerAckInviteToParty value = new ServerAckInviteToParty();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<ServerAckInviteToParty> ReadListServerAckInviteToParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<ServerAckInviteToParty> var = new System.Collections.Generic.List<ServerAckInviteToParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // Edge case: a count of 0 with no bytes left passes, because 0 <= 0 / 4.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadServerAckInviteToParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteResponseServerInviteToParty(ref byte[] data, ref int offset, ResponseServerInviteToParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// The count is taken once, before the loop. If the list changes during enumeration,
		/// foreach over a List throws InvalidOperationException.
		/// </summary>
		public static void WriteListResponseServerInviteToParty(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponseServerInviteToParty> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteResponseServerInviteToParty(ref data, ref offset, value);
            }
        }
		/// <summary>
		/// The returned instance holds whatever DeserializeMessage built from the copied bytes;
		/// this method does not check its contents.
		/// </summary>
		public static ResponseServerInviteToParty ReadResponseServerInviteToParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			CheckMatchmakingPrefix(data, offset, size, 1);
			ResponseServerInviteToParty value = new ResponseServerInviteToParty();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<ResponseServerInviteToParty> ReadListResponseServerInviteToParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<ResponseServerInviteToParty> var = new System.Collections.Generic.List<ResponseServerInviteToParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // Once the check passes, the loop runs at most one pass for every 4 remaining bytes,
            // so the number of passes is limited by the buffer size and not only by the count
            // field.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadResponseServerInviteToParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteResponseServerAckInviteToParty(ref byte[] data, ref int offset, ResponseServerAckInviteToParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// Writing the count costs 4 bytes even for an empty list. Example: offset 0 with no
		/// elements ends at 4.
		/// </summary>
		public static void WriteListResponseServerAckInviteToParty(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponseServerAckInviteToParty> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteResponseServerAckInviteToParty(ref data, ref offset, value);
            }
        }
		/// <summary>
		/// The read order is fixed: length, offset advance, check, allocate, copy, advance,
		/// deserialize. Reordering the advance and the check changes which bytes count as
		/// remaining.
		/// </summary>
		public static ResponseServerAckInviteToParty ReadResponseServerAckInviteToParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			CheckMatchmakingPrefix(data, offset, size, 1);
			ResponseServerAckInviteToParty value = new ResponseServerAckInviteToParty();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<ResponseServerAckInviteToParty> ReadListResponseServerAckInviteToParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<ResponseServerAckInviteToParty> var = new System.Collections.Generic.List<ResponseServerAckInviteToParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // The offset passed to the check is already past the count, so the 4 count bytes are
            // not counted as room for elements.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadResponseServerAckInviteToParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        /// <summary>
        /// The bytes written here depend entirely on RecipientRequestInviteToParty's
        /// SerializeMessage; this method only adds the framing.
        /// </summary>
        public static void WriteRecipientRequestInviteToParty(ref byte[] data, ref int offset, RecipientRequestInviteToParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		public static void WriteListRecipientRequestInviteToParty(ref byte[] data, ref int offset, System.Collections.Generic.List<RecipientRequestInviteToParty> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteRecipientRequestInviteToParty(ref data, ref offset, value);
            }
        }
		public static RecipientRequestInviteToParty ReadRecipientRequestInviteToParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// A size of 0 is allowed, and the result is a message deserialized from an empty
			// array.
			CheckMatchmakingPrefix(data, offset, size, 1);
			RecipientRequestInviteToParty value = new RecipientRequestInviteToParty();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<RecipientRequestInviteToParty> ReadListRecipientRequestInviteToParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<RecipientRequestInviteToParty> var = new System.Collections.Generic.List<RecipientRequestInviteToParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // Example: 40 bytes remaining after the count allows up to 10 elements, even if their
            // frames later turn out larger and fail inside the loop.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadRecipientRequestInviteToParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteRecipientResponseInviteToParty(ref byte[] data, ref int offset, RecipientResponseInviteToParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// Every element is written through WriteRecipientResponseInviteToParty, so list and single
		/// framing stay identical by construction.
		/// </summary>
		public static void WriteListRecipientResponseInviteToParty(ref byte[] data, ref int offset, System.Collections.Generic.List<RecipientResponseInviteToParty> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteRecipientResponseInviteToParty(ref data, ref offset, value);
            }
        }
		public static RecipientResponseInviteToParty ReadRecipientResponseInviteToParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// Compare with the list reader: here each remaining byte can hold one byte of payload,
			// while there each element needs 4 bytes.
			CheckMatchmakingPrefix(data, offset, size, 1);
			RecipientResponseInviteToParty value = new RecipientResponseInviteToParty();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<RecipientResponseInviteToParty> ReadListRecipientResponseInviteToParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<RecipientResponseInviteToParty> var = new System.Collections.Generic.List<RecipientResponseInviteToParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // With data.Length 20 and the count read at offset 0, 16 bytes remain, so counts 0 to
            // 4 pass and 5 throws.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadRecipientResponseInviteToParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WritePlayerJoinedParty(ref byte[] data, ref int offset, PlayerJoinedParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// Any element writer that changes data through its ref parameter passes that array on to
		/// the next element, because the same ref is used throughout the loop.
		/// </summary>
		public static void WriteListPlayerJoinedParty(ref byte[] data, ref int offset, System.Collections.Generic.List<PlayerJoinedParty> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WritePlayerJoinedParty(ref data, ref offset, value);
            }
        }
		public static PlayerJoinedParty ReadPlayerJoinedParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// Sequential example: two PlayerJoinedParty frames of lengths 2 and 6 at offset 0 take
			// offsets 0 to 6 and 6 to 16. The second check sees offset 10 and requires at least 6
			// bytes left.
			CheckMatchmakingPrefix(data, offset, size, 1);
			PlayerJoinedParty value = new PlayerJoinedParty();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<PlayerJoinedParty> ReadListPlayerJoinedParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<PlayerJoinedParty> var = new System.Collections.Generic.List<PlayerJoinedParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // Divides the remaining length instead of multiplying count by 4, so the comparison
            // cannot overflow int. For example, 600000000 * 4 would wrap, but remaining / 4
            // cannot.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadPlayerJoinedParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteServerLeaveParty(ref byte[] data, ref int offset, ServerLeaveParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// The count is an int from List.Count, so it is never negative on the write side. Only
		/// corrupt input can produce the negative counts the reader rejects.
		/// </summary>
		public static void WriteListServerLeaveParty(ref byte[] data, ref int offset, System.Collections.Generic.List<ServerLeaveParty> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteServerLeaveParty(ref data, ref offset, value);
            }
        }
		public static ServerLeaveParty ReadServerLeaveParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// With the frame at the very end of the buffer, remaining is exactly size and the
			// check passes. Example: data.Length 12, offset 8, size 4.
			CheckMatchmakingPrefix(data, offset, size, 1);
			ServerLeaveParty value = new ServerLeaveParty();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<ServerLeaveParty> ReadListServerLeaveParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<ServerLeaveParty> var = new System.Collections.Generic.List<ServerLeaveParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // If one element fails, the exception leaves offset wherever that element's read
            // stopped, not at the start of the list.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadServerLeaveParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteServerAckLeaveParty(ref byte[] data, ref int offset, ServerAckLeaveParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// Two ServerAckLeaveParty lists written back to back must be read back in the same order,
		/// because each list reader uses the first count it finds.
		/// </summary>
		public static void WriteListServerAckLeaveParty(ref byte[] data, ref int offset, System.Collections.Generic.List<ServerAckLeaveParty> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteServerAckLeaveParty(ref data, ref offset, value);
            }
        }
		public static ServerAckLeaveParty ReadServerAckLeaveParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// The check runs before new byte[size], so a corrupt length never causes a large
			// allocation: size is limited by the buffer already in memory.
			CheckMatchmakingPrefix(data, offset, size, 1);
			ServerAckLeaveParty value = new ServerAckLeaveParty();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<ServerAckLeaveParty> ReadListServerAckLeaveParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<ServerAckLeaveParty> var = new System.Collections.Generic.List<ServerAckLeaveParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // A count that passes still reads each element through ReadServerAckLeaveParty, so a
            // valid count over bad frames fails inside the loop.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadServerAckLeaveParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WritePlayerLeftParty(ref byte[] data, ref int offset, PlayerLeftParty value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// Example: a list with one element whose payload is 3 bytes adds 4 + 4 + 3 = 11 bytes,
		/// assuming each frame is a 4-byte length plus payload.
		/// </summary>
		public static void WriteListPlayerLeftParty(ref byte[] data, ref int offset, System.Collections.Generic.List<PlayerLeftParty> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WritePlayerLeftParty(ref data, ref offset, value);
            }
        }
		public static PlayerLeftParty ReadPlayerLeftParty(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// When size equals the bytes left, the copy takes the rest of data and offset ends at
			// data.Length. A following read then fails in ToInt32.
			CheckMatchmakingPrefix(data, offset, size, 1);
			PlayerLeftParty value = new PlayerLeftParty();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<PlayerLeftParty> ReadListPlayerLeftParty(byte[] data, ref int offset) {
            System.Collections.Generic.List<PlayerLeftParty> var = new System.Collections.Generic.List<PlayerLeftParty>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // The list starts empty and grows as elements are added; the validated count is not
            // used to presize it.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadPlayerLeftParty(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WritePartyClosed(ref byte[] data, ref int offset, PartyClosed value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// PartyClosed lists use the same count-plus-frames layout, so ReadListPartyClosed can read
		/// exactly what this writes.
		/// </summary>
		public static void WriteListPartyClosed(ref byte[] data, ref int offset, System.Collections.Generic.List<PartyClosed> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WritePartyClosed(ref data, ref offset, value);
            }
        }
		public static PartyClosed ReadPartyClosed(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// Example: offset 4 in a 4-byte buffer after the prefix gives remaining 0, so only
			// size 0 passes and any positive size throws.
			CheckMatchmakingPrefix(data, offset, size, 1);
			PartyClosed value = new PartyClosed();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<PartyClosed> ReadListPartyClosed(byte[] data, ref int offset) {
            System.Collections.Generic.List<PartyClosed> var = new System.Collections.Generic.List<PartyClosed>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // Counts are checked against bytes, not against the number of frames actually present.
            // A count of 3 over 12 bytes passes even if those bytes hold one large frame.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadPartyClosed(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteServerPromoteNewLeader(ref byte[] data, ref int offset, ServerPromoteNewLeader value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// The single writer first builds a standalone array per element, so each element in this
		/// loop allocates a serialized array before it is written.
		/// </summary>
		public static void WriteListServerPromoteNewLeader(ref byte[] data, ref int offset, System.Collections.Generic.List<ServerPromoteNewLeader> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteServerPromoteNewLeader(ref data, ref offset, value);
            }
        }
		public static ServerPromoteNewLeader ReadServerPromoteNewLeader(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// Because the frame is fully consumed before DeserializeMessage runs, a failing
			// deserialization still leaves the caller past the bad message.
			CheckMatchmakingPrefix(data, offset, size, 1);
			ServerPromoteNewLeader value = new ServerPromoteNewLeader();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<ServerPromoteNewLeader> ReadListServerPromoteNewLeader(byte[] data, ref int offset) {
            System.Collections.Generic.List<ServerPromoteNewLeader> var = new System.Collections.Generic.List<ServerPromoteNewLeader>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // Negative and oversized counts both throw ArgumentOutOfRangeException with parameter
            // name size, the same as for frame lengths.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadServerPromoteNewLeader(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteServerAckPromoteNewLeader(ref byte[] data, ref int offset, ServerAckPromoteNewLeader value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// Elements are appended after the count in the same buffer, so the list's total size is
		/// known only after the last element has been written.
		/// </summary>
		public static void WriteListServerAckPromoteNewLeader(ref byte[] data, ref int offset, System.Collections.Generic.List<ServerAckPromoteNewLeader> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteServerAckPromoteNewLeader(ref data, ref offset, value);
            }
        }
		public static ServerAckPromoteNewLeader ReadServerAckPromoteNewLeader(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// The same unit 1 rule applies as for every single-message read here: at most one
			// payload byte per remaining buffer byte.
			CheckMatchmakingPrefix(data, offset, size, 1);
			ServerAckPromoteNewLeader value = new ServerAckPromoteNewLeader();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        public static System.Collections.Generic.List<ServerAckPromoteNewLeader> ReadListServerAckPromoteNewLeader(byte[] data, ref int offset) {
            System.Collections.Generic.List<ServerAckPromoteNewLeader> var = new System.Collections.Generic.List<ServerAckPromoteNewLeader>();
            int size = BitConverter.ToInt32 (data, offset);
            offset = offset+4;
            // Example: offset 100 in a 104-byte buffer after the count leaves 4 bytes, so a count
            // of 1 passes and 2 throws.
            CheckMatchmakingPrefix(data, offset, size, 4);
            for(int i = 0; i < size; i++)
            {
                var value = ReadServerAckPromoteNewLeader(data, ref offset);
                var.Add(value);
            }
            return var;
        }
        public static void WriteNewLeaderSelected(ref byte[] data, ref int offset, NewLeaderSelected value) {
            byte[] tempArray = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, tempArray);
        }
		/// <summary>
		/// Writes a NewLeaderSelected list in the same layout as the other list writers: a 4-byte
		/// count, then each framed message.
		/// </summary>
		public static void WriteListNewLeaderSelected(ref byte[] data, ref int offset, System.Collections.Generic.List<NewLeaderSelected> values) {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
            offset = offset+4;
            foreach (var value in values)
            {
                WriteNewLeaderSelected(ref data, ref offset, value);
            }
        }
		public static NewLeaderSelected ReadNewLeaderSelected(byte[] data, ref int offset) {
            int size = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			// Like the other readers, it reads only one frame and leaves offset positioned for the
			// next field.
			CheckMatchmakingPrefix(data, offset, size, 1);
			NewLeaderSelected value = new NewLeaderSelected();
            byte[] tempArray = new byte[size];
            Array.Copy (data, offset, tempArray, 0, size);
            offset = offset+size;
            value.DeserializeMessage(tempArray);
            return value;
        }
        private static void CheckMatchmakingPrefix(byte[] data, int offset, int size, int unit) {
            // The remaining space is measured from offset to data.Length, and callers pass the
            // offset just past a 4-byte prefix that has already been read. Dividing by unit
            // converts that space into the largest number of items that could fit: 1 per byte for
            // payloads, 1 per 4 bytes for list elements.
            if (size < 0 || size > (data.Length - offset) / unit)
            {
                // The exception reports the parameter name size. Callers have already advanced
                // their offset past the prefix, so that offset is not rolled back.
                throw new ArgumentOutOfRangeException("size");
            }
        }
    }
}
