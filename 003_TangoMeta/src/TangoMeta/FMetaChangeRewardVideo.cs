/*
 * Holds the reward video state for one placement: when its cooldown ends, when it last gave a
 * reward, and how many rewards it gave on the last day. It is placed in the reward bucket without
 * any award. Besides the copy constructor, CreateSet builds one from values through the protected
 * parameterless constructor. ParseDetail and the binary methods handle the same four fields in the
 * same order.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using Newtonsoft.Json;

namespace TangoMeta
{
	[MetaChange(MetaChangeEntity.RewardVideo)]
	public class FMetaChangeRewardVideo : FMetaChange, INotAwardable
	{
		private const uint cCurrentBinaryVersion = 0;

		[JsonProperty]
		public string PlacementName { get; protected set; }
		[JsonProperty]
		public DateTime CooldownExpiration { get; protected set; }
		[JsonProperty]
		public DateTime LastRewardTime { get; protected set; }
		[JsonProperty]
		public int LastDayRewardCount { get; protected set; }

		protected FMetaChangeRewardVideo() {}

		public FMetaChangeRewardVideo( FMetaChangeRewardVideo other )
			: base( other )
		{
			PlacementName = other.PlacementName;
			CooldownExpiration = other.CooldownExpiration;
			LastRewardTime = other.LastRewardTime;
			LastDayRewardCount = other.LastDayRewardCount;
		}

		public static FMetaChange CreateSet(string _placementName, DateTime _cooldownExpiration, DateTime _lastRewardTime, int _lastDayRewardCount)
		{
			// Only the four fields and the Set verb are assigned here; Quantity is not.
			return new FMetaChangeRewardVideo
			{
				PlacementName = _placementName,
				CooldownExpiration = _cooldownExpiration,
				LastRewardTime = _lastRewardTime,
				LastDayRewardCount = _lastDayRewardCount,
				Verb = MetaChangeVerb.Set,
			};
		}

		public override MetaChangeBucket GetBucket()
		{
			return MetaChangeBucket.Reward;
		}

		public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
		{
			if (!ParseBase(verb, quantity))
				return false;

			// Verify types
			if (detail.Count != 4)
			{
				FCoreUtil.Warning("Detail for FMetaChangeRewardVideo has incorrect count({0})", detail.Count);
				return false;
			}

			// The placement name is taken as given, with no check.
			PlacementName = detail[0];

			DateTime dateTime;
			// DateTime.TryParse uses the current culture, so the date strings must be in a form it
			// accepts. A bad value stops with false after the earlier fields are already set.
			if (!DateTime.TryParse(detail[1], out dateTime))
			{
				FCoreUtil.Warning("Detail for FMetaChangeRewardVideo has invalid value for CooldownExpiration ({0})", detail[1]);
				return false;
			}
			CooldownExpiration = dateTime;

			if (!DateTime.TryParse(detail[2], out dateTime))
			{
				FCoreUtil.Warning("Detail for FMetaChangeRewardVideo has invalid value for LastRewardTime ({0})", detail[2]);
				return false;
			}
			LastRewardTime = dateTime;

			int rewardCount;
			if (!int.TryParse(detail[3], out rewardCount))
			{
				FCoreUtil.Warning("Detail for FMetaChangeRewardVideo has invalid value for LastDayRewardCount ({0})", detail[3]);
				return false;
			}
			LastDayRewardCount = rewardCount;

			return true;
		}

		#region Binary
		public override bool ReadChildData(FBinReader reader)
		{
			// The version is read but not checked; the fields follow in the order WriteChildData
			// writes them.
			uint version = reader.ReadUInt();
			PlacementName = reader.ReadString();
			CooldownExpiration = reader.ReadDateTime();
			LastRewardTime = reader.ReadDateTime();
			LastDayRewardCount = reader.ReadInt();
			return true;
		}

		public override void WriteChildData(FBinWriter writer)
		{
			writer.Write(cCurrentBinaryVersion);
			writer.Write(PlacementName);
			writer.Write(CooldownExpiration);
			writer.Write(LastRewardTime);
			writer.Write(LastDayRewardCount);
		}
		#endregion // Binary
	}

}
