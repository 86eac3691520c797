// What the store's scenes and prefabs would hold, built for the tests: the catalogue of units and attacks (a Resources
// prefab), the icon prefabs, the currency panels with the buy confirmation, and a unit store panel with its list.
using UnityEngine;

public static class StoreScene
{
	public static GameObject Go(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	public static T Add<T>(string name, Transform parent = null) where T : Component
	{
		return Go(name, parent).AddComponent<T>();
	}

	/// A text label as the library makes it: the text on a mesh renderer.
	public static SpriteText Label(string name, Transform parent)
	{
		SpriteText text = Add<SpriteText>(name, parent);
		text.gameObject.AddComponent<MeshRenderer>();
		return text;
	}

	/// A sprite drawn with its material, as the game sets textures on it.
	public static SimpleSprite Sprite(string name, Transform parent)
	{
		SimpleSprite sprite = Add<SimpleSprite>(name, parent);
		sprite.gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
		return sprite;
	}

	/// A button with its label child, as the library's buttons are laid out.
	public static T Button<T>(string name, Transform parent, params string[] labels) where T : UIButton
	{
		T button = Add<T>(name, parent);
		button.spriteText = Label("text", button.transform);
		foreach (string label in labels) Label(label, button.transform);
		return button;
	}

	public static UICurrencyIcon CurrencyIcon(string name, Transform parent)
	{
		GameObject go = Go(name, parent);
		UICurrencyIcon icon = go.AddComponent<UICurrencyIcon>();
		icon.m_sprite = go.AddComponent<PackedSprite>();
		return icon;
	}

	/// A panel manager on the object with one panel per name, indexed in order.
	public static UIPanelManager Panels(GameObject owner, params string[] names)
	{
		UIPanelManager manager = owner.AddComponent<UIPanelManager>();
		for (int i = 0; i < names.Length; i++) Add<UIPanel>(names[i], owner.transform).index = i;
		return manager;
	}

	public static Transform Panel(UIPanelManager manager, string name)
	{
		return manager.transform.Find(name);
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

	/// The catalogue prefab in Resources, where SingletonResource finds it; returns the live instance.
	public static InfectedObjectCatalogue Catalogue(InfectedObjectCatalogue.UnitInfo[] units, params InfectedObjectCatalogue.MPAttackInfo[] attacks)
	{
		GameObject prefab = EngineHost.BuildPrefab(() => new GameObject("InfectedObjectCatalogue"));
		InfectedObjectCatalogue catalogue = prefab.AddComponent<InfectedObjectCatalogue>();
		catalogue.m_units = units;
		catalogue.m_mpAttacks = attacks;
		Resources.Register("InfectedObjectCatalogue", prefab);
		Resources.Register("IconManager", IconManagerPrefab());
		return InfectedObjectCatalogue.Instance;
	}

	/// A HUD icon: the sprite with its droppable-icon script and count label.
	public static GameObject HudIcon()
	{
		return EngineHost.BuildPrefab(() =>
		{
			GameObject icon = new GameObject("HUDIcon");
			icon.AddComponent<PackedSprite>();
			icon.AddComponent<UIHudDroppableIcon>().m_consumableCountLabel = Label("count", icon.transform);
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
		Add<PackedSprite>("currencyIcon", button.transform);
		return button;
	}

	/// The currency manager with its panels (packs, targeted offer, processing) and the buy confirmation it hands out.
	public static UIZollarManager Zollars()
	{
		GameObject confirmGo = Go("BuyConfirm");
		confirmGo.AddComponent<AudioSource>();
		Panels(confirmGo, "BuyConfirmPanel");
		BuyConfirmManager confirm = confirmGo.AddComponent<BuyConfirmManager>();
		confirm.m_buyConfirmCostText = Label("cost", confirmGo.transform);
		confirm.m_buyConfirmItemText = Label("item", confirmGo.transform);
		confirm.m_currencyIcon = CurrencyIcon("currency", confirmGo.transform);
		confirm.m_buyButton = Button<UIButton>("buy", confirmGo.transform);
		confirm.m_cancelButton = Button<UIButton>("cancel", confirmGo.transform);

		GameObject go = Go("ZollarManager");
		UIPanelManager panels = Panels(go, "ZollarsPanel", "CurrencyOffer", "ProcessingPanel");
		Transform offer = Panel(panels, "CurrencyOffer");
		foreach (string label in new[] { "data_title", "data_currencyAmt1", "data_currencyAmt2", "data_itemName" })
			Label(label, offer);
		CurrencyIcon("data_currencyIcon1", offer);
		CurrencyIcon("data_currencyIcon2", offer);
		Button<UIButton>("BuyButton", offer);
		PackButton("data_IAPButton", offer);

		UIZollarManager zollars = go.AddComponent<UIZollarManager>();
		zollars.m_buyConfirmManager = confirm;
		zollars.m_scrollList = Add<UIScrollList>("packs", Panel(panels, "ZollarsPanel"));
		zollars.m_watchVideoButton = Go("watchVideo", go.transform);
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
			look.m_selectedOverlay = Go("selected", item.transform);
			look.m_lockedOverlay = Go("locked", item.transform);
			look.m_newItemOverlay = Go("new", item.transform);
			look.m_purchasedOverlay = Go("purchased", item.transform);
			look.m_currencyIcon = CurrencyIcon("currencyIcon", button.transform).gameObject;
			item.AddComponent<UIListItemContainer>();
			return item;
		});
	}

	/// The unit info panel beside a store or inventory list.
	public static UIUnitInfoController UnitInfo(Transform parent)
	{
		UIUnitInfoController info = Add<UIUnitInfoController>("unitInfo", parent);
		info.m_nameText = Label("name", info.transform);
		info.m_descriptionText = Label("desc", info.transform);
		info.m_icon = Add<SimpleSprite>("unit_icon", Go("unit_frame", info.transform).transform);
		info.m_humanHealthBar = info.m_humanRangeBar = info.m_humanDamageBar = info.m_humanRateOfFireBar = Add<UIProgressBar>("bar", info.transform);
		info.m_vehicleHealthBar = info.m_vehicleBlastBar = info.m_humanHealthBar;
		info.m_vehicleSizeText = Label("size", info.transform);
		return info;
	}

	/// A unit store panel (fighting units, vehicles or MP attacks) with its list, info panel and buy buttons.
	public static StoreUnitsManager UnitsStore(StoreUnitsManager.eUnitType type)
	{
		GameObject go = Go("UnitsStore");
		StoreUnitsManager store = go.AddComponent<StoreUnitsManager>();
		store.m_unitType = type;
		store.m_unavailableText = new LocalizedString("Unlock at Level {0}");
		store.m_freeText = new LocalizedString("Free");
		store.m_unitsList = store.m_attacksList = Add<UIScrollList>("list", go.transform);
		store.m_unitInfoController = UnitInfo(go.transform);
		store.m_buyButton = Button<UIButton>("buy", go.transform);
		store.m_unlocknbuyButton = Button<UIButton>("unlockNBuy", go.transform);
		store.m_notifyBought = Go("bought", go.transform);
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
			look.m_selectedOverlay = Go("selected", item.transform);
			look.m_lockedOverlay = Go("locked", item.transform);
			Label("lockedText", look.m_lockedOverlay.transform);
			look.m_inInventoryOverlay = Go("inInventory", item.transform);
			look.m_notPurchasedOverlay = Go("notPurchased", item.transform);
			item.AddComponent<UIListItemContainer>();
			return item;
		});
	}

	/// An inventory panel (the loadout before a mission, or the upgrade roster) with its unit and attack lists, the six
	/// loadout slots with their confirm button, and the add button.
	public static T Inventory<T>(InventoryManager.SaveSlot slot) where T : InventoryManager
	{
		GameObject go = Go("Inventory");
		T inventory = go.AddComponent<T>();
		inventory.m_saveSlot = slot;
		inventory.m_unitsList = Add<UIScrollList>("units", go.transform);
		inventory.m_attacksList = Add<UIScrollList>("attacks", go.transform);
		inventory.m_unitInfoController = UnitInfo(go.transform);
		inventory.m_addButton = Button<UIButton>("add", go.transform);
		inventory.m_unitItemPrefab = InventoryItem();
		inventory.m_HUDIconPrefab = inventory.m_HUDIconAttackPrefab = HudIcon();
		inventory.m_iconDropItemPrefab = EngineHost.BuildPrefab(() => Button<UIListButton>("dropped", null).gameObject);
		UIInventoryIconDrop drop = Add<UIInventoryIconDrop>("slots", go.transform);
		drop.m_unitSlots = new Transform[InventoryManager.INVENTORY_SLOTS];
		for (int i = 0; i < drop.m_unitSlots.Length; i++) drop.m_unitSlots[i] = Go("slot" + i, drop.transform).transform;
		drop.m_disableButtonWhenNoUnits = Button<UIButton>("go", go.transform);
		drop.m_disableButtonWhenNoUnits.m_clickResponder = drop;
		drop.m_inventoryManager = inventory;
		inventory.m_inventoryIconDrop = drop;
		return inventory;
	}

	/// The threat panel that introduces a new enemy type with the defence to buy against it.
	public static InfectedThreatPanelManager ThreatPanel(Transform parent)
	{
		GameObject go = Go("ThreatPanel", parent);
		Panels(go, "threat");
		InfectedThreatPanelManager threat = go.AddComponent<InfectedThreatPanelManager>();
		threat.m_infectecdNameText = Label("name", go.transform);
		threat.m_infectedDescText = Label("desc", go.transform);
		threat.m_infectedIconSprite = Add<SimpleSprite>("icon", go.transform);
		threat.m_humanBuyButton = Button<UIButton>("buy", go.transform);
		threat.m_humanUnlockNBuyButton = Button<UIButton>("unlockNBuy", go.transform);
		threat.m_currencyIcon = CurrencyIcon("currency", go.transform);
		threat.m_humanCostText = Label("cost", go.transform);
		threat.m_humanUnlockCostText = Label("unlockCost", go.transform);
		threat.m_unitInfoController = UnitInfo(go.transform);
		threat.m_buyAreaCanPurchase = Go("canBuy", go.transform);
		threat.m_buyAreaDidPurchase = Go("bought", go.transform);
		threat.m_buyAreaLocked = Go("locked", go.transform);
		threat.m_defSaleSticker = Go("sale", go.transform);
		return threat;
	}

	/// A customisation store panel for one category, with the item applier and the zombie that wears the items.
	public static StoreCustomizationManager Customisation(MktItemCatalogue.eCategory category)
	{
		GameObject go = Go("Customisation");
		MktZombie zombie = Add<MktZombie>("zombie", go.transform);
		MktItemApply applier = Add<MktItemApply>("applier", go.transform);
		applier.m_mktZombie = zombie;
		applier.m_itemName = Label("name", applier.transform);
		applier.m_itemDesc = Label("desc", applier.transform);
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
		store.m_scrollList = Add<UIScrollList>("list", go.transform);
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
		UIBuyItem item = Add<UIBuyItem>("buyItem", parent);
		item.m_itemNameSpriteText = Label("name", item.transform);
		item.m_itemOldCostSpriteText = Label("oldCost", item.transform);
		item.m_itemNewCostSpriteText = Label("newCost", item.transform);
		item.m_oldCostStrikethroughText1 = Go("strike1", item.transform);
		item.m_oldCostStrikethroughText2 = Go("strike2", item.transform);
		item.m_oldCostStrikethroughText3 = Go("strike3", item.transform);
		item.m_saveSpriteText = Label("save", item.transform);
		item.m_buyButton = Button<UIButton>("buy", item.transform);
		item.m_unlockNBuyButton = Button<UIButton>("unlockNBuy", item.transform);
		item.m_currencyIcon = CurrencyIcon("currency", item.transform);
		item.m_iconSprite = Sprite("icon", item.transform);
		return item;
	}

	/// The sale panel that offers one of the backend's sales when the offers come in.
	public static ItemSalePanel SalePanel()
	{
		GameObject go = Go("ItemSalePanel");
		ItemSalePanel sale = go.AddComponent<ItemSalePanel>();
		sale.m_panelMgr = Panels(go, "sale");
		Transform panel = Panel(sale.m_panelMgr, "sale");
		sale.m_titleText = Label("title", panel);
		sale.m_oldAmountText = Label("old", panel);
		sale.m_newAmountText = Label("new", panel);
		sale.m_salePercText = Label("percent", panel);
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
			Panels(go, "Upgrade", "Complete");
			UpgradePanelManager panel = go.AddComponent<UpgradePanelManager>();
			panel.m_currentlyUpgradingLabel = Label("upgrading", go.transform);
			panel.m_missionsLeftLabel = Label("missionsLeft", go.transform);
			panel.m_lastUpgradeAttributeLabel = Label("lastAttribute", go.transform);
			panel.m_upgradeNowButton = Button<UIButton>("upgradeNow", go.transform);
			panel.m_upgradeNowButton.scriptWithMethodToInvoke = panel;
			panel.m_upgradeNowButton.methodToInvoke = "OnUpgradeNow";
			panel.m_upgradeButtons = new UIButton[3];
			panel.m_progressBars = new UIProgressBar[3];
			for (int i = 0; i < 3; i++)
			{
				panel.m_upgradeButtons[i] = Button<UIButton>("upgrade" + i, go.transform);
				panel.m_progressBars[i] = Add<UIProgressBar>("progress" + i, go.transform);
			}
			panel.m_infectedIconSprite = Add<SimpleSprite>("icon", go.transform);
			panel.m_finishedIconSprite = Add<SimpleSprite>("finishedIcon", go.transform);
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

	public static void Tap(IUIObject control)
	{
		control.OnInput(new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP });
	}
}
