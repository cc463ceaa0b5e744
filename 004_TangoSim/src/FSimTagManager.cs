/*
 * Assigns sequential integer IDs to tag names, held in a static name-to-tag dictionary. Init must
 * run before any lookup, because mTags starts out null. Init creates the two built-in tags first,
 * so on a fresh or cleared state All gets 0 and None gets 1. AddTags loads a file through the
 * shared data file list, which calls LoadXml to register each named element. Clear drops
 * everything and runs Init again.
 */
using System.Collections.Generic;
using System.Xml;

namespace TangoSim
{
	public class FSimTagManager
	{
		public static int AllTagID
		{
			get
			{
				return(mAllTagID);
			}
		}

		public static int NoneTagID
		{
			get
			{
				return(mNoneTagID);
			}
		}

		public static void Init()
		{
			// A second Init is reported and ignored; Clear nulls mTags first so that it can run
			// Init again.
			if(mTags != null)
			{
				FSim.Error("FSimTagManager::Init: Error, mTags is already allocated.");
				return;
			}

			mTags = new Dictionary<string, FSimTag>();

			mAllTagID = GetOrCreateTagID("All");
			mNoneTagID = GetOrCreateTagID("None");
		}

		public static bool AddTags(string filename)
		{
			int oldTagCount = mNextTagID;

			mDataFiles.AddCanonicalFile(filename);

			// The growth of mNextTagID counts only the tags newly created by this file.
			FSim.LogFile("FSimTagManager::AddTags: Complete, loaded " + (mNextTagID - oldTagCount) + " tags from '" + filename + "'.");
			return(true);
		}

		public static bool LoadXml(XmlElement root)
		{
			bool success = true;

			foreach (XmlNode child in root.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element)
				{
					XmlElement tag = child as XmlElement;

					string name = tag.GetAttrib("Name", "");
					if (string.IsNullOrEmpty(name))
					{
						continue;
					}

					// A name that is already known, including All and None, fails the load. The
					// remaining elements are still processed.
					if(GetTagID(name) >= 0)
					{
						FSim.Error("FSimTagManager::LoadXML: '" + name + "' already exists.");
						success = false;
						continue;
					}

					GetOrCreateTagID(name);
				}
			}

			return(success);
		}

		public static string GetTagName(int id)
		{
			// A linear search over all tags; an unknown ID returns null.
			foreach(KeyValuePair<string, FSimTag> ktvPair in mTags)
			{
				if(ktvPair.Value.ID == id)
				{
					return(ktvPair.Value.Name);
				}
			}

			return(null);
		}

		public static int GetTagID(string name)
		{
			if(name == null)
			{
				// -1 means unknown, both for null and for unregistered names.
				return(-1);
			}

			FSimTag tag;

			if(mTags.TryGetValue(name, out tag))
			{
				return(tag.ID);
			}

			return(-1);
		}

		public static int GetOrCreateTagID(string name)
		{
			FSimTag tag;

			if (mTags.TryGetValue(name, out tag))
			{
				return (tag.ID);
			}

			tag = new FSimTag();
			tag.Name = name;
			// IDs are never reused: with tags 0 to 4 registered, the next new name gets 5.
			tag.ID = mNextTagID;
			mTags.Add(tag.Name, tag);

			mNextTagID++;

			return(tag.ID);
		}

		public static FSimDataFileList GetDataFiles()
		{
			return(mDataFiles);
		}

		public static void Clear()
		{
			mTags = null;
			mNextTagID = 0;
			mAllTagID = -1;
			mNoneTagID = -1;

			Init();
		}

		protected static Dictionary<string, FSimTag> mTags = null;
		protected static int mNextTagID = 0;
		protected static int mAllTagID = -1;
		protected static int mNoneTagID = -1;
		
		protected static FSimDataFileList mDataFiles = new FSimDataFileList("FSimTagManager", LoadXml);
	}
}
