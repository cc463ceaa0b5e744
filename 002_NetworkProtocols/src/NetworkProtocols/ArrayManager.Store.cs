/*
 * Converts the store, login, logout, scene-content and transaction messages to and from a shared
 * byte buffer, using one layout for all of them. Each message is serialized on its own by
 * SerializeMessage and stored as a 4-byte length followed by its bytes. A list is a 4-byte element
 * count followed by that many such entries. Writers advance a ref offset and may grow the ref'd
 * buffer; readers advance the same offset through a fixed buffer, so a sequence of Write calls
 * must be read back by the matching Read calls in the same order. Every length or count that is
 * read goes through ReadCheckedLength, which bounds it by the bytes left before anything is
 * allocated or looped over.
 */
using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
	public static partial class ArrayManager
	{
		/// <summary>
		/// Every message type in this class uses the same wire layout for single values and lists,
		/// so changing the prefix width or order in one place breaks compatibility with the
		/// matching reader or writer on the other side.
		/// </summary>
		public static void WriteListUserLogoutRequest(ref byte[] data, ref int offset, List<UserLogoutRequest> values)
		{
			// The count prefix is 4 bytes, and the buffer must have room for it before the copy.
			// The growing helper may replace data with a larger array, so callers must keep using
			// the ref'd array afterwards.
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			// The count is written before any element, so the reader knows how many to expect. An
			// empty list writes only the 4-byte count of 0. The order of these calls must match
			// the ReadList methods exactly.
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			// The list layout is a 4-byte count followed by one length-prefixed message per
			// element. For example, two messages of 3 and 5 bytes take 4 + (4+3) + (4+5) = 20
			// bytes.
			offset += 4;
			// Each element goes through the single-message writer, so the list body is just those
			// length-prefixed entries placed back to back with no separators. Passing data and
			// offset by ref puts each entry directly after the previous one.
			foreach (UserLogoutRequest current in values)
			{
				ArrayManager.WriteUserLogoutRequest(ref data, ref offset, current);
			}
		}
		/// <summary>
		/// Reading mirrors the single writer: one length prefix, then exactly that many body bytes
		/// handed to a fresh message. With a 30-byte buffer, offset 10 and a prefix of 5, the
		/// prefix ends at 14 and 16 bytes remain, so 5 passes the check. The body is bytes 14 to
		/// 18, and offset comes back as 19.
		/// </summary>
		public static UserLogoutRequest ReadUserLogoutRequest(byte[] data, ref int offset)
		{
			// minElementSize 1 because this prefix counts raw bytes: the message body must fit in
			// what is left after the prefix. A length of zero is allowed and hands
			// DeserializeMessage an empty array.
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			// A new instance is made on every call, and it is given only the private copy made
			// below, never the shared buffer itself.
			UserLogoutRequest message = new UserLogoutRequest();
			// The body is copied into its own array because DeserializeMessage takes a whole
			// array, not a slice of the shared buffer.
			byte[] array = new byte[length];
			// The bounds check has already shown that offset plus length fits inside data, so this
			// copy cannot run past the end. With a length of 0 it copies nothing.
			Array.Copy(data, offset, array, 0, length);
			// Offset moves past the body even though DeserializeMessage may read less, so the next
			// field starts where the writer put it.
			offset += length;
			// Deserialization runs after offset has moved, so if it throws, the caller's offset
			// already points past this message's body.
			message.DeserializeMessage(array);
            return message;
		}
		/// <summary>
		/// Returns a new list on every call, even when the count is 0, so an empty encoding gives
		/// callers an empty list rather than null.
		/// </summary>
		public static List<UserLogoutRequest> ReadListUserLogoutRequest(byte[] data, ref int offset)
		{
			List<UserLogoutRequest> list = new List<UserLogoutRequest>();
			// minElementSize 4 because every element is itself written with its own length prefix
			// of at least 4 bytes, so a count above remaining / 4 cannot be genuine. An empty list
			// reads back as a count of 0 and returns an empty list.
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			// Elements are read in the order the writer emitted them. Each read advances offset,
			// so a failure partway through leaves offset inside the list and the buffer unusable
			// for further reads.
			for (int i = 0; i < count; i++)
			{
				// Each element read consumes its own length prefix and body, so after the loop
				// offset sits just past the last element. Two elements with bodies of 0 and 6
				// bytes move offset by 4 + 4 + 10 = 18.
				UserLogoutRequest item = ArrayManager.ReadUserLogoutRequest(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		/// <summary>
		/// The value is serialized in full before anything is written, so a null value throws at
		/// SerializeMessage before data or offset change.
		/// </summary>
		public static void WriteUserLogoutResponse(ref byte[] data, ref int offset, UserLogoutResponse value)
		{
			// Single messages are serialized whole, then written through WriteByteArray. The
			// matching Read method expects a 4-byte length followed by that many bytes, so
			// WriteByteArray must produce that layout for a round trip to work.
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		/// <summary>
		/// A null list gets through the size check and then throws at values.Count, with offset
		/// still unchanged.
		/// </summary>
		public static void WriteListUserLogoutResponse(ref byte[] data, ref int offset, List<UserLogoutResponse> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			// BitConverter.GetBytes on an int always yields 4 bytes, which matches the 4 bytes
			// reserved just before and the 4 bytes that ToInt32 reads back.
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			// Offset moves only once the count is in place, so the first entry begins right after
			// it.
			offset += 4;
			foreach (UserLogoutResponse current in values)
			{
				ArrayManager.WriteUserLogoutResponse(ref data, ref offset, current);
			}
		}
		/// <summary>
		/// The prefix carries no type tag. Calling a different Read method from the Write method
		/// that was used would hand another type's bytes to DeserializeMessage without any check
		/// noticing.
		/// </summary>
		public static UserLogoutResponse ReadUserLogoutResponse(byte[] data, ref int offset)
		{
			// A prefix of 0 passes the check and gives a message deserialized from an empty array.
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			UserLogoutResponse message = new UserLogoutResponse();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		/// <summary>
		/// The count is read before any element. Its bound is remaining / 4 with integer division,
		/// so a 10-byte remainder allows at most 2 elements, because 10 / 4 rounds down to 2.
		/// </summary>
		public static List<UserLogoutResponse> ReadListUserLogoutResponse(byte[] data, ref int offset)
		{
			List<UserLogoutResponse> list = new List<UserLogoutResponse>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			// The loop relies on the checked count. If an element's own prefix fails its check,
			// the exception ends the whole read and the partly filled list is never returned.
			for (int i = 0; i < count; i++)
			{
				UserLogoutResponse item = ArrayManager.ReadUserLogoutResponse(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		/// <summary>
		/// Nothing type-specific happens here, only serialization and then a length-prefixed write.
		/// The layout of the message's fields is decided entirely by its own SerializeMessage.
		/// </summary>
		public static void WritePS4LoginUserRequest(ref byte[] data, ref int offset, PS4LoginUserRequest value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		/// <summary>
		/// Only the 4-byte count is reserved up front. Room for each entry is left to the
		/// per-element writer, since entry sizes are unknown until each message is serialized.
		/// </summary>
		public static void WriteListPS4LoginUserRequest(ref byte[] data, ref int offset, List<PS4LoginUserRequest> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (PS4LoginUserRequest current in values)
			{
				ArrayManager.WritePS4LoginUserRequest(ref data, ref offset, current);
			}
		}
		/// <summary>
		/// Offset is passed by ref so a caller can read several messages back to back from one
		/// buffer. It must point at a length prefix, not at a message body, or the body bytes would
		/// be taken as a length.
		/// </summary>
		public static PS4LoginUserRequest ReadPS4LoginUserRequest(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			PS4LoginUserRequest message = new PS4LoginUserRequest();
			byte[] array = new byte[length];
			// The copy starts at offset, which now points just past the prefix because
			// ReadCheckedLength advanced it.
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		/// <summary>
		/// An encoded count of 0 skips the loop entirely and returns after consuming only the
		/// 4-byte prefix.
		/// </summary>
		public static List<PS4LoginUserRequest> ReadListPS4LoginUserRequest(byte[] data, ref int offset)
		{
			List<PS4LoginUserRequest> list = new List<PS4LoginUserRequest>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				PS4LoginUserRequest item = ArrayManager.ReadPS4LoginUserRequest(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WritePS4LoginUserResponse(ref byte[] data, ref int offset, PS4LoginUserResponse value)
		{
			// Serializing into a separate array first makes the full message size known before
			// writing. That size is the prefix the matching reader checks against the remaining
			// bytes.
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListPS4LoginUserResponse(ref byte[] data, ref int offset, List<PS4LoginUserResponse> values)
		{
			// When values is empty, only a 4-byte zero count is written and offset grows by
			// exactly 4.
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (PS4LoginUserResponse current in values)
			{
				ArrayManager.WritePS4LoginUserResponse(ref data, ref offset, current);
			}
		}
		public static PS4LoginUserResponse ReadPS4LoginUserResponse(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			PS4LoginUserResponse message = new PS4LoginUserResponse();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		public static List<PS4LoginUserResponse> ReadListPS4LoginUserResponse(byte[] data, ref int offset)
		{
			List<PS4LoginUserResponse> list = new List<PS4LoginUserResponse>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				PS4LoginUserResponse item = ArrayManager.ReadPS4LoginUserResponse(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WriteRequestStoreData(ref byte[] data, ref int offset, RequestStoreData value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		/// <summary>
		/// List.Count is an int, so the 4-byte prefix can hold the count of any list this method is
		/// given.
		/// </summary>
		public static void WriteListRequestStoreData(ref byte[] data, ref int offset, List<RequestStoreData> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (RequestStoreData current in values)
			{
				ArrayManager.WriteRequestStoreData(ref data, ref offset, current);
			}
		}
		/// <summary>
		/// The length prefix bounds only this message's body. Bytes after it belong to whatever the
		/// caller wrote next and are left for the next read.
		/// </summary>
		public static RequestStoreData ReadRequestStoreData(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			RequestStoreData message = new RequestStoreData();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		/// <summary>
		/// Each element is an independent object: three store-data entries mean three
		/// DeserializeMessage calls, each on its own copied array.
		/// </summary>
		public static List<RequestStoreData> ReadListRequestStoreData(byte[] data, ref int offset)
		{
			List<RequestStoreData> list = new List<RequestStoreData>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				RequestStoreData item = ArrayManager.ReadRequestStoreData(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		/// <summary>
		/// A message that serializes to 12 bytes is read back as 16 bytes, its 4-byte length prefix
		/// plus the body, and the reader's offset advances by that total.
		/// </summary>
		public static void WriteResponseStoreData(ref byte[] data, ref int offset, ResponseStoreData value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListResponseStoreData(ref byte[] data, ref int offset, List<ResponseStoreData> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (ResponseStoreData current in values)
			{
				ArrayManager.WriteResponseStoreData(ref data, ref offset, current);
			}
		}
		public static ResponseStoreData ReadResponseStoreData(byte[] data, ref int offset)
		{
			// With minElementSize 1, the body limit equals the remaining byte count exactly. If 7
			// bytes are left after the prefix, lengths 0 to 7 pass and 8 throws.
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			ResponseStoreData message = new ResponseStoreData();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			// Nothing here catches an exception from DeserializeMessage; it passes straight to the
			// caller after offset has already moved past the body.
			message.DeserializeMessage(array);
            return message;
		}
		public static List<ResponseStoreData> ReadListResponseStoreData(byte[] data, ref int offset)
		{
			// The list is not pre-sized from the count. It grows with each Add, so memory use
			// follows the elements actually read.
			List<ResponseStoreData> list = new List<ResponseStoreData>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				ResponseStoreData item = ArrayManager.ReadResponseStoreData(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		/// <summary>
		/// Offer requests and the offer, price, date-range, sale-item and localized-content types
		/// that follow all use this same writer: serialize, write the length-prefixed bytes, then
		/// move on.
		/// </summary>
		public static void WriteRequestTargetedOffer(ref byte[] data, ref int offset, RequestTargetedOffer value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		/// <summary>
		/// Entries are written in the order values enumerates them, which for a List is index
		/// order, and the list reader rebuilds that same order.
		/// </summary>
		public static void WriteListRequestTargetedOffer(ref byte[] data, ref int offset, List<RequestTargetedOffer> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (RequestTargetedOffer current in values)
			{
				ArrayManager.WriteRequestTargetedOffer(ref data, ref offset, current);
			}
		}
		public static RequestTargetedOffer ReadRequestTargetedOffer(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			RequestTargetedOffer message = new RequestTargetedOffer();
			byte[] array = new byte[length];
			// Copying the body into a separate array costs one extra copy per message, but it
			// keeps DeserializeMessage from seeing bytes that belong to later fields.
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		public static List<RequestTargetedOffer> ReadListRequestTargetedOffer(byte[] data, ref int offset)
		{
			List<RequestTargetedOffer> list = new List<RequestTargetedOffer>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				RequestTargetedOffer item = ArrayManager.ReadRequestTargetedOffer(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WriteStoreDataOffer(ref byte[] data, ref int offset, StoreDataOffer value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListStoreDataOffer(ref byte[] data, ref int offset, List<StoreDataOffer> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (StoreDataOffer current in values)
			{
				ArrayManager.WriteStoreDataOffer(ref data, ref offset, current);
			}
		}
		/// <summary>
		/// A length equal to the whole remainder is accepted. That leaves offset exactly at
		/// data.Length, which is valid, but any further read from that point throws in
		/// BitConverter.ToInt32.
		/// </summary>
		public static StoreDataOffer ReadStoreDataOffer(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			StoreDataOffer message = new StoreDataOffer();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		/// <summary>
		/// A count of 0 with nothing after it is valid: the bound works out to 0 / 4 = 0, and 0
		/// passes.
		/// </summary>
		public static List<StoreDataOffer> ReadListStoreDataOffer(byte[] data, ref int offset)
		{
			List<StoreDataOffer> list = new List<StoreDataOffer>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				StoreDataOffer item = ArrayManager.ReadStoreDataOffer(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WriteStoreDataPrice(ref byte[] data, ref int offset, StoreDataPrice value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		/// <summary>
		/// The count is written before the entries and is never patched afterwards, so the prefix
		/// must come from the list's Count rather than a tally of entries written.
		/// </summary>
		public static void WriteListStoreDataPrice(ref byte[] data, ref int offset, List<StoreDataPrice> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (StoreDataPrice current in values)
			{
				ArrayManager.WriteStoreDataPrice(ref data, ref offset, current);
			}
		}
		/// <summary>
		/// The prefix counts bytes, not fields, so a price body of any internal layout fits as long
		/// as its byte length passes the check.
		/// </summary>
		public static StoreDataPrice ReadStoreDataPrice(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			StoreDataPrice message = new StoreDataPrice();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		/// <summary>
		/// Since every element carries at least its own 4-byte prefix, a 40-byte remainder holds at
		/// most 10 price entries, and that is the largest count accepted.
		/// </summary>
		public static List<StoreDataPrice> ReadListStoreDataPrice(byte[] data, ref int offset)
		{
			List<StoreDataPrice> list = new List<StoreDataPrice>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				StoreDataPrice item = ArrayManager.ReadStoreDataPrice(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WriteStoreDataDateRange(ref byte[] data, ref int offset, StoreDataDateRange value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListStoreDataDateRange(ref byte[] data, ref int offset, List<StoreDataDateRange> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (StoreDataDateRange current in values)
			{
				ArrayManager.WriteStoreDataDateRange(ref data, ref offset, current);
			}
		}
		/// <summary>
		/// Adding length to offset cannot overflow, because the check compared length with
		/// data.Length minus offset.
		/// </summary>
		public static StoreDataDateRange ReadStoreDataDateRange(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			StoreDataDateRange message = new StoreDataDateRange();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		public static List<StoreDataDateRange> ReadListStoreDataDateRange(byte[] data, ref int offset)
		{
			List<StoreDataDateRange> list = new List<StoreDataDateRange>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				StoreDataDateRange item = ArrayManager.ReadStoreDataDateRange(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		/// <summary>
		/// A message whose SerializeMessage returns an empty array is still stored as a 4-byte zero
		/// length, and its reader accepts that zero-length body.
		/// </summary>
		public static void WriteStoreDataSaleItem(ref byte[] data, ref int offset, StoreDataSaleItem value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListStoreDataSaleItem(ref byte[] data, ref int offset, List<StoreDataSaleItem> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (StoreDataSaleItem current in values)
			{
				ArrayManager.WriteStoreDataSaleItem(ref data, ref offset, current);
			}
		}
		public static StoreDataSaleItem ReadStoreDataSaleItem(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			StoreDataSaleItem message = new StoreDataSaleItem();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		/// <summary>
		/// On a failing element the method throws instead of returning the elements read so far, so
		/// a caller never receives a shortened list.
		/// </summary>
		public static List<StoreDataSaleItem> ReadListStoreDataSaleItem(byte[] data, ref int offset)
		{
			List<StoreDataSaleItem> list = new List<StoreDataSaleItem>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				StoreDataSaleItem item = ArrayManager.ReadStoreDataSaleItem(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WriteStoreDataLocalizedContent(ref byte[] data, ref int offset, StoreDataLocalizedContent value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		/// <summary>
		/// An empty localized-content list costs 4 bytes, the same as any other empty list, because
		/// only the zero count is written.
		/// </summary>
		public static void WriteListStoreDataLocalizedContent(ref byte[] data, ref int offset, List<StoreDataLocalizedContent> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (StoreDataLocalizedContent current in values)
			{
				ArrayManager.WriteStoreDataLocalizedContent(ref data, ref offset, current);
			}
		}
		public static StoreDataLocalizedContent ReadStoreDataLocalizedContent(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			StoreDataLocalizedContent message = new StoreDataLocalizedContent();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		public static List<StoreDataLocalizedContent> ReadListStoreDataLocalizedContent(byte[] data, ref int offset)
		{
			List<StoreDataLocalizedContent> list = new List<StoreDataLocalizedContent>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				StoreDataLocalizedContent item = ArrayManager.ReadStoreDataLocalizedContent(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		/// <summary>
		/// The scene-content messages, with the template, definition and box types next to the
		/// request and response, are framed exactly like the store messages.
		/// </summary>
		public static void WriteRequestSceneContent(ref byte[] data, ref int offset, RequestSceneContent value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListRequestSceneContent(ref byte[] data, ref int offset, List<RequestSceneContent> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (RequestSceneContent current in values)
			{
				ArrayManager.WriteRequestSceneContent(ref data, ref offset, current);
			}
		}
		/// <summary>
		/// If offset is within 4 bytes of the end, the read fails inside BitConverter.ToInt32
		/// before the length check is reached.
		/// </summary>
		public static RequestSceneContent ReadRequestSceneContent(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			RequestSceneContent message = new RequestSceneContent();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		public static List<RequestSceneContent> ReadListRequestSceneContent(byte[] data, ref int offset)
		{
			List<RequestSceneContent> list = new List<RequestSceneContent>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				RequestSceneContent item = ArrayManager.ReadRequestSceneContent(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WriteContentTemplate(ref byte[] data, ref int offset, ContentTemplate value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListContentTemplate(ref byte[] data, ref int offset, List<ContentTemplate> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (ContentTemplate current in values)
			{
				ArrayManager.WriteContentTemplate(ref data, ref offset, current);
			}
		}
		public static ContentTemplate ReadContentTemplate(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			ContentTemplate message = new ContentTemplate();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		public static List<ContentTemplate> ReadListContentTemplate(byte[] data, ref int offset)
		{
			List<ContentTemplate> list = new List<ContentTemplate>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				ContentTemplate item = ArrayManager.ReadContentTemplate(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WriteContentDefinition(ref byte[] data, ref int offset, ContentDefinition value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListContentDefinition(ref byte[] data, ref int offset, List<ContentDefinition> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (ContentDefinition current in values)
			{
				ArrayManager.WriteContentDefinition(ref data, ref offset, current);
			}
		}
		public static ContentDefinition ReadContentDefinition(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			ContentDefinition message = new ContentDefinition();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		public static List<ContentDefinition> ReadListContentDefinition(byte[] data, ref int offset)
		{
			List<ContentDefinition> list = new List<ContentDefinition>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				ContentDefinition item = ArrayManager.ReadContentDefinition(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WriteContentBox(ref byte[] data, ref int offset, ContentBox value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListContentBox(ref byte[] data, ref int offset, List<ContentBox> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (ContentBox current in values)
			{
				ArrayManager.WriteContentBox(ref data, ref offset, current);
			}
		}
		/// <summary>
		/// As in every reader, the returned message is a new object, and the caller's offset after
		/// this call marks where the next field starts.
		/// </summary>
		public static ContentBox ReadContentBox(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			ContentBox message = new ContentBox();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		public static List<ContentBox> ReadListContentBox(byte[] data, ref int offset)
		{
			List<ContentBox> list = new List<ContentBox>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				ContentBox item = ArrayManager.ReadContentBox(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WriteResponseSceneContent(ref byte[] data, ref int offset, ResponseSceneContent value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListResponseSceneContent(ref byte[] data, ref int offset, List<ResponseSceneContent> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (ResponseSceneContent current in values)
			{
				ArrayManager.WriteResponseSceneContent(ref data, ref offset, current);
			}
		}
		public static ResponseSceneContent ReadResponseSceneContent(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			ResponseSceneContent message = new ResponseSceneContent();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		public static List<ResponseSceneContent> ReadListResponseSceneContent(byte[] data, ref int offset)
		{
			List<ResponseSceneContent> list = new List<ResponseSceneContent>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				ResponseSceneContent item = ArrayManager.ReadResponseSceneContent(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		/// <summary>
		/// Transaction requests and responses are framed like every other message here; the
		/// transaction's own bytes come only from SerializeMessage.
		/// </summary>
		public static void WriteRequestStoreTransaction(ref byte[] data, ref int offset, RequestStoreTransaction value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListRequestStoreTransaction(ref byte[] data, ref int offset, List<RequestStoreTransaction> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (RequestStoreTransaction current in values)
			{
				ArrayManager.WriteRequestStoreTransaction(ref data, ref offset, current);
			}
		}
		public static RequestStoreTransaction ReadRequestStoreTransaction(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			RequestStoreTransaction message = new RequestStoreTransaction();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		public static List<RequestStoreTransaction> ReadListRequestStoreTransaction(byte[] data, ref int offset)
		{
			List<RequestStoreTransaction> list = new List<RequestStoreTransaction>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				RequestStoreTransaction item = ArrayManager.ReadRequestStoreTransaction(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		public static void WriteResponseStoreTransaction(ref byte[] data, ref int offset, ResponseStoreTransaction value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		public static void WriteListResponseStoreTransaction(ref byte[] data, ref int offset, List<ResponseStoreTransaction> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (ResponseStoreTransaction current in values)
			{
				ArrayManager.WriteResponseStoreTransaction(ref data, ref offset, current);
			}
		}
		public static ResponseStoreTransaction ReadResponseStoreTransaction(byte[] data, ref int offset)
		{
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			ResponseStoreTransaction message = new ResponseStoreTransaction();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		/// <summary>
		/// The same count bound applies here, so if only 3 bytes remain after the prefix, the only
		/// count accepted is 0, because 3 / 4 = 0.
		/// </summary>
		public static List<ResponseStoreTransaction> ReadListResponseStoreTransaction(byte[] data, ref int offset)
		{
			List<ResponseStoreTransaction> list = new List<ResponseStoreTransaction>();
			int count = ArrayManager.ReadCheckedLength(data, ref offset, 4);
			for (int i = 0; i < count; i++)
			{
				ResponseStoreTransaction item = ArrayManager.ReadResponseStoreTransaction(data, ref offset);
				list.Add(item);
			}
			return list;
		}
		/// <summary>
		/// The virtual-currency request is written the same way as the other requests: one
		/// serialized message behind one length prefix.
		/// </summary>
		public static void WriteRequestVirtualCurrencyTransaction(ref byte[] data, ref int offset, RequestVirtualCurrencyTransaction value)
		{
			byte[] bytes = value.SerializeMessage();
			ArrayManager.WriteByteArray(ref data, ref offset, bytes);
		}
		/// <summary>
		/// The count is taken from values.Count before enumeration, so the list must not change
		/// while it is written; a List modified during foreach throws InvalidOperationException.
		/// </summary>
		public static void WriteListRequestVirtualCurrencyTransaction(ref byte[] data, ref int offset, List<RequestVirtualCurrencyTransaction> values)
		{
			ArrayManager.EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (RequestVirtualCurrencyTransaction current in values)
			{
				ArrayManager.WriteRequestVirtualCurrencyTransaction(ref data, ref offset, current);
			}
		}
		/// <summary>
		/// The request virtual-currency transaction has single write, list write and single read
		/// forms here, and the single read follows the same length-prefixed layout as the other
		/// messages.
		/// </summary>
		public static RequestVirtualCurrencyTransaction ReadRequestVirtualCurrencyTransaction(byte[] data, ref int offset)
		{
			// The same byte-length bound applies, so a corrupt prefix on this message throws
			// before any array is created.
			int length = ArrayManager.ReadCheckedLength(data, ref offset, 1);
			RequestVirtualCurrencyTransaction message = new RequestVirtualCurrencyTransaction();
			byte[] array = new byte[length];
			Array.Copy(data, offset, array, 0, length);
			offset += length;
			message.DeserializeMessage(array);
            return message;
		}
		/// <summary>
		/// Reads a 4-byte count or length prefix at offset, advances offset past it, and rejects
		/// any value the rest of the buffer could not hold. The bound is the remaining bytes
		/// divided by minElementSize: with data.Length 100 and offset 20, the prefix ends at 24,
		/// leaving 76 bytes, so a byte length may be at most 76, and a list count with
		/// minElementSize 4 at most 76 / 4 = 19.
		/// </summary>
		private static int ReadCheckedLength(byte[] data, ref int offset, int minElementSize)
		{
			// BitConverter uses the platform's byte order, so the sender and reader must share it;
			// this throws if fewer than 4 bytes remain at offset.
			int length = BitConverter.ToInt32(data, offset);
			// Offset moves past the prefix before the check, so the remainder used in the bound
			// leaves out the prefix itself. When the check fails, the caller's offset has still
			// advanced by 4.
			offset += 4;
			// A negative prefix would make the new byte[length] below throw, and an oversized one
			// could force a huge allocation or a loop that runs off the end. Checking here turns
			// both cases into one ArgumentOutOfRangeException before anything is allocated.
			if (length < 0 || length > (data.Length - offset) / minElementSize)
			{
				// Both failure kinds raise this one exception type, so a caller catching it cannot
				// tell a negative prefix from an oversized one.
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			}
			// The result always lies between 0 and the remaining bytes divided by minElementSize,
			// and callers rely on that for their copy and loop bounds. A minElementSize of 0 would
			// throw DivideByZeroException in the bound, so every caller passes 1 or 4.
			return length;
		}
	}
}
