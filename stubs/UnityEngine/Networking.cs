// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest over the same real HTTP as WWW.
// Send() starts the request and hands back an operation whose isDone a coroutine waits on.
using System;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal Func<byte[]> get;
		public byte[] data => get();
	}

	public class UnityWebRequestAsyncOperation
	{
		internal UnityWebRequest request;
		public bool isDone => request.isDone;
	}

	public class UnityWebRequest : IDisposable
	{
		readonly string url, contentType;
		readonly byte[] body;
		HttpFetch fetch;

		UnityWebRequest(string url, string contentType, byte[] body)
		{
			this.url = url; this.contentType = contentType; this.body = body;
			downloadHandler = new DownloadHandler { get = () => fetch != null && fetch.isDone ? fetch.bytes : null };
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, null, null);
		public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, null, null);
		public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, formData.ContentType, formData.Body());

		public DownloadHandler downloadHandler { get; }
		public bool isDone => fetch != null && fetch.isDone;
		/// <summary>True when the request failed to get any reply (an HTTP error status is not one).</summary>
		public bool isError => isDone && fetch.transportError;
		public string error => isDone ? fetch.error : null;
		public ulong downloadedBytes => isDone ? (ulong)fetch.bytes.Length : 0;

		public UnityWebRequestAsyncOperation Send()
		{
			fetch ??= new HttpFetch(url, contentType, body);
			return new UnityWebRequestAsyncOperation { request = this };
		}

		public void Dispose() => fetch?.Cancel();
	}
}
