/*
 * Converts guild, player-profile and guild-notification message objects to and from one flat byte
 * buffer, as part of the shared ArrayManager helper class. For each type, the single-item writer
 * asks the object for its own serialized bytes and passes them to WriteByteArray. The single-item
 * reader takes a four-byte length prefix, bounds-checks it, copies that many bytes and lets a
 * fresh object parse them. List writers put a four-byte element count first and then write each
 * element in order, and list readers read that count and call the single-item reader that many
 * times. Every method moves a shared offset by ref, so both sides must make the same calls in the
 * same order for the cursor to land on each prefix. Integers go through BitConverter, so sender
 * and receiver must share a byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NetworkProtocols {
	public static partial class ArrayManager {
		/// <summary>
		/// Writes a count prefix and then each request in list order. For an empty list only the
		/// four count bytes are added, and offset grows by 4.
		/// </summary>
		public static void WriteListRequestGetGuildDetail (ref byte[] data, ref int offset, List <RequestGetGuildDetail> values)
		{
			// data is passed by ref so this helper can put a different array in the caller's
			// variable before the four count bytes are copied. Callers must keep using that
			// variable afterwards rather than an earlier copy of the reference.
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			// BitConverter.GetBytes on an int always yields four bytes in the machine's byte
			// order, which matches the ToInt32 call the list reader uses.
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			// The offset moves past the count before any element is written, so the first element
			// lands directly after it.
			offset = offset + 4;
			// Elements are appended in list order, and the list reader rebuilds them in that same
			// order.
			foreach(RequestGetGuildDetail value in values)
			{
				WriteRequestGetGuildDetail (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one length-prefixed request: the four bytes at offset give the payload size, and
		/// exactly that many following bytes become the message body. Example: with data.Length 10
		/// and offset 2, the prefix at 2..5 is read and offset becomes 6, leaving 4 bytes. A length
		/// of 4 passes and offset ends at 10, while a length of 5 throws.
		/// </summary>
		public static RequestGetGuildDetail ReadRequestGetGuildDetail (byte[] data, ref int offset)
		{
			// ToInt32 throws on its own if fewer than four bytes remain from offset, so a
			// truncated buffer fails here before the range check runs.
			int length = BitConverter.ToInt32 (data, offset);
			// offset is advanced before the check, so when the check throws, the caller's offset
			// already points past the prefix.
			offset = offset + 4;
			RequestGetGuildDetail value = new RequestGetGuildDetail ();
			// Comparing against data.Length - offset, instead of computing offset + length, keeps
			// a huge prefix from overflowing int. Negative prefixes are rejected as well. Because
			// ToInt32 succeeded, data.Length - offset is at least zero here.
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			// A separate array sized to the payload lets DeserializeMessage parse from index zero
			// without knowing where the message sat in the larger buffer. A length of zero gives
			// an empty array.
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			// The offset moves past the whole payload before parsing, so the next read starts at
			// the right place whatever DeserializeMessage itself consumes.
			offset = offset + length;
			// The object fills itself from the copied bytes. Any exception from parsing propagates
			// after offset has already moved past the payload.
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads a count and then that many requests back to back. Example: count 2 with payloads
		/// of 3 and 5 bytes consumes 4 + (4 + 3) + (4 + 5) = 20 bytes, so offset ends 20 past its
		/// start.
		/// </summary>
		public static List <RequestGetGuildDetail> ReadListRequestGetGuildDetail (byte[] data, ref int offset)
		{
			List <RequestGetGuildDetail> value = new List <RequestGetGuildDetail> ();
			// The count gets no range check here. A negative count makes the loop run zero times
			// and returns an empty list, while an oversized count fails inside the item reader
			// once the bytes run out.
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			// Each pass relies on the previous read leaving offset exactly at the next length
			// prefix.
			for (int i = 0; i < lengthList; i++) {
				RequestGetGuildDetail newListItem = ReadRequestGetGuildDetail (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Serializes the tag-based request through its own SerializeMessage and writes the result
		/// with WriteByteArray. The reader below expects a four-byte length followed by that many
		/// bytes, so what is written here must follow that layout.
		/// </summary>
		public static void WriteRequestGetGuildDetailByTag (ref byte[] data, ref int offset, RequestGetGuildDetailByTag value)
		{
			// A null value throws NullReferenceException on this call, before anything is written
			// for it.
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Same count-then-elements layout as the other list writers. If an element is null, the
		/// throw happens after the count and the earlier elements are already in data.
		/// </summary>
		public static void WriteListRequestGetGuildDetailByTag (ref byte[] data, ref int offset, List <RequestGetGuildDetailByTag> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(RequestGetGuildDetailByTag value in values)
			{
				WriteRequestGetGuildDetailByTag (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Same length-prefix read as the guild-detail request. The new object is created before
		/// the bounds check, so a bad prefix simply discards it.
		/// </summary>
		public static RequestGetGuildDetailByTag ReadRequestGetGuildDetailByTag (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			RequestGetGuildDetailByTag value = new RequestGetGuildDetailByTag ();
			// Example: with offset 0 and data.Length 8, offset becomes 4 after the prefix, so
			// lengths 0 through 4 pass and 5 or -1 throw.
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Rebuilds the tag-request list in written order. The returned list is always new, even
		/// for a count of zero.
		/// </summary>
		public static List <RequestGetGuildDetailByTag> ReadListRequestGetGuildDetailByTag (byte[] data, ref int offset)
		{
			List <RequestGetGuildDetailByTag> value = new List <RequestGetGuildDetailByTag> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				RequestGetGuildDetailByTag newListItem = ReadRequestGetGuildDetailByTag (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Each member entry is written as its own serialized block, so a member list is just a
		/// count followed by these blocks.
		/// </summary>
		public static void WriteGuildMemberEntry (ref byte[] data, ref int offset, GuildMemberEntry value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// The member list's count is taken from values.Count before any entry is written. The
		/// reader trusts that number to know how many blocks follow.
		/// </summary>
		public static void WriteListGuildMemberEntry (ref byte[] data, ref int offset, List <GuildMemberEntry> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(GuildMemberEntry value in values)
			{
				WriteGuildMemberEntry (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one member entry. The bytes given to DeserializeMessage are a copy, so anything
		/// the entry does to that array leaves data untouched.
		/// </summary>
		public static GuildMemberEntry ReadGuildMemberEntry (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			GuildMemberEntry value = new GuildMemberEntry ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads entries until the count is reached. If the buffer ends partway, the exception
		/// leaves offset inside the list and the partly built list is not returned.
		/// </summary>
		public static List <GuildMemberEntry> ReadListGuildMemberEntry (byte[] data, ref int offset)
		{
			List <GuildMemberEntry> value = new List <GuildMemberEntry> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				GuildMemberEntry newListItem = ReadGuildMemberEntry (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames a guild detail the same way as the smaller messages. Its size comes only from
		/// what SerializeMessage returns, and the reader learns it only from the prefix.
		/// </summary>
		public static void WriteGuildDetail (ref byte[] data, ref int offset, GuildDetail value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// An empty guild-detail list still writes its four-byte count of zero, so the reader can
		/// tell an empty list from the next field.
		/// </summary>
		public static void WriteListGuildDetail (ref byte[] data, ref int offset, List <GuildDetail> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(GuildDetail value in values)
			{
				WriteGuildDetail (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one guild detail. Because the payload is sliced out by its prefix, bytes left
		/// unread by DeserializeMessage inside that slice do not shift the outer offset.
		/// </summary>
		public static GuildDetail ReadGuildDetail (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			GuildDetail value = new GuildDetail ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			// Copies exactly length bytes from the current offset. The earlier check guarantees
			// the source range lies inside data.
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Example: count 1 with a 10-byte payload consumes 4 + 4 + 10 = 18 bytes.
		/// </summary>
		public static List <GuildDetail> ReadListGuildDetail (byte[] data, ref int offset)
		{
			List <GuildDetail> value = new List <GuildDetail> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				GuildDetail newListItem = ReadGuildDetail (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Writes a guild-detail response as one length-framed block, so a receiver can skip or
		/// extract it without understanding its fields.
		/// </summary>
		public static void WriteResponseGetGuildDetail (ref byte[] data, ref int offset, ResponseGetGuildDetail value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Response lists use the same four-byte count header as every other list in this class.
		/// </summary>
		public static void WriteListResponseGetGuildDetail (ref byte[] data, ref int offset, List <ResponseGetGuildDetail> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(ResponseGetGuildDetail value in values)
			{
				WriteResponseGetGuildDetail (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one guild-detail response. A prefix of zero is allowed and hands
		/// DeserializeMessage an empty array.
		/// </summary>
		public static ResponseGetGuildDetail ReadResponseGetGuildDetail (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			ResponseGetGuildDetail value = new ResponseGetGuildDetail ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// A count of 0 consumes only the four prefix bytes and returns an empty list.
		/// </summary>
		public static List <ResponseGetGuildDetail> ReadListResponseGetGuildDetail (byte[] data, ref int offset)
		{
			List <ResponseGetGuildDetail> value = new List <ResponseGetGuildDetail> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				ResponseGetGuildDetail newListItem = ReadResponseGetGuildDetail (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// The player-stats dictionary is written as one opaque block. Whatever structure it holds
		/// is encoded by its own SerializeMessage, and this method only frames it.
		/// </summary>
		public static void WritePlayerStatsDocumentDictionary (ref byte[] data, ref int offset, PlayerStatsDocumentDictionary value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes the count followed by each dictionary block in list order.
		/// </summary>
		public static void WriteListPlayerStatsDocumentDictionary (ref byte[] data, ref int offset, List <PlayerStatsDocumentDictionary> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(PlayerStatsDocumentDictionary value in values)
			{
				WritePlayerStatsDocumentDictionary (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one player-stats dictionary from its length-prefixed slice and leaves offset just
		/// past it.
		/// </summary>
		public static PlayerStatsDocumentDictionary ReadPlayerStatsDocumentDictionary (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			PlayerStatsDocumentDictionary value = new PlayerStatsDocumentDictionary ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Rebuilds a list of player-stats dictionaries. Each element is read with its own bounds
		/// check, so a bad prefix partway through stops the whole list.
		/// </summary>
		public static List <PlayerStatsDocumentDictionary> ReadListPlayerStatsDocumentDictionary (byte[] data, ref int offset)
		{
			List <PlayerStatsDocumentDictionary> value = new List <PlayerStatsDocumentDictionary> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				PlayerStatsDocumentDictionary newListItem = ReadPlayerStatsDocumentDictionary (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Writes an account player profile as a length-framed serialized block.
		/// </summary>
		public static void WriteAccountPlayerProfile (ref byte[] data, ref int offset, AccountPlayerProfile value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// The profile list is written as a count followed by each profile in order. Growing data
		/// for the count happens before any profile is serialized.
		/// </summary>
		public static void WriteListAccountPlayerProfile (ref byte[] data, ref int offset, List <AccountPlayerProfile> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(AccountPlayerProfile value in values)
			{
				WriteAccountPlayerProfile (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one account profile. The payload bounds are checked against the space left after
		/// the prefix, not against the whole array.
		/// </summary>
		public static AccountPlayerProfile ReadAccountPlayerProfile (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			AccountPlayerProfile value = new AccountPlayerProfile ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads profiles back in the order they were written and advances offset past the last
		/// one.
		/// </summary>
		public static List <AccountPlayerProfile> ReadListAccountPlayerProfile (byte[] data, ref int offset)
		{
			List <AccountPlayerProfile> value = new List <AccountPlayerProfile> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				AccountPlayerProfile newListItem = ReadAccountPlayerProfile (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames a player-profile request through its SerializeMessage.
		/// </summary>
		public static void WriteRequestGetPlayerProfile (ref byte[] data, ref int offset, RequestGetPlayerProfile value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes a request list as its count plus each framed request.
		/// </summary>
		public static void WriteListRequestGetPlayerProfile (ref byte[] data, ref int offset, List <RequestGetPlayerProfile> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(RequestGetPlayerProfile value in values)
			{
				WriteRequestGetPlayerProfile (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one player-profile request. Example: with data.Length 12 and offset 4, the prefix
		/// ends at 8, so lengths up to 4 pass.
		/// </summary>
		public static RequestGetPlayerProfile ReadRequestGetPlayerProfile (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			RequestGetPlayerProfile value = new RequestGetPlayerProfile ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Each request in the list is read with the same ref offset, so the list reader needs no
		/// offset arithmetic of its own.
		/// </summary>
		public static List <RequestGetPlayerProfile> ReadListRequestGetPlayerProfile (byte[] data, ref int offset)
		{
			List <RequestGetPlayerProfile> value = new List <RequestGetPlayerProfile> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				RequestGetPlayerProfile newListItem = ReadRequestGetPlayerProfile (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames a player-profile response block.
		/// </summary>
		public static void WriteResponseGetPlayerProfile (ref byte[] data, ref int offset, ResponseGetPlayerProfile value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// The response list writer relies on each element's writer to move offset past that
		/// element before the next one starts.
		/// </summary>
		public static void WriteListResponseGetPlayerProfile (ref byte[] data, ref int offset, List <ResponseGetPlayerProfile> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(ResponseGetPlayerProfile value in values)
			{
				WriteResponseGetPlayerProfile (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one player-profile response. The created instance is returned only after
		/// DeserializeMessage returns.
		/// </summary>
		public static ResponseGetPlayerProfile ReadResponseGetPlayerProfile (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			ResponseGetPlayerProfile value = new ResponseGetPlayerProfile ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads a count and then that many profile responses.
		/// </summary>
		public static List <ResponseGetPlayerProfile> ReadListResponseGetPlayerProfile (byte[] data, ref int offset)
		{
			List <ResponseGetPlayerProfile> value = new List <ResponseGetPlayerProfile> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				ResponseGetPlayerProfile newListItem = ReadResponseGetPlayerProfile (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Writes guild join requirements as a self-describing block sized by its own serializer.
		/// </summary>
		public static void WriteGuildJoinRequirements (ref byte[] data, ref int offset, GuildJoinRequirements value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes the join-requirements list. A list of one element takes 4 count bytes plus that
		/// element's framed block.
		/// </summary>
		public static void WriteListGuildJoinRequirements (ref byte[] data, ref int offset, List <GuildJoinRequirements> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(GuildJoinRequirements value in values)
			{
				WriteGuildJoinRequirements (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one join-requirements block. A truncated prefix fails in ToInt32, and a truncated
		/// payload fails at the range check.
		/// </summary>
		public static GuildJoinRequirements ReadGuildJoinRequirements (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			GuildJoinRequirements value = new GuildJoinRequirements ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Rebuilds the join-requirements list in written order.
		/// </summary>
		public static List <GuildJoinRequirements> ReadListGuildJoinRequirements (byte[] data, ref int offset)
		{
			List <GuildJoinRequirements> value = new List <GuildJoinRequirements> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				GuildJoinRequirements newListItem = ReadGuildJoinRequirements (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames a set-MOTD request.
		/// </summary>
		public static void WriteRequestSetGuildMOTD (ref byte[] data, ref int offset, RequestSetGuildMOTD value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes the set-MOTD request list as a count plus each framed request.
		/// </summary>
		public static void WriteListRequestSetGuildMOTD (ref byte[] data, ref int offset, List <RequestSetGuildMOTD> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(RequestSetGuildMOTD value in values)
			{
				WriteRequestSetGuildMOTD (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one set-MOTD request from a freshly copied slice.
		/// </summary>
		public static RequestSetGuildMOTD ReadRequestSetGuildMOTD (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			RequestSetGuildMOTD value = new RequestSetGuildMOTD ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads set-MOTD requests until the count is reached.
		/// </summary>
		public static List <RequestSetGuildMOTD> ReadListRequestSetGuildMOTD (byte[] data, ref int offset)
		{
			List <RequestSetGuildMOTD> value = new List <RequestSetGuildMOTD> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				RequestSetGuildMOTD newListItem = ReadRequestSetGuildMOTD (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames a set-MOTD response.
		/// </summary>
		public static void WriteResponseSetGuildMOTD (ref byte[] data, ref int offset, ResponseSetGuildMOTD value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes the set-MOTD response list with the shared count header.
		/// </summary>
		public static void WriteListResponseSetGuildMOTD (ref byte[] data, ref int offset, List <ResponseSetGuildMOTD> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(ResponseSetGuildMOTD value in values)
			{
				WriteResponseSetGuildMOTD (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one set-MOTD response and moves offset past its payload.
		/// </summary>
		public static ResponseSetGuildMOTD ReadResponseSetGuildMOTD (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			ResponseSetGuildMOTD value = new ResponseSetGuildMOTD ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads the set-MOTD response list. An oversized count stops with an exception once the
		/// buffer is used up.
		/// </summary>
		public static List <ResponseSetGuildMOTD> ReadListResponseSetGuildMOTD (byte[] data, ref int offset)
		{
			List <ResponseSetGuildMOTD> value = new List <ResponseSetGuildMOTD> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				ResponseSetGuildMOTD newListItem = ReadResponseSetGuildMOTD (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames a set-description request.
		/// </summary>
		public static void WriteRequestSetGuildDescription (ref byte[] data, ref int offset, RequestSetGuildDescription value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes a list of description requests, count first.
		/// </summary>
		public static void WriteListRequestSetGuildDescription (ref byte[] data, ref int offset, List <RequestSetGuildDescription> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(RequestSetGuildDescription value in values)
			{
				WriteRequestSetGuildDescription (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one description request. A length beyond the remaining bytes throws
		/// ArgumentOutOfRangeException naming data.
		/// </summary>
		public static RequestSetGuildDescription ReadRequestSetGuildDescription (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			RequestSetGuildDescription value = new RequestSetGuildDescription ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads the description-request list one element at a time.
		/// </summary>
		public static List <RequestSetGuildDescription> ReadListRequestSetGuildDescription (byte[] data, ref int offset)
		{
			List <RequestSetGuildDescription> value = new List <RequestSetGuildDescription> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				RequestSetGuildDescription newListItem = ReadRequestSetGuildDescription (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames a set-description response.
		/// </summary>
		public static void WriteResponseSetGuildDescription (ref byte[] data, ref int offset, ResponseSetGuildDescription value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes the description-response list, count first.
		/// </summary>
		public static void WriteListResponseSetGuildDescription (ref byte[] data, ref int offset, List <ResponseSetGuildDescription> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(ResponseSetGuildDescription value in values)
			{
				WriteResponseSetGuildDescription (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one description response from its slice.
		/// </summary>
		public static ResponseSetGuildDescription ReadResponseSetGuildDescription (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			ResponseSetGuildDescription value = new ResponseSetGuildDescription ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads description responses in written order.
		/// </summary>
		public static List <ResponseSetGuildDescription> ReadListResponseSetGuildDescription (byte[] data, ref int offset)
		{
			List <ResponseSetGuildDescription> value = new List <ResponseSetGuildDescription> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				ResponseSetGuildDescription newListItem = ReadResponseSetGuildDescription (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames a push-MOTD request.
		/// </summary>
		public static void WriteRequestPushGuildMOTD (ref byte[] data, ref int offset, RequestPushGuildMOTD value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes push-MOTD requests with a leading four-byte count.
		/// </summary>
		public static void WriteListRequestPushGuildMOTD (ref byte[] data, ref int offset, List <RequestPushGuildMOTD> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(RequestPushGuildMOTD value in values)
			{
				WriteRequestPushGuildMOTD (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one push-MOTD request.
		/// </summary>
		public static RequestPushGuildMOTD ReadRequestPushGuildMOTD (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			RequestPushGuildMOTD value = new RequestPushGuildMOTD ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads the push-MOTD request list.
		/// </summary>
		public static List <RequestPushGuildMOTD> ReadListRequestPushGuildMOTD (byte[] data, ref int offset)
		{
			List <RequestPushGuildMOTD> value = new List <RequestPushGuildMOTD> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				RequestPushGuildMOTD newListItem = ReadRequestPushGuildMOTD (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames a pushed MOTD notice.
		/// </summary>
		public static void WritePushGuildMOTD (ref byte[] data, ref int offset, PushGuildMOTD value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes a list of MOTD notices, count first.
		/// </summary>
		public static void WriteListPushGuildMOTD (ref byte[] data, ref int offset, List <PushGuildMOTD> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(PushGuildMOTD value in values)
			{
				WritePushGuildMOTD (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one MOTD notice and leaves offset at the following prefix.
		/// </summary>
		public static PushGuildMOTD ReadPushGuildMOTD (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			PushGuildMOTD value = new PushGuildMOTD ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads the MOTD notice list in order.
		/// </summary>
		public static List <PushGuildMOTD> ReadListPushGuildMOTD (byte[] data, ref int offset)
		{
			List <PushGuildMOTD> value = new List <PushGuildMOTD> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				PushGuildMOTD newListItem = ReadPushGuildMOTD (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames an application-rejected notice.
		/// </summary>
		public static void WritePushGuildApplicationRejected (ref byte[] data, ref int offset, PushGuildApplicationRejected value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes rejected notices with the shared count header.
		/// </summary>
		public static void WriteListPushGuildApplicationRejected (ref byte[] data, ref int offset, List <PushGuildApplicationRejected> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(PushGuildApplicationRejected value in values)
			{
				WritePushGuildApplicationRejected (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one application-rejected notice from its length-checked slice.
		/// </summary>
		public static PushGuildApplicationRejected ReadPushGuildApplicationRejected (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			PushGuildApplicationRejected value = new PushGuildApplicationRejected ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads the rejected-notice list. Each element's prefix is checked on its own.
		/// </summary>
		public static List <PushGuildApplicationRejected> ReadListPushGuildApplicationRejected (byte[] data, ref int offset)
		{
			List <PushGuildApplicationRejected> value = new List <PushGuildApplicationRejected> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				PushGuildApplicationRejected newListItem = ReadPushGuildApplicationRejected (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames an application-cancelled notice.
		/// </summary>
		public static void WritePushGuildApplicationCancelled (ref byte[] data, ref int offset, PushGuildApplicationCancelled value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes cancelled notices, count first, in list order.
		/// </summary>
		public static void WriteListPushGuildApplicationCancelled (ref byte[] data, ref int offset, List <PushGuildApplicationCancelled> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(PushGuildApplicationCancelled value in values)
			{
				WritePushGuildApplicationCancelled (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one application-cancelled notice.
		/// </summary>
		public static PushGuildApplicationCancelled ReadPushGuildApplicationCancelled (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			PushGuildApplicationCancelled value = new PushGuildApplicationCancelled ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
		/// <summary>
		/// Reads the cancelled-notice list back in written order.
		/// </summary>
		public static List <PushGuildApplicationCancelled> ReadListPushGuildApplicationCancelled (byte[] data, ref int offset)
		{
			List <PushGuildApplicationCancelled> value = new List <PushGuildApplicationCancelled> ();
			int lengthList = BitConverter.ToInt32 (data,offset);
			offset = offset + 4;
			for (int i = 0; i < lengthList; i++) {
				PushGuildApplicationCancelled newListItem = ReadPushGuildApplicationCancelled (data, ref offset);
				value.Add (newListItem);
			}
			return value;
		}
		/// <summary>
		/// Frames an application-added notice through its own serializer.
		/// </summary>
		public static void WritePushGuildApplicationAdded (ref byte[] data, ref int offset, PushGuildApplicationAdded value)
		{
			byte[] valueByteArray = value.SerializeMessage ();
			WriteByteArray (ref data, ref offset, valueByteArray);
		}
		/// <summary>
		/// Writes added notices as a count followed by each framed notice.
		/// </summary>
		public static void WriteListPushGuildApplicationAdded (ref byte[] data, ref int offset, List <PushGuildApplicationAdded> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, 4);
			Array.Copy (BitConverter.GetBytes (values.Count), 0, data, offset, 4);
			offset = offset + 4;
			foreach(PushGuildApplicationAdded value in values)
			{
				WritePushGuildApplicationAdded (ref data, ref offset, value);
			}
		}
		/// <summary>
		/// Reads one application-added notice. As with every reader here, offset ends exactly 4 +
		/// length past where it started.
		/// </summary>
		public static PushGuildApplicationAdded ReadPushGuildApplicationAdded (byte[] data, ref int offset)
		{
			int length = BitConverter.ToInt32 (data, offset);
			offset = offset + 4;
			PushGuildApplicationAdded value = new PushGuildApplicationAdded ();
			if (length < 0 || length > data.Length - offset) {
				throw new ArgumentOutOfRangeException ("data");
			}
			byte[] valueByteArray = new byte[length];
			Array.Copy (data, offset, valueByteArray, 0, length);
			offset = offset + length;
			value.DeserializeMessage (valueByteArray);
			return value;
		}
	}
}
