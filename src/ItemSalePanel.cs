/*
 * Shows a sale or new-item popup for one item at a time, taken from a static list that AddSaleItem
 * fills and ClearSales empties. Show walks the list round-robin from the last offered index and
 * picks the first item not offered in the past 20 minutes. It resolves that item's prefab to a
 * purchasable HumanBase or MPAttackDef and skips owned non-consumables. It then fills the panel
 * with the old price, the new price and a savings percent. Buying through the panel starts a
 * coroutine that dismisses the panel after a short delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemSalePanel : Singleton<ItemSalePanel>
{
    /// <summary>
    /// Shared by all instances and reset to null by OnDestroy and ClearSales; null and empty both
    /// mean there is no sale to show.
    /// </summary>
    private static List<SaleItem> ms_saleItems;
    public LocalizedString m_saleString = new LocalizedString("On Sale today!");
    public LocalizedString m_newString = new LocalizedString("New Items now available!");
    public SpriteText m_titleText;
    public SpriteText m_oldAmountText;
    public SpriteText m_newAmountText;
    public SpriteText m_salePercText;
    public UIBuyItem m_buyItem;
    public IPurchasable m_itemOffered;
    public UIPanelManager m_panelMgr;
    public UIDisabler m_disabler;
    /// <summary>
    /// Time each item name was last offered. DateTime.MinValue makes a newly added item eligible at
    /// once, and these entries survive ClearSales.
    /// </summary>
    private static Dictionary<string, DateTime> ms_lastOfferedMap = new Dictionary<string, DateTime>();
    /// <summary>
    /// Start index for the next scan, so offers rotate instead of always starting at the first
    /// item.
    /// </summary>
    private static int ms_lastOfferIdx = 0;

    public static void AddSaleItem(string itemName, int zollarOGPrice, int ziomondOGPrice, int unlocknbuyOGPrice, bool bIsNew)
    {
        SaleItem item = new SaleItem();
        item.itemName = itemName;
        item.zollarOGPrice = zollarOGPrice;
        item.ziomondOGPrice = ziomondOGPrice;
        item.unlocknbuyOGPrice = unlocknbuyOGPrice;
        item.bIsNew = bIsNew;
        // Only unknown names get a time seeded, so an item re-added after ClearSales keeps its
        // 20-minute cooldown.
        if (!ms_lastOfferedMap.ContainsKey(itemName))
        {
            ms_lastOfferedMap[itemName] = DateTime.MinValue;
        }
        if (ms_saleItems == null)
        {
            ms_saleItems = new List<SaleItem>();
        }
        ms_saleItems.Add(item);
    }

    public static void ClearSales()
    {
        ms_saleItems = null;
    }

    public IEnumerator DismissItemPanel()
    {
        // Waits 0.3 seconds, then dismisses the panel and notifies the disabler if one is set.
        yield return new WaitForSeconds(0.3f);
        this.m_panelMgr.Dismiss();
        if (this.m_disabler)
        {
            this.m_disabler.PanelDismissed();
        }
    }

    private void OnDestroy()
    {
        this.m_titleText = null;
        this.m_buyItem = null;
        this.m_itemOffered = null;
        this.m_panelMgr = null;
        ms_saleItems = null;
    }

    public void OnItemBought(UIBuyItem buyItem)
    {
        base.StartCoroutine(this.DismissItemPanel());
    }

    public void Show()
    {
        // Does nothing when there are no sale items, when the panel manager already shows a panel,
        // or when either tutorial flag equals 1.
        if (((ms_saleItems != null) && (ms_saleItems.Count != 0)) && (this.m_panelMgr.CurrentPanel == null))
        {
            if ((PlayerUser.Instance.PlayerData["extra"]["MPTut"].AsInt() == 1) || (PlayerUser.Instance.PlayerData["extra"]["StoreTut"].AsInt() == 1))
            {
                return;
            }
            SaleItem saleItem = null;
            for (int i = 0; i < ms_saleItems.Count; i++)
            {
                // Example: with 3 items and ms_lastOfferIdx at 2, the indices are checked in the
                // order 2, 0, 1.
                int saleIdx = (i + ms_lastOfferIdx) % ms_saleItems.Count;
                TimeSpan delta = DateTime.Now - ms_lastOfferedMap[ms_saleItems[saleIdx].itemName];
                // Items offered within the last 20 minutes are skipped. The chosen index is stored
                // even if the item is then rejected as owned.
                if (delta.TotalMinutes > 20.0)
                {
                    ms_lastOfferIdx = saleIdx;
                    saleItem = ms_saleItems[saleIdx];
                    this.m_itemOffered = null;
                    GameObject go = SingletonResource<InfectedObjectCatalogue>.Instance.FindPrefab(saleItem.itemName);
                    if (go != null)
                    {
                        this.m_itemOffered = go.GetComponent<HumanBase>();
                        if (this.m_itemOffered == null)
                        {
                            this.m_itemOffered = go.GetComponent<MPAttackDef>();
                        }
                    }
                    // An owned non-consumable is dropped and the scan continues. An owned
                    // consumable, or an item not yet bought, is offered. If the prefab is missing
                    // or has neither component, saleItem stays set but m_itemOffered is null, so
                    // the loop stops and no panel appears.
                    if ((this.m_itemOffered != null) && this.m_itemOffered.HasPurchased())
                    {
                        if (!this.m_itemOffered.IsConsumable())
                        {
                            saleItem = null;
                            continue;
                        }
                        break;
                    }
                    break;
                }
            }
            if (saleItem != null)
            {
                if (saleItem.bIsNew)
                {
                    this.m_titleText.Text = this.m_newString;
                }
                else
                {
                    this.m_titleText.Text = this.m_saleString;
                }
                if (this.m_itemOffered != null)
                {
                    // The offer time is stamped only when the panel actually appears.
                    ms_lastOfferedMap[saleItem.itemName] = DateTime.Now;
                    this.m_panelMgr.BringIn(0);
                    this.m_buyItem.SetPurchasableItem(this.m_itemOffered, "saleNotifyPanel");
                    // Assigning replaces any earlier delegates, so reopening the panel does not
                    // stack handlers; the buy effect is then added as a second handler.
                    this.m_buyItem.m_buyConfirmedDelegate = new UIBuyItem.BuyConfirmedDelegate(this.OnItemBought);
                    this.m_buyItem.m_buyConfirmedDelegate += new UIBuyItem.BuyConfirmedDelegate(this.m_buyItem.BuyItemEffectStart);
                    this.m_buyItem.m_particleLayer = 0x18;
                    int newAmount = 0;
                    int oldAmount = 0;
                    // Unlocked items show the special price against the ziomond reference when
                    // that price is positive, and otherwise the regular price against the zollar
                    // reference. Locked items show the unlock-and-buy price.
                    if (this.m_itemOffered.IsUnlocked())
                    {
                        newAmount = this.m_itemOffered.GetPurchasableSpecialCost();
                        oldAmount = saleItem.ziomondOGPrice;
                        if (newAmount <= 0)
                        {
                            newAmount = this.m_itemOffered.GetPurchasableCost();
                            oldAmount = saleItem.zollarOGPrice;
                        }
                    }
                    else
                    {
                        newAmount = this.m_itemOffered.GetPurchasableUnlockNBuyCost();
                        oldAmount = saleItem.unlocknbuyOGPrice;
                    }
                    this.m_oldAmountText.Text = oldAmount.ToString();
                    this.m_newAmountText.Text = newAmount.ToString();
                    // Example: an old price of 100 and a new price of 75 give 1 - 0.75 = 0.25,
                    // shown as SAVE 25%.
                    this.m_salePercText.Text = "SAVE " + Mathf.RoundToInt((1f - (((float) newAmount) / ((float) oldAmount))) * 100f) + "%";
                }
            }
        }
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// Per-currency reference prices shown as the old amount, plus the new-item flag that picks the
    /// title text.
    /// </summary>
    public class SaleItem
    {
        public string itemName;
        public int zollarOGPrice;
        public int ziomondOGPrice;
        public int unlocknbuyOGPrice;
        public bool bIsNew;
    }
}
