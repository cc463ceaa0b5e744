using System;
using System.Collections.Generic;
using TangoSim;
using BXPCoreUtil;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
	/// <summary>
	/// FSimFindTargetData: Specifies what sort of target(s) are evaluated for this action.
	/// </summary>
	[SaveVersion(0)]
	public class FSimFindTargetData:
			ISaveRef
	{
		/// <summary>
		/// FSimFindTargetData.UniqueTypes: The valid values for the unique type.
		/// </summary>
		[SaveEnum]
		public enum UniqueTypes
		{
			/// <summary>
			/// The target need not be unique.
			/// </summary>
			None,

			/// <summary>
			/// The target must be unique.
			/// </summary>
			Unique,

			/// <summary>
			/// The target should be unique if possible, but need not be unique.
			/// </summary>
			UniqueIfPossible
		}

		/////////////////////////////////////////////////////////////////////////////////
		// Properties

		/// <summary>
		/// FSimFindTargetData:Tags: Specifies the tag(s) required by the target.
		/// </summary>
		public List<string> Tags
		{
			get
			{
				return(mTags);
			}
		}

		/// <summary>
		/// FSimFindTargetData.Count: Specifies the number of targets to be evaluated.
		/// </summary>
		public int Count
		{
			get; protected set;
		}

		/// <summary>
		/// FSimFindTargetData.UniqueType: Specifies the uniqueness of the target.
		/// </summary>
		public UniqueTypes UniqueType
		{
			get; protected set;
		}

		/////////////////////////////////////////////////////////////////////////////////
		/// Protected members

		/// <summary>
		/// FSimFindTargetData.mTags: Specifies the tag(s) required by the target.
		/// </summary>
		protected List<string> mTags = new List<string>();

		/////////////////////////////////////////////////////////////////////////////////
		/// Public methods

		/// <summary>
		/// FSimFindTargetData.FSimFindTargetData: The constructor.
		/// </summary>
		public FSimFindTargetData()
		{
			Init();
		}

		/// <summary>
		/// FSimFindTargetData.Dump: Logs the content of this instance.
		/// </summary>
		/// <param name="indention">The current indention on the log line.</param>
		/// <param name="indent">The indention to add for nested items.</param>
		/// <param name="log">The logging function.</param>
		public void Dump(string indention, string indent, Action<string> log)
		{
			// Tags are joined with "." as in the XML form, e.g. ["Enemy","Ground"] logs
			// "Enemy.Ground". Count is not logged.
			string tags = "";

			for (int tag = 0; tag < mTags.Count; tag++)
			{
				if (!string.IsNullOrEmpty(tags))
				{
					tags += ".";
				}

				tags += mTags[tag];
			}

			log(indention + "FindTarget: " + "Tags=" + tags + ", " + "UniqueType=" + UniqueType);
		}

		/// <summary>
		/// FSimFindTargetData.Init: Initializes the FSimFindTargetData to an unset state.
		/// </summary>
		public void Init()
		{
			mTags.Clear();
			// -1 marks Count as unset.
			Count = -1;
			UniqueType = UniqueTypes.UniqueIfPossible;
		}

		/// <summary>
		/// FSimFindTargetData.DeepCopy: Allocates and initializes a deep copy of this instance.
		/// </summary>
		public FSimFindTargetData DeepCopy()
		{
			FSimFindTargetData copy = new FSimFindTargetData();

			// Strings are immutable, so copying the list entries is enough for a deep copy.
			for (int tag = 0; tag < mTags.Count; tag++)
			{
				copy.mTags.Add(mTags[tag]);
			}

			copy.Count = Count;
			copy.UniqueType = UniqueType;

			return(copy);
		}

		/////////////////////////////////////////////////////////////////////////////////
		// Read / Write methods

		/// <summary>
		/// FSimFindTargetData.LoadXml: Initializes the specified instance of FSimFindTargetData from Xml.
		/// </summary>
		public bool LoadXml(System.Xml.XmlElement root)
		{
			// Missing attributes keep the current values, so loading over an Init'd instance
			// leaves Count at -1 and UniqueType at UniqueIfPossible.
			Count = root.GetAttrib("Count", Count);

			string uniqueType = root.GetAttrib("UniqueType", UniqueType.ToString());
			// Parse into a local so a failed parse leaves UniqueType unchanged.
			UniqueTypes localUniqueType = UniqueType;

			if (!FEnum.TryParse<UniqueTypes>(uniqueType, ref localUniqueType))
			{
				FSim.Error("FSimSpellFindTargetData::LoadXml: Error, invalid unique '" + uniqueType + "'.");
				return(false);
			}

			UniqueType = localUniqueType;

			string tagsString = root.GetAttrib("Tags", "");

			// An absent or empty Tags attribute leaves the list as it was; tags are appended, not
			// replaced, so loading twice without Init duplicates them.
			if (!string.IsNullOrEmpty(tagsString))
			{
				// Tags are dot-separated, e.g. "Enemy.Ground" gives two tags; "A..B" yields an
				// empty middle tag.
				string[] tagsArray = tagsString.Split('.');

				if (tagsArray.Length <= 0)
				{
					FSim.Error("FSimSpellFindTargetData::LoadXml: Tags string is empty.");
					return(false);
				}

				for (int tag = 0; tag < tagsArray.Length; tag++)
				{
					mTags.Add(tagsArray[tag]);
				}
			}

			return(true);
		}

		/// <summary>
		/// FSimFindTargetData.SaveInternal: Writes this instance to a savegame.
		/// </summary>
		/// <param name="writer">The writer to use.</param>
		public void SaveInternal(FSavegameWriter writer)
		{
			// Field order here must match LoadInternal exactly.
			writer.Write(mTags);
			writer.Write(Count);
			writer.WriteEnum(UniqueType);
		}

		/// <summary>
		/// FSimFindTargetData.LoadInternal: Reads this instance from a savegame.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		public void LoadInternal(FSavegameReader reader)
		{
			mTags = reader.ReadStringList(false);
			Count = reader.ReadInt();
			// None is the fallback passed to the reader, which differs from the Init default of
			// UniqueIfPossible.
			UniqueType = reader.ReadEnum<UniqueTypes>(UniqueTypes.None);
		}
	}
}
