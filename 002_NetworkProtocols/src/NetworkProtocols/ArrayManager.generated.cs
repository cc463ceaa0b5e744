/*
 * Converts a fixed set of enum types to and from a byte array, writing each value as a four-byte
 * integer and each list as a four-byte element count followed by its elements. Writers take the
 * buffer and the offset by ref. They call EnsureArrayIsLargeEnough for the bytes they are about to
 * write, copy BitConverter bytes at the offset, and then advance the offset, so calls made one
 * after another on the same buffer lay fields end to end. Readers advance the offset the same way,
 * so a buffer must be read back with the same calls in the same order it was written. Byte order
 * is whatever BitConverter uses on the running platform, so the writing side and the reading side
 * must agree on it.
 */
using UnityEngine;

using System.Collections.Generic;
using System;
using System.Text;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    { 
        /// <summary>
        /// Writes a list as a four-byte count followed by each element through WriteeChatEntryType.
        /// That writer receives the same data and offset by ref, so the elements follow the count
        /// with no gap. ReadListeChatEntryType reverses this by reading the count first.
        /// </summary>
        public static void WriteListeChatEntryType(ref byte[] data, ref int offset, List<eChatEntryType> values)
        {
            // Room is ensured for the count header only; space for each element is left to the
            // per-element writer. Because data is passed by ref, this call may replace the
            // caller's array, so every later step works on the current reference.
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            // A null list throws here, after room for the header is ensured but before anything is
            // copied or the offset moves.
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            // offset now points just past the header, which is where the first element goes.
            offset += 4;
            foreach (var entry in values) { WriteeChatEntryType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads four bytes at offset as an int and casts it to eChatEntryType. The cast does not
        /// check that the number names a declared member, so any int read comes back unchanged as
        /// an enum value.
        /// </summary>
        public static eChatEntryType ReadeChatEntryType(byte[] data, ref int offset)
        {
            int parsedValue;
            // BitConverter.ToInt32 throws if fewer than four bytes remain from offset. In that
            // case offset is left unchanged, because the increment below has not run.
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eChatEntryType) parsedValue;
        }
            
        /// <summary>
        /// Reads a count and then that many elements, leaving offset past the last one. A count of
        /// zero yields an empty list and consumes only the four header bytes.
        /// </summary>
        public static List<eChatEntryType> ReadListeChatEntryType(byte[] data, ref int offset)
        {
            List<eChatEntryType> entries = new List<eChatEntryType>();
            // The count is taken straight from the buffer. A negative value makes the loop below
            // skip entirely, which also yields an empty list.
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Each pass reads at the offset left by the previous pass. If the buffer ends partway,
            // the throw leaves the caller's offset past the elements already read, and the partly
            // built list is discarded.
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeChatEntryType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Writes the value as a four-byte int at offset and advances offset by four. Example:
        /// writing at offset 6 fills bytes 6 to 9 and leaves offset at 10.
        /// </summary>
        public static void WriteeGuildOperationType(ref byte[] data, ref int offset, eGuildOperationType value)
        {
            // A single size value drives both the room check and the copy, so the two cannot
            // disagree.
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            // GetBytes builds a temporary four-byte array in platform byte order, and only its
            // bytes are copied into data.
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Example: a list of three values written at offset 0 takes 4 + 3 × 4 = 16 bytes. The
        /// count sits in bytes 0 to 3, the values in 4 to 7, 8 to 11 and 12 to 15, and offset ends
        /// at 16.
        /// </summary>
        public static void WriteListeGuildOperationType(ref byte[] data, ref int offset, List<eGuildOperationType> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            // Each element's write ensures its own four bytes, so the array can be replaced while
            // this loop runs.
            foreach (var entry in values) { WriteeGuildOperationType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Mirror of WriteeGuildOperationType: reads four bytes at offset and casts them without
        /// any range check.
        /// </summary>
        public static eGuildOperationType ReadeGuildOperationType(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eGuildOperationType) parsedValue;
        }
            
        /// <summary>
        /// Reads back what WriteListeGuildOperationType writes. For the sixteen-byte example it
        /// reads count 3 and then three values, leaving offset at 16.
        /// </summary>
        public static List<eGuildOperationType> ReadListeGuildOperationType(byte[] data, ref int offset)
        {
            List<eGuildOperationType> entries = new List<eGuildOperationType>();
            // The four-byte count must come first, since every element offset depends on it.
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeGuildOperationType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Same four-byte layout as the other enum writers. The offset grows by four per call, and
        /// the array may be replaced by the room check.
        /// </summary>
        public static void WriteeChatSystemMessageType(ref byte[] data, ref int offset, eChatSystemMessageType value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the count and then each value. An empty list writes only the four-byte header,
        /// which reads back as an empty list.
        /// </summary>
        public static void WriteListeChatSystemMessageType(ref byte[] data, ref int offset, List<eChatSystemMessageType> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeChatSystemMessageType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Returns whatever int sits at offset as an eChatSystemMessageType, including numbers with
        /// no declared member.
        /// </summary>
        public static eChatSystemMessageType ReadeChatSystemMessageType(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eChatSystemMessageType) parsedValue;
        }
            
        /// <summary>
        /// Consumes 4 + 4 × count bytes on success. Example: count 2 at offset 20 reads values at
        /// 24 and 28 and ends at 28 + 4 = 32.
        /// </summary>
        public static List<eChatSystemMessageType> ReadListeChatSystemMessageType(byte[] data, ref int offset)
        {
            List<eChatSystemMessageType> entries = new List<eChatSystemMessageType>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeChatSystemMessageType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Writes eChatReportReason as its int value in four bytes at offset, then moves offset
        /// past them.
        /// </summary>
        public static void WriteeChatReportReason(ref byte[] data, ref int offset, eChatReportReason value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes a four-byte count, then one four-byte entry per element, in list order.
        /// </summary>
        public static void WriteListeChatReportReason(ref byte[] data, ref int offset, List<eChatReportReason> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeChatReportReason(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads four bytes as an eChatReportReason. Fewer than four remaining bytes throws before
        /// offset moves.
        /// </summary>
        public static eChatReportReason ReadeChatReportReason(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eChatReportReason) parsedValue;
        }
            
        /// <summary>
        /// Rebuilds the list in the order it was written. A negative count read from the buffer
        /// gives an empty list.
        /// </summary>
        public static List<eChatReportReason> ReadListeChatReportReason(byte[] data, ref int offset)
        {
            List<eChatReportReason> entries = new List<eChatReportReason>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeChatReportReason(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Four-byte write of eChatReportStatus. The offset passed in is where the value lands, and
        /// the offset passed back is four bytes further on.
        /// </summary>
        public static void WriteeChatReportStatus(ref byte[] data, ref int offset, eChatReportStatus value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the list length first, so a reader knows how many four-byte values follow.
        /// </summary>
        public static void WriteListeChatReportStatus(ref byte[] data, ref int offset, List<eChatReportStatus> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeChatReportStatus(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Decodes four bytes at offset into eChatReportStatus without range checking and moves
        /// offset by four.
        /// </summary>
        public static eChatReportStatus ReadeChatReportStatus(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eChatReportStatus) parsedValue;
        }
            
        /// <summary>
        /// Reads the length and then each eChatReportStatus. A throw partway leaves offset past the
        /// values already consumed.
        /// </summary>
        public static List<eChatReportStatus> ReadListeChatReportStatus(byte[] data, ref int offset)
        {
            List<eChatReportStatus> entries = new List<eChatReportStatus>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeChatReportStatus(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Stores eRegistrationStatus as four bytes at offset and advances offset, after ensuring
        /// room for them.
        /// </summary>
        public static void WriteeRegistrationStatus(ref byte[] data, ref int offset, eRegistrationStatus value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the count header and then each status. Each per-element write ensures its own
        /// room.
        /// </summary>
        public static void WriteListeRegistrationStatus(ref byte[] data, ref int offset, List<eRegistrationStatus> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeRegistrationStatus(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads eRegistrationStatus from four bytes; any int, declared or not, is returned.
        /// </summary>
        public static eRegistrationStatus ReadeRegistrationStatus(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eRegistrationStatus) parsedValue;
        }
            
        /// <summary>
        /// Reads count, then count statuses. Example: count 1 at offset 0 reads one value at 4 and
        /// leaves offset at 8.
        /// </summary>
        public static List<eRegistrationStatus> ReadListeRegistrationStatus(byte[] data, ref int offset)
        {
            List<eRegistrationStatus> entries = new List<eRegistrationStatus>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeRegistrationStatus(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Writes eGameType as a four-byte int and moves offset forward four.
        /// </summary>
        public static void WriteeGameType(ref byte[] data, ref int offset, eGameType value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// A list of n values takes 4 + 4n bytes: the count header and then one four-byte slot per
        /// value.
        /// </summary>
        public static void WriteListeGameType(ref byte[] data, ref int offset, List<eGameType> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeGameType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads one eGameType from four bytes at offset, with no check against declared members.
        /// </summary>
        public static eGameType ReadeGameType(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eGameType) parsedValue;
        }
            
        /// <summary>
        /// Reads the header count and that many eGameType values, advancing the shared offset
        /// throughout.
        /// </summary>
        public static List<eGameType> ReadListeGameType(byte[] data, ref int offset)
        {
            List<eGameType> entries = new List<eGameType>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeGameType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Four-byte write of eMapGameType at offset. The room check runs first so the copy stays
        /// within the array.
        /// </summary>
        public static void WriteeMapGameType(ref byte[] data, ref int offset, eMapGameType value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Count header first and then each eMapGameType, the order ReadListeMapGameType expects.
        /// </summary>
        public static void WriteListeMapGameType(ref byte[] data, ref int offset, List<eMapGameType> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeMapGameType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads four bytes as eMapGameType. The cast returns undeclared numbers as they are.
        /// </summary>
        public static eMapGameType ReadeMapGameType(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eMapGameType) parsedValue;
        }
            
        /// <summary>
        /// Returns an empty list for a zero or negative count; otherwise it reads count values of
        /// four bytes each.
        /// </summary>
        public static List<eMapGameType> ReadListeMapGameType(byte[] data, ref int offset)
        {
            List<eMapGameType> entries = new List<eMapGameType>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeMapGameType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Writes eLobbyRequestResult as an int in four bytes and advances offset.
        /// </summary>
        public static void WriteeLobbyRequestResult(ref byte[] data, ref int offset, eLobbyRequestResult value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the length and then each result. A null list throws before offset moves.
        /// </summary>
        public static void WriteListeLobbyRequestResult(ref byte[] data, ref int offset, List<eLobbyRequestResult> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeLobbyRequestResult(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads a four-byte eLobbyRequestResult at offset and steps offset past it.
        /// </summary>
        public static eLobbyRequestResult ReadeLobbyRequestResult(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eLobbyRequestResult) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and then each result in written order. Running out of bytes throws from
        /// BitConverter.ToInt32.
        /// </summary>
        public static List<eLobbyRequestResult> ReadListeLobbyRequestResult(byte[] data, ref int offset)
        {
            List<eLobbyRequestResult> entries = new List<eLobbyRequestResult>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeLobbyRequestResult(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Stores ePlayerPresence in four bytes at offset, after room for them is ensured.
        /// </summary>
        public static void WriteePlayerPresence(ref byte[] data, ref int offset, ePlayerPresence value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes a four-byte count, then one four-byte ePlayerPresence per element.
        /// </summary>
        public static void WriteListePlayerPresence(ref byte[] data, ref int offset, List<ePlayerPresence> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteePlayerPresence(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads ePlayerPresence from four bytes with no range check and advances offset by four.
        /// </summary>
        public static ePlayerPresence ReadePlayerPresence(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (ePlayerPresence) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and then the values. Example: count 4 at offset 8 reads values at 12,
        /// 16, 20 and 24, ending at 28.
        /// </summary>
        public static List<ePlayerPresence> ReadListePlayerPresence(byte[] data, ref int offset)
        {
            List<ePlayerPresence> entries = new List<ePlayerPresence>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadePlayerPresence(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Four-byte write of eQuestRewardType. The offset advances only after the copy succeeds.
        /// </summary>
        public static void WriteeQuestRewardType(ref byte[] data, ref int offset, eQuestRewardType value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the list length and then each eQuestRewardType at consecutive four-byte offsets.
        /// </summary>
        public static void WriteListeQuestRewardType(ref byte[] data, ref int offset, List<eQuestRewardType> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeQuestRewardType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads eQuestRewardType from four bytes, returning undeclared ints unchanged.
        /// </summary>
        public static eQuestRewardType ReadeQuestRewardType(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eQuestRewardType) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and then each reward type. A zero count gives an empty list after four
        /// bytes.
        /// </summary>
        public static List<eQuestRewardType> ReadListeQuestRewardType(byte[] data, ref int offset)
        {
            List<eQuestRewardType> entries = new List<eQuestRewardType>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeQuestRewardType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Writes eQuestTaskType as a four-byte int at offset, then moves offset.
        /// </summary>
        public static void WriteeQuestTaskType(ref byte[] data, ref int offset, eQuestTaskType value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Count header and then each eQuestTaskType. The array may be replaced by any of the room
        /// checks.
        /// </summary>
        public static void WriteListeQuestTaskType(ref byte[] data, ref int offset, List<eQuestTaskType> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeQuestTaskType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads four bytes at offset as an eQuestTaskType without validating the value.
        /// </summary>
        public static eQuestTaskType ReadeQuestTaskType(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eQuestTaskType) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and that many task types. Offset ends 4 + 4 × count bytes after its
        /// start.
        /// </summary>
        public static List<eQuestTaskType> ReadListeQuestTaskType(byte[] data, ref int offset)
        {
            List<eQuestTaskType> entries = new List<eQuestTaskType>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeQuestTaskType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Stores eServerRegion as four bytes and advances offset past them.
        /// </summary>
        public static void WriteeServerRegion(ref byte[] data, ref int offset, eServerRegion value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the list length first, then each eServerRegion in order.
        /// </summary>
        public static void WriteListeServerRegion(ref byte[] data, ref int offset, List<eServerRegion> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeServerRegion(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads eServerRegion from four bytes. Too few bytes left throws with offset unchanged.
        /// </summary>
        public static eServerRegion ReadeServerRegion(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eServerRegion) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and that many regions, rebuilding the list in written order.
        /// </summary>
        public static List<eServerRegion> ReadListeServerRegion(byte[] data, ref int offset)
        {
            List<eServerRegion> entries = new List<eServerRegion>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeServerRegion(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Writes eClientHandshakeOutcome as a four-byte int at offset.
        /// </summary>
        public static void WriteeClientHandshakeOutcome(ref byte[] data, ref int offset, eClientHandshakeOutcome value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the count and then each outcome, four bytes apiece.
        /// </summary>
        public static void WriteListeClientHandshakeOutcome(ref byte[] data, ref int offset, List<eClientHandshakeOutcome> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeClientHandshakeOutcome(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads four bytes as eClientHandshakeOutcome; no check against declared members.
        /// </summary>
        public static eClientHandshakeOutcome ReadeClientHandshakeOutcome(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eClientHandshakeOutcome) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and then the outcomes. A negative count yields an empty list.
        /// </summary>
        public static List<eClientHandshakeOutcome> ReadListeClientHandshakeOutcome(byte[] data, ref int offset)
        {
            List<eClientHandshakeOutcome> entries = new List<eClientHandshakeOutcome>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeClientHandshakeOutcome(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Four-byte write of eSeasonDaysLeftType, after room for the bytes is ensured.
        /// </summary>
        public static void WriteeSeasonDaysLeftType(ref byte[] data, ref int offset, eSeasonDaysLeftType value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the length header and then one four-byte value per element.
        /// </summary>
        public static void WriteListeSeasonDaysLeftType(ref byte[] data, ref int offset, List<eSeasonDaysLeftType> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeSeasonDaysLeftType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads eSeasonDaysLeftType from four bytes at offset and moves offset by four.
        /// </summary>
        public static eSeasonDaysLeftType ReadeSeasonDaysLeftType(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eSeasonDaysLeftType) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and then each value. Example: count 0 at offset 40 returns an empty list
        /// with offset 44.
        /// </summary>
        public static List<eSeasonDaysLeftType> ReadListeSeasonDaysLeftType(byte[] data, ref int offset)
        {
            List<eSeasonDaysLeftType> entries = new List<eSeasonDaysLeftType>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeSeasonDaysLeftType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Stores eAuthRegisterUserStatus as a four-byte int and moves offset forward.
        /// </summary>
        public static void WriteeAuthRegisterUserStatus(ref byte[] data, ref int offset, eAuthRegisterUserStatus value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Count first, then each status, in the order the reader consumes them.
        /// </summary>
        public static void WriteListeAuthRegisterUserStatus(ref byte[] data, ref int offset, List<eAuthRegisterUserStatus> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeAuthRegisterUserStatus(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads four bytes as eAuthRegisterUserStatus; any int is accepted by the cast.
        /// </summary>
        public static eAuthRegisterUserStatus ReadeAuthRegisterUserStatus(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eAuthRegisterUserStatus) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and that many statuses. A throw partway leaves offset past the values
        /// already read.
        /// </summary>
        public static List<eAuthRegisterUserStatus> ReadListeAuthRegisterUserStatus(byte[] data, ref int offset)
        {
            List<eAuthRegisterUserStatus> entries = new List<eAuthRegisterUserStatus>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeAuthRegisterUserStatus(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Writes eTargettedOfferType as a four-byte int at offset.
        /// </summary>
        public static void WriteeTargettedOfferType(ref byte[] data, ref int offset, eTargettedOfferType value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the length and then each offer type. A null list throws before anything is
        /// copied.
        /// </summary>
        public static void WriteListeTargettedOfferType(ref byte[] data, ref int offset, List<eTargettedOfferType> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeTargettedOfferType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads one eTargettedOfferType from four bytes and advances offset.
        /// </summary>
        public static eTargettedOfferType ReadeTargettedOfferType(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eTargettedOfferType) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and then the offer types in written order.
        /// </summary>
        public static List<eTargettedOfferType> ReadListeTargettedOfferType(byte[] data, ref int offset)
        {
            List<eTargettedOfferType> entries = new List<eTargettedOfferType>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeTargettedOfferType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Four-byte write of eAuthLoginUserStatus, with the room check before the copy.
        /// </summary>
        public static void WriteeAuthLoginUserStatus(ref byte[] data, ref int offset, eAuthLoginUserStatus value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the count header and then each status at the next four-byte offset.
        /// </summary>
        public static void WriteListeAuthLoginUserStatus(ref byte[] data, ref int offset, List<eAuthLoginUserStatus> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeAuthLoginUserStatus(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads eAuthLoginUserStatus from four bytes with no range check.
        /// </summary>
        public static eAuthLoginUserStatus ReadeAuthLoginUserStatus(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eAuthLoginUserStatus) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and then each status, consuming 4 + 4 × count bytes.
        /// </summary>
        public static List<eAuthLoginUserStatus> ReadListeAuthLoginUserStatus(byte[] data, ref int offset)
        {
            List<eAuthLoginUserStatus> entries = new List<eAuthLoginUserStatus>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeAuthLoginUserStatus(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Stores ePartType as four bytes at offset and advances offset.
        /// </summary>
        public static void WriteePartType(ref byte[] data, ref int offset, ePartType value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the list length and then each ePartType.
        /// </summary>
        public static void WriteListePartType(ref byte[] data, ref int offset, List<ePartType> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteePartType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads ePartType from four bytes; undeclared values come back unchanged.
        /// </summary>
        public static ePartType ReadePartType(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (ePartType) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and that many part types. A zero or negative count returns an empty
        /// list.
        /// </summary>
        public static List<ePartType> ReadListePartType(byte[] data, ref int offset)
        {
            List<ePartType> entries = new List<ePartType>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadePartType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Writes eSceneID as a four-byte int and steps offset past it.
        /// </summary>
        public static void WriteeSceneID(ref byte[] data, ref int offset, eSceneID value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Count header first, then each eSceneID, four bytes apiece.
        /// </summary>
        public static void WriteListeSceneID(ref byte[] data, ref int offset, List<eSceneID> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeSceneID(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads four bytes at offset as an eSceneID and advances offset.
        /// </summary>
        public static eSceneID ReadeSceneID(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eSceneID) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and then the scene IDs. Example: count 2 at offset 0 ends with offset
        /// 12.
        /// </summary>
        public static List<eSceneID> ReadListeSceneID(byte[] data, ref int offset)
        {
            List<eSceneID> entries = new List<eSceneID>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeSceneID(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
        /// <summary>
        /// Writes eRecipeEntryType as a four-byte int at offset, after room is ensured.
        /// </summary>
        public static void WriteeRecipeEntryType(ref byte[] data, ref int offset, eRecipeEntryType value)
        {
            int size = 4;
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, size);
            offset += size;
        }
        
        /// <summary>
        /// Writes the length and then each recipe entry type in list order.
        /// </summary>
        public static void WriteListeRecipeEntryType(ref byte[] data, ref int offset, List<eRecipeEntryType> values)
        {
            ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach (var entry in values) { WriteeRecipeEntryType(ref data, ref offset, entry); }
        }
        
        /// <summary>
        /// Reads eRecipeEntryType from four bytes without validating it against declared members.
        /// </summary>
        public static eRecipeEntryType ReadeRecipeEntryType(byte[] data, ref int offset)
        {
            int parsedValue;
            parsedValue = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eRecipeEntryType) parsedValue;
        }
            
        /// <summary>
        /// Reads the count and that many values. Running out of bytes throws, with offset past
        /// whatever was already read.
        /// </summary>
        public static List<eRecipeEntryType> ReadListeRecipeEntryType(byte[] data, ref int offset)
        {
            List<eRecipeEntryType> entries = new List<eRecipeEntryType>();
            int count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < count; ++i)
            {
                var entry = ReadeRecipeEntryType(data, ref offset);
                entries.Add(entry);
            }
            return entries;
        }
    }
}
