/*
 * Redeems a game code for the current account by granting the pack tied to the code's campaign.
 * ExecuteInternal checks the code with the platform manager and maps each failure status to its
 * own validity. It then loads the campaign and the pack and applies the pack's purchase limits and
 * unlock level. The pack is added to the player and the redemption is recorded on the platform.
 * Only when both steps succeed is the player saved, analytics sent and the delta returned.
 * GameCode is the only serialized field.
 */
using TangoMeta;

public class FMetaCommandRedeemGameCode : FMetaCommand
{
    const uint cCurrentBinaryVersion = 0;

    public string GameCode { get; set; }

    public FMetaCommandRedeemGameCode()
    {
        GameCode = "";
    }

    public FMetaCommandRedeemGameCode(string code)
    {
        GameCode = code;
    }

    public override ExecutionStrategy GetExecutionStrategy()
    {
        return ExecutionStrategy.MasterOnly;
    }

    protected override AwardProvider GetAwardProvider()
    {
        return AwardProvider.GameCode;
    }

    protected override FMetaCommandResult ExecuteInternal()
    {
        if (string.IsNullOrEmpty(GameCode)) {
            return Result(FMetaCommandValidity.GameCodeInvalid, "Game code is not valid.");
        }

        FMetaManager metaManager = GetMetaManager();
        if (metaManager == null) {
            return Result(FMetaCommandValidity.InternalError, "Unable to get FMetaManager");
        }

        FStatsManager statsManager = metaManager.GetStatsManager();
        if (statsManager == null) {
            return Result(FMetaCommandValidity.InternalError, "Unable to get FStatsManager");
        }

        FTangoSession tangoSession = metaManager.GetSession();
        FServerPlatformManager platformManager = metaManager.GetServerPlatformManager();
        FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
        if (tangoSession == null || platformManager == null || playerMeta == null) {
            return Result(FMetaCommandValidity.InternalError, "Unable to get FTangoSession, FServerPlatformManager, and FPlayerMeta");
        }

        // The code is marked redeemed later, by RedeemGameCode, and only after the pack has been
        // added to the player.
        GameCodeRedemption game_code_redemption = platformManager.ValidateCodeRedemption(tangoSession.AccountId, GameCode);
        if( game_code_redemption.Status == eGameCodeRedemptionStatus.UserAlreadyRedeemed )
        {
            return Result(FMetaCommandValidity.GameCodeAlreadyRedeemed, "User has already redeemed game code '{0}'", GameCode);
        }
        else if (game_code_redemption.Status == eGameCodeRedemptionStatus.CampaignOver)
        {
            return Result(FMetaCommandValidity.GameCodeExpired, "Expired game code '{0}'", GameCode);
        }
        else if (game_code_redemption.Status == eGameCodeRedemptionStatus.CampaignNotStarted)
        {
            return Result(FMetaCommandValidity.GameCodeInactive, "Inactive game code '{0}'", GameCode);
        }
        else if (game_code_redemption.Status == eGameCodeRedemptionStatus.ExceededMaxRedemptions)
        {
            return Result(FMetaCommandValidity.GameCodeLimitReached, "Redemption limit reached for game code '{0}'", GameCode);
        }
        else if (game_code_redemption.Status != eGameCodeRedemptionStatus.Success)
        {
            // Any status other than Success and the four handled above falls through to
            // GameCodeInvalid.
            return Result(FMetaCommandValidity.GameCodeInvalid, "Invalid game code '{0}'", GameCode);
        }

        GameCodeCampaign campaign = platformManager.GetGameCodeCampaign(game_code_redemption.CampaignID);
        if (campaign == null)
        {
            return Result(FMetaCommandValidity.GameCodeInvalid, "Error claiming game code '{0}'", GameCode);
        }

        FMetaProtoPack pack = FMetaProtoPackManager.GetProtoPack(campaign.PackDBID);
        if (pack == null)
        {
            return Result(FMetaCommandValidity.InvalidPack, "Pack with DBID '{0}' does not exist", campaign.PackDBID);
        }

        // Purchases are counted by pack name. Example: a SinglePurchase pack with 1 prior purchase
        // is refused. With PurchaseLimit 3, 3 purchases are refused and 2 pass. A PurchaseLimit of
        // 0 skips the count check.
        ulong pack_purchases = playerMeta.GetNumberPackPurchases(pack.Name);
        if ((pack.SinglePurchase && pack_purchases != 0) ||
            (pack.PurchaseLimit != 0 && pack_purchases >= pack.PurchaseLimit))
        {
            return Result(FMetaCommandValidity.GameCodePackLimitReached, "Pack with DBID '{0}' has already been purchased", campaign.PackDBID);
        }

        // For example, a level-4 player redeeming a pack with UnlockedAtLevel 5 gets
        // GameCodePackLocked.
        if (playerMeta.PlayerLevel < pack.UnlockedAtLevel) {
            return Result(FMetaCommandValidity.GameCodePackLocked, "Pack with DBID '{0}' is locked", campaign.PackDBID);
        }

        // The award context gets the game-code source and the pack DBID before AddPack runs.
        FAwardSource awardSource = FAwardSource.CreateGeneric(AwardSource.GameCode);
        FAwardContext awardContext = GetAwardContext();
        awardContext.PushSource(awardSource);
        awardContext.SetPackDBID(pack.DBID);

        bool operationSuccessful = true;
        FMetaCommandDelta delta = new FMetaCommandDelta();

        // AddPack is given a random int from FRandom.Generic. On success, the last entry of Packs
        // is taken as the new pack for the delta, and CardPacksBought is incremented under this
        // pack name.
        if (playerMeta.AddPack(pack.Name, FRandom.Generic.NextInt()))
        {
            // Delta
            delta.AddNewPack(playerMeta.Packs[playerMeta.Packs.Count - 1]);

            // Stats
            statsManager.Increment("CardPacksBought", pack.Name, 1);
        }
        else
        {
            operationSuccessful = false;
        }

        // The following section should be a transactional.
        if (operationSuccessful)
        {
            // The platform redemption runs only if the pack was added. A false from either step
            // skips Save and analytics, and the command returns InternalError.
            operationSuccessful = platformManager.RedeemGameCode(tangoSession.AccountId, game_code_redemption.CodeID);
        }

        // Everything successful, save and return success.
        if (operationSuccessful)
        {
            playerMeta.Save();

            AnalyticsHelper.CreateAndSendAnalyticsTransportFactTangoGameCodeRedemption(tangoSession.AccountId, tangoSession.SessionToken, game_code_redemption.CampaignID, game_code_redemption.BatchID, game_code_redemption.CodeID);
            return Success(delta);
        }   

        return Result(FMetaCommandValidity.InternalError, "Error claiming game code '{0}'", GameCode);
    }

    /// <summary>
    /// Reads the uint version and discards it, then reads GameCode, in the same order ChildBinWrite
    /// writes them.
    /// </summary>
    protected override bool ChildBinRead(FBinReader reader) {
        reader.ReadUInt();
        GameCode = reader.ReadString();
        return true;
    }

    protected override void ChildBinWrite(FBinWriter writer) {
        writer.Write(cCurrentBinaryVersion);
        writer.Write(GameCode);
    }
}
