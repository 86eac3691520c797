using UnityEngine;

public class InfectedThreatPanelManager : MonoBehaviour 
{
    //-----------------------------------------------
    public delegate void ThreatPanelDismissedDelegate(bool itemWasPurchased);
    public ThreatPanelDismissedDelegate m_onDismissPanelDelegate = null;
    
    bool        m_itemWasPurchased = false;
    bool        m_saleStickerOn = false;
    
    public SpriteText m_infectecdNameText = null; 
    public SpriteText m_infectedDescText = null;
    public SimpleSprite m_infectedIconSprite;   // just a placeholder for the icon
    public SpriteRoot m_infectedIconSpriteDisplayed = null; // the actual sprite that is shown
    public UIButton m_humanBuyButton = null; // raw add to wallet
    public UIButton m_humanUnlockNBuyButton = null; 
    public UICurrencyIcon m_currencyIcon = null;
    public SpriteText m_humanCostText = null;
    public SpriteText m_humanUnlockCostText = null;
    public UIUnitInfoController m_unitInfoController = null;
    
    InfectedBase m_infectedBase = null;
    
    public GameObject m_buyAreaCanPurchase = null;
    public GameObject m_buyAreaDidPurchase = null;
    public GameObject m_buyAreaLocked = null;
 
    
    public GameObject m_defSaleSticker;
    
    IPurchasable m_purchasable = null;
    
    //-----------------------------------------------
    
    BuyConfirmManager GetBuyConfirmManager()
    {
        return  UIZollarManager.Instance.m_buyConfirmManager;
    }
    
    //-----------------------------------------------
    
    public void Update()
    {
    }
    
    //-----------------------------------------------
    
    public void SetInfected(InfectedBase infectedBase)
    {
        m_infectedBase = infectedBase;
    }
    
    //-----------------------------------------------
    
    public void BringIn()
    {
        m_itemWasPurchased = false;
        if (m_infectedIconSpriteDisplayed != null)
        {
            Destroy(m_infectedIconSpriteDisplayed.gameObject);
            m_infectedIconSpriteDisplayed = null;
        }
        
        if (m_infectedBase == null)
        {
            Debug.Log("InfectedThreatPanelManager:BringIn - need to call SetInfected first");
            return;
        }
        
        gameObject.SetActiveRecursively(true);

        m_infectecdNameText.Text = m_infectedBase.UnitName;
        m_infectedDescText.Text = m_infectedBase.m_unitDesc;

        if (IconManager.Instance == null)
        {
            Debug.Log("IconManager.Instance is null!");
            return;
        }
        
        GetComponent<UIPanelManager>().BringIn();
        
        SpriteRoot icon = IconManager.Instance.GetInfectedIcon(m_infectedBase);
        icon.SetSize( m_infectedIconSprite.width, m_infectedIconSprite.height );
        icon.transform.parent = m_infectedIconSprite.transform;
        icon.transform.localPosition = Vector3.zero;     
        m_infectedIconSpriteDisplayed = icon;
        
        // defense icon
        
        if (m_infectedBase.m_recommendedDefense != null)
        {
            // use the recommended defense
            HumanBase human = m_infectedBase.m_recommendedDefense;
            InfectedObjectCatalogue.UnitInfo rHumanInfo = InfectedObjectCatalogue.Instance.GetUnitInfo(human);

            // unless it's masked            
            while (rHumanInfo.IsMasked() && rHumanInfo.maskedByUnit != null)
            {
                human = rHumanInfo.maskedByUnit;
                rHumanInfo = InfectedObjectCatalogue.Instance.GetUnitInfo(human);
            }
            
            // or mask is available and unlockable        
            if (rHumanInfo.IsAvailable() && rHumanInfo.maskedByUnit != null)
            {
                human = rHumanInfo.maskedByUnit;
                rHumanInfo = InfectedObjectCatalogue.Instance.GetUnitInfo(human);
            }
        
            // setup unit info display
            m_unitInfoController.SetItem(human.gameObject);
            IPurchasable purch = (IPurchasable)human;
            m_purchasable = human;
            if (purch.GetPurchasableSpecialCost() > 0)
            {
                m_currencyIcon.SelectType(UICurrencyIcon.eType.ZIOMONDS);
                m_humanCostText.Text = purch.GetPurchasableSpecialCost().ToString();
            }
            else
            {
                m_humanCostText.Text = purch.GetPurchasableCost().ToString();                
                m_currencyIcon.SelectType(UICurrencyIcon.eType.ZOLLARS);
            }

            // setup buy buttons etc
            if(rHumanInfo.IsAvailable())
            {
                Debug.Log("already purchased");
                m_buyAreaDidPurchase.SetActiveRecursively(true);
                m_buyAreaCanPurchase.SetActiveRecursively(false);
                m_buyAreaLocked.SetActiveRecursively(false);                   
            }
            else if (purch.IsUnlocked())
            {
                m_buyAreaDidPurchase.SetActiveRecursively(false);
                m_buyAreaCanPurchase.SetActiveRecursively(true);
                m_buyAreaLocked.SetActiveRecursively(false);                        
                
                m_defSaleSticker.SetActiveRecursively(m_saleStickerOn);

            }
            else
            {
                m_buyAreaDidPurchase.SetActiveRecursively(false);
                m_buyAreaCanPurchase.SetActiveRecursively(false);
                m_buyAreaLocked.SetActiveRecursively(true);             
                SpriteText text = m_humanUnlockCostText;
                if (purch is HumanBase)
                {
                    text.Text = purch.GetPurchasableUnlockNBuyCost().ToString();
                }
            }
            
            m_humanUnlockNBuyButton.SetValueChangedDelegate(BuyButtonDelegate);
            m_humanBuyButton.SetValueChangedDelegate(BuyButtonDelegate);

        }
    }
    
    public void BuyButtonDelegate(IUIObject obj)
    {
        Debug.Log ("BuyButtonDelegate " + obj.name);
        
        if (GetBuyConfirmManager() == null)
        {
            Debug.Log ("GetBuyConfirmManager() is null ");
            return;
        }
        
        GetBuyConfirmManager().SetItem(m_purchasable, "threatpanel");
        GetBuyConfirmManager().m_buyConfirmedDelegate = OnBuyConfirmed;
        GetBuyConfirmManager ().BuyImmediate();
        
    }

    public void OnBuyConfirmed()
    {
        Debug.Log("InfectedThreatPanelManager:OnBuyConfirmed");
        
        m_itemWasPurchased = true;
        DismissThreatPanelManager();
    }
    
    public void DismissThreatPanelManager()
    {
        Debug.Log("InfectedThreatPanelManager:Dismiss");
        GetComponent<UIPanelManager>().Dismiss();

        if (m_onDismissPanelDelegate != null)
        {
            m_onDismissPanelDelegate(m_itemWasPurchased);
        }
    }
}
