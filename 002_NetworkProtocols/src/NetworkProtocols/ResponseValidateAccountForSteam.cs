namespace NetworkProtocols
{

using System;


/// <summary>
/// Server reply to account validation. It has a 32-byte header followed by one status value.
/// </summary>
public class ResponseValidateAccountForSteam
    :
    BotNetMessage
{
    // ---------------------------------------------------
    public const uint cPacketType
        =
        856668671u;

    // ---------------------------------------------------
    public ResponseValidateAccountForSteam()
    {
        InitRefTypes();

        PacketType = cPacketType;
    }

    // ---------------------------------------------------
    public ResponseValidateAccountForSteam( UInt64 sessionToken ) 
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
        // The last two header words are always written as zero, and the reader skips them. The
        // status therefore starts at byte 32.
        ArrayManager.WriteUInt32( ref data, ref index, 0u );
        ArrayManager.WriteUInt32( ref data, ref index, 0u );

        // PACKET VARS

        ArrayManager.WriteeAuthLoginUserStatus( ref data, ref index, Status );

        // END PACKET VARS

        Array.Resize( ref data, index );

        // The buffer was trimmed to index, so its length equals the bytes written.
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

        // This overwrites the value set by the constructor with whatever the bytes hold.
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

        // These reads discard the two zero words so that index reaches the status. The read order
        // must match SerializeMessage exactly.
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
        // A new reply reports failure until Status is set.
        Status
            =
            eAuthLoginUserStatus.AuthLoginUserStatus_Failure;

        RequestID
            =
            UInt32.MaxValue;
    }
}

}
