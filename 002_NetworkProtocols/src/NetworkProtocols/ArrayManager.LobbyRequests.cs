/*
 * Moves lobby, chat, map and guild-leaderboard message objects into and out of a byte buffer
 * through one shared cursor. Every method takes the buffer plus an offset passed by ref, and
 * leaves the offset just past what it wrote or read. Writers get a message's bytes from
 * SerializeMessage and hand them to WriteByteArray. Readers take a 4-byte size, check it against
 * the bytes left, copy that slice and pass it to DeserializeMessage on a new instance. A list is a
 * 4-byte item count followed by its items, so values must be read back in the order they were
 * written.
 */
namespace NetworkProtocols
{
	using System;
	using System.Collections.Generic;
	public static partial class ArrayManager
	{


		/// <summary>
		/// Puts one message at offset as its serialized bytes; the message decides its own content,
		/// and this method only places it. ReadRequestGuildLeaderboardEntries expects a 4-byte size
		/// followed by exactly that many bytes, so the pair works only while WriteByteArray lays
		/// the bytes out that way.
		/// </summary>
		public static void WriteRequestGuildLeaderboardEntries(ref byte[] data, ref int offset, RequestGuildLeaderboardEntries value)
		{
			// Serialization runs before anything touches the buffer, so if SerializeMessage
			// throws, data and offset are left as they were.
			byte[] messageArray = value.SerializeMessage();
			// Both arguments go by ref, so the helper can hand back a different array as well as a
			// moved cursor; callers must keep using the references they get back.
			WriteByteArray(ref data, ref offset, messageArray);
		}
		/// <summary>
		/// Writes a list as a 4-byte count followed by each element, and the reader rebuilds it in
		/// that order. An empty list writes only the count 0. A null list throws
		/// NullReferenceException at values.Count before anything is written.
		/// </summary>
		public static void WriteListRequestGuildLeaderboardEntries(ref byte[] data, ref int offset, List<RequestGuildLeaderboardEntries> values)
		{
			// Makes room for the 4-byte count before the raw Array.Copy below, which cannot grow
			// the array itself.
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			// BitConverter.GetBytes on an int yields exactly 4 bytes in the machine's byte order,
			// matching BitConverter.ToInt32 in the reader on a machine with the same byte order.
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			// Moves past the count so the first element lands right after it.
			offset = offset + 4;
			// Each element gets its own framing from the single-message writer, so elements of
			// different lengths can be walked one at a time when read.
			foreach (RequestGuildLeaderboardEntries item in values)
			{
				ArrayManager.WriteRequestGuildLeaderboardEntries(ref data, ref offset, item);
			}
		}
		/// <summary>
		/// Reads one size-prefixed message at offset and returns a new instance filled by
		/// DeserializeMessage. On success offset ends just past the message bytes.
		/// </summary>
		public static RequestGuildLeaderboardEntries ReadRequestGuildLeaderboardEntries(byte[] data, ref int offset)
		{
			// BitConverter.ToInt32 throws an ArgumentException, or a subclass of it, when fewer
			// than 4 bytes remain at offset, so a truncated buffer fails here before the size
			// check.
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			// The cursor advances before validation, so if the check below throws, the caller's
			// offset already points past the size field.
			offset = offset + 4;
			// Rejects a negative size and any size larger than the bytes left after the size
			// field. Example: data is 20 bytes and offset starts at 4. The size is read from bytes
			// 4 to 7, offset becomes 8 and 12 bytes remain, so a size of 12 passes and 13 throws.
			// Comparing against data.Length - offset avoids computing offset + size, which could
			// overflow for a size near int.MaxValue.
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			// A fresh instance on every call, so the returned object shares no state with earlier
			// reads.
			RequestGuildLeaderboardEntries value = new RequestGuildLeaderboardEntries();
			// The message gets its own copy of exactly its bytes, not the whole buffer. A size of
			// 0 gives an empty array that still reaches DeserializeMessage.
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			// The cursor moves before DeserializeMessage runs, so if deserialization throws,
			// offset already points past this message.
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		/// <summary>
		/// Rebuilds a list written by WriteListRequestGuildLeaderboardEntries: a 4-byte count, then
		/// that many size-prefixed messages. Example: two messages of 3 and 5 bytes take 4 + (4 +
		/// 3) + (4 + 5) = 20 bytes, and offset ends 20 past where it started.
		/// </summary>
		public static List<RequestGuildLeaderboardEntries> ReadListRequestGuildLeaderboardEntries(byte[] data, ref int offset)
		{
			List<RequestGuildLeaderboardEntries> value = new List<RequestGuildLeaderboardEntries>();
			// The count is not checked against the buffer. A count of 0 or any negative value
			// yields an empty list. A count larger than the data holds makes an item read throw
			// partway through, after the earlier items have already moved offset.
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestGuildLeaderboardEntries item = ArrayManager.ReadRequestGuildLeaderboardEntries(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Response counterpart of the request writer above, with the same framing. The readers
		/// read no type tag, so the caller must know from context which type comes next.
		/// </summary>
		public static void WriteResponseGuildLeaderboardEntries(ref byte[] data, ref int offset, ResponseGuildLeaderboardEntries value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListResponseGuildLeaderboardEntries(ref byte[] data, ref int offset, List<ResponseGuildLeaderboardEntries> values)
		{
			// Growing happens here only for the count; room for each element is left to the
			// single-message writer.
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			// The count written is the list's size at this point, and the loop below writes that
			// many elements, so the prefix and the contents agree.
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (ResponseGuildLeaderboardEntries item in values)
			{
				ArrayManager.WriteResponseGuildLeaderboardEntries(ref data, ref offset, item);
			}
		}
		public static ResponseGuildLeaderboardEntries ReadResponseGuildLeaderboardEntries(byte[] data, ref int offset)
		{
			// The buffer is only indexed and copied from, never modified, so a reader can run over
			// a buffer the caller still holds.
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			// The size may equal the remaining bytes exactly, which lets the last message end
			// flush with data.Length.
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			ResponseGuildLeaderboardEntries value = new ResponseGuildLeaderboardEntries();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			// DeserializeMessage receives only this message's slice as a separate array, so it
			// cannot read into a neighbouring message.
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		/// <summary>
		/// Returns an empty list, not null, when the count is zero.
		/// </summary>
		public static List<ResponseGuildLeaderboardEntries> ReadListResponseGuildLeaderboardEntries(byte[] data, ref int offset)
		{
			List<ResponseGuildLeaderboardEntries> value = new List<ResponseGuildLeaderboardEntries>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			// Items carry no framing beyond their own size prefix, so each read starts where the
			// previous one stopped.
			for (int i = 0; i < count; i++)
			{
				ResponseGuildLeaderboardEntries item = ArrayManager.ReadResponseGuildLeaderboardEntries(data, ref offset);
				value.Add(item);
			}
			return value;
		}


		/// <summary>
		/// Writes one lobby-list request using the same size-prefixed framing; its fields are
		/// whatever its SerializeMessage produces.
		/// </summary>
		public static void WriteRequestLobbyList(ref byte[] data, ref int offset, RequestLobbyList value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestLobbyList(ref byte[] data, ref int offset, List<RequestLobbyList> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			// foreach walks the list from index 0 upward, so element order survives a round trip.
			foreach (RequestLobbyList item in values)
			{
				ArrayManager.WriteRequestLobbyList(ref data, ref offset, item);
			}
		}
		public static RequestLobbyList ReadRequestLobbyList(byte[] data, ref int offset)
		{
			// For a buffer holding several messages back to back, calling this repeatedly with the
			// same offset variable steps through them one at a time.
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			// A size field that reads as -1 is rejected here, before the array allocation below,
			// where a negative length would throw a different exception type.
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			RequestLobbyList value = new RequestLobbyList();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestLobbyList> ReadListRequestLobbyList(byte[] data, ref int offset)
		{
			// The list starts empty and grows one item per decoded message, so its Count equals
			// the number of successful reads.
			List<RequestLobbyList> value = new List<RequestLobbyList>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestLobbyList item = ArrayManager.ReadRequestLobbyList(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Writes one lobby-detail request in the shared framing. The number of bytes it adds
		/// depends on the message content, so later positions in the buffer are known only after it
		/// returns.
		/// </summary>
		public static void WriteRequestLobbyDetail(ref byte[] data, ref int offset, RequestLobbyDetail value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestLobbyDetail(ref byte[] data, ref int offset, List<RequestLobbyDetail> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestLobbyDetail item in values)
			{
				ArrayManager.WriteRequestLobbyDetail(ref data, ref offset, item);
			}
		}
		public static RequestLobbyDetail ReadRequestLobbyDetail(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			// The exception names data as the bad argument, since the size came from the buffer
			// contents, not from offset.
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			RequestLobbyDetail value = new RequestLobbyDetail();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		/// <summary>
		/// A list of zero detail requests still takes 4 bytes in the buffer: the count.
		/// </summary>
		public static List<RequestLobbyDetail> ReadListRequestLobbyDetail(byte[] data, ref int offset)
		{
			List<RequestLobbyDetail> value = new List<RequestLobbyDetail>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestLobbyDetail item = ArrayManager.ReadRequestLobbyDetail(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		public static void WriteRequestLobbyLockTeams(ref byte[] data, ref int offset, RequestLobbyLockTeams value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		/// <summary>
		/// After the count, the elements are simply concatenated, with nothing between them but
		/// each one's own framing.
		/// </summary>
		public static void WriteListRequestLobbyLockTeams(ref byte[] data, ref int offset, List<RequestLobbyLockTeams> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestLobbyLockTeams item in values)
			{
				ArrayManager.WriteRequestLobbyLockTeams(ref data, ref offset, item);
			}
		}
		public static RequestLobbyLockTeams ReadRequestLobbyLockTeams(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			// The instance is created only after the size check passes, so a rejected size
			// allocates neither the object nor its byte array.
			RequestLobbyLockTeams value = new RequestLobbyLockTeams();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		/// <summary>
		/// Reads exactly as many items as the count says and ignores any bytes after the last one;
		/// trailing data stays for the caller to read next from offset.
		/// </summary>
		public static List<RequestLobbyLockTeams> ReadListRequestLobbyLockTeams(byte[] data, ref int offset)
		{
			List<RequestLobbyLockTeams> value = new List<RequestLobbyLockTeams>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestLobbyLockTeams item = ArrayManager.ReadRequestLobbyLockTeams(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// This class works only on byte arrays. Sending or receiving the finished buffer is left
		/// to the caller.
		/// </summary>
		public static void WriteRequestCustomLobbyCreateParty(ref byte[] data, ref int offset, RequestCustomLobbyCreateParty value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestCustomLobbyCreateParty(ref byte[] data, ref int offset, List<RequestCustomLobbyCreateParty> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestCustomLobbyCreateParty item in values)
			{
				ArrayManager.WriteRequestCustomLobbyCreateParty(ref data, ref offset, item);
			}
		}
		public static RequestCustomLobbyCreateParty ReadRequestCustomLobbyCreateParty(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			RequestCustomLobbyCreateParty value = new RequestCustomLobbyCreateParty();
			byte[] messageByteArray = new byte[sizeOfMessage];
			// This copy cannot run past the end of data, because the check above ensured
			// sizeOfMessage is at most data.Length - offset.
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestCustomLobbyCreateParty> ReadListRequestCustomLobbyCreateParty(byte[] data, ref int offset)
		{
			List<RequestCustomLobbyCreateParty> value = new List<RequestCustomLobbyCreateParty>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				// Items are read strictly in sequence; there is no index to jump straight to item
				// n without reading the ones before it.
				RequestCustomLobbyCreateParty item = ArrayManager.ReadRequestCustomLobbyCreateParty(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		public static void WriteRequestSoloSkirmishLobbyCreate(ref byte[] data, ref int offset, RequestSoloSkirmishLobbyCreate value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestSoloSkirmishLobbyCreate(ref byte[] data, ref int offset, List<RequestSoloSkirmishLobbyCreate> values)
		{
			// Example: with offset 10, the count takes bytes 10 to 13, offset becomes 14 and the
			// first element starts there.
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestSoloSkirmishLobbyCreate item in values)
			{
				ArrayManager.WriteRequestSoloSkirmishLobbyCreate(ref data, ref offset, item);
			}
		}
		public static RequestSoloSkirmishLobbyCreate ReadRequestSoloSkirmishLobbyCreate(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			// Created before the copy, but it is filled only by DeserializeMessage below, so a
			// partly built object is never returned.
			RequestSoloSkirmishLobbyCreate value = new RequestSoloSkirmishLobbyCreate();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestSoloSkirmishLobbyCreate> ReadListRequestSoloSkirmishLobbyCreate(byte[] data, ref int offset)
		{
			List<RequestSoloSkirmishLobbyCreate> value = new List<RequestSoloSkirmishLobbyCreate>();
			// The count uses the machine's byte order, so a buffer written on a machine with the
			// other byte order would give a different count.
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestSoloSkirmishLobbyCreate item = ArrayManager.ReadRequestSoloSkirmishLobbyCreate(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Writes one solo-lobby-create request; the caller's offset ends past it and is ready for
		/// whatever is written next.
		/// </summary>
		public static void WriteRequestSoloLobbyCreate(ref byte[] data, ref int offset, RequestSoloLobbyCreate value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestSoloLobbyCreate(ref byte[] data, ref int offset, List<RequestSoloLobbyCreate> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestSoloLobbyCreate item in values)
			{
				ArrayManager.WriteRequestSoloLobbyCreate(ref data, ref offset, item);
			}
		}
		public static RequestSoloLobbyCreate ReadRequestSoloLobbyCreate(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			RequestSoloLobbyCreate value = new RequestSoloLobbyCreate();
			byte[] messageByteArray = new byte[sizeOfMessage];
			// The slice starts right after the size field, so the size's own 4 bytes are not part
			// of what DeserializeMessage sees.
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestSoloLobbyCreate> ReadListRequestSoloLobbyCreate(byte[] data, ref int offset)
		{
			List<RequestSoloLobbyCreate> value = new List<RequestSoloLobbyCreate>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestSoloLobbyCreate item = ArrayManager.ReadRequestSoloLobbyCreate(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// As with the guild-leaderboard pair, request and response share one byte layout here;
		/// only their own SerializeMessage and DeserializeMessage tell them apart.
		/// </summary>
		public static void WriteResponseSoloLobbyCreate(ref byte[] data, ref int offset, ResponseSoloLobbyCreate value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListResponseSoloLobbyCreate(ref byte[] data, ref int offset, List<ResponseSoloLobbyCreate> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (ResponseSoloLobbyCreate item in values)
			{
				ArrayManager.WriteResponseSoloLobbyCreate(ref data, ref offset, item);
			}
		}
		public static ResponseSoloLobbyCreate ReadResponseSoloLobbyCreate(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			// When offset equals data.Length after the size field, only a size of 0 passes this
			// check.
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			ResponseSoloLobbyCreate value = new ResponseSoloLobbyCreate();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<ResponseSoloLobbyCreate> ReadListResponseSoloLobbyCreate(byte[] data, ref int offset)
		{
			List<ResponseSoloLobbyCreate> value = new List<ResponseSoloLobbyCreate>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				// A failure on any item throws out of this method, so the partly built list is
				// never returned.
				ResponseSoloLobbyCreate item = ArrayManager.ReadResponseSoloLobbyCreate(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// The lobby-join request is framed like every other message here, so the reader must be
		/// called in the same position of the read sequence as this write.
		/// </summary>
		public static void WriteRequestLobbyJoin(ref byte[] data, ref int offset, RequestLobbyJoin value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestLobbyJoin(ref byte[] data, ref int offset, List<RequestLobbyJoin> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestLobbyJoin item in values)
			{
				ArrayManager.WriteRequestLobbyJoin(ref data, ref offset, item);
			}
		}
		public static RequestLobbyJoin ReadRequestLobbyJoin(byte[] data, ref int offset)
		{
			// Precondition: offset points at the size field of a lobby-join request. If it points
			// anywhere else, whatever 4 bytes sit there are taken as the size.
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			RequestLobbyJoin value = new RequestLobbyJoin();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestLobbyJoin> ReadListRequestLobbyJoin(byte[] data, ref int offset)
		{
			List<RequestLobbyJoin> value = new List<RequestLobbyJoin>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestLobbyJoin item = ArrayManager.ReadRequestLobbyJoin(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Push messages use the same framing as requests and responses, and nothing in the bytes
		/// marks the direction.
		/// </summary>
		public static void WritePushLobbyJoined(ref byte[] data, ref int offset, PushLobbyJoined value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListPushLobbyJoined(ref byte[] data, ref int offset, List<PushLobbyJoined> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (PushLobbyJoined item in values)
			{
				ArrayManager.WritePushLobbyJoined(ref data, ref offset, item);
			}
		}
		public static PushLobbyJoined ReadPushLobbyJoined(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			// Example: after the size field, offset is 8 in a 108-byte buffer, so 100 bytes
			// remain; a size of 100 is the largest that passes.
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			PushLobbyJoined value = new PushLobbyJoined();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<PushLobbyJoined> ReadListPushLobbyJoined(byte[] data, ref int offset)
		{
			// Each call builds a new list, so the caller may keep or change it without affecting
			// later reads.
			List<PushLobbyJoined> value = new List<PushLobbyJoined>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				PushLobbyJoined item = ArrayManager.ReadPushLobbyJoined(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Writes one lobby-leave request in the shared framing.
		/// </summary>
		public static void WriteRequestLobbyLeave(ref byte[] data, ref int offset, RequestLobbyLeave value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestLobbyLeave(ref byte[] data, ref int offset, List<RequestLobbyLeave> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestLobbyLeave item in values)
			{
				ArrayManager.WriteRequestLobbyLeave(ref data, ref offset, item);
			}
		}
		public static RequestLobbyLeave ReadRequestLobbyLeave(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			RequestLobbyLeave value = new RequestLobbyLeave();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			// Adding sizeOfMessage cannot overflow here, because the check above keeps offset +
			// sizeOfMessage at or below data.Length.
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestLobbyLeave> ReadListRequestLobbyLeave(byte[] data, ref int offset)
		{
			List<RequestLobbyLeave> value = new List<RequestLobbyLeave>();
			// Example: bytes 02 00 00 00 at offset on a little-endian machine give a count of 2,
			// so two leave requests are read next.
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestLobbyLeave item = ArrayManager.ReadRequestLobbyLeave(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Writes one deck-selection request; the deck data inside is opaque at this level and
		/// handled by the message's own SerializeMessage.
		/// </summary>
		public static void WriteRequestLobbySelectDeck(ref byte[] data, ref int offset, RequestLobbySelectDeck value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestLobbySelectDeck(ref byte[] data, ref int offset, List<RequestLobbySelectDeck> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestLobbySelectDeck item in values)
			{
				ArrayManager.WriteRequestLobbySelectDeck(ref data, ref offset, item);
			}
		}
		public static RequestLobbySelectDeck ReadRequestLobbySelectDeck(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			// Creating the message with its parameterless constructor, then filling it, means
			// every field comes from DeserializeMessage or from the type's defaults.
			RequestLobbySelectDeck value = new RequestLobbySelectDeck();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestLobbySelectDeck> ReadListRequestLobbySelectDeck(byte[] data, ref int offset)
		{
			List<RequestLobbySelectDeck> value = new List<RequestLobbySelectDeck>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				// The same offset variable carries through every item, so after the loop it points
				// just past the last deck-selection request.
				RequestLobbySelectDeck item = ArrayManager.ReadRequestLobbySelectDeck(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		public static void WriteRequestLobbySelectReady(ref byte[] data, ref int offset, RequestLobbySelectReady value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		/// <summary>
		/// Writing an empty list and reading it back gives an empty list, not null, with offset
		/// advanced by 4 on both sides.
		/// </summary>
		public static void WriteListRequestLobbySelectReady(ref byte[] data, ref int offset, List<RequestLobbySelectReady> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestLobbySelectReady item in values)
			{
				ArrayManager.WriteRequestLobbySelectReady(ref data, ref offset, item);
			}
		}
		public static RequestLobbySelectReady ReadRequestLobbySelectReady(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			// The reader does not use whatever value the writer held; a new object is filled from
			// the copied bytes.
			RequestLobbySelectReady value = new RequestLobbySelectReady();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestLobbySelectReady> ReadListRequestLobbySelectReady(byte[] data, ref int offset)
		{
			List<RequestLobbySelectReady> value = new List<RequestLobbySelectReady>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestLobbySelectReady item = ArrayManager.ReadRequestLobbySelectReady(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Writes one start-game request in the shared framing.
		/// </summary>
		public static void WriteRequestLobbyStartGame(ref byte[] data, ref int offset, RequestLobbyStartGame value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestLobbyStartGame(ref byte[] data, ref int offset, List<RequestLobbyStartGame> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestLobbyStartGame item in values)
			{
				ArrayManager.WriteRequestLobbyStartGame(ref data, ref offset, item);
			}
		}
		public static RequestLobbyStartGame ReadRequestLobbyStartGame(byte[] data, ref int offset)
		{
			// The size is a signed 32-bit value, so a single message can be at most int.MaxValue
			// bytes, and in practice no more than the buffer holds.
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			RequestLobbyStartGame value = new RequestLobbyStartGame();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestLobbyStartGame> ReadListRequestLobbyStartGame(byte[] data, ref int offset)
		{
			// Read and write use the same element type, so a list written here comes back as
			// start-game requests only if the caller reads it with this method.
			List<RequestLobbyStartGame> value = new List<RequestLobbyStartGame>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestLobbyStartGame item = ArrayManager.ReadRequestLobbyStartGame(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Any text inside the chat message is handled by SerializeMessage and DeserializeMessage;
		/// this method moves the resulting bytes without looking at them.
		/// </summary>
		public static void WriteRequestSendLobbyChat(ref byte[] data, ref int offset, RequestSendLobbyChat value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestSendLobbyChat(ref byte[] data, ref int offset, List<RequestSendLobbyChat> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestSendLobbyChat item in values)
			{
				ArrayManager.WriteRequestSendLobbyChat(ref data, ref offset, item);
			}
		}
		public static RequestSendLobbyChat ReadRequestSendLobbyChat(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			RequestSendLobbyChat value = new RequestSendLobbyChat();
			// Allocates exactly sizeOfMessage bytes after the check, so the largest allocation is
			// bounded by the bytes left in data.
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestSendLobbyChat> ReadListRequestSendLobbyChat(byte[] data, ref int offset)
		{
			List<RequestSendLobbyChat> value = new List<RequestSendLobbyChat>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestSendLobbyChat item = ArrayManager.ReadRequestSendLobbyChat(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Writes one map-list request in the shared framing.
		/// </summary>
		public static void WriteRequestMapList(ref byte[] data, ref int offset, RequestMapList value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestMapList(ref byte[] data, ref int offset, List<RequestMapList> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestMapList item in values)
			{
				ArrayManager.WriteRequestMapList(ref data, ref offset, item);
			}
		}
		public static RequestMapList ReadRequestMapList(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			// Each returned map-list request is independent of the buffer; changing data
			// afterwards does not affect it, because its bytes were copied out first.
			RequestMapList value = new RequestMapList();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestMapList> ReadListRequestMapList(byte[] data, ref int offset)
		{
			List<RequestMapList> value = new List<RequestMapList>();
			int count = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestMapList item = ArrayManager.ReadRequestMapList(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Writes one lobby-map request; as with the others, offset ends just past the bytes it
		/// added.
		/// </summary>
		public static void WriteRequestLobbyMap(ref byte[] data, ref int offset, RequestLobbyMap value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		public static void WriteListRequestLobbyMap(ref byte[] data, ref int offset, List<RequestLobbyMap> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestLobbyMap item in values)
			{
				ArrayManager.WriteRequestLobbyMap(ref data, ref offset, item);
			}
		}
		public static RequestLobbyMap ReadRequestLobbyMap(byte[] data, ref int offset)
		{
			int sizeOfMessage = BitConverter.ToInt32(data, offset);
			offset = offset + 4;
			if (sizeOfMessage < 0 || sizeOfMessage > data.Length - offset)
			{
				throw new ArgumentOutOfRangeException("data");
			}
			RequestLobbyMap value = new RequestLobbyMap();
			byte[] messageByteArray = new byte[sizeOfMessage];
			Array.Copy(data, offset, messageByteArray, 0, sizeOfMessage);
			offset = offset + sizeOfMessage;
			value.DeserializeMessage(messageByteArray);
			return value;
		}
		public static List<RequestLobbyMap> ReadListRequestLobbyMap(byte[] data, ref int offset)
		{
			List<RequestLobbyMap> value = new List<RequestLobbyMap>();
			int count = BitConverter.ToInt32(data, offset);
			// Skips the 4-byte count so the first item's size field is read next.
			offset = offset + 4;
			for (int i = 0; i < count; i++)
			{
				RequestLobbyMap item = ArrayManager.ReadRequestLobbyMap(data, ref offset);
				value.Add(item);
			}
			return value;
		}

		/// <summary>
		/// Writes one leaver-penalty request with the same framing as the other writers.
		/// </summary>
		public static void WriteRequestApplyLeaverPenalty(ref byte[] data, ref int offset, RequestApplyLeaverPenalty value)
		{
			byte[] messageArray = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, messageArray);
		}
		/// <summary>
		/// List writer for leaver-penalty requests: the count first, then each request in list
		/// order.
		/// </summary>
		public static void WriteListRequestApplyLeaverPenalty(ref byte[] data, ref int offset, List<RequestApplyLeaverPenalty> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach (RequestApplyLeaverPenalty item in values)
			{
				// Each request goes through the single-message writer, which may grow data again
				// and moves offset past what it writes.
				ArrayManager.WriteRequestApplyLeaverPenalty(ref data, ref offset, item);
			}
		}
	}
}
