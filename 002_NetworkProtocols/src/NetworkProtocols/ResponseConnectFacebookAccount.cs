#pragma warning disable 1591

using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
  /// <summary>
  /// One imported friend, holding the game account SUID and the platform account ID. They are
  /// written in that order with no header.
  /// </summary>
  public class PlatformFriendItem
  {
    public PlatformFriendItem()
    {
      InitRefTypes();
    }

    public System.UInt64 AccountSUID { get; set; }

    public System.UInt64 PlatformAccountID { get; set; }

    /// <summary>
    /// AccountSUID is written before PlatformAccountID. Swapping the two writes would make existing
    /// readers mix up the IDs.
    /// </summary>
    public byte[] SerializeMessage()
    {
      byte[] lReturnVal = ArrayManager.GetNewArray();
      int lIndex = 0;
      ArrayManager.WriteUInt64(ref lReturnVal, ref lIndex, AccountSUID);
      ArrayManager.WriteUInt64(ref lReturnVal, ref lIndex, PlatformAccountID);
      Array.Resize(ref lReturnVal, lIndex);
      return (lReturnVal);
    }

    /// <summary>
    /// Reads from offset 0, so data must hold exactly this item's bytes at the start.
    /// </summary>
    public void DeserializeMessage(byte[] data)
    {
      int lIndex = 0;
      AccountSUID = ArrayManager.ReadUInt64(data, ref lIndex);
      PlatformAccountID = ArrayManager.ReadUInt64(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      AccountSUID = 0;
      PlatformAccountID = 0;
    }
  }

  /// <summary>
  /// The RequestConnectFacebookAccountMessage message is transmitted from the client to the server
  /// to import friends from a Facebook account to their own account as friends.
  /// </summary>
  /// <remarks>
  /// Direction: Client-to-Server
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class RequestConnectFacebookAccount : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x01406D31]
    /// </summary>
    public const System.UInt32 cPacketType = (0x01406D31);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// InitRefTypes leaves FacebookIDs as an empty list, so WriteListUInt64 never receives null
    /// from a new instance.
    /// </summary>
    public RequestConnectFacebookAccount()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }

    public RequestConnectFacebookAccount(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }

    
    #endregion
    #region Properties

    public System.UInt64 FacebookID { get; set; }

    public System.Collections.Generic.List<System.UInt64> FacebookIDs { get; set; }

    public System.UInt32 ErrorCount { get; set; }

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

      // The header order is shared by every message in this file: packet type, session, security,
      // request ID, and two reserved zero words.
      ArrayManager.WriteUInt32(ref lData, ref lIndex, this.PacketType);
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.SessionToken);
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.SecurityToken);
      ArrayManager.WriteUInt32(ref lData, ref lIndex, this.RequestID);

      //Reserved Data Length.
      ArrayManager.WriteUInt32(ref lData, ref lIndex, 0);
      //Reserved Data.
      ArrayManager.WriteUInt32(ref lData, ref lIndex, 0);

      // The body order is FacebookID, then the FacebookIDs list, then ErrorCount.
      // DeserializeMessage mirrors it exactly.
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.FacebookID);
      ArrayManager.WriteListUInt64(ref lData, ref lIndex, this.FacebookIDs);
      ArrayManager.WriteUInt32(ref lData, ref lIndex, this.ErrorCount);
      // The result holds only the bytes written, so its length is the full wire size of the
      // message.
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

      // PacketType is overwritten with whatever the data holds and is not validated here.
      this.PacketType = ArrayManager.ReadUInt32(data, ref lIndex);
      this.SessionToken = ArrayManager.ReadUInt64(data, ref lIndex);
      this.SecurityToken = ArrayManager.ReadUInt64(data, ref lIndex);
      this.RequestID = ArrayManager.ReadUInt32(data, ref lIndex);
      //Reserved Data Length.
      ArrayManager.ReadUInt32(data, ref lIndex);
      //Reserved Data.
      ArrayManager.ReadUInt32(data, ref lIndex);
      // FacebookID has to be read before the list, because the list reader continues from the
      // offset the single ID leaves behind.
      this.FacebookID = ArrayManager.ReadUInt64(data, ref lIndex);
      this.FacebookIDs = ArrayManager.ReadListUInt64(data, ref lIndex);
      this.ErrorCount = ArrayManager.ReadUInt32(data, ref lIndex);
    }

    /// <summary>
    /// RequestID is set to UInt32.MaxValue and the numeric fields to 0 before the constructor
    /// assigns PacketType.
    /// </summary>
    private void InitRefTypes()
    {
      this.FacebookID = 0;
      this.FacebookIDs = new System.Collections.Generic.List<System.UInt64>();
      this.ErrorCount = 0;
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }


  /// <summary>
  /// The ResponseConnectFacebookAccountMessage message is transmitted from the server to the client upon request from the client
  /// to import friends from a Facebook account to their own account as friends.
  /// </summary>
  /// <remarks>
  /// Direction: Server-to-Client
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class ResponseConnectFacebookAccount : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0xA10BB202]
    /// </summary>
    public const System.UInt32 cPacketType = (0xA10BB202);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// Status starts as Failure, so an instance that is never filled in does not report success.
    /// </summary>
    public ResponseConnectFacebookAccount()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }

    public ResponseConnectFacebookAccount(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }

    
    #endregion
    #region Properties

    public System.UInt64 FacebookID { get; set; }

    public System.Collections.Generic.List<PlatformFriendItem> FacebookFriends { get; set; }

    public eFacebookOperationStatus Status { get; set; }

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

      // The body order is FacebookID, the FacebookFriends list, then Status. Status comes last,
      // after a list of variable length.
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.FacebookID);
      ArrayManager.WriteListPlatformFriendItem(ref lData, ref lIndex, this.FacebookFriends);
      ArrayManager.WriteeFacebookOperationStatus(ref lData, ref lIndex, this.Status);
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
      // Because Status follows the friend list, a list read with the wrong length would corrupt
      // Status.
      this.FacebookID = ArrayManager.ReadUInt64(data, ref lIndex);
      this.FacebookFriends = ArrayManager.ReadListPlatformFriendItem(data, ref lIndex);
      this.Status = ArrayManager.ReadeFacebookOperationStatus(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      this.FacebookID = 0;
      this.FacebookFriends = new System.Collections.Generic.List<PlatformFriendItem>();
      // Failure is the default, so only a status actually decoded or assigned can show success.
      this.Status = eFacebookOperationStatus.Failure;
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }
}
