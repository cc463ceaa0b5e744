using BXPCoreUtil;
using System;
using TangoSim;
using System.Xml;

namespace TangoMeta
{
    /// <summary>
    /// Central meta structure.
    /// </summary>

    public class FMeta
    {
        // managers
        /// <summary>
        /// The meta loot table manager. this has all the loot table types. 
        /// </summary>
        public static FMetaLootTableManager LootTableManager { get; protected set; }

        /// <summary>
        /// The meta proto level manager.
        /// </summary>
        public static FMetaProtoLevelDefManager LevelDefManager { get; protected set; }

        /// <summary>
        /// The meta quest manager.
        /// </summary>
        public static FQuestManager QuestManager { get; protected set; }

        /// <summary>
        /// Fusion meta manager.
        /// </summary>
        public static FFusionManager FusionManager { get; protected set; }

        /// <summary>
        /// Crafting meta manager.
        /// </summary>
        public static FCraftingManager CraftingManager { get; protected set; }

        /// <summary>
        /// Reward chest manager.
        /// </summary>
        public static FRewardChestManager RewardChestManager { get; protected set; }

        /// <summary>
        /// The meta notification manager.
        /// </summary>
        public static FNotifManager NotifManager { get; protected set; }

        /// <summary>
        /// Game variables which drive difficulty, fusion, waiver variables, etc.
        /// </summary>
        public static FGameVariables GameVariables { get; set; }

        /// <summary>
        /// Player feature unlocking manager.
        /// </summary>
        public static FMetaProtoPlayerFeatureManager PlayerFeatureManager { get; protected set; }

        /// <summary>
        /// avatar unlocking and inventory manager.
        /// </summary>
        public static FMetaAvatarManager AvatarManager { get; protected set; }

        /// <summary>
        /// Vanity unlocking and inventory manager.
        /// </summary>
        public static FMetaVanityManager VanityManager { get; protected set; }

        /// <summary>
        /// Taunt unlocking and inventory manager.
        /// </summary>
        public static FMetaTauntManager TauntManager { get; protected set; }

        /// <summary>
        /// Meta Card Data unlocking and inventory manager.
        /// </summary>
        public static FMetaCardManager MetaCardManager { get; protected set; }

        /// <summary>
        /// Analytics Client Action manager.
        /// </summary>
        public static FClientAnalyticsManager ClientAnalyticsManager { get; protected set; }

        // constants
        public static uint ChampionScore = 2000;

        /// <summary>
        /// Load the xml.
        /// </summary>
        public static void PreLoadData()
        {
            // Only the analytics actions are loaded here so they are usable before the full
            // LoadData.
            FCoreUtil.Log("FMeta::PreLoadData: START.");

            ClientAnalyticsManager = new FClientAnalyticsManager();
            LoadXml("ClientActions.xml", ClientAnalyticsManager.LoadClientActions);

            FCoreUtil.Log("FMeta::PreLoadData: END.");
        }

        /// <summary>
        /// Load the xml.
        /// </summary>
        public static void LoadData()
        {
            FCoreUtil.Log("FMeta::LoadData: START.");

            // Files load in this order; managers built later may read data loaded earlier, so
            // reordering can change what they see.
            LoadXml("PlayerLevels.xml", FMetaProtoPlayerLevelManager.LoadXml);

            FusionManager = new FFusionManager();
            LoadXml("Fusion.xml", FusionManager.LoadXml);

            CraftingManager = new FCraftingManager();
            LoadXml("Recipes.xml", CraftingManager.LoadRecipeXml);
            LoadXml("Eggs.xml", CraftingManager.LoadEggsXml);
            LoadXml("CraftingData.xml", CraftingManager.LoadCraftingXml);

            LootTableManager = new FMetaLootTableManager();
            LoadXml("MetaLoot.xml", LootTableManager.LoadXml);
            // The phase-two loot file loads into the same manager after the base file, only when
            // the config flag is set.
            if (FSimConfig.LoadPhase02)
            {
                LoadXml("MetaLootPhase02.xml", LootTableManager.LoadXml);
            }

            QuestManager = new FQuestManager();
            LoadXml("Quests.xml", QuestManager.LoadXml);
            LoadXml("Packs.xml", FMetaProtoPackManager.LoadXml);

            RewardChestManager = new FRewardChestManager();
            LoadXml("RewardChests.xml", RewardChestManager.LoadXml);

            NotifManager = new FNotifManager();
            LoadXml("Notifications.xml", NotifManager.LoadXml);

            LevelDefManager = new FMetaProtoLevelDefManager();
            LoadXml("AllLevelPacks.xml", LevelDefManager.LoadTopXml);

            GameVariables = new FGameVariables();
            LoadXml("GameVariables.xml", GameVariables.LoadXml);

            PlayerFeatureManager = new FMetaProtoPlayerFeatureManager();
            LoadXml("PlayerFeatures.xml", PlayerFeatureManager.LoadXml);

            AvatarManager = new FMetaAvatarManager();
            LoadXml("Avatars.xml", AvatarManager.LoadXml);

            VanityManager = new FMetaVanityManager();
            LoadXml("Vanity.xml", VanityManager.LoadXml);

            TauntManager = new FMetaTauntManager();
            LoadXml("Taunts.xml", TauntManager.LoadXml);

            MetaCardManager = new FMetaCardManager();
            LoadXml("MetaCardData.xml", MetaCardManager.LoadXml);

            // Loads analytics only if PreLoadData was not already called, so calling both does not
            // load the file twice.
            if(ClientAnalyticsManager == null)
            {
                ClientAnalyticsManager = new FClientAnalyticsManager();
                LoadXml("ClientActions.xml", ClientAnalyticsManager.LoadClientActions);
            }

            FCoreUtil.Log("FMeta::LoadData: END.");
        }

        /// <summary>
        /// Failures are logged and reported by the return value, which LoadData ignores, so loading
        /// continues past a bad file.
        /// </summary>
        protected static bool LoadXml(string filename, Func<XmlElement, bool> loader)
        {
            byte[] data;
            XmlElement rootElement = FSim.LoadXmlAsset(filename, out data);
            if (rootElement == null)
            {
                FCoreUtil.Error("Failed to parse file '{0}'.", filename);
                return false;
            }

            if (loader(rootElement) == false)
            {
                FCoreUtil.Error("XML Loader failed during load of file '{0}'.", filename);
                return false;
            }

            return true;
        }
        public static void CheckUnlocks(FMetaRequirementData data)
        {
            LevelDefManager.CheckRequirements(data);
            PlayerFeatureManager.CheckRequirements(data);
            AvatarManager.CheckRequirements(data);
            VanityManager.CheckRequirements(data);
            TauntManager.CheckRequirements(data);
        }

        /// <summary>
        /// Are card card types donatable to each other.
        /// </summary>
        /// <param name="giveType"></param>
        /// <param name="receiveType"></param>
        /// <returns></returns>
        public static bool CanDonateShardTypes(int giveType, int receiveType)
        {
            FSimProtoCard giveCard = FSimProtoCardManager.GetProtoCardByDBID(giveType);
            FSimProtoCard receieCard = FSimProtoCardManager.GetProtoCardByDBID(receiveType);
            return CanDonateShardTypes(giveCard, receieCard);
        }

        /// <summary>
        /// Are card card types donatable to each other.
        /// </summary>
        /// <param name="giveCard"></param>
        /// <param name="receiveCard"></param>
        /// <returns></returns>
        public static bool CanDonateShardTypes(FSimProtoCard giveCard, FSimProtoCard receiveCard)
        {
            // An unknown card id on either side gives a null card and so never permits donation.
            if(giveCard == null || receiveCard == null)
            {
                return false;
            }

            // Donation requires the same rarity and the same faction.
            if(giveCard.Rarity != receiveCard.Rarity)
            {
                return false;
            }

            if(giveCard.FactionID != receiveCard.FactionID)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the maximum allowable donation for that donation type.
        /// </summary>
        /// <param name="shardType"></param>
        /// <returns></returns>
        public static int GetMaxDonationAmount(int shardType)
        {
            // An unknown card or rarity gives a cap of 0.
            FSimProtoCard card = FSimProtoCardManager.GetProtoCardByDBID(shardType);
            if(card == null)
                return 0;

            FSimProtoCardRarity rarity = FSimProtoCardManager.GetCardRarity(card.Rarity);
            if(rarity == null)
                return 0;

            return rarity.DonationsEarnedCap;
        }

        /// <summary>
        /// Return the donation request duration.
        /// </summary>
        /// <returns></returns>
        public static TimeSpan GetDonationDuration()
        {
            return new TimeSpan(8, 0, 0);
        }

        /// <summary>
        /// Return the player's rolling donation timeout length.
        /// </summary>
        /// <returns></returns>
        public static TimeSpan GetPlayerRollingDonationTimeout()
        {
            return new TimeSpan(10, 0, 0);
        }

        /// <summary>
        /// Return the player's rolling donation limit.
        /// </summary>
        /// <returns></returns>
        public static int GetPlayerRollingDonationCap()
        {
            return 10;
        }

        /// <summary>
        /// Get the percent completion to the next rank.
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        public static float GetRankProgress(int score)
        {
            int completed = 0;
            int points = 0;
            bool champion = false;
            GetRank(score, out completed, out points, out champion);
            // Points are the remainder within a 100-point band, so 0..99 maps to 0.0..0.99; a
            // champion always reports 20.0.
            return (float)points / 100f;
        }

        /// <summary>
        /// Get the rank (player level) given a player score.
        /// </summary>
        /// <param name="score"></param>
        public static int GetRank(int score)
        {
            int rank = 0;
            int points = 0;
            bool champion = false;
            GetRank(score, out rank, out points, out champion);
            return rank;
        }

        /// <summary>
        /// Return player level given score and points towards next level.
        /// </summary>
        /// <param name="score"></param>
        /// <param name="rank"></param>
        /// <param name="points"></param>
        /// <param name="champion"></param>
        public static void GetRank(int score, out int rank, out int points, out bool champion)
        {
            rank = 0;
            points = 0;
            champion = false;

            // At 2000 or more the rank is the position past the champion threshold; the literal
            // 2000 here must stay in step with ChampionScore.
            if (IsChampionRank(score))
            {
                champion = true;
                points = 2000;
                rank = score - 2000;
            }
            else
            {
                // Below champion, ranks count down from 20: a score of 350 gives band 3, 50 points
                // and rank 17; a score of 0 gives rank 20.
                rank = score / 100;
                points = score - (rank * 100);
                rank = 20 - rank;
            }
        }

        /// <summary>
        /// Retrieve the pregame icon for a given player in ranked mode.
        /// </summary>
        /// <param name="rankedScore"></param>
        /// <param name="rank"></param>
        /// <returns></returns>
        public static string GetPregameRankIconForRankedScore(int rankedScore, out int rank)
        {
            int points = 0;
            bool champion = false;

            GetRank(rankedScore, out rank, out points, out champion);
            if (champion == true)
            {
                return "RankIconElo.png";
            }

            return "RankIcon.png";
        }

        /// <summary>
        /// Given a ranked match result, calculate the score change.
        /// </summary>
        /// <param name="initialScore"></param>
        /// <param name="win"></param>
        public static int GetRankedScoreChange(int initialScore, bool win)
        {
            // Champion scores never change through ranked results.
            if (IsChampionRank(initialScore) == true)
                return 0;

            int retChange = 0;

            // Score brackets: under 500 a loss costs nothing; losses cost 15 up to 1499 and 20
            // from 1500. For example 800 gains 30 on a win and loses 15 on a loss.
            if (initialScore < 500)
            {
                retChange = win ? 50 : 0;
            }
            else if (initialScore < 1000)
            {
                retChange = win ? 30 : -15;
            }
            else if (initialScore < 1500)
            {
                retChange = win ? 20 : -15;
            }
            else
            {
                retChange = win ? 20 : -20;        
            }

            return retChange;
        }

        /// <summary>
        /// Given the win streak, return the bonus on the game delta.
        /// </summary>
        /// <param name="winStreak"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        public static int GetRankedScoreStreakBonus(int winStreak, int score, int delta)
        {
            // A streak of three or more adds half the delta, truncated toward zero, below 1500
            // only; a loss resets the streak, so the bonus is never negative when called from
            // ApplyRankedMatchResult.
            if (score >= 1500 || winStreak < 3) 
            {
                return  0;
            }
            
            return delta / 2;
        }

        /// <summary>
        /// Get the score delta and the rank event given two scores.
        /// </summary>
        /// <param name="initialScore"></param>
        /// <param name="newScore"></param>
        /// <param name="rankDelta"></param>
        /// <param name="newRank"></param>
        /// <param name="newPoints"></param>
        public static void GetRankedScoreEvents(int initialScore, int newScore, out int rankDelta, out int newRank, out int newPoints)
        {
            rankDelta = 0;
            newRank = 0;
            newPoints = 0;
            int curRank, curPoints;
            bool curChampion;

            GetRank(initialScore, out curRank, out curPoints, out curChampion);
            // no change for a champion player
            if (curChampion)
                return;
            bool newChampion;
            GetRank(newScore, out newRank, out newPoints, out newChampion);
            if (newChampion)
            {
                // These assignments are overwritten below; rankDelta becomes 0 minus the current
                // rank, so reaching champion from rank 1 gives -1.
                rankDelta = -1;
                newPoints = 0;
                newRank = 0;
            }
            rankDelta = newRank - curRank;
        }

        /// <summary>
        /// Apply the match result directly (match delta logic).
        /// </summary>
        /// <param name="score"></param>
        /// <param name="streak"></param>
        /// <param name="win"></param>
        /// <param name="newScore"></param>
        /// <param name="rankDelta"></param>
        /// <param name="newRank"></param>
        /// <param name="newPoints"></param>
        /// <param name="earnedPoints"></param>
        /// <param name="bonusPoints"></param>
        public static void ApplyRankedMatchResult(int score, int streak, bool win, out int newScore, out int rankDelta, out int newRank, out int newPoints, out int earnedPoints, out int bonusPoints)
        {
            newScore = score;
            rankDelta = 0;
            newRank = 0;
            newPoints = 0;
            earnedPoints = 0;
            bonusPoints = 0;

            if (IsChampionRank(score))
                return;
            if (win)
            {
                // The streak is updated locally to include this match before computing the bonus;
                // the caller's value is unchanged.
                streak++;
            }
            else
            {
                streak = 0;
            }
            earnedPoints = GetRankedScoreChange(score, win);
            bonusPoints = GetRankedScoreStreakBonus(streak, score, earnedPoints);
            // For 1000 with streak 2 and a win: earned 20, streak 3 gives bonus 10, new score
            // 1030.
            newScore = score + bonusPoints + earnedPoints;
            GetRankedScoreEvents(score, newScore, out rankDelta, out newRank, out newPoints);
        }

        /// <summary>
        /// Decline the rank for durable assets.
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        public static uint RankedScoreReset(int score)
        {
            // Hardcode percent constant
            return (uint)(score / 10 * 0.25f) * 10u;
        }

        /// <summary>
        /// Check to see if rank is champion.
        /// </summary>
        /// <param name="score"></param>
        /// <returns></returns>
        public static bool IsChampionRank(int score)
        {
            // The widening to long keeps the comparison in signed arithmetic.
            return (score >= (long)ChampionScore);
        }

        public static uint GetChampionPosition(uint score)
        {
            // Unsigned subtraction: a score below ChampionScore wraps to a large value instead of
            // going negative.
            return score - ChampionScore;
        }

        /// <summary>
        /// Prefers the level definition's id and falls back to the game variables lookup; returns
        /// -1 if neither finds an id above 0.
        /// </summary>
        public static int GetMapDBIDFromMapName(string mapName)
        {
            if (LevelDefManager != null)
            {
                string tierName;
                string modeName;
                string map;
                string alt;
                FMetaProtoLevel protoLevel = LevelDefManager.GetProtoLevelFromMapName(mapName, out tierName, out modeName, out map, out alt);
                if (protoLevel != null)
                {
                    FMetaProtoLevelDefTuple defTuple = LevelDefManager.GetLevelTuple(protoLevel.DBID);
                    if (defTuple != null && defTuple.Level != null && defTuple.Level.DBID > 0)
                    {
                        return defTuple.Level.DBID;
                    }
                }
            }
            if (GameVariables != null)
            {
                int sourceDBID = GameVariables.GetLevelDBIDAcrossTypes(mapName);
                if (sourceDBID > 0)
                {
                    return sourceDBID;
                }
            }
            return -1;
        }
    }
}
