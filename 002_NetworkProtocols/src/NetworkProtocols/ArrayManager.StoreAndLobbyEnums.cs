/*
 * Converts a set of store, account, lobby, crafting, tutorial and leaderboard enum values to and
 * from a byte buffer, each stored as a four-byte integer. Every single-value writer makes room
 * through EnsureArrayIsLargeEnough, copies the BitConverter bytes of the integer value at the
 * current offset and moves the offset forward. Each list writer puts down a four-byte count and
 * then calls the single writer once per element. The readers do the same steps in reverse on a
 * buffer they never resize. The ref offset is the only shared state, a cursor that one chain of
 * calls moves along, so values must be read in exactly the order they were written.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	public static partial class ArrayManager
	{
		/// <summary>
		/// Writes one value as exactly four bytes at offset and leaves offset just past them, so
		/// the next writer in a chain appends right after it.
		/// </summary>
		public static void WriteeInventoryProtoType(ref byte[] data, ref int offset, eInventoryProtoType value)
		{
			// Four is the size of the array BitConverter.GetBytes returns for an int, and every
			// reader in this file advances by the same four, so this length has to stay in step
			// with them.
			int dataLength = 4;
			// Because data is passed by ref, this call can hand back a different array, so callers
			// must keep using their own data variable after the write rather than a copy taken
			// before it.
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			// GetBytes uses the machine's byte order (BitConverter.IsLittleEndian), so writer and
			// reader need the same byte order; on a little-endian machine a value of 5 at offset 8
			// fills bytes 8 to 11 with 05 00 00 00.
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			// The offset only moves after the copy has worked, so if an earlier step throws,
			// offset still points at the start of this field.
			offset += dataLength;
		}

		/// <summary>
		/// A list takes 4 + 4n bytes, a count and then n elements; three values written at offset
		/// 10 put the count in bytes 10 to 13 and the elements in bytes 14 to 25, leaving offset at
		/// 26.
		/// </summary>
		public static void WriteListeInventoryProtoType(ref byte[] data, ref int offset, List<eInventoryProtoType> values)
		{
			// Only the count's four bytes are reserved here, and each element call below reserves
			// its own four bytes as it goes.
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			// The count comes from values.Count before any element is written, so a null list
			// throws here before anything is written, and an empty list writes a count of 0 and
			// nothing else.
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			// Elements go out in list order and duplicates are kept, so the reader rebuilds the
			// same sequence; changing the list while this loop runs makes foreach throw.
			foreach (eInventoryProtoType value in values)
			{
				WriteeInventoryProtoType(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Readers take data without ref because they never resize it; BitConverter.ToInt32 throws
		/// if fewer than four bytes remain from offset.
		/// </summary>
		public static eInventoryProtoType ReadeInventoryProtoType(byte[] data, ref int offset)
		{
			// Reads in the machine's byte order, the same order GetBytes used when the value was
			// written.
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			// The enum cast does not check the number, so a value with no named member comes back
			// as that bare number and is never rejected here.
			return (eInventoryProtoType)readField;
		}

		/// <summary>
		/// Mirrors WriteListeInventoryProtoType by reading the four-byte count first and then that
		/// many four-byte values.
		/// </summary>
		public static List<eInventoryProtoType> ReadListeInventoryProtoType(byte[] data, ref int offset)
		{
			// Each call builds a new list, and the caller becomes its only holder.
			List<eInventoryProtoType> output = new List<eInventoryProtoType>();
			// A count of zero or below skips the loop and returns an empty list, but offset still
			// moves past the four count bytes.
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			// When the count claims more elements than the buffer holds, values are read until
			// ToInt32 throws; since offset is ref, the caller's offset is left past the elements
			// already read and the partly built list is lost.
			for (int i = 0; i < readListNum; i++)
			{
				// Calling the single reader keeps the element format defined in one place for both
				// the single and the list path.
				eInventoryProtoType value = ReadeInventoryProtoType(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Uses the same four-byte layout as every other enum here: an eAccountDataEventCodes value
		/// of 2 written at offset 0 fills bytes 0 to 3 and leaves offset at 4.
		/// </summary>
		public static void WriteeAccountDataEventCodes(ref byte[] data, ref int offset, eAccountDataEventCodes value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// An empty list passed at offset 20 writes only the count 0 into bytes 20 to 23 and leaves
		/// offset at 24.
		/// </summary>
		public static void WriteListeAccountDataEventCodes(ref byte[] data, ref int offset, List<eAccountDataEventCodes> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eAccountDataEventCodes value in values)
			{
				WriteeAccountDataEventCodes(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Nothing in the bytes marks which enum they came from, so reading these four bytes as any
		/// other enum type here also succeeds; only call order ties a value to its type.
		/// </summary>
		public static eAccountDataEventCodes ReadeAccountDataEventCodes(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eAccountDataEventCodes)readField;
		}

		/// <summary>
		/// The count read here is the one WriteListeAccountDataEventCodes wrote from values.Count,
		/// so the whole list takes 4 + 4 × count bytes.
		/// </summary>
		public static List<eAccountDataEventCodes> ReadListeAccountDataEventCodes(byte[] data, ref int offset)
		{
			List<eAccountDataEventCodes> output = new List<eAccountDataEventCodes>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eAccountDataEventCodes value = ReadeAccountDataEventCodes(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// The integer value of the enum member is what goes into the buffer, so renumbering
		/// eRequestResult members changes what older buffers decode to.
		/// </summary>
		public static void WriteeRequestResult(ref byte[] data, ref int offset, eRequestResult value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// Two results written at offset 6 put the count 2 in bytes 6 to 9 and the results in bytes
		/// 10 to 17, ending with offset at 18.
		/// </summary>
		public static void WriteListeRequestResult(ref byte[] data, ref int offset, List<eRequestResult> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eRequestResult value in values)
			{
				WriteeRequestResult(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Gives back whatever integer sits at offset, including negative numbers, which the cast
		/// keeps as they are.
		/// </summary>
		public static eRequestResult ReadeRequestResult(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eRequestResult)readField;
		}

		/// <summary>
		/// A list written in one order comes back in the same order, because Add appends each value
		/// as it is read.
		/// </summary>
		public static List<eRequestResult> ReadListeRequestResult(byte[] data, ref int offset)
		{
			List<eRequestResult> output = new List<eRequestResult>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eRequestResult value = ReadeRequestResult(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Negative enum values pass through the int cast unchanged and are stored as four
		/// two's-complement bytes, so ReadePriceCurrencyType restores them exactly.
		/// </summary>
		public static void WriteePriceCurrencyType(ref byte[] data, ref int offset, ePriceCurrencyType value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// The count is written before the elements so the reader knows how many values follow;
		/// readers and writers both depend on this order.
		/// </summary>
		public static void WriteListePriceCurrencyType(ref byte[] data, ref int offset, List<ePriceCurrencyType> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (ePriceCurrencyType value in values)
			{
				WriteePriceCurrencyType(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Reads four bytes and casts them; which enum type they decode as depends only on which
		/// reader the caller chose.
		/// </summary>
		public static ePriceCurrencyType ReadePriceCurrencyType(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (ePriceCurrencyType)readField;
		}

		/// <summary>
		/// The loop bound comes straight from the buffer, so an empty list and a corrupt negative
		/// count both give back an empty list.
		/// </summary>
		public static List<ePriceCurrencyType> ReadListePriceCurrencyType(byte[] data, ref int offset)
		{
			List<ePriceCurrencyType> output = new List<ePriceCurrencyType>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				ePriceCurrencyType value = ReadePriceCurrencyType(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Same four-byte pattern; writing this value straight after an ePriceCurrencyType puts the
		/// two fields at offset and offset + 4, and they must be read back in that order.
		/// </summary>
		public static void WriteeOfferEntryCurrencyType(ref byte[] data, ref int offset, eOfferEntryCurrencyType value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// The bytes written by each element call are counted in the offset the caller gets back,
		/// so after the call offset sits at the end of the last element.
		/// </summary>
		public static void WriteListeOfferEntryCurrencyType(ref byte[] data, ref int offset, List<eOfferEntryCurrencyType> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eOfferEntryCurrencyType value in values)
			{
				WriteeOfferEntryCurrencyType(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// The offset advances by four whether or not the number matches a named
		/// eOfferEntryCurrencyType member.
		/// </summary>
		public static eOfferEntryCurrencyType ReadeOfferEntryCurrencyType(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eOfferEntryCurrencyType)readField;
		}

		/// <summary>
		/// Reads the list count and elements that WriteListeOfferEntryCurrencyType wrote, in the
		/// same order.
		/// </summary>
		public static List<eOfferEntryCurrencyType> ReadListeOfferEntryCurrencyType(byte[] data, ref int offset)
		{
			List<eOfferEntryCurrencyType> output = new List<eOfferEntryCurrencyType>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eOfferEntryCurrencyType value = ReadeOfferEntryCurrencyType(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// The value is copied as a whole int, so every member of this enum takes four bytes
		/// whatever its size.
		/// </summary>
		public static void WriteeStoreTransactionRequestStatus(ref byte[] data, ref int offset, eStoreTransactionRequestStatus value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// A list of five statuses takes 4 + 5 × 4 = 24 bytes from the starting offset.
		/// </summary>
		public static void WriteListeStoreTransactionRequestStatus(ref byte[] data, ref int offset, List<eStoreTransactionRequestStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eStoreTransactionRequestStatus value in values)
			{
				WriteeStoreTransactionRequestStatus(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// The offset only moves forward after ToInt32 has returned, so a failed read leaves offset
		/// where this field starts.
		/// </summary>
		public static eStoreTransactionRequestStatus ReadeStoreTransactionRequestStatus(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eStoreTransactionRequestStatus)readField;
		}

		/// <summary>
		/// Each element is read at an offset four bytes further than the one before, starting just
		/// after the count.
		/// </summary>
		public static List<eStoreTransactionRequestStatus> ReadListeStoreTransactionRequestStatus(byte[] data, ref int offset)
		{
			List<eStoreTransactionRequestStatus> output = new List<eStoreTransactionRequestStatus>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eStoreTransactionRequestStatus value = ReadeStoreTransactionRequestStatus(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Writes one four-byte transaction status; the caller's offset afterwards is the start of
		/// the next field.
		/// </summary>
		public static void WriteeVirtualCurrencyTransactionStatus(ref byte[] data, ref int offset, eVirtualCurrencyTransactionStatus value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// The count is written as an int from values.Count and read back with ToInt32, so it
		/// covers any list length an int can hold.
		/// </summary>
		public static void WriteListeVirtualCurrencyTransactionStatus(ref byte[] data, ref int offset, List<eVirtualCurrencyTransactionStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eVirtualCurrencyTransactionStatus value in values)
			{
				WriteeVirtualCurrencyTransactionStatus(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Decodes whatever int is at offset without checking it against the members of
		/// eVirtualCurrencyTransactionStatus.
		/// </summary>
		public static eVirtualCurrencyTransactionStatus ReadeVirtualCurrencyTransactionStatus(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eVirtualCurrencyTransactionStatus)readField;
		}

		/// <summary>
		/// The new list is filled in the order the values appear in the buffer.
		/// </summary>
		public static List<eVirtualCurrencyTransactionStatus> ReadListeVirtualCurrencyTransactionStatus(byte[] data, ref int offset)
		{
			List<eVirtualCurrencyTransactionStatus> output = new List<eVirtualCurrencyTransactionStatus>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eVirtualCurrencyTransactionStatus value = ReadeVirtualCurrencyTransactionStatus(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// The enum value is not a byte length here, just the integer of the member, written in
		/// four bytes like every other type in this file.
		/// </summary>
		public static void WriteeContentSize(ref byte[] data, ref int offset, eContentSize value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// Same count-then-elements layout as the other list writers in this file.
		/// </summary>
		public static void WriteListeContentSize(ref byte[] data, ref int offset, List<eContentSize> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eContentSize value in values)
			{
				WriteeContentSize(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// There is no type tag in the buffer, so reading an eContentType's bytes with this method
		/// would still return a value.
		/// </summary>
		public static eContentSize ReadeContentSize(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eContentSize)readField;
		}

		/// <summary>
		/// Reads the count, then that many four-byte values; a zero count costs four bytes and
		/// returns an empty list.
		/// </summary>
		public static List<eContentSize> ReadListeContentSize(byte[] data, ref int offset)
		{
			List<eContentSize> output = new List<eContentSize>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eContentSize value = ReadeContentSize(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// A content size and a content type written one after the other take eight bytes in all,
		/// four for each.
		/// </summary>
		public static void WriteeContentType(ref byte[] data, ref int offset, eContentType value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// Writes the count and then hands each element to WriteeContentType, which reserves its
		/// own space.
		/// </summary>
		public static void WriteListeContentType(ref byte[] data, ref int offset, List<eContentType> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eContentType value in values)
			{
				WriteeContentType(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Reading must happen in the same order as writing, because this method reads whatever
		/// four bytes the caller's offset points at.
		/// </summary>
		public static eContentType ReadeContentType(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eContentType)readField;
		}

		/// <summary>
		/// Offset ends four bytes past the last element read, ready for the next field.
		/// </summary>
		public static List<eContentType> ReadListeContentType(byte[] data, ref int offset)
		{
			List<eContentType> output = new List<eContentType>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eContentType value = ReadeContentType(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Stores the integer of the eTabLink member, so both ends must agree on the enum's
		/// numbering.
		/// </summary>
		public static void WriteeTabLink(ref byte[] data, ref int offset, eTabLink value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// A single link written at offset 0 gives a count of 1 in bytes 0 to 3 and the value in
		/// bytes 4 to 7, leaving offset at 8.
		/// </summary>
		public static void WriteListeTabLink(ref byte[] data, ref int offset, List<eTabLink> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eTabLink value in values)
			{
				WriteeTabLink(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Casts whatever int is found at offset to eTabLink without checking it.
		/// </summary>
		public static eTabLink ReadeTabLink(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eTabLink)readField;
		}

		/// <summary>
		/// Rebuilds the list that WriteListeTabLink wrote, keeping duplicates and order.
		/// </summary>
		public static List<eTabLink> ReadListeTabLink(byte[] data, ref int offset)
		{
			List<eTabLink> output = new List<eTabLink>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eTabLink value = ReadeTabLink(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Four bytes per award type; the offset moves by exactly four.
		/// </summary>
		public static void WriteePlayerAwardType(ref byte[] data, ref int offset, ePlayerAwardType value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// The reserve for the count comes first, so the count always sits in front of the elements
		/// it describes.
		/// </summary>
		public static void WriteListePlayerAwardType(ref byte[] data, ref int offset, List<ePlayerAwardType> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (ePlayerAwardType value in values)
			{
				WriteePlayerAwardType(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Gives back the raw number as an ePlayerAwardType, even if no member has that value.
		/// </summary>
		public static ePlayerAwardType ReadePlayerAwardType(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (ePlayerAwardType)readField;
		}

		/// <summary>
		/// With a count of 3 at offset 40, the awards are read from bytes 44 to 55, and offset ends
		/// at 56.
		/// </summary>
		public static List<ePlayerAwardType> ReadListePlayerAwardType(byte[] data, ref int offset)
		{
			List<ePlayerAwardType> output = new List<ePlayerAwardType>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				ePlayerAwardType value = ReadePlayerAwardType(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Same as the other single writers: reserve four bytes, copy the int bytes, advance.
		/// </summary>
		public static void WriteeValidationField(ref byte[] data, ref int offset, eValidationField value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// The element count is fixed from values.Count before the loop, and the loop writes
		/// exactly that many elements.
		/// </summary>
		public static void WriteListeValidationField(ref byte[] data, ref int offset, List<eValidationField> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eValidationField value in values)
			{
				WriteeValidationField(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// ToInt32 throws if fewer than four bytes remain from offset, and then offset is left
		/// unchanged.
		/// </summary>
		public static eValidationField ReadeValidationField(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eValidationField)readField;
		}

		/// <summary>
		/// Every value read moves offset by four, so the list takes 4 + 4 × count bytes in the
		/// buffer.
		/// </summary>
		public static List<eValidationField> ReadListeValidationField(byte[] data, ref int offset)
		{
			List<eValidationField> output = new List<eValidationField>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eValidationField value = ReadeValidationField(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Writes one guild creation field code as a four-byte int at the current offset.
		/// </summary>
		public static void WriteeGuildCreationField(ref byte[] data, ref int offset, eGuildCreationField value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// A null list throws at values.Count before any bytes are written.
		/// </summary>
		public static void WriteListeGuildCreationField(ref byte[] data, ref int offset, List<eGuildCreationField> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eGuildCreationField value in values)
			{
				WriteeGuildCreationField(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Reads four bytes in the machine's byte order and casts them to eGuildCreationField.
		/// </summary>
		public static eGuildCreationField ReadeGuildCreationField(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eGuildCreationField)readField;
		}

		/// <summary>
		/// A negative count read from the buffer skips the loop and yields an empty list.
		/// </summary>
		public static List<eGuildCreationField> ReadListeGuildCreationField(byte[] data, ref int offset)
		{
			List<eGuildCreationField> output = new List<eGuildCreationField>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eGuildCreationField value = ReadeGuildCreationField(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// A crafting status takes four bytes at offset, and offset then points just after it.
		/// </summary>
		public static void WriteeCraftingOperationStatus(ref byte[] data, ref int offset, eCraftingOperationStatus value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// Elements follow the count with no padding between them, four bytes apart.
		/// </summary>
		public static void WriteListeCraftingOperationStatus(ref byte[] data, ref int offset, List<eCraftingOperationStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eCraftingOperationStatus value in values)
			{
				WriteeCraftingOperationStatus(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// The number comes back unchecked, so a status that was never defined in the enum is still
		/// returned.
		/// </summary>
		public static eCraftingOperationStatus ReadeCraftingOperationStatus(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eCraftingOperationStatus)readField;
		}

		/// <summary>
		/// Reads the count and then the statuses in the order they were written.
		/// </summary>
		public static List<eCraftingOperationStatus> ReadListeCraftingOperationStatus(byte[] data, ref int offset)
		{
			List<eCraftingOperationStatus> output = new List<eCraftingOperationStatus>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eCraftingOperationStatus value = ReadeCraftingOperationStatus(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Writes one tutorial progress value as four bytes, growing data through the ref parameter
		/// if needed.
		/// </summary>
		public static void WriteeTutorialProgressAnalytics(ref byte[] data, ref int offset, eTutorialProgressAnalytics value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// Ten entries take 4 + 40 = 44 bytes from the starting offset.
		/// </summary>
		public static void WriteListeTutorialProgressAnalytics(ref byte[] data, ref int offset, List<eTutorialProgressAnalytics> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eTutorialProgressAnalytics value in values)
			{
				WriteeTutorialProgressAnalytics(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Decodes four bytes at offset to eTutorialProgressAnalytics and moves offset past them.
		/// </summary>
		public static eTutorialProgressAnalytics ReadeTutorialProgressAnalytics(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eTutorialProgressAnalytics)readField;
		}

		/// <summary>
		/// Stops after the count read from the buffer, not at the end of data, so trailing bytes
		/// are left for the caller's next read.
		/// </summary>
		public static List<eTutorialProgressAnalytics> ReadListeTutorialProgressAnalytics(byte[] data, ref int offset)
		{
			List<eTutorialProgressAnalytics> output = new List<eTutorialProgressAnalytics>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eTutorialProgressAnalytics value = ReadeTutorialProgressAnalytics(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// The leaderboard result is stored as its integer value in four bytes.
		/// </summary>
		public static void WriteeLeaderboardOperationResult(ref byte[] data, ref int offset, eLeaderboardOperationResult value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// The same count-then-elements layout, so ReadListeLeaderboardOperationResult reads it
		/// back the same way.
		/// </summary>
		public static void WriteListeLeaderboardOperationResult(ref byte[] data, ref int offset, List<eLeaderboardOperationResult> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eLeaderboardOperationResult value in values)
			{
				WriteeLeaderboardOperationResult(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Gives back the number unchecked and advances offset by four.
		/// </summary>
		public static eLeaderboardOperationResult ReadeLeaderboardOperationResult(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eLeaderboardOperationResult)readField;
		}

		/// <summary>
		/// A zero count gives back an empty list after reading four bytes.
		/// </summary>
		public static List<eLeaderboardOperationResult> ReadListeLeaderboardOperationResult(byte[] data, ref int offset)
		{
			List<eLeaderboardOperationResult> output = new List<eLeaderboardOperationResult>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eLeaderboardOperationResult value = ReadeLeaderboardOperationResult(data, ref offset);
				output.Add(value);
			}
			return output;
		}

		/// <summary>
		/// Only single eLeaderboardType values are handled in this file, each in four bytes like
		/// the other enums.
		/// </summary>
		public static void WriteeLeaderboardType(ref byte[] data, ref int offset, eLeaderboardType value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// Reads the four bytes written by WriteeLeaderboardType and casts them without checking.
		/// </summary>
		public static eLeaderboardType ReadeLeaderboardType(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eLeaderboardType)readField;
		}
		/// <summary>
		/// Writes a lobby state as four bytes; the caller chains further writes using the advanced
		/// offset.
		/// </summary>
		public static void WriteeLobbyState(ref byte[] data, ref int offset, eLobbyState value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// A lobby state list takes 4 + 4 × count bytes: the count, then each state in order.
		/// </summary>
		public static void WriteListeLobbyState(ref byte[] data, ref int offset, List<eLobbyState> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eLobbyState value in values)
			{
				WriteeLobbyState(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// There is no marker in the buffer, so the caller must be at a lobby state field when
		/// calling this.
		/// </summary>
		public static eLobbyState ReadeLobbyState(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eLobbyState)readField;
		}

		/// <summary>
		/// Reads the count and then each state, keeping list order.
		/// </summary>
		public static List<eLobbyState> ReadListeLobbyState(byte[] data, ref int offset)
		{
			List<eLobbyState> output = new List<eLobbyState>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eLobbyState value = ReadeLobbyState(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Four bytes per lobby event code, written in the machine's byte order.
		/// </summary>
		public static void WriteeLobbyEventCodes(ref byte[] data, ref int offset, eLobbyEventCodes value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// Empty lists still write a four-byte zero count, so the reader always finds a count at
		/// this position.
		/// </summary>
		public static void WriteListeLobbyEventCodes(ref byte[] data, ref int offset, List<eLobbyEventCodes> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eLobbyEventCodes value in values)
			{
				WriteeLobbyEventCodes(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Casts the stored int to eLobbyEventCodes without checking it.
		/// </summary>
		public static eLobbyEventCodes ReadeLobbyEventCodes(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eLobbyEventCodes)readField;
		}

		/// <summary>
		/// If the count is larger than the data that follows, reading throws partway and the
		/// caller's offset is left past the codes already read.
		/// </summary>
		public static List<eLobbyEventCodes> ReadListeLobbyEventCodes(byte[] data, ref int offset)
		{
			List<eLobbyEventCodes> output = new List<eLobbyEventCodes>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eLobbyEventCodes value = ReadeLobbyEventCodes(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Writes a special lobby event code in the same four-byte format as eLobbyEventCodes, so
		/// only call order tells the two apart.
		/// </summary>
		public static void WriteeSpecialLobbyEventCodes(ref byte[] data, ref int offset, eSpecialLobbyEventCodes value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// Writes the count and then each code through WriteeSpecialLobbyEventCodes.
		/// </summary>
		public static void WriteListeSpecialLobbyEventCodes(ref byte[] data, ref int offset, List<eSpecialLobbyEventCodes> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eSpecialLobbyEventCodes value in values)
			{
				WriteeSpecialLobbyEventCodes(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Reads four bytes at offset and advances offset by four.
		/// </summary>
		public static eSpecialLobbyEventCodes ReadeSpecialLobbyEventCodes(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eSpecialLobbyEventCodes)readField;
		}

		/// <summary>
		/// Builds a new list from the count and values at offset.
		/// </summary>
		public static List<eSpecialLobbyEventCodes> ReadListeSpecialLobbyEventCodes(byte[] data, ref int offset)
		{
			List<eSpecialLobbyEventCodes> output = new List<eSpecialLobbyEventCodes>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eSpecialLobbyEventCodes value = ReadeSpecialLobbyEventCodes(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Stores the chat type's integer value in four bytes at offset.
		/// </summary>
		public static void WriteeLobbyChatTypes(ref byte[] data, ref int offset, eLobbyChatTypes value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			offset += dataLength;
		}

		/// <summary>
		/// Two chat types written at offset 12 give the count in bytes 12 to 15 and the values in
		/// bytes 16 to 23, leaving offset at 24.
		/// </summary>
		public static void WriteListeLobbyChatTypes(ref byte[] data, ref int offset, List<eLobbyChatTypes> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (eLobbyChatTypes value in values)
			{
				WriteeLobbyChatTypes(ref data, ref offset, value);
			}
		}

		/// <summary>
		/// Returns the stored number as eLobbyChatTypes, named member or not.
		/// </summary>
		public static eLobbyChatTypes ReadeLobbyChatTypes(byte[] data, ref int offset)
		{
			int readField = BitConverter.ToInt32(data, offset);
			offset += 4;
			return (eLobbyChatTypes)readField;
		}

		/// <summary>
		/// Rebuilds the chat type list in the order it was written.
		/// </summary>
		public static List<eLobbyChatTypes> ReadListeLobbyChatTypes(byte[] data, ref int offset)
		{
			List<eLobbyChatTypes> output = new List<eLobbyChatTypes>();
			int readListNum = BitConverter.ToInt32(data, offset);
			offset += 4;
			for (int i = 0; i < readListNum; i++)
			{
				eLobbyChatTypes value = ReadeLobbyChatTypes(data, ref offset);
				output.Add(value);
			}
			return output;
		}
		/// <summary>
		/// Writes one matchmaking state as a four-byte integer at offset, in the same format as
		/// every other enum in this file.
		/// </summary>
		public static void WriteeMatchmakingState(ref byte[] data, ref int offset, eMatchmakingState value)
		{
			int dataLength = 4;
			EnsureArrayIsLargeEnough(ref data, offset, dataLength);
			// On a little-endian machine a state of 1 written at offset 4 fills bytes 4 to 7 with
			// 01 00 00 00.
			Array.Copy(BitConverter.GetBytes((int)value), 0, data, offset, dataLength);
			// Leaves offset four bytes further on, at the start of whatever field the caller
			// writes next.
			offset += dataLength;
		}

	}
}
