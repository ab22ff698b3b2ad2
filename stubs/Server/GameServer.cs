// Stand-in for the game's server: answers every path the game posts to, in the forms its scripts
// parse, from users, energy, premier items, scores, leagues and news kept in memory. The auth
// code that user/set/account would mail is printed instead.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

public class GameServer
{
	public int RecoverySeconds = 60;
	public int MaxEnergy = 5;
	public int PremierItems = 3;
	public string MinVersion = "1.0.0";
	public string Message;
	public string[] BundleAssets = { "TestSphere", "TestCube" };
	public readonly List<(string title, string contents)> News = new List<(string, string)>();
	public Func<DateTime> Clock = () => DateTime.UtcNow;
	public Action<string> Log = Console.WriteLine;

	static readonly (int score, string ja, string en)[] Leagues = {
		(0, "ルーキーリーグ", "Rookie League"), (100, "ブロンズリーグ", "Bronze League"),
		(300, "シルバーリーグ", "Silver League"), (600, "ゴールドリーグ", "Gold League"), (1000, "プラチナリーグ", "Platinum League")
	};

	class User
	{
		public string Uuid, Name, Mail, PendingMail, Password, AuthCode, SingleId;
		public int Energy, Premier, Score;
		public DateTime? RecoveryStart;
		public int NewsRead;
	}

	readonly Dictionary<string, User> users = new Dictionary<string, User>();
	readonly object gate = new object();
	readonly System.Random random = new System.Random();
	HttpListener listener;

	public void Start(int port)
	{
		listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public void Stop() { listener.Close(); }

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
			string path = context.Request.Url.AbsolutePath.Trim('/');
			string answer;
			lock (gate) answer = path.EndsWith(".unity3d") ? Bundle(path) : Answer(path, HttpUtility.ParseQueryString(body));
			byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
			context.Response.StatusCode = answer == null ? 404 : 200;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	string Answer(string path, NameValueCollection form)
	{
		DateTime now = Clock();
		User user = form["id"] != null && users.TryGetValue(form["id"], out User found) ? found : null;
		if (user != null) Recover(user, now);
		string answer = Route(path, form, user, now);
		Log(path + " -> " + (answer == null ? "404" : answer.Length > 120 ? answer.Substring(0, 120) + "..." : answer));
		return answer;
	}

	string Route(string path, NameValueCollection form, User user, DateTime now)
	{
		bool ja = form["lang"] == "Japanese";
		switch (path)
		{
			case "version/check":
				bool old = Version.TryParse(form["version"], out Version v) && v < Version.Parse(MinVersion);
				return Json(new Dictionary<string, object> {
					["result"] = true, ["showCaution"] = old, ["needUpdate"] = old,
					["cautionText"] = ja ? "新しいバージョンがあります。\nストアから更新してください。" : "A new version is out.\nPlease update from the store.",
					["showMessage"] = Message != null, ["messageText"] = Message
				});
			case "user/check":
				return user != null ? "true" : "false";
			case "user/create":
				if (string.IsNullOrEmpty(form["id"]) || string.IsNullOrEmpty(form["name"]) || users.ContainsKey(form["id"])) return "false";
				user = new User { Uuid = form["id"], Name = form["name"], Energy = MaxEnergy, Premier = PremierItems };
				users[user.Uuid] = user;
				return Json(Status(user, now));
			case "user/login":
				user = users.Values.FirstOrDefault(u => u.Mail != null && u.Mail == form["mail"] && u.Password == form["password"]);
				if (user == null) return "false";
				user.SingleId = form["singleId"];
				return Json(new Dictionary<string, object> { ["uuid"] = user.Uuid, ["userName"] = user.Name });
			case "game/result":
				return user == null ? "false" : Result(user, form);
		}
		if (user == null)
		{
			if (path == "user/set/status" || path == "check/news") return Json(new Dictionary<string, object> { ["result"] = "false" });
			if (path == "check/rank" || path == "check/next") return Json(new Dictionary<string, object> { ["result"] = false });
			return Known(path) ? "false" : null;
		}
		switch (path)
		{
			case "check/status":
				if (user.SingleId == null) user.SingleId = form["singleId"];
				if (user.SingleId != form["singleId"]) return Json(new Dictionary<string, object> { ["singleId"] = "singleError" });
				return Json(Status(user, now));
			case "up/energy":
				if (user.Energy >= MaxEnergy) return "maxEnergy";
				return Json(new Dictionary<string, object> { ["gameEnergy"] = user.Energy, ["nextEnergyTime"] = NextEnergyTime(user, now) });
			case "premier/energy":
				if (user.Premier < 1) return "lackPremier";
				user.Premier--;
				user.Energy = MaxEnergy;
				user.RecoveryStart = null;
				return Json(new Dictionary<string, object> { ["gameEnergy"] = user.Energy, ["premierNum"] = user.Premier });
			case "game/cpu/start":
			case "game/online/start":
				if (user.Energy < 1) return "false";
				bool running = user.RecoveryStart.HasValue;
				if (!running) user.RecoveryStart = now;
				user.Energy--;
				return running ? "noNeedChange" : NextEnergyTime(user, now).ToString();
			case "user/name/change":
				if (string.IsNullOrEmpty(form["name"])) return "false";
				user.Name = form["name"];
				return "true";
			case "user/set/status":
				return Json(new Dictionary<string, object> { ["result"] = "true", ["mail"] = user.Mail, ["password"] = user.Password == null ? null : "set" });
			case "user/set/account":
				string mail = form["mail"] ?? "";
				if (!Regex.IsMatch(mail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$") || string.IsNullOrEmpty(form["password"])) return "false";
				if (users.Values.Any(u => u != user && (u.Mail == mail || u.PendingMail == mail))) return "duplication";
				user.PendingMail = mail;
				user.Password = form["password"];
				user.AuthCode = random.Next(100000, 1000000).ToString();
				Log("auth code for " + mail + ": " + user.AuthCode);
				return "true";
			case "user/set/mail":
				if (user.AuthCode == null || form["code"] != user.AuthCode) return "false";
				user.Mail = user.PendingMail;
				user.PendingMail = user.AuthCode = null;
				return "true";
			case "user/change/pass":
				if (user.Mail == null || !Regex.IsMatch(form["password"] ?? "", "^[A-Za-z0-9]+$")) return "false";
				user.Password = form["password"];
				return "true";
			case "check/news":
				bool allRead = user.NewsRead >= News.Count;
				user.NewsRead = News.Count;
				return Json(new Dictionary<string, object> {
					["result"] = "true", ["isShowAllNews"] = allRead ? "true" : "false",
					["newsList"] = News.Select(n => new Dictionary<string, object> {
						["text"] = n.title, ["contents"] = n.title + "\n" + n.contents + "\n",
						["size"] = (40 * (n.contents.Split('\n').Length + 1)).ToString()
					}).ToList()
				});
			case "check/rank":
				List<User> league = users.Values.Where(u => League(u.Score) == League(user.Score))
					.OrderByDescending(u => u.Score).ThenBy(u => u.Name).ToList();
				return Json(new Dictionary<string, object> {
					["result"] = true, ["myRank"] = (league.IndexOf(user) + 1).ToString(),
					["playerList"] = league.Select((u, i) => new Dictionary<string, object> {
						["rank"] = (i + 1).ToString(), ["userName"] = u.Name, ["gameScore"] = u.Score.ToString()
					}).ToList()
				});
			case "check/next":
				int at = League(user.Score);
				int from = Leagues[at].score, to = at + 1 < Leagues.Length ? Leagues[at + 1].score : user.Score;
				long ratio = to > from ? (user.Score - from) * 100L / (to - from) : 100L;
				return Json(new Dictionary<string, object> { ["result"] = true, ["nextScore"] = (to - user.Score).ToString(), ["nextRatio"] = ratio });
		}
		return null;
	}

	// An asset bundle here is a blank placeholder: the names of the assets it holds, one a line.
	string Bundle(string path)
	{
		Log(path + " -> bundle " + string.Join(",", BundleAssets));
		return string.Join("\n", BundleAssets);
	}

	static bool Known(string path)
	{
		return new[] { "check/status", "up/energy", "premier/energy", "game/cpu/start", "game/online/start", "user/name/change",
			"user/set/account", "user/set/mail", "user/change/pass" }.Contains(path);
	}

	// Played to the end (codes 1x): a win gives 30, a draw 10, and each goal 5. A quit (2x) gives nothing.
	string Result(User user, NameValueCollection form)
	{
		int mine = int.Parse(form["playerScore"] ?? "0"), theirs = int.Parse(form["opponentScore"] ?? "0");
		if ((form["code"] ?? "").StartsWith("1"))
			user.Score += (mine > theirs ? 30 : mine == theirs ? 10 : 0) + 5 * mine;
		return "true";
	}

	static int League(int score)
	{
		int at = 0;
		for (int i = 0; i < Leagues.Length; i++) if (score >= Leagues[i].score) at = i;
		return at;
	}

	Dictionary<string, object> Status(User user, DateTime now)
	{
		int at = League(user.Score);
		int next = at + 1 < Leagues.Length ? Leagues[at + 1].score - user.Score : 0;
		return new Dictionary<string, object> {
			["userName"] = user.Name, ["gameEnergy"] = user.Energy, ["maxEnergy"] = MaxEnergy, ["premierNum"] = user.Premier,
			["gameScore"] = user.Score, ["nowLeague"] = Leagues[at].ja, ["nowLeagueEn"] = Leagues[at].en, ["nextNeedScore"] = next,
			["nextEnergyTime"] = user.Energy < MaxEnergy ? (object)NextEnergyTime(user, now) : null
		};
	}

	// One point of energy comes back every RecoverySeconds while it is below the maximum.
	void Recover(User user, DateTime now)
	{
		if (!user.RecoveryStart.HasValue) return;
		int points = (int)((now - user.RecoveryStart.Value).TotalSeconds / RecoverySeconds);
		user.Energy = Math.Min(MaxEnergy, user.Energy + points);
		user.RecoveryStart = user.Energy >= MaxEnergy ? (DateTime?)null : user.RecoveryStart.Value.AddSeconds(points * RecoverySeconds);
	}

	long NextEnergyTime(User user, DateTime now)
	{
		return (long)Math.Ceiling(RecoverySeconds - (now - user.RecoveryStart.Value).TotalSeconds);
	}

	static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static string Json(Dictionary<string, object> value) { return JsonSerializer.Serialize(value, JsonOptions); }
}
