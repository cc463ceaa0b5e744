namespace NetworkProtocols
{

using System;


/// <summary>
/// Server reply to a submitted Steam confirmation code. Its layout matches the other status
/// replies, and only cPacketType differs.
/// </summary>
public class ResponseSubmitSteamConfirmationCode
    :
    BotNetMessage
{
    // ---------------------------------------------------
    public const uint cPacketType
        =
        4156966080u;

    // ---------------------------------------------------
    public ResponseSubmitSteamConfirmationCode()
    {
        InitRefTypes();

        PacketType = cPacketType;
    }

    // ---------------------------------------------------
    public ResponseSubmitSteamConfirmationCode( UInt64 sessionToken ) 
    {
        // The defaults are set first, so the session token and packet type are not overwritten
        // afterwards.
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
        // These zero words fill out the fixed 32-byte header ahead of the status.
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

        // PacketType comes straight from the bytes and replaces the constructor's value.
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

        // The reserved words are read and discarded. Their order must match the writes in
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
        // Status defaults to failure until the server's answer is assigned.
        Status
            =
            eAuthLoginUserStatus.AuthLoginUserStatus_Failure;

        RequestID
            =
            UInt32.MaxValue;
    }
}

}
