/*
 * Sets or unsets a marker for one item in a category, given by a category and a numeric value. It
 * is placed in the new-things bucket and gives no award. The verb constructor always gives a
 * quantity of one. Parsing takes a category and a value, and the binary form stores the category
 * in one byte.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{
	[MetaChange( MetaChangeEntity.NewThing )]
	public class FMetaChangeNewThing : FMetaChange, INotAwardable
	{
		private const uint cCurrentBinaryVersion = 0;

		[JsonProperty]
		public NewThingCategory Category { get; protected set; }

		[JsonProperty]
		public ulong Value { get; protected set; }

		public override string GetLootString()
		{
			return base.GetLootString() + "." + Category.ToString() + "." + Value;
		}

		public override bool IsSimilarTo(FMetaChange other)
		{
			if (!base.IsSimilarTo(other))
			{
				return false;
			}

			FMetaChangeNewThing otherThings = other as FMetaChangeNewThing;
			if (otherThings == null)
			{
				return false;
			}

			// Changes are similar only when both category and value match.
			if (otherThings.Category != Category)
			{
				return false;
			}

			if (otherThings.Value != Value)
			{
				return false;
			}

			return true;
		}

		public override MetaChangeBucket GetBucket()
		{
			return MetaChangeBucket.NewThings;
		}

		public static FMetaChangeNewThing CreateSet(NewThingCategory cat, ulong val)
		{
			return new FMetaChangeNewThing(MetaChangeVerb.Set, cat, val);
		}
		public static FMetaChangeNewThing CreateUnset(NewThingCategory cat, ulong val)
		{
			return new FMetaChangeNewThing(MetaChangeVerb.Unset, cat, val);
		}

		#region Constructors
		public FMetaChangeNewThing()
		{
		}

		public FMetaChangeNewThing(FMetaChangeNewThing other)
			: base(other)
		{
			Category = other.Category;
			Value = other.Value;
		}

		public FMetaChangeNewThing(MetaChangeVerb verb, NewThingCategory cat, ulong value)
			: base (verb, 1)
		{
			Category = cat;
			Value = value;
		}
		#endregion // Constructors

		#region Parsing
		public override bool ParseDetail( MetaChangeVerb verb, List<string> detail, int quantity )
		{
			if( !ParseBase(verb, quantity) )
			{
				return false;
			}

			// Verify types
			if( detail.Count != 2 )
			{
				FCoreUtil.Warning( "Detail for FMetaChangeCard has incorrect count({0})", detail.Count );
				return false;
			}

			byte cat;
			// The category is read as a number when it fits a byte and otherwise as an enum name
			// through Enum.Parse. Enum.Parse throws on an unknown name rather than returning
			// false.
			if (byte.TryParse(detail[0], out cat))
			{
				Category = (NewThingCategory)cat;
			}
			else
			{
				Category = (NewThingCategory)Enum.Parse(typeof(NewThingCategory), detail[0]);
			}

			ulong val;
			// The value must parse as a ulong; if it does not, false is returned with Category
			// already set.
			if (ulong.TryParse(detail[1], out val))
			{
				Value = val;
				return true;
			}

			return false;
		}
		#endregion // Parsing

		#region Binary
		public override bool ReadChildData(FBinReader reader)
		{
			uint version = reader.ReadUInt();

			byte catBits = reader.ReadByte();
			Category = (NewThingCategory)catBits;
			Value = reader.ReadUlong();

			return true;
		}

		public override void WriteChildData(FBinWriter writer)
		{
			writer.Write( cCurrentBinaryVersion );

			// Category is narrowed to a byte, mirroring the single byte that ReadChildData reads.
			writer.Write((byte)Category);
			writer.Write(Value);
		}
		#endregion // Binary
	}
}
