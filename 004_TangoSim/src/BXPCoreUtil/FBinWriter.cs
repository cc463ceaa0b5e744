using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BXPCoreUtil;

/// <summary>
/// Little-endian binary writer over a stream (a growing memory stream by default). Strings, byte
/// arrays and lists carry a length, and -1 stands for null. FBinReader reads the same layout.
/// </summary>
public class FBinWriter : IDisposable
{
	protected Stream mStream;
	protected bool mOwnsStream;
	protected byte[] mBuffer = new byte[16];
	protected Stack<long> mChunkStarts = new Stack<long>();

	public FBinWriter() : this(new MemoryStream(), true)
	{
	}

	public FBinWriter(Stream stream, bool ownsStream = false)
	{
		mStream = stream;
		mOwnsStream = ownsStream;
	}

	/// <summary>A writer that creates (or replaces) the file and owns it.</summary>
	public static FBinWriter CreateForFile(string filename)
	{
		return new FBinWriter(CreateFile(filename), true);
	}

	/// <summary>Creates (or replaces) the file, and its folder when missing.</summary>
	protected static FileStream CreateFile(string filename)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
		return new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
	}

	public Stream Stream { get { return mStream; } }

	public long Position
	{
		get { return mStream.Position; }
		set { mStream.Position = value; }
	}

	public long Length { get { return mStream.Length; } }

	/// <summary>
	/// A copy of everything written so far (the whole stream, whatever the position).
	/// </summary>
	public byte[] GetBytes()
	{
		var memoryStream = mStream as MemoryStream;
		if (memoryStream != null)
			return memoryStream.ToArray();

		long pos = mStream.Position;
		var result = new byte[mStream.Length];
		mStream.Position = 0;
		int read = 0;
		while (read < result.Length)
		{
			int n = mStream.Read(result, read, result.Length - read);
			if (n <= 0)
				break;
			read += n;
		}
		mStream.Position = pos;
		return result;
	}

	/// <summary>
	/// The memory stream's own buffer, without a copy; only its first length bytes are valid.
	/// </summary>
	public byte[] GetRawBytes(out long length)
	{
		length = mStream.Length;
		var memoryStream = mStream as MemoryStream;
		if (memoryStream != null)
			return memoryStream.GetBuffer();
		return GetBytes();
	}

	public virtual void Flush()
	{
		mStream.Flush();
	}

	public virtual void Close()
	{
		Dispose();
	}

	public virtual void Dispose()
	{
		if (mStream != null)
		{
			mStream.Flush();
			if (mOwnsStream)
				mStream.Dispose();
		}
	}

	public void WriteRawBytes(byte[] bytes, int offset, int count)
	{
		mStream.Write(bytes, offset, count);
	}

	protected void WriteLE(ulong value, int size)
	{
		for (int i = 0; i < size; ++i)
		{
			mBuffer[i] = (byte)(value >> (8 * i));
		}
		mStream.Write(mBuffer, 0, size);
	}

	// -------- primitives --------
	public void Write(bool value) { mStream.WriteByte(value ? (byte)1 : (byte)0); }
	public void Write(byte value) { mStream.WriteByte(value); }
	public void Write(short value) { WriteLE((ulong)(ushort)value, 2); }
	public void Write(ushort value) { WriteLE(value, 2); }
	public void Write(int value) { WriteLE((ulong)(uint)value, 4); }
	public void Write(uint value) { WriteLE(value, 4); }
	public void Write(long value) { WriteLE((ulong)value, 8); }
	public void Write(ulong value) { WriteLE(value, 8); }
	public void Write(float value) { Write(BitConverter.SingleToInt32Bits(value)); }
	public void Write(double value) { Write(BitConverter.DoubleToInt64Bits(value)); }
	public void Write(Fix64 value) { Write(value.RawValue); }
	public void Write(DateTime value) { Write(value.ToBinary()); }
	public void Write(Guid value) { var bytes = value.ToByteArray(); mStream.Write(bytes, 0, bytes.Length); }

	public void Write(decimal value)
	{
		int[] bits = decimal.GetBits(value);
		for (int i = 0; i < 4; ++i)
			Write(bits[i]);
	}

	/// <summary>
	/// UTF-8 with an int byte count; null is written as -1.
	/// </summary>
	public void Write(string value)
	{
		if (value == null)
		{
			Write(-1);
			return;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		Write(bytes.Length);
		mStream.Write(bytes, 0, bytes.Length);
	}

	public void WriteNullableString(string value)
	{
		Write(value != null);
		if (value != null)
			Write(value);
	}

	public void Write(byte[] value)
	{
		if (value == null)
		{
			Write(-1);
			return;
		}
		Write(value.Length);
		mStream.Write(value, 0, value.Length);
	}

	/// <summary>The bytes, with their length first when withLength (as ReadByteArray reads them).</summary>
	public void Write(byte[] value, bool withLength)
	{
		if (withLength)
			Write(value);
		else
			mStream.Write(value, 0, value.Length);
	}

	/// <summary>A marker string that ReadTag checks.</summary>
	public void WriteTag(string tag)
	{
		Write(tag);
	}

	public void WriteTag(string tag, int version)
	{
		Write(tag);
		Write(version);
	}

	public void Write(FPoint2 value)
	{
		Write(value.x);
		Write(value.z);
	}

	public void Write(FixVector3 value)
	{
		Write(value.x);
		Write(value.y);
		Write(value.z);
	}

	public void Write(FixQuaternion value)
	{
		Write(value.x);
		Write(value.y);
		Write(value.z);
		Write(value.w);
	}

	public void WriteNullableUInt64(ulong? value)
	{
		Write(value.HasValue);
		if (value.HasValue)
			Write(value.Value);
	}

	public void WriteNullableDateTime(DateTime? value)
	{
		Write(value.HasValue);
		if (value.HasValue)
			Write(value.Value);
	}

	public void Write(Guid? value)
	{
		Write(value.HasValue);
		if (value.HasValue)
			Write(value.Value);
	}

	/// <summary>
	/// Enums are written by name, so FBinReader.ReadEnum still finds a value after the enum has been
	/// reordered (by number when the enum says SaveEnumeration(false)).
	/// </summary>
	public void WriteEnum<T>(T value) where T : struct
	{
		if (SaveEnumerationAttribute.SavesByName(typeof(T)))
			Write(value.ToString());
		else
			Write(Convert.ToInt32(value));
	}

	public void WriteEnumList<T>(List<T> list) where T : struct
	{
		WriteItems(list, (w, v) => w.WriteEnum(v));
	}

	/// <summary>
	/// Writes the rest of source as a block with its length (stored as it is with
	/// FSavegameCompressionMode.None).
	/// </summary>
	public void CompressAndWrite(Stream source, FSavegameCompressionMode compressionMode)
	{
		var buffer = new MemoryStream();
		source.CopyTo(buffer);
		Write(buffer.Length);
		mStream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
	}

	// -------- chunks --------
	/// <summary>
	/// A chunk is its name and byte length ahead of its contents, so a reader can skip it whole
	/// (the stream must be seekable).
	/// </summary>
	public void BeginChunk(string name)
	{
		Write(name);
		Write(0);
		mChunkStarts.Push(Position);
	}

	public void EndChunk(string name)
	{
		long start = mChunkStarts.Pop();
		long end = Position;
		Position = start - 4;
		Write((int)(end - start));
		Position = end;
	}

	// -------- objects --------
	public static byte[] SerializeToBytes(IBinReadWrite value)
	{
		using (var writer = new FBinWriter())
		{
			writer.Write(value);
			return writer.GetBytes();
		}
	}

	public static string SerializeToBase64<T>(T value) where T : IBinReadWrite
	{
		return Convert.ToBase64String(SerializeToBytes(value));
	}

	public void Write(IBinReadWrite value)
	{
		Write(value, false);
	}

	public void Write(IBinReadWrite value, bool nullable)
	{
		if (nullable)
		{
			Write(value != null);
			if (value == null)
				return;
		}
		value.BinWrite(this);
	}

	public void WriteBinaryObjectList<T>(List<T> list, bool nullableItems = true) where T : IBinReadWrite
	{
		WriteItems(list, (w, v) => w.Write(v, nullableItems));
	}

	public void WriteStringBinaryObjectDictionary<T>(Dictionary<string, T> dict, bool nullableItems = true) where T : IBinReadWrite
	{
		WriteItems(dict, (w, k) => w.Write(k), (w, v) => w.Write(v, nullableItems));
	}

	public void WriteIntBinaryObjectDictionary<T>(Dictionary<int, T> dict, bool nullableItems = true) where T : IBinReadWrite
	{
		WriteItems(dict, (w, k) => w.Write(k), (w, v) => w.Write(v, nullableItems));
	}

	// -------- collections: a count (-1 for null), then the items --------
	protected void WriteItems<T>(ICollection<T> list, Action<FBinWriter, T> writeItem)
	{
		if (list == null)
		{
			Write(-1);
			return;
		}
		Write(list.Count);
		foreach (T item in list)
			writeItem(this, item);
	}

	protected void WriteItems<K, V>(Dictionary<K, V> dict, Action<FBinWriter, K> writeKey, Action<FBinWriter, V> writeValue)
	{
		if (dict == null)
		{
			Write(-1);
			return;
		}
		Write(dict.Count);
		foreach (var kvp in dict)
		{
			writeKey(this, kvp.Key);
			writeValue(this, kvp.Value);
		}
	}

	public void Write(List<string> list) { WriteItems(list, (w, v) => w.Write(v)); }
	public void Write(List<int> list) { WriteItems(list, (w, v) => w.Write(v)); }
	public void Write(List<bool> list) { WriteItems(list, (w, v) => w.Write(v)); }
	public void Write(List<short> list) { WriteItems(list, (w, v) => w.Write(v)); }
	public void Write(List<long> list) { WriteItems(list, (w, v) => w.Write(v)); }
	public void Write(List<float> list) { WriteItems(list, (w, v) => w.Write(v)); }
	public void Write(List<double> list) { WriteItems(list, (w, v) => w.Write(v)); }
	public void Write(List<Guid> list) { WriteItems(list, (w, v) => w.Write(v)); }
	public void Write(List<byte[]> list) { WriteItems(list, (w, v) => w.Write(v)); }
	public void Write(List<FPoint2> list) { WriteItems(list, (w, v) => w.Write(v)); }
	public void Write(int[] array) { WriteItems(array, (w, v) => w.Write(v)); }
	public void Write(HashSet<int> set) { WriteItems(set, (w, v) => w.Write(v)); }
	public void WriteIntQueue(Queue<int> queue) { WriteItems(queue == null ? null : new List<int>(queue), (w, v) => w.Write(v)); }

	public void Write(Dictionary<string, ulong> dict) { WriteItems(dict, (w, k) => w.Write(k), (w, v) => w.Write(v)); }
	public void Write(Dictionary<string, int> dict) { WriteItems(dict, (w, k) => w.Write(k), (w, v) => w.Write(v)); }
	public void Write(Dictionary<string, DateTime> dict) { WriteItems(dict, (w, k) => w.Write(k), (w, v) => w.Write(v)); }
	public void Write(Dictionary<int, int> dict) { WriteItems(dict, (w, k) => w.Write(k), (w, v) => w.Write(v)); }
	public void Write(Dictionary<int, string> dict) { WriteItems(dict, (w, k) => w.Write(k), (w, v) => w.Write(v)); }
}
