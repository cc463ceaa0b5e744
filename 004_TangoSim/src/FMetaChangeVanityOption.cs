/*
 * Records which vanity option is chosen for a card, as a create, set or remove of a card-to-option
 * pairing. Instances come from the factories, or from Create(Dictionary), which turns each
 * card/option pair into a Create change. Loot strings such as "VanityOption.Create.[7].3" are
 * produced, but ParseDetail returns false, so they are not parsed back. In the versioned binary
 * record, version 0 holds a string after the card id, and version 1 holds the option id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TangoSim;

[MetaChangeAttribute(MetaChangeEntity.VanityOption)]
public class FMetaChangeVanityOption : FMetaChange, INotAwardable
{
    const uint cCurrentVersion = 1;

    [JsonProperty]
    public int CardDBID { get; protected set; }

    [JsonProperty]
    public int OptionDBID { get; protected set; }

    public override string GetLootString()
    {
        return base.GetLootString() + ".[" + CardDBID + "]." + OptionDBID;
    }

    public override MetaChangeBucket GetBucket() { return MetaChangeBucket.Deck; }

    public FMetaChangeVanityOption()
    {
    }

    public FMetaChangeVanityOption(FMetaChangeVanityOption other)
        : base(other)
    {
        CardDBID = other.CardDBID;
        OptionDBID = other.OptionDBID;
    }

    /// <summary>
    /// Chains implicitly to the protected parameterless base constructor, so Entity is resolved
    /// while Quantity stays 0.
    /// </summary>
    public FMetaChangeVanityOption(MetaChangeVerb verb, int cardDBID, int optionDBID)
    {
        Verb = verb;
        CardDBID = cardDBID;
        OptionDBID = optionDBID;
    }

    public static FMetaChangeVanityOption CreateCreate(int cardDBID, int optionDBID)
    {
        return new FMetaChangeVanityOption(MetaChangeVerb.Create, cardDBID, optionDBID);
    }

    public static FMetaChangeVanityOption CreateUpdate(int cardDBID, int optionDBID)
    {
        return new FMetaChangeVanityOption(MetaChangeVerb.Set, cardDBID, optionDBID);
    }

    /// <summary>
    /// -1 stands for no option.
    /// </summary>
    public static FMetaChangeVanityOption CreateDelete(int cardDBID)
    {
        return new FMetaChangeVanityOption(MetaChangeVerb.Remove, cardDBID, -1);
    }

    public override bool ParseDetail(MetaChangeVerb verb, List<string> detail, int quantity)
    {
        return false;
    }

    public override bool ReadChildData(FBinReader reader)
    {
        uint childVersion = reader.ReadUInt(); 
        CardDBID = reader.ReadInt();

        // A version 0 record holds a string here, which is read only to move past it; OptionDBID
        // keeps its default of 0.
        if (childVersion == 0)
        {
            reader.ReadString();
        }
        else if (childVersion >= 1)
        {
            OptionDBID = reader.ReadInt();
        }

        return true;
    }

    public override void WriteChildData(FBinWriter writer)
    {
        writer.Write(cCurrentVersion);
        writer.Write(CardDBID);
        writer.Write(OptionDBID);
    }

    /// <summary>
    /// Each key is a card DBID and its value an option DBID; the result keeps the dictionary's
    /// enumeration order.
    /// </summary>
    public static IEnumerable<FMetaChange> Create(Dictionary<int, int> dict)
    {
        List<FMetaChange> metaChanges = new List<FMetaChange>(dict.Count);

        foreach (KeyValuePair<int, int> item in dict)
        {
            MetaChangeVerb verb = MetaChangeVerb.Create;
            FMetaChangeVanityOption metaChange;
            if (FMetaChangeVanityOption.Create(verb, item.Key, item.Value, out metaChange))
            {
                metaChanges.Add(metaChange);
            }
        }

        return metaChanges;
    }

    /// <summary>
    /// Always returns true, since a constructor call never yields null.
    /// </summary>
    public static bool Create(MetaChangeVerb verb, int cardDBID, int optionDBID, out FMetaChangeVanityOption metaChange)
    {
        metaChange = new FMetaChangeVanityOption(verb, cardDBID, optionDBID);
        return metaChange != null;
    }
}
