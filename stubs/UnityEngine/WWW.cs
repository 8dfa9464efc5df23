// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm. Real HTTP through System.Net.Http (a task started
// in the constructor; isDone turns true when it ends) and file:// (and Android jar:file:// streaming-asset) reads. A coroutine that yields a WWW waits for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>One request: GET without content, POST with it; file:// URLs are read from disk.</summary>
	internal sealed class HttpFetch
	{
		static readonly HttpClient client = new HttpClient();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly Task task;
		public byte[] bytes = new byte[0];
		public string error;
		public bool transportError;
		public long code;
		public bool isDone => task.IsCompleted;

		public HttpFetch(string url, string contentType, byte[] body)
		{
			task = Task.Run(async () =>
			{
				try
				{
					// Android's streaming assets (jar:file://<apk>!/assets/<file>) are read from Application.streamingAssetsPath.
					int jar = url.IndexOf("!/assets/", StringComparison.Ordinal);
					if (url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase) && jar >= 0)
						url = "file://" + Path.Combine(Application.streamingAssetsPath, url.Substring(jar + 9));
					if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
					{
						string path = url.Substring(7);
						if (!File.Exists(path))
						{
							int q = path.IndexOf('?');
							path = Uri.UnescapeDataString(q >= 0 ? path.Substring(0, q) : path);
						}
						if (File.Exists(path)) { bytes = await File.ReadAllBytesAsync(path, cancel.Token); code = 200; }
						else { error = "Couldn't open file " + path; transportError = true; }
						return;
					}
					var req = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, url);
					if (body != null)
					{
						req.Content = new ByteArrayContent(body);
						req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
					}
					using var resp = await client.SendAsync(req, cancel.Token);
					bytes = await resp.Content.ReadAsByteArrayAsync(cancel.Token);
					code = (int)resp.StatusCode;
					if (!resp.IsSuccessStatusCode) error = code + " " + resp.ReasonPhrase;
				}
				catch (Exception e)
				{
					while (e.InnerException != null) e = e.InnerException;
					error = e.Message; transportError = true; bytes = new byte[0];
				}
			});
		}

		public void Cancel() { if (!task.IsCompleted) cancel.Cancel(); }
	}

	public class WWW : IDisposable
	{
		readonly HttpFetch fetch;

		public WWW(string url) { this.url = url; fetch = new HttpFetch(url, null, null); }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			fetch = new HttpFetch(url, form.ContentType, form.Body());
		}

		public string url { get; }
		public bool isDone => fetch.isDone;
		/// <summary>Null while pending and on success; the failure text, or the HTTP status line ("404 Not Found").</summary>
		public string error => fetch.isDone ? fetch.error : null;
		public byte[] bytes => fetch.isDone ? fetch.bytes : new byte[0];
		public int bytesDownloaded => bytes.Length;
		public int size => bytes.Length;
		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}
		/// <summary>A new texture from the downloaded image each time.</summary>
		public Texture2D texture
		{
			get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; }
		}
		public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);
		public AudioClip GetAudioClip(bool threeD, bool stream = false) => AudioClip.FromData(bytes, AudioType.UNKNOWN);
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) => AudioClip.FromData(bytes, audioType);
		public void Dispose() => fetch.Cancel();

		/// <summary>Form encoding: UTF-8, '+' for a space, %XX (upper case) for all but letters, digits and -_.!*().</summary>
		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
		/// <summary>'+' is a space; %XX sequences are UTF-8 bytes.</summary>
		public static string UnEscapeURL(string s) => WebUtility.UrlDecode(s);
	}

	/// <summary>Fields alone post application/x-www-form-urlencoded; with binary data, multipart/form-data.</summary>
	public class WWWForm
	{
		readonly List<(string name, string value, byte[] data, string fileName, string mime)> parts = new List<(string, string, byte[], string, string)>();
		readonly string boundary = "----------" + Guid.NewGuid().ToString("N").Substring(0, 20);
		bool multipart;

		public void AddField(string fieldName, string value) => parts.Add((fieldName, value ?? "", null, null, null));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			multipart = true;
			parts.Add((fieldName, null, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}

		internal string ContentType => multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded";

		internal byte[] Body()
		{
			if (!multipart)
			{
				var sb = new StringBuilder();
				foreach (var p in parts) sb.Append(sb.Length > 0 ? "&" : "").Append(WWW.EscapeURL(p.name)).Append('=').Append(WWW.EscapeURL(p.value));
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
			var ms = new MemoryStream();
			void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
			foreach (var p in parts)
			{
				W("--" + boundary + "\r\n");
				if (p.data == null) W("Content-Type: text/plain; charset=\"utf-8\"\r\nContent-disposition: form-data; name=\"" + p.name + "\"\r\n\r\n" + p.value);
				else
				{
					W("Content-disposition: form-data; name=\"" + p.name + "\"; filename=\"" + p.fileName + "\"\r\nContent-Type: " + p.mime + "\r\n\r\n");
					ms.Write(p.data, 0, p.data.Length);
				}
				W("\r\n");
			}
			W("--" + boundary + "--\r\n");
			return ms.ToArray();
		}
	}
}
