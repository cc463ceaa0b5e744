using System;
using System.Xml;

namespace BXPCoreUtil
{
	/// <summary>
	/// The save format version of a class. FSavegameWriter records it for every marked class, and
	/// FSavegameReader.GetVersion hands the recorded number back while loading.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
	public class SaveVersionAttribute : Attribute
	{
		public int Version { get; private set; }

		public SaveVersionAttribute(int version)
		{
			Version = version;
		}
	}

	/// <summary>
	/// Marks a member that belongs to the saved state of its class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SaveMemberAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks an enum that WriteEnum/ReadEnum save by name, so its values may be reordered; with
	/// byName false they save its number instead.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum)]
	public class SaveEnumerationAttribute : Attribute
	{
		public bool ByName { get; private set; }

		public SaveEnumerationAttribute(bool byName = true)
		{
			ByName = byName;
		}

		public static bool SavesByName(Type enumType)
		{
			var attrib = (SaveEnumerationAttribute)GetCustomAttribute(enumType, typeof(SaveEnumerationAttribute));
			return attrib == null || attrib.ByName;
		}
	}
}

/// <summary>
/// An object that is saved once per savegame and referenced by ID everywhere else (FSaveRef).
/// </summary>
public interface ISaveRef
{
	void SaveInternal(FSavegameWriter writer);
	void LoadInternal(FSavegameReader reader);
}

/// <summary>
/// A value that is saved in place each time it is written.
/// </summary>
public interface ISaveNonRef
{
	void Save(FSavegameWriter writer);
	void Load(FSavegameReader reader);
}

/// <summary>
/// An object with a compact network/binary form.
/// </summary>
public interface IBinReadWrite
{
	bool BinRead(FBinReader reader);
	void BinWrite(FBinWriter writer);
}

/// <summary>
/// An object that writes itself as an XML element below a parent.
/// </summary>
public interface IXmlSerializable
{
	XmlElement SerializeXml(XmlElement parent, string rootName);
}

/// <summary>
/// Names the class that an enum value creates (see FEnum.GetEnumAttrib and BuildCreatesTypeToEnumDict).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class CreatesAttribute : Attribute
{
	public Type CreatesType { get; private set; }

	public CreatesAttribute(Type createsType)
	{
		CreatesType = createsType;
	}
}
