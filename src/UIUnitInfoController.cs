using UnityEngine;
using System.Collections;

public class UIUnitInfoController : MonoBehaviour
{
	// othe text setup manually
	public SpriteText m_nameText = null;
	public SpriteText m_descriptionText = null;
	public SimpleSprite m_icon = null;	
	
	// attributes for human attack based units
	public SpriteText m_humanHealthLabel = null;
	public UIProgressBar m_humanHealthBar = null;
	public SpriteText m_humanRangeLabel = null; 
	public UIProgressBar m_humanRangeBar = null; 
	public SpriteText m_humanDamageLabel = null;
	public UIProgressBar m_humanDamageBar = null;
	public SpriteText m_humanRateOfFireLabel = null;
	public UIProgressBar m_humanRateOfFireBar = null;
		
	// attributes for vehicle based units
	public SpriteText m_vehicleHealthLabel = null;
	public UIProgressBar m_vehicleHealthBar = null;
	public SpriteText m_vehicleBlastLabel = null; 
	public UIProgressBar m_vehicleBlastBar = null;
	public SpriteText m_vehicleSizeLabel = null; 
	public SpriteText m_vehicleSizeText = null;
	
	private SpriteRoot m_currentlyDisplayedIcon = null;

	public float m_progBarFillDuration = 1.0f;
    private float m_currentProgBarFillDuration;
    public GameObject m_debugItem;
    private GameObject m_oldDebugItem;

    private GameObject m_currentlyDisplayedItem = null;
    //------------------------------------------------------   
    
    public void Start()
    {
    }
                
    
    public void Update()
    {        
    }

	private void ToggleVehiclePanels(bool enabled)
    {
        if (m_vehicleHealthLabel)
            m_vehicleHealthLabel.gameObject.SetActiveRecursively(enabled);
        if (m_vehicleHealthBar)
            m_vehicleHealthBar.gameObject.SetActiveRecursively(enabled);
        if (m_vehicleBlastLabel)
            m_vehicleBlastLabel.gameObject.SetActiveRecursively(enabled);
        if (m_vehicleBlastBar)
            m_vehicleBlastBar.gameObject.SetActiveRecursively(enabled);
        if (m_vehicleSizeLabel)
            m_vehicleSizeLabel.gameObject.SetActiveRecursively(enabled);
        if (m_vehicleSizeText)
            m_vehicleSizeText.gameObject.SetActiveRecursively(enabled);
    }

	private void ToggleHumanPanels(bool enabled)
    {
        if (m_humanHealthLabel)
            m_humanHealthLabel.gameObject.SetActiveRecursively(enabled);
        if (m_humanHealthBar)
            m_humanHealthBar.gameObject.SetActiveRecursively(enabled);
        if (m_humanRangeLabel)
            m_humanRangeLabel.gameObject.SetActiveRecursively(enabled);
        if (m_humanRangeBar)
            m_humanRangeBar.gameObject.SetActiveRecursively(enabled);
        if (m_humanDamageLabel)
            m_humanDamageLabel.gameObject.SetActiveRecursively(enabled);
        if (m_humanDamageBar)
            m_humanDamageBar.gameObject.SetActiveRecursively(enabled);
        if (m_humanRateOfFireLabel)
            m_humanRateOfFireLabel.gameObject.SetActiveRecursively(enabled);
        if (m_humanRateOfFireBar)
            m_humanRateOfFireBar.gameObject.SetActiveRecursively(enabled);
    }
			
	private struct LerpData
	{
		public float start;
		public float end; 
		public UIProgressBar bar;
		
		public LerpData (float start, float end, UIProgressBar bar)
		{
			this.start = start;
			this.end = end;
			this.bar = bar;
		}
		
	};
	
	
	private IEnumerator LerpProgBarValue(LerpData data)
	{
		float start = Mathf.Clamp(data.start, 0f, 1f);
		float end = Mathf.Clamp(data.end, 0f, 1f);
		
		float t = 0.0f;
		float rate = 1.0f / m_currentProgBarFillDuration;
		while (t < 1.0f) 
		{
	        t += Time.deltaTime * rate;
			data.bar.Value = Mathf.Lerp(start, end, t);
			yield return null;
		}
	}
	
	public void SetItem(GameObject item)
	{
		if (m_currentlyDisplayedIcon != null)
		{
			Destroy (m_currentlyDisplayedIcon.gameObject);
			m_currentlyDisplayedIcon = null;
		}

		HumanBase humanBase = item.GetComponent<HumanBase>();
		if (humanBase != null)
		{
			SetHumanBaseItem(humanBase);
			return;
		}
		
		MPAttackDef attack = item.GetComponent<MPAttackDef>();
		if (attack != null)
		{
			SetAttackItem(attack);
			return;
		}
		
		Debug.Log("SetItem needs to be a HumanBase or an MPAttackDef");
		
	}
	
	public void SetHumanBaseItem(HumanBase humanBase)
	{
		if (humanBase == null)
		{
			return;
		}
		
		if(m_currentlyDisplayedItem != null)
		{
			HumanBase currItem = m_currentlyDisplayedItem.GetComponent<HumanBase>();
			if(currItem == null || 
			   (currItem != null && currItem.GetComponent<HumanBaseAttacker>() != null && humanBase is HumanBlockade) || 
			   (currItem is HumanBlockade && humanBase.GetComponent<HumanBaseAttacker>() != null))
			{
				m_currentProgBarFillDuration = 0.0f;
			}
			else
			{
				m_currentProgBarFillDuration = m_progBarFillDuration;
			}
		}
		
		m_currentlyDisplayedItem = humanBase.gameObject;
		
		m_nameText.Text = humanBase.UnitName;
		m_descriptionText.Text = humanBase.m_unitDesc.ToString();
        
        if(IconManager.Instance != null && humanBase.GetComponent<HumanSpecialPurchases>() == null)
        {
            InfectedObjectCatalogue.UnitInfo info = InfectedObjectCatalogue.Instance.GetUnitInfo(humanBase);        
            if(info != null && info.IsUnlocked() == false)
                {
                    m_descriptionText.Text = info.GetFullDesc();
                }
            
            m_currentlyDisplayedIcon = IconManager.Instance.GetHumanBaseIcon(humanBase);
            m_currentlyDisplayedIcon.transform.parent = m_icon.transform;
            m_currentlyDisplayedIcon.transform.localPosition = Vector3.zero;
            m_currentlyDisplayedIcon.transform.localScale = new Vector3(m_icon.width / m_currentlyDisplayedIcon.width, m_icon.height / m_currentlyDisplayedIcon.height, 1.0f);
            m_currentlyDisplayedIcon.width = m_icon.width;
            m_currentlyDisplayedIcon.height = m_icon.height;
            UIHudDroppableIcon droppableIcon = m_currentlyDisplayedIcon.GetComponent<UIHudDroppableIcon>();
            droppableIcon.SetConsumableAdd();
        }

		if (humanBase.GetComponent<HumanBaseAttacker>()
            || humanBase.GetComponent<HumanDetonatorComponent>()
            || humanBase.GetComponent<HumanMeleeComponent>())
		{			
			SetHumanBaseNonVehicle(humanBase);
		}
		else if (humanBase is HumanBlockade)
		{		
            HumanBlockade blockade = humanBase as HumanBlockade;
			SetHumanBaseVehicle(blockade);
		}
		else
		{
			Debug.Log("no valid human base component found");
            this.ToggleHumanPanels(false);
            this.ToggleVehiclePanels(false);

		}
	}		
		
	private void SetHumanBaseVehicle(HumanBlockade humanBlockade)
	{
        if(humanBlockade.GetComponent<HumanSpecialPurchases>() != null)
        {
            this.ToggleHumanPanels(false);
            this.ToggleVehiclePanels(false);              
        }
        else
        {
            this.ToggleVehiclePanels(true);
            this.ToggleHumanPanels(false);
        }

		float maxSize = humanBlockade.BlockadeSize;
		
		if (maxSize <= 5)
		{
			this.m_vehicleSizeText.Text = "Medium";
		}
		else if (maxSize <= 9)
		{
			this.m_vehicleSizeText.Text = "Large";
		}
		else if (maxSize > 9)
		{
			this.m_vehicleSizeText.Text = "Huge";
		}
		
		StopCoroutine("LerpProgBarValue");
		
		
		StartCoroutine("LerpProgBarValue", new LerpData(
			this.m_vehicleHealthBar.Value, Mathf.Log10(humanBlockade.m_Health) / Mathf.Log10(250.0f), m_vehicleHealthBar));
		StartCoroutine("LerpProgBarValue", new LerpData(
			this.m_vehicleBlastBar.Value, Mathf.Log10(humanBlockade.m_explosionDamage) / Mathf.Log10(500.0f), m_vehicleBlastBar));
	}
	
	private void SetHumanBaseNonVehicle(HumanBase human)
	{
        if(human.GetComponent<HumanSpecialPurchases>() != null)
        {
            this.ToggleHumanPanels(false);
            this.ToggleVehiclePanels(false);            
        }
        else
        {
            this.ToggleVehiclePanels(false);
            this.ToggleHumanPanels(true);
        }

		float range = 0.0f;
		float damage = 0.0f;
		float rateOfFire = 0.0f;
		
		HumanFirearm attacker = human.GetComponent<HumanFirearm>();
		if (attacker)
		{
			range = attacker.m_attackRadius;
			damage = attacker.m_damageDealt;
			if(attacker is HumanSniper)
            {
                rateOfFire = 0.3f;
            }
			else
            {
                rateOfFire = 1.0f / attacker.m_shotCooldown;	
            }
			
		}
        else
        {
            HumanMeleeComponent melee = human.GetComponent<HumanMeleeComponent>();
            if (melee)
            {
                range = 0.0f;
                damage = melee.m_meleeDamage;
                rateOfFire = 1.0f / melee.m_meleeCooldown;
            }
            else
            {
                HumanDetonatorComponent det = human.GetComponent<HumanDetonatorComponent>();
                if (det)
                {
                    range = det.m_explosionRadius;
                    damage = det.m_damage;
                    rateOfFire = 0.0f;
                }
                else
                {
                    range = 0f;
                    damage = 0f;
                    rateOfFire = 0f;
                }
            }
        }
		
        if(enabled)
        {
            StopCoroutine("LerpProgBarValue");

            StartCoroutine("LerpProgBarValue", new LerpData(
                this.m_humanHealthBar.Value, Mathf.Log10(human.m_Health) / Mathf.Log10(21.0f), m_humanHealthBar));
            StartCoroutine("LerpProgBarValue", new LerpData(
                this.m_humanRangeBar.Value, Mathf.Log10(range) / Mathf.Log10(50.0f), m_humanRangeBar));
            StartCoroutine("LerpProgBarValue", new LerpData(
                this.m_humanDamageBar.Value, Mathf.Log10(damage+1f) / Mathf.Log10(25.0f), m_humanDamageBar));
            StartCoroutine("LerpProgBarValue", new LerpData(
                this.m_humanRateOfFireBar.Value, Mathf.Log10(rateOfFire+1f) / Mathf.Log10(22.0f), m_humanRateOfFireBar));
        }
        else
        {
            m_humanHealthBar.Value = human.m_Health / 10.0f;
        }
	}
	
	public void SetAttackItem(MPAttackDef attack)
	{
		if(m_currentlyDisplayedItem != null)
		{
			if(m_currentlyDisplayedItem.GetComponent<MPAttackDef>())
			{
				m_currentProgBarFillDuration = m_progBarFillDuration;
			}
			else
			{
				m_currentProgBarFillDuration = 0.0f;
			}
		}
		
		m_currentlyDisplayedItem = attack.gameObject;
		
        if(attack.GetComponent<HumanSpecialPurchases>() != null)
        {
            this.ToggleHumanPanels(false);
            this.ToggleVehiclePanels(false);            
        }
        else
        {
            this.ToggleHumanPanels(false);
            this.ToggleVehiclePanels(false);
        }
		
		m_nameText.Text = attack.GetDisplayName();
		m_descriptionText.Text = attack.m_desc;
        
        
        if(IconManager.Instance != null && attack.GetComponent<HumanSpecialPurchases>() == null)
        {
            InfectedObjectCatalogue.MPAttackInfo info = InfectedObjectCatalogue.Instance.GetAttackInfo(attack);        
            if(info.IsUnlocked() == false)
                {
                    m_descriptionText.Text = info.GetFullDesc();
                }
            
            m_currentlyDisplayedIcon = IconManager.Instance.GetMPAttackIcon(attack);
            m_currentlyDisplayedIcon.transform.parent = m_icon.transform;
            m_currentlyDisplayedIcon.transform.localPosition = Vector3.zero;
            m_currentlyDisplayedIcon.transform.localScale = new Vector3(m_icon.width / m_currentlyDisplayedIcon.width, m_icon.height / m_currentlyDisplayedIcon.height, 1.0f);
            m_currentlyDisplayedIcon.width = m_icon.width;
            m_currentlyDisplayedIcon.height = m_icon.height;
            UIHudDroppableIcon droppableIcon = m_currentlyDisplayedIcon.GetComponent<UIHudDroppableIcon>();
            droppableIcon.SetConsumableAdd();
        }

        if(m_currentlyDisplayedIcon == null)
        {
            Debug.Log("wha? no icon");
        }
        
        else
        {
            m_currentlyDisplayedIcon.width = m_icon.width;
            m_currentlyDisplayedIcon.height = m_icon.height;

            m_currentlyDisplayedIcon.transform.parent = m_icon.transform;
            m_currentlyDisplayedIcon.transform.localPosition = Vector3.zero;
        }
	} // public void SetAttackItem(MPAttackDef attack)

}
