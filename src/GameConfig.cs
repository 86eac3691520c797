/*
 * Loads tuning tables from CSV text assets, writes their values onto prefabs and catalogue
 * entries, and then applies server offers on top of them. Awake calls ReadConfig, which parses the
 * assets into m_csvData once and pushes unit, vehicle, zombie, attack, instabuy and goal rows onto
 * components found through InfectedObjectCatalogue. It then calls RefreshOffers, which fetches
 * offers through an EvvolorTransaction; the reply is kept in the static m_cachedOffers, and
 * ProcessOffers applies it, overriding prices, viral costs, discounts and sales set earlier from
 * the CSV. The mission, level and customization getters read m_csvData when called, so ReadConfig
 * must have run first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameConfig : SingletonResource<GameConfig>
{

	/// <summary>
	/// Each asset's name is passed to LoadCSV as its table key, and the methods below look up
	/// tables by names such as FightingUnits, Missions or Goals.
	/// </summary>
	public TextAsset[] m_configs;
	public Util_CSV m_csvData;
	/// <summary>
	/// Static, so the last successful offer reply outlives this instance and can be reapplied when
	/// a later fetch fails.
	/// </summary>
	static EvvolorNode m_cachedOffers;
	/// <summary>
	/// Stays at DateTime's default until ProcessOffers first runs, so an unforced refresh before
	/// then measures a huge gap and fetches.
	/// </summary>
	DateTime m_lastUpdate;
	/// <summary>
	/// Keyed by names starting with VIRAL_; filled from the Instabuys table and then overwritten by
	/// offers with the same names.
	/// </summary>
	public Dictionary<string, int> m_viralCosts = new Dictionary<string, int>();
	public Dictionary<string, EvvolorNode> m_offerData = new Dictionary<string, EvvolorNode>();
	/// <summary>
	/// Ziomonds per zollar, replaced by specials divided by zollars from a ZollarsToZiomonds offer.
	/// </summary>
	[HideInInspector]public float m_ZollarsToZiomonds = 0.0075f;
	/// <summary>
	/// Multipliers used by DiscountValues; a NewUnitDiscount offer replaces them with percentages
	/// divided by 100.
	/// </summary>
	[HideInInspector]public float m_NewUnitZollarsDiscount = 0.9f;
	[HideInInspector]public float m_NewUnitZiomondsDiscount = 0.9f;
	
	/// <summary>
	/// m_cachedOffers is static and is not cleared here.
	/// </summary>
	void OnDestroy() {
		m_offerData.Clear();
		m_csvData = null;
		m_configs = null;
	}

	/// <summary>
	/// CSV values are written first, so offer prices applied later take precedence over them.
	/// </summary>
	void Awake() {
		ReadConfig();
		RefreshOffers(true);
	}

	/// <summary>
	/// Scales both prices by the new-unit multipliers with rounding, and the result is written back
	/// through the ref parameters.
	/// </summary>
	public void DiscountValues(ref int zollars, ref int ziomonds)
	{
		int newZollars = Mathf.RoundToInt((float)zollars*m_NewUnitZollarsDiscount);
		// Where rounding undoes the discount, one is taken off instead: 3 × 0.9 = 2.7 rounds to 3,
		// so the result is 2. A price of 1 stays 1, and 0 stays 0.
		if (newZollars == zollars && newZollars>1)
			newZollars = zollars-1;
		int newZiomonds = Mathf.RoundToInt((float)ziomonds*m_NewUnitZiomondsDiscount);
		if (newZiomonds == ziomonds && newZiomonds>1)
			newZiomonds = ziomonds-1;
		zollars = newZollars;
		ziomonds = newZiomonds;
	}

    /// <summary>
    /// Does nothing while offline. A forced call, or one more than four hours after the last
    /// ProcessOffers, starts a new server fetch; otherwise the cached offers are reapplied.
    /// </summary>
    public void RefreshOffers(bool bForceUpdate)
    {
		if (Application.internetReachability == NetworkReachability.NotReachable)
			return;

		double timeSinceUpdate = 0;
		// 10000 hours is well above the four-hour threshold below, so a forced call always
		// fetches.
		if (bForceUpdate)
			timeSinceUpdate = 10000;
		if (timeSinceUpdate <= 0)
		{
			TimeSpan tsSinceUpdate = DateTime.Now - m_lastUpdate;
			timeSinceUpdate = tsSinceUpdate.TotalHours;
		}
		
		if (timeSinceUpdate > 4)
		{
			// Each fetch adds a new transaction component to this object. Its replies arrive
			// through GetOffersResponse or GetOffersFail.
			EvvolorTransaction trans = this.gameObject.AddComponent<EvvolorTransaction>();
			trans.CallbackSuccess = GetOffersResponse;
			trans.CallbackFailure = GetOffersFail;
			trans.Method = "infected.store.getOffers";
			trans.Call();
		}
		else if (m_offerData != null) {
			ProcessOffers();
		}
    }

	public void ReadConfig()
	{
		// Parsing runs only while m_csvData is null, so repeated calls do nothing until OnDestroy
		// clears it.
		if (m_csvData == null)
		{
		    m_csvData = new Util_CSV();
		    for (int ii=0; ii<m_configs.Length; ++ii) {
		        m_csvData.LoadCSV(m_configs[ii].name, m_configs[ii]);
		    }
			// An empty name makes UpdateFightingUnits apply every row rather than a single unit.
			UpdateFightingUnits(string.Empty);
			UpdateVehicles();
			UpdateZombies();
			UpdateMPAttacks();
			UpdateInstabuys();
			UpdateGoals();

			// Resorting comes last because ParseUnlockInfo has just changed inventory positions
			// and unlock criteria.
			SingletonResource<InfectedObjectCatalogue>.Instance.ResortLists();
		}
	}

	/// <summary>
	/// Reads the shared unlock and price columns into a catalogue entry.
	/// </summary>
	void ParseUnlockInfo(DataDictionary row, InfectedObjectCatalogue.ObjectInfoBase info) {
		if( info != null ) {
			// Get the unlock criteria
			string value = row.GetValue("Unlocked");
			// The three criteria are reset first, so at most one is set. The prefix test ignores
			// case, so "level:5" gives unlockedAtLevel 5.
			info.unlockedAtLevel = 0;
			info.unlockedByGoal = string.Empty;
			info.unlockedByMission = string.Empty;
			if( value.StartsWith("Level:",true, null) ) {
				int.TryParse(value.Split(':')[1], out info.unlockedAtLevel);
			} else if( value.StartsWith("Goal:", true, null) ) {
				info.unlockedByGoal = value.Split(':')[1];
			} else if( value.StartsWith("Mission:", true, null) ) {
				info.unlockedByMission = value.Split(':')[1];
			}
			
			// Get the inventory sorting value
			info.inventoryOrder = row.GetInt("Inventory Position");
			
			// Get the unlocking prices
			info.costZollars = row.GetInt("Zollars");
			info.costSpecials = row.GetInt("Ziomonds");
			// The force-unlock price is at least 10% above the ziomond cost, truncated, and never
			// below 9. With Ziomonds 20 and UnlockNBuy 0 it is 22; with Ziomonds 5 it is 9.
			info.costSpecialsForceUnlock = Mathf.Max(row.GetInt("UnlockNBuy"), (int)(info.costSpecials * 1.1f));
			info.costSpecialsForceUnlock = Mathf.Max(info.costSpecialsForceUnlock, 9);
            info.consumableCount = row.GetInt("Consumable");
        }
	}

	/// <summary>
	/// Applies FightingUnits rows to HumanBase prefabs and their catalogue info. A non-empty name
	/// limits the work to the first row with that name.
	/// </summary>
	public void UpdateFightingUnits(string inUnit)
	{
		bool onlyOneUnit = inUnit.Length > 0;

		if( m_csvData.m_data.ContainsKey("FightingUnits") ) {
			List<DataDictionary> FightingUnits = m_csvData.m_data["FightingUnits"];
			foreach( DataDictionary row in FightingUnits ) {
				string name = row.GetValue("name");
				if( onlyOneUnit && name != inUnit ) {
					continue;
				}

				GameObject prefab = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(row.GetValue("name"));
				if( prefab != null ) {
					HumanBase hb = prefab.GetComponent<HumanBase>();
					if( hb != null ) {
						// Update unit values
						InfectedObjectCatalogue.UnitInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(hb);
						ParseUnlockInfo(row, info);

						// Health from the table is scaled by the unit's current health-upgrade
						// multiplier.
						float healthMult = info.GetUpgradedMult(InfectedObjectCatalogue.UnitInfo.eUpgradeAttributes.Health);
						hb.m_cost = row.GetInt("Cost");
						hb.m_Health = row.GetFloat("Health") * healthMult;
						hb.m_TurnSpeed = row.GetFloat("Turn Speed");
						// Two upgrade levels are filled only when a first upgrade cost is given;
						// otherwise the prefab gets no upgrade table. An array that is too short
						// is replaced with one of length 2.
						if( row.GetInt("Cost Up 1") > 0 ) {
							if( hb.m_upgradeCostsTime.Length < 2 )
								hb.m_upgradeCostsTime = new HumanBase.UpgradeCostsTime[2];
							hb.m_upgradeCostsTime[0] = new HumanBase.UpgradeCostsTime(row.GetInt("Cost Up 1"), row.GetFloat("Upgrade Time 1"));
							hb.m_upgradeCostsTime[1] = new HumanBase.UpgradeCostsTime(row.GetInt("Cost Up 2"), row.GetFloat("Upgrade Time 2"));
						}
						else {
							hb.m_upgradeCostsTime = null;
						}
						// Every HumanBaseComponent on the prefab reads its own columns from the
						// same row.
						HumanBaseComponent[] components = hb.GetComponents<HumanBaseComponent>();
						foreach( var component in components ) {
							component.GameConfigure(row, info);
						}
					}
				}
				// Stops at the matching row even when no prefab or HumanBase was found for it.
				if( onlyOneUnit ) {
					return;
				}
			}
		}
	}

	/// <summary>
	/// Copies cost, health, explosion, fire and repair values onto HumanBlockade prefabs, then
	/// parses their unlock info.
	/// </summary>
	void UpdateVehicles()
	{
		if( m_csvData.m_data.ContainsKey("Vehicles") ) {
			List<DataDictionary> Vehicles = m_csvData.m_data["Vehicles"];
			foreach( DataDictionary row in Vehicles ) {
				GameObject prefab = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(row.GetValue("name"));
				if( prefab != null ) {
					HumanBlockade vehicle = prefab.GetComponent<HumanBlockade>();
					if( vehicle != null ) {
						vehicle.m_cost = row.GetInt("Cost");
						vehicle.m_Health = row.GetFloat("Health");
						vehicle.m_explosionDamage = row.GetFloat("Explosion Damage");
						vehicle.m_explosionRadius = row.GetFloat("Explosion Radius");
                        vehicle.m_fireDmg = row.GetFloat("Fire Dmg");
                        vehicle.m_unitBurnTime = row.GetFloat("Unit Burn Time");
                        vehicle.m_selfFireDmg = row.GetFloat("Self Fire Dmg");
                        vehicle.m_repairCost = row.GetInt("Repair Cost");
                        vehicle.m_minRepairCost = row.GetInt("Min Repair Cost");
                        vehicle.m_repairTime = row.GetFloat("Repair Time");
                        vehicle.m_repairCooldown = row.GetFloat("Repair Cooldown");
					}
					InfectedObjectCatalogue.UnitInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(vehicle);
					ParseUnlockInfo(row, info);
				}
			}
		}
	}


	/// <summary>
	/// Sets each attack prefab's cost and parses unlock info for its catalogue entry.
	/// </summary>
	void UpdateMPAttacks()
	{
		if( m_csvData.m_data.ContainsKey("MPAttacks") ) {
			List<DataDictionary> MPAttacks = m_csvData.m_data["MPAttacks"];
			foreach( DataDictionary row in MPAttacks ) {
				GameObject prefab = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(row.GetValue("name"));
				if( prefab != null ) {
					MPAttackDef attack = prefab.GetComponent<MPAttackDef>();
					if( attack != null ) {
						attack.m_cost = row.GetInt("Cost");
					}

					InfectedObjectCatalogue.ObjectInfoBase info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(attack);
					ParseUnlockInfo(row, info);
				}
			}
		}
	}

	/// <summary>
	/// Zombie rows carry no unlock data. Their stats are split between InfectedBase (health,
	/// damage, reward) and NavFollower (movement).
	/// </summary>
	void UpdateZombies()
	{
		if( m_csvData.m_data.ContainsKey("CampaignZombies") ) {
			List<DataDictionary> Zombies = m_csvData.m_data["CampaignZombies"];
			foreach( DataDictionary row in Zombies ) {
				GameObject prefab = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(row.GetValue("name"));
				if( prefab != null ) {
					InfectedBase ib = prefab.GetComponent<InfectedBase>();
					if( ib != null ) {
						ib.m_CashValue = row.GetInt("Cash Value");
						ib.m_Health = row.GetFloat("Health");
						ib.GameConfig_SetDamage(row.GetFloat("Damage Amount"));
						ib.m_fireDmgMult = row.GetFloat("Fire Dmg Mult");
					}
					NavFollower nf = prefab.GetComponent<NavFollower>();
					if( nf != null ) {
						nf.m_speed = row.GetFloat("Speed");
						nf.m_speedMod = row.GetFloat("Speed Mod");
						nf.m_marchSpeedScale = row.GetFloat("March Speed Scale");
						nf.m_maxFacingDelta = row.GetFloat("Max Facing Delta");
					}
				}
			}
		}
	}

	void UpdateInstabuys() {
		if( m_csvData.m_data.ContainsKey("Instabuys") ) {
			List<DataDictionary> Instabuys = m_csvData.m_data["Instabuys"];
			foreach( DataDictionary row in Instabuys ) {
				string instaBuyName = row.GetValue("name");
				
				// Viral purchases have no prefab, so their ziomond price is stored by name. All
				// other rows set both prices on a Power_Base prefab.
				if(instaBuyName.StartsWith("VIRAL_")) {
					if(m_viralCosts.ContainsKey(instaBuyName))
						m_viralCosts[instaBuyName] = row.GetInt("Ziomonds");
					else
						m_viralCosts.Add(instaBuyName, row.GetInt("Ziomonds"));
				}
				else {
					GameObject prefab = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(instaBuyName);
					if( prefab != null ) {
						Power_Base pb = prefab.GetComponent<Power_Base>();
						if( pb != null ) {
							pb.m_specialCost = row.GetInt("Ziomonds");
							pb.m_zcost = row.GetInt("Zollars");
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Replaces the label and description text of goals already known to GoalsManager; unknown
	/// names are only logged.
	/// </summary>
	void UpdateGoals() {
		if( m_csvData.m_data.ContainsKey("Goals") ) {
			List<DataDictionary> Goals = m_csvData.m_data["Goals"];
			foreach( DataDictionary row in Goals ) {
				string goalName = row.GetValue("name");
				if( GoalsManager.Instance.ms_goalsData.ContainsKey(goalName) ) {
					GoalsManager.GoalDef goalDef = GoalsManager.Instance.ms_goalsData[goalName];
					goalDef.m_label.m_string = row.GetValue("Label");
					goalDef.m_desc.m_string = row.GetValue("Desc");
				}
				else {
					Debug.LogWarning("Goal name not found: "+goalName);
				}
			}
		}
	}

	/// <summary>
	/// Scans the Missions table for the first row with this name. A missing mission logs a warning
	/// and returns 0.
	/// </summary>
	public float GetZMultiplierForMission(string missionName) {
		if( m_csvData.m_data.ContainsKey("Missions") ) {
			List<DataDictionary> Missions = m_csvData.m_data["Missions"];
			foreach( DataDictionary row in Missions ) {
				if( row.GetValue("name") == missionName ) {
					return row.GetFloat("zombie multiplier");
				}
			}
		}
		Debug.LogWarning("No mission entry in game config for mission "+missionName);
		return 0;
	}

	public int GetExpForMission(string missionName) {
		if( m_csvData.m_data.ContainsKey("Missions") ) {
			List<DataDictionary> Missions = m_csvData.m_data["Missions"];
			foreach( DataDictionary row in Missions ) {
				if( row.GetValue("name") == missionName ) {
					return row.GetInt("exp");
				}
			}
		}
		Debug.LogWarning("No mission entry in game config for mission "+missionName);
		return 0;
	}
	
	/// <summary>
	/// Returns a comma-separated column with quotes removed and each entry trimmed: "\"A, B\""
	/// gives ["A", "B"]. A missing mission gives null.
	/// </summary>
	public string[] GetNewZombieTypesForMission(string missionName, bool bEndless) {
		if( m_csvData.m_data.ContainsKey("Missions") ) {
			List<DataDictionary> Missions = m_csvData.m_data["Missions"];
			foreach( DataDictionary row in Missions ) {
				if( row.GetValue("name") == missionName ) {
					string list;
					if (bEndless)
						list = row.GetValue("Endless Zombies");
					else
						list = row.GetValue("New Zombies");
					list = list.Replace("\"", string.Empty);
					
					string[] listArray = list.Split(',');
					for (int ii=0; ii<listArray.Length; ++ii)
						listArray[ii] = listArray[ii].Trim();
					return listArray;
				}
			}
		}
		Debug.LogWarning("No mission entry in game config for mission "+missionName);
		return null;
	}

	/// <summary>
	/// Only the first row is read, with one column per level: level 3 reads column "3", and the
	/// value is truncated to an int.
	/// </summary>
	public int GetExpForLevel(int lvl) {
		if( m_csvData.m_data.ContainsKey("PlayerLevels") ) {
			List<DataDictionary> Levels = m_csvData.m_data["PlayerLevels"];
			if( Levels.Count > 0 ) {
				float exp = Levels[0].GetFloat(lvl.ToString());
				return (int)exp;
			}
		}
		Debug.LogWarning("No entry for exp for player level "+lvl);
		return 0;
	}
	
	/// <summary>
	/// Every row is scanned. The BuyAllCust row sets the static buy-all price on any call, and the
	/// row matching the item sets its unlock level or goal and its three prices.
	/// </summary>
	public void GetValuesForCustomization(MktItemCatalogue.ItemDefinition item) {
		if( m_csvData.m_data.ContainsKey("CustomizedZombies") ) {
			List<DataDictionary> Customs = m_csvData.m_data["CustomizedZombies"];
			foreach( DataDictionary row in Customs ) {
				string itemName = row.GetValue("name");
				
				if( itemName == "BuyAllCust" ) {
					MktItemCatalogue.ziomandsForBuyAll = row.GetInt("Ziomonds");
				}
				else if( itemName == item.internalName ) {
					// Get the unlock criteria
					string value = row.GetValue("Unlocked");
					item.unlockedByGoal = string.Empty;
					item.minPlayerLevel = 0;
					if( value.StartsWith("Level:",true, null) ) {
						int.TryParse(value.Split(':')[1], out item.minPlayerLevel);
					} else if( value.StartsWith("Goal:", true, null) ) {
						item.unlockedByGoal = value.Split(':')[1];
					}
					
					// Get the unlocking prices
					item.price = row.GetInt("Zollars");
					item.specialPrice = row.GetInt("Ziomonds");
					item.unlockNBuyPrice = row.GetInt("UnlockNBuy");
				}
			}
		}
	}

	/// <summary>
	/// A failed fetch falls back to the last successful reply, if there is one.
	/// </summary>
	void GetOffersFail(EvvolorTransaction transaction) {
		if (m_cachedOffers != null) {
			ProcessOffers();
		}
    }

    void GetOffersResponse(EvvolorTransaction transaction)
    {
		m_cachedOffers = transaction.ResponseData;
		
		ProcessOffers();
    }
	
	/// <summary>
	/// Sets m_lastUpdate before anything else, which restarts the four-hour window in
	/// RefreshOffers. The sale list is cleared and rebuilt from the offers list.
	/// </summary>
	void ProcessOffers(){
		m_lastUpdate = DateTime.Now;
		
		EvvolorNode offerNode = m_cachedOffers;
		ItemSalePanel.ClearSales();
		foreach (EvvolorNode offer in offerNode["offers"].AsList()) {
			string offerName = offer["id"].AsString();
			
			if (offerName.StartsWith("VIRAL_")) {
				if(m_viralCosts.ContainsKey(offerName))
					m_viralCosts[offerName] = offer["specials"].AsInt();
				else
					m_viralCosts.Add(offerName, offer["specials"].AsInt());
			}
			else if (offerName == "BuyAllCust") {
				MktItemCatalogue.ziomandsForBuyAll = offer["specials"].AsInt();
			}
			else if (offerName == "ZollarsToZiomonds") {
				// 3 specials for 400 zollars gives 0.0075.
				m_ZollarsToZiomonds = (float)offer["specials"].AsInt() / (float)offer["zollars"].AsInt();
			}
			else if (offerName == "NewUnitDiscount") {
				// An offer of 85 zollars gives a multiplier of 0.85.
				m_NewUnitZollarsDiscount = offer["zollars"].AsInt() / 100.0f;
				m_NewUnitZiomondsDiscount = offer["specials"].AsInt() / 100.0f;
			}
			else {
                if (offerName.StartsWith("SALE") || offerName.StartsWith("NEW"))
                {
                    // Sale ids have the form kind|zollars|specials|unlock|item name, such as
                    // "SALE|100|5|8|Soldier"; a number that fails to parse becomes 0. Ids with
                    // fewer than five fields are logged and skipped.
                    string[] offerProperties = offerName.Split('|');
                    if (offerProperties.Length > 4)
                    {
                        offerName = offerProperties[4];
                        int zollars;
                        int.TryParse(offerProperties[1], out zollars);
                        int specials;
                        int.TryParse(offerProperties[2], out specials);
                        int unlock;
                        int.TryParse(offerProperties[3], out unlock);
						Debug.Log("SALE: "+offerName+" "+zollars+" "+specials+" "+unlock);
                        ItemSalePanel.AddSaleItem(offerName, zollars, specials, unlock, offerProperties[0] == "NEW"); //if it's not "NEW" it's "SALE"
                    }
                    else
                    {
                        Debug.LogError("Corrupt gameconfig entry: " + offerName);
                        continue;
                    }
                }
                // Stored under the item name, replacing an earlier offer for it. The force-unlock
                // price changes only when unlockcost is positive, and here it has no floor of 9.
                m_offerData[offerName] = offer;
				InfectedObjectCatalogue.UnitInfo info = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo( offerName );
				if( info != null ) {
					info.costZollars = offer["zollars"].AsInt();
					info.costSpecials = offer["specials"].AsInt();
					int forceUnlockCost = offer["unlockcost"].AsInt();
					if( forceUnlockCost > 0 )
						info.costSpecialsForceUnlock = Mathf.Max(forceUnlockCost, (int)(info.costSpecials * 1.1f));
				}
			}
		}
		// Market catalogues recompute their prices and the sale panel is shown, where those
		// objects exist.
		if (SingletonResource<MktItemAssetsManager>.Exists()) {
			foreach (MktItemCatalogue catalogue in SingletonResource<MktItemAssetsManager>.Instance.m_Catalogues) {
				catalogue.UpdatePrices();
			}
		}
		if (Singleton<ItemSalePanel>.Exists()) {
			Singleton<ItemSalePanel>.Instance.Show();
		}
	}
}
