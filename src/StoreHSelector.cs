/*
 * Builds the purchase list from PurchaseDirector's items in reverse order, one row per item with
 * its localized title, description and price, and hands a touched row's product id to
 * PurchaseDirector.Buy. When need_amount is positive, rows whose credit amount covers it also get
 * a message. The smallest such pack gets the need message and larger ones show their discount
 * against it. With no items, it queues a dialog whose button goes back a step and returns an empty
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreHSelector : HSelector {
	static Dialog.OnButton jb;
    /// <summary>
    /// Credits the user is short of; while it is 0 or less, no row gets a message.
    /// </summary>
    public static int need_amount = 0;
    /// <summary>
    /// Smallest pack amount that is at least need_amount; it stays int.MaxValue if no pack covers
    /// it.
    /// </summary>
    private int min_need_amount = int.MaxValue;
    /// <summary>
    /// Price of each pack keyed by its credit amount; two items with the same amount make
    /// Dictionary.Add throw.
    /// </summary>
    private Dictionary<int, decimal> need_prices = new Dictionary<int, decimal>();
    private PurchasableItem[] items
    {
        get
        {
            return PurchaseDirector.Instance.items;
        }
    }
	protected override List<ResourceHash> GetResourceHashes() {
		menu_name = "StoreHMenu";
		List<ResourceHash> resstr = new List<ResourceHash>();
		if(items == null || items.Length == 0)
        {
            Dialog dialog = StepDirector.Instance.AddDialog();
            dialog.text = UIString.Get("non-shop");
            dialog.OnSubmit(UIString.Get("back"), () =>
            {
                StepDirector.Instance.GoBack();
                return true;
            });
            return resstr;
        }

        PurchasableItem[] rev_items = new PurchasableItem[items.Length];
        int itemCnt = items.Length;
        Debug.Log("ItemCnt:" + itemCnt);
        for (int i = 0; i < items.Length; i++)
        {
            Debug.Log(items[i].Id);
            rev_items[items.Length - i - 1] = items[i];
            int amount = PurchaseDirector.id2amount(items[i].Id);
            decimal price = PurchaseDirector.item2price(items[i]);
            need_prices.Add(amount, price);
            if (need_amount <= amount)
            {
                if (amount < min_need_amount)
                {
                    min_need_amount = amount;
                }
            }
        }

        foreach (PurchasableItem item in rev_items)
        {
			ResourceHash res = new ResourceHash();
            res["item_id"] = item.Id;
			res["title"] = item.localizedTitle;
			res["note"]  = item.localizedDescription;
            res["price"] = item.localizedPriceString;
            if (0 < need_amount)
            {
                int amount = PurchaseDirector.id2amount(item.Id);
                if (need_amount <= amount)
                {
                    // Counts packs from the smallest covering one up to this one, inclusive; a
                    // count of 1 means this row is that smallest pack.
                    int count = 0;
                    foreach (KeyValuePair<int, decimal> kvp in need_prices)
                    {
                        if (min_need_amount <= kvp.Key && kvp.Key <= amount)
                        {
                            count++;
                        }
                    }

                    decimal price = PurchaseDirector.item2price(item);
                    string message = string.Empty;
                    // A free item is treated as the needed pack, so the ratio below never divides
                    // by its zero price.
                    if(price == 0)
                    {
                        count = 1;
                    }
                    switch(count)
                    {
                        case 1:
                            message = UIString.Get("store-message-need");
                            break;
                        default:
                            // Compares credits per unit of price against the smallest covering
                            // pack. Example: that pack gives 10 for 100 (0.1) and this one 50 for
                            // 400 (0.125), so r is 1.25 and the shown rate is 25.
                            float r = ((float)amount / (float)price) / (min_need_amount / (float)need_prices[min_need_amount]);
                            int discount_rate = Mathf.RoundToInt((r-1.0f) * 100.0f);
                            message = string.Format(UIString.Get("store-message-discount"), discount_rate);
                            break;
                    }
                    res["message"] = message;
                }
            }
            resstr.Add(res);
		}
		return resstr;
	}

	public override void OnTouch(HMenu menu) {
		// Touches after the selector has ended are ignored.
		if(ended) { return; }
		string productid = menu.hash["item_id"];
        PurchaseDirector.Instance.Buy(productid);
	}
}
