//AUTO-GENERATED - DO NOT EDIT!
//USE TangoTableMetaGen.exe AND THE XML TEMPLATE TO MODIFY THIS FILE
//AND THE XSD TO MODIFY/VERIFY ALL OTHER COLUMN DEFINITIONS!
using System;
using TangoSim;

namespace TangoMeta
{
    public class TangoAnalyticsTransportBase
    {
        public TangoAnalyticsTransportBase() {}
    }

    public class AnalyticsTransportFactTangoAccountStateClone:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public string SavedStateID { get;set; }
        public ulong AccountSUID { get;set; }
        public string AdminWebUser { get;set; }
        public ulong SessionToken { get;set; }
        public ulong CloningTransactionID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoAccountStateSave:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public string SavedStateID { get;set; }
        public ulong AccountSUID { get;set; }
        public string AdminWebUser { get;set; }
        public ulong SessionToken { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoAccountCreation:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoCraftingAwardItemDetail:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public ulong TransactionID { get;set; }
        public ulong AwardedItemGDBID { get;set; }
        public MetaChangeEntity AwardedItemType { get;set; }
        public uint Quantity { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoCraftingStationAssigned:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public uint Level { get;set; }
        public ulong CraftingStationGDBID { get;set; }
        public uint ProtoCraftingStationDBID { get;set; }
        public uint ProtoRecipeDBID { get;set; }
        public CraftingStationAssignmentType AssignmentType { get;set; }
        public uint TimeAvailableInSecs { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoCraftingRecipeDetail:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public ulong TransactionID { get;set; }
        public string ResourceName { get;set; }
        public RecipeIngredientType ResourceType { get;set; }
        public uint RarityDBID { get;set; }
        public uint Quantity { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoCrafting:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong TransactionID { get;set; }
        public uint ProtoCraftingStationDBID { get;set; }
        public ulong CraftingStationGDBID { get;set; }
        public uint ProtoRecipeDBID { get;set; }
        public string ProtoRecipeName { get;set; }
        public bool IsCraftingStationOwned { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoGameCodeRedemption:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong CampaignID { get;set; }
        public ulong BatchID { get;set; }
        public ulong CodeID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoPlayerPassDayClaimed:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong PlayerPassID { get;set; }
        public ulong TransactionID { get;set; }
        public uint DayClaimed { get;set; }
        public DateTime Date { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoPlayerPassPurchased:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong PlayerPassID { get;set; }
        public ulong TransactionID { get;set; }
        public uint PassTypeDBID { get;set; }
        public DateTime StartTime { get;set; }
        public uint TotalNumberOfDays { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactSoldeRextatePlayerDuelChestPoints:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public Guid GameStateID { get;set; }
        public DuelChestPointType PointEarningAction { get;set; }
        public uint PointValueEarned { get;set; }
        public bool OnCooldown { get;set; }
        public uint PointValueApplied { get;set; }
        public ulong ChestGDBID { get;set; }
        public uint ChestPointValue { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactSoldeRextatePlayerDuelChestGrant:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong TransactionID { get;set; }
        public ulong ChestGDBID { get;set; }
        public uint ChestPointValue { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoQuestDropped:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong QuestInstanceID { get;set; }
        public uint QuestProtoID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoQuestCompleted:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong QuestInstanceID { get;set; }
        public uint QuestProtoID { get;set; }
        public Guid GameStateID { get;set; }
        public ulong TransactionID { get;set; }
        public DateTime QuestCreatedOnUTC { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoQuestAssigned:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong QuestInstanceID { get;set; }
        public uint QuestProtoID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoQuestRedeemed:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong QuestInstanceID { get;set; }
        public uint QuestProtoID { get;set; }
        public ulong TransactionID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoTimeGatedAwardRedemption:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong RedemptionTransactionID { get;set; }
        public ulong AwardItemGDBID { get;set; }
        public ulong AwardItemReceivedTransactionID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoTimeGatedAwardAcceleration:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong CraftingStationGDBID { get;set; }
        public ulong AwardedItemGDBID { get;set; }
        public uint AllottedCompletionTime { get;set; }
        public uint ActualCompletionTime { get;set; }
        public ResourceType AccelerationCurrency { get;set; }
        public uint AccelerationCost { get;set; }
        public ulong AwardItemReceivedTransactionID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoDeckControlNameChange:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong DeckID { get;set; }
        public bool IsDefaultDeck { get;set; }
        public uint? DeckProtoID { get;set; }
        public uint? FactionDBID { get;set; }
        public string PreviousDeckName { get;set; }
        public string NewDeckName { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoDeckControl:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong DeckID { get;set; }
        public bool IsDefaultDeck { get;set; }
        public uint? DeckProtoID { get;set; }
        public uint? FactionDBID { get;set; }
        public eDeckOperation DeckOperation { get;set; }
        public ulong? OriginalItemGDBID { get;set; }
        public ulong? NewItemGDBID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoDeckCreation:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong DeckID { get;set; }
        public uint FactionID { get;set; }
        public string DeckName { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoDeckDeletion:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong DeckID { get;set; }
        public uint DeckProtoID { get;set; }
        public uint FactionID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoUpdateEmailAddress:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public string PreviousEmailAddress { get;set; }
        public string NewEmailAddress { get;set; }
        public string ModifiedBy { get;set; }
        public string Comments { get;set; }
        public eReasonForUpdate ReasonForUpdate { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoUpdateUsername:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public string PreviousUsername { get;set; }
        public string NewUsername { get;set; }
        public string ModifiedBy { get;set; }
        public string Comments { get;set; }
        public eReasonForUpdate ReasonForUpdate { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoAccountRegistration:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoCampaignComplete:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public uint CampaignDBID { get;set; }
        public bool IsFirstAttempt { get;set; }
        public uint TimeFromCampaignStartInSeconds { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoCampaignMissionComplete:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public uint CampaignDBID { get;set; }
        public uint MissionIndex { get;set; }
        public uint LevelSetDBID { get;set; }
        public uint GameMapID { get;set; }
        public uint? MissionDBID { get;set; }
        public Guid GameID { get;set; }
        public bool IsFirstCampaignPlaythrough { get;set; }
        public bool IsFirstMissionAttempt { get;set; }
        public eOverState CampaignMissionResult { get;set; }
        public uint AttemptCount { get;set; }
        public bool RewardGranted { get;set; }
        public ulong TransactionID { get;set; }
        public uint TimeFromMissionStartInSeconds { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoChallenge:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public uint ChallengeDBID { get;set; }
        public uint LevelSetDBID { get;set; }
        public uint ChallengeBucketDBID { get;set; }
        public Guid GameID { get;set; }
        public bool IsWinner { get;set; }
        public bool IsFirstAttempt { get;set; }
        public uint AttemptCount { get;set; }
        public bool RewardGenerated { get;set; }
        public ulong TransactionID { get;set; }
        public uint TimeFromChallengeStartInSeconds { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactSoldeRextate:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public Guid GameStateID { get;set; }
        public eStatsGameType GameType { get;set; }
        public uint GameMapDBID { get;set; }
        public uint? LevelSetDBID { get;set; }
        public uint? CampaignDBID { get;set; }
        public uint? MissionDBID { get;set; }
        public uint? ChallengeDBID { get;set; }
        public uint? ChallengeBucketDBID { get;set; }
        public bool VersusAI { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactSoldeRextatePlayer:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public Guid GameStateID { get;set; }
        public eStatsGameType GameType { get;set; }
        public uint GameMapDBID { get;set; }
        public ulong DeckGUID { get;set; }
        public uint StartingLevel { get;set; }
        public uint EndingLevel { get;set; }
        public uint StartingXP { get;set; }
        public uint PlayerStartingRank { get;set; }
        public uint PlayerEndingRank { get;set; }
        public uint EndingXP { get;set; }
        public uint EarnedXP { get;set; }
        public bool WasConnectedAtEndOfGame { get;set; }
        public bool IsBot { get;set; }
        public bool IsWin { get;set; }
        public bool WasStartingPlayer { get;set; }
        public uint LifetimeGameCount { get;set; }
        public ulong TransactionID { get;set; }
        public uint CrystalDBID { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoTechnicalBatch:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong BatchID { get;set; }
        public ulong ExecutionTimeInMicroseconds { get;set; }
        public string CommandSHA256Hash { get;set; }
        public string Commands { get;set; }
        public ulong ExecutionTimeLoadUserInMicroseconds { get;set; }
        public ulong ExecutionTimeSaveUserInMicroseconds { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoTechnicalCommand:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public ulong BatchID { get;set; }
        public string Name { get;set; }
        public ulong ExecutionTimeInMicroseconds { get;set; }
        public bool DidSucceed { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoGamePlayerDeck:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public Guid GameStateID { get;set; }
        public ulong AccountSUID { get;set; }
        public ulong DeckID { get;set; }
        public string DeckName { get;set; }
        public uint CardDBID { get;set; }
        public uint Quantity { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoTransactionDetailLoginReward:TangoAnalyticsTransportBase
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong TransactionID { get;set; }
        public ulong TransactionDetailID { get;set; }
        public uint Day { get;set; }
        //Auto-generation column-declaration-marker-end
    }

    public class AnalyticsTransportFactTangoVanityCrystalSet:TangoAnalyticsTransportBase, ITangoAnalyticsTransportAccountSession
    {
        //Auto-generation column-declaration-marker-start
        public ulong AccountSUID { get;set; }
        public ulong SessionToken { get;set; }
        public uint CrystalDBID { get;set; }
        //Auto-generation column-declaration-marker-end
    }
}
