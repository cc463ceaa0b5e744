/*
 * Converts friend and social protocol messages to and from a flat byte buffer, as one part of the
 * partial ArrayManager class. Most message types get four helpers. A single writer serializes the
 * message and hands the bytes to WriteByteArray. A list writer emits an Int32 count and then each
 * element. A single reader takes an Int32 length prefix, bounds-checks it, copies out that many
 * bytes and calls DeserializeMessage. A list reader reads the count and loops the single reader.
 * Every method advances a caller-owned offset passed by ref, so reads must follow exactly the
 * order of the writes. FriendNotification alone carries a uint type tag before its body, so its
 * reader can choose the subclass or return null.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace NetworkProtocols
{
	public static partial class ArrayManager 
	{
		/// <summary>
		/// Reads an Int32 element count and then that many length-prefixed messages through
		/// ReadRequestConnectFacebookAccount, which moves the shared offset past each one in turn.
		/// </summary>
		public static List<RequestConnectFacebookAccount> ReadListRequestConnectFacebookAccount(byte[] data, ref int offset)
		{
			var value = new List<RequestConnectFacebookAccount>();
			// BitConverter uses the machine's byte order, so the count must come from a platform
			// with the same endianness. A negative count skips the loop and returns an empty list,
			// but the 4 count bytes are still consumed.
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			// listCount is not capped against the buffer size, so an oversized count keeps reading
			// until an element read runs past the end of data and throws.
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadRequestConnectFacebookAccount(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}

		/// <summary>
		/// value must be non-null because SerializeMessage is called on it directly; only the
		/// FriendNotification writer handles null. For round trips, the bytes WriteByteArray emits
		/// must match what ReadResponseConnectFacebookAccount expects: an Int32 length followed by
		/// that many bytes.
		/// </summary>
		public static void WriteResponseConnectFacebookAccount(ref byte[] data, ref int offset, ResponseConnectFacebookAccount value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListResponseConnectFacebookAccount(ref byte[] data, ref int offset, List<ResponseConnectFacebookAccount> values)
		{
			// The count is copied straight into data after this call, so at least 4 bytes must be
			// free at offset. data is passed by ref, so the caller's array reference may be
			// replaced.
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			// The count goes first so the list reader knows how many elements follow. An empty
			// list writes only these 4 bytes.
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteResponseConnectFacebookAccount(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// Example: a prefix of 12 at offset 0 in a 20-byte buffer moves offset to 4. The 12 bytes
		/// fit in the 16 that remain, so bytes 4 through 15 are copied out and offset ends at 16.
		/// </summary>
		public static ResponseConnectFacebookAccount ReadResponseConnectFacebookAccount(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new ResponseConnectFacebookAccount();
			// The check runs after offset has passed the prefix, so the remaining space is
			// measured from the payload start. It rejects negative prefixes and prefixes longer
			// than what is left, before Array.Copy is reached.
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			// Copying into a separate array gives DeserializeMessage only this message's bytes, so
			// it cannot read into the next item. offset already points past the payload even if
			// DeserializeMessage then throws.
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		/// <summary>
		/// Elements come back in the order the list writer wrote them, and a new list is returned
		/// even when the count is zero.
		/// </summary>
		public static List<ResponseConnectFacebookAccount> ReadListResponseConnectFacebookAccount(byte[] data, ref int offset)
		{
			var value = new List<ResponseConnectFacebookAccount>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadResponseConnectFacebookAccount(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}

		/// <summary>
		/// Frames a FriendNotification as a 4-byte uint tag followed by the message body and passes
		/// the combined array to WriteByteArray, so the length written with it covers the tag too.
		/// A null value is written as tag 0 with an empty body.
		/// </summary>
		public static void WriteFriendNotification(ref byte[] data, ref int offset, FriendNotification value)
		{
			// The read side reserves tag 0 for null. Any new subtype needs its own nonzero id,
			// added both here and in ReadFriendNotification with the same number.
			uint typeID = 0;
            if(value == null)
            	typeID = 0;
			else if(value.GetType() == typeof(RareCardNotification))
				typeID = 37013601;
			
			// The null check is needed because SerializeMessage cannot be called on null, and an
			// empty body keeps the framing uniform.
			var serializedValue = value != null ? value.SerializeMessage() : new byte[0];
			// Example: a 10-byte serialized RareCardNotification yields a 14-byte array, with
			// bytes 0 to 3 holding the tag and 4 to 13 the body. A null yields a 4-byte array
			// holding only tag 0.
			var newValue = new byte[serializedValue.Length + 4];
			Array.Copy(BitConverter.GetBytes(typeID), 0, newValue, 0, 4);
			Array.Copy(serializedValue, 0, newValue, 4, serializedValue.Length);
			WriteByteArray(ref data, ref offset, newValue);
		}

		/// <summary>
		/// Elements may be null, since each one goes through WriteFriendNotification. The list
		/// itself must not be null, because values.Count is read first.
		/// </summary>
		public static void WriteListFriendNotification(ref byte[] data, ref int offset, List<FriendNotification> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteFriendNotification(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// Reverses WriteFriendNotification: reads the length prefix, then the tag, chooses the
		/// concrete class from the tag and deserializes the rest into it. It returns null for tag 0
		/// and throws ArgumentException for any other unrecognized tag.
		/// </summary>
		public static FriendNotification ReadFriendNotification(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			// The tag is read before the length is validated, so BitConverter throws here if fewer
			// than 4 bytes follow the prefix.
			var typeID = BitConverter.ToUInt32(data, offset); offset += 4;
			FriendNotification value = null;
			
			// Returns with offset just past the tag. For a null written by WriteFriendNotification
			// the body is empty, so nothing remains to skip.
			if (typeID == 0)
				return value;
			else if(typeID == 37013601)
				value = new RareCardNotification();
			else
				throw new ArgumentException("Unknown FriendNotification type id: " + typeID, "data");
			
			// The prefix also counted the 4 tag bytes, so they are removed to get the body length:
			// a prefix of 14 leaves 10. A prefix below 4 turns negative here and is rejected by
			// the check below.
			length -= 4;
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;
			// value is non-null at this point, because every tag that neither returns nor throws
			// above assigns an instance.
			value.DeserializeMessage(val);
			return value;
		}
		
		/// <summary>
		/// Items written with tag 0 come back as null entries in the list, so callers iterating the
		/// result must allow for nulls.
		/// </summary>
		public static List<FriendNotification> ReadListFriendNotification(byte[] data, ref int offset)
		{
			var value = new List<FriendNotification>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadFriendNotification(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		/// <summary>
		/// Writes the body without a type tag, unlike WriteFriendNotification. It must be read back
		/// with ReadRareCardNotification, since ReadFriendNotification would take the first 4 body
		/// bytes as a tag.
		/// </summary>
		public static void WriteRareCardNotification(ref byte[] data, ref int offset, RareCardNotification value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListRareCardNotification(ref byte[] data, ref int offset, List<RareCardNotification> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteRareCardNotification(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// Constructs a RareCardNotification directly, so no tag is expected between the length
		/// prefix and the body.
		/// </summary>
		public static RareCardNotification ReadRareCardNotification(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new RareCardNotification();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		/// <summary>
		/// The element count read here must match how many RareCardNotification messages were
		/// written with the untagged writer, not the tagged FriendNotification list writer.
		/// </summary>
		public static List<RareCardNotification> ReadListRareCardNotification(byte[] data, ref int offset)
		{
			var value = new List<RareCardNotification>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadRareCardNotification(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		/// <summary>
		/// value must be non-null. The list writer below passes each element straight through, so a
		/// null element fails in the same way.
		/// </summary>
		public static void WriteRequestPushRareCardNotification(ref byte[] data, ref int offset, RequestPushRareCardNotification value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListRequestPushRareCardNotification(ref byte[] data, ref int offset, List<RequestPushRareCardNotification> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteRequestPushRareCardNotification(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// Example with a zero prefix: offset moves by 4, an empty array goes to
		/// DeserializeMessage, and the next read starts right after the prefix.
		/// </summary>
		public static RequestPushRareCardNotification ReadRequestPushRareCardNotification(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new RequestPushRareCardNotification();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		/// <summary>
		/// A truncated buffer throws on the element where data runs out. Elements already read are
		/// lost with the exception, because the list is returned only at the end.
		/// </summary>
		public static List<RequestPushRareCardNotification> ReadListRequestPushRareCardNotification(byte[] data, ref int offset)
		{
			var value = new List<RequestPushRareCardNotification>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadRequestPushRareCardNotification(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		public static void WritePushFriendNotifications(ref byte[] data, ref int offset, PushFriendNotifications value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		/// <summary>
		/// If an element fails to serialize partway through, the count is already in data and
		/// offset has moved, so the buffer is left holding a partial list.
		/// </summary>
		public static void WriteListPushFriendNotifications(ref byte[] data, ref int offset, List<PushFriendNotifications> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WritePushFriendNotifications(ref data, ref offset, v);
			}
		}
		
		public static PushFriendNotifications ReadPushFriendNotifications(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new PushFriendNotifications();
			// A length equal to the bytes remaining is accepted, so a message may end exactly at
			// the end of data.
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		/// <summary>
		/// Example: a count of 2 followed by elements with 3- and 5-byte payloads moves offset by
		/// 4, then by 4 + 3, then by 4 + 5, 20 bytes in all.
		/// </summary>
		public static List<PushFriendNotifications> ReadListPushFriendNotifications(byte[] data, ref int offset)
		{
			var value = new List<PushFriendNotifications>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadPushFriendNotifications(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		/// <summary>
		/// Like the other single writers, this throws on null inside SerializeMessage before
		/// anything is written, so data and offset are left unchanged.
		/// </summary>
		public static void WriteRequestAppInviteAccepted(ref byte[] data, ref int offset, RequestAppInviteAccepted value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListRequestAppInviteAccepted(ref byte[] data, ref int offset, List<RequestAppInviteAccepted> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteRequestAppInviteAccepted(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// The instance is created before the prefix is validated; on a bad prefix it is discarded
		/// along with the exception.
		/// </summary>
		public static RequestAppInviteAccepted ReadRequestAppInviteAccepted(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new RequestAppInviteAccepted();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		public static List<RequestAppInviteAccepted> ReadListRequestAppInviteAccepted(byte[] data, ref int offset)
		{
			var value = new List<RequestAppInviteAccepted>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadRequestAppInviteAccepted(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		public static void WriteResponseAppInviteAccepted(ref byte[] data, ref int offset, ResponseAppInviteAccepted value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListResponseAppInviteAccepted(ref byte[] data, ref int offset, List<ResponseAppInviteAccepted> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteResponseAppInviteAccepted(ref data, ref offset, v);
			}
		}
		
		public static ResponseAppInviteAccepted ReadResponseAppInviteAccepted(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new ResponseAppInviteAccepted();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		public static List<ResponseAppInviteAccepted> ReadListResponseAppInviteAccepted(byte[] data, ref int offset)
		{
			var value = new List<ResponseAppInviteAccepted>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadResponseAppInviteAccepted(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		/// <summary>
		/// Written as an untagged message, so its reader builds the type directly with no tag
		/// dispatch.
		/// </summary>
		public static void WritePushPlayerSocialRewardAvailable(ref byte[] data, ref int offset, PushPlayerSocialRewardAvailable value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListPushPlayerSocialRewardAvailable(ref byte[] data, ref int offset, List<PushPlayerSocialRewardAvailable> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WritePushPlayerSocialRewardAvailable(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// offset must point at a length prefix on entry. Starting anywhere else reads part of
		/// another message as the length, and the bounds check catches that only when the number is
		/// negative or too large.
		/// </summary>
		public static PushPlayerSocialRewardAvailable ReadPushPlayerSocialRewardAvailable(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new PushPlayerSocialRewardAvailable();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		public static List<PushPlayerSocialRewardAvailable> ReadListPushPlayerSocialRewardAvailable(byte[] data, ref int offset)
		{
			var value = new List<PushPlayerSocialRewardAvailable>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadPushPlayerSocialRewardAvailable(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		public static void WriteRequestCheckForPlayerSocialRewards(ref byte[] data, ref int offset, RequestCheckForPlayerSocialRewards value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListRequestCheckForPlayerSocialRewards(ref byte[] data, ref int offset, List<RequestCheckForPlayerSocialRewards> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteRequestCheckForPlayerSocialRewards(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// Preconditions: data is non-null and at least 4 bytes are available at offset for the
		/// prefix. BitConverter throws otherwise, before offset changes.
		/// </summary>
		public static RequestCheckForPlayerSocialRewards ReadRequestCheckForPlayerSocialRewards(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new RequestCheckForPlayerSocialRewards();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		public static List<RequestCheckForPlayerSocialRewards> ReadListRequestCheckForPlayerSocialRewards(byte[] data, ref int offset)
		{
			var value = new List<RequestCheckForPlayerSocialRewards>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadRequestCheckForPlayerSocialRewards(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		public static void WritePlayerSocialReward(ref byte[] data, ref int offset, PlayerSocialReward value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListPlayerSocialReward(ref byte[] data, ref int offset, List<PlayerSocialReward> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WritePlayerSocialReward(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// Example: an 8-byte buffer with a prefix of 5 at offset 0 fails, because only 4 bytes
		/// remain after the prefix. A prefix of 4 succeeds and leaves offset at 8.
		/// </summary>
		public static PlayerSocialReward ReadPlayerSocialReward(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new PlayerSocialReward();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		public static List<PlayerSocialReward> ReadListPlayerSocialReward(byte[] data, ref int offset)
		{
			var value = new List<PlayerSocialReward>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadPlayerSocialReward(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		public static void WriteRequestSetIsBlockingNewFriendRequests(ref byte[] data, ref int offset, RequestSetIsBlockingNewFriendRequests value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListRequestSetIsBlockingNewFriendRequests(ref byte[] data, ref int offset, List<RequestSetIsBlockingNewFriendRequests> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteRequestSetIsBlockingNewFriendRequests(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// Returns a new instance on each call, so list reads never share objects between elements.
		/// </summary>
		public static RequestSetIsBlockingNewFriendRequests ReadRequestSetIsBlockingNewFriendRequests(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new RequestSetIsBlockingNewFriendRequests();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		public static List<RequestSetIsBlockingNewFriendRequests> ReadListRequestSetIsBlockingNewFriendRequests(byte[] data, ref int offset)
		{
			var value = new List<RequestSetIsBlockingNewFriendRequests>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadRequestSetIsBlockingNewFriendRequests(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		public static void WriteResponseSetIsBlockingNewFriendRequests(ref byte[] data, ref int offset, ResponseSetIsBlockingNewFriendRequests value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListResponseSetIsBlockingNewFriendRequests(ref byte[] data, ref int offset, List<ResponseSetIsBlockingNewFriendRequests> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteResponseSetIsBlockingNewFriendRequests(ref data, ref offset, v);
			}
		}
		
		public static ResponseSetIsBlockingNewFriendRequests ReadResponseSetIsBlockingNewFriendRequests(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new ResponseSetIsBlockingNewFriendRequests();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		public static List<ResponseSetIsBlockingNewFriendRequests> ReadListResponseSetIsBlockingNewFriendRequests(byte[] data, ref int offset)
		{
			var value = new List<ResponseSetIsBlockingNewFriendRequests>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadResponseSetIsBlockingNewFriendRequests(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		/// <summary>
		/// The blocking-setting messages come as Request and Response pairs with identical framing.
		/// Nothing in the bytes says which type they hold, so the caller must choose the matching
		/// reader.
		/// </summary>
		public static void WriteRequestSetIsBlockingFriendlyGames(ref byte[] data, ref int offset, RequestSetIsBlockingFriendlyGames value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListRequestSetIsBlockingFriendlyGames(ref byte[] data, ref int offset, List<RequestSetIsBlockingFriendlyGames> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteRequestSetIsBlockingFriendlyGames(ref data, ref offset, v);
			}
		}
		
		public static RequestSetIsBlockingFriendlyGames ReadRequestSetIsBlockingFriendlyGames(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new RequestSetIsBlockingFriendlyGames();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		public static List<RequestSetIsBlockingFriendlyGames> ReadListRequestSetIsBlockingFriendlyGames(byte[] data, ref int offset)
		{
			var value = new List<RequestSetIsBlockingFriendlyGames>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadRequestSetIsBlockingFriendlyGames(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}

		public static void WriteResponseSetIsBlockingFriendlyGames(ref byte[] data, ref int offset, ResponseSetIsBlockingFriendlyGames value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListResponseSetIsBlockingFriendlyGames(ref byte[] data, ref int offset, List<ResponseSetIsBlockingFriendlyGames> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteResponseSetIsBlockingFriendlyGames(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// On success, offset advances by exactly 4 plus the prefix value, which the list reader
		/// relies on to land on the next element.
		/// </summary>
		public static ResponseSetIsBlockingFriendlyGames ReadResponseSetIsBlockingFriendlyGames(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new ResponseSetIsBlockingFriendlyGames();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		public static List<ResponseSetIsBlockingFriendlyGames> ReadListResponseSetIsBlockingFriendlyGames(byte[] data, ref int offset)
		{
			var value = new List<ResponseSetIsBlockingFriendlyGames>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadResponseSetIsBlockingFriendlyGames(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		public static void WriteRequestSetIsBlockingFriendlyGamesForFriend(ref byte[] data, ref int offset, RequestSetIsBlockingFriendlyGamesForFriend value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListRequestSetIsBlockingFriendlyGamesForFriend(ref byte[] data, ref int offset, List<RequestSetIsBlockingFriendlyGamesForFriend> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteRequestSetIsBlockingFriendlyGamesForFriend(ref data, ref offset, v);
			}
		}
		
		/// <summary>
		/// The body bytes are handed to DeserializeMessage as they stand; this method checks only
		/// that the prefix fits the buffer, not what the bytes contain.
		/// </summary>
		public static RequestSetIsBlockingFriendlyGamesForFriend ReadRequestSetIsBlockingFriendlyGamesForFriend(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new RequestSetIsBlockingFriendlyGamesForFriend();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		public static List<RequestSetIsBlockingFriendlyGamesForFriend> ReadListRequestSetIsBlockingFriendlyGamesForFriend(byte[] data, ref int offset)
		{
			var value = new List<RequestSetIsBlockingFriendlyGamesForFriend>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadRequestSetIsBlockingFriendlyGamesForFriend(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}

		public static void WriteResponseSetIsBlockingFriendlyGamesForFriend(ref byte[] data, ref int offset, ResponseSetIsBlockingFriendlyGamesForFriend value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		public static void WriteListResponseSetIsBlockingFriendlyGamesForFriend(ref byte[] data, ref int offset, List<ResponseSetIsBlockingFriendlyGamesForFriend> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteResponseSetIsBlockingFriendlyGamesForFriend(ref data, ref offset, v);
			}
		}
		
		public static ResponseSetIsBlockingFriendlyGamesForFriend ReadResponseSetIsBlockingFriendlyGamesForFriend(byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32(data, offset); offset += 4;
			var value = new ResponseSetIsBlockingFriendlyGamesForFriend();
			if (length < 0 || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("data", "Length prefix exceeds the remaining buffer.");
			var val = new byte[length];
			Array.Copy(data, offset, val, 0, length); offset += length;value.DeserializeMessage(val);
			return value;
		}
		
		/// <summary>
		/// A count of zero or below returns an empty list after consuming only the 4 count bytes.
		/// </summary>
		public static List<ResponseSetIsBlockingFriendlyGamesForFriend> ReadListResponseSetIsBlockingFriendlyGamesForFriend(byte[] data, ref int offset)
		{
			var value = new List<ResponseSetIsBlockingFriendlyGamesForFriend>();
			int listCount = BitConverter.ToInt32(data, offset); offset += 4;
			
			for (int i = 0; i < listCount; i++)
			{
				var val = ReadResponseSetIsBlockingFriendlyGamesForFriend(data, ref offset);
				value.Add(val);
			}
			
			return value;
		}
		
		/// <summary>
		/// Serializes and frames one RequestMarkFriendRequestSeen the same way as the other
		/// untagged writers; value must be non-null.
		/// </summary>
		public static void WriteRequestMarkFriendRequestSeen(ref byte[] data, ref int offset, RequestMarkFriendRequestSeen value)
		{
			var serializedValue = value.SerializeMessage();

			WriteByteArray(ref data, ref offset, serializedValue);
		}

		/// <summary>
		/// Writes the element count and then each element in list order. A reader must take the
		/// count first and then exactly that many elements.
		/// </summary>
		public static void WriteListRequestMarkFriendRequestSeen(ref byte[] data, ref int offset, List<RequestMarkFriendRequestSeen> values)
		{
			EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4); offset += 4;
			
			foreach(var v in values)
			{
				WriteRequestMarkFriendRequestSeen(ref data, ref offset, v);
			}
		}
	}
}
