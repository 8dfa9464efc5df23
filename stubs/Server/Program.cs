// Stand-in for the game's backend server: one console process with an HttpListener on 127.0.0.1 that speaks the
// protocol of src/ComicServer*.cs (socket commands, XML portal, Bookcase files, upload and download gateways).
// It keeps its state as JSON files under the data folder and logs every command to standard output.
// Usage:  Server --data DIR [--port N] [--settings FILE] [--seed]
//         Server --init-settings FILE [--port N]      (writes a settings file with a fresh random key and IV)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Program
{
	public static int Main(string[] args)
	{
		var a = new Dictionary<string, string>();
		for (int i = 0; i < args.Length; i++)
		{
			if (!args[i].StartsWith("--")) continue;
			bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--");
			a[args[i].Substring(2)] = hasValue ? args[++i] : "true";
		}
		int port = a.ContainsKey("port") ? int.Parse(a["port"]) : 0;
		if (a.ContainsKey("init-settings"))
		{
			Backend.WriteSettings(a["init-settings"], port == 0 ? 5080 : port);
			Console.WriteLine("Settings written to " + Path.GetFullPath(a["init-settings"]));
			return 0;
		}
		if (!a.ContainsKey("data"))
		{
			Console.WriteLine("usage: Server --data DIR [--port N] [--settings FILE] [--seed] | --init-settings FILE [--port N]");
			return 2;
		}
		var b = new Backend(Path.GetFullPath(a["data"]), a.ContainsKey("settings") ? a["settings"] : null, port);
		b.Prepare(a.ContainsKey("seed"));
		b.Run();
		return 0;
	}
}

public partial class Backend
{
	public string Dir, BaseUrl, DefaultKey, DefaultIV, Version = "1.0";
	public int Port;
	readonly Store st;
	readonly CryptClass cc;
	readonly object gate = new object();

	public Backend(string dir, string settingsFile, int port)
	{
		Dir = dir;
		Directory.CreateDirectory(Dir);
		string sf = settingsFile ?? Path.Combine(Dir, "settings.json");
		if (!File.Exists(sf))
		{
			if (settingsFile != null) throw new FileNotFoundException("settings file not found", sf);
			WriteSettings(sf, port == 0 ? 5080 : port);
			Console.WriteLine("[server] no settings given: wrote fresh ones to " + sf + " (give this file to the player)");
		}
		var s = JObject.Parse(File.ReadAllText(sf));
		DefaultKey = (string)s["DefaultKey"];
		DefaultIV = (string)s["DefaultIV"];
		if (s["Version"] != null) Version = (string)s["Version"];
		if (Encoding.UTF8.GetByteCount(DefaultKey ?? "") != 32 || Encoding.UTF8.GetByteCount(DefaultIV ?? "") != 16 || DefaultKey.Length != 32 || DefaultIV.Length != 16)
			throw new InvalidDataException(sf + ": DefaultKey must be 32 and DefaultIV 16 ASCII characters");
		if (port == 0 && Uri.TryCreate((string)s["Server"] ?? "", UriKind.Absolute, out var u)) port = u.Port;
		Port = port == 0 ? 5080 : port;
		BaseUrl = "http://127.0.0.1:" + Port;
		Console.WriteLine("[server] settings: " + Path.GetFullPath(sf));
		var quiet = Console.Out;
		Console.SetOut(TextWriter.Null);	// CryptClass prints its shuffle table when built
		cc = new CryptClass();
		Console.SetOut(quiet);
		st = new Store(Path.Combine(Dir, "db"));
	}

	public static string RandomText(int n)
	{
		const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
		var sb = new StringBuilder();
		for (int i = 0; i < n; i++) sb.Append(chars[RandomNumberGenerator.GetInt32(chars.Length)]);
		return sb.ToString();
	}

	public static void WriteSettings(string file, int port)
	{
		var s = new JObject { ["Server"] = "http://127.0.0.1:" + port, ["DefaultKey"] = RandomText(32), ["DefaultIV"] = RandomText(16) };
		string d = Path.GetDirectoryName(Path.GetFullPath(file));
		Directory.CreateDirectory(d);
		File.WriteAllText(file, s.ToString(Formatting.Indented));
	}

	public void Prepare(bool seed)
	{
		if (seed || !File.Exists(Path.Combine(Dir, "db", "users.json"))) Seed(seed);
	}

	public void Run()
	{
		var l = new HttpListener();
		l.Prefixes.Add(BaseUrl + "/");
		l.Start();
		Console.WriteLine("[server] listening on " + BaseUrl + "  data " + Dir);
		while (true)
		{
			var c = l.GetContext();
			Task.Run(() =>
			{
				try { Serve(c); }
				catch (Exception e) { Console.WriteLine("[server] error: " + e.Message); try { Reply(c, 500, Encoding.UTF8.GetBytes(e.Message), "text/plain"); } catch { } }
			});
		}
	}

	void Serve(HttpListenerContext c)
	{
		string path = c.Request.Url.AbsolutePath.TrimEnd('/');
		if (path.StartsWith("/Bookcase/", StringComparison.OrdinalIgnoreCase)) { SendFile(c, path.Substring(10)); return; }
		if (path.EndsWith("/HttpServerEasySimple/android.php", StringComparison.OrdinalIgnoreCase)) { Push(c, FormFields(c.Request.Url.Query.TrimStart('?'))); return; }
		if (c.Request.HttpMethod != "POST") { Reply(c, 404, Encoding.UTF8.GetBytes("not found"), "text/plain"); return; }
		byte[] body;
		using (var ms = new MemoryStream()) { c.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
		var ct = c.Request.ContentType ?? "";
		Dictionary<string, string> f;
		Dictionary<string, (string name, byte[] data)> files = null;
		if (ct.StartsWith("multipart/form-data")) f = Multipart(body, ct, out files);
		else f = FormFields(Encoding.UTF8.GetString(body));
		switch (path.ToLowerInvariant())
		{
			case "/socket": Socket(c, f); break;
			case "/portal": Portal(c, f); break;
			case "/gateway": Gateway(c, f); break;
			case "/upload": Upload(c, f, files); break;
			case "/download": Download(c, f); break;
			default: Reply(c, 404, Encoding.UTF8.GetBytes("not found"), "text/plain"); break;
		}
	}

	// ---- socket envelope ----
	string Shift(string s, int p) => cc.StringShift(s, p);
	string Dec(string e, string k, string iv, int p) => cc.Decrypt(e, Shift(k, p), Shift(iv, p));
	string Enc(string t, string k, string iv, int p) => cc.Encrypt(t, Shift(k, p), Shift(iv, p));

	void Socket(HttpListenerContext c, Dictionary<string, string> f)
	{
		JObject q = null, owner = null;
		string key = DefaultKey, iv = DefaultIV;
		int p = 0;
		bool plainReq = false;
		string uField = Val(f, "u") != "" ? Val(f, "u") : Val(f, "a");
		if (Val(f, "e") != "")
		{
			int.TryParse(Val(f, "p"), out p);
			string e = Val(f, "e").Replace(' ', '+');
			JObject claimed;
			lock (gate) claimed = SessionUser(uField);
			var tries = new List<(string, string, JObject)>();
			if (claimed != null) tries.Add(((string)claimed["Key"], (string)claimed["IV"], claimed));
			tries.Add((DefaultKey, DefaultIV, null));
			lock (gate) tries.AddRange(st.A("users").OfType<JObject>().Where(x => x != claimed && S(x, "Key") != "").Select(x => ((string)x["Key"], (string)x["IV"], x)));
			foreach (var (k, v, o) in tries)
			{
				try { q = JObject.Parse(Dec(e, k, v, p)); key = k; iv = v; owner = o; break; }
				catch { }
			}
			if (q == null)
			{
				if (claimed != null) { key = (string)claimed["Key"]; iv = (string)claimed["IV"]; }
				Console.WriteLine("[socket] undecryptable request (u/a=" + uField + ") -> Failed");
				Reply(c, 200, Encoding.UTF8.GetBytes(Enc(Esc(Fail("Error: Cannot decrypt request").ToString(Formatting.None)), key, iv, p)), "text/plain");
				return;
			}
		}
		else if (Val(f, "json") != "") { q = JObject.Parse(Val(f, "json")); plainReq = true; }
		else { Reply(c, 400, Encoding.UTF8.GetBytes("no e or json field"), "text/plain"); return; }
		string cmd = S(q, "Command");
		JObject r;
		lock (gate)
		{
			try { r = Dispatch(cmd, q, owner); }
			catch (Exception ex) { r = Fail("Error: " + ex.Message); }
			st.SaveAll();
		}
		bool plain = plainReq || cmd == "Echo" || cmd == "ClearLogs" || (cmd == "GetGateway" && S(q, "Type") == "UploadGateway");
		Console.WriteLine("[socket] " + cmd + " UID=" + S(q, "UID") + (owner != null ? " key=user" + owner["UID"] : plainReq ? " plain" : " key=default") + " -> " + S(r, "Status") + (S(r, "Message") != "" ? " (" + S(r, "Message") + ")" : ""));
		string text = Esc(r.ToString(Formatting.None));
		Reply(c, 200, Encoding.UTF8.GetBytes(plain ? text : Enc(text, key, iv, p)), "text/plain");
	}

	JObject SessionUser(string uid)
	{
		var u = UserById(uid);
		return u != null && S(u, "Key") != "" ? u : null;
	}

	// ---- push relay (SimpleCellHttp, GET android.php): parm=REGISTER&gcm_id=ID keeps a device; parm=SEND&Msg=..&title=.. goes to them ----
	void Push(HttpListenerContext c, Dictionary<string, string> f)
	{
		string parm = Val(f, "parm"), r;
		lock (gate)
		{
			var ids = st.A("push");
			if (parm == "REGISTER" && Val(f, "gcm_id") != "" && !ids.Any(x => (string)x == Val(f, "gcm_id"))) ids.Add(Val(f, "gcm_id"));
			st.SaveAll();
			r = parm == "REGISTER" ? "Registered " + ids.Count + " device(s)" : parm == "SEND" ? "Sent \"" + Val(f, "title") + ": " + Val(f, "Msg") + "\" to " + ids.Count + " device(s)" : "Unknown parm " + parm;
		}
		Console.WriteLine("[push] " + r);
		Reply(c, 200, Encoding.UTF8.GetBytes(r), "text/plain");
	}

	// ---- portal (XML QueryVersion; QueryServer) ----
	void Portal(HttpListenerContext c, Dictionary<string, string> f)
	{
		string xml = WebUtility.UrlDecode(Val(f, "xml"));
		if (xml.Contains("<Command>QueryServer</Command>"))
		{
			// The test panels' gateway query: the game's one location, a gateway of this server (EvdatorServer's game
			// RocketCube: the XML gateway); asked for a location, its gateway address, or Failed for one not listed.
			var q = System.Xml.Linq.XElement.Parse(xml).Element("Server");
			string loc = (string)q.Element("Location"), at = (string)q.Element("Game") == "RocketCube" ? "Japan" : "Local";
			Console.WriteLine("[portal] QueryServer" + (loc != null ? " " + loc : " (locations)"));
			string g = loc == null ? "<Status>Success</Status><Gateway><Location>" + at + "</Location></Gateway>" : loc != at ? "<Status>Failed</Status>"
				: "<Status>Success</Status><Location>" + at + "</Location><Gateway>" + BaseUrl + (at == "Japan" ? "/gateway" : "/socket") + "</Gateway>";
			Reply(c, 200, Encoding.UTF8.GetBytes("<Root><Server>" + g + "</Server></Root>"), "text/xml");
			return;
		}
		bool reader = xml.Contains("<Command>QueryVersion</Command>");
		Console.WriteLine("[portal] " + (reader ? "QueryVersion" : "QueryEditorVersion") + " -> Version " + Version);
		string r = "<Root><Client><Status>" + (reader ? "Success" : "true") + "</Status><Version>" + Version + "</Version></Client></Root>";
		Reply(c, 200, Encoding.UTF8.GetBytes(r), "text/xml");
	}

	// ---- XML gateway (EvdatorServer's Login): a sign-in to the stored accounts, its Status and session key ----
	void Gateway(HttpListenerContext c, Dictionary<string, string> f)
	{
		var p = System.Xml.Linq.XElement.Parse(Val(f, "xml")).Element("Player");
		JObject r;
		lock (gate) { r = SignIn(new JObject { ["Username"] = (string)p.Element("Username"), ["Password"] = (string)p.Element("Password") }); st.SaveAll(); }
		Console.WriteLine("[gateway] Login " + (string)p.Element("Username") + " -> " + S(r, "Status"));
		Reply(c, 200, Encoding.UTF8.GetBytes("<Root><Player><Status>" + S(r, "Status") + "</Status><SK>" + S(r, "Key") + "</SK></Player></Root>"), "text/xml");
	}

	// ---- files ----
	// Names match stored files without regard to case (an upload sends "0_0_bgm_0.mp3" for the XML's "0_0_BGM_0.mp3").
	string BookcasePath(string rel)
	{
		rel = WebUtility.UrlDecode(rel.Split('?')[0]);
		int b = rel.IndexOf("/Bookcase/", StringComparison.OrdinalIgnoreCase);
		if (b >= 0) rel = rel.Substring(b + 10);
		var parts = rel.Split('/', StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0 || parts.Any(x => x == ".." || x == "." || x.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)) return null;
		string path = Path.Combine(Dir, "Bookcase");
		foreach (string x in parts)
			path = (Directory.Exists(path) ? Directory.EnumerateFileSystemEntries(path).FirstOrDefault(e => string.Equals(Path.GetFileName(e), x, StringComparison.OrdinalIgnoreCase)) : null) ?? Path.Combine(path, x);
		return path;
	}

	void SendFile(HttpListenerContext c, string rel)
	{
		string file = BookcasePath(rel);
		bool ok = file != null && File.Exists(file);
		Console.WriteLine("[file] GET /Bookcase/" + rel + (ok ? "" : " -> 404"));
		if (!ok) { Reply(c, 404, Encoding.UTF8.GetBytes("not found"), "text/plain"); return; }
		Reply(c, 200, File.ReadAllBytes(file), Mime(file));
	}

	JObject GatewayRequest(Dictionary<string, string> f)
	{
		int.TryParse(Val(f, "p"), out int p);
		try { return JObject.Parse(Dec(Val(f, "e").Replace(' ', '+'), DefaultKey, DefaultIV, p)); }
		catch { return null; }
	}

	void Download(HttpListenerContext c, Dictionary<string, string> f)
	{
		var q = GatewayRequest(f);
		string loc = q == null ? "" : S(q, "Location");
		string file = loc == "" ? null : BookcasePath(loc);
		bool ok = file != null && File.Exists(file);
		Console.WriteLine("[download] " + (q == null ? "undecryptable request" : loc) + (ok ? "" : " -> 404"));
		if (!ok) { Reply(c, 404, Encoding.UTF8.GetBytes("not found"), "text/plain"); return; }
		Reply(c, 200, File.ReadAllBytes(file), Mime(file));
	}

	void Upload(HttpListenerContext c, Dictionary<string, string> f, Dictionary<string, (string name, byte[] data)> files)
	{
		var q = GatewayRequest(f);
		JObject r;
		string loc = q == null ? "" : S(q, "Location") != "" ? S(q, "Location") : string.Join("/", new[] { S(q, "UID"), S(q, "SID"), S(q, "EID") }.Where(x => x != ""));
		string fname = files != null && files.ContainsKey("File") ? Path.GetFileName(files["File"].name ?? "") : "";
		string dir = loc == "" ? null : BookcasePath(loc);
		string owner = loc.Split('/')[0];
		lock (gate)
		{
			if (q == null) r = Fail("Error: Cannot decrypt request");
			else if (fname == "" || dir == null || fname.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) r = Fail("Error: Bad upload");
			else if (SessionUser(owner) == null) r = Fail("Error: not login");
			else
			{
				Directory.CreateDirectory(dir);
				File.WriteAllBytes(BookcasePath(loc + "/" + fname), files["File"].data);
				r = Ok();
			}
		}
		Console.WriteLine("[upload] " + loc + "/" + fname + " -> " + S(r, "Status") + (S(r, "Message") != "" ? " (" + S(r, "Message") + ")" : ""));
		Reply(c, 200, Encoding.UTF8.GetBytes(r.ToString(Formatting.None)), "application/json");
	}

	static string Mime(string f)
	{
		switch (Path.GetExtension(f).ToLowerInvariant())
		{
			case ".png": return "image/png";
			case ".jpg": case ".jpeg": return "image/jpeg";
			case ".xml": return "text/xml";
			case ".mp3": return "audio/mpeg";
			case ".ogg": return "audio/ogg";
			case ".json": return "application/json";
			default: return "application/octet-stream";
		}
	}

	// ---- HTTP helpers ----
	static void Reply(HttpListenerContext c, int code, byte[] data, string type)
	{
		c.Response.StatusCode = code;
		c.Response.ContentType = type;
		c.Response.ContentLength64 = data.Length;
		c.Response.OutputStream.Write(data, 0, data.Length);
		c.Response.Close();
	}

	// Unity's WWW.EscapeURL: form-url-encoding, space as '+'.
	static string Esc(string s) => WebUtility.UrlEncode(s);

	static string Val(Dictionary<string, string> f, string k) => f != null && f.TryGetValue(k, out var v) ? v ?? "" : "";

	static Dictionary<string, string> FormFields(string body)
	{
		var d = new Dictionary<string, string>();
		foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			int i = pair.IndexOf('=');
			string k = WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i));
			d[k] = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
		}
		return d;
	}

	static Dictionary<string, string> Multipart(byte[] body, string contentType, out Dictionary<string, (string, byte[])> files)
	{
		var fields = new Dictionary<string, string>();
		files = new Dictionary<string, (string, byte[])>();
		string boundary = contentType.Split(';').Select(x => x.Trim()).First(x => x.StartsWith("boundary=")).Substring(9).Trim('"');
		byte[] sep = Encoding.ASCII.GetBytes("--" + boundary);
		int pos = IndexOf(body, sep, 0);
		while (pos >= 0)
		{
			int start = pos + sep.Length;
			if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
			start += 2;	// CRLF after the boundary
			int next = IndexOf(body, sep, start);
			if (next < 0) break;
			int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
			string head = Encoding.UTF8.GetString(body, start, headEnd - start);
			int dataStart = headEnd + 4, dataLen = next - 2 - dataStart;
			string disp = head.Split("\r\n").FirstOrDefault(x => x.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) ?? "";
			string name = Attr(disp, "name"), fileName = Attr(disp, "filename");
			if (fileName != null) files[name] = (fileName, body.Skip(dataStart).Take(dataLen).ToArray());
			else if (name != null) fields[name] = Encoding.UTF8.GetString(body, dataStart, dataLen);
			pos = next;
		}
		return fields;
	}

	static string Attr(string disp, string key)
	{
		foreach (var part in disp.Split(';').Select(x => x.Trim()))
			if (part.StartsWith(key + "=")) return part.Substring(key.Length + 1).Trim('"');
		return null;
	}

	static int IndexOf(byte[] hay, byte[] needle, int from)
	{
		for (int i = from; i <= hay.Length - needle.Length; i++)
		{
			int j = 0;
			while (j < needle.Length && hay[i + j] == needle[j]) j++;
			if (j == needle.Length) return i;
		}
		return -1;
	}
}
