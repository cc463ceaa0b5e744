/*
 * Records the gain, removal or unlock of a vanity item by its DBID, and presents it as an award
 * through a global item id and a credit-or-debit type. When built through the factories, the verb
 * decides the quantity: Create gets 1 and the others 0. That makes GetHardAwardType report a
 * credit for Create changes and a debit for the rest. It round-trips through a loot string like
 * "VanityOptionOwned.Create.[12]" and through a versioned binary record.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using TangoSim;

[MetaChangeAttribute(MetaChangeEntity.VanityOptionOwned)]
public class FMetaChangeVanityOptionOwned : FMetaChange, IAwardable
{
    const uint cCurrentVersion = 0;

    [JsonProperty]
    public int VanityDBID { get; protected set; }

    public override string GetLootString()
    {
        return base.GetLootString() + ".[" + VanityDBID + "]";
    }

    public override MetaChangeBucket GetBucket() { return MetaChangeBucket.Inventory; }

    public ulong? GetGDBID()
    {
        ulong gdbid = 0;
        // Whatever value the helper writes to gdbid is returned, wrapped so the result is never
        // null.
        FItemGDBIDHelper.GetGDBID(Entity, VanityDBID, out gdbid);
        return gdbid;
    }

    public HardAwardTypes GetHardAwardType()
    {
        // Zero counts as a debit, so Remove and Unlock changes from the factories report
        // ItemDebit.
        if (Quantity > 0)
            return HardAwardTypes.ItemCredit;

        return HardAwardTypes.ItemDebit;
    }

    public FMetaChangeVanityOptionOwned()
    {
    }

    public FMetaChangeVanityOptionOwned(FMetaChangeVanityOptionOwned other)
        : base(other)
    {
        VanityDBID = other.VanityDBID;
    }

    /// <summary>
    /// This constructor passes a quantity of 1 to base(verb, quantity) for Create, and 0 otherwise.
    /// A quantity of 0 makes GetHardAwardType report a debit.
    /// </summary>
    public FMetaChangeVanityOptionOwned(MetaChangeVerb verb, int vanityDBID)
        : base(verb, verb == MetaChangeVerb.Create ? 1 : 0)
    {
        Verb = verb;
        VanityDBID = vanityDBID;
    }

    public static FMetaChangeVanityOptionOwned CreateCreate(int vanityDBID)
    {
        return new FMetaChangeVanityOptionOwned(MetaChangeVerb.Create, vanityDBID);
    }
   
    public static FMetaChangeVanityOptionOwned CreateDelete(int vanityDBID)
    {
        return new FMetaChangeVanityOptionOwned(MetaChangeVerb.Remove, vanityDBID);
    }

    public static FMetaChangeVanityOptionOwned CreateUnlock(int vanityDBID)
    {
        return new FMetaChangeVanityOptionOwned(MetaChangeVerb.Unlock, vanityDBID);
    }

    public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
    {
        if (!ParseBase(verb, quantity))
        {
            return false;
        }

        // Exactly one detail entry is accepted: the vanity DBID.
        if (detail.Count != 1)
        {
            FCoreUtil.Warning("Detail for FMetaChangeVanityOptionOwned has incorrect count({0})", detail.Count);
            return false;
        }

        // Convert.ToInt32 throws FormatException for non-numeric text, and nothing here catches
        // it.
        VanityDBID = System.Convert.ToInt32(detail[0]);

        return true;
    }

    public override bool ReadChildData(FBinReader reader)
    {
        uint childVersion = reader.ReadUInt(); 
        VanityDBID = reader.ReadInt();
        return true;
    }

    public override void WriteChildData(FBinWriter writer)
    {
        writer.Write(cCurrentVersion);
        writer.Write(VanityDBID);
    }


    /// <summary>
    /// Each id becomes a Create change with quantity 1, kept in list order.
    /// </summary>
    public static IEnumerable<FMetaChange> Create(List<int> list)
    {
        List<FMetaChange> metaChanges = new List<FMetaChange>(list.Count);

        for (int i = 0; i < list.Count; ++i)
        {
            MetaChangeVerb verb = MetaChangeVerb.Create;
            FMetaChangeVanityOptionOwned metaChange;
            if (FMetaChangeVanityOptionOwned.Create(verb, list[i], out metaChange))
            {
                metaChanges.Add(metaChange);
            }
        }

        return metaChanges;
    }

    /// <summary>
    /// Always returns true; the id passed in is stored as VanityDBID.
    /// </summary>
    public static bool Create(MetaChangeVerb verb, int cardDBID, out FMetaChangeVanityOptionOwned metaChange)
    {
        metaChange = new FMetaChangeVanityOptionOwned(verb, cardDBID);
        return metaChange != null;
    }
}
