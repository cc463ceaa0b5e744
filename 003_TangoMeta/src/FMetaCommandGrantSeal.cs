/*
 * Predicted debug command that grants Count seals of the card rarity RarityId and saves. If the
 * card manager does not know that rarity DBID, it returns InvalidSeal before anything is granted.
 */
using TangoSim;
using TangoMeta;

public class FMetaCommandGrantSeal : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    public int RarityId { get; set; }

    public int Count { get; set; }
    #endregion

    #region Ctors
    public FMetaCommandGrantSeal()
    {

    }

    /// <summary>
    /// Quantity defaults to 1; the parameterless constructor leaves both fields at 0.
    /// </summary>
    public FMetaCommandGrantSeal(int rarityId, int quantity = 1)
    {
        RarityId = rarityId;
        Count = quantity;
    }
    #endregion Ctors


    #region Virtual Function Overrides
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager mm = GetMetaManager();
        FPlayerMeta player = mm.GetPlayerMeta();

        FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarityByDBID(RarityId);
        if (rarity == null)
        {
            return (Result(FMetaCommandValidity.InvalidSeal, "Card Rarity '{0}' does not exist - so no seals for it either", RarityId.ToString()));
        }

        // The middle argument is always -1 here. Only RarityId and Count come from the command.
        player.AddSeal(RarityId, -1, Count);

        player.Save(true);
        return (Success());
    }

    /// <summary>
    /// Reads the version, RarityId, then Count, in the order ChildBinWrite writes them.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        RarityId = reader.ReadInt();
        Count = reader.ReadInt();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(RarityId);
        writer.Write(Count);
    }
    #endregion Virtual Function Overrides
}
