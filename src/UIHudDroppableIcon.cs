using UnityEngine;

/// <summary>
/// HUD icon for a unit or attack item.
/// Plays the item's icon animation and shows its consumable count.
/// </summary>
public class UIHudDroppableIcon : MonoBehaviour
{
	public GameObject 						m_item = null;			///Object whos info we need to grab
	public InfectedObjectCatalogue.ObjectInfoBase			m_info;					///Info object that a unit/attack represents.
	public SpriteText						m_consumableCountLabel; ///Sprite text for display consumable count
	public bool								m_bShowConsumableAdd; ///Show + modifier on label.
	
	// Use this for initialization
	void Start () 
	{
		
	}

	void OnDestroy()
	{
		if(m_info != null)
			m_info.m_consumableChangeDelegate -= new InfectedObjectCatalogue.ObjectInfoBase.ConsumableChangeDelegate(UpdateConsumableCount);
		m_item = null;
		m_info = null;
		m_consumableCountLabel = null;
	}	
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	public void SetConsumableAdd()
	{
		m_bShowConsumableAdd = true;
		UpdateConsumableCount();
	}
	
	private void UpdateConsumableCount()
	{
		if(m_consumableCountLabel == null)
			return;

		string countLabel = string.Empty;
		if(m_item != null)
		{
			if(m_info.IsConsumable)
			{
				if( m_bShowConsumableAdd )
				{
					countLabel = string.Format("+{0}",m_info.consumableCount);
				}
				else
				{
					countLabel = string.Format("{0}",m_info.CurrentConsumableCount);
				}
			}
		}
		m_consumableCountLabel.Text = countLabel;
	}
	
	public void SetSpecialPurchase(GameObject item)
	{
		if(m_item != null)
		{
			m_info = null;
		}

		this.m_item = item;
		
		PackedSprite icon = base.gameObject.GetComponent<PackedSprite>();
		
		// unit info is used to grab the unit, per unit info object
		HumanBase humanBase = m_item.GetComponent<HumanBase>();
		if(humanBase != null)
		{
			m_info = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(humanBase);
			if(icon != null)
			{
				icon.PlayAnim("SPIcons",humanBase.m_iconID);
			}
		}
		
		MPAttackDef attack = m_item.GetComponent<MPAttackDef>();
		if(attack != null)
		{
			m_info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(attack);
			base.gameObject.GetComponent<PackedSprite>().PlayAnim("SPIcons",attack.m_attackID);
		}
	}

	
	/// <summary>
	/// This sets up the HUD drag item to expose its information
	/// and particulary create an InfectedObjectCatalogue.ObjectInfoBase
	/// object for runtime reporting.
	/// </summary>
    /// <param name="item"> game object holding a unit or an attack.</param>
	public void SetItem(GameObject item)
	{
		// get rid of existing object info.
		if(m_item != null)
		{
			m_info.m_consumableChangeDelegate -= new InfectedObjectCatalogue.ObjectInfoBase.ConsumableChangeDelegate(UpdateConsumableCount);
			m_info = null;				
		}
		
		this.m_item = item;
		
		PackedSprite icon = base.gameObject.GetComponent<PackedSprite>();
		
		// unit info is used to grab the unit, per unit info object
		HumanBase humanBase = m_item.GetComponent<HumanBase>();
		if(humanBase != null)
		{
			m_info = SingletonResource<InfectedObjectCatalogue>.Instance.GetUnitInfo(humanBase);
			if(icon)
			{
				icon.PlayAnim("HumanIcons",humanBase.m_iconID);
			}
		}
		
		MPAttackDef attack = m_item.GetComponent<MPAttackDef>();
		if(attack != null)
		{
			m_info = SingletonResource<InfectedObjectCatalogue>.Instance.GetAttackInfo(attack);
			if(icon != null)
			{
				icon.PlayAnim(attack.m_UIIconAnim);
			}
		}
		
		if(m_item != null)
		{
			m_info.m_consumableChangeDelegate += new InfectedObjectCatalogue.ObjectInfoBase.ConsumableChangeDelegate(UpdateConsumableCount);
		}
		
		UpdateConsumableCount();
	}
}
