/*
 * Moves a player from one ranked season to the next. It resets the ranked score, works out the
 * finishing rank from the old peak score, and rolls season loot tables, gathering every applied
 * change into a FMetaCommandApplySeasonRolloverChangesResult. It runs as a Predicted command, so
 * the base Execute hands even a successful result to the manager. The server platform manager,
 * when present, records the rollover first and can refuse it as already claimed before any player
 * state changes. The five season fields travel after a version marker in a fixed order shared by
 * ChildBinWrite and ChildBinRead.
 */
using System;
using System.Collections.Generic;
using TangoSim;
using TangoMeta;

    //  ------------------------------------------------------------------
    //  ------------------------------------------------------------------
    public class FMetaCommandApplySeasonRolloverChanges : FMetaCommand
    {
        /// <summary>
        /// Version marker written first in this command's payload.
        /// </summary>
        private const uint cCurrentBinaryVersion = 0;

        //  ------------------------------------------------------------------
        /// <summary>
        /// The season we're rolling over from.
        /// </summary>
        //  ------------------------------------------------------------------
        public uint OldSeasonID { get; set; }

        //  ------------------------------------------------------------------
        /// <summary>
        /// Score at the end of the last season
        /// </summary>
        //  ------------------------------------------------------------------
        public int OldScore { get; set; }

        //  ------------------------------------------------------------------
        /// <summary>
        /// Peak score in the last season
        /// </summary>
        //  ------------------------------------------------------------------
        public int OldPeakScore { get; set; }


        
        //  ------------------------------------------------------------------
        /// <summary>
        /// Should this player get rewards for the last season.
        /// Restricted to invalidate rewards in case of cheating to prevent
        /// receiving awards when the server would not have awarded them.
        /// </summary>
        //  ------------------------------------------------------------------
        public bool EligibleForRewards { get; set; }
         
        //  ------------------------------------------------------------------
        /// <summary>
        /// The season we're rolling over to.
        /// </summary>
        //  ------------------------------------------------------------------
        public uint NewSeasonID { get; set; }


        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public FMetaCommandApplySeasonRolloverChanges()
        {
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public FMetaCommandApplySeasonRolloverChanges(uint seasonID, int seasonScore, int seasonPeakScore, bool eligibleForRewards, uint newSeasonID)
        {
            // Parameters map in order: seasonID to OldSeasonID, seasonScore to OldScore,
            // seasonPeakScore to OldPeakScore, then the eligibility flag and the new season.
            OldSeasonID = seasonID;
            OldScore = seasonScore;
            OldPeakScore = seasonPeakScore;
            EligibleForRewards = eligibleForRewards;
            NewSeasonID = newSeasonID;
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        public override ExecutionStrategy GetExecutionStrategy()
        {
            // Predicted means the base Execute passes the result to HandleCommandResult whether or
            // not it succeeded.
            return ExecutionStrategy.Predicted;
        }

        protected override AwardProvider GetAwardProvider()
        {
            // Replaces the base choice, which would be Unknown for this non-restricted command.
            return AwardProvider.SeasonRollover;
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        protected override FMetaCommandResult ExecuteInternal()
        {
            FMetaManager manager = GetMetaManager();
            FPlayerMeta playerMeta = manager.GetPlayerMeta();
            FTangoSession session = manager.GetSession();

            // Creates or reuses the award context, which needs the meta manager attached; the
            // SeasonRollover source pushed here is popped just before the successful return.
            FAwardContext context = GetAwardContext();
            context.PushSource(FAwardSource.CreateGeneric(AwardSource.SeasonRollover));

            FServerPlatformManager svrPlatform = manager.GetServerPlatformManager();
            // The platform check runs only when a server platform manager exists; without one the
            // rollover goes straight to the score reset. A false answer from ApplySeasonRollover
            // stops the command before any score or loot is changed.
            if (svrPlatform != null &&
                !svrPlatform.ApplySeasonRollover(session.AccountId, OldSeasonID, OldScore, OldPeakScore, NewSeasonID, EligibleForRewards, context.TransactionID))
            {
                return Result(FMetaCommandValidity.RewardAlreadyClaimed, "Season reward already claimed");
            }

            // Collects every change applied, starting with the score reset, so the result can
            // report them and build its text output.
            List<FMetaChange> retrievedLoot = new List<FMetaChange>();
            
            // Update the score and peak score
            int newScore;
            int newPeakScore;

            // The new score comes from FMeta.RankedScoreReset applied to the final score of the
            // old season, not to the peak.
            newScore = (int)FMeta.RankedScoreReset(OldScore);
            newPeakScore = newScore;
            playerMeta.SetRankedScore(newScore, NewSeasonID);
            // Records the reset as a Set change for the new season, so the result lists it next to
            // any loot.
            retrievedLoot.Add(new FMetaChangeRankedScore(MetaChangeVerb.Set, NewSeasonID, 0, 0, newScore));
            
            // Figure out the current rank
            int rank;
            int rankScore;
            bool shouldRankBePunished;

            // The rank is derived from the old peak score rather than the final score.
            FMeta.GetRank(OldPeakScore, out rank, out rankScore, out shouldRankBePunished);

            if (shouldRankBePunished)
            {
                // A punished rank falls to 0, so the loot lookup below uses the Rank0 tables.
                rank = 0;
            }

            // Determine and award any drops for having finished the season in that rank
            FMetaLootTable lootTable = FMeta.LootTableManager.GetLootTable("SeasonRewards_" + OldSeasonID + "_Rank" + rank);

            if (lootTable == null)
            {
                lootTable = FMeta.LootTableManager.GetLootTable("SeasonRewardsGeneric_Rank" + rank);
            }

            // Loot is rolled only for an eligible player. An ineligible player with an existing
            // table gets nothing and no warning, while a missing table logs a warning whether or
            // not the player is eligible.
            if (lootTable != null && EligibleForRewards)
            {
                retrievedLoot.AddRange(playerMeta.RollAndApplyLootTable(lootTable, manager));
            }
            else if (lootTable == null)
            {
                FCoreUtil.Warning(string.Format("Couldn't find season rollover loot table for player {0}, rank {1}, old peak score {2}", playerMeta.UserFullName, rank, OldPeakScore));
            }

            // Award the season avatar as a player-attached and not season-attached item
            FMetaLootTable seasonAvatarTable1 = FMeta.LootTableManager.GetLootTable("SeasonAvatar" + OldSeasonID);
            // The avatar table name depends only on the old season, for example SeasonAvatar7, and
            // is rolled under the same eligibility rule; a missing avatar table is skipped without
            // a warning.
            if (seasonAvatarTable1 != null && EligibleForRewards)
            {
                retrievedLoot.AddRange(playerMeta.RollAndApplyLootTable(seasonAvatarTable1, manager));
            }

            // Save!
            playerMeta.Save();

            FMetaCommandApplySeasonRolloverChangesResult result;

            // The result constructor marks the result Success and keeps the loot list.
            result = new FMetaCommandApplySeasonRolloverChangesResult(retrievedLoot);
            result.GenericOutput = new List<string>();

            for (int lootIndex = 0 ; lootIndex < retrievedLoot.Count ; ++lootIndex)
            {
                // One line per change, made of its loot string, then x and the quantity; a change
                // with quantity 2 becomes its loot string followed by x 2.
                result.GenericOutput.Add(String.Format("{0} x {1}", retrievedLoot[lootIndex].GetLootString(), retrievedLoot[lootIndex].Quantity));
            }

            context.PopSource();

            return result;
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        protected override bool ChildBinRead(FBinReader reader)
        {
            // Fields are read in the same order ChildBinWrite writes them; a change to one side
            // must be mirrored on the other.
            uint version = reader.ReadUInt();
            OldSeasonID  = reader.ReadUInt();
            OldScore     = reader.ReadInt();
            OldPeakScore = reader.ReadInt();
            EligibleForRewards  = reader.ReadBool();
            NewSeasonID = reader.ReadUInt();
            return true;
        }

        //  ------------------------------------------------------------------
        //  ------------------------------------------------------------------
        protected override void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
            writer.Write(OldSeasonID);
            writer.Write(OldScore);
            writer.Write(OldPeakScore);
            writer.Write(EligibleForRewards);
            writer.Write(NewSeasonID);
        }
    }
