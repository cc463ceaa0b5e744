using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads what FSavegameWriter wrote. A root tag other than the expected one throws
/// InvalidDataException.
/// </summary>
public class FSavegameReader : FBinReader
{
	protected FBinReader mOuterReader;
	protected bool mDisposeOuterReader;
	protected Dictionary<string, int> mVersions = new Dictionary<string, int>();
	protected List<object> mRefs = new List<object>();
	protected List<Type> mTypes = new List<Type>();

	public FSavegameReader(string filename, string rootTag)
		: base(new FileStream(filename, FileMode.Open, FileAccess.Read), true)
	{
		ReadHeader(rootTag);
	}

	public FSavegameReader(FBinReader binReader, bool disposeReader, string rootTag)
		: base(binReader.Stream, false)
	{
		mOuterReader = binReader;
		mDisposeOuterReader = disposeReader;
		ReadHeader(rootTag);
	}

	public FBinReader BinReader { get { return this; } }

	public override void Dispose()
	{
		base.Dispose();
		if (mOuterReader != null && mDisposeOuterReader)
			mOuterReader.Dispose();
	}

	protected void ReadHeader(string rootTag)
	{
		string tag = ReadString();
		if (tag != rootTag)
			throw new InvalidDataException("Savegame root tag is '" + tag + "', expected '" + rootTag + "'.");
		int count = ReadInt();
		for (int i = 0; i < count; ++i)
		{
			string name = ReadString();
			mVersions[name] = ReadInt();
		}
	}

	/// <summary>
	/// The SaveVersion the type had when the savegame was written. A type the savegame does not
	/// list reads as its current version.
	/// </summary>
	public int GetVersion(Type type)
	{
		int version;
		if (mVersions.TryGetValue(FSavegameStaticData.TypeName(type), out version))
			return version;
		return FSavegameStaticData.GetCurrentVersion(type);
	}

	/// <summary>
	/// Reads an object reference: null, an object read before, or a new object of the written type
	/// that is created and loaded here. into, when given, is loaded instead of a new object.
	/// </summary>
	public object ReadRefObject(object into = null)
	{
		int id = ReadInt();
		if (id < 0)
			return null;
		if (id < mRefs.Count)
			return mRefs[id];
		if (id != mRefs.Count)
			throw new InvalidDataException("Savegame reference " + id + " is out of order (expected " + mRefs.Count + ").");

		Type type = ReadType();
		object obj = into ?? FCoreUtil.CreateInstance(type);
		mRefs.Add(obj);
		((ISaveRef)obj).LoadInternal(this);
		return obj;
	}

	protected Type ReadType()
	{
		int typeID = ReadInt();
		if (typeID < mTypes.Count)
			return mTypes[typeID];
		string name = ReadString();
		Type type = Type.GetType(name);
		if (type == null)
			throw new InvalidDataException("Savegame type '" + name + "' is unknown.");
		mTypes.Add(type);
		return type;
	}

	public T ReadRef<T>() where T : class, ISaveRef
	{
		object obj = ReadRefObject();
		T result = obj as T;
		if (obj != null && result == null)
			FCoreUtil.Error("Savegame reference is a " + obj.GetType().Name + ", expected " + typeof(T).Name + ".");
		return result;
	}

	public List<T> ReadRefList<T>() where T : class, ISaveRef
	{
		int count = ReadInt();
		if (count < 0)
			return null;
		var list = new List<T>(count);
		for (int i = 0; i < count; ++i)
			list.Add(ReadRef<T>());
		return list;
	}

	public List<T> ReadList<T>() where T : ISaveNonRef, new()
	{
		return FSaveNonRef.ReadList<T>(this);
	}

	public Dictionary<K, V> ReadDict<K, V>(Func<FSavegameReader, K> readKey, Func<FSavegameReader, V> readValue)
	{
		int count = ReadInt();
		if (count < 0)
			return null;
		var dict = new Dictionary<K, V>();
		for (int i = 0; i < count; ++i)
		{
			K key = readKey(this);
			dict[key] = readValue(this);
		}
		return dict;
	}
}

/// <summary>
/// Static forms of the savegame reference calls.
/// </summary>
public static class FSaveRef
{
	public static void WriteRef<T>(FSavegameWriter writer, T obj) where T : ISaveRef
	{
		writer.WriteRef(obj);
	}

	public static T ReadRef<T>(FSavegameReader reader) where T : class, ISaveRef
	{
		return reader.ReadRef<T>();
	}

	/// <summary>
	/// As ReadRef, but an object of another type gives null without an error.
	/// </summary>
	public static T ReadRefUnchecked<T>(FSavegameReader reader) where T : class
	{
		return reader.ReadRefObject() as T;
	}

	/// <summary>
	/// Reads the next reference into an existing instance (one that was written as a new object).
	/// </summary>
	public static void ReadRefIntoInstance<T>(FSavegameReader reader, T instance) where T : class, ISaveRef
	{
		reader.ReadRefObject(instance);
	}

	public static void WriteRefList<T>(FSavegameWriter writer, List<T> list) where T : ISaveRef
	{
		writer.WriteRefList(list);
	}

	public static List<T> ReadRefList<T>(FSavegameReader reader) where T : class, ISaveRef
	{
		return reader.ReadRefList<T>();
	}

	public static void WriteRefQueue<T>(FSavegameWriter writer, Queue<T> queue) where T : ISaveRef
	{
		writer.WriteRefList(queue == null ? null : new List<T>(queue));
	}

	public static Queue<T> ReadRefQueue<T>(FSavegameReader reader) where T : class, ISaveRef
	{
		List<T> list = reader.ReadRefList<T>();
		return list == null ? null : new Queue<T>(list);
	}

	public static void WriteStringRefDict<T>(FSavegameWriter writer, Dictionary<string, T> dict) where T : ISaveRef
	{
		writer.WriteDict(dict, (w, k) => w.Write(k), (w, v) => w.WriteRef(v));
	}

	public static Dictionary<string, T> ReadStringRefDict<T>(FSavegameReader reader) where T : class, ISaveRef
	{
		return reader.ReadDict(r => r.ReadString(), r => r.ReadRef<T>());
	}
}

/// <summary>
/// Writes and reads ISaveNonRef values in place.
/// </summary>
public static class FSaveNonRef
{
	public static void Write<T>(FSavegameWriter writer, T value) where T : ISaveNonRef
	{
		value.Save(writer);
	}

	public static T Read<T>(FSavegameReader reader) where T : ISaveNonRef, new()
	{
		T value = new T();
		value.Load(reader);
		return value;
	}

	public static void WriteList<T>(FSavegameWriter writer, List<T> list) where T : ISaveNonRef
	{
		if (list == null)
		{
			writer.Write(-1);
			return;
		}
		writer.Write(list.Count);
		for (int i = 0; i < list.Count; ++i)
			list[i].Save(writer);
	}

	public static List<T> ReadList<T>(FSavegameReader reader) where T : ISaveNonRef, new()
	{
		int count = reader.ReadInt();
		if (count < 0)
			return null;
		var list = new List<T>(count);
		for (int i = 0; i < count; ++i)
			list.Add(Read<T>(reader));
		return list;
	}
}
