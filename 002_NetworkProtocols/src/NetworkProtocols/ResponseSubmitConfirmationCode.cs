namespace NetworkProtocols
{

using System;


/// <summary>
/// Server reply to a submitted confirmation code. It has the 32-byte header followed by a status.
/// </summary>
public class ResponseSubmitConfirmationCode
    :
    BotNetMessage
{
    // ---------------------------------------------------
    public const uint cPacketType
        =
        3133373011u;

    // ---------------------------------------------------
    public ResponseSubmitConfirmationCode()
    {
        InitRefTypes();

        PacketType = cPacketType;
    }

    // ---------------------------------------------------
    public ResponseSubmitConfirmationCode( UInt64 sessionToken ) 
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
        // These two words are reserved and always zero. With them the header is 4+8+8+4+4+4 = 32
        // bytes.
        ArrayManager.WriteUInt32( ref data, ref index, 0u );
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

        // The two zero words are read and dropped. Skipping either read would shift Status by four
        // bytes.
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
        // A reply defaults to failure, so an unset Status never reads as success.
        Status
            =
            eAuthLoginUserStatus.AuthLoginUserStatus_Failure;

        // UInt32.MaxValue marks a request ID that has not been assigned yet.
        RequestID
            =
            UInt32.MaxValue;
    }
}

}
