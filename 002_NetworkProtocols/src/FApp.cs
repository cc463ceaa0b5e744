using UnityEngine;
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using TangoMeta;
using TangoMeta.Messages;
using TangoSim;
using BXPCoreUtil;
using SimpleJSON;
using NetworkProtocols;
using System.Text;
using System.Xml;
using UTNotifications;
using System.Linq;
using Assets.Scripts.Social;
using Assets.Scripts;
using RobotAnalyticsUnitySDK;

#if UNITY_EDITOR_OSX || UNITY_STANDALONE_OSX
	using UnityEditor;
	using System.Runtime.InteropServices;
#endif

public class FApp
{
	protected static FApp mInstance = null;
	protected System.IO.StreamWriter mLogFile;

	protected static bool		mNeedsBootstrap = true;
	protected static bool		mInitComplete = false;
	protected static bool		mPreInitCommandComplete = false;
	protected static bool		mFirstDidBecomeActiveCall = true;

	public static FMultiDictionary<string, string> CommandLineParameters;
	public static GameObject UnityEventSystemObject = null;
	public static UnityEngine.EventSystems.EventSystem UnityEventSystem = null;

	protected static bool		mInEditor = false;

	// Dirty hack until we fix the time issues
	protected static TimeSpan	mTimeOffset = new TimeSpan();
	public const float			cTimeMultitaskedOutForProgressRefresh = 60.0f;
	public const float			cTimeMultitaskedOutForPendingReceipts = 30.0f;
	public const float			cTimeMultitaskedOutForStatSession = 5 * 60.0f;


	protected static float		mLastStartupYieldTime = 0.0f;
	protected static float		mInitPercentage = 0;

	public static System.Diagnostics.Stopwatch TimeSinceStartup = System.Diagnostics.Stopwatch.StartNew();

	protected static bool		mIsStartingGame;
	protected static bool		mIsRestartingGame;
	protected static bool		mIsQuittingGame;
	private static float		mQuitGameDebounce = 0.0f;

	public static FVisWorld		InducedLeak = null;

	public const float			cSixteenByNine = 1.7777778f;
	public const int			cResolutionCountdownTime = 15;
	public static Vector2		cIPhoneXNotchSize = new Vector2(86.0f, 602.0f);
	public static float			cIPhoneXCornerOffset = 80.0f;

	static FApp() {
		FCoreUtil.LogHandler = (string msg) => { };
		FCoreUtil.LogWarningHandler = (string msg) => { };
		FCoreUtil.LogErrorHandler = (string msg) => { };
		FCoreUtil.LogFileHandler = (string msg) => { };
		FCoreUtil.LogFileWarningHandler = (string msg) => { };
		FCoreUtil.LogFileErrorHandler = (string msg) => { };

		FSim.LogHandler = (string msg) => { };
		FSim.LogWarningHandler = (string msg) => { };
		FSim.LogErrorHandler = (string msg) => { };
		FSim.LogFileHandler = (string msg) => { };
		FSim.LogFileWarningHandler = (string msg) => { };
		FSim.LogFileErrorHandler = (string msg) => { };
		FSim.LogAIHandler = (string msg) => { };

		FSim.AssetLoadHandler = GetSimAssetStream;
		FSim.ProtoUnitClientInfoLoader = FClientInfoHelpers.LoadSimProtoUnitClientInfo;
		FSim.SpellClientInfoLoader = FClientInfoHelpers.LoadSimSpellClientInfo;

		LastStatsGameType = default(eStatsGameType);

		RobotAnalyticsClientEvent.GetAppDateTime = GetUtcNow;

		IronSourceRewardedVideoAvailable = false;
		IronSourceClaimingReward = false;

		SetupAssemblyInfo();
	}

	public static FApp Instance {
		get {
			if (mInstance == null) {
				Init();
			}
			return mInstance;
		}
	}

	
	protected static FSimWorld					SimWorld { get; set; }
	public static FVisWorld						VisWorld { get; set; }
	public static FPageVisWorld					PageVisWorld {
		get {
			return VisWorld != null ? VisWorld.PageVisWorld : null;
		}
	}
	public static FHUD							HUD { get; set; }
	public static FSoundManager					SoundManager	{ get; set; }
	public static FObjectManager				ObjectManager	{ get; set; }
	public static FUnityObjectTracker			UnityObjectTracker	{ get; set; }
	public static FResourceManager				ResourceManager {get;set;}
	public static FPrizeCrateManager			PrizeCrateManager {get;set;}
	public static FNameGenerator				NameGenerator {get;set;}
	public static FKeymapper					Keymapper {get;set;}
	public static FLazyPrefabPool				PrefabPool {get;set;}
	public static FVisLootTableManager			VisLootTableManager { get; protected set; }
	public static FGibLootTableManager			GibLootTableManager { get; protected set; }

	public static bool NeedsBootstrap {
		get {
			return mNeedsBootstrap;
		}
		set {
			mNeedsBootstrap = value;
		}
	}
	public static AudioListener					Listener { get; set; }
	
	public static string UserConfigFilename {
		get {
			return FUtil.PersistentDataPath + "/UserConfig.txt";
		}
	}
	public static string UserCommandsFilename {
		get {
			return FUtil.PersistentDataPath + "/UserCommands.txt";
		}
	}

	
	public static FGameStartData				LastGameStartData { get; set; }
	public static eStatsGameType				LastStatsGameType { get; set; }
	public static GameTypes						LastGameType { get; set; }
	public static GameModes						LastGameMode { get; set; }
	public static bool?							LastGameWon { get; set; }
	public static FPlayerData					PlayerData { get; set; }
	public static FPlayerMeta					PlayerMeta { get; set; }
	public static FSteamManager					SteamManager { get; set; }
	public static FAuthManager					AuthManager { get; set; }
	public static FMetaConnection				MetaConnection { get; set; }
	public static FMetaManagerClient			MetaManager { get; set; }
	public static FServerGameManager			ServerGameManager { get; set; }
	public static FRouterManager				RouterManager { get; set; }
	public static FGuildManager					GuildManager { get; set; }
	public static FSocialManager				SocialManager { get; set; }
	public static FToastManager					ToastManager { get; set; }
	public static FSeasonManager				SeasonManager { get; set; }
	public static FChatManager					ChatManager { get; set; }
	public static FLeaderboardManager			LeaderboardManager { get; set; }
	public static bool							QueueShowRequests { get; set; }

	public static DateTime						TimeUserMultitaskedOut { get; set; }
	public static bool							InitComplete { get { return mInitComplete; } }
	public static bool							InEditor { get { return mInEditor; } set { mInEditor = value; } }
	public static bool							IsAbandoningQuest { get; set; }

	// Ad monetization
	public static bool							IronSourceRewardedVideoAvailable { get; set; }
	public static bool							IronSourceClaimingReward { get; set; }

	// Events
	protected static event System.Action		mClearDataEvent;

	public static event System.Action			QuitGameCompleteEvent;

	public static RobotAnalyticsClient			AnalyticsClient { get; private set; }

	#region Game Speed
	/// <summary>
	/// Does not take into account client/server time zone differences
	/// </summary>
	public static DateTime UtcNow {
		get {
			return (DateTime.UtcNow.ToUniversalTime() - mTimeOffset).ToUniversalTime();
		}
		set {
			mTimeOffset = DateTime.UtcNow.ToUniversalTime() - value.ToUniversalTime();
		}
	}

	public static DateTime GetUtcNow() {
		return UtcNow;
	}

	public static DateTime Now {
		get {
			return System.DateTime.Now;
		}
	}

	public static int HackGetLocalTimeZone {
		get {
			DateTime localNow = System.DateTime.Now;
			DateTime utcNow = System.DateTime.UtcNow;

			TimeSpan utcOffset = localNow - utcNow;
			int timeZone = 0;
			double totalHours = utcOffset.TotalHours;
			if(totalHours > 0) {
				timeZone = (int)Math.Floor(totalHours);
			} else {
				timeZone = (int)Math.Ceiling(totalHours);
			}
			return timeZone;
		}
	}
	#endregion

	#region Initialization
	public static float InitPercentage { get { return mInitPercentage; } }

	public static bool IsStartingGame {
		get { return mIsStartingGame; }
		set { mIsStartingGame = value; }
	}

	public static bool IsRestartingGame {
		get { return mIsRestartingGame; }
		set { mIsRestartingGame = value; }
	}

	public static bool IsQuittingGame {
		get { return mIsQuittingGame; }
	}

	public static void StartupTiming(string str) {
	}

	[System.Diagnostics.Conditional("DEBUG_STARTUP_TIMING")]
	public static void DebugStartupTiming(string str) {
	}



	// Catches last chance unhandled exceptions
	static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args) {
		Exception e = (Exception)args.ExceptionObject;

		if (FConfig.FinalCrashDialog) {
			WriteCrashReport (e.Message, e.StackTrace, FCoreUtil.SafeToString (e.InnerException), e.InnerException != null ? FCoreUtil.SafeToString(e.InnerException.StackTrace) : string.Empty);
			FAssert.ShowExceptionDialog (e.ToString (), e.StackTrace);
		}
	}

	public static void WriteCrashReport(string message, string trace, string innerException, string innerExceptionTrace) {
		FileStream fs = new FileStream(GetCrashReportFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
		StreamWriter writer = new StreamWriter(fs);
		writer.WriteLine("Crash in Version: " + FVersionInfo.GetVersionString());
		writer.WriteLine("Exception: " + message);
		writer.WriteLine("Stack:\n" + trace);
		if(!string.IsNullOrEmpty(innerException)) {
			writer.WriteLine("\n\nInner Exception: " + innerException);
			writer.WriteLine("Inner Exception Stack:\n" + innerExceptionTrace);
		}
		writer.Close();
	}

	public static string GetCrashReportFileName() {
		return FUtil.PersistentDataPath + "/CrashReport.txt";
	}

	// These are assemblies that will be loading properly using a "short name"
	// such that the version number won't be needed
	protected static Dictionary<string, Assembly> mVersionTolerantAssemblies = new Dictionary<string, Assembly>();

	protected static Assembly GetLoadedAssemblyByShortName(string shortName)
	{
		Assembly[] a = AppDomain.CurrentDomain.GetAssemblies();
		
		foreach(Assembly i in a) {
			if (i.GetName().Name == shortName) {
				return i;
			}
		}
		
		return null;
	}

	protected static void AddVersionTolerantAssembly(string shortName)
	{
		Assembly assembly = GetLoadedAssemblyByShortName(shortName);
		if (assembly == null) {
			return;
		}
		
		mVersionTolerantAssemblies[shortName] = assembly;
	}

	protected static void SetupAssemblyInfo()
	{
		AddVersionTolerantAssembly("BXPCoreUtil");
		AddVersionTolerantAssembly("TangoSim");
		
		AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver;
	}
	
	protected static Assembly AssemblyResolver(object sender, ResolveEventArgs args)
	{
		AssemblyName assemblyName = new AssemblyName(args.Name);
		string shortName = assemblyName.Name;
		
		Assembly getAssembly = mVersionTolerantAssemblies.Get(shortName);
		
		return getAssembly;
	}
	
	public static bool IsOnPC()
	{
		return false;
	}
	
	protected static void LogAssetBundleEvent(string clientActionName, int? phase = null, bool? isBackground = null, long? phaseBytes = null, double? elapsedSec = null, long? bytesDownloaded = null, double? transferRate = null, string bundleName = null, string bundleSha1String = null, long? bundleBytes = null, float? phasePercentComplete = null, string requestURL = null, int? requestResponseCode = null, string requestErrorMessage = null)
	{
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientAssetBundleEvent(MetaManager, clientActionName, phase, isBackground, phaseBytes, elapsedSec, bytesDownloaded, transferRate, bundleName, bundleSha1String, bundleBytes, phasePercentComplete, requestURL, requestResponseCode, requestErrorMessage);
	}

	protected static void RewardedVideoAdOpenedEvent() {

		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIronSource(MetaManager, "VideoAdOpened", null, null, null, null, null, null);
	}

	protected static void RewardedVideoAdClosedEvent() {


		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIronSource(MetaManager, "VideoAdClosed", null, null, null, null, null, null);

		if(HUD.PageIronSourceVideoBackground.OnStage) {
			HUD.PopPage(HUD.PageIronSourceVideoBackground);
		}
	}

	protected static void RewardedVideoAvailabilityChangedEvent(bool available) {
		IronSourceRewardedVideoAvailable = available;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIronSource(MetaManager, "VideoAvailabilityChanged", available, null, null, null, null, null);
	}

	protected static void RewardedVideoAdStartedEvent() {
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIronSource(MetaManager, "VideoAdStarted", null, null, null, null, null, null);
	}

	protected static void RewardedVideoAdEndedEvent() {
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIronSource(MetaManager, "VideoAdEnded", null, null, null, null, null, null);
	}

	protected static void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
	{
		string placementName = placement.getPlacementName();
		string rewardName = placement.getRewardName();
		int rewardAmount = placement.getRewardAmount();
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIronSource(MetaManager, "VideoAdRewarded", null, placementName, rewardName, rewardAmount, null, null);
		if(PlayerData != null) {
			PlayerData.AddRewardVideoToClaim(placementName);
		}
	}

	protected static void RewardedVideoAdShowFailedEvent(IronSourceError error)
	{
		int code = error.getCode();
		int errorCode = error.getErrorCode();
		string errorDescription = error.getDescription();
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientIronSource(MetaManager, "VideoAdShowFailed", null, null, null, null, errorCode, errorDescription);

		if(HUD.PageIronSourceVideoBackground.OnStage) {
			HUD.PopPage(HUD.PageIronSourceVideoBackground);
		}
	}



	public static void OnSendRegistrationIDEvent(string _devicePushProviderName, string _devicePushRegistrationID){
		if(_devicePushProviderName == "APNS") {
			if(Application.identifier == "com.taldenex.heroacademy2") {
				_devicePushProviderName = "APNSP";
			} else if(Application.identifier == "com.dordelin.enterprise.tango") {
				_devicePushProviderName = "APNSE";
			}
		}
		MetaManager.CallSetPushNotificationData(_devicePushProviderName, _devicePushRegistrationID, null);
	}

	public static void OnNotificationClickedEvent(ReceivedNotification notification){
	}

	public static void OnNotificationsReceivedEvent(IList<ReceivedNotification> receivedNotifications){
	}


	public static IEnumerator Init()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		if (mInstance is FApp) {
			yield break;
		}



		FLog.AddUpdateLogHandler(UpdateLogHandler, false);
		FUnityServices.Init();


		
		FPluginRelay.Init();



		// Download Manager has to run even after a version compatibility iss
		FDownloadManager.Init();



		// Allows scripts to deal with certain non-script callbacks
		// like enter and leave background
		FAssertHandler.Init();

		FAssert.SendReportEvent += SendAssertExceptionReport;

		
		// Catch unhandled execptions
		AppDomain.CurrentDomain.UnhandledException += GlobalExceptionHandler;



		FDelayedDestroyQueue.Init();
		
		
		FSim.LoadVersion();


		/// Creates the low level sim system
		FSim.Init();
		
		FVersionInfo.Init();

		
		
		/// The System.GameConfig settings
		FConfigSystem.AddClass(typeof(FConfig));

		if (CheckStartupYield ()) { yield return null; }
		
		FPhysicsLayers.Init ();

		AddNodeConstructorInfo();
			
		FBucketer.Init("Data/Buckets");
		
		mInstance = new FApp();
		
		ParseConfigs();
		
		FConsole.Init();
	
		FConsoleCore.Output("Data folder: " + FUtil.PersistentDataPath);

		FUtil.SetupForceAspect(1.1904763f, 2);

		if (CheckStartupYield()) { yield return null; }

		FUserOptions.Init();

		FProfileManager.Init();
		
		PlayerData = new FPlayerData();
		PlayerData.PreLoad();
		
		GameObject afObject = new GameObject("AppsFlyerTrackerCallbacks");
		UnityEngine.Object.DontDestroyOnLoad(afObject);
		afObject.AddComponent<AppsFlyerTrackerCallbacks>();

		InitializeMetaConnection();

		
		mInitPercentage = 10;
		
		
		if(FConfig.LogFileOn) {
			FLog.Init("Tango.txt", 3);
			FLog.FinalLog("//===================================");
			FLog.FinalLog("//  " + System.DateTime.Now);
			FLog.FinalLog("//  Version: " + FVersionInfo.GetVersionString());
			FLog.FinalLog("//  SName: " + FConfig.MetaServerName);
			FLog.FinalLog("//===================================");
		}
		
		StartupTiming("PostLog");
		
		FLog.FinalLog("Device model: " + SystemInfo.deviceModel);
		FLog.FinalLog("Graphics device name: " + SystemInfo.graphicsDeviceName);
		FLog.FinalLog("OS version: " + SystemInfo.operatingSystem);
		FLog.FinalLog("System Memory: " + SystemInfo.systemMemorySize);
		int qualityLevel = QualitySettings.GetQualityLevel();
		
		FPerformanceManager.SafetyUpadeMipLevel();

		Application.logMessageReceived += (string logString, string stackTrace, LogType type) => {
			if(type == LogType.Error || type == LogType.Assert || type == LogType.Exception) {
				if(string.IsNullOrEmpty(stackTrace)) {
					System.Diagnostics.StackTrace stack = new System.Diagnostics.StackTrace();
					stackTrace = stack.ToString();
				}
				
				if(type == LogType.Exception) {
					WriteCrashReport(logString, stackTrace, null, null);
					if(FConfig.FinalCrashDialog) {
						FAssert.ShowExceptionDialog(logString, stackTrace);
					}
					UnityEngine.Application.Quit();
				}
			}
		};

		if (CheckStartupYield ()) { yield return null; }

		SteamManager = new FSteamManager();
		SteamManager.Init();
		
		int targetFPS = 60;
		targetFPS = 30;
		
		FNode.RootMotionEnabled = FConfigCore.RootMotion;
		Application.targetFrameRate = targetFPS;
		
		Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen, targetFPS);
		
		FPerformanceManager.TargetFrameRate = targetFPS;
		FPerformanceManager.InitialResolutionHeight = Screen.height;
		FPerformanceManager.InitialResolutionWidth = Screen.width;

		if (CheckStartupYield ()) { yield return null; }
		

		string locale = "";
		if (!string.IsNullOrEmpty(FConfig.ForceLocale)) {
			locale = FConfig.ForceLocale;
		} else {
			locale = FLoc.SystemLocale;
		}

		string language = "";
		if (!string.IsNullOrEmpty(FConfig.ForceLanguage)) {
			language = FConfig.ForceLanguage;
		} else if (PlayerData != null && !string.IsNullOrEmpty(PlayerData.UserSelectedLanguage) && PlayerData.UserSelectedLanguage != "default") {
			language = PlayerData.UserSelectedLanguage;
		} else {
			language = FLoc.SystemLanguage;
		}
		
		FLoc.AddStringTable("StringTable");
		
		if(FSimConfig.LoadPhase02) {
			FLoc.AddStringTable("StringTablePhase02");
		}

		FLoc.SetLocaleAndLanguage(locale, language);
		
		StartupTiming("PostLoc");

		FTipManager.Init();

		FMeta.PreLoadData();
		

		// Robot Analytics
		uint major = (uint)(FSim.MajorVersionNumber > 0 ? FSim.MajorVersionNumber : 0);
		uint minor = (uint)(FSim.MinorVersionNumber > 0 ? FSim.MinorVersionNumber : 0);
		uint build = (uint)(FSim.CoreBuildNumber > 0 ? FSim.CoreBuildNumber : 0);

		// also can pass in logAnalytics, which adds to queue but does not explicitly send it.
		RobotAnalyticsBuildInfo rbi = new RobotAnalyticsBuildInfo(major, minor, build, 0);
		
		OperationMode defaultOpMode = OperationMode.Sandbox;
		#if !UNITY_EDITOR
		{
			defaultOpMode = OperationMode.Production;
		}
		#endif
		
		FPlayerMeta.OnFTUEIntroCompleted = ClientOnFTUEIntroCompleted;
		FPlayerMeta.OnLevel2 = ClientOnLevel2;
		FPlayerMeta.OnLevel3 = ClientOnLevel3;
		FPlayerMeta.OnLevel4 = ClientOnLevel4;
		FPlayerMeta.OnLevel5 = ClientOnLevel5;
		FPlayerMeta.OnLevel6 = ClientOnLevel6;
		
		FPlayerMeta.CampaignUnlockedDelegate = PlayerData.AddCampaignUnlock;
		FPlayerMeta.ChallengeUnlockedDelegate = PlayerData.AddChallengeUnlock;

		// Experimentally allow the server mode to be overridden
		OperationMode opMode = defaultOpMode;
		if (!FEnum.TryParse<OperationMode>(FConfig.AnalyticsServerMode, ref opMode)) {
			opMode = defaultOpMode;
		}
		
		while (SteamManager.WaitingForClient) {
			SteamManager.RecheckForSteam();
			
			yield return null;
		}
		
		while (FConfig.UseSteam && FConfig.MetaServerMode == MetaManagerMode.Steam) {
			yield return new WaitForSeconds(1);
		}

		Guid playerGuid = PlayerData.GetPlayerGuid();
		
		bool logAnalytics = false;
		AnalyticsClient = new RobotAnalyticsClient(opMode, "YOUR_ANALYTICS_KEY", playerGuid, rbi, logAnalytics, FConfig.AnalyticsServerURL);

		AnalyticsHelper.Setup ();
		
		string deviceLocale = FLoc.SystemLocale.ToString();
		string deviceCulture = FLoc.SystemCulture.ToString();
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AnalyticsClientSetup", deviceLocale, deviceCulture, null, null, null, null, null, null, null, null);
		
		LogInstallation ();
		LogAppLaunch ();

		mInitPercentage = 20f;

		yield return FGameUtil.StartCoroutine(FAssetBundleManager.Init("Data/AssetBundles", LogAssetBundleEvent));
		mInitPercentage = 30;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInit30Pct", null, null, null, null, null, null, null, null, null, null);

		FColorNames.AddColorsXml("Data/ColorNames");
		FColorNames.Set("Magenta", "FF00FF");

		GameObject futileObject = new GameObject("Futile");
		UnityEngine.Object.DontDestroyOnLoad(futileObject);
		futileObject.AddComponent<Futile>();

		FutileParams fparams = new FutileParams(true, true, false, false, ScreenOrientation.LandscapeRight);
		
		fparams.AddResolutionLevel(1080.0f, 1.0f, 1.0f, "HD");
		fparams.Origin = new Vector2(0.5f, 0.5f);
		
		Futile.Instance.Init(fparams);

		GameObject uiLight = FUtil.ClonePrefab ("Prefabs/System/3DUILight", Vector3.zero);
		if(uiLight != null) { UnityEngine.Object.DontDestroyOnLoad (uiLight); }
		
		StartupTiming("PostFutileInit");
		
		
		if (CheckStartupYield ()) { yield return null; }
		
		FAtlasManager.AtlasUnloadingEnabled = false;

		FPerformanceManager.DetectMemorySituation();

		FConfigCore.JITSounds = false;
		if(FPerformanceManager.LowMemoryMode) {
			FConfigCore.LoadOnDemandSound = true;
		} else {
			FConfigCore.LoadOnDemandSound = true;
		}
		
		if(FPerformanceManager.LowMemoryMode) {
			FAtlasManager.AtlasUnloadingEnabled = true;
			FAtlasManager.CompressedAtlasesEnabled = true;
		}
		
		Futile.AppInLowMemoryMode = FPerformanceManager.LowMemoryMode;
		
		if(FConfigCore.AtlasUnloading == false) {
			FAtlasManager.AtlasUnloadingEnabled = false;
		}

		if(FConfigCore.CompressedAtlases == false) {
			FAtlasManager.CompressedAtlasesEnabled = false;
		}
		

		FAtlasManager.CompressedAtlasesEnabled = true;
		
		if(FConfigCore.AssetBundleUnloading && FPerformanceManager.LowMemoryMode) {
			PeriodicAssetBundleUnload();
			yield return new WaitForEndOfFrame();
			FUtil.UnloadUnusedAssets();
			FUtil.GCCollect();
		}

		bool loadDynamicFontData = FConfigCore.DynamicFonts;
		FFont.SpriteFontsDisabled = FConfigCore.DynamicFonts && !FConfigCore.HybridDynamicFonts;

		Futile.IsInAGame = false;
		
		// The order here is deliberate:
		yield return new WaitForEndOfFrame();
		FUtil.UnloadUnusedAssets();
		
		Futile.AtlasManager.LoadAtlas("Atlases/UIAtlas", FAtlas.eUnloadStrategy.NeverUnload);
		yield return new WaitForEndOfFrame();
		FUtil.UnloadUnusedAssets();
		
		FAtlas pregame1 = Futile.AtlasManager.LoadAtlas("Atlases/Pregame1Atlas", FAtlas.eUnloadStrategy.OneShot);
		pregame1.mKeepAliveTime = 40;
		
		yield return new WaitForEndOfFrame();
		
		mInitPercentage = 40;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInit40Pct", null, null, null, null, null, null, null, null, null, null);

		FUtil.UnloadUnusedAssets();
		
		Futile.AtlasManager.LoadAtlas("Atlases/Pregame2Atlas", FAtlas.eUnloadStrategy.OneShot);
		yield return new WaitForEndOfFrame();

		FUtil.UnloadUnusedAssets();
		
		Futile.AtlasManager.LoadAtlas("Atlases/MetaGameAtlas", FAtlas.eUnloadStrategy.NeverUnload);
		yield return new WaitForEndOfFrame();

		FUtil.UnloadUnusedAssets();
		Futile.AtlasManager.LoadAtlas("Atlases/Backgrounds1Atlas", FAtlas.eUnloadStrategy.NeverUnload);
		yield return new WaitForEndOfFrame();

		FUtil.UnloadUnusedAssets();
		Futile.AtlasManager.LoadAtlas("Atlases/Backgrounds2Atlas", FAtlas.eUnloadStrategy.NeverUnload);
		yield return new WaitForEndOfFrame();

		FUtil.UnloadUnusedAssets();
		Futile.AtlasManager.LoadAtlas("Atlases/Backgrounds3Atlas", FAtlas.eUnloadStrategy.NeverUnload);
		yield return new WaitForEndOfFrame();
	
		FUtil.UnloadUnusedAssets();
		Futile.AtlasManager.LoadAtlas("Atlases/Ingame1Atlas", FAtlas.eUnloadStrategy.HighMemoryOnly);
		yield return new WaitForEndOfFrame();

		FUtil.UnloadUnusedAssets();
		Futile.AtlasManager.LoadAtlas("Atlases/PostersCampaignAtlas", FAtlas.eUnloadStrategy.OneShot);
		yield return new WaitForEndOfFrame();

		FUtil.UnloadUnusedAssets();
		Futile.AtlasManager.LoadAtlas("Atlases/PostersChallengeAtlas", FAtlas.eUnloadStrategy.OneShot);
		yield return new WaitForEndOfFrame();

		FUtil.UnloadUnusedAssets();
		Futile.AtlasManager.LoadAtlas("Atlases/PostersCollectionAtlas", FAtlas.eUnloadStrategy.OneShot);
		yield return new WaitForEndOfFrame();

		FUtil.UnloadUnusedAssets();
		if(FConfigCore.DisableDynamicIcons == false) {
			Futile.AtlasManager.LoadDynamicAtlas("DynamicIcons/DynamicIcons",
			                                     2048,
			                                     1024,
			                                     FAtlas.eUnloadStrategy.NeverUnload);
			yield return new WaitForEndOfFrame();
			FUtil.UnloadUnusedAssets();
		}


		// iOS has a hard limit, we can't exceed 4096x4096 so we use multi atlasing to work with smaller atlases
		Futile.AtlasManager.LoadAtlasMulti("Atlases/IconsAtlas", -1, FAtlas.eUnloadStrategy.NeverUnload);

		if (CheckStartupYield ()) { yield return null; }
		
		StartupTiming("PostMainAtlases");
		
		mInitPercentage = 50;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInit50Pct", null, null, null, null, null, null, null, null, null, null);

		Futile.AtlasManager.LoadFonts();
		
		// This needs to be blocking
		if(loadDynamicFontData) {
			FFont.LoadAllDynamicFonts();
		}
		
		StartupTiming("PostFontInit");
		
		
		if (CheckStartupYield ()) { yield return null; }
		
		Futile.SpriteAnimManager.LoadAnimFile("Atlases/SpriteAnims");
		
		FStage newStage = new FStage("UI");
		Futile.AddStage(newStage);

		newStage = new FStage("Debug");
		Futile.AddStage(newStage);
		
		if (CheckStartupYield ()) { yield return null; }
		
		StartupTiming("PostInitialStages");
		
		FSim.LoadData();
		FMeta.LoadData();
		
		// These need to have times set
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInitPreAchievements", null, null, null, null, null, null, null, null, null, null);
		FAchievementManager.Init();
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInitPostAchievements", null, null, null, null, null, null, null, null, null, null);

		PrefabPool = FLazyPrefabPool.CreateFromXmlFile("Data/PrefabPool");
		StartupTiming("PostPrefabPool");

		
		if (CheckStartupYield ()) { yield return null; }
		
		if (CheckStartupYield ()) { yield return null; }
		
		if(FConfigCore.AssetBundleUnloading && FConfigCore.AbAtlasStartOnly) {
			FAssetBundleManager.UnloadAssetBundles("atlases");
			FAssetBundleManager.UnloadAssetBundles("atlasescompressed");
		}

		mInitPercentage = 60;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInit60Pct", null, null, null, null, null, null, null, null, null, null);

		FImpactEffectManager.AddImpactEffects ("Data/ImpactEffects");

		if (FSimConfig.LoadPhase02) {
			FImpactEffectManager.AddImpactEffects ("Data/ImpactEffectsPhase02");
		}

		mInitPercentage = 70;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInit70Pct", null, null, null, null, null, null, null, null, null, null);

		StartupTiming ("PostImpactEffect");
		
		if (CheckStartupYield ()) { yield return null; }

		FAnimDefManager.AddAnimDefs ("Data/AnimDefs");
		if (FSimConfig.LoadPhase02) {
			FAnimDefManager.AddAnimDefs ("Data/AnimDefsPhase02");
		}
		FAnimDefManager.LoadAnimDefs ();

		StartupTiming("PostAnimDef");

		if (CheckStartupYield ()) { yield return null; }

		FVisSequenceDefManager.AddSequenceDefs ("Data/SequenceDefs");
		if (FSimConfig.LoadPhase02) {
			FVisSequenceDefManager.AddSequenceDefs ("Data/SequenceDefsPhase02");
		}
		FVisSequenceDefManager.LoadSequenceDefs ();
		
		StartupTiming("PostSequenceDef");

		if (CheckStartupYield ()) { yield return null; }

		FGOTreeManager.Init ();

		if (CheckStartupYield ()) { yield return null; }
		
		mInitPercentage = 80;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInit80Pct", null, null, null, null, null, null, null, null, null, null);
		StartupTiming("PostGOTreeManagerInit");

		UnityObjectTracker = new FUnityObjectTracker();

		ResourceManager = FResourceManager.CreateFromXmlFile("Data/Resources");
		StartupTiming("PostResourceManager");


		if (CheckStartupYield ()) { yield return null; }

		NameGenerator = FNameGenerator.CreateFromXmlFile("Data/RandomNames");
		StartupTiming("PostNameGenerator");
		
		if (CheckStartupYield ()) { yield return null; }
		
		Keymapper = FKeymapper.CreateFromXmlFile("Data/Keymapper");
		StartupTiming("PostKeymapper" );




		if (CheckStartupYield ()) { yield return null; }


		SoundManager = new FSoundManager();
		
		SoundManager.AddSoundSets("Data/SoundSets");

		if (FSimConfig.LoadPhase02) {
			SoundManager.AddSoundSets("Data/SoundSetsPhase02");
		}

		StartupTiming("PostSound");

		if (CheckStartupYield ()) { yield return null; }

		if (CheckStartupYield ()) { yield return null; }

		StartupTiming ("PostCampaign");

		/// Creates the visual loot table manager
		VisLootTableManager = new FVisLootTableManager();
		VisLootTableManager.AddLootTables("Data/VisLoot");

		/// Creates the gib loot table manager
		GibLootTableManager = new FGibLootTableManager();
		GibLootTableManager.AddLootTables("Data/GibLoot");

		PrizeCrateManager = FPrizeCrateManager.CreateFromXmlFile("Data/PrizeCrates");
		
		StartupTiming("PostPrizeCrates");

		if (CheckStartupYield ()) { yield return null; }

		StartupTiming ("PostUpgradeManagerInit"); 

		if (CheckStartupYield ()) { yield return null; }



		mInitPercentage = 90;
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInit90Pct", null, null, null, null, null, null, null, null, null, null);

		PlayerData.Load();

		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInitPreIAP", null, null, null, null, null, null, null, null, null, null);

		FIAPManager.Init();
		FStorekit.Init();

		// IronSource Setup
		Application.RequestAdvertisingIdentifierAsync((advertisingId, trackingEnabled, error) => {
			IronSource.Agent.setUserId(advertisingId);
		});

		IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY", new string[]{IronSourceAdUnits.REWARDED_VIDEO}); 
		IronSource.Agent.shouldTrackNetworkState(true);
		
		GameObject ironSourceObject = new GameObject("IronSourceEvents");
		UnityEngine.Object.DontDestroyOnLoad(ironSourceObject);
		ironSourceObject.AddComponent<IronSourceEvents>();
		
		IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
		IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
		IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
		IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

		FPageRewards.InitStyles();


		UpdateDefaultQuality();
		
		qualityLevel = QualitySettings.GetQualityLevel();

		// Fund or create the HUD
		if (HUD == null) {
			GameObject hudObject = GameObject.Find("HUD");

			// The first time this got run prefab pool wasn't set up quite yet at this point
			// It wasn't a problem in dev builds but was a null ref in release builds
			if (hudObject == null) {
				hudObject = PrefabPool.GetObject("HUD");
			}

			if (hudObject != null) {
				
				hudObject.name = "HUD";
				UnityEngine.Object.DontDestroyOnLoad(hudObject);
				HUD = hudObject.GetComponent<FHUD>();

				yield return null;
			}
		}
		
		
		
		if (CheckStartupYield ()) { yield return null; }

		StartupTiming("Before FPluginRelay.Instance.AppInitComplete");

		FPluginRelay.Instance.AppInitComplete();

		StartupTiming("After FPluginRelay.Instance.AppInitComplete");
		
		MetaConnection.AppReadyToConnect = true;
		ConnectToServer();

		if (CheckStartupYield ()) { yield return null; }

		/// Initial amount of debris sites, keep in mind this increases performance from site recycling.
		FDebrisTracker.Init (50);

		if (CheckStartupYield ()) { yield return null; }
		
		/// Set the name callback to the nicknameEvent so that name parsing can find it
		FTextBuilder.AddNicknameEvent (GetFriendlyNickname);

		Futile.OnSmallScreen = OnMobileSmallScreen ();

		SyncCursorLimits ();
		
		/// Purge old file download cache on startup
		PurgeFiles();
		
		FPublicLogManager.Init("PublicLog.txt");
		
		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "AppInit100Pct", null, null, null, null, null, null, null, null, null, null);

		Futile.Screen.AddSignalResize(OnResized);

		FAssetPreloader.AppInitFinished = true;
	}

	public static void OnResized() {
		if (!OnMobile() && PlayerData != null) {
			if(!Screen.fullScreen) {
				PlayerData.SetResolution(Screen.width, Screen.height, Screen.currentResolution.refreshRate, Screen.fullScreen, false);
			}
		}
	}

	public static void PeriodicAssetBundleUnload() {
		if(FConfigCore.AbUnits) {
			FAssetBundleManager.UnloadAssetBundles("prefabs/units");
		}
		if(FConfigCore.AbFX) {
			FAssetBundleManager.UnloadAssetBundles("prefabs/fx");
		}
		if(FConfigCore.AbSound) {
			FAssetBundleManager.UnloadAssetBundles("sounds/");
		}
	}

	public static void OnConnected(FTangoSession session) {
		FPlayerData pd = PlayerData;
		if(pd == null) { return; }

		pd.LastKnownServer = MetaConnection.ServerString +  " " +FApp.UtcNow.ToString("G");
		pd.Save();

		IronSource.Agent.setDynamicUserId(session.AccountId.ToString());

		if(MetaConnection != null && MetaConnection.SupportsBotNetMessages) {
			if(GuildManager != null) {
				GuildManager.SendGetMyGuild();
			}
			if(ChatManager != null) {
				ChatManager.OnConnected();
			}
		}

	}

	static void LogInstallation() {
		FPlayerData pd = PlayerData;
		if(pd == null) return;
		
		RobotAnalyticsClient analyticsClient = AnalyticsClient;
		if(analyticsClient == null) return;

		if(pd.HasLoggedInstall) {
			if(FVersionInfo.CoreBuildNumber > pd.LastInstallBuild) {
				/// Create, populate, and send out the event
				AnalyticsFactTangoClientUpgradeInstallation fact = new AnalyticsFactTangoClientUpgradeInstallation();
				if(fact == null) return;
				if(!fact.FillData(pd)) return;
				analyticsClient.EnqueueEvent(fact);

				PlayerData.LastInstallBuild = FVersionInfo.CoreBuildNumber;
				PlayerData.Save();
			}
		} else {
			// Create, populate, and send out the event
			AnalyticsFactTangoClientInstallation fact = new AnalyticsFactTangoClientInstallation();
			if(fact == null) return;
			if(!fact.FillData(pd)) return;
			analyticsClient.EnqueueEvent(fact);
			
			pd.HasLoggedInstall = true;
			PlayerData.LastInstallBuild = FVersionInfo.CoreBuildNumber;
			pd.Save();
		}
	}

	static void LogAppLaunch() {
		FPlayerData pd = PlayerData;
		if(pd == null) return;
		
		RobotAnalyticsClient analyticsClient = AnalyticsClient;
		if(analyticsClient == null) return;

		AnalyticsFactTangoClientAppLaunch fact = new AnalyticsFactTangoClientAppLaunch();
		if(fact == null) return;
		if(!fact.FillData(pd)) return;
		analyticsClient.EnqueueEvent(fact);
	}

	public static void InitializeMetaConnection() {
		if(MetaConnection == null) {
			MetaManagerMode mmm = FConfig.MetaServerMode;

			if(!Application.isEditor && mmm == MetaManagerMode.Steam){
				mmm = MetaManagerMode.Online;
			}


			AuthManager = new FAuthManager();
			MetaConnection = FMetaConnection.Create(mmm);

			MetaManager = new FMetaManagerClient (MetaConnection);
			RouterManager = new FRouterManager ();
			ServerGameManager = new FServerGameManager ();
			GuildManager = new FGuildManager ();
			SocialManager = new FSocialManager ();
			ChatManager = new FChatManager ();
			LeaderboardManager = new FLeaderboardManager ();
			SeasonManager = new FSeasonManager ();
			ToastManager = new FToastManager ();

			MetaConnection.HaveSocketEvent += AuthManager.OnHaveSocket;
			MetaConnection.ConnectedEvent += MetaManager.OnConnected;
			MetaConnection.ConnectedEvent += AuthManager.OnConnected;
			MetaConnection.ConnectedEvent += OnConnected;
			MetaConnection.HaveSocketEvent += FNewsManager.OnHaveSocket;

			MetaConnection.DisconnectedEvent += MetaManager.OnDisconnected;
			MetaConnection.UpdateEvent += MetaManager.OnUpdate;
			MetaConnection.UpdateEvent += AuthManager.OnUpdate;

			MetaConnection.ConnectionFailedEvent += MetaManager.OnConnectionFailed;
			MetaConnection.SessionInvalidatedEvent += MetaManager.OnSessionInvalidated;
			MetaConnection.BuildMismatchEvent += MetaManager.OnBuildMismatch;

			MetaConnection.GivenUpConnectingEvent += MetaManager.OnGivenUpConnecting;
			MetaConnection.CanSendMessageFailedEvent += MetaManager.OnCanSendMessageFailed;


			MetaConnection.AddMessageHandler (typeof(MetaBatchResultMessage), MetaManager.OnBatchResult);
			MetaConnection.AddMessageHandler (typeof(SessionStateResult), MetaManager.OnSessionStateResult);
			MetaConnection.AddMessageHandler (typeof(BotNetMessageCarrier), BotNetMessageHandler);
			MetaConnection.AddMessageHandler (typeof(GameResultPush), GameResultPushHandler);

			MetaConnection.AddMessageHandler (typeof(ResponseLogOut), AuthManager.ResultLoggedOutHandler);

			MetaConnection.AddFlushHandler (MetaManager.Flush);
			MetaConnection.AddFlushHandler (MetaConnection.Flush);

			MetaManager.PlayerMetaSet += OnPlayerMetaSet;
			MetaManager.InitCompleteEvent += PostInitCommand;
			MetaManager.ConnectivityOfflineEvent += OnConnectivityOffline;

			MetaConnection.Route ();
		}
	}
	protected static void BotNetMessageHandler(BaseMessage baseMessage) {
		BotNetMessageCarrier carrier = baseMessage as BotNetMessageCarrier;

		BotNetMessage botNetMessage = NetworkProtocols.MessageUtil.Deserialize(carrier.Payload);
		Type botNetType = botNetMessage != null ? botNetMessage.GetType() : null;

		if(botNetMessage is NetworkProtocols.BaseMessageCarrier) {
			BaseMessageCarrier bmc = botNetMessage as BaseMessageCarrier;
			MetaConnection.OnConnectionMessage(bmc.CarriedMessage, null);
		} else if (botNetMessage == null) {
			FCoreUtil.Warning("Received BotNetMessageCarrier, but Payload ({0} bytes) did not deserialize", carrier.Payload.Length);
		} else {
			FCoreUtil.Log("FApp: Received BotNetMessage of type {0}: {1}", botNetType.Name, JsonHelper.SerializeVerbose(botNetMessage));

			if(ServerGameManager.OnBotNetMessage(botNetMessage)) {}
			else if(GuildManager.OnBotNetMessage(botNetMessage)) {}
			else if(ChatManager.OnBotNetMessage(botNetMessage)) {}
			else if(LeaderboardManager.OnBotNetMessage(botNetMessage)) {}
			else if(SeasonManager.OnBotNetMessage(botNetMessage)) {}
			else if(SocialManager.OnBotNetMessage(botNetMessage)) {}
			else FCoreUtil.Warning("Don't know how to handle BotNetMessage of type '{0}'", botNetType.Name);
		}
	}

	protected static void GameResultPushHandler(BaseMessage message) {
		GameResultPush push = message as GameResultPush;
		if(push == null) {
			FCoreUtil.Warning("Invalid GameResultPush received from server");
			return;
		}

		if(push.GameEndResult == null) {
			FCoreUtil.Warning("Invalid GameResultPush received from server (GameEndResult is null)");
			return;
		}


		var gameResult = push.GameEndResult;
		var sendTime = push.SendTimeUtc;
		var gameId = gameResult.GameStateID;

		if(VisWorld == null) {
			FCoreUtil.Log("Received a game result push for GameStateID {0} that was originally sent at {1} ({2} ago), but VisWorld is null. Ignoring the message.", gameId, sendTime, DateTime.UtcNow - sendTime);
			return;
		}

		if(gameResult.PlayerDelta != null) {
			var mcd = gameResult.PlayerDelta;
			if(MetaManager.LastInitUtc < sendTime) {
				if(mcd.MetaChanges != null && PlayerMeta != null) {
					PlayerMeta.ApplySimpleMetaChanges(mcd.MetaChanges);
				}

				var statsManager = MetaManager.GetStatsManager();
				if(mcd.StatsChanges != null) {

					statsManager.ApplyChanges(mcd.StatsChanges);
				}

				if(PlayerData != null && !PlayerData.SentFTUECouncilCompletedAF) {
					if(statsManager.PlayerStatsReadable.LevelGroupFinishCount.ContainsKey("2") && statsManager.PlayerStatsReadable.LevelGroupFinishCount["2"] >= 1) {
						// Still need to log this
						ClientOnFTUECouncilCompleted();
					}
				}
			} else {
				FCoreUtil.Log("Not applying meta and stat changes from game result {0} because it occurred ({1}) prior to the last init ({2})", gameId, sendTime, MetaManager.LastInitUtc);
			}
		}
		VisWorld.HandlePlayerGameEndResult(gameResult);
	}

	protected static void ConnectToServer() {
		mPreInitCommandComplete = true;

		MetaConnection.Connect();
	}
	
	public static void PostInitCommand(bool isNewPlayer) {
		FDownloadManager.Init();

		if(isNewPlayer) {
			HUD.PageSolo.SetMode("Campaign", false);
			PlayerData.ResetUIFlow();
			PlayerData.Save();

			HUD.PageBlade.ResetFlows();
		}

		TimeUserMultitaskedOut = DateTime.MaxValue;
		IsAbandoningQuest = false;

		FGibManager.Init ();

		CheckForCrashReport ();
		mInitComplete = true;
		DidBecomeActive();

		FLocalAutomation.Init();

		SocialManager.Init ();
	}

	public static void OnMigrateNewThingsResult(FMetaCommand command, FMetaCommandResult result)
	{


	}


	
	public static void ResetUpgradeableData()
	{

	}
	
	public static void ParseConfigs()
	{
		TextAsset config = FAssetBundleManager.Get<TextAsset>("GameConfig");

		if(config != null) {
			FConfigSystem.ProcessString(config.text);
		}

		if (!Application.isEditor) {
			string configPath = System.IO.Path.Combine(Application.streamingAssetsPath, "ServerConfig.txt");

			string configText = null;
			

			if(Application.platform == RuntimePlatform.Android) {
				WWW www = new WWW(configPath);
				while(!www.isDone){}
				if(www.error == null) {
					configText = www.text;
				}
			} else if(System.IO.File.Exists(configPath)) {
				try {
					configText = System.IO.File.ReadAllText(configPath);
				} catch(System.Exception e) {
					if(FPluginRelay.IsAppShuttingDown) {
					} else {
						throw e;
					}
					configText = null;
				}
			}

			if(configText != null) {
				FConfigSystem.ProcessString(configText);
			}
		}
		ParseLocalUserConfig();
	}

	public static void ParseLocalUserConfig()
	{
		if(System.IO.File.Exists(UserConfigFilename)) {
			try {
				System.IO.StreamReader txt = new System.IO.StreamReader(UserConfigFilename);

				FConfigSystem.ProcessString(txt.ReadToEnd());
			} catch(System.IO.IOException) {

				
			}
		}
	}
	
	public static void ExecuteStartupCommands()
	{
		TextAsset commands = FAssetBundleManager.Get<TextAsset>("GameCommands");
		if(commands != null) {
			FConsoleCore.Execute(commands.text);
		}

		if (System.IO.File.Exists (UserCommandsFilename)) {
			System.IO.StreamReader txt = new System.IO.StreamReader(UserCommandsFilename);
			FConsoleCore.Execute(txt.ReadToEnd());
		}
	}
	
	public static void BootstrapComplete()
	{
		ExecuteStartupCommands();
	}
	
	public static void ConfigSaved() {
		if (!mInitComplete) {
			return;
		}
		
		ParseConfigs();
	}
	
	public static IEnumerator CreateWorld(FGameStartData gameStartData)
	{
		FStage worldStage = new FStage("World");

		worldStage.SetShouldSortByZ(true);
		Futile.AddStageAtIndex(worldStage, 0);

		yield break;
	}
	
	public static void DestroyWorld(bool loadDefaultLevel)
	{

	}

	public static void DestroyVisWorld(bool loadDefaultLevel = true) {
		if (VisWorld == null) {
			return;
		}
		
		Time.timeScale = 1;

		Futile.EnableCameraClearing(true);

		VisWorld.Destroy();
		VisWorld = null;
		
		if(FPerformanceManager.LowMemoryMode) {
			SoundManager.UnloadSoundData();
		}
		
		if(loadDefaultLevel){
			FAssetBundleManager.LoadScene("Default", UnityEngine.SceneManagement.LoadSceneMode.Single);
		} else {
			FUtil.UnloadUnusedAssets();
			FUtil.GCCollect();
		}

		Futile.RemoveStage (Futile.GetStage ("VisWorld"));
	}
	
	// Ugly function name is better than accidentally using this when you actually want VisWorld
	public static void DestroySimWorld() {
		if (SimWorld != null) {
			SimWorld.Destroy();
			SimWorld = null;
		}
	}

	public static void WillResignActive() {
		SendWillResignActiveAnalytic();
		FLocalNotifications.ScheduleLocalNotifications ();

		TimeUserMultitaskedOut = DateTime.UtcNow;

		if(MetaConnection != null) {
			MetaConnection.WillResignActive ();
		}


		if(PlayerData != null) {
			PlayerData.RealSave ();
		}

		if (FConfig.UseSteam) {
			SteamManager.Shutdown();
		}
	}

	static void SendWillResignActiveAnalytic() {

		string connectionState = null;
		string connectivityStatus = null;
		string networkReachability = null;
		string gameState = null;
		string matchmakingState = null;
		string matchmakingId = null;
		string matchmakingIsMultiplayer = null;
		string matchmakingGameType = null;
		string topPageName = null;

		if(MetaConnection != null) {
			connectionState = MetaConnection.ConnectionState.ToString();
		}
		if(MetaManager != null) {
			connectivityStatus = MetaManager.ConnectivityStatus.ToString();
		}
		networkReachability = Application.internetReachability.ToString();
		if(ServerGameManager != null) {
			var sgm = ServerGameManager;
			gameState = sgm.CurrentState.ToString();
			var lobbyId = sgm.CurrentLobbyId;
			if(lobbyId != null) {
				matchmakingState = lobbyId.ToString();
			}
			var matchmakingIdN = sgm.CurrentMatchmakingId;
			if(matchmakingIdN != null ) {
				matchmakingId = matchmakingIdN.Value.ToString();
			}
			var multiplayer = sgm.CurrentGameIsMultiplayer;
			if(multiplayer != null) {
				matchmakingIsMultiplayer = multiplayer.Value.ToString();
			}
			var gameType = sgm.CurrentMatchmakingGameType;
			if(gameType != null) {
				matchmakingGameType = gameType.Value.ToString();
			}
		}

		if(HUD != null && HUD.TopPage != null) {
			topPageName = HUD.TopPage.Name;
		}



		AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientTechEvent(MetaManager, "WillResignActive", connectionState, connectivityStatus, networkReachability, gameState, matchmakingState, matchmakingId, matchmakingIsMultiplayer, matchmakingGameType, topPageName, null);

	}

	public static void ClientOnFTUEIntroCompleted() {
		if(PlayerData == null) { return; }
		if(PlayerData.SentFTUEIntroCompletedAF) { return; }
		AppsFlyer.trackRichEvent("af_ftue_intro_completed", new Dictionary<string, string>());
		PlayerData.SentFTUEIntroCompletedAF = true;
		PlayerData.Save();
	}

	public static void ClientOnFTUECouncilCompleted() {
		if(PlayerData == null) { return; }
		if(PlayerData.SentFTUECouncilCompletedAF) { return; }
		AppsFlyer.trackRichEvent("af_ftue_council_completed", new Dictionary<string, string>());
		PlayerData.SentFTUECouncilCompletedAF = true;
		PlayerData.Save();
	}

	public static void ClientOnLevel2() {
		if(PlayerData == null) { return; }
		if(PlayerData.SentLevel2AF) { return; }
		AppsFlyer.trackRichEvent("af_level_2", new Dictionary<string, string>());
		PlayerData.SentLevel2AF = true;
		PlayerData.Save();
	}

	public static void ClientOnLevel3() {
		if(PlayerData == null) { return; }
		if(PlayerData.SentLevel3AF) { return; }
		AppsFlyer.trackRichEvent("af_level_3", new Dictionary<string, string>());
		PlayerData.SentLevel3AF = true;
		PlayerData.Save();
	}

	public static void ClientOnLevel4() {
		if(PlayerData == null) { return; }
		if(PlayerData.SentLevel4AF) { return; }
		AppsFlyer.trackRichEvent("af_level_4", new Dictionary<string, string>());
		PlayerData.SentLevel4AF = true;
		PlayerData.Save();
	}

	public static void ClientOnLevel5() {
		if(PlayerData == null) { return; }
		if(PlayerData.SentLevel5AF) { return; }
		AppsFlyer.trackRichEvent("af_level_5", new Dictionary<string, string>());
		PlayerData.SentLevel5AF = true;
		PlayerData.Save();
	}

	public static void ClientOnLevel6() {
		if(PlayerData == null) { return; }
		if(PlayerData.SentLevel6AF) { return; }
		AppsFlyer.trackRichEvent("af_level_6", new Dictionary<string, string>());
		PlayerData.SentLevel6AF = true;
		PlayerData.Save();
	}


	public static void DidBecomeActive()
	{

		if (!mInitComplete) {
			if(mPreInitCommandComplete) {
				FCoreUtil.Log("FApp.DidBecomeActive - Init is not complete, but pre-init is, so kicking a connection");
				MetaConnection.DidBecomeActive();
			} else {
				FCoreUtil.Log("FApp.DidBecomeActive - Init is not complete, so returning");
				return;
			}
		}

		if (FConfig.UseSteam && !SteamManager.IsReady) {
			SteamManager.Init ();
		}

		FLocalNotifications.LogAppDidBecomeActive ();
		FLocalNotifications.CancelAll ();


		TimeUserMultitaskedOut = DateTime.MaxValue;
		mFirstDidBecomeActiveCall = false;
		SyncCursorLimits ();

		if (MetaConnection != null) {
			MetaConnection.DidBecomeActive ();
		} else {
			FCoreUtil.Warning("MetaConnection == null, so *NOT* calling MetaConnection.DidBecomeActive!");
		}

		if(HUD != null && HUD.PageIronSourceVideoBackground != null) {
			if(HUD.PageIronSourceVideoBackground.OnStage) {
				HUD.PopPage(HUD.PageIronSourceVideoBackground);
			}
		}
	}
	
	//analytics
	public static void TrackScreenView(String screenName) {

	}
	
	public static bool IsInternetReachable() {
		return true;
	}
	
	public static void TrackEvent(String eventName) {

	}
	
	public static void AddNodeConstructorInfo()
	{

	}
	
	//resource
	public static bool LoadLooseImageXml(XmlElement root) {
		bool success = true;
		
		foreach(XmlNode node in root.ChildNodes) {
			if(node.NodeType != XmlNodeType.Element) {
				continue;
			}
			
			XmlElement docElem = node as XmlElement;
			
			if(node.Name == "Image") {
				string name = docElem.GetAttrib("Name", string.Empty);
				
				if(FCoreUtil.Valid(name)) {
					Futile.AtlasManager.LoadImage(name);
				}
			}
		}
		
		return success;
	}
	
	//server

	public static void OnConnectivityOffline() {
		switch(MetaConnection.ConnectionState) {
		case MetaConnectionState.SessionInvalidated:
			HUD.OpenOkDialog(
				FLoc.GetString("Connectivity.ConnectedFromAnotherDevice.Title"),
				FLoc.GetString("Connectivity.ConnectedFromAnotherDevice.Details"),
				() => { },
				null,
				null,
				FUIPage.TransitionStyles.Fade,
				FPageOkDialog.AndroidBackButtonType.Button0);
			break;
		case MetaConnectionState.BuildMismatch:
			FCoreUtil.Log("Showing BuildMismatch dialog");
			string title = FLoc.GetString("Connectivity.BuildMismatch.Title");
			string body = null;
			if (MetaConnection.ServerVersion > 0) {
				body = FLoc.Format("Connectivity.BuildMismatch.RichDetails", MetaConnection.ServerVersion, FVersionInfo.CoreBuildNumber);
			} else {
				body = FLoc.GetString("Connectivity.BuildMismatch.Details");
			}
			AnalyticsHelper.CreateAndSendAnalyticsClientUIEvent(MetaManager, ClientUIEventTypes.DialogOpened, "BuildMismatch");
			HUD.OpenWaitDialog(title, body);
			break;
		}
	}

	protected static void CloseApplication() {
		Application.Quit();
	}

	public static void OutOfSync(string information, bool nonFinalOnly = false) {
		string title = FLoc.GetString("SyncState.OutOfSync.Title");
		string body = FLoc.GetString("SyncState.OutOfSync.Details");

		information = FCoreUtil.Truncate(information, 255);
		AnalyticsHelper.CreateAndSendAnalyticsFactOutOfSync(MetaManager, "OutOfSync", information);

		if (!nonFinalOnly) {
			MetaManager.OutOfSync ();
		}

		HUD.OpenOkDialog(title, body, delegate(){
			if (nonFinalOnly) {
				return;
			}

			// We shouldn't need to communicate with the server at all for this, hopefully.
			HUD.RemoveAllUIPages ();
			HUD.PushPage (HUD.PageBlade, true, true);

			//reinit player data
			PlayerData = new FPlayerData();
			PlayerData.PreLoad();
			PlayerData.Load();
			MetaManager.Reinitialize();


		}, null, null, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
	}
	
	public static void ReloadPlayerData() {
		//Save player data in case it's all we have
		if (PlayerData != null) {
			PlayerData.Save();
		}
		PlayerData = new FPlayerData();
		PlayerData.PreLoad();
		PlayerData.Load();
		


		ConnectToServer();
	}

	public static void SendAssertExceptionReport(string message, string callstack, bool isException)
	{
		string name;
		string comments;
		bool result = GetAssertExceptionComments(isException, out name, out comments);

		if (result == false) {
			return;
		}


		string emailTitle = string.Format("Tango {0} Report -- Map: {1} version: {2} / {3} ({4})", isException ? "Crash" : "Assert", "<none>", FVersionInfo.GetVersionString(), FVersionInfo.Branch, System.DateTime.Now.ToString());
		List<string> files = new List<string>();
		AddDefaultBugReportFiles(files);
		string zipPath = null;

		string filenamePart = isException ? "/CrashReport-" : "/AssertReport-";
		zipPath = FUtil.PersistentDataPath + filenamePart + System.DateTime.Now.ToString("yyyy-dd-M.HH-mm-sss.fff") + ".zip";
		
		using (ZipStorer zip = ZipStorer.Create(zipPath, string.Empty)) {
			foreach (string filename in files) {
				if (System.IO.File.Exists(filename)) {
					string filenameInZip = System.IO.Path.GetFileName(filename);
					System.IO.FileStream sourceFileStream = new System.IO.FileStream (filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
					zip.AddStream (ZipStorer.Compression.Store, filenameInZip, sourceFileStream, DateTime.Now, string.Empty);
				}
			}
		}

		bool sendToServer = true;
		bool openForum = false;

		if (FConfig.BugButtonOpensForum) {
			sendToServer = !FConfig.BugButtonOpensForum;
			openForum = FConfig.BugButtonOpensForum;
		}
		
		if (sendToServer) {
			string msgBody = "From: " + name + " (" + (PlayerData != null ? PlayerData.EmailAddress : "<unknown>") + ")";
			msgBody += "\n\nComments:\n\n" + comments + "\n\n";
			msgBody += "-------------------------------------------------------\n\n";
			string originalMsgBody = msgBody;
			msgBody = originalMsgBody + "Platform: " + Application.platform + "\n";
			msgBody += message + "\n\n";
			msgBody += callstack;
			msgBody += "\n-------------------------------------------------------\n\n";

			bool foundZip = false;

			foundZip = System.IO.File.Exists(zipPath);

			string[] filesToAttach = foundZip ? new string[]{zipPath} : files.ToArray();

			if (FEmail.CanShowComposer()) {
				FEmail.ShowComposerWithImageAndFiles(FConfig.BugReportEmail, FConfig.BugReportBCC, emailTitle, msgBody, null, 0.9f, filesToAttach, null, null, !isException);
			} else {
				FEmail.APISendWithImageAndFiles(FConfig.BugReportEmail, FConfig.BugReportBCC, emailTitle, msgBody, null, 0.9f, filesToAttach, null, null, !isException);
			}
		}
		if (openForum) {
			Application.OpenURL("http://example.com/");
		}
	}
	
	public static bool GetAssertExceptionComments(bool isException, out string name, out string comments)
	{
		string title;
		
		if(isException) {
			title = "Crash -- Additional Info";
		} else {
			title = "Assert -- Additional Info";
		}
		
		return GetComments(title, false, out name, out comments);
	}

	public static bool GetComments(string title, bool canCancel, out string name, out string comments)
	{
		string defaultName = string.Empty;
		if (PlayerData != null) {
			defaultName = PlayerData.BugReportName;
		}
		
		bool result = FAssert.ShowCommentsDialog (title, defaultName, canCancel, out name, out comments);
		if (result == false) {
			return false;
		}
		if (PlayerData != null) {
			PlayerData.BugReportName = name;
			PlayerData.Save();
		}

		return true;
	}

	public static void AddDefaultBugReportFiles(List<string> filenameList)
	{
		FLog.AddFilenameList (filenameList);
		filenameList.Add (UserConfigFilename);

		string timeStamp = System.DateTime.Now.ToString ("yyyy-dd-M.HH-mm-ss.fff");
		
		if (PlayerData != null) {
			string path = FUtil.PersistentDataPath + "/PlayerData_export" + timeStamp + ".xml";
			PlayerData.RealSave(path, false);
			filenameList.Add(path);
		}
		if (PlayerMeta != null) {
			string path = FUtil.PersistentDataPath + "/PlayerMeta_export" + timeStamp + ".xml";
			string output = string.Empty;
			PlayerMeta.SerializeToString(out output);
			FSaveFile saver = new FSaveFile(path, false, false, false, false, false, null, null);
			saver.Save (output);
			while(saver.SaveInProgess){}
			
			filenameList.Add(path);
		}

		string gameRecordPath = null;
		if (VisWorld != null) {
			gameRecordPath = VisWorld.SimWorld.RecordingGameToPath;
			if (gameRecordPath != null) {
				filenameList.Add(gameRecordPath);
			}
		}

		// Append the most recent auto-recorded games if they exist
		FileInfo[] auto_record_files = FCoreUtil.GetFilesSortedByDateDescending (SavegamePath, "*_AutoRecord*.TangoRecord", false);
		if (auto_record_files != null) {
			for(int i =0; i < 3 && i < auto_record_files.Length; i++) {
				FileInfo info = auto_record_files[i];
				if (info.Name == System.IO.Path.GetFileName (gameRecordPath)) {
					continue;
				}
				filenameList.Add(info.FullName);
			}
		}

	}

	public static void CheckForCrashReport() {
		
	}
	
	#endregion

	#region Maintenance Functions
	public static void AddClearDataEvent(System.Action d) {
		mClearDataEvent -= d;
		mClearDataEvent += d;
	}
	
	public static void RemoveClearDataEvent(System.Action d) {
		mClearDataEvent -= d;
	}

	public static List<IncompleteSteamPurchase> SteamPurchasesToFinalize { get; set; }
	public static List<IncompleteSteamPurchase> SteamPurchasesToRedeem { get; set; }

	protected static void OnPlayerMetaSet(FPlayerMeta playerMeta) {
		PlayerMeta = playerMeta;

		if(PlayerMeta != null) {
			PlayerMeta.AddCampaignLevelUnlockedEvent(NewCampaignLevelUnlocked);
			PlayerMeta.AddChallengeLevelUnlockedEvent(NewChallengeLevelUnlocked);
			PlayerMeta.AddFeatureUnlockedEvent(NewFeatureUnlocked);
			PlayerMeta.AddAvatarUnlockedEvent(NewAvatarUnlocked);
			PlayerMeta.AddVanityCrystalUnlockedEvent(NewVanityCrystalUnlocked);
			PlayerMeta.XpChangedEvent -= HandleXPChanged;
			PlayerMeta.XpChangedEvent += HandleXPChanged;

			PlayerMeta.AddPublicLogHandler(FPublicLogManager.Log);
			FPublicLogManager.Log(new FPublicLogEntrySetDeck(PlayerMeta.GetCurrentSimDeck()));
		}
	}

	public static void HandleInitResult(FMetaCommand command, FMetaCommandInitResult initResult) {
		if (initResult == null) {
			return;
		}

		UtcNow = initResult.UtcNow;

		if (FConfig.UseSteam) {
			SteamPurchasesToFinalize = null;
			SteamPurchasesToRedeem = null;
			MetaManager.CallSteamQueryIncompletePurchases(delegate(FMetaCommand returnedCommand, FMetaCommandResult result) {
				if (result.WasSuccessful()) {
					FMetaCommandSteamQueryIncompletePurchasesResult queryResult = result as FMetaCommandSteamQueryIncompletePurchasesResult;
					if (queryResult != null) {
						if (queryResult.PurchasesToFinalize != null && queryResult.PurchasesToFinalize.Count > 0) {
							SteamPurchasesToFinalize = new List<IncompleteSteamPurchase>(queryResult.PurchasesToFinalize);
						}
						if (queryResult.PurchasesToRedeem != null && queryResult.PurchasesToRedeem.Count > 0) {
							SteamPurchasesToRedeem = new List<IncompleteSteamPurchase>(queryResult.PurchasesToRedeem);
						}
					}
				}
			});
		}

		FCraftingStation.ServerTimeOffset = DateTime.UtcNow.ToUniversalTime() - initResult.UtcNow.ToUniversalTime();
	}
	
	public static void UpdateDefaultQuality(bool forceDefaults = false) {
		if (PlayerData == null) {
			return;
		}
		
		if (!forceDefaults && PlayerData.ShadowQuality != FPlayerData.InvalidShadowQuality) {
			return;
		}
		
		int defaultQuality = 0;
		bool defaultAA = false;
		bool defaultHD = false;
		FPerformanceManager.GetDefaultQualityLevels(out defaultQuality, out defaultAA, out defaultHD);
		
		PlayerData.SetEnableAA(defaultAA, false);
		PlayerData.SetEnableHDTextures(defaultHD, false);
		PlayerData.SetShadowQuality(defaultQuality, false);
		
		UpdateQualitySettings();
	}

	/// <summary>
	/// This should be called when ever we need to update the actual final quality
	/// setting.  This is not automatically called by the player data, since
	/// some settings, like AA and HD textures cannot be changed on the fly.
	/// </summary>
	public static void UpdateQualitySettings() {
		int shadowLevel = PlayerData.ShadowQuality;
		
		// Not sure why this was saved incorrectly by some people.  No one can go into the
		// OptionsHD UI and save an invalid setting, since they can't choose less
		// than zero or more than QualitySettings.names.Length - 1.
		if (shadowLevel < 0) {
			shadowLevel = 0;
		}
		if (shadowLevel > QualitySettings.names.Length - 1) {
			shadowLevel = QualitySettings.names.Length - 1;
		}
		
		// Determine the lowest mip quality we can allow, based on performance and support
		int maxMipForPerformance = FPerformanceManager.GetMaxMipQuality();
		// Take the minimum of maxMip and the user's HD option choice
		int minMipQuality = Mathf.Max(maxMipForPerformance, PlayerData.EnableHDTextures ?  0 : 1);
		
		int rawQuality = FPerformanceManager.GetUnityRawQualityLevel(shadowLevel, minMipQuality);

		// We're in that weird spot where ultra is enabled in UnityRaw for HD textures, but
		// we want to turn off reflections.
		if (shadowLevel == 0) {
			Shader.globalMaximumLOD = 300;
		} else {
			Shader.globalMaximumLOD = 1000;
		}

		if (FConfigCore.LowResSupport) {
			if (shadowLevel == 0) {
				FPerformanceManager.TryReduceResolutionForPerformance ();
			} else {
				FPerformanceManager.RestoreResolution ();
			}
		}

		// This is what Unity really sees as our quality level		
		QualitySettings.SetQualityLevel(rawQuality);
		

		QualitySettings.vSyncCount = 0;
		if(FConfigCore.VSyncLevel >= 0) {
			QualitySettings.vSyncCount = FConfigCore.VSyncLevel;
		}

		
		int antiAliasingLevel = 0;
		if(IsAntialiasAllowed() && PlayerData.EnableAA) {
			antiAliasingLevel = 2;
		}
		QualitySettings.antiAliasing = antiAliasingLevel;
		
		FPerformanceManager.TargetFrameRate = FPerformanceManager.TargetFrameRate;
	}

	public static bool IsAntialiasAllowed() {
		return true;
	}
	
	public static void UpdateVideoMode(bool confirmChanges = true) {

	}

	protected static IEnumerator UpdateResolutionDialog(FPageOkDialog dialog) {
		int countdown = cResolutionCountdownTime;
		while (countdown >= 0) {
			yield return new WaitForSeconds(1.0f);
			dialog.SetBodyText(FLoc.Format("Resolution.BodyText", countdown));
			countdown--;
		}

		dialog.DoButton1Action();
	}

	// Only works if bowties are cool, duh
	public static void DoResetData(string frozenStateId) {
		if (FConfig.BowtiesAreCool) {
			if (FConfig.EnsureDefeat) {
				SoundManager.PlaySoundSet("UIButton");

				MetaManager.CallReset(frozenStateId, HandleResetDataResult);
			}
		}
	}

	protected static void HandleResetDataResult(FMetaCommand command, FMetaCommandResult result) {
		if (result.Validity == FMetaCommandValidity.RestrictedCommand) {
			HUD.OpenOkDialog(FLoc.GetString("ResetData.NotPermitted.Title"), FLoc.GetString("ResetData.NotPermitted.Description"));
			return;
		}

		if (mClearDataEvent != null) {
			mClearDataEvent();
		}
		
		PostInitCommand(true);

		if (HUD.RemovePagesOver(HUD.PageBlade) == false) {
			HUD.PushPage(HUD.PageBlade, true, false);
		}

		Application.Quit ();

		HUD.OpenOkDialog(FLoc.GetString("ResetData.Complete.Title"), FLoc.GetString("ResetData.Complete.Description"));
	}

	public static void DoResetOptions() {
		string emailAddress = PlayerData.EmailAddress;

		SoundManager.PlaySoundSet("UIButton");
		
		PlayerData.ClearAllExceptPurchases();
		if (string.IsNullOrEmpty(emailAddress) == false) {
			PlayerData.EmailAddress = emailAddress;
		}
		PlayerData.Save();

		if (HUD.PageOptions != null) {
			HUD.PageOptions.SyncSettings();
		}
		if (HUD.PagePregameOptions != null) {
			HUD.PagePregameOptions.SyncSettings();
		}
	}
	#endregion

	
	/// <summary>
	/// Function synchronizes the locking of the cursor limits based on platform configs 
	/// </summary>
	public static void SyncCursorLimits() {
	}

	/// <summary>
	/// Clears preloaded references and frees unused resources
	/// </summary>
	public static void FreeResources() {
		FAssetPreloader.ClearMultiRefs();
		Futile.QueueGCCollect();
		FUtil.UnloadUnusedAssets();
		FFont.ClearDFLabelTracking();
	}
	
	public static IEnumerator QuitGameCoroutine(System.Action afterDestroyAction) {
		
		HUD.PageBlade.mQuitGameCoroutineTestFlag = false;
		FAssetPreloader.ClearMultiRefs();
		Futile.Instance.DestroyOldRenderLayers ();
		DestroyVisWorld(true);
		
		yield return null;
		
		if(afterDestroyAction != null) {
			afterDestroyAction();
		}
		
		if(FConfigCore.AssetBundleUnloading && FPerformanceManager.LowMemoryMode) {
			PeriodicAssetBundleUnload();
			yield return new WaitForEndOfFrame();
			FUtil.UnloadUnusedAssets();
			FUtil.GCCollect();

			yield return new WaitForEndOfFrame();
			FUtil.GCCollect ();
		}
		
		Futile.Instance.DestroyOldRenderLayers ();

		FUtil.GCCollect ();

		FFont.ClearDFLabelTracking();
	}
	
	public static void QuitGame() {
		FCoreUtil.Log("FApp.QuitGame called");

		if (VisWorld == null) {
			return;
		}

		if (mQuitGameDebounce > Time.time) {
			return;
		}
		
		mQuitGameDebounce = Time.time + 3;
		mIsQuittingGame = true;

		VisWorld.PageVisWorld.Clean3DAssets ();

		HUD.ShowLoadScreen(FLoc.GetString("GenericLoading.Title"), FLoc.GetString("GenericLoading.Body"), () => {

			FGameUtil.StartCoroutine(FApp.QuitGameCoroutine(() => {
				bool testNewUnlock = false;
				
				if(PlayerMeta != null && PlayerMeta.CampaignLevels.ContainsKey("FTUECampaign") && FAssetBundleManager.CanStartMap("MapStoryFTUE002")) {
					FLevelGroupInfo levelGroupInfo = PlayerMeta.CampaignLevels["FTUECampaign"];
					if(levelGroupInfo != null) {
						if(levelGroupInfo.Levels.ContainsKey("MapStoryFTUE001") && levelGroupInfo.Levels.ContainsKey("MapStoryFTUE002")) {
							FLevelSetInfo ls1 = levelGroupInfo.Levels["MapStoryFTUE001"];
							FLevelSetInfo ls2 = levelGroupInfo.Levels["MapStoryFTUE002"];
							if(ls1 != null && ls1.Difficulties != null && ls1.Difficulties.ContainsKey("Normal")
							   && ls2 != null && ls2.Difficulties != null && ls2.Difficulties.ContainsKey("Normal")) {
								FLevelInfo level1 = ls1.Difficulties["Normal"];
								FLevelInfo level2 = ls2.Difficulties["Normal"];
								
								if(level1 != null && level1.Wins > 0 && level2 != null && level2.Wins <= 0 && level2.Attempts <= 0) {
									testNewUnlock = true;
								}
							}
						}
					}
				}
				if(testNewUnlock) {
					if(!MetaConnection.IsEmbedded) {
						HUD.ShowLoadScreen(string.Empty, string.Empty);
					}
					IsStartingGame = true;
					HUD.PageSolo.HackStuffCampaignMode("FTUECampaign", "MapStoryFTUE002", "Normal");
					HUD.PageBlade.SetSubMode(FPageBlade.Modes.Solo, "Campaign");
					HUD.PageSolo.HandlePlayEvent();
				} else {
					if (mIsRestartingGame == false) {
						HUD.RemoveAllUIPages();
						HUD.PushPage(HUD.PageBlade, true, true);
					}
					mIsQuittingGame = false;
					if(QuitGameCompleteEvent != null) {
						QuitGameCompleteEvent();
					}
				}
			}));
		});
	}
	
	public static void RestartGame() {
		if(PlayerMeta == null) { return; }

		if (VisWorld != null && VisWorld.SimWorld != null) {
			bool player1IsAI = false;
			bool player2IsAI = false;
			FSimPlayer p1 = VisWorld.SimWorld.GetPlayer(1);
			FSimPlayer p2 = VisWorld.SimWorld.GetPlayer(2);
			if (p1 != null) {
				player1IsAI = p1.IsAI;
			}
			if (p2 != null) {
				player2IsAI = p2.IsAI;
			}
			string currentMapName = VisWorld.SimWorld.MapName;
			string diffString = VisWorld.SimWorld.Difficulty;
			int aiFactionDBID = VisWorld.SimWorld.AIFactionDBID;

			if (PageVisWorld != null) {
				PageVisWorld.FinishGame();
			}
			
			mIsRestartingGame = true;
			
			StartLocalSimGame(currentMapName, diffString, GetGameServerClient(PlayerMeta.GetCurrentSimDeck()), false, false, player1IsAI || player2IsAI, true, aiFactionDBID);
		}
	}
	
	#region Helper miscellaneous functions
	protected static bool CheckStartupYield() {
		float crt = Time.realtimeSinceStartup;
		if (crt - mLastStartupYieldTime < 0.5f) {
			return false;
		}
		mLastStartupYieldTime = crt;
		
		return true;
	}
	
	
	public static System.IO.Stream GetSimAssetStream(string filename) {
		filename = System.IO.Path.ChangeExtension(filename, null);
		string assetBundleKey = "TangoSimData/" + filename;
		TextAsset asset = FAssetBundleManager.Get<TextAsset>(assetBundleKey);
		if (asset == null) {
			return null;
		}

		System.IO.MemoryStream stream = new System.IO.MemoryStream(asset.bytes);
		return stream;
	}
	
	/// IWorld interface methods; the real implementation is in FVisWorld.cs
	public static void AddWorldAttachment(FGameObjectWrapper attachGOW) {
		if (VisWorld != null) {
			VisWorld.AddAttachment(attachGOW);
		}
	}
	
	public static void RemoveWorldAttachment(FGameObjectWrapper gow, bool dispose) {
		if (VisWorld != null) {
			VisWorld.RemoveAttachment(gow, dispose);
		}
	}
	
	public static Camera GetWorldCamera() {
		if (VisWorld!= null) {
			return VisWorld.Camera;
		}
		return null;
	}
	
	// This is still a faked method
	public static GameServerClient GetGameServerClient(FSimDeck deck) {
		if(PlayerMeta == null) { return null; }
		GameServerClient result = new GameServerClient();
		result.Deck = deck;
		result.Name = PlayerMeta.UserName;
		if (GuildManager.CurrentState == GuildManagerState.HasGuild) {
			result.GuildTag = GuildManager.Details.Tag;
			result.GuildName = GuildManager.Details.Name;
		}
		result.AvatarDBID = PlayerMeta.GetCurrentAvatarDBID();
		result.CrystalDBID = PlayerMeta.CurrentVanityCrystalDBID;
		result.RankedScore = PlayerMeta.RankedScore;
		return result;
	}

	public static string GetFriendlyNickname() {
		if (PlayerMeta == null) {
			return string.Empty;
		}
		return PlayerMeta.UserFriendlyName;
	}
	#endregion

	public static void StartManualServerSimGame(string mapName, string difficulty, GameServerClient gameServerClient) {
		mIsStartingGame = true;

		if (VisWorld != null) {
			DestroyVisWorld(false);
			DestroySimWorld();
		}

		if (string.IsNullOrEmpty(FConfig.GameServerAddress)) {
			return;
		}

		Guid clientGuid = Guid.Empty;
		try {
			clientGuid = new Guid(FConfig.GameServerClientGuid);
		} catch (Exception) {
		}

		FSimGameConnectionHelper.CreateAndConnect(FConfig.GameServerAddress, FConfig.GameServerPort, clientGuid, gameServerClient, Guid.NewGuid());
	}

	public static void StartHackMetaServerGame(GameModes gameMode, GameTypes gameType, string mapName, string difficulty, bool solo, GameServerClient gameServerClient, System.Action onBeforeSendRequest, System.Action<string> onFailed, System.Action onCreated) {
		if (PlayerMeta == null) {
			return;
		}

		mIsStartingGame = true;

		if (gameMode == GameModes.ManualServer) {
			StartManualServerSimGame(mapName, difficulty, gameServerClient);
			return;
		}

		FWebRequest request = FWebRequest.Post(FConfig.HackyMetaAddress + "CreateGame", new string[] {
			"NumPlayers", solo ? "1" : "2",
			"GameName", PlayerMeta.UserName + "'s Game",
			"MapName", mapName,
			"Difficulty", difficulty,
			"ClientBuildNumber", FVersionInfo.CoreBuildNumber.ToString()
		});

		if (onBeforeSendRequest != null) {
			onBeforeSendRequest();
		}

		request.Send((FWebRequest r) => {
			if (r.Success) {
				FHackyMetaResponseCreateGame response = FHackyMetaResponse.CreateFromJson<FHackyMetaResponseCreateGame>(r.ResponseString);
				if (response == null || response.Result != "Ok") {
					string reason;
					if (response != null) {
						reason = response.Result;
					} else {
						reason = "response was null";
					}
					if (onFailed != null) {
						onFailed(reason);
					}
					return;
				}

				FSimGameInfo game = response.Game;
				FSimGameConnectionHelper.CreateAndConnect(game.IP, game.Port, game.ClientGuid, null, game.GameGuid);
				if (onCreated != null) {
					onCreated();
				}
			} else {
				string error = r.ErrorString + " -- " + r.ResponseString;
				if (onFailed != null) {
					onFailed(error);
				}
			}
		});
	}

	public static void FinishStartServerSimGame(FSimGameConnectionHelper helper, FGameServerMessageConnectResponse response) {
		SimWorld = new FSimWorld(SimModes.Client);
		SimWorld.LoadClientInfoCallback = FSaveGameClientInfo.LoadClientInfo;
		SimWorld.SaveClientInfoCallback = FSaveGameClientInfo.SaveClientInfo;
		SimWorld.Init(response);

		HUD.ShowLoadScreen(string.Empty, string.Empty, FVisWorld.Init(SimWorld, helper, response.ControlPlayerID, false));
	}

	public static void StartLocalSimGame(FSimWorld simWorld, bool alreadyStarted, int controlPlayerID = 1) {
		mIsStartingGame = true;

		if (VisWorld != null) {
			DestroyVisWorld(false);
			DestroySimWorld();
		}

		SimWorld = simWorld;

		if (!alreadyStarted) {
			Fix64 pregameTimer;
			if (SimWorld.ShouldUsePregameTimer()) {
				pregameTimer = FSimWorld.cDefaultPregameTimer;
			} else {
				pregameTimer = Fix64.MinusOne;
			}
			SimWorld.EnterPregame(pregameTimer);

			if (SimWorld.SimMode != SimModes.Server && SimWorld.SimMode != SimModes.Local) {
				SimWorld.StartNextPlayerTurn();
			}
		}

		HUD.ShowLoadScreen(string.Empty, string.Empty, FVisWorld.Init(SimWorld, null, controlPlayerID, alreadyStarted));
	}

	public static void StartLocalSimGame(string mapName, string difficultyString, GameServerClient gameServerClient, bool randomizePlayerOrder, bool forcePlayer1AI, bool forcePlayer2AI, bool removeTurnTimer = true, int aiFactionDBID = 0) {
		mIsStartingGame = true;

		FSimWorld simWorld = new FSimWorld(SimModes.Local);
		simWorld.LoadClientInfoCallback = FSaveGameClientInfo.LoadClientInfo;
		simWorld.SaveClientInfoCallback = FSaveGameClientInfo.SaveClientInfo;

		bool initFlag = false;
		simWorld.Init(mapName, difficultyString, -1, FCoreUtil.GenerateRandomGuid(), initFlag, aiFactionDBID);

		List<int> humanPlayerIndices = new List<int>();
		for (int i = 0; i < simWorld.Players.Count; i++) {
			if (simWorld.Players[i].IsHuman) {
				humanPlayerIndices.Add(i);
			}
		}

		int localPlayerID = 1;
		if (randomizePlayerOrder) {
			localPlayerID = humanPlayerIndices[FRandom.Generic.RangeIntExclusive(0, humanPlayerIndices.Count)];
		} else if (simWorld != null) {
			for (int i = 0; i < simWorld.Players.Count; i++) {
				if (simWorld.Players[i].IsHuman) {
					localPlayerID = i;
				}
			}
		}

		int otherPlayerID;
		if (localPlayerID == 1) {
			otherPlayerID = 2;
		} else {
			otherPlayerID = 1;
		}

		FSimPlayer localPlayer = simWorld.GetPlayer(localPlayerID);
		if (localPlayer == null) {
			mIsStartingGame = false;
			mIsRestartingGame = false;
			return;
		}
		localPlayer.SetPlayerData(gameServerClient);

		if (forcePlayer1AI) {
			FSimPlayer player1 = simWorld.GetPlayer(localPlayerID);
			if (player1 != null) {
				player1.ConvertToAI(false);
			}
		}

		if (forcePlayer2AI) {
			FSimPlayer player2 = simWorld.GetPlayer(otherPlayerID);
			if (player2 != null) {
				if (player2.VisibleName == player2.Name) {
					player2.VisibleName = NameGenerator.GetName();
				}
				player2.ConvertToAI(false);
			}
		}

		if (removeTurnTimer && !simWorld.IgnoreTimerOverride) {
			simWorld.RegularTurnTimer = Fix64.Zero;
		}

		StartLocalSimGame(simWorld, false, localPlayerID);
	}

	public static string SavegamePath {
		get {
			return FUtil.PersistentDataPath + "/Savegames/";
		}
	}
	
	public static string GetFullSavegamePath(string name) {
		return SavegamePath + name + ".TangoSave";
	}
	
	public static string GetFullRecordGamePath(string name) {
		return SavegamePath + name + ".TangoRecord";
	}
	
	public static void PlayRecordGame(string name) {
		/// Mark we dont want to revert data for page vis world, since we started playback
		/// from a record game.
		if(VisWorld!=null && VisWorld.PageVisWorld != null) {
			VisWorld.PageVisWorld.DontRevertData = true;
		}
		
		/// Create saved game
		FSimWorld saved_sim_world = new FSimWorld (SimModes.Server);
		try {
			saved_sim_world.LoadClientInfoCallback = FSaveGameClientInfo.LoadClientInfo;
			saved_sim_world.SaveClientInfoCallback = FSaveGameClientInfo.SaveClientInfo;
			saved_sim_world.LoadRecordGame (GetFullRecordGamePath (name), name);
		} catch (Exception) {
			FConsoleCore.Error ("Failed to load record game: " + name);

			FSim.RevertToCanonicalData ();
			QuitGame ();
			return;
		}
		
		FConsoleCore.Output ("Started record game playback: " + name);
		
		/// Kick off this local sim game
		StartLocalSimGame (saved_sim_world, true, 1);
	}
	
	public static void PurgeFiles() {
	}
	
	
	protected static void UpdateLogHandler(ref string text, bool forUnityConsole) {
		if(forUnityConsole) { return; }

		text = "(" + System.DateTime.UtcNow.ToString ("yyyy-dd-MM HH:mm:ss.fffZ") + ") " + text;
	}
	
	//achievements
		
	/// Function called when a new campaign level is unlocked
	public static void NewCampaignLevelUnlocked(string campaignName, string levelSetName, string difficulty) {
		
	}
	
	/// Function called when a new challenge level is unlocked
	public static void NewChallengeLevelUnlocked(string challengeName, string levelSetName, string difficulty) {
		
	}
	
	/// Function called when a new feature is unlocked
	public static void NewFeatureUnlocked(TangoMeta.PlayerFeatures feature) {
	}
	
	/// Unlock a new picture on the current player account
	public static void NewAvatarUnlocked(string avatarName) {
	}
	
	/// Unlock a vanity crystal on the current player account
	public static void NewVanityCrystalUnlocked(int crystalDBID) {
	}

	public static void HandleXPChanged(object sender, PlayerXpChangedEvent e) {
		if (e == null) {
			return;
		}

		if (e.LevelChanged == false) {
			return;
		}

		
	}
	
	public static bool OnMobile() {
		return true;
	}

	protected static bool OverrideIsSmallScreen() {
		return false;
	}

	protected static bool CalculateOnMobileSmallScreen() {
		// Allow overriding this with a PlayerPref:
		if (PlayerData.MobileUIParadigm == FPlayerData.MobileUIParadigms.SmallScreen) {
			return true;
		}

		// Switch to small screen UI on any phone-sized device
		// Using mm as the unit of measure:
		// 4.89 x 2.89 is the size of an iPhone 5
		// 5.98 x 3.57 is the size of an iPhone 6Plus
		// 7.56 x 5.04 is the size of a Nexus 7
		if (Screen.dpi > 0.0f) {
			float widthMM = Screen.width / Screen.dpi;
			float heightMM = Screen.height / Screen.dpi;
			float diagonalMM = Mathf.Sqrt((widthMM * widthMM) + (heightMM * heightMM));

			if (diagonalMM < 6.1f) {
				return true;
			}
		}

		// Scene specific code:
		if (OverrideIsSmallScreen()) {
			return true;
		}

		return false;
	}

	public static bool OnMobileSmallScreen() {
		bool isSmallScreen = CalculateOnMobileSmallScreen();
		Futile.OnSmallScreen = isSmallScreen;
		return isSmallScreen;
	}

	public static bool OnMobileLargeScreen() {
		bool isSmallScreen = CalculateOnMobileSmallScreen();
		Futile.OnSmallScreen = isSmallScreen;
		return !isSmallScreen;
	}

	public static float GetIPhoneXCornerOffset () {
		if (OnIPhoneX()) {
			return cIPhoneXCornerOffset;
		}
		return 0.0f;
	}

	public static bool GetIPhoneXNotchOnLeft () {
		if (!OnIPhoneX()) {
			return false;
		}

		if (Futile.Screen == null) {
			return false;
		}

		if (Futile.Screen.CurrentOrientation == ScreenOrientation.LandscapeLeft ||
			Futile.Screen.CurrentOrientation == ScreenOrientation.LandscapeLeft) {
			return true;
		}

        ScreenOrientation screenOrientation = Futile.Screen.GetScreenOrientationFromDevice(true);
		if (screenOrientation == ScreenOrientation.Portrait || screenOrientation == ScreenOrientation.PortraitUpsideDown) {
			return true;
		}

		return false;
	}
	
	public static bool OnIPhoneX() {
		return false;
	}
	
	public static bool OnVeryWideScreen() {
		float aspect = (float)Screen.width / (float)Screen.height;
		float errorFactor = 0.1f;

		if (FConfigCore.WideScreenSupport && aspect > cSixteenByNine + errorFactor) {
			return true;
		}
		return false;
	}
	
	public static float GetMaxAspectRatio() {
		float result = cSixteenByNine;
		float aspect = (float)Screen.width / (float)Screen.height;
		if (FConfigCore.WideScreenSupport && aspect > cSixteenByNine) {
			result = aspect;
		}
		return result;
	}

	public static bool HasFinishedFTUE() {
		if (PlayerMeta == null) {
			return false;
		}
		if (PlayerMeta.FTUEDone) {
			return true;
		}

		int numberFTUELevels = 0;
		int levelsDone = GetLastFTUEFinished (out numberFTUELevels);

		return levelsDone >= numberFTUELevels;
	}

	public static int GetLastFTUEFinished(out int numberFTUELevels) {
		numberFTUELevels = 0;
		if (PlayerMeta == null) {
			return -1;
		}
		FLevelGroupInfo ftueInfo = PlayerMeta.GetCampaignLevelGroupInfo("FTUECampaign");
		if (ftueInfo == null) {
			return -1;
		}

		int result = -1;
		foreach (FLevelSetInfo levelInfo in ftueInfo.Levels.Values) {
			FLevelInfo info = levelInfo.GetLevelInfo("Normal");
			if (info == null) {
				continue;
			}
			++numberFTUELevels;
			if (info.Wins > 0) {
				++result;
			}
		}

		if (PlayerMeta.FTUEDone) {
			return numberFTUELevels;
		}

		return result;
	}

	public static int GetLastLevelFinished(string levelGroup, out int numberPackLevels) {
		numberPackLevels = 0;
		if (PlayerMeta == null) {
			return -1;
		}
		FLevelGroupInfo packInfo = PlayerMeta.GetCampaignLevelGroupInfo(levelGroup);
		if (packInfo == null) {
			return -1;
		}
		
		int result = -1;
		foreach (FLevelSetInfo levelInfo in packInfo.Levels.Values) {
			FLevelInfo info = levelInfo.GetLevelInfo("Normal");
			if (info == null) {
				continue;
			}
			++numberPackLevels;
			if (info.Wins > 0) {
				++result;
			}
		}
		
		return result;
	}

	public bool ConnectedToSpitfire() {
		if (MetaConnection == null) {
			return false;
		}

		return MetaConnection.SupportsBotNetMessages;
	}


	public static void VisWorldInitDone() {
		mIsStartingGame = false;
		mIsRestartingGame = false;
	}


	public static bool IsFTUELevel(string mapName) {
		if (PlayerMeta == null) {
			return false;
		}

		FLevelGroupInfo levelGroupInfo = PlayerMeta.GetCampaignLevelGroupInfo("FTUECampaign");
		if (levelGroupInfo == null) {
			return false;
		}

		foreach (string current in levelGroupInfo.Levels.Keys) {
			if (current == mapName) {
				return true;
			}
		}

		return false;
	}


        

	public static bool FakePVPsDone() {
		if (PlayerMeta == null) {
			return false;
		}
		if (!PlayerMeta.IsFlowProgressComplete(FlowProgress.FakePVP1)) { return false; }
		if (!PlayerMeta.IsFlowProgressComplete(FlowProgress.FakePVP2)) { return false; }
		if (!PlayerMeta.IsFlowProgressComplete(FlowProgress.FakePVP3)) { return false; }

		return true;
	}

	#region Save Games
	//! Example implementation of save game integration
	[SaveVersion(0)]
	static public class FSaveGameClientInfo
	{
		public static void ClearSaveGameClientInfo() {
			LoadedVisTriggerManager = null;
		}

		public static void SaveClientInfo(FSavegameWriter writer) {
			//! Write the trigger manager
			FVisTriggerManager triggerManager = null;
			if (FApp.VisWorld != null && FApp.VisWorld.Triggers != null) {
				triggerManager = FApp.VisWorld.Triggers;
			}
			FSaveRef.WriteRef(writer, triggerManager);
		}
		
		public static void LoadClientInfo(FSavegameReader reader) {
			//! Read the trigger manager
			LoadedVisTriggerManager = FSaveRef.ReadRef<FVisTriggerManager>(reader);
		}

		public static FVisTriggerManager LoadedVisTriggerManager = null;
	}
	#endregion
}
