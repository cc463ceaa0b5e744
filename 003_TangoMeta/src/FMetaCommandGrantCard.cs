/*
 * Predicted command that checks CardName against FSimProtoCardManager before adding Count copies
 * and saving. An unknown name returns InvalidCard and leaves the player unchanged.
 */
using TangoMeta;
using TangoSim;

/// <summary>
/// Grants Count copies of the named card, rejecting names that are not in the card catalogue.
/// </summary>
public class FMetaCommandGrantCard : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public string CardName { get; set; }
    public int Count { get; set; }

    public FMetaCommandGrantCard()
    {
    }

    /// <summary>
    /// quantity defaults to 1, so naming only the card grants a single copy.
    /// </summary>
    public FMetaCommandGrantCard(string cardName, int quantity = 1)
    {
        CardName = cardName;
        Count = quantity;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FPlayerMeta player = GetMetaManager().GetPlayerMeta();
        // The catalogue lookup happens before any change, so the failure path needs no rollback.
        if (FSimProtoCardManager.GetProtoCard(CardName) == null)
        {
            return Result(FMetaCommandValidity.InvalidCard, "Card '{0}' does not exist", CardName);
        }

        player.AddCard(CardName, Count);
        player.Save(true);
        return Success();
    }

    /// <summary>
    /// Reads the version, name and count in the same order that ChildBinWrite writes them.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        CardName = reader.ReadNullableString();
        Count = reader.ReadInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(CardName);
        writer.Write(Count);
    }
}
