/*
 * Converts friendly-game, guild-donation, inventory, friend-list and account-connect message
 * objects to and from a shared byte buffer, either one entry or a count-prefixed list at a time.
 * Each single-entry writer asks the message for its own serialized bytes and hands them to
 * WriteByteArray. Each single-entry reader takes a 4-byte length, checks it with CheckEntryLength,
 * copies that many bytes into a fresh array and lets a new message object deserialize them. List
 * writers and readers wrap these calls with a 4-byte entry count followed by the entries in order.
 * All methods share one cursor: the caller's offset is passed by ref and moved forward past what
 * was read or written, so both sides must process items in the same order.
 */
using UnityEngine;
using System;
using NetworkProtocols;
using System.Collections.Generic;

namespace NetworkProtocols
{
	public static partial class ArrayManager
	{
    
		/// <summary>
		/// Guards every single-entry read here: numBytes must be zero or more and no larger than
		/// the bytes left after offset. With a 20-byte buffer and offset 8, a length of 12 passes
		/// (12 &lt;= 20 - 8) and a length of 13 throws. Comparing against data.Length - offset
		/// rather than offset + numBytes keeps a very large numBytes from overflowing the sum.
		/// </summary>
		private static void CheckEntryLength(byte[] data, int offset, int numBytes)
		{
			// A negative length would otherwise reach new byte[numBytes] and raise
			// OverflowException, and an over-long one would make Array.Copy read past the end. If
			// offset is already past the end, the right side is negative, so every length throws.
			if (numBytes < 0 || numBytes > data.Length - offset)
				throw new ArgumentOutOfRangeException("numBytes");
		}

		/// <summary>
		/// Reads one length-prefixed entry at offset and leaves offset just past it. For example, a
		/// prefix of 10 at offset 0 consumes bytes 0 to 13 and leaves offset at 14. BitConverter
		/// uses the machine's byte order, so writer and reader must share it.
		/// </summary>
		public static FriendlyGameData ReadFriendlyGameData(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			// The prefix is skipped before the check, so offset has already moved 4 bytes if
			// CheckEntryLength throws; a caller that wants to retry must keep its own copy of the
			// starting offset.
			offset += 4;

			// The check is made against the bytes after the prefix, because that is where the
			// entry starts.
			CheckEntryLength(data, offset, numBytes);
			FriendlyGameData value = new FriendlyGameData();
			// A zero length is allowed and produces an empty array, which DeserializeMessage then
			// receives unchanged.
			byte[] individualData = new byte[numBytes];
			// Copying gives DeserializeMessage a buffer that starts at index 0 and holds exactly
			// this entry, so it needs no offset and cannot see the bytes of the next entry.
			System.Array.Copy(data,offset,individualData,0,numBytes);

			// Offset moves past the entry before deserializing, so the cursor is already advanced
			// even if DeserializeMessage throws.
			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// Reads a 4-byte count and then that many entries back to back, each through
		/// ReadFriendlyGameData on the same offset. For a count of 2 with entries of 10 and 6
		/// bytes, it consumes 4 + (4 + 10) + (4 + 6) = 28 bytes.
		/// </summary>
		public static List<FriendlyGameData> ReadListFriendlyGameData(byte[] data, ref int offset){
			List<FriendlyGameData> values = new List<FriendlyGameData>();
			// The count is not checked. Zero or a negative value skips the loop and returns an
			// empty list. A count larger than the data holds fails on the first entry whose prefix
			// or body runs out of bytes.
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				// Entries must be read in order, because each read starts where the previous one
				// left offset; an exception here discards the partly built list.
				FriendlyGameData value = ReadFriendlyGameData(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Serializes the message by itself and passes the whole byte array, together with the
		/// shared buffer and cursor, to WriteByteArray.
		/// </summary>
		public static void WriteResponseHostFriendlyGame(ref byte[] data, ref int offset, ResponseHostFriendlyGame value)
		{
			byte[] individualData;
			// The message decides its own byte layout, and this class only frames it.
			// ReadResponseHostFriendlyGame expects a 4-byte length followed by these bytes.
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// Writes a 4-byte entry count and then each entry in list order, which is the layout
    	/// ReadListResponseHostFriendlyGame walks. An empty list writes only a zero count, and a
    	/// null list throws at values.Count.
    	/// </summary>
    	public static void WriteListResponseHostFriendlyGame(ref byte[] data, ref int offset, List<ResponseHostFriendlyGame> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	// EnsureArrayIsLargeEnough runs first because Array.Copy throws, rather than growing
		   	// the array, when fewer than 4 bytes remain at offset. The ref parameter lets that
		   	// call give back a different array.
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	// Offset must move past the count before the entries are written, or the first entry
		   	// would overwrite it.
		   	offset+=4;

			//then add all the individual entries
			foreach(ResponseHostFriendlyGame value in values)
			{
				// Data and offset stay by ref through each call, so a replaced array and the moved
				// cursor carry over to the next entry.
				WriteResponseHostFriendlyGame(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// Uses the same framing as ReadFriendlyGameData: length, bounds check, private copy, then
  		/// DeserializeMessage on a fresh ResponseHostFriendlyGame.
  		/// </summary>
  		public static ResponseHostFriendlyGame ReadResponseHostFriendlyGame(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			// This check must come before the allocation and copy; a corrupt prefix would
			// otherwise fail there with a less specific exception.
			CheckEntryLength(data, offset, numBytes);
			ResponseHostFriendlyGame value = new ResponseHostFriendlyGame();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// The count is read with the same byte order as the entry lengths, so a list written on a
		/// machine with a different byte order gives a wrong count.
		/// </summary>
		public static List<ResponseHostFriendlyGame> ReadListResponseHostFriendlyGame(byte[] data, ref int offset){
			List<ResponseHostFriendlyGame> values = new List<ResponseHostFriendlyGame>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				// The returned list keeps the wire order, so index i is the i-th entry written.
				ResponseHostFriendlyGame value = ReadResponseHostFriendlyGame(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// The single-entry writer for RequestCancelFriendlyGame; the same value read back by
		/// ReadRequestCancelFriendlyGame goes through DeserializeMessage on exactly these bytes.
		/// </summary>
		public static void WriteRequestCancelFriendlyGame(ref byte[] data, ref int offset, RequestCancelFriendlyGame value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// The count comes from values.Count at the time of the call, so the list must not change
    	/// while the entries are being written, or the count and the written entries would
    	/// disagree.
    	/// </summary>
    	public static void WriteListRequestCancelFriendlyGame(ref byte[] data, ref int offset, List<RequestCancelFriendlyGame> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	// GetBytes(values.Count) gives 4 bytes in machine byte order, matching the ToInt32
		   	// used by the list readers.
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(RequestCancelFriendlyGame value in values)
			{
				WriteRequestCancelFriendlyGame(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// Each call creates a new RequestCancelFriendlyGame instead of reusing one, so entries in
  		/// a list never share state.
  		/// </summary>
  		public static RequestCancelFriendlyGame ReadRequestCancelFriendlyGame(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			RequestCancelFriendlyGame value = new RequestCancelFriendlyGame();
			byte[] individualData = new byte[numBytes];
			// Only numBytes bytes are copied even when more follow, which is what keeps each entry
			// separate from its neighbours.
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// Reading a list leaves offset at the first byte after its last entry, ready for whatever
		/// field the caller reads next.
		/// </summary>
		public static List<RequestCancelFriendlyGame> ReadListRequestCancelFriendlyGame(byte[] data, ref int offset){
			List<RequestCancelFriendlyGame> values = new List<RequestCancelFriendlyGame>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				RequestCancelFriendlyGame value = ReadRequestCancelFriendlyGame(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Like the other single writers, this does no framing of its own; the length prefix the
		/// reader expects has to come from WriteByteArray.
		/// </summary>
		public static void WriteResponseCancelFriendlyGame(ref byte[] data, ref int offset, ResponseCancelFriendlyGame value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// The entries are written only after the count is in place, so a reader can size its loop
    	/// before touching any entry.
    	/// </summary>
    	public static void WriteListResponseCancelFriendlyGame(ref byte[] data, ref int offset, List<ResponseCancelFriendlyGame> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(ResponseCancelFriendlyGame value in values)
			{
				WriteResponseCancelFriendlyGame(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// With 30 bytes in data, offset 0 and a prefix of 26, the check passes (26 &lt;= 30 - 4),
  		/// the entry covers bytes 4 to 29 and offset ends at 30.
  		/// </summary>
  		public static ResponseCancelFriendlyGame ReadResponseCancelFriendlyGame(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			ResponseCancelFriendlyGame value = new ResponseCancelFriendlyGame();
			byte[] individualData = new byte[numBytes];
			// Array.Copy here cannot go out of range, because CheckEntryLength has already proved
			// that offset + numBytes <= data.Length.
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// A buffer whose count says 3 but holds only two entries throws when the third prefix is
		/// read, after offset has moved past the first two entries.
		/// </summary>
		public static List<ResponseCancelFriendlyGame> ReadListResponseCancelFriendlyGame(byte[] data, ref int offset){
			List<ResponseCancelFriendlyGame> values = new List<ResponseCancelFriendlyGame>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				ResponseCancelFriendlyGame value = ReadResponseCancelFriendlyGame(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Writes one RequestAcceptFriendlyGame at the current offset; its size depends only on
		/// what SerializeMessage returns.
		/// </summary>
		public static void WriteRequestAcceptFriendlyGame(ref byte[] data, ref int offset, RequestAcceptFriendlyGame value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// A list of 3 entries whose serialized messages are 5, 0 and 7 bytes long produces a
    	/// 4-byte count followed by the three framed entries in that order.
    	/// </summary>
    	public static void WriteListRequestAcceptFriendlyGame(ref byte[] data, ref int offset, List<RequestAcceptFriendlyGame> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(RequestAcceptFriendlyGame value in values)
			{
				WriteRequestAcceptFriendlyGame(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// A zero-length entry is legal here: it consumes only its 4-byte prefix and passes an
  		/// empty array to DeserializeMessage.
  		/// </summary>
  		public static RequestAcceptFriendlyGame ReadRequestAcceptFriendlyGame(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			RequestAcceptFriendlyGame value = new RequestAcceptFriendlyGame();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// The loop bound is read once before the loop, so entries decoded inside cannot change how
		/// many are read.
		/// </summary>
		public static List<RequestAcceptFriendlyGame> ReadListRequestAcceptFriendlyGame(byte[] data, ref int offset){
			List<RequestAcceptFriendlyGame> values = new List<RequestAcceptFriendlyGame>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				RequestAcceptFriendlyGame value = ReadRequestAcceptFriendlyGame(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Keep the write order of the single and list writers matched to
		/// ReadResponseAcceptFriendlyGame and its list reader.
		/// </summary>
		public static void WriteResponseAcceptFriendlyGame(ref byte[] data, ref int offset, ResponseAcceptFriendlyGame value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// The count written here is the only record of how many entries follow, since entries have
    	/// no end marker of their own.
    	/// </summary>
    	public static void WriteListResponseAcceptFriendlyGame(ref byte[] data, ref int offset, List<ResponseAcceptFriendlyGame> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(ResponseAcceptFriendlyGame value in values)
			{
				WriteResponseAcceptFriendlyGame(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// If the prefix alone does not fit (fewer than 4 bytes at offset), ToInt32 throws before
  		/// offset is touched.
  		/// </summary>
  		public static ResponseAcceptFriendlyGame ReadResponseAcceptFriendlyGame(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			ResponseAcceptFriendlyGame value = new ResponseAcceptFriendlyGame();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// Each pass depends on the previous one having moved offset exactly one entry forward; an
		/// entry that under- or over-reports its length shifts every entry after it.
		/// </summary>
		public static List<ResponseAcceptFriendlyGame> ReadListResponseAcceptFriendlyGame(byte[] data, ref int offset){
			List<ResponseAcceptFriendlyGame> values = new List<ResponseAcceptFriendlyGame>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				ResponseAcceptFriendlyGame value = ReadResponseAcceptFriendlyGame(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Writes a RequestGetFriendlyGames in the same shape as every other single-entry writer,
		/// so it can sit anywhere in a larger message.
		/// </summary>
		public static void WriteRequestGetFriendlyGames(ref byte[] data, ref int offset, RequestGetFriendlyGames value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// Writing and then reading with ReadListRequestGetFriendlyGames from the same starting
    	/// offset should leave both cursors at the same end position.
    	/// </summary>
    	public static void WriteListRequestGetFriendlyGames(ref byte[] data, ref int offset, List<RequestGetFriendlyGames> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(RequestGetFriendlyGames value in values)
			{
				WriteRequestGetFriendlyGames(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// The decoded object is returned only after DeserializeMessage completes; if that call
  		/// throws, no object is returned and offset is already past the entry.
  		/// </summary>
  		public static RequestGetFriendlyGames ReadRequestGetFriendlyGames(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			RequestGetFriendlyGames value = new RequestGetFriendlyGames();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// Count and entries come from one buffer and one cursor, so the list must be read in the
		/// same position in the stream where it was written.
		/// </summary>
		public static List<RequestGetFriendlyGames> ReadListRequestGetFriendlyGames(byte[] data, ref int offset){
			List<RequestGetFriendlyGames> values = new List<RequestGetFriendlyGames>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				RequestGetFriendlyGames value = ReadRequestGetFriendlyGames(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// FriendlyGameInfo entries are framed the same way as the request and response messages,
		/// so lists of them nest inside other messages without special handling.
		/// </summary>
		public static void WriteFriendlyGameInfo(ref byte[] data, ref int offset, FriendlyGameInfo value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// The 4 count bytes come before any entry bytes; readers that skip the count would treat
    	/// it as the first entry's length.
    	/// </summary>
    	public static void WriteListFriendlyGameInfo(ref byte[] data, ref int offset, List<FriendlyGameInfo> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(FriendlyGameInfo value in values)
			{
				WriteFriendlyGameInfo(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// The length check rejects a prefix that claims more bytes than remain, so a truncated
  		/// FriendlyGameInfo fails here rather than in DeserializeMessage.
  		/// </summary>
  		public static FriendlyGameInfo ReadFriendlyGameInfo(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			FriendlyGameInfo value = new FriendlyGameInfo();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// An empty list on the wire is just four zero bytes and returns an empty, non-null List.
		/// </summary>
		public static List<FriendlyGameInfo> ReadListFriendlyGameInfo(byte[] data, ref int offset){
			List<FriendlyGameInfo> values = new List<FriendlyGameInfo>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				FriendlyGameInfo value = ReadFriendlyGameInfo(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Writes one PushFriendlyGameRequestUpdate; data may be a different array after this
		/// returns, because it is passed on by ref.
		/// </summary>
		public static void WritePushFriendlyGameRequestUpdate(ref byte[] data, ref int offset, PushFriendlyGameRequestUpdate value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// The count is written even for an empty list, so readers always find the 4 bytes they
    	/// expect.
    	/// </summary>
    	public static void WriteListPushFriendlyGameRequestUpdate(ref byte[] data, ref int offset, List<PushFriendlyGameRequestUpdate> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(PushFriendlyGameRequestUpdate value in values)
			{
				WritePushFriendlyGameRequestUpdate(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// The fresh array is sized from the checked prefix, so its length always equals the value
  		/// that passed CheckEntryLength.
  		/// </summary>
  		public static PushFriendlyGameRequestUpdate ReadPushFriendlyGameRequestUpdate(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			PushFriendlyGameRequestUpdate value = new PushFriendlyGameRequestUpdate();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// Offset is shared with the caller throughout, so after a failure the caller cannot tell
		/// from offset alone how many entries were read.
		/// </summary>
		public static List<PushFriendlyGameRequestUpdate> ReadListPushFriendlyGameRequestUpdate(byte[] data, ref int offset){
			List<PushFriendlyGameRequestUpdate> values = new List<PushFriendlyGameRequestUpdate>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				PushFriendlyGameRequestUpdate value = ReadPushFriendlyGameRequestUpdate(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Writes a ResponseGetFriendlyGames through the same path as the other single-entry
		/// writers.
		/// </summary>
		public static void WriteResponseGetFriendlyGames(ref byte[] data, ref int offset, ResponseGetFriendlyGames value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// With two entries of 12 and 8 bytes, the framed list takes 4 + (4 + 12) + (4 + 8) = 32
    	/// bytes of the buffer.
    	/// </summary>
    	public static void WriteListResponseGetFriendlyGames(ref byte[] data, ref int offset, List<ResponseGetFriendlyGames> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(ResponseGetFriendlyGames value in values)
			{
				WriteResponseGetFriendlyGames(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// Each field of the framed entry is consumed in a fixed order: 4 length bytes, then the
  		/// body, then offset is left at the next field.
  		/// </summary>
  		public static ResponseGetFriendlyGames ReadResponseGetFriendlyGames(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			ResponseGetFriendlyGames value = new ResponseGetFriendlyGames();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// Returns a new list on every call; it never reuses or clears a list the caller holds.
		/// </summary>
		public static List<ResponseGetFriendlyGames> ReadListResponseGetFriendlyGames(byte[] data, ref int offset){
			List<ResponseGetFriendlyGames> values = new List<ResponseGetFriendlyGames>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				ResponseGetFriendlyGames value = ReadResponseGetFriendlyGames(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Starts the guild-donation group, which uses the same length framing as the friendly-game
		/// group.
		/// </summary>
		public static void WriteRequestCreateGuildDonation(ref byte[] data, ref int offset, RequestCreateGuildDonation value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// Entries keep list order on the wire, so the order of the caller's list is what the
    	/// reader will see.
    	/// </summary>
    	public static void WriteListRequestCreateGuildDonation(ref byte[] data, ref int offset, List<RequestCreateGuildDonation> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(RequestCreateGuildDonation value in values)
			{
				WriteRequestCreateGuildDonation(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// On a valid prefix this moves offset by exactly 4 + numBytes, the only amount the list
  		/// reader relies on.
  		/// </summary>
  		public static RequestCreateGuildDonation ReadRequestCreateGuildDonation(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			RequestCreateGuildDonation value = new RequestCreateGuildDonation();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// The list form adds only a 4-byte count in front of back-to-back single entries and no
		/// other header.
		/// </summary>
		public static List<RequestCreateGuildDonation> ReadListRequestCreateGuildDonation(byte[] data, ref int offset){
			List<RequestCreateGuildDonation> values = new List<RequestCreateGuildDonation>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				RequestCreateGuildDonation value = ReadRequestCreateGuildDonation(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// The serialized bytes come straight from SerializeMessage, with no change before they are
		/// framed.
		/// </summary>
		public static void WriteResponseCreateGuildDonation(ref byte[] data, ref int offset, ResponseCreateGuildDonation value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// The buffer growth needed for the count is handled here, and growth for each entry is
    	/// left to the single-entry writer.
    	/// </summary>
    	public static void WriteListResponseCreateGuildDonation(ref byte[] data, ref int offset, List<ResponseCreateGuildDonation> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(ResponseCreateGuildDonation value in values)
			{
				WriteResponseCreateGuildDonation(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// A prefix of 0 passes the check even at the very end of the buffer, where data.Length -
  		/// offset is 0.
  		/// </summary>
  		public static ResponseCreateGuildDonation ReadResponseCreateGuildDonation(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			ResponseCreateGuildDonation value = new ResponseCreateGuildDonation();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// A count that is far too large is not rejected up front; the loop fails only when the
		/// data runs out.
		/// </summary>
		public static List<ResponseCreateGuildDonation> ReadListResponseCreateGuildDonation(byte[] data, ref int offset){
			List<ResponseCreateGuildDonation> values = new List<ResponseCreateGuildDonation>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				ResponseCreateGuildDonation value = ReadResponseCreateGuildDonation(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Writes one PushGuildDonationUpdate at the current offset of the shared buffer.
		/// </summary>
		public static void WritePushGuildDonationUpdate(ref byte[] data, ref int offset, PushGuildDonationUpdate value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// The count bytes reuse the position that EnsureArrayIsLargeEnough was asked to make room
    	/// for, so its offset argument must be the same offset used by the copy.
    	/// </summary>
    	public static void WriteListPushGuildDonationUpdate(ref byte[] data, ref int offset, List<PushGuildDonationUpdate> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(PushGuildDonationUpdate value in values)
			{
				WritePushGuildDonationUpdate(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// The copy keeps the decoded object independent of data, so the caller can reuse or
  		/// overwrite the buffer afterwards.
  		/// </summary>
  		public static PushGuildDonationUpdate ReadPushGuildDonationUpdate(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			PushGuildDonationUpdate value = new PushGuildDonationUpdate();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// Entries are appended as they are decoded, so when the list is returned its Count equals
		/// the count read from the buffer.
		/// </summary>
		public static List<PushGuildDonationUpdate> ReadListPushGuildDonationUpdate(byte[] data, ref int offset){
			List<PushGuildDonationUpdate> values = new List<PushGuildDonationUpdate>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				PushGuildDonationUpdate value = ReadPushGuildDonationUpdate(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Writes one RequestContributeToDonation using the shared framing.
		/// </summary>
		public static void WriteRequestContributeToDonation(ref byte[] data, ref int offset, RequestContributeToDonation value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// Must be paired with ReadListRequestContributeToDonation at the same stream position;
    	/// reading it with the single-entry reader would treat the count as a length.
    	/// </summary>
    	public static void WriteListRequestContributeToDonation(ref byte[] data, ref int offset, List<RequestContributeToDonation> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(RequestContributeToDonation value in values)
			{
				WriteRequestContributeToDonation(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// A negative prefix throws ArgumentOutOfRangeException from CheckEntryLength before any
  		/// array is allocated.
  		/// </summary>
  		public static RequestContributeToDonation ReadRequestContributeToDonation(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			RequestContributeToDonation value = new RequestContributeToDonation();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// The offset after this call equals the start plus 4 plus the sum of each entry's 4-byte
		/// prefix and body.
		/// </summary>
		public static List<RequestContributeToDonation> ReadListRequestContributeToDonation(byte[] data, ref int offset){
			List<RequestContributeToDonation> values = new List<RequestContributeToDonation>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				RequestContributeToDonation value = ReadRequestContributeToDonation(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Writes one ResponseContributeToDonation; like the other writers, it leaves offset
		/// wherever WriteByteArray leaves it.
		/// </summary>
		public static void WriteResponseContributeToDonation(ref byte[] data, ref int offset, ResponseContributeToDonation value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// The count is taken before the loop, so the value written and the number of entries match
    	/// only if the list is not changed during the call.
    	/// </summary>
    	public static void WriteListResponseContributeToDonation(ref byte[] data, ref int offset, List<ResponseContributeToDonation> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(ResponseContributeToDonation value in values)
			{
				WriteResponseContributeToDonation(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// Decoding happens on a new object, so a partly filled ResponseContributeToDonation is
  		/// never returned to the caller.
  		/// </summary>
  		public static ResponseContributeToDonation ReadResponseContributeToDonation(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			ResponseContributeToDonation value = new ResponseContributeToDonation();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// Each entry may have a different length, because every one carries its own prefix.
		/// </summary>
		public static List<ResponseContributeToDonation> ReadListResponseContributeToDonation(byte[] data, ref int offset){
			List<ResponseContributeToDonation> values = new List<ResponseContributeToDonation>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				ResponseContributeToDonation value = ReadResponseContributeToDonation(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Starts the inventory group; InventoryUpdateDelta entries are framed like every other
		/// message here.
		/// </summary>
		public static void WriteInventoryUpdateDelta(ref byte[] data, ref int offset, InventoryUpdateDelta value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// Lists of deltas keep their order on the wire, which is the order the reader returns them
    	/// in.
    	/// </summary>
    	public static void WriteListInventoryUpdateDelta(ref byte[] data, ref int offset, List<InventoryUpdateDelta> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(InventoryUpdateDelta value in values)
			{
				WriteInventoryUpdateDelta(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// The entry bytes are handed over as a separate array, so DeserializeMessage sees only
  		/// this delta.
  		/// </summary>
  		public static InventoryUpdateDelta ReadInventoryUpdateDelta(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			InventoryUpdateDelta value = new InventoryUpdateDelta();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// A count of 1 followed by a prefix of 0 consumes 8 bytes and returns a list holding one
		/// delta built from an empty array.
		/// </summary>
		public static List<InventoryUpdateDelta> ReadListInventoryUpdateDelta(byte[] data, ref int offset){
			List<InventoryUpdateDelta> values = new List<InventoryUpdateDelta>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				InventoryUpdateDelta value = ReadInventoryUpdateDelta(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Writes one PushInventoryUpdate with the same single-entry framing.
		/// </summary>
		public static void WritePushInventoryUpdate(ref byte[] data, ref int offset, PushInventoryUpdate value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// As in the other list writers, the count goes first and then one framed entry per list
    	/// item.
    	/// </summary>
    	public static void WriteListPushInventoryUpdate(ref byte[] data, ref int offset, List<PushInventoryUpdate> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(PushInventoryUpdate value in values)
			{
				WritePushInventoryUpdate(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// A prefix one byte longer than what remains is rejected, so a buffer cut short by one
  		/// byte fails here.
  		/// </summary>
  		public static PushInventoryUpdate ReadPushInventoryUpdate(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			PushInventoryUpdate value = new PushInventoryUpdate();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// The cursor ends after the last entry, ready for the next field of the enclosing message.
		/// </summary>
		public static List<PushInventoryUpdate> ReadListPushInventoryUpdate(byte[] data, ref int offset){
			List<PushInventoryUpdate> values = new List<PushInventoryUpdate>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				PushInventoryUpdate value = ReadPushInventoryUpdate(data, ref offset);
				values.Add(value);
			}
			return values;
		}
	
		
		/// <summary>
		/// Starts the friend-list group; PlatformFriendItem entries share the same length framing.
		/// </summary>
		public static void WritePlatformFriendItem(ref byte[] data, ref int offset, PlatformFriendItem value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// A friend list of any size is sent as one count followed by that many framed entries,
    	/// with no per-list length beyond the count.
    	/// </summary>
    	public static void WriteListPlatformFriendItem(ref byte[] data, ref int offset, List<PlatformFriendItem> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(PlatformFriendItem value in values)
			{
				WritePlatformFriendItem(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// Returns a fully decoded PlatformFriendItem and moves offset past its prefix and body.
  		/// </summary>
  		public static PlatformFriendItem ReadPlatformFriendItem(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			PlatformFriendItem value = new PlatformFriendItem();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

		/// <summary>
		/// Reads exactly as many PlatformFriendItem entries as the count says, in wire order.
		/// </summary>
		public static List<PlatformFriendItem> ReadListPlatformFriendItem(byte[] data, ref int offset){
			List<PlatformFriendItem> values = new List<PlatformFriendItem>();
			int countOfEntries = System.BitConverter.ToInt32(data,offset);
			offset +=4;

			for(int i = 0 ; i < countOfEntries; i++)
			{
				PlatformFriendItem value = ReadPlatformFriendItem(data, ref offset);
				values.Add(value);
			}
			return values;
		}

		
		/// <summary>
		/// Writes the account-connect request as one framed entry.
		/// </summary>
		public static void WriteRequestConnectFacebookAccount(ref byte[] data, ref int offset, RequestConnectFacebookAccount value)
		{
			byte[] individualData;
			individualData = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, individualData);
		}

    	/// <summary>
    	/// Has the same count-then-entries layout as the other list writers, so the matching list
    	/// reader can walk it.
    	/// </summary>
    	public static void WriteListRequestConnectFacebookAccount(ref byte[] data, ref int offset, List<RequestConnectFacebookAccount> values)
		{
			//first conginate the length of the list, so the data interpretter knows how many entries
		   	EnsureArrayIsLargeEnough(ref data,offset,4);
		   	System.Array.Copy(BitConverter.GetBytes(values.Count),0,data,offset,4);
		   	offset+=4;

			//then add all the individual entries
			foreach(RequestConnectFacebookAccount value in values)
			{
				WriteRequestConnectFacebookAccount(ref data, ref offset, value);
			}
    	}

  		/// <summary>
  		/// Reads the account-connect request with the same checks as the other readers; with data
  		/// of 16 bytes, offset 0 and a prefix of 12, it ends with offset at 16.
  		/// </summary>
  		public static RequestConnectFacebookAccount ReadRequestConnectFacebookAccount(byte[] data, ref int offset){
			//first get the length of the entry
			int numBytes = System.BitConverter.ToInt32(data,offset);
			offset += 4;

			CheckEntryLength(data, offset, numBytes);
			RequestConnectFacebookAccount value = new RequestConnectFacebookAccount();
			byte[] individualData = new byte[numBytes];
			System.Array.Copy(data,offset,individualData,0,numBytes);

			offset += numBytes;

			value.DeserializeMessage(individualData);
			return value;

		}

	}

}
