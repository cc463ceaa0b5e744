#pragma warning disable 1591

using System;

namespace NetworkProtocols
{
  /// <summary>
  /// The RequestAppInviteAcceptedMessage message is transmitted to the server to alert it that a user has accepted
  /// an invitation to a Card Crash match.
  /// </summary>
  /// <remarks>
  /// Direction: Client-to-Server
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class RequestAppInviteAccepted : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x00AAC472]
    /// </summary>
    public const System.UInt32 cPacketType = (0x00AAC472);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// AppRequestID starts empty and both Facebook IDs start at 0 until set.
    /// </summary>
    public RequestAppInviteAccepted()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }

    public RequestAppInviteAccepted(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }

    
    #endregion
    #region Properties

    public System.String AppRequestID { get; set; }

    public System.UInt64 InvitorFacebookID { get; set; }

    public System.UInt64 InvitedFacebookID { get; set; }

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

      // The body order is AppRequestID, then the inviter ID, then the invited ID. Both IDs are
      // UInt64, so swapping them would not be caught by type.
      ArrayManager.WriteString(ref lData, ref lIndex, this.AppRequestID);
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.InvitorFacebookID);
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.InvitedFacebookID);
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
      // The string has to be read first, since the offset after it depends on how many bytes it
      // took.
      this.AppRequestID = ArrayManager.ReadString(data, ref lIndex);
      this.InvitorFacebookID = ArrayManager.ReadUInt64(data, ref lIndex);
      this.InvitedFacebookID = ArrayManager.ReadUInt64(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      this.AppRequestID = System.String.Empty;
      this.InvitorFacebookID = 0;
      this.InvitedFacebookID = 0;
      // RequestID uses UInt32.MaxValue as its unset value, as in every other message here.
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }

  /// <summary>
  /// The ResponseAppInviteAcceptedMessage message is transmitted from the server to the client upon
  /// an invitation to a Card Crash match with a result of success or failure.
  /// </summary>
  /// <remarks>
  /// Direction: Server-to-Client
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class ResponseAppInviteAccepted : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x0B9CD7B7]
    /// </summary>
    public const System.UInt32 cPacketType = (0x0B9CD7B7);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// Status starts as Failure until a real result is decoded or assigned.
    /// </summary>
    public ResponseAppInviteAccepted()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }

    public ResponseAppInviteAccepted(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }

    
    #endregion
    #region Properties

    public System.String AppRequestID { get; set; }

    public System.UInt64 InvitorFacebookID { get; set; }

    public System.UInt64 InvitedFacebookID { get; set; }

    public eSocialRewardOperationStatus Status { get; set; }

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

      // The first three body fields match RequestAppInviteAccepted in order. Status is appended
      // last.
      ArrayManager.WriteString(ref lData, ref lIndex, this.AppRequestID);
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.InvitorFacebookID);
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.InvitedFacebookID);
      ArrayManager.WriteeSocialRewardOperationStatus(ref lData, ref lIndex, this.Status);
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
      // The echoed fields are read in the same order as the request, followed by Status.
      this.AppRequestID = ArrayManager.ReadString(data, ref lIndex);
      this.InvitorFacebookID = ArrayManager.ReadUInt64(data, ref lIndex);
      this.InvitedFacebookID = ArrayManager.ReadUInt64(data, ref lIndex);
      this.Status = ArrayManager.ReadeSocialRewardOperationStatus(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      this.AppRequestID = System.String.Empty;
      this.InvitorFacebookID = 0;
      this.InvitedFacebookID = 0;
      this.Status = eSocialRewardOperationStatus.Failure;
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }
}
