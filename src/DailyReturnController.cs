/*
 * Shows the daily return bonus panel for the player's current login streak. ShouldDisplayPanel
 * reads and clears the player's pending bonus flag, BringIn opens the panel and fills each day
 * object from the bonus list in the auth data, and OnPanelDismissedButtonPress closes it and tells
 * the map manager. Instance is set in Awake, so callers must use it only after the scene has
 * awoken.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyReturnController : MonoBehaviour
{
	private void Awake()
	{
		// A second controller logs an error and leaves Instance pointing at the first one.
		if (DailyReturnController.Instance != null)
		{
			UnityEngine.Debug.LogError("ERR: Multiple DailyReturnController in scene?!");
			return;
		}
		DailyReturnController.Instance = this;
	}

	private void Start()
	{
		if (this != DailyReturnController.Instance)
		{
			return;
		}
	}

	private int GetNumPossibleStreaks()
	{
		if (PlayerUser.Instance.PlayerAuthData == null)
		{
			UnityEngine.Debug.LogWarning("WARN: getbonusinfo - no player auth data exists yet");
			return 0;
		}
		List<EvvolorNode> bonuses = PlayerUser.Instance.PlayerAuthData["bonuses"].AsList();
		return bonuses.Count;
	}

	private EvvolorNode GetBonusInfoForDay(int day)
	{
		if (PlayerUser.Instance.PlayerAuthData == null)
		{
			UnityEngine.Debug.LogWarning("WARN: getbonusinfo - no player auth data exists yet");
			return null;
		}
		List<EvvolorNode> bonuses = PlayerUser.Instance.PlayerAuthData["bonuses"].AsList();
		// Linear search for the first bonus entry whose streak equals the day; later duplicates
		// are ignored and no match gives null.
		foreach (EvvolorNode bonus in bonuses)
		{
			if (day == bonus["streak"].AsInt())
			{
				return bonus;
			}
		}
		return null;
	}

	public bool ShouldDisplayPanel()
	{
		if (this.m_debugMode || PlayerUser.Instance.PlayerData["bonus"].AsInt() == 1)
		{
			// Clearing the flag makes the panel show once: a second call returns false unless
			// debug mode is on.
			PlayerUser.Instance.PlayerData["bonus"].SetValue(0);
			return true;
		}
		return false;
	}

	public void BringIn()
	{
		int streak = PlayerUser.Instance.PlayerData["bonusstreak"].AsInt();
		if (this.m_debugMode)
		{
			streak = this.m_debugModeNumStreaks;
		}
		// Outside 1 to 5 the panel is not brought in at all.
		if (streak < 1 || streak > 5)
		{
			UnityEngine.Debug.Log("streak num is invalid. needs to be between 1-5");
			return;
		}
		UIPanelManager panelManager = base.GetComponent<UIPanelManager>();
		panelManager.BringIn("DailyReturnBonus");
		for (int i = 0; i < this.m_dayObjects.Length; i++)
		{
			int zollars = 0;
			int specials = 1;
			// Each day object needs an overlay child, an amountText child with a SpriteText and
			// its own PackedSprite, or these lookups or their later uses throw.
			GameObject overlay = this.m_dayObjects[i].transform.Find("overlay").gameObject;
			SpriteText amountText = this.m_dayObjects[i].transform.Find("amountText").GetComponent<SpriteText>();
			PackedSprite sprite = this.m_dayObjects[i].GetComponent<PackedSprite>();
			if (this.GetBonusInfoForDay(i + 1) == null && this.m_debugMode)
			{
				// Debug fallback when no bonus entry exists: day 2 shows 6 specials and no
				// zollars.
				specials = (i + 1) * 3;
			}
			else
			{
				EvvolorNode bonusInfo = this.GetBonusInfoForDay(i + 1);
				if (bonusInfo != null)
				{
					zollars = bonusInfo["zollars"].AsInt();
					specials = bonusInfo["specials"].AsInt();
				}
				else
				{
					UnityEngine.Debug.Log("invalid PlayerUser.Instance.PlayerData[\"bonuses\"]");
				}
			}
			UnityEngine.Debug.Log(string.Concat(new object[]
			{
				"day: ",
				i + 1,
				" + zollars: ",
				zollars,
				" specials: ",
				specials
			}));
			// Specials win over zollars; when both are 0 the text and animation keep what they
			// had.
			if (specials > 0)
			{
				amountText.text = string.Empty + specials;
				sprite.PlayAnim("Return", 1);
			}
			else if (zollars > 0)
			{
				amountText.text = string.Empty + zollars;
				sprite.PlayAnim("Return", 0);
			}
			// With streak 3, days 1 and 2 take this branch, day 3 is enlarged with its overlay
			// shown, and days 4 and 5 fall to the last branch.
			if (streak > i + 1)
			{
				UnityEngine.Debug.Log("already");
				this.m_dayObjects[i].SetActiveRecursively(true);
				this.m_dayObjects[i].active = true;
				overlay.SetActiveRecursively(false);
				this.m_dayObjects[i].transform.localScale = this.regularSize;
			}
			else if (streak == i + 1)
			{
				UnityEngine.Debug.Log("today");
				this.m_dayObjects[i].SetActiveRecursively(true);
				this.m_dayObjects[i].active = true;
				overlay.SetActiveRecursively(true);
				this.m_dayObjects[i].transform.localScale = this.enlargeSize;
			}
			else
			{
				UnityEngine.Debug.Log("future");
				this.m_dayObjects[i].SetActiveRecursively(true);
				this.m_dayObjects[i].active = true;
				overlay.SetActiveRecursively(false);
				this.m_dayObjects[i].transform.localScale = this.regularSize;
			}
		}
	}

	public void OnPanelDismissedButtonPress()
	{
		UnityEngine.Debug.Log("DailyReturnController:OnPanelDismissedButtonPress");
		UIPanelManager panelManager = base.GetComponent<UIPanelManager>();
		panelManager.MoveBack();
		SingletonPhotonBehavior<UIMapManager>.Instance.OnIntroPanelDismissed();
	}

	private bool m_debugMode;

	public GameObject[] m_dayObjects;

	private int m_debugModeNumStreaks = 4;

	private Vector3 enlargeSize = new Vector3(0.5f, 0.5f, 0.5f);

	private Vector3 regularSize = new Vector3(0.3493708f, 0.3493708f, 0.3493708f);

	public static DailyReturnController Instance { get; private set; }
}
