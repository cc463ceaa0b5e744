using System;
using UnityEngine;

using TangoSim;
using TangoMeta;
using TangoMetaShared;

#if UNITY_EDITOR
using UnityEditor;
#endif

using Object = UnityEngine.Object;

// Various features which can be turned on/off. Mainly just for
// Hero Academy purposes, but could extend to other configs if useful.
public class FConfig : FConfigCore
{
	public static bool ShowDialogOnBlockedMetaCall = false;		// files a silent bug report when a meta call fails; for debugging

	// hacks
	public static bool HackRelayoutStackedPages = true;

	// Steam
	public static bool UseSteam = false;
	public static uint SteamAppId = 0;

	// Meta Server Mode
	public static MetaManagerMode MetaServerMode = MetaManagerMode.Online;
	public static string MetaServerString = string.Empty; // For sandbox testing, should be url to your local PC, like ws://192.168.2.1:8088/
	public static string MetaServerName = "embedded"; // name of the openway server to use. If sandbox string is non-empty, we use that and ignore name.
	public static string MetaServerLogs = string.Empty; // path to where we should store logs. Should be the same between client and server. Logs are disabled when path is null/empty.
	public static int MetaClientReconnectTimeoutSeconds = 30;

	// Password reset URL
	public static string PasswordResetURL = "https://www.publisher.example";

	// Social and wiki URLs
	public static string FacebookSocialURL = "https://www.facebook.com/ExampleGameApp/";
	public static string TwitterSocialURL = "https://twitter.com/examplegame";
	public static string YouTubeSocialURL = "https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID";
	public static string TwitchSocialURL = "https://www.twitch.tv/examplegame";
	public static string RedditSocialURL = "https://www.reddit.com/r/ExampleGame/";
	public static string GamepediaWikiURL = "https://examplegame.gamepedia.com/Example_Game_Wiki";

	// Analytics
	public static string AnalyticsServerMode = "Sandbox";
	public static string AnalyticsServerURL = string.Empty; // when given, the analytics server used in place of the mode's, like http://127.0.0.1:8090

	// Music
	private static bool mMusic = true;
	public static bool Music
	{
		get { return mMusic; }
		set
		{
			if (FApp.SoundManager != null && !value)
			{
				FApp.SoundManager.FadeOutMusic(1.0f);
			}

			mMusic = value;
		}
	}

	// Server-client communication timing parameters
	public static int WebSocketPingIntervalSeconds = 20;
	public static int BatchQueueTimeoutSeconds = 2;
	public static int BatchResponseTimeoutSeconds = 30;
	public static int BatchResponseConcernTimeSeconds = 5;
	public static int BatchAgeConcernTimeSeconds = 5;
	public static int BatchConcernCommandCount = 5;
	public static int BatchBlockCommandCount = 10;
	public static int BatchAgeBlockTimeSeconds = 10;
	public static int DisconnectedConcernTimeoutSeconds = 10;
	public static int DisconnectedModalTimeoutSeconds = 60;

	public static bool BugButtonOpensForum = true;

	public static bool NewCrafting = true;

	protected static int mGetScoresCacheSeconds = 30;
	public static int GetScoresCacheSeconds
	{
		get { return mGetScoresCacheSeconds; }
		set { mGetScoresCacheSeconds = value; }
	}

	public static int mAntialias = -1;
	public static int mBitDepth = -1;

	public static int Antialias
	{
		get { return mAntialias; }
		set { mAntialias = value; }
	}
	public static int BitDepth
	{
		get { return mBitDepth; }
		set {
			mBitDepth = value;
			if (mBitDepth == 16)
			{
			}
			else if (mBitDepth == 32)
			{
			}
		}
	}
	
	// Leaderboards
	public static bool EnableLeaderboards = false;
	public static float MatchmakingWaitTime = 300;  // this is about half the amount of time it takes the matchmaking process to time out
	public static float JoinServerWaitTime = 20;  // this is the amount of time the join server response queue will keep reattempting a connection.
	public static string LeaderboardsUri = "http://www.example.com/leaderboards?currentUser={0}";

	// Game client
	public static bool PNGScreenshots = false;
	public static bool FinalCrashDialog = false;
	public static bool DropZonePrototype = false;

	// Campaign levels
	public static bool LoadGamePaused = false;
	public static bool BowtiesAreCool = false;
	public static bool EnsureDefeat = false;

	// Killcam settings.
	public static bool KillCam = false;

	// Local automation: the class name of the FLocalAutomationMode to run (e.g. FLocalAutomationModeLocalAIBattles); empty runs none.
	public static string LocalAutomationMode = string.Empty;

	// Console
	protected static float mConsoleAlpha = 1f;
	protected static float mConsoleHeight = 0.4f;
	protected static bool mAllConsoleOutput = false;
	public static float ConsoleAlpha
	{
		get { return mConsoleAlpha; }
		set
		{
			mConsoleAlpha = value;
			if (FApp.HUD != null)
			{
				FApp.HUD.SetConsoleAlpha(value);
			}
		}
	}
	public static float ConsoleHeight
	{
		get { return mConsoleHeight; }
		set
		{
			mConsoleHeight = value;
			if (FApp.HUD != null)
			{
				FApp.HUD.SetConsoleHeight(value);
			}
		}
	}
	public static bool AllConsoleOutput
	{
		get { return mAllConsoleOutput; }
		set
		{
			mAllConsoleOutput = value;

			FConsole.AllConsoleOutputChanged();
		}
	}

	// Facilitator client settings
	public static string FacilitatorIP = null;
	public static int FacilitatorPort = -1;

	//Master Server client settings
	public static string MasterServerIP = null;
	public static int MasterServerPort = -1;

	// For bug reporting
	public static bool AlwaysUseNAT = true; // default to using NAT as the protocol for bugs

	public static string BugReportEmail = "playtest@devstudio.example";
	public static string BugReportBCC = "bugtracker@mail.example";
	public static string SupportEmail = "support@publisher.example";

	// Legacy "Meta Server"
	public static string HackyMetaAddress = "http://metahost.example:8080/";

	public static bool TestNewUnitSelection = false;

	// Game Server
	public static int GameServerPort = 4895;
	public static string GameServerAddress = null; // note that if a ServerIP is set, we will NOT create our own game server
	public static string GameServerClientGuid = null; // use for random hack in emergencies: client will connect to this guid; note that a game server has its own guid
	public static bool Pregame3DTest = true;
	public static int CommandQueueLimit = -1;

	// Steam
	public static string DefaultServerSteamID = string.Empty;

	// Misc
	public static bool AttacksClearsAP = true;
	public static bool CrystalWIP = true;
	public static bool UseOutline = false;
	public static bool UseFakeEmailForNewUsers = false;

	// Player/team colors
	protected static string mPlayerColor0 = "ffff8f"; // {255, 255, 143}
	protected static string mPlayerColor1 = "2f2ff8"; // { 47,  47, 248}
	protected static string mPlayerColor2 = "f81f1f"; // {248,  31,  31}
	protected static string mPlayerColor3 = "66FF66"; // {102, 255, 102}

	protected static string mPlayerColorB0 = "ffff8f"; // {255, 255, 143}
	protected static string mPlayerColorB1 = "2f2ff8"; // { 47,  47, 248}
	protected static string mPlayerColorB2 = "f81f1f"; // {248,  31,  31}
	protected static string mPlayerColorB3 = "66FF66"; // {102, 255, 102}

	protected static string mPlayerColor0UIColor1 = "e9f100"; // {233, 241,   0}
	protected static string mPlayerColor1UIColor1 = "04c5f1"; // {  4, 197, 241}
	protected static string mPlayerColor2UIColor1 = "fc1500"; // {252,  21,   0}
	protected static string mPlayerColor3UIColor1 = "00fc54"; // {  0, 252,  84}

	protected static string mPlayerColor0UIColor2 = "ffffca"; // {255, 255, 202}
	protected static string mPlayerColor1UIColor2 = "76e4fc"; // {118, 228, 252}
	protected static string mPlayerColor2UIColor2 = "ff89a5"; // {255, 137, 165}
	protected static string mPlayerColor3UIColor2 = "b6f1b4"; // {182, 241, 180}

	public static string PlayerColor0
	{
		get { return mPlayerColor0; }
		set { mPlayerColor0 = value; FVisWorld.cDefaultPlayerColors[0] = FUtil.ColorFromHex(mPlayerColor0); }
	}
	public static string PlayerColor1
	{
		get { return mPlayerColor1; }
		set { mPlayerColor1 = value; FVisWorld.cDefaultPlayerColors[1] = FUtil.ColorFromHex(mPlayerColor1); }
	}
	public static string PlayerColor2
	{
		get { return mPlayerColor2; }
		set { mPlayerColor2 = value; FVisWorld.cDefaultPlayerColors[2] = FUtil.ColorFromHex(mPlayerColor2); }
	}
	public static string PlayerColor3
	{
		get { return mPlayerColor3; }
		set { mPlayerColor3 = value; FVisWorld.cDefaultPlayerColors[3] = FUtil.ColorFromHex(mPlayerColor3); }
	}

	public static string PlayerColorB0
	{
		get { return mPlayerColorB0; }
		set { mPlayerColorB0 = value; FVisWorld.cDefaultPlayerColorsB[0] = FUtil.ColorFromHex(mPlayerColorB0); }
	}
	public static string PlayerColorB1
	{
		get { return mPlayerColorB1; }
		set { mPlayerColorB1 = value; FVisWorld.cDefaultPlayerColorsB[1] = FUtil.ColorFromHex(mPlayerColorB1); }
	}
	public static string PlayerColorB2
	{
		get { return mPlayerColorB2; }
		set { mPlayerColorB2 = value; FVisWorld.cDefaultPlayerColorsB[2] = FUtil.ColorFromHex(mPlayerColorB2); }
	}
	public static string PlayerColorB3
	{
		get { return mPlayerColorB3; }
		set { mPlayerColorB3 = value; FVisWorld.cDefaultPlayerColorsB[3] = FUtil.ColorFromHex(mPlayerColorB3); }
	}

	public static string PlayerColor0UIColor1
	{
		get { return mPlayerColor0UIColor1; }
		set { mPlayerColor0UIColor1 = value; FVisWorld.cDefaultUIColors1[0] = FUtil.ColorFromHex(mPlayerColor0UIColor1); }
	}
	public static string PlayerColor1UIColor1
	{
		get { return mPlayerColor1UIColor1; }
		set { mPlayerColor1UIColor1 = value; FVisWorld.cDefaultUIColors1[1] = FUtil.ColorFromHex(mPlayerColor1UIColor1); }
	}
	public static string PlayerColor2UIColor1
	{
		get { return mPlayerColor2UIColor1; }
		set { mPlayerColor2UIColor1 = value; FVisWorld.cDefaultUIColors1[2] = FUtil.ColorFromHex(mPlayerColor2UIColor1); }
	}
	public static string PlayerColor3UIColor1
	{
		get { return mPlayerColor3UIColor1; }
		set { mPlayerColor3UIColor1 = value; FVisWorld.cDefaultUIColors1[3] = FUtil.ColorFromHex(mPlayerColor3UIColor1); }
	}

	public static string PlayerColor0UIColor2
	{
		get { return mPlayerColor0UIColor2; }
		set { mPlayerColor0UIColor2 = value; FVisWorld.cDefaultUIColors2[0] = FUtil.ColorFromHex(mPlayerColor0UIColor2); }
	}
	public static string PlayerColor1UIColor2
	{
		get { return mPlayerColor1UIColor2; }
		set { mPlayerColor1UIColor2 = value; FVisWorld.cDefaultUIColors2[1] = FUtil.ColorFromHex(mPlayerColor1UIColor2); }
	}
	public static string PlayerColor2UIColor2
	{
		get { return mPlayerColor2UIColor2; }
		set { mPlayerColor2UIColor2 = value; FVisWorld.cDefaultUIColors2[2] = FUtil.ColorFromHex(mPlayerColor2UIColor2); }
	}
	public static string PlayerColor3UIColor2
	{
		get { return mPlayerColor3UIColor2; }
		set { mPlayerColor3UIColor2 = value; FVisWorld.cDefaultUIColors2[3] = FUtil.ColorFromHex(mPlayerColor3UIColor2); }
	}

	// Disable music intensity levels, playing only intensity level 0 for the duration of the game
	public static bool DisableMusicIntensityLevels { get; set; }

	// Number of seconds between requesting object diffs automatically.
	public static Fix64 AutoObjectDiffInterval { get; set; }

	public static bool LogFileOn { get; set; }		// log file for debug purposes

	public static bool ColorBlindFPSGraph { get; set; }	// change FPS graph colors

	// Force Locale
	public static string ForceLocale { get; set; }
	public static string ForceLanguage { get; set; }

	// Vanity rotation
	public static float VanityRotationX = 10.0f;
	public static float VanityRotationY = -78.0f;
	public static float VanityRotationZ = -42.0f;

	public static bool ShowRestart { get; set; }

	public static FSavegameCompressionMode SavegameCompressionMode = FSavegameCompressionMode.None;

	public static bool ManaGlobe = false;
	public static bool ForceResFromSettings = true;
	public static bool AllowGameRestart = false;
	public static bool LogPageReward = false;

	public static string TestS3Logs = null; // write something resembling a username if you want to test saving logs to s3

	public static bool TestRangeIcons = false; // Shows the green pad if you hover over a unit looking at ranges
	public static bool TestRangeFence = false; // Rebuild the unit walk range mesh halfway through the fence drawing process.

	public static bool HideRecordGameUI = false; // Recording a video? no need for record and playback button
	public static bool AutoStartRecordGamePlayback = false;
}
