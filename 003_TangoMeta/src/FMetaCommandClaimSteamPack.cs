using TangoMetaShared;
using TangoSim;
using TangoMeta;

    //--------------------------------------------------------------------------------------------------------------
    // This FMetaCommandClaimSteamPack is used to claim steam pack.
    //--------------------------------------------------------------------------------------------------------------
    public class FMetaCommandClaimSteamPack : FMetaCommand
    {
        private const uint cCurrentBinaryVersion = 0;

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        public FMetaCommandClaimSteamPack()
        {
        }

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        public override ExecutionStrategy GetExecutionStrategy()
        {
            return ExecutionStrategy.MasterOnly;
        }

        protected override AwardProvider GetAwardProvider()
        {
            return AwardProvider.Steam;
        }

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        public override bool RequireAckedResponse()
        {
            return true;
        }

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        protected override FMetaCommandResult ExecuteInternal()
        {
            FMetaManager metaManager = GetMetaManager();
            if (metaManager == null)
            {
                return Result(FMetaCommandValidity.InternalError, "MetaManager is null.");
            }

            FPlayerMeta playerMeta = metaManager.GetPlayerMeta();
            if (playerMeta == null)
            {
                return Result(FMetaCommandValidity.InternalError, "PlayerMeta is null.");
            }

            FStatsManager statsManager = metaManager.GetStatsManager();
            if (statsManager == null)
            {
                return Result(FMetaCommandValidity.InternalError, "StatsManager is null.");
            }

            FServerPlatformManager svrPlatform = metaManager.GetServerPlatformManager();
            if (svrPlatform == null)
            {
                return Result(FMetaCommandValidity.InternalError, "ServerPlatformManager is null.");
            }

            FTangoSession session = metaManager.GetSession();
            if (session == null)
            {
                return Result(FMetaCommandValidity.InternalError, "tangoSession is null.");
            }

            IPlayerStats stats = statsManager.PlayerStatsReadable;
            if (stats == null)
            {
                return Result(FMetaCommandValidity.InternalError, "PlayerStatsReadable is null.");
            }

            FMetaProtoPack metaProtoPack = FMetaProtoPackManager.GetProtoPack("SteamPack01");
            if (metaProtoPack == null)
            {
                return Result(FMetaCommandValidity.InternalError, "MetaProtoPack is null.");
            }

            if (!playerMeta.IsPlayerFeatureUnlocked(PlayerFeatures.SteamPack))
            {
                return Result(FMetaCommandValidity.NotPermitted, "PlayerFeatures.SteamPack is not yet unlocked.");
            }

            ulong steamID = svrPlatform.GetSteamID(session.AccountId);
            if (steamID == 0)
            {
                return Result(FMetaCommandValidity.NotPermitted, "User is not logged into steam.");
            }

            CheckAppOwnershipResponse ownershipResponse = svrPlatform.SteamCheckAppOwnership(steamID);
            if (ownershipResponse == null)
            {
                return Result(FMetaCommandValidity.NotPermitted, "Unable to check app ownership.");
            }

            if (ownershipResponse.Status != SteamResultStatus.Success)
            {
                return Result(FMetaCommandValidity.NotPermitted, "Ownership check did not succeed.");
            }

            if (!ownershipResponse.OwnsApp)
            {
                return Result(FMetaCommandValidity.NotPermitted, "You don't own the app.");
            }

            if (ownershipResponse.OwnerSteamID != steamID)
            {
                return Result(FMetaCommandValidity.NotPermitted, "You aren't using a shared app.");
            }

#if !IGNORE_STEAM_PACK_RESTRICTIONS
            if (stats.MiscStats.ContainsKey("SteamPack01_Awarded") && stats.MiscStats["SteamPack01_Awarded"] >= 1)
            {
                return Result(FMetaCommandValidity.NotPermitted, "User has already been awarded the SteamPack01 on this HA2 Account.");
            }

            if (svrPlatform.HasClaimedSteamPack(steamID))
            {
                return Result(FMetaCommandValidity.NotPermitted, "User has already been awarded the SteamPack01 for this SteamID.");
            }
#endif

            FAwardContext context = GetAwardContext();
            context.PushSource(FAwardSource.CreateGeneric(AwardSource.SteamPurchaseAward));
            context.SetPackDBID(metaProtoPack.DBID);

            FMetaCommandDelta playerDelta = new FMetaCommandDelta();
            if (playerMeta.AddPack(metaProtoPack, FRandom.Generic.NextInt()))
            {
                svrPlatform.ClaimSteamPack(steamID, session.AccountId);

                playerDelta.AddNewPack(playerMeta.Packs[playerMeta.Packs.Count - 1]);
                statsManager.Increment("MiscStats", "SteamPack01_Awarded", 1);

                playerMeta.Save();

                return Success(playerDelta);
            }

            return Result(FMetaCommandValidity.InternalError, "Unknown issue claiming steam pack reward");
        }

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        protected override bool ChildBinRead(FBinReader reader)
        {
            uint version = reader.ReadUInt();

            return true;
        }

        //--------------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------------
        protected override void ChildBinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
        }
    } // end class
