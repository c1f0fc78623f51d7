/*
 * Wraps the Purchase component for in-app buys. Start registers four callbacks, and
 * OnPurchaseReady stores the item list. OnPurchased turns a numeric item-id suffix into crystals,
 * logs the change, reports it to Google Analytics, shows a dialog and saves. Subscription state is
 * kept in checked_monthly, which monthly returns once it leaves NoYetReady. Instance creates a
 * persistent GameObject on first use, and Awake makes the newest instance the one kept.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PurchaseDirector : MonoBehaviour {
	public const string TERM_ITEM_ID = "crystal_m1";

	public enum Monthly {
		None = -1,
		NoYetReady = 0,
		Ok = 1,
	}
	public delegate void ShopCallback();
	public ShopCallback shop_callback;
	public ShopCallback cancel_callback;
	
	public Monthly checked_monthly = PurchaseDirector.Monthly.NoYetReady;
	public Monthly monthly {
		get {
			if (checked_monthly != PurchaseDirector.Monthly.NoYetReady) {
				return checked_monthly;
			}
			// Before the store reports ready there is nothing to check.
			if (items == null) {
				return PurchaseDirector.Monthly.NoYetReady;
			}
			
			// Items are loaded but no Ok is recorded, so the result is None whether or not a
			// matching item exists.
			for (int i = 0; i < items.Length; i++) {
				if (items[i].Id.IndexOf(TERM_ITEM_ID) != -1) {
					Debug.Log("monthly:" + items[i].Id + ", " + checked_monthly + ", " + Unibiller.GetPurchaseCount(items[i]));
					return (checked_monthly == PurchaseDirector.Monthly.Ok ? Monthly.Ok : Monthly.None);
				}
			}
			return Monthly.None;
		}
	}
	public bool is_monthly {
		get {
			// True for NoYetReady as well as Ok, since only None is negative.
			return (0 <= monthly);
		}
	}
	
	private static PurchaseDirector me = null;
    public static PurchaseDirector Instance {
        get {
            if (me == null) {
                GameObject obj = new GameObject();
				obj.name = "PurchaseDirector";
                me = obj.AddComponent<PurchaseDirector>();
            }
            return me;
        }
    }
    private void Awake() {
        // The newest instance replaces an older one and survives scene loads.
        if (me && me != this) {
            DestroyImmediate(me.gameObject);
        }
        DontDestroyOnLoad(gameObject);
        me = this;
    }
	
	private void Start() {
		Purchase p = gameObject.AddComponent<Purchase>();
		p.Init(
			new Purchase.OnReadyCallback(OnPurchaseReady),
			new Purchase.OnReadyErrorCallback(OnPurchaseReadyError),
			new Purchase.OnPurchasedCallback(OnPurchased),
			new Purchase.OnPurchaseCompleteCallback(OnPurchaseComplete)
		);
	}
	
	
	public PurchasableItem[] items;
	private void OnPurchaseReady(PurchasableItem[] items) {
		if (items != null) {
			this.items = items;
			if (CheckIOSExpDate(TERM_ITEM_ID)) {
				checked_monthly = PurchaseDirector.Monthly.Ok;
			}
		}
		// Runs even when items is null.
		DataIniter.Instance.ShowAd();
	}
	private void OnPurchaseReadyError() {
		if (CheckIOSExpDate(TERM_ITEM_ID)) {
			checked_monthly = PurchaseDirector.Monthly.Ok;
		}
		else {
			checked_monthly = PurchaseDirector.Monthly.None;
		}
	}
	
	// Buy PurchasableItem
	public void Buy(string item_id) {
		// Relies on the Purchase component added in Start.
		gameObject.GetComponent<Purchase>().Buy(item_id);
	}
	
	// Call this 'Restore' check function if user need restore buyed items.
	public void Restore() {
		gameObject.GetComponent<Purchase>(
		).Restore(delegate(bool success) {
			if (success && CheckIOSExpDate(TERM_ITEM_ID)) {
				checked_monthly = PurchaseDirector.Monthly.Ok;
				
				Dialog d = StepDirector.Instance.AddDialog();
				d.text = UIString.Get("monthly-crystal");
				d.OnSubmit(UIString.Get("confirm"), delegate() {
					return true;
				});
				StepDirector.Instance.GoBack();
				
				DataIniter.Instance.ShowAd();
				return;
			}

			Dialog d2 = StepDirector.Instance.AddDialog();
			d2.text = UIString.Get("monthly-crystal-norestore");
			d2.OnSubmit(UIString.Get("confirm"), delegate() {
				return true;
			});
		});
	}
	
	/// <summary>
	/// Removes every character that is neither a word character nor a dot, then parses the rest:
	/// "$1,299.00" becomes "1299.00". Letters count as word characters and are kept, and a leftover
	/// letter makes decimal.Parse throw. A null string gives 0.
	/// </summary>
	public static decimal item2price(PurchasableItem item) {
		decimal price = new decimal();
		string str = item.localizedPriceString;
		if (str != null) {
			price = decimal.Parse(
				System.Text.RegularExpressions.Regex.Replace(str, @"[^\w\.]", string.Empty)
			);
		}
		return price;
	}
	/// <summary>
	/// Reads the digits after the last underscore: "crystal_10" gives 10. TERM_ITEM_ID has a letter
	/// after its underscore, so it gives 0. A number too large for int makes int.Parse throw.
	/// </summary>
	public static int id2amount(string item_id) {
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"_(?<amount>[\d]+)$");
		System.Text.RegularExpressions.Match match = regex.Match(item_id);
		if (match.Success) {
			int i = int.Parse(match.Groups["amount"].Value);
			return i;
		}
		return 0;
	}
	
	private void OnPurchaseComplete(PurchasableItem item) {
		Debug.Log("OnPurchaseComplete:" + item.Id);
		// A substring match, so any id containing TERM_ITEM_ID counts.
		if (item.Id.IndexOf(TERM_ITEM_ID) != -1) {
			checked_monthly = PurchaseDirector.Monthly.Ok;
		}
	}
	
	private bool CheckIOSExpDate(string itemid) {
		return false;
	}
	
	private void OnPurchased(PurchasableItem item, string receipt) {
		if (item != null) {
			Debug.Log("OnPurchased:" + item.Id);
			
			// 크리스탈
			int crystal = id2amount(item.Id);
			// Crystal packs have a numeric suffix. The subscription item gives 0 and falls through
			// to the else-if.
			if (crystal != 0) {
				Data.crystal_num += crystal;
				
				// logs
				List<GLog.Values> l = new List<GLog.Values>();
				// The logged values are taken before the conversion to stamina below.
				GLog.Values vs = GLog.Values.Hash(
					"plus_crystal",	crystal,
					"crystal",		Data.crystal_num,
					"coin",			Data.coin_num,
					"friend",		Data.friend_point,
					"reason",		"shop"
				);
				l.Add(GLog.Values.Hash(
					"type", "economy",
					"vals", vs,
					"time", GLog.Values.utc
				));
				GLog.Values gv = new GLog.Values();
				gv.path = "log.xml";
				gv.Add("logs", l);
				gv.Send();
				
				if (shop_callback != null) {
					shop_callback();
				}
				// Cleared after use, so each callback fires at most once per purchase.
				shop_callback = null;
				cancel_callback = null;
				StepDirector.Instance.GoBack();
				
				
				GoogleAnalytics.GAEItem t = new GoogleAnalytics.GAEItem();
				t.transaction_id = receipt;
				t.item_code = item.Id;
				t.item_name = item.name;
				t.item_price = item.localizedPriceString;
				t.item_quantity = 1;
				t.currency_code = item.isoCurrencySymbol;
				GoogleAnalytics.Instance.Add(t);

				Dialog d = StepDirector.Instance.AddDialog();
				d.text = string.Format(UIString.Get("add-crystal"), crystal);
				d.OnSubmit(UIString.Get("confirm"), delegate() {
					return true;
				});
				
				// Spends the whole crystal balance on stamina, one crystal per point, until
				// stamina reaches its maximum. For example, 15 crystals and stamina 7/10 give
				// 10/10 and leave 12 crystals.
				int rest = Data.crystal_num;
				while (0 < rest) {
					if (Data.player.stamina < Data.player.max_stamina) {
						Data.player.AddStamina(1);
						rest--;
					}
					else {
						// no any add
						break;
					}
				}
				Data.crystal_num = rest;
				
				Data.Save();
			}
			else if (item.Id.IndexOf(TERM_ITEM_ID) != -1) {
				checked_monthly = PurchaseDirector.Monthly.Ok;
				DataIniter.Instance.ShowAd();
				
				if (shop_callback != null) {
					shop_callback();
				}
				shop_callback = null;
				cancel_callback = null;
			}
		}
	}
}
