/*
 * Describes the creation, update or removal of one quest instance in the Quest bucket.
 * CreateCreate and CreateUpdate copy a whole FQuest snapshot, including its requirement counters.
 * CreateUpdateTimersOnly and CreateRemove set only the optional last pick and abandon times and,
 * for removal, the quest DBID. ReadChildData gates later fields on the version it reads. The text
 * form carries just the instance ID, creation time and quest DBID, and resolves the DBID by number
 * or by name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
	[MetaChange(MetaChangeEntity.Quest)]
	public class FMetaChangeQuest : FMetaChange, IAwardable
	{
		/// <summary>
		/// Version 3 is the layout WriteChildData emits. IsNew (from version 2) and the two
		/// nullable timers (from version 3) are read only when the stream's version is at least
		/// that high.
		/// </summary>
		const uint cCurrentVersion = 3;

		[JsonProperty]
		public ulong QuestInstanceID { get; protected set; }
		[JsonProperty]
		public DateTime QuestCreatedOnUTC { get; protected set; }
		[JsonProperty]
		public int QuestDBID { get; protected set; }
		[JsonProperty]
		public FQuest.States State { get; protected set; }
		[JsonProperty]
		public DateTime RefreshTime { get; protected set; }
		[JsonProperty]
		public bool IsNew { get; protected set; }
		[JsonProperty]
		public Dictionary<string, int> Requirements { get; protected set; }

		/// <summary>
		/// Null means the change carries no new value for the time; the factory methods pass null
		/// by default.
		/// </summary>
		[JsonProperty]
		public DateTime? UpdateLastQuestPickTime { get; protected set; }
		[JsonProperty]
		public DateTime? UpdateLastQuestAbandonTime { get; protected set; }

		public override string GetLootString()
		{
			return base.GetLootString() + "." + QuestInstanceID + "." + QuestCreatedOnUTC + "." + QuestDBID;
		}

		/// <summary>
		/// Similarity needs the base check and the same quest DBID. Instance ID, state and
		/// requirements are ignored, so two instances of one quest template count as similar.
		/// </summary>
		public override bool IsSimilarTo(FMetaChange other)
		{
			if (!base.IsSimilarTo(other)) { return false; }
			FMetaChangeQuest o = other as FMetaChangeQuest;
			if (o == null) { return false; }
			if (o.QuestDBID != QuestDBID) { return false; }
			return true;
		}

		public override MetaChangeBucket GetBucket()
		{
			return MetaChangeBucket.Quest;
		}

		public ulong? GetGDBID()
		{
			ulong GDBID = 0;
			FItemGDBIDHelper.GetGDBID(Entity, QuestDBID, out GDBID);
			return GDBID;
		}

		/// <summary>
		/// Every verb maps to NoHardAward, so quest changes never report a hard award of their own.
		/// </summary>
		public HardAwardTypes GetHardAwardType()
		{
			switch (Verb)
			{
				case MetaChangeVerb.Create:
					return HardAwardTypes.NoHardAward;
				case MetaChangeVerb.Remove:
					return HardAwardTypes.NoHardAward;
				default:
					return HardAwardTypes.NoHardAward;
			}
		}

		public FMetaChangeQuest()
			:base()
		{
			Requirements = new Dictionary<string, int>();
			UpdateLastQuestPickTime = null;
			UpdateLastQuestAbandonTime = null;
		}

		/// <summary>
		/// Requirements gets a new dictionary with the same entries, so later edits to either map
		/// do not reach the other. When other has none it stays null, since this constructor does
		/// not run the parameterless one.
		/// </summary>
		public FMetaChangeQuest(FMetaChangeQuest other) : base(other)
		{
			if (other.Requirements != null)
			{
				Requirements = new Dictionary<string, int>(other.Requirements);
			}
			QuestInstanceID = other.QuestInstanceID;
			QuestCreatedOnUTC = other.QuestCreatedOnUTC;
			QuestDBID = other.QuestDBID;
			State = other.State;
			RefreshTime = other.RefreshTime;
			IsNew = other.IsNew;
			UpdateLastQuestPickTime = other.UpdateLastQuestPickTime;
			UpdateLastQuestAbandonTime = other.UpdateLastQuestAbandonTime;
		}

		public FMetaChangeQuest(MetaChangeVerb verb, int quantity) : base(verb, quantity)
		{ }

		public static FMetaChange CreateCreate(FQuest quest, DateTime? updateLastQuestPickTime = null, DateTime? updateLastQuestAbandonTime = null)
		{
			return new FMetaChangeQuest(MetaChangeVerb.Create, 1)
			{
				QuestInstanceID = quest.QuestInstanceID,
				QuestCreatedOnUTC = quest.QuestCreatedOnUTC,
				QuestDBID = quest.Quest.DBID,
				State = quest.State,
				RefreshTime = quest.QuestRefreshTime,
				Requirements = quest.GetRequirements(),
				IsNew = quest.IsNew,
				UpdateLastQuestPickTime = updateLastQuestPickTime,
				UpdateLastQuestAbandonTime = updateLastQuestAbandonTime,
			};
		}

		public static FMetaChange CreateUpdate(FQuest quest, DateTime? updateLastQuestPickTime = null, DateTime? updateLastQuestAbandonTime = null)
		{
			return new FMetaChangeQuest(MetaChangeVerb.Update, 1)
			{
				QuestInstanceID = quest.QuestInstanceID,
				QuestCreatedOnUTC = quest.QuestCreatedOnUTC,
				QuestDBID = quest.Quest.DBID,
				State = quest.State,
				RefreshTime = quest.QuestRefreshTime,
				Requirements = quest.GetRequirements(),
				IsNew = quest.IsNew,
				UpdateLastQuestPickTime = updateLastQuestPickTime,
				UpdateLastQuestAbandonTime = updateLastQuestAbandonTime,
			};
		}

		/// <summary>
		/// Leaves QuestDBID 0, QuestInstanceID 0 and Requirements null; only the two timers carry
		/// meaning.
		/// </summary>
		public static FMetaChange CreateUpdateTimersOnly(DateTime? updateLastQuestPickTime = null, DateTime? updateLastQuestAbandonTime = null)
		{
			return new FMetaChangeQuest(MetaChangeVerb.Update, 1)
			{
				UpdateLastQuestPickTime = updateLastQuestPickTime,
				UpdateLastQuestAbandonTime = updateLastQuestAbandonTime,
			};
		}

		public static FMetaChange CreateRemove(int dbid, DateTime? updateLastQuestPickTime = null, DateTime? updateLastQuestAbandonTime = null)
		{
			return new FMetaChangeQuest(MetaChangeVerb.Remove, 1)
			{
				QuestDBID = dbid,
				UpdateLastQuestPickTime = updateLastQuestPickTime,
				UpdateLastQuestAbandonTime = updateLastQuestAbandonTime,
			};
		}

		/// <summary>
		/// Takes exactly three parts: instance ID, creation time and quest reference. Unlike the
		/// count check, bad ID or time text does not fail; it falls back to 0 and
		/// DateTime.MinValue. An unknown quest still returns true, with QuestDBID -1.
		/// </summary>
		public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
		{
			if (!base.ParseBase(verb, quantity))
			{
				return false;
			}
			if (detail.Count != 3)
			{
				FCoreUtil.Warning("Detail for FMetaChangeQuest has incorrect count({0})", detail.Count);
				return false;
			}
			ulong GDBID = 0;
			if (!ulong.TryParse(detail[0], out GDBID))
			{
				GDBID = 0;
			}
			DateTime createTime = DateTime.MinValue;
			if (!DateTime.TryParse(detail[1], out createTime))
			{
				createTime = DateTime.MinValue;
			}
			QuestInstanceID = GDBID;
			QuestCreatedOnUTC = createTime;
			QuestDBID = ResolveQuestName(detail[2]);
			return true;
		}

		/// <summary>
		/// Tries the text as a numeric DBID first and falls back to a lookup by name whenever that
		/// finds nothing. For example, "42" with no quest 42 is then looked up as the name "42"; a
		/// miss on both returns -1.
		/// </summary>
		protected int ResolveQuestName(string detail)
		{
			int questDBID;
			var q = (FProtoQuest)null;
			if (int.TryParse(detail, out questDBID))
			{
				q = FMeta.QuestManager.GetQuestByDBID(questDBID);
			}

			// If we don't find it by numeric, try by name.
			if (q == null)
				q = FMeta.QuestManager.GetQuest(detail);

			if (q != null)
				questDBID = q.DBID;
			else
				questDBID = -1;
			return questDBID;
		}

		public override bool ReadChildData(FBinReader reader)
		{
			uint version = reader.ReadUInt();
			if (version >= 0)
			{
				QuestInstanceID = reader.ReadUlong();
				QuestCreatedOnUTC = reader.ReadDateTime();
			}
			else
			{
				QuestInstanceID = 0;
				QuestCreatedOnUTC = DateTime.MinValue;
			}
			QuestDBID = reader.ReadInt();
			State = reader.ReadUnremappedEnumFromInt<FQuest.States>(FQuest.States.None);
			RefreshTime = reader.ReadDateTime();
			Requirements = reader.ReadStringIntDictionary(false);
			if (version >= 2)
			{
				IsNew = reader.ReadBool();
			}
			if (version >= 3)
			{
				UpdateLastQuestPickTime = reader.ReadNullableDateTime();
				UpdateLastQuestAbandonTime = reader.ReadNullableDateTime();
			}
			else
			{
				UpdateLastQuestPickTime = null;
				UpdateLastQuestAbandonTime = null;
			}
			return true;
		}

		public override void WriteChildData(FBinWriter writer)
		{
			writer.Write(cCurrentVersion);
			writer.Write(QuestInstanceID);
			writer.Write(QuestCreatedOnUTC);
			writer.Write(QuestDBID);
			writer.Write((int)State);
			writer.Write(RefreshTime);
			writer.Write(Requirements);
			writer.Write(IsNew);
			writer.WriteNullableDateTime(UpdateLastQuestPickTime);
			writer.WriteNullableDateTime(UpdateLastQuestAbandonTime);
		}
	}
}
