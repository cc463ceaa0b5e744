/*
 * Forwards a device's push notification registration to the server platform manager for the
 * current account and session. ExecuteInternal checks the meta manager, session, player meta,
 * registration ID and platform manager in that order, logging and returning an error on the first
 * one missing. It then passes the push service, registration ID, time zone and language on, and no
 * player data is changed or saved.
 */
using System;
using TangoSim;
using TangoMeta;



public class FMetaCommandSetPushNotificationData : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;


    public string PushService { get; set; }
    public string DeviceRegistrationID { get; set; }
    public int DeviceTimeZone { get; set; }
    public string DeviceLanguage { get; set; }
    

    public FMetaCommandSetPushNotificationData() { }

    public FMetaCommandSetPushNotificationData(string _pushService, string _deviceRegistrationID, int _deviceTimeZone, string _deviceLanguage)
    {
        PushService = _pushService;
        DeviceRegistrationID = _deviceRegistrationID;
        DeviceTimeZone = _deviceTimeZone;
        DeviceLanguage = _deviceLanguage;
    }

    public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }
    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        if (metaManager == null)
        {
            FCoreUtil.Log(string.Format("PUSH_NOTIFICATIONS: MetaManager is null", PushService));
            return Result(FMetaCommandValidity.InternalError, "MetaManager is null.");
        }

        // The session is fetched before the player meta because its AccountId is used in every
        // later log line.
        FTangoSession session = metaManager.GetSession();
        if (session == null)
        {
            FCoreUtil.Log(string.Format("PUSH_NOTIFICATIONS: session is null.", PushService));
            return Result(FMetaCommandValidity.InternalError, "Session is null.");
        }

        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (playerMeta == null)
        {
            FCoreUtil.Log(string.Format("PUSH_NOTIFICATIONS: PlayerMeta is null for account:{0}", session.AccountId));
            return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");
            
        }

        // Only the registration ID is required, and PushService and DeviceLanguage may be null or
        // empty and are passed on as given.
        if (string.IsNullOrEmpty(DeviceRegistrationID))
        {
            FCoreUtil.Log(string.Format("PUSH_NOTIFICATIONS: DeviceRegistrationID is null or empty for account:{0}", session.AccountId));
            return Result(FMetaCommandValidity.MissingParameters, "RegistrationID is null or empty.");
        }

        TangoMeta.FServerPlatformManager serverPlatformManager = metaManager.GetServerPlatformManager();
        if (serverPlatformManager == null)
        {
            FCoreUtil.Log(string.Format("PUSH_NOTIFICATIONS: serverPlatformManager is null for account:{0}", session.AccountId));
            return Result(FMetaCommandValidity.InternalError, "ServerPlatformManager is null.");
        }
        // DeviceTimeZone is an int but is passed as an SByte, so only values from -128 to 127 fit
        // the platform call.
        serverPlatformManager.SetPushNotificationData(session.AccountId, session.SessionToken, PushService, DeviceRegistrationID, (SByte)DeviceTimeZone, DeviceLanguage);

        
        return Success();
    }

    protected override bool ChildBinRead(FBinReader reader)
    {           
        uint version = reader.ReadUInt();
        
        // Strings use the nullable form so null values round-trip, and the order must match
        // ChildBinWrite.
        PushService = reader.ReadNullableString();
         DeviceRegistrationID = reader.ReadNullableString();
        // The time zone travels as a full int, even though the platform call takes an SByte.
        DeviceTimeZone = reader.ReadInt();
        DeviceLanguage = reader.ReadNullableString();

        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);

        writer.WriteNullableString(PushService);
        writer.WriteNullableString(DeviceRegistrationID);
        writer.Write(DeviceTimeZone);
        writer.WriteNullableString(DeviceLanguage);
    }


}
