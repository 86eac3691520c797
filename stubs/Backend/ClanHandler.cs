// Stand-in for the game's online server: clans (infected.clan.getClans, infected.clan.createClan).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
	public class ClanHandler
	{
		readonly BackendState m_state;

		public ClanHandler(BackendState state) { m_state = state; }

		public void Register(Dictionary<string, Func<Call, JsonObject>> methods)
		{
			methods["infected.clan.getClans"] = GetClans;
			methods["infected.clan.createClan"] = CreateClan;
		}

		/// <summary>With a valid token the clans the player belongs to, else all clans.</summary>
		JsonObject GetClans(Call call)
		{
			Player p = m_state.ByToken(call.Opt("token"));
			IEnumerable<Clan> clans = m_state.Clans.Where(c => p == null || c.Members.Contains(p.Id));
			return new JsonObject { ["clans"] = BackendState.List(clans.Select(ClanJson)) };
		}

		/// <summary>Creates a clan led by the player; invitees (comma list of friend names, player ids or Facebook ids) join it.</summary>
		JsonObject CreateClan(Call call)
		{
			Player p = m_state.Authed(call);
			string name = call.Get("name").Trim();
			if (m_state.Clans.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
				throw new ApiError(ApiError.NameTaken, "Clan name taken");
			Clan clan = new Clan { Id = m_state.Clans.Count + 1, Name = name, Leader = p.Id, Created = BackendState.Now };
			clan.Members.Add(p.Id);
			JsonArray unresolved = new JsonArray();
			foreach (string invitee in PlayerHandler.Ids(call.Opt("invitees")))
			{
				Player member = m_state.Players.Values.FirstOrDefault(f => p.Friends.Contains(f["facebookid"]) && f["name"] == invitee)
					?? m_state.Players.Values.FirstOrDefault(f => f.Id.ToString() == invitee || f["facebookid"] == invitee)
					?? m_state.Players.Values.FirstOrDefault(f => f["name"] == invitee);
				if (member == null) unresolved.Add(invitee);
				else if (!clan.Members.Contains(member.Id)) clan.Members.Add(member.Id);
			}
			m_state.Clans.Add(clan);
			return new JsonObject { ["clan"] = ClanJson(clan), ["unresolved"] = unresolved };
		}

		/// <summary>A clan with its members' summed infections and experience.</summary>
		JsonObject ClanJson(Clan clan)
		{
			List<Player> members = clan.Members.Select(id => m_state.Players[id]).ToList();
			return new JsonObject {
				["id"] = clan.Id.ToString(), ["name"] = clan.Name, ["leader"] = clan.Leader.ToString(), ["created"] = clan.Created.ToString(),
				["infected"] = members.Sum(m_state.Infected).ToString(), ["exp"] = members.Sum(m => (long)m.Int("exp")).ToString(),
				["members"] = BackendState.List(members.Select(m => new JsonObject {
					["id"] = m.Id.ToString(), ["name"] = m["name"], ["player"] = m_state.Public(m) })) };
		}
	}
}
