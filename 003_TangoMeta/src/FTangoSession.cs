/*
 * Holds the state of one authenticated connection and carries it in a versioned binary form.
 * BinWrite always stamps the current version, 7, and writes every wire property in a fixed order.
 * BinRead reads the version first and refuses anything newer. It then reads each later field only
 * when the stored version is high enough, so older data leaves those properties untouched. The
 * factory methods fill either an account and season or a machine ID, and GenerateToken supplies a
 * random session token.
 */
using System;
using System.Text;

public class FTangoSession : IBinReadWrite
{
    public uint Version { get; set; }

    public string ConnectionId { get; set; }

    public ulong AccountId { get; set; }

    public uint ActiveSeasonId { get; set; }

    public ulong SessionToken { get; set; }

    public string Message { get; set; }

    public eTangoAuthStatus Status { get; set; }

    public TangoMeta.AuthSystem SessionAuthSystem { get; set; }

    public eTangoSessionFlags Flags { get; set; }

    public bool IsSerenityAccount { get; set; }

    public bool IsSteamAccount { get; set; }

    public bool HasClaimedSteamPack { get; set; }

    public TangoMeta.FNicknameResultData NicknameResultData { get; set; }

    public TangoMeta.FTangoPlayerBanCollection PlayerBans { get; set; }

    /// <summary>
    /// mMachineID and mSteamID are held only in memory: neither BinWrite nor BinRead touches them,
    /// so they do not survive serialization.
    /// </summary>
    protected uint mMachineID;

    protected ulong mSteamID;

    private const uint cCurrentVersion = 7u;

    private const uint cBinaryVersionAddSteamId = 6u;

    private const uint cBinaryVersionHasClaimedSteamPack = 7u;

    public FTangoSession()
    {
    }

    public static FTangoSession CreateForAccountSUID(ulong accountId, uint seasonId)
    {
        return new FTangoSession() { AccountId = accountId, ActiveSeasonId = seasonId };
    }

    public static FTangoSession CreateForMachineID(uint machineId)
    {
        return new FTangoSession() { mMachineID = machineId };
    }

    /// <summary>
    /// Returns true if Flags shares any bit with any argument; with no arguments, or only
    /// zero-valued flags, it returns false.
    /// </summary>
    public bool FlagsIsAny(params eTangoSessionFlags[] flags)
    {
        for (int i = 0; i < flags.Length; i++)
        {
            if((Flags & flags[i]) != 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Fills eight bytes from a cryptographic random generator and reinterprets them as a ulong in
    /// the machine's byte order, so any value, zero included, can come out.
    /// </summary>
    public static ulong GenerateToken()
    {
        byte[] tokenBytes = new byte[sizeof(ulong)];
        using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
        {
            rng.GetBytes(tokenBytes);
        }

        return BitConverter.ToUInt64(tokenBytes, 0);
    }

    public uint GetMachineID()
    {
        return mMachineID;
    }

    public ulong GetSteamID()
    {
        return mSteamID;
    }

    public void SetSteamID(ulong steamId)
    {
        mSteamID = steamId;
    }

    #region binary serialization

    public bool BinRead(FBinReader reader)
    {
        Version = reader.ReadUInt();

        // Only newer data is rejected; versions 0 up to 7 are accepted and read as far as their
        // version allows.
        if (Version > cCurrentVersion)
        {
            FCoreUtil.Warning("FServerHello packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
            return false;
        }

        // The order of these reads must match BinWrite exactly, because the stream carries no
        // field names.
        ConnectionId = reader.ReadString();
        SessionToken = reader.ReadUlong();
        AccountId = reader.ReadUlong();
        Message = reader.ReadString();
        Status = (eTangoAuthStatus)reader.ReadUlong();

        if (Version >= 1)
        {
            SessionAuthSystem = (TangoMeta.AuthSystem)reader.ReadUlong();
        }

        if (Version >= 2)
        {
            Flags = (eTangoSessionFlags)reader.ReadUlong();
        }

        if (Version >= 3)
        {
            IsSerenityAccount = reader.ReadBool();
        }

        if (Version >= 4)
        {
            NicknameResultData = reader.ReadBinaryObject<TangoMeta.FNicknameResultData>(true);
        }

        if (Version >= 5)
        {
            ActiveSeasonId = reader.ReadUInt();
        }

        if (Version >= 6)
        {
            IsSteamAccount = reader.ReadBool();
        }

        if (Version >= 7)
        {
            HasClaimedSteamPack = reader.ReadBool();
        }
        
        return true;
    }

    public void BinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentVersion);
        writer.Write(ConnectionId);
        writer.Write(SessionToken);
        writer.Write(AccountId);
        writer.Write(Message);
        writer.Write((ulong)Status);
        writer.Write((ulong)SessionAuthSystem);
        writer.Write((ulong)Flags);
        writer.Write(IsSerenityAccount);
        writer.Write(NicknameResultData, true);
        writer.Write(ActiveSeasonId);
        writer.Write(IsSteamAccount);
        writer.Write(HasClaimedSteamPack);
    }

    #endregion //binary serialization

}
