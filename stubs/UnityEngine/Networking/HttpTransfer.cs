// Stand-in for the Unity engine: the transfer behind WWW and UnityWebRequest, real HTTP (and file://) on a worker thread, finished on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal sealed class HttpTransfer
	{
		/// <summary>
		/// Cookies are neither stored nor sent back here, unlike Unity's web requests, which keep
		/// cookies from responses for later requests (hence its ClearCookieCache). A Cookie header
		/// that the caller sets still goes out.
		/// </summary>
		static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false, AutomaticDecompression = DecompressionMethods.All }) { Timeout = Timeout.InfiniteTimeSpan };

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly Action finished;
		long received;
		long expected = -1;

		internal HttpTransfer(string method, string url, byte[] content, IDictionary<string, string> headers, Action finished)
		{
			this.finished = finished;
			Task.Run(() => Run(method, url, content, headers.ToList()));
		}

		internal bool isDone { get; private set; }

		internal long status { get; private set; }

		internal string reason { get; private set; }

		internal string failure { get; private set; }

		internal byte[] body { get; private set; } = new byte[0];

		internal Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		internal long bytesReceived { get { return Interlocked.Read(ref received); } }

		internal float progress { get { return isDone ? 1f : expected > 0 ? Math.Min(1f, (float)bytesReceived / expected) : 0f; } }

		internal string text { get { return Encoding.UTF8.GetString(body); } }

		internal void Abort()
		{
			if (isDone)
				return;
			cancel.Cancel();
			failure = "Request aborted";
			isDone = true;
			finished?.Invoke();
		}

		internal void Cancel() { cancel.Cancel(); }

		async Task Run(string method, string url, byte[] content, List<KeyValuePair<string, string>> headers)
		{
			long code = 0;
			string phrase = null, error = null;
			var got = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var data = new MemoryStream();
			try
			{
				var uri = new Uri(url);
				if (uri.IsFile)
				{
					byte[] file = await File.ReadAllBytesAsync(uri.LocalPath, cancel.Token);
					data.Write(file, 0, file.Length);
					Interlocked.Add(ref received, file.Length);
				}
				else
				{
					using var request = new HttpRequestMessage(new HttpMethod(method), uri);
					if (content != null)
						request.Content = new ByteArrayContent(content);
					foreach (KeyValuePair<string, string> header in headers)
						if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
							request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
					using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
					code = (long)response.StatusCode;
					phrase = response.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
						got[header.Key] = string.Join(", ", header.Value);
					expected = response.Content.Headers.ContentLength ?? -1;
					using Stream source = await response.Content.ReadAsStreamAsync(cancel.Token);
					var buffer = new byte[81920];
					int count;
					while ((count = await source.ReadAsync(buffer, cancel.Token)) > 0)
					{
						data.Write(buffer, 0, count);
						Interlocked.Add(ref received, count);
					}
				}
			}
			catch (Exception e)
			{
				error = Describe(e);
			}
			if (cancel.IsCancellationRequested)
				return;
			Engine.RunOnMainThread(() =>
			{
				if (isDone)
					return;
				status = code;
				reason = phrase;
				failure = error;
				body = data.ToArray();
				responseHeaders = got;
				isDone = true;
				finished?.Invoke();
			});
		}

		static string Describe(Exception e)
		{
			switch (e)
			{
				case HttpRequestException h when h.HttpRequestError == HttpRequestError.NameResolutionError:
					return "Unable to resolve host";
				case HttpRequestException h when h.HttpRequestError == HttpRequestError.ConnectionError:
					return "failed to connect to host";
				case HttpRequestException h when h.HttpRequestError == HttpRequestError.SecureConnectionError:
					return "Unable to complete SSL connection";
				case FileNotFoundException _:
				case DirectoryNotFoundException _:
					return "failed to connect to host";
				case HttpRequestException _:
				case IOException _:
					return "Failed to receive data";
				case UriFormatException _:
					return "Malformed URL";
				case NotSupportedException _:
					return "Unsupported Protocol";
				default:
					return "Unknown Error";
			}
		}

		internal static string Escape(string s)
		{
			var escaped = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				if (b == ' ')
					escaped.Append('+');
				else if (b < 32 || b > 126 || "@&;:<>=?\"'/\\!#%+$,{}|^[]`".IndexOf((char)b) >= 0)
					escaped.Append('%').Append(b.ToString("x2"));
				else
					escaped.Append((char)b);
			}
			return escaped.ToString();
		}

		internal static byte[] Form(IEnumerable<KeyValuePair<string, string>> fields)
		{
			return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Escape(f.Key) + "=" + Escape(f.Value))));
		}
	}
}
