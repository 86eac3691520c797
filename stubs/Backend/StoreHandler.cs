// Stand-in for the game's online server: store offers and currency exchanges from the data file, version check, round-trip tracking (infected.store.*, infected.status.hello, infected.track.trip).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
	public class StoreHandler
	{
		readonly BackendState m_state;

		public StoreHandler(BackendState state) { m_state = state; }

		public void Register(Dictionary<string, Func<Call, JsonObject>> methods)
		{
			methods["infected.store.getOffers"] = c => new JsonObject { ["offers"] = m_state.DataOf("offers") ?? new JsonArray() };
			methods["infected.store.getExchanges"] = GetExchanges;
			methods["infected.status.hello"] = c => new JsonObject { ["version"] = m_state.DataOf("version") };
			methods["infected.track.trip"] = Trip;
		}

		/// <summary>The currency packs of the market asked for (packs that name no market are sold everywhere).</summary>
		JsonObject GetExchanges(Call call)
		{
			string market = call.Opt("market");
			JsonArray all = (JsonArray)(m_state.DataOf("exchanges") ?? new JsonArray());
			IEnumerable<JsonObject> packs = all.OfType<JsonObject>().Where(e =>
				market.Length == 0 || e["market"] == null || e["market"].ToString() == market);
			return new JsonObject {
				["exchanges"] = BackendState.List(packs.Select(e => (JsonObject)e.DeepClone())),
				["validate"] = m_state.DataOf("validate") ?? "false" };
		}

		JsonObject Trip(Call call)
		{
			m_state.Trips.Add(call.Long("time"));
			return new JsonObject { ["trips"] = m_state.Trips.Count.ToString(), ["average"] = ((long)m_state.Trips.Average()).ToString() };
		}
	}
}
