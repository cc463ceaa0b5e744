using System;


/// <summary>
/// This header is used to provide server authentication.
/// Header:
/// [uint32] Version
/// [uint64] Session Token
/// [uint64] AuthSystem
/// [String] DeviceId, Model, OS, Store, UserAcquisitionID, Language
/// [bool] AreNotificationsEnabled
/// -- if AuthSystem has HackMeta --
///     [String] HackMetaEmailAddress
/// -- if AuthSystem has Serenity, Steam or SteamCreate --
///     [String] SerenityEmail
///     [String] SerenityPassword
///     [byte[]] SteamTicket
/// [String] Username
/// [uint64] HardwarePlatform
/// </summary>
public class FTangoAuth : IBinReadWrite
{
    private const uint cCurrentVersion = 7;

    #region Properties
    public uint Version { get; set; }
    public ulong SessionToken { get; set; }
    public TangoMeta.AuthSystem AuthSystem { get; set; }
    public string DeviceId { get; set; }
    public string Model { get; set; }
    public string OS { get; set; }
    public string Store { get; set; }
    public string UserAcquisitionID { get; set; }
    public string Language { get; set; }
    public bool AreNotificationsEnabled { get; set; }
    public string HackMetaEmailAddress { get; set; }
    public string SerenityEmail { get; set; }
    public string SerenityPassword { get; set; }
    public string Username { get; set; }
    public TangoMeta.HardwarePlatform HardwarePlatform { get; set; }
    public byte[] SteamTicket { get; set; }
    #endregion

    #region Computed Properties
    private bool SerializeSteamTicket
    {
        get
        {
            // AuthSystem is tested as flags, so any one set bit from this list is enough; listing
            // a value twice does not change the result.
            return this.AuthSystemIsAny(
                TangoMeta.AuthSystem.Steam,
                TangoMeta.AuthSystem.SteamCreate,
                TangoMeta.AuthSystem.Steam,
                TangoMeta.AuthSystem.SteamCreate,
                TangoMeta.AuthSystem.Serenity
            );
        }
    }
    private bool SerializeSerenityCredentials
    {
        get
        {
            // Any of these flags means both the email and the password are written and read.
            return this.AuthSystemIsAny(
                TangoMeta.AuthSystem.Serenity,
                TangoMeta.AuthSystem.Steam,
                TangoMeta.AuthSystem.SteamCreate
            );
        }
    }
    public bool HasSerenityCredentials
    {
        get
        {
            return !String.IsNullOrEmpty(this.SerenityEmail) && !String.IsNullOrEmpty(this.SerenityPassword);
        }
    }
    public bool HasSteamTicket
    {
        get
        {
            return this.SteamTicket != null && this.SteamTicket.Length > 0;
        }
    }
    #endregion

    #region Public Methods
    public bool AuthSystemIsAny(params TangoMeta.AuthSystem[] authSystems)
    {
        for (int i = 0; i < authSystems.Length; ++i)
        {
            // A bitwise test, so a combined AuthSystem value matches if it shares any bit with an
            // entry; a zero entry never matches.
            if ((this.AuthSystem & authSystems[i]) != 0)
                return true;
        }
        return false;
    }
    #endregion

    #region Methods
    public FTangoAuth()
    {
    }

    public FTangoAuth(FTangoAuth other)
    {
        // Copies by a binary round trip, so only fields that BinWrite writes reach the copy.
        byte[] bytes = FBinWriter.SerializeToBytes(other);
        FBinReader reader = new FBinReader(bytes);
        (this as IBinReadWrite).BinRead(reader);
    }

    public bool BinRead(FBinReader reader)
    {
        Version = reader.ReadUInt();
        // Newer packets are refused because their extra fields could shift every later read.
        if (Version > cCurrentVersion)
        {
            FCoreUtil.Warning("FTangoAuth packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
            return false;
        }

        SessionToken = reader.ReadUlong();               // Session Token - uint64
        AuthSystem = (TangoMeta.AuthSystem)reader.ReadUlong();            // AuthSystem - uint64
        DeviceId = reader.ReadNullableString();                    // Unique Device ID - string
        Model = reader.ReadNullableString();                    // Model - string
        OS = reader.ReadNullableString();                    // OS - string
        Store = reader.ReadNullableString();                    // Store - string
        UserAcquisitionID = reader.ReadNullableString();              // User Acquisition ID / Referral - string
        // Older packets lack the fields below, which then keep their defaults; the version gates
        // must stay in the order BinWrite writes them.
        if (Version >= 7)
        {
            Language = reader.ReadNullableString();
        }

        if (Version >= 6)
        {
            AreNotificationsEnabled = reader.ReadBool();
        }

        // These conditional blocks must test the same conditions in the same order as BinWrite, or
        // all later fields are read out of place.
        if ((AuthSystem & TangoMeta.AuthSystem.HackMeta) != 0)           // if auth system is Hack Meta
        {
            HackMetaEmailAddress = reader.ReadNullableString();              // Hack Meta email address
        }
        if (SerializeSerenityCredentials)
        {
            SerenityEmail = reader.ReadNullableString();
        }
        if (SerializeSerenityCredentials)
        {
            SerenityPassword = reader.ReadNullableString();
        }
        if (SerializeSteamTicket)
        {
            // Steam ticket is length-prefixed.
            SteamTicket = reader.ReadByteArray();
        }

        Username = reader.ReadNullableString();                    // Username - string
        HardwarePlatform = (TangoMeta.HardwarePlatform)reader.ReadUlong(); // Hardware platform - ulong

        return true;
    }

    public void BinWrite(FBinWriter writer)
    {
        // Always writes the newest layout, so Language and AreNotificationsEnabled are always
        // present.
        writer.Write(cCurrentVersion);
        writer.Write(SessionToken);                     // Session Token - uint64
        writer.Write((UInt64)AuthSystem);             // AuthSystem - uint64
        writer.WriteNullableString(DeviceId);                // Unique Device ID - string
        writer.WriteNullableString(Model);                   // Model - string
        writer.WriteNullableString(OS);                      // OS - string
        writer.WriteNullableString(Store);                   // Store - string
        writer.WriteNullableString(UserAcquisitionID);             // User Acquisition ID / Referral - string
        writer.WriteNullableString(Language);
        writer.Write(AreNotificationsEnabled);
        if ((AuthSystem & TangoMeta.AuthSystem.HackMeta) != 0)          // if auth system is Hack Meta
        {
            writer.WriteNullableString(HackMetaEmailAddress);             // Hack Meta email address
        }
        if (SerializeSerenityCredentials)
        {
            writer.WriteNullableString(SerenityEmail);
        }
        if (SerializeSerenityCredentials)
        {
            writer.WriteNullableString(SerenityPassword);
        }
        if (SerializeSteamTicket)
        {
            // An empty array is written in place of null so the reader still finds the length
            // prefix it expects.
            if (SteamTicket == null)
            {
                writer.Write(new byte[0], true);
            }
            else
            {
                writer.Write(SteamTicket, true);
            }
        }
        writer.WriteNullableString(Username);                      // Username - string
        writer.Write((UInt64)HardwarePlatform);       // Hardware platform - ulong
    }

    public override string ToString()
    {
        // Verbose settings include nulls and defaults, so the result carries every property;
        // the password is masked and the ticket is left out.
        FTangoAuth copy = (FTangoAuth)this.MemberwiseClone();
        copy.SerenityPassword = String.IsNullOrEmpty(this.SerenityPassword) ? this.SerenityPassword : "***";
        copy.SteamTicket = null;
        return TangoMeta.JsonHelper.Serialize(copy, TangoMeta.JsonHelper.VerboseSettings);
    }
    #endregion
}
