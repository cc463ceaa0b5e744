/*
 * Keeps a static registry of proto units, indexed both by a dense integer ID and by name.
 * AddProtoUnits hands a file to the shared data file list, which is built with LoadXml as its
 * loader; LoadXml then builds one unit per child element and appends it to both indexes. A unit
 * may name an already-loaded parent and start from a deep copy of it. Clear empties both indexes
 * but leaves the data file list alone.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TangoSim
{
	public class FSimProtoUnitManager
	{
		public static int NumberProtoUnits
		{
			get
			{
				return(mProtoUnitsByID.Count);
			}
		}

		public static bool AddProtoUnits(string filename)
		{
			int oldProtoUnitsCount = mProtoUnitsByID.Count;

			mDataFiles.AddCanonicalFile(filename);

			// The reported count is the growth of the ID list across the load, so elements that
			// failed are not counted.
			FSim.LogFile("FSimProtoUnitManager::AddProtoUnits: Complete, loaded " + (mProtoUnitsByID.Count - oldProtoUnitsCount) + " ProtoUnits from '" + filename + "'.");
			return(true);
		}

		public static bool LoadXml(XmlElement root)
		{
			foreach (XmlNode child in root.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element)
				{
					XmlElement unit = child as XmlElement;

					FSimProtoUnit protoUnit = null;
					// An ID equals the unit's position in the list, so GetProtoUnit(int) can index
					// directly. A skipped element takes no ID: with 5 units loaded, the next
					// success becomes ID 5 even if earlier elements failed.
					int protoUnitID = mProtoUnitsByID.Count;
					bool success;

					string parent = unit.GetAttrib("Parent", "");
					if(!string.IsNullOrEmpty(parent))
					{
						// The parent must already be loaded, from this file or an earlier one,
						// because the lookup is by name only.
						FSimProtoUnit parentProtoUnit = GetProtoUnit(parent);

						if(parentProtoUnit == null)
						{
							FSim.Error("FSimProtoUnitManager::LoadXml: Error, '" + unit.GetAttrib("Name") + "' specified non-existent parent '" + parent + "'.");
							continue;
						}
						else
						{
							protoUnit = parentProtoUnit.DeepCopy(protoUnitID);
							protoUnit.ParentTagID = parentProtoUnit.BaseTagID;
						}
					}

					if(protoUnit == null)
					{
						protoUnit = new FSimProtoUnit();
						protoUnit.Init(protoUnitID);
					}

					// The element's attributes are applied on top of either the inherited copy or
					// fresh defaults.
					success = protoUnit.LoadXml(unit);

					if(!success)
					{
						FSim.Error("FSimProtoUnitManager::LoadXml: Error, LoadXml failed on PUID=" + protoUnitID + ".");
						continue;
					}
					else
					{
						mProtoUnitsByID.Add(protoUnit);
						// Names must be distinct, because Dictionary.Add throws on a repeated key.
						mProtoUnitsByName.Add(protoUnit.Name, protoUnit);
					}
				}
			}

			// Failures are logged and skipped element by element, and the method returns true
			// regardless.
			return(true);
		}

		public static FSimProtoUnit GetProtoUnit(string name)
		{
			if(name == null)
			{
				return(null);
			}

			FSimProtoUnit protoUnit;

			if(!mProtoUnitsByName.TryGetValue(name, out protoUnit))
			{
				return(null);
			}

			return(protoUnit);
		}

		public static FSimProtoUnit GetProtoUnit(int id)
		{
			if(id < 0 || id >= mProtoUnitsByID.Count)
			{
				return(null);
			}

			return(mProtoUnitsByID[id]);
		}

		public static void Clear()
		{
			mProtoUnitsByName.Clear();
			mProtoUnitsByID.Clear();
		}

		public static FSimDataFileList GetDataFiles()
		{
			return(mDataFiles);
		}

		protected static Dictionary<string, FSimProtoUnit> mProtoUnitsByName = new Dictionary<string, FSimProtoUnit>();
		protected static List<FSimProtoUnit> mProtoUnitsByID = new List<FSimProtoUnit>();

		protected static FSimDataFileList mDataFiles = new FSimDataFileList("FSimProtoUnitManager", LoadXml);
	}
}
