// Stand-in for the UnityHTTP library's request: a real HTTP request through HttpClient, polled with isDone.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace HTTP
{
	public class Response
	{
		public int status;
		public byte[] Bytes;

		public string Text { get { return Bytes != null ? System.Text.Encoding.UTF8.GetString(Bytes) : null; } }
	}

	public class Request
	{
		static readonly HttpClient sClient = new HttpClient();

		public string method;
		public Uri uri;
		public Response response;
		public Exception exception;

		volatile bool mDone;
		byte[] mBody;
		string mContentType;

		public Request(string method, string uri)
		{
			this.method = method;
			this.uri = new Uri(uri);
		}

		// a POST of the form's fields
		public Request(string uri, UnityEngine.WWWForm form)
			: this("POST", uri)
		{
			mBody = form.data;
			form.headers.TryGetValue("Content-Type", out mContentType);
		}

		public bool isDone { get { return mDone; } }

		public void Send()
		{
			Task.Run(async () => {
				try {
					using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), uri)) {
						if (mBody != null) {
							message.Content = new ByteArrayContent(mBody);
							message.Content.Headers.TryAddWithoutValidation("Content-Type", mContentType);
						}
						using (HttpResponseMessage reply = await sClient.SendAsync(message)) {
							Response result = new Response();
							result.status = (int)reply.StatusCode;
							result.Bytes = await reply.Content.ReadAsByteArrayAsync();
							response = result;
						}
					}
				} catch (Exception e) {
					exception = e;
				}
				mDone = true;
			});
		}
	}
}
