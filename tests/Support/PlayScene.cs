// What a level's HUD, pause menu, results scene and tutorials would hold beyond LevelScene (scenes are not written): the
// instabuy panels, the power prefabs of the catalogue, ... A test adds them to a LevelScene before Load().
using System;
using UnityEngine;

public class PlayScene
{
	public readonly LevelScene Scene = new LevelScene();
	public HUDManager_Instabuy Offer;
	public UIButton BuyButton;

	public static T Power<T>(string name, int iconID, Action<T> fill) where T : Power_Base
	{
		return LevelScene.Prefab(name, go =>
		{
			T power = go.AddComponent<T>();
			power.iconID = iconID;
			power.m_likelihood = 1f;
			power.m_zcost = 100;
			power.m_title = new LocalizedString(name);
			if (fill != null) fill(power);
		}).GetComponent<T>();
	}

	// The catalogue's instabuys and the HUD's in-game message panels: the offer (title, cost, buy button) and the placing prompt.
	public PlayScene Instabuys(params Power_Base[] powers)
	{
		LevelScene scene = Scene;
		scene.BuildMissionExtras += () =>
		{
			SingletonResource<InfectedObjectCatalogue>.Instance.m_InstaBuys = powers;
			GameObject msgs = scene.Hud.m_InGameMsgPanelObj;
			UIPanel panel = Ui.Add<UIPanel>("InstaBuyPanel", msgs.transform);
			Offer = panel.gameObject.AddComponent<HUDManager_Instabuy>();
			Offer.m_myPanel = panel;
			Offer.m_instabuyTitle = Ui.Add<SpriteText>("Title", panel.transform);
			Offer.m_instabuyCost = Ui.Add<SpriteText>("Cost", panel.transform);
			Offer.m_instabuyTime = Ui.Add<SpriteText>("Time", panel.transform);
			Offer.m_currencyIcon = Ui.Add<UICurrencyIcon>("Currency", panel.transform);
			Offer.m_currencyIcon.m_sprite = Offer.m_currencyIcon.gameObject.AddComponent<PackedSprite>();
			Offer.m_powerIcons = new GameObject[8];
			for (int i = 0; i < Offer.m_powerIcons.Length; i++) Offer.m_powerIcons[i] = new GameObject("power icon " + i);
			UIButton buy = BuyButton = Ui.Add<UIButton>("Buy", panel.transform);
			buy.scriptWithMethodToInvoke = scene.Hud;
			buy.methodToInvoke = "OnBuyPower";
			Ui.Add<UIPanel>("InstaBuyPlacePanel", msgs.transform).index = 1;
		};
		return this;
	}

	// The HUD's VIP buttons (face, status icon, level badge), as many as the panel holds.
	public HUDVIPSelector[] VipButtons = new HUDVIPSelector[0];

	public PlayScene VipPanel(int count)
	{
		Scene.BuildMissionExtras += () =>
		{
			VipButtons = new HUDVIPSelector[count];
			for (int i = 0; i < count; i++)
			{
				UIButton button = Ui.Add<UIButton>("VIP button " + i, Scene.Hud.transform);
				button.width = button.height = 20f;
				VipButtons[i] = button.gameObject.AddComponent<HUDVIPSelector>();
				VipButtons[i].m_buttonIdx = i;
				button.scriptWithMethodToInvoke = VipButtons[i];
				button.methodToInvoke = "ButtonPressed";
				Ui.Add<PackedSprite>("VIPStatusIcon", button.transform).animations = new[] { new UVAnimation { name = "attacked" }, new UVAnimation { name = "dead" } };
				Ui.Add<PackedSprite>("vipLevelSprite", button.transform).gameObject.AddComponent<MeshRenderer>();
			}
		};
		return this;
	}

	// A unit's health bar prefab: the health and upgrade bars.
	public static GameObject HealthBar()
	{
		return LevelScene.Prefab("health bar", go =>
		{
			HUDHealthBar bar = go.AddComponent<HUDHealthBar>();
			bar.m_healthBar = Ui.Add<UIProgressBar>("health", go.transform);
			bar.m_upgradeBar = Ui.Add<UIProgressBar>("upgrade", go.transform);
			bar.m_healthBar.width = 10f; bar.m_healthBar.height = bar.m_upgradeBar.height = 2f;
		});
	}

	// The HUD's pause menu: the panels for a single and a multiplayer game, the pause button and the menu's buttons.
	public PauseHandler Pause;
	public UIButton PauseButton;
	public UIButton[] PauseButtons;   // resume, restart, menu, quit, surrender

	public PlayScene PauseMenu()
	{
		Scene.BuildMissionExtras += () =>
		{
			Pause = Ui.Add<PauseHandler>("PauseMenu", Scene.Hud);
			Pause.m_panelMgr = Ui.Panels("PausePanels", 0, "Pause", "MPPause");
			Pause.m_panelMgr.transform.parent = Pause.transform;
			Pause.m_pausePanel = (UIPanel)Ui.Panel(Pause.m_panelMgr, "Pause");
			Pause.m_mpPausePanel = (UIPanel)Ui.Panel(Pause.m_panelMgr, "MPPause");
			PauseButton = Ui.Button("PauseButton", Scene.Hud, "OnPausePressed", Scene.Hud);
			string[] methods = { "OnResumeButton", "OnRestartLevel", "OnMenuButton", "OnQuitButton", "OnSurrenderButton" };
			PauseButtons = Array.ConvertAll(methods, m => Ui.Button(m, Pause, m, Pause.m_pausePanel));
		};
		return this;
	}

	// The campaign's district holding this mission, the loading screens and the main menu, for a level that is left or played again.
	public PlayScene Campaign()
	{
		Scene.BuildMissionExtras += () =>
		{
			DistrictInfo district = Ui.Add<DistrictInfo>("Tutorials");
			district.m_districtName = "Tutorials";
			UISinglePlayerMission mission = Ui.Add<UISinglePlayerMission>(LevelScene.Mission, district);
			mission.m_levelName = LevelScene.Mission;
			mission.m_missionNumber = 1;
			mission.bNoEndlessVersion = true;
			district.m_missions = new[] { mission };
			SingletonResource<InfectedObjectCatalogue>.Instance.m_missionDistricts = new[] { district };
			for (int i = 0; i < 11; i++)
			{
				EngineHost.Levels.Add("GenericLoading" + i);
				EngineHost.SceneBuilders["GenericLoading" + i] = () => Ui.Add<LoadScreen>("LoadScreen").gameObject.tag = "Loading";
			}
			EngineHost.Levels.Add("MainMenu");
		};
		return this;
	}
}
