/*
 * Serializes message objects into a growable byte buffer and reads them back, one at a time or as
 * lists, with a cursor passed by reference through every call. Each single-item writer asks the
 * object for its own bytes through SerializeMessage and hands them to WriteByteArray. Each
 * single-item reader takes a 4-byte length, checks it against the bytes left, copies that slice
 * out and lets DeserializeMessage fill a new object. List writers put a 4-byte element count ahead
 * of the items, and list readers read that count and call the single-item reader that many times.
 * Every step moves the shared offset, so reads must follow the same order as the writes, and the
 * buffer reference can change during writes.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace NetworkProtocols
{
    
    public static partial class ArrayManager
    {
        
        /// <summary>
        /// Rebuilds a list from a 4-byte count followed by that many encoded items. The item reader
        /// runs once per element, and each call moves offset past what it consumed, so on return
        /// offset sits just after the last item.
        /// </summary>
        public static List<PushGuildApplicationAdded> ReadListPushGuildApplicationAdded(byte[] data, ref int offset)
        {
            // A new list is built on every call, so no result shares storage with an earlier one.
            List<PushGuildApplicationAdded> values = new List<PushGuildApplicationAdded>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            // Reading the count first means the first item starts right after it. For example, a
            // count at bytes 0..3 puts the first item at byte 4.
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // If the count is zero or negative, the loop body never runs and an empty list
                // comes back.
                PushGuildApplicationAdded value = ArrayManager.ReadPushGuildApplicationAdded(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Turns the object into its own byte array, then places those bytes in the shared buffer
        /// at offset. The matching reader below expects a 4-byte length and then exactly that many
        /// bytes, so WriteByteArray's output has to keep that layout.
        /// </summary>
        public static void WritePushGuildInviteRemoved(ref byte[] data, ref int offset, PushGuildInviteRemoved value)
        {
            byte[] serializedValue = value.SerializeMessage();
            // Both data and offset are passed by ref so the helper can swap in another buffer and
            // move the cursor. Callers must keep using the updated values afterwards.
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes a 4-byte element count and then each element in list order. A list of 3 written
        /// at offset 10 has its count at bytes 10..13, and its first element starts at 14.
        /// </summary>
        public static void WriteListPushGuildInviteRemoved(ref byte[] data, ref int offset, List<PushGuildInviteRemoved> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            // BitConverter uses the host's byte order here and in the readers, so a buffer is only
            // read back correctly on a machine with the same endianness. A null list throws at
            // values.Count.
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(PushGuildInviteRemoved value in values)
            {
                // Elements go out in enumeration order, which is the order the list reader
                // rebuilds them in.
                ArrayManager.WritePushGuildInviteRemoved(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one item stored as a 4-byte length plus payload. With a 20-byte buffer and offset
        /// 0, a length of 16 passes the check, the payload is bytes 4..19 and offset ends at 20. A
        /// length of 17 throws.
        /// </summary>
        public static PushGuildInviteRemoved ReadPushGuildInviteRemoved(byte[] data, ref int offset)
        {
            // BitConverter.ToInt32 throws if fewer than four bytes remain at offset, so a
            // truncated buffer fails here, before the range check.
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // The bound uses the bytes left after the length field, so a negative or oversized
            // length is rejected before anything is allocated. By then offset has already moved 4
            // bytes, so a caller that catches the exception sees the cursor past the length field.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            PushGuildInviteRemoved value = new PushGuildInviteRemoved();
            // Copying into a zero-based array gives DeserializeMessage exactly the payload and
            // nothing after it. A length of zero yields an empty array.
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset moves before deserializing, so if DeserializeMessage throws, the caller's
            // cursor is already past this payload.
            offset += array_count;
            // A new object is filled on each call, and its contents come only from subArray.
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Uses the same count-then-items layout as the other list readers, with each item decoded
        /// by ReadPushGuildInviteRemoved.
        /// </summary>
        public static List<PushGuildInviteRemoved> ReadListPushGuildInviteRemoved(byte[] data, ref int offset)
        {
            List<PushGuildInviteRemoved> values = new List<PushGuildInviteRemoved>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            // After this line, offset points at the first item's length field.
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each item takes 4 bytes plus its payload length, so items are found one after
                // another with no position table. If the count is higher than the number of items
                // present, a later item read throws and the list built so far is discarded.
                PushGuildInviteRemoved value = ArrayManager.ReadPushGuildInviteRemoved(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Uses the same framing as the other single-item writers: the object's own
        /// SerializeMessage output, placed at offset by WriteByteArray.
        /// </summary>
        public static void WritePushGuildInviteAdded(ref byte[] data, ref int offset, PushGuildInviteAdded value)
        {
            byte[] serializedValue = value.SerializeMessage();
            // After this call, offset points past whatever WriteByteArray wrote, ready for the
            // next value.
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// An empty list still writes its 4-byte count of zero, so the reader gets back an empty
        /// list and does not run out of data.
        /// </summary>
        public static void WriteListPushGuildInviteAdded(ref byte[] data, ref int offset, List<PushGuildInviteAdded> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            // Room for the 4 count bytes is requested just before they are copied. Without that
            // step, Array.Copy would throw whenever offset is within 4 bytes of the end of the
            // buffer.
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(PushGuildInviteAdded value in values)
            {
                // Each element write can replace data through its ref parameter, so no reference
                // to the old buffer should be kept across this loop.
                ArrayManager.WritePushGuildInviteAdded(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Decodes one item: a length at offset, then the payload. With offset 8 in a 30-byte
        /// buffer and a length of 10, the payload is bytes 12..21 and offset ends at 22.
        /// </summary>
        public static PushGuildInviteAdded ReadPushGuildInviteAdded(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // This subtraction cannot overflow, because ToInt32 has already shown that four bytes
            // existed, so offset is at most data.Length here. Adding offset + array_count instead
            // could wrap for a large length.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            PushGuildInviteAdded value = new PushGuildInviteAdded();
            // The allocation happens only after the check, so its size is bounded by the bytes
            // actually in data.
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset lands on the first byte after the payload, which is where the next value in
            // the stream begins.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Calls ReadPushGuildInviteAdded count times. A null data array throws
        /// ArgumentNullException from BitConverter before anything is read.
        /// </summary>
        public static List<PushGuildInviteAdded> ReadListPushGuildInviteAdded(byte[] data, ref int offset)
        {
            List<PushGuildInviteAdded> values = new List<PushGuildInviteAdded>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each call sees the offset left by the previous one, so the items must sit back
                // to back with no gaps or padding between them.
                PushGuildInviteAdded value = ArrayManager.ReadPushGuildInviteAdded(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Writes one object through its own serializer. Nothing here looks at its fields, so any
        /// change to its wire layout lives in SerializeMessage and DeserializeMessage.
        /// </summary>
        public static void WriteRequestAssignGuildLeader(ref byte[] data, ref int offset, RequestAssignGuildLeader value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes a count, then the items. A list reader called at the same starting offset gets
        /// the items back in order only if WriteByteArray produced the length-plus-payload layout
        /// the item reader expects.
        /// </summary>
        public static void WriteListRequestAssignGuildLeader(ref byte[] data, ref int offset, List<RequestAssignGuildLeader> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            // The count comes from values.Count at this moment, so changing the list during the
            // loop below throws from the enumerator and leaves the buffer partly written.
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(RequestAssignGuildLeader value in values)
            {
                // Offset grows by each element's encoded size in turn, so where element n starts
                // depends on the sizes of all elements before it.
                ArrayManager.WriteRequestAssignGuildLeader(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Uses the same framing as the other item readers. A negative offset makes
        /// BitConverter.ToInt32 throw ArgumentOutOfRangeException before any check here runs.
        /// </summary>
        public static RequestAssignGuildLeader ReadRequestAssignGuildLeader(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Both sides of the condition matter. A negative count would make the byte array
            // constructor throw anyway, but this check raises one consistent exception type for
            // both bad cases.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            RequestAssignGuildLeader value = new RequestAssignGuildLeader();
            // The payload is copied, not viewed in place, so DeserializeMessage gets a buffer
            // whose index 0 is the payload's first byte.
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            offset += array_count;
            // Deserialization happens after offset has moved, so a failure here still leaves the
            // cursor at the next value.
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// For two items with payloads of 5 and 7 bytes, this reader consumes 4 + (4 + 5) + (4 + 7)
        /// = 24 bytes in total.
        /// </summary>
        public static List<RequestAssignGuildLeader> ReadListRequestAssignGuildLeader(byte[] data, ref int offset)
        {
            List<RequestAssignGuildLeader> values = new List<RequestAssignGuildLeader>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            // The count is used without a bound. A huge value is only stopped when an item read
            // runs out of data and throws.
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each decoded item is added in stream order.
                RequestAssignGuildLeader value = ArrayManager.ReadRequestAssignGuildLeader(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Hands this message's serialized bytes to WriteByteArray at the current cursor.
        /// </summary>
        public static void WriteResponseAssignGuildLeader(ref byte[] data, ref int offset, ResponseAssignGuildLeader value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes a 4-byte count, then each element in order. A null element throws when its
        /// SerializeMessage is called, after the count and any earlier elements have already been
        /// written.
        /// </summary>
        public static void WriteListResponseAssignGuildLeader(ref byte[] data, ref int offset, List<ResponseAssignGuildLeader> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            // The count is copied from a fresh 4-byte array that BitConverter.GetBytes returns for
            // the int.
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(ResponseAssignGuildLeader value in values)
            {
                // Elements are written one after another with nothing between them.
                ArrayManager.WriteResponseAssignGuildLeader(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one length-prefixed payload and returns a new object filled from it.
        /// </summary>
        public static ResponseAssignGuildLeader ReadResponseAssignGuildLeader(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // A zero length is allowed and gives DeserializeMessage an empty array.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            ResponseAssignGuildLeader value = new ResponseAssignGuildLeader();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Advancing by exactly array_count keeps the cursor in step with the writer's layout.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reading stops after the stated count even if bytes remain, so trailing data is left for
        /// the caller to read at the returned offset.
        /// </summary>
        public static List<ResponseAssignGuildLeader> ReadListResponseAssignGuildLeader(byte[] data, ref int offset)
        {
            List<ResponseAssignGuildLeader> values = new List<ResponseAssignGuildLeader>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each pass reads a 4-byte length and a payload through
                // ReadResponseAssignGuildLeader.
                ResponseAssignGuildLeader value = ArrayManager.ReadResponseAssignGuildLeader(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Sends the serialized form of the update through the common byte-array writer.
        /// </summary>
        public static void WritePushGuildMemberEntryUpdated(ref byte[] data, ref int offset, PushGuildMemberEntryUpdated value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes the list's size and then its items. A reader must use
        /// ReadListPushGuildMemberEntryUpdated at the same offset to stay aligned.
        /// </summary>
        public static void WriteListPushGuildMemberEntryUpdated(ref byte[] data, ref int offset, List<PushGuildMemberEntryUpdated> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            // Writing the count before the items lets the reader know how many item reads to make
            // without any end marker.
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(PushGuildMemberEntryUpdated value in values)
            {
                // Serialized one at a time, each element's bytes follow the previous element's
                // bytes directly.
                ArrayManager.WritePushGuildMemberEntryUpdated(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// A length of exactly data.Length - offset is accepted and consumes the rest of the
        /// buffer, leaving offset equal to data.Length.
        /// </summary>
        public static PushGuildMemberEntryUpdated ReadPushGuildMemberEntryUpdated(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // A length one byte larger than what remains throws, and nothing is allocated for it.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            PushGuildMemberEntryUpdated value = new PushGuildMemberEntryUpdated();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset moves by the payload size.
            offset += array_count;
            // DeserializeMessage sees only this item's bytes, so it cannot read into the next item
            // by mistake.
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Decodes count items one after another with ReadPushGuildMemberEntryUpdated.
        /// </summary>
        public static List<PushGuildMemberEntryUpdated> ReadListPushGuildMemberEntryUpdated(byte[] data, ref int offset)
        {
            List<PushGuildMemberEntryUpdated> values = new List<PushGuildMemberEntryUpdated>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Reads one item per pass and adds it to the result.
                PushGuildMemberEntryUpdated value = ArrayManager.ReadPushGuildMemberEntryUpdated(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Produces the same framing for entry-added messages as the other writers do.
        /// </summary>
        public static void WritePushGuildMemberEntryAdded(ref byte[] data, ref int offset, PushGuildMemberEntryAdded value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes the element count, then the elements. The count is always 4 bytes, even for an
        /// empty list.
        /// </summary>
        public static void WriteListPushGuildMemberEntryAdded(ref byte[] data, ref int offset, List<PushGuildMemberEntryAdded> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            // The reader pairs this with BitConverter.ToInt32 at the same position.
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(PushGuildMemberEntryAdded value in values)
            {
                // Each element is written at the offset the previous write left behind.
                ArrayManager.WritePushGuildMemberEntryAdded(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads a 4-byte length, bounds-checks it and deserializes that slice into a new object.
        /// </summary>
        public static PushGuildMemberEntryAdded ReadPushGuildMemberEntryAdded(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Offset is already 4 past the length field here, so the bytes still available are
            // data.Length - offset.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            PushGuildMemberEntryAdded value = new PushGuildMemberEntryAdded();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset now points past the payload, whether or not deserialization below succeeds.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads a counted list of entry-added items.
        /// </summary>
        public static List<PushGuildMemberEntryAdded> ReadListPushGuildMemberEntryAdded(byte[] data, ref int offset)
        {
            List<PushGuildMemberEntryAdded> values = new List<PushGuildMemberEntryAdded>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Items come back in the order they were written.
                PushGuildMemberEntryAdded value = ArrayManager.ReadPushGuildMemberEntryAdded(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// The item writer for entry-removed messages. Its output is what
        /// ReadPushGuildMemberEntryRemoved consumes.
        /// </summary>
        public static void WritePushGuildMemberEntryRemoved(ref byte[] data, ref int offset, PushGuildMemberEntryRemoved value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes the count, then every item. A list reader at the same starting offset rebuilds
        /// the same sequence.
        /// </summary>
        public static void WriteListPushGuildMemberEntryRemoved(ref byte[] data, ref int offset, List<PushGuildMemberEntryRemoved> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(PushGuildMemberEntryRemoved value in values)
            {
                // Offset accumulates across elements, so after the loop it marks the end of the
                // whole list.
                ArrayManager.WritePushGuildMemberEntryRemoved(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one entry-removed item from a length-prefixed slice.
        /// </summary>
        public static PushGuildMemberEntryRemoved ReadPushGuildMemberEntryRemoved(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // A negative length, such as one read from corrupted bytes, is rejected here before
            // the allocation below.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            PushGuildMemberEntryRemoved value = new PushGuildMemberEntryRemoved();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Moves offset past the copied payload.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads the count, then that many entry-removed items.
        /// </summary>
        public static List<PushGuildMemberEntryRemoved> ReadListPushGuildMemberEntryRemoved(byte[] data, ref int offset)
        {
            List<PushGuildMemberEntryRemoved> values = new List<PushGuildMemberEntryRemoved>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each item read starts where the previous one ended.
                PushGuildMemberEntryRemoved value = ArrayManager.ReadPushGuildMemberEntryRemoved(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Sends the detail-update message through its serializer and WriteByteArray.
        /// </summary>
        public static void WritePushGuildDetailUpdate(ref byte[] data, ref int offset, PushGuildDetailUpdate value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes a 4-byte count, then the items in list order.
        /// </summary>
        public static void WriteListPushGuildDetailUpdate(ref byte[] data, ref int offset, List<PushGuildDetailUpdate> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(PushGuildDetailUpdate value in values)
            {
                // Elements are written one after another in list order.
                ArrayManager.WritePushGuildDetailUpdate(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// With offset 0 in a 4-byte buffer holding a length of 0, the check passes, an empty
        /// payload is deserialized and offset ends at 4.
        /// </summary>
        public static PushGuildDetailUpdate ReadPushGuildDetailUpdate(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Rejects lengths outside 0..(bytes remaining).
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            PushGuildDetailUpdate value = new PushGuildDetailUpdate();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset now sits after this item.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads a counted list of detail updates.
        /// </summary>
        public static List<PushGuildDetailUpdate> ReadListPushGuildDetailUpdate(byte[] data, ref int offset)
        {
            List<PushGuildDetailUpdate> values = new List<PushGuildDetailUpdate>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each item is decoded in turn.
                PushGuildDetailUpdate value = ArrayManager.ReadPushGuildDetailUpdate(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Writes one disbanded message as serialized bytes at offset.
        /// </summary>
        public static void WritePushGuildDisbanded(ref byte[] data, ref int offset, PushGuildDisbanded value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Puts the count first, then each item.
        /// </summary>
        public static void WriteListPushGuildDisbanded(ref byte[] data, ref int offset, List<PushGuildDisbanded> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(PushGuildDisbanded value in values)
            {
                // Each item write advances the shared offset.
                ArrayManager.WritePushGuildDisbanded(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one length-prefixed disbanded item.
        /// </summary>
        public static PushGuildDisbanded ReadPushGuildDisbanded(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // This check guards the copy below, which would otherwise throw from Array.Copy on an
            // out-of-range slice.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            PushGuildDisbanded value = new PushGuildDisbanded();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset advances past the payload.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads a counted list of disbanded items.
        /// </summary>
        public static List<PushGuildDisbanded> ReadListPushGuildDisbanded(byte[] data, ref int offset)
        {
            List<PushGuildDisbanded> values = new List<PushGuildDisbanded>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // The item reader moves offset for each element.
                PushGuildDisbanded value = ArrayManager.ReadPushGuildDisbanded(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Serializes a joined message and writes it at the cursor.
        /// </summary>
        public static void WritePushJoinedGuild(ref byte[] data, ref int offset, PushJoinedGuild value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes the count, then the joined items.
        /// </summary>
        public static void WriteListPushJoinedGuild(ref byte[] data, ref int offset, List<PushJoinedGuild> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(PushJoinedGuild value in values)
            {
                // Items follow the count directly.
                ArrayManager.WritePushJoinedGuild(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one joined item using the 4-byte length framing.
        /// </summary>
        public static PushJoinedGuild ReadPushJoinedGuild(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Out-of-range lengths throw before anything is allocated or copied.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            PushJoinedGuild value = new PushJoinedGuild();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // The cursor moves to just past this payload.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Rebuilds a list of joined items from count and items.
        /// </summary>
        public static List<PushJoinedGuild> ReadListPushJoinedGuild(byte[] data, ref int offset)
        {
            List<PushJoinedGuild> values = new List<PushJoinedGuild>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // The count decides how many times this runs.
                PushJoinedGuild value = ArrayManager.ReadPushJoinedGuild(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Writes one left message through its own serializer.
        /// </summary>
        public static void WritePushLeftGuild(ref byte[] data, ref int offset, PushLeftGuild value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes a count and then the left items.
        /// </summary>
        public static void WriteListPushLeftGuild(ref byte[] data, ref int offset, List<PushLeftGuild> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(PushLeftGuild value in values)
            {
                // Each item's bytes follow the previous item's bytes.
                ArrayManager.WritePushLeftGuild(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one left item: a length, a bounds check, then a copied payload.
        /// </summary>
        public static PushLeftGuild ReadPushLeftGuild(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Lengths must fit within the bytes that remain.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            PushLeftGuild value = new PushLeftGuild();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset steps past the payload.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads a counted sequence of left items.
        /// </summary>
        public static List<PushLeftGuild> ReadListPushLeftGuild(byte[] data, ref int offset)
        {
            List<PushLeftGuild> values = new List<PushLeftGuild>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each decoded item is appended to the list.
                PushLeftGuild value = ArrayManager.ReadPushLeftGuild(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Leaderboard entries use the same framing as messages: SerializeMessage output passed to
        /// WriteByteArray.
        /// </summary>
        public static void WriteGuildLeaderboardInfoForNetwork(ref byte[] data, ref int offset, GuildLeaderboardInfoForNetwork value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes the number of entries, then each entry.
        /// </summary>
        public static void WriteListGuildLeaderboardInfoForNetwork(ref byte[] data, ref int offset, List<GuildLeaderboardInfoForNetwork> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(GuildLeaderboardInfoForNetwork value in values)
            {
                // Entries are written in list order, so ranking order, if any, is kept through the
                // round trip.
                ArrayManager.WriteGuildLeaderboardInfoForNetwork(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one leaderboard entry from its length-prefixed slice.
        /// </summary>
        public static GuildLeaderboardInfoForNetwork ReadGuildLeaderboardInfoForNetwork(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // The slice must lie entirely inside data.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            GuildLeaderboardInfoForNetwork value = new GuildLeaderboardInfoForNetwork();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset moves past the entry.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads a counted list of leaderboard entries.
        /// </summary>
        public static List<GuildLeaderboardInfoForNetwork> ReadListGuildLeaderboardInfoForNetwork(byte[] data, ref int offset)
        {
            List<GuildLeaderboardInfoForNetwork> values = new List<GuildLeaderboardInfoForNetwork>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each entry read advances the cursor.
                GuildLeaderboardInfoForNetwork value = ArrayManager.ReadGuildLeaderboardInfoForNetwork(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Writes the request with the shared serializer framing.
        /// </summary>
        public static void WriteRequestGuildLeaderboardInfoFromPrevSeason(ref byte[] data, ref int offset, RequestGuildLeaderboardInfoFromPrevSeason value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes a count and then the request items.
        /// </summary>
        public static void WriteListRequestGuildLeaderboardInfoFromPrevSeason(ref byte[] data, ref int offset, List<RequestGuildLeaderboardInfoFromPrevSeason> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(RequestGuildLeaderboardInfoFromPrevSeason value in values)
            {
                // Each request is written after the previous one.
                ArrayManager.WriteRequestGuildLeaderboardInfoFromPrevSeason(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one request item from a length-prefixed slice.
        /// </summary>
        public static RequestGuildLeaderboardInfoFromPrevSeason ReadRequestGuildLeaderboardInfoFromPrevSeason(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // The length is checked before any allocation.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            RequestGuildLeaderboardInfoFromPrevSeason value = new RequestGuildLeaderboardInfoFromPrevSeason();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset is advanced past the request payload.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads a counted list of these requests.
        /// </summary>
        public static List<RequestGuildLeaderboardInfoFromPrevSeason> ReadListRequestGuildLeaderboardInfoFromPrevSeason(byte[] data, ref int offset)
        {
            List<RequestGuildLeaderboardInfoFromPrevSeason> values = new List<RequestGuildLeaderboardInfoFromPrevSeason>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Decodes each request in order.
                RequestGuildLeaderboardInfoFromPrevSeason value = ArrayManager.ReadRequestGuildLeaderboardInfoFromPrevSeason(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Writes the response's serialized bytes at the cursor.
        /// </summary>
        public static void WriteResponseGuildLeaderboardInfoFromPrevSeason(ref byte[] data, ref int offset, ResponseGuildLeaderboardInfoFromPrevSeason value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes the count, then each response.
        /// </summary>
        public static void WriteListResponseGuildLeaderboardInfoFromPrevSeason(ref byte[] data, ref int offset, List<ResponseGuildLeaderboardInfoFromPrevSeason> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(ResponseGuildLeaderboardInfoFromPrevSeason value in values)
            {
                // Responses are written one after another.
                ArrayManager.WriteResponseGuildLeaderboardInfoFromPrevSeason(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one response from a length-prefixed slice.
        /// </summary>
        public static ResponseGuildLeaderboardInfoFromPrevSeason ReadResponseGuildLeaderboardInfoFromPrevSeason(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Lengths must be non-negative and fit within the remaining bytes.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            ResponseGuildLeaderboardInfoFromPrevSeason value = new ResponseGuildLeaderboardInfoFromPrevSeason();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset moves past the response payload.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads a counted list of responses.
        /// </summary>
        public static List<ResponseGuildLeaderboardInfoFromPrevSeason> ReadListResponseGuildLeaderboardInfoFromPrevSeason(byte[] data, ref int offset)
        {
            List<ResponseGuildLeaderboardInfoFromPrevSeason> values = new List<ResponseGuildLeaderboardInfoFromPrevSeason>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each response read advances offset.
                ResponseGuildLeaderboardInfoFromPrevSeason value = ArrayManager.ReadResponseGuildLeaderboardInfoFromPrevSeason(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Writes the request using its own SerializeMessage.
        /// </summary>
        public static void WriteRequestGuildLeaderboardInfo(ref byte[] data, ref int offset, RequestGuildLeaderboardInfo value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Count first, then requests.
        /// </summary>
        public static void WriteListRequestGuildLeaderboardInfo(ref byte[] data, ref int offset, List<RequestGuildLeaderboardInfo> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(RequestGuildLeaderboardInfo value in values)
            {
                // Each request is appended at the current offset.
                ArrayManager.WriteRequestGuildLeaderboardInfo(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one request payload and deserializes it.
        /// </summary>
        public static RequestGuildLeaderboardInfo ReadRequestGuildLeaderboardInfo(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Reading fails with ArgumentOutOfRangeException on a bad length.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            RequestGuildLeaderboardInfo value = new RequestGuildLeaderboardInfo();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset advances by the payload length.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads a counted list of requests.
        /// </summary>
        public static List<RequestGuildLeaderboardInfo> ReadListRequestGuildLeaderboardInfo(byte[] data, ref int offset)
        {
            List<RequestGuildLeaderboardInfo> values = new List<RequestGuildLeaderboardInfo>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // One request is read per count.
                RequestGuildLeaderboardInfo value = ArrayManager.ReadRequestGuildLeaderboardInfo(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Writes the response through WriteByteArray.
        /// </summary>
        public static void WriteResponseGuildLeaderboardInfo(ref byte[] data, ref int offset, ResponseGuildLeaderboardInfo value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes a 4-byte count, then each response.
        /// </summary>
        public static void WriteListResponseGuildLeaderboardInfo(ref byte[] data, ref int offset, List<ResponseGuildLeaderboardInfo> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(ResponseGuildLeaderboardInfo value in values)
            {
                // Responses follow the count directly.
                ArrayManager.WriteResponseGuildLeaderboardInfo(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one response payload and deserializes it.
        /// </summary>
        public static ResponseGuildLeaderboardInfo ReadResponseGuildLeaderboardInfo(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // The payload must fit within data.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            ResponseGuildLeaderboardInfo value = new ResponseGuildLeaderboardInfo();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // The cursor lands after the response.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads a counted list of responses.
        /// </summary>
        public static List<ResponseGuildLeaderboardInfo> ReadListResponseGuildLeaderboardInfo(byte[] data, ref int offset)
        {
            List<ResponseGuildLeaderboardInfo> values = new List<ResponseGuildLeaderboardInfo>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each response is decoded in stream order.
                ResponseGuildLeaderboardInfo value = ArrayManager.ReadResponseGuildLeaderboardInfo(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Writes the request's serialized bytes at the cursor.
        /// </summary>
        public static void WriteRequestGetIncomingGuildInvites(ref byte[] data, ref int offset, RequestGetIncomingGuildInvites value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
        
        /// <summary>
        /// Writes the count, then each request.
        /// </summary>
        public static void WriteListRequestGetIncomingGuildInvites(ref byte[] data, ref int offset, List<RequestGetIncomingGuildInvites> values)
        {
            // Write the size of the array
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            System.Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            
            // Write all the instances in the list
            foreach(RequestGetIncomingGuildInvites value in values)
            {
                // Requests are written one after another.
                ArrayManager.WriteRequestGetIncomingGuildInvites(ref data, ref offset, value);
            }
        }
        
        /// <summary>
        /// Reads one request from a length-prefixed slice.
        /// </summary>
        public static RequestGetIncomingGuildInvites ReadRequestGetIncomingGuildInvites(byte[] data, ref int offset)
        {
            int array_count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Lengths outside 0..(bytes remaining) are rejected.
            if (array_count < 0 || array_count > data.Length - offset)
            {
                throw new ArgumentOutOfRangeException("array_count");
            }
            
            RequestGetIncomingGuildInvites value = new RequestGetIncomingGuildInvites();
            byte[] subArray = new byte[array_count];
            System.Array.Copy(data, offset, subArray, 0, array_count);
            // Offset moves past the request.
            offset += array_count;
            value.DeserializeMessage(subArray);
            
            return value;
        }
        
        /// <summary>
        /// Reads a counted list of these requests.
        /// </summary>
        public static List<RequestGetIncomingGuildInvites> ReadListRequestGetIncomingGuildInvites(byte[] data, ref int offset)
        {
            List<RequestGetIncomingGuildInvites> values = new List<RequestGetIncomingGuildInvites>();
            
            // Get size of array
            int numObjects = BitConverter.ToInt32(data, offset);
            offset += 4;
            
            // Insert values
            for(int i = 0; i < numObjects; i++)
            {
                // Each request read moves the shared cursor.
                RequestGetIncomingGuildInvites value = ArrayManager.ReadRequestGetIncomingGuildInvites(data, ref offset);
                values.Add(value);
            }
            
            return values;
        }
        
        /// <summary>
        /// Writes the response using its own serializer and the common byte-array writer, leaving
        /// offset just past the written bytes.
        /// </summary>
        public static void WriteResponseGetIncomingGuildInvites(ref byte[] data, ref int offset, ResponseGetIncomingGuildInvites value)
        {
            byte[] serializedValue = value.SerializeMessage();
            ArrayManager.WriteByteArray(ref data, ref offset, serializedValue);
        }
    }
}
