/*
 * Fills a scroll list with the market items of one category and ties it to a MktItemApply preview.
 * When the panel is enabled, it waits a frame, reverts the preview zombie to saved items, rebuilds
 * the list and hooks the applier's post-purchase callback. Market change events only set a dirty
 * flag, which Update turns into another rebuild. Each item button's id is its index in m_ItemIDs.
 * OnUIButtonPressed uses that id to find the definition, apply it to the preview and move the
 * selection highlight. A trailing buy-all row appears until the player buys it, and buying it
 * marks every catalogue item as owned.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreCustomizationManager : MonoBehaviour
	                               , IUIButtonResponder
{
	public UIScrollList m_scrollList;
	public GameObject m_itemPrefab;
	public GameObject m_hackyBuyAllButton;
	BuyAllPurchasable m_buyAllObj = new BuyAllPurchasable();
	
	
	/// <summary>
	/// The purchasable for the buy-all offer. It is priced only in the special currency, never
	/// reports itself unlocked, and records its bought state as a single flag in the player's extra
	/// data.
	/// </summary>
	public class BuyAllPurchasable : IPurchasable
	{
		LocalizedString str = new LocalizedString( "Unlock All Customization" );
		
		public Texture2D GetIconTexture()
		{
			return null;
		}
		public GameObject GetIcon()
		{
			return null;
		}
		public string GetDisplayName()
		{
			return str;
		}
		public string GetInternalName()
		{
			return "BuyAllCust";
		}
		public int GetPurchasableCost()
		{
			return 0;
		}
		public int GetPurchasableSpecialCost()
		{
			return MktItemCatalogue.ziomandsForBuyAll;
		}
		public int GetPurchasableUnlockNBuyCost()
		{
			return MktItemCatalogue.ziomandsForBuyAll;
		}
		public bool IsConsumable()
		{
			return false;
		}
		public int GetConsumableCount()
		{
			return 0;
		}
		public bool MakePurchase()
		{
			// With too little special currency, it opens the currency screen aimed at the needed
			// amount and returns false. Otherwise it sets the flag, deducts the cost and returns
			// true.
			if( MktItemCatalogue.ziomandsForBuyAll > PlayerUser.Instance.PlayerData["specials"].AsInt() )
			{
				// not enough ziomonds, bring up zollar purchase by ziomonds prompt
				if( UIZollarManager.Instance != null )
				{
					UIZollarManager.Instance.BringInTargeted( 0, MktItemCatalogue.ziomandsForBuyAll, str );
				}
			}
			else
			{
				PlayerUser.Instance.PlayerData["extra"]["custBuyAll"].SetValue( 1 );
				PlayerUser.Instance.AddCurrency(0, -MktItemCatalogue.ziomandsForBuyAll);
				return true;
			}
			return false;
		}
		
		public bool HasPurchased()
		{
			return PlayerUser.Instance.PlayerData["extra"]["custBuyAll"].AsBool();
		}
		public bool IsUnlocked()
		{
			return false;
		}
		public bool IsUpgradeAvailable()
		{
			return false;
		}
	}
	
	
	
	/// <summary>
	/// Definitions in the order their buttons were created; a button's id indexes this list.
	/// </summary>
	private List<MktItemCatalogue.ItemDefinition> m_ItemIDs = new List<MktItemCatalogue.ItemDefinition>();
	public MktItemCatalogue.eCategory m_category;
	public MktItemApply m_itemApplier;
	
	public LocalizedString m_unavailableText;
	public LocalizedString m_freeText;
	public LocalizedString m_lockedByGoalText;
	
	/// <summary>
	/// Kept so that the same delegate instance can be removed from the static event in OnDestroy.
	/// </summary>
	MktItemCatalogue.MarketChangedDelegate m_myMktEvent;
	bool m_bDirty;
	
	void Awake()
	{
		m_myMktEvent = new MktItemCatalogue.MarketChangedDelegate(ReceivedNewDLC);
		MktItemCatalogue.ms_marketChangedEvent += m_myMktEvent;
		Debug.Log( "Set up uipurchasepanel " + name );
	}
	
	void OnDestroy()
	{
		MktItemCatalogue.ms_marketChangedEvent -= m_myMktEvent;
		m_buyAllObj = null;
		m_itemPrefab = null;
		m_hackyBuyAllButton = null;
		m_itemApplier = null;
		m_ItemIDs = null;
	}
	
	void OnPanelEnable()
	{
		StartCoroutine( DelayedEnable() );
	}
	
	System.Collections.IEnumerator DelayedEnable()
	{
		// The setup below runs one frame after the panel is enabled.
		yield return 1;
		
		m_scrollList.m_onRepositionItems = OnRepositionItems;
		
		
		// Unsaved try-ons are dropped before the rebuild. This matters because RefreshCatalogue
		// filters catalogues by the preview's current body name.
		m_itemApplier.m_mktZombie.RevertToSaved();
		RefreshCatalogue();
		
		m_itemApplier.m_buyConfirmedDelegate = OnBuyConfirm;
		
	}
	
	public void OnRepositionItems()
	{
		Debug.Log( "OnRepositionItems" );
		for( int i = 0; i < m_scrollList.Count; i++ )
		{
			IUIListObject item = m_scrollList.GetItem( i );
			if( item.Data != null )
			{
				StoreScrollListItem storeItem = (StoreScrollListItem) item.Data;
				if( storeItem != null )
				{
					storeItem.RefreshVisuals();
				}
			}
		}
	}
	
	void ReceivedNewDLC()
	{
		// Only flags the change; the rebuild happens in the next Update.
		m_bDirty = true;
	}
	
	void Update()
	{
		if( m_bDirty )
		{
			RefreshCatalogue ();
		}
	}
	
	public void RefreshCatalogue()
	{
		Debug.Log( "RefreshCatalogue" );
		int i = 0;
		
		int unlockedCount = 0;
		
		m_bDirty = false;
		m_ItemIDs.Clear();
		
		// The scroll position is saved and restored around the clear and rebuild so the view does
		// not jump. Item positioning is deferred until all rows are added.
		float savedScrollPos = m_scrollList.ScrollPosition;
		m_scrollList.ClearList( true );
		m_scrollList.positionItemsImmediately = false;
		
		foreach( MktItemCatalogue catalogue in SingletonResource<MktItemAssetsManager>.Instance.m_Catalogues ) {
		
			// Catalogues tied to a body other than the preview's current one are left out.
			if( catalogue.m_requiredBodyName != string.Empty && catalogue.m_requiredBodyName != m_itemApplier.m_mktZombie.m_bodyMktName ) {
				continue;
			}
			
			foreach( MktItemCatalogue.ItemDefinition item in catalogue.m_items )
			{
				if( item.cat == m_category ) 
				{
					
					GameObject itemGo = Instantiate( m_itemPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
					
					UIListItemContainer container = itemGo.GetComponent<UIListItemContainer>();
					UIListButton button = itemGo.GetComponentInChildren<UIListButton>();
					
					button.m_clickResponder = this;
					// The button id equals the definition's index; for example, the third matching
					// item gets id 2.
					button.m_buttonId = m_ItemIDs.Count;
					m_ItemIDs.Add( item );
					
					string unavailableText = string.Empty;
					// Goal-locked items show the goal text; other items format the unavailable
					// text with their minimum player level.
					if( item.unlockedByGoal.Length > 0 )
					{
						unavailableText = m_lockedByGoalText;
					}
					else
					{
						unavailableText = string.Format( m_unavailableText, item.minPlayerLevel );
					}
					
					StoreHelpers.StoreConfigureAvailable( button, item.IsUnlocked(), item.HasPurchased(), item.price, item.specialPrice, m_freeText, unavailableText, item.IsRecentlyUnlocked );
					
					StoreScrollListItem storeItem = container.GetComponentInChildren<StoreScrollListItem>();
					
					// The container's data points at the row's StoreScrollListItem, which later
					// lookups cast back.
					container.Data = storeItem;

					if( !item.IsUnlocked() )
					{
						storeItem.m_itemState = StoreScrollListItem.ItemState.Locked;
					}
					else
					{
						storeItem.m_itemState = StoreScrollListItem.ItemState.Normal;
					}
					
					SimpleSprite spriteBG = button.GetComponentInChildren<SimpleSprite>();
					spriteBG.renderer.material.mainTexture = item.iconTex;
					
					
					m_scrollList.AddItem( container );
					
					unlockedCount++;
					
					i++;
				}
			}
		}
		
		// The applier starts on the saved item for this category, or on the first listed item when
		// none is saved.
		MktItemCatalogue.ItemDefinition appliedItem = MktZombieSave.GetAppliedItem(m_category);
		if( appliedItem != null )
		{
			m_itemApplier.SetCurrentItemDef( appliedItem );
		}
		else
		{
			m_itemApplier.SetCurrentItemDef( m_ItemIDs[0] );
		}
		
		
		// The buy-all row is added after the item rows, so it has no entry in m_ItemIDs. Its
		// button invokes a method on this component.
		if( !m_buyAllObj.HasPurchased() )
		{
			GameObject go = Instantiate( m_hackyBuyAllButton, Vector3.zero, Quaternion.identity ) as GameObject;
			UIListItemContainer container = go.GetComponent<UIListItemContainer>();
			UIButton button = container.GetComponentInChildren<UIButton>();
			
			button.Text = MktItemCatalogue.ziomandsForBuyAll.ToString();
			button.scriptWithMethodToInvoke = this;
			
			m_scrollList.AddItem( container );
		}
		
		m_scrollList.positionItemsImmediately = true;
		m_scrollList.PositionNewItems();
		m_scrollList.ScrollPosition = savedScrollPos;
	}
	
	StoreScrollListItem GetStoreScrollListItemFromIndex( int index )
	{
		UIListItemContainer container = (UIListItemContainer) m_scrollList.GetItem( index );
		return (StoreScrollListItem) container.Data;
	}
	
	StoreScrollListItem GetStoreScrollListItemFromMarketDef( MktItemCatalogue.ItemDefinition def )
	{
		for( int i = 0; i < m_scrollList.Count; i++ )
		{
			IUIListObject item = m_scrollList.GetItem( i );
			// Rows past the end of m_ItemIDs, such as the buy-all row, are skipped.
			if( i >= m_ItemIDs.Count ) {
				continue;
			}
			if( m_ItemIDs[i] == def )
			{
				return (StoreScrollListItem) item.Data;
			}
		}
		return null;
	}
	
	public void OnUIButtonPressed( int buttonID )
	{
		if( buttonID < 0 || buttonID > m_ItemIDs.Count )
		{
			Debug.Log( "Selected button w/ invalid button id " + buttonID );
			return;
		}
		
		MktItemCatalogue.ItemDefinition itemDef = m_ItemIDs[buttonID];
		IUIListObject item = m_scrollList.GetItem( buttonID );
		StoreScrollListItem storeItem = (StoreScrollListItem) item.Data;
		
		// Viewing an item clears its new-unlock mark.
		itemDef.SetNewUnlock(false);
		storeItem.m_newItem = false;
		
		// The old selection is found through the applier's current definition before Apply
		// replaces it.
		if( m_itemApplier.m_curItemDef != null ) {
			StoreScrollListItem oldItem = GetStoreScrollListItemFromMarketDef( m_itemApplier.m_curItemDef );
			if( oldItem != null )
			{
				oldItem.m_selected = false;
				oldItem.RefreshVisuals();
			}
		}
		
		m_itemApplier.Apply( itemDef );
		
		if( m_itemApplier.m_curItemDef != null ) {
			StoreScrollListItem newItem = GetStoreScrollListItemFromMarketDef( m_itemApplier.m_curItemDef );
			if( newItem != null )
			{
				newItem.m_selected = true;
				newItem.RefreshVisuals();
			}
		}
		
		
		if( itemDef != null ) {
			Dictionary<string,string> properties = new Dictionary<string, string>();
			properties.Add("item", itemDef.internalName);
			// Logs a "shop_examined" event carrying the item's internal name and the player's
			// level.
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel( "shop_examined", properties, false );
		}
	}
	
	private BuyConfirmManager GetBuyConfirmManager()
	{
		return UIZollarManager.Instance.m_buyConfirmManager;
	}
	
	public void OnBuyAll() {
		GetBuyConfirmManager().SetItem( m_buyAllObj, "shop" );
		GetBuyConfirmManager().m_buyConfirmedDelegate = OnBuyAllConfirm;
		// Unlike single items, which use BuyImmediate, buy-all opens the confirm screen with
		// BringIn.
		GetBuyConfirmManager().BringIn();
	}
	
	public void OnBuyAllConfirm() {
		// Mark every purchasable as bought
		foreach( MktItemCatalogue catalogue in SingletonResource<MktItemAssetsManager>.Instance.m_Catalogues ) {
			foreach( MktItemCatalogue.ItemDefinition item in catalogue.m_items ) {
				// Every item in every catalogue gets its owned flag, whatever its category or
				// required body.
				MktZombieSave.MarkItemPurchased( item );
			}
		}
		RefreshCatalogue();
	}
	
	public void OnBuyConfirm() {
		// refresh to account for any new buys
		RefreshCatalogue();
	}
}
