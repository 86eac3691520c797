/*
 * Packs the local player's stats and location into a comma-separated match string and scores
 * another player's string against the local player. GetInfoString writes exp, zollars, specials,
 * infected, latitude, longitude in the order GetRanking reads them, so the two must change
 * together.
 */
using System;
using System.Globalization;
using UnityEngine;

public class Infected_QM
{
	public static string GetInfoString()
	{
		string text = PlayerUser.Instance.PlayerData["exp"].AsString();
		text = text + "," + PlayerUser.Instance.PlayerData["zollars"].AsString();
		text = text + "," + PlayerUser.Instance.PlayerData["specials"].AsString();
		text = text + "," + PlayerUser.Instance.PlayerData["infected"].AsString();
		float latitude;
		float longitude;
		// GetLocation's first out parameter is longitude, the second latitude.
		PlayerUser.GetLocation(out longitude, out latitude);
		string prefix = text;
		// Invariant culture keeps the decimal point a period, so no comma appears inside a number
		// to split the fields.
		text = prefix + "," + latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture);
		Debug.Log("@@@ my room name: " + text);
		return text;
	}

	public static float GetRanking(string matchInfo)
	{
		string[] array = matchInfo.Split(new char[]
		{
			','
		});
		// Fields past the sixth are ignored; a field that fails to parse counts as 0.
		if (array.Length < 6)
		{
			Debug.LogWarning("Invalid match string found: " + matchInfo);
			return 0f;
		}
		int exp = 0;
		int.TryParse(array[0], out exp);
		int zollars = 0;
		int.TryParse(array[1], out zollars);
		int specials = 0;
		int.TryParse(array[2], out specials);
		int infected = 0;
		int.TryParse(array[3], out infected);
		float latitude = 0f;
		float.TryParse(array[4], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude);
		float longitude = 0f;
		float.TryParse(array[5], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude);
		float myLatitude;
		float myLongitude;
		PlayerUser.GetLocation(out myLongitude, out myLatitude);
		float ranking = 0f;
		EvvolorNode playerData = PlayerUser.Instance.PlayerData;
		int specialsDiff = Mathf.Abs(playerData["specials"].AsInt() - specials);
		ranking += (float)Mathf.Abs(playerData["exp"].AsInt() - exp) * 2f;
		ranking += (float)Mathf.Abs(playerData["zollars"].AsInt() - zollars) / 100f;
		ranking += (float)Mathf.Abs(specialsDiff) * 5f;
		ranking += (float)Mathf.Abs(playerData["infected"].AsInt() - infected) * 1.25f;
		Vector2 offset = new Vector2(latitude - myLatitude, longitude - myLongitude);
		// Location weight falls with level and is 0 from level 25. Example: exp diff 3, zollars
		// 500, specials 2, infected 1, distance 1 at level 20 gives 6 + 5 + 10 + 1.25 + 5 = 27.25.
		ranking += offset.magnitude * Mathf.Max(0f, 25f - (float)playerData["level"].AsInt());
		// The floor keeps an identical player's score above 0.
		ranking = Mathf.Max(0.01f, ranking);
		Debug.Log("@@@ MatchValue is " + ranking + " vs: " + matchInfo);
		return ranking;
	}
}
