using TangoSim;
using UnityEngine;

// Example of a derived console class. Declares other commands as static
// classes with attributes. Other console commands could also be placed in this file.
public class FConsole : FConsoleCore
{
	// history size - static history used in Awake so it can be set from script exec
	public const int cDefaultHistorySize = 1024;

	// initialize (cannot use an Awake function, due to MonoBehaviours and inheritance)
	public static void Init()
	{
		// initialize
		mDerivedType = typeof(FConsole);
		// The history buffer is rebuilt on every Init, so any earlier entries are dropped; the
		// size is fixed at cDefaultHistorySize.
		mHistory = new CircularBuffer<FConsoleHistoryEntry>(cDefaultHistorySize, true);
		// Log warnings and errors are always forwarded, while plain output is forwarded only when
		// AllConsoleOutput is on; AllConsoleOutputChanged applies that rule.
		FLog.WarningEvent += WarningFromLog;
		FLog.ErrorEvent += ErrorFromLog;
		FConsole.AllConsoleOutputChanged();
		FConsoleCore.OutputEvent += HandleOutput;
		FConsoleCore.WarningEvent += HandleWarning;
		FConsoleCore.ErrorEvent += HandleError;
		// The base Init runs after the handlers are attached, so anything it writes already
		// reaches them.
		FConsoleCore.Init();

		// push the commands of some other classes
		FConsoleCore.Add(typeof(FConsoleCommands));
		// Commands from these static classes are registered after the base console is initialised.
		FConsoleCore.Add(typeof(FConsoleCommandsConfig));
	}

	/// <summary>
	/// Re-entrancy guard shared by the three Handle methods: while one runs, any nested call
	/// returns at once.
	/// </summary>
	protected static int ProcessingOutput = 0;

	// handle output from Debug.Log()
	public static void HandleOutput(string str)
	{
		// A nested call would detach and reattach the log handler a second time, so it is dropped.
		if (ProcessingOutput >= 1)
		{
			return;
		}
		++ProcessingOutput;
		// The log handler is detached while this runs, so nothing logged here loops back into the
		// console.
		FLog.OutputEvent -= OutputFromLog;
		// Console text goes on to the log (and the log file) unless it came from there.
		if (ProcessingFromLog <= 0)
		{
			Debug.Log(str);
		}
		// Output is reattached only when AllConsoleOutput is on, matching AllConsoleOutputChanged.
		if (FConfig.AllConsoleOutput)
		{
			FLog.OutputEvent += OutputFromLog;
		}
		--ProcessingOutput;
	}
	// handle warning from Debug.LogWarning()
	public static void HandleWarning(string str)
	{
		if (ProcessingOutput >= 1)
		{
			return;
		}
		++ProcessingOutput;
		// Warnings are always reattached below, unlike plain output.
		FLog.WarningEvent -= WarningFromLog;
		// Console text goes on to the log (and the log file) unless it came from there.
		if (ProcessingFromLog <= 0)
		{
			Debug.LogWarning(str);
		}
		FLog.WarningEvent += WarningFromLog;
		--ProcessingOutput;
	}
	// handle error from Debug.LogError()
	public static void HandleError(string str)
	{
		if (ProcessingOutput >= 1)
		{
			return;
		}
		++ProcessingOutput;
		// Errors are always reattached below, unlike plain output.
		FLog.ErrorEvent -= ErrorFromLog;
		// Console text goes on to the log (and the log file) unless it came from there.
		if (ProcessingFromLog <= 0)
		{
			Debug.LogError(str);
		}
		FLog.ErrorEvent += ErrorFromLog;
		--ProcessingOutput;
	}

	/// <summary>
	/// Depth counter for calls that arrive from FLog.
	/// </summary>
	protected static int ProcessingFromLog = 0;
	public static void OutputFromLog(string str, bool unityLog)
	{
		++ProcessingFromLog;
		// Only messages flagged as Unity log messages are echoed to the console.
		if (unityLog)
		{
			Output(str);
		}
		--ProcessingFromLog;
	}
	public static void WarningFromLog(string str, bool unityLog)
	{
		++ProcessingFromLog;
		if (unityLog)
		{
			Warning(str);
		}
		--ProcessingFromLog;
	}
	public static void ErrorFromLog(string str, bool unityLog)
	{
		++ProcessingFromLog;
		if (unityLog)
		{
			Error(str);
		}
		--ProcessingFromLog;
	}

	/// <summary>
	/// Called from the FConfig.AllConsoleOutput setter. Removing first and then adding keeps at
	/// most one subscription, even when this runs repeatedly with the flag on.
	/// </summary>
	public static void AllConsoleOutputChanged()
	{
		FLog.OutputEvent -= OutputFromLog;
		if (FConfig.AllConsoleOutput)
		{
			FLog.OutputEvent += OutputFromLog;
		}
	}
}

/// <summary> Commands within the program's console bindable via script exec. </summary>
public static class FConsoleCommands
{
	///------ FApp.Load
	[ConsoleCommand("Loads the specifed map (with Normal difficulty).")]
	public static void Load(string mapName)
	{
		// The deck comes from PlayerMeta, so loading is refused without it.
		if (FApp.PlayerMeta == null)
		{
			FConsole.Error("No meta.");
			return;
		}
		if (FCoreUtil.Valid(mapName) == false)
		{
			FConsole.Error("Invalid or empty map name.");
			return;
		}
		// A map name that does not exist is ignored without any message.
		if (TangoSim.FSim.DoesSimMapExist(mapName))
		{
			bool forSandboxTestPage = false;
			bool isTutorial = false;
			bool playerGoesFirst = false;
			// The difficulty is always "Normal" here; LoadDifficulty passes it through unchanged.
			FApp.StartLocalSimGame(mapName, "Normal", FApp.GetGameServerClient(FApp.PlayerMeta.GetCurrentSimDeck()), forSandboxTestPage, isTutorial, playerGoesFirst, true);
		}
	}
	[ConsoleCommand("Loads the specifed map with specified difficulty.")]
	public static void LoadDifficulty(string mapName, string difficulty)
	{
		if (FApp.PlayerMeta == null)
		{
			FConsole.Error("No meta.");
			return;
		}
		if (FCoreUtil.Valid(mapName) == false)
		{
			FConsole.Error("Invalid or empty map name.");
			return;
		}
		// A map name that does not exist is ignored without any message.
		if (TangoSim.FSim.DoesSimMapExist(mapName))
		{
			bool forSandboxTestPage = false;
			bool isTutorial = false;
			bool playerGoesFirst = false;
			FApp.StartLocalSimGame(mapName, difficulty, FApp.GetGameServerClient(FApp.PlayerMeta.GetCurrentSimDeck()), forSandboxTestPage, isTutorial, playerGoesFirst, true);
		}
	}
	///------ FApp.MainMenu
	[ConsoleCommand("Goes to main menu.")]
	public static void MainMenu()
	{
		// The worlds are torn down before the UI stack is cleared and the main page pushed.
		FApp.DestroyVisWorld(true);
		FApp.DestroySimWorld();
		FApp.HUD.RemoveAllUIPages();
		FApp.HUD.PushPage(FApp.HUD.PageBlade, false, false);
	}
	///------ Game saving and load
	[ConsoleCommand("Loads a game.")]
	public static void LoadGame(string name)
	{
		if (FApp.VisWorld != null && FApp.VisWorld.PageVisWorld != null)
		{
			// Keeps the current view from reverting data while the new world loads.
			FApp.VisWorld.PageVisWorld.DontRevertData = true;
		}
		FSimWorld newSimWorld = new FSimWorld(SimModes.Local);
		try
		{
			newSimWorld.LoadClientInfoCallback = FApp.FSaveGameClientInfo.LoadClientInfo;
			newSimWorld.SaveClientInfoCallback = FApp.FSaveGameClientInfo.SaveClientInfo;
			newSimWorld.Load(FApp.GetFullSavegamePath(name));
		}
		catch (System.Exception)
		{
			// On failure the canonical sim data is restored and the game is quit, not resumed.
			FConsole.Error("Failed to load game: " + name);
			// reload canonical sim
			FSim.RevertToCanonicalData(false);
			// leave game state more or less in shutdown state, for now
			FApp.QuitGame();
			return;
		}
		FConsole.Output("Loaded game: " + name);
		// Starts only after a successful load; the new world replaces the current one.
		FApp.StartLocalSimGame(newSimWorld, true, 1);
	}
	[ConsoleCommand("Saves a game.")]
	public static void SaveGame(string name)
	{
		FVisWorld visWorld = FApp.VisWorld;
		if (visWorld == null)
		{
			// Without a running game there is nothing to save, and no message is shown.
			return;
		}
		try
		{
			FSimWorld simWorld = visWorld.SimWorld;
			simWorld.Save(FApp.GetFullSavegamePath(name), true, FConfig.SavegameCompressionMode);
		}
		catch (System.Exception)
		{
			FConsole.Error("Failed to save game: " + name);
			return;
		}
		FConsole.Output("Saved game: " + name);
	}
	[ConsoleCommand("Starts recording the game.")]
	public static void StartRecordGame(string name)
	{
		if (FApp.VisWorld == null)
		{
			return;
		}
		// A second recording cannot start while one is already running.
		if (FApp.VisWorld.SimWorld.IsRecordingGame)
		{
			FConsole.Error("Already recording a game. You can use StopRecordGame to stop it.");
			return;
		}
		try
		{
			FApp.VisWorld.SimWorld.StartRecordGame(FApp.GetFullRecordGamePath(name), true, FConfig.SavegameCompressionMode);
		}
		catch (System.Exception)
		{
			FConsole.Error("Failed to start record game: " + name);
			return;
		}
		// Reported only if StartRecordGame did not throw.
		FConsole.Output("Started record game: " + name);
	}
	[ConsoleCommand("Stops recording the game.")]
	public static void StopRecordGame()
	{
		if (FApp.VisWorld == null)
		{
			return;
		}
		if (FApp.VisWorld.SimWorld.IsRecordingGame == false)
		{
			FConsole.Warning("Nothing to stop -- not currently recording a game");
			return;
		}
		FApp.VisWorld.SimWorld.StopRecordGame();
		FConsole.Output("Stopped recording game");
	}
	[ConsoleCommand("Plays back a record game.")]
	public static void PlayRecordGame(string name)
	{
		// No checks are made here; everything is left to FApp.PlayRecordGame.
		FApp.PlayRecordGame(name);
	}
	[ConsoleCommand("Stops playing back a record game.")]
	public static void StopRecordGamePlayback()
	{
		if (FApp.VisWorld == null)
		{
			return;
		}
		if (FApp.VisWorld.SimWorld.IsPlayingRecordGame == false)
		{
			FConsole.Warning("Nothing to stop -- not currently playing back a game");
			return;
		}
		FApp.VisWorld.SimWorld.StopRecordGamePlayback();
		FConsole.Output("Stopped playback");
	}
}

/// <summary> Console commands that change the config settings (those GameConfig and UserConfig.txt set). </summary>
public static class FConsoleCommandsConfig
{
	[ConsoleCommand("Sets a config setting: Config Name Value.")]
	public static void Config(string name, string value)
	{
		FConfigSystem.ProcessString(name + " " + value);
	}
}
