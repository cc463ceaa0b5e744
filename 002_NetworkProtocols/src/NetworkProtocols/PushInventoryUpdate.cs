#pragma warning disable 1591

using System;
using System.Collections.Generic;

namespace NetworkProtocols
{
  /// <summary>
  /// One item change inside a PushInventoryUpdate: an item name and an amount, written in that
  /// order with no header.
  /// </summary>
  public class InventoryUpdateDelta
  {
    public InventoryUpdateDelta()
    {
      InitRefTypes();
    }

    public string ItemName { get; set; }

    public int Amount { get; set; }

    /// <summary>
    /// Writes ItemName, then Amount. DeserializeMessage must read them back in this same order.
    /// </summary>
    public byte[] SerializeMessage()
    {
      byte[] lReturnVal = ArrayManager.GetNewArray();
      int lIndex = 0;
      ArrayManager.WriteString(ref lReturnVal, ref lIndex, ItemName);
      ArrayManager.WriteInt32(ref lReturnVal, ref lIndex, Amount);
      // Trims the buffer to the bytes actually written, so the returned length is exactly the
      // encoded size.
      Array.Resize(ref lReturnVal, lIndex);
      return (lReturnVal);
    }

    /// <summary>
    /// Reads from offset 0, so data must start at this item's first byte. Any bytes after Amount
    /// are ignored.
    /// </summary>
    public void DeserializeMessage(byte[] data)
    {
      int lIndex = 0;
      ItemName = ArrayManager.ReadString(data, ref lIndex);
      Amount = ArrayManager.ReadInt32(data, ref lIndex);
    }

    /// <summary>
    /// ItemName starts as an empty string rather than null, so serializing a freshly built item
    /// writes a string value.
    /// </summary>
    private void InitRefTypes()
    {
      ItemName = System.String.Empty;
      Amount = 0;
    }
  }

    
  /// <summary>
  /// The PushInventoryUpdate message indicates to the client that one or more inventory items have been added to or removed from
  /// the player's home collection.
  /// </summary>
  /// <remarks>
  /// Direction: Server-to-Client
	/// <para>Requires Authentication: true</para>
  /// </remarks>
  public class PushInventoryUpdate : BotNetMessage
  {
    #region Fields
    /// <summary>
    /// The ID of this message. [NetworkProtocols.PacketType = 0x42972676]
    /// </summary>
    public const System.UInt32 cPacketType = (0x42972676);

    #endregion
    #region Constructor(s)
    /// <summary>
    /// InitRefTypes runs first so that Changes is never null, even if no changes are ever added.
    /// </summary>
    public PushInventoryUpdate()
    {
      InitRefTypes();
      PacketType = cPacketType;
    }

    public PushInventoryUpdate(System.UInt64 sessionToken)
    {
      InitRefTypes();
      SessionToken = sessionToken;
      PacketType = cPacketType;
    }

    
    #endregion
    #region Properties

    public System.Collections.Generic.List<InventoryUpdateDelta> Changes { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Serializes the message for transmission on the network.
    /// </summary>
    /// <returns>A byte array of the serialized message.</returns>
    public override byte[] SerializeMessage()
    {
      // The common header comes first: packet type, session token, security token, request ID,
      // then the two reserved words. DeserializeMessage reads the same sequence.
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

      // The change list goes after the header. Every field added later has to be written and read
      // at the same position on both sides.
      ArrayManager.WriteListInventoryUpdateDelta(ref lData, ref lIndex, this.Changes);
      // The buffer may be larger than what was written. Resizing to lIndex drops the unused tail.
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

      // PacketType is taken from the data instead of being checked against cPacketType. Routing to
      // this class has to happen before this call.
      this.PacketType = ArrayManager.ReadUInt32(data, ref lIndex);
      this.SessionToken = ArrayManager.ReadUInt64(data, ref lIndex);
      this.SecurityToken = ArrayManager.ReadUInt64(data, ref lIndex);
      this.RequestID = ArrayManager.ReadUInt32(data, ref lIndex);
      //Reserved Data Length.
      ArrayManager.ReadUInt32(data, ref lIndex);
      //Reserved Data.
      ArrayManager.ReadUInt32(data, ref lIndex);
      // The reserved length and data words were already read and discarded above. Skipping those
      // reads would shift every later field by their width.
      this.Changes = ArrayManager.ReadListInventoryUpdateDelta(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      // RequestID defaults to UInt32.MaxValue, not 0. Code that tests for an unset request ID must
      // compare against MaxValue.
      this.Changes = new System.Collections.Generic.List<InventoryUpdateDelta>();
      this.RequestID = System.UInt32.MaxValue;
    }
    #endregion

  }
}
