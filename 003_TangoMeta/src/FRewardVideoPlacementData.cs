/*
 * Stores one named placement's cooldown expiry, last reward time and reward count, and writes and
 * reads them as a version word followed by the four fields in a fixed order.
 */
using System;

public class FRewardVideoPlacementData : IBinReadWrite
{
    /// <summary>
    /// Written as the leading version word by BinWrite.
    /// </summary>
    public const uint cCurrentBinaryVersion = 0;

    public string PlacementName
    {
        get;
        set;
    }

    public DateTime CooldownExpiration
    {
        get;
        set;
    }

    public DateTime LastRewardTime
    {
        get;
        set;
    }

    public int LastDayRewardCount
    {
        get;
        set;
    }

    public FRewardVideoPlacementData()
    {
    }

    public FRewardVideoPlacementData(string _placementName,
        DateTime _cooldownExpiration,
        DateTime _lastRewardTime,
        int _lastDayRewardCount)
    {
        PlacementName = _placementName;
        CooldownExpiration = _cooldownExpiration;
        LastRewardTime = _lastRewardTime;
        LastDayRewardCount = _lastDayRewardCount;
    }

    public bool BinRead(FBinReader reader)
    {
        // The version word is read only to move past it, so the fields that follow line up; the
        // field order here must match BinWrite exactly.
        reader.ReadUInt();

        PlacementName = reader.ReadString();
        CooldownExpiration = reader.ReadDateTime();
        LastRewardTime = reader.ReadDateTime();
        LastDayRewardCount = reader.ReadInt();
        return true;
    }

    public void BinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(PlacementName);
        writer.Write(CooldownExpiration);
        writer.Write(LastRewardTime);
        writer.Write(LastDayRewardCount);
    }
}
