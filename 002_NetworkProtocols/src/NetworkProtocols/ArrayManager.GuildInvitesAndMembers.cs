/*
 * Converts guild invite, application, membership and disband messages, plus guild entries, to and
 * from a shared byte buffer. Each single-value writer asks the message to serialize itself and
 * hands the bytes to WriteByteArray. Each reader expects a 4-byte length followed by that many
 * message bytes, copies them into their own array and lets a new message object deserialize them.
 * List writers put a 4-byte element count ahead of the elements, and list readers read that count
 * and then call the single reader once per element. Every method takes the position as a ref
 * offset and leaves it just past what it wrote or read, so both sides must make their calls in the
 * same order. The two private helpers at the end check a length or a count against the bytes left
 * before any copy is attempted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Compression;

namespace NetworkProtocols
{
    public static partial class ArrayManager
    {
    	/// <summary>
    	/// Writes one message at offset. Data is passed by ref and may be replaced inside
    	/// WriteByteArray, so callers should keep using the variable they passed rather than an
    	/// earlier reference to the same array.
    	/// </summary>
    	public static void WriteResponseGetGuildInvitesForGuild(ref byte[] data, ref int offset, ResponseGetGuildInvitesForGuild value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// The list layout is a 4-byte count followed by each element in list order. A null list
    	/// throws on values.Count before anything is written, and an empty list writes only a count
    	/// of zero.
    	/// </summary>
    	public static void WriteListResponseGetGuildInvitesForGuild(ref byte[] data, ref int offset, List<ResponseGetGuildInvitesForGuild> values) {
    	// EnsureArrayIsLargeEnough gets the buffer by ref ahead of the copy, so any replacement of
    	// data happens before the 4 count bytes are written at offset.
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			// BitConverter uses the machine's byte order, so the writer and reader must share the
			// same endianness. For example, a count of 3 becomes the bytes 03 00 00 00 on a
			// little-endian machine.
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteResponseGetGuildInvitesForGuild(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Reads a length-prefixed message. For a buffer holding the length 6 at offset 10, bytes
		/// 14 through 19 become the message and offset ends at 20.
		/// </summary>
		public static ResponseGetGuildInvitesForGuild ReadResponseGetGuildInvitesForGuild(byte[] data, ref int offset) {
			// The helper receives offset by value and only validates, so stepping past the 4-byte
			// prefix is done on the next line.
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new ResponseGetGuildInvitesForGuild();
			// The message bytes are copied into an array of exactly length bytes, so
			// DeserializeMessage sees no bytes from neighbouring fields. A length of 0 gives an
			// empty array.
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			// Offset moves past the message before deserializing, so if DeserializeMessage throws,
			// the caller's offset already points past this message.
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// A count of 0 returns an empty list, with offset advanced only by the 4 count bytes.
		/// </summary>
		public static List<ResponseGetGuildInvitesForGuild> ReadListResponseGetGuildInvitesForGuild(byte[] data, ref int offset) {
			var values = new List<ResponseGetGuildInvitesForGuild>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			// Each call advances offset by 4 plus that element's length, so elements come back in
			// the order they were written and none can be skipped.
			for (int i = 0; i<count; ++i) {
				var v = ReadResponseGetGuildInvitesForGuild(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Same single-message path as the invites response. Only the concrete type passed to
    	/// SerializeMessage differs.
    	/// </summary>
    	public static void WriteRequestAcceptGuildApplication(ref byte[] data, ref int offset, RequestAcceptGuildApplication value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Must stay paired with ReadListRequestAcceptGuildApplication: a count prefix first, then
    	/// the elements, with no separators between them.
    	/// </summary>
    	public static void WriteListRequestAcceptGuildApplication(ref byte[] data, ref int offset, List<RequestAcceptGuildApplication> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteRequestAcceptGuildApplication(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Throws ArgumentOutOfRangeException through ReadGuildMessageLength when the prefix claims
		/// more bytes than remain, before any allocation of the message array.
		/// </summary>
		public static RequestAcceptGuildApplication ReadRequestAcceptGuildApplication(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new RequestAcceptGuildApplication();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Every element is validated separately, so a list can fail partway through. In that case
		/// offset is left after the last element that was fully read.
		/// </summary>
		public static List<RequestAcceptGuildApplication> ReadListRequestAcceptGuildApplication(byte[] data, ref int offset) {
			var values = new List<RequestAcceptGuildApplication>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadRequestAcceptGuildApplication(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Serializes the application response and appends it at offset, advancing offset by
    	/// whatever WriteByteArray consumes.
    	/// </summary>
    	public static void WriteResponseAcceptGuildApplication(ref byte[] data, ref int offset, ResponseAcceptGuildApplication value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Writing two responses produces the count 2 followed by the two encoded messages back to
    	/// back.
    	/// </summary>
    	public static void WriteListResponseAcceptGuildApplication(ref byte[] data, ref int offset, List<ResponseAcceptGuildApplication> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteResponseAcceptGuildApplication(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// The new ResponseAcceptGuildApplication is created before its bytes are copied, and it is
		/// filled only by DeserializeMessage.
		/// </summary>
		public static ResponseAcceptGuildApplication ReadResponseAcceptGuildApplication(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new ResponseAcceptGuildApplication();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// The count is checked against the remaining buffer before the loop, so an oversized count
		/// throws instead of attempting to read that many elements.
		/// </summary>
		public static List<ResponseAcceptGuildApplication> ReadListResponseAcceptGuildApplication(byte[] data, ref int offset) {
			var values = new List<ResponseAcceptGuildApplication>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadResponseAcceptGuildApplication(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Encodes an invite request at offset. The buffer may be replaced through the ref
    	/// parameter.
    	/// </summary>
    	public static void WriteRequestSendGuildInvite(ref byte[] data, ref int offset, RequestSendGuildInvite value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// The count is taken from values.Count at the time of the call, so the list must not
    	/// change while it is being written.
    	/// </summary>
    	public static void WriteListRequestSendGuildInvite(ref byte[] data, ref int offset, List<RequestSendGuildInvite> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteRequestSendGuildInvite(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// With data.Length 50 and offset 30, a prefix of 12 copies bytes 34 through 45 and leaves
		/// offset at 46.
		/// </summary>
		public static RequestSendGuildInvite ReadRequestSendGuildInvite(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new RequestSendGuildInvite();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Returns a new list each call. The caller owns it and the elements created during
		/// reading.
		/// </summary>
		public static List<RequestSendGuildInvite> ReadListRequestSendGuildInvite(byte[] data, ref int offset) {
			var values = new List<RequestSendGuildInvite>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadRequestSendGuildInvite(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Encodes the invite response using the message's own serializer.
    	/// </summary>
    	public static void WriteResponseSendGuildInvite(ref byte[] data, ref int offset, ResponseSendGuildInvite value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// The count and the elements are written in one pass. Nothing here records the total byte
    	/// size of the list.
    	/// </summary>
    	public static void WriteListResponseSendGuildInvite(ref byte[] data, ref int offset, List<ResponseSendGuildInvite> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteResponseSendGuildInvite(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// The reader relies on the length prefix alone to find where this message ends; nothing
		/// inside the message bytes is used for that.
		/// </summary>
		public static ResponseSendGuildInvite ReadResponseSendGuildInvite(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new ResponseSendGuildInvite();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Reads a 4-byte count at offset and then that many invite responses.
		/// </summary>
		public static List<ResponseSendGuildInvite> ReadListResponseSendGuildInvite(byte[] data, ref int offset) {
			var values = new List<ResponseSendGuildInvite>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadResponseSendGuildInvite(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Writes the accept-invite request at the current offset.
    	/// </summary>
    	public static void WriteRequestAcceptGuildInvite(ref byte[] data, ref int offset, RequestAcceptGuildInvite value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// The element order in the buffer matches the list order, which the list reader
    	/// reproduces.
    	/// </summary>
    	public static void WriteListRequestAcceptGuildInvite(ref byte[] data, ref int offset, List<RequestAcceptGuildInvite> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteRequestAcceptGuildInvite(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// A zero-length prefix still creates a message object and calls DeserializeMessage with an
		/// empty array.
		/// </summary>
		public static RequestAcceptGuildInvite ReadRequestAcceptGuildInvite(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new RequestAcceptGuildInvite();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// The read loop runs exactly count times, and each iteration moves offset forward by at
		/// least 4 bytes.
		/// </summary>
		public static List<RequestAcceptGuildInvite> ReadListRequestAcceptGuildInvite(byte[] data, ref int offset) {
			var values = new List<RequestAcceptGuildInvite>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadRequestAcceptGuildInvite(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Same pattern: serialize, then pass the bytes to WriteByteArray at offset.
    	/// </summary>
    	public static void WriteResponseAcceptGuildInvite(ref byte[] data, ref int offset, ResponseAcceptGuildInvite value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// For an empty list, offset grows by exactly 4.
    	/// </summary>
    	public static void WriteListResponseAcceptGuildInvite(ref byte[] data, ref int offset, List<ResponseAcceptGuildInvite> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteResponseAcceptGuildInvite(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Reads the accept-invite response from its length prefix and its message bytes.
		/// </summary>
		public static ResponseAcceptGuildInvite ReadResponseAcceptGuildInvite(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new ResponseAcceptGuildInvite();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Reads back a list written by WriteListResponseAcceptGuildInvite, in the same element
		/// order.
		/// </summary>
		public static List<ResponseAcceptGuildInvite> ReadListResponseAcceptGuildInvite(byte[] data, ref int offset) {
			var values = new List<ResponseAcceptGuildInvite>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadResponseAcceptGuildInvite(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Writes the cancel-application request at offset.
    	/// </summary>
    	public static void WriteRequestCancelGuildApplication(ref byte[] data, ref int offset, RequestCancelGuildApplication value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Each element is written through the single-value writer, so the per-element layout is
    	/// identical to a standalone message.
    	/// </summary>
    	public static void WriteListRequestCancelGuildApplication(ref byte[] data, ref int offset, List<RequestCancelGuildApplication> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteRequestCancelGuildApplication(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Offset advances 4 bytes for the prefix, then length bytes for the body, before the
		/// message is deserialized.
		/// </summary>
		public static RequestCancelGuildApplication ReadRequestCancelGuildApplication(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new RequestCancelGuildApplication();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// A list of cancel-application requests uses the count-then-elements layout shared by
		/// every list reader here.
		/// </summary>
		public static List<RequestCancelGuildApplication> ReadListRequestCancelGuildApplication(byte[] data, ref int offset) {
			var values = new List<RequestCancelGuildApplication>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadRequestCancelGuildApplication(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Encodes the cancel-application response.
    	/// </summary>
    	public static void WriteResponseCancelGuildApplication(ref byte[] data, ref int offset, ResponseCancelGuildApplication value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// The 4-byte count is written before any element, so the reader can size its loop first.
    	/// </summary>
    	public static void WriteListResponseCancelGuildApplication(ref byte[] data, ref int offset, List<ResponseCancelGuildApplication> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteResponseCancelGuildApplication(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// The copy length comes from the validated prefix, so Array.Copy stays within data.
		/// </summary>
		public static ResponseCancelGuildApplication ReadResponseCancelGuildApplication(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new ResponseCancelGuildApplication();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Reads count elements, and each one is bounds-checked on its own.
		/// </summary>
		public static List<ResponseCancelGuildApplication> ReadListResponseCancelGuildApplication(byte[] data, ref int offset) {
			var values = new List<ResponseCancelGuildApplication>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadResponseCancelGuildApplication(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Writes the cancel-invite request at offset.
    	/// </summary>
    	public static void WriteRequestCancelGuildInvite(ref byte[] data, ref int offset, RequestCancelGuildInvite value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// The count prefix uses BitConverter byte order, like every other count in this class.
    	/// </summary>
    	public static void WriteListRequestCancelGuildInvite(ref byte[] data, ref int offset, List<RequestCancelGuildInvite> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteRequestCancelGuildInvite(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// The message array is allocated only after the prefix passes the range check.
		/// </summary>
		public static RequestCancelGuildInvite ReadRequestCancelGuildInvite(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new RequestCancelGuildInvite();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// With 40 bytes after the count field, at most 10 elements can be declared before
		/// ReadGuildListCount throws.
		/// </summary>
		public static List<RequestCancelGuildInvite> ReadListRequestCancelGuildInvite(byte[] data, ref int offset) {
			var values = new List<RequestCancelGuildInvite>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadRequestCancelGuildInvite(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Encodes the cancel-invite response.
    	/// </summary>
    	public static void WriteResponseCancelGuildInvite(ref byte[] data, ref int offset, ResponseCancelGuildInvite value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Writes the count and then each cancel-invite response in list order.
    	/// </summary>
    	public static void WriteListResponseCancelGuildInvite(ref byte[] data, ref int offset, List<ResponseCancelGuildInvite> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteResponseCancelGuildInvite(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Deserializes the cancel-invite response from its own copied byte array.
		/// </summary>
		public static ResponseCancelGuildInvite ReadResponseCancelGuildInvite(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new ResponseCancelGuildInvite();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Reads the cancel-invite response list from the count prefix onward.
		/// </summary>
		public static List<ResponseCancelGuildInvite> ReadListResponseCancelGuildInvite(byte[] data, ref int offset) {
			var values = new List<ResponseCancelGuildInvite>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadResponseCancelGuildInvite(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Writes the remove-member request at offset.
    	/// </summary>
    	public static void WriteRequestRemoveGuildMember(ref byte[] data, ref int offset, RequestRemoveGuildMember value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Writes the remove-member request list as a count followed by the elements.
    	/// </summary>
    	public static void WriteListRequestRemoveGuildMember(ref byte[] data, ref int offset, List<RequestRemoveGuildMember> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteRequestRemoveGuildMember(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// A prefix of 0 at offset 8 leaves offset at 12 after the read.
		/// </summary>
		public static RequestRemoveGuildMember ReadRequestRemoveGuildMember(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new RequestRemoveGuildMember();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Collects the remove-member requests one at a time until count is reached.
		/// </summary>
		public static List<RequestRemoveGuildMember> ReadListRequestRemoveGuildMember(byte[] data, ref int offset) {
			var values = new List<RequestRemoveGuildMember>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadRequestRemoveGuildMember(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Encodes the remove-member response.
    	/// </summary>
    	public static void WriteResponseRemoveGuildMember(ref byte[] data, ref int offset, ResponseRemoveGuildMember value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Writes the count and then each remove-member response.
    	/// </summary>
    	public static void WriteListResponseRemoveGuildMember(ref byte[] data, ref int offset, List<ResponseRemoveGuildMember> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteResponseRemoveGuildMember(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Reads the remove-member response from its length prefix.
		/// </summary>
		public static ResponseRemoveGuildMember ReadResponseRemoveGuildMember(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new ResponseRemoveGuildMember();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Reads the remove-member response list.
		/// </summary>
		public static List<ResponseRemoveGuildMember> ReadListResponseRemoveGuildMember(byte[] data, ref int offset) {
			var values = new List<ResponseRemoveGuildMember>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadResponseRemoveGuildMember(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Writes the leave-guild request at offset.
    	/// </summary>
    	public static void WriteRequestLeaveGuild(ref byte[] data, ref int offset, RequestLeaveGuild value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Writes the leave-guild request list as a count and its elements.
    	/// </summary>
    	public static void WriteListRequestLeaveGuild(ref byte[] data, ref int offset, List<RequestLeaveGuild> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteRequestLeaveGuild(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Reads the leave-guild request. On an out-of-range length, offset is left unchanged
		/// because the helper throws before offset is advanced.
		/// </summary>
		public static RequestLeaveGuild ReadRequestLeaveGuild(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new RequestLeaveGuild();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Reads the leave-guild request list.
		/// </summary>
		public static List<RequestLeaveGuild> ReadListRequestLeaveGuild(byte[] data, ref int offset) {
			var values = new List<RequestLeaveGuild>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadRequestLeaveGuild(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Encodes the leave-guild response.
    	/// </summary>
    	public static void WriteResponseLeaveGuild(ref byte[] data, ref int offset, ResponseLeaveGuild value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Writes the leave-guild response list.
    	/// </summary>
    	public static void WriteListResponseLeaveGuild(ref byte[] data, ref int offset, List<ResponseLeaveGuild> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteResponseLeaveGuild(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Reads the leave-guild response.
		/// </summary>
		public static ResponseLeaveGuild ReadResponseLeaveGuild(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new ResponseLeaveGuild();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Reads the leave-guild response list.
		/// </summary>
		public static List<ResponseLeaveGuild> ReadListResponseLeaveGuild(byte[] data, ref int offset) {
			var values = new List<ResponseLeaveGuild>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadResponseLeaveGuild(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Writes the disband request at offset.
    	/// </summary>
    	public static void WriteRequestDisbandGuild(ref byte[] data, ref int offset, RequestDisbandGuild value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Writes the disband request list.
    	/// </summary>
    	public static void WriteListRequestDisbandGuild(ref byte[] data, ref int offset, List<RequestDisbandGuild> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteRequestDisbandGuild(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Reads the disband request from its length-prefixed bytes.
		/// </summary>
		public static RequestDisbandGuild ReadRequestDisbandGuild(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new RequestDisbandGuild();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Reads the disband request list.
		/// </summary>
		public static List<RequestDisbandGuild> ReadListRequestDisbandGuild(byte[] data, ref int offset) {
			var values = new List<RequestDisbandGuild>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadRequestDisbandGuild(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Encodes the disband response.
    	/// </summary>
    	public static void WriteResponseDisbandGuild(ref byte[] data, ref int offset, ResponseDisbandGuild value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Writes the disband response list.
    	/// </summary>
    	public static void WriteListResponseDisbandGuild(ref byte[] data, ref int offset, List<ResponseDisbandGuild> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteResponseDisbandGuild(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Reads the disband response.
		/// </summary>
		public static ResponseDisbandGuild ReadResponseDisbandGuild(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new ResponseDisbandGuild();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Reads the disband response list.
		/// </summary>
		public static List<ResponseDisbandGuild> ReadListResponseDisbandGuild(byte[] data, ref int offset) {
			var values = new List<ResponseDisbandGuild>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadResponseDisbandGuild(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Encodes a single guild entry with the same framing as the request and response messages.
    	/// </summary>
    	public static void WriteGuildEntry(ref byte[] data, ref int offset, GuildEntry value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

    	/// <summary>
    	/// Guild entry lists use the same count-then-elements layout as the message lists.
    	/// </summary>
    	public static void WriteListGuildEntry(ref byte[] data, ref int offset, List<GuildEntry> values) {
    	EnsureArrayIsLargeEnough(ref data, offset, 4);
			Array.Copy(BitConverter.GetBytes(values.Count), 0, data, offset, 4);
			offset += 4;
			foreach (var v in values) {
				WriteGuildEntry(ref data, ref offset, v);
			}
    	}

		/// <summary>
		/// Reads one guild entry from its length prefix and message bytes.
		/// </summary>
		public static GuildEntry ReadGuildEntry(byte[] data, ref int offset) {
			int length = ReadGuildMessageLength(data, offset);
			offset += 4;
			var value = new GuildEntry();
			var msg = new byte[length];
			Array.Copy(data, offset, msg, 0, length);
			offset += length;
			value.DeserializeMessage(msg);
			return value;
		}

		/// <summary>
		/// Reads a guild entry list. With 3 entries of 10 message bytes each, offset moves by 4 + 3
		/// × (4 + 10) = 46.
		/// </summary>
		public static List<GuildEntry> ReadListGuildEntry(byte[] data, ref int offset) {
			var values = new List<GuildEntry>();
			int count = ReadGuildListCount(data, offset);
			offset += 4;
			for (int i = 0; i<count; ++i) {
				var v = ReadGuildEntry(data, ref offset);
				values.Add(v);
			}

			return values;
		}
    	/// <summary>
    	/// Writes the guild-detail request using the shared serialize-then-WriteByteArray path.
    	/// </summary>
    	public static void WriteRequestGetGuildDetail(ref byte[] data, ref int offset, RequestGetGuildDetail value) {
			byte[] msg = value.SerializeMessage();
			WriteByteArray(ref data, ref offset, msg);
		}

		/// <summary>
		/// Reads the 4-byte length at offset without moving it, and rejects a negative length or
		/// one that would run past the end of data. For example, with data.Length 30 and offset 20,
		/// 30 − 20 − 4 = 6 bytes follow the prefix, so a length of 7 throws and 6 is accepted.
		/// </summary>
		private static int ReadGuildMessageLength(byte[] data, int offset) {
			// BitConverter.ToInt32 throws on its own if fewer than 4 bytes remain at offset, so
			// that case never reaches the range check.
			int length = BitConverter.ToInt32(data, offset);
			// Subtracting from data.Length, rather than adding length to offset, keeps a very
			// large length from overflowing int before the comparison.
			if (length < 0 || length > data.Length - offset - 4) {
				throw new ArgumentOutOfRangeException("data", "Message length exceeds the remaining buffer.");
			}
			return length;
		}

		/// <summary>
		/// Limits the element count by the bytes left after the count field, divided by 4 because
		/// every element needs at least its own 4-byte length prefix. For example, data.Length 40
		/// and offset 8 leave 28 bytes, and 28 / 4 = 7, so a count of 8 throws.
		/// </summary>
		private static int ReadGuildListCount(byte[] data, int offset) {
			int count = BitConverter.ToInt32(data, offset);
			// Integer division rounds down, so 27 remaining bytes also allow at most 6 elements.
			if (count > (data.Length - offset - 4) / 4) {
				throw new ArgumentOutOfRangeException("data", "List count exceeds the remaining buffer.");
			}
			return count;
		}
    }
}
