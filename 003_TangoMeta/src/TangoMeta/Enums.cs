namespace TangoMeta
{
   public enum eGuildPropertyType
   {
      None,
      Name,
      Tag
   }

   /// <summary>
   /// Unknown is zero and is what an unset field holds.
   /// </summary>
   public enum eGameServerConnectionOutcome
   {
      Unknown,
      Connected,
      Canceled,
      Failed
   }

   public enum eGameCodeCampaignStatus
   {
      Active,
      Pending,
      Completed,
      Unknown,
      /// <summary>
      /// Listed after Unknown, so its numeric value is 4; insert new statuses at the end to keep
      /// stored numbers stable.
      /// </summary>
      NoBatches
   }

   public enum eGameCodeRedemptionStatus
   {
      Success,
      ServerError,
      InvalidCode,
      ExceededMaxRedemptions,
      UserAlreadyRedeemed,
      CampaignNotStarted,
      CampaignOver
   }

   public enum eMissionType
   {
      None,
      SoloStory,
      SoloChallenge,
      SoloBattle,
      MultiDuel,
      MultiCoop,
      MultiArena,
      MultiFriendly
   }
   
   /// <summary>
   /// Members mirror eMissionType in the same order, so each value has the same number as its
   /// mission type counterpart; keep the two lists aligned when adding entries.
   /// </summary>
   public enum eStatsGameType
   {
      cNone,
      cSoloStory,
      cSoloChallenge,
      cSoloBattle,
      cMultiDuel,
      cMultiCoop,
      cMultiArena,
      cMultiFriendly
   }

   /// <summary>
   /// None is zero, so a default value means the match has no recorded outcome yet.
   /// </summary>
   public enum eOverState
   {
      None,
      Win,
      LoseObjective,
      LoseDefeat,
      Quit,
      Disconnected
   }

   public enum eReasonForUpdate
   {
      None,          // Didn't specify a reason: This should not be used by new calls to Update
      PlayerAction,  // Player did something of their own accord
      PlayerRequest, // Player requested something from tBank (e.g. support)
      TOSVioloation, // A ToS violation has been identified by a match server
      Other          // None of the other provided reasons match requirements
   }

   public enum eTangoBanType
   {
      None,
      Permanent,
      Temporary
   }

   public enum eTangoBanReason
   {
      None,
      OffensivePlayerName,
      OffensiveLanguage,
      VerbalAbuse,
      AssistingTheEnemyTeam,
      Spamming,
      ViolatedToS
   }


   public enum eTeachFlowState
   {
      None,
      Start,
      Step,
      Complete
   }
}
