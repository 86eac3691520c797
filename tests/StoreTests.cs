// The store and economy (J13 to J20): buying, unlocking, upgrades, loadouts, customisation, currency packs, offers and
// DLC, through the game's store classes with the panels built as the scenes hold them; then the rules they rest on.
using System.Collections.Generic;
using System.Net;
using System.Text.Json.Nodes;
using System.Reflection;
using UnityEngine;
using Xunit;
using Cat = InfectedObjectCatalogue;

public class StoreTests : GameTest
{
	public StoreTests()
	{
		Backend.BackendServer server = TestBackend.Server;
		EtceteraAndroid.Alerts.Clear();
		GoalsManager.Instance.LoadData();      // static counters and offer times: back to this test's empty profile
		BuyConfirmManager.m_bNewItemDiscounted = false;
		typeof(ItemSalePanel).GetField("ms_lastOfferedMap", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Dictionary<string, System.DateTime>());
		typeof(ItemSalePanel).GetField("ms_lastOfferIdx", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0);
		StoreScene.Config("Missions", "Mission\tNew Zombies\tEndless Zombies\r\nbronx1\tZombie, Spewer\tGiant");
	}

	public override void Dispose()
	{
		UISinglePlayerMission.SetCurrentMission(null);                  // the current mission is a static setting
		DistrictInfo.SetCurrentDistrict(null);
		base.Dispose();
	}

	static UIListButton ListButton(UIScrollList list, string itemName)
	{
		for (int i = 0; i < list.Count; i++)
		{
			UIListButton button = list.GetItem(i).gameObject.GetComponentInChildren<UIListButton>();
			if (((MonoBehaviour)button.Data).name == itemName) return button;
		}
		return null;
	}

	/// An entry added to a list of the backend's data until the game has read it.
	static void WhileServed(string list, System.Func<bool> read, params JsonObject[] entries)
	{
		JsonArray data = (JsonArray)TestBackend.Server.State.Data[list];
		lock (data) foreach (JsonObject e in entries) data.Add(e);
		try { RunUntil(read); }
		finally { lock (data) foreach (JsonObject e in entries) data.Remove(e); }
	}

	static JsonObject Offer(string id, int zollars, int ziomonds, int unlock)
	{
		return new JsonObject { ["id"] = id, ["zollars"] = zollars, ["specials"] = ziomonds, ["unlockcost"] = unlock };
	}

	static EvvolorNode Extra { get { return PlayerUser.Instance.PlayerData["extra"]; } }
	static int Zollars { get { return PlayerUser.Instance.PlayerData["zollars"].AsInt(); } }
	static int Ziomonds { get { return PlayerUser.Instance.PlayerData["specials"].AsInt(); } }

	[Fact]
	public void StoreBuysUnitsBlockadesAndAttacksAndSendsTheShortToTheZollarShop()
	{
		HumanBase gunner = StoreScene.Unit<HumanBase>("Gunner"), sniper = StoreScene.Unit<HumanBase>("Sniper");
		HumanBase tank = StoreScene.Unit<HumanBase>("Tank");
		HumanBlockade bus = StoreScene.Unit<HumanBlockade>("Bus");
		MPAttackDef rage = StoreScene.Unit<MPAttackDef_Rage>("Rage");
		StoreScene.Catalogue(new[] {
				StoreScene.Unit(gunner, 1, 300, 0), StoreScene.Unit(sniper, 1, 0, 10), StoreScene.Unit(tank, 9, 500, 0, 15),
				StoreScene.Unit(bus, 1, 200, 0, 0, 2) },
			StoreScene.Info(new Cat.MPAttackInfo(rage), 1, 0, 5, 0, 3));
		UIZollarManager shop = StoreScene.Zollars();
		StoreUnitsManager humans = StoreScene.UnitsStore(StoreUnitsManager.eUnitType.HUMAN);
		StoreUnitsManager vehicles = StoreScene.UnitsStore(StoreUnitsManager.eUnitType.BLOCKADE);
		StoreUnitsManager attacks = StoreScene.UnitsStore(StoreUnitsManager.eUnitType.MPATTACK);
		PlayerUser.Instance.SetCurrency(1000, 40);
		RunUntil(() => shop.m_scrollList.Count > 0);   // the packs are in

		System.Action<StoreUnitsManager, string, UIButton> buy = (store, item, button) =>
		{
			store.gameObject.SendMessage("OnPanelEnable");     // as the panel's FSM does when it comes in
			Frames(2);
			Ui.Tap(ListButton(store.m_unitsList, item));
			Ui.Tap(button == null ? store.m_buyButton : store.m_unlocknbuyButton);
			Frames(3);
		};
		buy(humans, "Gunner", null);
		Assert.Equal(700, Zollars);
		Assert.Equal(1, Extra["_btUnit_Gunner"].AsInt());
		Assert.True(humans.m_notifyBought.active && !humans.m_buyButton.gameObject.active);
		Assert.Equal("Unlock at Level 9", ListButton(humans.m_unitsList, "Tank").transform.Find("unavailable_text").GetComponent<SpriteText>().Text);
		buy(humans, "Sniper", null);
		Assert.Equal(30, Ziomonds);
		buy(humans, "Tank", humans.m_unlocknbuyButton);          // level 9 unit at level 1: unlock and buy for ziomonds
		Assert.Equal(15, Ziomonds);
		Assert.True(Cat.Instance.GetUnitInfo(tank).IsAvailable());
		buy(vehicles, "Bus", null);
		Assert.Equal(500, Zollars);
		Assert.Equal(2, Extra["_consCnt_Bus"].AsInt());
		buy(attacks, "Rage", null);
		Assert.Equal(10, Ziomonds);
		Assert.Equal(3, Extra["_consCnt_Rage"].AsInt());

		PlayerUser.Instance.SetCurrency(500, 2);               // 3 ziomonds short: the targeted offer comes in
		buy(attacks, "Rage", null);
		Assert.Equal(3, Extra["_consCnt_Rage"].AsInt());
		Assert.Equal("CurrencyOffer", shop.GetComponent<UIPanelManager>().CurrentPanel.name);
		Transform offer = shop.transform.Find("CurrencyOffer");
		Assert.Equal("Not enough ziomonds!", offer.Find("data_title").GetComponent<SpriteText>().Text);
		Assert.Equal("5", offer.Find("data_currencyAmt2").GetComponent<SpriteText>().Text);
		Assert.Equal("Handful of Ziomonds", offer.Find("data_IAPButton").GetComponent<UIButton>().Text);
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void UnitsUnlockByLevelMissionAndGoalAreMaskedByBetterOnesAndTheUnlockAllPurchaseForcesTheRest()
	{
		string[] names = { "Medic", "Heavy", "Scout", "Hero", "Rookie", "Veteran", "Elite", "Tank" };
		Cat.UnitInfo[] u = new Cat.UnitInfo[names.Length + 1];
		for (int i = 0; i < names.Length; i++) u[i] = StoreScene.Unit(StoreScene.Unit<HumanBase>(names[i]), i < 4 ? 0 : 1, 0, 0);
		u[0].unlockedAtLevel = 3;
		u[1].unlockedByMission = u[2].unlockedByMission = "Mission2";
		u[2].unlockedByGoal = "_Gravedigger";
		u[3].unlockedByGoal = "_Headshot";
		u[4].maskedByUnit = u[5].unit;
		u[5].maskedByUnit = u[6].unit;
		u[6].unlockedAtLevel = 2;
		StoreScene.Info(u[7], 10, 500, 0, 20);
		u[8] = StoreScene.Unit(StoreScene.Unit<HumanSpecialPurchases>("UnlockAll").gameObject.AddComponent<HumanBase>(), 1, 0, 50);
		u[8].specialPurchaseHack = "UnlockAllAttackers";
		u = StoreScene.Catalogue(u).m_units;

		Assert.False(u[0].IsUnlocked() || u[1].IsUnlocked() || u[2].IsUnlocked() || u[3].IsUnlocked() || u[5].IsMasked());
		Assert.False(u[0].TryUnlock(1, 2, "", null));                 // level 2 is not yet the medic's
		Assert.True(u[0].TryUnlock(2, 3, "", null) && u[0].IsUnlocked() && u[0].IsRecentlyUnlocked);
		Assert.False(u[0].TryUnlock(3, 4, "", null));                 // once available it is not unlocked again
		Assert.False(u[1].TryUnlock(1, 1, "Mission1", null));
		Assert.True(u[1].TryUnlock(1, 1, "Mission2", null) && u[1].IsUnlocked());
		Assert.False(u[2].TryUnlock(1, 1, "Mission1", new[] { "_TombRaider" }));
		Assert.True(u[2].TryUnlock(1, 1, "Mission1", new[] { "_Gravedigger" }));
		GoalsManager.Headshot.Add(1);
		Assert.True(u[3].IsUnlocked());
		Assert.True(u[4].IsMasked() && !u[5].IsMasked());             // the veteran hides the rookie
		PlayerUser.Instance.PlayerData["level"].SetValue(2);        // the elite comes in and hides both
		Assert.True(u[5].IsMasked() && u[4].IsMaskedBy(u[6].unit) && !u[6].IsMasked());

		StoreScene.Zollars();
		StoreUnitsManager humans = StoreScene.UnitsStore(StoreUnitsManager.eUnitType.HUMAN);
		PlayerUser.Instance.SetCurrency(0, 50);
		humans.gameObject.SendMessage("OnPanelEnable");
		Frames(2);
		Ui.Tap(ListButton(humans.m_unitsList, "UnlockAll"));
		Ui.Tap(humans.m_buyButton);
		Frames(3);
		Assert.Equal(0, Ziomonds);
		Assert.True(u[7].IsUnlocked() && u[7].HasPurchased());         // level 10 tank bought with the rest
		Assert.Null(ListButton(humans.m_unitsList, "UnlockAll"));      // a special purchase leaves the list once bought
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void UpgradeStartsCompletesAfterItsMissionsAndIsForcedForZiomonds()
	{
		HumanBase gunner = StoreScene.Unit<HumanBase>("Gunner");
		gunner.m_unitName = new LocalizedString("Gunner");
		Cat.UnitInfo info = StoreScene.Unit(gunner, 1, 0, 0);
		info.upgradeNumMissions = 2;
		info.upgradeAccelZiomonds = 4;
		info.upgradeCostMultPerLevel = 2f;
		Cat catalogue = StoreScene.Catalogue(new[] { info });
		catalogue.m_maxUpgrades = 3;
		info = catalogue.m_units[0];
		StoreScene.UpgradePanel();
		StoreScene.Zollars();
		UpgradeInventoryMgr roster = StoreScene.Inventory<UpgradeInventoryMgr>(InventoryManager.SaveSlot.Singleplayer);
		PlayerUser.Instance.SetCurrency(0, 20);
		EngineHost.Run(0.6f);                                         // the roster fills its lists after half a second

		Ui.Tap(ListButton(roster.m_unitsList, "Gunner"));
		UpgradePanelManager panel = UpgradePanelManager.Instance;
		Ui.Tap(panel.m_upgradeButtons[(int)Cat.UnitInfo.eUpgradeAttributes.Damage]);
		Assert.Equal("Gunner, Damage", panel.m_currentlyUpgradingLabel.Text);
		Assert.Equal("2", panel.m_missionsLeftLabel.Text);
		Assert.Equal("8", panel.m_upgradeNowButton.Text);
		Assert.Null(catalogue.UpdateUpgrading());                     // the end of a mission, as the results screen does
		HumanBase done = catalogue.UpdateUpgrading();
		panel.BringInUpgradeComplete(done);
		Assert.Equal(gunner, done);
		Assert.Equal("Damage", panel.m_lastUpgradeAttributeLabel.Text);
		Assert.Equal(1, info.GetUpgradedLevel(Cat.UnitInfo.eUpgradeAttributes.Damage));

		panel.OnCompleteOK();
		Ui.Tap(panel.m_upgradeButtons[(int)Cat.UnitInfo.eUpgradeAttributes.Damage]);
		Assert.Equal("4", panel.m_missionsLeftLabel.Text);            // each level takes twice the missions
		Ui.Tap(panel.m_upgradeNowButton);
		Assert.Equal(4, Ziomonds);                                    // 4 x 2^2 ziomonds to finish now
		Assert.Equal(2, info.GetUpgradedLevel(Cat.UnitInfo.eUpgradeAttributes.Damage));
		Assert.Equal("nothing", panel.m_currentlyUpgradingLabel.Text);
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void NewThreatIsShownThenALoadoutOfSixIsSavedPerModeAndLoadedForTheLevel()
	{
		string[] names = { "Gunner", "Sniper", "Medic", "Heavy", "Rifle", "Flamer", "Rocket" };
		List<Cat.UnitInfo> infos = new List<Cat.UnitInfo>();
		foreach (string name in names) infos.Add(StoreScene.Unit(StoreScene.Unit<HumanBase>(name), 1, 0, 0));
		HumanBase shotgun = StoreScene.Unit<HumanBase>("Shotgun");
		infos.Add(StoreScene.Unit(shotgun, 1, 300, 0));
		InfectedSpewer spewer = StoreScene.Unit<InfectedSpewer>("Spewer");
		spewer.m_unitName = new LocalizedString("Spewer");
		spewer.m_recommendedDefense = shotgun;
		Cat catalogue = StoreScene.Catalogue(infos.ToArray());
		catalogue.m_infectedUnits = new[] { spewer.gameObject };
		DistrictInfo bronx = Ui.Add<DistrictInfo>("Bronx");
		bronx.m_districtName = "Bronx";
		bronx.m_missions = new[] { Ui.Add<UISinglePlayerMission>("bronx1", bronx.transform) };
		bronx.m_missions[0].m_levelName = "bronx1_gameplay";
		bronx.m_missions[0].m_missionNumber = 1;
		catalogue.m_missionDistricts = new[] { bronx };
		UISinglePlayerMission.SetCurrentMission(bronx.m_missions[0]);
		StoreScene.Zollars();
		InventoryManager inventory = StoreScene.Inventory<InventoryManager>(InventoryManager.SaveSlot.Singleplayer);
		InfectedThreatPanelManager threat = inventory.m_infectedThreatPanelManager = StoreScene.ThreatPanel(inventory.transform);
		PlayerUser.Instance.SetCurrency(1000, 0);
		EngineHost.Run(0.6f);

		Assert.Equal("Spewer", threat.m_infectecdNameText.Text);          // the mission's new enemy, once
		Assert.Equal("300", threat.m_humanCostText.Text);
		Assert.True(threat.m_buyAreaCanPurchase.active && Extra["_threat_Spewer"].AsBool());
		Ui.Tap(threat.m_humanBuyButton);
		Frames(2);
		Assert.Equal(700, Zollars);
		Assert.Null(threat.GetComponent<UIPanelManager>().CurrentPanel);
		Assert.NotNull(ListButton(inventory.m_unitsList, "Shotgun"));

		foreach (string name in names)
		{
			Ui.Tap(ListButton(inventory.m_unitsList, name));
			Ui.Tap(inventory.m_addButton);
		}
		for (int i = 0; i < 6; i++) Assert.Equal(names[i], Extra["invSlot_" + i + "_Singleplayer"].AsString());
		Assert.False(Extra.ContainsKey("invSlot_0_Multiplayer"));
		Ui.Tap(inventory.m_inventoryIconDrop.m_disableButtonWhenNoUnits);
		Assert.Equal(names[..6], Level_UnitSelection.Instance.m_unitNames);
		Level_UnitSelection.Instance.ClearUnits();
		InventoryManager.SetUnitSelectionFromSaved(InventoryManager.SaveSlot.Singleplayer);   // as the results screen does
		Assert.Equal(names[..6], Level_UnitSelection.Instance.m_unitNames);
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void CustomisationIsBoughtAppliedSavedAndSentAndTheBuyAllUnlocksEveryItem()
	{
		const MktItemCatalogue.eCategory virus = MktItemCatalogue.eCategory.VIRUS;
		Resources.Register("virusGreen", EngineHost.BuildPrefab(() => new GameObject("virusGreen").AddComponent<MktItemBase>().gameObject));
		MktItemCatalogue items = Ui.Add<MktItemCatalogue>("Viruses");
		items.m_items = new[] { StoreScene.Item(virus, "virusGreen", 1, 0, 0), StoreScene.Item(virus, "virusRed", 1, 200, 0),
			StoreScene.Item(virus, "virusGold", 5, 0, 10, 12), StoreScene.Item(MktItemCatalogue.eCategory.OUTFIT, "outfitCape", 1, 100, 0) };
		StoreScene.Zollars();
		StoreCustomizationManager store = StoreScene.Customisation(virus);
		MktItemApply applier = store.m_itemApplier;
		PlayerUser.Instance.SetCurrency(1000, 200);
		RunUntil(() => GameConfig.Instance.m_viralCosts.Count > 0);    // the backend's offers are in (buy-all at 150)
		store.gameObject.SendMessage("OnPanelEnable");
		Frames(2);
		Assert.Equal(4, store.m_scrollList.Count);                      // three viruses and the buy-all

		Ui.Tap(store.m_scrollList.GetItem(1).gameObject.GetComponentInChildren<UIListButton>());
		Assert.True(applier.m_buyButton.gameObject.active && !applier.m_applyButton.gameObject.active);
		Ui.Tap(applier.m_buyButton);
		Assert.Equal(800, Zollars);
		Assert.True(Extra["OwndCust_virusRed"].AsBool());
		Assert.Equal("virusRed", Extra["Items_VIRUS"].AsString());
		Ui.Tap(store.m_scrollList.GetItem(2).gameObject.GetComponentInChildren<UIListButton>());
		Assert.Equal("12", applier.m_unlockNBuyButton.Text);             // level 5 virus at level 1: unlock and buy
		Ui.Tap(applier.m_unlockNBuyButton);
		Assert.Equal(188, Ziomonds);
		Ui.Tap(store.m_scrollList.GetItem(0).gameObject.GetComponentInChildren<UIListButton>());
		Ui.Tap(applier.m_applyButton);
		Assert.Equal("virusGreen", Extra["Items_VIRUS"].AsString());
		Assert.Equal("virusGreen", applier.m_mktZombie.GetComponentInChildren<MktItemBase>().m_mktItemInternalName);

		string sent = MktZombieSave.GetMktZombieNetworkString();
		Assert.Equal("bodySportsFan|virusGreen", sent);
		MktZombie other = Ui.Add<MktZombie>("opponent");
		Frames(1);
		other.ApplyNetworkString(sent);
		Assert.Equal("virusGreen", other.GetComponentInChildren<MktItemBase>().m_mktItemInternalName);

		Ui.Tap(store.m_scrollList.GetItem(3).gameObject.GetComponentInChildren<UIButton>());
		Ui.Tap(UIZollarManager.Instance.m_buyConfirmManager.m_buyButton);
		EngineHost.Run(0.6f);
		Assert.Equal(38, Ziomonds);
		Assert.True(Extra["OwndCust_outfitCape"].AsBool());
		Assert.Equal(3, store.m_scrollList.Count);                      // no buy-all once bought
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void CurrencyPacksComeFromTheBackendAndAnUnpaidPurchaseShowsTheFailure()
	{
		typeof(UIZollarManager).GetField("m_lastExchangeList", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		UIZollarManager shop = StoreScene.Zollars();
		UIButton open = Ui.Button("more", Ui.Add<UIZollarPanelRequester>("topBar"), "OnRequestZollarPanel");
		UIButton video = Ui.Button("video", shop, "OnAdColony");
		UIButton offers = Ui.Button("offers", Ui.Add<TapjoyOfferwallMgr>("offerWall"), "OnOpenOfferWall");
		PlayerUser.Instance.SetCurrency(100, 1);
		RunUntil(() => shop.m_scrollList.Count > 0);

		Assert.Equal(2, shop.m_scrollList.Count);                       // two columns: zollar packs and ziomond packs by size
		Transform column = shop.m_scrollList.GetItem(1).transform;
		UIButton sack = column.Find("Buy Ziomonds").GetComponent<UIButton>();
		Assert.Equal("Sack of Ziomonds", sack.Text);
		Assert.Equal("$4.99", sack.transform.Find("Cost_text").GetComponent<SpriteText>().Text);
		Assert.Equal("Vault of Zollars", column.Find("Buy Zollars").GetComponent<UIButton>().Text);

		Ui.Tap(open);
		UIPanelManager panels = shop.GetComponent<UIPanelManager>();
		Assert.Equal("ZollarsPanel", panels.CurrentPanel.name);
		Ui.Tap(sack);
		Assert.Equal("ProcessingPanel", panels.CurrentPanel.name);
		Frames(3);                                                      // billing answers: not paid
		Assert.Equal("In-App Billing Failed.  Please try again later.", EtceteraAndroid.OpenAlert.Title);
		Assert.Equal("ZollarsPanel", panels.CurrentPanel.name);
		EtceteraAndroid.PressAlertButton("OK");

		Ui.Tap(video);
		Assert.Equal("You've already watched all the videos for today, come back tomorrow", EtceteraAndroid.OpenAlert.Message);
		Ui.Tap(offers);
		Frames(2);
		Assert.True(Logged("no offers"));
		Assert.Equal(100, Zollars);
		Assert.Equal(1, Ziomonds);
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void BackendSaleIsOfferedAndBoughtAndNewItemsGetTheirBadges()
	{
		HumanBase sniper = StoreScene.Unit<HumanBase>("Sniper"), tank = StoreScene.Unit<HumanBase>("Tank");
		sniper.m_unitName = new LocalizedString("Sniper");
		Cat catalogue = StoreScene.Catalogue(new[] { StoreScene.Unit(sniper, 1, 0, 10), StoreScene.Unit(tank, 3, 500, 0),
			StoreScene.Unit(StoreScene.Unit<HumanBlockade>("Bus"), 3, 400, 0) });
		MktItemCatalogue items = Ui.Add<MktItemCatalogue>("Viruses");
		items.m_items = new[] { StoreScene.Item(MktItemCatalogue.eCategory.VIRUS, "virusRed", 2, 200, 0) };
		PlayerUser.Instance.SetCurrency(0, 10);
		PlayerUser.Instance.PlayerData["level"].SetValue(3);
		Extra["MPTut"].SetValue(4);
		Extra[NewItemNotifyMgr.m_oldLevelkey].SetValue(1);            // the results screen's level-up, as it leaves it
		Extra[NewItemNotifyMgr.m_newLevelkey].SetValue(3);
		catalogue.m_units[1].TryUnlock(1, 3, "", null);
		StoreScene.Zollars();
		ItemSalePanel sale = StoreScene.SalePanel();
		WhileServed("offers", () => sale.m_panelMgr.CurrentPanel != null, Offer("SALE|0|12|0|Sniper", 0, 8, 0));   // with the config
		Assert.Equal("On Sale today!", sale.m_titleText.Text);
		Assert.Equal("12", sale.m_oldAmountText.Text);
		Assert.Equal("8", sale.m_newAmountText.Text);
		Assert.Equal("SAVE 33%", sale.m_salePercText.Text);
		Assert.Equal("Sniper", sale.m_buyItem.m_itemNameSpriteText.Text);
		Ui.Tap(sale.m_buyItem.m_buyButton);
		EngineHost.Run(0.5f);
		Assert.Equal(2, Ziomonds);
		Assert.True(catalogue.m_units[0].HasPurchased());
		Assert.Null(sale.m_panelMgr.CurrentPanel);

		NewItemNotifyMgr notify = Ui.Add<NewItemNotifyMgr>("storeFront");
		GameObject[] badges = new GameObject[7];
		for (int i = 0; i < badges.Length; i++) badges[i] = Ui.Go("badge" + i, notify.transform);
		notify.m_customizeNotify = badges[0];
		notify.m_fightingNotify = badges[1];
		notify.m_vehicleNotify = badges[2];
		notify.m_mpattackNotify = badges[3];
		notify.m_mainVirusStoreButton = badges[4];
		notify.m_mainMpAttackStoreButton = badges[5];
		Frames(1);
		Assert.True(badges[0].active && badges[1].active && badges[4].active);   // the new virus and the new fighting unit
		Assert.False(badges[2].active || badges[3].active);
		Assert.True(Extra["itm_virusRed"].AsBool());
		Assert.False(Logged("Exception"));
	}

	[Fact]
	public void DlcCatalogueNamedAtLoginIsFetchedThroughTheBundleLoaderAndCached()
	{
		System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string host = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		string url = host + "dlc/catalogue.unity3d";
		int served = 0;
		HttpListener listener = new HttpListener();                     // the DLC host, here on this machine
		listener.Prefixes.Add(host);
		listener.Start();
		System.Threading.Tasks.Task.Run(() =>
		{
			while (listener.IsListening)
				try
				{
					HttpListenerContext c = listener.GetContext();
					System.Threading.Interlocked.Increment(ref served);
					c.Response.OutputStream.Write(new byte[] { 85, 110, 105, 116, 121 }, 0, 5);
					c.Response.Close();
				}
				catch (System.Exception) { }
		});
		try
		{
			PlayerUser.Instance.AuthTransaction("facebook", "5550020", "Dlc Tester");     // the login's reply names the DLC
			WhileServed("dlc", () => Logged("DLC download complete") && GameObject.Find("_MktDLC") == null, new JsonObject { ["url"] = url, ["version"] = 2 });
			Assert.Equal(1, served);
			Assert.Equal(2, MktCatalogueDLC.GetURLVersion(url));
			Assert.True(Logged("From Cache? False"));
			MktCatalogueDLC.StartDLCDownload(url, 2);                   // the same version again: from the disk cache
			RunUntil(() => Logged("From Cache? True"));
			MktCatalogueDLC.StartDLCDownload(url, 3);                   // a new version is fetched again
			RunUntil(() => served == 2 && GameObject.Find("_MktDLC") == null);
			Assert.False(Logged("DLC: error") || Logged("Exception"));
			listener.Stop();
			MktCatalogueDLC.StartDLCDownload(url, 4);                   // the host is gone: the error is logged
			RunUntil(() => Logged("DLC: error downloading"));
		}
		finally
		{
			listener.Stop();
		}
	}

	// ---- the rules the jobs rest on ----

	[Fact]
	public void OffersSetPricesAndTheNewItemDiscountAndEveryOfferChargesWhatItShows()
	{
		HumanBase tank = StoreScene.Unit<HumanBase>("Tank");
		MPAttackDef rage = StoreScene.Unit<MPAttackDef_Rage>("Rage");
		StoreScene.Catalogue(new[] { StoreScene.Unit(tank, 1, 300, 0) }, StoreScene.Info(new Cat.MPAttackInfo(rage), 9, 0, 5, 9));
		MktItemCatalogue items = Ui.Add<MktItemCatalogue>("Viruses");
		items.m_items = new[] { StoreScene.Item(MktItemCatalogue.eCategory.VIRUS, "virusRed", 1, 200, 0) };
		WhileServed("offers", () => GameConfig.Instance.m_offerData.ContainsKey("Tank"), Offer("Tank", 250, 0, 20), Offer("virusRed", 150, 0, 0));
		Assert.Equal(150, items.m_items[0].price);
		Cat.UnitInfo tankInfo = Cat.Instance.GetUnitInfo(tank);
		Assert.Equal(250, tankInfo.costZollars);
		Assert.Equal(20, tankInfo.costSpecialsForceUnlock);

		int[,] discounted = { { 250, 225 }, { 10, 9 }, { 5, 4 }, { 2, 1 }, { 1, 1 }, { 0, 0 } };   // 90%, rounded, never the full price above 1
		for (int i = 0; i < discounted.GetLength(0); i++)
		{
			int zollars = discounted[i, 0], ziomonds = discounted[i, 0];
			GameConfig.Instance.DiscountValues(ref zollars, ref ziomonds);
			Assert.Equal(discounted[i, 1], zollars);
			Assert.Equal(discounted[i, 1], ziomonds);
		}

		StoreScene.Zollars();
		UIBuyItem unlocked = StoreScene.BuyItem(null);                 // a unit just unlocked, offered at the new-item discount
		unlocked.m_bIsNewItem = true;
		UIBuyItem locked = StoreScene.BuyItem(null);
		PlayerUser.Instance.SetCurrency(1000, 20);
		Frames(1);
		unlocked.SetPurchasableItem(tank, "SPMissionOver");
		Assert.Equal("250", unlocked.m_itemOldCostSpriteText.Text);
		Assert.Equal("225", unlocked.m_itemNewCostSpriteText.Text);
		Assert.Equal("SAVE 10%", unlocked.m_saveSpriteText.Text);
		Assert.True(unlocked.m_oldCostStrikethroughText2.active && !unlocked.m_oldCostStrikethroughText1.active);
		Ui.Tap(unlocked.m_buyButton);
		Assert.Equal(775, Zollars);
		Assert.False(BuyConfirmManager.m_bNewItemDiscounted);
		locked.SetPurchasableItem(rage, "saleNotifyPanel");            // an attack still locked: unlock and buy
		Assert.True(locked.m_unlockNBuyButton.gameObject.active);
		int shown = int.Parse(locked.m_itemOldCostSpriteText.Text);
		Ui.Tap(locked.m_unlockNBuyButton);
		Assert.Equal(shown, 20 - Ziomonds);
	}

	[Fact]
	public void ConsumableCountsAddUpPerPurchaseNeverGoNegativeAndGateAvailability()
	{
		MPAttackDef rage = StoreScene.Unit<MPAttackDef_Rage>("Rage");
		rage.m_name = "Rage";
		HumanBase gunner = StoreScene.Unit<HumanBase>("Gunner"), medic = StoreScene.Unit<HumanBase>("Medic");
		Cat catalogue = StoreScene.Catalogue(new[] { StoreScene.Unit(gunner, 1, 100, 0), StoreScene.Unit(medic, 1, 0, 0) },
			StoreScene.Info(new Cat.MPAttackInfo(rage), 1, 0, 5, 0, 3));
		Cat.MPAttackInfo info = catalogue.m_mpAttacks[0];
		UIHudDroppableIcon icon = ((GameObject)Object.Instantiate(StoreScene.HudIcon())).GetComponent<UIHudDroppableIcon>();
		icon.SetItem(rage.gameObject);
		Assert.Equal("0", icon.m_consumableCountLabel.Text);
		Assert.False(info.IsAvailable());
		info.Bought();
		info.Bought();
		Assert.Equal("6", icon.m_consumableCountLabel.Text);          // the HUD count follows every change
		Assert.True(info.IsAvailable() && info.HasPurchased());
		info.CurrentConsumableCount -= 10;
		Assert.Equal(0, Extra["_consCnt_Rage"].AsInt());
		Assert.False(info.IsAvailable());
		Assert.True(info.IsAvailable(true));

		Cat.UnitInfo[] u = catalogue.m_units;
		Assert.True(u[0].IsPurchasable() && !u[0].IsAvailable());    // priced: available once bought
		Assert.True(!u[1].IsPurchasable() && u[1].IsAvailable());     // free: available once unlocked
		StoreScene.Zollars();
		Frames(1);
		BuyConfirmManager confirm = UIZollarManager.Instance.m_buyConfirmManager;
		confirm.SetItem(rage, "shop");
		Assert.Equal("5", confirm.m_buyConfirmCostText.Text);
		Assert.Equal("Rage (+3)", confirm.m_buyConfirmItemText.Text);
	}

	[Fact]
	public void ShortOfMoneyTheSmallestPackThatCoversItIsOfferedAndAPaidPackFinishesTheBuy()
	{
		HumanBase sniper = StoreScene.Unit<HumanBase>("Sniper");
		StoreScene.Catalogue(new[] { StoreScene.Unit(sniper, 1, 0, 15) });
		UIZollarManager shop = StoreScene.Zollars();
		PlayerUser.Instance.SetCurrency(1000, 0);
		RunUntil(() => shop.m_scrollList.Count > 0);
		Transform offer = shop.transform.Find("CurrencyOffer");
		UIButton pack = offer.Find("data_IAPButton").GetComponent<UIButton>();
		shop.BringInTargeted(4000, 0, "Tank");
		Assert.Equal("Pile of Zollars", pack.Text);
		Assert.Equal("$0.99", pack.transform.Find("Cost_text").GetComponent<SpriteText>().Text);
		shop.BringInTargeted(8000, 0, "Tank");
		Assert.Equal("Vault of Zollars", pack.Text);

		BuyConfirmManager confirm = shop.m_buyConfirmManager;
		bool bought = false;
		confirm.SetItem(sniper, "shop");
		confirm.m_buyConfirmedDelegate = () => bought = true;
		confirm.BuyImmediate();                                        // 15 short: the sack of 60 is offered
		Assert.Equal("Sack of Ziomonds", pack.Text);
		Assert.False(bought);
		JALVANEXStoreKitManager.Instance.purchaseSucceeded("infected.ziomonds.large");   // as billing would answer a paid purchase
		Assert.True(bought);
		Assert.Equal(45, Ziomonds);
		Assert.True(Cat.Instance.GetUnitInfo(sniper).HasPurchased());
	}

	[Fact]
	public void SalesSkipWhatIsOwnedOnceAndRestTwentyMinutesBetweenOffers()
	{
		MPAttackDef rage = StoreScene.Unit<MPAttackDef_Rage>("Rage");
		rage.m_name = "Rage";
		Cat catalogue = StoreScene.Catalogue(new[] { StoreScene.Unit(StoreScene.Unit<HumanBase>("Tank"), 1, 500, 0) },
			StoreScene.Info(new Cat.MPAttackInfo(rage), 1, 0, 5, 0, 3));
		catalogue.m_units[0].Bought();
		catalogue.m_mpAttacks[0].Bought();
		StoreScene.Zollars();
		ItemSalePanel sale = StoreScene.SalePanel();
		RunUntil(() => GameConfig.Instance.m_viralCosts.Count > 0);    // the backend's own offers are in, with no sale
		ItemSalePanel.AddSaleItem("Tank", 600, 0, 0, true);          // owned for good: not offered
		ItemSalePanel.AddSaleItem("Rage", 0, 6, 0, true);            // owned, but more can be bought
		sale.Show();
		Assert.Equal("New Items now available!", sale.m_titleText.Text);
		Assert.Equal("Rage", sale.m_buyItem.m_itemNameSpriteText.Text);
		Assert.Equal("SAVE 17%", sale.m_salePercText.Text);
		sale.m_panelMgr.Dismiss();
		Frames(2);
		sale.Show();
		Assert.Null(sale.m_panelMgr.CurrentPanel);
	}

	[Fact]
	public void HealthUpgradeRaisesTheConfiguredHealthAndTheLastLevelHidesTheButton()
	{
		StoreScene.Config("FightingUnits", "Unit\tCost\tHealth\tUnlocked\r\nGunner\t100\t20\tLevel:1");
		HumanBase gunner = StoreScene.Unit<HumanBase>("Gunner");
		Cat.UnitInfo info = StoreScene.Unit(gunner, 1, 0, 0);
		info.upgradeNumMissions = 3;
		info.upgradeCostMultPerLevel = 1f;
		info.upgradeHealthPercIncr = 0.25f;
		Cat catalogue = StoreScene.Catalogue(new[] { info });
		catalogue.m_maxUpgrades = 1;
		Assert.NotNull(GameConfig.Instance);                           // the config sets the units' values from its tables
		Assert.Equal(20f, gunner.m_Health);
		StoreScene.UpgradePanel();
		UpgradePanelManager panel = UpgradePanelManager.Instance;
		panel.BringIn(gunner);
		Ui.Tap(panel.m_upgradeButtons[(int)Cat.UnitInfo.eUpgradeAttributes.Health]);
		catalogue.ForceUpgradeNow();
		Assert.Equal(25f, gunner.m_Health);
		panel.UpdateData();
		Assert.Equal("1(max)", panel.m_upgradeButtons[0].Text);
		Assert.False(panel.m_upgradeButtons[0].gameObject.active);
		Assert.Equal(1f, panel.m_progressBars[0].Value);
	}
}
