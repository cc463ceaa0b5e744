/*
 * Predicted command that sets the player's current crystal by DBID, saves, and then sends an
 * analytics fact with the account id, session token and crystal DBID. It fails with InvalidAvatar
 * when the vanity manager lacks the DBID and with FailedSetAvatar when the player rejects it,
 * reusing the avatar validity codes. It grants no awards.
 */
using TangoMeta;

public class FMetaCommandSetCurrentVanity : FMetaCommand
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;

    /// <summary>
    /// Crystal DBID to set as active.  It must already be owned by the player.
    /// </summary>
    public int CrystalDBID { get; set; }
    /// <summary>
    /// the crystal VanityTypes of interest
    /// </summary>
    public FMetaVanityManager.VanityTypes VanityType { get; set; }
    #endregion Serialized Members

    #region Ctors
    public FMetaCommandSetCurrentVanity()
    {

    }
    #endregion Ctors


    #region Virtual Function Overrides
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.Predicted;
    }
    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.NoAwards;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager mm = GetMetaManager();
        FTangoSession session = mm.GetSession();
        FPlayerMeta player = mm.GetPlayerMeta();
        if (!FMeta.VanityManager.HasVanityCrystalDBID(CrystalDBID))
        {
            return (Result(FMetaCommandValidity.InvalidAvatar, "Can't set nonexistent Crystal as current: " + CrystalDBID));
        }
        // A false return from SetCurrentCrystalDBID ends the command before the save and before
        // any analytics are sent.
        if (!player.SetCurrentCrystalDBID(CrystalDBID))
        {
            return (Result(FMetaCommandValidity.FailedSetAvatar, "Set Crystal failed: " + CrystalDBID));
        }
        //set the crystal on the server FIRST
        player.Save(true);
        // A negative DBID is sent as 0 so the uint cast cannot wrap. For example, -1 is reported
        // as 0 while 7 is reported as 7.
        AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoVanityCrystalSet(session.AccountId, session.SessionToken, (uint)(CrystalDBID >= 0 ? CrystalDBID : 0));

        return (Success());
    }


    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        CrystalDBID = reader.ReadInt();
        // Crystal is passed to the enum reader as its fallback value.
        VanityType = reader.ReadUnremappedEnumFromInt<FMetaVanityManager.VanityTypes>(FMetaVanityManager.VanityTypes.Crystal);
        return (true);
    }
    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(CrystalDBID);
        // Written as a plain int, which the read side turns back into VanityTypes.
        writer.Write((int)VanityType);
    }
    #endregion Virtual Function Overrides
}
