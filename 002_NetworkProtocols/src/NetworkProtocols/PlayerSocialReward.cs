/*
 * Converts one social reward record to and from bytes; both methods handle the invited account,
 * the reward ID and then the reward type in this same order, so any field change must be made in
 * both.
 */
#pragma warning disable 1591

using System;

namespace NetworkProtocols
{
  public class PlayerSocialReward
  {
    public PlayerSocialReward()
    {
      InitRefTypes();
    }

    public System.UInt64 InvitedAccountSUID { get; set; }

    public System.UInt64 RewardID { get; set; }

    public eSocialRewardType RewardType { get; set; }

    public byte[] SerializeMessage()
    {
      byte[] lReturnVal = ArrayManager.GetNewArray();
      int lIndex = 0;
      ArrayManager.WriteUInt64(ref lReturnVal, ref lIndex, InvitedAccountSUID);
      ArrayManager.WriteUInt64(ref lReturnVal, ref lIndex, RewardID);
      ArrayManager.WriteeSocialRewardType(ref lReturnVal, ref lIndex, RewardType);
      // Resizing to lIndex returns only the bytes actually written, whatever size GetNewArray
      // started with.
      Array.Resize(ref lReturnVal, lIndex);
      return (lReturnVal);
    }

    public void DeserializeMessage(byte[] data)
    {
      // Reading starts at offset zero, so data must begin with this record.
      int lIndex = 0;
      InvitedAccountSUID = ArrayManager.ReadUInt64(data, ref lIndex);
      RewardID = ArrayManager.ReadUInt64(data, ref lIndex);
      RewardType = ArrayManager.ReadeSocialRewardType(data, ref lIndex);
    }

    private void InitRefTypes()
    {
      InvitedAccountSUID = 0;
      RewardID = 0;
      RewardType = eSocialRewardType.None;
    }
  }
}
