/*
 * Converts lobby, map, match-statistics, chat and matchmaking messages to and from a byte buffer,
 * tracking the position through an offset the caller owns. Each single-item writer asks the
 * message for its serialized bytes and hands them to WriteByteArray. Each list writer first stores
 * the element count as a 4-byte int and then writes the elements in list order. Each single-item
 * reader takes a 4-byte length, checks it with CheckMessageLength, copies that slice into a new
 * array and has a fresh message instance deserialize it. Reads and writes both advance offset past
 * every byte they touch, so read calls must follow the order the bytes were written in.
 */
namespace NetworkProtocols
{
	public static partial class ArrayManager
	{
		/// <summary>
		/// Reads one length-prefixed RequestApplyLeaverPenalty at offset and leaves offset on the
		/// first byte after it. For a prefix of 10 at offset 0, the payload is bytes 4 through 13
		/// and offset ends at 14.
		/// </summary>
		public static NetworkProtocols.RequestApplyLeaverPenalty ReadRequestApplyLeaverPenalty (byte [] data, ref int offset)
		{
			// BitConverter reads the prefix in the host's byte order, so the writer and the reader
			// must share endianness. If fewer than four bytes remain at offset, this call throws
			// before any length check runs.
			int length = System.BitConverter.ToInt32 (data, offset);
			// offset moves past the prefix before the length is validated. If CheckMessageLength
			// throws, the caller's offset already points just past the prefix.
			offset += sizeof (int);

			NetworkProtocols.RequestApplyLeaverPenalty value = new NetworkProtocols.RequestApplyLeaverPenalty();

			// Rejects a negative length or one that reaches past the end of data. A length of 0
			// passes and gives DeserializeMessage an empty array.
			CheckMessageLength (data, offset, length);
			// The payload gets its own array because DeserializeMessage takes a whole array, not a
			// slice of data.
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			// offset moves by the declared length however many bytes DeserializeMessage actually
			// uses, which keeps the next read lined up on the next prefix.
			offset += length;

			// An exception from DeserializeMessage reaches the caller after offset has already
			// moved past the whole payload.
			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a 4-byte count followed by that many length-prefixed entries. A buffer holding
		/// count 2, then entries with 3 and 5 payload bytes, advances offset by 4 + 7 + 9 = 20.
		/// </summary>
		public static System.Collections.Generic.List<NetworkProtocols.RequestApplyLeaverPenalty> ReadListRequestApplyLeaverPenalty (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<RequestApplyLeaverPenalty> result = new System.Collections.Generic.List<RequestApplyLeaverPenalty>();
			// The count is not range-checked. Zero or a negative value returns an empty list,
			// while a count larger than the entries present fails inside a later single-item read.
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			// Every iteration shares the same ref offset, so the entries must lie back to back
			// with nothing between them.
			for (int i = 0; i < count; i++)
			{
				NetworkProtocols.RequestApplyLeaverPenalty value = ReadRequestApplyLeaverPenalty (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteResponseLobbyRequest (ref byte [] data, ref int offset, ResponseLobbyRequest value)
		{
			// The whole response is serialized before anything is placed in data.
			// ReadResponseLobbyRequest expects these bytes to sit behind a 4-byte length.
			byte [] tmpBuffer = value.SerializeMessage();
			// data is passed by ref, so after this call the caller's variable may refer to a
			// different array than before. Copies of the old reference taken earlier may be stale.
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes the element count and then each response in list order. An empty list produces
		/// only the count 0, which ReadListResponseLobbyRequest turns back into an empty list.
		/// </summary>
		public static void WriteListResponseLobbyRequest (ref byte [] data, ref int offset, System.Collections.Generic.List<ResponseLobbyRequest> values)
		{
			// Room for the count is ensured before the raw copy, because Array.Copy throws instead
			// of growing data.
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			// GetBytes uses the host byte order, matching the BitConverter.ToInt32 the list
			// readers use. A null values list throws here, after data may already have been
			// enlarged.
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			// offset must step past the count before the first element is written, or that element
			// would overwrite the count. Starting at offset 0, the count fills bytes 0 to 3 and
			// the first response starts at 4.
			offset += sizeof (int);
			foreach (ResponseLobbyRequest v in values)
			{
				WriteResponseLobbyRequest (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Follows the same order as the other readers: prefix, bounds check, copy, advance,
		/// deserialize. With data.Length 20 and offset 8 after the prefix, a length of 12 passes
		/// and 13 throws ArgumentOutOfRangeException.
		/// </summary>
		public static ResponseLobbyRequest ReadResponseLobbyRequest (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			// A new instance is created for every read, so each returned response is a separate
			// object from earlier results.
			ResponseLobbyRequest value = new ResponseLobbyRequest();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			// After this line offset sits exactly at the next prefix or at the end of data when
			// this was the last item.
			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Returns a new list holding the responses in the order they appear in data.
		/// </summary>
		public static System.Collections.Generic.List<ResponseLobbyRequest> ReadListResponseLobbyRequest (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<ResponseLobbyRequest> result = new System.Collections.Generic.List<ResponseLobbyRequest>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				// A failing item read throws out of the loop, and the entries already read are
				// discarded with the local list.
				ResponseLobbyRequest value = ReadResponseLobbyRequest (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteLobbyListEntry (ref byte [] data, ref int offset, LobbyListEntry value)
		{
			// The entry serializes itself, and this method only places the resulting bytes at
			// offset through WriteByteArray.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes the entry count and then each entry in list order. Entries are not deduplicated,
		/// so a repeated entry is written, and later read back, once per occurrence.
		/// </summary>
		public static void WriteListLobbyListEntry (ref byte [] data, ref int offset, System.Collections.Generic.List<LobbyListEntry> values)
		{
			// The count goes straight into data with Array.Copy, so the space must exist before
			// the copy.
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (LobbyListEntry v in values)
			{
				WriteLobbyListEntry (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one LobbyListEntry. A prefix holding -1 is rejected by CheckMessageLength rather
		/// than allocating an array of negative size.
		/// </summary>
		public static LobbyListEntry ReadLobbyListEntry (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			LobbyListEntry value = new LobbyListEntry();

			// The check runs before the allocation below, so a corrupt prefix cannot request an
			// array larger than the bytes actually left.
			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a list of entries written by WriteListLobbyListEntry. The count and the entries
		/// must come from the same buffer position that writer started at.
		/// </summary>
		public static System.Collections.Generic.List<LobbyListEntry> ReadListLobbyListEntry (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<LobbyListEntry> result = new System.Collections.Generic.List<LobbyListEntry>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				// Each entry read moves offset by 4 plus that entry's payload length, so entries
				// of different sizes are handled without a fixed stride.
				LobbyListEntry value = ReadLobbyListEntry (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteDataLobbyList (ref byte [] data, ref int offset, DataLobbyList value)
		{
			// The whole DataLobbyList, including whatever it holds internally, is treated here as
			// one opaque byte block.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes several DataLobbyList messages. Three lists starting at offset 10 put the count
		/// in bytes 10 to 13, and the first message begins at 14.
		/// </summary>
		public static void WriteListDataLobbyList (ref byte [] data, ref int offset, System.Collections.Generic.List<DataLobbyList> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (DataLobbyList v in values)
			{
				WriteDataLobbyList (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one DataLobbyList. Its inner structure is restored only by DeserializeMessage;
		/// this method handles just the outer length and the slice.
		/// </summary>
		public static DataLobbyList ReadDataLobbyList (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			DataLobbyList value = new DataLobbyList();

			// data.Length - offset is the number of bytes left after the prefix, and length may
			// not exceed it.
			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// A count of 0 returns an empty list without touching any bytes beyond the count itself.
		/// </summary>
		public static System.Collections.Generic.List<DataLobbyList> ReadListDataLobbyList (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<DataLobbyList> result = new System.Collections.Generic.List<DataLobbyList>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				DataLobbyList value = ReadDataLobbyList (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteDataLobbyDetail (ref byte [] data, ref int offset, DataLobbyDetail value)
		{
			// Serializes the detail message and places it at offset, moving offset past the
			// written bytes.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count followed by each DataLobbyDetail. The list is only read, so the caller's
		/// list is left as it was.
		/// </summary>
		public static void WriteListDataLobbyDetail (ref byte [] data, ref int offset, System.Collections.Generic.List<DataLobbyDetail> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (DataLobbyDetail v in values)
			{
				WriteDataLobbyDetail (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one DataLobbyDetail. On success offset has advanced by exactly 4 plus the declared
		/// length.
		/// </summary>
		public static DataLobbyDetail ReadDataLobbyDetail (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			DataLobbyDetail value = new DataLobbyDetail();

			// Throws ArgumentOutOfRangeException naming "length" when the payload would run past
			// data.
			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of details. The count is read from the current offset, so the
		/// caller must already have consumed everything written before it.
		/// </summary>
		public static System.Collections.Generic.List<DataLobbyDetail> ReadListDataLobbyDetail (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<DataLobbyDetail> result = new System.Collections.Generic.List<DataLobbyDetail>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				DataLobbyDetail value = ReadDataLobbyDetail (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteGameMapList (ref byte [] data, ref int offset, GameMapList value)
		{
			// The map list serializes itself, and this method only places the bytes at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each GameMapList in list order. The order of the list is the
		/// order the reader rebuilds.
		/// </summary>
		public static void WriteListGameMapList (ref byte [] data, ref int offset, System.Collections.Generic.List<GameMapList> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (GameMapList v in values)
			{
				WriteGameMapList (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one GameMapList. A length of 0 still produces an instance, filled by
		/// DeserializeMessage from an empty array.
		/// </summary>
		public static GameMapList ReadGameMapList (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			GameMapList value = new GameMapList();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Each element is read with ReadGameMapList, so each element needs its own length prefix
		/// in data.
		/// </summary>
		public static System.Collections.Generic.List<GameMapList> ReadListGameMapList (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<GameMapList> result = new System.Collections.Generic.List<GameMapList>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				GameMapList value = ReadGameMapList (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteGameMap (ref byte [] data, ref int offset, GameMap value)
		{
			// Writes one GameMap. A null value throws at SerializeMessage before data or offset
			// change.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes several maps. The count reflects values.Count at the time of the call, so the
		/// list must not change while the loop runs, or the foreach throws.
		/// </summary>
		public static void WriteListGameMap (ref byte [] data, ref int offset, System.Collections.Generic.List<GameMap> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (GameMap v in values)
			{
				WriteGameMap (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one GameMap and advances offset past its prefix and payload.
		/// </summary>
		public static GameMap ReadGameMap (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			GameMap value = new GameMap();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of maps. A count of 2 followed by a single map fails on the second
		/// read, and the partial result is lost.
		/// </summary>
		public static System.Collections.Generic.List<GameMap> ReadListGameMap (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<GameMap> result = new System.Collections.Generic.List<GameMap>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				GameMap value = ReadGameMap (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteDataLobbyEvent (ref byte [] data, ref int offset, DataLobbyEvent value)
		{
			// Serializes one lobby event and places its bytes at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes the event count and then each event in list order, so the reader gets the events
		/// back in the same sequence.
		/// </summary>
		public static void WriteListDataLobbyEvent (ref byte [] data, ref int offset, System.Collections.Generic.List<DataLobbyEvent> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (DataLobbyEvent v in values)
			{
				WriteDataLobbyEvent (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one DataLobbyEvent. If the prefix lies in the last three bytes of data,
		/// BitConverter throws before CheckMessageLength is reached.
		/// </summary>
		public static DataLobbyEvent ReadDataLobbyEvent (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			DataLobbyEvent value = new DataLobbyEvent();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Rebuilds the events in the order they were written.
		/// </summary>
		public static System.Collections.Generic.List<DataLobbyEvent> ReadListDataLobbyEvent (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<DataLobbyEvent> result = new System.Collections.Generic.List<DataLobbyEvent>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				DataLobbyEvent value = ReadDataLobbyEvent (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteDataStartGame (ref byte [] data, ref int offset, DataStartGame value)
		{
			// Serializes one start-game message and places its bytes at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each DataStartGame. A list of one still carries the 4-byte
		/// count.
		/// </summary>
		public static void WriteListDataStartGame (ref byte [] data, ref int offset, System.Collections.Generic.List<DataStartGame> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (DataStartGame v in values)
			{
				WriteDataStartGame (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one DataStartGame and advances offset past its prefix and payload.
		/// </summary>
		public static DataStartGame ReadDataStartGame (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			DataStartGame value = new DataStartGame();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of start-game messages.
		/// </summary>
		public static System.Collections.Generic.List<DataStartGame> ReadListDataStartGame (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<DataStartGame> result = new System.Collections.Generic.List<DataStartGame>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				DataStartGame value = ReadDataStartGame (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteDataTeamStats (ref byte [] data, ref int offset, DataTeamStats value)
		{
			// Serializes one team statistics block and places its bytes at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each team's statistics in list order. With two teams, the reader
		/// returns them at index 0 and 1 in the same order.
		/// </summary>
		public static void WriteListDataTeamStats (ref byte [] data, ref int offset, System.Collections.Generic.List<DataTeamStats> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (DataTeamStats v in values)
			{
				WriteDataTeamStats (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one DataTeamStats. A length larger than the bytes left throws before any array is
		/// allocated.
		/// </summary>
		public static DataTeamStats ReadDataTeamStats (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			DataTeamStats value = new DataTeamStats();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of team statistics.
		/// </summary>
		public static System.Collections.Generic.List<DataTeamStats> ReadListDataTeamStats (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<DataTeamStats> result = new System.Collections.Generic.List<DataTeamStats>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				DataTeamStats value = ReadDataTeamStats (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteDataPlayerStats (ref byte [] data, ref int offset, DataPlayerStats value)
		{
			// Serializes one player's statistics and places them at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each DataPlayerStats. The byte size per player depends only on
		/// what SerializeMessage returns for that player.
		/// </summary>
		public static void WriteListDataPlayerStats (ref byte [] data, ref int offset, System.Collections.Generic.List<DataPlayerStats> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (DataPlayerStats v in values)
			{
				WriteDataPlayerStats (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one DataPlayerStats and moves offset past it.
		/// </summary>
		public static DataPlayerStats ReadDataPlayerStats (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			DataPlayerStats value = new DataPlayerStats();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of player statistics.
		/// </summary>
		public static System.Collections.Generic.List<DataPlayerStats> ReadListDataPlayerStats (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<DataPlayerStats> result = new System.Collections.Generic.List<DataPlayerStats>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				DataPlayerStats value = ReadDataPlayerStats (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteDataLobbyChat (ref byte [] data, ref int offset, DataLobbyChat value)
		{
			// Serializes one chat message and places it at offset; the chat content is handled
			// entirely by SerializeMessage.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes the chat count and then each chat message in list order.
		/// </summary>
		public static void WriteListDataLobbyChat (ref byte [] data, ref int offset, System.Collections.Generic.List<DataLobbyChat> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (DataLobbyChat v in values)
			{
				WriteDataLobbyChat (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one DataLobbyChat. Because the payload is a separate copy, later changes to data
		/// do not reach the returned message through this method.
		/// </summary>
		public static DataLobbyChat ReadDataLobbyChat (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			DataLobbyChat value = new DataLobbyChat();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of chat messages.
		/// </summary>
		public static System.Collections.Generic.List<DataLobbyChat> ReadListDataLobbyChat (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<DataLobbyChat> result = new System.Collections.Generic.List<DataLobbyChat>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				DataLobbyChat value = ReadDataLobbyChat (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteMatchmakingStarted (ref byte [] data, ref int offset, MatchmakingStarted value)
		{
			// Serializes a MatchmakingStarted message and places it at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each MatchmakingStarted message.
		/// </summary>
		public static void WriteListMatchmakingStarted (ref byte [] data, ref int offset, System.Collections.Generic.List<MatchmakingStarted> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (MatchmakingStarted v in values)
			{
				WriteMatchmakingStarted (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one MatchmakingStarted and advances offset past it.
		/// </summary>
		public static MatchmakingStarted ReadMatchmakingStarted (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			MatchmakingStarted value = new MatchmakingStarted();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of MatchmakingStarted messages.
		/// </summary>
		public static System.Collections.Generic.List<MatchmakingStarted> ReadListMatchmakingStarted (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<MatchmakingStarted> result = new System.Collections.Generic.List<MatchmakingStarted>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				MatchmakingStarted value = ReadMatchmakingStarted (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteMatchmakingGamePlayer (ref byte [] data, ref int offset, MatchmakingGamePlayer value)
		{
			// Serializes one matchmaking player entry and places it at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each player entry. Starting at offset 0 with three players, the
		/// first player begins at byte 4.
		/// </summary>
		public static void WriteListMatchmakingGamePlayer (ref byte [] data, ref int offset, System.Collections.Generic.List<MatchmakingGamePlayer> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (MatchmakingGamePlayer v in values)
			{
				WriteMatchmakingGamePlayer (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one MatchmakingGamePlayer and advances offset past its prefix and payload.
		/// </summary>
		public static MatchmakingGamePlayer ReadMatchmakingGamePlayer (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			MatchmakingGamePlayer value = new MatchmakingGamePlayer();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of players in the order they were written.
		/// </summary>
		public static System.Collections.Generic.List<MatchmakingGamePlayer> ReadListMatchmakingGamePlayer (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<MatchmakingGamePlayer> result = new System.Collections.Generic.List<MatchmakingGamePlayer>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				MatchmakingGamePlayer value = ReadMatchmakingGamePlayer (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WritePushMatchmakingGameFound (ref byte [] data, ref int offset, PushMatchmakingGameFound value)
		{
			// Serializes the game-found push and places it at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each game-found push.
		/// </summary>
		public static void WriteListPushMatchmakingGameFound (ref byte [] data, ref int offset, System.Collections.Generic.List<PushMatchmakingGameFound> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (PushMatchmakingGameFound v in values)
			{
				WritePushMatchmakingGameFound (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one PushMatchmakingGameFound and moves offset to the byte after its payload.
		/// </summary>
		public static PushMatchmakingGameFound ReadPushMatchmakingGameFound (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			PushMatchmakingGameFound value = new PushMatchmakingGameFound();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of game-found pushes.
		/// </summary>
		public static System.Collections.Generic.List<PushMatchmakingGameFound> ReadListPushMatchmakingGameFound (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<PushMatchmakingGameFound> result = new System.Collections.Generic.List<PushMatchmakingGameFound>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				PushMatchmakingGameFound value = ReadPushMatchmakingGameFound (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteRequestMatchmakingGameFoundSetReady (ref byte [] data, ref int offset, RequestMatchmakingGameFoundSetReady value)
		{
			// Serializes a set-ready request and places it at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each set-ready request.
		/// </summary>
		public static void WriteListRequestMatchmakingGameFoundSetReady (ref byte [] data, ref int offset, System.Collections.Generic.List<RequestMatchmakingGameFoundSetReady> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (RequestMatchmakingGameFoundSetReady v in values)
			{
				WriteRequestMatchmakingGameFoundSetReady (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one RequestMatchmakingGameFoundSetReady. A payload of length 0 is accepted and
		/// passed on as an empty array.
		/// </summary>
		public static RequestMatchmakingGameFoundSetReady ReadRequestMatchmakingGameFoundSetReady (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			RequestMatchmakingGameFoundSetReady value = new RequestMatchmakingGameFoundSetReady();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of set-ready requests.
		/// </summary>
		public static System.Collections.Generic.List<RequestMatchmakingGameFoundSetReady> ReadListRequestMatchmakingGameFoundSetReady (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<RequestMatchmakingGameFoundSetReady> result = new System.Collections.Generic.List<RequestMatchmakingGameFoundSetReady>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				RequestMatchmakingGameFoundSetReady value = ReadRequestMatchmakingGameFoundSetReady (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WriteRequestMatchmakingGameFoundSetDeclined (ref byte [] data, ref int offset, RequestMatchmakingGameFoundSetDeclined value)
		{
			// Serializes a set-declined request and places it at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each set-declined request in list order.
		/// </summary>
		public static void WriteListRequestMatchmakingGameFoundSetDeclined (ref byte [] data, ref int offset, System.Collections.Generic.List<RequestMatchmakingGameFoundSetDeclined> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (RequestMatchmakingGameFoundSetDeclined v in values)
			{
				WriteRequestMatchmakingGameFoundSetDeclined (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one RequestMatchmakingGameFoundSetDeclined and advances offset past it.
		/// </summary>
		public static RequestMatchmakingGameFoundSetDeclined ReadRequestMatchmakingGameFoundSetDeclined (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			RequestMatchmakingGameFoundSetDeclined value = new RequestMatchmakingGameFoundSetDeclined();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of set-declined requests.
		/// </summary>
		public static System.Collections.Generic.List<RequestMatchmakingGameFoundSetDeclined> ReadListRequestMatchmakingGameFoundSetDeclined (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<RequestMatchmakingGameFoundSetDeclined> result = new System.Collections.Generic.List<RequestMatchmakingGameFoundSetDeclined>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				RequestMatchmakingGameFoundSetDeclined value = ReadRequestMatchmakingGameFoundSetDeclined (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WritePushMatchmakingGameFoundPlayerReady (ref byte [] data, ref int offset, PushMatchmakingGameFoundPlayerReady value)
		{
			// Serializes a player-ready push and places it at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each player-ready push.
		/// </summary>
		public static void WriteListPushMatchmakingGameFoundPlayerReady (ref byte [] data, ref int offset, System.Collections.Generic.List<PushMatchmakingGameFoundPlayerReady> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (PushMatchmakingGameFoundPlayerReady v in values)
			{
				WritePushMatchmakingGameFoundPlayerReady (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one PushMatchmakingGameFoundPlayerReady and advances offset past it.
		/// </summary>
		public static PushMatchmakingGameFoundPlayerReady ReadPushMatchmakingGameFoundPlayerReady (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			PushMatchmakingGameFoundPlayerReady value = new PushMatchmakingGameFoundPlayerReady();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of player-ready pushes.
		/// </summary>
		public static System.Collections.Generic.List<PushMatchmakingGameFoundPlayerReady> ReadListPushMatchmakingGameFoundPlayerReady (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<PushMatchmakingGameFoundPlayerReady> result = new System.Collections.Generic.List<PushMatchmakingGameFoundPlayerReady>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				PushMatchmakingGameFoundPlayerReady value = ReadPushMatchmakingGameFoundPlayerReady (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WritePushMatchmakingGameFoundPlayerDeclined (ref byte [] data, ref int offset, PushMatchmakingGameFoundPlayerDeclined value)
		{
			// Serializes a player-declined push and places it at offset.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Writes a count and then each player-declined push.
		/// </summary>
		public static void WriteListPushMatchmakingGameFoundPlayerDeclined (ref byte [] data, ref int offset, System.Collections.Generic.List<PushMatchmakingGameFoundPlayerDeclined> values)
		{
			EnsureArrayIsLargeEnough (ref data, offset, sizeof (int));
			System.Array.Copy (System.BitConverter.GetBytes(values.Count), 0, data, offset, sizeof (int));
			offset += sizeof (int);
			foreach (PushMatchmakingGameFoundPlayerDeclined v in values)
			{
				WritePushMatchmakingGameFoundPlayerDeclined (ref data, ref offset, v);
			}
		}

		/// <summary>
		/// Reads one PushMatchmakingGameFoundPlayerDeclined and advances offset past it.
		/// </summary>
		public static PushMatchmakingGameFoundPlayerDeclined ReadPushMatchmakingGameFoundPlayerDeclined (byte [] data, ref int offset)
		{
			int length = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			PushMatchmakingGameFoundPlayerDeclined value = new PushMatchmakingGameFoundPlayerDeclined();

			CheckMessageLength (data, offset, length);
			byte[] messageBytes = new byte[length];
			System.Array.Copy (data, offset, messageBytes, 0, length);

			offset += length;

			value.DeserializeMessage(messageBytes);
			return value;
		}

		/// <summary>
		/// Reads a counted list of player-declined pushes.
		/// </summary>
		public static System.Collections.Generic.List<PushMatchmakingGameFoundPlayerDeclined> ReadListPushMatchmakingGameFoundPlayerDeclined (byte[] data, ref int offset)
		{
			System.Collections.Generic.List<PushMatchmakingGameFoundPlayerDeclined> result = new System.Collections.Generic.List<PushMatchmakingGameFoundPlayerDeclined>();
			int count = System.BitConverter.ToInt32 (data, offset);
			offset += sizeof (int);

			for (int i = 0; i < count; i++)
			{
				PushMatchmakingGameFoundPlayerDeclined value = ReadPushMatchmakingGameFoundPlayerDeclined (data, ref offset);
				result.Add (value);
			}
			return result;
		}		public static void WritePushMatchmakingGameFoundComplete (ref byte [] data, ref int offset, PushMatchmakingGameFoundComplete value)
		{
			// Serializes the game-found-complete push and places its bytes at offset through
			// WriteByteArray.
			byte [] tmpBuffer = value.SerializeMessage();
			WriteByteArray (ref data, ref offset, tmpBuffer);
		}

		/// <summary>
		/// Shared by every single-item reader above, and called with offset already past the 4-byte
		/// prefix.
		/// </summary>
		private static void CheckMessageLength (byte [] data, int offset, int length)
		{
			// Comparing against data.Length - offset rather than offset + length keeps a huge
			// length from overflowing int into a negative sum that would pass. With data.Length 20
			// and offset 8, lengths 0 to 12 pass, while 13 or -1 throw.
			if (length < 0 || length > data.Length - offset)
				throw new System.ArgumentOutOfRangeException ("length");
		}
	}
}
