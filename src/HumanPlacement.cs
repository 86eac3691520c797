/*
 * Runs the human player's unit placement and the unit HUD for a level. Start builds one HUD button
 * per unit or attack prefab from the level setup. It also sets the starting balance, and
 * UpdateFunds then keeps each button's enabled state, label and currency icon in line with the
 * balance and the item catalogue. Click handlers select units or create new ones, and ManualUpdate
 * drives translating or rotating the selected unit through the Mode state machine. CommitSelection
 * either accepts a placement, charging the cost on a unit's first placement, or restores the
 * unit's old position and rotation. LateUpdate keeps the sell, upgrade, repair and light buttons
 * of the selected-unit panel in sync with the selected unit and the balance.
 */
using System.Collections.Generic;
using UnityEngine;

public class HumanPlacement : SingletonPhotonBehavior<HumanPlacement>, IUIButtonResponder
{
	public enum PlacementMode
	{
		None,
		Translating,
		Rotating,
		Selected,
		PlacingRequired,
		Deleting,
		Locked
	}
	public enum RotationMethod
	{
		MouseLinear,
		MouseCircular
	}
	/// <summary>
	/// Layer mask passed to every ground raycast here (translation, the ring-distance test, drag
	/// offset and VIP clamping).
	/// </summary>
	public const int PLACEMENT_LAYER = 256;
	/// <summary>
	/// True while the selected unit has never been placed; CommitSelection charges its cost and
	/// clears this on the first accepted placement, so later commits of the same unit are free.
	/// </summary>
	public bool m_bFirstSelection = false;
	public PlacementMode Mode { get; private set; }
	public bool IsRotating { get { return Mode == PlacementMode.Rotating; } }
	public bool IsDeleting { get { return Mode == PlacementMode.Deleting; } }
	public GameObject m_radiusRing;
	private GameObject m_radiusInst;
	private Color m_radiusColor;
	public GameObject m_blockerRing;
	private GameObject m_blockerRingInst;
	public float m_minSelectRad = 1f;
	public float m_maxSelectRad = 3f;
	/// <summary>
	/// Base local scale of the blocker ring; UpdateRing multiplies it by m_blockerScale.
	/// </summary>
	public float m_blockerRingScale = 20f;
	/// <summary>
	/// HandleClickStart translates a selected blockade when the click lands within this distance
	/// (times m_blockerScale) of it, and rotates it out to m_blockerRingRotateRadius.
	/// </summary>
	public float m_blockerRingTranslateRadius = 12f;
	public float m_blockerRingRotateRadius = 20f;
	/// <summary>
	/// Derived per blockade in UpdateRing from its collider extents; scales both the ring visual
	/// and the click radii above.
	/// </summary>
	private float m_blockerScale = 1f;
	/// <summary>
	/// Camera height at which PickUnit's fallback search radius reaches m_maxSelectRad.
	/// </summary>
	public float m_unitPickRadExpandMaxHeight = 1000f;
	public float m_rotateUnitSpeed = 2f;
	public GameObject[] cameras;
	[HideInInspector]
	public int ActiveCameraIdx { get; private set; }
	public SpriteText m_HUDFunds, m_HUDSpecialFunds;
	public SpriteText m_maxUnitsText, m_cntUnitsText;
	public int Funds { get; private set; }
	public UIPanel m_HUDSelectedUnitPanel;
	public GameObject m_PauseSelectedPanelObj;
	private UIPanelManager m_PauseSelectedPanelMgr;
	private SpriteText m_HUDSelectedUnitName;
	bool m_bHUDShowingSelectedUnit = false;
	public List<UIButton> m_HUDUnitButtons = new List<UIButton>();
	private List<UIButton> m_HUDMPButtons = new List<UIButton>();
	List<UIButton> m_allButtons = new List<UIButton>();
	public bool m_bSellingDisabled = false;
	private UIButton m_HUDSellButton;
	private UIButton m_HUDUpgradeButton;
	private UIButton m_HUDRepairButton;
	private UIButton m_HUDLightButton;
	/// <summary>
	/// Only the first m_maxSlots entries of m_allButtons are shown; UpdateFunds hides the rest.
	/// </summary>
	public int m_maxSlots = 6;
	private List<GameObject> m_humanUnitTypes = new List<GameObject>();
	private List<GameObject> m_attackTypes = new List<GameObject>();
	/// <summary>
	/// This method is here for the existence of a smaller UI codebase.
	/// THERE SHOULD BE NO LOGIC CONTINGENT ON THIS.
	/// </summary>
	/// <returns></returns>
	public GameObject[] GetHumanTypes() { return m_humanUnitTypes.ToArray(); }
	public RotationMethod m_rotationMethod;
	Vector3 m_rotatingCenter;
	Quaternion m_rotatingStartRot;
	/// <summary>
	/// Cursor direction at rotation start, relative to the unit's screen position, with screen y
	/// moved into z so it lies in the XZ plane.
	/// </summary>
	Vector3 m_rotationStartMouseFacing;

	LevelSetup m_LevelSetup;
	HumanBase m_selectedUnit;
	/// <summary>
	/// Attack chosen from the HUD and waiting for ReleasedMPAttack; non-null means an attack is in
	/// progress.
	/// </summary>
	MPAttackDef m_applyingMPAttack;
	/// <summary>
	/// Transform of the unit when it was selected; CommitSelection puts a rejected, already-placed
	/// unit back here.
	/// </summary>
	Vector3 m_startingPosition;
	Quaternion m_startingRotation;
	/// <summary>
	/// Cursor-to-unit offset in the ground plane, held through a drag so the unit keeps its grab
	/// point.
	/// </summary>
	Vector3 m_translatingLocalOffset;

	/// <summary>
	/// Set by SelectUnit and cleared at the end of LateUpdate and ManualUpdate; it blocks a second
	/// selection or unit creation in the same frame.
	/// </summary>
	bool m_bJustSelected = false;
	/// <summary>
	/// Prefab armed by CreateNewUnitTwoStep; the next click creates it, and SelectUnit clears it.
	/// </summary>
	public GameObject m_pendingUnit;

	/// <summary>
	/// Existing unit handed over by PlaceOtherUnit; the next HandleClickStart selects it and starts
	/// dragging it.
	/// </summary>
	HumanBase m_pendingPlacement;

	public HumanBase GetSelectedUnit()
	{
		return m_selectedUnit;
	}

	public bool IsApplyingMPAttack
	{
		get { return m_applyingMPAttack != null; }
	}
	/// <summary>
	/// Total human count last shown; LateUpdate calls UpdateFunds(0) whenever the level's count
	/// differs from it.
	/// </summary>
	private int m_lastTotalHumans = -1;

	/// <summary>
	/// Called when the script is unloaded.
	/// </summary>
	void OnDestroy()
	{
		m_allButtons = null;
		m_humanUnitTypes = null;
		m_attackTypes = null;
		m_radiusRing = null;
		m_radiusInst = null;
		m_blockerRing = null;
		m_blockerRingInst = null;
		cameras = null;
		m_HUDSelectedUnitPanel = null;
		m_PauseSelectedPanelObj = null;
		m_HUDUnitButtons = null;
		m_HUDMPButtons = null;
		m_HUDSellButton = null;
		m_HUDUpgradeButton = null;
		m_HUDRepairButton = null;
		m_HUDLightButton = null;
		m_LevelSetup = null;
		m_selectedUnit = null;
		m_applyingMPAttack = null;
		m_pendingUnit = null;
		m_pendingPlacement = null;
		m_loadingObj = null;
		m_recorder = null;
	}

	public override void Awake()
	{
		base.Awake();
		// While this tagged object exists, SelectUnit refuses every selection.
		m_loadingObj = GameObject.FindGameObjectWithTag("Loading");
	}
	
	void Start()
	{
		if ( m_PauseSelectedPanelObj != null )
			m_PauseSelectedPanelMgr = m_PauseSelectedPanelObj.GetComponent< UIPanelManager >();

		m_pendingUnit = null;
		GameInputBase.Instance.SetHumPlacement(this);
		// Only one camera stays active, and index 0 matches the default ActiveCameraIdx that
		// ActivateCamera switches away from.
		for (int ii = 0; ii < cameras.Length; ii++)
			cameras[ii].active = false;
		cameras[0].active = true;

		m_LevelSetup = (LevelSetup)FindObjectOfType(typeof(LevelSetup));

		if (m_maxUnitsText != null)
		{
			m_maxUnitsText.Text = m_LevelSetup.m_maxUnits.ToString();
		}
		
		GameObject[] units_to_build = null;
		if (Level_UnitSelection.Instance != null && Level_UnitSelection.Instance.HasUnitsSelected)
		{
			units_to_build = Level_UnitSelection.Instance.GetUnitList();
		}
		else if( m_LevelSetup.m_humanTypes.Length > 0 )
		{
			units_to_build = m_LevelSetup.m_humanTypes;
		}

		// turn off all the unit panel children for a sec
		Transform tempT;
		int unitPanelIndex = 0;
		// Hides every HUD slot named "Unit N button" from 0 up to the first missing index;
		// InitializeItem switches on only the slots it fills.
		while((tempT = transform.parent.FindChild("HUD/UnitsPanel/Unit " + unitPanelIndex + " button")) != null)
		{
			tempT.gameObject.SetActiveRecursively(false);
			unitPanelIndex++;
		}

		if (units_to_build != null)
        {
			List<string> unitResevedResourceIDs = new List<string>();
			
            // The loop index is the HUD slot index, so an attack skipped offline leaves its slot
            // hidden rather than shifting later items down.
            for (int ii = 0; ii < units_to_build.Length; ii++)
            {
                HumanBase hum = units_to_build[ii].GetComponent<HumanBase>();
                MPAttackDef attackType = units_to_build[ii].GetComponent<MPAttackDef>();

                if (hum != null)
                {
                    InitializeUnitType(units_to_build[ii], ii);
					
					// Asset IDs of the unit types collected here are preloaded in one call after
					// the loop; attack types are not added.
					unitResevedResourceIDs.Add(hum.m_assetRegistryID);
                }
                else if (attackType != null)
                {
                    InitializeAttackType(units_to_build[ii], ii);
                }
                else
                {
                    Debug.LogWarning("type should be HumanBase or MPAttackDef");
                }
				
				
				
            }
			
			UnitAssetRegistry.Instance.PreloadResources(unitResevedResourceIDs);
			
        }

        // Networked games start with one and a half times the level's cash, e.g. 1000 becomes
        // 1500.
        if (PhotonNetwork.connected)
            UpdateFunds((int)(m_LevelSetup.m_humanStartingCash * 1.5f));
        else
            UpdateFunds(m_LevelSetup.m_humanStartingCash);

		if (m_HUDSelectedUnitPanel != null)
		{
			m_HUDSellButton = m_HUDSelectedUnitPanel.transform.FindChild("Sell Button").GetComponent<UIButton>();
			m_HUDUpgradeButton = m_HUDSelectedUnitPanel.transform.FindChild("Upgrade Button").GetComponent<UIButton>();
			m_HUDRepairButton = m_HUDSelectedUnitPanel.transform.FindChild("Repair Button").GetComponent<UIButton>();
			m_HUDSelectedUnitName = m_HUDSelectedUnitPanel.transform.FindChild("UnitName").GetComponent<SpriteText>();
			m_HUDLightButton = m_HUDSelectedUnitPanel.transform.FindChild("Light Button").GetComponent<UIButton>();
		}

		// The range ring and blocker ring are single shared instances, moved and rescaled onto
		// whichever unit is selected.
		m_radiusInst = (GameObject)Instantiate(m_radiusRing);
		m_radiusInst.active = false;
		// Base tint, kept so UpdateRing can dim the ring to half and restore it.
		m_radiusColor = m_radiusInst.GetComponent<Renderer>().material.GetColor("_TintColor");

		m_blockerRingInst = (GameObject)Instantiate(m_blockerRing);
		m_blockerRingInst.active = false;
	}

	/// <summary>
	/// Binds a HUD slot button to a placeable item and returns it, or returns null with a warning
	/// when no button exists for that index.
	/// </summary>
	private UIButton InitializeItem(IHumanPlacementItem item, int index)
	{
		Transform tempTransform = transform.parent.FindChild("HUD/UnitsPanel/Unit " + index + " button");
		
		UIButton tempButton = null;
		if(tempTransform != null)
		{
			tempButton = tempTransform.GetComponent<UIButton>();
		}
		
		if(tempButton == null)
		{
			Debug.LogWarning("HumanPlacement: More units available than buttons available!");
		}
		else
		{
			tempButton.gameObject.SetActiveRecursively(true);
			tempButton.Text = item.GetPlacementCost().ToString();
			// The id equals the button's index in m_allButtons, which lets OnUIButtonPressed look
			// the button up by id; buttons never bound are not added.
			tempButton.m_buttonId = m_allButtons.Count;
			tempButton.Data = item;
			m_allButtons.Add(tempButton);
		
			Transform item_buymore_text = tempButton.transform.FindChild("buymore_text");
			item_buymore_text.gameObject.active = false;
	
			GameObject icon = item.GetIcon();
			AutoSpriteBase icon_s = icon.GetComponent<AutoSpriteBase>();
			Transform item_icon_holder = icon_s.transform;
			item_icon_holder.parent = tempButton.transform;
			// Scales the icon so its sprite size fills the button exactly; the z of 0.1 sets it a
			// little behind the button face.
			item_icon_holder.localScale = new Vector3(tempButton.width / icon_s.width, tempButton.height / icon_s.height, 1f);
			item_icon_holder.localPosition = new Vector3(0, 0, 0.1f);
			item_icon_holder.localRotation = Quaternion.identity;
		}
		
		return tempButton;
    }

    /// <summary>
    /// Registers a unit prefab; a null button is still added to m_HUDUnitButtons, which
    /// UpdatePendingUnitHUD tolerates.
    /// </summary>
    private void InitializeUnitType(GameObject unitType, int index)
    {
        m_humanUnitTypes.Add(unitType);
        UIButton button = InitializeItem(unitType.GetComponent<HumanBase>(), index);
        m_HUDUnitButtons.Add(button);
    }

    /// <summary>
    /// Attack types exist only online: while disconnected the prefab is neither recorded nor given
    /// a button.
    /// </summary>
    private void InitializeAttackType(GameObject attackType, int index)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
        {
            return;
        }

        m_attackTypes.Add(attackType);
        UIButton button = InitializeItem(attackType.GetComponent<MPAttackDef>(), index);
        m_HUDMPButtons.Add(button);
    }
	
	/// <summary>
	/// Revokes pending units in the HUD.
	/// </summary>
	public void UpdatePendingUnitHUD()
	{
		// Resets each unit button's visual state to match its controlIsEnabled flag.
		for( int i = 0; i < m_HUDUnitButtons.Count; ++i )
		{
			UIButton currentB = m_HUDUnitButtons[ i ];
			if( currentB != null )
			{
				if( !currentB.controlIsEnabled )
				{
					currentB.SetControlState( UIButton.CONTROL_STATE.DISABLED );		
				}
				else
				{
					currentB.SetControlState( UIButton.CONTROL_STATE.NORMAL );
				}
			}
		}
	}

    /// <summary>
    /// Ends the in-progress attack. On success it charges the cost and uses up one consumable; in
    /// every case UpdateFunds re-enables the attack buttons that OnUIButtonPressed disabled.
    /// </summary>
    public void ReleasedMPAttack(bool bSuccess)
    {
        if (IsApplyingMPAttack == true)
        {
            MPAttackDef currentAttack = m_applyingMPAttack;
            m_applyingMPAttack=null;

            if (bSuccess == true)
            {
                if(!InfectedDebug.m_bDebugInfiniteMoney)
                {
                    // A debug infinite-money flag skips the charge but still refreshes the
                    // buttons.
                    UpdateFunds(-currentAttack.m_cost);

                    InfectedObjectCatalogue.ObjectInfoBase pInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(currentAttack);

                    if (pInfo.IsConsumable)
                    {
                        pInfo.CurrentConsumableCount--;
                    }
                }
                else
                {
                    UpdateFunds(0);
                }
            }
            else 
            {
                UpdateFunds(0);
            }
        }
    }

    public void OnBuyConsumable()
    {
        Debug.Log("HumanPlacement:OnBuyConsumable");
		UpdateFunds(0);
    }

	/// <summary>
	/// HUD button handler. An unavailable consumable opens the buy-confirm flow instead of
	/// selecting it; otherwise the current selection is committed and either an attack is armed or
	/// a new unit is created.
	/// </summary>
	public void OnUIButtonPressed(int buttonID)
	{
		UIButton button = m_allButtons[buttonID];


		
		InfectedObjectCatalogue.ObjectInfoBase iBase = SingletonResource<InfectedObjectCatalogue>.Instance.GetInfo((IPurchasable)button.Data);
		// Consumables that are out of stock stay clickable (UpdateFunds leaves them enabled) so
		// the click can start a purchase; OnBuyConsumable refreshes the buttons once the buy is
		// confirmed.
		if(!iBase.IsAvailable(false) && iBase.IsConsumable )
		{
			BuyConfirmManager zollarManager = UIZollarManager.Instance.m_buyConfirmManager;
			zollarManager.SetItem((IPurchasable) button.Data, "ingame_consumable");
			zollarManager.m_buyConfirmedDelegate = new BuyConfirmManager.GenericDelegate( this.OnBuyConsumable );
			zollarManager.BuyImmediate();
			
			return;
		}
		
		UnselectUnit();
		// Refreshes enabled states before checking this button, so a stale enabled flag cannot
		// slip through.
		UpdateFunds(0);
		if (!button.controlIsEnabled)
		{
			return;
		}

		if (button.Data is MPAttackDef)
		{
			if (IsApplyingMPAttack == true)
			{
				Debug.LogWarning("HumanPlacement:OnUIButtonPressed trying to MP Attack while another already exists");
			}

			MPAttackDef attackType = (MPAttackDef)button.Data;
			Debug.Log("selected MP Attack " + attackType.AttackName);

			m_applyingMPAttack = attackType;
			
			HUDManager.Hud.MPAttacking( attackType );

			// Disables every attack button until ReleasedMPAttack; UpdateFunds recomputes
			// controlIsEnabled for all slot buttons, so any call to it re-enables them.
			for (int ii = 0; ii < m_attackTypes.Count; ii++)
			{
				if (m_HUDMPButtons[ii] != null)
					m_HUDMPButtons[ii].controlIsEnabled = false;
			}
			
		}
		else
		{
			HumanBase hum = (HumanBase)button.Data;
			GameObject humType = hum.gameObject;
			CreateNewUnit(humType);
			
		}
	}

	public void StartDeleting()
	{
		Mode = PlacementMode.Deleting;
	}

	public void ClearDeleting()
	{
		Mode = PlacementMode.None;
	}

	public void Lock()
	{
		Mode = PlacementMode.Locked;
	}

	/// <summary>
	/// Leaves Deleting or any other mode untouched; only Locked goes back to None.
	/// </summary>
	public void Unlock()
	{
		if(Mode==PlacementMode.Locked)
			Mode=PlacementMode.None;
	}

	/// <summary>
	/// Updates the funds.
	/// </summary>
	/// <param name='change'>
	/// The change in your balance.
	/// </param>
	public void UpdateFunds(int change)
	{
		// In single player, funds freeze once the game is over; online they keep updating.
		if(LevelSetup.theLevel.GameOver && !PhotonNetwork.connected)
			return;

		// The balance changes only when a funds label is set and the change is nonzero;
		// UpdateFunds(0) just refreshes the unit count and button states.
		if (m_HUDFunds != null && change != 0)
		{
			Funds += change;
			m_HUDFunds.Text = Funds.ToString();
		}
		if (m_cntUnitsText != null)
		{
			m_cntUnitsText.Text = LevelSetup.theLevel.m_TotalHumans.ToString();
		}
		m_lastTotalHumans = LevelSetup.theLevel.m_TotalHumans;
		int ii;
		InfectedObjectCatalogue.ObjectInfoBase pInfo;
		// The loop stops at the first null button, so later buttons keep their old state.
		for (ii = 0; ii < m_allButtons.Count && m_allButtons[ii] != null; ii++)
		{
			UIButton button = m_allButtons[ii];
			if (ii < m_maxSlots)
			{
				if (!button.gameObject.active)
				{
					button.gameObject.SetActiveRecursively(true);
				}
				IHumanPlacementItem hpItem = button.Data as IHumanPlacementItem;

				pInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetInfo(button.Data as IPurchasable);

				Transform item_buymore_text = m_allButtons[ii].transform.FindChild("buymore_text");

				int cost = (button.Data as IHumanPlacementItem).GetPlacementCost();

				UICurrencyIcon icon = m_allButtons[ii].GetComponentInChildren<UICurrencyIcon>();

				// Four cases per button: an unavailable consumable stays enabled with its special
				// price and a buy-more label; any other unavailable item is disabled; an item not
				// placeable with the current funds is disabled; anything else is enabled with its
				// normal cost.
				if (pInfo.IsAvailable(false) == false)
				{
					if (pInfo.IsConsumable )
					{
						button.controlIsEnabled = true;
						button.Text = (button.Data as IPurchasable).GetPurchasableSpecialCost().ToString();
						if (item_buymore_text != null)
						{
							item_buymore_text.gameObject.active = true;
						}
						if (icon != null)
						{
							icon.SelectType(UICurrencyIcon.eType.ZIOMONDS);
						}
					}
					else
					{
						button.controlIsEnabled = false;
						if (item_buymore_text != null)
						{
							item_buymore_text.gameObject.active = false;
						}
					}
				}
				else if (!hpItem.IsPlaceable(Funds))
				{
					// Dim buttons for buildings user don't have enough funds for
					if (icon != null)
					{
						icon.SelectType(UICurrencyIcon.eType.ZOLLARS);
					}
					if (item_buymore_text != null)
					{
						item_buymore_text.gameObject.active = false;
					}
					button.controlIsEnabled = false;
				}
				else
				{
					// Enable the button again
					if (item_buymore_text != null)
					{
						item_buymore_text.gameObject.active = false;
					}
					if (icon != null)
					{
						icon.SelectType(UICurrencyIcon.eType.ZOLLARS);
					}

					button.controlIsEnabled = true;
					button.Text = cost.ToString();
				}
			}
			else
			{
				// turn off extra buttons
				button.gameObject.SetActiveRecursively(false);
			}
	
		}

		// Online, the new balance is reported to the local network player after every refresh.
		if (PhotonNetwork.connectionState != ConnectionState.Disconnected && NetPlayer.LocalPlayer != null)
			NetPlayer.LocalPlayer.ReportFunds(Funds);

	}

	public void LightSelectedOnFire()
	{
		if (m_selectedUnit == null)
		{
			return;
		}

		// Only blockades can be set alight; for other units this does nothing and keeps the
		// selection.
		HumanBlockade blockade = m_selectedUnit as HumanBlockade;
		
		if (blockade != null)
		{
			blockade.LightOnFire();

			UnselectUnit();
		}
	}

	public void SellSelected()
	{
		if (m_selectedUnit == null)
		{
			return;
		}
		HumanBase humanBase = m_selectedUnit;
		// Unselecting first commits the unit's pending placement and clears m_selectedUnit before
		// the object is destroyed.
		UnselectUnit();

		if(LevelSetup.theLevel.InvasionStarted && m_recorder != null) 
        {
            m_recorder.ReportUnitSold(humanBase);
		}
		
		// Before the invasion starts the refund is the full purchase cost; after that it is
		// SellValue. ShowSelectedUnitPanel shows the same figure on the sell button.
		int sellValue = humanBase.SellValue;
		if (!LevelSetup.theLevel.InvasionStarted)
		{
			sellValue = humanBase.m_cost;
		}

		Destroy(humanBase.gameObject);
		UpdateFunds(sellValue);
	}

	public void UpgradeSelected()
	{
		if (m_selectedUnit == null)
		{
			return;
		}

		if (m_selectedUnit.CanUpgrade == false)
		{
			Debug.Log("WTF tried to upgrade a thing that cannot be upgraded");
			return;
		}

		if(!InfectedDebug.m_bDebugInfiniteMoney)
		{
			UpdateFunds(-m_selectedUnit.UpgradeCost);
		}

		m_selectedUnit.Upgrade();
		// Sell and upgrade stay disabled while the upgrade runs; LateUpdate re-enables them from
		// IsUpgrading.
		m_HUDSellButton.controlIsEnabled = false;
		m_HUDUpgradeButton.controlIsEnabled = false;
		
		m_PauseSelectedPanelMgr.Dismiss();
	}

	/// <summary>
	/// Expects the selection to be a blockade, since only blockades show the repair button; the
	/// prorated cost is truncated to int before it is charged.
	/// </summary>
	public void RepairSelected()
	{
		if (m_selectedUnit == null)
		{
			return;
		}
		HumanBlockade blockade = m_selectedUnit as HumanBlockade;
		if(!InfectedDebug.m_bDebugInfiniteMoney)
		{
			UpdateFunds(-(int)blockade.ProRatedCost);
		}
		blockade.StartRepairs();
		m_HUDRepairButton.controlIsEnabled = false;
	}

	/// <summary>
	/// Hands an existing unit to the player for repositioning. The unit is unplaced and parked in
	/// m_pendingPlacement, then HandleClickStart selects it on the next click; the camera zooms out
	/// to the level's far snap height meanwhile.
	/// </summary>
	public void PlaceOtherUnit(HumanBase human)
	{
		// Ignored while placement is forced (PlacingRequired).
		if (Mode == PlacementMode.PlacingRequired)
		{
			return;
		}
		UnselectUnit();

		human.m_player = this;
		human.RevokePlacement();
		m_pendingPlacement = human;
		human.UpdateHUDPosition();
		
		m_bFirstSelection = true;
		GameInputBase.Instance.m_gameCam.SetZoom(LevelSetup.theLevel.m_CamsnapFarHeight);
	}

	public void CreateNewUnit(GameObject baseType)
	{
		if (LevelSetup.theLevel.GameOver)
			return;

		// Only one unit can be created per frame, since SelectUnit sets m_bJustSelected.
		if (m_bJustSelected )
		{
			return;
		}
		UnselectUnit();
		
		// The unit is spawned at the origin; StartTranslating(true) and the next UpdateTranslating
		// move it under the cursor.
		GameObject human = PrefabInfo.Instantiate(baseType, Vector3.zero, baseType.transform.rotation);
		human.name = "A " + baseType.name;
		HumanBase humanBase = human.GetComponent<HumanBase>();
		humanBase.m_player = this;
		humanBase.RevokePlacement();
		
		// firstSelection true marks the unit as unpaid until CommitSelection accepts it.
		SelectUnit(humanBase, true);
		StartTranslating(true);
	}
	
	public void CreateNewUnitTwoStep(GameObject baseType)
	{
		m_pendingUnit = baseType;
	}

	public void CreateNewUnit(int humanUnitIndex)
	{
		// Index values past the unit list, and any call after game over, are ignored.
		if (humanUnitIndex >= m_humanUnitTypes.Count || LevelSetup.theLevel.GameOver)
		{
			return;
		}
		CreateNewUnit(m_humanUnitTypes[humanUnitIndex]);
	}

	/// <summary>
	/// Creates the armed two-step prefab if there is one; inputPos is not used.
	/// </summary>
	public bool TryToCreateUnitAtPos(Vector3 inputPos)
	{
		if (m_pendingUnit != null)
		{
			CreateNewUnit(m_pendingUnit);
			return true;
		}
		return false;
	}

    /// <summary>
    /// Returns the unit under the screen point, or null with no camera, during PlacingRequired, or
    /// on a miss.
    /// </summary>
    public HumanBase PickUnit(Vector3 inputPos)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return null;
        }

        if (Mode == PlacementMode.PlacingRequired)
        {
            return null;
        }

        RaycastHit hit = new RaycastHit();
        Ray ray = cam.ScreenPointToRay(inputPos);
        HumanBase hb = null;
        if (Physics.Raycast(ray, out hit, 1000f, 3328))
        {
            hb = hit.collider.gameObject.GetComponent<HumanBase>();
            
            // When the ray hits the placement surface itself rather than a unit, it falls back to
            // a radius search around the hit point. The radius grows with camera height: with min
            // 1, max 3 and max height 1000, a camera at y = 500 searches radius 2, and heights
            // above 1000 stay at 3 because Lerp clamps.
            if (hb == null && hit.collider.gameObject.GetComponent<HumanPlacement>())
            {
                SkyCam skyCam = cam.GetComponent<SkyCam>();
                float humSelectRad = Mathf.Lerp(m_minSelectRad, m_maxSelectRad, skyCam.transform.position.y / m_unitPickRadExpandMaxHeight);
                hb = HumanBase.HumanIsInTheWay(hit.point, humSelectRad);
            }

            if (hb != null)
            {
                return hb;
            }
        }
		return null;
	}

    /// <summary>
    /// Click-start priority: a pending unit from PlaceOtherUnit, then an armed two-step prefab,
    /// then picking a different unit. After that comes the translate/rotate ring for a selected
    /// box-collider unit, and finally re-dragging or unselecting. Returns false only with no camera
    /// or no selection.
    /// </summary>
    public bool HandleClickStart(Vector3 inputPos)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return false;
        }

        
        if (m_pendingPlacement != null)
        {
            SelectUnit(m_pendingPlacement, false);
            StartTranslating(true);
            m_pendingPlacement = null;
            return true;
        }
        
        if (m_pendingUnit != null)
        {
			CreateNewUnit(m_pendingUnit);
            return true;
        }
        
        HumanBase pickedHB = PickUnit(inputPos);

        if (pickedHB != null)
        {
            if (pickedHB != m_selectedUnit)
            {
                SelectUnit(pickedHB, false);
                if (!LevelSetup.theLevel.InvasionStarted)
                {
                    StartTranslating(false);
                }
                return true;
            }
        }

        // Unity's bool conversion of the unit is false when it is null or destroyed.
        if (m_selectedUnit == false)
        {
            return false;
        }

        // The ring test applies before the invasion, or during it while a freshly bought unit is
        // still unplaced.
        if (LevelSetup.theLevel.InvasionStarted == false || m_bFirstSelection == true)
        {
            if (m_selectedUnit.collider is BoxCollider)
            {
                Vector3 mousePosAsVector = Vector3.zero;
                RaycastHit hit = new RaycastHit();
                Ray ray = cam.ScreenPointToRay(inputPos);
                // If the ground ray misses, the distance is measured from the world origin.
                if (Physics.Raycast(ray, out hit, 1000f, PLACEMENT_LAYER))
                {
                    mousePosAsVector = hit.point;
                }

                // With the default radii 12 and 20 and a blocker scale of 1, a click 10 units from
                // the unit drags it, one 15 away rotates it, and one 25 away unselects it.
                float clickRadius = (mousePosAsVector - m_selectedUnit.transform.position).magnitude;

                if (clickRadius < m_blockerRingTranslateRadius * m_blockerScale)
                {
                    StartTranslating(false);
                }
                else if (clickRadius < m_blockerRingRotateRadius * m_blockerScale)
                {
                    StartRotating();
                }
                else
                {
                    UnselectUnit();
                }
                return true;
            }
        }

        // Before the invasion, clicking the selected unit again restarts the drag; any other click
        // commits and unselects.
        if (LevelSetup.theLevel.InvasionStarted == false && pickedHB == m_selectedUnit)
        {
            StartTranslating(false);
        }
        else
        {
            UnselectUnit();
        }

        return true;
    }

	/// <summary>
	/// Releasing the click finishes a drag or rotation; other modes are left alone and the call
	/// always reports the click as handled.
	/// </summary>
	public bool HandleClickEnd(Vector3 inputPos)
	{
		switch (Mode)
		{
		case PlacementMode.Translating:
			EndTranslating();
			break;

		case PlacementMode.Rotating:
			EndRotating();
			break;
		}
		return true;
	}

	/// <summary>
	/// Swaps the single active camera; the old index is deactivated first, so passing the current
	/// index keeps it active.
	/// </summary>
	public void ActivateCamera(int i)
	{
		cameras[ActiveCameraIdx].active = false;
		cameras[i].active = true;
		ActiveCameraIdx = i;
	}

	/// <summary>
	/// Places the shared rings over the selected unit each frame: the blocker ring for blockades,
	/// the range ring for attackers.
	/// </summary>
	private void UpdateRing()
	{
		if (m_selectedUnit == null)
		{
			return;
		}

		HumanBlockade blockade = m_selectedUnit as HumanBlockade;
		if (blockade)
		{
			Vector3 pos = m_selectedUnit.transform.position;
			pos.y += 0.75f;
			m_blockerRingInst.transform.position = pos;
			BoxCollider bc = blockade.collider as BoxCollider;
			Vector3 extents = bc.extents;
			// The scale is the largest collider extent divided by 6: extents (3, 1, 9) give 1.5,
			// so the ring scale becomes 30 and the click radii become 18 and 30.
			m_blockerScale = Mathf.Max(extents.y, Mathf.Max(extents.x,extents.z)) / 6f;
			m_blockerRingInst.transform.localScale = new Vector3(m_blockerRingScale * m_blockerScale, m_blockerRingScale * m_blockerScale, m_blockerRingScale * m_blockerScale); 
		}
		else
		{
			HumanBaseAttacker attacker = m_selectedUnit.GetComponent<HumanBaseAttacker>();
			if (attacker!=null)
			{
				Vector3 pos = m_selectedUnit.transform.position;
				pos.y += 0.75f;
				m_radiusInst.transform.position = pos;
				m_radiusInst.transform.localScale = new Vector3(attacker.m_attackRadius,
				                                              attacker.m_attackRadius,
				                                              attacker.m_attackRadius);
				// The range ring is tinted at half strength while the position is invalid or
				// overlaps another human.
				if (attacker.Owner.HasOverlappingHumans() || attacker.Owner.m_bSelected==HumanBase.SelectState.Invalid)
				{
					m_radiusInst.GetComponent<Renderer>().material.SetColor("_TintColor",m_radiusColor*0.5f);
				}
				else
				{
					m_radiusInst.GetComponent<Renderer>().material.SetColor("_TintColor",m_radiusColor);
				}
			}
		}
	}

	private void ShowSelectedUnitPanel()
	{
		// VIPs and power placement proxies never get the panel.
		if (m_PauseSelectedPanelMgr == null || m_selectedUnit == null || m_selectedUnit is HumanVIP || m_selectedUnit is Power_PlacementProxy)
			return;

		m_PauseSelectedPanelMgr.BringIn( m_HUDSelectedUnitPanel );

		m_radiusInst.active = false;
		m_HUDSelectedUnitName.Text = m_selectedUnit.UnitName;

		if (m_selectedUnit is HumanBlockade)
		{
			// Blockades show repair only after the invasion starts, and light only if the level
			// allows blockade fire; they never show upgrade.
			m_HUDRepairButton.gameObject.SetActiveRecursively(LevelSetup.theLevel.InvasionStarted);
			m_HUDUpgradeButton.gameObject.SetActiveRecursively(false);
			m_HUDLightButton.gameObject.SetActiveRecursively(LevelSetup.theLevel.m_bOptSetBlockadeFire && LevelSetup.theLevel.InvasionStarted);
			m_HUDSellButton.gameObject.SetActiveRecursively(!m_bSellingDisabled);
		}
		else
		{
			m_HUDRepairButton.gameObject.SetActiveRecursively(false);
			m_HUDUpgradeButton.gameObject.SetActiveRecursively(m_selectedUnit.IsUpgradable);
			// Starts disabled; LateUpdate enables it once the upgrade is affordable.
			m_HUDUpgradeButton.controlIsEnabled = false;
			m_HUDLightButton.gameObject.SetActiveRecursively(false);
			m_HUDSellButton.gameObject.SetActiveRecursively(!m_bSellingDisabled);
			if (m_selectedUnit.GetComponent<HumanBaseAttacker>() != null)
			{
				m_radiusInst.active = true;
			}
		}

		if (!LevelSetup.theLevel.InvasionStarted)
		{
			m_HUDSellButton.Text = "+" + m_selectedUnit.m_cost;
		}
		else
		{
			m_HUDSellButton.Text = "+" + m_selectedUnit.SellValue;
		}
	}

	private void HideSelectedUnitPanel()
	{
		if ( m_PauseSelectedPanelMgr != null && m_PauseSelectedPanelMgr.CurrentPanel != null )
			m_PauseSelectedPanelMgr.Dismiss();
	}

	void LateUpdate()
	{
		if (HUDManager.Hud)
		{
			HUDManager.Hud.ManualUpdate();
		}
		
		// Catches changes in the human count made elsewhere, refreshing the count label and button
		// limits.
		if(m_lastTotalHumans != m_LevelSetup.m_TotalHumans)
		{
			UpdateFunds(0);
		}
		
		// Panel buttons are only refreshed while a panel is shown and a placed unit sits in
		// Selected mode; otherwise the panel is hidden.
		if (m_HUDSelectedUnitPanel != null && m_PauseSelectedPanelMgr.CurrentPanel != null)
		{
			if (LevelSetup.theLevel.GameOver)
			{
				HideSelectedUnitPanel();
				return;
			}
			if (m_selectedUnit != null && Mode == PlacementMode.Selected && !m_bFirstSelection)
			{
				if (m_selectedUnit is HumanBlockade)
				{
					HumanBlockade blockade = m_selectedUnit as HumanBlockade;
					
					// The same flag is reused: sell needs the blockade not upgrading and not on
					// fire, and repair also needs it damaged and its prorated cost within the
					// funds.
					bool canSell = !(m_selectedUnit.IsUpgrading || blockade.IsBlockadeOnFire);
					
					if (canSell != m_HUDSellButton.controlIsEnabled) { m_HUDSellButton.controlIsEnabled = canSell; }
					canSell = canSell && m_selectedUnit.NormalizedHealth < 1f;
					canSell = canSell && blockade.ProRatedCost <= Funds;
					if (canSell != m_HUDRepairButton.controlIsEnabled)
					{
						m_HUDRepairButton.controlIsEnabled = canSell;
					}
					// Sets the light button to the opposite of the fire state, writing only when
					// it currently matches.
					if (blockade.IsBlockadeOnFire == m_HUDLightButton.controlIsEnabled &&
						LevelSetup.theLevel.m_bOptSetBlockadeFire )
					{
						m_HUDLightButton.controlIsEnabled = !blockade.IsBlockadeOnFire;
					}

					m_HUDRepairButton.Text = string.Empty + ((int)(m_selectedUnit as HumanBlockade).ProRatedCost) + string.Empty;
					
				}
				else if ( m_selectedUnit.CanUpgrade == false ||  m_selectedUnit.m_upgradeCostsTime[m_selectedUnit.UpgradeLevel].cost > Funds )
				{
					m_HUDSellButton.controlIsEnabled = true;
					m_HUDUpgradeButton.controlIsEnabled = false;
					string buttonText = string.Empty;
					if(m_selectedUnit.UpgradeCost>0)
					{
						buttonText += string.Empty + m_selectedUnit.UpgradeCost + string.Empty;
					}
					m_HUDUpgradeButton.Text = buttonText;
				}
				else
				{
					m_HUDSellButton.controlIsEnabled = !m_selectedUnit.IsUpgrading;;
					m_HUDUpgradeButton.controlIsEnabled = !m_selectedUnit.IsUpgrading;
					if(!m_selectedUnit.IsUpgrading)
					{
						m_HUDUpgradeButton.Text = string.Empty + m_selectedUnit.UpgradeCost + string.Empty;
					}
				}

				// Keeps the panel at the unit's HUD position, with a fixed depth of 0.4.
				Vector3 currentLocal = m_selectedUnit.HUDPos;
				currentLocal.z = 0.4f;
				m_HUDSelectedUnitPanel.transform.localPosition = currentLocal;
			}
			else
				HideSelectedUnitPanel();
		}
		// Skipped on the game-over return above; ManualUpdate also clears this flag.
		m_bJustSelected = false;
	}

	/// <summary>
	/// Begins dragging the selected unit and unplaces it, logging a warning without changing mode
	/// if nothing is selected.
	/// </summary>
	public void StartTranslating(bool noOffset)
	{
		HideSelectedUnitPanel();

		InitAutoZoom();
		InitAutoPan();
		if (m_selectedUnit != null)
		{
			Mode = PlacementMode.Translating;
			m_selectedUnit.RevokePlacement();
		}
		else
		{
			Debug.LogWarning("HumanPlacement: no selected unit in start translating??");
			return;
		}
		if (noOffset)
		{
			// The fixed offset puts a new unit 3 units along +z from the cursor's ground point,
			// because UpdateTranslating subtracts it.
			m_translatingLocalOffset = new Vector3(0,0,-3f);
		}
		else
		{
			// calculate the mouse offset
			Camera cam = Camera.main;
			Vector3 mousePosAsVector = Vector3.zero;
			RaycastHit hit = new RaycastHit();
			Ray ray = cam.ScreenPointToRay(Input.mousePosition);
			if (Physics.Raycast(ray, out hit, 1000f, PLACEMENT_LAYER))
			{
				mousePosAsVector = hit.point;
			}
			m_translatingLocalOffset = mousePosAsVector - m_selectedUnit.transform.position;
			// Height is zeroed so the offset never lifts or sinks the unit.
			m_translatingLocalOffset.y = 0f;
		}
	}

	public void EndTranslating()
	{
		if (!m_bFirstSelection)
			ShowSelectedUnitPanel();

		Mode = PlacementMode.Selected;
		// Sphere-collider units and power proxies are committed as soon as they are dropped, and
		// unselected if rejected. Other units stay selected so HandleClickStart can offer the
		// ring.
		if (m_selectedUnit.collider is SphereCollider || m_selectedUnit is Power_PlacementProxy)
		{
			if (!CommitSelection())
			{
				UnselectUnit();
			}
		}
		// VIPs are always unselected after a drop, which also commits them.
		if (m_selectedUnit is HumanVIP)
		{
			UnselectUnit();
		}
	}

	public void StartRotating()
	{
		HideSelectedUnitPanel();

		Mode = PlacementMode.Rotating;

		// The screen-space center of the unit that rotation angles are measured around.
		m_rotatingCenter = Camera.main.WorldToScreenPoint(m_selectedUnit.transform.position);

		Vector3 len = Input.mousePosition - m_rotatingCenter;
		len = new Vector3(len.x,0,len.y);
		m_rotationStartMouseFacing = len;

		m_rotatingStartRot = m_selectedUnit.transform.rotation;
		m_selectedUnit.RevokePlacement();
	}

	private void UpdateRotating()
	{

		Vector3 mouseFacing = Input.mousePosition - m_rotatingCenter;
		mouseFacing = new Vector3(mouseFacing.x,0,mouseFacing.y);
		// A cursor exactly on the center gives no direction, so the frame is skipped.
		if (mouseFacing.x == 0 && mouseFacing.z == 0)
		{
			return;
		}

		// Both vectors lie in the XZ plane, so the delta turns about the vertical axis: a start
		// facing of (1,0,0) and a current facing of (0,0,1) give a quarter turn, applied on top of
		// the starting rotation.
		Quaternion gUnitRotation = Quaternion.FromToRotation(m_rotationStartMouseFacing,mouseFacing);
		
		m_selectedUnit.transform.rotation = gUnitRotation * m_rotatingStartRot;

		if (m_selectedUnit.HasOverlappingHumans())
		{
			m_selectedUnit.SetVisualStyle(UnitBase.VisualStyle.PLACEMENT_BAD);
		}
		else
		{
			m_selectedUnit.SetVisualStyle(UnitBase.VisualStyle.PLACEMENT_OK);
		}
	}

	public void EndRotating()
	{
		Mode = PlacementMode.Selected;
	}

	/// <summary>
	/// Commits the selected unit's placement and reports whether it was accepted. An overlapping or
	/// invalid position is rejected: proxies snap to the nav mesh, unpaid new units are destroyed,
	/// and placed units return to their starting transform.
	/// </summary>
	public bool CommitSelection()
	{
		HumanBase.SelectState oldState = m_selectedUnit.m_bSelected;
		m_selectedUnit.m_bSelected = HumanBase.SelectState.None;
		m_selectedUnit.SetVisualStyle(UnitBase.VisualStyle.NORMAL);
		// CommitPlacement runs before the validity check, and a rejected unit is moved back
		// afterwards.
		m_selectedUnit.CommitPlacement(true);

        // Sends a placed-unit analytics event, named for multiplayer or single player.
        Dictionary<string, string> FlurryParams = new Dictionary<string, string>();
        FlurryParams.Add("unit", m_selectedUnit.name);
        if (PhotonNetwork.connected)
        {
            Util_GameObject.FlurryEventWithParamsAndPlayerLevel("MP_placed_unit", FlurryParams, false);
        }
        else
        {
            Util_GameObject.FlurryEventWithParamsAndPlayerLevel("SP_placed_unit", FlurryParams, false);
        }
		if (m_selectedUnit.HasOverlappingHumans() || oldState == HumanBase.SelectState.Invalid)
		{
			if ( m_selectedUnit is Power_PlacementProxy )
			{
				 m_selectedUnit.transform.position =  NavMesh.Instance.ClosestOnMesh( m_selectedUnit.transform.position );
			}
			else
			{
				if( m_bFirstSelection )
				{
					// delete cause there's nothing to restore,
					Destroy( m_selectedUnit.gameObject );
					m_selectedUnit = null;
				}
				else
				{
					m_selectedUnit.transform.position = m_startingPosition;
					m_selectedUnit.transform.rotation = m_startingRotation;
				}
			}
			return false;
		}
        
        if( m_selectedUnit is Power_PlacementProxy )
        {
            SFXCountCap.PlayRandomOneShot( SFXCountCap.eCapGroups.VO, gameObject, ( (Power_PlacementProxy)m_selectedUnit ).m_owner.m_placementSounds );
        }

		// Challenge editing skips all charging, recording and sounds.
		if (!LevelSetup.theLevel.m_bChallengeEdit)
		{
			if (m_bFirstSelection)
			{
				m_bFirstSelection = false;
				
				if (!InfectedDebug.m_bDebugInfiniteMoney)
				{
					PrefabInfo prefabInfo = m_selectedUnit.GetComponent<PrefabInfo>();
					
					if (prefabInfo != null)
					{
						// The consumable count is read from the catalogue entry of the prefab the
						// unit was made from, not of the instance.
						InfectedObjectCatalogue.UnitInfo pInfo = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(prefabInfo.m_prefab.GetComponent<HumanBase>());
						
						if (pInfo.IsConsumable)
						{
							pInfo.CurrentConsumableCount--;
						}
					}
					UpdateFunds(-m_selectedUnit.m_cost);
				}
				
				if(LevelSetup.theLevel.InvasionStarted && m_recorder != null)
				{
					m_recorder.ReportUnitPlaced(m_selectedUnit);
				}
				
				SFXCountCap.PlayRandomOneShot( SFXCountCap.eCapGroups.VO, gameObject, m_selectedUnit.m_placementSounds );
			}
		}

		return true;
	}

	public void SelectUnit(HumanBase thing, bool firstSelection)
	{
		// Refused during game over, while the loading object exists, or when a unit was already
		// selected this frame.
		if ((m_bJustSelected && m_selectedUnit != null) ||
		    LevelSetup.theLevel.GameOver ||
			m_loadingObj != null )
		{
			return;
		}
		// Commits and clears any previous selection before taking the new one.
		UnselectUnit();

		m_pendingUnit = null;
		UpdatePendingUnitHUD();
		
		
		m_bFirstSelection = firstSelection;
		
		// Recorded before any drag so a rejected commit can restore it.
		m_startingPosition = thing.transform.position;
		m_startingRotation = thing.transform.rotation;
		Mode = PlacementMode.Selected;
		m_selectedUnit = thing;
		
		m_selectedUnit.m_bSelected = HumanBase.SelectState.Selected;
		
		// The blocker ring shows for blockades, except for already-placed ones once the invasion
		// has started.
		m_blockerRingInst.active = m_selectedUnit is HumanBlockade && !(LevelSetup.theLevel.InvasionStarted && !m_bFirstSelection);

		if (!LevelSetup.theLevel.m_bChallengeEdit)
		{
			ShowSelectedUnitPanel();

			HumanVIP humanvip = m_selectedUnit as HumanVIP;

			// Before the invasion, when VIP moving is enabled, projects the VIP's allowed move
			// circle around its starting location.
			if (humanvip != null && !LevelSetup.theLevel.InvasionStarted && LevelSetup.theLevel.m_bOptMoveVIPS ) // show projector
			{
				Vector3 pos = humanvip.m_startingLoc;
				pos.y += 0.5f;
				float rad = humanvip.m_moveRadius;
				this.GetComponent<PlacementMesh>().MoveVIPProjector(pos, rad);
			}
		}
		
		m_bJustSelected = true;
	}

	/// <summary>
	/// Commits any selection (which may move it back or destroy it), hides the panel buttons, and
	/// resets state. Mode becomes None whatever it was, Locked and Deleting included.
	/// </summary>
	private void UnselectUnit()
	{
		if (m_selectedUnit != null)
		{
			CommitSelection();
		}

		if (!LevelSetup.theLevel.m_bChallengeEdit)
		{
			m_HUDRepairButton.gameObject.SetActiveRecursively(false);
			m_HUDUpgradeButton.gameObject.SetActiveRecursively(false);
			m_HUDLightButton.gameObject.SetActiveRecursively(false);
			m_HUDSellButton.gameObject.SetActiveRecursively(false);
		}

		this.GetComponent<PlacementMesh>().DisableVIPProjector();

		Mode = PlacementMode.None;
		m_radiusInst.active = false;
		m_blockerRingInst.active = false;
		m_selectedUnit = null;
		m_bFirstSelection = false;
	}

	/// <summary>
	/// Per-frame driver. With no unit selected, any mode other than None, Deleting and Locked
	/// included, is reset through UnselectUnit; otherwise the current mode's update runs and the
	/// rings follow the unit.
	/// </summary>
	public void ManualUpdate()
	{
		if (m_selectedUnit == null)
		{
			if (Mode != PlacementMode.None)
			{
				UnselectUnit();
			}
			return;
		}
		else
		{
			switch (Mode)
			{
				case PlacementMode.Rotating:
				{
					UpdateRotating();
				}
				break;

				case PlacementMode.Translating:
				{
					UpdateTranslating();
				}
				break;

				case PlacementMode.Selected:
				{
					UpdateSelected();
				}
				break;

				default:
				break;
			}
			
			UpdateRing();
		}
		m_bJustSelected = false;
	}

	/// <summary>
	/// Ends a drag or rotation the same way a click release would.
	/// </summary>
	public void CancelActionInput()
	{
		switch (Mode)
		{
			case PlacementMode.Rotating:
			{
				EndRotating();
			}
			break;
			case PlacementMode.Translating:
			{
				EndTranslating();
			}
			break;
			case PlacementMode.Selected:
			default:
			break;
		}
	}


	GameObject m_loadingObj;

	public PlayerRecorder m_recorder;

	private bool m_autoPanUnblocked = false;

	private void InitAutoPan()
	{
		m_autoPanUnblocked = false;
	}
	

	/// <summary>
	/// Pans the camera while the cursor sits near the screen edge during a drag. Panning waits
	/// until CheckUIBlockers first returns false, so a drag that begins over the HUD does not pan
	/// until the cursor leaves it.
	/// </summary>
	private void UpdateAutoPan()
	{
		Vector3 screenPos = Input.mousePosition;

        if (!m_autoPanUnblocked)
        {
            bool unblocked = GameInputUIBlocker.CheckUIBlockers(screenPos);
            if (unblocked)
            {
                return;
            }
            else
            {
                m_autoPanUnblocked = true;		
            }
        }

		Vector2 normPos = new Vector2(screenPos.x / Screen.width, screenPos.y / Screen.height);

		// Edge bands are 5% of the width and 10% of the height.
		Vector2 borderAmt = new Vector2(0.05f, 0.1f);
		
		Vector2 panAmt = Vector2.zero;
		float panSpeed = 600f;
		
		// clip to boundaries, but prolly should've launched raycasts on the editor window
		for (int i = 0; i < 2; i++)
		{
			if (normPos[i] < borderAmt[i])
			{
				panAmt[i] -= panSpeed;
			}
			if (normPos[i] > (1f-borderAmt[i]))
			{
				panAmt[i] += panSpeed;
			}
		}

		if (panAmt == Vector2.zero)
		{
			return;
		}
		
		if (!m_autoZoomTriggered)
		{
			InitAutoZoom();
		}
		
		// Negated and scaled by frame time: with the cursor at 2% of the width, x gets 600 ×
		// deltaTime, about 10 units per frame at 60 fps.
		GameInputBase.Instance.m_gameCam.ApplyPanInput((Vector3)(-panAmt * Time.deltaTime));
	}

	float m_autoZoomOldLevel;
	bool m_autoZoomTriggered = false;

	private void InitAutoZoom()
	{
	}

	private void UpdateAutoZoom()
	{
	}

	/// <summary>
	/// Moves the dragged unit to the cursor's ground point minus the grab offset and marks it valid
	/// or invalid. If the ground ray misses, the unit stays where it is.
	/// </summary>
	private void UpdateTranslating()
	{
		Vector3 screenPos = Input.mousePosition;

		UpdateAutoPan();
		UpdateAutoZoom();

		// check the position against the UI
		bool blocked = GameInputUIBlocker.CheckUIBlockers(screenPos);

		if (blocked)
		{
			m_selectedUnit.SetVisualStyle(UnitBase.VisualStyle.PLACEMENT_BAD);
		}

		Camera cam = Camera.main;
		RaycastHit hit = new RaycastHit();
		Ray ray = cam.ScreenPointToRay(screenPos);

		if (Physics.Raycast(ray, out hit, 1000f, PLACEMENT_LAYER))
		{
			Vector3 flattenedWorldSpace = hit.point - m_translatingLocalOffset;
			
			HumanVIP hum = m_selectedUnit as HumanVIP;

			if (hum != null)
			{
				// VIPs cannot be moved once the invasion has started; the drag ends at once.
				if (LevelSetup.theLevel.InvasionStarted)
				{
					EndTranslating();
					return;
				}

				Vector3 toPos = flattenedWorldSpace - hum.m_startingLoc;
				toPos.y = 0;

				float toMag = toPos.magnitude;
				float rad = hum.m_moveRadius;

				// Clamps a VIP to its move circle. With its start at the origin, radius 5 and
				// target (6,0,8), the distance is 10 and the point becomes (3,0,4); a downward ray
				// from 50 above then finds the ground, and a miss abandons this frame.
				if (toMag > rad)
				{
					Vector3 newPos = hum.m_startingLoc + (toPos / toMag) * rad;
					newPos.y += 50;

					if (!Physics.Raycast(newPos, new Vector3(0, -1, 0), out hit, 1000f, PLACEMENT_LAYER))
					{
						return;
					}
					flattenedWorldSpace = hit.point;
				}
			}
			
			// The unit keeps its current height; only x and z follow the cursor.
			flattenedWorldSpace.y = m_selectedUnit.transform.position.y;
			m_selectedUnit.transform.position = flattenedWorldSpace;

			// use nav mesh for valid positions
			bool blockedByVoid =  NavMesh.Instance.FindMeshPoly(NavMesh.Instance.ToNav(flattenedWorldSpace)) < 0;

			m_selectedUnit.m_bSelected = HumanBase.SelectState.Selected;

			Collider collider = m_selectedUnit.collider;
			if (blockedByVoid || blocked)
			{
				// Invalid makes CommitSelection reject the drop.
				m_selectedUnit.m_bSelected = HumanBase.SelectState.Invalid;
				m_selectedUnit.SetVisualStyle(UnitBase.VisualStyle.PLACEMENT_BAD);
			}
			else if (collider != null)
			{
				if (collider is SphereCollider)
				{
					if (m_selectedUnit.HasOverlappingHumans())
					{
						m_selectedUnit.SetVisualStyle(UnitBase.VisualStyle.PLACEMENT_BAD);
					}
					else
					{
						m_selectedUnit.SetVisualStyle(UnitBase.VisualStyle.PLACEMENT_OK);
					}
				}
				else if (collider is BoxCollider)
				{
					if (m_selectedUnit.HasOverlappingHumans())
					{
						m_selectedUnit.SetVisualStyle(UnitBase.VisualStyle.PLACEMENT_BAD);
					}
					else
					{
						m_selectedUnit.SetVisualStyle(UnitBase.VisualStyle.PLACEMENT_OK);
					}
				}
				else
				{
					Debug.LogError("ERROR: unsupported collider type on human unit");
				}
			}
			else
			{
				// no collider?  planning ahead maybe
				m_selectedUnit.SetVisualStyle(UnitBase.VisualStyle.PLACEMENT_OK);
			}
			m_selectedUnit.UpdateHUDPosition();
		}
	}

	/// <summary>
	/// Keeps the range ring's size in step with the attacker's current radius, which may change
	/// after an upgrade.
	/// </summary>
	private void UpdateSelected()
	{
		HumanBaseAttacker attacker = m_selectedUnit.GetComponent<HumanBaseAttacker>();
		if (attacker != null)
		{
			m_radiusInst.transform.localScale = new Vector3(attacker.m_attackRadius,attacker.m_attackRadius,attacker.m_attackRadius);
		}
	}
}
