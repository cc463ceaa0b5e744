/*
 * Holds one player's local settings and profile state, and reads and writes them as an XML save
 * document through an FSaveFile named after the active profile. Startup runs in two steps. PreLoad
 * reads the file, keeps the parsed document and pulls only identity fields such as the player
 * guid, install date and language. Load then resets every field with Init and overlays the kept
 * document through LoadXml before applying volumes, resolution and quality. Save only raises
 * NeedSave, and RealSave builds and writes the whole document, refusing to run until Load has set
 * HasLoaded; receipt and reward-video changes call RealSave directly and wait for the write.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using TangoSim;
using BXPCoreUtil;
using TangoMetaShared;
using System.Linq;

public class FPlayerData
{
    /// <summary>
    /// Written as the Version attribute of every save; LoadXml compares a file's version against
    /// thresholds, for example files below version 6 ignore their stored PushScrollAreaSize.
    /// </summary>
    public static int CurrentVersion = 24;
    
    /// <summary>
    /// Default values that Init applies and that LoadXml uses as fallbacks when an element is
    /// missing from the save file.
    /// </summary>
    public static float DefaultCardSpeed = 0.5f;
    public static float DefaultMasterVolume = 1.0f;
    public static float DefaultEffectVolume = 0.9f;
    public static float DefaultMusicVolume = 0.5f;
    public static float DefaultPopupTimeout = 0.4f;
    public static float DefaultPopupDistanceLimit = 40f;
    public static bool DefaultWarnUnfinishedTurns = true;
    public static bool DefaultESCDeselects = true;
    public static float DefaultPushScrollAreaSize = 2.0f;
    public static bool DefaultPushScroll = true;
    public static bool DefaultPushScrollDuringDragSelect = false;
    public static float DefaultKeyScrollSpeed = 0.5f;
    public static float DefaultKeyScrollAcceleration = 0.5f;
    public static float DefaultMouseScrollSpeed = 0.5f;
    public static float DefaultMouseScrollAcceleration = 0.5f;
    public static bool DefaultForceDrag = true;
    public static bool DefaultAllowZoom = false;
    public static bool DefaultShowTurnTimer = false;
    public static bool DefaultShowRowColumnHighlight = true;
    public static bool DefaultEnableVO = true;
    public static bool DefaultCardDetails = true;
    public static bool DefaultAlwaysShowUnitStats = true;
    public static int DefaultShadowQuality = 4;
    /// <summary>
    /// Sentinel that Init stores in mShadowQuality in place of a real level; LoadXml replaces it
    /// with the file's value or with DefaultShadowQuality (4).
    /// </summary>
    public static int InvalidShadowQuality = 1000;
    public static int DefaultResolutionWidth = 1920;
    public static int DefaultResolutionHeight = 1080;
    public static int DefaultRefreshRate = 60;
    /// <summary>
    /// Cap on the console command history; AddConsoleCommand drops the oldest entry once the list
    /// holds more than 25.
    /// </summary>
    public static int cConsoleCommandLimit = 25;
    /// <summary>
    /// Cap on remembered servers; AddKnownServer trims from the end until fewer than 5 remain and
    /// then inserts at the front, so the list holds at most 5.
    /// </summary>
    public static int cLastServerLimit = 5;
    public static bool DefaultShownDeckEditWarning = false;
    public static bool DefaultFlipTable = true;
    public static bool DefaultGameplayHints = true;
    public static bool DefaultGooglePlaySignedIn = true;

    public static int cBugReportNameMaxLength = 32;


    public const int cAddHasBeenAskedForRating = 0x00000017;
    public static bool DefaultHasBeenAskedForRating = false;

    public const int cRemoveHasBeenAskedForRating = 0x00000018;

    public enum Currency
    {
        None,
        Money,
        Credits,
    }

    /// <summary>
    /// Version of the data currently held: Init sets CurrentVersion and LoadXml overwrites it with
    /// the file's Version attribute. RealSave writes CurrentVersion, not this field.
    /// </summary>
    protected int mVersion = 0;
    /// <summary>
    /// Assigning a name replaces mSaveFile with a new FSaveFile for that name, whose flags include
    /// whether the active profile is the default one. PreInit assigns it from the active profile,
    /// so PreInit must run before PreLoad, Load or RealSave touch mSaveFile.
    /// </summary>
    public string Filename
    {
        get { return mFilename; }
        set
        {
            mFilename = value;
            mSaveFile = new FSaveFile(Filename, true, true, FProfileManager.ActiveProfile.IsDefault, true, true);
        }
    }
    protected FSaveFile mSaveFile = null;
    protected string mFilename;
    public float MasterVolume { get; set; }
    public float EffectVolume { get; set; }
    public float MusicVolume { get; set; }
    protected float mCardSpeed = 0;
    /// <summary>
    /// The speed is clamped to 0..1 on both read and write. The setter also maps it linearly and
    /// inversely onto the card playback time: speed 0 gives 4.5 seconds, the default 0.5 gives
    /// Lerp(4.5, 0.5, 0.5) = 2.5 seconds, and speed 1 gives 0.5 seconds. The getter never touches
    /// the playback time, so only assignments change it.
    /// </summary>
    public float CardSpeed
    {
        get
        {
            mCardSpeed = Mathf.Clamp(mCardSpeed, cCardAnimMinSpeed, cCardAnimMaxSpeed);
            return mCardSpeed;
        }
        set
        {
            mCardSpeed = Mathf.Clamp(value, cCardAnimMinSpeed, cCardAnimMaxSpeed);
            FSimCommandPlayCard.mCardPlaybackTime = Mathf.Lerp(cCardAnimMaxTime, cCardAnimMinTime, mCardSpeed);
        }
    }
    public const float cCardAnimMinSpeed = 0;
    public const float cCardAnimMaxSpeed = 1.0f;
    public const float cCardAnimMinTime = 0.5f;
    public const float cCardAnimMaxTime = 4.5f;

    public bool WarnUnfinishedTurns { get; set; }
    public bool ESCDeselects { get; set; }

    public DateTime InstalledDateTime { get; set; }
    public Guid PlayerGuid { get; set; }
    public int TipIndex { get; set; }
    public int LastNewsItemSeen { get; set; }
    public int LastSeenNewsDocumentID { get; set; }
    public int HighestBuildNumberSeen { get; set; }
    public float PushScrollAreaSize { get; set; }
    public bool PushScroll { get; set;}
    public bool PushScrollDuringDragSelect { get; set; }
    public float KeyScrollSpeed { get; set; }
    public float KeyScrollAcceleration { get; set; }
    public float MouseScrollSpeed { get; set; }
    public float MouseScrollAcceleration { get; set; }
    public bool SkewedScroll { get; set;}
    public bool ForceDrag { get; set; }
    public bool AllowZoom { get; set; }
    public bool ShowTurnTimer { get; set; }
    public bool ShowRowColumnHighlight { get; set; }
    public bool HasBeenAskedForRating { get; set; }
    public bool EnableVO { get; set; }
    public bool CardDetails { get; set; }
    public bool AlwaysShowUnitStats { get; set; }
    public int PunchChestsCollected { get; set; }

    public DateTime NextLocalNotifCheck { get; set; }
    public uint NotifLaterCount { get; set; }
    public DateTime NextQuestAnnounceFlowTime { get; set; }
    public bool AllowLocalNotif { get; set; }

    /// <summary>
    /// Setting through the property reapplies quality settings at once. Init, LoadXml and
    /// SetShadowQuality write the field directly, so no update happens until
    /// FApp.UpdateQualitySettings is called.
    /// </summary>
    protected int mShadowQuality = InvalidShadowQuality;
    public int ShadowQuality
    {
        get { return mShadowQuality; }
        set 
        {
            mShadowQuality = value;
            FApp.UpdateQualitySettings();
        }
    }

    public enum MobileUIParadigms
    {
        None,
        SmallScreen,
        LargeScreen
    }

    private MobileUIParadigms _MobileUIParadigm = MobileUIParadigms.None;
    /// <summary>
    /// The setter sets Futile.OnSmallScreen to true only for SmallScreen and to false otherwise, so
    /// the flag follows every assignment, including Init's reset to None.
    /// </summary>
    public MobileUIParadigms MobileUIParadigm
    {
        get { return _MobileUIParadigm; }
        set
        {
            Futile.OnSmallScreen = value == MobileUIParadigms.SmallScreen;
            _MobileUIParadigm = value;
        }
    }

    /// <summary>
    /// These video fields have read-only properties and change only through SetResolution,
    /// SetFullScreen, SetConstrainCursor, UpdateResolutionFromCurrent, Init and LoadXml. Init sets
    /// mConstrainCursor to false, so its initializer of true holds only until the first Init.
    /// </summary>
    protected int mResolutionWidth = DefaultResolutionWidth;
    public int ResolutionWidth { get { return mResolutionWidth; } }
    protected int mResolutionHeight = DefaultResolutionHeight;
    public int ResolutionHeight { get { return mResolutionHeight; } }
    protected int mRefreshRate = DefaultRefreshRate;
    public int RefreshRate { get { return mRefreshRate; } }
    protected bool mFullScreen = true;
    public bool FullScreen { get { return mFullScreen; } }
    protected bool mConstrainCursor = true;
    public bool ConstrainCursor { get { return mConstrainCursor; } }

    protected bool mEnableAA = true;
    public bool EnableAA { get { return mEnableAA; } }

    protected bool mEnableHDTextures = true;
    public bool EnableHDTextures { get { return mEnableHDTextures; } }

    protected bool mEnableBloom = true;
    public bool EnableBloom { get { return mEnableBloom; } }

    protected bool mEnableSSAO = true;
    public bool EnableSSAO { get { return mEnableSSAO; } }

    protected bool mEnableGibs = true;
    public bool EnableGibs { get { return mEnableGibs; } set { mEnableGibs = value; } }

    public bool ReplayingLastLevel{ get; set; }
    /// <summary>
    /// Parsed save document kept between PreLoad and Load so the file is read only once. It is null
    /// when no data existed, when parsing failed, or once Load has consumed it; Load uses the null
    /// to decide whether to save defaults.
    /// </summary>
    protected XmlDocument mLoadedXmlDoc;

    protected Dictionary<string, string> mExperimentInit = new Dictionary<string, string>();
    public Dictionary<string, string> ExperimentInit { get { return mExperimentInit; } }

    protected List<string> mConsoleCommands = new List<string>();
    public List<string> ConsoleCommands{ get { return mConsoleCommands; } }

    protected List<string> mCampaignUnlockOrder = new List<string>();
    public List<string> CampaignUnlockOrder { get { return mCampaignUnlockOrder; } }

    protected List<string> mChallengeUnlockOrder = new List<string>();
    public List<string> ChallengeUnlockOrder { get { return mChallengeUnlockOrder; } }


    /// <summary>
    /// Pairs of purchase data and base64 receipt that are written into the save, so they survive
    /// restarts until RemoveReceiptPendingValidation drops them by receipt.
    /// </summary>
    public List<Tuple<string, string>> mReceiptsPendingValidation = new List<Tuple<string, string>>();
    /// <summary>
    /// Reward video placement names waiting to be claimed, in the order they were added;
    /// GetNextRewardVideoToClaim returns the first one.
    /// </summary>
    public List<string> mRewardVideosToClaim = new List<string>();

    protected string mUserSelectedLanguage = "default";

    public bool HasPreLoaded { get; set; }
    public bool HasLoaded { get; set; }
    /// <summary>
    /// When true, RealSave returns without writing anything, backups included.
    /// </summary>
    public bool BlockSaves;
    /// <summary>
    /// Raised by Save and cleared only after a normal, non-backup RealSave has handed the document
    /// to the save file.
    /// </summary>
    public bool NeedSave { get; set; }
    /// <summary>
    /// Set when RealSave is asked for a normal save while the save file is still writing; that call
    /// returns without writing and leaves only this flag set.
    /// </summary>
    public bool QueuedSave { get; set; }

    public bool IsBuyer { get; set; }
    public string BugReportName{ get; set; }


    public string EmailAddress { get; set; }

    public string LastCampaignName { get; set; }
    public string LastCampaignLevelSetName { get; set; }
    public string LastCampaignDifficulty { get; set; }

    public string LastChallengeName { get; set; }
    public string LastChallengeLevelSetName { get; set; }
    public string LastChallengeDifficulty { get; set; }

    public bool HasLoggedInstall { get; set; }
    public int LastInstallBuild { get; set; }

    public string UserSelectedLanguage
    {
        get { return mUserSelectedLanguage; }
        set { mUserSelectedLanguage = value; }
    }

    // AppsFlyer
    public bool SentFTUEIntroCompletedAF { get; set; }
    public bool SentFTUECouncilCompletedAF { get; set; }
    public bool SentLevel2AF { get; set; }
    public bool SentLevel3AF { get; set; }
    public bool SentLevel4AF { get; set; }
    public bool SentLevel5AF { get; set; }
    public bool SentLevel6AF { get; set; }

    /// <summary>
    /// Ordered with the most recent server first, as AddKnownServer inserts at index 0.
    /// </summary>
    protected List<string> mLastConnectedServers = new List<string>();
    public List<string> LastConnectedServers{ get { return mLastConnectedServers; } }
    public string LastKnownServer{ get; set; }


    public bool ShownDeckEditWarning { get; set; }
    public bool FlipTable { get; set; }
    public bool GameplayHints { get; set; }

    private bool mGooglePlaySignedIn = DefaultGooglePlaySignedIn;
    public bool GooglePlaySignedIn { get{ return mGooglePlaySignedIn; } set { mGooglePlaySignedIn = value; } }


    /// <summary>
    /// Per-hint display counts keyed by hint name. GetDynamicHintPopCounter inserts zero for
    /// unknown names, so reading a hint's count also adds it to the saved dictionary.
    /// </summary>
    protected Dictionary<string, int> mDynamicHintPopCounter = new Dictionary<string, int>();
    public Dictionary<string, int> DynamicHintPopCounter { get { return mDynamicHintPopCounter; } }

    protected List<string> mDynamicHintsNeverShowAgain = new List<string>();
    public List<string> DynamicHintsNeverShowAgain { get { return mDynamicHintsNeverShowAgain; } }

    /// <summary>
    /// Clears the identity fields so that HandleInstall or a loaded file must supply them, and
    /// binds a fresh save file to the active profile's local filename. PreLoad calls it, and so
    /// does Init when resetGuidAndInstallDate is true.
    /// </summary>
    public void PreInit()
    {
        InstalledDateTime = DateTime.MinValue;
        PlayerGuid = Guid.Empty;
        FCoreUtil.Log(string.Format("FPlayerData.PreInit() - Reset PlayerGuid to Guild.Empty"));
        Filename = FProfileManager.ActiveProfile.LocalFilename;
        HasLoggedInstall = false;
    }

    /// <summary>
    /// Restores every setting to its default and empties all lists and dictionaries. The guid,
    /// install date and save file are left alone unless resetGuidAndInstallDate is true. Some
    /// fields keep their current values because they are not reset here: IsBuyer,
    /// PunchChestsCollected, the notification fields, LastInstallBuild, UserSelectedLanguage and
    /// GooglePlaySignedIn. With saveToFile set it only flags NeedSave, and the write happens in a
    /// later RealSave.
    /// </summary>
    public void Init(bool resetGuidAndInstallDate, bool saveToFile)
    {
        mVersion = CurrentVersion;

        if (resetGuidAndInstallDate)
        {
            PreInit();
        }

        CardSpeed = DefaultCardSpeed;

        MasterVolume = DefaultMasterVolume;
        EffectVolume = DefaultEffectVolume;
        MusicVolume = DefaultMusicVolume;

        BugReportName = "[Enter Name Please]";
        WarnUnfinishedTurns = DefaultWarnUnfinishedTurns;
        ESCDeselects = DefaultESCDeselects;

        TipIndex = 0;
        LastSeenNewsDocumentID = -1;
        HighestBuildNumberSeen =-1;

        PushScrollAreaSize = DefaultPushScrollAreaSize;
        PushScroll = DefaultPushScroll;
        PushScrollDuringDragSelect = DefaultPushScrollDuringDragSelect;
        KeyScrollSpeed = DefaultKeyScrollSpeed;
        KeyScrollAcceleration = DefaultKeyScrollAcceleration;
        MouseScrollSpeed = DefaultMouseScrollSpeed;
        MouseScrollAcceleration = DefaultMouseScrollAcceleration;
        SkewedScroll = false;

        // Written through the field so no quality update fires in the middle of the reset; the
        // sentinel stays until a load or a setter supplies a real level.
        mShadowQuality = InvalidShadowQuality;

        // Goes through the property so that Futile.OnSmallScreen is cleared at the same time.
        MobileUIParadigm = MobileUIParadigms.None;

        mResolutionWidth = DefaultResolutionWidth;
        mResolutionHeight = DefaultResolutionHeight;
        mRefreshRate = DefaultRefreshRate;
        mFullScreen = true;
        mConstrainCursor = false;
        mEnableAA = true;
        mEnableHDTextures = true;
        mEnableBloom = true;
        mEnableSSAO = true;
        mEnableGibs = true;

        HasBeenAskedForRating = DefaultHasBeenAskedForRating;
        ForceDrag = DefaultForceDrag;
        AllowZoom = DefaultAllowZoom;
        ShowTurnTimer = DefaultShowTurnTimer;
        ShowRowColumnHighlight = DefaultShowRowColumnHighlight;
        EnableVO = DefaultEnableVO;
        CardDetails = DefaultCardDetails;
        AlwaysShowUnitStats = DefaultAlwaysShowUnitStats;

        SentFTUEIntroCompletedAF = false;
        SentFTUECouncilCompletedAF = false;
        SentLevel2AF = false;
        SentLevel3AF = false;
        SentLevel4AF = false;
        SentLevel5AF = false;
        SentLevel6AF = false;

        LastKnownServer = string.Empty;

        ShownDeckEditWarning = DefaultShownDeckEditWarning;
        FlipTable = DefaultFlipTable;

        GameplayHints = DefaultGameplayHints;


        //Below ensure no dead locks when resetting PlayerData at
        //run time
        ResetUIFlow();

        // With true, both helpers empty their dictionary, or create it if it is null.
        ResetExperimentInit(true);
        ResetDynamicHintPopCounter(true);


        // LoadXml appends to these lists instead of replacing them, so they must be empty before a
        // load or every entry would appear twice.
        mConsoleCommands.Clear();
        mLastConnectedServers.Clear();
        mCampaignUnlockOrder.Clear();
        mChallengeUnlockOrder.Clear();
        mReceiptsPendingValidation.Clear();
        mRewardVideosToClaim.Clear();
        mDynamicHintsNeverShowAgain.Clear();

        EmailAddress = string.Empty;

        // This only flags NeedSave; nothing is written yet.
        if (saveToFile)	
        {
            Save();
        }

    
    }

    // Autosaves on change value
    public void Save()
    {
        // Nothing is written here; the document is only built and stored when RealSave runs, and a
        // normal RealSave clears this flag again.
        NeedSave = true;
    }

    /// <summary>
    /// Serialises every persisted field into a new TangoSave document. Without a backup name it
    /// writes through mSaveFile and spins until done only if blockUntilDone is set. With a backup
    /// name it writes the text form of the document to a separate file and always spins until that
    /// write finishes.
    /// </summary>
    public void RealSave(string toBackupFilename = null, bool blockUntilDone = false)
    {
        // ignore the save request if we have not loaded yet.  Mainly a case of
        // shutting down the app before we have loaded.  Don't want to save in this
        // case as we could overwrite the save blocked message.
        if (!HasLoaded)
        {
            return;
        }

        if (BlockSaves)
        {
            return;
        }

        // Only normal saves give way to a write in progress; a backup save goes ahead even while
        // mSaveFile is busy because it uses its own FSaveFile.
        if (toBackupFilename == null)
        {
            if (mSaveFile.SaveInProgess)
            {
                QueuedSave = true;
                return;
            }
        }

        QueuedSave = false;

        // The root element carries the Version attribute. Every child name below must match the
        // name that PreLoadXml or LoadXml reads, or that value falls back to its default on the
        // next load.
        XmlElement root = FCoreUtil.CreateXmlDoc("TangoSave", "Version", CurrentVersion);
        root.AddChild("MasterVolume", MasterVolume);
        root.AddChild("EffectVolume", EffectVolume);
        root.AddChild("MusicVolume", MusicVolume);
        root.AddChild("CardSpeed", CardSpeed);

        root.AddChild("InstalledDateTime", InstalledDateTime);
        root.AddChild("PlayerGuid", PlayerGuid.ToString());

        root.AddChild("EmailAddress", EmailAddress);

        root.AddChild("LastCampaignName", LastCampaignName);
        root.AddChild("LastCampaignLevelSetName", LastCampaignLevelSetName);
        root.AddChild("LastCampaignDifficulty", LastCampaignDifficulty);

        root.AddChild("LastChallengeName", LastChallengeName);
        root.AddChild("LastChallengeLevelSetName", LastChallengeLevelSetName);
        root.AddChild("LastChallengeDifficulty", LastChallengeDifficulty);

        root.AddChild("BugReportName", BugReportName );
        root.AddChild("WarnUnfinishedTurns", WarnUnfinishedTurns);
        root.AddChild("ESCDeselects", ESCDeselects);

        // Stored as Entry children that pair Experiment and Init values; LoadXml reads it back
        // with GetChildDictString under the same names.
        root.AddChildDict("ExperimentInit", mExperimentInit, "Experiment", "Init", "Entry");

        root.AddChild("TipIndex", TipIndex);
        root.AddChild("LastSeenNewsDocumentID", LastSeenNewsDocumentID );
        root.AddChild("HighestBuildNumberSeen", HighestBuildNumberSeen);
        root.AddChild("IsBuyer", IsBuyer);
        root.AddChild("PushScroll", PushScroll);
        root.AddChild("PushScrollDuringDragSelect", PushScrollDuringDragSelect);
        root.AddChild("PushScrollAreaSize", PushScrollAreaSize);
        root.AddChild("KeyScrollSpeed", KeyScrollSpeed);
        root.AddChild("KeyScrollAcceleration", KeyScrollAcceleration);
        root.AddChild("MouseScrollSpeed", MouseScrollSpeed);
        root.AddChild("MouseScrollAcceleration", MouseScrollAcceleration);
        root.AddChild("SkewedScroll", SkewedScroll);
        root.AddChild("ShadowQuality", ShadowQuality);
        root.AddChild("MobileUIParadigm", MobileUIParadigm.ToString());

        root.AddChild("ResolutionWidth", ResolutionWidth);
        root.AddChild("ResolutionHeight", ResolutionHeight);
        root.AddChild("RefreshRate", RefreshRate);
        root.AddChild("FullScreen", FullScreen);
        root.AddChild("ConstrainCursor", ConstrainCursor);
        root.AddChild("EnableAA", EnableAA);
        root.AddChild("EnableHDTextures", EnableHDTextures);
        root.AddChild("EnableBloom", EnableBloom);
        root.AddChild("EnableSSAO", EnableSSAO);
        root.AddChild("EnableGibs", EnableGibs);
        root.AddChild("HasBeenAskedForRating", HasBeenAskedForRating);
        root.AddChild("ForceDrag", ForceDrag);
        root.AddChild("AllowZoom", AllowZoom);
        root.AddChild("ShowTurnTimer", ShowTurnTimer);
        root.AddChild("ShowRowColumnHighlight", ShowRowColumnHighlight);
        root.AddChild("EnableVO", EnableVO);
        root.AddChild("CardDetails", CardDetails);
        root.AddChild("AlwaysShowUnitStats", AlwaysShowUnitStats);
        root.AddChild("PunchChestsCollected", PunchChestsCollected);

        root.AddChild("HasLoggedInstall", HasLoggedInstall);
        root.AddChild("LastInstallBuild", LastInstallBuild);
        root.AddChild("UserSelectedLanguage", UserSelectedLanguage);

        root.AddChild("NextLocalNotifCheck", NextLocalNotifCheck);
        // Written widened to ulong; LoadXml reads it back with the current uint value as the
        // default.
        root.AddChild("NotifLaterCount", (ulong)NotifLaterCount);
        root.AddChild("NextQuestAnnounceFlowTime", NextQuestAnnounceFlowTime);
        root.AddChild("AllowLocalNotif", AllowLocalNotif);

        root.AddChild("SentFTUEIntroCompletedAF", SentFTUEIntroCompletedAF);
        root.AddChild("SentFTUECouncilCompletedAF", SentFTUECouncilCompletedAF);
        root.AddChild("SentLevel2AF", SentLevel2AF);
        root.AddChild("SentLevel3AF", SentLevel3AF);
        root.AddChild("SentLevel4AF", SentLevel4AF);
        root.AddChild("SentLevel5AF", SentLevel5AF);
        root.AddChild("SentLevel6AF", SentLevel6AF);

        root.AddChild("LastKnownServer", LastKnownServer);
        root.AddChild("ShownDeckEditWarning", ShownDeckEditWarning);
        root.AddChild("FlipTable", FlipTable);

        root.AddChild("GameplayHints", GameplayHints);
        root.AddChild("GooglePlaySignedIn", GooglePlaySignedIn);

        // Same layout as ExperimentInit, using Hint and Count names; LoadXml reads it back with
        // GetChildDictInt.
        root.AddChildDict("DynamicHintPopCounter", mDynamicHintPopCounter, "Hint", "Count", "Entry");

        // ConsoleCommands
        SaveConsoleCommands(root);

        // Last Server
        SaveLastServers(root);

        // CampaignUnlockOrder
        SaveCampaignUnlockOrder(root);

        // ChallengeUnlockOrder
        SaveChallengeUnlockOrder(root);

        // ReceiptsPendingValidation
        SaveReceiptsPendingValidation(root);

        // RewardVideosToClaim
        SaveRewardVideosToClaim(root);

        // DynamicHints to never show again
        SaveDynamicHintsNeverShowAgain(root);

        // Normal path: hands the element to mSaveFile. With blockUntilDone the thread busy-waits
        // on SaveInProgess, which the receipt and reward-video methods request so the change is
        // written before they return.
        if (toBackupFilename == null)
        {
            mSaveFile.Save(root);

            if (blockUntilDone)
            {
                while (mSaveFile.SaveInProgess)
                {
                }
            }
        }
        else
        {
            // Backup path: a separate FSaveFile built with every flag false receives the document
            // as text and is waited on before the method returns.
            FSaveFile backupSaveFile = new FSaveFile(toBackupFilename, false, false, false, false, false);
            backupSaveFile.Save(FXmlElementExtensions.ConvertDocToString(root, true));
            while (backupSaveFile.SaveInProgess)
            {
                // Block until done.
            }
        }

        // Don't set the following when backing up the save file:
        if (toBackupFilename == null)
        {
            NeedSave = false;
        }
    }

    // The preload should only load the settings to determine play count/etc.  It should not load purchases, that is for after FApp.init
    public int PreLoad()
    {
        // First loading step. Rebinds the save file and loads it. If data is present it parses it,
        // reads only the identity fields through PreLoadXml and keeps the parsed document for
        // Load. A missing file or a parse failure runs HandleInstall to create a guid and install
        // date and leaves mLoadedXmlDoc null, so Load will save defaults. Returns the file's
        // Version attribute, or 0 when nothing was read.
        PreInit();

        mSaveFile.Load();

        string xml = mSaveFile.DataAsUTF8String;

        int version = 0;

        if (xml != null)
        {
            mLoadedXmlDoc = new XmlDocument();
            try
            {
                mLoadedXmlDoc.LoadXml(xml);

                XmlElement root = mLoadedXmlDoc.DocumentElement;
                if (root != null)
                {
                    version = PreLoadXml(root);
                }
            }
            catch (Exception e)
            {
                FCoreUtil.Log(string.Format("FPlayerData.PreLoad() - Failed to read save file: {0}", e.Message));
                mLoadedXmlDoc = null;
                HandleInstall();
            }
        }
        else
        {
            HandleInstall();
        }

        // HasLoaded is reset so that RealSave stays refused until Load finishes the second step.
        HasPreLoaded = true;
        HasLoaded = false;

        return version;
    }

    /// <summary>
    /// Second loading step, run after PreLoad. Init resets every field while keeping the guid and
    /// install date from PreLoad, and it saves defaults only when no document was kept. The
    /// document's values are then laid over the defaults, the volumes go to the sound manager and
    /// the resolution is settled. HasLoaded is set before LoadXml, so saves are no longer refused
    /// from this point on.
    /// </summary>
    public void Load()
    {
        bool configFileLoaded = (mLoadedXmlDoc != null);
        // On a first run with no file, configFileLoaded is false and the defaults are flagged for
        // saving. With an existing file it is true, and the loaded values wait for some later
        // save.
        Init(false, !configFileLoaded);

        HasLoaded = true;

        if (mLoadedXmlDoc != null && mLoadedXmlDoc.DocumentElement != null)
        {
            LoadXml(mLoadedXmlDoc.DocumentElement);
        }

        ForceOptions();

        mLoadedXmlDoc = null;

        // With FConfig.ForceResFromSettings the stored resolution is applied to the screen.
        // Otherwise the stored values are overwritten by the mode the screen is currently using,
        // so loaded resolution values take effect only in the forced case.
        bool updateFromCurrent = true;
        if (FConfig.ForceResFromSettings)
        {
            UnityEngine.Screen.SetResolution(ResolutionWidth, ResolutionHeight, FullScreen, RefreshRate);
        }
        else if (updateFromCurrent)
        {
            UpdateResolutionFromCurrent();   
        }

        // A single quality update after all the direct field writes made during loading.
        FApp.UpdateQualitySettings();
    }

    /// <summary>
    /// Reads the version, the identity fields and a few early settings from the root. An empty guid
    /// or a missing install date triggers HandleInstall, which fills in only the one that is
    /// missing. Returns the Version attribute, or 0 when it is absent.
    /// </summary>
    public int PreLoadXml(XmlElement root)
    {
        int version = root.GetAttrib("Version", 0);

        InstalledDateTime = root.GetChildValue("InstalledDateTime", DateTime.MinValue);
        string guidString = root.GetChildValue("PlayerGuid", (string)null);
        if (guidString != null)
        {
            // The Guid constructor throws on a malformed string. A malformed value leaves the guid
            // empty, so HandleInstall generates one.
            try
            {
                PlayerGuid = new Guid(guidString);
            }
            catch (FormatException)
            {
                PlayerGuid = Guid.Empty;
            }

            FCoreUtil.Log(string.Format("FPlayerData.PreLoadXml() - Loaded PlayerGuid: {0}", PlayerGuid));
        }

        if (InstalledDateTime == DateTime.MinValue || PlayerGuid == Guid.Empty )
        {
            HandleInstall();
        }


        // These use current values, or "default" for the language, as fallbacks, so absent
        // elements keep what PreInit and the field initializers left.
        HasLoggedInstall = root.GetChildValue("HasLoggedInstall", HasLoggedInstall);
        UserSelectedLanguage = root.GetChildValue("UserSelectedLanguage", "default");
        LastInstallBuild = root.GetChildValue("LastInstallBuild", LastInstallBuild);

        GooglePlaySignedIn = root.GetChildValue("GooglePlaySignedIn", DefaultGooglePlaySignedIn);

        return version;
    }

    /// <summary>
    /// Overwrites fields from a save root. Most fallbacks are either the Default constants or the
    /// value Init has just set, so an element missing from an older file keeps its default. Lists
    /// are appended to and dictionaries are replaced, so Init must run first, as it does in Load.
    /// Returns the file's version, or CurrentVersion when the attribute is absent.
    /// </summary>
    public int LoadXml(XmlElement root)
    {
        // A missing attribute counts as the current version, so the version checks below treat
        // such a file as new.
        mVersion = root.GetAttrib("Version", CurrentVersion);

        MasterVolume = root.GetChildValue("MasterVolume", DefaultMasterVolume);
        EffectVolume = root.GetChildValue("EffectVolume", DefaultEffectVolume);
        MusicVolume = root.GetChildValue("MusicVolume", DefaultMusicVolume);
        CardSpeed = root.GetChildValue("CardSpeed", DefaultCardSpeed);

        // Read again from the same document PreLoadXml used. If the element is absent this drops
        // back to MinValue, and HandleInstall below stamps it again with the current UTC time.
        InstalledDateTime = root.GetChildValue("InstalledDateTime", DateTime.MinValue);
        string guidString = root.GetChildValue("PlayerGuid", (string)null);
        if (guidString != null)
        {
            try
            {
                PlayerGuid = new Guid(guidString);
            }
            catch (FormatException)
            {
                // Keep the guid set during PreLoad and store it in place of the malformed one.
                Save();
            }

            FCoreUtil.Log(string.Format("FPlayerData.LoadXml() - Loaded PlayerGuid: {0}", PlayerGuid));
        }

        // HandleInstall also starts another WaitToReportInstall coroutine.
        if (InstalledDateTime == DateTime.MinValue || PlayerGuid == Guid.Empty)
        {
            HandleInstall();
        }

        EmailAddress = root.GetChildValue("EmailAddress", EmailAddress);

        LastCampaignName = root.GetChildValue("LastCampaignName", LastCampaignName);
        LastCampaignLevelSetName = root.GetChildValue("LastCampaignLevelSetName", LastCampaignLevelSetName);
        LastCampaignDifficulty = root.GetChildValue("LastCampaignDifficulty", LastCampaignDifficulty);

        LastChallengeName = root.GetChildValue("LastChallengeName", LastChallengeName);
        LastChallengeLevelSetName = root.GetChildValue("LastChallengeLevelSetName", LastChallengeLevelSetName);
        LastChallengeDifficulty = root.GetChildValue("LastChallengeDifficulty", LastChallengeDifficulty);

        BugReportName = root.GetChildValue("BugReportName", BugReportName);

        WarnUnfinishedTurns = root.GetChildValue("WarnUnfinishedTurns", DefaultWarnUnfinishedTurns);
        ESCDeselects = root.GetChildValue("ESCDeselects", ESCDeselects);

        // Replaces the whole dictionary; ResetExperimentInit(false) at the end only makes sure it
        // is not null and keeps what was read.
        mExperimentInit = root.GetChildDictString("ExperimentInit", "Experiment", "Init");

        TipIndex = root.GetChildValue("TipIndex", 0);
        LastSeenNewsDocumentID = root.GetChildValue("LastSeenNewsDocumentID", -1);
        HighestBuildNumberSeen = root.GetChildValue("HighestBuildNumberSeen", -1);
        IsBuyer = root.GetChildValue("IsBuyer", false);
        PushScroll = root.GetChildValue("PushScroll", true);
        PushScrollDuringDragSelect = root.GetChildValue("PushScrollDuringDragSelect", false);
        
        // Files older than version 6 ignore any stored area size; a version 5 file, for example,
        // always loads the default 2.0.
        if(mVersion < 6)
        {
            PushScrollAreaSize = DefaultPushScrollAreaSize ;
        }
        else
        {
            PushScrollAreaSize = root.GetChildValue("PushScrollAreaSize", DefaultPushScrollAreaSize);
        }
        
        KeyScrollSpeed = root.GetChildValue("KeyScrollSpeed", DefaultKeyScrollSpeed);
        KeyScrollAcceleration = root.GetChildValue("KeyScrollAcceleration", DefaultKeyScrollAcceleration);
        MouseScrollSpeed = root.GetChildValue("MouseScrollSpeed", DefaultMouseScrollSpeed);
        MouseScrollAcceleration = root.GetChildValue("MouseScrollAcceleration", DefaultMouseScrollAcceleration);
        SkewedScroll = root.GetChildValue("SkewedScroll", false);

        // The direct field write skips the setter's quality update, and Load applies quality once
        // at the end. A file without this element gets level 4, not the sentinel.
        mShadowQuality = root.GetChildValue("ShadowQuality", DefaultShadowQuality);

        // A value that FEnum.TryParse rejects leaves the paradigm as Init set it (None). A valid
        // value goes through the setter, so Futile.OnSmallScreen follows it.
        string mobileUIParadigmString = root.GetChildValue("MobileUIParadigm", "None");
        if (!string.IsNullOrEmpty(mobileUIParadigmString))
        {
            MobileUIParadigms uiPar = MobileUIParadigms.None;
            if (FEnum.TryParse(mobileUIParadigmString, out uiPar))
            {
                MobileUIParadigm = uiPar;
            }
        }

        mResolutionWidth = root.GetChildValue("ResolutionWidth", DefaultResolutionWidth);
        mResolutionHeight = root.GetChildValue("ResolutionHeight", DefaultResolutionHeight);
        mRefreshRate = root.GetChildValue("RefreshRate", DefaultRefreshRate);

        // A file without these elements loads windowed and with an unconstrained cursor, whereas
        // Init defaults to full screen.
        mFullScreen = root.GetChildValue("FullScreen", false);
        mConstrainCursor = root.GetChildValue("ConstrainCursor", false);
        mEnableAA = root.GetChildValue("EnableAA", true);
        mEnableHDTextures = root.GetChildValue("EnableHDTextures", true);
        mEnableBloom = root.GetChildValue("EnableBloom", true);
        mEnableSSAO = root.GetChildValue("EnableSSAO", true);
        mEnableGibs = root.GetChildValue("EnableGibs", true);
        
        HasBeenAskedForRating = root.GetChildValue("HasBeenAskedForRating", DefaultHasBeenAskedForRating);
        ForceDrag = root.GetChildValue("ForceDrag", DefaultForceDrag);
        AllowZoom = root.GetChildValue("AllowZoom", DefaultAllowZoom);
        ShowTurnTimer = root.GetChildValue("ShowTurnTimer", DefaultShowTurnTimer);
        ShowRowColumnHighlight = root.GetChildValue("ShowRowColumnHighlight", DefaultShowRowColumnHighlight);
        EnableVO = root.GetChildValue("EnableVO", DefaultEnableVO);
        EnableVO = true;
        CardDetails = root.GetChildValue("CardDetails", DefaultCardDetails);
        AlwaysShowUnitStats = root.GetChildValue("AlwaysShowUnitStats", DefaultAlwaysShowUnitStats);

        PunchChestsCollected = root.GetChildValue("PunchChestsCollected", PunchChestsCollected);

        NextLocalNotifCheck = root.GetChildValue("NextLocalNotifCheck", NextLocalNotifCheck);
        NotifLaterCount = root.GetChildValue("NotifLaterCount", NotifLaterCount);
        NextQuestAnnounceFlowTime = root.GetChildValue("NextQuestAnnounceFlowTime", NextQuestAnnounceFlowTime);
        AllowLocalNotif = root.GetChildValue("AllowLocalNotif", AllowLocalNotif);

        SentFTUEIntroCompletedAF = root.GetChildValue("SentFTUEIntroCompletedAF", SentFTUEIntroCompletedAF);
        SentFTUECouncilCompletedAF = root.GetChildValue("SentFTUECouncilCompletedAF", SentFTUECouncilCompletedAF);
        SentLevel2AF = root.GetChildValue("SentLevel2AF", SentLevel2AF);
        SentLevel3AF = root.GetChildValue("SentLevel3AF", SentLevel3AF);
        SentLevel4AF = root.GetChildValue("SentLevel4AF", SentLevel4AF);
        SentLevel5AF = root.GetChildValue("SentLevel5AF", SentLevel5AF);
        SentLevel6AF = root.GetChildValue("SentLevel6AF", SentLevel6AF);

        LastKnownServer = root.GetChildValue("LastKnownServer", LastKnownServer);

        ShownDeckEditWarning = root.GetChildValue("ShownDeckEditWarning", DefaultShownDeckEditWarning);
        FlipTable = root.GetChildValue("FlipTable", DefaultFlipTable);

        GameplayHints = root.GetChildValue("GameplayHints", DefaultGameplayHints);
        
        // Replaced like ExperimentInit; ResetDynamicHintPopCounter(false) below only guards
        // against null.
        mDynamicHintPopCounter = root.GetChildDictInt("DynamicHintPopCounter", "Hint", "Count");

        // console commands
        LoadConsoleCommands(root);

        // last server
        LoadLastServers(root);
        
        // CampaignUnlockOrder
        LoadCampaignUnlockOrder(root);

        // ChallengeUnlockOrder
        LoadChallengeUnlockOrder(root);

        // ReceiptsPendingValidation
        LoadReceiptsPendingValidation(root);

        // Rewards Videos To Claim
        LoadRewardVideosToClaim(root);

        // DynamicHints to never show again
        LoadDynamicHintsNevenShowAgain(root);

        // With false, these create empty dictionaries only when the readers above produced null,
        // and leave loaded entries intact.
        ResetExperimentInit(false);
        ResetDynamicHintPopCounter(false);
        return mVersion;
    }

    /// <summary>
    /// Stored in Unity PlayerPrefs, not in the XML save, so RealSave does not include it and the
    /// PlayerPrefs.DeleteAll call in ClearAllExceptPurchases removes it.
    /// </summary>
    public void SaveGenericKey(string name, string value)
    {
        PlayerPrefs.SetString(name, value);
    }

    /// <summary>
    /// Returns defaultValue when the key has never been set.
    /// </summary>
    public string LoadGenericKey(string name, string defaultValue)
    {
        return PlayerPrefs.GetString(name, defaultValue);
    }

    // Overwrites system volumes with player volumes
    public void ForceOptions()
    {
        // Does nothing while FApp.SoundManager is null; Load and ClearAllExceptPurchases call it
        // after the volumes change.
        if (FApp.SoundManager != null)
        {
            FApp.SoundManager.MasterVolume = MasterVolume;
            FApp.SoundManager.EffectVolume = EffectVolume;
            FApp.SoundManager.MusicVolume = MusicVolume;
        }
    }

    /// <summary>
    /// Wipes PlayerPrefs and resets every setting and list through Init, then restores the install
    /// date and guid so the player keeps the same identity. Init(true, true) runs PreInit, which
    /// also rebinds the save file to the active profile.
    /// </summary>
    public void ClearAllExceptPurchases()
    {
        PlayerPrefs.DeleteAll();

        // Clear player data and settings (ie video and such):
        DateTime installDate = InstalledDateTime;
        Guid guid = PlayerGuid;
        FCoreUtil.Log(string.Format("FPlayerData.ClearAllExceptPurchases() - Cached PlayerGuid: {0}", PlayerGuid));
        // Through PreInit, Init clears the guid and install date, which is why copies of both are
        // taken just before this call.
        Init(true, true);
        FApp.UpdateDefaultQuality(false);
        ForceOptions();

        // Clear upgradable data
        FApp.ResetUpgradeableData();
        // Restored after ResetUpgradeableData and before Save, so the next written document
        // carries the original identity.
        InstalledDateTime = installDate;
        PlayerGuid = guid;
        FCoreUtil.Log(string.Format("FPlayerData.ClearAllExceptPurchases() - Restored Cached PlayerGuid: {0}", PlayerGuid));

        Save();
    }

    /// <summary>
    /// Marks a replay when all three names equal the stored ones, for example when the same
    /// campaign, level set and difficulty are chosen twice in a row; it then stores them and flags
    /// a save. ReplayingLastLevel is shared with SetLastChallengeData, so whichever of the two ran
    /// last decides its value.
    /// </summary>
    public void SetLastCampaignData(string campaignName, string levelSetName, string difficultyName)
    {
        if (LastCampaignName == campaignName
            && LastCampaignLevelSetName == levelSetName
            && LastCampaignDifficulty == difficultyName)
        {
            //This is a replay
            ReplayingLastLevel = true;
        }
        else
        {
            ReplayingLastLevel = false;
        }
        LastCampaignName = campaignName;
        LastCampaignLevelSetName = levelSetName;
        LastCampaignDifficulty = difficultyName;

        Save();
    }

    /// <summary>
    /// Same replay test as SetLastCampaignData, made against the challenge fields.
    /// </summary>
    public void SetLastChallengeData(string challengeName, string levelSetName, string difficultyName)
    {
        if (LastChallengeName  == challengeName
            && LastChallengeLevelSetName == levelSetName
            && LastChallengeDifficulty == difficultyName)
        {
            //This is a replay
            ReplayingLastLevel = true;
        }
        else
        {
            ReplayingLastLevel = false;
        }
        LastChallengeName = challengeName;
        LastChallengeLevelSetName = levelSetName;
        LastChallengeDifficulty = difficultyName;

        Save();
    }

    /// <summary>
    /// Empties the remembered campaign and challenge choices, so the next SetLastCampaignData or
    /// SetLastChallengeData call counts as a replay only if it passes empty strings.
    /// </summary>
    public void ResetUIFlow()
    {
        LastCampaignName = string.Empty;
        LastCampaignLevelSetName = string.Empty;
        LastCampaignDifficulty = string.Empty;

        LastChallengeName = string.Empty;
        LastChallengeLevelSetName = string.Empty;
        LastChallengeDifficulty = string.Empty;
    }

    /// <summary>
    /// Builds a JSON array of the keys whose value is true, in dictionary enumeration order. For
    /// example, {a: true, b: false, c: true} gives ["a","c"], and a dictionary with no true entries
    /// gives []. Each key is placed between quotes exactly as given.
    /// </summary>
    protected string BuildJSONUnlockSnippet(Dictionary<string, bool> unlockDict)
    {
        var sb = new StringBuilder();
        sb.Append("[");

        bool added = false;
        foreach (KeyValuePair<string, bool> pair in unlockDict)
        {
            if (!pair.Value)
            {
                continue;
            }
            sb.Append("\"");
            sb.Append(pair.Key);
            sb.Append("\",");
            added = true;
        }

        if (added)
        {
            // Shortening by one character drops the comma after the last key; this is skipped when
            // nothing was added so the opening bracket is kept.
            --sb.Length; //Remove last ','
        }
        sb.Append("]");

        return sb.ToString();
    }

    /// <summary>
    /// With clear set to true the counters are emptied; with false the method only makes sure the
    /// dictionary exists. Init passes true and LoadXml passes false.
    /// </summary>
    public void ResetDynamicHintPopCounter( bool clear = true )
    {
        if ( mDynamicHintPopCounter == null )
        {
            mDynamicHintPopCounter = new Dictionary<string, int>();
        }
        else if ( clear )
        {
            mDynamicHintPopCounter.Clear();
        }
    }

    /// <summary>
    /// Same rule as ResetDynamicHintPopCounter, applied to the experiment dictionary.
    /// </summary>
    public void ResetExperimentInit(bool clear = true)
    {
        if (mExperimentInit == null)
        {
            mExperimentInit = new Dictionary<string, string>();
        }
        else if (clear)
        {
            mExperimentInit.Clear();
        }
    }

    /// <summary>
    /// Fills in whichever of guid and install date is still unset and leaves existing values alone,
    /// then starts WaitToReportInstall. It runs from PreLoad on a missing or unreadable file, and
    /// from both XML readers when either identity field is empty.
    /// </summary>
    protected void HandleInstall()
    {
        if (PlayerGuid == Guid.Empty)
        {
            PlayerGuid = FCoreUtil.GenerateRandomGuid();

            FCoreUtil.Log(string.Format("FPlayerData.HandleInstall() - Generated PlayerGuid: {0}", PlayerGuid));
        }

        if (InstalledDateTime == DateTime.MinValue)
        {
            InstalledDateTime = DateTime.UtcNow;
        }

        FGameUtil.StartCoroutine(WaitToReportInstall());
    }

    /// <summary>
    /// Coroutine that yields one frame at a time while the core build number is negative, for at
    /// most 10 frames, and then keeps yielding until FApp.InitComplete becomes true.
    /// </summary>
    public IEnumerator WaitToReportInstall()
    {
        int failsafeCount = 10;
        while (FVersionInfo.CoreBuildNumber < 0 && failsafeCount > 0)
        {
            yield return null;
            --failsafeCount;
        }

        while (!FApp.InitComplete)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Maps the player to a fixed number in [0, 1], taken from the first four bytes of the guid, or
    /// of the SHA1 hash of the guid followed by the randomizer. BitConverter reads the bytes in
    /// machine byte order; on a little-endian machine the bytes 00 00 00 80 give 2147483648 /
    /// 4294967295 ≈ 0.5. The same guid and randomizer always give the same score, and changing the
    /// randomizer gives another score.
    /// </summary>
    public float GetRandomSubsetScore(byte[] randomizer = null)
    {
        byte[] baseKey = PlayerGuid.ToByteArray();
        if (randomizer != null)
        {
            baseKey = FCoreUtil.SHA1Hash(FCoreUtil.Concat(baseKey, randomizer));
        }
        UInt32 wholeNum = BitConverter.ToUInt32(baseKey, 0);
        return (float)wholeNum / (float)UInt32.MaxValue;
    }

    /// <summary>
    /// percent runs from 0 to 100. With percent 25 the player is inside when the score is below
    /// 0.25, so a score of 0.5 is outside. Percent 0 excludes everyone, and any percent above 100
    /// includes everyone.
    /// </summary>
    public bool IsInRandomSubset(float percent, byte[] randomizer = null)
    {
        if(GetRandomSubsetScore(randomizer) < 0.01f * percent)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// An unknown hint is inserted with 0 before returning, so the counter dictionary, and with it
    /// the save, grows with every name that is asked about.
    /// </summary>
    public int GetDynamicHintPopCounter(string hintName)
    {
        if (mDynamicHintPopCounter.ContainsKey(hintName))
        {
            return mDynamicHintPopCounter[hintName];
        }
        mDynamicHintPopCounter[hintName] = 0;
        return mDynamicHintPopCounter[hintName];
    }

    /// <summary>
    /// Returns whether the hint already had a counter. With createNewEntry false, a missing hint
    /// stays absent and false is returned. Otherwise the value is stored in either case, so true
    /// means an existing value was overwritten and false means a new entry was created.
    /// </summary>
    public bool SetDynamicHintPopCounter(string hintName, int value, bool createNewEntry = true)
    {
        bool hadEntry = false;

        if (mDynamicHintPopCounter.ContainsKey(hintName))
        {
            hadEntry = true;
        }
        else if ( !createNewEntry )
        {
            return false;
        }
        
        mDynamicHintPopCounter[hintName] = value;
        return hadEntry;
    }

    /// <summary>
    /// Overwrites any earlier value stored for the same experiment.
    /// </summary>
    public void SetExperimentInit(string experiment, string initValue)
    {
        mExperimentInit[experiment] = initValue;
    }

    public string GetExperimentInit( string experiment )
    {
        string value = mExperimentInit.Get(experiment);

        return value;
    }

    [System.Diagnostics.Conditional("DEBUG_PLAYER_SAVE_DATA")]
    public void PDLog(string str)
    {
        if (BlockSaves)
        {
            return;
        }

    }

    /// <summary>
    /// Moves or inserts the campaign to the front, keeping each name once with the most recent
    /// unlock first. For example, [B, A] becomes [A, B] after adding A.
    /// </summary>
    public void AddCampaignUnlock(string campaignName)
    {
        if (mCampaignUnlockOrder.Contains(campaignName))
        {
            mCampaignUnlockOrder.Remove(campaignName);
        }

        mCampaignUnlockOrder.Insert(0, campaignName);
    }

    /// <summary>
    /// Same move-to-front rule as AddCampaignUnlock, applied to challenges.
    /// </summary>
    public void AddChallengeUnlock(string challengeName)
    {
        if (mChallengeUnlockOrder.Contains(challengeName))
        {
            mChallengeUnlockOrder.Remove(challengeName);
        }

        mChallengeUnlockOrder.Insert(0, challengeName);
    }

    /// <summary>
    /// Ignores a name that is already listed, so each hint appears at most once through this path.
    /// </summary>
    public void AddDynamicHintsToNeverShowAgainList(string hintName)
    {
        if (mDynamicHintsNeverShowAgain.Contains(hintName))
        {
            return;
        }

        mDynamicHintsNeverShowAgain.Add(hintName);
    }

    /// <summary>
    /// Returns false and changes nothing when the hint is not listed.
    /// </summary>
    public bool RemoveDynamicHintsFromNeverShowAgainList(string hintName)
    {
        if (!mDynamicHintsNeverShowAgain.Contains(hintName))
        {
            return false;
        }

        mDynamicHintsNeverShowAgain.Remove(hintName);
        return true;
    }

    public void RemoveAllDynamicHintsInNeverShowAgainList()
    {
        if (mDynamicHintsNeverShowAgain != null)
        { 
            mDynamicHintsNeverShowAgain.Clear();
            mDynamicHintsNeverShowAgain = new List<string>();
        }
    }

    /// Receipt Validation
    public void AddReceiptPendingValidation(string purchaseData, string base64Receipt)
    {
        // Reports the receipt to analytics, records it and writes the save at once, waiting for
        // the write. The receipt is stored before the method returns unless RealSave declines:
        // before Load, while saves are blocked, or while another write is running, in which case
        // the save is only queued.
        FMetaManagerClient client = FApp.MetaManager;
        string analyticType = "AddPendingReceipt";
        string receipt = purchaseData;
        string base64 = base64Receipt;
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(client, analyticType, null, null, null, null, null, base64, null, null, null, null, receipt, null, null);
        mReceiptsPendingValidation.Add(new Tuple<string, string>(purchaseData, base64Receipt));
        RealSave(null, true);

        FCoreUtil.Log(string.Format("DEBUG_IAP: AddedReceiptPendingValidation() - {0} Total", mReceiptsPendingValidation.Count));
    }

    /// <summary>
    /// Drops every pending entry whose base64 receipt matches, then saves and waits in the same way
    /// as AddReceiptPendingValidation. A receipt that is not pending removes nothing, but the save
    /// still runs.
    /// </summary>
    public void RemoveReceiptPendingValidation(string base64Receipt)
    {
        FCoreUtil.Log(string.Format("DEBUG_IAP: RemovedReceiptPendingValidation() - {0} BEGIN Total", mReceiptsPendingValidation.Count));
        foreach (Tuple<string, string> x in mReceiptsPendingValidation)
        {
            FMetaManagerClient client = FApp.MetaManager;
            string analyticType = "RemovePendingReceipt";
            string receipt = x.Item1;
            string base64 = x.Item2;
            AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIAPFlow(client, analyticType, null, null, null, null, null, base64, null, null, null, null, receipt, null, null);
        }

        mReceiptsPendingValidation.RemoveAll(x => x.Item2 == base64Receipt);
        RealSave(null, true);
        FCoreUtil.Log(string.Format("DEBUG_IAP: RemovedReceiptPendingValidation() - {0} END Total", mReceiptsPendingValidation.Count));
    }

    // Reward Videos Claim
    public void AddRewardVideoToClaim(string placementName)
    {
        // A null or empty name is not added, but the save still runs. Duplicates are kept, so the
        // same placement can be queued twice.
        if (!string.IsNullOrEmpty(placementName))
        {
            mRewardVideosToClaim.Add(placementName);
        }
        RealSave(null, true);
    }

    /// <summary>
    /// List.Remove drops only the first matching entry, so a placement queued twice stays queued
    /// once.
    /// </summary>
    public void RemoveRewardVideoToClaim(string placementName)
    {
        if (!string.IsNullOrEmpty(placementName))
        {
            mRewardVideosToClaim.Remove(placementName);
        }
        RealSave(null, true);
    }

    /// <summary>
    /// Returns the oldest queued placement, or null when the queue is empty.
    /// </summary>
    public string GetNextRewardVideoToClaim()
    {
        if (mRewardVideosToClaim != null && mRewardVideosToClaim.Count > 0 )
        {
            return mRewardVideosToClaim[0];
        }
        return null;
    }

    public bool HasRewardVideoToClaim()
    {
        bool hasReward = mRewardVideosToClaim != null && mRewardVideosToClaim.Count > 0;
        return hasReward;
    }

    /// Load & Save to XML
    protected void SaveDynamicHintsNeverShowAgain(XmlElement root)
    {
        // Each list is written as a container element with one child per entry, the value held in
        // a Name attribute; the matching Load methods read the entries back in document order.
        XmlElement dyHints = root.AddChild("DynamicHintsNeverShowAgain");
        for ( int i = 0; i < mDynamicHintsNeverShowAgain.Count; ++ i )
        {
            dyHints.AddChild("DynamicHints", null, "Name", mDynamicHintsNeverShowAgain[i]);
        }
    }

    /// <summary>
    /// Writes the list in its current order, most recent unlock first, so loading restores the same
    /// order.
    /// </summary>
    protected void SaveCampaignUnlockOrder(XmlElement root)
    {

        XmlElement campaignUnlockOrder = root.AddChild("CampaignUnlockOrder");
        for (int i = 0; i < mCampaignUnlockOrder.Count; ++i)
        {
            campaignUnlockOrder.AddChild("CampaignName", null, "Name", mCampaignUnlockOrder[i]);
        }
    }

    protected void SaveChallengeUnlockOrder(XmlElement root)
    {
        XmlElement challengeUnlockOrder = root.AddChild("ChallengeUnlockOrder");
        for (int i = 0; i < mChallengeUnlockOrder.Count; ++i)
        {
            challengeUnlockOrder.AddChild("ChallengeName", null, "Name", mChallengeUnlockOrder[i]);
        }
    }

    /// <summary>
    /// Both strings go into attributes of one Receipt element; LoadReceiptsPendingValidation skips
    /// any element that lacks either attribute.
    /// </summary>
    protected void SaveReceiptsPendingValidation(XmlElement root)
    {
        XmlElement receiptsPendingValidation = root.AddChild("ReceiptsPendingValidation");
        for (int i = 0; i < mReceiptsPendingValidation.Count; ++i)
        {
            receiptsPendingValidation.AddChild("Receipt", (string)null,
                                               "PurchaseData", mReceiptsPendingValidation[i].Item1,
                                               "Base64Receipt", mReceiptsPendingValidation[i].Item2);
        }
    }

    /// <summary>
    /// The order of the children is the claim order; GetNextRewardVideoToClaim returns the first
    /// entry after loading.
    /// </summary>
    protected void SaveRewardVideosToClaim(XmlElement root)
    {
        XmlElement rewardVideosToClaim = root.AddChild("RewardVideosToClaim");
        for (int i = 0; i < mRewardVideosToClaim.Count; ++i)
        {
            rewardVideosToClaim.AddChild("RewardVideo", null, "PlacementName", mRewardVideosToClaim[i]);
        }
    }

    protected void LoadDynamicHintsNevenShowAgain(XmlElement root)
    {
        // Get DynamicHint trigger never show again list
        XmlElement dyHints = root.GetChild("DynamicHintsNeverShowAgain");
        // A missing container leaves the list unchanged. Non-element nodes, such as comments or
        // whitespace, and entries without a Name attribute are skipped. Entries are appended
        // without the duplicate check that AddDynamicHintsToNeverShowAgainList applies.
        if (dyHints == null)
        {
            return;
        }

        foreach (XmlNode item in dyHints.ChildNodes)
        {
            if (item.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement reciept = item as XmlElement;
            string hintName = reciept.GetAttrib("Name");
            if (hintName == null)
            {
                continue;
            }

            mDynamicHintsNeverShowAgain.Add(hintName);
        }
    }

    /// <summary>
    /// Same reading pattern as the other list loaders; appending in document order keeps the
    /// most-recent-first order that SaveCampaignUnlockOrder wrote.
    /// </summary>
    protected void LoadCampaignUnlockOrder(XmlElement root)
    {
        // Campaign Unlock order
        XmlElement campaignUnlockOrder = root.GetChild("CampaignUnlockOrder");
        if (campaignUnlockOrder == null)
        {
            return;
        }

        foreach (XmlNode item in campaignUnlockOrder.ChildNodes)
        {
            if (item.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement campaignNameElement = item as XmlElement;
            string campaignName = campaignNameElement.GetAttrib("Name");
            if (campaignName == null)
            {
                continue;
            }

            mCampaignUnlockOrder.Add(campaignName);
        }
    }

    /// <summary>
    /// Mirrors LoadCampaignUnlockOrder for challenges, appending names in document order.
    /// </summary>
    protected void LoadChallengeUnlockOrder(XmlElement root)
    {
        XmlElement challengeUnlockOrder = root.GetChild("ChallengeUnlockOrder");
        if (challengeUnlockOrder == null)
        {
            return;
        }

        foreach (XmlNode item in challengeUnlockOrder.ChildNodes)
        {
            if (item.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement challengeNameElement = item as XmlElement;
            string challengeName = challengeNameElement.GetAttrib("Name");
            if (challengeName == null)
            {
                continue;
            }

            mChallengeUnlockOrder.Add(challengeName);
        }
    }

    /// <summary>
    /// Appends only the pairs that have both attributes; a Receipt element missing either one is
    /// skipped.
    /// </summary>
    protected void LoadReceiptsPendingValidation(XmlElement root)
    {
        // Receipt Validation
        XmlElement receiptsPendingValidation = root.GetChild("ReceiptsPendingValidation");
        if (receiptsPendingValidation == null)
        {
            return;
        }

        foreach (XmlNode item in receiptsPendingValidation.ChildNodes)
        {
            if (item.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement reciept = item as XmlElement;
            string purchaseData = reciept.GetAttrib("PurchaseData");
            if (purchaseData == null)
            {
                continue;
            }
            string base64Reciept = reciept.GetAttrib("Base64Receipt");
            if (base64Reciept == null)
            {
                continue;
            }

            mReceiptsPendingValidation.Add(new Tuple<string, string>(purchaseData, base64Reciept));
        }
    }

    /// <summary>
    /// Appends placement names in document order, so the first saved entry is again the next one to
    /// claim.
    /// </summary>
    protected void LoadRewardVideosToClaim(XmlElement root)
    {
        XmlElement rewardVideosToClaim = root.GetChild("RewardVideosToClaim");
        if (rewardVideosToClaim == null)
        {
            return;
        }

        foreach (XmlNode item in rewardVideosToClaim.ChildNodes)
        {
            if (item.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement rewardVideoNameElement = item as XmlElement;
            string rewardVideoName = rewardVideoNameElement.GetAttrib("PlacementName");
            if (rewardVideoName == null)
            {
                continue;
            }

            mRewardVideosToClaim.Add(rewardVideoName);
        }
    }


    /// <summary>
    /// Skips a command identical to the last one recorded, then keeps at most 25 by dropping the
    /// oldest. For example, with 25 entries stored, a new command makes 26 and index 0 is removed.
    /// A repeat of an older command that is not the last one is still added.
    /// </summary>
    public void AddConsoleCommand(string command)
    {
        if (mConsoleCommands.Count > 0 && mConsoleCommands[mConsoleCommands.Count - 1] == command)
        {
            return;
        }

        mConsoleCommands.Add(command);
        if (mConsoleCommands.Count > cConsoleCommandLimit)
        {
            mConsoleCommands.RemoveAt(0);
        }
    }

    protected void SaveConsoleCommands(XmlElement root)
    {
        XmlElement consoleCommands = root.AddChild("ConsoleCommands");
        for (int i = 0; i < mConsoleCommands.Count; ++i)
        {
            consoleCommands.AddChild("Command", null, "Name", mConsoleCommands[i]);
        }
    }

    /// <summary>
    /// Loading does not apply cConsoleCommandLimit; only AddConsoleCommand trims, and it removes
    /// one entry per call.
    /// </summary>
    protected void LoadConsoleCommands(XmlElement root)
    {
        XmlElement commands = root.GetChild("ConsoleCommands");
        if (commands == null)
        {
            return;
        }

        foreach (XmlNode item in commands.ChildNodes)
        {
            if (item.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement commandElement = item as XmlElement;
            string command = commandElement.GetAttrib("Name");
            if (command == null)
            {
                continue;
            }

            mConsoleCommands.Add(command);
        }
    }

    /// <summary>
    /// Example: with [E, D, C, B, A] stored, adding F removes A and gives [F, E, D, C, B].
    /// </summary>
    public void AddKnownServer(string server)
    {
        // The Count > 0 test keeps the loop from removing from an empty list when the limit is
        // zero or less.
        while (mLastConnectedServers.Count >= cLastServerLimit && mLastConnectedServers.Count > 0)
        {
            mLastConnectedServers.RemoveAt(mLastConnectedServers.Count - 1);
        }
        mLastConnectedServers.Insert(0, server);
    }

    protected void SaveLastServers(XmlElement root)
    {
        XmlElement issuedCommands = root.AddChild("LastConnectedServers");
        for (int i = 0; i < mLastConnectedServers.Count; ++i)
        {
            issuedCommands.AddChild("Server", null, "Name", mLastConnectedServers[i]);
        }
    }

    protected void LoadLastServers(XmlElement root)
    {
        XmlElement servers = root.GetChild("LastConnectedServers");
        if (servers == null)
        {
            return;
        }

        foreach (XmlNode item in servers.ChildNodes)
        {
            if (item.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement serverElement = item as XmlElement;
            string commandString = serverElement.GetAttrib("Name");
            if (commandString == null)
            {
                continue;
            }

            mLastConnectedServers.Add(commandString);
        }
    }

    /// <summary>
    /// With apply true the change goes through FApp.UpdateVideoMode at once; with false it is only
    /// recorded until the video mode is applied later.
    /// </summary>
    public void SetFullScreen(bool fs, bool apply)
    {
        mFullScreen = fs;
        if (apply)
        {
            FApp.UpdateVideoMode(true);
        }
    }

    /// <summary>
    /// Same apply rule as SetFullScreen.
    /// </summary>
    public void SetConstrainCursor(bool v, bool apply)
    {
        mConstrainCursor = v;
        if (apply)
        {
            FApp.UpdateVideoMode(true);
        }
    }

    /// <summary>
    /// Stores all four values together, with the same apply rule as SetFullScreen.
    /// </summary>
    public void SetResolution(int width, int height, int refreshRate, bool fullScreen, bool apply)
    {
        mResolutionWidth = width;
        mResolutionHeight = height;
        mRefreshRate = refreshRate;
        mFullScreen = fullScreen;

        if(apply)
        {
            FApp.UpdateVideoMode(true);
        }
    }

    /// <summary>
    /// Copies the screen's current mode into the stored fields; Load does this whenever
    /// ForceResFromSettings is off.
    /// </summary>
    public void UpdateResolutionFromCurrent()
    {
        mResolutionWidth = Screen.width;
        mResolutionHeight = Screen.height;
        mRefreshRate = Screen.currentResolution.refreshRate;
        mFullScreen = Screen.fullScreen;
    }

    /// <summary>
    /// Returns true as soon as any of full screen, width, height or refresh rate differs from the
    /// stored value, checked in that order.
    /// </summary>
    public bool DoesDesiredVideoModeDiffer()
    {
        if (Screen.fullScreen != FullScreen)
        {
            return true;
        }
        if (Screen.width != ResolutionWidth)
        {
            return true;
        }
        if (Screen.height != ResolutionHeight)
        {
            return true;
        }
        if (Screen.currentResolution.refreshRate != RefreshRate)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// With apply true, FApp.UpdateQualitySettings runs at once; with false the value is only
    /// stored. The other quality setters below follow the same rule.
    /// </summary>
    public void SetEnableAA(bool aa, bool apply = false)
    {
        mEnableAA = aa;
        if (apply)
        {
            FApp.UpdateQualitySettings();
        }
    }

    public void SetEnableHDTextures(bool hdTextures, bool apply = false)
    {
        mEnableHDTextures = hdTextures;
        if (apply)
        {
            FApp.UpdateQualitySettings();
        }
    }

    public void SetEnableBloom(bool bloom, bool apply)
    {
        mEnableBloom = bloom;
        if (apply)
        {
            FApp.UpdateQualitySettings();
        }
    }

    /// <summary>
    /// Writes the field, not the ShadowQuality property, so the quality update happens only when
    /// apply is true.
    /// </summary>
    public void SetShadowQuality(int quality, bool apply = false)
    {
        mShadowQuality = quality;
        if (apply)
        {
            FApp.UpdateQualitySettings();
        }
    }

    public void SetEnableSSAO(bool ssao, bool apply)
    {
        mEnableSSAO = ssao;
        if (apply)
        {
            FApp.UpdateQualitySettings();
        }
    }

    /// <summary>
    /// Returns the string form of GetPlayerGuid, so under Steam it is the Steam-derived guid rather
    /// than PlayerGuid.
    /// </summary>
    public string GetUniqueIdentifier()
    {
        Guid iOSGuid = GetPlayerGuid();
        string iOSGuidString = iOSGuid.ToString();
        return iOSGuidString;
    }

    /// <summary>
    /// Creates a guid if none exists yet. With Steam enabled it returns a guid whose first eight
    /// bytes come from PlayerGuid and whose last eight come from the Steam id; this is computed
    /// once and then reused from mSteamPlayerGuid.
    /// </summary>
    public Guid GetPlayerGuid()
    {
        if (PlayerGuid == Guid.Empty)
        {
            PlayerGuid = FCoreUtil.GenerateRandomGuid();

            FCoreUtil.Log("FPlayerData.GetPlayerGuid() - Generated PlayerGuid: {0}", PlayerGuid);
        }

        if (FConfig.UseSteam)
        {
            if (mSteamPlayerGuid == null)
            {
                // Derive from Player Guid
                UInt64 steamId = FApp.SteamManager.SteamClient.SteamId;
                byte[] guidBytes = PlayerGuid.ToByteArray();
                byte[] steamBytes = BitConverter.GetBytes(steamId);
                // Bytes 8 to 15 of the guid are overwritten by the Steam id in machine byte order,
                // so the result changes with the Steam account even when PlayerGuid stays the
                // same.
                System.Array.Copy(steamBytes, 0, guidBytes, 8, 8);
                mSteamPlayerGuid = new Guid(guidBytes);
            }
            return mSteamPlayerGuid.Value;
        }
        else
        {
            return PlayerGuid;
        }
    }

    /// Steam
    private Guid? mSteamPlayerGuid = null;


}
