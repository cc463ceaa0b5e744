/*
 * Defines vanity crystals loaded from XML and a manager that indexes them by DBID and unlocks them
 * for a player. Each crystal holds requirements built by the requirement factory, and when all of
 * them pass for a FMetaRequirementData, the crystal hands its DBID to an unlock callback. The
 * manager keeps its list and lookup dictionary in static fields, so every instance shares the same
 * data. Its CheckRequirements runs the crystal checks, then the skin-option checks over the
 * player's owned cards.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TangoMeta
{
	public class FMetaProtoVanityCrystal
	{
		public int DBID { get; protected set; }
		public string Name { get; protected set; }
		public string Icon { get; protected set; }
		public bool LockedIsHidden { get; protected set; }
		public List<FRequirement<FMetaRequirementData>> Requirements { get; protected set; }

		/// <summary>
		/// Derives the returned id from the VanityCrystal entity type and DBID through
		/// FItemGDBIDHelper.
		/// </summary>
		public ulong GetGDBID()
		{
			ulong gdbid;
			FItemGDBIDHelper.GetGDBID(MetaChangeEntity.VanityCrystal, DBID, out gdbid);
			return gdbid;
		}

		/// <summary>
		/// Requirements is created before validation, so even a rejected crystal has an empty,
		/// non-null list. Require children that cannot be built or loaded are dropped.
		/// </summary>
		public bool LoadXml(XmlElement root)
		{
			DBID = root.GetAttrib("DBID", 0);
			Name = root.GetAttrib("Name", string.Empty);
			Icon = root.GetAttrib("Icon", string.Empty);
			if (!string.IsNullOrEmpty(Icon) && !Icon.EndsWith(".png"))
				Icon += ".png";
			LockedIsHidden = root.GetAttrib("LockedIsHidden", false);
			Requirements = new List<FRequirement<FMetaRequirementData>>();
			if (string.IsNullOrEmpty(Name))
			{
				FCoreUtil.Error("VanityCrystal has an invalid Name");
				return false;
			}
			if (string.IsNullOrEmpty(Icon))
			{
				FCoreUtil.Error("VanityCrystal has an invalid Icon");
				return false;
			}

			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
					continue;
				XmlElement element = node as XmlElement;
				if (element == null)
					continue;
				if (node.Name == "Require")
				{
					var req = FRequirement<FMetaRequirementData>.CreateFromXml(element, FMeta.LootTableManager);
					if (req != null)
					{
						req.Init();
						bool readSuccess = req.LoadXml(element);
						if (readSuccess)
							Requirements.Add(req);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Every requirement must pass, and an empty list passes. Each successful call invokes
		/// unlockFunc with this DBID again.
		/// </summary>
		public bool CheckRequirements(FMetaRequirementData data, Action<int> unlockFunc)
		{
			if (Requirements != null)
			{
				int numRequires = Requirements.Count;
				for (int i = 0; i < numRequires; i++)
				{
					bool result = Requirements[i].Evaluate(data);
					if (result == false)
						return false;
				}
			}
			if (unlockFunc != null)
				unlockFunc(DBID);
			return true;
		}
	}

	public class FMetaVanityManager
	{
		public enum VanityTypes
		{
			Crystal,
		}

		protected static List<FMetaProtoVanityCrystal> mVanityCrystalList = new List<FMetaProtoVanityCrystal>();
		protected static Dictionary<int, FMetaProtoVanityCrystal> mVanityCrystalsByDBID = new Dictionary<int, FMetaProtoVanityCrystal>();
		public List<FMetaProtoVanityCrystal> VanityCrystalList { get { return mVanityCrystalList; } }

		/// <summary>
		/// Every element child is read as a crystal, whatever its tag. A crystal that fails to load
		/// makes the result false, but loading continues; a repeated DBID logs an error and keeps
		/// the first crystal.
		/// </summary>
		public bool LoadXml(XmlElement root)
		{
			bool success = true;
			mVanityCrystalsByDBID.Clear();
			foreach (XmlNode node in root.ChildNodes)
			{
				if (node.NodeType != XmlNodeType.Element)
					continue;

				FMetaProtoVanityCrystal crystal = new FMetaProtoVanityCrystal();
				bool crystalReadSuccessful = crystal.LoadXml(node as XmlElement);
				if (crystalReadSuccessful)
				{
					if (mVanityCrystalsByDBID.ContainsKey(crystal.DBID))
					{
						FCoreUtil.Error("Duplicate VanityCrystal : " + crystal.DBID);
						continue;
					}
					mVanityCrystalList.Add(crystal);
					mVanityCrystalsByDBID.Add(crystal.DBID, crystal);
				}
				else
				{
					success = false;
				}
			}
			return success;
		}

		public bool HasVanityCrystalDBID(int crystalDBID)
		{
			if (mVanityCrystalsByDBID == null)
				return false;
			return mVanityCrystalsByDBID.ContainsKey(crystalDBID);
		}

		/// <summary>
		/// Returns the key that FCoreUtil.First yields from the dictionary, or -1 when no crystal
		/// is loaded.
		/// </summary>
		public int GetDefaultVanityCrystalDBID()
		{
			if (mVanityCrystalsByDBID != null && mVanityCrystalsByDBID.Count > 0)
				return FCoreUtil.First(mVanityCrystalsByDBID).Key;
			return -1;
		}

		// convert string to ID
		public FMetaProtoVanityCrystal GetProtoVanityCrystal(string name)
		{
			// Convert.ToInt32 throws on text that is not a whole number and turns null into 0, so
			// the name must be the DBID in digits: "12" finds crystal 12.
			int protoCardID = Convert.ToInt32(name);
			FMetaProtoVanityCrystal protoCrystal = null;
			if (mVanityCrystalsByDBID.TryGetValue(protoCardID, out protoCrystal))
				return protoCrystal;
			return null;
		}

		public FMetaProtoVanityCrystal GetProtoVanityCrystal(int dbid)
		{
			FMetaProtoVanityCrystal protoCrystal = null;
			if (mVanityCrystalsByDBID.TryGetValue(dbid, out protoCrystal))
				return protoCrystal;
			return null;
		}

		public string GetCrystalIcon(int dbid)
		{
			FMetaProtoVanityCrystal protoCrystal = null;
			if (mVanityCrystalsByDBID.TryGetValue(dbid, out protoCrystal))
				return protoCrystal.Icon;
			return string.Empty;
		}

		/// <summary>
		/// Passes the player's UnlockVanityCrystal as the callback, so each crystal whose
		/// requirements pass is unlocked by its DBID.
		/// </summary>
		public void CheckVanityCrystalRequirements(FMetaRequirementData data)
		{
			if (mVanityCrystalsByDBID == null)
				return;

			// check what vanity crystals are now complete
			foreach (var kvp in mVanityCrystalsByDBID)
			{
				if (kvp.Value != null)
				{
					kvp.Value.CheckRequirements(data, data.PlayerMeta.UnlockVanityCrystal);
				}
			}
		}

		/// <summary>
		/// For each owned card id, finds the sim proto card and its vanity card, then unlocks every
		/// option whose progress is complete. Cards without a proto or vanity entry are skipped.
		/// </summary>
		protected void CheckVanitySkinRequirements(FMetaRequirementData data)
		{
			if (data == null || data.PlayerMeta == null)
				return;
			
			foreach (var card in data.PlayerMeta.Cards)
			{
				TangoSim.FSimProtoCard protoCard = TangoSim.FSimProtoCardManager.GetProtoCard(card.Key);
				if (protoCard != null)
				{
					FProtoVanityCard vanityCard = FMeta.MetaCardManager.GetVanityCard(protoCard);
					if (vanityCard != null && vanityCard.VanityOptions != null)
					{
						foreach (FProtoVanityCardOption opt in vanityCard.VanityOptions.Values)
						{
							if (opt.IsComplete(data))
							{
								data.PlayerMeta.UnlockVanityOptionsOwned(opt.DBID);
							}
						}
					}
				}
			}
		}

		public void CheckRequirements(FMetaRequirementData data)
		{
			CheckVanityCrystalRequirements(data);
			CheckVanitySkinRequirements(data);
		}
	}

}
