using System;
using System.Collections.Generic;

using TangoSim;

using TangoMeta.Messages;

namespace TangoMeta
{
    /// <summary>
    /// Default platform hooks. Every method is a no-op or returns a neutral value such as false, 0,
    /// null, an empty collection or an InvalidInput status, so a platform subclass overrides only
    /// what it supports.
    /// </summary>
    public class FServerPlatformManager
    {
        /// <summary>
        /// This method sets the data for a push notification service used to send push message to mobile devices.
        /// For PlayFab this is the RegisterForIOSPushNotification API, `NNS` support is there.
        /// </summary>
        public virtual void SetPushNotificationData(UInt64 accountId, UInt64 sessionToken, string pushService, string deviceRegistrationID, SByte deviceTimeZone, string deviceLanguage)
        {
        }

        /// <summary>
        /// Gets a list of queued messages to pass to the client.
        /// </summary>
        public virtual List<AckedMessageCarrier> GetQueuedMessages(UInt64 accountId)
        {
            return null;
        }

        /// <summary>
        /// Determines if a receiptHash already exists in the system to check against receipt reuse
        /// </summary>
        public virtual bool DoesReceiptHashExist(string receiptHash)
        {
            return false;
        }

        /// <summary>
        /// Should generate a random UInt64 for use in server UIDs.
        /// </summary>
        public virtual UInt64 GetRandomUInt64()
        {
            // NextInt yields a 32-bit value, so this default never fills the upper 32 bits of the
            // result.
            return (UInt64)(FRandom.Generic.NextInt());
        }

        /// <summary>
        /// Should generate a right-aligned UInt64 for use in server SUIDs.
        /// </summary>
        public virtual UInt64 GetRightAlignedUInt64()
        {
            // Same 32-bit source as GetRandomUInt64, so the result is always below 2^32 in this
            // default.
            return (UInt64)(FRandom.Generic.NextInt());
        }

        /// <summary>
        /// determines if THaw can thaw an account over another account
        /// for platforms which wish to utilize cloud saving
        /// this is to prevent accidental overwrite of a valid save with an empty save
        /// cloud saving being the storing and restoring of "in-game" state between platform accounts
        /// </summary>
        public virtual bool CanThawOverAccount(UInt64 accountId)
        {
            // Defaults to false so no thaw ever overwrites another account unless a platform opts
            // in.
            return false;
        }

        /// <summary>
        /// Retrieves the number of times we can retry receipt validation
        /// </summary>
        /// <returns>Number of times CR can retry receipt validation.</returns>
        public virtual int GetReceiptValidationRetryCount()
        {
            // Together with the 1000 ms sleep below, the defaults allow 5 retries at one second
            // apart, about 5 seconds of waiting in total.
            return 5;
        }

        /// <summary>
        /// Retrieves the number of milliseconds CR should sleep before trying to revalidate the receipt
        /// with Google/Apple
        /// </summary>
        /// <returns>Number of milliseconds CR should sleep before calling validation again</returns>
        public virtual int GetReceiptValidationRetrySleep()
        {
            return 1000;
        }

        /// <summary>
        /// This method sends a social avatar change notification to all Friends
        /// </summary>
        public virtual void SendRequestSocialAvatarChange(UInt64 accountID, int newAvatarDBID)
        {
        }

        /// <summary>
        /// This method does the initial call that will check,
        /// and new title champion entrants for active season
        /// </summary>
        /// <returns>new rank (-1 indiciates Not on the champion list)</returns>
        public virtual int GetChampionRank(UInt64 accountId, UInt32 rankedSeasonID)
        {
            // Returns 0 by default, which is a rank and not the -1 "not on the list" value.
            return 0;
        }

        /// <summary>
        /// Used to check for season rollover, returns the players acrrent rank score always
        /// </summary>
        /// <param name="playerLevel">for recalculating ranked score</param>
        public virtual bool CheckForSeasonRollover(out int currentRankedScore, UInt64 accountID, int playerLevel = 0)
        {
            // The out score is always assigned, even when no rollover happened.
            currentRankedScore = 0;
            return false;
        }

        public virtual void CheckForPlayerSocialRewards(UInt64 accountSUID)
        {
        }

        public virtual void TriggerSeasonRolloverForAccount(UInt64 accountId, Int32 playerLevel = 0)
        {
        }

        public virtual bool ApplySeasonRollover(UInt64 accountSUID, UInt32 oldSeasonID, Int32 oldScore, Int32 oldPeakScore, UInt32 newSeasonID, Boolean eligibleForRewards, UInt64 transactionID)
        {
            // Defaults to true, so callers see a rollover as applied when no platform handles it.
            return true;
        }

        public virtual void ClaimSocialReward(UInt64 accountSUID, UInt64 rewardID, UInt64 transactionID)
        {
        }

        /// <summary>
        /// This method checks for season notifications for the provided account.
        /// </summary>
        public virtual void CheckSeasonNotifications(UInt64 accountId) { }

        /// <summary>
        /// A return of 0 means no document was created in these defaults; callers should treat it
        /// as no purchase id.
        /// </summary>
        public virtual UInt64 InsertXsollaPurchaseDocument(UInt64 _accountSUID, UInt32 _packDBID, bool _isSandbox)
        {
            return 0;
        }

        public virtual UInt64 InsertSteamPurchaseDocument(UInt64 _accountSUID, UInt32 _packDBID, bool _isSandbox, string _playerLanguage, string _currencyCode, Int32 _priceInCents, string _productLocalizedName)
        {
            return 0;
        }

        public virtual UInt64 GetSteamID(UInt64 _accountSUID)
        {
            return 0;
        }

        public virtual bool ClaimSteamPack(UInt64 _steamID, UInt64 _accountSUID)
        {
            return false;
        }

        public virtual bool HasClaimedSteamPack(UInt64 _steamID)
        {
            return false;
        }

        public virtual SteamPurchaseDocument GetSteamPurchaseDocument(UInt64 _accountSUID, UInt64 _orderID)
        {
            return null;
        }

        public virtual List<SteamPurchaseDocument> GetIncompleteSteamPurchases(UInt64 _accountSUID)
        {
            // Returns an empty list rather than null so callers can iterate without a check.
            return new List<SteamPurchaseDocument>();
        }

        public virtual TangoMetaShared.GetUserInfoResponse SteamGetUserInfo(UInt64 steamId, bool sandbox)
        {
            return new TangoMetaShared.GetUserInfoResponse()
            {
                Status = TangoMetaShared.SteamResultStatus.InvalidInput
            };
        }

        public virtual TangoMetaShared.QueryTxnResponse SteamQueryTxn(UInt64 orderID, UInt64 transID, bool sandbox)
        {
            return new TangoMetaShared.QueryTxnResponse()
            {
                Status = TangoMetaShared.SteamResultStatus.InvalidInput
            };
        }

        public virtual TangoMetaShared.CheckAppOwnershipResponse SteamCheckAppOwnership(UInt64 steamId)
        {
            return new TangoMetaShared.CheckAppOwnershipResponse()
            {
                Status = TangoMetaShared.SteamResultStatus.InvalidInput
            };
        }

        public virtual TangoMetaShared.InitTxnResponse SteamInitTxn(
            UInt64 steamId
            , bool sandbox
            , TangoMetaShared.InitTxnRequestParams parms
        )
        {
            return new TangoMetaShared.InitTxnResponse()
            {
                Status = TangoMetaShared.SteamResultStatus.InvalidInput
            };
        }

        public virtual void SetSteamTransID(UInt64 accountSUID, UInt64 orderID, UInt64 transID)
        {
        }

        public virtual TangoMetaShared.FinalizeTxnResponse SteamFinalizeTxn(UInt64 accountSUID, UInt64 orderId, bool sandbox)
        {
            return new TangoMetaShared.FinalizeTxnResponse()
            {
                Status = TangoMetaShared.SteamResultStatus.InvalidInput
            };
        }

        #region Xsolla
        public virtual bool AddXsollaGeneratedToken(UInt64 _accountSUID, UInt64 _xsollaPurchaseID, string _xsollaToken)
        {
            return false;
        }

        public virtual bool SetXsollaPurchaseCompleted(UInt64 _accountSUID, UInt64 _xsollaPurchaseID)
        {
            return false;
        }

        public virtual bool SetXsollaPurchaseFailed(UInt64 _accountSUID, UInt64 _xsollaPurchaseID)
        {
            return false;
        }

        public virtual bool SetXsollaPurchaseRedeemed(UInt64 _accountSUID, UInt64 _xsollaPurchaseID)
        {
            return false;
        }
        #endregion

        #region Steam
        public virtual bool SetSteamPurchaseCompleted(UInt64 _accountSUID, UInt64 _orderID)
        {
            return false;
        }

        public virtual bool SetSteamPurchaseFailed(UInt64 _accountSUID, UInt64 _orderID)
        {
            return false;
        }

        public virtual bool SetSteamPurchaseRedeemed(UInt64 _accountSUID, UInt64 _orderID)
        {
            return false;
        }

        #endregion

        public virtual FMetaCommandProcessInAppPurchase.eReceiptStatus ValidateReceiptWithXsolla(UInt64 _accountSUID, UInt64 _xsollaPurchaseID, UInt32 _packDBID)
        {
            // With no platform override, every Xsolla or Steam receipt is rejected as invalid.
            return FMetaCommandProcessInAppPurchase.eReceiptStatus.cInvalidReceipt;
        }

        public virtual FMetaCommandProcessInAppPurchase.eReceiptStatus ValidateReceiptWithSteam(UInt64 _accountSUID, UInt64 _steamPurchaseID, UInt32 _packDBID)
        {
            return FMetaCommandProcessInAppPurchase.eReceiptStatus.cInvalidReceipt;
        }

        public virtual string GetPlayerEmailAddress(UInt64 _accountSUID)
        {
            return null;
        }

        public virtual string GetPlayerLanguage(FTangoSession _session)
        {
            // Falls back to "en" when the platform cannot report a language.
            return "en";
        }

        public virtual Dictionary<string, XsollaLocalPrice> GetXsollaItemPrices(FTangoSession _session)
        {
            return new Dictionary<string, XsollaLocalPrice>();
        }

        public virtual Dictionary<string, XsollaLocalPrice> GetXsollaItemPrices(string _countryCode)
        {
            return new Dictionary<string, XsollaLocalPrice>();
        }

        /// <summary>
        /// Grabs the MerchantID for use in Xsolla calls
        /// </summary>
        public virtual int GetXsollaMerchantID()
        {
            return 0;
        }

        /// <summary>
        /// Grabs the ProjectID for use in Xsolla calls
        /// </summary>
        public virtual int GetXsollaProjectID()
        {
            return 0;
        }

        /// <summary>
        /// Grabs the basic auth password for use in Xsolla calls
        /// </summary>
        public virtual string GetXsollaBasicAuthPassword()
        {
            return "pw";
        }

        /// <summary>
        /// Triggers a push notification that informs accounts of FriendIDs that new collectible
        /// cards are available in their Archive
        /// </summary>
        /// <param name="accountId">The account ID.</param>
        /// <param name="cardDBIDs">The list of card DBIDs.</param>
        public virtual void SendRequestPushRareCardNotification(UInt64 accountId, List<Int32> cardDBIDs)
        {
        }

        /// <summary>
        /// Validates a code redemption.
        /// </summary>
        /// <param name="accountId">The account ID.</param>
        /// <param name="code">The code string user has entered.</param>
        /// <returns>GameCodeRedemption.</returns>
        public virtual GameCodeRedemption ValidateCodeRedemption(ulong accountId, string code)
        {
            // Default is to return a server error
            return new GameCodeRedemption(eGameCodeRedemptionStatus.ServerError);
        }

        /// <summary>
        /// Gets the game code campaign for the provided code campaign ID.  Returns null if the campaign
        /// does not exist.
        /// </summary>
        /// <param name="campaignId">The campaign ID.</param>
        /// <returns>GameCodeCampaign or null</returns>
        public virtual GameCodeCampaign GetGameCodeCampaign(ulong campaignId)
        {
            // Default returns null
            return null;
        }

        /// <summary>
        /// Stores the redemption of a game code in the archives.
        /// </summary>
        /// <param name="accountId">The account ID.</param>
        /// <param name="codeId">The code that is entered - not the code string, but the Database id.</param>
        /// <returns>True if stored.</returns>
        public virtual bool RedeemGameCode(ulong accountId, ulong codeId)
        {
            // Default is false (not stored)
            return false;
        }

        /// <summary>
        /// Determines if user has obtained a collectible pack between specified dates
        /// </summary>
        /// <param name="accountId">The account ID.</param>
        /// <returns>True if obtained.</returns>
        public virtual bool ObtainedPackBetween(ulong accountId, ulong packDbid, DateTime from, DateTime to)
        {
            // Default is false (not obtained)
            return false;
        }

        public virtual String GetSteamNicknameForSteamID(UInt64 steamId)
        {
            return null;
        }
    }
}
