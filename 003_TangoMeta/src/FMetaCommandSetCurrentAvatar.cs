/*
 * Predicted command that makes a named avatar the player's current one and, after saving, tells
 * the server platform manager about the change. It returns InvalidAvatar when the avatar manager
 * doesn't know the name and FailedSetAvatar when the player rejects it, both before any save. It
 * grants no awards.
 */
using TangoMeta;

public class FMetaCommandSetCurrentAvatar : FMetaCommand
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;

    /// <summary>
    /// Avatar name to set as active.  It must already be owned by the player.
    /// </summary>
    public string AvatarName { get; set; }
    #endregion Serialized Members

    #region Ctors
    public FMetaCommandSetCurrentAvatar()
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
        FPlayerMeta player = mm.GetPlayerMeta();
        if (!FMeta.AvatarManager.HasAvatarName(AvatarName))
        {
            return (Result(FMetaCommandValidity.InvalidAvatar, "Can't set nonexistent Avatar as current: " + AvatarName));
        }
        // A false return from SetCurrentAvatar ends the command with nothing saved and no social
        // notice sent.
        if (!player.SetCurrentAvatar(AvatarName))
        {
            return (Result(FMetaCommandValidity.FailedSetAvatar, "Can't set Avatar failed: " + AvatarName));
        }
        //set the name on the server FIRST
        player.Save(true);
        //socially, let other players know
        FServerPlatformManager fspsm = mm.GetServerPlatformManager();
        // When there is no server platform manager, the social notice is skipped but the command
        // still returns Success.
        if (fspsm != null)
        {
            // Sends the session's account id with the avatar DBID read back from the player after
            // the change.
            fspsm.SendRequestSocialAvatarChange(mm.GetSession().AccountId, player.GetCurrentAvatarDBID());
        }
        return (Success());
    }


    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        AvatarName = reader.ReadNullableString();
        return (true);
    }
    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.WriteNullableString(AvatarName);
    }
    #endregion Virtual Function Overrides
}
