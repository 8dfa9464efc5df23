// Stand-in for the game's backend server: the socket commands, each answered from the stored state with the
// fields that src/ComicServer*.cs and its callers read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class Backend
{
	const string NeedActivation = "Error: Account need activation with email authentication";
	const string NotLogin = "Error: not login";
	const string NoUser = "Error: User not found";
	const string NoData = "Error: Data not found";
	const string Mismatch = "Error: Code or Email Mismatch";
	const string EmailUsed = "Info: Email always registered";
	const string UserUsed = "Info: User always registered";

	// Commands that need a signed-in UID (everything else may be called by anyone).
	static readonly HashSet<string> SessionCommands = new HashSet<string>
	{
		"SignOut", "SetUserInfo", "GetUserInfo", "SetAuthorInfo", "SetSeriesInfo", "DeleteSeries", "SetEpisodeInfo", "DeleteEpisode",
		"CleanUp", "SetFlag", "GetFlag", "GetRegistryData", "SetRegistryData", "CreateEvent",
		"LinkEvent", "UnlinkEvent", "DeleteEvent", "SendMail", "ListMail", "RetrieveMail", "SetMailFlags", "DeleteMail",
		"Subscribe", "GetAddressFromIP",
	};

	JObject Dispatch(string cmd, JObject q, JObject keyOwner)
	{
		var u = UserById(S(q, "UID"));
		JObject me = u != null && S(u, "Key") != "" && (keyOwner == null || keyOwner == u) ? u : null;
		if (SessionCommands.Contains(cmd) && me == null) return Fail(u != null && !(bool)u["Active"] ? NeedActivation : NotLogin);
		switch (cmd)
		{
			case "Echo": return Ok("Echo");
			case "ClearLogs": return Ok();
			case "SignUp": return SignUp(q);
			case "SignIn": return SignIn(q);
			case "SignOut": me["Key"] = ""; me["IV"] = ""; return Ok();
			case "Forget": return Forget(q);
			case "ConfirmEmail": return ConfirmEmail(q);
			case "SetUserInfo": return SetUserInfo(me, q);
			case "GetUserInfo": return Ok().With("UID", S(me, "UID")).With("Username", me["Username"]).With("Fullname", me["Fullname"]).With("Email", me["Email"]).With("Country", me["Country"]).With("Language", S(me, "Language") != "" ? me["Language"] : "en-us").With("Class", me["Class"]);
			case "GetAuthorInfo": return GetAuthorInfo(q);
			case "SetAuthorInfo": me["Information"] = S(q, "Information"); return Ok();
			case "Search": return Search(q);
			case "GetTagList": return GetTagList(q);
			case "GetLanguage": return Ok().With("List", new JArray("zh-tw", "zh-cn", "en-us", "ja-jp", "ko-kr", "fr-fr", "th-th"));
			case "GetVariable":
				var v = st.O("variables")[S(q, "Name")];
				return v == null ? Fail(NoData).With("Value", "") : Ok().With("Value", v.ToString());
			case "GetAnnouncement": return GetAnnouncement(q);
			case "SetSeriesInfo": return SetSeriesInfo(me, q);
			case "GetSeriesInfo": return GetSeriesInfo(q);
			case "DeleteSeries": return DeleteSeries(me, q);
			case "SetEpisodeInfo": return SetEpisodeInfo(me, q);
			case "GetEpisodeInfo": return GetEpisodeInfo(q);
			case "DeleteEpisode": return DeleteEpisode(me, q);
			case "CleanUp": return CleanUp(me, q);
			case "SetFlag": return SetFlag(me, q);
			case "GetFlag": return GetFlag(me, q);
			case "GetStatisticsData": return GetStatistics(q);
			case "GetRegistryData":
				var reg = Registry(me)[S(q, "Path")];
				return reg == null ? Fail(NoData) : Ok().With("Data", reg.ToString());
			case "SetRegistryData":
				Registry(me)[S(q, "Path")] = S(q, "Data");
				return Ok();
			case "GetUpdateInfo": return Ok().With("Data", new JArray(st.A("updates")));
			case "GetGateway":
				string t = S(q, "Type");
				if (t == "UploadData" || t == "UploadGateway") return Ok().With("URL", BaseUrl + "/upload");
				if (t == "DownloadData") return Ok().With("URL", BaseUrl + "/download");
				return Fail("Error: Unknown gateway type " + t);
			case "GetAddressFromIP": return Ok().With("City", Registry(me)["UserData/Location/City"]?.ToString() ?? "").With("Country", me["Country"]);
			case "CreateEvent": return CreateEvent(me, q);
			case "GetEventInfo": return GetEventInfo(q);
			case "LinkEvent": case "UnlinkEvent": case "DeleteEvent": return EditEvent(cmd, me, q);
			case "SendMail": return SendMail(me, q);
			case "ListMail": return ListMail(me, q);
			case "RetrieveMail": return RetrieveMail(me, q);
			case "SetMailFlags": case "DeleteMail": return EditMail(cmd, me, q);
			case "Subscribe": return Subscribe(me, q);
			default: return Fail("Error: Unknown command " + cmd);
		}
	}

	// ---- helpers ----
	static JObject Ok(string msg = "") => new JObject { ["Status"] = "Success", ["Message"] = msg };
	static JObject Fail(string msg) => new JObject { ["Status"] = "Failed", ["Message"] = msg };

	public static string S(JObject o, string k)
	{
		var t = o?[k];
		if (t == null || t.Type == JTokenType.Null) return "";
		return t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
	}

	static int Int(JToken t) => t == null ? 0 : t.Type == JTokenType.Boolean ? ((bool)t ? 1 : 0) : int.TryParse(t.ToString(), out int v) ? v : bool.TryParse(t.ToString(), out bool b) && b ? 1 : 0;
	static bool Has(JObject q, string k) => q[k] != null && q[k].Type != JTokenType.Null;
	static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
	static bool RealEmail(string e) { int at = e.IndexOf('@'); return at > 0 && e.IndexOf('.', at) > at + 1; }

	JArray Users => st.A("users");
	JObject UserById(string uid) => Users.OfType<JObject>().FirstOrDefault(x => S(x, "UID") == uid && uid != "");
	JObject UserByName(string n) => Users.OfType<JObject>().FirstOrDefault(x => S(x, "Username") == n);
	JObject Series(int id) => st.A("series").OfType<JObject>().FirstOrDefault(x => (int)x["ID"] == id);
	JObject Episode(int id) => st.A("episodes").OfType<JObject>().FirstOrDefault(x => (int)x["ID"] == id);
	IEnumerable<JObject> EpisodesOf(int sid) => st.A("episodes").OfType<JObject>().Where(x => (int)x["SID"] == sid).OrderBy(x => (int)x["Volume"]).ThenBy(x => (int)x["ID"]);
	JObject Registry(JObject me) => (JObject)(st.O("registry")[S(me, "UID")] ??= new JObject());
	string EpisodeDir(JObject e) => Path.Combine(Dir, "Bookcase", S(e, "AID"), S(e, "SID"), S(e, "ID"));

	// IDs may arrive as an int array or as the JSON text of one.
	static List<int> Ids(JToken t)
	{
		if (t == null) return new List<int>();
		if (t.Type == JTokenType.String) { try { t = JToken.Parse((string)t); } catch { return new List<int>(); } }
		return t.Type == JTokenType.Array ? t.Select(x => Int(x)).ToList() : new List<int> { Int(t) };
	}

	// Tags are stored as sent: the JSON text of a string array, or comma-separated text.
	static List<string> TagList(string tags)
	{
		try { if (tags.TrimStart().StartsWith("[")) return JArray.Parse(tags).Select(x => x.ToString()).Where(x => x != "").ToList(); } catch { }
		return tags.Split(',').Select(x => x.Trim()).Where(x => x != "" && x != "0").ToList();
	}

	void IssueCode(JObject u, string email)
	{
		string code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
		u["Code"] = code;
		u["CodeEmail"] = email;
		string line = "[mail] activation code for " + S(u, "Username") + " <" + email + ">: " + code;
		Console.WriteLine(line);
		File.AppendAllText(Path.Combine(Dir, "mail.log"), Now() + " " + line + Environment.NewLine);
	}

	bool EmailTaken(string email, JObject except) =>
		Users.OfType<JObject>().Any(x => x != except && (bool)x["Active"] && string.Equals(S(x, "Email"), email, StringComparison.OrdinalIgnoreCase));

	// ---- accounts ----
	JObject SignUp(JObject q)
	{
		string name = S(q, "Username"), pw = S(q, "Password"), email = S(q, "Email");
		var u = UserByName(name);
		if (Has(q, "Delete"))
		{
			string hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(name + ":" + pw))).ToLowerInvariant();
			if (u == null || S(u, "Password") != pw || S(q, "Delete") != hash) return Fail(NoUser);
			u.Remove();
			return Ok();
		}
		if (Has(q, "Code"))
		{
			if (u == null) return Fail(NoUser);
			if (S(u, "Code") == "" || S(u, "Code") != S(q, "Code") || (email != "" && !string.Equals(S(u, "CodeEmail"), email, StringComparison.OrdinalIgnoreCase))) return Fail(Mismatch);
			u["Active"] = true; u["Email"] = u["CodeEmail"]; u["Code"] = "";
			return Ok().With("UID", S(u, "UID"));
		}
		if (u != null)
		{
			if (S(u, "Password") == pw && RealEmail(email) && !(bool)u["Active"])
			{
				if (EmailTaken(email, u)) return Fail(EmailUsed);
				IssueCode(u, email);
				return Ok().With("UID", S(u, "UID"));
			}
			return new JObject { ["Status"] = "Failed", ["Message"] = UserUsed, ["UID"] = S(u, "UID") };
		}
		if (name == "" || pw == "") return Fail("Error: Username and Password are required");
		bool real = RealEmail(email);
		if (real && EmailTaken(email, null)) return Fail(EmailUsed);
		u = new JObject
		{
			["UID"] = Store.NextId(Users, "UID"), ["Username"] = name, ["Password"] = pw, ["Email"] = real ? "" : email, ["Fullname"] = "",
			["Country"] = "", ["Language"] = S(q, "Language"), ["Active"] = !real, ["Class"] = "C", ["Information"] = "",
			["Code"] = "", ["CodeEmail"] = "", ["OneTime"] = "", ["Key"] = "", ["IV"] = "",
		};
		Users.Add(u);
		if (real) IssueCode(u, email);
		return Ok().With("UID", S(u, "UID"));
	}

	JObject SignIn(JObject q)
	{
		var u = UserByName(S(q, "Username"));
		if (u == null) return Fail(NoUser);
		string pw = S(q, "Password");
		bool oneTime = S(u, "OneTime") != "" && pw == S(u, "OneTime");
		if (!oneTime && pw != S(u, "Password")) return Fail("Error: Wrong password");
		if (!(bool)u["Active"])
		{
			if (S(q, "Code") == "" || S(q, "Code") != S(u, "Code")) return Fail(NeedActivation);
			u["Active"] = true; u["Email"] = u["CodeEmail"]; u["Code"] = "";
		}
		u["Key"] = RandomText(32);
		u["IV"] = RandomText(16);
		return Ok().With("UID", S(u, "UID")).With("Key", u["Key"]).With("IV", u["IV"]).With("OneTime", oneTime ? "1" : "0").With("Class", u["Class"]);
	}

	JObject Forget(JObject q)
	{
		var u = UserByName(S(q, "Username"));
		string email = S(q, "Email");
		if (u == null || (email != "" && !string.Equals(S(u, "Email"), email, StringComparison.OrdinalIgnoreCase))) return Fail(NoUser);
		u["OneTime"] = RandomText(10);
		string line = "[mail] one-time password for " + S(u, "Username") + " <" + S(u, "Email") + ">: " + S(u, "OneTime");
		Console.WriteLine(line);
		File.AppendAllText(Path.Combine(Dir, "mail.log"), Now() + " " + line + Environment.NewLine);
		return Ok();
	}

	JObject ConfirmEmail(JObject q)
	{
		var u = UserById(S(q, "UID"));
		if (u == null) return Fail(NoUser);
		if (S(u, "Code") == "" || S(u, "Code") != S(q, "Code") || !string.Equals(S(u, "CodeEmail"), S(q, "Email"), StringComparison.OrdinalIgnoreCase)) return Fail(Mismatch);
		u["Active"] = true; u["Email"] = u["CodeEmail"]; u["Code"] = "";
		return Ok().With("UID", S(u, "UID"));
	}

	JObject SetUserInfo(JObject me, JObject q)
	{
		string pw = null, name = S(q, "Username"), email = S(q, "Email");
		if (Has(q, "Password"))
		{
			pw = S(q, "Password");
			int bar = pw.IndexOf('|');
			if (bar >= 0)
			{
				string old = pw.Substring(0, bar);
				if (old != S(me, "Password") && old != S(me, "OneTime")) return Fail("Error: Password mismatch");
				pw = pw.Substring(bar + 1);
			}
			if (pw == "") return Fail("Error: Empty password");
		}
		if (name != "" && name != S(me, "Username") && UserByName(name) != null) return new JObject { ["Status"] = "Exists", ["Message"] = UserUsed };
		if (RealEmail(email) && EmailTaken(email, me)) return Fail(EmailUsed);
		if (pw != null) { me["Password"] = pw; me["OneTime"] = ""; }
		if (name != "") me["Username"] = name;
		if (RealEmail(email) && !string.Equals(email, S(me, "Email"), StringComparison.OrdinalIgnoreCase)) IssueCode(me, email);
		foreach (var k in new[] { "Fullname", "Country", "Language" }) if (Has(q, k)) me[k] = S(q, k);
		return Ok().With("UID", S(me, "UID"));
	}

	JObject GetAuthorInfo(JObject q)
	{
		var a = UserById(S(q, "AID") != "" ? S(q, "AID") : S(q, "UID"));
		if (a == null) return Fail(NoUser);
		return Ok().With("AID", S(a, "UID")).With("Information", a["Information"]).With("FileURL", BaseUrl + "/Bookcase/" + S(a, "UID")).With("Class", a["Class"]).With("Fullname", a["Fullname"]);
	}

	// ---- browsing ----
	IEnumerable<JObject> Published => st.A("series").OfType<JObject>().Where(x => Int(x["Hide"]) == 0 && EpisodesOf((int)x["ID"]).Any(e => Int(e["Hide"]) == 0));
	bool IsAuthor(JObject u) => S(u, "Information").Length >= 2;

	JObject Search(JObject q)
	{
		string kw = S(q, "Keyword").Trim();
		var aids = new JArray();
		IEnumerable<JObject> hits;
		if (Int(q["Flags"]) == 2)
		{
			var terms = kw.Split('+').Select(x => x.Trim()).Where(x => x != "").ToList();
			hits = Published.Where(x => TagList(S(x, "Tags")).Any(t => terms.Any(w => string.Equals(t, w, StringComparison.OrdinalIgnoreCase))));
		}
		else
		{
			bool M(string s) => kw != "" && Uri.UnescapeDataString(s.Replace('+', ' ')).IndexOf(kw, StringComparison.OrdinalIgnoreCase) >= 0;
			var authors = Users.OfType<JObject>().Where(x => IsAuthor(x) && (M(S(x, "Fullname")) || M(S(x, "Username")) || M(S(x, "Information")))).ToList();
			foreach (var a in authors) aids.Add((int)a["UID"]);
			hits = Published.Where(x => M(S(x, "Title")) || TagList(S(x, "Tags")).Any(M) || authors.Any(a => (int)a["UID"] == (int)x["AID"]));
		}
		return Ok().With("AID", aids).With("SID", new JArray(hits.Select(x => (int)x["ID"])));
	}

	JObject GetTagList(JObject q)
	{
		var all = st.A("tags").OfType<JObject>().ToList();
		var tags = all.Where(x => S(x, "Language") == S(q, "Language")).ToList();
		if (tags.Count == 0) tags = all.Where(x => S(x, "Language") == "en-us").ToList();
		var list = new JArray(tags.Select(t => new JObject
		{
			["ID"] = t["ID"], ["Text"] = t["Text"],
			["Count"] = Published.Count(s => TagList(S(s, "Tags")).Contains(S(t, "Text"), StringComparer.OrdinalIgnoreCase)),
		}));
		return Ok().With("List", list);
	}

	JObject GetAnnouncement(JObject q)
	{
		int hot = Has(q, "HotMax") ? Int(q["HotMax"]) : 10, fresh = Has(q, "NewMax") ? Int(q["NewMax"]) : 18;
		var ann = st.O("announce");
		var news = new JArray(((JArray)ann["News"] ?? new JArray()).OfType<JObject>().Select(n =>
		{
			var c = (JObject)n.DeepClone();
			foreach (var k in new[] { "Text", "Picture", "URL", "AID", "SID" }) c[k] = S(c, k);	// the reader reads each key of an item
			if (S(c, "Picture").StartsWith("/")) c["Picture"] = BaseUrl + S(c, "Picture");
			return c;
		}));
		var pub = Published.ToList();
		var focus = Users.OfType<JObject>().Where(u => IsAuthor(u) && pub.Any(s => (int)s["AID"] == (int)u["UID"])).Take(2).Select(u => (int)u["UID"]);
		var hots = pub.OrderByDescending(s => Score("S", (int)s["ID"], DateTime.MaxValue)).ThenBy(s => (int)s["ID"]).Take(hot).Select(s => (int)s["ID"]);
		var news2 = st.A("episodes").OfType<JObject>().Where(e => Int(e["Hide"]) == 0 && pub.Any(s => (int)s["ID"] == (int)e["SID"]))
			.OrderByDescending(e => S(e, "ReleaseDate")).ThenByDescending(e => (int)e["ID"]).Take(fresh).Select(e => (int)e["ID"]);
		return Ok().With("News", news).With("Focus", new JArray(focus)).With("Hot", new JArray(hots)).With("New", new JArray(news2)).With("Rotate", ann["Rotate"] ?? new JObject());
	}

	// ---- series and episodes ----
	JObject SeriesReply(JObject s) => new JObject
	{
		["ID"] = s["ID"], ["AID"] = s["AID"], ["Language"] = s["Language"], ["Title"] = s["Title"], ["Description"] = s["Description"],
		["Tags"] = s["Tags"], ["Price"] = Int(s["Price"]), ["Hide"] = Int(s["Hide"]), ["Volumes"] = EpisodesOf((int)s["ID"]).Count(e => Int(e["Hide"]) == 0),
		["FileURL"] = BaseUrl + "/Bookcase/" + S(s, "AID") + "/" + S(s, "ID"),
	};

	JObject EpisodeReply(JObject e) => new JObject
	{
		["ID"] = e["ID"], ["AID"] = e["AID"], ["SID"] = e["SID"], ["Volume"] = e["Volume"], ["Description"] = e["Description"],
		["AuthorNote"] = e["AuthorNote"], ["ReleaseDate"] = e["ReleaseDate"], ["Price"] = S(e, "Price"), ["Hide"] = Int(e["Hide"]),
		["ExternalLinkURL"] = e["ExternalLinkURL"], ["ExternalLinkDescription"] = e["ExternalLinkDescription"],
		["FileURL"] = BaseUrl + "/Bookcase/" + S(e, "AID") + "/" + S(e, "SID") + "/" + S(e, "ID"),
	};

	// The editor sends {longDescription, shortDescription}; readers parse {Description, ShortDescription}.
	static string SeriesDescription(string d)
	{
		try
		{
			var o = JObject.Parse(d);
			if (o["longDescription"] != null || o["shortDescription"] != null)
				return new JObject { ["Description"] = o["longDescription"] ?? "", ["ShortDescription"] = o["shortDescription"] ?? "" }.ToString(Formatting.None);
		}
		catch { }
		return d;
	}

	// The editor sends {Note, ExteranalLink, ExteranalLinkURL, ...}; readers parse {Description, Donate, ExternalLink_Enable, ...}.
	static string EpisodeDescription(string d)
	{
		try
		{
			var o = JObject.Parse(d);
			if (o["Note"] != null)
				return new JObject
				{
					["Description"] = o["Note"], ["Donate"] = o["Toggle_Donate"] ?? false, ["ExternalLink_Enable"] = o["ExteranalLink"] ?? false,
					["ExternalLinkDescription"] = o["ExternalLinkDescription"] ?? "", ["ExternalLinkURL"] = o["ExteranalLinkURL"] ?? "", ["EventID"] = o["EventID"] ?? "",
				}.ToString(Formatting.None);
		}
		catch { }
		return d;
	}

	static string Day(string d) =>
		DateTime.TryParse(d, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) || DateTime.TryParse(d, out t) ? t.ToString("yyyy-MM-dd") : DateTime.Now.ToString("yyyy-MM-dd");

	JObject SetSeriesInfo(JObject me, JObject q)
	{
		JObject s;
		if (S(q, "SID") == "" || S(q, "SID") == "0")
		{
			s = new JObject { ["ID"] = Store.NextId(st.A("series"), "ID"), ["AID"] = (int)me["UID"], ["Title"] = "", ["Language"] = "", ["Description"] = "", ["Tags"] = "", ["Price"] = 0, ["Hide"] = 1 };
			st.A("series").Add(s);
			// The editor's create sends Title and Description URL-escaped (edits send them plain): the text is what is kept.
			foreach (var k in new[] { "Title", "Description" }) if (Has(q, k)) q[k] = Uri.UnescapeDataString(S(q, k).Replace('+', ' '));
		}
		else
		{
			s = Series(Int(q["SID"]));
			if (s == null) return Fail(NoData);
			if ((int)s["AID"] != (int)me["UID"]) return Fail("Error: Permission denied");
		}
		foreach (var k in new[] { "Title", "Language", "Tags" }) if (Has(q, k)) s[k] = S(q, k);
		if (Has(q, "Description")) s["Description"] = SeriesDescription(S(q, "Description"));
		if (Has(q, "Price") || Has(q, "Cost")) s["Price"] = Int(q["Price"] ?? q["Cost"]);
		if (Has(q, "Hide")) s["Hide"] = Int(q["Hide"]);
		return Ok().With("ID", S(s, "ID"));
	}

	JObject GetSeriesInfo(JObject q)
	{
		if (S(q, "SID") != "")
		{
			var s = Series(Int(q["SID"]));
			return s == null ? Fail(NoData).With("List", new JArray()) : Ok().With("List", new JArray(SeriesReply(s)));	// the reader counts List before it reads Status
		}
		string aid = S(q, "AID") != "" ? S(q, "AID") : S(q, "UID");
		return Ok().With("List", new JArray(st.A("series").OfType<JObject>().Where(x => S(x, "AID") == aid).Select(SeriesReply)));
	}

	JObject DeleteSeries(JObject me, JObject q)
	{
		var s = Series(Int(q["SID"]));
		if (s == null) return Fail(NoData);
		if ((int)s["AID"] != (int)me["UID"]) return Fail("Error: Permission denied");
		foreach (var e in EpisodesOf((int)s["ID"]).ToList()) e.Remove();
		s.Remove();
		string d = Path.Combine(Dir, "Bookcase", S(s, "AID"), S(s, "ID"));
		if (Directory.Exists(d)) Directory.Delete(d, true);
		return Ok();
	}

	JObject SetEpisodeInfo(JObject me, JObject q)
	{
		JObject e;
		if (S(q, "EID") == "" || S(q, "EID") == "0")
		{
			var s = Series(Int(q["SID"]));
			if (s == null) return Fail(NoData);
			if ((int)s["AID"] != (int)me["UID"]) return Fail("Error: Permission denied");
			e = new JObject
			{
				["ID"] = Store.NextId(st.A("episodes"), "ID"), ["AID"] = s["AID"], ["SID"] = s["ID"], ["Volume"] = EpisodesOf((int)s["ID"]).Count() + 1,
				["Description"] = "", ["AuthorNote"] = "", ["ReleaseDate"] = Day(""), ["Price"] = "0", ["Hide"] = 1, ["ExternalLinkURL"] = "", ["ExternalLinkDescription"] = "",
			};
			st.A("episodes").Add(e);
		}
		else
		{
			e = Episode(Int(q["EID"]));
			if (e == null) return Fail(NoData);
			if ((int)e["AID"] != (int)me["UID"]) return Fail("Error: Permission denied");
		}
		if (Has(q, "Volume") && Int(q["Volume"]) > 0) e["Volume"] = Int(q["Volume"]);
		if (Has(q, "Description")) e["Description"] = EpisodeDescription(S(q, "Description"));
		foreach (var k in new[] { "AuthorNote", "Price", "ExternalLinkURL", "ExternalLinkDescription" }) if (Has(q, k)) e[k] = S(q, k);
		if (Has(q, "ReleaseDate")) e["ReleaseDate"] = Day(S(q, "ReleaseDate"));
		if (Has(q, "Hide")) e["Hide"] = Int(q["Hide"]);
		return Ok().With("ID", S(e, "ID"));
	}

	JObject GetEpisodeInfo(JObject q)
	{
		if (S(q, "EID") != "")
		{
			var e = Episode(Int(q["EID"]));
			return e == null ? Fail(NoData) : Ok().With("List", new JArray(EpisodeReply(e)));
		}
		if (Series(Int(q["SID"])) == null) return Fail(NoData);
		return Ok().With("List", new JArray(EpisodesOf(Int(q["SID"])).Select(EpisodeReply)));
	}

	JObject DeleteEpisode(JObject me, JObject q)
	{
		var e = Episode(Int(q["EID"]));
		if (e == null) return Fail(NoData);
		if ((int)e["AID"] != (int)me["UID"]) return Fail("Error: Permission denied");
		e.Remove();
		if (Directory.Exists(EpisodeDir(e))) Directory.Delete(EpisodeDir(e), true);
		return Ok();
	}

	// Keeps the named files (and the episode cover) in the episode folder and removes the rest.
	JObject CleanUp(JObject me, JObject q)
	{
		var e = Episode(Int(q["EID"]));
		if (e == null) return Fail(NoData);
		if ((int)e["AID"] != (int)me["UID"]) return Fail("Error: Permission denied");
		var keep = new HashSet<string>((q["FileNames"] as JArray ?? new JArray()).Select(x => x.ToString()), StringComparer.OrdinalIgnoreCase);
		int removed = 0;
		if (Directory.Exists(EpisodeDir(e)))
			foreach (var f in Directory.GetFiles(EpisodeDir(e)))
			{
				string n = Path.GetFileName(f);
				if (keep.Contains(n) || n.StartsWith("EpisodeCover.", StringComparison.OrdinalIgnoreCase)) continue;
				File.Delete(f);
				removed++;
			}
		return Ok("Removed " + removed);
	}

	// ---- flags and statistics ----
	static readonly string[] Toggles = { "Follow", "Subscribe", "Favorite", "Like", "Done" };
	static readonly string[] Events = { "Open", "Forward" };

	JObject SetFlag(JObject me, JObject q)
	{
		string kind = S(q, "EID") != "" ? "E" : S(q, "SID") != "" ? "S" : S(q, "AID") != "" ? "A" : "";
		if (kind == "") return Fail("Error: No target");
		int id = Int(q[kind == "E" ? "EID" : kind == "S" ? "SID" : "AID"]);
		var flags = st.A("flags");
		int uid = (int)me["UID"];
		bool Mine(JObject f, string name) => (int)f["UID"] == uid && S(f, "Kind") == kind && (int)f["ID"] == id && S(f, "Flag") == name;
		foreach (var name in Toggles.Where(x => Has(q, x)))
		{
			var old = flags.OfType<JObject>().FirstOrDefault(f => Mine(f, name));
			if (S(q, name) == "1" && old == null) flags.Add(new JObject { ["UID"] = uid, ["Kind"] = kind, ["ID"] = id, ["Flag"] = name, ["Time"] = Now() });
			if (S(q, name) == "0") old?.Remove();
		}
		foreach (var name in Events.Where(x => S(q, x) == "1"))
			flags.Add(new JObject { ["UID"] = uid, ["Kind"] = kind, ["ID"] = id, ["Flag"] = name, ["Time"] = Now() });
		if (Has(q, "Comment") || (Has(q, "Comments") && S(q, "Comments") != "0"))
			flags.Add(new JObject { ["UID"] = uid, ["Kind"] = kind, ["ID"] = id, ["Flag"] = "Comment", ["Text"] = S(q, Has(q, "Comment") ? "Comment" : "Comments"), ["Time"] = Now() });
		return Ok();
	}

	JArray Mine(int uid, string kind, string flag) =>
		new JArray(st.A("flags").OfType<JObject>().Where(f => (int)f["UID"] == uid && S(f, "Kind") == kind && S(f, "Flag") == flag).Select(f => (int)f["ID"]).Distinct());

	JObject GetFlag(JObject me, JObject q)
	{
		int uid = (int)me["UID"];
		string type = S(q, "Type");
		var r = Ok();
		if (type == "Comment")
			return r.With("Data", new JArray(st.A("flags").OfType<JObject>().Where(f => S(f, "Kind") == "E" && S(f, "ID") == S(q, "EID") && S(f, "Flag") == "Comment")
				.Select(f => new JObject { ["UID"] = S(f, "UID"), ["Comment"] = f["Text"], ["Fullname"] = UserById(S(f, "UID"))?["Fullname"] ?? "" })));
		string target = S(q, "EID") != "" ? "E" : S(q, "SID") != "" ? "S" : S(q, "AID") != "" ? "A" : "";
		if (type == "" && target != "")
		{
			string id = S(q, target == "E" ? "EID" : target == "S" ? "SID" : "AID");
			foreach (var n in Toggles.Concat(Events))
				r[n] = st.A("flags").OfType<JObject>().Count(f => (int)f["UID"] == uid && S(f, "Kind") == target && S(f, "ID") == id && S(f, "Flag") == n);
			return r;
		}
		if (type == "Author" || type == "") { r["Follow"] = Mine(uid, "A", "Follow"); r["Forward"] = Mine(uid, "A", "Forward"); }
		if (type == "Series" || type == "") { r["Subscribe"] = Mine(uid, "S", "Subscribe"); r["Favorite"] = Mine(uid, "S", "Favorite"); r["SeriesOpen"] = Mine(uid, "S", "Open"); r["SeriesForward"] = Mine(uid, "S", "Forward"); }
		if (type == "Episode" || type == "")
		{
			r["Open"] = Mine(uid, "E", "Open"); r["Done"] = Mine(uid, "E", "Done"); r["Like"] = Mine(uid, "E", "Like");
			r["Comment"] = Mine(uid, "E", "Comment"); r["EpisodeForward"] = Mine(uid, "E", "Forward");
		}
		if (type == "Series" || type == "Episode") { r["Forward"] = type == "Series" ? r["SeriesForward"] : r["EpisodeForward"]; }
		return r;
	}

	int Count(string kind, IEnumerable<int> ids, string flag, DateTime until)
	{
		var set = new HashSet<int>(ids);
		return st.A("flags").OfType<JObject>().Count(f => S(f, "Kind") == kind && set.Contains((int)f["ID"]) && S(f, "Flag") == flag
			&& DateTime.Parse(S(f, "Time"), CultureInfo.InvariantCulture) <= until);
	}

	int Score(string kind, int id, DateTime until)
	{
		var one = new[] { id };
		if (kind == "S")
		{
			var eps = EpisodesOf(id).Select(e => (int)e["ID"]).ToList();
			return Count("S", one, "Open", until) + Count("E", eps, "Open", until) + 3 * Count("S", one, "Subscribe", until) + 2 * Count("S", one, "Favorite", until)
				+ 2 * Count("E", eps, "Like", until) + Count("S", one, "Forward", until);
		}
		var sids = st.A("series").OfType<JObject>().Where(s => (int)s["AID"] == id).Select(s => (int)s["ID"]).ToList();
		return 5 * Count("A", one, "Follow", until) + sids.Sum(s => Score("S", s, until));
	}

	JObject StatisticsEntry(JObject q, DateTime until)
	{
		if (S(q, "EID") != "")
		{
			var e = Episode(Int(q["EID"]));
			var one = new[] { Int(q["EID"]) };
			int opens = Count("E", one, "Open", until), likes = Count("E", one, "Like", until), fw = Count("E", one, "Forward", until);
			return new JObject { ["name"] = e?["Description"] ?? "", ["Opens"] = opens, ["Likes"] = likes, ["Forwards"] = fw, ["Comments"] = Count("E", one, "Comment", until), ["Like"] = likes, ["Forward"] = fw };
		}
		if (S(q, "SID") != "")
		{
			int sid = Int(q["SID"]);
			var one = new[] { sid };
			var eps = EpisodesOf(sid).Select(e => (int)e["ID"]).ToList();
			int score = Score("S", sid, until);
			return new JObject
			{
				["Subscribes"] = Count("S", one, "Subscribe", until), ["Opens"] = Count("S", one, "Open", until) + Count("E", eps, "Open", until),
				["Favorites"] = Count("S", one, "Favorite", until), ["Forwards"] = Count("S", one, "Forward", until) + Count("E", eps, "Forward", until),
				["Score"] = score, ["Rank"] = 1 + Published.Count(s => Score("S", (int)s["ID"], until) > score),
			};
		}
		int aid = Int(q["AID"]);
		var sids = st.A("series").OfType<JObject>().Where(s => (int)s["AID"] == aid).Select(s => (int)s["ID"]).ToList();
		var epIds = sids.SelectMany(s => EpisodesOf(s).Select(e => (int)e["ID"])).ToList();
		int ascore = Score("A", aid, until);
		return new JObject
		{
			["Rank"] = 1 + Users.OfType<JObject>().Where(IsAuthor).Count(u => Score("A", (int)u["UID"], until) > ascore), ["Score"] = ascore,
			["Fans"] = Count("A", new[] { aid }, "Follow", until), ["Likes"] = Count("E", epIds, "Like", until),
			["Forwards"] = Count("A", new[] { aid }, "Forward", until) + Count("S", sids, "Forward", until) + Count("E", epIds, "Forward", until),
		};
	}

	// Data comes first and is keyed by yyyyMMdd: StoryStatistics reads the date from the reply text right after {"Data":{".
	JObject GetStatistics(JObject q)
	{
		var codes = q["Datecode"] is JArray arr ? arr.Select(x => x.ToString()).ToList() : new List<string> { S(q, "Datecode") };
		var data = new JObject();
		foreach (var c in codes.Where(x => x != ""))
		{
			bool latest = !DateTime.TryParseExact(c, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day);
			data[latest ? DateTime.Now.ToString("yyyyMMdd") : c] = StatisticsEntry(q, latest ? DateTime.MaxValue : day.AddDays(1).AddTicks(-1));
		}
		return new JObject { ["Data"] = data, ["Status"] = "Success", ["Message"] = "" };
	}

	// ---- events ----
	JObject CreateEvent(JObject me, JObject q)
	{
		var ev = st.A("events");
		var e = new JObject { ["EventID"] = Store.NextId(ev, "EventID"), ["UID"] = (int)me["UID"], ["Title"] = S(q, "Title"), ["Description"] = S(q, "Description"), ["Links"] = new JArray() };
		ev.Add(e);
		return Ok().With("EventID", S(e, "EventID"));
	}

	JObject Event(JObject q) => st.A("events").OfType<JObject>().FirstOrDefault(x => S(x, "EventID") == S(q, "EventID"));

	JObject GetEventInfo(JObject q)
	{
		var e = Event(q);
		if (e == null) return Fail(NoData).With("Count", 0);
		var links = ((JArray)e["Links"]).OfType<JObject>().ToList();
		int limit = Has(q, "Limit") ? Math.Max(1, Int(q["Limit"])) : links.Count, page = Int(q["Page"]);
		var r = Ok().With("EventID", e["EventID"]).With("Title", e["Title"]).With("Description", e["Description"]).With("Count", links.Count);
		if (S(q, "Mode") != "Statistics") r["List"] = new JArray(links.Skip(page * limit).Take(limit));
		return r;
	}

	JObject EditEvent(string cmd, JObject me, JObject q)
	{
		var e = Event(q);
		if (e == null) return Fail(NoData);
		var links = (JArray)e["Links"];
		if (cmd == "LinkEvent") links.Add(new JObject { ["UID"] = S(me, "UID"), ["Data"] = S(q, "Data"), ["Time"] = Now() });
		else if (cmd == "UnlinkEvent") foreach (var l in links.OfType<JObject>().Where(l => S(l, "UID") == S(me, "UID")).ToList()) l.Remove();
		else if ((int)e["UID"] != (int)me["UID"]) return Fail("Error: Permission denied");
		else e.Remove();
		return Ok();
	}

	// ---- mail ----
	JObject Person(int id)
	{
		var u = UserById(id.ToString());
		return new JObject { ["id"] = id.ToString(), ["name"] = id == 0 ? "Administrator" : u == null ? "" : S(u, "Fullname") != "" ? S(u, "Fullname") : S(u, "Username") };
	}

	JObject MailReply(JObject m, bool body)
	{
		var r = new JObject { ["ID"] = m["ID"], ["Subject"] = m["Subject"], ["Time"] = m["Time"], ["Flags"] = m["Flags"], ["To"] = Person((int)m["To"]), ["From"] = Person((int)m["From"]) };
		if (body) r["Body"] = m["Body"];
		return r;
	}

	IEnumerable<JObject> MyMail(JObject me) => st.A("mails").OfType<JObject>().Where(m => (int)m["To"] == (int)me["UID"] || (int)m["From"] == (int)me["UID"]);

	// The editor sends subject and body URL-escaped (WWW.EscapeURL); they are kept as text.
	static string Unescape(string s) => System.Net.WebUtility.UrlDecode(s);

	JObject SendMail(JObject me, JObject q)
	{
		int from = Int(q["From"]), to = Int(q["To"]);
		if (from != 0 && from != (int)me["UID"]) return Fail("Error: Permission denied");
		if (to != 0 && UserById(to.ToString()) == null) return Fail(NoUser);
		var mails = st.A("mails");
		var m = new JObject { ["ID"] = Store.NextId(mails, "ID"), ["From"] = from, ["To"] = to, ["Subject"] = Unescape(S(q, "Subject")), ["Body"] = Unescape(S(q, "Body")), ["Time"] = Now(), ["Flags"] = 0 };
		mails.Add(m);
		return Ok().With("ID", S(m, "ID"));
	}

	JObject ListMail(JObject me, JObject q)
	{
		int uid = (int)me["UID"];
		var list = Has(q, "From") ? MyMail(me).Where(m => (int)m["From"] == uid) : MyMail(me).Where(m => (int)m["To"] == uid);
		return Ok().With("List", new JArray(list.Reverse().Select(m => MailReply(m, false))));
	}

	JObject RetrieveMail(JObject me, JObject q)
	{
		var mine = MyMail(me).ToList();
		var list = Ids(q["ID"]).OrderBy(id => id).Select(id => mine.FirstOrDefault(m => (int)m["ID"] == id)).Where(m => m != null);
		return Ok().With("List", new JArray(list.Select(m => MailReply(m, true))));
	}

	JObject EditMail(string cmd, JObject me, JObject q)
	{
		var ids = Ids(q["ID"]);
		var hits = MyMail(me).Where(m => ids.Contains((int)m["ID"])).ToList();
		if (hits.Count == 0) return Fail(NoData);
		foreach (var m in hits)
			if (cmd == "DeleteMail") m.Remove();
			else m["Flags"] = Int(q["Flags"]);
		return Ok();
	}

	JObject Subscribe(JObject me, JObject q)
	{
		var devices = st.A("devices");
		foreach (var d in devices.OfType<JObject>().Where(d => S(d, "UUID") == S(q, "UUID")).ToList()) d.Remove();
		if (S(q, "DID") != "") devices.Add(new JObject { ["UID"] = S(me, "UID"), ["Type"] = S(q, "Type"), ["DID"] = S(q, "DID"), ["UUID"] = S(q, "UUID") });
		return Ok();
	}
}

// Reply fields are never JSON null: LitJson callers do Result["x"].ToString().
static class JObjectExtensions
{
	public static JObject With(this JObject o, string k, JToken v) { o[k] = v == null || v.Type == JTokenType.Null ? "" : v; return o; }
}
