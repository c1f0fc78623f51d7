// Stand-in for GoogleAnalytics, the outside Google Analytics plugin, written from the calls in
// src/. Nothing is sent: it keeps each hit it is handed and prints it on standard output.
using System;
using System.Collections.Generic;

public class GoogleAnalytics {
	public class GAScreen {
		public string title;
	}

	public class GAEvent {
		public string category;
		public string action;
		public string label;
	}

	public class GAEItem {
		public string transaction_id;
		public string item_code;
		public string item_name;
		public string item_price;
		public int item_quantity;
		public string currency_code;
	}

	static GoogleAnalytics me = null;
	public static GoogleAnalytics Instance {
		get {
			if (me == null) me = new GoogleAnalytics();
			return me;
		}
	}

	/// <summary>
	/// Every hit handed to Add, oldest first.
	/// </summary>
	public readonly List<object> hits = new List<object>();

	public void Add(GAScreen screen) {
		hits.Add(screen);
		Console.WriteLine("ga: screen title=" + screen.title);
	}

	public void Add(GAEvent evt) {
		hits.Add(evt);
		Console.WriteLine("ga: event category=" + evt.category + " action=" + evt.action + " label=" + evt.label);
	}

	public void Add(GAEItem item) {
		hits.Add(item);
		Console.WriteLine("ga: item transaction=" + item.transaction_id + " code=" + item.item_code + " name=" + item.item_name
			+ " price=" + item.item_price + " quantity=" + item.item_quantity + " currency=" + item.currency_code);
	}
}
