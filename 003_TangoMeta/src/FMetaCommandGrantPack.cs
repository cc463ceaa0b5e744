/*
 * A meta command that adds a named pack with a given seed to the current player and saves the
 * player at once. It runs with the Predicted execution strategy. It also implements
 * IMetaCommandRestricted, so CommandController rejects it whenever RestrictCommands is set.
 */
using TangoMeta;

public class FMetaCommandGrantPack : FMetaCommand, IMetaCommandRestricted
{
  private const uint cCurrentBinaryVersion = 0;

  public string PackName { get; set; }
  public int Seed { get; set; }

  public FMetaCommandGrantPack() { }
  public FMetaCommandGrantPack(string cardName, int seed)
  {
    PackName = cardName;
    Seed = seed;
  }

  public override ExecutionStrategy GetExecutionStrategy()
  {
    return ExecutionStrategy.Predicted;
  }

  protected override FMetaCommandResult ExecuteInternal()
  {
    FMetaManager metaManager = GetMetaManager();
    FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

    TangoMeta.FMetaProtoPack protoPack = TangoMeta.FMetaProtoPackManager.GetProtoPack(PackName);
    // An unknown pack name returns InvalidPack before anything is changed, so the player's packs
    // and award context stay untouched.
    if (protoPack == null)
    {
      return Result(FMetaCommandValidity.InvalidPack, "Pack '{0}' does not exist", PackName);
    }
    // The pack's DBID is recorded in the award context before the pack is added. That way the
    // award changes raised by AddPack are tied to this pack.
    GetAwardContext().SetPackDBID(protoPack.DBID);

    playerMeta.AddPack(PackName, Seed);
    playerMeta.Save();

    return Success();
  }

  protected override bool ChildBinRead(FBinReader reader)
  {
    uint binVersion = reader.ReadUInt();

    // Fields are read in the same order ChildBinWrite writes them, right after the version number.
    PackName = reader.ReadNullableString();
    Seed = reader.ReadInt();
    return true;
  }

  protected override void ChildBinWrite(FBinWriter writer)
  {
    writer.Write(cCurrentBinaryVersion);

    writer.WriteNullableString(PackName);
    writer.Write(Seed);
  }
};
