// Stand-in for the Robot Analytics server: takes the analytics SDK's event submissions over HTTP on 127.0.0.1 and prints each event.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;

public static class AnalyticsServer
{
	/// <summary>
	/// The port when none is given on the command line.
	/// </summary>
	const int cDefaultPort = 8090;

	/// <summary>
	/// dotnet run --project stubs/AnalyticsServer -- [port]: listens on http://127.0.0.1:port/ until stopped;
	/// the client's FConfig AnalyticsServerURL points at it.
	/// </summary>
	public static int Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : cDefaultPort;
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("[Analytics] Listening on http://127.0.0.1:" + port + "/");
		while (true) {
			HttpListenerContext context = listener.GetContext();
			// the SDK posts to <server>/Client/SubmitAnalytics
			if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/Client/SubmitAnalytics") {
				context.Response.StatusCode = 404;
				context.Response.Close();
				continue;
			}
			string body;
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
				body = reader.ReadToEnd();
			}
			try {
				foreach (string field in body.Split('&')) {
					if (field.StartsWith("eventsWrapper=")) {
						PrintEvents(context.Request.Headers["robot-analytics-product-id"], Decompress(WebUtility.UrlDecode(field.Substring("eventsWrapper=".Length))));
					}
				}
				context.Response.StatusCode = 200;
			} catch (Exception e) when (e is FormatException || e is InvalidDataException || e is JsonException) {
				Console.WriteLine("[Analytics] Unreadable submission: " + e.Message);
				context.Response.StatusCode = 400;
			}
			context.Response.Close();
		}
	}

	/// <summary>
	/// The SDK's framing of a batch: the wrapper's JSON, gzipped, in base64.
	/// </summary>
	static string Decompress(string data)
	{
		using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(data)), CompressionMode.Decompress))
		using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8)) {
			return reader.ReadToEnd();
		}
	}

	/// <summary>
	/// Prints each event of a wrapper ({"Events": [...]}) as its type and its fields.
	/// </summary>
	static void PrintEvents(string product, string json)
	{
		using (JsonDocument wrapper = JsonDocument.Parse(json)) {
			Console.WriteLine("[Analytics] " + wrapper.RootElement.GetProperty("Events").GetArrayLength() + " events from " + product);
			foreach (JsonElement record in wrapper.RootElement.GetProperty("Events").EnumerateArray()) {
				StringBuilder fields = new StringBuilder();
				string type = null;
				foreach (JsonProperty property in record.EnumerateObject()) {
					if (property.Name == "RobotAnalyticsEventType") {
						type = property.Value.GetString();
					} else {
						fields.Append(fields.Length > 0 ? ", " : "").Append(property.Name).Append('=').Append(property.Value.ToString());
					}
				}
				Console.WriteLine("[Analytics] " + type + ": " + fields);
			}
		}
	}
}
