/*
 * Predicted debug command that adds shards for every card prototype that is not a base card and is
 * usable in player decks, then saves once after the loop.
 */
using System;
using TangoMeta;

public class FMetaCommandGrantAllShards : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    public Int32 Count { get; set; }
    #endregion

    #region Ctors
    public FMetaCommandGrantAllShards()
    {

    }

    public FMetaCommandGrantAllShards(Int32 count)
    {
        Count = count;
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

        for (int i = 0; i < TangoSim.FSimProtoCardManager.ProtoCardsByID.Count; ++i)
        {
            TangoSim.FSimProtoCard card = TangoSim.FSimProtoCardManager.ProtoCardsByID[i];
		    // Cards failing either test are skipped. For example, a base card is never granted
		    // shards even if it is usable in decks.
		    if (!card.IsBaseCard && card.UseableInPlayerDecks)
            {
                // A negative Count selects the one-argument AddShard overload and its own amount.
                // Zero or more is passed through as given, so a Count of 0 still calls AddShard
                // with 0.
                if (Count < 0)
                {
		            player.AddShard(card.Name);
                }
                else
                {
		            player.AddShard(card.Name, Count);
                }
            }
        }

        player.Save(true);
        return (Success());
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        Count = reader.ReadInt();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(Count);
    }
    #endregion Virtual Function Overrides
}
