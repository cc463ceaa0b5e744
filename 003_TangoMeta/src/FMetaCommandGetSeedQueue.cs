using System.Collections.Generic;
using System.Linq;
using TangoMeta;

/// <summary>
/// Returns a copy of the player's random seed queue without changing the player or granting awards.
/// </summary>
public class FMetaCommandGetSeedQueue : FMetaCommand, IMetaCommandRestricted, INotAwardable
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    #endregion

    #region Ctors
    public FMetaCommandGetSeedQueue()
    {

    }
    #endregion Ctors

    #region Delta
    /// <summary>
    /// We dont want to generate any deltas since we're only retrieving the player's
    /// seed queue.
    /// </summary>
    /// <returns></returns>
    public override bool EnableDelta()
    {
        //we do not want any deltas from this command.  Since the deltas are generated
        //after the command result is created, this gives us an opportunity to override
        //return false and avoid the FPlayerMetaDelta generation.  In production, this matters
        //very little, but during cheat mode, we should be avoiding any unnecessary cpu costs.
        return (false);
    }
    #endregion Delta

    protected override AwardProvider GetAwardProvider()
    {
        return (AwardProvider.NoAwards);
    }

    #region Virtual Function Overrides
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }
    /// <summary>
    /// Seeds are copied into a new list so the result does not share the player's queue.
    /// </summary>
    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager mm = GetMetaManager();
        FPlayerMeta player = mm.GetPlayerMeta();
        FMetaCommandGetSeedQueueResult result = new FMetaCommandGetSeedQueueResult(FMetaCommandValidity.Success);
        result.Queue = new List<int>();
        // An empty queue yields an empty list, never null.
        foreach (int seed in player.RandomSeedQueue)
        {
            result.Queue.Add(seed);
        }

        return result;
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
    #endregion Virtual Function Overrides
}
