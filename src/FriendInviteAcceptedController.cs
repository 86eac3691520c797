/*
 * Shows a panel telling the player how many zollars and specials they received from an accepted
 * friend invite. Both counts come from GlobalSettings; ShouldDisplayPanel tests them, BringIn
 * opens the panel and writes them into the two texts, and the dismiss handler closes it and
 * notifies the map manager.
 */
using UnityEngine;

public class FriendInviteAcceptedController : MonoBehaviour
{
	private void Awake()
	{
		if (FriendInviteAcceptedController.Instance != null)
		{
			UnityEngine.Debug.LogError("ERR: Multiple FriendInviteAcceptedController in scene?!");
			return;
		}
		FriendInviteAcceptedController.Instance = this;
	}

	private void Start()
	{
		if (this != FriendInviteAcceptedController.Instance)
		{
			return;
		}
	}

	public bool ShouldDisplayPanel()
	{
		// Nothing here resets these settings, so this keeps returning true while either count
		// stays above 0.
		if (this.m_debugMode || GlobalSettings.Instance.GetInt("FriendInviteSuccessZollarsReceived") > 0 || GlobalSettings.Instance.GetInt("FriendInviteSuccessSpecialsReceived") > 0)
		{
			return true;
		}
		return false;
	}

	public void BringIn()
	{
		UnityEngine.Debug.Log("FriendInviteAcceptedController:BringIn");
		UIPanelManager panelManager = base.GetComponent<UIPanelManager>();
		panelManager.BringIn("FriendInviteSuccessPanel");
		int zollarsEarned = GlobalSettings.Instance.GetInt("FriendInviteSuccessZollarsReceived");
		int specialsEarned = GlobalSettings.Instance.GetInt("FriendInviteSuccessSpecialsReceived");
		UnityEngine.Debug.Log("FriendInviteAcceptedController");
		UnityEngine.Debug.Log("totalZollarsEarned: " + zollarsEarned);
		UnityEngine.Debug.Log("totalSpecialsEarned: " + specialsEarned);
		// With 200 zollars the text reads "200 Zollars Rewarded!"; a count of 0 is still written.
		this.m_zollarsRewardText.Text = string.Empty + zollarsEarned + " Zollars Rewarded!";
		this.m_specialsRewardText.Text = string.Empty + specialsEarned + " Ziomonds Rewarded!";
	}

	public void OnPanelDismissedButtonPress()
	{
		UIPanelManager panelManager = base.GetComponent<UIPanelManager>();
		panelManager.MoveBack();
		SingletonPhotonBehavior<UIMapManager>.Instance.OnIntroPanelDismissed();
	}

	private bool m_debugMode;

	public SpriteText m_zollarsRewardText;

	public SpriteText m_specialsRewardText;

	public static FriendInviteAcceptedController Instance { get; private set; }
}
