/*
 * Records one view of the named UI page: it checks PageName, adds one to the stats counter filed
 * under "UIViewed" and the page name, then saves the player meta. In binary form the command is a
 * version word followed by PageName.
 */
using TangoMeta;

/// <summary>
/// Counts one view of a UI page in the player's stats (UIViewed requirements read it).
/// </summary>
public class FMetaCommandUIViewed : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    public string PageName { get; set; }

    public FMetaCommandUIViewed()
    {
    }

    public FMetaCommandUIViewed(string pageName)
    {
        PageName = pageName;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }

    protected override TangoMeta.AwardProvider GetAwardProvider()
    {
        return TangoMeta.AwardProvider.NoAwards;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        // A null or empty page name fails before any stat is touched, so nothing is counted or
        // saved.
        if (string.IsNullOrEmpty(PageName)) { return Result(FMetaCommandValidity.MissingParameters, "PageName is empty"); }

        FMetaManager metaManager = GetMetaManager();
        metaManager.GetStatsManager().Increment("UIViewed", PageName);
        metaManager.GetPlayerMeta().Save();
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        // The version word is read and dropped. Reading it keeps the reader positioned at
        // PageName, in the same order ChildBinWrite writes them.
        reader.ReadUInt();
        PageName = reader.ReadNullableString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(PageName);
    }
}
