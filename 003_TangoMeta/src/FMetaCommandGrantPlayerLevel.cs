/*
 * Predicted debug command that raises the player to Level, handing Almost and the meta manager on
 * to SetPlayerLevel. It first checks the request against the current level and then against the
 * maximum level, and saves only if both checks pass.
 */
using TangoMeta;

public class FMetaCommandGrantPlayerLevel : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    public int Level { get; set; }
    public bool Almost { get; set; }
    #endregion

    #region Ctors
    public FMetaCommandGrantPlayerLevel()
    {

    }

    public FMetaCommandGrantPlayerLevel(int level, bool almost)
    {
        Level = level;
        Almost = almost;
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

        // skip the command if the current player level is already greater than or equal
        if(player.PlayerLevel > Level ||
            (player.PlayerLevel == Level && !Almost))
        {
            // With the player at level 10, a Level of 9 is always refused, and a Level of 10 is
            // refused unless Almost is true. A Level of 11 passes this check.
            return (Result(FMetaCommandValidity.InvalidLevel, "Player level({0}) is already greater than (or equal to) the desired level({1})",
                player.PlayerLevel, Level));
        }

        // A Level equal to MaxLevel is allowed; only values above it are refused.
        if (Level > FMetaProtoPlayerLevelManager.MaxLevel)
        {
            return (Result(FMetaCommandValidity.InvalidLevel, "Can't set Player Level({0}) because it is greater than the max level({1})",
                Level, FMetaProtoPlayerLevelManager.MaxLevel));
        }
        player.SetPlayerLevel(Level, Almost, mm);

        player.Save(true);

        return (Success());
    }

    /// <summary>
    /// Reads the version, Level, then Almost, mirroring ChildBinWrite.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        Level = reader.ReadInt();
        Almost = reader.ReadBool();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(Level);
        writer.Write(Almost);
    }
    #endregion Virtual Function Overrides
}
