/*
 * Stores accounts, sessions and player data as plain files under <root>/MetaDatabase. Every public
 * method rereads from disk the file it needs, changes the in-memory copy and writes the whole file
 * back, so nothing is cached between calls. Sessions are JSON records keyed by session token, each
 * holding the session's binary bytes plus connection and device details. Account lookups go
 * through prefixed link strings in the account index. Player meta and stats files are written with
 * BinWrite and read back with BinRead, and a file that is missing or fails to read comes back as
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TangoSim;

namespace TangoMeta
{
    /// <summary>
    /// ITangoMetaDatabase kept as files under one root folder, for the embedded meta server:
    /// Accounts.json (accounts, their links and nicknames), Sessions.json, and per account the
    /// player meta and stats in their own binary form (Players/&lt;id&gt;.meta, .stats). Player
    /// meta and stats change only through the changes the commands report.
    /// </summary>
    public class TangoFileMetaDatabase : ITangoMetaDatabase
    {
        /// <summary>
        /// The whole contents of Accounts.json, read and written as one object; a missing file
        /// yields an empty index with LastAccountId 0.
        /// </summary>
        protected class AccountIndex
        {
            /// <summary>
            /// The highest id handed out so far. CreateAccount pre-increments it, so the first
            /// account of a fresh index gets id 1.
            /// </summary>
            public ulong LastAccountId;
            public Dictionary<ulong, FTangoAccount> Accounts = new Dictionary<ulong, FTangoAccount>();
            public Dictionary<ulong, string> Nicknames = new Dictionary<ulong, string>();
            // "HackEmail:address", "Device:id", "Steam:id", "Serenity:id" to account id
            public Dictionary<string, ulong> Links = new Dictionary<string, ulong>();
            /// <summary>
            /// Per account, the pushed acked messages as byte arrays in push order; Json.NET writes
            /// each array as a base64 string.
            /// </summary>
            public Dictionary<ulong, List<byte[]>> AckedMessages = new Dictionary<ulong, List<byte[]>>();
        }

        /// <summary>
        /// One entry of Sessions.json, keyed there by session token.
        /// </summary>
        protected class SessionRecord
        {
            /// <summary>
            /// The FTangoSession as written by BinWrite; GetSession decodes it again on every read.
            /// </summary>
            public byte[] Session;
            public ulong AccountId;
            /// <summary>
            /// Creation order across all sessions; the active and latest lookups pick the highest
            /// value.
            /// </summary>
            public long Sequence;
            public bool Ended;
            public bool MarkedForClosure;
            /// <summary>
            /// -1 means no batch id has been stored for this session.
            /// </summary>
            public int LastSuccessfulBatchId = -1;
            /// <summary>
            /// Ids of the connections currently attached; DisconnectFromSession ends the session
            /// once this empties.
            /// </summary>
            public List<string> Connections = new List<string>();
            public string MachineName;
            public uint MachineId;
            public string RemoteEndPoint;
            public ulong SteamID;
            public AuthSystem AuthSystem;
            public HardwarePlatform HardwarePlatform;
            public string DeviceID, Model, OS, Store, UserAcquisitionID, Language;
            public bool AreNotificationsEnabled;
        }

        /// <summary>
        /// Folder that holds every file of the database; it is only created by the first write into
        /// it.
        /// </summary>
        protected string mRoot;

        /// <summary>
        /// A null root is the working folder.
        /// </summary>
        public TangoFileMetaDatabase(string rootPath)
        {
            // Example: root "Data" gives mRoot "Data" joined with "MetaDatabase".
            mRoot = Path.Combine(rootPath ?? Directory.GetCurrentDirectory(), "MetaDatabase");
        }

        #region Files

        protected string GetPath(params string[] parts)
        {
            // The parts are joined first, so GetPath("Players", "7.meta") is mRoot/Players/7.meta.
            return Path.Combine(mRoot, Path.Combine(parts));
        }

        protected T ReadJson<T>(string name) where T : new()
        {
            string path = GetPath(name);
            // A missing file reads as a fresh T, so a new database behaves like empty collections
            // rather than failing.
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : new T();
        }

        protected void WriteJson(string name, object value)
        {
            // Creates the root folder on first write; the file is then replaced in full, indented
            // so it can be read by hand.
            Directory.CreateDirectory(mRoot);
            File.WriteAllText(GetPath(name), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        protected static byte[] ToBytes(IBinReadWrite value)
        {
            FBinWriter writer = new FBinWriter();
            value.BinWrite(writer);
            return writer.GetBytes();
        }

        protected static T FromBytes<T>(byte[] bytes) where T : IBinReadWrite, new()
        {
            T value = new T();
            // When BinRead returns false, the half-read object is discarded and default(T) is
            // returned, which callers treat like a missing file.
            return value.BinRead(new FBinReader(bytes)) ? value : default(T);
        }

        protected T ReadPlayerFile<T>(ulong accountId, string extension) where T : IBinReadWrite, new()
        {
            string path = GetPath("Players", accountId + extension);
            // A missing file gives default(T), the same as a failed read, so callers cannot tell
            // the two apart.
            return File.Exists(path) ? FromBytes<T>(File.ReadAllBytes(path)) : default(T);
        }

        protected void WritePlayerFile(ulong accountId, string extension, IBinReadWrite value)
        {
            // The Players folder is created on demand; an existing file for the account is
            // overwritten.
            Directory.CreateDirectory(GetPath("Players"));
            File.WriteAllBytes(GetPath("Players", accountId + extension), ToBytes(value));
        }

        #endregion

        #region Sessions

        protected Dictionary<ulong, SessionRecord> ReadSessions()
        {
            return ReadJson<Dictionary<ulong, SessionRecord>>("Sessions.json");
        }

        protected FTangoSession GetSession(SessionRecord record)
        {
            // A null record (unknown token) and undecodable bytes both give a null session.
            FTangoSession session = (record == null) ? null : FromBytes<FTangoSession>(record.Session);
            if (session != null)
            {
                session.SetSteamID(record.SteamID);
            }
            return session;
        }

        public void StoreSession(FTangoSession session, string machineName, UInt32 machineId, string remoteEndPoint, string connectionId,
            UInt64 steamID, AuthSystem authSys, HardwarePlatform hardwarePlatform, string deviceID, string model, string os, string store,
            string userAcquisitionID, string language, bool areNotificationsEnabled)
        {
            var sessions = ReadSessions();
            // Storing under an existing token replaces that record entirely, clearing Ended,
            // MarkedForClosure, the batch id and any other connections. Sequence is one past the
            // highest stored value, counting the record being replaced: with sequences 1, 2 and 5
            // stored the new one gets 6, and an empty file gives 1.
            sessions[session.SessionToken] = new SessionRecord()
            {
                Session = ToBytes(session),
                AccountId = session.AccountId,
                Sequence = sessions.Count == 0 ? 1 : sessions.Values.Max(r => r.Sequence) + 1,
                Connections = new List<string>() { connectionId },
                MachineName = machineName,
                MachineId = machineId,
                RemoteEndPoint = remoteEndPoint,
                SteamID = steamID,
                AuthSystem = authSys,
                HardwarePlatform = hardwarePlatform,
                DeviceID = deviceID,
                Model = model,
                OS = os,
                Store = store,
                UserAcquisitionID = userAcquisitionID,
                Language = language,
                AreNotificationsEnabled = areNotificationsEnabled,
            };
            WriteJson("Sessions.json", sessions);
        }

        public FTangoSession GetSessionByToken(UInt64 sessionToken)
        {
            // An unknown token passes null to GetSession, which returns null.
            return GetSession(ReadSessions().GetValueOrDefault(sessionToken));
        }

        public FTangoSession GetActiveSessionByAccountId(UInt64 accountId)
        {
            // Among this account's sessions not yet ended, the one stored last (highest Sequence)
            // wins; null when all are ended or none exist.
            return GetSession(ReadSessions().Values.Where(r => r.AccountId == accountId && !r.Ended).OrderBy(r => r.Sequence).LastOrDefault());
        }

        public FTangoSession GetLatestSessionByAccountId(UInt64 accountId)
        {
            // Ended sessions count here too, so this finds the most recent session even after it
            // closed.
            return GetSession(ReadSessions().Values.Where(r => r.AccountId == accountId).OrderBy(r => r.Sequence).LastOrDefault());
        }

        /// <summary>
        /// Drops the connection; the session ends with its last connection, or at once when it was
        /// marked for closure or the client left explicitly.
        /// </summary>
        public bool DisconnectFromSession(ulong sessionToken, string connectionId, bool explicitly)
        {
            var sessions = ReadSessions();
            SessionRecord record = sessions.GetValueOrDefault(sessionToken);
            // An unknown or already ended session is left untouched and reports false, so only the
            // call that actually ends a session returns true.
            if (record == null || record.Ended)
            {
                return false;
            }
            record.Connections.Remove(connectionId);
            // Example: with connections A and B, dropping A non-explicitly leaves B, and the
            // session stays open unless it was marked; dropping B then ends it. An unknown
            // connection id removes nothing but can still end the session through explicitly or
            // the closure mark.
            record.Ended = record.Connections.Count == 0 || explicitly || record.MarkedForClosure;
            WriteJson("Sessions.json", sessions);
            return record.Ended;
        }

        public void ConnectToSession(UInt64 sessionToken, string machineName, UInt32 machineId, string connectionId)
        {
            // Adding a connection does not reopen an ended session. The same id added twice
            // appears twice and needs two disconnects to go.
            UpdateSession(sessionToken, record =>
            {
                record.MachineName = machineName;
                record.MachineId = machineId;
                record.Connections.Add(connectionId);
            });
        }

        public void EndSession(UInt64 sessionToken)
        {
            // The connection list is left as is; once ended, DisconnectFromSession ignores the
            // session.
            UpdateSession(sessionToken, record => record.Ended = true);
        }

        public void MarkSessionForClosure(UInt64 sessionToken)
        {
            // Only sets the flag; the session then ends at the next DisconnectFromSession for it.
            UpdateSession(sessionToken, record => record.MarkedForClosure = true);
        }

        public void StoreLastSuccessfulBatchId(UInt64 sessionToken, int batchId)
        {
            UpdateSession(sessionToken, record => record.LastSuccessfulBatchId = batchId);
        }

        public int GetLastSuccessfulBatchId(UInt64 sessionToken)
        {
            SessionRecord record = ReadSessions().GetValueOrDefault(sessionToken);
            // -1 for an unknown token, the same value as a record that never stored a batch id.
            return (record == null) ? -1 : record.LastSuccessfulBatchId;
        }

        /// <summary>
        /// Read-change-write helper for one record; an unknown token changes nothing and writes
        /// nothing.
        /// </summary>
        protected void UpdateSession(ulong sessionToken, Action<SessionRecord> update)
        {
            var sessions = ReadSessions();
            SessionRecord record = sessions.GetValueOrDefault(sessionToken);
            if (record != null)
            {
                update(record);
                WriteJson("Sessions.json", sessions);
            }
        }

        #endregion

        #region Player state

        /// <summary>
        /// Null when the account has no player meta yet. The user name is the account's nickname.
        /// </summary>
        public FPlayerMeta LoadFullPlayerState(UInt64 accountId)
        {
            FPlayerMeta playerMeta = ReadPlayerFile<FPlayerMeta>(accountId, ".meta");
            if (playerMeta != null)
            {
                // UserName is null when the account has no nickname in the index.
                playerMeta.UserName = ReadJson<AccountIndex>("Accounts.json").Nicknames.GetValueOrDefault(accountId);
                playerMeta.HaveLoadedState = true;
            }
            return playerMeta;
        }

        /// <summary>
        /// The file database runs no experiments and tunes no variables, so the player keeps what
        /// it has.
        /// </summary>
        public void LoadExperimentVariants(UInt64 accountId, FPlayerMeta playerMeta)
        {
        }

        public void LoadServerTunedVariables(FPlayerMeta playerMeta)
        {
        }

        public void InitializePlayerState(UInt64 accountId, UInt32 seasonID)
        {
            // Overwrites any existing meta file for the account with a fresh one; the stats file
            // is left alone.
            FPlayerMeta playerMeta = new FPlayerMeta();
            playerMeta.Init();
            playerMeta.SetRankedScore(0, seasonID);
            WritePlayerFile(accountId, ".meta", playerMeta);
        }

        public void ApplyPlayerMetaChanges(UInt64 accountId, UInt64 sessionToken, FAwardContext awardContext, List<FMetaChange> updates)
        {
            // A null or empty list returns before touching disk, so no player file is created for
            // it.
            if (updates == null || updates.Count == 0)
            {
                return;
            }
            FPlayerMeta playerMeta = ReadPlayerFile<FPlayerMeta>(accountId, ".meta");
            // With no meta file yet, or an unreadable one, the changes apply to a freshly
            // initialized meta, so the first change creates the file.
            if (playerMeta == null)
            {
                playerMeta = new FPlayerMeta();
                playerMeta.Init();
            }
            playerMeta.ApplySimpleMetaChanges(updates);
            WritePlayerFile(accountId, ".meta", playerMeta);
        }

        public void ResetMetaData(UInt64 accountId)
        {
            // After deletion LoadFullPlayerState returns null until InitializePlayerState or a
            // meta change writes the file again.
            File.Delete(GetPath("Players", accountId + ".meta"));
        }

        public void ResetStatsData(UInt64 accountId)
        {
            // LoadPlayerStats returns null afterwards; the next stats change starts from a fresh
            // document.
            File.Delete(GetPath("Players", accountId + ".stats"));
        }

        /// <summary>
        /// A frozen state is a folder FrozenStates/&lt;id&gt; holding a .meta and a .stats file,
        /// which replace the account's own.
        /// </summary>
        public bool ApplyFrozenState(UInt64 accountId, string frozenStateId, UInt64? sessionToken)
        {
            string folder = GetPath("FrozenStates", frozenStateId);
            // An unknown frozen state id changes nothing and returns false.
            if (!Directory.Exists(folder))
            {
                return false;
            }
            Directory.CreateDirectory(GetPath("Players"));
            foreach (string extension in new[] { ".meta", ".stats" })
            {
                string source = Path.Combine(folder, frozenStateId + extension);
                // A part missing from the frozen folder is skipped, leaving the account's own file
                // of that kind in place. The call still returns true even when nothing was copied.
                if (File.Exists(source))
                {
                    // Copied with overwrite, so existing player files are replaced byte for byte.
                    File.Copy(source, GetPath("Players", accountId + extension), true);
                }
            }
            return true;
        }

        public IPlayerStats LoadPlayerStats(UInt64 accountId)
        {
            // Null when the account has no stats file or it fails to read.
            return ReadPlayerFile<TangoPlayerStatsDocument>(accountId, ".stats");
        }

        public void ApplyPlayerStatsChanges(UInt64 accountId, List<FStatsChange> updates)
        {
            if (updates == null || updates.Count == 0)
            {
                return;
            }
            TangoPlayerStatsDocument stats = ReadPlayerFile<TangoPlayerStatsDocument>(accountId, ".stats");
            // As with meta, a missing or unreadable stats file starts from a freshly initialized
            // document.
            if (stats == null)
            {
                stats = new TangoPlayerStatsDocument();
                stats.Init();
            }
            foreach (FStatsChange change in updates)
            {
                // Changes apply in list order, and the document is written once, after all of
                // them.
                FStatsManager.Apply(stats, change);
            }
            WritePlayerFile(accountId, ".stats", stats);
        }

        public FLevelInfo PlayerGetCampaignLevelInfo(UInt64 accountId, string campaignName, string mapName, string difficulty)
        {
            // Each of these lookups reads the meta file and Accounts.json from disk afresh; an
            // account with no player meta gives null.
            FPlayerMeta playerMeta = LoadFullPlayerState(accountId);
            return (playerMeta == null) ? null : playerMeta.GetCampaignLevelInfo(campaignName, mapName, difficulty);
        }

        public FLevelInfo PlayerGetChallengeLevelInfo(UInt64 accountId, string challengeName, string mapName, string difficulty)
        {
            FPlayerMeta playerMeta = LoadFullPlayerState(accountId);
            return (playerMeta == null) ? null : playerMeta.GetChallengeLevelInfo(challengeName, mapName, difficulty);
        }

        public void GetPublicPlayerDetails(UInt64 accountId, out String avatar, out UInt16 playerLevel)
        {
            FPlayerMeta playerMeta = LoadFullPlayerState(accountId);
            avatar = (playerMeta == null) ? null : playerMeta.CurrentAvatar;
            // With no meta the avatar is null and the level 0.
            playerLevel = (playerMeta == null) ? (UInt16)0 : (UInt16)playerMeta.PlayerLevel;
        }

        public FSimDeck PlayerGetDeck(UInt64 accountId, string deckName)
        {
            FPlayerMeta playerMeta = LoadFullPlayerState(accountId);
            return (playerMeta == null) ? null : playerMeta.GetSimDeck(deckName);
        }

        public Dictionary<int, int> PlayerGetVanityOptions(UInt64 accountId)
        {
            FPlayerMeta playerMeta = LoadFullPlayerState(accountId);
            return (playerMeta == null) ? null : playerMeta.VanityOptions;
        }

        public void RegisterAckedMessagePush(UInt64 accountId, TangoMeta.Messages.AckedMessageCarrier message)
        {
            AccountIndex index = ReadJson<AccountIndex>("Accounts.json");
            // The first message for an account creates its list.
            List<byte[]> messages = index.AckedMessages.GetValueOrDefault(accountId) ?? new List<byte[]>();
            messages.Add(message.ToByteArray());
            index.AckedMessages[accountId] = messages;
            WriteJson("Accounts.json", index);
        }

        #endregion

        #region Accounts

        public FTangoAccount CreateAccount(string username, NicknameSource nicknameSource, out FNicknameResultData nicknameResultData)
        {
            AccountIndex index = ReadJson<AccountIndex>("Accounts.json");
            // The account is saved to the index before SetNickname runs, because SetNickname
            // rereads Accounts.json and fails with Fail_Error for an account it cannot find.
            FTangoAccount account = new FTangoAccount() { AccountId = ++index.LastAccountId };
            index.Accounts[account.AccountId] = account;
            WriteJson("Accounts.json", index);

            string appliedNickname;
            nicknameResultData = new FNicknameResultData();
            // Nicknames not chosen by the user skip the username filters but must still be free.
            // For a new account a failed nickname leaves SuggestedName empty, since
            // appliedNickname falls back to the empty string.
            nicknameResultData.Status = SetNickname(account.AccountId, 0, username, nicknameSource != NicknameSource.User, out appliedNickname);
            nicknameResultData.SuggestedName = appliedNickname;
            return account;
        }

        /// <summary>
        /// A nickname must be free (ignoring case) and, unless bypassFilters, a valid user name.
        /// On failure appliedNickname is the nickname the account keeps.
        /// </summary>
        public NicknameResultStatus SetNickname(UInt64 accountId, UInt64 sessionToken, string nickname, bool bypassFilters, out string appliedNickname)
        {
            AccountIndex index = ReadJson<AccountIndex>("Accounts.json");
            // appliedNickname starts as the current nickname (empty when there is none), so every
            // early return reports what the account keeps.
            appliedNickname = index.Nicknames.GetValueOrDefault(accountId) ?? "";
            string error;
            // The checks run in order (unknown account, empty name, unchanged name, filters,
            // uniqueness), and the first one that fails decides the status.
            if (!index.Accounts.ContainsKey(accountId))
            {
                return NicknameResultStatus.Fail_Error;
            }
            if (string.IsNullOrEmpty(nickname))
            {
                return NicknameResultStatus.Fail_NameMissing;
            }
            // This comparison is case-sensitive, while the taken check below ignores case:
            // renaming "bob" to "Bob" passes both, because the account's own entry is excluded.
            if (nickname == appliedNickname)
            {
                return NicknameResultStatus.Fail_SameFriendlyName;
            }
            if (!bypassFilters && !FPlayerMeta.IsValidUsername(nickname, out error))
            {
                return NicknameResultStatus.Fail_NameRestricted;
            }
            if (index.Nicknames.Any(pair => pair.Key != accountId && string.Equals(pair.Value, nickname, StringComparison.OrdinalIgnoreCase)))
            {
                return NicknameResultStatus.Fail_NameTaken;
            }
            index.Nicknames[accountId] = nickname;
            WriteJson("Accounts.json", index);
            appliedNickname = nickname;
            return NicknameResultStatus.Success;
        }

        protected FTangoAccount LookupAccount(string link)
        {
            AccountIndex index = ReadJson<AccountIndex>("Accounts.json");
            ulong accountId;
            // An unknown link, or a link pointing to an id with no stored account, gives null.
            return index.Links.TryGetValue(link, out accountId) ? index.Accounts.GetValueOrDefault(accountId) : null;
        }

        /// <summary>
        /// A link belongs to one account; linking it again moves it.
        /// </summary>
        protected bool Link(FTangoAccount account, string link, Action<FTangoAccount> update = null)
        {
            AccountIndex index = ReadJson<AccountIndex>("Accounts.json");
            // The account must already be in the index; a null or unknown account links nothing
            // and returns false.
            FTangoAccount stored = (account == null) ? null : index.Accounts.GetValueOrDefault(account.AccountId);
            if (stored == null)
            {
                return false;
            }
            // Assigning overwrites any earlier owner of the link, so the old account loses it
            // without notice.
            index.Links[link] = stored.AccountId;
            if (update != null)
            {
                update(stored);
                // The update is applied to the stored copy, which is saved, and to the caller's
                // object, so both show the new flag.
                update(account);
            }
            WriteJson("Accounts.json", index);
            return true;
        }

        public bool LinkHackEmailAddressToAccount(FTangoAccount account, string emailAddress)
        {
            return Link(account, "HackEmail:" + emailAddress);
        }

        public FTangoAccount LookupAccountByHackEmailAddress(string emailAddress)
        {
            return LookupAccount("HackEmail:" + emailAddress);
        }

        public bool LinkDeviceIDToAccount(FTangoAccount account, string deviceId)
        {
            return Link(account, "Device:" + deviceId);
        }

        public bool UnlinkDeviceIDFromAccount(ulong playerAccountId, string deviceId)
        {
            AccountIndex index = ReadJson<AccountIndex>("Accounts.json");
            ulong accountId;
            // The link is removed only when it belongs to the given account; a device linked
            // elsewhere, or not linked at all, returns false.
            if (!index.Links.TryGetValue("Device:" + deviceId, out accountId) || accountId != playerAccountId)
            {
                return false;
            }
            index.Links.Remove("Device:" + deviceId);
            WriteJson("Accounts.json", index);
            return true;
        }

        public FTangoAccount LookupAccountByDeviceID(string deviceId)
        {
            return LookupAccount("Device:" + deviceId);
        }

        public FTangoAccount LookupAccountBySerenityID(string SerenityAccountID)
        {
            return LookupAccount("Serenity:" + SerenityAccountID);
        }

        public FTangoAccount LookupAccountBySteamID(ulong steamAccountID)
        {
            return LookupAccount("Steam:" + steamAccountID);
        }

        public bool LinkSteamIDToAccount(FTangoAccount account, ulong steamId)
        {
            // Besides adding the link, this flags the account as a Steam account both in the index
            // and on the passed object.
            return Link(account, "Steam:" + steamId, linked => linked.IsSteamAccount = true);
        }

        public bool LinkSerenityAccountToAccount(FTangoAccount account, ulong SerenityAccountId)
        {
            return Link(account, "Serenity:" + SerenityAccountId, linked => linked.IsSerenityAccount = true);
        }

        /// <summary>
        /// The file database keeps no bans.
        /// </summary>
        public bool CheckForActivePlayerBans(FTangoAccount account, out List<FTangoPlayerBan> playerBans)
        {
            playerBans = new List<FTangoPlayerBan>();
            return false;
        }

        #endregion
    }
}
