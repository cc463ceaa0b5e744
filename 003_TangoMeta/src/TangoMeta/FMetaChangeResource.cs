/*
 * Records a gain or loss of a named resource, where the base quantity is the amount and its sign
 * picks an award or a debit type. The resource is held as a string, and GetResourceType maps only
 * the four constant names to ResourceType values. That value feeds both the item GDBID and the
 * hard award type. Only the name travels through the loot string, ParseDetail and the binary form.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TangoMeta
{


	[MetaChange(MetaChangeEntity.Resource)]
	public class FMetaChangeResource : FMetaChange, IAwardable
	{
		public const string GOLD = "Gold";
		public const string GEMS = "Gems";
		public const string XP = "XP";
		public const string INK = "Ink";
		const uint cCurrentVersion = 0;
        


        /// <summary>
        /// Parses any ResourceType member name through FEnum.TryParse, unlike GetResourceType's
        /// four fixed names; null, empty or unknown text yields None.
        /// </summary>
        public static ResourceType GetResourceTypeFromString(string resourceName)
        {
            ResourceType resourceType = ResourceType.None;
            if (string.IsNullOrEmpty(resourceName) || !FEnum.TryParse<ResourceType>(resourceName, ref resourceType))
                 resourceType = ResourceType.None;

            return resourceType;
        }

		[JsonProperty]
		public string ResourceName { get; protected set; }

        
		/// <summary>
		/// Matching is exact and case-sensitive, so "gold" logs a warning and returns None. The
		/// ResourceType constructor's ToString gives names such as "Gold", which match.
		/// </summary>
		public ResourceType GetResourceType()
		{
			ResourceType resourceType = ResourceType.None;
			switch (ResourceName)
			{
				case GOLD:
					resourceType = ResourceType.Gold;
					break;
				case GEMS:
					resourceType = ResourceType.Gems;
					break;
				case XP:
					resourceType = ResourceType.XP;
					break;
				case INK:
					resourceType = ResourceType.Ink;
					break;
				default:
					FCoreUtil.Warning("Don't know how to derive a GDBID for resource type '{0}'", ResourceName);
					break;
			}

			return resourceType;
		}

		public override string GetLootString()
		{
			return base.GetLootString() + "." + ResourceName;
		}

		public override bool IsSimilarTo(FMetaChange other)
		{
			if (!base.IsSimilarTo(other)) { return false; }
			FMetaChangeResource o = other as FMetaChangeResource;
			if (o == null) { return false; }
			if (o.ResourceName != ResourceName) { return false; }
			return true;
		}

		public override MetaChangeBucket GetBucket()
		{
			return MetaChangeBucket.Player;
		}

		/// <summary>
		/// The resource type's numeric value, narrowed to ushort, is the id passed to the GDBID
		/// helper; an unmapped name passes None.
		/// </summary>
		public ulong? GetGDBID()
		{
			ResourceType resourceType = GetResourceType();
			ulong GDBID = 0;
			FItemGDBIDHelper.GetGDBID(Entity, (ushort)resourceType, out GDBID);
			return GDBID;
		}

		/// <summary>
		/// Zero and negative quantities take the debit branch, so Gold with Quantity -50 gives
		/// DebitGold, and so does Quantity 0. XP has no debit type: it logs a warning and returns
		/// None.
		/// </summary>
		public HardAwardTypes GetHardAwardType()
		{
			switch (GetResourceType())
			{
				case ResourceType.Gold:
					if (Quantity > 0)
					{
						return HardAwardTypes.Gold;
					}
					return HardAwardTypes.DebitGold;
				case ResourceType.Gems:
					if (Quantity > 0)
					{
						return HardAwardTypes.Gems;
					}
					return HardAwardTypes.DebitGems;
				case ResourceType.Ink:
					if (Quantity > 0)
					{
						return HardAwardTypes.Ink;
					}
					return HardAwardTypes.DebitInk;
				case ResourceType.XP:
					if (Quantity > 0)
					{
						return HardAwardTypes.XP;
					}
					FCoreUtil.Warning("Trying to deduct XP");
					return HardAwardTypes.None;
				default:
					return HardAwardTypes.None;
			}
		}

		public FMetaChangeResource()
		{
		}

		public FMetaChangeResource(FMetaChangeResource other)
			: base(other)
		{
			ResourceName = other.ResourceName;
		}

		public FMetaChangeResource(MetaChangeVerb verb, string resourceName, int quantity)
			: base(verb, quantity)
		{
			ResourceName = resourceName;
		}

		public FMetaChangeResource(MetaChangeVerb verb, ResourceType resourceType, int quantity)
			: base(verb, quantity)
		{
			ResourceName = resourceType.ToString();
		}

		public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
		{
			if (!base.ParseBase(verb, quantity))
			{
				return false;
			}
			if (detail.Count != 1)
			{
				FCoreUtil.Warning("Detail for FMetaChangeResource has incorrect count({0})", detail.Count);
				return false;
			}
			ResourceName = detail[0];
			return true;
		}

		public override bool ReadChildData(FBinReader reader)
		{
			uint version = reader.ReadUInt();
			ResourceName = reader.ReadNullableString();
			return true;
		}

		public override void WriteChildData(FBinWriter writer)
		{
			writer.Write(cCurrentVersion);
			writer.WriteNullableString(ResourceName);
		}
	}
}
