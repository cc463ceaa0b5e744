/*
 * Converts friend, presence and guild message objects, alone or in lists, to and from one flat
 * byte array that every call walks with a shared ref offset. Each single-item reader reads a
 * four-byte Int32 length and checks it with CheckLengthInRange. It then copies that slice into its
 * own buffer and lets the type's DeserializeMessage fill a new instance. Each single-item writer
 * calls SerializeMessage and hands the bytes to WriteByteArray. List methods put a four-byte
 * element count first and then call the single-item method once per element. Every call leaves
 * offset just past what it used, so the next call must start from that updated offset.
 */
using System.Collections.Generic;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    {
        #region Array Serializers

        /// <summary>
        /// Reads an Int32 element count, then calls ReadResponseCreateFriendRequestByAccountSUID
        /// that many times, each call starting where the previous one stopped, so the list keeps
        /// the order of the bytes.
        /// </summary>
        public static List<ResponseCreateFriendRequestByAccountSUID> ReadListResponseCreateFriendRequestByAccountSUID(byte[] data, ref int offset)
        {
            List<ResponseCreateFriendRequestByAccountSUID> list = new List<ResponseCreateFriendRequestByAccountSUID>();
            // The count is used as a bare loop bound. Zero or a negative value skips the loop and
            // returns an empty list with offset moved only 4 bytes. BitConverter.ToInt32 throws if
            // fewer than four bytes remain at offset.
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ResponseCreateFriendRequestByAccountSUID value = ReadResponseCreateFriendRequestByAccountSUID(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Serializes the whole message before WriteByteArray touches data, so an exception in
        /// SerializeMessage leaves data and offset unchanged. data is passed on by ref, so any
        /// array the helper assigns is what the caller ends up holding.
        /// </summary>
        public static void WriteRequestDeleteFriend(ref byte[] data, ref int offset, RequestDeleteFriend value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Block layout is a 4-byte count followed by each element in list order. Two elements give
        /// a count of 2 in BitConverter's platform byte order, then the two serialized entries back
        /// to back.
        /// </summary>
        public static void WriteListRequestDeleteFriend(ref byte[] data, ref int offset, List<RequestDeleteFriend> values)
        {
            // Runs before the copy so the four count bytes have room; Array.Copy throws if the
            // target range runs past the end of data.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            // values.Count is read here, so a null list throws before anything is written. An
            // empty list writes a count of 0 and no elements.
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            // Every element call shares the same ref data and ref offset, so entries land one
            // after another with no gap between them.
            foreach (var value in values)
            {
                WriteRequestDeleteFriend(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Expects a 4-byte Int32 length followed by exactly that many payload bytes, and leaves
        /// offset just past the payload. With offset 10 and length 6, the payload spans 14..19 and
        /// offset ends at 20.
        /// </summary>
        public static RequestDeleteFriend ReadRequestDeleteFriend(byte[] data, ref int offset)
        {
            // The prefix is decoded by BitConverter in the running platform's byte order, so
            // writer and reader must run with the same endianness.
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            // A negative length, or one that runs past the end of data, is rejected before the
            // buffer is allocated, so a bad prefix cannot trigger a huge allocation.
            CheckLengthInRange(data, offset, length);
            RequestDeleteFriend value = new RequestDeleteFriend();
            // The payload gets its own array so DeserializeMessage sees the message starting at
            // index 0 and never sees the bytes of the next entry.
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            // Offset advances before DeserializeMessage runs. If deserialization throws, the
            // caller's offset already points past this entry.
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Reads the count, then one ReadRequestDeleteFriend per element. An exception from any
        /// element ends the call, and no partial list is returned.
        /// </summary>
        public static List<RequestDeleteFriend> ReadListRequestDeleteFriend(byte[] data, ref int offset)
        {
            List<RequestDeleteFriend> list = new List<RequestDeleteFriend>();
            // Each element is still range-checked on its own. A count larger than the entries
            // actually present ends in an exception rather than a read past the end of data.
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                RequestDeleteFriend value = ReadRequestDeleteFriend(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// ReadResponseDeleteFriend expects an Int32 length before the payload. Round-tripping
        /// therefore depends on WriteByteArray laying out the bytes the same way.
        /// </summary>
        public static void WriteResponseDeleteFriend(ref byte[] data, ref int offset, ResponseDeleteFriend value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// The count comes from values.Count at call time. Changing the list during the foreach
        /// makes the List&lt;T&gt; enumerator throw InvalidOperationException, which leaves a count
        /// that no longer matches what was written.
        /// </summary>
        public static void WriteListResponseDeleteFriend(ref byte[] data, ref int offset, List<ResponseDeleteFriend> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteResponseDeleteFriend(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Worked case: data of 30 bytes, offset 20, prefix 6. Offset becomes 24, the check passes
        /// because 6 &lt;= 30 - 24, the payload is 24..29, and offset ends at 30, the end of data.
        /// </summary>
        public static ResponseDeleteFriend ReadResponseDeleteFriend(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            // With the numbers above, a prefix of 7 would exceed the 6 bytes left and raise
            // ArgumentOutOfRangeException naming "length".
            CheckLengthInRange(data, offset, length);
            ResponseDeleteFriend value = new ResponseDeleteFriend();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Returns a new list on each call. For a count of 3 it makes three
        /// ReadResponseDeleteFriend calls, and offset ends after the third payload.
        /// </summary>
        public static List<ResponseDeleteFriend> ReadListResponseDeleteFriend(byte[] data, ref int offset)
        {
            List<ResponseDeleteFriend> list = new List<ResponseDeleteFriend>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ResponseDeleteFriend value = ReadResponseDeleteFriend(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one accept request. Only SerializeMessage decides the payload bytes; this method
        /// adds nothing around them itself.
        /// </summary>
        public static void WriteRequestAcceptFriendRequest(ref byte[] data, ref int offset, RequestAcceptFriendRequest value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Empty input writes four zero bytes at offset and advances it by 4.
        /// ReadListRequestAcceptFriendRequest then returns an empty list from those bytes.
        /// </summary>
        public static void WriteListRequestAcceptFriendRequest(ref byte[] data, ref int offset, List<RequestAcceptFriendRequest> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteRequestAcceptFriendRequest(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// A zero prefix is accepted: the check passes, a zero-length buffer goes to
        /// DeserializeMessage, and offset moves only by the 4 prefix bytes.
        /// </summary>
        public static RequestAcceptFriendRequest ReadRequestAcceptFriendRequest(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            RequestAcceptFriendRequest value = new RequestAcceptFriendRequest();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Entries must be read strictly in sequence, because each entry's start depends on the
        /// length prefix of the one before it. No index allows a jump to element i.
        /// </summary>
        public static List<RequestAcceptFriendRequest> ReadListRequestAcceptFriendRequest(byte[] data, ref int offset)
        {
            List<RequestAcceptFriendRequest> list = new List<RequestAcceptFriendRequest>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                RequestAcceptFriendRequest value = ReadRequestAcceptFriendRequest(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Because WriteByteArray receives data by ref, the array may be a different instance after
        /// this call. Callers must keep using their ref variable rather than a reference taken
        /// earlier.
        /// </summary>
        public static void WriteResponseAcceptFriendRequest(ref byte[] data, ref int offset, ResponseAcceptFriendRequest value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Three responses are written as one count of 3 followed by their serialized forms in list
        /// order. ReadListResponseAcceptFriendRequest gives them back in that same order.
        /// </summary>
        public static void WriteListResponseAcceptFriendRequest(ref byte[] data, ref int offset, List<ResponseAcceptFriendRequest> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteResponseAcceptFriendRequest(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Each call builds a fresh ResponseAcceptFriendRequest with its parameterless constructor
        /// and fills it only through DeserializeMessage. No instance is reused between reads.
        /// </summary>
        public static ResponseAcceptFriendRequest ReadResponseAcceptFriendRequest(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            // Runs after offset has moved past the prefix, so the range is measured from the first
            // payload byte, not from the prefix.
            CheckLengthInRange(data, offset, length);
            ResponseAcceptFriendRequest value = new ResponseAcceptFriendRequest();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Reads a list of accept responses that the list writer above produced, assuming the
        /// reader starts at the same offset where that writer began.
        /// </summary>
        public static List<ResponseAcceptFriendRequest> ReadListResponseAcceptFriendRequest(byte[] data, ref int offset)
        {
            List<ResponseAcceptFriendRequest> list = new List<ResponseAcceptFriendRequest>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ResponseAcceptFriendRequest value = ReadResponseAcceptFriendRequest(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Serializes one deny request and appends it through WriteByteArray. The offset change is
        /// whatever that helper applies through the shared ref.
        /// </summary>
        public static void WriteRequestDenyFriendRequest(ref byte[] data, ref int offset, RequestDenyFriendRequest value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Count first, then elements: the count must already be in place before any element,
        /// because the reader needs it to know how many length-prefixed entries follow.
        /// </summary>
        public static void WriteListRequestDenyFriendRequest(ref byte[] data, ref int offset, List<RequestDenyFriendRequest> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteRequestDenyFriendRequest(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Offset moves by 4 + length on success. With a prefix of 12 read at offset 0, the next
        /// entry starts at 16.
        /// </summary>
        public static RequestDenyFriendRequest ReadRequestDenyFriendRequest(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            // A prefix taken from the wrong position, for example after a misaligned offset,
            // usually fails here instead of producing an object from unrelated bytes.
            CheckLengthInRange(data, offset, length);
            RequestDenyFriendRequest value = new RequestDenyFriendRequest();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Each loop pass calls ReadRequestDenyFriendRequest, which moves offset. The loop holds no
        /// position of its own beyond that shared ref.
        /// </summary>
        public static List<RequestDenyFriendRequest> ReadListRequestDenyFriendRequest(byte[] data, ref int offset)
        {
            List<RequestDenyFriendRequest> list = new List<RequestDenyFriendRequest>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                RequestDenyFriendRequest value = ReadRequestDenyFriendRequest(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one deny response with the same serialize-then-append steps as every single-item
        /// writer in this class.
        /// </summary>
        public static void WriteResponseDenyFriendRequest(ref byte[] data, ref int offset, ResponseDenyFriendRequest value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// A list of one still carries the 4-byte count, so it takes 4 bytes more than a single
        /// WriteResponseDenyFriendRequest call.
        /// </summary>
        public static void WriteListResponseDenyFriendRequest(ref byte[] data, ref int offset, List<ResponseDenyFriendRequest> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteResponseDenyFriendRequest(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// A message whose payload is shorter than DeserializeMessage needs is left to that method
        /// to handle. The range check here only ensures the slice lies inside data.
        /// </summary>
        public static ResponseDenyFriendRequest ReadResponseDenyFriendRequest(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            ResponseDenyFriendRequest value = new ResponseDenyFriendRequest();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// The count is read with ToInt32 at the current offset, so a list block cannot be read by
        /// the single-item reader or the other way round. The first four bytes mean different
        /// things in each.
        /// </summary>
        public static List<ResponseDenyFriendRequest> ReadListResponseDenyFriendRequest(byte[] data, ref int offset)
        {
            List<ResponseDenyFriendRequest> list = new List<ResponseDenyFriendRequest>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ResponseDenyFriendRequest value = ReadResponseDenyFriendRequest(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one get-friend-requests message. The object itself is unchanged here apart from
        /// whatever SerializeMessage does.
        /// </summary>
        public static void WriteRequestGetFriendRequests(ref byte[] data, ref int offset, RequestGetFriendRequests value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writing a list of 0 and reading it back consumes exactly 4 bytes in each direction,
        /// which keeps the offsets of any fields that follow in line.
        /// </summary>
        public static void WriteListRequestGetFriendRequests(ref byte[] data, ref int offset, List<RequestGetFriendRequests> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteRequestGetFriendRequests(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Copies out length bytes with Array.Copy. The earlier range check is what keeps this copy
        /// from throwing for a prefix that overruns data.
        /// </summary>
        public static RequestGetFriendRequests ReadRequestGetFriendRequests(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            RequestGetFriendRequests value = new RequestGetFriendRequests();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// For a negative count, such as one from corrupted bytes, the list comes back empty and no
        /// elements are consumed, so later reads start right after the count.
        /// </summary>
        public static List<RequestGetFriendRequests> ReadListRequestGetFriendRequests(byte[] data, ref int offset)
        {
            List<RequestGetFriendRequests> list = new List<RequestGetFriendRequests>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                RequestGetFriendRequests value = ReadRequestGetFriendRequests(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one get-friend-requests response. The helper is called even for an empty
        /// serialized array, so a zero-length message still takes a slot in the stream.
        /// </summary>
        public static void WriteResponseGetFriendRequests(ref byte[] data, ref int offset, ResponseGetFriendRequests value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Element order on the wire is the list's index order; nothing is sorted or deduplicated,
        /// so duplicate entries are written twice.
        /// </summary>
        public static void WriteListResponseGetFriendRequests(ref byte[] data, ref int offset, List<ResponseGetFriendRequests> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteResponseGetFriendRequests(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one response and leaves offset at the first byte after it, ready for the next
        /// field of the enclosing message.
        /// </summary>
        public static ResponseGetFriendRequests ReadResponseGetFriendRequests(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            ResponseGetFriendRequests value = new ResponseGetFriendRequests();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Reading a list block leaves offset after the last element, so the caller can go straight
        /// on to the next value in the same array.
        /// </summary>
        public static List<ResponseGetFriendRequests> ReadListResponseGetFriendRequests(byte[] data, ref int offset)
        {
            List<ResponseGetFriendRequests> list = new List<ResponseGetFriendRequests>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ResponseGetFriendRequests value = ReadResponseGetFriendRequests(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Serializes one get-friends request. Writing the same value twice produces two
        /// independent entries.
        /// </summary>
        public static void WriteRequestGetFriends(ref byte[] data, ref int offset, RequestGetFriends value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Count bytes come from BitConverter.GetBytes(int), which always yields four bytes,
        /// matching the fixed offset += 4 step.
        /// </summary>
        public static void WriteListRequestGetFriends(ref byte[] data, ref int offset, List<RequestGetFriends> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteRequestGetFriends(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Fresh RequestGetFriends per call. Field values come only from the copied payload, and
        /// nothing from earlier reads carries over.
        /// </summary>
        public static RequestGetFriends ReadRequestGetFriends(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            RequestGetFriends value = new RequestGetFriends();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// If an element's prefix is in range but its payload is malformed, the exception comes
        /// from DeserializeMessage partway through the loop.
        /// </summary>
        public static List<RequestGetFriends> ReadListRequestGetFriends(byte[] data, ref int offset)
        {
            List<RequestGetFriends> list = new List<RequestGetFriends>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                RequestGetFriends value = ReadRequestGetFriends(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one get-friends response. Its size on the wire is set entirely by
        /// SerializeMessage, with no limit checked here.
        /// </summary>
        public static void WriteResponseGetFriends(ref byte[] data, ref int offset, ResponseGetFriends value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// The block needs 4 bytes for the count plus whatever WriteByteArray uses per element, and
        /// the array must be able to hold all of it.
        /// </summary>
        public static void WriteListResponseGetFriends(ref byte[] data, ref int offset, List<ResponseGetFriends> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteResponseGetFriends(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Example: a response of 40 serialized bytes with its prefix at offset 100 is read from
        /// 104..143, and offset ends at 144.
        /// </summary>
        public static ResponseGetFriends ReadResponseGetFriends(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            ResponseGetFriends value = new ResponseGetFriends();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Returns the list even when count is 0. The caller never receives null from this method.
        /// </summary>
        public static List<ResponseGetFriends> ReadListResponseGetFriends(byte[] data, ref int offset)
        {
            List<ResponseGetFriends> list = new List<ResponseGetFriends>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ResponseGetFriends value = ReadResponseGetFriends(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one friend-request-received message by serializing it whole and passing the bytes
        /// on.
        /// </summary>
        public static void WriteFriendRequestReceived(ref byte[] data, ref int offset, FriendRequestReceived value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Each element write goes through WriteFriendRequestReceived, so any change to the
        /// single-item layout also changes every list entry.
        /// </summary>
        public static void WriteListFriendRequestReceived(ref byte[] data, ref int offset, List<FriendRequestReceived> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteFriendRequestReceived(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// The check uses data.Length, not a separate end marker. A message may therefore run up to
        /// the last byte of the array, but never beyond it.
        /// </summary>
        public static FriendRequestReceived ReadFriendRequestReceived(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            FriendRequestReceived value = new FriendRequestReceived();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Elements are read one by one with their own prefixes; the count gives no total byte size
        /// for the block.
        /// </summary>
        public static List<FriendRequestReceived> ReadListFriendRequestReceived(byte[] data, ref int offset)
        {
            List<FriendRequestReceived> list = new List<FriendRequestReceived>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                FriendRequestReceived value = ReadFriendRequestReceived(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one friend-request-accepted message. The value's SerializeMessage supplies the
        /// bytes.
        /// </summary>
        public static void WriteFriendRequestAccepted(ref byte[] data, ref int offset, FriendRequestAccepted value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// A null element in values reaches value.SerializeMessage in the single-item writer and
        /// throws there. The count has already been written by then.
        /// </summary>
        public static void WriteListFriendRequestAccepted(ref byte[] data, ref int offset, List<FriendRequestAccepted> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteFriendRequestAccepted(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one friend-request-accepted message, moving offset by 4 plus its prefix length.
        /// </summary>
        public static FriendRequestAccepted ReadFriendRequestAccepted(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            FriendRequestAccepted value = new FriendRequestAccepted();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Builds the list in wire order. For count 2, element 0 is the entry right after the count
        /// and element 1 follows it.
        /// </summary>
        public static List<FriendRequestAccepted> ReadListFriendRequestAccepted(byte[] data, ref int offset)
        {
            List<FriendRequestAccepted> list = new List<FriendRequestAccepted>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                FriendRequestAccepted value = ReadFriendRequestAccepted(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one friend-removed message through the shared serialize-and-append steps.
        /// </summary>
        public static void WriteFriendRemoved(ref byte[] data, ref int offset, FriendRemoved value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// The count is written at the current offset, and the elements then follow where offset
        /// has moved to, not at any fixed position.
        /// </summary>
        public static void WriteListFriendRemoved(ref byte[] data, ref int offset, List<FriendRemoved> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteFriendRemoved(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// The prefix and payload must lie in the same array. A message split across two buffers
        /// fails the range check.
        /// </summary>
        public static FriendRemoved ReadFriendRemoved(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            FriendRemoved value = new FriendRemoved();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Offset after success equals the start + 4 + the sum of (4 + each prefix length).
        /// </summary>
        public static List<FriendRemoved> ReadListFriendRemoved(byte[] data, ref int offset)
        {
            List<FriendRemoved> list = new List<FriendRemoved>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                FriendRemoved value = ReadFriendRemoved(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one friend-presence-changed message. The bytes written are exactly what
        /// SerializeMessage returned.
        /// </summary>
        public static void WriteFriendPresenceChanged(ref byte[] data, ref int offset, FriendPresenceChanged value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes a count of values.Count, then each presence change in order. The reader depends
        /// on that count matching the number of entries that follow.
        /// </summary>
        public static void WriteListFriendPresenceChanged(ref byte[] data, ref int offset, List<FriendPresenceChanged> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteFriendPresenceChanged(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one presence change. If data is null, BitConverter.ToInt32 throws before offset
        /// moves.
        /// </summary>
        public static FriendPresenceChanged ReadFriendPresenceChanged(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            FriendPresenceChanged value = new FriendPresenceChanged();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Produces one FriendPresenceChanged per counted entry, each deserialized from its own
        /// copied slice.
        /// </summary>
        public static List<FriendPresenceChanged> ReadListFriendPresenceChanged(byte[] data, ref int offset)
        {
            List<FriendPresenceChanged> list = new List<FriendPresenceChanged>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                FriendPresenceChanged value = ReadFriendPresenceChanged(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one push-friend-update message by the same serialize-then-append steps.
        /// </summary>
        public static void WritePushFriendUpdate(ref byte[] data, ref int offset, PushFriendUpdate value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Nesting is possible: a serialized element may itself contain lists, and this block only
        /// sees those as opaque bytes inside each entry.
        /// </summary>
        public static void WriteListPushFriendUpdate(ref byte[] data, ref int offset, List<PushFriendUpdate> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WritePushFriendUpdate(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// The payload is opaque here. Only DeserializeMessage interprets the bytes inside the
        /// length-prefixed slice.
        /// </summary>
        public static PushFriendUpdate ReadPushFriendUpdate(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            PushFriendUpdate value = new PushFriendUpdate();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Reads the counted list of push updates and returns them in the order they were written.
        /// </summary>
        public static List<PushFriendUpdate> ReadListPushFriendUpdate(byte[] data, ref int offset)
        {
            List<PushFriendUpdate> list = new List<PushFriendUpdate>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                PushFriendUpdate value = ReadPushFriendUpdate(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one guild-presence-changed message.
        /// </summary>
        public static void WriteGuildPresenceChanged(ref byte[] data, ref int offset, GuildPresenceChanged value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Uses the same count-then-elements layout as the friend lists above, so the guild entries
        /// can be mixed into the same byte stream.
        /// </summary>
        public static void WriteListGuildPresenceChanged(ref byte[] data, ref int offset, List<GuildPresenceChanged> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteGuildPresenceChanged(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one guild-presence-changed message. A prefix equal to the bytes left is accepted
        /// and ends exactly at data.Length.
        /// </summary>
        public static GuildPresenceChanged ReadGuildPresenceChanged(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            GuildPresenceChanged value = new GuildPresenceChanged();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Loop count and element reads follow the same rules as the other list readers: an
        /// unchecked count, with every element checked.
        /// </summary>
        public static List<GuildPresenceChanged> ReadListGuildPresenceChanged(byte[] data, ref int offset)
        {
            List<GuildPresenceChanged> list = new List<GuildPresenceChanged>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                GuildPresenceChanged value = ReadGuildPresenceChanged(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one reject-guild-application request.
        /// </summary>
        public static void WriteRequestRejectGuildApplication(ref byte[] data, ref int offset, RequestRejectGuildApplication value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// The count is copied at offset before any element, and offset has moved by 4 before the
        /// first element is written.
        /// </summary>
        public static void WriteListRequestRejectGuildApplication(ref byte[] data, ref int offset, List<RequestRejectGuildApplication> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteRequestRejectGuildApplication(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one reject-guild-application request from a length-prefixed slice.
        /// </summary>
        public static RequestRejectGuildApplication ReadRequestRejectGuildApplication(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            RequestRejectGuildApplication value = new RequestRejectGuildApplication();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Returns a new list holding each request in wire order.
        /// </summary>
        public static List<RequestRejectGuildApplication> ReadListRequestRejectGuildApplication(byte[] data, ref int offset)
        {
            List<RequestRejectGuildApplication> list = new List<RequestRejectGuildApplication>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                RequestRejectGuildApplication value = ReadRequestRejectGuildApplication(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one reject-guild-application response.
        /// </summary>
        public static void WriteResponseRejectGuildApplication(ref byte[] data, ref int offset, ResponseRejectGuildApplication value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes the response list as a count followed by each serialized response.
        /// </summary>
        public static void WriteListResponseRejectGuildApplication(ref byte[] data, ref int offset, List<ResponseRejectGuildApplication> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteResponseRejectGuildApplication(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Reads one response. The slice ends at offset + 4 + length, and offset is set to exactly
        /// that point.
        /// </summary>
        public static ResponseRejectGuildApplication ReadResponseRejectGuildApplication(byte[] data, ref int offset)
        {
            int length = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            CheckLengthInRange(data, offset, length);
            ResponseRejectGuildApplication value = new ResponseRejectGuildApplication();
            byte[] serializedData = new byte[length];
            System.Array.Copy(data, offset, serializedData, 0, length);
            offset += length;
            value.DeserializeMessage(serializedData);
            return value;
        }

        /// <summary>
        /// Consumes count entries. A count of 1 behaves like ReadResponseRejectGuildApplication
        /// apart from the extra 4 count bytes.
        /// </summary>
        public static List<ResponseRejectGuildApplication> ReadListResponseRejectGuildApplication(byte[] data, ref int offset)
        {
            List<ResponseRejectGuildApplication> list = new List<ResponseRejectGuildApplication>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; i++)
            {
                ResponseRejectGuildApplication value = ReadResponseRejectGuildApplication(data, ref offset);
                list.Add(value);
            }

            return list;
        }

        /// <summary>
        /// Writes one reject-guild-invite request.
        /// </summary>
        public static void WriteRequestRejectGuildInvite(ref byte[] data, ref int offset, RequestRejectGuildInvite value)
        {
            byte[] serializedData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, serializedData);
        }

        /// <summary>
        /// Writes the invite-reject list with the same count prefix and element order as the other
        /// list writers.
        /// </summary>
        public static void WriteListRequestRejectGuildInvite(ref byte[] data, ref int offset, List<RequestRejectGuildInvite> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var value in values)
            {
                WriteRequestRejectGuildInvite(ref data, ref offset, value);
            }
        }

        /// <summary>
        /// Guards every single-item reader. It passes only when 0 &lt;= length &lt;= the bytes left
        /// after offset. With data.Length 16 and offset 10, 6 bytes are left: a length of 6 passes,
        /// while 7 or -1 throws.
        /// </summary>
        private static void CheckLengthInRange(byte[] data, int offset, int length)
        {
            // The bound is written as data.Length - offset rather than offset + length, so a very
            // large length cannot overflow int and slip past the check.
            if (length < 0 || length > data.Length - offset)
            {
                // Only the parameter name is reported; the exception carries neither the offset
                // nor the number of bytes available.
                throw new System.ArgumentOutOfRangeException("length");
            }
        }
        #endregion
    }
}
