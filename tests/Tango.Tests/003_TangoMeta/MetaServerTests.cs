/*
 * Tests the meta server stack as an embedded client connection joins it: serialized auth and batch
 * messages go into a protocol handler, which sends unauthenticated auth requests to HandleAuth and
 * authenticated batches to a command controller, and each reply sent to the client is deserialized
 * into mReceived. Each test instance gets its own file database under a fresh temporary folder,
 * which Dispose deletes, while sim and meta data load once per process behind a lock. Login must
 * run before Send, because Send needs the session token and the controller that HandleAuth
 * creates. Some tests use the database, change application or serialization directly, and tests
 * that change shared game data put it back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TangoMeta;
using TangoMeta.Messages;
using TangoSim;
using Xunit;

namespace Tango.Tests
{
    /// <summary>
    /// The meta server as the client's embedded connection (FMetaConnectionEmbedded) joins it: an
    /// FTangoProtocolHandler hands a dev login to HackEmailAuthHandler and batches to a
    /// CommandController over a TangoFileMetaDatabase in a temporary folder.
    /// </summary>
    public class MetaServerTests : IDisposable
    {
        /// <summary>
        /// Static lock and flag shared by every test instance; the flag is set only after both
        /// loads return, so if one throws, the next constructor tries again.
        /// </summary>
        static readonly object sDataLock = new object();
        static bool sDataLoaded;

        /// <summary>
        /// The GUID in "N" format makes the folder unique per instance, so tests running in
        /// parallel never share database files.
        /// </summary>
        readonly string mRoot = Path.Combine(Path.GetTempPath(), "MetaServerTests-" + Guid.NewGuid().ToString("N"));
        readonly TangoFileMetaDatabase mDatabase;
        readonly FTangoProtocolHandler mProtocolHandler = new FTangoProtocolHandler();
        /// <summary>
        /// Replies in arrival order; Login and Send cast the last entry, so they rely on the
        /// handler replying before its Handle call returns.
        /// </summary>
        readonly List<BaseMessage> mReceived = new List<BaseMessage>();
        /// <summary>
        /// Null until HandleAuth runs, which is why a batch can only be sent after Login.
        /// </summary>
        CommandController mCommandController;
        FTangoSession mSession;
        /// <summary>
        /// Pre-incremented in Send, so the first batch of an instance has id 1.
        /// </summary>
        int mBatchId;

        public MetaServerTests()
        {
            LoadData();
            mDatabase = new TangoFileMetaDatabase(mRoot);
            mProtocolHandler.ConnectionId = "embedded";
            mProtocolHandler.AuthSupported = AuthSystem.HackMeta;
            mProtocolHandler.SendMessageEvent += data => mReceived.Add(BaseMessage.BinRead(data));
            mProtocolHandler.RegisterUnauthenticatedClientMessageHandler(typeof(AuthRequest), HandleAuth);
            // The lambda reads mCommandController when a batch arrives, not at registration, so it
            // picks up the controller HandleAuth creates later.
            mProtocolHandler.RegisterAuthenticatedClientMessageHandler(typeof(MetaBatchMessage), (token, message) =>
                mCommandController.HandleBatchMessage(mDatabase.GetSessionByToken(token), message as MetaBatchMessage));
        }

        public void Dispose()
        {
            if (Directory.Exists(mRoot))
            {
                Directory.Delete(mRoot, true);
            }
        }

        /// <summary>
        /// The sim data (SimTestData) and the meta data beside it, loaded once for all tests.
        /// </summary>
        static void LoadData()
        {
            lock (sDataLock)
            {
                // Checked inside the lock, so two constructors racing on first use load the data
                // only once.
                if (!sDataLoaded)
                {
                    SimTestData.Load();
                    FMeta.LoadData();
                    sDataLoaded = true;
                }
            }
        }

        /// <summary>
        /// As FMetaConnectionEmbedded.HandleAuth: log the dev account in, store its session and
        /// make the command controller for it.
        /// </summary>
        void HandleAuth(string connectionId, BaseMessage message)
        {
            FTangoAuth auth = ((AuthRequest)message).Auth;
            mSession = new HackEmailAuthHandler(mDatabase).Handle(auth);
            // The generated token is stored with the session just below; the batch handler finds
            // the session again through GetSessionByToken with this token.
            mSession.SessionToken = FTangoSession.GenerateToken();
            mDatabase.StoreSession(mSession, "embedded-machine", 1u, "127.0.0.1", connectionId, 0, auth.AuthSystem, auth.HardwarePlatform,
                auth.DeviceId, auth.Model, auth.OS, auth.Store, auth.UserAcquisitionID, auth.Language, auth.AreNotificationsEnabled);

            mCommandController = new CommandController(mDatabase, new FServerPlatformManager());
            // Failed batches are still sent to the client; only successful ones update the last
            // successful batch id.
            mCommandController.RegisterBatchResponseHandler((token, result, batchId, wasSuccess, requireAcked) =>
            {
                if (wasSuccess)
                {
                    mDatabase.StoreLastSuccessfulBatchId(token, batchId);
                }
                mProtocolHandler.SendMessageToClient(result);
            });
            // Capabilities are read here, at login: a test that sets RestrictedMetaCommands before
            // Login gets unrestricted commands such as GrantGold, and one that doesn't see them
            // refused as RestrictedCommand.
            mCommandController.RestrictCommands = (mProtocolHandler.Capabilities & ServerCapabilities.RestrictedMetaCommands) == 0;
            mProtocolHandler.SendMessageToClient(new AuthResult(mSession));
        }

        AuthResult Login()
        {
            var auth = new FTangoAuth() { AuthSystem = AuthSystem.HackMeta, HackMetaEmailAddress = "dev@localhost", Username = "Dev" };
            mProtocolHandler.HandleMessageFromUnauthenticatedClient("embedded", new AuthRequest() { Auth = auth }.ToByteArray());
            return (AuthResult)mReceived.Last();
        }

        FMetaCommandBatchResult Send(params FMetaCommand[] commands)
        {
            var batch = new FMetaCommandBatch(++mBatchId);
            foreach (FMetaCommand command in commands)
            {
                // Each command is stamped with the current time before it joins the batch.
                command.UtcNow = DateTime.UtcNow;
                batch.AddCommand(command);
            }
            mProtocolHandler.HandleMessageFromAuthenticatedClient(mSession.SessionToken, new MetaBatchMessage() { Batch = batch }.ToByteArray());
            return ((MetaBatchResultMessage)mReceived.Last()).BatchResult;
        }

        FPlayerMeta Stored()
        {
            // Reads the persisted state each time, so a snapshot taken earlier can be compared
            // with the result of later batches.
            return mDatabase.LoadFullPlayerState(mSession.AccountId);
        }

        [Fact]
        public void DevAccountInitsAndCommandsChangeTheStoredPlayerMeta()
        {
            mProtocolHandler.Capabilities = ServerCapabilities.RestrictedMetaCommands;
            Assert.Equal(eTangoAuthStatus.Success, Login().Session.Status);

            Assert.True(Send(new FMetaCommandInit("Dev")).Success());
            FPlayerMeta created = Stored();
            Assert.Equal("Dev", created.UserName);
            Assert.Equal(4, created.CardsOwned("SoldierCard"));

            FMetaCommandBatchResult bought = Send(new FMetaCommandGrantGold(500), new FMetaCommandBuyPack("BasicPack", 1, 100));
            Assert.All(bought.CommandResults, result => Assert.True(result.WasSuccessful(), result.Detail));
            FPlayerPack pack = Stored().Packs.Single();

            FMetaCommandBatchResult opened = Send(new FMetaCommandOpenPack(pack.DBID, pack.Seed),
                new FMetaCommandCreateDeck() { DeckName = "Mine", FactionID = 1 },
                new FMetaCommandAddCardToDeck() { DeckName = "Mine", CardName = "ArcherCard" });
            Assert.All(opened.CommandResults, result => Assert.True(result.WasSuccessful(), result.Detail));

            FPlayerMeta stored = Stored();
            // Starting gold G ends as G + 410: 500 granted, 100 paid for the pack, and 10 more
            // gained in the second batch.
            Assert.Equal(created.Gold + 500 - 100 + 10, stored.Gold);
            Assert.Empty(stored.Packs);
            Assert.Equal(4, stored.CardsOwned("ArcherCard"));
            Assert.Equal(1, stored.GetSimDeck("Mine").GetCardCount("ArcherCard"));
            Assert.Equal(1ul, mDatabase.LoadPlayerStats(mSession.AccountId).CardPacksBought["BasicPack"]);
        }

        [Fact]
        public void DatabaseKeepsSessionsAndNicknamesPerAccount()
        {
            FNicknameResultData nickname;
            FTangoAccount first = mDatabase.CreateAccount("Alpha", NicknameSource.User, out nickname);
            // The name matches "Alpha" apart from case and is reported as taken, yet an account is
            // still returned and is renamed below.
            FTangoAccount second = mDatabase.CreateAccount("alpha", NicknameSource.User, out nickname);
            Assert.Equal(NicknameResultStatus.Fail_NameTaken, nickname.Status);
            string applied;
            Assert.Equal(NicknameResultStatus.Fail_NameRestricted, mDatabase.SetNickname(second.AccountId, 0, "Bad!Name", false, out applied));
            Assert.Equal(NicknameResultStatus.Success, mDatabase.SetNickname(second.AccountId, 0, "Beta", false, out applied));

            // Two sessions for one account; token 12 is stored later, gets batch id 7 and is then
            // ended.
            mDatabase.StoreSession(new FTangoSession() { AccountId = first.AccountId, SessionToken = 11 }, "m", 1, "127.0.0.1", "c1", 0, AuthSystem.HackMeta, default(HardwarePlatform), null, null, null, null, null, null, false);
            mDatabase.StoreSession(new FTangoSession() { AccountId = first.AccountId, SessionToken = 12 }, "m", 1, "127.0.0.1", "c2", 0, AuthSystem.HackMeta, default(HardwarePlatform), null, null, null, null, null, null, false);
            mDatabase.StoreLastSuccessfulBatchId(12, 7);
            mDatabase.EndSession(12);
            // A second database over the same folder shows that sessions and batch ids survive on
            // disk.
            var reopened = new TangoFileMetaDatabase(mRoot);
            Assert.Equal(12ul, reopened.GetLatestSessionByAccountId(first.AccountId).SessionToken);
            // The latest session is the ended one (12), while the active one is the still-open 11.
            Assert.Equal(11ul, reopened.GetActiveSessionByAccountId(first.AccountId).SessionToken);
            Assert.Equal(7, reopened.GetLastSuccessfulBatchId(12));
            // A token with no stored batch id reads as -1.
            Assert.Equal(-1, reopened.GetLastSuccessfulBatchId(11));
        }

        [Fact]
        public void RefusedCommandsComeBackAsFailuresAndChangeNothing()
        {
            Login();
            Send(new FMetaCommandInit("Dev"));
            int gold = Stored().Gold;

            // Three packs for 300 cost more than the freshly initialised player holds, so the
            // command is refused.
            FMetaCommandResult tooDear = Send(new FMetaCommandBuyPack("BasicPack", 3, 300)).CommandResults.Single();
            Assert.Equal(FMetaCommandValidity.InsufficientResources, tooDear.Validity);
            FMetaCommandResult restricted = Send(new FMetaCommandGrantGold(500)).CommandResults.Single();
            Assert.Equal(FMetaCommandValidity.RestrictedCommand, restricted.Validity);

            // Neither refusal changed the stored gold or packs.
            Assert.Equal(gold, Stored().Gold);
            Assert.Empty(Stored().Packs);

            // A rename to a taken name is refused; a renamed current deck stays the current deck.
            Send(new FMetaCommandCreateDeck() { DeckName = "Mine", FactionID = 1, MakeCurrent = true }, new FMetaCommandCreateDeck() { DeckName = "Other", FactionID = 1 });
            FMetaCommandResult taken = Send(new FMetaCommandRenameDeck() { OriginalDeckName = "Mine", NewDeckName = "Other" }).CommandResults.Single();
            Assert.Equal(FMetaCommandValidity.InvalidDeckName, taken.Validity);
            Assert.True(Send(new FMetaCommandRenameDeck() { OriginalDeckName = "Mine", NewDeckName = "Yours" }).Success());
            Assert.Equal("Yours", Stored().SimDecks.GetCurrentDeck().Name);
        }

        [Fact]
        public void SpecialPackXpComesOnlyWithTheOpenedPack()
        {
            mProtocolHandler.Capabilities = ServerCapabilities.RestrictedMetaCommands;
            Login();
            Send(new FMetaCommandInit("Dev"), new FMetaCommandGrantGold(500), new FMetaCommandBuyPack("BasicPack", 1, 100));
            FPlayerMeta before = Stored();
            FPlayerPack pack = before.Packs.Single();
            // SpecialPackReward is shared static data, so the entry is removed in finally whatever
            // the asserts do.
            FMeta.GameVariables.SpecialPackReward["BasicPack"] = 7;
            try
            {
                // The wrong seed is refused as InvalidPack before the right seed opens the same
                // pack, so the 7 XP checked below comes once, from the successful open only.
                FMetaCommandBatchResult opened = Send(new FMetaCommandOpenPack(pack.DBID, pack.Seed + 1), new FMetaCommandOpenPack(pack.DBID, pack.Seed));
                Assert.Equal(FMetaCommandValidity.InvalidPack, opened.CommandResults[0].Validity);
                Assert.True(opened.CommandResults[1].WasSuccessful(), opened.CommandResults[1].Detail);
            }
            finally
            {
                FMeta.GameVariables.SpecialPackReward.Remove("BasicPack");
            }
            Assert.Equal(before.NextLevelXp + 7, Stored().NextLevelXp);
        }

        [Fact]
        public void RequirementsKeepTheirFieldsInASavegame()
        {
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml("<Requirement Type=\"MapComplete\" ChallengeName=\"Trials\" LevelName=\"One\" Difficulty=\"Hard\"/>");
            var requirement = new FMetaRequirementMapComplete();
            requirement.Init();
            requirement.LoadXml(xml.DocumentElement);
            xml.LoadXml("<Requirement Type=\"StatsInt\" Name=\"Wins\" StatName=\"QuestGamesWon\" Count=\"10\"/>");
            var stats = new FMetaRequirementStatsInt();
            stats.Init();
            stats.LoadXml(xml.DocumentElement);
            // Set after loading the XML, so the round trip also carries a value changed at run
            // time.
            stats.EndValue = 50;

            var writer = new FBinWriter();
            // The using block closes the savegame writer before its bytes are taken for reading.
            using (var savegame = new FSavegameWriter(writer, false, "Test", FSavegameCompressionMode.None))
            {
                FSaveRef.WriteRef(savegame, requirement);
                FSaveRef.WriteRef(savegame, stats);
            }
            FMetaRequirementMapComplete loaded;
            using (var savegame = new FSavegameReader(new FBinReader(writer.GetBytes()), true, "Test"))
            {
                // References are read back in the order they were written.
                loaded = FSaveRef.ReadRef<FMetaRequirementMapComplete>(savegame);
                Assert.Equal(50, FSaveRef.ReadRef<FMetaRequirementStatsInt>(savegame).EndValue);
            }

            Assert.Equal("Trials", loaded.ChallengeName);
            Assert.Equal("One", loaded.LevelName);
            Assert.Equal("Hard", loaded.Difficulty);
        }

        [Fact]
        public void DeckCardDeltaRemovesAsManyCopiesAsItAdds()
        {
            Login();
            Send(new FMetaCommandInit("Dev"), new FMetaCommandCreateDeck() { DeckName = "Mine", FactionID = 1 });
            FPlayerMeta player = Stored();
            player.ApplySimpleMetaChange(FMetaChangeDeckCard.CreateDelta("Mine", 2, 3));
            // Adding 3 and then removing 2 copies leaves exactly 1, which the test expects to be
            // ArcherCard.
            player.ApplySimpleMetaChange(FMetaChangeDeckCard.CreateDelta("Mine", 2, -2));
            Assert.Equal(1, player.GetSimDeck("Mine").GetCardCount("ArcherCard"));
        }

        [Fact]
        public void CraftingChoicesOfAStationWithoutLootTableComeFromTheDefault()
        {
            Login();
            Send(new FMetaCommandInit("Dev"));
            FCraftingStation station = FCraftingStation.Create(FMeta.CraftingManager.GetProtoCraftingStation("SpecificBasicCard"), new FRandom(1));
            // The property is set through reflection; its old value is saved and restored in
            // finally, since the crafting manager is shared by all tests.
            var defaultLootTable = typeof(FCraftingManager).GetProperty("DefaultLootTable");
            object saved = defaultLootTable.GetValue(FMeta.CraftingManager);
            defaultLootTable.SetValue(FMeta.CraftingManager, "BasicPack");
            try
            {
                Assert.Contains(Stored().GetCraftingChoices(station, null), change => change is FMetaChangeCard);
            }
            finally
            {
                defaultLootTable.SetValue(FMeta.CraftingManager, saved);
            }
        }

        [Fact]
        public void QuestsReadPastAQuestNoLongerInTheQuestTable()
        {
            FProtoQuest winAGame = FMeta.QuestManager.GetQuest("WinAGame");
            var writer = new FBinWriter();
            // Hand-built stream: a leading uint zero, a count of 2, then name and quest pairs
            // whose first name is not in the quest table.
            writer.Write(0u);
            writer.Write(2);
            writer.Write("RemovedQuest");
            writer.Write(FQuest.Create(FMeta.QuestManager.GetQuest("PlayCards")));
            writer.Write(winAGame.Name);
            writer.Write(FQuest.Create(winAGame));

            FQuests quests = FBinReader.Deserialize<FQuests>(writer.GetBytes());
            // The unknown entry is dropped and the reader still reaches WinAGame after it.
            Assert.Equal(new[] { "WinAGame" }, quests.Select(quest => quest.Name));
        }
    }
}
