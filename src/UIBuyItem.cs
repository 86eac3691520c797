/*
 * Fills one store row from an IPurchasable and runs its purchase. SetPurchasableItem shows the
 * name, costs, icon and either the buy or the unlock-and-buy button, and registers
 * BuyButtonDelegate on that button with the item stored in button.Data. A press hands the item and
 * this row's tag to the shared BuyConfirmManager, whose confirmation calls OnBuyConfirmed, which
 * notifies m_buyConfirmedDelegate and updates the buttons. BuyItemEffectStart detaches the icon
 * and starts two coroutines that animate a particle and the sold icon.
 */
using UnityEngine;
using System.Collections;

public class UIBuyItem : MonoBehaviour {
	/// <summary>
	/// OnBuyConfirmed passes this row, so a listener can tell which row finished its purchase.
	/// </summary>
	public delegate void BuyConfirmedDelegate(UIBuyItem buyItem);

	public SpriteText 		m_itemNameSpriteText;
	public SpriteText		m_itemOldCostSpriteText;
	public SpriteText		m_itemNewCostSpriteText;
	public GameObject		m_oldCostStrikethroughText1;
	public GameObject		m_oldCostStrikethroughText2;
	public GameObject		m_oldCostStrikethroughText3;
	public SpriteText		m_saveSpriteText;
	public UIButton			m_buyButton;
	public UIButton			m_unlockNBuyButton;
	public UICurrencyIcon	m_currencyIcon;
	public SimpleSprite		m_iconSprite;
	public float			m_salePercentValue;
	public UIHudDroppableIcon m_consumableCounter;
	public int				m_particleLayer;
	public GameObject 		m_buyParticleEfffect; //buy button particle effects 
	/// <summary>
	/// When set, SetPurchasableItem discounts the prices and shows the SAVE label and a
	/// strikethrough, and BuyButtonDelegate uses SetItemDiscounted instead of SetItem.
	/// </summary>
	public bool				m_bIsNewItem;				  

	IPurchasable  	m_purchasableItem;
	public BuyConfirmedDelegate m_buyConfirmedDelegate = null;
	string			m_purchaseTag;
	/// <summary>
	/// PackedSprite of the icon object parented under m_iconSprite; this row destroys it when a new
	/// item is set.
	/// </summary>
	PackedSprite	m_icon;

	void OnDestroy()
	{
		m_itemNameSpriteText 	= null;
		m_itemOldCostSpriteText	= null;
		m_itemNewCostSpriteText	= null;
		m_saveSpriteText 		= null;
		m_buyButton 			= null;
		m_unlockNBuyButton 		= null;
		m_currencyIcon 			= null;
		m_iconSprite 			= null;
		m_purchasableItem		= null;
		m_icon					= null;
		m_buyParticleEfffect	= null;
	}
	
	BuyConfirmManager GetBuyConfirmManager()
	{
		return UIZollarManager.Instance.m_buyConfirmManager;
	}

	public string GetItemName()
	{
		// Returns the GameObject name only when the item is a MonoBehaviour, otherwise "NA".
		if(m_purchasableItem is MonoBehaviour)
		{
			return (m_purchasableItem as MonoBehaviour).name;
		}

		return "NA";
	}
	
	public IPurchasable GetItem()
	{
		return this.m_purchasableItem;
	}
	
	public void SetPurchasableItem(IPurchasable purchasableItem, string tag)
	{
		this.m_purchaseTag 			= tag;

		m_purchasableItem 			= purchasableItem;
		m_itemNameSpriteText.Text 	= m_purchasableItem.GetDisplayName();

		int zhollars  				= m_purchasableItem.GetPurchasableCost();
		int ziomonds 				= m_purchasableItem.GetPurchasableSpecialCost();
		
		// For a locked item the unlock-and-buy price replaces the special cost, so every later
		// step prices it in that amount.
		if(!purchasableItem.IsUnlocked())
		{
			ziomonds = m_purchasableItem.GetPurchasableUnlockNBuyCost();
		}
		
		if(m_itemOldCostSpriteText != null)
		{
			// The old cost label shows the undiscounted price, preferring the special cost when it
			// is positive.
			if(ziomonds > 0)
			{
				m_itemOldCostSpriteText.Text = ziomonds.ToString();
			}
			else
			{
				m_itemOldCostSpriteText.Text = zhollars.ToString();
			}
		}
		
		if(m_bIsNewItem)
		{
			// Runs after the old cost text has been written, so that label keeps the undiscounted
			// price while both amounts are changed by ref for display below.
			SingletonResource<GameConfig>.Instance.DiscountValues(ref zhollars, ref ziomonds);
		}
		
		// new unit with sale
		if(ziomonds>0)
		{
			// The currency is chosen by whether ziomonds is still positive after discounting. For
			// example, a discount value of 0.75 gives |(0.75 - 1) * 100| = 25.
			m_salePercentValue 		= Mathf.Abs((SingletonResource<GameConfig>.Instance.m_NewUnitZiomondsDiscount - 1) * 100);
			m_currencyIcon.SelectType(UICurrencyIcon.eType.ZIOMONDS);
			
			if(m_bIsNewItem)
				m_itemNewCostSpriteText.Text		= ziomonds.ToString();
		}
		else // new Unit with no sale
		{
			m_salePercentValue 		= Mathf.Abs((SingletonResource<GameConfig>.Instance.m_NewUnitZollarsDiscount - 1) * 100);
			m_currencyIcon.SelectType(UICurrencyIcon.eType.ZOLLARS);
			
			if(m_bIsNewItem)
				m_itemNewCostSpriteText.Text		= zhollars.ToString();
		}
		
		if(m_bIsNewItem)
		{
			// G7 prints up to seven significant digits, so 25 shows as "SAVE 25%" and 12.5 as
			// "SAVE 12.5%".
			m_saveSpriteText.Text = "SAVE " + m_salePercentValue.ToString("G7") + "%";

			// The strikethrough is picked by the length of the old cost text: one or two
			// characters use the first, three use the second. Longer text, or no old cost label,
			// uses the third; for example "150" uses the second.
			if(m_itemOldCostSpriteText != null && m_itemOldCostSpriteText.Text.Length <= 2)
			{
				m_oldCostStrikethroughText1.SetActiveRecursively(true);
				m_oldCostStrikethroughText2.SetActiveRecursively(false);
				m_oldCostStrikethroughText3.SetActiveRecursively(false);
			}
			else if (m_itemOldCostSpriteText != null && m_itemOldCostSpriteText.Text.Length > 2 && m_itemOldCostSpriteText.Text.Length <= 3)
			{
				m_oldCostStrikethroughText1.SetActiveRecursively(false);
				m_oldCostStrikethroughText2.SetActiveRecursively(true);
				m_oldCostStrikethroughText3.SetActiveRecursively(false);
			}
			else
			{
				m_oldCostStrikethroughText1.SetActiveRecursively(false);
				m_oldCostStrikethroughText2.SetActiveRecursively(false);
				m_oldCostStrikethroughText3.SetActiveRecursively(true);
			}
		}
		
		if(m_icon != null)
		{
			// The previous icon is unparented before Destroy, which only takes effect at the end
			// of the frame, so it leaves this row's hierarchy at once.
			m_icon.transform.parent = null;
			GameObject.Destroy(m_icon.gameObject);
		}
		
		GameObject itemIcon = m_purchasableItem.GetIcon();
		
		if(itemIcon != null)
		{
			m_icon = itemIcon.GetComponent<PackedSprite>();
				
			itemIcon.transform.parent 			= m_iconSprite.transform;
			itemIcon.transform.localPosition 	= new Vector3(0,0,1);
			// Scales the icon to fill the slot. For example, a 64-wide slot with a 32-wide icon
			// gives an x scale of 2.
			itemIcon.transform.localScale 		= new Vector3(m_iconSprite.width/m_icon.width, m_iconSprite.height/m_icon.height, 1);
			
			if(m_purchasableItem.IsConsumable())
			{
				// Hides the icon's own count label for consumables. This requires a
				// UIHudDroppableIcon on the icon object.
				GameObject countLabel = itemIcon.GetComponent<UIHudDroppableIcon>().m_consumableCountLabel.gameObject;
				countLabel.SetActiveRecursively(false);
			}
			
			Util_GameObject.SetLayerRecursively(itemIcon, this.gameObject.layer);
		}
		else
		{
			// When there is no icon object, the item's texture is used instead. If that is also
			// null, m_iconSprite keeps its previous texture.
			Texture2D itemIconTexture = m_purchasableItem.GetIconTexture();
			
			if(itemIconTexture != null)
			{	
				m_iconSprite.renderer.material.mainTexture = itemIconTexture;
			}
		}
			
		UIButton button;
		// The plain buy button is used when the item is unlocked or no unlock-and-buy button
		// exists. Otherwise the unlock-and-buy button is shown and the buy button hidden.
		if(m_purchasableItem.IsUnlocked() || m_unlockNBuyButton == null)
		{
			m_buyButton.gameObject.SetActiveRecursively(true);
			button = m_buyButton.GetComponentInChildren<UIButton>();
			if(m_unlockNBuyButton != null)
				m_unlockNBuyButton.gameObject.SetActiveRecursively(false);
		}
		else
		{
			m_unlockNBuyButton.gameObject.SetActiveRecursively(true);	
			button = m_unlockNBuyButton.GetComponentInChildren<UIButton>();
			m_buyButton.gameObject.SetActiveRecursively(false);
		}
		
		if(m_consumableCounter != null)
		{
			// Assumes the item is a MonoBehaviour whenever a consumable counter is assigned.
			m_consumableCounter.SetItem( (m_purchasableItem as MonoBehaviour).gameObject);
		}
		// Removing before adding keeps a single registration when the same row is refilled, as
		// OnBuyConfirmed does for consumables.
		button.RemoveValueChangedDelegate(BuyButtonDelegate);
		button.AddValueChangedDelegate(BuyButtonDelegate);
		// BuyButtonDelegate reads the item back from Data through an IEZDragDrop cast.
		button.Data = m_purchasableItem;
	}

	public void BuyButtonDelegate(IUIObject obj)
	{
		Debug.Log("BuyButtonDelegate " + obj.name);
		BuyConfirmManager buyConfirmManager = GetBuyConfirmManager();

		// With no manager, the press is only logged and nothing is bought.
		if(buyConfirmManager == null)
		{
			Debug.Log("BuyConfirmManager not found!");
		}

		if(buyConfirmManager != null)
		{
			if(m_bIsNewItem)
			{
				buyConfirmManager.SetItemDiscounted((IPurchasable)((IEZDragDrop)obj).Data, this.m_purchaseTag);
			}
			else
			{
				buyConfirmManager.SetItem((IPurchasable)((IEZDragDrop)obj).Data, this.m_purchaseTag);
			}

			// This replaces any earlier callback on the shared manager, so only the row pressed
			// last receives the confirmation.
			buyConfirmManager.m_buyConfirmedDelegate =
				new BuyConfirmManager.GenericDelegate(this.OnBuyConfirmed);
			buyConfirmManager.BuyImmediate();
		}
	}

	public void OnBuyConfirmed()
	{
		Debug.Log("StoreUnitsManager:OnBuyConfirmed");

		if(m_buyConfirmedDelegate != null)
		{
			// The listener runs before the buttons change.
			m_buyConfirmedDelegate(this);
		}
		if(m_unlockNBuyButton != null)
		{
			m_unlockNBuyButton.gameObject.SetActiveRecursively(false);
		}
		
		// Rows that are not new hide the buy button after a one-off purchase. A consumable row is
		// refilled instead, refreshing its costs and counter and re-registering its button.
		if(!m_bIsNewItem)
		{
			if(!m_purchasableItem.IsConsumable())
			{
				m_buyButton.gameObject.SetActiveRecursively(false);
			}
			else
			{
				this.SetPurchasableItem(m_purchasableItem, m_purchaseTag);
			}
		}
	}
	
	public void BuyItemEffectStart(UIBuyItem buyItem)
	{
		// The effects run only when an icon exists. The icon is unparented so the tweens move it
		// on its own, away from the row.
		m_buyButton.gameObject.SetActiveRecursively(false);
		if(m_icon != null)
		{
			m_icon.gameObject.transform.parent = null;
			StartCoroutine( BuyItemEffect() );
			StartCoroutine( SoldIconAnimate() );
		}
	}
	
	/// <summary>
	/// Buy button particle effect
	/// </summary>
	public IEnumerator BuyItemEffect()
	{
		if( m_icon != null && m_buyParticleEfffect != null)
		{
			// After 0.1 s a particle is spawned 2 units in front of the icon in z, parented to it,
			// and tweened 10 right and 5 up over 1 s.
			yield return new WaitForSeconds(0.1f);
			
			// Creating Buy button particle 
			GameObject part = Instantiate(m_buyParticleEfffect,Vector3.zero,Quaternion.identity) as GameObject;

			// A layer of 0 leaves the prefab's own layer.
			if(m_particleLayer != 0)
			{
				part.gameObject.layer = m_particleLayer;
			}
			
			// Particle transform details 
			part.transform.parent 		= m_icon.gameObject.transform;
			part.transform.position 	= m_icon.gameObject.transform.position + (new Vector3(0,0,-2));
			Hashtable ht = new Hashtable();
			ht.Add("time",1f);
			ht.Add("position",part.transform.position+(new Vector3(10,5,0)));
			ht.Add("easetype",iTween.EaseType.easeInOutCubic);

			// Particle animation
			iTween.MoveTo(part,ht);
		}
	}
	
	/// <summary>
	/// Sold icon animation.
	/// </summary>
	public IEnumerator SoldIconAnimate()
	{
		if( m_icon != null)
		{
			// After 0.2 s the icon grows by 0.5 on each axis over 1 s. After a further 1.75 s
			// delay it moves up 300 units over 0.5 s.
			yield return new WaitForSeconds(0.2f);
			iTween.ScaleAdd(m_icon.gameObject,new Vector3(0.5f,0.5f,0.5f),1);
			Hashtable ht = new Hashtable();
			ht.Add("time",0.5f);
			ht.Add("position",m_icon.gameObject.transform.position + (new Vector3(0,300,0)));
			ht.Add("easetype",iTween.EaseType.easeInOutCubic);
			ht.Add("delay",1.75f);
			
			// animation
			iTween.MoveTo(m_icon.gameObject,ht);
		}
	}
	
	public void OnDisable()
	{
		// This is a static flag, so disabling any row clears it for every user of
		// BuyConfirmManager.
		BuyConfirmManager.m_bNewItemDiscounted = false;
	}
}
