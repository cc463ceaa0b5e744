/*
 * Sets or adjusts the player's ranked score for the current ranked season and saves the player.
 * When Set is true, Amount becomes the score through SetRankedScore; otherwise Amount goes to
 * EarnRankedScore with zero for its other numeric arguments. The binary form is a version followed
 * by Set and Amount.
 */
using System;
using BXPCoreUtil;
using TangoMeta;

// 1.  Change Ranked Score

public class FMetaCommandChangeRankedScore : FMetaCommand, IMetaCommandRestricted
{
    public bool Set { get; set; }
    public int Amount { get; set; }

    private const UInt32 cCurrentBinaryVersion = 0;

    public FMetaCommandChangeRankedScore() : base() { }

    public FMetaCommandChangeRankedScore(bool set, int amount)
    {
        Amount = amount;
        Set = set;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        // Change ranked score
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta player = metaManager.GetPlayerMeta();

        if (Set)
        {
            player.SetRankedScore(Amount, player.RankedSeasonID);
        }
        else
        {
            player.EarnRankedScore(Amount, 0, player.RankedSeasonID, 0);
        }

        // Save
        player.Save(true);

        return Success(null);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        // The version is read and discarded, so every stream is parsed with the same two-field
        // layout.
        reader.ReadUInt();
        Set = reader.ReadBool();
        Amount = reader.ReadInt();

        return true;
    }
    
    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);

        writer.Write(Set);
        writer.Write(Amount);
    }
}
