// What the store's scenes and prefabs would hold, built for the tests: the catalogue of units and attacks (a Resources
// prefab), the icon prefabs, the currency panels with the buy confirmation, and a unit store panel with its list.
using UnityEngine;

public static class StoreScene
{
	/// A sprite drawn with its material, as the game sets textures on it.
	public static SimpleSprite Sprite(string name, Transform parent)
	{
		SimpleSprite sprite = Ui.Add<SimpleSprite>(name, parent);
		sprite.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
		return sprite;
	}

	/// A button with its label child, as the library's buttons are laid out.
	public static T Button<T>(string name, Transform parent, params string[] labels) where T : UIButton
	{
		T button = Ui.Add<T>(name, parent);
		button.spriteText = Ui.Label("text", button.transform);
		foreach (string label in labels) Ui.Label(label, button.transform);
		return button;
	}

	public static UICurrencyIcon CurrencyIcon(string name, Transform parent)
	{
		GameObject go = Ui.Go(name, parent);
		UICurrencyIcon icon = go.AddComponent<UICurrencyIcon>();
		icon.m_sprite = go.AddComponent<PackedSprite>();
		return icon;
	}

	/// A unit prefab of the given kind.
	public static T Unit<T>(string name) where T : Component
	{
		return EngineHost.BuildPrefab(() => new GameObject(name)).AddComponent<T>();
	}

	/// A catalogue entry as the inspector leaves it (strings empty), with its unlock level and prices.
	public static I Info<I>(I info, int level, int zollars, int ziomonds, int unlockNBuy = 0, int consumables = 0) where I : InfectedObjectCatalogue.ObjectInfoBase
	{
		info.unlockedByMission = info.unlockedByGoal = info.specialPurchaseHack = string.Empty;
		info.unlockedAtLevel = level;
		info.costZollars = zollars;
		info.costSpecials = ziomonds;
		info.costSpecialsForceUnlock = unlockNBuy;
		info.consumableCount = consumables;
		return info;
	}

	public static InfectedObjectCatalogue.UnitInfo Unit(HumanBase unit, int level, int zollars, int ziomonds, int unlockNBuy = 0, int consumables = 0)
	{
		return Info(new InfectedObjectCatalogue.UnitInfo(unit), level, zollars, ziomonds, unlockNBuy, consumables);
	}

	/// The catalogue prefab in Resources, where SingletonResource finds it, filled as the inspector sets it (what the fill
	/// builds is part of the prefab), and the icon manager's prefab beside it.
	public static void RegisterCatalogue(System.Action<InfectedObjectCatalogue> fill)
	{
		Resources.Register("InfectedObjectCatalogue", EngineHost.BuildPrefab(() =>
		{
			InfectedObjectCatalogue catalogue = new GameObject("InfectedObjectCatalogue").AddComponent<InfectedObjectCatalogue>();
			fill(catalogue);
			return catalogue.gameObject;
		}));
		Resources.Register("IconManager", IconManagerPrefab());
	}

	/// The catalogue of these units and attacks; returns the live instance.
	public static InfectedObjectCatalogue Catalogue(InfectedObjectCatalogue.UnitInfo[] units, params InfectedObjectCatalogue.MPAttackInfo[] attacks)
	{
		RegisterCatalogue(catalogue =>
		{
			catalogue.m_units = units;
			catalogue.m_mpAttacks = attacks;
		});
		return InfectedObjectCatalogue.Instance;
	}

	/// A HUD icon: the sprite with its droppable-icon script and count label.
	public static GameObject HudIcon()
	{
		return EngineHost.BuildPrefab(() =>
		{
			GameObject icon = new GameObject("HUDIcon");
			icon.AddComponent<PackedSprite>();
			icon.AddComponent<UIHudDroppableIcon>().m_consumableCountLabel = Ui.Label("consumableCountLabel", icon.transform);
			return icon;
		});
	}

	static GameObject IconManagerPrefab()
	{
		GameObject icon = HudIcon();
		return EngineHost.BuildPrefab(() =>
		{
			IconManager icons = new GameObject("IconManager").AddComponent<IconManager>();
			icons.m_HUDIconPrefab = icons.m_HUDIconAttackPrefab = icons.m_SpecialPurchaseIconPrefab = icon;
			return icons.gameObject;
		});
	}

	/// A currency pack button: its name label, price, bonus texts and pack icon.
	static UIButton PackButton(string name, Transform parent)
	{
		UIButton button = Button<UIButton>(name, parent, "Cost_text", "bonus_text", "bonus_shadow_text");
		Ui.Add<PackedSprite>("currencyIcon", button.transform);
		return button;
	}

	/// The currency manager with its panels (packs, targeted offer, processing) and the buy confirmation it hands out.
	public static UIZollarManager Zollars()
	{
		GameObject confirmGo = Ui.Go("BuyConfirm");
		confirmGo.AddComponent<AudioSource>();
		Ui.Panels(confirmGo, 0, "BuyConfirmPanel");
		BuyConfirmManager confirm = confirmGo.AddComponent<BuyConfirmManager>();
		confirm.m_buyConfirmCostText = Ui.Label("cost", confirmGo.transform);
		confirm.m_buyConfirmItemText = Ui.Label("item", confirmGo.transform);
		confirm.m_currencyIcon = CurrencyIcon("currency", confirmGo.transform);
		confirm.m_buyButton = Button<UIButton>("buy", confirmGo.transform);
		confirm.m_cancelButton = Button<UIButton>("cancel", confirmGo.transform);

		GameObject go = Ui.Go("ZollarManager");
		UIPanelManager panels = Ui.Panels(go, 0, "ZollarsPanel", "CurrencyOffer", "ProcessingPanel");
		Transform offer = Ui.Panel(panels, "CurrencyOffer").transform;
		foreach (string label in new[] { "data_title", "data_currencyAmt1", "data_currencyAmt2", "data_itemName" })
			Ui.Label(label, offer);
		CurrencyIcon("data_currencyIcon1", offer);
		CurrencyIcon("data_currencyIcon2", offer);
		Button<UIButton>("BuyButton", offer);
		PackButton("data_IAPButton", offer);

		UIZollarManager zollars = go.AddComponent<UIZollarManager>();
		zollars.m_buyConfirmManager = confirm;
		zollars.m_scrollList = Ui.Add<UIScrollList>("packs", Ui.Panel(panels, "ZollarsPanel").transform);
		zollars.m_watchVideoButton = Ui.Go("watchVideo", go.transform);
		zollars.m_scrollColumnPrefab = EngineHost.BuildPrefab(() =>
		{
			GameObject column = new GameObject("column");
			PackButton("Buy Zollars", column.transform);
			PackButton("Buy Ziomonds", column.transform);
			column.AddComponent<UIListItemContainer>();
			return column;
		});
		return zollars;
	}

	/// A store list item: the container with its overlays and the list button with price, shadow and unavailable labels.
	public static GameObject StoreItem()
	{
		return EngineHost.BuildPrefab(() =>
		{
			GameObject item = new GameObject("storeItem");
			UIListButton button = Button<UIListButton>("button", item.transform, "textShadow", "unavailable_text");
			Sprite("background", button.transform);
			StoreScrollListItem look = item.AddComponent<StoreScrollListItem>();
			look.m_selectedOverlay = Ui.Go("selected", item.transform);
			look.m_lockedOverlay = Ui.Go("locked", item.transform);
			look.m_newItemOverlay = Ui.Go("new", item.transform);
			look.m_purchasedOverlay = Ui.Go("purchased", item.transform);
			look.m_currencyIcon = CurrencyIcon("currencyIcon", button.transform).gameObject;
			item.AddComponent<UIListItemContainer>();
			return item;
		});
	}

	/// The unit info panel beside a store or inventory list.
	public static UIUnitInfoController UnitInfo(Transform parent)
	{
		UIUnitInfoController info = Ui.Add<UIUnitInfoController>("unitInfo", parent);
		info.m_nameText = Ui.Label("name", info.transform);
		info.m_descriptionText = Ui.Label("desc", info.transform);
		info.m_icon = Ui.Add<SimpleSprite>("unit_icon", Ui.Go("unit_frame", info.transform).transform);
		info.m_humanHealthBar = info.m_humanRangeBar = info.m_humanDamageBar = info.m_humanRateOfFireBar = Ui.Add<UIProgressBar>("bar", info.transform);
		info.m_vehicleHealthBar = info.m_vehicleBlastBar = info.m_humanHealthBar;
		info.m_vehicleSizeText = Ui.Label("size", info.transform);
		return info;
	}

	/// A unit store panel (fighting units, vehicles or MP attacks) with its list, info panel and buy buttons.
	public static StoreUnitsManager UnitsStore(StoreUnitsManager.eUnitType type)
	{
		GameObject go = Ui.Go("UnitsStore");
		StoreUnitsManager store = go.AddComponent<StoreUnitsManager>();
		store.m_unitType = type;
		store.m_unavailableText = new LocalizedString("Unlock at Level {0}");
		store.m_freeText = new LocalizedString("Free");
		store.m_unitsList = store.m_attacksList = Ui.Add<UIScrollList>("list", go.transform);
		store.m_unitInfoController = UnitInfo(go.transform);
		store.m_buyButton = Button<UIButton>("buy", go.transform);
		store.m_unlocknbuyButton = Button<UIButton>("unlockNBuy", go.transform);
		store.m_notifyBought = Ui.Go("bought", go.transform);
		store.m_consumableNumPopup = EngineHost.BuildPrefab(() => new GameObject("num")).AddComponent<SpriteText>().gameObject;
		store.m_unitItemPrefab = StoreItem();
		store.m_HUDIconPrefab = store.m_HUDIconAttackPrefab = store.m_SpecialPurchaseIconPrefab = HudIcon();
		return store;
	}

	/// An inventory list item: the container with its state overlays (the locked one with its text) and the list button.
	public static GameObject InventoryItem()
	{
		return EngineHost.BuildPrefab(() =>
		{
			GameObject item = new GameObject("invItem");
			Button<UIListButton>("button", item.transform);
			InventoryScrollListItem look = item.AddComponent<InventoryScrollListItem>();
			look.m_selectedOverlay = Ui.Go("selected", item.transform);
			look.m_lockedOverlay = Ui.Go("locked", item.transform);
			Ui.Label("lockedText", look.m_lockedOverlay.transform);
			look.m_inInventoryOverlay = Ui.Go("inInventory", item.transform);
			look.m_notPurchasedOverlay = Ui.Go("notPurchased", item.transform);
			item.AddComponent<UIListItemContainer>();
			return item;
		});
	}

	/// An inventory panel (the loadout before a mission, or the upgrade roster) with its unit and attack lists, the six
	/// loadout slots with their confirm button, and the add button.
	public static T Inventory<T>(InventoryManager.SaveSlot slot) where T : InventoryManager
	{
		GameObject go = Ui.Go("Inventory");
		T inventory = go.AddComponent<T>();
		inventory.m_saveSlot = slot;
		inventory.m_unitsList = Ui.Add<UIScrollList>("units", go.transform);
		inventory.m_attacksList = Ui.Add<UIScrollList>("attacks", go.transform);
		inventory.m_unitInfoController = UnitInfo(go.transform);
		inventory.m_addButton = Button<UIButton>("add", go.transform);
		inventory.m_unitItemPrefab = InventoryItem();
		inventory.m_HUDIconPrefab = inventory.m_HUDIconAttackPrefab = HudIcon();
		inventory.m_iconDropItemPrefab = EngineHost.BuildPrefab(() => Button<UIListButton>("dropped", null).gameObject);
		UIInventoryIconDrop drop = Ui.Add<UIInventoryIconDrop>("slots", go.transform);
		drop.m_unitSlots = new Transform[InventoryManager.INVENTORY_SLOTS];
		for (int i = 0; i < drop.m_unitSlots.Length; i++) drop.m_unitSlots[i] = Ui.Go("slot" + i, drop.transform).transform;
		drop.m_disableButtonWhenNoUnits = Button<UIButton>("go", go.transform);
		drop.m_disableButtonWhenNoUnits.m_clickResponder = drop;
		drop.m_inventoryManager = inventory;
		inventory.m_inventoryIconDrop = drop;
		return inventory;
	}

	/// The threat panel that introduces a new enemy type with the defence to buy against it.
	public static InfectedThreatPanelManager ThreatPanel(Transform parent)
	{
		GameObject go = Ui.Go("ThreatPanel", parent);
		Ui.Panels(go, 0, "threat");
		InfectedThreatPanelManager threat = go.AddComponent<InfectedThreatPanelManager>();
		threat.m_infectecdNameText = Ui.Label("name", go.transform);
		threat.m_infectedDescText = Ui.Label("desc", go.transform);
		threat.m_infectedIconSprite = Ui.Add<SimpleSprite>("icon", go.transform);
		threat.m_humanBuyButton = Button<UIButton>("buy", go.transform);
		threat.m_humanUnlockNBuyButton = Button<UIButton>("unlockNBuy", go.transform);
		threat.m_currencyIcon = CurrencyIcon("currency", go.transform);
		threat.m_humanCostText = Ui.Label("cost", go.transform);
		threat.m_humanUnlockCostText = Ui.Label("unlockCost", go.transform);
		threat.m_unitInfoController = UnitInfo(go.transform);
		threat.m_buyAreaCanPurchase = Ui.Go("canBuy", go.transform);
		threat.m_buyAreaDidPurchase = Ui.Go("bought", go.transform);
		threat.m_buyAreaLocked = Ui.Go("locked", go.transform);
		threat.m_defSaleSticker = Ui.Go("sale", go.transform);
		return threat;
	}

	/// A customisation store panel for one category, with the item applier and the zombie that wears the items.
	public static StoreCustomizationManager Customisation(MktItemCatalogue.eCategory category)
	{
		GameObject go = Ui.Go("Customisation");
		MktZombie zombie = Ui.Add<MktZombie>("zombie", go.transform);
		MktItemApply applier = Ui.Add<MktItemApply>("applier", go.transform);
		applier.m_mktZombie = zombie;
		applier.m_itemName = Ui.Label("name", applier.transform);
		applier.m_itemDesc = Ui.Label("desc", applier.transform);
		string[] methods = { "OnApplyButton", "OnBuyButton", "OnUnlockNBuy" };
		UIButton[] buttons = new UIButton[3];
		for (int i = 0; i < 3; i++)
		{
			buttons[i] = Button<UIButton>(methods[i], applier.transform);
			buttons[i].scriptWithMethodToInvoke = applier;
			buttons[i].methodToInvoke = methods[i];
		}
		applier.m_applyButton = buttons[0];
		applier.m_buyButton = buttons[1];
		applier.m_unlockNBuyButton = buttons[2];
		StoreCustomizationManager store = go.AddComponent<StoreCustomizationManager>();
		store.m_category = category;
		store.m_itemApplier = applier;
		store.m_scrollList = Ui.Add<UIScrollList>("list", go.transform);
		store.m_itemPrefab = StoreItem();
		store.m_unavailableText = new LocalizedString("Unlock at Level {0}");
		store.m_hackyBuyAllButton = EngineHost.BuildPrefab(() =>
		{
			GameObject item = new GameObject("buyAll");
			Button<UIButton>("button", item.transform).methodToInvoke = "OnBuyAll";
			item.AddComponent<UIListItemContainer>();
			return item;
		});
		return store;
	}

	/// A customisation item as the inspector leaves it.
	public static MktItemCatalogue.ItemDefinition Item(MktItemCatalogue.eCategory category, string name, int level, int zollars, int ziomonds, int unlockNBuy = 0)
	{
		MktItemCatalogue.ItemDefinition item = new MktItemCatalogue.ItemDefinition();
		item.cat = category;
		item.internalName = item.itemLogicName = name;
		item.itemName = new LocalizedString(name);
		item.desc = new LocalizedString();
		item.unlockedByGoal = item.requiredBodyName = string.Empty;
		item.minPlayerLevel = level;
		item.price = zollars;
		item.specialPrice = ziomonds;
		item.unlockNBuyPrice = unlockNBuy;
		return item;
	}

	/// An item offer: name, old and new price (with the strike-through for each width), saving, buy buttons and icon.
	public static UIBuyItem BuyItem(Transform parent)
	{
		UIBuyItem item = Ui.Add<UIBuyItem>("buyItem", parent);
		item.m_itemNameSpriteText = Ui.Label("name", item.transform);
		item.m_itemOldCostSpriteText = Ui.Label("oldCost", item.transform);
		item.m_itemNewCostSpriteText = Ui.Label("newCost", item.transform);
		item.m_oldCostStrikethroughText1 = Ui.Go("strike1", item.transform);
		item.m_oldCostStrikethroughText2 = Ui.Go("strike2", item.transform);
		item.m_oldCostStrikethroughText3 = Ui.Go("strike3", item.transform);
		item.m_saveSpriteText = Ui.Label("save", item.transform);
		item.m_buyButton = Button<UIButton>("buy", item.transform);
		item.m_unlockNBuyButton = Button<UIButton>("unlockNBuy", item.transform);
		item.m_currencyIcon = CurrencyIcon("currency", item.transform);
		item.m_iconSprite = Sprite("icon", item.transform);
		return item;
	}

	/// The sale panel that offers one of the backend's sales when the offers come in.
	public static ItemSalePanel SalePanel()
	{
		GameObject go = Ui.Go("ItemSalePanel");
		ItemSalePanel sale = go.AddComponent<ItemSalePanel>();
		sale.m_panelMgr = Ui.Panels(go, 0, "sale");
		Transform panel = Ui.Panel(sale.m_panelMgr, "sale").transform;
		sale.m_titleText = Ui.Label("title", panel);
		sale.m_oldAmountText = Ui.Label("old", panel);
		sale.m_newAmountText = Ui.Label("new", panel);
		sale.m_salePercText = Ui.Label("percent", panel);
		sale.m_buyItem = BuyItem(panel);
		return sale;
	}

	/// The upgrade panel's prefab in Resources: the upgrade and completion panels, the three attribute buttons with their
	/// bars, and the upgrade-now button that calls OnUpgradeNow.
	public static void UpgradePanel()
	{
		Resources.Register("UpgradePanelManager", EngineHost.BuildPrefab(() =>
		{
			GameObject go = new GameObject("UpgradePanelManager");
			Ui.Panels(go, 0, "Upgrade", "Complete");
			UpgradePanelManager panel = go.AddComponent<UpgradePanelManager>();
			panel.m_currentlyUpgradingLabel = Ui.Label("upgrading", go.transform);
			panel.m_missionsLeftLabel = Ui.Label("missionsLeft", go.transform);
			panel.m_lastUpgradeAttributeLabel = Ui.Label("lastAttribute", go.transform);
			panel.m_upgradeNowButton = Button<UIButton>("upgradeNow", go.transform);
			panel.m_upgradeNowButton.scriptWithMethodToInvoke = panel;
			panel.m_upgradeNowButton.methodToInvoke = "OnUpgradeNow";
			panel.m_upgradeButtons = new UIButton[3];
			panel.m_progressBars = new UIProgressBar[3];
			for (int i = 0; i < 3; i++)
			{
				panel.m_upgradeButtons[i] = Button<UIButton>("upgrade" + i, go.transform);
				panel.m_progressBars[i] = Ui.Add<UIProgressBar>("progress" + i, go.transform);
			}
			panel.m_infectedIconSprite = Ui.Add<SimpleSprite>("icon", go.transform);
			panel.m_finishedIconSprite = Ui.Add<SimpleSprite>("finishedIcon", go.transform);
			return go;
		}));
	}

	/// The game config's prefab in Resources with its CSV tables (name, tab-separated text).
	public static void Config(params string[] tables)
	{
		Resources.Register("GameConfig", EngineHost.BuildPrefab(() =>
		{
			GameConfig config = new GameObject("GameConfig").AddComponent<GameConfig>();
			config.m_configs = new TextAsset[tables.Length / 2];
			for (int i = 0; i < config.m_configs.Length; i++)
			{
				config.m_configs[i] = new TextAsset(tables[2 * i + 1]);
				config.m_configs[i].name = tables[2 * i];
			}
			return config.gameObject;
		}));
	}
}
