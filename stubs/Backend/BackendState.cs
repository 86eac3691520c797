// Stand-in for the game's online server: what it keeps in memory (players, friends, games, challenges, clans, infections) and its data file (offers, exchanges, bonuses).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
	/// <summary>An API-level refusal: becomes the reply's meta code and msg (and status).</summary>
	public class ApiError : Exception
	{
		public const int BadSignature = 1, UnknownMethod = 2, MissingParameter = 3, InvalidToken = 4,
			NotFound = 5, CouldNotMerge = 6, NothingToDo = 7, NameTaken = 8;
		public int Code { get; private set; }
		public int Status { get; private set; }
		public ApiError(int code, string msg, int status = 200) : base(msg) { Code = code; Status = status; }
	}

	/// <summary>One call's parameters as the client posted them.</summary>
	public class Call
	{
		public readonly Dictionary<string, string> Params;
		public Call(Dictionary<string, string> p) { Params = p; }
		public string Get(string name)
		{
			string v;
			if (!Params.TryGetValue(name, out v) || v.Length == 0)
				throw new ApiError(ApiError.MissingParameter, "Missing parameter " + name);
			return v;
		}
		public string Opt(string name, string def = "")
		{
			string v;
			return Params.TryGetValue(name, out v) ? v : def;
		}
		public long Long(string name) { return BackendState.ToLong(Get(name)); }
		public double Num(string name, double def) { return BackendState.ToDouble(Opt(name), def); }
	}

	public class Player
	{
		public long Id;
		/// <summary>Saved fields as updatePlayer sends them (name, zollars, specials, exp, level, social ids, location...).</summary>
		public Dictionary<string, string> Fields = new Dictionary<string, string>();
		public Dictionary<string, string> Extra = new Dictionary<string, string>();
		public HashSet<string> Friends = new HashSet<string>();
		public List<JsonObject> Notifications = new List<JsonObject>();
		public long Created, Updated, LastBonusDay = -1;
		public string LastWonGame;
		public string this[string key] { get { string v; return Fields.TryGetValue(key, out v) ? v : ""; } set { Fields[key] = value; } }
		public int Int(string key) { return (int)BackendState.ToLong(this[key]); }
		public int BonusStreak { get { return Int("bonusstreak"); } set { this["bonusstreak"] = value.ToString(); } }
	}

	public class Infection { public long Id, Infector, Victim, Created; public string Game; public double Latitude, Longitude; public int Count; }
	public class Game { public string Id; public long Host, Winner; public int Players, Reports; public bool Complete; public List<long> Losers = new List<long>(), Disconnects = new List<long>(); }
	public class Challenge { public long Id, Challenger, Created; public string Level, Name, Payload, Latitude, Longitude; }
	public class Clan { public long Id, Leader, Created; public string Name; public List<long> Members = new List<long>(); }
	public class Invite { public long Inviter; public string Facebook, Code; public bool Accepted; }

	public class BackendState
	{
		public readonly Dictionary<long, Player> Players = new Dictionary<long, Player>();
		public readonly Dictionary<string, long> Tokens = new Dictionary<string, long>();
		public readonly List<Infection> Infections = new List<Infection>();
		public readonly Dictionary<string, Game> Games = new Dictionary<string, Game>();
		public readonly List<Challenge> Challenges = new List<Challenge>();
		public readonly List<Clan> Clans = new List<Clan>();
		public readonly List<Invite> Invites = new List<Invite>();
		public readonly List<long> Trips = new List<long>();
		/// <summary>The data file: version, offers, exchanges, bonuses, referral reward, dlc.</summary>
		public readonly JsonObject Data;
		public long NextId = 1;
		public long NextInfectionId = 1;

		public BackendState(string dataPath)
		{
			Data = (JsonObject)JsonNode.Parse(File.ReadAllText(dataPath ?? Path.Combine(AppContext.BaseDirectory, "backend-data.json")));
		}

		public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }
		public static double ToDouble(string s, double def = 0) { double d; return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : def; }
		public static long ToLong(string s) { return (long)ToDouble(s); }

		/// <summary>The player field holding the id of a login type; null for "id".</summary>
		public static string SocialKey(string type)
		{
			switch (type)
			{
				case "id": return null;
				case "facebook": return "facebookid";
				case "openfeint": return "feintid";
				case "gamecenter": return "gamecenterid";
			}
			throw new ApiError(ApiError.MissingParameter, "Unknown login type " + type);
		}

		public Player Find(string type, string id)
		{
			string key = SocialKey(type);
			if (key == null)
			{
				Player p;
				return Players.TryGetValue(ToLong(id), out p) ? p : null;
			}
			return id.Length == 0 ? null : Players.Values.FirstOrDefault(p => p[key] == id);
		}

		public Player NewPlayer(long id, string name)
		{
			if (id <= 0) id = NextId;
			NextId = Math.Max(NextId, id + 1);
			Player p = new Player { Id = id, Created = Now, Updated = Now };
			foreach (string k in new[] { "facebookid", "feintid", "gamecenterid" }) p[k] = "";
			foreach (string k in new[] { "zollars", "specials", "exp", "latitude", "longitude", "bonus", "bonusstreak" }) p[k] = "0";
			p["level"] = "1";
			p["name"] = name;
			Players[id] = p;
			return p;
		}

		public Player ByToken(string token)
		{
			long id;
			if (token != null && Tokens.TryGetValue(token, out id)) return Players[id];
			return null;
		}

		public Player Authed(Call call)
		{
			Player p = ByToken(call.Opt("token"));
			if (p == null) throw new ApiError(ApiError.InvalidToken, "Invalid token");
			return p;
		}

		public Player Get(long id)
		{
			Player p;
			if (!Players.TryGetValue(id, out p)) throw new ApiError(ApiError.NotFound, "Player not found");
			return p;
		}

		public int Infected(Player p) { return Infections.Where(i => i.Infector == p.Id).Sum(i => i.Count); }
		public int Carrying(Player p) { return Infections.Where(i => i.Victim == p.Id).Sum(i => i.Count); }

		public void Credit(Player p, int zollars, int specials)
		{
			p["zollars"] = (p.Int("zollars") + zollars).ToString();
			p["specials"] = (p.Int("specials") + specials).ToString();
		}

		/// <summary>What other players may see of a player.</summary>
		public JsonObject Public(Player p)
		{
			JsonObject o = new JsonObject { ["id"] = p.Id.ToString() };
			foreach (string k in new[] { "name", "facebookid", "level", "exp", "latitude", "longitude" }) o[k] = p[k];
			o["infected"] = Infected(p).ToString();
			o["carrying"] = Carrying(p).ToString();
			return o;
		}

		/// <summary>The whole saved player: flat string fields plus the extra dictionary.</summary>
		public JsonObject Full(Player p, bool withExtra)
		{
			JsonObject o = new JsonObject { ["id"] = p.Id.ToString() };
			foreach (KeyValuePair<string, string> kv in p.Fields) o[kv.Key] = kv.Value;
			o["infected"] = Infected(p).ToString();
			o["carrying"] = Carrying(p).ToString();
			o["created"] = p.Created.ToString();
			o["updated"] = p.Updated.ToString();
			if (withExtra)
			{
				JsonObject extra = new JsonObject();
				foreach (KeyValuePair<string, string> kv in p.Extra) extra[kv.Key] = kv.Value;
				o["extra"] = extra;
			}
			return o;
		}

		public static JsonArray List(IEnumerable<JsonObject> items) { return new JsonArray(items.Select(i => (JsonNode)i).ToArray()); }

		/// <summary>A part of the data file with every scalar turned into a string, as the client reads values.</summary>
		public JsonNode DataOf(string key) { return Strings(Data[key]); }

		public static JsonNode Strings(JsonNode n)
		{
			if (n == null) return null;
			if (n is JsonObject o) { JsonObject r = new JsonObject(); foreach (KeyValuePair<string, JsonNode> kv in o) r[kv.Key] = Strings(kv.Value); return r; }
			if (n is JsonArray a) return new JsonArray(a.Select(Strings).ToArray());
			switch (n.GetValueKind())
			{
				case System.Text.Json.JsonValueKind.True: return "true";
				case System.Text.Json.JsonValueKind.False: return "false";
				case System.Text.Json.JsonValueKind.String: return n.GetValue<string>();
				default: return n.ToJsonString();
			}
		}

		public static int DataInt(JsonNode n, string key) { return (int)ToLong(Strings(n[key])?.ToString() ?? "0"); }
	}
}
