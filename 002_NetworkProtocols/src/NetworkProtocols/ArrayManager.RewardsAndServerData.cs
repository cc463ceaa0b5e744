/*
 * Converts message objects, singly and as lists, between their own SerializeMessage output and a
 * shared byte buffer indexed by a caller-held offset. On the reading side, a record is a four-byte
 * length followed by that many payload bytes, and a list is a four-byte element count followed by
 * that many records. Every method takes offset by ref and leaves it just past what it handled, so
 * a sequence of writes and the matching reads must visit fields in the same order. Writers also
 * take the buffer by ref because EnsureArrayIsLargeEnough and WriteByteArray receive it by ref and
 * can leave a different array in the caller's variable. Readers copy each payload into its own
 * array before passing it to DeserializeMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    {
        /// <summary>
        /// Reads a count-prefixed list that starts at offset and leaves offset just past the last
        /// element, so the next read on the same buffer begins at the following field.
        /// </summary>
        public static List<RequestVirtualCurrencyTransaction> ReadListRequestVirtualCurrencyTransaction(byte[] data, ref int offset)
        {
            // A new list is built on each call; a count of zero returns it empty after consuming
            // only the four count bytes.
            List<RequestVirtualCurrencyTransaction> list = new List<RequestVirtualCurrencyTransaction>();
            // The count is read in the host's byte order, which matches how BitConverter.GetBytes
            // writes it on the writing side; BitConverter throws if fewer than four bytes remain
            // at offset.
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            // Example: a count of 3 runs three element reads, and each one moves offset past its
            // own length prefix and payload.
            for (int i = 0; i < arraySize; i++)
            {
                // Element reads run one after another on the shared offset; an exception from any
                // of them propagates and the partly filled list is discarded.
                var value = ReadRequestVirtualCurrencyTransaction(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Serializes the message into its own array first, then hands it to WriteByteArray, whose
        /// output must be the length-then-payload record that
        /// ReadResponseVirtualCurrencyTransaction parses.
        /// </summary>
        public static void WriteResponseVirtualCurrencyTransaction(ref byte[] data, ref int offset, ResponseVirtualCurrencyTransaction value)
        {
			var bytes = value.SerializeMessage();
			// Both data and offset go by ref, so the caller's variables see any array
			// WriteByteArray leaves behind and the position after the record.
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Writes the element count ahead of the elements so the list reader knows how many records
        /// to consume; elements go out in list order.
        /// </summary>
        public static void WriteListResponseVirtualCurrencyTransaction(ref byte[] data, ref int offset, List<ResponseVirtualCurrencyTransaction> values)
        {
			// Reserves space for the four count bytes before Array.Copy writes them; without it, a
			// buffer that ends at offset would make Array.Copy throw.
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			// The count goes out in host byte order, and a null list throws at values.Count.
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			// Each element writer advances offset, so records sit back to back with no padding; an
			// empty list writes only the four count bytes.
			foreach (var value in values)
			{
				WriteResponseVirtualCurrencyTransaction(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Reads one record, a four-byte length and then exactly that many payload bytes, into a
        /// newly constructed message.
        /// </summary>
        public static ResponseVirtualCurrencyTransaction ReadResponseVirtualCurrencyTransaction(byte[] data, ref int offset)
        {
			// Example: at offset 8 the length comes from bytes 8 to 11, and offset becomes 12
			// before any payload byte is read.
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			// Rejects lengths longer than what is left after the prefix. Example: data.Length 30
			// and offset 12 leave 18 bytes, so 18 passes and 19 throws
			// ArgumentOutOfRangeException, with offset already past the prefix.
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			ResponseVirtualCurrencyTransaction value = new ResponseVirtualCurrencyTransaction();
			// A buffer of exactly length bytes means DeserializeMessage cannot see the bytes of
			// the next record.
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			// offset moves past the payload before deserialization, so if DeserializeMessage
			// throws, the caller's offset already points at the next record.
			offset += length;
			// The instance comes from the parameterless constructor and is filled only from the
			// copied bytes.
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Reading back a list written by WriteListResponseVirtualCurrencyTransaction returns the
        /// elements in the order they were written.
        /// </summary>
        public static List<ResponseVirtualCurrencyTransaction> ReadListResponseVirtualCurrencyTransaction(byte[] data, ref int offset)
        {
            List<ResponseVirtualCurrencyTransaction> list = new List<ResponseVirtualCurrencyTransaction>();
            // Worked example: two records with payloads of 10 and 6 bytes, starting at offset 0,
            // use bytes 0 to 3 for the count, 4 to 7 and 8 to 17 for the first record, and 18 to
            // 21 and 22 to 27 for the second, leaving offset at 28.
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadResponseVirtualCurrencyTransaction(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// The payload is whatever SerializeMessage returns for this award; WriteByteArray places
        /// it at offset and moves offset past it.
        /// </summary>
        public static void WritePacketPlayerAward(ref byte[] data, ref int offset, PacketPlayerAward value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Count first, then each award in list order, which is the layout
        /// ReadListPacketPlayerAward expects.
        /// </summary>
        public static void WriteListPacketPlayerAward(ref byte[] data, ref int offset, List<PacketPlayerAward> values)
        {
			// The four count bytes need room in data before the raw Array.Copy below, which does
			// not grow the array itself.
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				// Offset keeps advancing through the loop, so the second award begins right where
				// the first one ends.
				WritePacketPlayerAward(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Inverse of WritePacketPlayerAward: the length prefix tells how many following bytes form
        /// one award.
        /// </summary>
        public static PacketPlayerAward ReadPacketPlayerAward(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			// A length of exactly data.Length minus offset is accepted and consumes the rest of
			// the buffer.
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			PacketPlayerAward value = new PacketPlayerAward();
			byte[] bytes = new byte[length];
			// Only the bytes of this record are copied; data itself is left unchanged.
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Returns as many awards as the leading count states, reading each with
        /// ReadPacketPlayerAward.
        /// </summary>
        public static List<PacketPlayerAward> ReadListPacketPlayerAward(byte[] data, ref int offset)
        {
            List<PacketPlayerAward> list = new List<PacketPlayerAward>();
            // If the count claims more elements than the buffer holds, the element read that runs
            // past the end throws and no list is returned.
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadPacketPlayerAward(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Appends one serialized hero-level reward at offset; the record size depends only on
        /// SerializeMessage's output length.
        /// </summary>
        public static void WritePacketHeroLevelReward(ref byte[] data, ref int offset, PacketHeroLevelReward value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Empty and non-empty lists differ only in the number of records after the count, so an
        /// empty list still round-trips as empty.
        /// </summary>
        public static void WriteListPacketHeroLevelReward(ref byte[] data, ref int offset, List<PacketHeroLevelReward> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			// Array.Copy writes into data at the current offset, and the offset is then advanced
			// by the same four bytes, keeping the two in step.
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WritePacketHeroLevelReward(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Parses one length-prefixed record; BitConverter throws if offset leaves fewer than four
        /// bytes for the prefix.
        /// </summary>
        public static PacketHeroLevelReward ReadPacketHeroLevelReward(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			// The bound uses the offset already moved past the prefix, so the four prefix bytes
			// are not counted as available payload.
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			PacketHeroLevelReward value = new PacketHeroLevelReward();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			// Deserialization runs on the private copy, so the caller may reuse or overwrite data
			// once the call returns.
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Reads the count, then that many records, in the order the matching writer produced them.
        /// </summary>
        public static List<PacketHeroLevelReward> ReadListPacketHeroLevelReward(byte[] data, ref int offset)
        {
            List<PacketHeroLevelReward> list = new List<PacketHeroLevelReward>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                // Each iteration depends on the previous one having left offset at a record
                // boundary.
                var value = ReadPacketHeroLevelReward(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Writes a response object as one record; nothing here inspects its contents.
        /// </summary>
        public static void WriteResponseHeroLevelRewards(ref byte[] data, ref int offset, ResponseHeroLevelRewards value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Example: a list of 3 responses whose payloads take 5, 0 and 7 bytes adds the count plus
        /// three records after offset.
        /// </summary>
        public static void WriteListResponseHeroLevelRewards(ref byte[] data, ref int offset, List<ResponseHeroLevelRewards> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteResponseHeroLevelRewards(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// A zero length is allowed: it allocates an empty array and deserializes the message from
        /// no bytes.
        /// </summary>
        public static ResponseHeroLevelRewards ReadResponseHeroLevelRewards(byte[] data, ref int offset)
        {
			// The length prefix and the offset bump are on one line so the prefix is never read
			// twice.
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			ResponseHeroLevelRewards value = new ResponseHeroLevelRewards();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Rebuilds the list written by WriteListResponseHeroLevelRewards, each element going
        /// through ReadResponseHeroLevelRewards.
        /// </summary>
        public static List<ResponseHeroLevelRewards> ReadListResponseHeroLevelRewards(byte[] data, ref int offset)
        {
            List<ResponseHeroLevelRewards> list = new List<ResponseHeroLevelRewards>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadResponseHeroLevelRewards(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Serializes one level-curve response, then writes it through the shared byte-array helper
        /// so its offset handling matches the other records.
        /// </summary>
        public static void WriteResponseLevelCurve(ref byte[] data, ref int offset, ResponseLevelCurve value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// The list count is fixed before the loop, so the list must not change while it is being
        /// written.
        /// </summary>
        public static void WriteListResponseLevelCurve(ref byte[] data, ref int offset, List<ResponseLevelCurve> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteResponseLevelCurve(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Same record parsing as the other readers; the ArgumentOutOfRangeException names the
        /// parameter "length" so a bad size prefix can be told apart from other failures.
        /// </summary>
        public static ResponseLevelCurve ReadResponseLevelCurve(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			ResponseLevelCurve value = new ResponseLevelCurve();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			// DeserializeMessage runs after offset is final for this record, so the result does
			// not depend on what follows in data.
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Offset ends after the last element; the caller continues reading any later fields from
        /// there.
        /// </summary>
        public static List<ResponseLevelCurve> ReadListResponseLevelCurve(byte[] data, ref int offset)
        {
            List<ResponseLevelCurve> list = new List<ResponseLevelCurve>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadResponseLevelCurve(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Writes one level-curve entry; lists of entries reuse this once per element.
        /// </summary>
        public static void WritePacketLevelCurveEntry(ref byte[] data, ref int offset, PacketLevelCurveEntry value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// The list writer calls WritePacketLevelCurveEntry once per entry, so entry framing stays
        /// identical inside and outside lists.
        /// </summary>
        public static void WriteListPacketLevelCurveEntry(ref byte[] data, ref int offset, List<PacketLevelCurveEntry> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WritePacketLevelCurveEntry(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Returns a new entry on each call; two reads of the same bytes give two separate objects.
        /// </summary>
        public static PacketLevelCurveEntry ReadPacketLevelCurveEntry(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			PacketLevelCurveEntry value = new PacketLevelCurveEntry();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Count-prefixed list of entries read one record at a time.
        /// </summary>
        public static List<PacketLevelCurveEntry> ReadListPacketLevelCurveEntry(byte[] data, ref int offset)
        {
            List<PacketLevelCurveEntry> list = new List<PacketLevelCurveEntry>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                // Offset is passed on by ref, so the loop needs no position arithmetic of its own.
                var value = ReadPacketLevelCurveEntry(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Serializes one bonus configuration and appends it as a single record.
        /// </summary>
        public static void WriteMatchmakingBonusXPConfig(ref byte[] data, ref int offset, MatchmakingBonusXPConfig value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Writes count then configurations; a reader has to call ReadListMatchmakingBonusXPConfig
        /// at the same position to get them back.
        /// </summary>
        public static void WriteListMatchmakingBonusXPConfig(ref byte[] data, ref int offset, List<MatchmakingBonusXPConfig> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteMatchmakingBonusXPConfig(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Uses the same bounds check as every other reader here: the prefix must not claim more
        /// bytes than data holds after it.
        /// </summary>
        public static MatchmakingBonusXPConfig ReadMatchmakingBonusXPConfig(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			// Example: data.Length 100 and offset 96 after the prefix leave 4 bytes, so a length
			// of 5 throws before any allocation.
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			MatchmakingBonusXPConfig value = new MatchmakingBonusXPConfig();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Element count first, then one ReadMatchmakingBonusXPConfig per element.
        /// </summary>
        public static List<MatchmakingBonusXPConfig> ReadListMatchmakingBonusXPConfig(byte[] data, ref int offset)
        {
            List<MatchmakingBonusXPConfig> list = new List<MatchmakingBonusXPConfig>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadMatchmakingBonusXPConfig(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Writes a single request record; the request's fields are encoded only by its own
        /// SerializeMessage.
        /// </summary>
        public static void WriteRequestServerProtoData(ref byte[] data, ref int offset, RequestServerProtoData value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Lists of requests share the count-then-records framing used throughout this class.
        /// </summary>
        public static void WriteListRequestServerProtoData(ref byte[] data, ref int offset, List<RequestServerProtoData> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteRequestServerProtoData(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Reads one request record and moves offset past both its prefix and its payload.
        /// </summary>
        public static RequestServerProtoData ReadRequestServerProtoData(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			RequestServerProtoData value = new RequestServerProtoData();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Builds a request list from the count and the records that follow it.
        /// </summary>
        public static List<RequestServerProtoData> ReadListRequestServerProtoData(byte[] data, ref int offset)
        {
            List<RequestServerProtoData> list = new List<RequestServerProtoData>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadRequestServerProtoData(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Writes one pattern message as a length-prefixed record; the pattern text is not examined
        /// here.
        /// </summary>
        public static void WriteRegexPattern(ref byte[] data, ref int offset, RegexPattern value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Count is written before the patterns, and each pattern follows in list order.
        /// </summary>
        public static void WriteListRegexPattern(ref byte[] data, ref int offset, List<RegexPattern> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteRegexPattern(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Parses one pattern record; the pattern's content is handled entirely by
        /// DeserializeMessage.
        /// </summary>
        public static RegexPattern ReadRegexPattern(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			RegexPattern value = new RegexPattern();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Returns the patterns in stored order, each read by ReadRegexPattern.
        /// </summary>
        public static List<RegexPattern> ReadListRegexPattern(byte[] data, ref int offset)
        {
            List<RegexPattern> list = new List<RegexPattern>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadRegexPattern(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Serializes one validation entry and appends it at offset.
        /// </summary>
        public static void WriteValidationRegex(ref byte[] data, ref int offset, ValidationRegex value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Room for the count is reserved first, because only the count write here uses Array.Copy
        /// directly.
        /// </summary>
        public static void WriteListValidationRegex(ref byte[] data, ref int offset, List<ValidationRegex> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteValidationRegex(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Reads one validation record: its four-byte prefix, then exactly that many payload bytes.
        /// </summary>
        public static ValidationRegex ReadValidationRegex(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			ValidationRegex value = new ValidationRegex();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// The list reader advances offset over the count before the first element read.
        /// </summary>
        public static List<ValidationRegex> ReadListValidationRegex(byte[] data, ref int offset)
        {
            List<ValidationRegex> list = new List<ValidationRegex>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadValidationRegex(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Appends one tier record through the same path as every other element writer.
        /// </summary>
        public static void WriteTrapTier(ref byte[] data, ref int offset, TrapTier value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Writes the tier count, then each tier.
        /// </summary>
        public static void WriteListTrapTier(ref byte[] data, ref int offset, List<TrapTier> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteTrapTier(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// One tier per record; an oversized prefix throws instead of reading past data.
        /// </summary>
        public static TrapTier ReadTrapTier(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			TrapTier value = new TrapTier();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Reads count tiers back in sequence from the shared offset.
        /// </summary>
        public static List<TrapTier> ReadListTrapTier(byte[] data, ref int offset)
        {
            List<TrapTier> list = new List<TrapTier>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadTrapTier(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Writes one configuration response as a single record, however many settings it holds
        /// inside.
        /// </summary>
        public static void WriteResponseDashboardConfigs(ref byte[] data, ref int offset, ResponseDashboardConfigs value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// A list of configuration responses is framed like every other list here: count, then
        /// records.
        /// </summary>
        public static void WriteListResponseDashboardConfigs(ref byte[] data, ref int offset, List<ResponseDashboardConfigs> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteResponseDashboardConfigs(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Parses one configuration response from its length-prefixed record.
        /// </summary>
        public static ResponseDashboardConfigs ReadResponseDashboardConfigs(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			ResponseDashboardConfigs value = new ResponseDashboardConfigs();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Reads count configuration responses and leaves offset after the last one.
        /// </summary>
        public static List<ResponseDashboardConfigs> ReadListResponseDashboardConfigs(byte[] data, ref int offset)
        {
            List<ResponseDashboardConfigs> list = new List<ResponseDashboardConfigs>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadResponseDashboardConfigs(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Serializes one crafting request and appends it at offset.
        /// </summary>
        public static void WriteRequestCraftItem(ref byte[] data, ref int offset, RequestCraftItem value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// The count written here decides how many records ReadListRequestCraftItem will try to
        /// read.
        /// </summary>
        public static void WriteListRequestCraftItem(ref byte[] data, ref int offset, List<RequestCraftItem> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteRequestCraftItem(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Reads one crafting request record into a new instance.
        /// </summary>
        public static RequestCraftItem ReadRequestCraftItem(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			RequestCraftItem value = new RequestCraftItem();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Rebuilds the request list in written order.
        /// </summary>
        public static List<RequestCraftItem> ReadListRequestCraftItem(byte[] data, ref int offset)
        {
            List<RequestCraftItem> list = new List<RequestCraftItem>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadRequestCraftItem(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Appends one crafting response record, with offset ending right after it.
        /// </summary>
        public static void WriteResponseCraftItem(ref byte[] data, ref int offset, ResponseCraftItem value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Count first, then each response; the buffer grows only through the helpers that take
        /// data by ref.
        /// </summary>
        public static void WriteListResponseCraftItem(ref byte[] data, ref int offset, List<ResponseCraftItem> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteResponseCraftItem(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Parses one crafting response; the payload copy has exactly the length the prefix states.
        /// </summary>
        public static ResponseCraftItem ReadResponseCraftItem(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			ResponseCraftItem value = new ResponseCraftItem();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Reads count crafting responses from consecutive records.
        /// </summary>
        public static List<ResponseCraftItem> ReadListResponseCraftItem(byte[] data, ref int offset)
        {
            List<ResponseCraftItem> list = new List<ResponseCraftItem>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadResponseCraftItem(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Writes one offers message as a length-prefixed record, whatever size its serialized form
        /// has.
        /// </summary>
        public static void WritePushLimitedTimeOffers(ref byte[] data, ref int offset, PushLimitedTimeOffers value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Lists of offer messages use the same count-then-records layout.
        /// </summary>
        public static void WriteListPushLimitedTimeOffers(ref byte[] data, ref int offset, List<PushLimitedTimeOffers> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WritePushLimitedTimeOffers(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Reads one offers record; the prefix check runs before the payload array is allocated.
        /// </summary>
        public static PushLimitedTimeOffers ReadPushLimitedTimeOffers(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			PushLimitedTimeOffers value = new PushLimitedTimeOffers();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Returns the offer messages in written order.
        /// </summary>
        public static List<PushLimitedTimeOffers> ReadListPushLimitedTimeOffers(byte[] data, ref int offset)
        {
            List<PushLimitedTimeOffers> list = new List<PushLimitedTimeOffers>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadPushLimitedTimeOffers(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Serializes one login request into a record at offset.
        /// </summary>
        public static void WriteSteamLoginRequest(ref byte[] data, ref int offset, SteamLoginRequest value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Count, then each login request in order.
        /// </summary>
        public static void WriteListSteamLoginRequest(ref byte[] data, ref int offset, List<SteamLoginRequest> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteSteamLoginRequest(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Parses one login request record into a new instance.
        /// </summary>
        public static SteamLoginRequest ReadSteamLoginRequest(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			SteamLoginRequest value = new SteamLoginRequest();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Reads count login requests back from consecutive records.
        /// </summary>
        public static List<SteamLoginRequest> ReadListSteamLoginRequest(byte[] data, ref int offset)
        {
            List<SteamLoginRequest> list = new List<SteamLoginRequest>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadSteamLoginRequest(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Appends one login response record.
        /// </summary>
        public static void WriteSteamLoginResponse(ref byte[] data, ref int offset, SteamLoginResponse value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Count-prefixed list of login responses.
        /// </summary>
        public static void WriteListSteamLoginResponse(ref byte[] data, ref int offset, List<SteamLoginResponse> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteSteamLoginResponse(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Reads one login response; offset ends after its payload.
        /// </summary>
        public static SteamLoginResponse ReadSteamLoginResponse(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			SteamLoginResponse value = new SteamLoginResponse();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Rebuilds the login response list from the count and the records after it.
        /// </summary>
        public static List<SteamLoginResponse> ReadListSteamLoginResponse(byte[] data, ref int offset)
        {
            List<SteamLoginResponse> list = new List<SteamLoginResponse>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadSteamLoginResponse(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Serializes one account-validation request and appends it at offset.
        /// </summary>
        public static void WriteRequestValidateAccountForSteam(ref byte[] data, ref int offset, RequestValidateAccountForSteam value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Count first, then each validation request in list order.
        /// </summary>
        public static void WriteListRequestValidateAccountForSteam(ref byte[] data, ref int offset, List<RequestValidateAccountForSteam> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteRequestValidateAccountForSteam(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Reads one account-validation request record.
        /// </summary>
        public static RequestValidateAccountForSteam ReadRequestValidateAccountForSteam(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			RequestValidateAccountForSteam value = new RequestValidateAccountForSteam();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
        /// <summary>
        /// Reads count validation requests in sequence.
        /// </summary>
        public static List<RequestValidateAccountForSteam> ReadListRequestValidateAccountForSteam(byte[] data, ref int offset)
        {
            List<RequestValidateAccountForSteam> list = new List<RequestValidateAccountForSteam>();
            var arraySize = BitConverter.ToInt32(data, offset);
            offset += 4;
            for (int i = 0; i < arraySize; i++)
            {
                var value = ReadRequestValidateAccountForSteam(data, ref offset);
                list.Add(value);
            }
            return list;
        }
        /// <summary>
        /// Appends one account-validation response as a length-prefixed record.
        /// </summary>
        public static void WriteResponseValidateAccountForSteam(ref byte[] data, ref int offset, ResponseValidateAccountForSteam value)
        {
			var bytes = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, bytes);
        }
        /// <summary>
        /// Count-prefixed list of validation responses, each written by
        /// WriteResponseValidateAccountForSteam.
        /// </summary>
        public static void WriteListResponseValidateAccountForSteam(ref byte[] data, ref int offset, List<ResponseValidateAccountForSteam> values)
        {
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			foreach (var value in values)
			{
				WriteResponseValidateAccountForSteam(ref data, ref offset, value);
			}
        }
        /// <summary>
        /// Reads one validation response. If the prefix is too large, it throws with offset already
        /// past the four prefix bytes.
        /// </summary>
        public static ResponseValidateAccountForSteam ReadResponseValidateAccountForSteam(byte[] data, ref int offset)
        {
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			if (length > data.Length - offset) throw new ArgumentOutOfRangeException("length");
			ResponseValidateAccountForSteam value = new ResponseValidateAccountForSteam();
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			offset += length;
			value.DeserializeMessage(bytes);
			return value;
        }
    }
}
