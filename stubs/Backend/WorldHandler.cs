// Stand-in for the game's online server: multiplayer games, shared challenges, the infection map and leaderboards (infected.game.*, infected.challenge.*, infected.infection.*, infected.leaderboard.*).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
	public class WorldHandler
	{
		readonly BackendState m_state;
		long m_nextGame = 1;

		public WorldHandler(BackendState state) { m_state = state; }

		public void Register(Dictionary<string, Func<Call, JsonObject>> methods)
		{
			methods["infected.game.newGame"] = NewGame;
			methods["infected.game.reportGame"] = ReportGame;
			methods["infected.challenge.createChallenge"] = CreateChallenge;
			methods["infected.challenge.getChallenges"] = c => new JsonObject {
				["challenges"] = BackendState.List(m_state.Challenges.OrderByDescending(ch => ch.Id).Select(ChallengeJson)) };
			methods["infected.infection.getInfections"] = GetInfections;
			methods["infected.infection.strengthen"] = Strengthen;
			methods["infected.infection.disinfect"] = Disinfect;
			methods["infected.leaderboard.getByInfected"] = GetByInfected;
			methods["infected.leaderboard.GetLeaderboard"] = GetLeaderboard;
		}

		JsonObject NewGame(Call call)
		{
			while (m_state.Games.ContainsKey(m_nextGame.ToString())) m_nextGame++;
			Game game = new Game { Id = m_nextGame.ToString() };
			m_state.Games[game.Id] = game;
			return new JsonObject { ["id"] = game.Id };
		}

		/// <summary>Every client of a match reports its start (complete 0) and end (complete 1, payload "winner=P;losers=A,B[;disconnects=C]");
		/// the first end report settles the match: the winner infects each loser.</summary>
		JsonObject ReportGame(Call call)
		{
			m_state.Authed(call);
			string id = call.Get("gameId");
			Game game;
			if (!m_state.Games.TryGetValue(id, out game))
				m_state.Games[id] = game = new Game { Id = id };
			game.Reports++;
			game.Host = BackendState.ToLong(call.Opt("hostId"));
			game.Players = (int)BackendState.ToLong(call.Opt("players"));
			if (call.Opt("complete") == "1" && !game.Complete)
			{
				Dictionary<string, string> payload = call.Opt("payload").Split(';').Select(s => s.Split('=')).Where(s => s.Length == 2)
					.ToDictionary(s => s[0], s => s[1]);
				game.Winner = BackendState.ToLong(payload.GetValueOrDefault("winner", "0"));
				game.Losers = PlayerHandler.Ids(payload.GetValueOrDefault("losers", "")).Select(BackendState.ToLong).Where(l => l > 0).ToList();
				game.Disconnects = PlayerHandler.Ids(payload.GetValueOrDefault("disconnects", "")).Select(BackendState.ToLong).ToList();
				game.Complete = true;
				Player winner;
				if (m_state.Players.TryGetValue(game.Winner, out winner))
				{
					winner.LastWonGame = game.Id;
					foreach (long loserId in game.Losers.Distinct().Where(l => l != game.Winner && m_state.Players.ContainsKey(l)))
					{
						Player loser = m_state.Players[loserId];
						m_state.Infections.Add(new Infection {
							Id = m_state.NextInfectionId++, Infector = winner.Id, Victim = loserId, Game = game.Id, Count = 1, Created = BackendState.Now,
							Latitude = BackendState.ToDouble(loser["latitude"]), Longitude = BackendState.ToDouble(loser["longitude"]) });
					}
				}
			}
			return new JsonObject { ["game"] = new JsonObject {
				["id"] = game.Id, ["hostId"] = game.Host.ToString(), ["players"] = game.Players.ToString(),
				["complete"] = game.Complete ? "1" : "0", ["winner"] = game.Winner.ToString(),
				["losers"] = string.Join(",", game.Losers), ["reports"] = game.Reports.ToString() } };
		}

		JsonObject CreateChallenge(Call call)
		{
			Player p = m_state.Authed(call);
			Challenge ch = new Challenge {
				Id = m_state.Challenges.Count + 1, Challenger = p.Id, Created = BackendState.Now,
				Level = call.Get("level"), Name = call.Opt("name"), Payload = call.Get("payload"),
				Latitude = p["latitude"], Longitude = p["longitude"] };
			m_state.Challenges.Add(ch);
			return new JsonObject { ["challenge"] = ChallengeJson(ch) };
		}

		JsonObject ChallengeJson(Challenge ch)
		{
			return new JsonObject {
				["id"] = ch.Id.ToString(), ["level"] = ch.Level, ["name"] = ch.Name, ["payload"] = ch.Payload,
				["latitude"] = ch.Latitude, ["longitude"] = ch.Longitude, ["created"] = ch.Created.ToString(),
				["challenger"] = m_state.Public(m_state.Players[ch.Challenger]) };
		}

		/// <summary>The infections a player caused inside a longitude/latitude box.</summary>
		JsonObject GetInfections(Call call)
		{
			Player p = m_state.Get(call.Long("infectorId"));
			double lngMin = call.Num("longitudeMin", -180), lngMax = call.Num("longitudeMax", 180);
			double latMin = call.Num("latitudeMin", -90), latMax = call.Num("latitudeMax", 90);
			IEnumerable<Infection> inside = m_state.Infections.Where(i => i.Infector == p.Id
				&& i.Longitude >= lngMin && i.Longitude <= lngMax && i.Latitude >= latMin && i.Latitude <= latMax);
			return new JsonObject { ["infector"] = m_state.Public(p), ["infections"] = BackendState.List(inside.Select(InfectionJson)) };
		}

		static JsonObject InfectionJson(Infection i)
		{
			return new JsonObject {
				["id"] = i.Id.ToString(), ["infector"] = i.Infector.ToString(), ["victim"] = i.Victim.ToString(),
				["latitude"] = i.Latitude.ToString(CultureInfo.InvariantCulture), ["longitude"] = i.Longitude.ToString(CultureInfo.InvariantCulture),
				["infected"] = i.Count.ToString(), ["created"] = i.Created.ToString() };
		}

		/// <summary>Bought after a won match: each infection of that match grows by one; once per match.</summary>
		JsonObject Strengthen(Call call)
		{
			Player p = m_state.Authed(call);
			List<Infection> won = m_state.Infections.Where(i => i.Infector == p.Id && i.Game != null && i.Game == p.LastWonGame).ToList();
			if (won.Count == 0) throw new ApiError(ApiError.NothingToDo, "No infection to strengthen");
			foreach (Infection i in won) i.Count++;
			p.LastWonGame = null;
			return new JsonObject { ["infector"] = m_state.Public(p), ["infections"] = BackendState.List(won.Select(InfectionJson)) };
		}

		/// <summary>Bought after a lost match: clears every infection the player carries.</summary>
		JsonObject Disinfect(Call call)
		{
			Player p = m_state.Authed(call);
			if (m_state.Infections.RemoveAll(i => i.Victim == p.Id) == 0) throw new ApiError(ApiError.NothingToDo, "Nothing to disinfect");
			return new JsonObject { ["player"] = m_state.Public(p) };
		}

		/// <summary>Players by infection count: all players, or with a player id and token that player and his friends.</summary>
		JsonObject GetByInfected(Call call)
		{
			int count = (int)BackendState.ToLong(call.Opt("count", "10"));
			IEnumerable<Player> players = m_state.Players.Values;
			if (call.Params.ContainsKey("playerId"))
			{
				Player p = m_state.Authed(call);
				players = players.Where(f => f == p || p.Friends.Contains(f["facebookid"]));
			}
			IEnumerable<Player> top = players.OrderByDescending(m_state.Infected).ThenBy(f => f.Id).Take(count);
			return new JsonObject { ["leaderboard"] = BackendState.List(top.Select(m_state.Public)) };
		}

		/// <summary>A board for a stat the players save ("level" names a saved field or extra value, e.g. maxwave, mpwins, exp).</summary>
		JsonObject GetLeaderboard(Call call)
		{
			string stat = call.Get("level");
			int count = (int)BackendState.ToLong(call.Opt("count", "10"));
			var scored = m_state.Players.Values
				.Select(p => new { p, v = p.Fields.ContainsKey(stat) ? p[stat] : p.Extra.GetValueOrDefault(stat) })
				.Where(s => s.v != null && s.v.Length > 0)
				.OrderByDescending(s => BackendState.ToLong(s.v)).ThenBy(s => s.p.Id).Take(count).ToList();
			return new JsonObject { ["leaderboard"] = BackendState.List(scored.Select((s, i) => new JsonObject {
				["rank"] = (i + 1).ToString(), ["score"] = BackendState.ToLong(s.v).ToString(), ["player"] = m_state.Public(s.p) })) };
		}
	}
}
