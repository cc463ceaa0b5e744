/*
 * Loads taunt definitions from XML into static lookups by name and by DBID, an ordered list and a
 * list of categories, and passes the taunts a player's data qualifies for to that player's
 * UnlockTaunt. FMetaProtoTaunt parses and validates one Taunt element, including its Require
 * children, and tests those requirements. FMetaTauntManager accepts or rejects each parsed taunt
 * against the ones already loaded. The collections are static while the accessors are instance
 * members, so all manager instances see and replace the same data.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using TangoMeta;
using TangoSim;

namespace TangoMeta
{
	public class FMetaProtoTaunt
	{
		public int DBID { get; protected set; }
		public string Name { get; protected set; }
		public string Category { get; protected set; }
		public string Icon { get; protected set; }
		public List<FRequirement<FMetaRequirementData>> Requirements { get; protected set; }

		public bool LoadXml(XmlElement root)
		{
			// Defaults to 0 when absent, so a second taunt without a DBID clashes with the first
			// and the manager rejects it.
			DBID = FXmlElementExtensions.GetAttrib(root, "DBID", 0);

			Name = FXmlElementExtensions.GetAttrib(root, "Name", string.Empty);
			if (string.IsNullOrEmpty(Name))
			{
				FCoreUtil.Error("Taunt has an invalid Name.");
				return false;
			}

			Category = FXmlElementExtensions.GetAttrib(root, "Category", string.Empty);
			if (string.IsNullOrEmpty(Category))
			{
				FCoreUtil.Error("Taunt has an invalid Category.");
				return false;
			}

			Icon = FXmlElementExtensions.GetAttrib(root, "Icon", string.Empty);
			// Appends the extension only when it is missing: "wave" becomes "wave.png", "wave.png"
			// is left alone, and an empty Icon stays empty.
			if (!string.IsNullOrEmpty(Icon) && !Icon.EndsWith(".png"))
			{
				Icon += ".png";
			}

			Requirements = new List<FRequirement<FMetaRequirementData>>();
			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					var requireNode = node as XmlElement;
					if (requireNode == null)
						continue;

					if (node.Name != "Require")
						continue;

					var req = FRequirement<FMetaRequirementData>.CreateFromXml(requireNode, FMeta.LootTableManager);
					if (req == null)
						continue;

					req.Init();
					bool ok = req.LoadXml(requireNode);

					if (!ok)
						continue;

					Requirements.Add(req);
				}
			}

			return true;
		}

		/// <summary>
		/// Every requirement must pass, and the loop stops at the first failure; with no
		/// requirements the check passes, and unlockFunc receives the taunt Name on each passing
		/// call.
		/// </summary>
		public bool CheckRequirements(FMetaRequirementData data, Action<string> unlockFunc)
		{
			if (Requirements != null)
			{
				int count = Requirements.Count;
				for (int i = 0; i < count; ++i)
				{
					if (!Requirements[i].Evaluate(data))
						return false;
				}
			}

			if (unlockFunc != null)
			{
				unlockFunc(Name);
			}

			return true;
		}
	}

	public class FMetaTauntManager
	{
		protected static List<string> mTauntCategories = new List<string>();
		public List<string> TauntCategories
		{
			get { return mTauntCategories; }
		}

		protected static Dictionary<string, FMetaProtoTaunt> mTaunts = new Dictionary<string, FMetaProtoTaunt>();
		protected static Dictionary<int, FMetaProtoTaunt> mTauntsByDBID = new Dictionary<int, FMetaProtoTaunt>();
		protected static List<FMetaProtoTaunt> mTauntList = new List<FMetaProtoTaunt>();
		public List<FMetaProtoTaunt> TauntList
		{
			get { return mTauntList; }
		}

		public bool LoadXml(XmlElement root)
		{
			//Empty the lists
			mTauntCategories.Clear();
			mTaunts.Clear();
			mTauntList.Clear();
			mTauntsByDBID.Clear();

			bool result = true;

			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					// Elements with any other name are ignored without affecting the result.
					if (node.Name == "Taunt")
					{
						var protoTaunt = new FMetaProtoTaunt();
						bool ret = protoTaunt.LoadXml(node as XmlElement);
						if (ret)
						{
							if (mTaunts.ContainsKey(protoTaunt.Name))
							{
								FCoreUtil.Error("ERROR: Duplicate Taunt='" + protoTaunt.Name + "'.");
							}
							else if (mTauntsByDBID.ContainsKey(protoTaunt.DBID))
							{
								FCoreUtil.Error("Duplicate Taunt : " + protoTaunt.DBID);
							}
							else
							{
								// Categories are recorded in first-seen order, and only for
								// accepted taunts, so a category index depends on the order of
								// Taunt elements in the file.
								if (!mTauntCategories.Contains(protoTaunt.Category))
								{
									mTauntCategories.Add(protoTaunt.Category);
								}
								mTaunts.Add(protoTaunt.Name, protoTaunt);
								mTauntList.Add(protoTaunt);
								mTauntsByDBID.Add(protoTaunt.DBID, protoTaunt);
							}
						}
						else
						{
							result = false;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Indexes into the first-seen category order; an out-of-range ID gives an empty string
		/// rather than throwing.
		/// </summary>
		public string GetCategoryName(int categoryID)
		{
			if(categoryID < 0 || categoryID >= mTauntCategories.Count) { return ""; }
			return mTauntCategories[categoryID];
		}

		public FMetaProtoTaunt GetProtoTaunt(int dbid)
		{
			FMetaProtoTaunt taunt = null;
			if (mTauntsByDBID.TryGetValue(dbid, out taunt))
			{
				return taunt;
			}
			return null;
		}

		public FMetaProtoTaunt GetProtoTaunt(string name)
		{
			FMetaProtoTaunt taunt = null;
			if (mTaunts.TryGetValue(name, out taunt))
			{
				return taunt;
			}
			return null;
		}

		/// <summary>
		/// Unknown names are dropped, so the result can be shorter than the input and lose its
		/// positional match with it.
		/// </summary>
		public List<int> NamesToDBIDs(List<string> tauntNames)
		{
			List<int> tauntDBIDs = new List<int>();

			if (tauntNames != null)
			{
				for (int i = 0; i < tauntNames.Count; i++)
				{
					var tauntProto = GetProtoTaunt(tauntNames[i]);
					if (tauntProto != null)
					{
						tauntDBIDs.Add(tauntProto.DBID);
					}
				}
			}

			return tauntDBIDs;
		}

		/// <summary>
		/// Mirrors NamesToDBIDs: unknown DBIDs are skipped, and a null input gives an empty list.
		/// </summary>
		public List<string> DBIDsToNames(List<int> tauntDbids)
		{
			List<string> tauntCategories = new List<string>();

			if (tauntDbids != null)
			{
				for (int i = 0; i < tauntDbids.Count; i++)
				{
					var tauntProto = GetProtoTaunt(tauntDbids[i]);
					if (tauntProto != null)
					{
						tauntCategories.Add(tauntProto.Name);
					}
				}
			}

			return tauntCategories;
		}

		public void CheckRequirements(FMetaRequirementData data)
		{
			if (mTaunts == null)
				return;

			int numTaunts = mTauntList.Count;
			for (int i = 0; i < numTaunts; ++i)
			{
				// Checks each taunt in load order; each one that passes has its Name handed to the
				// player's UnlockTaunt.
				mTauntList[i].CheckRequirements(data, data.PlayerMeta.UnlockTaunt);
			}
		}
	}
}
