// Stand-in for the game's backend server: state kept as JSON files (one per collection) under DIR/db, and the
// first-run data set (one author, one series with cover and tags, one published episode that plays in the reader).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class Store
{
	readonly string dir;
	readonly Dictionary<string, JToken> cache = new Dictionary<string, JToken>();

	public Store(string dir) { this.dir = dir; Directory.CreateDirectory(dir); }

	public JArray A(string name) => (JArray)Get(name, () => new JArray());
	public JObject O(string name) => (JObject)Get(name, () => new JObject());

	JToken Get(string name, Func<JToken> make)
	{
		if (!cache.TryGetValue(name, out var t))
		{
			string f = Path.Combine(dir, name + ".json");
			cache[name] = t = File.Exists(f) ? JToken.Parse(File.ReadAllText(f)) : make();
		}
		return t;
	}

	public void SaveAll()
	{
		foreach (var kv in cache) File.WriteAllText(Path.Combine(dir, kv.Key + ".json"), kv.Value.ToString(Formatting.Indented));
	}

	public void Clear()
	{
		cache.Clear();
		foreach (var f in Directory.GetFiles(dir, "*.json")) File.Delete(f);
	}

	public static int NextId(JArray a, string key) => a.Count == 0 ? 1 : a.Max(x => (int)x[key]) + 1;
}

public partial class Backend
{
	public const string SeedUser = "author01", SeedPassword = "password01";

	void Seed(bool wipe)
	{
		string book = Path.Combine(Dir, "Bookcase");
		if (wipe)
		{
			st.Clear();
			if (Directory.Exists(book)) Directory.Delete(book, true);
		}
		string today = DateTime.Now.ToString("yyyy-MM-dd");
		var info = new JObject
		{
			["AID"] = "1", ["Name"] = "Demo Author", ["Description"] = "An author made for testing this server.", ["ShortDescription"] = "Test author",
			["DescriptionFragments"] = new JArray(), ["FacebookURL"] = "", ["TwitterURL"] = "", ["deviantArtURL"] = "", ["PixivURL"] = "", ["PlurkURL"] = "",
		};
		st.A("users").Add(new JObject
		{
			["UID"] = 1, ["Username"] = SeedUser, ["Password"] = SeedPassword, ["Email"] = "author01@example.com", ["Fullname"] = "Demo Author",
			["Country"] = "TW", ["Language"] = "en-us", ["Active"] = true, ["Class"] = "B", ["Information"] = info.ToString(Formatting.None),
			["Code"] = "", ["CodeEmail"] = "", ["OneTime"] = "", ["Key"] = "", ["IV"] = "",
		});
		st.A("series").Add(new JObject
		{
			["ID"] = 1, ["AID"] = 1, ["Title"] = "Sample Story", ["Language"] = "en-us",
			["Description"] = new JObject { ["Description"] = "A short sample story with three frames.", ["ShortDescription"] = "Sample" }.ToString(Formatting.None),
			["Tags"] = "[\"Comedy\",\"Fantasy\"]", ["Price"] = 0, ["Hide"] = 0,
		});
		st.A("episodes").Add(new JObject
		{
			["ID"] = 1, ["AID"] = 1, ["SID"] = 1, ["Volume"] = 1, ["Description"] = "Episode 1", ["AuthorNote"] = "Thanks for reading!",
			["ReleaseDate"] = today, ["Price"] = "0", ["Hide"] = 0, ["ExternalLinkURL"] = "", ["ExternalLinkDescription"] = "",
		});
		var tags = st.A("tags");
		string[] names = { "Comedy", "Fantasy", "Action", "Romance" };
		for (int i = 0; i < names.Length; i++) tags.Add(new JObject { ["ID"] = i + 1, ["Text"] = names[i], ["Language"] = "en-us" });
		st.O("variables")["SearchKeywordRecommend_en-us"] = "Sample";
		// The home screen's editorial picks: the promoted tags and series, the quick-report series, the weekly series by day (0 = Sunday).
		st.O("variables")["PromoTag_en-us"] = "[\"Comedy\"]";
		st.O("variables")["PromoTagInfo_en-us"] = "1";
		st.O("variables")["QuickReportSID_en-us"] = "1";
		st.O("announce")["News"] = new JArray(
			new JObject { ["Text"] = "Welcome to the test server.", ["Picture"] = "/Bookcase/News/news1.png", ["URL"] = "", ["AID"] = "", ["SID"] = "1" },
			new JObject { ["Text"] = "Update:Version=" + Version, ["Picture"] = "/Bookcase/News/news1.png", ["URL"] = "", ["AID"] = "", ["SID"] = "" });
		st.O("announce")["Rotate"] = new JObject(Enumerable.Range(0, 7).Select(d => new JProperty(d.ToString(), new JArray(1))));
		st.A("updates").Add(new JObject { ["ID"] = "1", ["Time"] = today, ["Type"] = "Info", ["Content"] = "Local test server.", ["URL"] = "", ["Hide"] = false });
		st.A("flags");
		st.A("mails");
		st.A("events");
		st.O("registry");
		st.A("devices");
		st.SaveAll();

		// Files: author portrait, series cover, episode cover, frames and their XML (placeholder images made here).
		Write(Path.Combine(book, "News", "news1.png"), Png(64, 32, 240, 200, 120));
		Write(Path.Combine(book, "1", "Cover.jpg"), Png(64, 64, 90, 140, 200));
		Write(Path.Combine(book, "1", "1", "StoryCover.jpg"), Png(96, 128, 200, 90, 90));
		Write(Path.Combine(book, "1", "1", "RotateCover.jpg"), Png(128, 96, 200, 160, 90));	// the banner of a weekly series
		string ep = Path.Combine(book, "1", "1", "1");
		Write(Path.Combine(ep, "EpisodeCover.jpg"), Png(96, 64, 90, 200, 120));
		var xml = new StringBuilder("<EpisodeData>");
		for (int f = 0; f < 3; f++)
		{
			byte[] bg = Png(160, 240, (byte)(230 - 30 * f), 230, (byte)(200 + 20 * f)), fg = Png(32, 32, 220, (byte)(60 * f), 60);
			Write(Path.Combine(ep, f + "_0.png"), bg);
			Write(Path.Combine(ep, f + "_1.png"), fg);
			xml.Append("<Frame><FrameIndex>" + f + "</FrameIndex>");
			if (f == 0)	// the camera colour, as EditorFrame writes it when SetCameraColor is on
				xml.Append("<CameraCommand><TargetCameraIndex>0</TargetCameraIndex><CommandType>ToColor</CommandType><Param><Class>Color</Class><Name>color</Name><Val>(0.200, 0.400, 0.600, 1.000)</Val></Param>" +
					"<Param><Class>float</Class><Name>Time</Name><Val>0</Val></Param><Param><Class>float</Class><Name>Delay</Name><Val>0</Val></Param></CameraCommand>");
			xml.Append(Cmd(-1, "AutoNext", "bool:havAutoNext:" + (f < 2 ? "True" : "False"), "float:ExtraDelayTime:0.5"));
			xml.Append(Mat(f, 0, bg.Length) + Cmd(0, "SetPosition", "Vector2:TargetPos:(0,0)") + "<CommandCount>1</CommandCount>");
			xml.Append(Mat(f, 1, fg.Length) + Cmd(1, "SetPosition", "Vector2:TargetPos:(-2,0)"));
			xml.Append(Cmd(1, "MoveTo", "Vector2:TargetPos:(" + (f + 1) + ",1)", "float:Time:1", "float:Delay:0", "int:LoopTimes:1", "LoopType:LoopType:Restart", "Ease:EaseType:Linear"));
			xml.Append(Cmd(1, "FadeTo", "float:value:" + (f == 1 ? "0.5" : "1"), "float:Time:1", "float:Delay:0.5", "int:LoopTimes:1", "LoopType:LoopType:Restart", "EaseType:ET:Linear"));
			xml.Append(Cmd(1, "ScaleTo", "Vector2:Scale:(1.5,1.5)", "float:Time:1", "float:Delay:0", "Anchor:Anchor:MiddleCenter", "int:LoopTimes:1", "LoopType:LoopType:Yoyo", "Ease:EaseType:Linear"));
			if (f == 0) xml.Append(Cmd(1, "RotateTo", "float:value:90", "int:Laps:0", "float:Time:1", "float:Delay:0", "int:LoopTimes:1", "LoopType:LoopType:Restart", "EaseType:ET:Linear"));
			xml.Append("<CommandCount>" + (f == 0 ? 5 : 4) + "</CommandCount></Frame>");
		}
		xml.Append("</EpisodeData>");
		Write(Path.Combine(ep, "EpisiodeData.xml"), Encoding.UTF8.GetBytes(xml.ToString()));
		Write(Path.Combine(ep, "EpData.xml"), Encoding.UTF8.GetBytes("<Episode><EpisodeName>Episode%201</EpisodeName><AuthorMurmur>Thanks+for+reading%21</AuthorMurmur><TextInfo></TextInfo><Published>True</Published><Uploaded>True</Uploaded><EID>1</EID><Donate>False</Donate><ReleaseDate>" + today + "</ReleaseDate></Episode>"));
		Console.WriteLine("[server] seeded: author " + SeedUser + " / " + SeedPassword + " (UID 1), series 1 \"Sample Story\", episode 1 (3 frames)");
	}

	// One material of a frame, as EditorFrame.CreateFrameCommand(true) writes it.
	static string Mat(int frame, int i, int bytes) =>
		"<MaterialPath>" + frame + "_" + i + ".png</MaterialPath><FileName>" + frame + "_" + i + ".png</FileName><bytes>" + bytes + "</bytes>";

	// A command as CommandWeaver.WeaveCommandToXML writes it: TargetObjID, CommandType, then Param (Class, Name, Val) in order.
	static string Cmd(int target, string type, params string[] ps) =>
		"<Command><TargetObjID>" + target + "</TargetObjID><CommandType>" + type + "</CommandType>" +
		string.Concat(ps.Select(p => p.Split(':')).Select(x => "<Param><Class>" + x[0] + "</Class><Name>" + x[1] + "</Name><Val>" + x[2] + "</Val></Param>")) + "</Command>";

	static void Write(string file, byte[] data)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, data);
	}

	// A plain one-colour RGB PNG.
	static byte[] Png(int w, int h, byte r, byte g, byte b)
	{
		var raw = new byte[h * (w * 3 + 1)];
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
			{
				int o = y * (w * 3 + 1) + 1 + x * 3;
				raw[o] = r; raw[o + 1] = g; raw[o + 2] = b;
			}
		var z = new MemoryStream();
		using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
		var png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
		Chunk(png, "IHDR", BE(w).Concat(BE(h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
		Chunk(png, "IDAT", z.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return png.ToArray();
	}

	static byte[] BE(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

	static void Chunk(Stream s, string type, byte[] data)
	{
		var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
		s.Write(BE(data.Length));
		s.Write(td);
		uint crc = 0xFFFFFFFF;
		foreach (byte x in td)
		{
			crc ^= x;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
		}
		s.Write(BE((int)~crc));
	}
}
