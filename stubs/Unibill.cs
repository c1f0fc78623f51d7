// Stand-in for Unibill, the outside in-app billing library (Unibiller, PurchasableItem and the
// Unibill namespace), written from the calls in src/. There is no store behind it: the products
// come from the tab-separated file unibill_catalogue.txt (beside the program, or the path in the
// environment variable UNIBILL_CATALOGUE), and every purchase and restore answers unpaid. Only a
// test may switch it to answer paid, with Unibiller.SetPaidForTest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Unibill;

namespace Unibill {
	public enum UnibillState {
		SUCCESS,
		CRITICAL_ERROR,
	}

	public class PurchaseEvent {
		public PurchasableItem PurchasedItem { get; private set; }
		public string Receipt { get; private set; }

		public PurchaseEvent(PurchasableItem item, string receipt) {
			PurchasedItem = item;
			Receipt = receipt;
		}
	}

	public class PurchaseFailedEvent {
		public PurchasableItem PurchasedItem { get; private set; }
		public string Reason { get; private set; }

		public PurchaseFailedEvent(PurchasableItem item, string reason) {
			PurchasedItem = item;
			Reason = reason;
		}
	}
}

public class PurchasableItem {
	public string Id { get; private set; }
	public string name { get; private set; }
	public string localizedTitle { get; private set; }
	public string localizedDescription { get; private set; }
	public string localizedPriceString { get; private set; }
	public string isoCurrencySymbol { get; private set; }
	public decimal priceInLocalCurrency { get; private set; }
	public bool AvailableToPurchase { get; private set; }

	public PurchasableItem(string id, string name, string description, string price, string currency, decimal value) {
		Id = id;
		this.name = name;
		localizedTitle = name;
		localizedDescription = description;
		localizedPriceString = price;
		isoCurrencySymbol = currency;
		priceInLocalCurrency = value;
		AvailableToPurchase = true;
	}
}

public static class Unibiller {
	public static event Action<UnibillState> onBillerReady;
	public static event Action onBillerReadyError;
	public static event Action<bool> onTransactionsRestored;
	public static event Action<PurchaseFailedEvent> onPurchaseFailed;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseDeferred;
	public static event Action<PurchasableItem> onPurchaseComplete;

	public static PurchasableItem[] AllPurchasableItems { get; private set; }

	static bool paid_for_test = false;
	static Dictionary<string, int> purchase_counts = new Dictionary<string, int>();

	/// <summary>
	/// TEST ONLY: makes purchases answer paid (true) or unpaid (false, the default). Nothing in
	/// src/ or host/ calls this.
	/// </summary>
	public static void SetPaidForTest(bool paid) {
		paid_for_test = paid;
	}

	/// <summary>
	/// Loads the catalogue (first line the column names) and reports ready.
	/// </summary>
	public static void Initialise() {
		string path = Environment.GetEnvironmentVariable("UNIBILL_CATALOGUE");
		if (string.IsNullOrEmpty(path)) {
			path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "unibill_catalogue.txt");
		}
		string[] lines = File.ReadAllLines(path);
		List<string> columns = new List<string>(lines[0].Split('\t'));
		List<PurchasableItem> items = new List<PurchasableItem>();
		for (int i = 1; i < lines.Length; i++) {
			if (lines[i].Trim().Length == 0) continue;
			string[] cells = lines[i].Split('\t');
			items.Add(new PurchasableItem(
				cells[columns.IndexOf("id")],
				cells[columns.IndexOf("name")],
				cells[columns.IndexOf("description")],
				cells[columns.IndexOf("price")],
				cells[columns.IndexOf("currency")],
				decimal.Parse(cells[columns.IndexOf("price_value")], CultureInfo.InvariantCulture)));
		}
		AllPurchasableItems = items.ToArray();
		Console.WriteLine("unibill: ready, " + AllPurchasableItems.Length + " products");
		if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
	}

	public static PurchasableItem GetPurchasableItemById(string id) {
		foreach (PurchasableItem item in AllPurchasableItems) {
			if (item.Id == id) return item;
		}
		return null;
	}

	public static void initiatePurchase(PurchasableItem item, string developerPayload) {
		if (!paid_for_test) {
			Console.WriteLine("unibill: purchase " + item.Id + " failed: unpaid");
			if (onPurchaseFailed != null) onPurchaseFailed(new PurchaseFailedEvent(item, "unpaid"));
			return;
		}
		int count = GetPurchaseCount(item) + 1;
		purchase_counts[item.Id] = count;
		Console.WriteLine("unibill: purchase " + item.Id + " paid");
		if (onPurchaseCompleteEvent != null) onPurchaseCompleteEvent(new PurchaseEvent(item, "test-receipt-" + item.Id + "-" + count));
		if (onPurchaseComplete != null) onPurchaseComplete(item);
	}

	public static void restoreTransactions() {
		Console.WriteLine("unibill: restore " + (paid_for_test ? "done" : "failed: unpaid"));
		if (onTransactionsRestored != null) onTransactionsRestored(paid_for_test);
	}

	public static int GetPurchaseCount(PurchasableItem item) {
		int count;
		return purchase_counts.TryGetValue(item.Id, out count) ? count : 0;
	}
}
