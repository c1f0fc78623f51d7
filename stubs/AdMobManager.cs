// Stand-in for AdMobManager, the outside AdMob banner plugin, written from the calls in src/.
// No ad is loaded: it keeps whether the banner is shown and prints each call on standard output.
using System;

public class AdMobManager {
	static AdMobManager me = null;
	public static AdMobManager instance {
		get {
			if (me == null) me = new AdMobManager();
			return me;
		}
	}

	/// <summary>
	/// True after show(), false after hide() and at first.
	/// </summary>
	public bool bannerShown { get; private set; }

	public void show() {
		bannerShown = true;
		Console.WriteLine("admob: banner shown");
	}

	public void hide() {
		bannerShown = false;
		Console.WriteLine("admob: banner hidden");
	}
}
