/*
 * Carries one spell activation's context: source IDs, a list of target IDs, named effect results
 * and a few flags. It also moves that context between the simulation, the network stream,
 * savegames and sync logs. Callers fill it with AddTarget and AddResult, then read it back through
 * GetTargetAsUnit and GetTargetAsTile, or by name through GetResult and AIGetResult. Name lookups
 * try stored results first, then fall back to dotted paths resolved against the world, such as
 * "Target.0.Health" or "UnitCount.Enemy". NetWrite/NetRead and SaveInternal/LoadInternal each
 * depend on writing and reading fields in the same order.
 */
using System;
using System.Collections.Generic;
using SaveVersion = BXPCoreUtil.SaveVersionAttribute;
using SaveMember = BXPCoreUtil.SaveMemberAttribute;
using SaveEnum = BXPCoreUtil.SaveEnumerationAttribute;

namespace TangoSim
{
	/// <summary>
	/// Version 2 saves no longer carry the extra bool that LoadInternal skips for older saves.
	/// </summary>
	[SaveVersion(2)]
	public class FSimTargetData : ISaveRef
	{
		public List<FSimEffectResult> Results
		{
			get { return mResults; }
		}

		public List<FSimID> Targets
		{
			get { return mTargets; }
		}

		public FSimID SourceID { get; set; }
		public FSimID SecondarySourceID { get; set; }
		public bool Revenge { get; set; }
		public string SpellKey { get; set; }
		public bool SendChangeEvents { get; set; }
		public FSimID OnSummonUnitRestrictions { get; set; }

		/// <summary>
		/// Both lists are replaced with new instances by NetRead and LoadInternal, so a reference
		/// taken earlier from Results or Targets stops tracking this object after either call.
		/// </summary>
		protected List<FSimEffectResult> mResults = new List<FSimEffectResult>();
		protected List<FSimID> mTargets = new List<FSimID>();

		/// <summary>
		/// These are scratch lists for GetSimpleLogicalSimID, one pair per thread. A ThreadStatic
		/// field initializer would only run on the first thread, so they start null and are created
		/// on first use.
		/// </summary>
		[ThreadStatic]
		protected static List<string> mRecipientTags;
		[ThreadStatic]
		protected static List<FSimID> mRecipientSimIDs;

		// -------------------------
		// Public functions...
		// -------------------------
		public FSimTargetData()
		{
			// Init is public, so an instance can be reset and reused. The constructor calls it so
			// that new and reset objects start from the same defaults.
			Init();
		}

		public void Init()
		{
			SourceID = FSimID.Invalid;
			SecondarySourceID = FSimID.Invalid;
			mTargets.Clear();
			mResults.Clear();
			Revenge = false;
			SpellKey = "";
			SendChangeEvents = true;
		}

		/// <summary>
		/// The copy gets its own target and result lists. Each result goes through its own
		/// DeepCopy, so changing results on the copy leaves this instance's results as they were.
		/// </summary>
		public FSimTargetData DeepCopy()
		{
			FSimTargetData copy = new FSimTargetData();
			copy.SourceID = SourceID;
			copy.SecondarySourceID = SecondarySourceID;
			for (int i = 0; i < mTargets.Count; ++i)
			{
				copy.mTargets.Add(mTargets[i]);
			}
			for (int i = 0; i < mResults.Count; ++i)
			{
				copy.mResults.Add(mResults[i].DeepCopy());
			}
			copy.Revenge = Revenge;
			copy.SpellKey = SpellKey;
			copy.SendChangeEvents = SendChangeEvents;
			copy.OnSummonUnitRestrictions = OnSummonUnitRestrictions;
			return copy;
		}

		/// <summary>
		/// The field order here must match NetRead exactly.
		/// </summary>
		public void NetWrite(FBinWriter writer)
		{
			writer.Write(SourceID, false);
			writer.Write(SecondarySourceID, false);
			writer.WriteBinaryObjectList<FSimID>(mTargets, false);
			writer.WriteBinaryObjectList<FSimEffectResult>(mResults, false);
			writer.Write(Revenge);
			writer.Write(SpellKey);
			writer.Write(SendChangeEvents);
		}

		public void NetRead(FBinReader reader)
		{
			SourceID = reader.ReadBinaryObject<FSimID>(false);
			SecondarySourceID = reader.ReadBinaryObject<FSimID>(false);
			// The lists are replaced here instead of being refilled in place.
			mTargets = reader.ReadBinaryObjectList<FSimID>(false, false);
			mResults = reader.ReadBinaryObjectList<FSimEffectResult>(false, false);
			Revenge = reader.ReadBool();
			SpellKey = reader.ReadString();
			SendChangeEvents = reader.ReadBool();
		}

		public override string ToString()
		{
			string s = "Src=" + SourceID.ToString() +
				":SecSrc=" + SecondarySourceID.ToString();
			for (int i = 0; i < mTargets.Count; ++i)
			{
				s += ":Tgt[" + i + "]=" + mTargets[i].ToString();
			}
			s += ":Rev=" + Revenge + ":SpellKey=" + SpellKey;
			return s;
		}

		/// <summary>
		/// Appends without checking for duplicates or the ID type, and always returns true.
		/// </summary>
		public bool AddTarget(FSimID v, FSimWorld simWorld)
		{
			mTargets.Add(v);
			return true;
		}

		/// <summary>
		/// Resolves the owner of SourceID: the player of a unit or card, or the player ID looked up
		/// directly. Returns null when the unit or card is not found, or when the ID is of any
		/// other type, such as a tile.
		/// </summary>
		public FSimPlayer GetSourcePlayer(FSimWorld simWorld)
		{
			switch (SourceID.IDType)
			{
				case FSimID.IDTypes.Unit:
					{
						FSimUnit srcUnit = simWorld.GetUnitByID(SourceID.ID);
						if (srcUnit != null)
						{
							return srcUnit.Player;
						}
						break;
					}
				case FSimID.IDTypes.Card:
					{
						FSimCard srcCard = simWorld.GetCardByID(SourceID.ID);
						if (srcCard != null)
						{
							return srcCard.Player;
						}
						break;
					}
				case FSimID.IDTypes.Player:
					{
						return simWorld.GetPlayer(SourceID.ID);
					}
			}
			return null;
		}

		/// <summary>
		/// Same resolution against the AI world. For a player ID it returns the FSimPlayer held by
		/// the AI player object.
		/// </summary>
		public FSimPlayer GetSourcePlayer(FSimAIWorld simWorld)
		{
			switch (SourceID.IDType)
			{
				case FSimID.IDTypes.Unit:
					{
						FSimAIUnit srcUnit = simWorld.GetUnit(SourceID.ID);
						if (srcUnit != null)
						{
							return srcUnit.Player;
						}
						break;
					}
				case FSimID.IDTypes.Card:
					{
						FSimAICard srcCard = simWorld.GetCard(SourceID.ID);
						if (srcCard != null)
						{
							return srcCard.Player;
						}
						break;
					}
				case FSimID.IDTypes.Player:
					{
						return simWorld.GetPlayer(SourceID.ID).Player;
					}
			}
			return null;
		}

		/// <summary>
		/// Resolves a dotted recipient tag into one sim ID through the world's GetLogicalSimIDs,
		/// using this object's source, targets and results as context. For example, "Enemy.Unit"
		/// becomes the tag list [Enemy, Unit], and a null or empty tag gives an empty list. Returns
		/// the first ID found, or FSimID.Invalid when the lookup fails or finds nothing.
		/// </summary>
		public FSimID GetSimpleLogicalSimID(FSimWorld simWorld, FRandom random, string recipientTag)
		{
			if (mRecipientTags == null)
			{
				mRecipientTags = new List<string>();
			}
			if (mRecipientSimIDs == null)
			{
				mRecipientSimIDs = new List<FSimID>();
			}
			mRecipientTags.Clear();
			if (!string.IsNullOrEmpty(recipientTag))
			{
				string[] sArr = recipientTag.Split('.');
				for (int i = 0; i < sArr.Length; ++i)
				{
					mRecipientTags.Add(sArr[i]);
				}
			}
			mRecipientSimIDs.Clear();
			FSimPlayer srcPlayer = this.GetSourcePlayer(simWorld);
			if (!simWorld.GetLogicalSimIDs(random, SourceID, FSimID.Invalid, srcPlayer, mRecipientTags, Targets, Results, mRecipientSimIDs))
			{
				return FSimID.Invalid;
			}
			if (mRecipientSimIDs.Count <= 0)
			{
				return FSimID.Invalid;
			}
			FSimID ret = mRecipientSimIDs[0];
			// Cleared after use so the per-thread list holds no stale IDs for the next call.
			mRecipientSimIDs.Clear();
			return ret;
		}

		/// <summary>
		/// Returns null for an out-of-range index or a non-unit target; otherwise returns the world
		/// lookup, which may also be null.
		/// </summary>
		public FSimUnit GetTargetAsUnit(int index, FSimWorld world)
		{
			if (index < 0 || index >= mTargets.Count)
			{
				return null;
			}
			if (mTargets[index].IDType != FSimID.IDTypes.Unit)
			{
				return null;
			}
			return world.GetUnitByID(mTargets[index].ID);
		}

		/// <summary>
		/// Tile counterpart of GetTargetAsUnit, returning FPoint2.invalid in the same failure
		/// cases.
		/// </summary>
		public FPoint2 GetTargetAsTile(int index, FSimWorld world)
		{
			if (index < 0 || index >= mTargets.Count)
			{
				return FPoint2.invalid;
			}
			if (mTargets[index].IDType != FSimID.IDTypes.Tile)
			{
				return FPoint2.invalid;
			}
			return world.ConvertIDToFPoint2(mTargets[index].ID);
		}

		/// <summary>
		/// Updates the entry with the same name and reference SimID, or adds a new one. Adding
		/// ("Damage", u1, "5") then ("Damage", u1, "7") leaves one entry holding "7", while
		/// ("Damage", u2, "3") adds a second entry. Always returns true.
		/// </summary>
		public bool AddResult(string name, FSimID referenceSimID, string result)
		{
			for (int i = 0; i < mResults.Count; ++i)
			{
				if (mResults[i].Name == name && mResults[i].SimID == referenceSimID)
				{
					mResults[i] = new FSimEffectResult(name, result, referenceSimID);
					return true;
				}
			}
			mResults.Add(new FSimEffectResult(name, result, referenceSimID));
			return true;
		}

		/// <summary>
		/// Resolves a result name in a fixed order: stored results, then "TriggerVariable.X",
		/// "Target.N.Property", "Source.Property" and "UnitCount.tags". Without a world, only
		/// stored results are searched. resultSimID is only set by the property lookups; stored
		/// results and trigger variables leave it Invalid.
		/// </summary>
		public bool GetResult(FSimWorld simWorld, string name, FSimID referenceSimID, out string result, out FSimID resultSimID)
		{
			result = "";
			resultSimID = FSimID.Invalid;

			string[] nameArr = name.Split('.');
			for (int i = 0; i < mResults.Count; ++i)
			{
				if (mResults[i].Name == name)
				{
					// The first stored entry with this exact name wins if its SimID equals the
					// reference or is FSimID.Ignore, which acts as a wildcard.
					if (mResults[i].SimID == referenceSimID || mResults[i].SimID == FSimID.Ignore)
					{
						result = mResults[i].Result;
						return true;
					}
				}
			}

			// Needs exactly two segments; for example, "TriggerVariable.Score" reads the variable
			// "Score". A missing variable returns false here instead of trying the later patterns.
			if (simWorld != null
				&& simWorld.Triggers != null
				&& name.Contains("TriggerVariable.")
				&& nameArr.Length == 2)
			{
				var variable = simWorld.Triggers.GetVariable(nameArr[1]);
				if (variable != null)
				{
					result = variable.Value.ToString();
					return true;
				}
				return false;
			}

			// For example, "Target.1.Health" reads the property "Health" of the second target. A
			// non-numeric or out-of-range index returns false.
			if (simWorld != null && nameArr.Length == 3 && nameArr[0] == "Target")
			{
				int targetIdx = 0;
				if (!int.TryParse(nameArr[1], out targetIdx))
				{
					return false;
				}
				if (targetIdx < 0 || targetIdx >= mTargets.Count)
				{
					return false;
				}
				var checkTarget = mTargets[targetIdx];
				string checkName = nameArr[2];
				return TryGetPropertyFromSimID(simWorld, checkTarget, checkName, out result, out resultSimID);
			}
			else if (simWorld != null && nameArr.Length == 2 && nameArr[0] == "Source")
			{
				var checkTarget = SourceID;
				string checkName = nameArr[1];
				return TryGetPropertyFromSimID(simWorld, checkTarget, checkName, out result, out resultSimID);
			}
			else if (simWorld != null && nameArr[0] == "UnitCount")
			{
				// Counts the source player's units matching the tags that follow "UnitCount"; for
				// example, "UnitCount.Enemy.Flying" uses [Enemy, Flying]. This only applies when
				// the source is a player ID.
				if (this.SourceID.IDType != FSimID.IDTypes.Player)
				{
					return false;
				}
				FSimPlayer player = this.GetSourcePlayer(simWorld);

				// Remove "UnitCount" string.
				List<string> tagList = new List<string>(nameArr.Length);
				for (int i = 1; i < nameArr.Length; i++)
				{
					tagList.Add(nameArr[i]);
				}
				List<FSimID> unitList = new List<FSimID>(64);
				simWorld.GetUnitsByTags(player, -1, -1, tagList, 1, unitList);
				result = unitList.Count.ToString();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unit IDs yield the named property and the unit's own SimID. Tile IDs yield "x, z" (for
		/// example "3, 7") and leave resultSimID Invalid. Card, player and other ID types return
		/// false.
		/// </summary>
		bool TryGetPropertyFromSimID(FSimWorld simWorld, FSimID simID, string property, out string result, out FSimID resultSimID)
		{
			result = "";
			resultSimID = FSimID.Invalid;
			switch(simID.IDType)
			{
				case FSimID.IDTypes.Card:
					return false;
				case FSimID.IDTypes.Unit:
					{
						FSimUnit unit = simWorld.GetUnitByID(simID.ID);
						if(unit == null)
						{
							return false;
						}
						result = unit.GetPropertyAsString(property);
						resultSimID = unit.SimID;
						return true;
					}
				case FSimID.IDTypes.Player:
					return false;
				case FSimID.IDTypes.Tile:
					{
						FPoint2 pt = simWorld.ConvertIDToFPoint2(simID.ID);
						result = pt.x.ToString() + ", " + pt.z.ToString();
						return true;
					}
			}
			return false;
		}

		/// <summary>
		/// AI-side variant of GetResult with fewer paths. Stored results match by name alone,
		/// ignoring their SimID, and only "Target.N.Property" and "UnitCount.tags" are resolved.
		/// There is no trigger-variable or Source lookup, and no result SimID.
		/// </summary>
		public bool AIGetResult(FSimAIWorld world, string name, out string result)
		{
			result = "";

			string[] nameArr = name.Split('.');
			for (int i = 0; i < mResults.Count; ++i)
			{
				if (mResults[i].Name == name)
				{
					result = mResults[i].Result;
					return true;
				}
			}
			if (world != null && nameArr.Length == 3 && nameArr[0] == "Target")
			{
				int targetIdx = 0;
				if (!int.TryParse(nameArr[1], out targetIdx))
				{
					return false;
				}
				if (targetIdx < 0 || targetIdx >= mTargets.Count)
				{
					return false;
				}
				switch (mTargets[targetIdx].IDType)
				{
					case FSimID.IDTypes.Card:
						return false;
					case FSimID.IDTypes.Unit:
						{
							FSimAIUnit unit = world.GetUnit(mTargets[targetIdx].ID);
							if (unit == null)
							{
								return false;
							}
							result = unit.GetPropertyAsString(nameArr[2]);
							return true;
						}
					case FSimID.IDTypes.Player:
						return false;
					case FSimID.IDTypes.Tile:
						{
							FPoint2 pt = world.World.ConvertIDToFPoint2(mTargets[targetIdx].ID);
							result = pt.x.ToString() + ", " + pt.z.ToString();
							return true;
						}
				}
			}
			else if (world != null && nameArr[0] == "UnitCount")
			{
				if (this.SourceID.IDType != FSimID.IDTypes.Player)
				{
					return false;
				}
				FSimPlayer player = world.World.GetPlayer(this.SourceID.ID);
				List<string> tagList = new List<string>();
				for (int i = 1; i < nameArr.Length; i++)
				{
					tagList.Add(nameArr[i]);
				}
				List <FSimAIUnit> unitList = world.GetUnitsByTags(tagList, player);
				result = unitList.Count.ToString();
				return true;
			}
			return false;
		}

		/// <summary>
		/// The write order must match LoadInternal.
		/// </summary>
		public void SaveInternal(FSavegameWriter writer)
		{
			FSaveNonRef.WriteList<FSimEffectResult>(writer, mResults);
			FSaveNonRef.WriteList<FSimID>(writer, mTargets);
			FSaveNonRef.Write<FSimID>(writer, SourceID);
			FSaveNonRef.Write<FSimID>(writer, SecondarySourceID);
			writer.Write(Revenge);
			writer.Write(SpellKey);
		}

		public void LoadInternal(FSavegameReader reader)
		{
			// v is the version recorded for this type in the save being read, which can be older
			// than the current version.
			int v = reader.GetVersion(typeof(FSimTargetData));
			mResults = FSaveNonRef.ReadList<FSimEffectResult>(reader);
			mTargets = FSaveNonRef.ReadList<FSimID>(reader);
			SourceID = FSaveNonRef.Read<FSimID>(reader);
			SecondarySourceID = FSaveNonRef.Read<FSimID>(reader);
			Revenge = reader.ReadBool();
			// Saves before version 2 stored an extra bool after Revenge; it is read and discarded
			// to keep the stream aligned.
			if (v < 2)
				reader.ReadBool();
			// SpellKey only exists from version 1 on; older saves get an empty key.
			if (v >= 1)
			{
				SpellKey = reader.ReadString();
			}
			else
			{
				SpellKey = "";
			}
		}

		/// <summary>
		/// Writes results and targets labelled by index, then the sources, Revenge and SpellKey, to
		/// the sync log.
		/// </summary>
		public void Sync(FSimSync sync)
		{
			for (int i = 0; i < mResults.Count; ++i)
			{
				sync.Log("Result[" + i + "]", mResults[i].ToString());
			}
			for (int i = 0; i < mTargets.Count; ++i)
			{
				sync.Log("Target[" + i + "]", mTargets[i].ToString());
			}
			sync.Log("SourceID", SourceID.ToString());
			sync.Log("SecondarySourceID", SecondarySourceID.ToString());
			sync.Log("Revenge", Revenge);
			sync.Log("SpellKey", SpellKey);
		}
	}
}
