namespace NetworkProtocols
{

using System;


/// <summary>
/// Server reply to a resend request. It has the 32-byte header and then one status value.
/// </summary>
public class ResponseResendSteamConfirmationCode
    :
    BotNetMessage
{
    // ---------------------------------------------------
    public const uint cPacketType
        =
        3284622792u;

    // ---------------------------------------------------
    public ResponseResendSteamConfirmationCode()
    {
        InitRefTypes();

        PacketType = cPacketType;
    }

    // ---------------------------------------------------
    public ResponseResendSteamConfirmationCode( UInt64 sessionToken ) 
    {
        InitRefTypes();

        SessionToken = sessionToken;

        PacketType = cPacketType;
    }

    // ---------------------------------------------------
    public
    eAuthLoginUserStatus
    Status
    {
        get;
        set;
    }

    // ---------------------------------------------------
    public
    override
    byte[]
    SerializeMessage()
    {
        byte[]
        data
            =
            ArrayManager.GetNewArray();

        int
        index
            =
            0;

        ArrayManager.WriteUInt32( ref data, ref index, PacketType );
        ArrayManager.WriteUInt64( ref data, ref index, SessionToken );
        ArrayManager.WriteUInt64( ref data, ref index, SecurityToken );
        ArrayManager.WriteUInt32( ref data, ref index, RequestID );
        ArrayManager.WriteUInt32( ref data, ref index, 0u );
        // The two trailing zero words complete the header. The status is written at byte 32.
        ArrayManager.WriteUInt32( ref data, ref index, 0u );

        // PACKET VARS

        ArrayManager.WriteeAuthLoginUserStatus( ref data, ref index, Status );

        // END PACKET VARS

        Array.Resize( ref data, index );

        return data;
    }

    // ---------------------------------------------------
    public
    override
    void
    DeserializeMessage( byte[] data )
    {
        int
        index
            =
            0;

        PacketType
            =
            ArrayManager.ReadUInt32( data, ref index );

        SessionToken
            =
            ArrayManager.ReadUInt64( data, ref index );

        SecurityToken
            =
            ArrayManager.ReadUInt64( data, ref index );

        RequestID
            =
            ArrayManager.ReadUInt32( data, ref index );

        // Both reserved words are consumed and ignored, which keeps index aligned with
        // SerializeMessage.
        ArrayManager.ReadUInt32( data, ref index );

        ArrayManager.ReadUInt32( data, ref index );

        // PACKET VARS

        Status
            =
            ArrayManager.ReadeAuthLoginUserStatus( data, ref index );

        // END PACKET VARS
    }

    // ---------------------------------------------------
    void
    InitRefTypes()
    {
        // The reply reports failure until Status is set explicitly.
        Status
            =
            eAuthLoginUserStatus.AuthLoginUserStatus_Failure;

        // The request ID defaults to UInt32.MaxValue until a real one is assigned.
        RequestID
            =
            UInt32.MaxValue;
    }
}

}
