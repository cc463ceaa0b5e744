using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BXPCoreUtil;

public enum FSavegameCompressionMode
{
	None,
}

/// <summary>
/// Writes a savegame: the root tag, the SaveVersion of every marked class (FSavegameReader.GetVersion
/// hands them back), then whatever the caller writes. ISaveRef objects are written once and
/// referenced by ID afterwards, so shared objects and cycles come back as the same instances.
/// </summary>
public class FSavegameWriter : FBinWriter
{
	protected FBinWriter mOuterWriter;
	protected bool mDisposeOuterWriter;
	protected Dictionary<object, int> mRefIDs = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
	protected Dictionary<Type, int> mTypeIDs = new Dictionary<Type, int>();

	public FSavegameCompressionMode CompressionMode { get; protected set; }

	public FSavegameWriter(string filename, string rootTag, FSavegameCompressionMode compressionMode)
		: base(CreateFile(filename), true)
	{
		CompressionMode = compressionMode;
		WriteHeader(rootTag);
	}

	public FSavegameWriter(FBinWriter binWriter, bool disposeWriter, string rootTag, FSavegameCompressionMode compressionMode)
		: base(binWriter.Stream, false)
	{
		mOuterWriter = binWriter;
		mDisposeOuterWriter = disposeWriter;
		CompressionMode = compressionMode;
		WriteHeader(rootTag);
	}

	/// <summary>
	/// The binary writer under the savegame; it shares the stream and position.
	/// </summary>
	public FBinWriter BinWriter { get { return this; } }

	public override void Dispose()
	{
		base.Dispose();
		if (mOuterWriter != null && mDisposeOuterWriter)
			mOuterWriter.Dispose();
	}

	protected void WriteHeader(string rootTag)
	{
		Write(rootTag);
		var versions = FSavegameStaticData.CurrentVersions;
		Write(versions.Count);
		foreach (var kvp in versions)
		{
			Write(kvp.Key);
			Write(kvp.Value);
		}
	}

	public void WriteRef(ISaveRef obj)
	{
		if (obj == null)
		{
			Write(-1);
			return;
		}

		int id;
		if (mRefIDs.TryGetValue(obj, out id))
		{
			Write(id);
			return;
		}

		id = mRefIDs.Count;
		mRefIDs[obj] = id;
		Write(id);
		WriteType(obj.GetType());
		obj.SaveInternal(this);
	}

	protected void WriteType(Type type)
	{
		int typeID;
		if (mTypeIDs.TryGetValue(type, out typeID))
		{
			Write(typeID);
			return;
		}
		typeID = mTypeIDs.Count;
		mTypeIDs[type] = typeID;
		Write(typeID);
		Write(FSavegameStaticData.TypeName(type));
	}

	public void WriteRefList<T>(List<T> list) where T : ISaveRef
	{
		if (list == null)
		{
			Write(-1);
			return;
		}
		Write(list.Count);
		for (int i = 0; i < list.Count; ++i)
			WriteRef(list[i]);
	}

	public void WriteList<T>(List<T> list) where T : ISaveNonRef
	{
		FSaveNonRef.WriteList(this, list);
	}

	public void WriteDict<K, V>(Dictionary<K, V> dict, Action<FSavegameWriter, K> writeKey, Action<FSavegameWriter, V> writeValue)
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
}

/// <summary>
/// Thrown when a savegame can't be loaded into the running game.
/// </summary>
public class FSavegameLoadException : Exception
{
	public FSavegameLoadException() : base("The savegame can't be loaded.")
	{
	}
}

/// <summary>
/// The save versions of the running code's classes.
/// </summary>
public static class FSavegameStaticData
{
	public static string TypeName(Type type)
	{
		return type.FullName + ", " + type.Assembly.GetName().Name;
	}

	/// <summary>
	/// The SaveVersion of every marked class in the loaded assemblies, keyed by type name.
	/// </summary>
	static SortedDictionary<string, int> sCurrentVersions;
	static int sCurrentVersionsAssemblyCount;

	public static SortedDictionary<string, int> CurrentVersions
	{
		get
		{
			// Worked out again only when assemblies were loaded since the last time.
			int assemblyCount = AppDomain.CurrentDomain.GetAssemblies().Length;
			if (sCurrentVersions != null && sCurrentVersionsAssemblyCount == assemblyCount)
				return sCurrentVersions;
			var result = new SortedDictionary<string, int>(StringComparer.Ordinal);
			Assembly core = typeof(SaveVersionAttribute).Assembly;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly != core && !References(assembly, core))
					continue;
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type type in types)
				{
					if (type == null)
						continue;
					var attrib = type.GetCustomAttribute<SaveVersionAttribute>(false);
					if (attrib != null)
						result[TypeName(type)] = attrib.Version;
				}
			}
			sCurrentVersions = result;
			sCurrentVersionsAssemblyCount = assemblyCount;
			return result;
		}
	}

	static bool References(Assembly assembly, Assembly core)
	{
		string coreName = core.GetName().Name;
		foreach (AssemblyName name in assembly.GetReferencedAssemblies())
		{
			if (name.Name == coreName)
				return true;
		}
		return false;
	}

	/// <summary>
	/// The version the running code saves for a type: its SaveVersion, or 0 when it has none.
	/// </summary>
	public static int GetCurrentVersion(Type type)
	{
		var attrib = type.GetCustomAttribute<SaveVersionAttribute>(false);
		return attrib != null ? attrib.Version : 0;
	}
}
