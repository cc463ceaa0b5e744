using System;
using System.Collections.Generic;
using BXPCoreUtil;
using TangoMeta;
using TangoSim;

namespace Tango.Server
{
    /// <summary>
    /// Server-side manager: always master and server, and always returns deltas, so
    /// ReconcileChanges adds seed and quest changes on this side.
    /// </summary>
    public class FMetaManagerServer : FMetaManager
    {
        protected TangoMeta.ITangoMetaDatabase mMetaDatabase            = null;
        protected FServerPlatformManager       mSpitfireManager         = null;

        public override ITangoMetaDatabase GetMetaDatabase()
        {
            return this.mMetaDatabase;
        }

        public override FServerPlatformManager GetServerPlatformManager()
        {
            return this.mSpitfireManager;
        }

        public override bool IsMaster
        {
            get
            {
                return true;
            }
        }

        public override bool IsServer
        {
            get
            {
                return true;
            }
        }

        public override bool ReturnDeltas
        {
            get
            {
                return true;
            }
        }

        public FMetaManagerServer(TangoMeta.ITangoMetaDatabase metaDatabase, FTangoSession session, FServerPlatformManager spitfireManager)
        {
            this.mMetaDatabase = metaDatabase;
            this.mSession = session;
            this.mSpitfireManager = spitfireManager;
        }

        /// <summary>
        /// Accepts state obtained elsewhere and goes through the same post-load path as LoadState,
        /// including quest progress resets.
        /// </summary>
        public void InjectState(FPlayerMeta playerMeta, TangoMeta.IPlayerStats playerStats)
        {
            this.PostObtainState(playerMeta, playerStats);
        }
        
        /// <summary>
        /// Execute meta command
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public FMetaCommandResult Call(FMetaCommand command)
        {
            // No try/finally: an exception from Execute leaves CommandIsExecutingLocally true.
            this.CommandIsExecutingLocally = true;
            FMetaCommandResult result = command.Execute();
            this.CommandIsExecutingLocally = false;

            return result;
        }

        /// <summary>
        /// Processes any data changes that need to be made after a command has finished executing.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="result"></param>
        public override void HandleCommandResult(FMetaCommand command, FMetaCommandResult result)
        {
            // Most of the pre-checks are handled by the base, outside of the 'IsMaster' block.
            base.HandleCommandResult(command, result);
            
            // Calculate reward card progress
            this.CollateRewardCardProgress();
        }

        /// <summary>
        /// Runs after the base handling, so the progress it reads already includes this command's
        /// quest and stat changes. GetAwardContext must be non-null here, or this throws.
        /// </summary>
        protected void CollateRewardCardProgress()
        {
            // convert from faction DBID to name (much quicker lookups that way since our reward card data is based on name)
            FAwardContext awardContext = this.GetAwardContext();
            Dictionary<string, int> factionProgress = new Dictionary<string, int>();
            foreach (var kvp in awardContext.RewardCardFactionProgress)
            {
                // Factions whose DBID is not found are dropped. If two DBIDs map to the same name,
                // the later value overwrites the earlier one.
                FSimFaction faction = FSimFactionManager.GetFactionByDBID(kvp.Key);
                if (faction != null)
                {
                    factionProgress[faction.Name] = kvp.Value;
                }
            }

            // Nothing was earned for any known faction, so the reward cards are not walked.
            if (factionProgress.Count == 0)
            {
                return;
            }
            

            // Check each deck with a linked reward card
            FMetaRequirementData requirements = new FMetaRequirementData()
            {
                PlayerMeta = this.GetPlayerMeta(),
                PlayerStats = this.GetStatsManager().PlayerStatsReadable
            };

            foreach (var kvp in FMeta.MetaCardManager.RewardCards)
            {
                FProtoRewardCard card = kvp.Value;
                if (card == null)
                {
                    continue;
                }

                int numLevels = card.NumRewardLevels();
                // Levels are indexed from 0. The index is stored as Level in the progress entry.
                for(int i=0; i<numLevels; ++i)
                {
                    FProtoRewardCardLevel level = card.GetRewardCardLevel(i);
                    if (level == null)
                    {
                        continue;
                    }

                    int factionProgressEarned = 0;
                    if (!factionProgress.TryGetValue(level.GetFaction(), out factionProgressEarned))
                    {
                        continue;   // didn't earn any progress for this deck
                    }

                    // get our progress
                    int currentProgress = 0;
                    int maxProgress = 0;
                    // Levels that cannot report progress are skipped.
                    if (!level.GetProgressInfo(requirements, out currentProgress, out maxProgress))
                    {
                        continue;
                    }

                    // If we haven't completed this reward card track, then include our value in the award context
                    if (currentProgress - factionProgressEarned < maxProgress)
                    {
                        FAwardContextRewardCardProgress progress = new FAwardContextRewardCardProgress()
                        {
                            RewardCardDBID = card.DBID,
                            Level = i,
                            NewTotal = System.Math.Min(currentProgress, maxProgress), // trim to a max of the requirement in case of overflow
                            ProgressEarned = factionProgressEarned
                        };
                        awardContext.AddRewardCardProgress(progress);
                    }
                }
            }
        }
    }
}
