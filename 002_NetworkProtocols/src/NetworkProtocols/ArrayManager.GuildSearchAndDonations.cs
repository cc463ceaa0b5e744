/*
 * Converts a set of message types to and from a growable byte buffer, with a running offset passed
 * by ref so that consecutive calls append or consume values one after another. Each single-item
 * writer asks the message for its SerializeMessage bytes and hands them to WriteByteArray. Each
 * list writer puts a 4-byte Int32 element count first and then calls the single-item writer once
 * per element. Readers expect each message as a 4-byte Int32 length followed by that many bytes,
 * which they copy out and pass to a new instance's DeserializeMessage, and list readers read a
 * count and then that many messages. Reads must follow the same order as the writes that built the
 * buffer, because nothing in the bytes marks which type sits at a given offset.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    {
        /// <summary>
        /// Writes a 4-byte element count and then each invite response in list order. An empty list
        /// produces only the count, 4 bytes holding zero. A null list throws on values.Count before
        /// anything is written.
        /// </summary>
        public static void WriteListResponseGetIncomingGuildInvites(ref byte[] data, ref int offset, List<ResponseGetIncomingGuildInvites> values)
        {
            // Room for the count is requested before the raw Array.Copy below, because Array.Copy
            // throws rather than growing the array. Since data is passed by ref, the caller must
            // keep using the array reference it holds after this call, not an earlier copy.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            // BitConverter emits the count in the machine's native byte order, so the reader has
            // to decode it with the same order.
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            // The offset moves past the count so the first element is written directly after it.
            offset += 4;

            // Each element goes through the single-item writer, which updates data and offset for
            // the next element.
            foreach (var value in values) WriteResponseGetIncomingGuildInvites(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one length-prefixed message starting at offset and leaves offset just past it. For
        /// example, with data.Length 20 and offset 4, the prefix is read from bytes 4 to 7 and 12
        /// bytes remain. A length of 12 is accepted and leaves offset at 20, while a length of 13
        /// throws.
        /// </summary>
        public static ResponseGetIncomingGuildInvites ReadResponseGetIncomingGuildInvites(byte[] data, ref int offset)
        {
            // BitConverter.ToInt32 throws if fewer than four bytes remain at offset, so a
            // truncated buffer fails here before the range check runs.
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Rejects a negative length and any length larger than the bytes left after the
            // prefix. When this throws, the caller's offset has already moved past the 4-byte
            // prefix.
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new ResponseGetIncomingGuildInvites();
            // The payload is copied into its own array so that DeserializeMessage sees exactly
            // this message's bytes and nothing that follows. A length of zero gives an empty
            // array.
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            // Offset is advanced before deserializing, so it points past this message even if
            // DeserializeMessage throws.
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads a 4-byte count and then that many messages in sequence, returning them in wire
        /// order.
        /// </summary>
        public static List<ResponseGetIncomingGuildInvites> ReadListResponseGetIncomingGuildInvites(byte[] data, ref int offset)
        {
            var values = new List<ResponseGetIncomingGuildInvites>();

            // The count uses the same native byte order as the list writer's BitConverter.GetBytes
            // call.
            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Every element carries at least a 4-byte length prefix, so the count cannot exceed
            // the remaining bytes divided by four. With 10 bytes left, 10 / 4 = 2, so a count of 3
            // throws. A negative count passes this check, the loop never runs, and an empty list
            // is returned.
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            // Each iteration consumes one prefix and its payload. A short or corrupt element
            // throws from the single-item reader, and the partly filled list is discarded.
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadResponseGetIncomingGuildInvites(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the request and hands the bytes to WriteByteArray, which receives data and
        /// offset by ref and so can replace the buffer and move the offset.
        /// </summary>
        public static void WriteRequestGetOutgoingGuildApplications(ref byte[] data, ref int offset, RequestGetOutgoingGuildApplications value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the element count followed by each request. With two elements, the count 2 takes
        /// 4 bytes and each element follows in list order.
        /// </summary>
        public static void WriteListRequestGetOutgoingGuildApplications(ref byte[] data, ref int offset, List<RequestGetOutgoingGuildApplications> values)
        {
            // The count is copied with Array.Copy, which needs the space to exist already, so
            // space is requested first.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteRequestGetOutgoingGuildApplications(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one request as a length prefix plus payload and moves offset past both. Given
        /// offset 0 and a prefix of 6, the payload is bytes 4 to 9 and offset ends at 10.
        /// </summary>
        public static RequestGetOutgoingGuildApplications ReadRequestGetOutgoingGuildApplications(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            // A length of -1 or a length beyond the end of data stops the read here, with offset
            // already 4 bytes further on.
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new RequestGetOutgoingGuildApplications();
            // An exact-length copy keeps bytes belonging to later values out of this message's
            // deserialization.
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Returns the requests in the order they were written. A count of zero reads only 4 bytes
        /// and returns an empty list.
        /// </summary>
        public static List<RequestGetOutgoingGuildApplications> ReadListRequestGetOutgoingGuildApplications(byte[] data, ref int offset)
        {
            var values = new List<RequestGetOutgoingGuildApplications>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Uses integer division to estimate capacity. With 7 bytes left, a count of 1 passes
            // and a count of 2 throws.
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadRequestGetOutgoingGuildApplications(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the response through SerializeMessage and appends the resulting bytes with
        /// WriteByteArray.
        /// </summary>
        public static void WriteResponseGetOutgoingGuildApplications(ref byte[] data, ref int offset, ResponseGetOutgoingGuildApplications value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the count first so the list reader knows how many length-prefixed elements
        /// follow.
        /// </summary>
        public static void WriteListResponseGetOutgoingGuildApplications(ref byte[] data, ref int offset, List<ResponseGetOutgoingGuildApplications> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteResponseGetOutgoingGuildApplications(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one response. The range check uses the bytes left after the prefix, so a prefix
        /// that claims more than the buffer holds throws instead of reading past the end.
        /// </summary>
        public static ResponseGetOutgoingGuildApplications ReadResponseGetOutgoingGuildApplications(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new ResponseGetOutgoingGuildApplications();
            // A zero-length message yields an empty array that is still passed to
            // DeserializeMessage.
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads the count and then that many responses. The count check guards against huge counts
        /// that could not fit in the remaining bytes.
        /// </summary>
        public static List<ResponseGetOutgoingGuildApplications> ReadListResponseGetOutgoingGuildApplications(byte[] data, ref int offset)
        {
            var values = new List<ResponseGetOutgoingGuildApplications>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            // With 8 bytes left, at most 2 elements can fit, since each needs a 4-byte prefix.
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadResponseGetOutgoingGuildApplications(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the message and appends its bytes through WriteByteArray, with data and
        /// offset passed on by ref.
        /// </summary>
        public static void WriteClearChatIDForGuild(ref byte[] data, ref int offset, ClearChatIDForGuild value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the count followed by each message. If an element's serialization throws, the
        /// count and the earlier elements are already in the buffer.
        /// </summary>
        public static void WriteListClearChatIDForGuild(ref byte[] data, ref int offset, List<ClearChatIDForGuild> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteClearChatIDForGuild(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one message at offset. Offset must point at its 4-byte length prefix, or the wrong
        /// bytes are taken as the length.
        /// </summary>
        public static ClearChatIDForGuild ReadClearChatIDForGuild(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            // With data.Length 30 and offset 26 after the prefix, 4 bytes remain, so the largest
            // accepted length is 4.
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new ClearChatIDForGuild();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// The loop relies on each single read advancing offset past its element, so the next read
        /// starts at the next element's prefix.
        /// </summary>
        public static List<ClearChatIDForGuild> ReadListClearChatIDForGuild(byte[] data, ref int offset)
        {
            var values = new List<ClearChatIDForGuild>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadClearChatIDForGuild(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the request and writes it at the current offset via WriteByteArray.
        /// </summary>
        public static void WriteRequestCheckForAbsenteeLeader(ref byte[] data, ref int offset, RequestCheckForAbsenteeLeader value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes a 4-byte count and then each request. An empty list still writes the count so the
        /// reader sees zero elements.
        /// </summary>
        public static void WriteListRequestCheckForAbsenteeLeader(ref byte[] data, ref int offset, List<RequestCheckForAbsenteeLeader> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteRequestCheckForAbsenteeLeader(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one request by taking the Int32 length, checking it against the remaining bytes,
        /// copying that many bytes and deserializing them.
        /// </summary>
        public static RequestCheckForAbsenteeLeader ReadRequestCheckForAbsenteeLeader(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new RequestCheckForAbsenteeLeader();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            // DeserializeMessage runs on the copied array only, so it cannot read beyond this
            // message.
            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads a counted list of requests. A count that fits the divide-by-four check can still
        /// fail later if elements are larger than 4 bytes and the data runs out.
        /// </summary>
        public static List<RequestCheckForAbsenteeLeader> ReadListRequestCheckForAbsenteeLeader(byte[] data, ref int offset)
        {
            var values = new List<RequestCheckForAbsenteeLeader>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            // For example, with 40 bytes left a count of 10 passes here, but if the first element
            // is 36 bytes long, the second read finds no room and throws.
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadRequestCheckForAbsenteeLeader(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the status-change request and appends it with WriteByteArray.
        /// </summary>
        public static void WriteRequestChangeGuildOpenStatus(ref byte[] data, ref int offset, RequestChangeGuildOpenStatus value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the element count and then delegates each element to the single-item writer.
        /// </summary>
        public static void WriteListRequestChangeGuildOpenStatus(ref byte[] data, ref int offset, List<RequestChangeGuildOpenStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteRequestChangeGuildOpenStatus(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one request. After a successful read, offset equals the old offset plus 4 plus the
        /// message length.
        /// </summary>
        public static RequestChangeGuildOpenStatus ReadRequestChangeGuildOpenStatus(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Both bounds are checked because a negative Int32 length would otherwise reach the
            // array allocation below.
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new RequestChangeGuildOpenStatus();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads the count and then that many requests, preserving their wire order.
        /// </summary>
        public static List<RequestChangeGuildOpenStatus> ReadListRequestChangeGuildOpenStatus(byte[] data, ref int offset)
        {
            var values = new List<RequestChangeGuildOpenStatus>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadRequestChangeGuildOpenStatus(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the response and hands the bytes to WriteByteArray.
        /// </summary>
        public static void WriteResponseChangeGuildOpenStatus(ref byte[] data, ref int offset, ResponseChangeGuildOpenStatus value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Space for the 4-byte count is requested before Array.Copy writes it at offset.
        /// </summary>
        public static void WriteListResponseChangeGuildOpenStatus(ref byte[] data, ref int offset, List<ResponseChangeGuildOpenStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteResponseChangeGuildOpenStatus(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one response. With offset 100 and a prefix of 0, the payload is empty and offset
        /// ends at 104.
        /// </summary>
        public static ResponseChangeGuildOpenStatus ReadResponseChangeGuildOpenStatus(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new ResponseChangeGuildOpenStatus();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads the counted list of responses. A zero count returns an empty list after consuming
        /// 4 bytes.
        /// </summary>
        public static List<ResponseChangeGuildOpenStatus> ReadListResponseChangeGuildOpenStatus(byte[] data, ref int offset)
        {
            var values = new List<ResponseChangeGuildOpenStatus>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadResponseChangeGuildOpenStatus(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the request and writes its bytes at offset through WriteByteArray.
        /// </summary>
        public static void WriteRequestGetMyGuild(ref byte[] data, ref int offset, RequestGetMyGuild value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes a count and then the requests in list order, each through the single-item writer.
        /// </summary>
        public static void WriteListRequestGetMyGuild(ref byte[] data, ref int offset, List<RequestGetMyGuild> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteRequestGetMyGuild(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one request and moves offset past its prefix and payload.
        /// </summary>
        public static RequestGetMyGuild ReadRequestGetMyGuild(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            // The bound is measured from the offset after the prefix, not from where the read
            // started.
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new RequestGetMyGuild();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads the count and then that many requests. A count larger than the remaining bytes
        /// divided by four throws before any element is read.
        /// </summary>
        public static List<RequestGetMyGuild> ReadListRequestGetMyGuild(byte[] data, ref int offset)
        {
            var values = new List<RequestGetMyGuild>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadRequestGetMyGuild(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the response and appends it via WriteByteArray.
        /// </summary>
        public static void WriteResponseGetMyGuild(ref byte[] data, ref int offset, ResponseGetMyGuild value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the 4-byte count first. Because the native byte order is used, writer and reader
        /// must run with matching byte order.
        /// </summary>
        public static void WriteListResponseGetMyGuild(ref byte[] data, ref int offset, List<ResponseGetMyGuild> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteResponseGetMyGuild(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one response. A copy is made so the returned object is built only from its own
        /// slice of the buffer.
        /// </summary>
        public static ResponseGetMyGuild ReadResponseGetMyGuild(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new ResponseGetMyGuild();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads a counted list of responses. With 16 bytes left, counts up to 4 pass the capacity
        /// check.
        /// </summary>
        public static List<ResponseGetMyGuild> ReadListResponseGetMyGuild(byte[] data, ref int offset)
        {
            var values = new List<ResponseGetMyGuild>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadResponseGetMyGuild(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the request and writes its bytes with WriteByteArray.
        /// </summary>
        public static void WriteRequestRecommendedGuilds(ref byte[] data, ref int offset, RequestRecommendedGuilds value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the count and each request. With three elements the layout is the count and then
        /// the three elements back to back.
        /// </summary>
        public static void WriteListRequestRecommendedGuilds(ref byte[] data, ref int offset, List<RequestRecommendedGuilds> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteRequestRecommendedGuilds(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one request from a length-prefixed slice starting at offset.
        /// </summary>
        public static RequestRecommendedGuilds ReadRequestRecommendedGuilds(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            // A length equal to the remaining bytes is allowed and consumes the buffer to its end.
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new RequestRecommendedGuilds();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads the count and then each request in turn, advancing offset through the buffer.
        /// </summary>
        public static List<RequestRecommendedGuilds> ReadListRequestRecommendedGuilds(byte[] data, ref int offset)
        {
            var values = new List<RequestRecommendedGuilds>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadRequestRecommendedGuilds(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the response and appends it through WriteByteArray.
        /// </summary>
        public static void WriteResponseRecommendedGuilds(ref byte[] data, ref int offset, ResponseRecommendedGuilds value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the count followed by the responses. The elements are not sorted or deduplicated;
        /// they are written exactly as listed.
        /// </summary>
        public static void WriteListResponseRecommendedGuilds(ref byte[] data, ref int offset, List<ResponseRecommendedGuilds> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteResponseRecommendedGuilds(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one response and leaves offset at the next unread byte.
        /// </summary>
        public static ResponseRecommendedGuilds ReadResponseRecommendedGuilds(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new ResponseRecommendedGuilds();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads a counted list of responses. Offset is advanced past the count even if the
        /// capacity check then throws.
        /// </summary>
        public static List<ResponseRecommendedGuilds> ReadListResponseRecommendedGuilds(byte[] data, ref int offset)
        {
            var values = new List<ResponseRecommendedGuilds>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadResponseRecommendedGuilds(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the search request and writes it at offset via WriteByteArray.
        /// </summary>
        public static void WriteRequestFindGuilds(ref byte[] data, ref int offset, RequestFindGuilds value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the 4-byte count and then each request through the single-item writer.
        /// </summary>
        public static void WriteListRequestFindGuilds(ref byte[] data, ref int offset, List<RequestFindGuilds> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteRequestFindGuilds(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one request. With data.Length 12 and offset 0, the remaining 8 bytes after the
        /// prefix cap the accepted length at 8.
        /// </summary>
        public static RequestFindGuilds ReadRequestFindGuilds(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new RequestFindGuilds();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads the count and that many requests, in the order they appear in the buffer.
        /// </summary>
        public static List<RequestFindGuilds> ReadListRequestFindGuilds(byte[] data, ref int offset)
        {
            var values = new List<RequestFindGuilds>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadRequestFindGuilds(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the response and appends its bytes with WriteByteArray.
        /// </summary>
        public static void WriteResponseFindGuilds(ref byte[] data, ref int offset, ResponseFindGuilds value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes a count and then the responses. A null element throws when its SerializeMessage
        /// is called.
        /// </summary>
        public static void WriteListResponseFindGuilds(ref byte[] data, ref int offset, List<ResponseFindGuilds> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteResponseFindGuilds(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one response by length prefix and payload, deserializing a fresh instance.
        /// </summary>
        public static ResponseFindGuilds ReadResponseFindGuilds(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new ResponseFindGuilds();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads a counted list of responses. A failure partway through throws, and offset is left
        /// inside the list.
        /// </summary>
        public static List<ResponseFindGuilds> ReadListResponseFindGuilds(byte[] data, ref int offset)
        {
            var values = new List<ResponseFindGuilds>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadResponseFindGuilds(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the donation request and hands it to WriteByteArray.
        /// </summary>
        public static void WriteDonationRequest(ref byte[] data, ref int offset, DonationRequest value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the count and then every donation request in list order.
        /// </summary>
        public static void WriteListDonationRequest(ref byte[] data, ref int offset, List<DonationRequest> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteDonationRequest(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one donation request. Offset advances by 4 plus the stated length when the length
        /// is in range.
        /// </summary>
        public static DonationRequest ReadDonationRequest(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            // With 5 bytes left after the prefix, a length of 5 is read and a length of 6 throws.
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new DonationRequest();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads the count and then that many donation requests, each through the single-item
        /// reader.
        /// </summary>
        public static List<DonationRequest> ReadListDonationRequest(byte[] data, ref int offset)
        {
            var values = new List<DonationRequest>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadDonationRequest(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the donation and writes the bytes via WriteByteArray.
        /// </summary>
        public static void WriteDonation(ref byte[] data, ref int offset, Donation value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the number of donations, then each donation in list order.
        /// </summary>
        public static void WriteListDonation(ref byte[] data, ref int offset, List<Donation> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteDonation(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one donation from its length-prefixed slice, then moves offset past the slice.
        /// </summary>
        public static Donation ReadDonation(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new Donation();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads the counted donation list. A count of 2 with 8 bytes left passes the check, but it
        /// still needs each element's full payload to be present.
        /// </summary>
        public static List<Donation> ReadListDonation(byte[] data, ref int offset)
        {
            var values = new List<Donation>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadDonation(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the request and appends it through WriteByteArray.
        /// </summary>
        public static void WriteRequestGetMyGuildDonations(ref byte[] data, ref int offset, RequestGetMyGuildDonations value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes a count followed by each request.
        /// </summary>
        public static void WriteListRequestGetMyGuildDonations(ref byte[] data, ref int offset, List<RequestGetMyGuildDonations> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteRequestGetMyGuildDonations(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one request, rejecting a length that is negative or runs past the end of data.
        /// </summary>
        public static RequestGetMyGuildDonations ReadRequestGetMyGuildDonations(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new RequestGetMyGuildDonations();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads the count and that many requests, appending each to the result in wire order.
        /// </summary>
        public static List<RequestGetMyGuildDonations> ReadListRequestGetMyGuildDonations(byte[] data, ref int offset)
        {
            var values = new List<RequestGetMyGuildDonations>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadRequestGetMyGuildDonations(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the response and writes it with WriteByteArray.
        /// </summary>
        public static void WriteResponseGetMyGuildDonations(ref byte[] data, ref int offset, ResponseGetMyGuildDonations value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the 4-byte count, then each response through the single-item writer.
        /// </summary>
        public static void WriteListResponseGetMyGuildDonations(ref byte[] data, ref int offset, List<ResponseGetMyGuildDonations> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteResponseGetMyGuildDonations(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one response. Offset must sit on its prefix, which is where the previous read or
        /// the list count leaves it.
        /// </summary>
        public static ResponseGetMyGuildDonations ReadResponseGetMyGuildDonations(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new ResponseGetMyGuildDonations();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads a counted list of responses. With 3 bytes left, 3 / 4 = 0, so any positive count
        /// throws.
        /// </summary>
        public static List<ResponseGetMyGuildDonations> ReadListResponseGetMyGuildDonations(byte[] data, ref int offset)
        {
            var values = new List<ResponseGetMyGuildDonations>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadResponseGetMyGuildDonations(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the request and appends its bytes with WriteByteArray.
        /// </summary>
        public static void WriteRequestHostFriendlyGame(ref byte[] data, ref int offset, RequestHostFriendlyGame value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the element count and then each request, so the list reader can read them back in
        /// the same order.
        /// </summary>
        public static void WriteListRequestHostFriendlyGame(ref byte[] data, ref int offset, List<RequestHostFriendlyGame> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteRequestHostFriendlyGame(ref data, ref offset, value);
        }

        /// <summary>
        /// Reads one request as a length-prefixed message and deserializes it into a new instance.
        /// </summary>
        public static RequestHostFriendlyGame ReadRequestHostFriendlyGame(byte[] data, ref int offset)
        {
            var length = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (length < 0 || length > data.Length - offset)
                throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining data.");

            var value = new RequestHostFriendlyGame();
            var messageBytes = new byte[length];
            Array.Copy(data, offset, messageBytes, 0, length);
            offset += length;

            value.DeserializeMessage(messageBytes);

            return value;
        }

        /// <summary>
        /// Reads the count and then that many requests from consecutive offsets.
        /// </summary>
        public static List<RequestHostFriendlyGame> ReadListRequestHostFriendlyGame(byte[] data, ref int offset)
        {
            var values = new List<RequestHostFriendlyGame>();

            var listLength = BitConverter.ToInt32(data, offset);
            offset += 4;
            if (listLength > (data.Length - offset) / 4)
                throw new ArgumentOutOfRangeException("data", "List length exceeds the remaining data.");
            for (var i = 0; i < listLength; i++)
            {
                var value = ReadRequestHostFriendlyGame(data, ref offset);
                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Serializes the game data and hands the bytes to WriteByteArray along with the by-ref
        /// buffer and offset.
        /// </summary>
        public static void WriteFriendlyGameData(ref byte[] data, ref int offset, FriendlyGameData value)
        {
            var valueBytes = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, valueBytes);
        }

        /// <summary>
        /// Writes the element count and then each entry through the single-item writer. For an
        /// empty list, only the 4-byte zero count is written.
        /// </summary>
        public static void WriteListFriendlyGameData(ref byte[] data, ref int offset, List<FriendlyGameData> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values) WriteFriendlyGameData(ref data, ref offset, value);
        }
    }
}
