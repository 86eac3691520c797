/*
 * Static accessors for outfit state kept in the player's "extra" data: one applied item name per
 * category and one owned flag per item. It also builds a '|'-joined string of the applied names,
 * in the form that MktZombie.ApplyNetworkString splits.
 */
using UnityEngine;

public class MktZombieSave {
	static public string GetAppliedItemKey( MktItemCatalogue.eCategory category ) {
		// The key uses the enum value's name, so renaming a category changes which saved entry is
		// read.
		return "Items_" + category;
	}
	
	static public string GetPurchasedItemKey( string itemName ) {
		return "OwndCust_" + itemName;
	}
	
	static public string GetAppliedItemName( MktItemCatalogue.eCategory category ) {
		
		string tmp = PlayerUser.Instance.PlayerData["extra"][GetAppliedItemKey(category)].AsString();
		
		// An unset body slot falls back to a default body name; other categories return empty.
		if( tmp == string.Empty && category == MktItemCatalogue.eCategory.BODY  ) {
			return "bodySportsFan";
		}
		
		return tmp;
	}
	
	static public MktItemCatalogue.ItemDefinition GetAppliedItem( MktItemCatalogue.eCategory category ) {
		return SingletonResource<MktItemAssetsManager>.Instance.FindDefByInternalName( GetAppliedItemName( category ) );
	}
	
	static public void SetAppliedItem( MktItemCatalogue.ItemDefinition def ) {
		PlayerUser.Instance.PlayerData["extra"][GetAppliedItemKey( def.cat )].SetValue( def.internalName );
	}
	
	static public bool GetItemIsPurchased( MktItemCatalogue.ItemDefinition def ) {
		
		// Items with no price in either currency count as owned without any saved flag.
		bool bFree = def.price <= 0 && def.specialPrice <= 0;
		
		return bFree || PlayerUser.Instance.PlayerData["extra"][GetPurchasedItemKey(def.internalName)].AsBool();
	}
	
	static public void MarkItemPurchased( MktItemCatalogue.ItemDefinition def ) {
		PlayerUser.Instance.PlayerData["extra"][GetPurchasedItemKey(def.internalName)].SetValue(1);
	}
	
	static public string GetMktZombieNetworkString() {
		
		string packed = string.Empty;
		
		for( int icat = 0; icat < 3; icat++ ) {
			
			string applied = GetAppliedItemName( (MktItemCatalogue.eCategory) icat );
			
			// Empty slots are skipped, so the result never contains empty names or extra
			// separators.
			if( applied == string.Empty ) {
				continue;
			}
			
			if( packed != string.Empty ) {
				packed += "|";
			}
			
			packed += applied;
		}
		
		return packed;
	}
}
