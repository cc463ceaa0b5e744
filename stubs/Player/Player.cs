// Stand-in for the Unity player's part: puts the first scene's start object in place and runs frames, with typed lines as keyboard input.
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Player
{
	/// <summary>
	/// The length of one frame; the game asks for 30 frames a second.
	/// </summary>
	public const float cFrameTime = 1.0f / 30.0f;

	static volatile bool sQuitTyped;
	static FUIPage sShownPage;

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
		Console.WriteLine("[Player] Stopped after " + ran + " frames" + (Engine.QuitRequested ? " (quit)." : "."));
		return 0;
	}

	/// <summary>
	/// Each typed line reaches the game as keyboard text; "quit" asks the program to quit.
	/// </summary>
	static void ReadTypedLines()
	{
		string line;
		while ((line = Console.In.ReadLine()) != null) {
			if (line.Trim() == "quit") {
				sQuitTyped = true;
			} else {
				Engine.TypeText(line + "\n");
			}
		}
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
		CreateStartObject();
		Stopwatch clock = Stopwatch.StartNew();
		int frame = 0;
		while (frames < 0 || frame < frames) {
			if (sQuitTyped) {
				sQuitTyped = false;
				Application.Quit();
			}
			frame++;
			bool running = Engine.Step(cFrameTime);
			ShowTopPage();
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
	/// Prints the page on top of the HUD, with the text it shows, each time another page comes on top.
	/// </summary>
	static void ShowTopPage()
	{
		FUIPage top = FApp.HUD != null ? FApp.HUD.TopPage : null;
		if (top == sShownPage) {
			return;
		}
		sShownPage = top;
		if (top == null) {
			return;
		}
		StringBuilder text = new StringBuilder();
		AppendLabels(top, text);
		Console.WriteLine("[Player] Top page: " + top.Name + text.ToString());
	}

	static void AppendLabels(FNode node, StringBuilder text)
	{
		FLabel label = node as FLabel;
		if (label != null && !string.IsNullOrEmpty(label.Text)) {
			text.Append("\n  " + label.Text.Replace("\n", " "));
		}
		for (int i = 0; i < node.ChildCount; i++) {
			AppendLabels(node.GetChildAt(i), text);
		}
	}
}
