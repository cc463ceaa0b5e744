/*
 * Claims a social reward by rolling a loot table chosen from RewardType, saving the player and
 * reporting the claim to the server platform manager with the award transaction ID. Each looted
 * change is also rendered into a readable line in the result's GenericOutput.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using TangoMeta;

public class FMetaCommandClaimSocialReward : FMetaCommand
{

    private const uint cCurrentBinaryVersion = 0;

    // input
	public UInt64 RewardID { get; set; }
    public int RewardType { get; set; }

    // required
    public FMetaCommandClaimSocialReward() {}

    public FMetaCommandClaimSocialReward(UInt64 rewardID, int rewardType)
    {
        RewardID = rewardID;
        RewardType = rewardType;
    }

    public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }

    protected override AwardProvider GetAwardProvider() { return AwardProvider.SocialReward; }

    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager metaManager = GetMetaManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        FTangoSession session = metaManager.GetSession();

        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.SocialReward));

        UInt64 transactionID = 0; 

        List<FMetaChange> results = new List<FMetaChange>();

        // The table name is built from the type, e.g. RewardType 3 looks up "SocialRewards_3".
        // When no such table exists nothing is rolled, but the claim is still saved and reported.
        FMetaLootTable lootTable = FMeta.LootTableManager.GetLootTable("SocialRewards_" + RewardType);
        if (lootTable != null)
        {
            results.AddRange(playerMeta.RollAndApplyLootTable(lootTable, metaManager));
        }

        // The transaction ID is read after rolling, from the same award context the loot was
        // applied under.
        transactionID = awardContext.TransactionID;
        playerMeta.Save(true);

		FMetaCommandClaimSocialRewardResult returnValue = new FMetaCommandClaimSocialRewardResult(results);

        returnValue.GenericOutput = new List<string>();
        for (int i = 0; i < results.Count; ++i)
        {
            // Each line reads like "<loot string> x <quantity>", in the same order as LootResults.
            returnValue.GenericOutput.Add(string.Format("{0} x {1}", results[i].GetLootString(), results[i].Quantity));
        }

        TangoMeta.FServerPlatformManager serverPlatformManager = metaManager.GetServerPlatformManager();
        // Without a server platform manager the claim is not reported, and execution still
        // continues to pop the source and return.
        if (serverPlatformManager != null)
            serverPlatformManager.ClaimSocialReward(session.AccountId, RewardID, transactionID);
        awardContext.PopSource();
		return returnValue;
   	}

	protected override bool ChildBinRead(FBinReader reader)
	{				
		
		uint version = reader.ReadUInt(); // unused version; potentially for future use

        RewardID = reader.ReadUlong(); // always read this
        RewardType = reader.ReadInt(); // always read this


        return true;
	}

	protected override void ChildBinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentBinaryVersion);

        writer.Write(RewardID);
        writer.Write(RewardType);
	}


}
