/*
 * Runs the in-game currency store. It downloads a list of purchasable exchanges from the server,
 * builds scroll-list columns of buy buttons from it, and turns a button press into a store
 * purchase whose outcome arrives through three store events. Exchange data is cached in static
 * fields and refreshed when older than eight hours, while per-instance dictionaries map each
 * market id to its exchange node and to its button. Button ids are indexes into m_productID, so
 * FillProducts must run before any press or targeted offer can work. A waiting flag blocks new
 * panels and presses between a purchase request and its success, cancel or failure event, and
 * closing is broadcast to state machines, registered delegates and the optional targeted
 * callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIZollarManager : MonoBehaviour, IUIButtonResponder
{
    /// <summary>
    /// Set by the first instance to wake; later instances log an error and leave it unchanged, and
    /// their Start then does nothing.
    /// </summary>
    public static UIZollarManager Instance { get; private set; }

    public LocalizedString m_disabledPurchasesTitle	= new LocalizedString( "Purchases Not Allowed" );
    private LocalizedString m_disablePurchasesText 	= new LocalizedString( "Could not start In-App Billing" );
    public LocalizedString m_OKText					= new LocalizedString( "OK" );

    private LocalizedString m_purchaseFailedText	= new LocalizedString( "In-App Billing Failed.  Please try again later." );
    public LocalizedString m_purchaseCanceledText	= new LocalizedString( "In App Purchase was cancelled.");

	public UIScrollList		m_scrollList;
	public GameObject		m_scrollColumnPrefab;
	public BuyConfirmManager m_buyConfirmManager;
    public UIButton m_makeMeRichButton;

    /// <summary>
    /// Static, so the fetched list and its fetch time survive across instances and scene loads and
    /// can be reused by CheckDownloadExchanges.
    /// </summary>
    private static System.DateTime m_exchangeTimeStamp;
    private static List<EvvolorNode> m_lastExchangeList;
    /// <summary>
    /// Both dictionaries are keyed by the exchange's "marketid"; m_exchanges supplies the grant
    /// amounts on purchase, and m_iapToButton lets a targeted offer copy text from the matching
    /// list button.
    /// </summary>
    private Dictionary<string,EvvolorNode> m_exchanges = new Dictionary<string, EvvolorNode>();
    private Dictionary<string,UIButton> m_iapToButton = new Dictionary<string, UIButton>();

    /// <summary>
    /// Index i holds the market id of exchange i in m_lastExchangeList order; UI button ids are
    /// these indexes.
    /// </summary>
    private string[] m_productID;
    private ZollarPanelDoneDelegate m_delegate;

    /// <summary>
    /// Set when a purchase request is sent and cleared by each of the three store event handlers;
    /// while set, CheckOKToContinue and OnUIButtonPressed refuse to proceed.
    /// </summary>
    private bool m_bWaitingTransaction;

    public delegate void ZollarPanelDoneDelegate();


    private void Awake()
    {
        if(Instance != null)
        {
            Debug.LogError( "ERR: Multiple zollar managers in scene?!" );
            return;
        }

        Instance = this;
    }

	// Use this for initialization
	private void Start ()
	{
        // Only the registered instance subscribes to store events and loads exchanges, so a
        // duplicate stays inert.
        if(Instance != this)
            return;

        JALVANEXStoreKitManager.purchaseSucceededEvent += purchaseSuccessful;
        JALVANEXStoreKitManager.purchaseCancelledEvent += purchaseCancelled;
        JALVANEXStoreKitManager.purchaseFailedEvent += purchaseFailed;

        CheckDownloadExchanges();
	}

    /// <summary>
    /// Unsubscribes the same three handlers Start added and stops all coroutines, which also ends
    /// any pending TryAgainLater retry loop.
    /// </summary>
    private void OnDisable()
    {
        JALVANEXStoreKitManager.purchaseSucceededEvent -= purchaseSuccessful;
        JALVANEXStoreKitManager.purchaseCancelledEvent -= purchaseCancelled;
        JALVANEXStoreKitManager.purchaseFailedEvent -= purchaseFailed;
		
		StopAllCoroutines();
    }

    private void OnDestroy()
    {
        m_scrollColumnPrefab = null;
    }

	public LocalizedString m_inetAddonMessage = new LocalizedString( "Getting more Zollars and Ziomonds " );
	/// <summary>
	/// Gate used before showing either panel. When offline it alerts and calls AnnounceCloseZollars
	/// so listeners behave as if the store closed, then returns false; during a pending purchase it
	/// returns false without any message.
	/// </summary>
	private bool CheckOKToContinue()
	{
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
	        AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton( m_inetAddonMessage.ToString() + OnlineUtility.m_InternetRequiredTitle,
	                                                                                       OnlineUtility.m_InternetRequiredMsg,
	                                                                                       OnlineUtility.m_InternetRequiredOK );
            AnnounceCloseZollars();
            return false;
        }

        if(m_bWaitingTransaction)
        {
            //don't allow bringing up panel while already buying
            return false;
        }

        return true;
	}
		
	/// <summary>
	/// Callers that want callbacks for a targeted offer must assign these after calling
	/// BringInPanel or BringInTargeted, because both reset them to null first. purchaseSuccessful
	/// invokes and clears the success one; cancel and failure invoke the fail one.
	/// </summary>
	public BuyConfirmManager.GenericDelegate m_OnTargetedSuccessDel;
	public BuyConfirmManager.GenericDelegate m_OnTargetedFailDel;
	private string m_targetedItemName;
	public TapjoyOfferwallMgr m_tapjoyOfferwallMgr;
	public GameObject m_watchVideoButton;
	
	/// <summary>
	/// Opens the full store panel; the scroll list is repositioned a frame later by
	/// SetupZollarPanel.
	/// </summary>
	public void BringInPanel()
	{
		m_OnTargetedSuccessDel = null;
		m_OnTargetedFailDel = null;
        if(!CheckOKToContinue())
            return;

        if( CAdControl.ActiveAdControl != null )
        {
            CAdControl.ActiveAdControl.HideAd();
        }
        
		Util_GameObject.FlurryEventWithPlayerLevel( "currency_panel_presented" );
		
        GetComponent<UIPanelManager>().BringIn( "ZollarsPanel", UIPanelManager.MENU_DIRECTION.DONT_SET );
        StartCoroutine( SetupZollarPanel() );
	}
	
	/// <summary>
	/// Shows a single-offer panel for an item the player can't afford, proposing the pack that
	/// covers the shortfall with the smallest surplus. Returns silently when no exchange list is
	/// cached yet. Ziomonds take precedence: if ziomondsNeeded is positive, the shortfall is
	/// measured against the "specials" balance and only special grants are compared; otherwise it
	/// uses "zollars".
	/// </summary>
	public void BringInTargeted( int zollarsNeeded, int ziomondsNeeded, string itemName )
	{
		m_OnTargetedSuccessDel = null;
		m_OnTargetedFailDel = null;
        if(!CheckOKToContinue())
            return;
		
		var iaps = m_lastExchangeList;
        if(iaps==null) return;

        if( CAdControl.ActiveAdControl != null )
        {
            CAdControl.ActiveAdControl.HideAd();
        }
        
		var paramMap = new Dictionary<string, string>();
		paramMap.Add( "item", itemName );
		paramMap.Add( "zollars", zollarsNeeded.ToString() );
		paramMap.Add( "ziomonds", ziomondsNeeded.ToString() );		
		Util_GameObject.FlurryEventWithParamsAndPlayerLevel( "currency_targeted_presented", paramMap, false );
		
		m_targetedItemName = itemName;
		
        GetComponent<UIPanelManager>().BringIn( "CurrencyOffer", UIPanelManager.MENU_DIRECTION.DONT_SET );
        var panelT = GetComponent<UIPanelManager>().CurrentPanel.transform;
		
		var iapCount = iaps.Count;
		int needed = 0;
		
		if(ziomondsNeeded>0)
		{
			int curr = PlayerUser.Instance.PlayerData["specials"].AsInt();
			// Shortfall: needing 200 with 80 held gives 120.
			needed = ziomondsNeeded - curr;
			panelT.FindChild( "data_title" ).GetComponent<SpriteText>().Text = m_notEnoughZiomonds;
			panelT.FindChild( "data_currencyAmt1" ).GetComponent<SpriteText>().Text = curr.ToString();
			panelT.FindChild( "data_currencyAmt2" ).GetComponent<SpriteText>().Text = ziomondsNeeded.ToString();
			panelT.FindChild( "data_currencyIcon1" ).GetComponent<UICurrencyIcon>().SelectType( UICurrencyIcon.eType.ZIOMONDS );
			panelT.FindChild( "data_currencyIcon2" ).GetComponent<UICurrencyIcon>().SelectType( UICurrencyIcon.eType.ZIOMONDS );
		}
		else
		{
			int curr = PlayerUser.Instance.PlayerData["zollars"].AsInt();
			needed = zollarsNeeded - curr;
			panelT.FindChild( "data_title" ).GetComponent<SpriteText>().Text = m_notEnoughZollars;
			panelT.FindChild( "data_currencyAmt1" ).GetComponent<SpriteText>().Text = curr.ToString();
			panelT.FindChild( "data_currencyAmt2" ).GetComponent<SpriteText>().Text = zollarsNeeded.ToString();
			panelT.FindChild( "data_currencyIcon1" ).GetComponent<UICurrencyIcon>().SelectType( UICurrencyIcon.eType.ZOLLARS );
			panelT.FindChild( "data_currencyIcon2" ).GetComponent<UICurrencyIcon>().SelectType( UICurrencyIcon.eType.ZOLLARS );
		}
		
		panelT.FindChild( "data_itemName" ).GetComponent<SpriteText>().Text = itemName;
		
		UIButton buyButton = panelT.FindChild( "BuyButton" ).GetComponent<UIButton>();
		UIButton closestButton = panelT.FindChild( "data_IAPButton" ).GetComponent<UIButton>();
		
		UIButton iapButton = null;
		int bestIapId = 0;
		int bestBonus = -1;
		// bonusOrder counts the earlier packs of the compared currency that fell short. It is
		// passed as the second argument of the icon animation, the same slot FillProducts fills
		// with the column position.
		int bonusOrder = 0;
		
        // Example with needed 120 and packs granting 100, 150 and 500 in that order: 100 falls
        // short and raises bonusOrder to 1; 150 gives diff 30 and is chosen; 500 gives diff 380
        // and is ignored. Ties keep the earlier pack because the comparison is strict.
        for(int i = 0 ; i < iapCount ; i++)
        {
            string id = iaps[i]["marketid"].AsString();
            int zolls = iaps[i]["grantzollars"].AsInt();
            int specs = iaps[i]["grantspecials"].AsInt();
            
            if(ziomondsNeeded > 0)
            {
            	if(specs >= needed)
            	{
            		int diff = Mathf.Abs(specs - needed);
            		if(bestBonus < 0 || diff < bestBonus)
            		{
            			// Requires FillProducts to have registered a button for this market id in
            			// this instance; otherwise the dictionary indexer throws.
            			iapButton = m_iapToButton[id];
            			
            			var spr = closestButton.transform.FindChild( "currencyIcon" ).GetComponent<PackedSprite>();
            			spr.PlayAnim(1,bonusOrder);
            			
            			bestBonus = diff;
            			bestIapId = i;
            		}
            	}
            	else if ( specs > 0 )
            	{
            		bonusOrder++;
            	}
            }
            else
            {
            	if(zolls >= needed)
            	{
            		int diff = Mathf.Abs(zolls - needed);
            		if(bestBonus < 0 || diff < bestBonus)
            		{
            			iapButton = m_iapToButton[id];
            			
            			var spr = closestButton.transform.FindChild( "currencyIcon" ).GetComponent<PackedSprite>();
            			spr.PlayAnim(0,bonusOrder);
            			
            			bestBonus = diff;
            			bestIapId = i;
            		}
            	}
            	else if ( zolls > 0 )
            	{
            		bonusOrder++;
            	}
            }
        }
        
        // When no pack covers the shortfall, the panel keeps whatever ids and texts its buttons
        // already had.
        if(iapButton != null)
        {
        	// Both buttons send the chosen exchange index to OnUIButtonPressed, which purchases
        	// the m_productID entry at that index.
        	buyButton.m_buttonId = bestIapId;
        	buyButton.m_clickResponder = this;
        	closestButton.m_buttonId = bestIapId;
        	closestButton.m_clickResponder = this;
        	
        	// Copies title, price and bonus text from the list button that FillInButtonData
        	// already filled, so the offer shows the same labels.
        	closestButton.Text = iapButton.Text;
        	var a = (iapButton.transform.FindChild( "Cost_text" ).GetComponent<SpriteText>());
        	var b = (closestButton.transform.FindChild( "Cost_text" ).GetComponent<SpriteText>());
        	b.Text = a.Text;
        	a = (iapButton.transform.FindChild( "bonus_text" ).GetComponent<SpriteText>());
        	b = (closestButton.transform.FindChild( "bonus_text" ).GetComponent<SpriteText>());
        	b.Text = a.Text;
        	a = (iapButton.transform.FindChild( "bonus_shadow_text" ).GetComponent<SpriteText>());
        	b = (closestButton.transform.FindChild( "bonus_shadow_text" ).GetComponent<SpriteText>());
        	b.Text = a.Text;
        }
	}

    IEnumerator SetupZollarPanel()
    {
       // Waits until the end of the frame so the panel brought in by BringInPanel is set up before
       // the list lays out its items.
       yield return new WaitForEndOfFrame();
       m_scrollList.RepositionItems();
    }

    /// <summary>
    /// Reuses the static cache when it is younger than eight hours. A list fetched 7.5 hours ago is
    /// rebuilt into buttons without a request, while one fetched 8 hours ago triggers a new
    /// download.
    /// </summary>
    void CheckDownloadExchanges()
    {
        if( m_lastExchangeList != null )
        {
            if((System.DateTime.Now - m_exchangeTimeStamp).TotalHours < 8)
            {
                FillProducts();
                return;			
            }
        }
		
        RetrieveExchangesTransaction();
    }

    /// <summary>
    /// Multicast delegate invoked at the end of AnnounceCloseZollars.
    /// </summary>
    public void AddDelegate(ZollarPanelDoneDelegate del)
    {
        m_delegate += del;
    }

    public void RemoveDelegate(ZollarPanelDoneDelegate del)
    {
        m_delegate -= del;
    }
	

    /// <summary>
    /// Entry point for every buy button. Checks payment capability (skipped in the editor), ignores
    /// presses while a purchase is pending, then shows the processing panel and requests the
    /// product whose market id sits at buttonID.
    /// </summary>
    public void OnUIButtonPressed(int buttonID)
    {
        Debug.Log("** zollarmanager on ui button pressed" );
        
        if(!AutoCreatedSingleton<JALVANEXStoreKit>.Instance.CanMakePayments() && !Application.isEditor)
        {
            AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton( m_disabledPurchasesTitle,
                                                                                           m_disablePurchasesText,
                                                                                           m_OKText );
        return;
        }
        
        if(m_bWaitingTransaction)
        {
            return;
        }
        
        if(buttonID < m_productID.Length)
        {
            Debug.Log( "Trying purchase for buttonID: " + buttonID + " = " + m_productID[buttonID] );
            GetComponent<UIPanelManager>().BringIn( "ProcessingPanel" );
            AutoCreatedSingleton<JALVANEXStoreKit>.Instance.PurchaseProduct(m_productID[buttonID]);
            // Set after the request; one of the three store event handlers clears it again.
            m_bWaitingTransaction = true;

            // In the editor the success handler runs immediately, granting the pack without a
            // store round trip.
            if(Application.isEditor)
                purchaseSuccessful(m_productID[buttonID]);
        }
        else
        {
            Debug.LogError("ERR: Got buttonId: " + buttonID + " invalid");
        }
    }

    /// <summary>
    /// Requests the exchange list for the "android" market from the server. When offline it
    /// schedules a retry instead; the transaction component calls RetrieveExchangesResponse or
    /// RetrieveFail when done.
    /// </summary>
    public void RetrieveExchangesTransaction()
    {
        Debug.Log("Get product info");
        
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            //in this case, just don't do it, it can wait until next time
            StartCoroutine("TryAgainLater");
            return;
        }
        
        var transaction = gameObject.AddComponent<EvvolorTransaction>();
        transaction.CallbackSuccess = RetrieveExchangesResponse;
		transaction.CallbackFailure = RetrieveFail;
        transaction.Method = "infected.store.getExchanges";
        transaction.SetParameter("market","android");
        
        transaction.Call();
    }
    
    /// <summary>
    /// Retries after five seconds. Together with RetrieveFail this repeats until a response arrives
    /// or OnDisable stops all coroutines.
    /// </summary>
    IEnumerator TryAgainLater()
    {
        //wait 5 seconds before trying again
        yield return new WaitForSeconds(5);
        RetrieveExchangesTransaction();
    }

    public void RetrieveFail( EvvolorTransaction trans )
    {
        StartCoroutine( TryAgainLater() );
    }

    /// <summary>
    /// Stores the list in the static cache even if it is null, but only a non-null list rebuilds
    /// the buttons and refreshes the timestamp. The optional "validate" flag sets receipt
    /// validation on the store singleton.
    /// </summary>
    public void RetrieveExchangesResponse( EvvolorTransaction trans )
    {
        EvvolorNode response = trans.ResponseData;
        List<EvvolorNode> exchanges = response["exchanges"].AsList();

        if(response.ContainsKey("validate"))
        {
            AutoCreatedSingleton<JALVANEXStoreKit>.Instance.m_bValidateReceipts = response["validate"].AsBool();
        }

        m_lastExchangeList = exchanges;

        if(exchanges != null)
        {
            FillProducts();
            
            m_exchangeTimeStamp = System.DateTime.Now;
        }
    }

    /// <summary>
    /// Rebuilds m_productID and m_exchanges from the cached list, then creates one scroll column
    /// per rank holding a zollar button and a ziomond button. Exchanges granting any specials go to
    /// the ziomond ordering and all others to the zollar ordering, each sorted ascending by granted
    /// amount.
    /// </summary>
    private void FillProducts()
    {
        if(m_lastExchangeList == null)
            return;
            
        var exCount = m_lastExchangeList.Count;
        m_productID = new string[ exCount ];
        var ziomondOrder = new List<KeyValuePair<int,int>>();
        var zollarOrder = new List<KeyValuePair<int,int>>();

        for(int i = 0 ; i < exCount ; i++)
        {
            string id = m_lastExchangeList[i]["marketid"].AsString();
            m_productID[ i ] = id;
            m_exchanges[ id ] = m_lastExchangeList[i];

            int specials = m_exchanges[ id ]["grantspecials"].AsInt();
            int zollars = m_exchanges[ id ]["grantzollars"].AsInt();

            // Insertion sort on the grant value: a new entry goes before the first strictly larger
            // one, so equal values keep arrival order. Specials 50, 10, 30 end up as 10, 30, 50.
            if(specials > 0)
            {
	            int l = 0;
	            for ( l = 0; l < ziomondOrder.Count; l++ )
	            {
	                if(ziomondOrder[l].Value > specials)
	                {
	                    ziomondOrder.Insert( l, new KeyValuePair<int,int>( i, specials ) );
	                    break;
	                }
	            }
	            // The loop ran to the end without inserting, so the entry is the largest so far
	            // (or the list was empty) and is appended.
	            if(ziomondOrder.Count == 0 || l >= ziomondOrder.Count)
	            {
	                ziomondOrder.Add( new KeyValuePair<int,int>( i, specials ) );
	            }
            }
            else
            {
	            int l = 0;
	            for ( l = 0; l < zollarOrder.Count; l++ )
	            {
	                if(zollarOrder[l].Value > zollars)
	                {
	                    zollarOrder.Insert( l, new KeyValuePair<int,int>( i, zollars ) );
	                    break;
	                }
	            }
	            if(zollarOrder.Count == 0 || l >= zollarOrder.Count)
	            {
	                zollarOrder.Add( new KeyValuePair<int,int>( i, zollars ) );
	            }
            }
        }
        
        // Column count is the longer of the two orderings. Four zollar packs and two ziomond packs
        // give four columns, and columns 2 and 3 have their ziomond button destroyed.
        for(int i = 0 ; i < Mathf.Max(zollarOrder.Count,ziomondOrder.Count) ; ++i)
        {
            GameObject columnObj = Instantiate( m_scrollColumnPrefab ) as GameObject;
            
            var buyZollarButton = columnObj.transform.FindChild( "Buy Zollars" ).GetComponent<UIButton>();
            if(i < zollarOrder.Count)
            {
            	var iapIndex = zollarOrder[i].Key;
            	        
            	// The button id is the exchange's index in m_lastExchangeList, not its rank, so
            	// OnUIButtonPressed maps it straight to m_productID.
            	buyZollarButton.m_buttonId = iapIndex;
            	buyZollarButton.m_clickResponder = this;
            	m_iapToButton.Add(m_productID[ iapIndex ],buyZollarButton);
		         
	            FillInButtonData( buyZollarButton, m_exchanges[ m_productID[ iapIndex ] ] );
	            
	            var imgHud = buyZollarButton.transform.FindChild( "currencyIcon" ).GetComponent<PackedSprite>();
	            // First argument selects the currency (0 here for zollars, 1 below for ziomonds),
	            // matching the values BringInTargeted uses; the second is the column rank.
	            imgHud.PlayAnim(0,i);
	        }
	        else
	        {
		        Destroy(buyZollarButton.gameObject);
	        }
            var buyZiomondsButton = columnObj.transform.FindChild( "Buy Ziomonds" ).GetComponent<UIButton>();

            if(i < ziomondOrder.Count)
            {
            	var iapIndex = ziomondOrder[i].Key;
            	        
            	buyZiomondsButton.m_buttonId = iapIndex;
            	buyZiomondsButton.m_clickResponder = this;
            	m_iapToButton.Add(m_productID[ iapIndex ],buyZiomondsButton);
            
	            FillInButtonData( buyZiomondsButton, m_exchanges[ m_productID[ iapIndex ] ] );
            
	            var imgHud = buyZiomondsButton.transform.FindChild( "currencyIcon" ).GetComponent<PackedSprite>();

	            imgHud.PlayAnim(1,i);
            }
            else
            {
	            Destroy(buyZiomondsButton.gameObject);
            }

            UIListItemContainer column = columnObj.GetComponent<UIListItemContainer>();
            m_scrollList.AddItem(column);
        }
    }

    /// <summary>
    /// Labels a buy button from an exchange node: the item name as button text, "$" plus the
    /// "usdprice" string as cost, and the description in both bonus text layers.
    /// </summary>
    private void FillInButtonData( UIButton button, EvvolorNode exchangeData )
    {
        string itemName = exchangeData["itemname"].AsString();
        string itemDesc = exchangeData["itemdesc"].AsString();
        string price = exchangeData["usdprice"].AsString();

        button.Text = itemName;
        
        var sprite = button.transform.FindChild( "Cost_text" ).GetComponent<SpriteText>();
        sprite.Text = "$" + price;

        var maxCharCheck = 15;
        // Descriptions over 15 characters are blanked rather than truncated. A 10-character bonus
        // line shows, while a 16-character one leaves both bonus texts empty.
        if(itemDesc.Length > maxCharCheck)
            itemDesc = string.Empty;

        sprite = button.transform.FindChild( "bonus_text" ).GetComponent<SpriteText>();
        sprite.Text = itemDesc;
        
        sprite = button.transform.FindChild( "bonus_shadow_text" ).GetComponent<SpriteText>();
        sprite.Text = itemDesc;
    }

    /// <summary>
    /// Signals that the store is closing: it sends ZOLLARS_BUY_DONE to every PlayMaker state
    /// machine, shows the ad again and calls the registered delegates.
    /// </summary>
    public void AnnounceCloseZollars()
    {
        // Iterates a copy so an event handler that adds or removes state machines doesn't change
        // the collection during enumeration.
        var temp = new List<HutongGames.PlayMaker.Fsm>( HutongGames.PlayMaker.Fsm.FsmList );
        foreach (HutongGames.PlayMaker.Fsm fsm in temp)
        {
            fsm.Event( "ZOLLARS_BUY_DONE" );
        }

        if( CAdControl.ActiveAdControl != null )
        {
            CAdControl.ActiveAdControl.ShowAd();
        }
        
        if(m_delegate != null)
        {
            m_delegate();
        }
    }

    /// <summary>
    /// Debug helper that relabels each button with its market id's tail from the last dot, e.g.
    /// "a.b.small" becomes ".small". It needs FillProducts to have registered every id.
    /// </summary>
    void DebugFillStoreKit()
    {
        var iaps = m_lastExchangeList;
        if(iaps!=null)
        {
            var iapCount = iaps.Count;
            for(int i = 0 ; i < iapCount ; i++)
            {
                string key = iaps[i]["marketid"].AsString();
                m_iapToButton[key].Text = key.Substring(key.LastIndexOf('.'));
            }
        }
    }


    private void receiptValidationSuccessful()
    {
        Debug.Log( "receipt validation successful" );
    }

    /// <summary>
    /// Store failure handler: clears the waiting flag, logs an analytics event with the error,
    /// alerts, leaves the processing panel with MoveBack and runs the targeted fail callback if one
    /// is set.
    /// </summary>
    void purchaseFailed( string error )
    {
        m_bWaitingTransaction = false;

        var paramMap = new Dictionary<string, string>();
        paramMap.Add( "error", error );
        Util_GameObject.FlurryEventWithParamsAndPlayerLevel( "iap_purchase_failed", paramMap, false );
        
        Debug.Log( "purchase failed with error: " + error );
        AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton( m_purchaseFailedText,
                                                                                       string.Empty,
                                                                                       m_OKText );
        GetComponent<UIPanelManager>().MoveBack();
        
        if( m_OnTargetedFailDel != null )
        {
        	m_OnTargetedFailDel();
        }
    }
    
    /// <summary>
    /// Follows the same steps as purchaseFailed, with the cancellation text and event name.
    /// </summary>
    void purchaseCancelled( string error )
    {
        m_bWaitingTransaction = false;

        var paramMap = new Dictionary<string, string>();
        paramMap.Add( "error", error );
        Util_GameObject.FlurryEventWithParamsAndPlayerLevel( "iap_purchase_canceled", paramMap, false );
        
        Debug.Log( "purchase cancelled with error: " + error );
        AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton( m_purchaseCanceledText,
                                                                                       string.Empty,
                                                                                       m_OKText );
        GetComponent<UIPanelManager>().MoveBack();
        
        if( m_OnTargetedFailDel != null )
        {
        	m_OnTargetedFailDel();
        }
	}
    
	/// <summary>
	/// Grants the pack's "grantzollars" and "grantspecials" amounts, looked up by product id in
	/// m_exchanges, so the id must have come from FillProducts. The analytics event records the
	/// targeted item name only when a targeted success callback is set.
	/// </summary>
	void purchaseSuccessful( string productIdentifier )
	{
			m_bWaitingTransaction = false;

			var paramMap = new Dictionary<string, string>();
			paramMap.Add( "product", productIdentifier );
			paramMap.Add( "targeted", (m_OnTargetedSuccessDel==null)?"0":m_targetedItemName );
			paramMap.Add( "suspicious", AutoCreatedSingleton<JALVANEXStoreKit>.Instance.m_bLastPurchaseSuspicious?"1":"0" );
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel( "iap_purchase_success", paramMap, false );

			Debug.Log( "purchased product: " + productIdentifier, "IAP" );
			
			if( AutoCreatedSingleton<JALVANEXStoreKit>.Instance.m_bLastPurchaseSuspicious )
			{
				Debug.Log( "SUSPICIOUS PURCHASE", "IAP" );
			}

			int zCount = m_exchanges[ productIdentifier ][ "grantzollars"   ].AsInt();
			int iCount = m_exchanges[ productIdentifier ][ "grantspecials" ].AsInt();

	        Debug.Log( "adding " + zCount + " zollars and " + iCount + " specials" );
			PlayerUser.Instance.AddCurrency( zCount, iCount );

	        // Any purchase that grants specials counts once toward the CommonCents goal,
	        // regardless of amount.
	        if(iCount > 0)
	        {
	            GoalsManager.CommonCents.Add( 1 );
	        }
		
			// Backs out of every open panel before announcing the close, then runs and clears the
			// targeted success callback.
			TryFullyExitCurrency(null,null);
		
			AnnounceCloseZollars();
		
			if(m_OnTargetedSuccessDel != null)
			{
				m_OnTargetedSuccessDel();
				m_OnTargetedSuccessDel = null;
			}
	}	

	/// <summary>
	/// Moves back one panel and registers itself as a one-off transition delegate on the panel
	/// being left, so each finished transition moves back again until no current panel remains. Its
	/// arguments only match the delegate signature and are unused.
	/// </summary>
	private void TryFullyExitCurrency( UIPanelBase panel, EZTransition transition )
	{
		var panelMgr = GetComponent<UIPanelManager>();
		
		if(panelMgr.CurrentPanel!=null)
		{
			panelMgr.CurrentPanel.AddTempTransitionDelegate( TryFullyExitCurrency );
			panelMgr.MoveBack();
		}
	}

    /// <summary>
    /// Debug helper: announces the close and then grants 1000 of each currency.
    /// </summary>
    void DebugGiveMoney()
    {
        AnnounceCloseZollars();
        
        PlayerUser.Instance.AddCurrency( 1000, 1000 );
    }
    
    
	/// <summary>
	/// Blocks a second video request until OnVideoEnded resets it after the current video finishes
	/// or fails.
	/// </summary>
	private bool notYetPlayed = true;
	/// <summary>
	/// Requests a rewarded video when online. If the zone isn't ready, it logs a not_ready result
	/// and tells the player they have watched all of today's videos.
	/// </summary>
	void OnAdColony()
	{
		if(!OnlineUtility.CheckForRequiredOnline())
			return;
			
		if(notYetPlayed)
		{
			Debug.Log( "[AC] Checking adcolony status..." );
			
			//Flurry
			Util_GameObject.FlurryEventWithPlayerLevel( "AdColony_requested" );
	        
	        if(AdColonyControllerScript.isReady(Infected_Ext_Keys.AdColony_zoneId))
	        {
	        	Debug.Log( "[AC] ...ready. Playing." );
	        	notYetPlayed = false;
	            AdColonyControllerScript.showVideo(OnVideoEnded, Infected_Ext_Keys.AdColony_zoneId);
	        }
	        else
	        {
	        	//Flurry
				var paramMap = new Dictionary<string, string>();
				paramMap.Add( "result", "not_ready" );
				Util_GameObject.FlurryEventWithParamsAndPlayerLevel( "AdColony_result", paramMap, false );
			
        		AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton( string.Empty,
                                                                                       m_adColony24hText,
                                                                                       m_okText );
	        }
    	}
	}
	private LocalizedString m_adColony24hText = new LocalizedString( "You've already watched all the videos for today, come back tomorrow" );
	public LocalizedString m_EarnedTitle = new LocalizedString( "Congratulations!" );
	public LocalizedString m_EarnedText = new LocalizedString( "You earned {0} by watching a video!" );
	public LocalizedString m_okText = new LocalizedString( "OK" );

	public LocalizedString m_notEnoughZiomonds = new LocalizedString( "Not enough ziomonds!" );
	public LocalizedString m_notEnoughZollars = new LocalizedString( "Not enough zollars!" );

	/// <summary>
	/// Callback from the video controller; both outcomes re-enable requests. On success the zone's
	/// award amount is added to the specials currency and shown in the formatted message.
	/// </summary>
	public void OnVideoEnded(string zone, bool playedSuccessfully)
	{
		if(playedSuccessfully)
		{
			notYetPlayed = true;
			
			Debug.Log( "[AC] Video finished playing for zone " + zone );

			var reward = AdColonyControllerScript.getAwardAmount(zone);
			
			Debug.Log( "[AC] Awarded " + reward + " " + zone );
			
			//Flurry
			var paramMap = new Dictionary<string, string>();
			paramMap.Add( "result", "success" );
			paramMap.Add( "reward", reward.ToString() );
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel( "AdColony_success", paramMap, false );
			
			PlayerUser.Instance.AddCurrency( 0, reward );

			// display a message to tell the user they got something!
        	AutoCreatedSingleton<JALVANEXEtcetera>.Instance.ShowAlertWithTitleMessageOneButton( m_EarnedTitle,
                                                                                       string.Format(m_EarnedText,reward),
                                                                                       m_okText );
		}
		else
		{
			//Flurry
			var paramMap = new Dictionary<string, string>();
			paramMap.Add( "result", "failed" );
			notYetPlayed = true;
			Util_GameObject.FlurryEventWithParamsAndPlayerLevel( "AdColony_success", paramMap, false );
			
			Debug.Log( "[AC] Video failed to play for zone " + zone );	
		}
	}
}
