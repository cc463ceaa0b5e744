/*
 * Encodes and decodes a set of enumeration types, and lists of them, to and from a byte array,
 * with each value stored as a four-byte Int32 produced by BitConverter. The list writers put a
 * four-byte element count first and then call the single-value writer once per element. The list
 * readers read that count and then call the single-value reader the same number of times. Every
 * method takes the caller's offset by ref and advances it by exactly the bytes written or read, so
 * successive calls lay fields out back to back. Because of this, a reader must call the methods in
 * the same order the writer used. The writers pass the array by ref to EnsureArrayIsLargeEnough
 * before copying.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols {
    public static partial class ArrayManager {
        /// <summary>
        /// Lays out a four-byte element count followed by four bytes per element, so a list of n
        /// values takes 4 + 4n bytes. For three values written at offset 10, the count fills bytes
        /// 10 to 13, the elements fill 14 to 17, 18 to 21 and 22 to 25, and offset ends at 26.
        /// </summary>
        public static void WriteListeMatchmakingState(ref byte[] data, ref int offset, List<eMatchmakingState> values)
        {
            // Reserves room only for the count; each element's space is reserved inside the
            // per-element writer, so a single list write may enlarge the buffer several times.
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            // values.Count is first read here, so a null list throws after the count's space has
            // been reserved but before offset moves, leaving the caller's offset where it was.
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            // Elements go out in the list's enumeration order, and ReadListeMatchmakingState
            // appends them in that same order, so the list round-trips with its order intact.
            foreach(var val in values) WriteeMatchmakingState(ref data, ref offset, val);
        }
        
        /// <summary>
        /// Interprets the four bytes at offset as a signed Int32 in the machine's byte order and
        /// casts it to the enum. The cast accepts any integer, so a value such as 99 is returned
        /// even when no member has it.
        /// </summary>
        public static eMatchmakingState ReadeMatchmakingState(byte[] data, ref int offset)
        {
            // BitConverter.ToInt32 throws when fewer than four bytes remain from offset; because
            // the increment comes after it, offset keeps its old value on that failure.
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eMatchmakingState)val;
        }
        
        /// <summary>
        /// Reverses WriteListeMatchmakingState: reads the count prefix, then that many four-byte
        /// values, and returns a newly created list on each call.
        /// </summary>
        public static List<eMatchmakingState> ReadListeMatchmakingState(byte[] data, ref int offset)
        {
            var result = new List<eMatchmakingState>();
            // A count of zero or a negative count skips the loop entirely, so the result is an
            // empty list and offset has moved by four only.
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                // Each element read advances the shared offset, so if a read throws partway
                // through, the caller's offset already sits past the elements read so far, and the
                // partial list is not returned.
                var next = ReadeMatchmakingState(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// Stores the enum as its Int32 value in four bytes at offset. A member whose value is 2,
        /// written at offset 0 on a little-endian machine, yields bytes 02 00 00 00 and leaves
        /// offset at 4.
        /// </summary>
        public static void WriteeMatchmakingType(ref byte[] data, ref int offset, eMatchmakingType value)
        {
            var _size = 4;
            // data is passed by ref, so the size check may replace the caller's array; if it does,
            // any other reference still pointing at the old array sees neither this write nor
            // later ones.
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            // Array.Copy throws when the destination lacks four bytes from offset, which is why
            // the size check must run first.
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            // The writer's _size and the reader's literal 4 must stay equal; a mismatch would
            // shift every field that follows in the buffer.
            offset += _size;
        }
        
        /// <summary>
        /// An empty list writes only the count, as four zero bytes, and advances offset by four.
        /// </summary>
        public static void WriteListeMatchmakingType(ref byte[] data, ref int offset, List<eMatchmakingType> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeMatchmakingType(ref data, ref offset, val);
        }
        
        /// <summary>
        /// Takes data without ref because reading never replaces the array; offset is the only
        /// argument that comes back changed.
        /// </summary>
        public static eMatchmakingType ReadeMatchmakingType(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eMatchmakingType)val;
        }
        
        /// <summary>
        /// The buffer carries no type tags, so this must be called exactly where
        /// WriteListeMatchmakingType put the list. Called on bytes from a single-value writer, it
        /// would treat that value as the element count.
        /// </summary>
        public static List<eMatchmakingType> ReadListeMatchmakingType(byte[] data, ref int offset)
        {
            var result = new List<eMatchmakingType>();
            // The count is used as read, so a large count in the bytes makes the loop keep reading
            // until ToInt32 throws at the end of the array.
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeMatchmakingType(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// Negative members encode in two's complement: -1 becomes FF FF FF FF and reads back as
        /// -1, since both directions use signed Int32.
        /// </summary>
        public static void WriteeMatchmakingEvent(ref byte[] data, ref int offset, eMatchmakingEvent value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            // BitConverter.GetBytes returns a new four-byte array for each call, which Array.Copy
            // then places at offset.
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        /// <summary>
        /// Five events written at offset 0 take 4 + 5 × 4 = 24 bytes: the count 5 goes in bytes 0
        /// to 3, then the events follow, and offset ends at 24.
        /// </summary>
        public static void WriteListeMatchmakingEvent(ref byte[] data, ref int offset, List<eMatchmakingEvent> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeMatchmakingEvent(ref data, ref offset, val);
        }
        
        /// <summary>
        /// On a little-endian machine, bytes 05 00 00 00 at offset 40 decode to the member with
        /// value 5, and offset becomes 44.
        /// </summary>
        public static eMatchmakingEvent ReadeMatchmakingEvent(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eMatchmakingEvent)val;
        }
        
        /// <summary>
        /// Results come back in the order the writer enumerated them, with one entry per counted
        /// element, duplicates included.
        /// </summary>
        public static List<eMatchmakingEvent> ReadListeMatchmakingEvent(byte[] data, ref int offset)
        {
            var result = new List<eMatchmakingEvent>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeMatchmakingEvent(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// Byte order follows BitConverter.IsLittleEndian on each machine, so a writer and a reader
        /// on machines with different byte order would not agree on the value.
        /// </summary>
        public static void WriteeApproximateWaitTime(ref byte[] data, ref int offset, eApproximateWaitTime value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        /// <summary>
        /// The count is a signed four-byte integer taken straight from List.Count, so it always
        /// fits in the four bytes reserved for it.
        /// </summary>
        public static void WriteListeApproximateWaitTime(ref byte[] data, ref int offset, List<eApproximateWaitTime> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeApproximateWaitTime(ref data, ref offset, val);
        }
        
        /// <summary>
        /// No range check follows the cast, so the returned value can lie outside the declared
        /// members and reach a switch's default branch.
        /// </summary>
        public static eApproximateWaitTime ReadeApproximateWaitTime(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eApproximateWaitTime)val;
        }
        
        /// <summary>
        /// A count of 2 at offset 8 moves offset to 12, the two values move it to 16 and then 20,
        /// and 20 is what the caller sees afterwards.
        /// </summary>
        public static List<eApproximateWaitTime> ReadListeApproximateWaitTime(byte[] data, ref int offset)
        {
            var result = new List<eApproximateWaitTime>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeApproximateWaitTime(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// Writes at whatever offset the caller passes, with no alignment, so the fields written
        /// before it decide where these four bytes land.
        /// </summary>
        public static void WriteeApproximatePopulation(ref byte[] data, ref int offset, eApproximatePopulation value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        /// <summary>
        /// Element writes share the same ref offset, so after the loop offset points just past the
        /// last element, ready for the next field.
        /// </summary>
        public static void WriteListeApproximatePopulation(ref byte[] data, ref int offset, List<eApproximatePopulation> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeApproximatePopulation(ref data, ref offset, val);
        }
        
        /// <summary>
        /// Decodes a single value and consumes four bytes regardless of what the value is.
        /// </summary>
        public static eApproximatePopulation ReadeApproximatePopulation(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eApproximatePopulation)val;
        }
        
        /// <summary>
        /// A buffer holding count 1 followed by 03 00 00 00 (little-endian) returns a one-element
        /// list containing value 3 and advances offset by eight.
        /// </summary>
        public static List<eApproximatePopulation> ReadListeApproximatePopulation(byte[] data, ref int offset)
        {
            var result = new List<eApproximatePopulation>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeApproximatePopulation(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// The (int) cast exposes the enum's integer value, which is what GetBytes serializes; the
        /// member name never reaches the buffer.
        /// </summary>
        public static void WriteePartyJoinResponses(ref byte[] data, ref int offset, ePartyJoinResponses value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        /// <summary>
        /// A list holding the same response twice writes it twice, because nothing merges
        /// duplicates.
        /// </summary>
        public static void WriteListePartyJoinResponses(ref byte[] data, ref int offset, List<ePartyJoinResponses> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteePartyJoinResponses(ref data, ref offset, val);
        }
        
        /// <summary>
        /// With data.Length bytes available, an offset of data.Length - 4 is the last position that
        /// succeeds; one byte later, ToInt32 throws.
        /// </summary>
        public static ePartyJoinResponses ReadePartyJoinResponses(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (ePartyJoinResponses)val;
        }
        
        /// <summary>
        /// The count and the elements come from the same array, so the whole list must already be
        /// present in data before this is called.
        /// </summary>
        public static List<ePartyJoinResponses> ReadListePartyJoinResponses(byte[] data, ref int offset)
        {
            var result = new List<ePartyJoinResponses>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadePartyJoinResponses(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// Placement depends only on the offset passed in; writing again at the same offset
        /// overwrites those four bytes, since no record of earlier writes is kept.
        /// </summary>
        public static void WriteePartyOperationStatus(ref byte[] data, ref int offset, ePartyOperationStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        /// <summary>
        /// Four statuses at offset 100 fill bytes 100 to 119: the count goes at 100 to 103, the
        /// statuses at 104, 108, 112 and 116, and offset ends at 120.
        /// </summary>
        public static void WriteListePartyOperationStatus(ref byte[] data, ref int offset, List<ePartyOperationStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteePartyOperationStatus(ref data, ref offset, val);
        }
        
        public static ePartyOperationStatus ReadePartyOperationStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (ePartyOperationStatus)val;
        }
        
        /// <summary>
        /// No overall length check runs before the loop, so a truncated buffer is only detected
        /// when an element read runs out of bytes.
        /// </summary>
        public static List<ePartyOperationStatus> ReadListePartyOperationStatus(byte[] data, ref int offset)
        {
            var result = new List<ePartyOperationStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadePartyOperationStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// Produces the bytes that ReadeFriendOperationStatus consumes; the pair round-trips any
        /// Int32 value of the enum, declared or not.
        /// </summary>
        public static void WriteeFriendOperationStatus(ref byte[] data, ref int offset, eFriendOperationStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeFriendOperationStatus(ref byte[] data, ref int offset, List<eFriendOperationStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeFriendOperationStatus(ref data, ref offset, val);
        }
        
        public static eFriendOperationStatus ReadeFriendOperationStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eFriendOperationStatus)val;
        }
        
        public static List<eFriendOperationStatus> ReadListeFriendOperationStatus(byte[] data, ref int offset)
        {
            var result = new List<eFriendOperationStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeFriendOperationStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// Value 7 written at offset 12 on a little-endian machine fills bytes 12 to 15 with 07 00
        /// 00 00, and offset becomes 16.
        /// </summary>
        public static void WriteeFriendlyGameOperationStatus(ref byte[] data, ref int offset, eFriendlyGameOperationStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeFriendlyGameOperationStatus(ref byte[] data, ref int offset, List<eFriendlyGameOperationStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeFriendlyGameOperationStatus(ref data, ref offset, val);
        }
        
        public static eFriendlyGameOperationStatus ReadeFriendlyGameOperationStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eFriendlyGameOperationStatus)val;
        }
        
        /// <summary>
        /// Two calls in a row read two consecutive lists, since the first call leaves offset just
        /// after its own last element.
        /// </summary>
        public static List<eFriendlyGameOperationStatus> ReadListeFriendlyGameOperationStatus(byte[] data, ref int offset)
        {
            var result = new List<eFriendlyGameOperationStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeFriendlyGameOperationStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        public static void WriteeCreateFriendRequestStatus(ref byte[] data, ref int offset, eCreateFriendRequestStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeCreateFriendRequestStatus(ref byte[] data, ref int offset, List<eCreateFriendRequestStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeCreateFriendRequestStatus(ref data, ref offset, val);
        }
        
        /// <summary>
        /// offset must be non-negative; ToInt32 throws for a negative start index, and offset does
        /// not change.
        /// </summary>
        public static eCreateFriendRequestStatus ReadeCreateFriendRequestStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eCreateFriendRequestStatus)val;
        }
        
        public static List<eCreateFriendRequestStatus> ReadListeCreateFriendRequestStatus(byte[] data, ref int offset)
        {
            var result = new List<eCreateFriendRequestStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeCreateFriendRequestStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        public static void WriteeDeleteFriendStatus(ref byte[] data, ref int offset, eDeleteFriendStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        /// <summary>
        /// A list of 1000 entries occupies 4 + 4000 bytes, reserved through 1001 separate size
        /// checks: one for the count and one per element.
        /// </summary>
        public static void WriteListeDeleteFriendStatus(ref byte[] data, ref int offset, List<eDeleteFriendStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeDeleteFriendStatus(ref data, ref offset, val);
        }
        
        public static eDeleteFriendStatus ReadeDeleteFriendStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eDeleteFriendStatus)val;
        }
        
        public static List<eDeleteFriendStatus> ReadListeDeleteFriendStatus(byte[] data, ref int offset)
        {
            var result = new List<eDeleteFriendStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeDeleteFriendStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        public static void WriteeFriendRequestActionStatus(ref byte[] data, ref int offset, eFriendRequestActionStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeFriendRequestActionStatus(ref byte[] data, ref int offset, List<eFriendRequestActionStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeFriendRequestActionStatus(ref data, ref offset, val);
        }
        
        public static eFriendRequestActionStatus ReadeFriendRequestActionStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eFriendRequestActionStatus)val;
        }
        
        public static List<eFriendRequestActionStatus> ReadListeFriendRequestActionStatus(byte[] data, ref int offset)
        {
            var result = new List<eFriendRequestActionStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeFriendRequestActionStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        public static void WriteeGetFriendRequestsStatus(ref byte[] data, ref int offset, eGetFriendRequestsStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeGetFriendRequestsStatus(ref byte[] data, ref int offset, List<eGetFriendRequestsStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeGetFriendRequestsStatus(ref data, ref offset, val);
        }
        
        public static eGetFriendRequestsStatus ReadeGetFriendRequestsStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eGetFriendRequestsStatus)val;
        }
        
        public static List<eGetFriendRequestsStatus> ReadListeGetFriendRequestsStatus(byte[] data, ref int offset)
        {
            var result = new List<eGetFriendRequestsStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeGetFriendRequestsStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// The value is not compared with the enum's members before writing, so a status cast from
        /// an arbitrary integer is written as it is.
        /// </summary>
        public static void WriteeGetFriendsStatus(ref byte[] data, ref int offset, eGetFriendsStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeGetFriendsStatus(ref byte[] data, ref int offset, List<eGetFriendsStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeGetFriendsStatus(ref data, ref offset, val);
        }
        
        public static eGetFriendsStatus ReadeGetFriendsStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eGetFriendsStatus)val;
        }
        
        public static List<eGetFriendsStatus> ReadListeGetFriendsStatus(byte[] data, ref int offset)
        {
            var result = new List<eGetFriendsStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeGetFriendsStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// Uses the same four-byte layout as the other enum writers here, so the bytes alone do not
        /// reveal which enum they belong to.
        /// </summary>
        public static void WriteeFacebookOperationStatus(ref byte[] data, ref int offset, eFacebookOperationStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeFacebookOperationStatus(ref byte[] data, ref int offset, List<eFacebookOperationStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeFacebookOperationStatus(ref data, ref offset, val);
        }
        
        public static eFacebookOperationStatus ReadeFacebookOperationStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eFacebookOperationStatus)val;
        }
        
        /// <summary>
        /// The returned list is newly allocated, so changing it affects neither data nor any
        /// earlier result.
        /// </summary>
        public static List<eFacebookOperationStatus> ReadListeFacebookOperationStatus(byte[] data, ref int offset)
        {
            var result = new List<eFacebookOperationStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeFacebookOperationStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        public static void WriteeSteamSyncOperationStatus(ref byte[] data, ref int offset, eSteamSyncOperationStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeSteamSyncOperationStatus(ref byte[] data, ref int offset, List<eSteamSyncOperationStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeSteamSyncOperationStatus(ref data, ref offset, val);
        }
        
        /// <summary>
        /// Reading at offset 0 from a four-byte array returns the value and leaves offset at 4,
        /// equal to data.Length.
        /// </summary>
        public static eSteamSyncOperationStatus ReadeSteamSyncOperationStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eSteamSyncOperationStatus)val;
        }
        
        public static List<eSteamSyncOperationStatus> ReadListeSteamSyncOperationStatus(byte[] data, ref int offset)
        {
            var result = new List<eSteamSyncOperationStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeSteamSyncOperationStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        public static void WriteeInviteFriendToParty(ref byte[] data, ref int offset, eInviteFriendToParty value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeInviteFriendToParty(ref byte[] data, ref int offset, List<eInviteFriendToParty> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeInviteFriendToParty(ref data, ref offset, val);
        }
        
        public static eInviteFriendToParty ReadeInviteFriendToParty(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eInviteFriendToParty)val;
        }
        
        /// <summary>
        /// For a zero count at offset 60, the result is empty and offset ends at 64; no element
        /// bytes are read.
        /// </summary>
        public static List<eInviteFriendToParty> ReadListeInviteFriendToParty(byte[] data, ref int offset)
        {
            var result = new List<eInviteFriendToParty>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeInviteFriendToParty(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        public static void WriteeSocialRewardType(ref byte[] data, ref int offset, eSocialRewardType value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeSocialRewardType(ref byte[] data, ref int offset, List<eSocialRewardType> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeSocialRewardType(ref data, ref offset, val);
        }
        
        public static eSocialRewardType ReadeSocialRewardType(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eSocialRewardType)val;
        }
        
        public static List<eSocialRewardType> ReadListeSocialRewardType(byte[] data, ref int offset)
        {
            var result = new List<eSocialRewardType>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeSocialRewardType(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        public static void WriteeSocialRewardOperationStatus(ref byte[] data, ref int offset, eSocialRewardOperationStatus value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        public static void WriteListeSocialRewardOperationStatus(ref byte[] data, ref int offset, List<eSocialRewardOperationStatus> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeSocialRewardOperationStatus(ref data, ref offset, val);
        }
        
        public static eSocialRewardOperationStatus ReadeSocialRewardOperationStatus(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eSocialRewardOperationStatus)val;
        }
        
        public static List<eSocialRewardOperationStatus> ReadListeSocialRewardOperationStatus(byte[] data, ref int offset)
        {
            var result = new List<eSocialRewardOperationStatus>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeSocialRewardOperationStatus(data, ref offset);
                result.Add(next);
            }
            return result;
        }
        
        /// <summary>
        /// After a successful call, offset is exactly four greater than before, and callers can
        /// rely on that to know where the next field starts.
        /// </summary>
        public static void WriteeToastType(ref byte[] data, ref int offset, eToastType value)
        {
            var _size = 4;
            EnsureArrayIsLargeEnough(ref data, offset, _size);
            Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, _size);
            offset += _size;
        }
        
        /// <summary>
        /// A list of two toasts followed by another field places the count, then the two values,
        /// then that field at the starting offset plus 12.
        /// </summary>
        public static void WriteListeToastType(ref byte[] data, ref int offset, List<eToastType> values)
        {
            EnsureArrayIsLargeEnough(ref data, offset, 4);
            Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
            offset += 4;
            foreach(var val in values) WriteeToastType(ref data, ref offset, val);
        }
        
        public static eToastType ReadeToastType(byte[] data, ref int offset)
        {
            var val = BitConverter.ToInt32(data, offset);
            offset += 4;
            return (eToastType)val;
        }
        
        /// <summary>
        /// Reading back a two-value toast list returns both values and moves offset by 12, the same
        /// amount the writer advanced it.
        /// </summary>
        public static List<eToastType> ReadListeToastType(byte[] data, ref int offset)
        {
            var result = new List<eToastType>();
            var count = BitConverter.ToInt32(data, offset);
            offset += 4;
            for(var i = 0; i < count; i++)
            {
                var next = ReadeToastType(data, ref offset);
                result.Add(next);
            }
            return result;
        }
    }
} // NetworkProtocols namespace
