/*
 * Shows the name, description and action buttons for the market item chosen in the store, and
 * previews that item on a MktZombie. Selecting an item calls Apply, which dresses the zombie and
 * then reruns UpdateButtonStates. That method shows at most one of the three buttons, based on
 * whether the item is unlocked, owned, and already applied in its category according to
 * MktZombieSave. Buying goes through the shared buy-confirm manager. Its callback, OnBuyConfirmed,
 * saves the item as applied and then forwards to m_buyConfirmedDelegate.
 */
using UnityEngine;

public class MktItemApply : MonoBehaviour {

	public SpriteText m_itemName;
	public SpriteText m_itemDesc;
	
	public UIButton m_applyButton;
	public UIButton m_buyButton;
	public UIButton m_unlockNBuyButton;
	
	public MktZombie m_mktZombie;
	
	public MktItemCatalogue.ItemDefinition m_curItemDef;
	
	public delegate void BuyButtonPressedDelegate();
	/// <summary>
	/// Set by the owning store panel; it is called after a confirmed purchase has been saved and
	/// the buttons refreshed.
	/// </summary>
	public BuyButtonPressedDelegate m_buyConfirmedDelegate;
	
	public int[] m_maxItemsPerCategory = new int[3];
	
	// Use this for initialization
	void Start () {
		// Loads the saved outfit onto the preview first. All widgets start hidden and stay hidden
		// until m_curItemDef is set, because UpdateButtonStates returns early on null.
		m_mktZombie.ApplySavedData();
		m_buyButton.gameObject.SetActiveRecursively( false );
		m_applyButton.gameObject.SetActiveRecursively( false );
		m_unlockNBuyButton.gameObject.SetActiveRecursively( false );
		
		m_itemName.gameObject.active = false;
		m_itemDesc.gameObject.active = false;
		
		UpdateButtonStates();
	}
	
	public void Apply( MktItemCatalogue.ItemDefinition def )
	{
		m_curItemDef = def;
		m_mktZombie.Apply( def );
		// Restarting the animation cycle at the virus step lets a newly chosen virus play at once,
		// instead of waiting for the current idle to finish.
		if( def.cat == MktItemCatalogue.eCategory.VIRUS )
		{
			m_mktZombie.JumpStateToVirus();
		}
		UpdateButtonStates();
	}
	
	public void SetCurrentItemDef( MktItemCatalogue.ItemDefinition def )
	{
		m_curItemDef = def;
		UpdateButtonStates();
	}
	
	public void UpdateButtonStates()
	{
		if( m_curItemDef == null ) 
			return;
		
		bool bOwned = MktZombieSave.GetItemIsPurchased( m_curItemDef );
		
		if( !m_curItemDef.IsUnlocked() ) {
			m_applyButton.gameObject.SetActiveRecursively( false );
			m_buyButton.gameObject.SetActiveRecursively( false );
			m_unlockNBuyButton.gameObject.SetActiveRecursively( true );
			m_unlockNBuyButton.Text = m_curItemDef.unlockNBuyPrice.ToString();
		}
		else if( !bOwned ) {
			m_applyButton.gameObject.SetActiveRecursively( false );
			m_buyButton.gameObject.SetActiveRecursively( true );
			m_unlockNBuyButton.gameObject.SetActiveRecursively( false );
		}
		else
		{
			// This is a reference comparison with the saved definition for the same category, so
			// Apply is hidden only when this exact item is the saved one.
			bool bIsApplied = MktZombieSave.GetAppliedItem(m_curItemDef.cat) == m_curItemDef;
			m_applyButton.gameObject.SetActiveRecursively( !bIsApplied );
			m_buyButton.gameObject.SetActiveRecursively( false );
			m_unlockNBuyButton.gameObject.SetActiveRecursively( false );
		}
		
		m_itemName.gameObject.active = true;
		m_itemDesc.gameObject.active = true;
		
		m_itemName.Text = m_curItemDef.itemName;
		m_itemDesc.Text = m_curItemDef.GetFullDesc();
	}
	
	public void OnApplyButton() {
		if( m_curItemDef == null )
			return;
	
		MktZombieSave.SetAppliedItem( m_curItemDef );
		
		UpdateButtonStates();
	}
	
	public void OnBuyButton() {
		Debug.Log( "OnBuyButton" );
		
		// OnUnlockNBuy also lands here, so locked and unlocked items share this one purchase path
		// through the shared confirm manager.
		UIZollarManager.Instance.m_buyConfirmManager.SetItem( m_curItemDef, "shop" );
		UIZollarManager.Instance.m_buyConfirmManager.m_buyConfirmedDelegate = OnBuyConfirmed;
		UIZollarManager.Instance.m_buyConfirmManager.BuyImmediate();
	}
	
	public void OnBuyConfirmed() {
		Debug.Log( "MktItemApply:OnBuyConfirmed" );
		// A bought item is worn straight away, because it is saved as the applied item for its
		// category.
		MktZombieSave.SetAppliedItem(m_curItemDef);
		UpdateButtonStates();
		
		if( m_buyConfirmedDelegate != null )
		{
			m_buyConfirmedDelegate();
		}
	}
	
	public void OnUnlockNBuy()
	{
		OnBuyButton();
	}
}
