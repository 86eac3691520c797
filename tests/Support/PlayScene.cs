// What a level holds beyond LevelScene (scenes are not written): the catalogue's power prefabs and the HUD's instabuy
// panels, VIP buttons, health bar prefab, the campaign's district, the loading screens, the results scene
// and a tutorial window. A test asks for them on a PlayScene, then calls Scene.Load().
using System;
using UnityEngine;

public class PlayScene
{
	public readonly LevelScene Scene = new LevelScene();
	public HUDManager_Instabuy Offer;
	public UIButton BuyButton;

	// A power prefab offered whenever its (absent) triggers are checked, for 100 zollars once the free uses are gone.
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

	// The campaign's district holding this mission, the loading screens and the main menu, for a level that is left or played again.
	public PlayScene Campaign()
	{
		Scene.BuildMissionExtras += () =>
		{
			DistrictInfo district = Ui.Add<DistrictInfo>("Tutorials");
			district.m_districtName = "Tutorials";
			district.m_missions = new UISinglePlayerMission[2];
			for (int i = 0; i < 2; i++)
			{
				UISinglePlayerMission m = district.m_missions[i] = Ui.Add<UISinglePlayerMission>("Town_" + (i + 1), district);
				m.m_levelName = m.name;
				m.m_missionNumber = i + 1;
				m.bNoEndlessVersion = true;
			}
			district.m_missions[0].m_unlocksMissions = new[] { district.m_missions[1] };
			SingletonResource<InfectedObjectCatalogue>.Instance.m_missionDistricts = new[] { district };
			UISinglePlayerMission.SetCurrentMission(district.m_missions[0]);
			LoadingScreens();
			EngineHost.Levels.AddRange(new[] { "MainMenu", "NextMissionInventory" });
		};
		return this;
	}

	// The loading screens' scenes, each holding its "Loading" object; a test may hear which one is shown.
	public static void LoadingScreens(Action<string> shown = null)
	{
		for (int i = 0; i < 11; i++)
		{
			string name = "GenericLoading" + i;
			EngineHost.Levels.Add(name);
			EngineHost.SceneBuilders[name] = () =>
			{
				if (shown != null) shown(name);
				Ui.Add<LoadScreen>("LoadScreen").gameObject.tag = "Loading";
			};
		}
	}

	// The results scene loaded over the level: its panels, labels, exp bar, saved-VIP list, unlock and goal items and the fail offer.
	public SPResults Results;
	public PlayMakerFSM ResultsFsm;

	public PlayScene ResultsScene()
	{
		Scene.BuildMissionExtras += () => SingletonResource<GameConfig>.Instance.m_csvData.LoadCSV("PlayerLevels",
			new TextAsset("Level\t1\t2\t3\t4\r\nexp\t0\t100\t300\t600\r\n"));   // the exp each player level starts at
		Scene.BuildResults = () => ResultsFsm = (Results = Ui.Instance(() =>
		{
			SPResults r = Ui.Add<SPResults>("GameOverSP");
			PlayMakerFSM fsm = r.gameObject.AddComponent<PlayMakerFSM>();
			foreach (string b in new[] { "bHideButtons", "bGoalsUnlocked", "bUnlockedStuff" }) fsm.FsmVariables.m_bools.Add(new HutongGames.PlayMaker.FsmBool(b));
			r.m_GameOverCam = Ui.Add<Camera>("cam", r);
			r.m_panels = Ui.Panels("GameOverSP_PanelMgr", 0, "Winner", "Loser");
			r.m_panels.transform.parent = r.transform;
			r.m_unlockPanelMgr = Ui.Panels("unlock", 0, "Unlocked");
			r.m_rewardSounds = new[] { Ui.Add<AudioSource>("reward", r).gameObject };
			r.m_failedToSavedSound = Ui.Add<AudioSource>("failed", r).gameObject;
			r.expSound = Ui.Add<AudioSource>("exp", r);
			r.m_listItemPrefab = LevelScene.Prefab("vip item", go => { go.AddComponent<UIListItemContainer>(); Ui.Add<PackedSprite>("RedX", go.transform); Ui.Label("Text", go.transform); });
			r.m_unlockListItemPrefab = EngineHost.BuildPrefab(() => StoreScene.BuyItem(null).gameObject);
			r.m_goalListItemPrefab = LevelScene.Prefab("goal item", go => { go.AddComponent<UIListItemContainer>(); Ui.Label("Label_goal_title1", go.transform); Ui.Label("Label_goal_desc1", go.transform); });
			r.m_savedVIPs = Ui.Add<UINonscrollingList>("saved", r);
			r.m_goalList = Ui.Add<UIScrollList>("goals", r);
			r.m_expBar = Ui.Add<UIProgressBar>("expBar", r);
			r.m_currExpLabel = Ui.Label("exp", r); r.m_gainedExp = Ui.Label("gained", r); r.m_nextLvlExp = Ui.Label("next", r); r.m_currLevel = Ui.Label("level", r);
			r.m_totalZ = Ui.Label("total", r); r.m_unspentZ = Ui.Label("unspent", r); r.m_civ_gainTotal = Ui.Label("civ", r);
			r.m_missionNameText = Ui.Label("mission", r); r.m_newItemPercentOffText = Ui.Label("percent", r); r.m_loseHintText = Ui.Label("hint", r);
			r.m_failOffers = StoreScene.BuyItem(r.transform).transform;
			r.m_fallbackFailOffers = Scene.HumanTypes.ConvertAll(t => t.GetComponent<HumanBase>()).ToArray();
			r.m_takeMeToFanfareButton = Ui.Add<UIButton>("fanfare", r);
			r.m_missionButtons = new GameObject("mission buttons");
			r.m_missionButtons.transform.parent = r.transform;
			return r;
		})).GetComponent<PlayMakerFSM>();
		return this;
	}

	// A tutorial window: its state machine's variables, the five panels (with and without the OK button, long, enormous),
	// the text, the pointing line and the steps' texts.
	public static MissionTutorial Tutorial(string name, params string[] texts)
	{
		MissionTutorial tut = Ui.Add<MissionTutorial>(name);
		PlayMakerFSM fsm = tut.gameObject.AddComponent<PlayMakerFSM>();
		fsm.FsmVariables.m_gameObjects.Add(new HutongGames.PlayMaker.FsmGameObject("GameCamera"));
		fsm.FsmVariables.m_strings.Add(new HutongGames.PlayMaker.FsmString("RequestedTutorialEvent"));
		UIPanelManager panels = tut.gameObject.AddComponent<UIPanelManager>();
		foreach (string panel in new[] { "OK", "OKLong", "Long", "Short", "Enormous" }) Ui.Add<UIPanel>(panel, tut).index = panels.transform.childCount - 1;
		Ui.Add<GameInputUIBlocker>("TutorialPanel", tut);
		Ui.Add<LineRenderer>("line", tut);
		tut.m_tutorialTextObjects = new[] { Ui.Label("text", tut) };
		tut.m_tutorials = Array.ConvertAll(texts, t => new MissionTutorial.TutorialInfo { m_tutorialString = new LocalizedString(t) });
		return tut;
	}
}
