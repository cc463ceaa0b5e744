/*
 * Converts a set of message types to and from bytes inside one shared buffer that callers walk
 * with a running offset. A single-message writer gets the message's bytes from SerializeMessage
 * and passes them to WriteByteArray. The matching reader expects a 4-byte length, checks it with
 * CheckDataSize, copies out that many bytes and lets a new message fill itself through
 * DeserializeMessage. List writers put a 4-byte item count first and then call the single writer
 * once per item, and list readers read that count and call the single reader as many times.
 * Because data and offset pass by ref from call to call, values must be read back in the same
 * order they were written.
 */
namespace NetworkProtocols
{
    public static partial class ArrayManager
    {
        /// <summary>
        /// Lays out a list as a 4-byte count followed by each element in turn. For three items
        /// written at offset 10, the count takes bytes 10 to 13 and the first element begins at 14.
        /// A null list throws at values.Count before anything is written.
        /// </summary>
        public static void WriteListClientPingResponse(ref byte[] data, ref int offset, System.Collections.Generic.List<ClientPingResponse> values)
        {
            // data is a ref parameter, so after this call the caller's variable may hold a
            // different array from the one passed in. Callers must keep using that variable rather
            // than a saved copy of the old reference.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            // BitConverter writes the count in the machine's byte order, the same order
            // BitConverter.ToInt32 uses in the list readers. An int always gives exactly the 4
            // bytes copied here.
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            // Elements go out in list order, which is the order the list reader adds them back.
            foreach (var i in values)
            {
                WriteClientPingResponse(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// Reads one message laid out as a 4-byte length and then that many body bytes. With offset
        /// 20 and a length of 12, bytes 24 to 35 are copied and offset ends at 36. The message is
        /// then built from those 12 bytes alone.
        /// </summary>
        public static ClientPingResponse ReadClientPingResponse(byte[] data, ref int offset)
        {
            // BitConverter.ToInt32 throws if fewer than 4 bytes remain from offset, so a buffer
            // cut short before the prefix fails here before anything is allocated.
            var dataSize = System.BitConverter.ToInt32(data, offset);
            // offset moves past the prefix before the check, so if CheckDataSize throws, the
            // caller's offset already points 4 bytes further on.
            offset += 4;
            var value = new ClientPingResponse();
            // Without this check, a negative length would fail at the array allocation and an
            // oversized one at Array.Copy. Checking first turns both cases into one
            // ArgumentOutOfRangeException that names dataSize.
            CheckDataSize(data, offset, dataSize);
            // The body is copied into an array of its own, so DeserializeMessage starts at index
            // zero and cannot see bytes that belong to later fields.
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            // After this, offset sits on the first byte after the message, where the next field or
            // list element starts.
            offset += dataSize;
            // A length of zero passes the check and hands DeserializeMessage an empty array.
            value.DeserializeMessage(subData);

            return value;
        }

        /// <summary>
        /// Reads the count written by the list writer, then that many messages back to back. The
        /// count itself is not compared with the buffer size; each element read checks only its own
        /// length.
        /// </summary>
        public static System.Collections.Generic.List<ClientPingResponse> ReadListClientPingResponse(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<ClientPingResponse>();
            // A negative count makes the loop run zero times, so it yields an empty list rather
            // than an error.
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            // Each pass relies on the previous read having left offset on the next element's
            // length prefix.
            for (int i = 0; i < count; i++)
            {
                var value = ReadClientPingResponse(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        /// <summary>
        /// This method does not size data itself: SerializeMessage produces the body and
        /// WriteByteArray places it. WriteByteArray must leave a 4-byte length followed by the body
        /// for ReadForceReconnectPush to read it back.
        /// </summary>
        public static void WriteForceReconnectPush(ref byte[] data, ref int offset, ForceReconnectPush value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// Two pushes whose bodies are 5 and 7 bytes, written from offset 0 in the prefix layout
        /// the reader expects, end at offset 4 + (4 + 5) + (4 + 7) = 24.
        /// </summary>
        public static void WriteListForceReconnectPush(ref byte[] data, ref int offset, System.Collections.Generic.List<ForceReconnectPush> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteForceReconnectPush(ref data, ref offset, i);
            }
        }

        public static ForceReconnectPush ReadForceReconnectPush(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new ForceReconnectPush();
            // Here offset is on the body, so the body is measured against what is left after the
            // prefix. With 30 bytes in data and offset 26, a length of 4 fits and a length of 5 is
            // rejected.
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            // DeserializeMessage runs only after offset has moved past the body, so if it throws,
            // the caller's offset is already beyond this message.
            value.DeserializeMessage(subData);

            return value;
        }

        /// <summary>
        /// A count larger than the number of elements present ends in an exception from a later
        /// element read, at the latest once fewer than 4 bytes remain for a prefix.
        /// </summary>
        public static System.Collections.Generic.List<ForceReconnectPush> ReadListForceReconnectPush(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<ForceReconnectPush>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadForceReconnectPush(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        /// <summary>
        /// The message's field layout lives in its SerializeMessage and DeserializeMessage; this
        /// method and its reader only frame the resulting bytes with a length.
        /// </summary>
        public static void WriteReadyToReconnectRequest(ref byte[] data, ref int offset, ReadyToReconnectRequest value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// List.Count is never negative, so a count written here is always zero or more; only a
        /// damaged buffer can give the readers a negative one.
        /// </summary>
        public static void WriteListReadyToReconnectRequest(ref byte[] data, ref int offset, System.Collections.Generic.List<ReadyToReconnectRequest> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteReadyToReconnectRequest(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// After a successful read, offset equals its starting value plus 4 plus dataSize; starting
        /// at 0 with a 6-byte body, it ends at 10.
        /// </summary>
        public static ReadyToReconnectRequest ReadReadyToReconnectRequest(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new ReadyToReconnectRequest();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        /// <summary>
        /// An empty list is written as a count of 0 in 4 bytes. It reads back as an empty list and
        /// moves offset by exactly 4.
        /// </summary>
        public static System.Collections.Generic.List<ReadyToReconnectRequest> ReadListReadyToReconnectRequest(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<ReadyToReconnectRequest>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadReadyToReconnectRequest(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        /// <summary>
        /// The serialized bytes are placed as one block; nothing here inspects or changes their
        /// content.
        /// </summary>
        public static void WriteStoreTransactionComplete(ref byte[] data, ref int offset, StoreTransactionComplete value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// Only room for the count is requested here; room for each item is left to the per-item
        /// writer.
        /// </summary>
        public static void WriteListStoreTransactionComplete(ref byte[] data, ref int offset, System.Collections.Generic.List<StoreTransactionComplete> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteStoreTransactionComplete(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// Reading a list with this single reader would take the 4-byte count as a body length, so
        /// every field must be read with the reader that matches the writer used for it.
        /// </summary>
        public static StoreTransactionComplete ReadStoreTransactionComplete(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new StoreTransactionComplete();
            // offset is passed by value, so the check itself never moves the caller's position.
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        /// <summary>
        /// Each element is a new StoreTransactionComplete created by the single reader, so two
        /// reads of the same bytes give separate objects.
        /// </summary>
        public static System.Collections.Generic.List<StoreTransactionComplete> ReadListStoreTransactionComplete(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<StoreTransactionComplete>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadStoreTransactionComplete(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteAuthLoginUserRequest(ref byte[] data, ref int offset, AuthLoginUserRequest value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// For an empty list at offset 0, the list writer writes only the count, four zero bytes at
        /// 0 to 3, and offset ends at 4.
        /// </summary>
        public static void WriteListAuthLoginUserRequest(ref byte[] data, ref int offset, System.Collections.Generic.List<AuthLoginUserRequest> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteAuthLoginUserRequest(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// This gives back the block written by WriteAuthLoginUserRequest only if it starts at the
        /// same offset the writer started at. Any other start reads unrelated bytes as the length.
        /// </summary>
        public static AuthLoginUserRequest ReadAuthLoginUserRequest(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new AuthLoginUserRequest();
            // A length equal to the bytes remaining is accepted, so a message may end exactly at
            // the end of data.
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        public static System.Collections.Generic.List<AuthLoginUserRequest> ReadListAuthLoginUserRequest(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<AuthLoginUserRequest>();
            // If offset is within 4 bytes of the end of data, ToInt32 throws here before any
            // element is read.
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadAuthLoginUserRequest(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteAuthLoginUserResponse(ref byte[] data, ref int offset, AuthLoginUserResponse value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// Writing 3 responses from offset 100 puts the count 3 in bytes 100 to 103 and the first
        /// response's data from 104 on.
        /// </summary>
        public static void WriteListAuthLoginUserResponse(ref byte[] data, ref int offset, System.Collections.Generic.List<AuthLoginUserResponse> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteAuthLoginUserResponse(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// The ToInt32 read and the CheckDataSize test together cover a short buffer. The first
        /// fails when the prefix itself is cut off, the second when the body is.
        /// </summary>
        public static AuthLoginUserResponse ReadAuthLoginUserResponse(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new AuthLoginUserResponse();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        /// <summary>
        /// The list is created without a preset capacity, so a large count read from the buffer
        /// causes no large allocation up front; elements are added one at a time.
        /// </summary>
        public static System.Collections.Generic.List<AuthLoginUserResponse> ReadListAuthLoginUserResponse(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<AuthLoginUserResponse>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadAuthLoginUserResponse(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        /// <summary>
        /// Nothing in the bytes says which message comes next, so the reader must call
        /// ReadRequestPlayerStats at the same point in its sequence where this was written.
        /// </summary>
        public static void WriteRequestPlayerStats(ref byte[] data, ref int offset, RequestPlayerStats value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        public static void WriteListRequestPlayerStats(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestPlayerStats> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestPlayerStats(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// With 16 bytes of data and a length of 12 at offset 0, the body fills bytes 4 to 15 and
        /// offset ends at 16, the end of data.
        /// </summary>
        public static RequestPlayerStats ReadRequestPlayerStats(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new RequestPlayerStats();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        /// <summary>
        /// Elements are read strictly one after another, with no index, so element n can only be
        /// reached by reading the n elements before it.
        /// </summary>
        public static System.Collections.Generic.List<RequestPlayerStats> ReadListRequestPlayerStats(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<RequestPlayerStats>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadRequestPlayerStats(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteRequestRemoveNewInventoryFlag(ref byte[] data, ref int offset, RequestRemoveNewInventoryFlag value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// When this returns, offset has moved by 4 plus the bytes of every item, so the next field
        /// can be written directly after the list.
        /// </summary>
        public static void WriteListRequestRemoveNewInventoryFlag(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestRemoveNewInventoryFlag> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestRemoveNewInventoryFlag(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// A prefix of four 0xFF bytes decodes to -1 and is rejected by CheckDataSize rather than
        /// by the allocation.
        /// </summary>
        public static RequestRemoveNewInventoryFlag ReadRequestRemoveNewInventoryFlag(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new RequestRemoveNewInventoryFlag();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        /// <summary>
        /// Reading stops after exactly count elements; any bytes after the last one are left to the
        /// caller, starting at the returned offset.
        /// </summary>
        public static System.Collections.Generic.List<RequestRemoveNewInventoryFlag> ReadListRequestRemoveNewInventoryFlag(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<RequestRemoveNewInventoryFlag>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadRequestRemoveNewInventoryFlag(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteRequestPlayerDecks(ref byte[] data, ref int offset, RequestPlayerDecks value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        public static void WriteListRequestPlayerDecks(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestPlayerDecks> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestPlayerDecks(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// subData is a separate array, so later writes to data do not change the bytes this
        /// message was built from.
        /// </summary>
        public static RequestPlayerDecks ReadRequestPlayerDecks(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new RequestPlayerDecks();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        /// <summary>
        /// If any element read throws, the partly built list is lost, but offset has already moved
        /// past the elements read before it.
        /// </summary>
        public static System.Collections.Generic.List<RequestPlayerDecks> ReadListRequestPlayerDecks(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<RequestPlayerDecks>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadRequestPlayerDecks(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteRequestPlayerDeckDetail(ref byte[] data, ref int offset, RequestPlayerDeckDetail value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// Every list in this class uses the same count-then-items layout, so the bytes do not say
        /// which message type a list holds; the reader has to expect the right type.
        /// </summary>
        public static void WriteListRequestPlayerDeckDetail(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestPlayerDeckDetail> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestPlayerDeckDetail(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// On success the message takes exactly 4 + dataSize bytes of data, for example 24 bytes
        /// for a 20-byte body.
        /// </summary>
        public static RequestPlayerDeckDetail ReadRequestPlayerDeckDetail(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new RequestPlayerDeckDetail();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        public static System.Collections.Generic.List<RequestPlayerDeckDetail> ReadListRequestPlayerDeckDetail(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<RequestPlayerDeckDetail>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadRequestPlayerDeckDetail(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteRequestPlayerDeleteDeck(ref byte[] data, ref int offset, RequestPlayerDeleteDeck value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        public static void WriteListRequestPlayerDeleteDeck(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestPlayerDeleteDeck> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestPlayerDeleteDeck(ref data, ref offset, i);
            }
        }

        public static RequestPlayerDeleteDeck ReadRequestPlayerDeleteDeck(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new RequestPlayerDeleteDeck();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        public static System.Collections.Generic.List<RequestPlayerDeleteDeck> ReadListRequestPlayerDeleteDeck(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<RequestPlayerDeleteDeck>();
            // A count of 1 reads one message just as ReadRequestPlayerDeleteDeck would, only after
            // the extra 4-byte count.
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadRequestPlayerDeleteDeck(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteRequestPlayerAddDeck(ref byte[] data, ref int offset, RequestPlayerAddDeck value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        public static void WriteListRequestPlayerAddDeck(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestPlayerAddDeck> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestPlayerAddDeck(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// Reading a RequestPlayerAddDeck where some other message was written is not caught by the
        /// length check; the body still goes to this type's DeserializeMessage.
        /// </summary>
        public static RequestPlayerAddDeck ReadRequestPlayerAddDeck(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new RequestPlayerAddDeck();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        public static System.Collections.Generic.List<RequestPlayerAddDeck> ReadListRequestPlayerAddDeck(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<RequestPlayerAddDeck>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadRequestPlayerAddDeck(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteRequestPlayerChangeDeckMeta(ref byte[] data, ref int offset, RequestPlayerChangeDeckMeta value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// Only the list's count is stored, never its total byte size, so skipping over a list
        /// means reading each element's length in turn.
        /// </summary>
        public static void WriteListRequestPlayerChangeDeckMeta(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestPlayerChangeDeckMeta> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestPlayerChangeDeckMeta(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// With offset 40 and a length prefix of 0, nothing is copied, offset ends at 44, and the
        /// message is deserialized from an empty array.
        /// </summary>
        public static RequestPlayerChangeDeckMeta ReadRequestPlayerChangeDeckMeta(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new RequestPlayerChangeDeckMeta();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        public static System.Collections.Generic.List<RequestPlayerChangeDeckMeta> ReadListRequestPlayerChangeDeckMeta(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<RequestPlayerChangeDeckMeta>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadRequestPlayerChangeDeckMeta(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteRequestPlayerPostDeckUpdateDetail(ref byte[] data, ref int offset, RequestPlayerPostDeckUpdateDetail value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// Items are written with WriteRequestPlayerPostDeckUpdateDetail, so each carries its own
        /// length and the list reader can find where the next begins.
        /// </summary>
        public static void WriteListRequestPlayerPostDeckUpdateDetail(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestPlayerPostDeckUpdateDetail> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestPlayerPostDeckUpdateDetail(ref data, ref offset, i);
            }
        }

        public static RequestPlayerPostDeckUpdateDetail ReadRequestPlayerPostDeckUpdateDetail(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new RequestPlayerPostDeckUpdateDetail();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        public static System.Collections.Generic.List<RequestPlayerPostDeckUpdateDetail> ReadListRequestPlayerPostDeckUpdateDetail(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<RequestPlayerPostDeckUpdateDetail>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadRequestPlayerPostDeckUpdateDetail(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteRequestPlayerPostDeckUpdate(ref byte[] data, ref int offset, RequestPlayerPostDeckUpdate value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// A list of 0 elements still writes its 4-byte count; without it, the reader would take
        /// the next field's bytes as a count.
        /// </summary>
        public static void WriteListRequestPlayerPostDeckUpdate(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestPlayerPostDeckUpdate> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestPlayerPostDeckUpdate(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// If the prefix decodes to a value larger than the remaining bytes, for example 100 with
        /// 10 bytes left, the read throws and no RequestPlayerPostDeckUpdate is returned.
        /// </summary>
        public static RequestPlayerPostDeckUpdate ReadRequestPlayerPostDeckUpdate(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new RequestPlayerPostDeckUpdate();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        public static System.Collections.Generic.List<RequestPlayerPostDeckUpdate> ReadListRequestPlayerPostDeckUpdate(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<RequestPlayerPostDeckUpdate>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadRequestPlayerPostDeckUpdate(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteRequestSetAvatarKey(ref byte[] data, ref int offset, RequestSetAvatarKey value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        public static void WriteListRequestSetAvatarKey(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestSetAvatarKey> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestSetAvatarKey(ref data, ref offset, i);
            }
        }

        public static RequestSetAvatarKey ReadRequestSetAvatarKey(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new RequestSetAvatarKey();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        /// <summary>
        /// Each element moves offset by at least its 4-byte prefix even when its body is empty, so
        /// a count of 5 empty messages moves offset by 4 + 5 × 4 = 24.
        /// </summary>
        public static System.Collections.Generic.List<RequestSetAvatarKey> ReadListRequestSetAvatarKey(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<RequestSetAvatarKey>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadRequestSetAvatarKey(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteResponseSetAvatarKey(ref byte[] data, ref int offset, ResponseSetAvatarKey value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        public static void WriteListResponseSetAvatarKey(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponseSetAvatarKey> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteResponseSetAvatarKey(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// The value is created before the size check, so a failed check drops it; nothing is
        /// returned and the exception reaches the caller.
        /// </summary>
        public static ResponseSetAvatarKey ReadResponseSetAvatarKey(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new ResponseSetAvatarKey();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        public static System.Collections.Generic.List<ResponseSetAvatarKey> ReadListResponseSetAvatarKey(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<ResponseSetAvatarKey>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadResponseSetAvatarKey(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WritePacketTutorialProgress(ref byte[] data, ref int offset, PacketTutorialProgress value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        public static void WriteListPacketTutorialProgress(ref byte[] data, ref int offset, System.Collections.Generic.List<PacketTutorialProgress> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WritePacketTutorialProgress(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// Starting at offset 8 with a prefix of 3, the prefix fills bytes 8 to 11, the body fills
        /// bytes 12 to 14, and offset ends at 15.
        /// </summary>
        public static PacketTutorialProgress ReadPacketTutorialProgress(byte[] data, ref int offset)
        {
            var dataSize = System.BitConverter.ToInt32(data, offset);
            offset += 4;
            var value = new PacketTutorialProgress();
            CheckDataSize(data, offset, dataSize);
            var subData = new byte[dataSize];
            System.Array.Copy(data, offset, subData, 0, dataSize);
            offset += dataSize;
            value.DeserializeMessage(subData);

            return value;
        }

        /// <summary>
        /// Results are appended in the order read, so result[0] is the element that follows the
        /// count directly.
        /// </summary>
        public static System.Collections.Generic.List<PacketTutorialProgress> ReadListPacketTutorialProgress(byte[] data, ref int offset)
        {
            var result = new System.Collections.Generic.List<PacketTutorialProgress>();
            int count = System.BitConverter.ToInt32(data, offset);
            offset += 4;

            for (int i = 0; i < count; i++)
            {
                var value = ReadPacketTutorialProgress(data, ref offset);
                result.Add(value);
            }

            return result;
        }

        public static void WriteRequestAddTutorialProgress(ref byte[] data, ref int offset, RequestAddTutorialProgress value)
        {
            var subData = value.SerializeMessage();
            WriteByteArray(ref data, ref offset, subData);
        }

        /// <summary>
        /// Writes a list of RequestAddTutorialProgress in the same count-then-items layout as the
        /// other list writers above.
        /// </summary>
        public static void WriteListRequestAddTutorialProgress(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestAddTutorialProgress> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(System.BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;

            foreach (var i in values)
            {
                WriteRequestAddTutorialProgress(ref data, ref offset, i);
            }
        }

        /// <summary>
        /// Rejects a body length that is negative or larger than the bytes left in data after
        /// offset. It only checks, and never changes offset or data.
        /// </summary>
        private static void CheckDataSize(byte[] data, int offset, int dataSize)
        {
            // Comparing against data.Length - offset avoids overflow. With 100 bytes, offset 10
            // and dataSize int.MaxValue, offset + dataSize would wrap to a negative number and
            // pass a plain sum test, while the 90 remaining bytes reject it here.
            if (dataSize < 0 || dataSize > data.Length - offset)
            {
                // The exception carries the parameter name dataSize and the offending value, so
                // the bad length shows in the error.
                throw new System.ArgumentOutOfRangeException("dataSize", dataSize, "Message length does not fit in the remaining buffer.");
            }
        }
    }
}
