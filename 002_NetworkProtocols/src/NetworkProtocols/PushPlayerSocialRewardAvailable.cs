#pragma warning disable 1591

using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
  /// <summary>
  /// The PushPlayerSocialRewardAvailableMessage message is transmitted to the client to alert them if there
  /// is a social reward available to the player.
  /// </summary>
  /// <remarks>
  /// Direction: Server-to-Client
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class PushPlayerSocialRewardAvailable : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x1DC3AB26]
    /// </summary>
    public const System.UInt32 cPacketType = (0x1DC3AB26);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// Rewards starts as an empty list, so an empty push still serializes a list.
    /// </summary>
    public PushPlayerSocialRewardAvailable()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }

    public PushPlayerSocialRewardAvailable(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }

    
    #endregion
    #region Properties

    public System.Collections.Generic.List<PlayerSocialReward> Rewards { get; set; }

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

      // The reward list is the only body field. Each entry is encoded as PlayerSocialReward
      // defines.
      ArrayManager.WriteListPlayerSocialReward(ref lData, ref lIndex, this.Rewards);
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
      // Everything after the header belongs to the reward list.
      this.Rewards = ArrayManager.ReadListPlayerSocialReward(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      // RequestID defaults to UInt32.MaxValue, not 0.
      this.Rewards = new System.Collections.Generic.List<PlayerSocialReward>();
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }


  /// <summary>
  /// The RequestCheckForPlayerSocialRewardsMessage message is transmitted to the server to check if a user has social reward that can be given.
  /// </summary>
  /// <remarks>
  /// Direction: Client-to-Server
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class RequestCheckForPlayerSocialRewards : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x03500C87]
    /// </summary>
    public const System.UInt32 cPacketType = (0x03500C87);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// AccountSUID is 0 until assigned. Nothing here rejects a 0 value.
    /// </summary>
    public RequestCheckForPlayerSocialRewards()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }

    public RequestCheckForPlayerSocialRewards(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }

    
    #endregion
    #region Properties

    public System.UInt64 AccountSUID { get; set; }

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

      // The single UInt64 body field comes right after the reserved words.
      ArrayManager.WriteUInt64(ref lData, ref lIndex, this.AccountSUID);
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
      // AccountSUID is read right after the two discarded reserved words.
      this.AccountSUID = ArrayManager.ReadUInt64(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      this.AccountSUID = 0;
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }
}
