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

	static T Ui<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	// The catalogue's instabuys and the HUD's in-game message panels: the offer (title, cost, buy button) and the placing prompt.
	public PlayScene Instabuys(params Power_Base[] powers)
	{
		LevelScene scene = Scene;
		scene.BuildMissionExtras += () =>
		{
			SingletonResource<InfectedObjectCatalogue>.Instance.m_InstaBuys = powers;
			GameObject msgs = scene.Hud.m_InGameMsgPanelObj;
			UIPanel panel = Ui<UIPanel>(msgs, "InstaBuyPanel");
			Offer = panel.gameObject.AddComponent<HUDManager_Instabuy>();
			Offer.m_myPanel = panel;
			Offer.m_instabuyTitle = Ui<SpriteText>(panel.gameObject, "Title");
			Offer.m_instabuyCost = Ui<SpriteText>(panel.gameObject, "Cost");
			Offer.m_instabuyTime = Ui<SpriteText>(panel.gameObject, "Time");
			Offer.m_currencyIcon = Ui<UICurrencyIcon>(panel.gameObject, "Currency");
			Offer.m_currencyIcon.m_sprite = Offer.m_currencyIcon.gameObject.AddComponent<PackedSprite>();
			Offer.m_powerIcons = new GameObject[8];
			for (int i = 0; i < Offer.m_powerIcons.Length; i++) Offer.m_powerIcons[i] = new GameObject("power icon " + i);
			UIButton buy = BuyButton = Ui<UIButton>(panel.gameObject, "Buy");
			buy.scriptWithMethodToInvoke = scene.Hud;
			buy.methodToInvoke = "OnBuyPower";
			Ui<UIPanel>(msgs, "InstaBuyPlacePanel").index = 1;
		};
		return this;
	}
}
