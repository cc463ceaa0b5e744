/*
 * Claims the reward pack for watching a video at a named placement, under per-placement cooldown
 * and daily limits kept in the player's placement data. ExecuteInternal validates the placement's
 * variables and clamps the client's claim time to the server clock. It then enforces the cooldown
 * and the daily cap, adds the pack, and records the new cooldown end, claim time and day count
 * both in the player meta and in the returned delta. It runs on the master only and requires an
 * acknowledged response.
 */
using System;
using TangoSim;
using TangoMeta;

public class FMetaCommandClaimVideoReward : FMetaCommand
{
	private const uint cCurrentBinaryVersion = 1;

	// input
	public string PlacementName { get; set; }
	public DateTime ClaimTime { get; set; }

	// required
	public FMetaCommandClaimVideoReward() { }

	public FMetaCommandClaimVideoReward(string placementName, DateTime claimTime)
	{
		PlacementName = placementName;
		ClaimTime = claimTime;
	}

	public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.MasterOnly; }

	protected override AwardProvider GetAwardProvider() { return AwardProvider.RewardVideo; }

	public override bool RequireAckedResponse() {return true; }

	protected override FMetaCommandResult ExecuteInternal()
	{
		FMetaManager metaManager = GetMetaManager();
		FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

		if (string.IsNullOrEmpty(PlacementName))
		{
			return Result(FMetaCommandValidity.MissingParameters, "PlacementName is null or empty.");
		}

		//Block non-ironsource players from requesting/claiming video rewards.
		if(!playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.IronSource) ){
			return Result(FMetaCommandValidity.RewardVideoError, "IronSource player feature is not yet unlocked.");
		}

		FGameVariables gameVariables = TangoMeta.FMeta.GameVariables;

		if (gameVariables == null)
		{
			return Result(FMetaCommandValidity.InternalError, "GameVariables is null");
		}
		FRewardVideoVariables rewardVideoVariables = gameVariables.GetRewardVideoVariablesForPlacement(PlacementName);
		if (rewardVideoVariables == null)
		{
			return Result(FMetaCommandValidity.MissingParameters, string.Format("Variables for placementName={0} are missing.", PlacementName));
		}

		if (rewardVideoVariables.Cooldown < 0)
		{
			return Result(FMetaCommandValidity.MissingParameters, "Cooldown < 0");
		}
		if (rewardVideoVariables.MaxDailyRewards <= 0)
		{
			return Result(FMetaCommandValidity.MissingParameters, "MaxDailyRewards <= 0");
		}
		if (string.IsNullOrEmpty(rewardVideoVariables.RewardPack))
		{
			return Result(FMetaCommandValidity.InvalidPack, "RewardPack is null or empty");
		}

		FMetaProtoPack rewardPackProto = FMetaProtoPackManager.GetProtoPack(rewardVideoVariables.RewardPack);
		if (rewardPackProto == null)
		{
			return Result(FMetaCommandValidity.InvalidPack, "RewardPack returns null or does not exist.");
		}

		FRewardVideoPlacementData placementData = playerMeta.GetRewardVideoPlacementData(PlacementName);


		// With no placement data yet, a count of 0 and MinValue times let a first claim pass the
		// cooldown and daily checks.
		int currDailyRewardCount = 0;
		if (placementData != null)
		{
			currDailyRewardCount = placementData.LastDayRewardCount;
		}

		DateTime lastRewardTime = DateTime.MinValue;
		if (placementData != null)
		{
			lastRewardTime = placementData.LastRewardTime;
		}

		DateTime cooldownEnd = DateTime.MinValue;
		if (placementData != null)
		{
			cooldownEnd = placementData.CooldownExpiration;
		}

		//Never trust a claim time that lies ahead of the server clock.
		if (ClaimTime > DateTime.UtcNow)
		{
			ClaimTime = DateTime.UtcNow;
		}

		// The claim is compared against the stored expiration, so a claim exactly at
		// CooldownExpiration is allowed.
		if (ClaimTime < cooldownEnd)
		{
			return Result(FMetaCommandValidity.TemporalError, "Client tried to claim video reward before cooldown was over.");
		}

		//Check the Max Daily Rewards for this placement. If we've reached it, only a claim on a later day is allowed.
		if (currDailyRewardCount >= rewardVideoVariables.MaxDailyRewards)
		{
			// Example with MaxDailyRewards 3 and three claims already on day D: another claim on D
			// is refused, one dated before D is a temporal error, and one on D+1 falls through and
			// restarts the count.
			if (ClaimTime.Date == lastRewardTime.Date)
			{
				return Result(FMetaCommandValidity.RewardVideoError, "Claimed max rewards for the day.");
			}
			else if (ClaimTime.Date < lastRewardTime.Date)
			{
				return Result(FMetaCommandValidity.TemporalError, "Trying to claim in the past.");
			}

		}



		FAwardContext awardContext = GetAwardContext();
		awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.RewardVideo));

		awardContext.SetPackDBID(rewardPackProto.DBID);
		FMetaCommandDelta commandDelta = new FMetaCommandDelta();
		// AddPack gets a generic random int as its timestamp. When AddPack returns false, nothing
		// is recorded and the final InternalError result is returned.
		if (playerMeta.AddPack(rewardVideoVariables.RewardPack, FRandom.Generic.NextInt()))
		{
			// E.g. a Cooldown of 300 and a ClaimTime of 12:00:00 give an expiration of 12:05:00.
			DateTime cooldownExpiration = ClaimTime.AddSeconds(rewardVideoVariables.Cooldown);
			int lastRVDayRewardCount = currDailyRewardCount + 1;

			//Start a new day count if we've passed over to the next day.
			if (ClaimTime.Date > lastRewardTime.Date)
			{
				lastRVDayRewardCount = 1;
			}


			playerMeta.SetRewardVideoPlacementData(PlacementName, cooldownExpiration, ClaimTime, lastRVDayRewardCount);
			FRewardVideoPlacementData rewardVideoData = new FRewardVideoPlacementData(PlacementName, cooldownExpiration, ClaimTime, lastRVDayRewardCount);
			// The delta takes the last entry of Packs as the pack just added.
			commandDelta.AddNewPack(playerMeta.Packs[playerMeta.Packs.Count - 1]);
			commandDelta.SetRewardVideoData(rewardVideoData);

			playerMeta.Save(true);

			return Success(commandDelta);
		}

		return Result(FMetaCommandValidity.InternalError, "Unknown issue claiming video reward");
	}

	protected override bool ChildBinRead(FBinReader reader)
	{
		UInt32 version = reader.ReadUInt();
		// Version 0 streams carry no placement name, so PlacementName keeps its prior value (null
		// for a default-constructed command) and ExecuteInternal then returns MissingParameters.
		// ChildBinWrite always writes version 1 with the name.
		if (version >= 1)
		{
			PlacementName = reader.ReadString();
		}
		ClaimTime = reader.ReadDateTime();

		return true;
	}

	protected override void ChildBinWrite(FBinWriter writer)
	{
		writer.Write(cCurrentBinaryVersion);
		writer.Write(PlacementName);
		writer.Write(ClaimTime);
	}


}
