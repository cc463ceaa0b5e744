using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BXPCoreUtil;

/// <summary>
/// Reads what FBinWriter writes. Reading past the end throws EndOfStreamException.
/// </summary>
public class FBinReader : IDisposable
{
	protected Stream mStream;
	protected bool mOwnsStream;
	protected byte[] mBuffer = new byte[16];
	protected Stack<long> mChunkEnds = new Stack<long>();

	public FBinReader(byte[] bytes) : this(new MemoryStream(bytes, false), true)
	{
	}

	public FBinReader(Stream stream, bool ownsStream = false)
	{
		mStream = stream;
		mOwnsStream = ownsStream;
	}

	/// <summary>A reader that owns the opened file; null when the file can't be opened.</summary>
	public static FBinReader CreateForFile(string filename)
	{
		try
		{
			return new FBinReader(new FileStream(filename, FileMode.Open, FileAccess.Read), true);
		}
		catch (IOException)
		{
			return null;
		}
		catch (UnauthorizedAccessException)
		{
			return null;
		}
	}

	public Stream Stream { get { return mStream; } }

	public long Position
	{
		get { return mStream.Position; }
		set { mStream.Position = value; }
	}

	public long Length { get { return mStream.Length; } }


	public virtual void Close()
	{
		Dispose();
	}

	public virtual void Dispose()
	{
		if (mStream != null && mOwnsStream)
			mStream.Dispose();
	}

	public byte[] ReadRawBytes(int count)
	{
		var bytes = new byte[count];
		int read = 0;
		while (read < count)
		{
			int n = mStream.Read(bytes, read, count - read);
			if (n <= 0)
				throw new EndOfStreamException();
			read += n;
		}
		return bytes;
	}

	protected ulong ReadLE(int size)
	{
		int read = 0;
		while (read < size)
		{
			int n = mStream.Read(mBuffer, read, size - read);
			if (n <= 0)
				throw new EndOfStreamException();
			read += n;
		}
		ulong value = 0;
		for (int i = 0; i < size; ++i)
		{
			value |= (ulong)mBuffer[i] << (8 * i);
		}
		return value;
	}

	// -------- primitives --------
	public bool ReadBool() { return ReadByte() != 0; }

	public byte ReadByte()
	{
		int b = mStream.ReadByte();
		if (b < 0)
			throw new EndOfStreamException();
		return (byte)b;
	}

	public short ReadShort() { return (short)ReadLE(2); }
	public ushort ReadUshort() { return (ushort)ReadLE(2); }
	public int ReadInt() { return (int)ReadLE(4); }
	public uint ReadUInt() { return (uint)ReadLE(4); }
	public long ReadLong() { return (long)ReadLE(8); }
	public ulong ReadUlong() { return ReadLE(8); }
	public float ReadFloat() { return BitConverter.Int32BitsToSingle(ReadInt()); }
	public double ReadDouble() { return BitConverter.Int64BitsToDouble(ReadLong()); }
	public Fix64 ReadFix64() { return Fix64.FromRaw(ReadLong()); }
	public DateTime ReadDateTime() { return DateTime.FromBinary(ReadLong()); }
	public Guid ReadGuid() { return new Guid(ReadRawBytes(16)); }

	public decimal ReadDecimal()
	{
		var bits = new int[4];
		for (int i = 0; i < 4; ++i)
			bits[i] = ReadInt();
		return new decimal(bits);
	}

	/// <summary>
	/// Reads a uint that a newer writer puts first as a format version. A value below
	/// firstVersion is not a version (an older writer began with data there), so the position
	/// goes back and 0 is returned.
	/// </summary>
	public uint TestReadUInt(uint firstVersion)
	{
		long pos = Position;
		uint value = ReadUInt();
		if (value >= firstVersion)
			return value;
		Position = pos;
		return 0;
	}

	public string ReadString()
	{
		int length = ReadInt();
		if (length < 0)
			return null;
		return Encoding.UTF8.GetString(ReadRawBytes(length));
	}

	public string ReadNullableString()
	{
		if (!ReadBool())
			return null;
		return ReadString();
	}

	public byte[] ReadByteArray()
	{
		int length = ReadInt();
		if (length < 0)
			return null;
		return ReadRawBytes(length);
	}

	/// <summary>Reads a WriteTag marker; false (with an error) when it is another one.</summary>
	public bool ReadTag(string tag)
	{
		string found = ReadString();
		if (found == tag)
			return true;
		FCoreUtil.Error("Expected tag '" + tag + "', found '" + found + "'.");
		return false;
	}

	/// <summary>
	/// Reads a WriteTag marker with its version; false when the tag differs or the version is
	/// newer than currentVersion.
	/// </summary>
	public bool ReadTag(string tag, out int version, int currentVersion)
	{
		version = -1;
		if (!ReadTag(tag))
			return false;
		version = ReadInt();
		return version <= currentVersion;
	}

	public FPoint2 ReadFPoint2()
	{
		int x = ReadInt();
		int z = ReadInt();
		return new FPoint2(x, z);
	}

	public FixVector3 ReadFixVector3()
	{
		Fix64 x = ReadFix64();
		Fix64 y = ReadFix64();
		Fix64 z = ReadFix64();
		return new FixVector3(x, y, z);
	}

	public FixQuaternion ReadFixQuaternion()
	{
		Fix64 x = ReadFix64();
		Fix64 y = ReadFix64();
		Fix64 z = ReadFix64();
		Fix64 w = ReadFix64();
		return new FixQuaternion(x, y, z, w);
	}

	public ulong? ReadNullableUInt64()
	{
		if (!ReadBool())
			return null;
		return ReadUlong();
	}

	public DateTime? ReadNullableDateTime()
	{
		if (!ReadBool())
			return null;
		return ReadDateTime();
	}

	public Guid? ReadNullableGuid()
	{
		if (!ReadBool())
			return null;
		return ReadGuid();
	}

	/// <summary>
	/// Reads an enum written by name. A name the enum no longer has gives defaultValue.
	/// </summary>
	public T ReadEnum<T>(T defaultValue) where T : struct
	{
		if (!SaveEnumerationAttribute.SavesByName(typeof(T)))
		{
			int i = ReadInt();
			return Enum.IsDefined(typeof(T), i) ? (T)Enum.ToObject(typeof(T), i) : defaultValue;
		}
		string name = ReadString();
		T result;
		if (name != null && Enum.TryParse<T>(name, out result))
			return result;
		return defaultValue;
	}

	public List<T> ReadEnumList<T>(T defaultValue) where T : struct
	{
		return ReadItems(true, r => r.ReadEnum(defaultValue));
	}

	/// <summary>
	/// Reads an enum written as its int value, taking the number as it stands.
	/// </summary>
	public T ReadUnremappedEnumFromInt<T>() where T : struct
	{
		return (T)Enum.ToObject(typeof(T), ReadInt());
	}

	/// <summary>
	/// As ReadUnremappedEnumFromInt, but a number T does not define gives defaultValue.
	/// </summary>
	public T ReadUnremappedEnumFromInt<T>(T defaultValue) where T : struct
	{
		T value;
		ReadUnremappedEnumFromInt(out value, defaultValue);
		return value;
	}

	/// <summary>
	/// As ReadUnremappedEnumFromInt, but a number T does not define gives defaultValue and false.
	/// </summary>
	public bool ReadUnremappedEnumFromInt<T>(out T value, T defaultValue) where T : struct
	{
		int i = ReadInt();
		if (Enum.IsDefined(typeof(T), i))
		{
			value = (T)Enum.ToObject(typeof(T), i);
			return true;
		}
		value = defaultValue;
		return false;
	}

	/// <summary>
	/// Reads a block written by FBinWriter.CompressAndWrite into destination, which is left at
	/// position 0.
	/// </summary>
	public void UncompressAndRead(Stream destination, FSavegameCompressionMode compressionMode)
	{
		long length = ReadLong();
		byte[] bytes = ReadRawBytes((int)length);
		destination.Write(bytes, 0, bytes.Length);
		destination.Position = 0;
	}

	// -------- chunks (see FBinWriter.BeginChunk) --------
	/// <summary>
	/// Enters the chunk with that name. A chunk of another name throws InvalidDataException when
	/// required, else the position is left as it was and false returned.
	/// </summary>
	public bool BeginChunk(string name, bool required = true)
	{
		long start = Position;
		string found = ReadString();
		if (found != name)
		{
			if (required)
				throw new InvalidDataException("Chunk is '" + found + "', expected '" + name + "'.");
			Position = start;
			return false;
		}
		int length = ReadInt();
		mChunkEnds.Push(Position + length);
		return true;
	}

	/// <summary>
	/// Leaves the chunk. If its contents were not all read, the rest is skipped (with a warning
	/// when required) and false returned.
	/// </summary>
	public bool EndChunk(string name, bool required = true)
	{
		long end = mChunkEnds.Pop();
		if (Position == end)
			return true;
		if (required)
			FCoreUtil.Warning("Chunk '" + name + "' ended at " + Position + ", expected " + end + ".");
		Position = end;
		return false;
	}

	public void SkipRestOfChunk(string name)
	{
		Position = mChunkEnds.Pop();
	}

	// -------- objects --------
	public static T Deserialize<T>(byte[] bytes) where T : IBinReadWrite, new()
	{
		using (var reader = new FBinReader(bytes))
			return reader.ReadBinaryObject<T>();
	}

	public static T DeserializeBase64<T>(string base64) where T : IBinReadWrite, new()
	{
		return Deserialize<T>(Convert.FromBase64String(base64));
	}

	public T ReadBinaryObject<T>(bool nullable = false) where T : IBinReadWrite, new()
	{
		if (nullable && !ReadBool())
			return default(T);
		T result = new T();
		result.BinRead(this);
		return result;
	}

	public List<T> ReadBinaryObjectList<T>(bool nullableItems = true, bool nullableList = true) where T : IBinReadWrite, new()
	{
		return ReadItems(nullableList, r => r.ReadBinaryObject<T>(nullableItems));
	}

	public Dictionary<string, T> ReadStringBinaryObjectDictionary<T>(bool nullableItems = true, bool nullableDict = true) where T : IBinReadWrite, new()
	{
		return ReadItems(nullableDict, r => r.ReadString(), r => r.ReadBinaryObject<T>(nullableItems));
	}

	public Dictionary<int, T> ReadIntBinaryObjectDictionary<T>(bool nullableItems = true, bool nullableDict = true) where T : IBinReadWrite, new()
	{
		return ReadItems(nullableDict, r => r.ReadInt(), r => r.ReadBinaryObject<T>(nullableItems));
	}

	// -------- collections: a count (-1 for null), then the items. A null collection comes back
	// as null when nullable, else as an empty one. --------
	protected List<T> ReadItems<T>(bool nullable, Func<FBinReader, T> readItem)
	{
		int count = ReadInt();
		if (count < 0)
			return nullable ? null : new List<T>();
		var list = new List<T>(Math.Min(count, 1024));
		for (int i = 0; i < count; ++i)
			list.Add(readItem(this));
		return list;
	}

	protected Dictionary<K, V> ReadItems<K, V>(bool nullable, Func<FBinReader, K> readKey, Func<FBinReader, V> readValue)
	{
		int count = ReadInt();
		if (count < 0)
			return nullable ? null : new Dictionary<K, V>();
		var dict = new Dictionary<K, V>();
		for (int i = 0; i < count; ++i)
		{
			K key = readKey(this);
			dict[key] = readValue(this);
		}
		return dict;
	}

	public List<string> ReadStringList(bool nullable = true) { return ReadItems(nullable, r => r.ReadString()); }
	public List<int> ReadIntList(bool nullable = true) { return ReadItems(nullable, r => r.ReadInt()); }
	public List<bool> ReadBoolList(bool nullable = true) { return ReadItems(nullable, r => r.ReadBool()); }
	public List<short> ReadShortList(bool nullable = true) { return ReadItems(nullable, r => r.ReadShort()); }
	public List<long> ReadLongList(bool nullable = true) { return ReadItems(nullable, r => r.ReadLong()); }
	public List<float> ReadFloatList(bool nullable = true) { return ReadItems(nullable, r => r.ReadFloat()); }
	public List<double> ReadDoubleList(bool nullable = true) { return ReadItems(nullable, r => r.ReadDouble()); }
	public List<Guid> ReadGuidList(bool nullable = true) { return ReadItems(nullable, r => r.ReadGuid()); }
	public List<FPoint2> ReadFPoint2List(bool nullable = true) { return ReadItems(nullable, r => r.ReadFPoint2()); }

	public List<byte[]> ReadByteArrayList(bool nullableItems = true, bool nullable = true)
	{
		return ReadItems(nullable, r =>
		{
			byte[] bytes = r.ReadByteArray();
			return (bytes == null && !nullableItems) ? new byte[0] : bytes;
		});
	}

	public int[] ReadIntArray(bool nullable = true)
	{
		List<int> list = ReadIntList(nullable);
		return list == null ? null : list.ToArray();
	}

	public HashSet<int> ReadIntHashSet(bool nullable = true)
	{
		List<int> list = ReadIntList(nullable);
		return list == null ? null : new HashSet<int>(list);
	}

	public Queue<int> ReadIntQueue(bool nullable = true)
	{
		List<int> list = ReadIntList(nullable);
		return list == null ? null : new Queue<int>(list);
	}

	public Dictionary<string, ulong> ReadStringUlongDictionary(bool nullable = true) { return ReadItems(nullable, r => r.ReadString(), r => r.ReadUlong()); }
	public Dictionary<string, int> ReadStringIntDictionary(bool nullable = true) { return ReadItems(nullable, r => r.ReadString(), r => r.ReadInt()); }
	public Dictionary<string, DateTime> ReadStringDateTimeDictionary(bool nullable = true) { return ReadItems(nullable, r => r.ReadString(), r => r.ReadDateTime()); }
	public Dictionary<int, int> ReadIntIntDictionary(bool nullable = true) { return ReadItems(nullable, r => r.ReadInt(), r => r.ReadInt()); }
	public Dictionary<int, string> ReadIntStringDictionary(bool nullable = true) { return ReadItems(nullable, r => r.ReadInt(), r => r.ReadString()); }
}
