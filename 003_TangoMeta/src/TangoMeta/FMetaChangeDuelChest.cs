/*
 * Carries a snapshot of a player's duel chest progress and crystal and bonus point totals as a Set
 * change in the Reward bucket. CreateSet fills all seven values. The same seven travel as dotted
 * text through GetLootString and back through ParseDetail, and as binary through WriteChildData
 * and ReadChildData behind a leading version word; each path has its own fixed field order. The
 * copy constructor duplicates all seven on top of the base copy, so a new field has to be added to
 * the copy constructor and to all three paths, in the same order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
	/// <summary>
	/// records the change to a player's daily duel chest count
	/// </summary>
	[MetaChange(MetaChangeEntity.DuelChest)]
	public class FMetaChangeDuelChest : FMetaChange, INotAwardable
	{
        /// <summary>
        /// Binary format version written ahead of the fields. ReadChildData reads it but takes the
        /// same field layout for any value, so a change to the layout needs a branch there keyed on
        /// this number.
        /// </summary>
        const uint cCurrentVersion = 0;

        /// <summary>
		/// the quest dbid of the daily duel quest
		/// </summary>
		[JsonProperty]
		public int DuelChestDBID { get; protected set; }

		/// <summary>
		/// the number of wins toward a duel chest
		/// </summary>
		[JsonProperty]
		public int DuelChestPoints { get; protected set; }

		/// <summary>
		/// date when daily duel chest requirement will reset
		/// </summary>
		[JsonProperty]
		public DateTime DuelChestCooldown { get; protected set; }

        /// <summary>
        /// the overall crystal points assigned
        /// </summary>
        [JsonProperty]
        public int CrystalPoints { get; protected set; }

        /// <summary>
        /// the clamped total crystal points
        /// </summary>
        [JsonProperty]
        public int ClampedCrystalPoints { get; protected set; }

        /// <summary>
        /// the overall bonus points assigned (but not converted to crystal points yet)
        /// </summary>
        [JsonProperty]
        public int BonusPoints { get; protected set; }

        /// <summary>
        /// the clamped total bonus points
        /// </summary>
        [JsonProperty]
        public int ClampedBonusPoints { get; protected set; }

        /// <summary>
        /// Appends the seven values to the base loot string with dots, for example base text then
        /// 12.3.&lt;cooldown&gt;.40.40.5.5. The cooldown comes from DateTime.ToString with the
        /// current culture, so ParseDetail's DateTime.TryParse must be able to read it back.
        /// </summary>
        public override string GetLootString()
		{
			// All seven fields appear here, in the order ParseDetail reads them.
			string lootString = string.Format("{0}.{1}.{2}.{3}.{4}.{5}.{6}.{7}", base.GetLootString(), DuelChestDBID.ToString(), DuelChestPoints.ToString(), DuelChestCooldown.ToString(),
				CrystalPoints.ToString(), ClampedCrystalPoints.ToString(), BonusPoints.ToString(), ClampedBonusPoints.ToString());
			return lootString;
		}

		/// <summary>
		/// Two duel chest changes count as similar when the base considers them similar and they
		/// name the same duel quest DBID. Points, cooldown and the crystal and bonus totals are not
		/// compared.
		/// </summary>
		public override bool IsSimilarTo(FMetaChange other)
		{
			if (!base.IsSimilarTo(other)) { return false; }
			FMetaChangeDuelChest o = other as FMetaChangeDuelChest;
			if (o == null) { return false; }
			if (o.DuelChestDBID != DuelChestDBID) { return false; }
			return true;
		}

		public override MetaChangeBucket GetBucket()
		{
			return MetaChangeBucket.Reward;
		}

		public FMetaChangeDuelChest()
		{ }

		public FMetaChangeDuelChest(FMetaChangeDuelChest other)
			: base(other)
		{
			DuelChestDBID = other.DuelChestDBID;
			DuelChestPoints = other.DuelChestPoints;
			DuelChestCooldown = other.DuelChestCooldown;
            CrystalPoints = other.CrystalPoints;
            ClampedCrystalPoints = other.ClampedCrystalPoints;
            BonusPoints = other.BonusPoints;
            ClampedBonusPoints = other.ClampedBonusPoints;
        }

		public FMetaChangeDuelChest(MetaChangeVerb verb)
			: base(verb, 1)
		{ }

		/// <summary>
		/// Builds a Set change with quantity 1 through the verb constructor; every field is given,
		/// so no property keeps its default.
		/// </summary>
		public static FMetaChangeDuelChest CreateSet(int newDuelChestDBID, int newDuelChestPoints, DateTime newDuelChestCooldown, 
                                                     int crystalPoints, int clampedCrystalPoints, int bonusPoints, int clampedBonusPoints)
		{
			return new FMetaChangeDuelChest(MetaChangeVerb.Set) { DuelChestDBID = newDuelChestDBID, DuelChestPoints = newDuelChestPoints, DuelChestCooldown = newDuelChestCooldown,
                                                                  CrystalPoints = crystalPoints, ClampedCrystalPoints = clampedCrystalPoints, BonusPoints = bonusPoints, ClampedBonusPoints = clampedBonusPoints };
		}

		/// <summary>
		/// Expects exactly seven detail strings in GetLootString's order, after the base part is
		/// handled. Each is parsed into a local first, and the properties are assigned only once
		/// all seven parse, so any bad value returns false and leaves the seven properties as they
		/// were.
		/// </summary>
		public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
		{
			if (!base.ParseBase(verb, quantity))
			{
				return false;
			}
			if (detail.Count != 7)
			{
				FCoreUtil.Warning("Detail for FMetaChangeDuelChest has incorrect count({0})", detail.Count);
				return false;
			}
			int duelChestDBID = -1;
			if (!int.TryParse(detail[0], out duelChestDBID))
			{
				return false;
			}
			int duelChestPoints = 0;
			if (!int.TryParse(detail[1], out duelChestPoints))
			{
				return false;
			}
			DateTime duelChestCooldown = DateTime.MinValue;
			// The cooldown is read with DateTime.TryParse under the current culture, so text
			// written under a different culture may fail here.
			if (!DateTime.TryParse(detail[2], out duelChestCooldown))
			{
				return false;
			}

            int crystalPoints = 0;
            if (!int.TryParse(detail[3], out crystalPoints))
            {
                return false;
            }

            int clampedCrystalPoints = 0;
            if (!int.TryParse(detail[4], out clampedCrystalPoints))
            {
                return false;
            }

            int bonusPoints = 0;
            if (!int.TryParse(detail[5], out bonusPoints))
            {
                return false;
            }

            int clampedBonusPoints = 0;
            if (!int.TryParse(detail[6], out clampedBonusPoints))
            {
                return false;
            }

            DuelChestDBID = duelChestDBID;
			DuelChestPoints = duelChestPoints;
			DuelChestCooldown = duelChestCooldown;
            CrystalPoints = crystalPoints;
            ClampedCrystalPoints = clampedCrystalPoints;
            BonusPoints = bonusPoints;
            ClampedBonusPoints = clampedBonusPoints;
            return true;
		}

		/// <summary>
		/// Reads the fields in exactly WriteChildData's order; reading the version value first
		/// moves the stream position onto the first field.
		/// </summary>
		public override bool ReadChildData(FBinReader reader)
		{
			uint version = reader.ReadUInt();
			DuelChestDBID = reader.ReadInt();
			DuelChestPoints = reader.ReadInt();
			DuelChestCooldown = reader.ReadDateTime();
            CrystalPoints = reader.ReadInt();
            ClampedCrystalPoints = reader.ReadInt();
            BonusPoints = reader.ReadInt();
            ClampedBonusPoints = reader.ReadInt();
            return true;
		}

		public override void WriteChildData(FBinWriter writer)
		{
			writer.Write(cCurrentVersion);
			writer.Write(DuelChestDBID);
			writer.Write(DuelChestPoints);
			writer.Write(DuelChestCooldown);
            writer.Write(CrystalPoints);
            writer.Write(ClampedCrystalPoints);
            writer.Write(BonusPoints);
            writer.Write(ClampedBonusPoints);
        }
	}
}
