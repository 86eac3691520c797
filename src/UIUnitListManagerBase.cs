using UnityEngine;

public abstract class UIUnitListManagerBase : MonoBehaviour
{
	#region VARIABLES


	#region PUBLIC_VARIABLES
	public UIUnitInfoController		m_unitInfoController;

	// variables for ui impact
	public float					progBarFillDuration;

	// Lists
	public GameObject 				m_unitItemPrefab;
	public GameObject				m_HUDIconPrefab;
	public GameObject				m_SpecialPurchaseIconPrefab;
	protected PackedSprite			attackIconSprite;
	public GameObject				m_HUDIconAttackPrefab;
	protected PackedSprite			unitIconSprite;
	public UIScrollList 			m_unitsList;
	public UIScrollList 			m_attacksList;
	#endregion // PUBLIC_VARIABLES


	#region PRIVATE_PROTECTED_VARIABLES

	// tracking flags
	private bool m_bInitialized					= false;


	#endregion // PRIVATE_PROTECTED_VARIABLES


	#endregion // VARIABLES

	/// <summary>
	/// 	Called directly from unityEngine
	/// </summary>
	/// <description>
	/// 	Awake is always called before any Start functions
	/// 	This allows you to order initialization of scripts
	/// </description>
	public void Awake()
	{
	}

	/// <summary>
	/// 	This function is called directly by unity engine.
	/// </summary>
	/// <description>
	///	Called before Update on drawing the first frame.
	/// </description>
	public virtual void Start()
	{
		if(m_bInitialized)
		{
			return;
		}
		m_bInitialized = true;
	}

	public virtual void OnDestroy()
	{
		m_unitItemPrefab = null;
		m_HUDIconPrefab = null;
		m_SpecialPurchaseIconPrefab = null;
		attackIconSprite = null;
		m_HUDIconAttackPrefab = null;
		unitIconSprite = null;
	}

	#region PROTECTED METHODS


	// clear out all list data
	protected void ClearList()
	{
		if(m_unitsList != null)
			m_unitsList.ClearList(true);
		
		if(m_attacksList != null)
			m_attacksList.ClearList(true);
	}

	// add an attack to the list
	protected UIButton AddAttack(MPAttackDef attack)
	{
		// Add a button in the unit item prefab
		GameObject aItemClone = (GameObject)GameObject.Instantiate(m_unitItemPrefab, Vector3.zero, Quaternion.identity);
		aItemClone.name = aItemClone.name + "_DE";
		UIListButton listButton = aItemClone.GetComponentInChildren<UIListButton>();
		listButton.Data = attack;

		// Add the same data to be displayed to the list item container
		UIListItemContainer newItem = aItemClone.GetComponent<UIListItemContainer>();
		newItem.Data = listButton;

		// Create a drop item based upon this icon
		GameObject aDropClone = (GameObject)GameObject.Instantiate(m_HUDIconAttackPrefab, Vector3.zero, Quaternion.identity);
		aDropClone.GetComponent<UIHudDroppableIcon>().SetItem(attack.gameObject);
		
		// Output as a child of our list item button
		aDropClone.transform.parent = listButton.transform;
		aDropClone.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f);

		UIHudDroppableIcon aIcon = aDropClone.GetComponent<UIHudDroppableIcon>();
		aIcon.SetItem(attack.gameObject);
		
		// Output as a child of our list item button
		aDropClone.transform.parent = listButton.transform;
		aDropClone.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f);

		m_attacksList.AddItem(newItem);

		return listButton;
	}

	// add a human unit to the list
	protected UIButton AddUnit(HumanBase unit)
	{
		// Add a button in the unit item prefab
		GameObject aItemClone = (GameObject)GameObject.Instantiate(m_unitItemPrefab, Vector3.zero, Quaternion.identity);
		aItemClone.name = aItemClone.name + "_DE";
		UIListButton listButton = aItemClone.GetComponentInChildren<UIListButton>();
		listButton.Data = unit;

		// Add the same data to be displayed to the list item container
		UIListItemContainer newItem = aItemClone.GetComponent<UIListItemContainer>();
		newItem.Data = listButton;

		// Create a drop item based upon this icon
		GameObject aDropClone = (GameObject)GameObject.Instantiate(m_HUDIconPrefab, Vector3.zero, Quaternion.identity);
		UIHudDroppableIcon aIcon = aDropClone.GetComponent<UIHudDroppableIcon>();
		aIcon.SetItem((unit).gameObject);
		
		// Output as a child of our list item button
		aDropClone.transform.parent = listButton.transform;
		aDropClone.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f);

		// ensure we output to the proper layer
		Util_GameObject.SetLayerRecursively(aItemClone, gameObject.layer);

		m_unitsList.AddItem(newItem);

		return listButton;
	}

	// add a special purchase to the list
	protected UIButton AddSpecialPurchase(HumanBase unit)
	{
		// Add a button in the unit item prefab
		GameObject aItemClone = (GameObject)GameObject.Instantiate(m_unitItemPrefab, Vector3.zero, Quaternion.identity);
		aItemClone.name = aItemClone.name + "_DE";
		UIListButton listButton = aItemClone.GetComponentInChildren<UIListButton>();
		listButton.Data = unit;

		// Add the same data to be displayed to the list item container
		UIListItemContainer newItem = aItemClone.GetComponent<UIListItemContainer>();
		newItem.Data = listButton;

		// take up 3 cells in the grid please
		newItem.gridConsume = 3;

		// Create a drop item based upon this icon
		GameObject aDropClone = (GameObject)GameObject.Instantiate(m_SpecialPurchaseIconPrefab, Vector3.zero, Quaternion.identity);

		UIHudDroppableIcon aIcon = aDropClone.GetComponent<UIHudDroppableIcon>();

		// consumables can show an icon if multiple items are added
		if(this is StoreUnitsManager)
		{
			aIcon.m_bShowConsumableAdd = true;
		}

		aIcon.SetSpecialPurchase((unit).gameObject);
		
		// Output as a child of our list item button
		aDropClone.transform.parent = listButton.transform;
		aDropClone.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f);

		m_unitsList.AddItem(newItem);

		return listButton;
	}

	// add a special purchase attack to the list
	protected UIButton AddSpecialPurchaseAttack(MPAttackDef attack)
	{
		// Add a button in the unit item prefab
		GameObject aItemClone = (GameObject)GameObject.Instantiate(m_unitItemPrefab, Vector3.zero, Quaternion.identity);
		aItemClone.name = aItemClone.name + "_DE";
		UIListButton listButton = aItemClone.GetComponentInChildren<UIListButton>();
		listButton.Data = attack;

		// Add the same data to be displayed to the list item container
		UIListItemContainer newItem = aItemClone.GetComponent<UIListItemContainer>();
		newItem.Data = listButton;

		// take up 3 cells in the grid please
		newItem.gridConsume = 3;

		// Create a drop item based upon this icon
		GameObject aDropClone = (GameObject)GameObject.Instantiate(m_SpecialPurchaseIconPrefab, Vector3.zero, Quaternion.identity);
		aDropClone.GetComponent<UIHudDroppableIcon>().SetSpecialPurchase(attack.gameObject);
		
		// Output as a child of our list item button
		aDropClone.transform.parent = listButton.transform;
		aDropClone.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f);

		UIHudDroppableIcon aIcon = aDropClone.GetComponent<UIHudDroppableIcon>();
		// consumables can show an icon if multiple items are added
		if(this is StoreUnitsManager)
		{
			aIcon.m_bShowConsumableAdd = true;
		}
		aIcon.SetSpecialPurchase(attack.gameObject);
		
		// Output as a child of our list item button
		aDropClone.transform.parent = listButton.transform;
		aDropClone.transform.localPosition = new Vector3(0.0f, 0.0f, 1.0f);

		m_attacksList.AddItem(newItem);

		return listButton;
	}

	#endregion // PROTECTED METHODS
}
