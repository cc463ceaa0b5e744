using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RobotAnalyticsUnitySDK;
using Xunit;

namespace Tango.Tests
{
	public class RobotAnalyticsTests : IDisposable
	{
		class TestEvent : RobotAnalyticsClientEvent
		{
			public string What { get; set; }
		}

		readonly string mFolder = Path.Combine(Path.GetTempPath(), "tango-analytics-" + Guid.NewGuid().ToString("N"));

		public RobotAnalyticsTests()
		{
			Environment.SetEnvironmentVariable("TANGO_PERSISTENT_DATA", mFolder);
			FUnityServices.Init();
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("TANGO_PERSISTENT_DATA", null);
			try { Directory.Delete(mFolder, true); } catch (IOException) { }
		}

		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		// runs engine frames (the main thread side of the upload) until done or 10 s pass
		static bool RunFramesUntil(Func<bool> done)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (!done() && DateTime.UtcNow < end)
			{
				UnityEngine.Engine.Step(0.05f);
				System.Threading.Thread.Sleep(20);
			}
			return done();
		}

		static RobotAnalyticsManager NewManager(string url)
		{
			return new RobotAnalyticsManager(url, "TangoTest", Guid.NewGuid(), new RobotAnalyticsBuildInfo(1, 2, 3, 0));
		}

		static List<string> DecodeWhats(string base64Gzip)
		{
			using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64Gzip)), CompressionMode.Decompress))
			using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
			{
				JObject wrapper = JObject.Parse(reader.ReadToEnd());
				return wrapper["Events"].Select(e => (string)e["What"]).ToList();
			}
		}

		[Fact]
		public void QueuedEventsArePostedAsGzippedBatches()
		{
			string url = "http://127.0.0.1:" + FreePort();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url + "/");
			listener.Start();
			RobotAnalyticsManager manager = NewManager(url);
			try
			{
				Assert.True(manager.EnqueueEvent(new TestEvent { What = "first" }));
				Assert.True(manager.EnqueueEvent(new TestEvent { What = "second" }));

				// the worker batches what is pending when it looks, so the two events may come in
				// one post or two
				List<string> whats = new List<string>();
				while (whats.Count < 2)
				{
					Task<HttpListenerContext> request = listener.GetContextAsync();
					Assert.True(RunFramesUntil(() => request.IsCompleted));
					HttpListenerContext context = request.Result;
					string body = new StreamReader(context.Request.InputStream).ReadToEnd();
					context.Response.StatusCode = 200;
					context.Response.Close();

					Assert.Equal("/Client/SubmitAnalytics", context.Request.Url.AbsolutePath);
					Assert.Equal("TangoTest", context.Request.Headers["robot-analytics-product-id"]);
					Assert.StartsWith("eventsWrapper=", body);
					whats.AddRange(DecodeWhats(WebUtility.UrlDecode(body.Substring("eventsWrapper=".Length))));
				}
				Assert.Equal(new[] { "first", "second" }, whats);

				// a confirmed batch leaves nothing in the cache folder
				string cache = Path.Combine(mFolder, "Analytics");
				Assert.True(RunFramesUntil(() => Directory.GetFiles(cache, "*.events").Length == 0));
			}
			finally
			{
				manager.Shutdown();
				listener.Stop();
			}
		}

		static List<string> CachedWhats(string cache)
		{
			// a file still being written has no '|' yet
			return Directory.GetFiles(cache, "*.events").Select(f => File.ReadAllText(f).Split('|')).Where(p => p.Length == 2)
				.SelectMany(p => DecodeWhats(p[1])).OrderBy(what => what).ToList();
		}

		[Fact]
		public void UnsentBatchStaysCachedForALaterSend()
		{
			RobotAnalyticsManager manager = NewManager("http://127.0.0.1:" + FreePort());
			string cache = Path.Combine(mFolder, "Analytics");
			try
			{
				manager.EnqueueEvent(new TestEvent { What = "first" });
				manager.EnqueueEvent(new TestEvent { What = "second" });

				// the refused send (and the retry a second later) leave the events on disk, in one
				// batch file or two ("count|base64" each)
				Assert.True(RunFramesUntil(() => CachedWhats(cache).Count == 2));
				DateTime later = DateTime.UtcNow.AddSeconds(2);
				RunFramesUntil(() => DateTime.UtcNow > later);
			}
			finally
			{
				manager.Shutdown();
			}
			Assert.Equal(new[] { "first", "second" }, CachedWhats(cache));
		}
	}
}
