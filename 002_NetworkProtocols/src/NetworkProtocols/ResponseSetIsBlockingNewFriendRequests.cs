#pragma warning disable 1591

using System;

namespace NetworkProtocols
{
  /// <summary>
  /// The RequestSetIsBlockingNewFriendRequestsMessage message is transmitted from the client to the server when the user
  /// taps or clicks to block people from sending them new friend requests.
  /// </summary>
  /// <remarks>
  /// Direction: Client-to-Server
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class RequestSetIsBlockingNewFriendRequests : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x41BEBCDE]
    /// </summary>
    public const System.UInt32 cPacketType = (0x41BEBCDE);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// IsBlockingNewRequests defaults to false, so a request sent without setting it asks to
    /// unblock.
    /// </summary>
    public RequestSetIsBlockingNewFriendRequests()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }
    
    public RequestSetIsBlockingNewFriendRequests(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }
    
    #endregion
    #region Properties

    public System.Boolean IsBlockingNewRequests { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Serializes the message for transmission on the network.
    /// </summary>
    /// <returns>A byte array of the serialized message.</returns>
    public override byte[] SerializeMessage()
    {
      byte[] lData = ArrayManager.GetNewArray();
      int lIndex = 0;

      // Header order: packet type, session token, security token, request ID, then two reserved
      // zero words.
      ArrayManager.WriteUInt32(ref lData, ref lIndex, this.PacketType);
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.SessionToken);
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.SecurityToken);
      ArrayManager.WriteUInt32(ref lData, ref lIndex, this.RequestID);

      //Reserved Data Length.
      ArrayManager.WriteUInt32(ref lData, ref lIndex, 0);
      //Reserved Data.
      ArrayManager.WriteUInt32(ref lData, ref lIndex, 0);

      // The single Boolean body field is the requested blocking state.
      ArrayManager.WriteBoolean(ref lData, ref lIndex, this.IsBlockingNewRequests);
      Array.Resize(ref lData, lIndex);

      return (lData);
    }


    /// <summary>
    /// Deserializes a message from a byte array from the network.
    /// </summary>
    /// <param name="data">The raw data to convert into a message object.</param>
    public override void DeserializeMessage(byte[] data)
    {
      int lIndex = 0;

      // PacketType is taken from the data as-is and is not compared with cPacketType.
      this.PacketType = ArrayManager.ReadUInt32(data, ref lIndex);
      this.SessionToken = ArrayManager.ReadUInt64(data, ref lIndex);
      this.SecurityToken = ArrayManager.ReadUInt64(data, ref lIndex);
      this.RequestID = ArrayManager.ReadUInt32(data, ref lIndex);
      //Reserved Data Length.
      ArrayManager.ReadUInt32(data, ref lIndex);
      //Reserved Data.
      ArrayManager.ReadUInt32(data, ref lIndex);
      // The Boolean is the last field, right after the reserved words.
      this.IsBlockingNewRequests = ArrayManager.ReadBoolean(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      this.IsBlockingNewRequests = false;
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }


  /// <summary>
  /// The ResponseSetIsBlockingNewFriendRequestsMessage message is transmitted from the server to the client when the client
  /// has submitted a request to use blocking friend requests with a result of success or failure.
  /// </summary>
  /// <remarks>
  /// Direction: Server-to-Client
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class ResponseSetIsBlockingNewFriendRequests : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x02CFFED5]
    /// </summary>
    public const System.UInt32 cPacketType = (0x02CFFED5);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// Status starts as Failure and IsBlockingNewRequests as false until decoded.
    /// </summary>
    public ResponseSetIsBlockingNewFriendRequests()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }

    public ResponseSetIsBlockingNewFriendRequests(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }

    
    #endregion
    #region Properties

    public System.Boolean IsBlockingNewRequests { get; set; }

    public eFriendOperationStatus Status { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Serializes the message for transmission on the network.
    /// </summary>
    /// <returns>A byte array of the serialized message.</returns>
    public override byte[] SerializeMessage()
    {
      byte[] lData = ArrayManager.GetNewArray();
      int lIndex = 0;

      ArrayManager.WriteUInt32(ref lData, ref lIndex, this.PacketType);
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.SessionToken);
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.SecurityToken);
      ArrayManager.WriteUInt32(ref lData, ref lIndex, this.RequestID);

      //Reserved Data Length.
      ArrayManager.WriteUInt32(ref lData, ref lIndex, 0);
      //Reserved Data.
      ArrayManager.WriteUInt32(ref lData, ref lIndex, 0);

      // The Boolean comes before Status. Both sides must keep that order.
      ArrayManager.WriteBoolean(ref lData, ref lIndex, this.IsBlockingNewRequests);
      ArrayManager.WriteeFriendOperationStatus(ref lData, ref lIndex, this.Status);
      Array.Resize(ref lData, lIndex);

      return (lData);
    }


    /// <summary>
    /// Deserializes a message from a byte array from the network.
    /// </summary>
    /// <param name="data">The raw data to convert into a message object.</param>
    public override void DeserializeMessage(byte[] data)
    {
      int lIndex = 0;

      this.PacketType = ArrayManager.ReadUInt32(data, ref lIndex);
      this.SessionToken = ArrayManager.ReadUInt64(data, ref lIndex);
      this.SecurityToken = ArrayManager.ReadUInt64(data, ref lIndex);
      this.RequestID = ArrayManager.ReadUInt32(data, ref lIndex);
      //Reserved Data Length.
      ArrayManager.ReadUInt32(data, ref lIndex);
      //Reserved Data.
      ArrayManager.ReadUInt32(data, ref lIndex);
      // IsBlockingNewRequests is read before Status, matching the write order.
      this.IsBlockingNewRequests = ArrayManager.ReadBoolean(data, ref lIndex);
      this.Status = ArrayManager.ReadeFriendOperationStatus(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      this.IsBlockingNewRequests = false;
      // Failure is the default status, so success must come from decoded data.
      this.Status = eFriendOperationStatus.Failure;
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }
}
