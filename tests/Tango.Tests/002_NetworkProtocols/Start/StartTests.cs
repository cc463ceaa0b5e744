using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace Tango.Tests
{
	/// <summary>
	/// The program as the README starts it: the player stand-in in a process of its own (FApp and
	/// the engine are process-wide, and the sim data loads once a process), with the repository's
	/// data folder and a fresh persistent-data folder. Lines go to its standard input; its output
	/// is read as it comes.
	/// </summary>
	public class PlayerProcess : IDisposable
	{
		readonly Process mProcess;
		readonly List<string> mLines = new List<string>();

		public PlayerProcess(int frames, IDictionary<string, string> environment = null, [CallerFilePath] string sourceFile = "")
		{
			string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "..", ".."));
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(Player).Assembly.Location + "\" " + frames);
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			start.UseShellExecute = false;
			start.Environment["TANGO_DATA"] = Path.Combine(root, "Data");
			start.Environment["TANGO_PERSISTENT_DATA"] = Path.Combine(Path.GetTempPath(), "TangoTests-" + Guid.NewGuid().ToString("N"));
			// settings of the test's own (TANGO_STREAMING_ASSETS, an earlier run's TANGO_PERSISTENT_DATA ...)
			foreach (KeyValuePair<string, string> setting in environment ?? new Dictionary<string, string>()) {
				start.Environment[setting.Key] = setting.Value;
			}
			PersistentDataPath = start.Environment["TANGO_PERSISTENT_DATA"];
			mProcess = Process.Start(start);
			mProcess.OutputDataReceived += (sender, e) => {
				lock (mLines) {
					if (e.Data != null) {
						mLines.Add(e.Data);
					}
				}
			};
			mProcess.BeginOutputReadLine();
		}

		/// <summary>
		/// The program's persistent-data folder (Application.persistentDataPath), fresh for each process
		/// unless the test's settings give one.
		/// </summary>
		public string PersistentDataPath { get; private set; }

		public List<string> Output
		{
			get { lock (mLines) { return new List<string>(mLines); } }
		}

		public void Enter(string line)
		{
			mProcess.StandardInput.WriteLine(line);
			mProcess.StandardInput.Flush();
		}

		/// <summary>
		/// Waits until a line of output starting with text appears; false if the program ends or
		/// the time runs out first.
		/// </summary>
		public bool WaitFor(string text, int seconds = 60)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (clock.Elapsed.TotalSeconds < seconds) {
				if (Output.Exists(line => line.StartsWith(text))) {
					return true;
				}
				if (mProcess.HasExited) {
					mProcess.WaitForExit();
					return Output.Exists(line => line.StartsWith(text));
				}
				System.Threading.Thread.Sleep(20);
			}
			return false;
		}

		public void Dispose()
		{
			if (!mProcess.HasExited) {
				mProcess.Kill();
			}
			mProcess.Dispose();
		}
	}

	public class StartTests
	{
		/// <summary>
		/// The start command's program, bounded by a frame count: FApp.Init, the HUD and the blade
		/// page come up under the first-start email page, the embedded meta server signs the typed
		/// email in, the blade page comes on top, and a typed quit ends the program. A later start
		/// over a stored player guid cut short, and one over a profiles file cut short, still complete.
		/// </summary>
		[Fact]
		public void StartBootsToTheBladePage()
		{
			string persistentData;
			using (PlayerProcess player = new PlayerProcess(100000)) {
				persistentData = player.PersistentDataPath;
				Assert.True(player.WaitFor("[Player] Top page: PageEmail"));
				player.Enter("start.test@example.com");
				player.Enter("press ButtonPauseMainMenuButton");
				Assert.True(player.WaitFor("[Player] Top page: OkDialog"));
				player.Enter("press ButtonOkDialog.Button0");
				Assert.True(player.WaitFor("[Player] Top page: PageBlade"));
				player.Enter("quit");
				Assert.True(player.WaitFor("[Player] Stopped after"));
				List<string> output = player.Output;
				foreach (string step in new string[] { "FApp.Init done", "HUD initialised", "blade page pushed", "bootstrap complete" }) {
					Assert.Contains("[Player] Start: " + step, output);
				}
			}
			// (the guid first: a profiles file that can't be read leaves the stored player data unread)
			string playerData = Path.Combine(persistentData, "PlayerData_Online.xml");
			File.WriteAllText(playerData, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(playerData), "<PlayerGuid>(.{13})[^<]*", "<PlayerGuid>$1"));
			using (PlayerProcess player = new PlayerProcess(100000, new Dictionary<string, string> { { "TANGO_PERSISTENT_DATA", persistentData } })) {
				Assert.True(player.WaitFor("[Player] Start: bootstrap complete"));
			}
			string profiles = Path.Combine(persistentData, "PlayerProfiles.xml");
			File.WriteAllText(profiles, File.ReadAllText(profiles).Substring(0, 120));
			using (PlayerProcess player = new PlayerProcess(100000, new Dictionary<string, string> { { "TANGO_PERSISTENT_DATA", persistentData } })) {
				Assert.True(player.WaitFor("[Player] Start: bootstrap complete"));
			}
		}
	}
}
