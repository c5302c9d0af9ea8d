// Stand-in for the Unity engine: UnityWebRequest, real HTTP finished on the frame loop.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		readonly string method;
		readonly byte[] body;
		readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		HttpTransfer transfer;

		UnityWebRequest(string url, string method, byte[] body)
		{
			this.url = url;
			this.method = method;
			this.body = body;
		}

		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			var request = new UnityWebRequest(uri, "POST", HttpTransfer.Form(formFields));
			request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
			return request;
		}

		public string url { get; }

		public DownloadHandler downloadHandler { get; } = new DownloadHandlerBuffer();

		public void SetRequestHeader(string name, string value) { headers[name] = value; }

		public UnityWebRequestAsyncOperation Send()
		{
			var operation = new UnityWebRequestAsyncOperation(this);
			transfer = new HttpTransfer(method, url, body, headers, () =>
			{
				downloadHandler.received = transfer.body;
				operation.Complete();
			});
			return operation;
		}

		public bool isDone { get { return transfer != null && transfer.isDone; } }

		public float downloadProgress { get { return transfer == null ? 0f : transfer.progress; } }

		public long responseCode { get { return transfer == null ? 0 : transfer.status; } }

		public bool isNetworkError { get { return isDone && transfer.failure != null; } }

		public string error { get { return isDone ? transfer.failure : null; } }

		public string GetResponseHeader(string name)
		{
			return transfer != null && transfer.responseHeaders.TryGetValue(name, out string value) ? value : null;
		}

		public void Abort() { transfer?.Abort(); }

		public void Dispose() { transfer?.Cancel(); }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest) { this.webRequest = webRequest; }

		public UnityWebRequest webRequest { get; }
	}

	public abstract class DownloadHandler
	{
		internal byte[] received = new byte[0];

		/// <summary>
		/// The bytes are always decoded as UTF-8 in this stub, while Unity's DownloadHandler uses
		/// the charset named in the response's Content-Type and falls back to UTF-8 only when none
		/// is given.
		/// </summary>
		public string text { get { return Encoding.UTF8.GetString(received); } }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
	}
}
