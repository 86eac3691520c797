/*
 * Static helpers shared by store screens. They set a list button's price label, currency icon,
 * unavailable text and row flags, check whether the player can afford an IPurchasable, buy a
 * catalogue object with the player's two currencies, and start downloads for listed DLC entries.
 * Balances are read from PlayerUser's data; when a balance is short, the currency screen is opened
 * instead of making the purchase.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreHelpers {

	public static void StoreConfigureAvailable( UIButton button, bool bAvailable, bool bOwned, int price, int specialPrice, string freeText, string unavailableText, bool bRecentUnlock )
	{
		string priceText = string.Empty;
		
		// The button needs children named currencyIcon and textShadow; the shadow label always
		// mirrors the main label.
		UICurrencyIcon iconZollar = button.transform.Find( "currencyIcon" ).gameObject.GetComponent<UICurrencyIcon>();
		
		if( !bAvailable )
		{
			button.Text = string.Empty;
			SpriteText shadowButtonText = button.transform.Find( "textShadow" ).GetComponent<SpriteText>();
			shadowButtonText.Text = string.Empty;
		}
		else
		{
			// Special price takes priority: price 50 with special price 5 shows 5 with the
			// ZIOMONDS icon, and both prices at zero show the free text.
			if( specialPrice == 0 && price == 0 )
			{
				priceText = freeText;
			}
			else if( specialPrice > 0 )
			{
				priceText = string.Empty + specialPrice;
				iconZollar.SelectType( UICurrencyIcon.eType.ZIOMONDS );
			}
			else if( price > 0 )
			{
				priceText += string.Empty + price;
				iconZollar.SelectType( UICurrencyIcon.eType.ZOLLARS );
			}
				
			button.Text = priceText;
			SpriteText shadowButtonText = button.transform.Find( "textShadow" ).GetComponent<SpriteText>();
			shadowButtonText.Text = priceText;
		}
		
		// The unavailable label is optional; when present, it is visible only for unavailable
		// items.
		Transform unavailable = button.transform.FindChild( "unavailable_text" );
		if( unavailable != null )
		{
			SpriteText txt = unavailable.GetComponent<SpriteText>();
			
			if( bAvailable )
			{
				txt.enabled = false;
				txt.renderer.enabled = false;
				txt.Text = string.Empty;
			}
			else
			{
				txt.enabled = true;
				txt.renderer.enabled = true;
				txt.Text = unavailableText;
			}
		}
		
		// Row flags are set on the button's parent when that parent carries a StoreScrollListItem.
		StoreScrollListItem storeScrollItem = button.transform.parent.GetComponent<StoreScrollListItem>();
		if( storeScrollItem != null )
		{
			storeScrollItem.m_newItem = bRecentUnlock;
			storeScrollItem.m_bPurchased = bOwned;
			storeScrollItem.RefreshVisuals();
		}
	}
	
	public static void ClearNewItem( UIButton button )
	{
		if( button != null )
		{
			StoreScrollListItem storeScrollItem = button.transform.parent.GetComponent<StoreScrollListItem>();
			storeScrollItem.m_newItem = false;
			storeScrollItem.RefreshVisuals();
		}
	}
	
	public static bool CanBuyPurchasableItem( IPurchasable item )
	{
		// see if they have enough
		int cost;
		// An unlocked item is priced by its special cost and a locked one by its unlock-and-buy
		// cost. The zollar balance is checked against the regular cost only when that chosen cost
		// is zero.
		if( item.IsUnlocked() )
		{
			cost = item.GetPurchasableSpecialCost();
		}
		else
		{
			cost = item.GetPurchasableUnlockNBuyCost();
		}
		
		if( cost > 0 ) {
			// ziomonds
			if( cost > PlayerUser.Instance.PlayerData["specials"].AsInt() )
			{
				return false;
			}
		}
		else
		{
			if( item.GetPurchasableCost() > PlayerUser.Instance.PlayerData["zollars"].AsInt() )
			{
				return false;
			}
		}
		
		return true;
	}
	
	// Purchase an object and add it to the user's inventory
	// returns true if the purchased object is ready to add
	public static bool BuyCatalogueItem( InfectedObjectCatalogue.ObjectInfoBase info, int zollars, int ziomonds )
	{
		// May pop up stuff to get the zollar count up, look down at current zollar count
		// after it potentially pops up
		
		if( info != null )
		{			
			// clear state on what's old
			info.ClearRecentlyUnlocked();
			
			// ziomonds may be required to *unlock* the object for purchase
			if( !info.IsUnlocked() )
			{
				// A locked object's force-unlock cost replaces the ziomond amount passed in. Any
				// nonzero ziomond cost means the zollar price is not charged.
				ziomonds = info.costSpecialsForceUnlock;
			}
			
			if( ziomonds > 0 )
			{
				if( ziomonds > PlayerUser.Instance.PlayerData["specials"].AsInt() )
				{
					if( UIZollarManager.Instance != null )
					{ 
						// When the balance is short, the currency screen opens for the needed
						// amount and false is returned. In the editor without that screen, the
						// balance is set to the needed amount, so the next attempt succeeds.
						UIZollarManager.Instance.BringInTargeted( 0, ziomonds, info.GetObjectDisplayName() );
					}
					else if (Application.isEditor)
					{
						Debug.LogWarning("In Editor mode in store... just give me a bit o ziomonds");
						PlayerUser.Instance.PlayerData["specials"].SetValue(ziomonds);
					}
				}
				else
				{
					PlayerUser.Instance.AddCurrency( 0, -ziomonds );
					info.Bought();
					return true;
				}
			}
			else if( zollars > PlayerUser.Instance.PlayerData["zollars"].AsInt() )
			{
				if( UIZollarManager.Instance != null )
				{ 
					UIZollarManager.Instance.BringInTargeted( zollars, 0, info.GetObjectDisplayName() );
				}
				else if (Application.isEditor)
				{
					Debug.LogWarning("In Editor mode in store... just give me a bit o zollars");
					PlayerUser.Instance.PlayerData["zollars"].SetValue(zollars);
				}
			}
			else
			{
				// Only this branch and the ziomond branch above deduct currency and call Bought.
				PlayerUser.Instance.AddCurrency( -zollars, 0);
				info.Bought();
				return true;
			}
		}
		
		return false;
	}
	
	public static void CheckForDLC( EvvolorNode dlcData ) {
		List<EvvolorNode> dlcData2 = dlcData.AsList();
		foreach( EvvolorNode entry in dlcData2 ) {
			// Each DLC entry supplies a url string and an integer version to the download call.
			MktCatalogueDLC.StartDLCDownload( entry["url"].AsString(), entry["version"].AsInt() );
		}
	}
}
