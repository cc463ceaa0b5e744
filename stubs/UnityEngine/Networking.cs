// Stand-in for the Unity engine's web requests (WWW, WWWForm, UnityWebRequest): real HTTP through HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		/// <summary>
		/// One fixed boundary is used for every form, where Unity draws a random one for each form.
		/// </summary>
		const string cBoundary = "----TangoFormBoundary7c3e9a";

		readonly List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();
		readonly List<KeyValuePair<string, byte[]>> mFiles = new List<KeyValuePair<string, byte[]>>();

		public void AddField(string fieldName, string value)
		{
			mFields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		// binary data makes the form a multipart one, the data sent as a file
		public void AddBinaryData(string fieldName, byte[] contents)
		{
			mFiles.Add(new KeyValuePair<string, byte[]>(fieldName, contents));
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", mFiles.Count > 0 ? "multipart/form-data; boundary=" + cBoundary : "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data
		{
			get
			{
				if (mFiles.Count > 0)
				{
					return MultipartData();
				}
				StringBuilder body = new StringBuilder();
				foreach (KeyValuePair<string, string> entry in mFields)
				{
					if (body.Length > 0)
					{
						body.Append('&');
					}
					body.Append(WWW.EscapeURL(entry.Key)).Append("=").Append(WWW.EscapeURL(entry.Value));
				}
				return Encoding.UTF8.GetBytes(body.ToString());
			}
		}

		byte[] MultipartData()
		{
			System.IO.MemoryStream body = new System.IO.MemoryStream();
			foreach (KeyValuePair<string, string> entry in mFields)
			{
				Write(body, "--" + cBoundary + "\r\nContent-Disposition: form-data; name=\"" + entry.Key + "\"\r\n\r\n" + entry.Value + "\r\n");
			}
			foreach (KeyValuePair<string, byte[]> entry in mFiles)
			{
				Write(body, "--" + cBoundary + "\r\nContent-Disposition: form-data; name=\"" + entry.Key + "\"; filename=\"" + entry.Key + ".dat\"\r\nContent-Type: application/octet-stream\r\n\r\n");
				body.Write(entry.Value, 0, entry.Value.Length);
				Write(body, "\r\n");
			}
			Write(body, "--" + cBoundary + "--\r\n");
			return body.ToArray();
		}

		static void Write(System.IO.Stream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}

	// One HTTP exchange run on the thread pool; the engine side polls it.
	internal class HttpExchange
	{
		static readonly HttpClient sClient = new HttpClient();

		Task mTask;
		public byte[] Response;
		public long StatusCode;
		public string Error;
		public bool NetworkError;
		public Dictionary<string, string> ResponseHeaders = new Dictionary<string, string>();

		public bool IsDone { get { return mTask != null && mTask.IsCompleted; } }

		public void Start(string method, string url, byte[] body, Dictionary<string, string> headers)
		{
			mTask = Task.Run(async () =>
			{
				try
				{
					HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url);
					if (body != null)
					{
						request.Content = new ByteArrayContent(body);
					}
					if (headers != null)
					{
						foreach (KeyValuePair<string, string> header in headers)
						{
							if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
							{
								request.Content.Headers.Remove(header.Key);
								request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
							}
						}
					}
					using (HttpResponseMessage response = await sClient.SendAsync(request))
					{
						StatusCode = (long)response.StatusCode;
						Response = await response.Content.ReadAsByteArrayAsync();
						// Only response.Headers are copied. HttpClient keeps Content-Type,
						// Content-Length and the other content headers on
						// response.Content.Headers, so they never reach ResponseHeaders or
						// GetResponseHeader, though Unity reports them.
						foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
						{
							ResponseHeaders[header.Key.ToUpperInvariant()] = string.Join(",", header.Value);
						}
						if (StatusCode >= 400)
						{
							Error = StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
				catch (Exception e)
				{
					NetworkError = true;
					Error = e.InnerException != null ? e.InnerException.Message : e.Message;
				}
			});
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly HttpExchange mExchange = new HttpExchange();

		public WWW(string url)
		{
			this.url = url;
			mExchange.Start("GET", url, null, null);
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			mExchange.Start("POST", url, form.data, form.headers);
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			mExchange.Start(postData == null ? "GET" : "POST", url, postData, headers);
		}

		public string url { get; private set; }
		public bool isDone { get { return mExchange.IsDone; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error { get { return isDone ? mExchange.Error : null; } }
		public byte[] bytes { get { return isDone && mExchange.Response != null ? mExchange.Response : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public Texture2D textureNonReadable
		{
			get
			{
				Texture2D texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
				texture.LoadImage(bytes);
				return texture;
			}
		}
		public Dictionary<string, string> responseHeaders { get { return mExchange.ResponseHeaders; } }

		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s).Replace("%20", "+");
		}

		public static string UnEscapeURL(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		/// <summary>
		/// This does nothing, so a request still running goes on to its end, where Unity's Dispose
		/// aborts it.
		/// </summary>
		public void Dispose()
		{
		}
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal HttpExchange mExchange;

		public byte[] data { get { return mExchange.Response; } }
		public string text { get { return mExchange.Response == null ? null : Encoding.UTF8.GetString(mExchange.Response); } }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		readonly HttpExchange mExchange = new HttpExchange();
		readonly Dictionary<string, string> mHeaders = new Dictionary<string, string>();
		readonly byte[] mBody;
		bool mSent;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
			downloadHandler = new DownloadHandler { mExchange = mExchange };
		}

		UnityWebRequest(string url, string method, byte[] body) : this(url, method)
		{
			mBody = body;
		}

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		/// <summary>
		/// The value is stored but never read, so no request is ever cut short, unlike Unity, which
		/// aborts after this many seconds.
		/// </summary>
		public int timeout { get; set; }

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET");
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest request = new UnityWebRequest(uri, "POST", formData.data);
			foreach (KeyValuePair<string, string> header in formData.headers)
			{
				request.SetRequestHeader(header.Key, header.Value);
			}
			return request;
		}

		public static UnityWebRequest Put(string uri, byte[] bodyData)
		{
			return new UnityWebRequest(uri, "PUT", bodyData);
		}

		public void SetRequestHeader(string name, string value)
		{
			mHeaders[name] = value;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			// A second call starts nothing and returns a new operation on the same exchange, where
			// Unity throws InvalidOperationException for a request already sent.
			if (!mSent)
			{
				mSent = true;
				mExchange.Start(method, url, mBody, mHeaders);
			}
			UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
			operation.webRequest = this;
			operation.mIsDone = () => mExchange.IsDone;
			return operation;
		}

		public bool isDone { get { return mExchange.IsDone; } }
		public bool isNetworkError { get { return isDone && mExchange.NetworkError; } }
		public bool isHttpError { get { return isDone && mExchange.StatusCode >= 400; } }
		public string error { get { return isDone ? mExchange.Error : null; } }
		public long responseCode { get { return mExchange.StatusCode; } }

		public string GetResponseHeader(string name)
		{
			string value;
			return mExchange.ResponseHeaders.TryGetValue(name.ToUpperInvariant(), out value) ? value : null;
		}

		public void Dispose()
		{
		}
	}
}
