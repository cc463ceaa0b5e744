/*
 * A pack held by a player, identified by its prototype DBID plus the seed it was granted with.
 * GetProtoPack looks up the prototype, by DBID first and by name as a fallback. Serialization
 * writes only the DBID and seed, and the name is restored by lookup when the pack is read. Older
 * version-0 data stored the name instead, and BinRead converts it to a DBID by lookup.
 */
namespace TangoMeta
{
  public class FPlayerPack : IBinReadWrite
  {
    private const uint cCurrentBinaryVersion = 1;

    public uint DBID { get; set; }
    public string Name { get; set; }
    public int Seed { get; set; }

    public FPlayerPack() { }
    public FPlayerPack(FMetaProtoPack protoPack, int seed)
    {
      DBID = protoPack.DBID;
      Name = protoPack.Name;
      Seed = seed;
    }

    public FMetaProtoPack GetProtoPack()
    {
      FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(DBID);
      if (protoPack == null)
      {
        protoPack = FMetaProtoPackManager.GetProtoPack(Name);
      }

      return protoPack;
    }

    public FMetaLootTable GetLootTable(FMetaManager metaManager)
    {
      FMetaLootTable lootTable = null;

      FMetaProtoPack protoPack = GetProtoPack();
      if (protoPack == null)
      {
        // A missing prototype is only warned about, and the method returns a null loot table,
        // which callers must handle.
        FCoreUtil.Warning("Player's pack '{0}'({1}) does not  exist", Name, DBID);
      }
      else
      {
        lootTable = protoPack.GetLootTable(metaManager);
      }

      return lootTable;
    }

    public FMetaChangePack ToChange()
    {
      // Builds a Create change from the name, not the DBID, so a pack whose name failed to resolve
      // produces a change with a null name.
      return new FMetaChangePack(MetaChangeVerb.Create, Name, Seed);
    }

    /// IBinReadWrite Methods
    public bool BinRead(FBinReader reader)
    {
      uint binVersion = reader.ReadUInt();
      if (binVersion == 0)
      {
        // Old file had the name written explicitly. Trust this and try to look up the pack
        Name = reader.ReadNullableString();
        // If the stored name matches no prototype, DBID keeps its current value, 0 for a newly
        // constructed pack.
        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(Name);
        if (protoPack != null)
        {
          DBID = protoPack.DBID;
        }
      }
      else
      {
        // Newer file just saved the DBID, lookup the name for reporting purposes
        DBID = reader.ReadUInt();
        // If the DBID matches no prototype, Name stays null, since the name is never stored in
        // version 1 data.
        FMetaProtoPack protoPack = FMetaProtoPackManager.GetProtoPack(DBID);
        if (protoPack != null)
        {
          Name = protoPack.Name;
        }
      }

      Seed = reader.ReadInt();
      return true;
    }
    public void BinWrite(FBinWriter writer)
    {
      // Always writes version 1 with only the DBID and seed. Name is not written, so after a round
      // trip it depends on the prototype lookup in BinRead.
      writer.Write(cCurrentBinaryVersion);
      writer.Write(DBID);
      writer.Write(Seed);
    }
  };
}
