/*
 * Carries one integer seed as a change in the RandomSeedQueue bucket, with quantity fixed at 1 by
 * the seed constructor. The seed passes through the loot string, ParseDetail and a version-0
 * binary form.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
	[MetaChange(MetaChangeEntity.RandomSeed)]
	public class FMetaChangeRandomSeed : FMetaChange, INotAwardable
	{
		const uint cCurrentVersion = 0;

		[JsonProperty]
		public int Seed { get; protected set; }

		public override string GetLootString()
		{
			return base.GetLootString() + "." + Seed.ToString();
		}

		public override MetaChangeBucket GetBucket()
		{
			return MetaChangeBucket.RandomSeedQueue;
		}

		public FMetaChangeRandomSeed()
		{
		}

		public FMetaChangeRandomSeed(FMetaChangeRandomSeed other)
			: base(other)
		{
			Seed = other.Seed;
		}

		public FMetaChangeRandomSeed(MetaChangeVerb verb, int seed)
			: base(verb, 1)
		{
			Seed = seed;
		}

		public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
		{
			if (!ParseBase(verb, quantity))
			{
				return false;
			}
			int seed;
			// A detail list that is not exactly one integer fails with a warning and leaves Seed
			// unchanged. The count test runs first, so detail[0] is read only when one entry
			// exists.
			if (detail.Count != 1 || !int.TryParse(detail[0], out seed))
			{
				FCoreUtil.Warning("Detail for FMetaChangeRandomSeed is not a single seed");
				return false;
			}
			Seed = seed;
			return true;
		}

		public override bool ReadChildData(FBinReader reader)
		{
			uint version = reader.ReadUInt();
			Seed = reader.ReadInt();
			return true;
		}

		public override void WriteChildData(FBinWriter writer)
		{
			writer.Write(cCurrentVersion);
			writer.Write(Seed);
		}
	}
}
