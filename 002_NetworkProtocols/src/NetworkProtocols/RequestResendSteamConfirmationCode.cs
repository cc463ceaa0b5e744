namespace NetworkProtocols
{

using System;


/// <summary>
/// Client request to resend the Steam confirmation code. It has the 32-byte header, then the auth
/// token string, then the Steam ID.
/// </summary>
public class RequestResendSteamConfirmationCode
    :
    BotNetMessage
{
    // ---------------------------------------------------
    public const uint cPacketType
        =
        2310662297u;

    // ---------------------------------------------------
    public RequestResendSteamConfirmationCode()
    {
        InitRefTypes();

        PacketType = cPacketType;
    }

    // ---------------------------------------------------
    public RequestResendSteamConfirmationCode( UInt64 sessionToken ) 
    {
        InitRefTypes();

        SessionToken = sessionToken;

        PacketType = cPacketType;
    }

    // ---------------------------------------------------
    public
    String
    AuthToken
    {
        get;
        set;
    }

    // ---------------------------------------------------
    public
    UInt64
    SteamID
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
        // These reserved header words are always zero, and the reader skips them.
        ArrayManager.WriteUInt32( ref data, ref index, 0u );

        // PACKET VARS

        ArrayManager.WriteString( ref data, ref index, AuthToken );
        // This field follows the string, so its offset depends on the token's encoded length
        // rather than sitting at a fixed position.
        ArrayManager.WriteUInt64( ref data, ref index, SteamID );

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

        ArrayManager.ReadUInt32( data, ref index );

        ArrayManager.ReadUInt32( data, ref index );

        // PACKET VARS

        AuthToken
            =
            ArrayManager.ReadString( data, ref index );

        // This must be read after AuthToken, in the same order the fields were written.
        SteamID
            =
            ArrayManager.ReadUInt64( data, ref index );

        // END PACKET VARS
    }

    // ---------------------------------------------------
    void
    InitRefTypes()
    {
        // AuthToken starts as an empty string, not null, until a token is assigned.
        AuthToken
            =
            String.Empty;

        // SteamID stays zero until the caller sets the account's ID.
        SteamID
            =
            0;

        RequestID
            =
            UInt32.MaxValue;
    }
}

}
