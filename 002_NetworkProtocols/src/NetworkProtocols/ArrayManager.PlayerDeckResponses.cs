/*
 * Converts protocol messages to and from one shared byte buffer, where each record is a 4-byte int
 * length followed by the bytes a message gives from SerializeMessage or takes in
 * DeserializeMessage. Each type gets up to four static helpers. A single write serializes the
 * message and hands the bytes to WriteByteArray. A list write puts a 4-byte element count first, a
 * single read checks the length against what is left of the buffer, and a list read loops that
 * single read count times. Every helper threads the same ref offset, so each call starts where the
 * previous one stopped and reads must follow the exact order of the writes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	public static partial class ArrayManager
	{
		/// <summary>
		/// Reads one length-prefixed message at offset and leaves offset just past it, so the next
		/// read on the same buffer picks up from there. With a 20-byte buffer, offset 0 and a
		/// prefix of 10: offset becomes 4, the check passes because 10 is not above 16, bytes 4 to
		/// 13 are copied, and offset ends at 14.
		/// </summary>
		public static RequestAddTutorialProgress ReadRequestAddTutorialProgress(byte[] data, ref int offset)
		{
			// BitConverter.ToInt32 uses the machine's byte order. It throws on its own if fewer
			// than four bytes remain at offset, before this method's checks run.
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			// offset is a ref parameter and moves here, before validation. A caller that catches
			// the exception below therefore sees offset already four bytes further on.
			offset += 4;
			// The instance is created before the length is checked; if the check throws, it is
			// simply dropped.
			RequestAddTutorialProgress message = new RequestAddTutorialProgress();
			// Comparing against data.Length - offset, rather than computing offset + length, keeps
			// a length near int.MaxValue from wrapping negative and slipping past the test.
			// Negative prefixes are refused too, since new byte[length] cannot take them. With 16
			// bytes left, a prefix of 17 fails here.
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			// A zero prefix gives an empty array, and DeserializeMessage still runs, on no bytes.
			byte[] messageBytes = new byte[length];
			// Copying the body out gives DeserializeMessage an array that starts at index zero and
			// holds only this record, so it cannot read into the record that follows.
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			// offset passes the body before deserializing, so if DeserializeMessage throws, the
			// caller's offset has already skipped the whole record.
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// Reads a 4-byte element count, then that many records back to back, each through
		/// ReadRequestAddTutorialProgress with the same offset. For the bytes 02 00 00 00 followed
		/// by two records, a little-endian machine yields a two-element list, and offset ends after
		/// the second record.
		/// </summary>
		public static System.Collections.Generic.List<RequestAddTutorialProgress> ReadListRequestAddTutorialProgress(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<RequestAddTutorialProgress> values = new System.Collections.Generic.List<RequestAddTutorialProgress>();
			// The count is not checked against the buffer. A negative count skips the loop and
			// returns an empty list. A count larger than the records present makes the loop treat
			// the following bytes as further records, and a read throws if the buffer runs out
			// first.
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				RequestAddTutorialProgress value = NetworkProtocols.ArrayManager.ReadRequestAddTutorialProgress(data:  data, offset:  ref  offset);
				// The list is filled in buffer order, so index i holds the i-th record after the
				// count.
				values.Add(item:  value);
			}
			// If any single read throws, no partial list is returned; the exception propagates,
			// and offset has already moved past the records read so far.
			return values;
		}
		/// <summary>
		/// Serializes the message into its own array, then places it in the shared buffer through
		/// WriteByteArray. A null value throws NullReferenceException at SerializeMessage before
		/// data or offset is touched. ReadResponseAddTutorialProgress expects a 4-byte length
		/// followed by that many bytes.
		/// </summary>
		public static void WriteResponseAddTutorialProgress(ref byte[] data, ref int offset, ResponseAddTutorialProgress value)
		{
			byte[] bytes = value.SerializeMessage();
			// data and offset are both passed by ref, so this call may replace the array and moves
			// offset; the caller must keep using the updated references.
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// Writes the element count, then each element in list order, all advancing one offset;
		/// ReadListResponseAddTutorialProgress walks this same layout. For a list of three, four
		/// count bytes come first, then three records.
		/// </summary>
		public static void WriteListResponseAddTutorialProgress(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponseAddTutorialProgress> values)
		{
			// Room for the count is ensured before the copy below, which writes into data directly
			// and needs four bytes at offset.
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			// GetBytes gives the count in the machine's byte order, which matches
			// BitConverter.ToInt32 on the read side when both ends share that order. A null list
			// throws here, at values.Count, after the buffer check has already run.
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			// An empty list writes only the count, four zero bytes.
			foreach(ResponseAddTutorialProgress value in values)
			{
				// This method reserves space only for the count; room for each element is left to
				// WriteByteArray, which receives data by ref.
				NetworkProtocols.ArrayManager.WriteResponseAddTutorialProgress(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// Follows the same prefix, bounds check, copy, advance and deserialize steps as the
		/// request reader. For an 8-byte buffer whose prefix at offset 0 is 4: offset goes to 4, 4
		/// is not above the 4 bytes left, and offset ends at 8, exactly the end of the buffer.
		/// </summary>
		public static ResponseAddTutorialProgress ReadResponseAddTutorialProgress(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			ResponseAddTutorialProgress message = new ResponseAddTutorialProgress();
			// Equality passes: a record that ends exactly at the last byte is accepted, as in the
			// 8-byte case.
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// Counterpart of WriteListResponseAddTutorialProgress. A list written with N elements
		/// comes back with N elements in the same order, provided reading starts at the offset
		/// where writing started.
		/// </summary>
		public static System.Collections.Generic.List<ResponseAddTutorialProgress> ReadListResponseAddTutorialProgress(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponseAddTutorialProgress> values = new System.Collections.Generic.List<ResponseAddTutorialProgress>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				ResponseAddTutorialProgress value = NetworkProtocols.ArrayManager.ReadResponseAddTutorialProgress(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Serializes a RequestResetTutorial and appends it at offset. The read side accepts a
		/// zero-length record and deserializes it from an empty array.
		/// </summary>
		public static void WriteRequestResetTutorial(ref byte[] data, ref int offset, RequestResetTutorial value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// Two calls in a row on the same buffer and offset lay two lists end to end. Reading them
		/// back takes two ReadListRequestResetTutorial calls in the same order, because only each
		/// list's count marks where it stops.
		/// </summary>
		public static void WriteListRequestResetTutorial(ref byte[] data, ref int offset, System.Collections.Generic.List<RequestResetTutorial> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(RequestResetTutorial value in values)
			{
				NetworkProtocols.ArrayManager.WriteRequestResetTutorial(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// With a prefix of -1 the method throws after moving offset by four. With a prefix of 0 it
		/// copies nothing, leaves offset four bytes further on and deserializes an empty array.
		/// </summary>
		public static RequestResetTutorial ReadRequestResetTutorial(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			RequestResetTutorial message = new RequestResetTutorial();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// Each call returns a new list of freshly deserialized messages. None of them shares
		/// storage with data, because every single read copies its bytes out.
		/// </summary>
		public static System.Collections.Generic.List<RequestResetTutorial> ReadListRequestResetTutorial(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<RequestResetTutorial> values = new System.Collections.Generic.List<RequestResetTutorial>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				RequestResetTutorial value = NetworkProtocols.ArrayManager.ReadRequestResetTutorial(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Writes a ResponseResetTutorial through the same serialize-then-WriteByteArray path, so
		/// the message's own SerializeMessage decides the body bytes.
		/// </summary>
		public static void WriteResponseResetTutorial(ref byte[] data, ref int offset, ResponseResetTutorial value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// For an empty list, offset after this call is its start plus four; otherwise it is
		/// further advanced by the space each element took.
		/// </summary>
		public static void WriteListResponseResetTutorial(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponseResetTutorial> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(ResponseResetTutorial value in values)
			{
				NetworkProtocols.ArrayManager.WriteResponseResetTutorial(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// Starting at offset 6 in a 30-byte buffer: the prefix sits in bytes 6 to 9, offset
		/// becomes 10, at most 20 body bytes are allowed, and a prefix of 12 leaves offset at 22.
		/// </summary>
		public static ResponseResetTutorial ReadResponseResetTutorial(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			ResponseResetTutorial message = new ResponseResetTutorial();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// Calling this where only a single ResponseResetTutorial was written misreads that
		/// record's length prefix as the element count. Writer and reader must agree on single or
		/// list form.
		/// </summary>
		public static System.Collections.Generic.List<ResponseResetTutorial> ReadListResponseResetTutorial(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponseResetTutorial> values = new System.Collections.Generic.List<ResponseResetTutorial>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				ResponseResetTutorial value = NetworkProtocols.ArrayManager.ReadResponseResetTutorial(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// value.SerializeMessage runs before data is touched, so if it throws, the buffer and
		/// offset stay as they were.
		/// </summary>
		public static void WriteResponsePlayerStats(ref byte[] data, ref int offset, ResponsePlayerStats value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// If one element's serialization throws partway through, the count already in data claims
		/// more records than were written. offset then stops after the last element that succeeded.
		/// </summary>
		public static void WriteListResponsePlayerStats(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponsePlayerStats> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(ResponsePlayerStats value in values)
			{
				NetworkProtocols.ArrayManager.WriteResponsePlayerStats(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// Only the length is checked, not the kind of message, so the caller must already know
		/// that a ResponsePlayerStats comes next. Any record that fits is handed to its
		/// DeserializeMessage.
		/// </summary>
		public static ResponsePlayerStats ReadResponsePlayerStats(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			ResponsePlayerStats message = new ResponsePlayerStats();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// With a count of 1 this reads the same bytes ReadResponsePlayerStats would, but only
		/// after skipping the four count bytes.
		/// </summary>
		public static System.Collections.Generic.List<ResponsePlayerStats> ReadListResponsePlayerStats(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponsePlayerStats> values = new System.Collections.Generic.List<ResponsePlayerStats>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				ResponsePlayerStats value = NetworkProtocols.ArrayManager.ReadResponsePlayerStats(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Writes a single InventoryEntry. Because data is passed by ref, an array reference the
		/// caller held before the call may no longer be the buffer afterwards.
		/// </summary>
		public static void WriteInventoryEntry(ref byte[] data, ref int offset, InventoryEntry value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// foreach over a List runs in index order, so ReadListInventoryEntry restores the same
		/// ordering.
		/// </summary>
		public static void WriteListInventoryEntry(ref byte[] data, ref int offset, System.Collections.Generic.List<InventoryEntry> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(InventoryEntry value in values)
			{
				NetworkProtocols.ArrayManager.WriteInventoryEntry(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// A prefix that claims more bytes than remain throws instead of copying a short record.
		/// For example, 50 with offset 40 in a 64-byte buffer fails, because offset is 44 after the
		/// prefix and only 20 bytes are left.
		/// </summary>
		public static InventoryEntry ReadInventoryEntry(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			InventoryEntry message = new InventoryEntry();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// Each element's prefix is checked on its own, so a corrupt prefix on element k throws
		/// after the elements before k have already been consumed from the buffer.
		/// </summary>
		public static System.Collections.Generic.List<InventoryEntry> ReadListInventoryEntry(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<InventoryEntry> values = new System.Collections.Generic.List<InventoryEntry>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				InventoryEntry value = NetworkProtocols.ArrayManager.ReadInventoryEntry(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Writes one PlayerHeroStats at the current offset. Writers for different types can be
		/// mixed on one buffer as long as the readers are called in the same sequence.
		/// </summary>
		public static void WritePlayerHeroStats(ref byte[] data, ref int offset, PlayerHeroStats value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// The count comes from values.Count at call time, and the foreach writes exactly that
		/// many. A List changed during enumeration makes the enumerator throw rather than write a
		/// different number.
		/// </summary>
		public static void WriteListPlayerHeroStats(ref byte[] data, ref int offset, System.Collections.Generic.List<PlayerHeroStats> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(PlayerHeroStats value in values)
			{
				NetworkProtocols.ArrayManager.WritePlayerHeroStats(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// One record moves offset from start to start + 4 + length. For example, a 9-byte body at
		/// offset 100 leaves offset at 113.
		/// </summary>
		public static PlayerHeroStats ReadPlayerHeroStats(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			PlayerHeroStats message = new PlayerHeroStats();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// A count of 0 returns an empty list after consuming only the four count bytes.
		/// </summary>
		public static System.Collections.Generic.List<PlayerHeroStats> ReadListPlayerHeroStats(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<PlayerHeroStats> values = new System.Collections.Generic.List<PlayerHeroStats>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				PlayerHeroStats value = NetworkProtocols.ArrayManager.ReadPlayerHeroStats(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Unlike the list writer, this method reserves no space itself; data goes straight to
		/// WriteByteArray.
		/// </summary>
		public static void WriteDeckEntry(ref byte[] data, ref int offset, DeckEntry value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// A list holding the same DeckEntry twice writes it twice, and the read side returns two
		/// distinct DeckEntry objects, not one shared reference.
		/// </summary>
		public static void WriteListDeckEntry(ref byte[] data, ref int offset, System.Collections.Generic.List<DeckEntry> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(DeckEntry value in values)
			{
				NetworkProtocols.ArrayManager.WriteDeckEntry(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// A new DeckEntry is built on every call, so DeserializeMessage always fills a fresh
		/// object and never merges into earlier results.
		/// </summary>
		public static DeckEntry ReadDeckEntry(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			DeckEntry message = new DeckEntry();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// The count is read in the machine's byte order. Bytes 01 00 00 00 written on a machine of
		/// the other order would read as 16777216, and the loop would read on until a single read
		/// throws.
		/// </summary>
		public static System.Collections.Generic.List<DeckEntry> ReadListDeckEntry(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<DeckEntry> values = new System.Collections.Generic.List<DeckEntry>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				DeckEntry value = NetworkProtocols.ArrayManager.ReadDeckEntry(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Appends one ResponsePlayerDecks at the caller's offset on entry, which is where
		/// ReadResponsePlayerDecks must later be pointed.
		/// </summary>
		public static void WriteResponsePlayerDecks(ref byte[] data, ref int offset, ResponsePlayerDecks value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// Space is reserved for the four count bytes only. With offset 10 that covers bytes 10 to
		/// 13, and the first element begins at 14.
		/// </summary>
		public static void WriteListResponsePlayerDecks(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponsePlayerDecks> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(ResponsePlayerDecks value in values)
			{
				NetworkProtocols.ArrayManager.WriteResponsePlayerDecks(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// A length that fits passes even if it does not match what the message expects; whether
		/// the body is complete is left to DeserializeMessage.
		/// </summary>
		public static ResponsePlayerDecks ReadResponsePlayerDecks(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			ResponsePlayerDecks message = new ResponsePlayerDecks();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// If fewer than four bytes remain at offset, the count read itself throws before any list
		/// work.
		/// </summary>
		public static System.Collections.Generic.List<ResponsePlayerDecks> ReadListResponsePlayerDecks(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponsePlayerDecks> values = new System.Collections.Generic.List<ResponsePlayerDecks>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				ResponsePlayerDecks value = NetworkProtocols.ArrayManager.ReadResponsePlayerDecks(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Records are not aligned or padded; on the read side each one starts right where the
		/// previous one ended.
		/// </summary>
		public static void WriteResponsePlayerDeckDetailEntry(ref byte[] data, ref int offset, ResponsePlayerDeckDetailEntry value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// The count is stored as a signed 32-bit int, the same width
		/// ReadListResponsePlayerDeckDetailEntry reads back.
		/// </summary>
		public static void WriteListResponsePlayerDeckDetailEntry(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponsePlayerDeckDetailEntry> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(ResponsePlayerDeckDetailEntry value in values)
			{
				NetworkProtocols.ArrayManager.WriteResponsePlayerDeckDetailEntry(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// When a record ends exactly at data.Length, offset equals data.Length afterwards, and any
		/// further read at that offset throws in BitConverter.ToInt32.
		/// </summary>
		public static ResponsePlayerDeckDetailEntry ReadResponsePlayerDeckDetailEntry(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			ResponsePlayerDeckDetailEntry message = new ResponsePlayerDeckDetailEntry();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// Elements are added one at a time, so the list grows as records are read instead of being
		/// sized up front from the unchecked count.
		/// </summary>
		public static System.Collections.Generic.List<ResponsePlayerDeckDetailEntry> ReadListResponsePlayerDeckDetailEntry(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponsePlayerDeckDetailEntry> values = new System.Collections.Generic.List<ResponsePlayerDeckDetailEntry>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				ResponsePlayerDeckDetailEntry value = NetworkProtocols.ArrayManager.ReadResponsePlayerDeckDetailEntry(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Writes one ResponsePlayerDeckDetail at offset; WriteByteArray moves offset past it.
		/// </summary>
		public static void WriteResponsePlayerDeckDetail(ref byte[] data, ref int offset, ResponsePlayerDeckDetail value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// A list must be read back from the offset where it was written. Starting even one byte
		/// off turns the count into a mix of count and element bytes.
		/// </summary>
		public static void WriteListResponsePlayerDeckDetail(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponsePlayerDeckDetail> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(ResponsePlayerDeckDetail value in values)
			{
				NetworkProtocols.ArrayManager.WriteResponsePlayerDeckDetail(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// For two records with 3 and 5 body bytes starting at offset 0, the first call ends at 7,
		/// and a second call starting there ends at 16.
		/// </summary>
		public static ResponsePlayerDeckDetail ReadResponsePlayerDeckDetail(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			ResponsePlayerDeckDetail message = new ResponsePlayerDeckDetail();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// The loop index only counts reads; records are taken strictly in buffer order, starting
		/// right after the count.
		/// </summary>
		public static System.Collections.Generic.List<ResponsePlayerDeckDetail> ReadListResponsePlayerDeckDetail(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponsePlayerDeckDetail> values = new System.Collections.Generic.List<ResponsePlayerDeckDetail>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				ResponsePlayerDeckDetail value = NetworkProtocols.ArrayManager.ReadResponsePlayerDeckDetail(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Turns one ResponsePlayerAddDeck into one record; the list writer below calls this for
		/// every element.
		/// </summary>
		public static void WriteResponsePlayerAddDeck(ref byte[] data, ref int offset, ResponsePlayerAddDeck value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// Lists of different element types can share one buffer as long as each reader matches its
		/// writer. The count carries no element type.
		/// </summary>
		public static void WriteListResponsePlayerAddDeck(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponsePlayerAddDeck> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(ResponsePlayerAddDeck value in values)
			{
				NetworkProtocols.ArrayManager.WriteResponsePlayerAddDeck(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// A failed length check leaves data untouched and the new ResponsePlayerAddDeck unused;
		/// only offset has changed, by four.
		/// </summary>
		public static ResponsePlayerAddDeck ReadResponsePlayerAddDeck(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			ResponsePlayerAddDeck message = new ResponsePlayerAddDeck();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// If the count is 3 but the second record's prefix is too large, this throws with offset
		/// already past the first record and the second prefix.
		/// </summary>
		public static System.Collections.Generic.List<ResponsePlayerAddDeck> ReadListResponsePlayerAddDeck(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponsePlayerAddDeck> values = new System.Collections.Generic.List<ResponsePlayerAddDeck>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				ResponsePlayerAddDeck value = NetworkProtocols.ArrayManager.ReadResponsePlayerAddDeck(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Serializes one ResponsePlayerDeleteDeck and passes the bytes, with data and offset, to
		/// WriteByteArray.
		/// </summary>
		public static void WriteResponsePlayerDeleteDeck(ref byte[] data, ref int offset, ResponsePlayerDeleteDeck value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// The count always takes four bytes at offset, however long the list. Even with 1000
		/// elements, the first element starts four bytes after offset.
		/// </summary>
		public static void WriteListResponsePlayerDeleteDeck(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponsePlayerDeleteDeck> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(ResponsePlayerDeleteDeck value in values)
			{
				NetworkProtocols.ArrayManager.WriteResponsePlayerDeleteDeck(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// The bounds test runs after offset has moved, so the four prefix bytes do not count as
		/// room for the body.
		/// </summary>
		public static ResponsePlayerDeleteDeck ReadResponsePlayerDeleteDeck(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			ResponsePlayerDeleteDeck message = new ResponsePlayerDeleteDeck();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// Returns a list even for zero elements, never null.
		/// </summary>
		public static System.Collections.Generic.List<ResponsePlayerDeleteDeck> ReadListResponsePlayerDeleteDeck(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponsePlayerDeleteDeck> values = new System.Collections.Generic.List<ResponsePlayerDeleteDeck>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				ResponsePlayerDeleteDeck value = NetworkProtocols.ArrayManager.ReadResponsePlayerDeleteDeck(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Each call appends one more record. Writing the same message twice produces two separate
		/// records, which the read side returns as separate objects.
		/// </summary>
		public static void WriteResponsePlayerChangeDeckMeta(ref byte[] data, ref int offset, ResponsePlayerChangeDeckMeta value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// offset after the call marks the end of the last element, ready for whatever the caller
		/// writes next.
		/// </summary>
		public static void WriteListResponsePlayerChangeDeckMeta(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponsePlayerChangeDeckMeta> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(ResponsePlayerChangeDeckMeta value in values)
			{
				NetworkProtocols.ArrayManager.WriteResponsePlayerChangeDeckMeta(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// The body array holds exactly length bytes, so DeserializeMessage sees the record's
		/// extent through messageBytes.Length.
		/// </summary>
		public static ResponsePlayerChangeDeckMeta ReadResponsePlayerChangeDeckMeta(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			ResponsePlayerChangeDeckMeta message = new ResponsePlayerChangeDeckMeta();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// With count 2 and bodies of 6 and 10 bytes from offset 0, offset goes to 4 after the
		/// count, 14 after the first record and 28 after the second.
		/// </summary>
		public static System.Collections.Generic.List<ResponsePlayerChangeDeckMeta> ReadListResponsePlayerChangeDeckMeta(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponsePlayerChangeDeckMeta> values = new System.Collections.Generic.List<ResponsePlayerChangeDeckMeta>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				ResponsePlayerChangeDeckMeta value = NetworkProtocols.ArrayManager.ReadResponsePlayerChangeDeckMeta(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Serializes one ResponsePlayerPostDeckUpdate and appends it at offset through
		/// WriteByteArray.
		/// </summary>
		public static void WriteResponsePlayerPostDeckUpdate(ref byte[] data, ref int offset, ResponsePlayerPostDeckUpdate value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// A null element fails at SerializeMessage inside the single writer, after the count and
		/// any earlier elements are already in data.
		/// </summary>
		public static void WriteListResponsePlayerPostDeckUpdate(ref byte[] data, ref int offset, System.Collections.Generic.List<ResponsePlayerPostDeckUpdate> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(ResponsePlayerPostDeckUpdate value in values)
			{
				NetworkProtocols.ArrayManager.WriteResponsePlayerPostDeckUpdate(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// A negative prefix such as -5 is rejected here, so no negative-size array is requested.
		/// </summary>
		public static ResponsePlayerPostDeckUpdate ReadResponsePlayerPostDeckUpdate(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			ResponsePlayerPostDeckUpdate message = new ResponsePlayerPostDeckUpdate();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// Reads the count, then hands each record in turn to ReadResponsePlayerPostDeckUpdate;
		/// offset ends after the last record read.
		/// </summary>
		public static System.Collections.Generic.List<ResponsePlayerPostDeckUpdate> ReadListResponsePlayerPostDeckUpdate(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponsePlayerPostDeckUpdate> values = new System.Collections.Generic.List<ResponsePlayerPostDeckUpdate>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				ResponsePlayerPostDeckUpdate value = NetworkProtocols.ArrayManager.ReadResponsePlayerPostDeckUpdate(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Account messages use the same framing as the deck messages above, so nothing in the
		/// bytes tells the two families apart.
		/// </summary>
		public static void WriteUserRegisterRequest(ref byte[] data, ref int offset, UserRegisterRequest value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// Count first, then each UserRegisterRequest in index order; ReadListUserRegisterRequest
		/// expects exactly this layout.
		/// </summary>
		public static void WriteListUserRegisterRequest(ref byte[] data, ref int offset, System.Collections.Generic.List<UserRegisterRequest> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(UserRegisterRequest value in values)
			{
				NetworkProtocols.ArrayManager.WriteUserRegisterRequest(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// The body is copied out of data, so later writes into the same buffer cannot change a
		/// UserRegisterRequest already read.
		/// </summary>
		public static UserRegisterRequest ReadUserRegisterRequest(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			UserRegisterRequest message = new UserRegisterRequest();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// A count read from bytes left over from an earlier, longer write would pull those stale
		/// records into the list, so the buffer region must hold the list actually written.
		/// </summary>
		public static System.Collections.Generic.List<UserRegisterRequest> ReadListUserRegisterRequest(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<UserRegisterRequest> values = new System.Collections.Generic.List<UserRegisterRequest>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				UserRegisterRequest value = NetworkProtocols.ArrayManager.ReadUserRegisterRequest(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Serializes one UserRegisterResponse; if SerializeMessage throws, data and offset are
		/// unchanged.
		/// </summary>
		public static void WriteUserRegisterResponse(ref byte[] data, ref int offset, UserRegisterResponse value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// The count is copied in before any element is serialized, so its value is fixed even if
		/// serialization of an element fails later.
		/// </summary>
		public static void WriteListUserRegisterResponse(ref byte[] data, ref int offset, System.Collections.Generic.List<UserRegisterResponse> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(UserRegisterResponse value in values)
			{
				NetworkProtocols.ArrayManager.WriteUserRegisterResponse(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// After a successful read, offset points at the next record's prefix, or at data.Length if
		/// this record was the last.
		/// </summary>
		public static UserRegisterResponse ReadUserRegisterResponse(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			UserRegisterResponse message = new UserRegisterResponse();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// Reading stops after exactly count records, even if more bytes follow; those bytes stay
		/// for the caller's next read.
		/// </summary>
		public static System.Collections.Generic.List<UserRegisterResponse> ReadListUserRegisterResponse(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<UserRegisterResponse> values = new System.Collections.Generic.List<UserRegisterResponse>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				UserRegisterResponse value = NetworkProtocols.ArrayManager.ReadUserRegisterResponse(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Writes one UserLoginRequest at offset by serializing it and passing the bytes to
		/// WriteByteArray.
		/// </summary>
		public static void WriteUserLoginRequest(ref byte[] data, ref int offset, UserLoginRequest value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// With offset 0 and two elements, bytes 0 to 3 hold the count 2, and the two records
		/// follow from byte 4.
		/// </summary>
		public static void WriteListUserLoginRequest(ref byte[] data, ref int offset, System.Collections.Generic.List<UserLoginRequest> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(UserLoginRequest value in values)
			{
				NetworkProtocols.ArrayManager.WriteUserLoginRequest(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// A zero-length record here still produces a UserLoginRequest, built by DeserializeMessage
		/// from an empty array.
		/// </summary>
		public static UserLoginRequest ReadUserLoginRequest(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			UserLoginRequest message = new UserLoginRequest();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// The exceptions a single read throws pass through unchanged; this method adds no checks
		/// of its own beyond the loop.
		/// </summary>
		public static System.Collections.Generic.List<UserLoginRequest> ReadListUserLoginRequest(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<UserLoginRequest> values = new System.Collections.Generic.List<UserLoginRequest>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				UserLoginRequest value = NetworkProtocols.ArrayManager.ReadUserLoginRequest(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Appends one UserLoginResponse; this writer and ReadUserLoginResponse must be used in
		/// matching order on the same buffer.
		/// </summary>
		public static void WriteUserLoginResponse(ref byte[] data, ref int offset, UserLoginResponse value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
		/// <summary>
		/// A null list throws at values.Count, after the buffer has already been checked for room
		/// for the count.
		/// </summary>
		public static void WriteListUserLoginResponse(ref byte[] data, ref int offset, System.Collections.Generic.List<UserLoginResponse> values)
		{
			NetworkProtocols.ArrayManager.EnsureArrayIsLargeEnough(data:  ref  data, index:  offset, expectedSize:  4);
			System.Array.Copy(sourceArray:  System.BitConverter.GetBytes(value:  values.Count), sourceIndex:  0, destinationArray:  data, destinationIndex:  offset, length:  4);
			offset = offset + 4;
			foreach(UserLoginResponse value in values)
			{
				NetworkProtocols.ArrayManager.WriteUserLoginResponse(data: ref  data, offset: ref  offset, value:  value);
			}
		}
		/// <summary>
		/// With a prefix of 0 at the last four bytes of data, the check passes because 0 is not
		/// above the 0 bytes left, and offset ends at data.Length.
		/// </summary>
		public static UserLoginResponse ReadUserLoginResponse(byte[] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset += 4;
			UserLoginResponse message = new UserLoginResponse();
			if(length < 0 || length > data.Length - offset)
			{
				throw new System.ArgumentOutOfRangeException(paramName:  "data");
			}
			byte[] messageBytes = new byte[length];
			System.Array.Copy(sourceArray:  data, sourceIndex:  offset, destinationArray:  messageBytes, destinationIndex:  0, length:  length);
			offset = offset + length;
			message.DeserializeMessage(data:  messageBytes);
			return message;
		}
		/// <summary>
		/// Each UserLoginResponse in the list is a separate object deserialized from its own copied
		/// bytes.
		/// </summary>
		public static System.Collections.Generic.List<UserLoginResponse> ReadListUserLoginResponse(byte[] data, ref int offset)
		{
			System.Collections.Generic.List<UserLoginResponse> values = new System.Collections.Generic.List<UserLoginResponse>();
			int count = System.BitConverter.ToInt32(value:  data, startIndex:  offset);
			offset = offset + 4;
			for(int i = 0; i < count; i++)
			{
				UserLoginResponse value = NetworkProtocols.ArrayManager.ReadUserLoginResponse(data:  data, offset:  ref  offset);
				values.Add(item:  value);
			}
			return values;
		}
		/// <summary>
		/// Writes one UserLogoutRequest; this method adds no framing of its own beyond what
		/// WriteByteArray writes.
		/// </summary>
		public static void WriteUserLogoutRequest(ref byte[] data, ref int offset, UserLogoutRequest value)
		{
			byte[] bytes = value.SerializeMessage();
			NetworkProtocols.ArrayManager.WriteByteArray(data: ref  data, offset: ref  offset, bytes:  bytes);
		}
	}
}
