using UnityEngine;

// Makes the menu icon of a unit or an attack from the same HUD icon prefabs the unit lists use
// (a PackedSprite with a UIHudDroppableIcon). The caller parents and sizes it.
public class IconManager : SingletonResource<IconManager>
{
	public GameObject m_HUDIconPrefab;
	public GameObject m_HUDIconAttackPrefab;
	public GameObject m_SpecialPurchaseIconPrefab;

	public SpriteRoot GetHumanBaseIcon(HumanBase unit)
	{
		return MakeIcon(unit.gameObject, m_HUDIconPrefab);
	}

	public SpriteRoot GetMPAttackIcon(MPAttackDef attack)
	{
		return MakeIcon(attack.gameObject, m_HUDIconAttackPrefab);
	}

	public SpriteRoot GetInfectedIcon(InfectedBase infected)
	{
		GameObject icon = (GameObject)Instantiate(m_HUDIconPrefab);
		AutoSpriteBase sprite = icon.GetComponent<AutoSpriteBase>();
		HUDManager.SetIconImage(sprite, infected.m_iconID, UnitBase.UnitType.Infected);
		return sprite;
	}

	private SpriteRoot MakeIcon(GameObject item, GameObject prefab)
	{
		bool bSpecial = item.GetComponent<HumanSpecialPurchases>() != null;
		GameObject icon = (GameObject)Instantiate(bSpecial ? m_SpecialPurchaseIconPrefab : prefab);
		UIHudDroppableIcon droppable = icon.GetComponent<UIHudDroppableIcon>();
		if (bSpecial)
		{
			droppable.SetSpecialPurchase(item);
		}
		else
		{
			droppable.SetItem(item);
		}
		return icon.GetComponent<SpriteRoot>();
	}
}
