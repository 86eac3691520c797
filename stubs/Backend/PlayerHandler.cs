// Stand-in for the game's online server: logins, saved players, friends and invitations (infected.auth.*, infected.player.*).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
	public class PlayerHandler
	{
		/// <summary>Fields the server owns: updatePlayer does not overwrite them.</summary>
		static readonly HashSet<string> ms_serverFields = new HashSet<string> {
			"id", "token", "format", "method", "signature", "extra", "infected", "carrying", "created", "updated",
			"bonusstreak", "facebookid", "feintid", "gamecenterid" };

		readonly BackendState m_state;

		public PlayerHandler(BackendState state) { m_state = state; }

		public void Register(Dictionary<string, Func<Call, JsonObject>> methods)
		{
			methods["infected.auth.authenticate"] = Authenticate;
			methods["infected.player.getPlayer"] = GetPlayer;
			methods["infected.player.updatePlayer"] = UpdatePlayer;
			methods["infected.player.getFriends"] = c => Friends(m_state.Authed(c));
			methods["infected.player.addFriends"] = c => ChangeFriends(c, true);
			methods["infected.player.removeFriends"] = c => ChangeFriends(c, false);
			methods["infected.player.inviteFriends"] = InviteFriends;
		}

		/// <summary>Logs in by a login type and its id; with a token, links that login to the token's player.</summary>
		JsonObject Authenticate(Call call)
		{
			string type = call.Get("type");
			string id = call.Get("playerId");
			string key = BackendState.SocialKey(type);
			Player linked = m_state.Find(type, id);
			string token = call.Opt("token");
			Player player = m_state.ByToken(token);
			if (player != null)
			{
				// re-validation: the login must be this player's, or free to link to it
				if ((linked != null && linked != player) || (key == null && player.Id != BackendState.ToLong(id))
					|| (key != null && player[key].Length > 0 && player[key] != id))
					throw new ApiError(ApiError.CouldNotMerge, "Could not merge players");
				if (key != null) player[key] = id;
			}
			else
			{
				token = Guid.NewGuid().ToString("N");
				player = linked;
				if (player == null)
				{
					if (key == null && BackendState.ToLong(id) <= 0) throw new ApiError(ApiError.NotFound, "Player not found");
					player = m_state.NewPlayer(key == null ? BackendState.ToLong(id) : 0, call.Opt("name"));
					if (key != null) player[key] = id;
					if (type == "facebook") AcceptInvites(m_state.Invites.Where(i => i.Facebook == id), "2", null);
				}
				m_state.Tokens[token] = player.Id;
			}
			if (player["name"].Length == 0) player["name"] = call.Opt("name");
			if (call.Params.ContainsKey("latitude")) player["latitude"] = call.Opt("latitude");
			if (call.Params.ContainsKey("longitude")) player["longitude"] = call.Opt("longitude");
			DailyBonus(player);

			JsonObject reply = new JsonObject {
				["player"] = m_state.Full(player, call.Opt("extra", "1") != "0"),
				["token"] = token,
				["version"] = m_state.DataOf("version"),
				["dlc"] = m_state.DataOf("dlc") ?? new JsonArray(),
				["notifications"] = BackendState.List(player.Notifications),
				["bonuses"] = m_state.DataOf("bonuses") ?? new JsonArray() };
			player.Notifications.Clear();
			return reply;
		}

		/// <summary>A login on the day after the last bonus continues the streak, a later one restarts it; one bonus a day.</summary>
		void DailyBonus(Player p)
		{
			long today = BackendState.Now / 86400;
			p["bonus"] = "0";
			if (p.LastBonusDay < 0 || p.LastBonusDay == today)
			{
				if (p.LastBonusDay < 0) p.LastBonusDay = today;
				return;
			}
			JsonArray bonuses = m_state.Data["bonuses"] as JsonArray ?? new JsonArray();
			p.BonusStreak = p.LastBonusDay == today - 1 ? Math.Min(p.BonusStreak + 1, Math.Max(bonuses.Count, 1)) : 1;
			p.LastBonusDay = today;
			p["bonus"] = "1";
			JsonNode bonus = bonuses.FirstOrDefault(b => BackendState.DataInt(b, "streak") == p.BonusStreak);
			if (bonus != null) m_state.Credit(p, BackendState.DataInt(bonus, "zollars"), BackendState.DataInt(bonus, "specials"));
		}

		/// <summary>Credits each inviter once and leaves a notification (messageid 2: "zollars,specials"; 3: "code,zollars,specials").</summary>
		public int AcceptInvites(IEnumerable<Invite> invites, string messageId, string code)
		{
			JsonNode reward = m_state.Data["referral"];
			int zollars = reward == null ? 0 : BackendState.DataInt(reward, "zollars"), specials = reward == null ? 0 : BackendState.DataInt(reward, "specials");
			int accepted = 0;
			foreach (Invite invite in invites.Where(i => !i.Accepted).ToList())
			{
				invite.Accepted = true;
				Player inviter;
				if (!m_state.Players.TryGetValue(invite.Inviter, out inviter)) continue;
				m_state.Credit(inviter, zollars, specials);
				string tokens = (code == null ? "" : code + ",") + zollars + "," + specials;
				inviter.Notifications.Add(new JsonObject { ["messageid"] = messageId, ["tokens"] = tokens });
				accepted++;
			}
			return accepted;
		}

		/// <summary>GET /redeem?code=N: the invited friend followed an e-mail invitation.</summary>
		public string Redeem(string code)
		{
			return AcceptInvites(m_state.Invites.Where(i => i.Code == code), "3", code) > 0
				? "Invitation accepted." : "Unknown or used invitation code.";
		}

		JsonObject GetPlayer(Call call)
		{
			Player p = m_state.Find(call.Opt("type", "id"), call.Get("playerId"));
			if (p == null) throw new ApiError(ApiError.NotFound, "Player not found");
			return new JsonObject { ["player"] = m_state.Full(p, call.Opt("extra") == "1") };
		}

		/// <summary>Stores the fields sent (extra as "key=value;key=value;") and stamps the update time.</summary>
		JsonObject UpdatePlayer(Call call)
		{
			Player p = m_state.Authed(call);
			foreach (KeyValuePair<string, string> kv in call.Params)
				if (!ms_serverFields.Contains(kv.Key)) p[kv.Key] = kv.Value;
			foreach (string pair in call.Opt("extra").Split(';'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && pair.Substring(0, eq) != "cheater") p.Extra[pair.Substring(0, eq)] = pair.Substring(eq + 1);
			}
			p.Updated = Math.Max(BackendState.Now, p.Updated + 1);
			return new JsonObject { ["player"] = m_state.Full(p, true) };
		}

		/// <summary>The players whose Facebook ids are in the player's friend list.</summary>
		JsonObject Friends(Player p)
		{
			IEnumerable<Player> friends = m_state.Players.Values.Where(f => f != p && p.Friends.Contains(f["facebookid"])).OrderBy(f => f["name"]);
			return new JsonObject { ["friends"] = BackendState.List(friends.Select(m_state.Public)) };
		}

		JsonObject ChangeFriends(Call call, bool add)
		{
			Player p = m_state.Authed(call);
			foreach (string id in Ids(call.Get("facebook")))
			{
				if (add) p.Friends.Add(id);
				else p.Friends.Remove(id);
			}
			return Friends(p);
		}

		JsonObject InviteFriends(Call call)
		{
			Player p = m_state.Authed(call);
			foreach (string id in Ids(call.Opt("facebook"))) m_state.Invites.Add(new Invite { Inviter = p.Id, Facebook = id });
			foreach (string code in Ids(call.Opt("codes"))) m_state.Invites.Add(new Invite { Inviter = p.Id, Code = code });
			IEnumerable<JsonObject> mine = m_state.Invites.Where(i => i.Inviter == p.Id).Select(i =>
				new JsonObject { [i.Code == null ? "facebook" : "code"] = i.Code ?? i.Facebook, ["accepted"] = i.Accepted ? "1" : "0" });
			return new JsonObject { ["invites"] = BackendState.List(mine) };
		}

		public static IEnumerable<string> Ids(string list)
		{
			return list.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);
		}
	}
}
