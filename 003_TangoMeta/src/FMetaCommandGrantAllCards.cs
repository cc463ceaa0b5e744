/*
 * Predicted command that loops over every proto card and adds Count copies of each one that is not
 * a base card and is usable in player decks. It saves once at the end.
 */
using TangoMeta;
using TangoSim;

/// <summary>
/// Grants Count copies of every card that players may put in decks.
/// </summary>
public class FMetaCommandGrantAllCards : FMetaCommand, IMetaCommandRestricted
{
    private const uint cCurrentBinaryVersion = 0;

    public int Count { get; set; }

    /// <summary>
    /// A call with no arguments binds to this constructor rather than the optional-argument one, so
    /// Count stays 0.
    /// </summary>
    public FMetaCommandGrantAllCards()
    {
    }

    public FMetaCommandGrantAllCards(int quantity = 1)
    {
        Count = quantity;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FPlayerMeta player = GetMetaManager().GetPlayerMeta();
        foreach (FSimProtoCard card in FSimProtoCardManager.ProtoCardsByID)
        {
            if (!card.IsBaseCard && card.UseableInPlayerDecks)
            {
                player.AddCard(card.Name, Count);
            }
        }

        player.Save(true);
        return Success();
    }

    /// <summary>
    /// The version is read and discarded before Count.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt();
        Count = reader.ReadInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(Count);
    }
}
