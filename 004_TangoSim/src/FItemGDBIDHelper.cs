/// <summary>
/// Packs an entity type and a database id into one 64-bit value, with the type in the upper 32 bits
/// and the id in the lower 32, and splits such values back apart. For type value 3 and id 5 the
/// result is (3 &lt;&lt; 32) | 5 = 12884901893. The returned bool is false for a zero id, and a
/// negative int id yields 0.
/// </summary>
public class FItemGDBIDHelper {
  public static bool GetGDBID(MetaChangeEntity _itemType, int _itemDBID, out ulong gdbid) {
    ulong gid = 0;
    if (_itemDBID >= 0) {
      gid = ((ulong)_itemType) << 32 | (uint)_itemDBID;
    }
    gdbid = gid;
    return _itemDBID > 0; 
  }

  public static bool GetGDBID(MetaChangeEntity _itemType, uint _itemDBID, out ulong gdbid) {
    ulong gid = 0;
    if (_itemDBID >= 0) {
      gid = ((ulong)_itemType) << 32 | _itemDBID;
    }
    gdbid = gid;
    return _itemDBID != 0;
  }

  public static bool GetGDBID(MetaChangeEntity _itemType, ushort _itemDBID, out ulong gdbid) {
    ulong gid = 0;
    if (_itemDBID >= 0) {
      gid = ((ulong)_itemType) << 32 | _itemDBID;
    }
    gdbid = gid;
    return _itemDBID > 0;
  }

  public static MetaChangeEntity ExtractEntity(ulong gdbid) {
    int etype = (int)(gdbid >> 32);
    return (MetaChangeEntity)etype;
  }

  public static void ExtractEntityAndDBID(ulong gdbid, out MetaChangeEntity entity, out int dbid) {
    int etype = (int)(gdbid >> 32);
    entity = (MetaChangeEntity)etype;
    dbid = (int)gdbid;
  }
}
