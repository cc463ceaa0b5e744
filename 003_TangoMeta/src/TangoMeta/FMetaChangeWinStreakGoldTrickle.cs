/*
 * Records a Set change in the Reward bucket holding a player's win-streak gold trickle state: a
 * trickle date, whether gold is being given, the streak, the next gold reward and a new daily
 * payout. CreateSet fills all five. They travel as dotted text through GetLootString and
 * ParseDetail and as binary through WriteChildData and ReadChildData, with each path using the
 * same field order. Only GoldTrickleDate carries the JsonProperty attribute.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
	/// <summary>
	/// records the change to a player's win streak gold trickle
	/// </summary>
	[MetaChange(MetaChangeEntity.WinStreakGoldTrickle)]
	public class FMetaChangeWinStreakGoldTrickle : FMetaChange, INotAwardable
	{
        const uint cCurrentVersion = 0;

        [JsonProperty]
		public DateTime GoldTrickleDate { get; protected set; }

		public bool IsGivingGold { get; protected set; }

		public int WinStreak { get; protected set; }

		public int NextGoldReward { get; protected set; }

		public int NewDailyPayout { get; protected set; }

		/// <summary>
		/// Values follow the base loot string in ParseDetail's order; IsGivingGold prints as True
		/// or False, which bool.TryParse accepts back.
		/// </summary>
		public override string GetLootString()
		{
			string lootString = string.Format("{0}.{1}.{2}.{3}.{4}.{5}", base.GetLootString(), GoldTrickleDate.ToString(), IsGivingGold.ToString(), WinStreak.ToString(), NextGoldReward.ToString(), NewDailyPayout.ToString());
			return lootString;
		}

		public override MetaChangeBucket GetBucket()
		{
			return MetaChangeBucket.Reward;
		}

		public FMetaChangeWinStreakGoldTrickle()
		{ }

		public FMetaChangeWinStreakGoldTrickle(FMetaChangeWinStreakGoldTrickle other)
			: base(other)
		{
			GoldTrickleDate = other.GoldTrickleDate;
			IsGivingGold = other.IsGivingGold;
			WinStreak = other.WinStreak;
			NextGoldReward = other.NextGoldReward;
			NewDailyPayout = other.NewDailyPayout;
		}

		public FMetaChangeWinStreakGoldTrickle(MetaChangeVerb verb)
			: base(verb, 1)
		{ }

		/// <summary>
		/// Quantity is fixed at 1 through the verb constructor, and all five fields are set.
		/// </summary>
		public static FMetaChangeWinStreakGoldTrickle CreateSet(DateTime goldTrickleDate, bool isGivingGold, int winStreak, 
			int nextGoldReward, int newDailyPayout)
		{
			return new FMetaChangeWinStreakGoldTrickle(MetaChangeVerb.Set) { GoldTrickleDate = goldTrickleDate, 
				IsGivingGold = isGivingGold, WinStreak = winStreak, NextGoldReward = nextGoldReward, NewDailyPayout = newDailyPayout };
		}


		/// <summary>
		/// Needs exactly five parts. Each is parsed into a local, and the properties are set only
		/// after all succeed, so a false return leaves all five as they were.
		/// </summary>
		public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
		{
			if (!base.ParseBase(verb, quantity))
			{
				return false;
			}
			if (detail.Count != 5)
			{
				FCoreUtil.Warning("Detail for FMetaChangeWinStreakGoldTrickle has incorrect count({0})", detail.Count);
				return false;
			}

			DateTime goldTrickleDate = DateTime.MinValue;
			if (!DateTime.TryParse(detail[0], out goldTrickleDate))
			{
				return false;
			}
			bool isGivingGold = false;
			if (!bool.TryParse(detail[1], out isGivingGold))
			{
				return false;
			}
			int winStreak = 0;
			if (!int.TryParse(detail[2], out winStreak))
			{
				return false;
			}
			int nextGoldReward = 0;
			if (!int.TryParse(detail[3], out nextGoldReward))
			{
				return false;
			}
			int newDailyPayout = 0;
			if (!int.TryParse(detail[4], out newDailyPayout))
			{
				return false;
			}

			GoldTrickleDate = goldTrickleDate;
			IsGivingGold = isGivingGold;
			WinStreak = winStreak;
			NextGoldReward = nextGoldReward;
			NewDailyPayout = newDailyPayout;
			return true;
		}

		/// <summary>
		/// Reads in WriteChildData's order after consuming the version word. There is no version
		/// branch, so the five fields must keep their order and types.
		/// </summary>
		public override bool ReadChildData(FBinReader reader)
		{
			uint version = reader.ReadUInt();
			GoldTrickleDate = reader.ReadDateTime();
			IsGivingGold = reader.ReadBool();
			WinStreak = reader.ReadInt();
			NextGoldReward = reader.ReadInt();
			NewDailyPayout = reader.ReadInt();
			return true;
		}

		public override void WriteChildData(FBinWriter writer)
		{
			writer.Write(cCurrentVersion);
			writer.Write(GoldTrickleDate);
			writer.Write(IsGivingGold);
			writer.Write(WinStreak);
			writer.Write(NextGoldReward);
			writer.Write(NewDailyPayout);
		}
	}
}
