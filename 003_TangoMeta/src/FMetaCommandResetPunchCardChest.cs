/*
 * Resets a player's punch-card chest by setting its last punch time to DateTime.MinValue with the
 * given level. It first rejects an empty chest name, an unknown chest, or a missing meta manager
 * or player meta. It then saves the player meta and returns the same change as a delta. The
 * command runs only on the master. Its binary form holds a version number, the name and the level.
 */
using System;
using TangoMeta;

public class FMetaCommandResetPunchCardChest : FMetaCommand, IMetaCommandRestricted
{
	private const uint cCurrentBinaryVersion = 0;

	public string PunchCardChestName { get; set; }
	public int PunchLevel { get; set; }
	
	public FMetaCommandResetPunchCardChest() {}
	public FMetaCommandResetPunchCardChest(string name, int level)
	{
		PunchCardChestName = name;
		PunchLevel = level;
	}

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }
	
	protected override FMetaCommandResult ExecuteInternal()
	{
		// A null or empty name fails here, before any chest lookup.
		if (string.IsNullOrEmpty(PunchCardChestName))
		{
			return Result(FMetaCommandValidity.InvalidPunchCardChest, "Punch card chest name is not valid.");
		}
		
		FPunchCardChest punchCardChest = TangoMeta.FMeta.RewardChestManager.GetPunchCardChest(PunchCardChestName);
		if ( punchCardChest == null )
        {
            return Result(FMetaCommandValidity.InvalidPunchCardChest, "Punch card chest '{0}' does not exist.", PunchCardChestName);
        }
		
		FMetaManager metaManager = GetMetaManager();
		
		if ( metaManager == null )
			return Result(FMetaCommandValidity.InternalError, "Null metaManager claiming reward chest '{0}'", PunchCardChestName);
		
		FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
		if ( playerMeta == null )
			return Result(FMetaCommandValidity.InternalError, "Null playerMeta claiming reward chest '{0}'", PunchCardChestName);	
        
        // The same time value goes to both the player meta and the delta, so the saved state and
        // the reported change match.
        DateTime punchTime = DateTime.MinValue;
        
        FMetaCommandDelta delta = new FMetaCommandDelta();
        
		playerMeta.SetLastPunchTimeAndLevel(PunchCardChestName, punchTime, PunchLevel);
        
        delta.AddPunchCardPunchChange(PunchCardChestName, punchTime, PunchLevel);
		playerMeta.Save(true);
		return Success(delta);
	}
	
    protected override bool ChildBinRead(FBinReader reader)
	{
		// Fields must be read in the order ChildBinWrite writes them: version, name, level.
		uint version = reader.ReadUInt();
		PunchCardChestName = reader.ReadNullableString();
		PunchLevel = reader.ReadInt();
		return true;
	}

	protected override void ChildBinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentBinaryVersion);
		writer.WriteNullableString(PunchCardChestName);
		writer.Write(PunchLevel);
	}
	
}
