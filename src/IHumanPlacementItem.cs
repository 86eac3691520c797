using UnityEngine;

// Something the player can place on the map during a level: a human unit or an attack.
public interface IHumanPlacementItem
{
	int GetPlacementCost();
	bool IsPlaceable(int fundsAvailable);
	GameObject GetIcon();
}
