#pragma warning disable 1591

using System;

namespace NetworkProtocols
{
  /// <summary>
  /// The RequestSetIsBlockingFriendlyGamesMessage message is transmitted from the client to the server when the user taps or
  /// clicks to block people from sending them friendly games.
  /// </summary>
  /// <remarks>
  /// Direction: Client-to-Server
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class RequestSetIsBlockingFriendlyGames : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0xFC21DF73]
    /// </summary>
    public const System.UInt32 cPacketType = (0xFC21DF73);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// IsBlockingFriendlyGames defaults to false, so an unset request asks to allow friendly games.
    /// </summary>
    public RequestSetIsBlockingFriendlyGames()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }
    
    public RequestSetIsBlockingFriendlyGames(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }
    
    #endregion
    #region Properties

    public System.Boolean IsBlockingFriendlyGames { get; set; }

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

      // The single Boolean body field sits right after the reserved words.
      ArrayManager.WriteBoolean(ref lData, ref lIndex, this.IsBlockingFriendlyGames);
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
      // The read order mirrors SerializeMessage: header, two reserved words, then the Boolean.
      this.IsBlockingFriendlyGames = ArrayManager.ReadBoolean(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      this.IsBlockingFriendlyGames = false;
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }


  /// <summary>
  /// The ResponseSetIsBlockingFriendlyGamesMessage message is transmitted from the server to the client when the client has
  /// submitted a request to block friendly games with a result of success or failure.
  /// </summary>
  /// <remarks>
  /// Direction: Server-to-Client
  /// <para>Requires Authentication: true</para>
  /// </remarks>
  public class ResponseSetIsBlockingFriendlyGames : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x5D31CF17]
    /// </summary>
    public const System.UInt32 cPacketType = (0x5D31CF17);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// Status defaults to Failure and the flag to false until decoded or assigned.
    /// </summary>
    public ResponseSetIsBlockingFriendlyGames()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }

    public ResponseSetIsBlockingFriendlyGames(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }

    
    #endregion
    #region Properties

    public System.Boolean IsBlockingFriendlyGames { get; set; }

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

      // The Boolean is written before Status, and DeserializeMessage reads them in the same order.
      ArrayManager.WriteBoolean(ref lData, ref lIndex, this.IsBlockingFriendlyGames);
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
      // The flag is read first and Status last.
      this.IsBlockingFriendlyGames = ArrayManager.ReadBoolean(data, ref lIndex);
      this.Status = ArrayManager.ReadeFriendOperationStatus(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      this.IsBlockingFriendlyGames = false;
      // A Failure default means an unfilled response never reads as success.
      this.Status = eFriendOperationStatus.Failure;
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }
}
