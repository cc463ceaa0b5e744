/*
 * Grants the one-time reward pack for a completed challenge group and serializes the request by
 * the group's DBID. ExecuteInternal resolves the group, then its reward pack, then the player's
 * completion flag, in that order. It rejects the claim if that pack was ever opened or is still
 * held unopened. Otherwise it adds the pack with a random timestamp and saves, and the same
 * timestamp goes into the returned FMetaChangePack that the result class carries as its loot list.
 */
using System.Collections.Generic;
using System.Linq;
using TangoSim;
using TangoMeta;

public class FMetaCommandClaimChallengeCompletionReward : FMetaCommand
{
    private const uint cCurrentBinaryVersion = 0;

    // input
    public string ChallengeGroupName { get; set; }

    public FMetaCommandClaimChallengeCompletionReward() { }

    public FMetaCommandClaimChallengeCompletionReward(string challengeGroupName)
    {
        ChallengeGroupName = challengeGroupName;
    }

    public override ExecutionStrategy GetExecutionStrategy() { return ExecutionStrategy.Predicted; }
    protected override AwardProvider GetAwardProvider() { return AwardProvider.ChallengeCompletion; }
    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaProtoLevelGroup challenge = FMeta.LevelDefManager.GetChallengeGroup(ChallengeGroupName);;
        if (challenge == null)
        {
            return Result(FMetaCommandValidity.InvalidChallengeGroupInfo, "Invalid Challenge Group Info");
        }

        if (!challenge.HasReward)
        {
            return Result(FMetaCommandValidity.EmptyChallengeCompletionRewardName, "Empty Challenge Reward Name");
        }

        FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack(challenge.CompletionRewardName);

        if (pack == null)
        {
            return Result(FMetaCommandValidity.InvalidPack, "Pack '{0}' does not exist", challenge.CompletionRewardName);
        }

        FMetaManager metaManager = GetMetaManager();
        FStatsManager stats = metaManager.GetStatsManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();

        bool challengeIsCompleted = playerMeta.GetIsChallengeDone(ChallengeGroupName);
        if (!challengeIsCompleted)
        {
            return Result(FMetaCommandValidity.GenericError, "Challenge not completed");
        }

        ulong packsOpened = 0;
        // TryGetValue leaves packsOpened at 0 when the stats have no entry for this pack name, so
        // a missing entry counts as never opened.
        stats.PlayerStatsReadable.CardPacksOpened.TryGetValue(pack.Name, out packsOpened);

        // The claim counts as already made when the stats show at least one opening of this pack
        // or when a pack of the same name is still in Packs, so either an opened or an unopened
        // earlier award blocks a repeat.
        bool hasOneTimeOnlyPack = packsOpened > 0 || playerMeta.Packs.Any(x => x.Name == challenge.CompletionRewardName);

        if (hasOneTimeOnlyPack)
        {
            return Result(FMetaCommandValidity.RewardAlreadyClaimed, "Claim On One-Time Only Reward Again");
        }

        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(FAwardSource.CreateGeneric(AwardSource.ChallengeCompletion));
        awardContext.SetPackDBID(pack.DBID);

        // One random int serves as the pack's timestamp both in AddPack and in the change record
        // below, so the stored pack and the reported change carry the same value.
        int timestamp = metaManager.GetCurrentRandom().NextInt();
        playerMeta.AddPack(challenge.CompletionRewardName, timestamp);
        playerMeta.Save(true);

        List<FMetaChange> results = new List<FMetaChange>();

        FMetaChange changePack = new FMetaChangePack(MetaChangeVerb.Create, challenge.CompletionRewardName, timestamp);
        results.Add(changePack);

        return new FMetaCommandClaimChallengeCompletionRewardResult(results);
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        reader.ReadUInt(); // unused version; potentially for future use

        // The wire form carries the group's DBID, not its name, and this int must follow the
        // version uint in the order ChildBinWrite uses.
        int challengeDBID = reader.ReadInt();
        bool success = true;

        FMetaProtoLevelGroup challenge = FMeta.LevelDefManager.GetChallengeGroup(challengeDBID);
        if (challenge != null)
        {
            ChallengeGroupName = challenge.Name;
        }
        else
        {
            FCoreUtil.Error("FMetaCommandClaimChallengeCompletionReward.ChildBinRead is unable to obtain a challenge group from DBID '{0}'", challengeDBID);
            // Returning false reports that the command could not be rebuilt, and
            // ChallengeGroupName is left unchanged.
            success = false;
        }

        return success;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        // An unknown name still writes DBID 0 after logging, so the stream keeps its layout, but
        // reading it back fails unless some group has DBID 0.
        int challengeDBID = 0;

        FMetaProtoLevelGroup challenge = FMeta.LevelDefManager.GetChallengeGroup(ChallengeGroupName);
        if (challenge != null)
        {
            challengeDBID = challenge.DBID;
        }
        else
        {
            FCoreUtil.Error("FMetaCommandClaimChallengeCompletionReward.ChildBinWrite is unable to obtain a challenge group from name '{0}'", ChallengeGroupName);
        }

        writer.Write(cCurrentBinaryVersion);

        writer.Write(challengeDBID);
    }
}

public class FMetaCommandClaimChallengeCompletionRewardResult : FMetaCommandResult
{
    ushort cCurrentBinaryVersion = 0;

    public List<FMetaChange> LootResults { get; set; }

    public FMetaCommandClaimChallengeCompletionRewardResult()
    {
        // default ctor for serialization
    }

    public FMetaCommandClaimChallengeCompletionRewardResult(List<FMetaChange> results)
    {
        Validity = FMetaCommandValidity.Success;
        LootResults = results;
    }

    /// <summary>
    /// Reads must mirror ChildBinWrite: base fields first, then a ushort version that is read and
    /// discarded, then the change list.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader)
    {
        base.ChildBinRead(reader);
        ushort version = reader.ReadUshort();
        LootResults = FMetaChange.ReadList(reader);
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        base.ChildBinWrite(writer);
        writer.Write(cCurrentBinaryVersion);
        FMetaChange.WriteList(writer, LootResults);
    }
}
