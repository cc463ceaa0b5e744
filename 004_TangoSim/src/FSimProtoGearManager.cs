/*
 * Keeps a static registry of gear prototypes, indexed both by list position (the ID) and by full
 * name. AddProtoGears registers a file with a data-file list built with LoadXml as its callback,
 * then logs how much the registry grew. Each ProtoGear element goes through CreateProtoGear, which
 * either copies a named parent or starts a fresh Init, then applies the element's XML and stores
 * the result in both indexes. A parent must already be registered, so parents have to load before
 * their children.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TangoSim
{
	public class FSimProtoGearManager
	{
		public static int								NumberProtoGears { get { return mProtoGearsByID.Count; } }
    	public static List<FSimProtoGear>				SortedGears { get { return mSortedProtoGears; } }

		public static bool								AddProtoGears(string filename)
		{
			int oldCount = mProtoGearsByID.Count;

			mDataFiles.AddCanonicalFile(filename);

			// The loaded count is the registry size after the call minus the size before it.
			FSim.LogFile(string.Concat("FSimProtoGearManager::AddProtoGears: Complete, loaded ", mProtoGearsByID.Count - oldCount, " ProtoGears from '", filename, "'."));
			return true;
		}

		// string namePrefix is passed so we can merge different gear sets into one name space.
		public static FSimProtoGear						CreateProtoGear(XmlElement root, string namePrefix)
		{
			FSimProtoGear protoGear = null;
			// The ID is the next list position, so GetProtoGear(int) can index directly; a failed
			// load adds nothing and consumes no ID.
			int id = mProtoGearsByID.Count;

			string parent = root.GetAttrib<string>("Parent", "");
			if (!string.IsNullOrEmpty(parent))
			{
				FSimProtoGear parentGear = GetProtoGear(parent);
				if (parentGear == null)
				{
					FSim.Error("FSimProtoGearManager::CreateProtoGear: Error, '" + root.GetAttrib<string>("Name") + "' specified non-existent parent '" + parent + "'.");
					return null;
				}

				protoGear = parentGear.DeepCopy(id, namePrefix);
				// The copy's tags already include the parent's base tag, and this records that tag
				// as the parent.
				protoGear.ParentTagID = parentGear.BaseTagID;
			}

			if (protoGear == null)
			{
				protoGear = new FSimProtoGear();
				protoGear.Init(id);
			}

			bool success = protoGear.LoadXml(root, namePrefix);
			if (!success)
			{
				FSim.Error("FSimProtoGearManager::CreateProtoGear: Error, LoadXml failed on PCID=" + id + ".");
				return null;
			}

			mProtoGearsByID.Add(protoGear);
			// Dictionary.Add throws on a duplicate key, but LoadXml first rejects any name that is
			// already a tag.
			mProtoGearsByName.Add(protoGear.Name, protoGear);

			return protoGear;
		}

		public static bool								LoadXml(XmlElement root)
		{
			foreach (XmlNode childNode in root.ChildNodes)
			{
				if (childNode.NodeType == XmlNodeType.Element)
				{
					XmlElement childElement = childNode as XmlElement;
					if (childElement.Name == "ProtoGear")
					{
						// The return value is ignored, so this method returns true even when
						// individual gears fail to load.
						CreateProtoGear(childElement, "");
					}
				}
			}

			return true;
		}

		public static FSimProtoGear						GetProtoGear(string name)
		{
			if (name == null)
			{
				return null;
			}

			FSimProtoGear found;
			if (!mProtoGearsByName.TryGetValue(name, out found))
			{
				return null;
			}

			return found;
		}

		public static FSimProtoGear						GetProtoGear(int id)
		{
			if (id < 0 || id >= mProtoGearsByID.Count)
			{
				return null;
			}

			return mProtoGearsByID[id];
		}

		public static FSimDataFileList					GetDataFiles()
		{
			return mDataFiles;
		}

		/// <summary>
		/// Tags registered with FSimTagManager and the entries in mDataFiles are left as they are.
		/// </summary>
		public static void								Clear()
		{
			mProtoGearsByName.Clear();
			mProtoGearsByID.Clear();
		    mSortedProtoGears.Clear();
		}

		protected static Dictionary<string, FSimProtoGear>	mProtoGearsByName = new Dictionary<string, FSimProtoGear>();
		protected static List<FSimProtoGear>				mProtoGearsByID = new List<FSimProtoGear>();
        protected static List<FSimProtoGear>				mSortedProtoGears = new List<FSimProtoGear>();
        protected static FSimDataFileList					mDataFiles = new FSimDataFileList("FSimProtoGearManager", LoadXml);
	}
}
