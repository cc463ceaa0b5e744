// Stand-in for the Unity player's part: puts the first scene's start object in place and runs frames, with typed lines as keyboard and touch input (held while a page comes in).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using TangoMeta.Messages;
using UnityEngine;

public static class Player
{
	/// <summary>
	/// The length of one frame; the game asks for 30 frames a second.
	/// </summary>
	public const float cFrameTime = 1.0f / 30.0f;

	/// <summary>
	/// The frames a drag takes from its first point to its last.
	/// </summary>
	const int cDragFrames = 6;

	static readonly ConcurrentQueue<string> sLines = new ConcurrentQueue<string>();
	static readonly Queue<KeyValuePair<Vector2, TouchPhase>> sTouchFrames = new Queue<KeyValuePair<Vector2, TouchPhase>>();
	static FUIPage sShownPage;
	static bool sTopPageIsNew;
	static FUIPage sShownModePage;
	static TangoSim.FSimWorld sShownWorld;
	static Dictionary<Type, FMetaConnection.MetaConnectionMessageHandler> sShownHandlers;
	static GameObject sStartObject;
	static int sBootStep;

	/// <summary>
	/// dotnet run --project stubs/Player -- [frames]: runs until the program quits, a typed "quit",
	/// or the given number of frames; the other arguments are the program's command line.
	/// </summary>
	public static int Main(string[] args)
	{
		int frames = -1;
		foreach (string arg in args) {
			if (int.TryParse(arg, out frames)) {
				break;
			}
			frames = -1;
		}

		Thread reader = new Thread(ReadTypedLines);
		reader.IsBackground = true;
		reader.Start();

		int ran = Run(frames, frames < 0);
		if (!Engine.QuitRequested) {
			// the frame count ran out: the program quits as on a quit from the game
			Application.Quit();
			Engine.Step(cFrameTime);
		}
		Console.WriteLine("[Player] Stopped after " + ran + " frames.");
		// as the Unity player, quitting ends the process with the threads the program started
		Environment.Exit(0);
		return 0;
	}

	static void ReadTypedLines()
	{
		string line;
		while ((line = Console.In.ReadLine()) != null) {
			Enter(line);
		}
	}

	/// <summary>
	/// A line as if typed on standard input; it is handled at the start of a later frame.
	/// </summary>
	public static void Enter(string line)
	{
		sLines.Enqueue(line);
	}

	/// <summary>
	/// The first scene: one object with the FBootstrap that starts the program.
	/// </summary>
	public static GameObject CreateStartObject()
	{
		GameObject start = new GameObject("Bootstrap");
		start.SetActive(false);
		FBootstrap bootstrap = start.AddComponent<FBootstrap>();
		bootstrap.StartMode = FBootstrap.StartModes.Game;
		start.SetActive(true);
		return start;
	}

	/// <summary>
	/// Runs frames (all of them when frames is negative) until the program quits; with realTime the
	/// frames are paced to the frame rate the program asks for. Returns the frames run.
	/// </summary>
	public static int Run(int frames, bool realTime)
	{
		sStartObject = CreateStartObject();
		return RunFrames(frames, realTime);
	}

	/// <summary>
	/// Runs more frames of a program already started.
	/// </summary>
	public static int RunFrames(int frames, bool realTime)
	{
		Stopwatch clock = Stopwatch.StartNew();
		int frame = 0;
		while (frames < 0 || frame < frames) {
			HandleInput();
			frame++;
			bool running = Engine.Step(cFrameTime);
			ShowBootProgress();
			ShowTopPage();
			ShowBattle();
			ShowMetaAnswers();
			if (!running) {
				break;
			}
			if (realTime) {
				int wait = (int)(frame * cFrameTime * 1000.0f - clock.ElapsedMilliseconds);
				if (wait > 0) {
					Thread.Sleep(wait);
				}
			}
		}
		return frame;
	}

	/// <summary>
	/// One touch a frame while a press or drag runs; otherwise the next typed line: "quit", "show",
	/// "press &lt;node name&gt;", "touch x y", "drag x1 y1 x2 y2" (screen pixels), or keyboard text.
	/// As a user waits for a page to come in before typing or tapping, a line other than "quit" and
	/// "show" is held until the start is complete (the pages it pushes take the focus back), while a
	/// page of the HUD's stack is transitioning, and on the frame after another page came on top
	/// (which gives it its first update, e.g. the focus of its text entry).
	/// </summary>
	static void HandleInput()
	{
		if (sTouchFrames.Count > 0) {
			KeyValuePair<Vector2, TouchPhase> touch = sTouchFrames.Dequeue();
			Engine.SetTouch(touch.Key, touch.Value);
			return;
		}

		bool settling = sStartObject != null || sTopPageIsNew || (FApp.HUD != null && FApp.HUD.PageStack.Exists(page => page.IsTransitioning));
		sTopPageIsNew = false;
		string line;
		if (!sLines.TryPeek(out line)) {
			return;
		}
		string[] words = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		string command = words.Length > 0 ? words[0] : string.Empty;
		if (settling && !((command == "quit" || command == "show") && words.Length == 1)) {
			return;
		}
		sLines.TryDequeue(out line);
		float[] numbers = ParseNumbers(words);

		if (command == "quit" && words.Length == 1) {
			Application.Quit();
		} else if (command == "show" && words.Length == 1) {
			sShownPage = null;
			sShownModePage = null;
		} else if (command == "press" && words.Length >= 2) {
			string name = line.Trim().Substring(command.Length).Trim();
			FNode node = FindNode(name);
			if (node == null) {
				Console.WriteLine("[Player] No node named " + name);
				return;
			}
			Click(node.LocalToScreen(Vector2.zero));
		} else if (command == "touch" && numbers != null && numbers.Length == 2) {
			Click(new Vector2(numbers[0], numbers[1]));
		} else if (command == "drag" && numbers != null && numbers.Length == 4) {
			Vector2 from = new Vector2(numbers[0], numbers[1]);
			Vector2 to = new Vector2(numbers[2], numbers[3]);
			sTouchFrames.Enqueue(new KeyValuePair<Vector2, TouchPhase>(from, TouchPhase.Began));
			for (int i = 1; i <= cDragFrames; i++) {
				sTouchFrames.Enqueue(new KeyValuePair<Vector2, TouchPhase>(Vector2.Lerp(from, to, (float)i / cDragFrames), TouchPhase.Moved));
			}
			sTouchFrames.Enqueue(new KeyValuePair<Vector2, TouchPhase>(to, TouchPhase.Ended));
			HandleInput();
		} else {
			Engine.TypeText(line + "\n");
		}
	}

	static void Click(Vector2 position)
	{
		sTouchFrames.Enqueue(new KeyValuePair<Vector2, TouchPhase>(position, TouchPhase.Began));
		sTouchFrames.Enqueue(new KeyValuePair<Vector2, TouchPhase>(position, TouchPhase.Ended));
		HandleInput();
	}

	static float[] ParseNumbers(string[] words)
	{
		float[] numbers = new float[Math.Max(words.Length - 1, 0)];
		for (int i = 1; i < words.Length; i++) {
			if (!float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i - 1])) {
				return null;
			}
		}
		return numbers;
	}

	/// <summary>
	/// The first node with that name: in the HUD's pages from the top one down, then on every stage.
	/// </summary>
	public static FNode FindNode(string name)
	{
		if (FApp.HUD != null) {
			List<FUIPage> pages = FApp.HUD.PageStack;
			for (int i = pages.Count - 1; i >= 0; i--) {
				FNode found = FindNode(pages[i], name);
				if (found != null) {
					return found;
				}
			}
		}
		foreach (FStage stage in Futile.Stages) {
			FNode found = FindNode(stage, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	static FNode FindNode(FNode node, string name)
	{
		if (node.Name == name) {
			return node;
		}
		for (int i = 0; i < node.ChildCount; i++) {
			FNode found = FindNode(node.GetChildAt(i), name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Prints each step of the start once it is seen: FApp.Init done, the HUD initialised, the
	/// blade page pushed, and the start object gone once FBootstrap is complete.
	/// </summary>
	static void ShowBootProgress()
	{
		string[] steps = { "FApp.Init done", "HUD initialised", "blade page pushed", "bootstrap complete" };
		while (sBootStep < steps.Length) {
			bool done;
			switch (sBootStep) {
				case 0: done = FAssetPreloader.AppInitFinished; break;
				case 1: done = FApp.HUD != null && FApp.HUD.Initialized; break;
				case 2: done = FApp.HUD != null && FApp.HUD.PageStack.Contains(FApp.HUD.PageBlade); break;
				default: done = sStartObject == null; break;
			}
			if (!done) {
				return;
			}
			Console.WriteLine("[Player] Start: " + steps[sBootStep]);
			sBootStep++;
		}
	}

	/// <summary>
	/// Prints the page on top of the HUD, with the text it shows and the buttons it has, each time
	/// another page comes on top; and below the blade page, the page of the blade's mode (store,
	/// collection, quests ...) each time the mode's page changes. A typed "show" prints both again.
	/// </summary>
	static void ShowTopPage()
	{
		FUIPage top = FApp.HUD != null ? FApp.HUD.TopPage : null;
		if (top != sShownPage) {
			sShownPage = top;
			sTopPageIsNew = true;
			ShowPage("Top page", top);
		}
		FUIPage modePage = FApp.HUD != null && FApp.HUD.PageBlade != null && FApp.HUD.PageStack.Contains(FApp.HUD.PageBlade) ? FApp.HUD.PageBlade.GetCurrentModePage() : null;
		if (modePage != sShownModePage) {
			sShownModePage = modePage;
			ShowPage("Blade page", modePage);
		}
	}

	static void ShowPage(string title, FUIPage page)
	{
		if (page == null) {
			return;
		}
		StringBuilder text = new StringBuilder();
		List<string> buttons = new List<string>();
		AppendContents(page, text, buttons);
		Console.WriteLine("[Player] " + title + ": " + page.Name + text.ToString());
		if (buttons.Count > 0) {
			Console.WriteLine("  to press: " + string.Join(", ", buttons));
		}
	}

	static void AppendContents(FNode node, StringBuilder text, List<string> buttons)
	{
		FLabel label = node as FLabel;
		if (label != null && !string.IsNullOrEmpty(label.Text)) {
			text.Append("\n  " + label.Text.Replace("\n", " "));
		}
		// what can be pressed: the nodes holding a touch collider
		if (node is FUICollider && node.Parent != null && !buttons.Contains(node.Parent.Name)) {
			buttons.Add(node.Parent.Name);
		}
		for (int i = 0; i < node.ChildCount; i++) {
			AppendContents(node.GetChildAt(i), text, buttons);
		}
	}

	/// <summary>
	/// Prints the battle as the sim runs it: the start of each turn, what each player does (cards
	/// played, moves, attacks, the end of the turn) and the winner once the game is over.
	/// </summary>
	static void ShowBattle()
	{
		TangoSim.FSimWorld world = FApp.VisWorld != null ? FApp.VisWorld.SimWorld : null;
		if (world == sShownWorld) {
			return;
		}
		sShownWorld = world;
		if (world == null) {
			return;
		}
		world.TurnStartHandler += (int playerID) => {
			Console.WriteLine("[Player] Turn " + world.TurnCount + ": " + PlayerName(world.GetPlayer(playerID)));
		};
		world.SimCommandExecutedHandler += (TangoSim.FSimCommand command) => {
			TangoSim.FSimCommandPlayCard play = command as TangoSim.FSimCommandPlayCard;
			if (play != null) {
				TangoSim.FSimCard card = world.GetCardByID(play.CardID);
				Console.WriteLine("[Player] " + PlayerName(card != null ? card.Player : world.TurnPlayer) + " played " + (card != null ? card.ProtoCardName : "card " + play.CardID));
			} else if (command.CommandType != TangoSim.FSimCommand.CommandTypes.EndTurn) {
				Console.WriteLine("[Player] " + PlayerName(world.TurnPlayer) + ": " + command.CommandType);
			}
		};
		world.StateChangeHandler += (TangoSim.FSimWorld.States oldState, TangoSim.FSimWorld.States newState) => {
			if (newState != TangoSim.FSimWorld.States.GameOver) {
				return;
			}
			TangoSim.FSimPlayer winner = world.Players.Find(p => !p.IsWorld && p.GameResult == TangoSim.FSimPlayer.GameResults.Won);
			Console.WriteLine("[Player] Game over: " + (winner != null ? PlayerName(winner) + " won" : "no winner"));
		};
	}

	/// <summary>
	/// Prints each answer the meta server sends back to a batch of meta commands: one line a
	/// command, with its validity, its detail and the changes it made, as the program receives it
	/// (the connection's own handler for batch results runs right after); and its answer to a
	/// nickname.
	/// </summary>
	static void ShowMetaAnswers()
	{
		if (FApp.MetaConnection == null) {
			return;
		}
		Dictionary<Type, FMetaConnection.MetaConnectionMessageHandler> handlers = (Dictionary<Type, FMetaConnection.MetaConnectionMessageHandler>)
			typeof(FMetaConnection).GetField("mMessageHandlers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FApp.MetaConnection);
		FMetaConnection.MetaConnectionMessageHandler handler;
		if (handlers == sShownHandlers || !handlers.TryGetValue(typeof(MetaBatchResultMessage), out handler)) {
			return;
		}
		sShownHandlers = handlers;
		handlers[typeof(MetaBatchResultMessage)] = (BaseMessage message) => {
			ShowBatchResult(message as MetaBatchResultMessage);
			handler(message);
		};
		FApp.MetaConnection.AddNicknameResultEvent((TangoMeta.FNicknameResultData result) => {
			Console.WriteLine("[Player] Meta: SetNickname -> " + result.Status + (string.IsNullOrEmpty(result.SuggestedName) ? string.Empty : " (" + result.SuggestedName + ")"));
		});
	}

	static void ShowBatchResult(MetaBatchResultMessage message)
	{
		FMetaCommandBatchResult result = message != null ? message.BatchResult : null;
		if (result == null || result.CommandResults == null) {
			Console.WriteLine("[Player] Meta: batch failed" + (result != null ? ": " + result.Error : string.Empty));
			return;
		}
		FMetaCommandBatch sent = FApp.MetaManager == null ? null : (FMetaCommandBatch)
			typeof(FMetaManagerClient).GetField("mSendingBatch", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FApp.MetaManager);
		for (int i = 0; i < result.CommandResults.Count; i++) {
			FMetaCommandResult answer = result.CommandResults[i];
			StringBuilder text = new StringBuilder("[Player] Meta: ");
			text.Append(sent != null && sent.Id == result.BatchId && i < sent.Commands.Count ? sent.Commands[i].GetType().Name : "command " + i);
			text.Append(" -> " + (answer.Validity != null ? answer.Validity.Reason : "no validity"));
			if (!string.IsNullOrEmpty(answer.Detail)) {
				text.Append(" (" + answer.Detail + ")");
			}
			FMetaCommandDelta delta = answer.PlayerDelta;
			if (delta != null) {
				if (delta.Gold != 0) {
					text.Append(" Gold " + delta.Gold);
				}
				if (delta.Gems != 0) {
					text.Append(" Gems " + delta.Gems);
				}
				foreach (FMetaChange change in delta.MetaChanges ?? new List<FMetaChange>()) {
					text.Append(" " + change.GetLootString());
				}
			}
			Console.WriteLine(text.ToString());
		}
	}

	static string PlayerName(TangoSim.FSimPlayer player)
	{
		if (player == null) {
			return "nobody";
		}
		// a human on another client (a game on the game server) is the opponent
		bool other = !player.IsAI && FApp.VisWorld != null && FApp.VisWorld.ControlPlayerID >= 0 && FApp.VisWorld.ControlPlayerID != player.ID;
		return player.Name + (player.IsAI ? " (AI)" : other ? " (opponent)" : " (human)");
	}
}
