// Stand-in for AppDriver.Android.AppDTracker, the outside offerwall SDK, written from the calls in
// src/. Nothing is opened: it keeps what it is handed and prints each call on standard output.
using System;
using System.Collections;

namespace AppDriver.Android {
	public class AppDTracker {
		public const int SETTING_MODE = 0;
		public const string MEDIA_ID = "media_id";
		public const string IDENTIFIER = "identifier";

		public static int siteId;
		public static string siteKey;
		public static int mode;
		public static string uid;
		public static Hashtable offerwall;

		public static void requestAppDriver(int site_id, string site_key, int sdk_mode) {
			siteId = site_id;
			siteKey = site_key;
			mode = sdk_mode;
			Console.WriteLine("offerwall: request site=" + site_id + " key=" + site_key + " mode=" + sdk_mode);
		}

		public static void requestAppDriver(int site_id, string site_key, int sdk_mode, string user_id) {
			siteId = site_id;
			siteKey = site_key;
			mode = sdk_mode;
			uid = user_id;
			Console.WriteLine("offerwall: request site=" + site_id + " key=" + site_key + " mode=" + sdk_mode + " uid=" + user_id);
		}

		public static void openOfferwall(Hashtable args) {
			offerwall = args;
			Console.WriteLine("offerwall: open media=" + args[MEDIA_ID] + " uid=" + args[IDENTIFIER]);
		}
	}
}
