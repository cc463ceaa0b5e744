#pragma warning disable 1591

using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
  /// <summary>
  /// Base notification that carries only AccountID. Subclasses serialize their own fields before
  /// this one.
  /// </summary>
  public class FriendNotification
  {
    /// <summary>
    /// This stays 0 unless a subclass constructor sets it. RareCardNotification sets its own value.
    /// </summary>
    public UInt32 UniqueClassID;

    public FriendNotification()
    {
      InitRefTypes();
    }

    public System.UInt64 AccountID { get; set; }

    /// <summary>
    /// This is virtual so that a list of FriendNotification can hold subclasses that add their own
    /// fields.
    /// </summary>
    public virtual byte[] SerializeMessage()
    {
      byte[] lReturnVal = ArrayManager.GetNewArray();
      int lIndex = 0;
      ArrayManager.WriteUInt64(ref lReturnVal, ref lIndex, AccountID);
      Array.Resize(ref lReturnVal, lIndex);
      return (lReturnVal);
    }

    /// <summary>
    /// Reads AccountID from offset 0. A subclass passes in a copy that starts right after its own
    /// fields.
    /// </summary>
    public virtual void DeserializeMessage(byte[] data)
    {
      int lIndex = 0;
      AccountID = ArrayManager.ReadUInt64(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      AccountID = 0;
    }
  }

  /// <summary>
  /// Notification that lists rare card database IDs for the account in AccountID.
  /// </summary>
  public class RareCardNotification : FriendNotification
  {
    /// <summary>
    /// The base constructor has already run its own private InitRefTypes. This one only adds
    /// CardDBIDs.
    /// </summary>
    public RareCardNotification()
    {
      InitRefTypes();
      // This number tags the subclass. Changing it would stop existing readers from recognizing
      // the type.
      this.UniqueClassID = 37013601;
    }

    public System.Collections.Generic.List<System.Int32> CardDBIDs { get; set; }

    /// <summary>
    /// The layout is the CardDBIDs list first, then the base fields (AccountID). The order is the
    /// reverse of the class hierarchy.
    /// </summary>
    public override byte[] SerializeMessage()
    {
      byte[] lReturnVal = ArrayManager.GetNewArray();
      int lIndex = 0;
      ArrayManager.WriteListInt32(ref lReturnVal, ref lIndex, this.CardDBIDs);

      byte[] lBaseMessage = base.SerializeMessage();

      // Grows the buffer only when the base bytes would not fit after the list. Array.Copy would
      // throw if there were too little room.
      if (lBaseMessage.Length + lIndex > lReturnVal.Length)
      {
        Array.Resize(ref lReturnVal, lBaseMessage.Length + lIndex);
      }

      // The base bytes are appended at lIndex, right after the list. DeserializeMessage expects
      // exactly this split.
      Array.Copy(lBaseMessage, 0, lReturnVal, lIndex, lBaseMessage.Length);
      lIndex += lBaseMessage.Length;

      // Trims any spare capacity left by GetNewArray or by the resize above.
      Array.Resize(ref lReturnVal, lIndex);
      return (lReturnVal);
    }

    /// <summary>
    /// Reads the list first, then hands the remaining bytes to the base reader. This mirrors
    /// SerializeMessage.
    /// </summary>
    public override void DeserializeMessage(byte[] data)
    {
      int lIndex = 0;
      CardDBIDs = ArrayManager.ReadListInt32(data, ref lIndex);

      // Copies the unread tail so that the base reader can start at offset 0. If the list consumed
      // all of data, the copy is empty.
      byte[] lMessageBytesLeft = new byte[data.Length - lIndex];
      Array.Copy(data, lIndex, lMessageBytesLeft, 0, lMessageBytesLeft.Length);

      base.DeserializeMessage(lMessageBytesLeft);
    }

    private void InitRefTypes()
    {
      this.CardDBIDs = new System.Collections.Generic.List<System.Int32>();
    }
  }
  /// <summary>
  /// The RequestPushRareCardNotificationMessage message is transmitted from the server to the client upon requesting a
  /// rare card notification be sent to a connected player.
  /// </summary>
  /// <remarks>
  /// Direction: Server-to-Client
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class RequestPushRareCardNotification : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x54BC0EC5]
    /// </summary>
    public const System.UInt32 cPacketType = (0x54BC0EC5);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// InitRefTypes leaves CardDBIDs as an empty list and AccountSUID as 0 until they are assigned.
    /// </summary>
    public RequestPushRareCardNotification()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }
    
    public RequestPushRareCardNotification(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }
    
    #endregion
    #region Properties

    public System.UInt64 AccountSUID { get; set; }

    public System.Collections.Generic.List<System.Int32> CardDBIDs { get; set; }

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

      // The body order is AccountSUID, then the CardDBIDs list. This differs from
      // RareCardNotification, which puts the list before the account.
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.AccountSUID);
      ArrayManager.WriteListInt32(ref lData, ref lIndex, this.CardDBIDs);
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
      // AccountSUID is read before the list, matching the write order in SerializeMessage.
      this.AccountSUID = ArrayManager.ReadUInt64(data, ref lIndex);
      this.CardDBIDs = ArrayManager.ReadListInt32(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      this.AccountSUID = 0;
      this.CardDBIDs = new System.Collections.Generic.List<System.Int32>();
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }


  /// <summary>
  /// The PushFriendNotifications message is transmitted to a specific player to notify them that something has happened with a
  /// friend of theirs.  This could be when a friend has invited them to be friends, when a friend has accepted their offer to
  /// be friends, or when a friend has rejected their offer to be friends.
  /// </summary>
  /// <remarks>
  /// Direction: Server-to-Client
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class PushFriendNotifications : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x9CAE1286]
    /// </summary>
    public const System.UInt32 cPacketType = (0x9CAE1286);
    #endregion

    #region Constructor(s)
    /// <summary>
    /// FriendNotifications starts as an empty list, never null.
    /// </summary>
    public PushFriendNotifications()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }

    public PushFriendNotifications(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }

    #endregion

    #region Properties

    public System.Collections.Generic.List<FriendNotification> FriendNotifications { get; set; }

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

      // The list can hold FriendNotification subclasses. Keeping each entry's type on the wire is
      // left to WriteListFriendNotification.
      ArrayManager.WriteListFriendNotification(ref lData, ref lIndex, this.FriendNotifications);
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
      // The list reader decides which concrete notification type to build for each entry.
      this.FriendNotifications = ArrayManager.ReadListFriendNotification(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      this.FriendNotifications = new System.Collections.Generic.List<FriendNotification>();
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }
}
