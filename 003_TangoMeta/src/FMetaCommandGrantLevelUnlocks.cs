/*
 * Predicted debug command that unlocks every campaign and challenge level defined in
 * FMeta.LevelDefManager. It walks each group, then each level set in that group, then each level.
 * For every level it passes the group key, the level-set key and the level's Difficulty to the
 * player's unlock method. After both passes it also marks FTUEDone and saves once.
 */
using System;
using TangoMeta;
using TangoSim;

public class FMetaCommandGrantLevelUnlocks : FMetaCommand, IMetaCommandRestricted
{
    #region Serialized Members
    private const uint cCurrentBinaryVersion = 0;
    #endregion

    #region Ctors
    public FMetaCommandGrantLevelUnlocks()
    {
    }
    #endregion Ctors

    #region Virtual Function Overrides
    public override ExecutionStrategy GetExecutionStrategy()
    {
        return (ExecutionStrategy.Predicted);
    }
    protected override FMetaCommandResult ExecuteInternal()
    {
        FMetaManager mm = GetMetaManager();
        FPlayerMeta player = mm.GetPlayerMeta();
        foreach (var CampaignGroup in FMeta.LevelDefManager.CampaignGroups)
        {
            String campaignGroupName = CampaignGroup.Key;
            foreach (var LevelSet in CampaignGroup.Value.LevelSets)
            {
                String campaignName = LevelSet.Key;
                foreach (var Level in LevelSet.Value.Levels)
                {
                    // Only the level's Difficulty is passed. If two levels in one set share a
                    // difficulty, the same unlock call is made twice.
                    String campaignDifficulty = Level.Value.Difficulty;
                    player.UnlockCampaignLevel(campaignGroupName, campaignName, campaignDifficulty);
                }
            }
        }

        foreach (var ChallengeGroup in FMeta.LevelDefManager.ChallengeGroups)
        {
            String challengeGroupName = ChallengeGroup.Key;
            foreach (var LevelSet in ChallengeGroup.Value.LevelSets)
            {
                String challengelName = LevelSet.Key;
                foreach (var Level in LevelSet.Value.Levels)
                {
                    String challengeDifficulty = Level.Value.Difficulty;
                    player.UnlockChallengeLevel(challengeGroupName, challengelName, challengeDifficulty);
                }
            }
        }
        // Setting FTUEDone here marks the first-time flow as finished along with unlocking
        // everything.
        player.FTUEDone = true;
        player.Save(true);

        return (Success());
    }

    protected override bool ChildBinRead(FBinReader reader)
    {
        uint binaryVersion = reader.ReadUInt();
        return (true);
    }

    protected override void ChildBinWrite(FBinWriter writer)
    {
        writer.Write(cCurrentBinaryVersion);
    }
    #endregion Virtual Function Overrides
}
