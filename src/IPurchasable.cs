using UnityEngine;

// Something the store can sell: a unit, an attack, a customisation item, an upgrade.
public interface IPurchasable
{
	Texture2D GetIconTexture();
	GameObject GetIcon();
	string GetDisplayName();
	string GetInternalName();
	int GetPurchasableCost();
	int GetPurchasableSpecialCost();
	int GetPurchasableUnlockNBuyCost();
	bool IsConsumable();
	int GetConsumableCount();
	bool MakePurchase();
	bool HasPurchased();
	bool IsUnlocked();
	bool IsUpgradeAvailable();
}
