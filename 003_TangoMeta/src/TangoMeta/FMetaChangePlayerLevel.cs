/*
 * Records a player level change in the Player bucket as an XP award, where the base quantity
 * carries the XP delta passed to the four-value constructor. Level and XpToNextLevel round-trip
 * through the dotted loot string and ParseDetail, while LevelDelta travels only through the copy
 * constructor and the binary format.
 */
using System.Collections.Generic;

namespace TangoMeta
{
	[MetaChange(MetaChangeEntity.PlayerLevel)]
	public class FMetaChangePlayerLevel : FMetaChange, IAwardable
	{
		const uint cCurrentVersion = 1;

		public int Level { get; set; }
		public int LevelDelta { get; set; }
		public int XpToNextLevel { get; set; }

		public override string GetLootString()
		{
			return base.GetLootString() + "." + Level + "." + XpToNextLevel;
		}

		public HardAwardTypes GetHardAwardType()
		{
			return HardAwardTypes.XP;
		}

		public ulong? GetGDBID()
		{
			return null;
		}

		public override MetaChangeBucket GetBucket()
		{
			return MetaChangeBucket.Player;
		}

		public FMetaChangePlayerLevel()
		{
		}

		public FMetaChangePlayerLevel(FMetaChangePlayerLevel other)
			: base(other)
		{
			XpToNextLevel = other.XpToNextLevel;
			Level = other.Level;
			LevelDelta = other.LevelDelta;
		}

		public FMetaChangePlayerLevel(MetaChangeVerb verb, int level, int levelDelta, int xpToNextLevel, int xpDelta)
			: base(verb, xpDelta)
		{
			Level = level;
			LevelDelta = levelDelta;
			XpToNextLevel = xpToNextLevel;
		}

		/// <summary>
		/// Needs exactly two strings, level and then XP to next level. Level is assigned before the
		/// XP part is checked, so a bad second value returns false with Level already changed.
		/// LevelDelta is never touched here.
		/// </summary>
		public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
		{
			if (!base.ParseBase(verb, quantity))
			{
				return false;
			}
			if (detail.Count != 2)
			{
				FCoreUtil.Warning("Detail for FMetaChangePlayerLevel has incorrect count({0})", detail.Count);
				return false;
			}
			int intValue;
			if (!int.TryParse(detail[0], out intValue))
			{
				FCoreUtil.Warning("Detail for FMetaChangePlayerLevel level part ({0}) does not parse)", detail[0]);
				return false;
			}
			Level = intValue;
			if (!int.TryParse(detail[1], out intValue))
			{
				FCoreUtil.Warning("Detail for FMetaChangePlayerLevel XP part ({0}) does not parse)", detail[1]);
				return false;
			}
			XpToNextLevel = intValue;
			return true;
		}

		public override bool ReadChildData(FBinReader reader)
		{
			uint version = reader.ReadUInt();
			Level = reader.ReadInt();
			XpToNextLevel = reader.ReadInt();

			// Only streams of version 1 or later carry LevelDelta after the other two fields; for
			// version 0 it is set to 0.
			if (version >= 1)
				LevelDelta = reader.ReadInt();
			else
			  LevelDelta = 0;

			return true;
		}

		public override void WriteChildData(FBinWriter writer)
		{
			writer.Write(FMetaChangePlayerLevel.cCurrentVersion);
			writer.Write(Level);
			writer.Write(XpToNextLevel);
			writer.Write(LevelDelta);
		}
	}
}
