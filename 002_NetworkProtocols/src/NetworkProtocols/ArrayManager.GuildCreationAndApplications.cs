/*
 * Converts guild-related protocol messages to and from one flat byte array. Readers expect each
 * message as an Int32 length followed by the bytes its own SerializeMessage produced. Write
 * methods serialize a message and pass the bytes to WriteByteArray. Read methods take the length,
 * check it against the bytes left with ValidateSerializedMessageSize, copy that span into a new
 * array and hand it to DeserializeMessage on a fresh instance. List methods put an Int32 element
 * count first and then loop over the single-item methods. Every method moves a shared ref offset
 * cursor past what it handled, so reads must follow the order the writes used.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    {
        #region RequestRejectGuildInvite
        /// <summary>
        /// Reads one length-prefixed message starting at offset and leaves offset just past it. For
        /// example, with offset 10 and a prefix value of 6, it reads payload bytes 14 through 19
        /// and leaves offset at 20.
        /// </summary>
        public static RequestRejectGuildInvite ReadRequestRejectGuildInvite(byte[] data, ref int offset)
        {
            // BitConverter reads in the machine's byte order. It throws if fewer than four bytes
            // remain at offset, and this happens before any size check runs.
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            // The cursor has already moved past the prefix, so size is measured against the bytes
            // after it. If this throws, the caller's offset stays advanced by four.
            ValidateSerializedMessageSize(data, offset, size);
            RequestRejectGuildInvite message = new RequestRejectGuildInvite();
            // A size of zero gives an empty array, and that empty array is still passed to
            // DeserializeMessage.
            byte[] serializedMessage = new byte[size];
            // Copying into a separate array means DeserializeMessage sees only this message's
            // bytes, starting at index 0, and never the rest of the buffer.
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads an Int32 element count, then that many messages back to back. Each one is read
        /// through ReadRequestRejectGuildInvite, which moves offset forward.
        /// </summary>
        public static List<RequestRejectGuildInvite> ReadListRequestRejectGuildInvite(byte[] data, ref int offset)
        {
            List<RequestRejectGuildInvite> values = new List<RequestRejectGuildInvite>();
            // A zero or negative count skips the loop and returns an empty list. If the count
            // exceeds the messages actually present, a later item read throws once the bytes run
            // out.
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                RequestRejectGuildInvite value = ReadRequestRejectGuildInvite(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region ResponseRejectGuildInvite
        /// <summary>
        /// Writes one message at offset by serializing it and passing the bytes to WriteByteArray.
        /// ReadResponseRejectGuildInvite expects those bytes back as an Int32 length followed by
        /// the payload.
        /// </summary>
        public static void WriteResponseRejectGuildInvite(ref byte[] data, ref int offset, ResponseRejectGuildInvite value)
        {
            var serializedData = value.SerializeMessage();
            // data and offset are passed by ref, so after this call the caller's array reference
            // and cursor may both differ. The updated ones must be used for the next write.
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes the element count, then each element in list order; the reader relies on that
        /// count to know how many items follow. A null list fails at values.Count, and an empty
        /// list writes only a four-byte zero count.
        /// </summary>
        public static void WriteListResponseRejectGuildInvite(ref byte[] data, ref int offset, List<ResponseRejectGuildInvite> values)
        {
            // This runs before Array.Copy, which throws if the destination lacks four bytes from
            // offset onward.
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            // GetBytes of an int gives four bytes in the machine's byte order, which matches how
            // the Read methods decode the count with ToInt32.
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteResponseRejectGuildInvite(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Follows the same sequence as the other Read methods: prefix, size check, copy, advance,
        /// then deserialize into a new instance.
        /// </summary>
        public static ResponseRejectGuildInvite ReadResponseRejectGuildInvite(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            ResponseRejectGuildInvite message = new ResponseRejectGuildInvite();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reverses WriteListResponseRejectGuildInvite by reading one count and then that many
        /// length-prefixed items.
        /// </summary>
        public static List<ResponseRejectGuildInvite> ReadListResponseRejectGuildInvite(byte[] data, ref int offset)
        {
            List<ResponseRejectGuildInvite> values = new List<ResponseRejectGuildInvite>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                ResponseRejectGuildInvite value = ReadResponseRejectGuildInvite(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region RequestCreateGuild
        /// <summary>
        /// Leaves all field encoding to the message's own SerializeMessage. This method only adds
        /// the framing done by WriteByteArray and moves offset past it.
        /// </summary>
        public static void WriteRequestCreateGuild(ref byte[] data, ref int offset, RequestCreateGuild value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// The count written here is values.Count at the moment of the call. The list must not
        /// change while the loop runs, or the count and the items written will disagree.
        /// </summary>
        public static void WriteListRequestCreateGuild(ref byte[] data, ref int offset, List<RequestCreateGuild> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            // Each write may replace data through ref, so the loop keeps using the same variable
            // rather than a saved copy of the array.
            foreach (var value in values)
            {
                WriteRequestCreateGuild(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException from ValidateSerializedMessageSize when the prefix is
        /// negative or larger than what remains after it.
        /// </summary>
        public static RequestCreateGuild ReadRequestCreateGuild(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            RequestCreateGuild message = new RequestCreateGuild();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            // Offset is advanced before DeserializeMessage runs, so it already points at the next
            // item even if DeserializeMessage then throws.
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// For two items with payloads of 5 and 3 bytes, this consumes 4 + (4 + 5) + (4 + 3) = 20
        /// bytes and returns a two-element list in written order.
        /// </summary>
        public static List<RequestCreateGuild> ReadListRequestCreateGuild(byte[] data, ref int offset)
        {
            List<RequestCreateGuild> values = new List<RequestCreateGuild>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                RequestCreateGuild value = ReadRequestCreateGuild(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region RequestCheckGuildName
        /// <summary>
        /// Symmetric with ReadRequestCheckGuildName. A buffer written here reads back correctly
        /// only if the reader starts at the same offset this write began at.
        /// </summary>
        public static void WriteRequestCheckGuildName(ref byte[] data, ref int offset, RequestCheckGuildName value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// The output is a count followed by items, with no type marker. The reader must already
        /// know the list holds RequestCheckGuildName values and call the matching Read method.
        /// </summary>
        public static void WriteListRequestCheckGuildName(ref byte[] data, ref int offset, List<RequestCheckGuildName> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteRequestCheckGuildName(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Creates a new instance with its parameterless constructor, then fills it from the copied
        /// bytes. Any fields DeserializeMessage does not set keep their constructor values.
        /// </summary>
        public static RequestCheckGuildName ReadRequestCheckGuildName(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            RequestCheckGuildName message = new RequestCheckGuildName();
            byte[] serializedMessage = new byte[size];
            // The source range offset to offset + size was just validated, so this copy stays
            // inside data.
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Builds the list in the same order as the bytes, which is the order
        /// WriteListRequestCheckGuildName enumerated the source list.
        /// </summary>
        public static List<RequestCheckGuildName> ReadListRequestCheckGuildName(byte[] data, ref int offset)
        {
            List<RequestCheckGuildName> values = new List<RequestCheckGuildName>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                RequestCheckGuildName value = ReadRequestCheckGuildName(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region ResponseCheckGuildName
        /// <summary>
        /// Writes the ResponseCheckGuildName as one framed block. The next value written after it
        /// starts at the updated offset.
        /// </summary>
        public static void WriteResponseCheckGuildName(ref byte[] data, ref int offset, ResponseCheckGuildName value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a count and then the elements through WriteResponseCheckGuildName. A null element
        /// fails when its SerializeMessage is called, after the count and any earlier elements are
        /// already written.
        /// </summary>
        public static void WriteListResponseCheckGuildName(ref byte[] data, ref int offset, List<ResponseCheckGuildName> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteResponseCheckGuildName(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads the Int32 size prefix, validates it, and deserializes exactly that many following
        /// bytes into a new ResponseCheckGuildName.
        /// </summary>
        public static ResponseCheckGuildName ReadResponseCheckGuildName(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            ResponseCheckGuildName message = new ResponseCheckGuildName();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            // DeserializeMessage receives only the copied payload, so it cannot move the shared
            // offset. Its position within data is fully decided by the size prefix.
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Each iteration relies on the previous read leaving offset at the next item's size
        /// prefix. One wrong prefix shifts every later item.
        /// </summary>
        public static List<ResponseCheckGuildName> ReadListResponseCheckGuildName(byte[] data, ref int offset)
        {
            List<ResponseCheckGuildName> values = new List<ResponseCheckGuildName>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                ResponseCheckGuildName value = ReadResponseCheckGuildName(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region RequestCheckGuildTag
        /// <summary>
        /// Frames a RequestCheckGuildTag at offset. How many bytes the offset advances depends on
        /// the serialized length, not on a fixed record size.
        /// </summary>
        public static void WriteRequestCheckGuildTag(ref byte[] data, ref int offset, RequestCheckGuildTag value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes the four-byte count, then each element in order. With three items, the count
        /// field holds 3 and is followed by three framed payloads.
        /// </summary>
        public static void WriteListRequestCheckGuildTag(ref byte[] data, ref int offset, List<RequestCheckGuildTag> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteRequestCheckGuildTag(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// If data ends exactly after a prefix of zero, the check passes. An empty payload is then
        /// deserialized and offset ends at data.Length.
        /// </summary>
        public static RequestCheckGuildTag ReadRequestCheckGuildTag(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            RequestCheckGuildTag message = new RequestCheckGuildTag();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Returns a new list on every call. On a thrown exception no partial list is returned, but
        /// offset has already moved past the items read so far.
        /// </summary>
        public static List<RequestCheckGuildTag> ReadListRequestCheckGuildTag(byte[] data, ref int offset)
        {
            List<RequestCheckGuildTag> values = new List<RequestCheckGuildTag>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                RequestCheckGuildTag value = ReadRequestCheckGuildTag(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region ResponseCheckGuildTag
        /// <summary>
        /// Uses the same framing as every other message in this class, so a ResponseCheckGuildTag
        /// can be placed anywhere in a sequence of mixed Write calls.
        /// </summary>
        public static void WriteResponseCheckGuildTag(ref byte[] data, ref int offset, ResponseCheckGuildTag value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Advancing offset by sizeof(Int32) right after the copy puts the first element directly
        /// behind the count, which is where ReadListResponseCheckGuildTag looks for it.
        /// </summary>
        public static void WriteListResponseCheckGuildTag(ref byte[] data, ref int offset, List<ResponseCheckGuildTag> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteResponseCheckGuildTag(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads a framed ResponseCheckGuildTag. A prefix of -1 or a prefix beyond the remaining
        /// length throws before any array is allocated.
        /// </summary>
        public static ResponseCheckGuildTag ReadResponseCheckGuildTag(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            ResponseCheckGuildTag message = new ResponseCheckGuildTag();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// The loop count comes from the buffer, not from the caller, so the caller cannot ask for
        /// fewer items than were written.
        /// </summary>
        public static List<ResponseCheckGuildTag> ReadListResponseCheckGuildTag(byte[] data, ref int offset)
        {
            List<ResponseCheckGuildTag> values = new List<ResponseCheckGuildTag>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                ResponseCheckGuildTag value = ReadResponseCheckGuildTag(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region ResponseCreateGuild
        /// <summary>
        /// Serializes a ResponseCreateGuild and appends its framed bytes at offset.
        /// </summary>
        public static void WriteResponseCreateGuild(ref byte[] data, ref int offset, ResponseCreateGuild value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes the count first because ReadListResponseCreateGuild reads it before any element.
        /// Writing elements without the count would make the reader take the first size prefix as
        /// the count.
        /// </summary>
        public static void WriteListResponseCreateGuild(ref byte[] data, ref int offset, List<ResponseCreateGuild> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteResponseCreateGuild(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Moves offset forward by four plus the payload size. A 12-byte payload at offset 0 leaves
        /// offset at 16.
        /// </summary>
        public static ResponseCreateGuild ReadResponseCreateGuild(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            ResponseCreateGuild message = new ResponseCreateGuild();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads back the sequence WriteListResponseCreateGuild produced: a count, then that many
        /// framed ResponseCreateGuild values.
        /// </summary>
        public static List<ResponseCreateGuild> ReadListResponseCreateGuild(byte[] data, ref int offset)
        {
            List<ResponseCreateGuild> values = new List<ResponseCreateGuild>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                ResponseCreateGuild value = ReadResponseCreateGuild(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region RequestPromoteGuildMember
        /// <summary>
        /// Frames a RequestPromoteGuildMember. Offset moves past the data WriteByteArray writes,
        /// whose layout must match the size-then-payload form the reader expects.
        /// </summary>
        public static void WriteRequestPromoteGuildMember(ref byte[] data, ref int offset, RequestPromoteGuildMember value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a count and then each element. An empty list still writes four bytes, so the
        /// reader sees a count of 0 rather than running past the end.
        /// </summary>
        public static void WriteListRequestPromoteGuildMember(ref byte[] data, ref int offset, List<RequestPromoteGuildMember> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteRequestPromoteGuildMember(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads a RequestPromoteGuildMember. The allocation is sized from the validated prefix, so
        /// it can never exceed the bytes left in data.
        /// </summary>
        public static RequestPromoteGuildMember ReadRequestPromoteGuildMember(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            RequestPromoteGuildMember message = new RequestPromoteGuildMember();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads a count and then that many RequestPromoteGuildMember items, all sharing the one
        /// offset cursor.
        /// </summary>
        public static List<RequestPromoteGuildMember> ReadListRequestPromoteGuildMember(byte[] data, ref int offset)
        {
            List<RequestPromoteGuildMember> values = new List<RequestPromoteGuildMember>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                RequestPromoteGuildMember value = ReadRequestPromoteGuildMember(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region ResponsePromoteGuildMember
        /// <summary>
        /// Appends a framed ResponsePromoteGuildMember at offset.
        /// </summary>
        public static void WriteResponsePromoteGuildMember(ref byte[] data, ref int offset, ResponsePromoteGuildMember value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes the list as a count followed by framed elements, in enumeration order.
        /// </summary>
        public static void WriteListResponsePromoteGuildMember(ref byte[] data, ref int offset, List<ResponsePromoteGuildMember> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteResponsePromoteGuildMember(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Follows the same read path as the other message types. Only the instance type and the
        /// type's own DeserializeMessage differ.
        /// </summary>
        public static ResponsePromoteGuildMember ReadResponsePromoteGuildMember(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            ResponsePromoteGuildMember message = new ResponsePromoteGuildMember();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// A count of 0 returns an empty list and advances offset by exactly four bytes.
        /// </summary>
        public static List<ResponsePromoteGuildMember> ReadListResponsePromoteGuildMember(byte[] data, ref int offset)
        {
            List<ResponsePromoteGuildMember> values = new List<ResponsePromoteGuildMember>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                ResponsePromoteGuildMember value = ReadResponsePromoteGuildMember(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region RequestDemoteGuildMember
        /// <summary>
        /// Appends a framed RequestDemoteGuildMember at offset.
        /// </summary>
        public static void WriteRequestDemoteGuildMember(ref byte[] data, ref int offset, RequestDemoteGuildMember value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a four-byte count and then each RequestDemoteGuildMember in order.
        /// </summary>
        public static void WriteListRequestDemoteGuildMember(ref byte[] data, ref int offset, List<RequestDemoteGuildMember> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteRequestDemoteGuildMember(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one framed RequestDemoteGuildMember and moves offset past it.
        /// </summary>
        public static RequestDemoteGuildMember ReadRequestDemoteGuildMember(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            RequestDemoteGuildMember message = new RequestDemoteGuildMember();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads back what WriteListRequestDemoteGuildMember wrote, in the same order.
        /// </summary>
        public static List<RequestDemoteGuildMember> ReadListRequestDemoteGuildMember(byte[] data, ref int offset)
        {
            List<RequestDemoteGuildMember> values = new List<RequestDemoteGuildMember>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                RequestDemoteGuildMember value = ReadRequestDemoteGuildMember(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region ResponseDemoteGuildMember
        /// <summary>
        /// Appends a framed ResponseDemoteGuildMember at offset.
        /// </summary>
        public static void WriteResponseDemoteGuildMember(ref byte[] data, ref int offset, ResponseDemoteGuildMember value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a four-byte count followed by framed ResponseDemoteGuildMember values.
        /// </summary>
        public static void WriteListResponseDemoteGuildMember(ref byte[] data, ref int offset, List<ResponseDemoteGuildMember> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteResponseDemoteGuildMember(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one framed ResponseDemoteGuildMember. Validation happens before the copy, so
        /// Array.Copy never reads past data.
        /// </summary>
        public static ResponseDemoteGuildMember ReadResponseDemoteGuildMember(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            ResponseDemoteGuildMember message = new ResponseDemoteGuildMember();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// The returned list holds one new instance per item read, none shared with another list.
        /// </summary>
        public static List<ResponseDemoteGuildMember> ReadListResponseDemoteGuildMember(byte[] data, ref int offset)
        {
            List<ResponseDemoteGuildMember> values = new List<ResponseDemoteGuildMember>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                ResponseDemoteGuildMember value = ReadResponseDemoteGuildMember(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region RequestApplyToGuild
        /// <summary>
        /// Appends a framed RequestApplyToGuild at offset.
        /// </summary>
        public static void WriteRequestApplyToGuild(ref byte[] data, ref int offset, RequestApplyToGuild value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a count followed by framed RequestApplyToGuild values.
        /// </summary>
        public static void WriteListRequestApplyToGuild(ref byte[] data, ref int offset, List<RequestApplyToGuild> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteRequestApplyToGuild(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads a framed RequestApplyToGuild into a new instance built from exactly size bytes.
        /// </summary>
        public static RequestApplyToGuild ReadRequestApplyToGuild(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            RequestApplyToGuild message = new RequestApplyToGuild();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads a count, then that many framed RequestApplyToGuild values.
        /// </summary>
        public static List<RequestApplyToGuild> ReadListRequestApplyToGuild(byte[] data, ref int offset)
        {
            List<RequestApplyToGuild> values = new List<RequestApplyToGuild>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                RequestApplyToGuild value = ReadRequestApplyToGuild(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region ResponseApplyToGuild
        /// <summary>
        /// Appends a framed ResponseApplyToGuild at offset.
        /// </summary>
        public static void WriteResponseApplyToGuild(ref byte[] data, ref int offset, ResponseApplyToGuild value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a count and the ResponseApplyToGuild elements, advancing offset across all of
        /// them.
        /// </summary>
        public static void WriteListResponseApplyToGuild(ref byte[] data, ref int offset, List<ResponseApplyToGuild> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteResponseApplyToGuild(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one framed ResponseApplyToGuild. Offset ends four plus size bytes past where it
        /// began.
        /// </summary>
        public static ResponseApplyToGuild ReadResponseApplyToGuild(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            ResponseApplyToGuild message = new ResponseApplyToGuild();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads a count, then that many framed ResponseApplyToGuild values.
        /// </summary>
        public static List<ResponseApplyToGuild> ReadListResponseApplyToGuild(byte[] data, ref int offset)
        {
            List<ResponseApplyToGuild> values = new List<ResponseApplyToGuild>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                ResponseApplyToGuild value = ReadResponseApplyToGuild(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region GuildApplication
        /// <summary>
        /// GuildApplication is framed exactly like the request and response messages, so it can
        /// also appear as a list element through WriteListGuildApplication.
        /// </summary>
        public static void WriteGuildApplication(ref byte[] data, ref int offset, GuildApplication value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a count followed by framed GuildApplication values.
        /// </summary>
        public static void WriteListGuildApplication(ref byte[] data, ref int offset, List<GuildApplication> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteGuildApplication(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one framed GuildApplication into a new instance.
        /// </summary>
        public static GuildApplication ReadGuildApplication(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            GuildApplication message = new GuildApplication();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads a count, then that many framed GuildApplication values.
        /// </summary>
        public static List<GuildApplication> ReadListGuildApplication(byte[] data, ref int offset)
        {
            List<GuildApplication> values = new List<GuildApplication>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                GuildApplication value = ReadGuildApplication(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region RequestGetApplicationsForGuild
        /// <summary>
        /// Appends a framed RequestGetApplicationsForGuild at offset.
        /// </summary>
        public static void WriteRequestGetApplicationsForGuild(ref byte[] data, ref int offset, RequestGetApplicationsForGuild value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a count followed by framed RequestGetApplicationsForGuild values.
        /// </summary>
        public static void WriteListRequestGetApplicationsForGuild(ref byte[] data, ref int offset, List<RequestGetApplicationsForGuild> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteRequestGetApplicationsForGuild(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one framed RequestGetApplicationsForGuild and moves offset past it.
        /// </summary>
        public static RequestGetApplicationsForGuild ReadRequestGetApplicationsForGuild(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            RequestGetApplicationsForGuild message = new RequestGetApplicationsForGuild();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads a count, then that many framed RequestGetApplicationsForGuild values.
        /// </summary>
        public static List<RequestGetApplicationsForGuild> ReadListRequestGetApplicationsForGuild(byte[] data, ref int offset)
        {
            List<RequestGetApplicationsForGuild> values = new List<RequestGetApplicationsForGuild>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                RequestGetApplicationsForGuild value = ReadRequestGetApplicationsForGuild(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region ResponseGetApplicationsForGuild
        /// <summary>
        /// Appends a framed ResponseGetApplicationsForGuild at offset. Its payload length comes
        /// from the message's own SerializeMessage output.
        /// </summary>
        public static void WriteResponseGetApplicationsForGuild(ref byte[] data, ref int offset, ResponseGetApplicationsForGuild value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a count followed by framed ResponseGetApplicationsForGuild values.
        /// </summary>
        public static void WriteListResponseGetApplicationsForGuild(ref byte[] data, ref int offset, List<ResponseGetApplicationsForGuild> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteResponseGetApplicationsForGuild(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one framed ResponseGetApplicationsForGuild. The whole payload, however large, is
        /// copied once into its own array.
        /// </summary>
        public static ResponseGetApplicationsForGuild ReadResponseGetApplicationsForGuild(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            ResponseGetApplicationsForGuild message = new ResponseGetApplicationsForGuild();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads a count, then that many framed ResponseGetApplicationsForGuild values.
        /// </summary>
        public static List<ResponseGetApplicationsForGuild> ReadListResponseGetApplicationsForGuild(byte[] data, ref int offset)
        {
            List<ResponseGetApplicationsForGuild> values = new List<ResponseGetApplicationsForGuild>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                ResponseGetApplicationsForGuild value = ReadResponseGetApplicationsForGuild(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region GuildInvite
        /// <summary>
        /// Appends a framed GuildInvite at offset.
        /// </summary>
        public static void WriteGuildInvite(ref byte[] data, ref int offset, GuildInvite value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a count followed by framed GuildInvite values.
        /// </summary>
        public static void WriteListGuildInvite(ref byte[] data, ref int offset, List<GuildInvite> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteGuildInvite(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one framed GuildInvite into a new instance.
        /// </summary>
        public static GuildInvite ReadGuildInvite(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            GuildInvite message = new GuildInvite();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads a count, then that many framed GuildInvite values.
        /// </summary>
        public static List<GuildInvite> ReadListGuildInvite(byte[] data, ref int offset)
        {
            List<GuildInvite> values = new List<GuildInvite>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                GuildInvite value = ReadGuildInvite(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        #region RequestGetGuildInvitesForGuild
        /// <summary>
        /// Appends a framed RequestGetGuildInvitesForGuild at offset.
        /// </summary>
        public static void WriteRequestGetGuildInvitesForGuild(ref byte[] data, ref int offset, RequestGetGuildInvitesForGuild value)
        {
            var serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a count followed by framed RequestGetGuildInvitesForGuild values.
        /// </summary>
        public static void WriteListRequestGetGuildInvitesForGuild(ref byte[] data, ref int offset, List<RequestGetGuildInvitesForGuild> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
            offset += sizeof(Int32);
            foreach (var value in values)
            {
                WriteRequestGetGuildInvitesForGuild(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one framed RequestGetGuildInvitesForGuild and moves offset past it.
        /// </summary>
        public static RequestGetGuildInvitesForGuild ReadRequestGetGuildInvitesForGuild(byte[] data, ref int offset)
        {
            int size = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            ValidateSerializedMessageSize(data, offset, size);
            RequestGetGuildInvitesForGuild message = new RequestGetGuildInvitesForGuild();
            byte[] serializedMessage = new byte[size];
            Array.Copy(data, offset, serializedMessage, 0, size);
            offset += size;
            message.DeserializeMessage(serializedMessage);
            return message;
        }

        /// <summary>
        /// Reads a count, then that many framed RequestGetGuildInvitesForGuild values.
        /// </summary>
        public static List<RequestGetGuildInvitesForGuild> ReadListRequestGetGuildInvitesForGuild(byte[] data, ref int offset)
        {
            List<RequestGetGuildInvitesForGuild> values = new List<RequestGetGuildInvitesForGuild>();
            int count = BitConverter.ToInt32(data, offset);
            offset += sizeof(Int32);
            for (int i = 0; i < count; ++i)
            {
                RequestGetGuildInvitesForGuild value = ReadRequestGetGuildInvitesForGuild(data, ref offset);
                values.Add(value);
            }
            return values;
        }
        #endregion

        /// <summary>
        /// Shared by every Read method in this file. It throws ArgumentOutOfRangeException unless
        /// size bytes fit between offset and the end of data, and it changes nothing otherwise.
        /// </summary>
        private static void ValidateSerializedMessageSize(byte[] data, int offset, int size)
        {
            // Comparing size with data.Length - offset, instead of offset + size with data.Length,
            // keeps the test free of int overflow. The earlier offset checks keep that difference
            // between zero and data.Length. For example, with data.Length 20 and offset 8, sizes
            // up to 12 pass and 13 throws.
            if (size < 0 || offset < 0 || offset > data.Length || size > data.Length - offset)
            {
                // The exception names the size parameter even when one of the offset tests is what
                // failed.
                throw new ArgumentOutOfRangeException("size");
            }
        }
    }
}
