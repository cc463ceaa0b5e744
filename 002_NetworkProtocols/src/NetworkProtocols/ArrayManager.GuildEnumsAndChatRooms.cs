/*
 * Converts guild and friendly-game enum values, and chat-room message objects, to and from a flat
 * byte buffer that callers walk with a shared ref offset. Each enum travels as a four-byte Int32,
 * and each list is an Int32 count followed by its elements, so the list methods just loop over the
 * single-value methods. Message objects are serialized by their own SerializeMessage and then
 * framed as one length-prefixed byte block. They are read back by slicing that block out and
 * handing it to DeserializeMessage. Both sides must call readers and writers in the same order,
 * because nothing in the bytes names the type that follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NetworkProtocols
{
	public static partial class ArrayManager
	{
		/// <summary>
		/// Writes the rank as its underlying value cast to Int32, four bytes in all, and moves
		/// offset past them so the next write lands right after. BitConverter uses the machine's
		/// byte order, so the bytes only read back correctly on a machine with the same endianness.
		/// </summary>
		public static void WriteeGuildMemberRank(ref byte[] data, ref int offset, eGuildMemberRank value)
		{
			int len = sizeof(Int32);
			// Runs before the copy and is given the same byte count the copy uses, so the
			// destination is sized for this exact write at this offset.
			EnsureArrayIsLargeEnough(ref data, offset, len);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, len);
			offset += len;
		}
		
		/// <summary>
		/// The layout is a four-byte count, then one four-byte value per element. For example,
		/// three ranks written at offset 10 put the count at bytes 10-13 and the elements at 14, 18
		/// and 22, and leave offset at 26. An empty list still writes its count of zero.
		/// </summary>
		public static void WriteListeGuildMemberRank(ref byte[] data, ref int offset, List<eGuildMemberRank> values)
		{
			// Room is requested here for the count alone; WriteeGuildMemberRank requests each
			// element's space as that element is written.
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
			offset += sizeof(Int32);
			
			foreach (var value in values)
			{
				WriteeGuildMemberRank(ref data, ref offset, value);
			}
		}
		
		/// <summary>
		/// Reads four bytes at offset in machine byte order. If fewer than four bytes remain,
		/// BitConverter.ToInt32 throws before offset is moved.
		/// </summary>
		public static eGuildMemberRank ReadeGuildMemberRank(byte[] data, ref int offset)
		{
			Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			// The cast does no checking, so a number that no eGuildMemberRank member names comes
			// back as that raw value. Code that switches on the result should handle unnamed
			// values.
			return (eGuildMemberRank) value;
		}
		
		/// <summary>
		/// Mirrors WriteListeGuildMemberRank: the count comes first, then that many elements are
		/// read in order.
		/// </summary>
		public static List<eGuildMemberRank> ReadListeGuildMemberRank(byte[] data, ref int offset)
		{
			List<eGuildMemberRank> values = new List<eGuildMemberRank>();
			int count = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			// A negative count skips the loop and returns an empty list, with offset still moved
			// past the count. If the count is larger than the data holds, the loop runs until
			// ReadeGuildMemberRank throws partway through, and no partial list is returned.
			for (Int32 i = 0; i < count; ++i)
			{
				eGuildMemberRank value = ReadeGuildMemberRank(data, ref offset);
				values.Add(value);
			}
			return values;
		}
		
		
		/// <summary>
		/// Uses the same four-byte encoding as the rank writer. The enum's numeric values are what
		/// go into the bytes, not member names, so renumbering eGuildEnrollmentType members changes
		/// how bytes that were already written are read.
		/// </summary>
		public static void WriteeGuildEnrollmentType(ref byte[] data, ref int offset, eGuildEnrollmentType value)
		{
			int len = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, len);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, len);
			offset += len;
		}
		
		/// <summary>
		/// values.Count is read once, before the loop, and the foreach then writes exactly that
		/// many elements, so the prefix matches what follows.
		/// </summary>
		public static void WriteListeGuildEnrollmentType(ref byte[] data, ref int offset, List<eGuildEnrollmentType> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
			offset += sizeof(Int32);
			
			foreach (var value in values)
			{
				WriteeGuildEnrollmentType(ref data, ref offset, value);
			}
		}
		
		/// <summary>
		/// Consumes exactly the four bytes that WriteeGuildEnrollmentType produced and leaves
		/// offset on the next field.
		/// </summary>
		public static eGuildEnrollmentType ReadeGuildEnrollmentType(byte[] data, ref int offset)
		{
			Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			return (eGuildEnrollmentType) value;
		}
		
		/// <summary>
		/// Builds a new list on each call, so changing the returned list does not alter data.
		/// </summary>
		public static List<eGuildEnrollmentType> ReadListeGuildEnrollmentType(byte[] data, ref int offset)
		{
			List<eGuildEnrollmentType> values = new List<eGuildEnrollmentType>();
			int count = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			for (Int32 i = 0; i < count; ++i)
			{
				eGuildEnrollmentType value = ReadeGuildEnrollmentType(data, ref offset);
				values.Add(value);
			}
			return values;
		}
		
		
		/// <summary>
		/// Encodes eGuildApplicationEvent by value into bytes offset through offset+3.
		/// </summary>
		public static void WriteeGuildApplicationEvent(ref byte[] data, ref int offset, eGuildApplicationEvent value)
		{
			int len = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, len);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, len);
			offset += len;
		}
		
		/// <summary>
		/// For example, an empty list at offset 0 writes only the Int32 zero and leaves offset at
		/// 4. ReadListeGuildApplicationEvent then returns an empty list from those same four bytes.
		/// </summary>
		public static void WriteListeGuildApplicationEvent(ref byte[] data, ref int offset, List<eGuildApplicationEvent> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
			offset += sizeof(Int32);
			
			foreach (var value in values)
			{
				WriteeGuildApplicationEvent(ref data, ref offset, value);
			}
		}
		
		/// <summary>
		/// data is not passed by ref because readers never replace or change the array; only the
		/// position moves.
		/// </summary>
		public static eGuildApplicationEvent ReadeGuildApplicationEvent(byte[] data, ref int offset)
		{
			Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			return (eGuildApplicationEvent) value;
		}
		
		/// <summary>
		/// Elements are appended in the order they were written, so list order survives the round
		/// trip.
		/// </summary>
		public static List<eGuildApplicationEvent> ReadListeGuildApplicationEvent(byte[] data, ref int offset)
		{
			List<eGuildApplicationEvent> values = new List<eGuildApplicationEvent>();
			int count = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			for (Int32 i = 0; i < count; ++i)
			{
				eGuildApplicationEvent value = ReadeGuildApplicationEvent(data, ref offset);
				values.Add(value);
			}
			return values;
		}
		
		
		/// <summary>
		/// Uses the same layout as every other enum writer here: one Int32 with no type tag. A
		/// reader for a different enum would therefore accept these bytes without error, which is
		/// why call order must match on both sides.
		/// </summary>
		public static void WriteeGuildApplicationApprovalEvent(ref byte[] data, ref int offset, eGuildApplicationApprovalEvent value)
		{
			int len = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, len);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, len);
			offset += len;
		}
		
		/// <summary>
		/// The total size is 4 + 4 × count bytes; five approval events, for example, take 24 bytes.
		/// </summary>
		public static void WriteListeGuildApplicationApprovalEvent(ref byte[] data, ref int offset, List<eGuildApplicationApprovalEvent> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
			offset += sizeof(Int32);
			
			foreach (var value in values)
			{
				WriteeGuildApplicationApprovalEvent(ref data, ref offset, value);
			}
		}
		
		/// <summary>
		/// Advances offset by exactly four whether or not the value maps to a named member.
		/// </summary>
		public static eGuildApplicationApprovalEvent ReadeGuildApplicationApprovalEvent(byte[] data, ref int offset)
		{
			Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			return (eGuildApplicationApprovalEvent) value;
		}
		
		/// <summary>
		/// Each iteration moves the shared offset forward by four, so after count elements offset
		/// has grown by 4 + 4 × count.
		/// </summary>
		public static List<eGuildApplicationApprovalEvent> ReadListeGuildApplicationApprovalEvent(byte[] data, ref int offset)
		{
			List<eGuildApplicationApprovalEvent> values = new List<eGuildApplicationApprovalEvent>();
			int count = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			for (Int32 i = 0; i < count; ++i)
			{
				eGuildApplicationApprovalEvent value = ReadeGuildApplicationApprovalEvent(data, ref offset);
				values.Add(value);
			}
			return values;
		}
		
		
		/// <summary>
		/// Writes the status as four bytes. On a little-endian machine, a status whose value is 1
		/// is written as 01 00 00 00.
		/// </summary>
		public static void WriteeApplicationStatus(ref byte[] data, ref int offset, eApplicationStatus value)
		{
			int len = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, len);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, len);
			offset += len;
		}
		
		/// <summary>
		/// The count is written before any element, so a reader learns the list length before it
		/// reads any status.
		/// </summary>
		public static void WriteListeApplicationStatus(ref byte[] data, ref int offset, List<eApplicationStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
			offset += sizeof(Int32);
			
			foreach (var value in values)
			{
				WriteeApplicationStatus(ref data, ref offset, value);
			}
		}
		
		/// <summary>
		/// Reverses WriteeApplicationStatus: on a little-endian machine, bytes 01 00 00 00 read
		/// back as 1, and offset grows by four.
		/// </summary>
		public static eApplicationStatus ReadeApplicationStatus(byte[] data, ref int offset)
		{
			Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			return (eApplicationStatus) value;
		}
		
		/// <summary>
		/// The returned list holds exactly count entries when every read succeeds; any failed
		/// element read throws out of the whole method.
		/// </summary>
		public static List<eApplicationStatus> ReadListeApplicationStatus(byte[] data, ref int offset)
		{
			List<eApplicationStatus> values = new List<eApplicationStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			for (Int32 i = 0; i < count; ++i)
			{
				eApplicationStatus value = ReadeApplicationStatus(data, ref offset);
				values.Add(value);
			}
			return values;
		}
		
		
		/// <summary>
		/// Each open-status value takes the same four bytes as every other enum in this class, so
		/// the methods are interchangeable in size but not in meaning.
		/// </summary>
		public static void WriteeGuildOpenStatus(ref byte[] data, ref int offset, eGuildOpenStatus value)
		{
			int len = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, len);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, len);
			offset += len;
		}
		
		/// <summary>
		/// The element writes go through WriteeGuildOpenStatus, so each one grows the buffer and
		/// moves offset on its own.
		/// </summary>
		public static void WriteListeGuildOpenStatus(ref byte[] data, ref int offset, List<eGuildOpenStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
			offset += sizeof(Int32);
			
			foreach (var value in values)
			{
				WriteeGuildOpenStatus(ref data, ref offset, value);
			}
		}
		
		/// <summary>
		/// Expects offset to sit on the first byte of a value that WriteeGuildOpenStatus wrote;
		/// starting anywhere else yields an unrelated number and no error.
		/// </summary>
		public static eGuildOpenStatus ReadeGuildOpenStatus(byte[] data, ref int offset)
		{
			Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			return (eGuildOpenStatus) value;
		}
		
		/// <summary>
		/// Reads the count, then delegates each element to ReadeGuildOpenStatus, sharing one offset
		/// throughout.
		/// </summary>
		public static List<eGuildOpenStatus> ReadListeGuildOpenStatus(byte[] data, ref int offset)
		{
			List<eGuildOpenStatus> values = new List<eGuildOpenStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			for (Int32 i = 0; i < count; ++i)
			{
				eGuildOpenStatus value = ReadeGuildOpenStatus(data, ref offset);
				values.Add(value);
			}
			return values;
		}
		
		
		/// <summary>
		/// Stores the messaging event as its Int32 value and moves offset by four.
		/// </summary>
		public static void WriteeGuildMessagingEvent(ref byte[] data, ref int offset, eGuildMessagingEvent value)
		{
			int len = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, len);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, len);
			offset += len;
		}
		
		/// <summary>
		/// Writes a count-prefixed run of messaging events that ReadListeGuildMessagingEvent reads
		/// in the same order.
		/// </summary>
		public static void WriteListeGuildMessagingEvent(ref byte[] data, ref int offset, List<eGuildMessagingEvent> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
			offset += sizeof(Int32);
			
			foreach (var value in values)
			{
				WriteeGuildMessagingEvent(ref data, ref offset, value);
			}
		}
		
		/// <summary>
		/// The cast from Int32 is unchecked, as with the other enum readers.
		/// </summary>
		public static eGuildMessagingEvent ReadeGuildMessagingEvent(byte[] data, ref int offset)
		{
			Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			return (eGuildMessagingEvent) value;
		}
		
		/// <summary>
		/// A count of zero returns an empty list after reading only four bytes.
		/// </summary>
		public static List<eGuildMessagingEvent> ReadListeGuildMessagingEvent(byte[] data, ref int offset)
		{
			List<eGuildMessagingEvent> values = new List<eGuildMessagingEvent>();
			int count = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			for (Int32 i = 0; i < count; ++i)
			{
				eGuildMessagingEvent value = ReadeGuildMessagingEvent(data, ref offset);
				values.Add(value);
			}
			return values;
		}
		
		
		/// <summary>
		/// Writes the management event as four bytes in machine byte order.
		/// </summary>
		public static void WriteeGuildManagementEvent(ref byte[] data, ref int offset, eGuildManagementEvent value)
		{
			int len = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, len);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, len);
			offset += len;
		}
		
		/// <summary>
		/// The count prefix is written before the elements, as in every list writer here.
		/// </summary>
		public static void WriteListeGuildManagementEvent(ref byte[] data, ref int offset, List<eGuildManagementEvent> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
			offset += sizeof(Int32);
			
			foreach (var value in values)
			{
				WriteeGuildManagementEvent(ref data, ref offset, value);
			}
		}
		
		/// <summary>
		/// Consumes four bytes and moves offset past them.
		/// </summary>
		public static eGuildManagementEvent ReadeGuildManagementEvent(byte[] data, ref int offset)
		{
			Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			return (eGuildManagementEvent) value;
		}
		
		/// <summary>
		/// Elements come back in the order they were written.
		/// </summary>
		public static List<eGuildManagementEvent> ReadListeGuildManagementEvent(byte[] data, ref int offset)
		{
			List<eGuildManagementEvent> values = new List<eGuildManagementEvent>();
			int count = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			for (Int32 i = 0; i < count; ++i)
			{
				eGuildManagementEvent value = ReadeGuildManagementEvent(data, ref offset);
				values.Add(value);
			}
			return values;
		}
		
		
		/// <summary>
		/// Writes the operation status as its Int32 value; its size is fixed at four bytes,
		/// whatever the value.
		/// </summary>
		public static void WriteeGuildOperationStatus(ref byte[] data, ref int offset, eGuildOperationStatus value)
		{
			int len = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, len);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, len);
			offset += len;
		}
		
		/// <summary>
		/// For example, two statuses take 12 bytes: a 4-byte count and two 4-byte values.
		/// </summary>
		public static void WriteListeGuildOperationStatus(ref byte[] data, ref int offset, List<eGuildOperationStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
			offset += sizeof(Int32);
			
			foreach (var value in values)
			{
				WriteeGuildOperationStatus(ref data, ref offset, value);
			}
		}
		
		/// <summary>
		/// Fails before moving offset if fewer than four bytes remain.
		/// </summary>
		public static eGuildOperationStatus ReadeGuildOperationStatus(byte[] data, ref int offset)
		{
			Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			return (eGuildOperationStatus) value;
		}
		
		/// <summary>
		/// The loop count comes straight from the buffer, so reading depends on the bytes having
		/// been produced by WriteListeGuildOperationStatus.
		/// </summary>
		public static List<eGuildOperationStatus> ReadListeGuildOperationStatus(byte[] data, ref int offset)
		{
			List<eGuildOperationStatus> values = new List<eGuildOperationStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			for (Int32 i = 0; i < count; ++i)
			{
				eGuildOperationStatus value = ReadeGuildOperationStatus(data, ref offset);
				values.Add(value);
			}
			return values;
		}
		
		
		/// <summary>
		/// Writes the friendly-game request status as four bytes and advances offset.
		/// </summary>
		public static void WriteeFriendlyGameRequestStatus(ref byte[] data, ref int offset, eFriendlyGameRequestStatus value)
		{
			int len = sizeof(Int32);
			EnsureArrayIsLargeEnough(ref data, offset, len);
			Array.Copy(BitConverter.GetBytes((Int32)value), 0, data, offset, len);
			offset += len;
		}
		
		/// <summary>
		/// Writes the count, then each status through WriteeFriendlyGameRequestStatus.
		/// </summary>
		public static void WriteListeFriendlyGameRequestStatus(ref byte[] data, ref int offset, List<eFriendlyGameRequestStatus> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
			offset += sizeof(Int32);
			
			foreach (var value in values)
			{
				WriteeFriendlyGameRequestStatus(ref data, ref offset, value);
			}
		}
		
		/// <summary>
		/// The inverse of WriteeFriendlyGameRequestStatus; values no member names are passed
		/// through unchanged by the cast.
		/// </summary>
		public static eFriendlyGameRequestStatus ReadeFriendlyGameRequestStatus(byte[] data, ref int offset)
		{
			Int32 value = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			return (eFriendlyGameRequestStatus) value;
		}
		
		/// <summary>
		/// A negative count yields an empty list, as in the other list readers.
		/// </summary>
		public static List<eFriendlyGameRequestStatus> ReadListeFriendlyGameRequestStatus(byte[] data, ref int offset)
		{
			List<eFriendlyGameRequestStatus> values = new List<eFriendlyGameRequestStatus>();
			int count = BitConverter.ToInt32(data, offset);
			offset += sizeof(Int32);
			for (Int32 i = 0; i < count; ++i)
			{
				eFriendlyGameRequestStatus value = ReadeFriendlyGameRequestStatus(data, ref offset);
				values.Add(value);
			}
			return values;
		}
		
			/// <summary>
			/// Lets ChatRoomState produce its own bytes, then frames them with WriteByteArray.
			/// ReadChatRoomState expects an Int32 length followed by that many bytes, so this pair
			/// only round-trips if WriteByteArray lays the block out that way.
			/// </summary>
			public static void WriteChatRoomState(ref byte[] data, ref int offset, ChatRoomState value)
			{
				byte[] temp= value.SerializeMessage();
				WriteByteArray(ref data, ref offset, temp);
			}
			
			/// <summary>
			/// Writes a count prefix, then one framed block per room. Blocks can differ in size, so
			/// a reader cannot jump to element n without reading the ones before it.
			/// </summary>
			public static void WriteListChatRoomState(ref byte[] data, ref int offset, List<ChatRoomState> values)
			{
				EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
				Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
				offset += sizeof(Int32);			
				foreach (var value in values)
				{
					WriteChatRoomState(ref data, ref offset, value);
				}
			}
			
			/// <summary>
			/// Reads the length prefix and checks it against the bytes left. It then copies exactly
			/// that many bytes into a new array and lets ChatRoomState deserialize from it.
			/// </summary>
			public static ChatRoomState ReadChatRoomState(byte[] data, ref int offset)
			{
				Int32 len = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				
				// Created before the length check, so a bad length throws after this allocation
				// and the new instance is simply dropped.
				ChatRoomState value = new ChatRoomState();
				// For example, with data.Length 20 and offset 8 after the prefix, len may be at
				// most 12; a len of 13 or -1 throws ArgumentOutOfRangeException. The check runs
				// before new byte[len], so a corrupt length cannot trigger a huge allocation.
				// Offset has already moved past the prefix when it throws.
				EnsureLengthWithinData(data, offset, len);
				// DeserializeMessage gets a separate array that starts at index 0, so it needs no
				// knowledge of where the block sat in data.
				byte[] temp = new byte[len];
				Array.Copy(data, offset, temp, 0, len);
				// Offset jumps past the whole block regardless of how many bytes
				// DeserializeMessage actually uses, which keeps the caller aligned on the next
				// field.
				offset += len;
				
				value.DeserializeMessage(temp);
				return value;
			}
			
			/// <summary>
			/// Each element goes through ReadChatRoomState, so each block's length is checked
			/// before it is copied.
			/// </summary>
			public static List<ChatRoomState> ReadListChatRoomState(byte[] data, ref int offset)
			{
				List<ChatRoomState> values = new List<ChatRoomState>();
				int count = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				for (Int32 i = 0; i < count; ++i)
				{
					ChatRoomState value = ReadChatRoomState(data, ref offset);
					values.Add(value);
				}
				return values;
			}
					/// <summary>
					/// Frames the request the same way as WriteChatRoomState: it serializes the
					/// request, then writes it as a length-prefixed block.
					/// </summary>
					public static void WriteRequestGetGlobalChatRoom(ref byte[] data, ref int offset, RequestGetGlobalChatRoom value)
			{
				byte[] temp= value.SerializeMessage();
				WriteByteArray(ref data, ref offset, temp);
			}
			
			/// <summary>
			/// The count and the blocks together form the layout that
			/// ReadListRequestGetGlobalChatRoom reads.
			/// </summary>
			public static void WriteListRequestGetGlobalChatRoom(ref byte[] data, ref int offset, List<RequestGetGlobalChatRoom> values)
			{
				EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
				Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
				offset += sizeof(Int32);			
				foreach (var value in values)
				{
					WriteRequestGetGlobalChatRoom(ref data, ref offset, value);
				}
			}
			
			/// <summary>
			/// Checks the length, copies the block and deserializes it in the same order as
			/// ReadChatRoomState; the block's internal shape is up to
			/// RequestGetGlobalChatRoom.DeserializeMessage.
			/// </summary>
			public static RequestGetGlobalChatRoom ReadRequestGetGlobalChatRoom(byte[] data, ref int offset)
			{
				Int32 len = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				
				RequestGetGlobalChatRoom value = new RequestGetGlobalChatRoom();
				EnsureLengthWithinData(data, offset, len);
				byte[] temp = new byte[len];
				Array.Copy(data, offset, temp, 0, len);
				offset += len;
				
				value.DeserializeMessage(temp);
				return value;
			}
			
			/// <summary>
			/// The count drives how many framed blocks are read; each read checks its own length.
			/// </summary>
			public static List<RequestGetGlobalChatRoom> ReadListRequestGetGlobalChatRoom(byte[] data, ref int offset)
			{
				List<RequestGetGlobalChatRoom> values = new List<RequestGetGlobalChatRoom>();
				int count = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				for (Int32 i = 0; i < count; ++i)
				{
					RequestGetGlobalChatRoom value = ReadRequestGetGlobalChatRoom(data, ref offset);
					values.Add(value);
				}
				return values;
			}
					/// <summary>
					/// Serializes the response and writes its bytes as one framed block.
					/// </summary>
					public static void WriteResponseGetGlobalChatRoom(ref byte[] data, ref int offset, ResponseGetGlobalChatRoom value)
			{
				byte[] temp= value.SerializeMessage();
				WriteByteArray(ref data, ref offset, temp);
			}
			
			public static void WriteListResponseGetGlobalChatRoom(ref byte[] data, ref int offset, List<ResponseGetGlobalChatRoom> values)
			{
				EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
				Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
				offset += sizeof(Int32);			
				foreach (var value in values)
				{
					WriteResponseGetGlobalChatRoom(ref data, ref offset, value);
				}
			}
			
			/// <summary>
			/// Throws from EnsureLengthWithinData if the stored length runs past the end of data.
			/// </summary>
			public static ResponseGetGlobalChatRoom ReadResponseGetGlobalChatRoom(byte[] data, ref int offset)
			{
				Int32 len = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				
				ResponseGetGlobalChatRoom value = new ResponseGetGlobalChatRoom();
				EnsureLengthWithinData(data, offset, len);
				byte[] temp = new byte[len];
				Array.Copy(data, offset, temp, 0, len);
				offset += len;
				
				value.DeserializeMessage(temp);
				return value;
			}
			
			/// <summary>
			/// Returns the responses in written order.
			/// </summary>
			public static List<ResponseGetGlobalChatRoom> ReadListResponseGetGlobalChatRoom(byte[] data, ref int offset)
			{
				List<ResponseGetGlobalChatRoom> values = new List<ResponseGetGlobalChatRoom>();
				int count = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				for (Int32 i = 0; i < count; ++i)
				{
					ResponseGetGlobalChatRoom value = ReadResponseGetGlobalChatRoom(data, ref offset);
					values.Add(value);
				}
				return values;
			}
					/// <summary>
					/// Serializes the create request and frames it with WriteByteArray.
					/// </summary>
					public static void WriteRequestCreateChatRoom(ref byte[] data, ref int offset, RequestCreateChatRoom value)
			{
				byte[] temp= value.SerializeMessage();
				WriteByteArray(ref data, ref offset, temp);
			}
			
			public static void WriteListRequestCreateChatRoom(ref byte[] data, ref int offset, List<RequestCreateChatRoom> values)
			{
				EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
				Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
				offset += sizeof(Int32);			
				foreach (var value in values)
				{
					WriteRequestCreateChatRoom(ref data, ref offset, value);
				}
			}
			
			/// <summary>
			/// Reads one framed RequestCreateChatRoom and leaves offset just past its block.
			/// </summary>
			public static RequestCreateChatRoom ReadRequestCreateChatRoom(byte[] data, ref int offset)
			{
				Int32 len = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				
				RequestCreateChatRoom value = new RequestCreateChatRoom();
				EnsureLengthWithinData(data, offset, len);
				byte[] temp = new byte[len];
				Array.Copy(data, offset, temp, 0, len);
				offset += len;
				
				value.DeserializeMessage(temp);
				return value;
			}
			
			/// <summary>
			/// Count, then that many framed create requests.
			/// </summary>
			public static List<RequestCreateChatRoom> ReadListRequestCreateChatRoom(byte[] data, ref int offset)
			{
				List<RequestCreateChatRoom> values = new List<RequestCreateChatRoom>();
				int count = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				for (Int32 i = 0; i < count; ++i)
				{
					RequestCreateChatRoom value = ReadRequestCreateChatRoom(data, ref offset);
					values.Add(value);
				}
				return values;
			}
					/// <summary>
					/// Frames the whisper-room request like the other message writers in this
					/// class.
					/// </summary>
					public static void WriteRequestCreateWhisperChatRoom(ref byte[] data, ref int offset, RequestCreateWhisperChatRoom value)
			{
				byte[] temp= value.SerializeMessage();
				WriteByteArray(ref data, ref offset, temp);
			}
			
			public static void WriteListRequestCreateWhisperChatRoom(ref byte[] data, ref int offset, List<RequestCreateWhisperChatRoom> values)
			{
				EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
				Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
				offset += sizeof(Int32);			
				foreach (var value in values)
				{
					WriteRequestCreateWhisperChatRoom(ref data, ref offset, value);
				}
			}
			
			/// <summary>
			/// The copied slice is exactly len bytes, so DeserializeMessage cannot read into the
			/// next field.
			/// </summary>
			public static RequestCreateWhisperChatRoom ReadRequestCreateWhisperChatRoom(byte[] data, ref int offset)
			{
				Int32 len = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				
				RequestCreateWhisperChatRoom value = new RequestCreateWhisperChatRoom();
				EnsureLengthWithinData(data, offset, len);
				byte[] temp = new byte[len];
				Array.Copy(data, offset, temp, 0, len);
				offset += len;
				
				value.DeserializeMessage(temp);
				return value;
			}
			
			/// <summary>
			/// Reads count framed whisper-room requests in sequence.
			/// </summary>
			public static List<RequestCreateWhisperChatRoom> ReadListRequestCreateWhisperChatRoom(byte[] data, ref int offset)
			{
				List<RequestCreateWhisperChatRoom> values = new List<RequestCreateWhisperChatRoom>();
				int count = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				for (Int32 i = 0; i < count; ++i)
				{
					RequestCreateWhisperChatRoom value = ReadRequestCreateWhisperChatRoom(data, ref offset);
					values.Add(value);
				}
				return values;
			}
					/// <summary>
					/// Serializes the create response and writes it as one length-prefixed block.
					/// </summary>
					public static void WriteResponseCreateChatRoom(ref byte[] data, ref int offset, ResponseCreateChatRoom value)
			{
				byte[] temp= value.SerializeMessage();
				WriteByteArray(ref data, ref offset, temp);
			}
			
			public static void WriteListResponseCreateChatRoom(ref byte[] data, ref int offset, List<ResponseCreateChatRoom> values)
			{
				EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
				Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
				offset += sizeof(Int32);			
				foreach (var value in values)
				{
					WriteResponseCreateChatRoom(ref data, ref offset, value);
				}
			}
			
			/// <summary>
			/// A length of zero passes the check and hands DeserializeMessage an empty array.
			/// </summary>
			public static ResponseCreateChatRoom ReadResponseCreateChatRoom(byte[] data, ref int offset)
			{
				Int32 len = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				
				ResponseCreateChatRoom value = new ResponseCreateChatRoom();
				EnsureLengthWithinData(data, offset, len);
				byte[] temp = new byte[len];
				Array.Copy(data, offset, temp, 0, len);
				offset += len;
				
				value.DeserializeMessage(temp);
				return value;
			}
			
			/// <summary>
			/// Reads each response through ReadResponseCreateChatRoom, sharing one offset.
			/// </summary>
			public static List<ResponseCreateChatRoom> ReadListResponseCreateChatRoom(byte[] data, ref int offset)
			{
				List<ResponseCreateChatRoom> values = new List<ResponseCreateChatRoom>();
				int count = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				for (Int32 i = 0; i < count; ++i)
				{
					ResponseCreateChatRoom value = ReadResponseCreateChatRoom(data, ref offset);
					values.Add(value);
				}
				return values;
			}
					/// <summary>
					/// Frames the chat request so a reader can take its bytes without knowing its
					/// inner layout.
					/// </summary>
					public static void WriteRequestSendChat(ref byte[] data, ref int offset, RequestSendChat value)
			{
				byte[] temp= value.SerializeMessage();
				WriteByteArray(ref data, ref offset, temp);
			}
			
			public static void WriteListRequestSendChat(ref byte[] data, ref int offset, List<RequestSendChat> values)
			{
				EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
				Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
				offset += sizeof(Int32);			
				foreach (var value in values)
				{
					WriteRequestSendChat(ref data, ref offset, value);
				}
			}
			
			/// <summary>
			/// Consumes 4 + len bytes in all: the prefix plus the block.
			/// </summary>
			public static RequestSendChat ReadRequestSendChat(byte[] data, ref int offset)
			{
				Int32 len = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				
				RequestSendChat value = new RequestSendChat();
				EnsureLengthWithinData(data, offset, len);
				byte[] temp = new byte[len];
				Array.Copy(data, offset, temp, 0, len);
				offset += len;
				
				value.DeserializeMessage(temp);
				return value;
			}
			
			/// <summary>
			/// Returns the chat requests in the order they were written.
			/// </summary>
			public static List<RequestSendChat> ReadListRequestSendChat(byte[] data, ref int offset)
			{
				List<RequestSendChat> values = new List<RequestSendChat>();
				int count = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				for (Int32 i = 0; i < count; ++i)
				{
					RequestSendChat value = ReadRequestSendChat(data, ref offset);
					values.Add(value);
				}
				return values;
			}
					/// <summary>
					/// Serializes the broadcast and writes it as a framed block.
					/// </summary>
					public static void WriteBroadcastChatToRoom(ref byte[] data, ref int offset, BroadcastChatToRoom value)
			{
				byte[] temp= value.SerializeMessage();
				WriteByteArray(ref data, ref offset, temp);
			}
			
			public static void WriteListBroadcastChatToRoom(ref byte[] data, ref int offset, List<BroadcastChatToRoom> values)
			{
				EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
				Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
				offset += sizeof(Int32);			
				foreach (var value in values)
				{
					WriteBroadcastChatToRoom(ref data, ref offset, value);
				}
			}
			
			/// <summary>
			/// Reads one framed broadcast; the length check happens before any copy.
			/// </summary>
			public static BroadcastChatToRoom ReadBroadcastChatToRoom(byte[] data, ref int offset)
			{
				Int32 len = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				
				BroadcastChatToRoom value = new BroadcastChatToRoom();
				EnsureLengthWithinData(data, offset, len);
				byte[] temp = new byte[len];
				Array.Copy(data, offset, temp, 0, len);
				offset += len;
				
				value.DeserializeMessage(temp);
				return value;
			}
			
			/// <summary>
			/// Count, then each framed broadcast in turn.
			/// </summary>
			public static List<BroadcastChatToRoom> ReadListBroadcastChatToRoom(byte[] data, ref int offset)
			{
				List<BroadcastChatToRoom> values = new List<BroadcastChatToRoom>();
				int count = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				for (Int32 i = 0; i < count; ++i)
				{
					BroadcastChatToRoom value = ReadBroadcastChatToRoom(data, ref offset);
					values.Add(value);
				}
				return values;
			}
					/// <summary>
					/// Frames the leave request as one length-prefixed block.
					/// </summary>
					public static void WriteRequestLeaveChatRoom(ref byte[] data, ref int offset, RequestLeaveChatRoom value)
			{
				byte[] temp= value.SerializeMessage();
				WriteByteArray(ref data, ref offset, temp);
			}
			
			public static void WriteListRequestLeaveChatRoom(ref byte[] data, ref int offset, List<RequestLeaveChatRoom> values)
			{
				EnsureArrayIsLargeEnough(ref data, offset, sizeof(Int32));
				Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, sizeof(Int32));
				offset += sizeof(Int32);			
				foreach (var value in values)
				{
					WriteRequestLeaveChatRoom(ref data, ref offset, value);
				}
			}
			
			/// <summary>
			/// Reads and deserializes one leave request from its framed block.
			/// </summary>
			public static RequestLeaveChatRoom ReadRequestLeaveChatRoom(byte[] data, ref int offset)
			{
				Int32 len = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				
				RequestLeaveChatRoom value = new RequestLeaveChatRoom();
				EnsureLengthWithinData(data, offset, len);
				byte[] temp = new byte[len];
				Array.Copy(data, offset, temp, 0, len);
				offset += len;
				
				value.DeserializeMessage(temp);
				return value;
			}
			
			/// <summary>
			/// Reads count framed leave requests through ReadRequestLeaveChatRoom.
			/// </summary>
			public static List<RequestLeaveChatRoom> ReadListRequestLeaveChatRoom(byte[] data, ref int offset)
			{
				List<RequestLeaveChatRoom> values = new List<RequestLeaveChatRoom>();
				int count = BitConverter.ToInt32(data, offset);
				offset += sizeof(Int32);
				for (Int32 i = 0; i < count; ++i)
				{
					RequestLeaveChatRoom value = ReadRequestLeaveChatRoom(data, ref offset);
					values.Add(value);
				}
				return values;
			}
					/// <summary>
					/// Serializes the push and writes it as one length-prefixed block through
					/// WriteByteArray.
					/// </summary>
					public static void WriteJoinChatRoomPush(ref byte[] data, ref int offset, JoinChatRoomPush value)
			{
				byte[] temp= value.SerializeMessage();
				WriteByteArray(ref data, ref offset, temp);
			}
			
			/// <summary>
			/// Throws when len is negative or longer than the bytes from offset to the end of data.
			/// Comparing against data.Length - offset, rather than computing offset + len, avoids
			/// Int32 overflow: with offset 8 and len 2147483647, offset + len would wrap to a
			/// negative number and pass, whereas 2147483647 &gt; data.Length - 8 fails as it
			/// should.
			/// </summary>
			private static void EnsureLengthWithinData(byte[] data, int offset, int len)
			{
				// If offset is already past the end, data.Length - offset is negative, so every
				// len fails, including 0.
				if (len < 0 || len > data.Length - offset)
				{
					throw new ArgumentOutOfRangeException("len");
				}
			}
			
		
	}
}
