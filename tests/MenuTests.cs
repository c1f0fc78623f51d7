/*
 * Drives the app's menu screens from a session that has been started and given 20 seconds to reach
 * the menu, tapping shown texts and checking the printed screen for headers and texts. What the
 * screen does not show is read by ReadState, which runs inside the host's AppDomain and hands back
 * one summary line plus one "log" line for each queued server log. Tests about persistence reuse
 * one data folder across two or three sessions in turn, and each is disposed before the next
 * starts. Purchases fail as unpaid until SetPaid is called on that session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu screens as a user drives them: main menu, store, monthly plan, Etc and its entries.
/// </summary>
public class MenuTests
{
	/// <summary>
	/// With no data folder given, the session gets a fresh one; passing the same folder to a later
	/// session lets it load what an earlier one saved.
	/// </summary>
	static HostSession Menu(string data = null)
	{
		var app = new HostSession(data);
		app.Run("wait 20");
		return app;
	}

	/// <summary>
	/// What the app holds that the screen does not show, read inside the host's AppDomain:
	/// crystals, stamina, plan, banner, title music volume and the logs queued for the server.
	/// </summary>
	static string State(HostSession app)
	{
		// Inside runs ReadState through DoCallBack and returns what it stored under "result",
		// which is always a string here.
		return (string)app.Inside(ReadState);
	}

	static void ReadState()
	{
		var sb = new StringBuilder();
		// Matches such as "crystal=6 " keep the trailing space so that a count like 60 does not
		// pass as 6.
		sb.AppendFormat("crystal={0} stamina={1}/{2} monthly={3} banner={4}", Data.crystal_num, Data.player.stamina,
			Data.player.max_stamina, PurchaseDirector.Instance.is_monthly, AdMobManager.instance.bannerShown);
		// The title music is the AudioSource whose clip is named "bg"; Unity's bool conversion on
		// clip and bg covers missing and destroyed objects, and "none" is written when no such
		// source exists.
		var bg = Array.Find(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.clip && a.clip.name == "bg");
		// The invariant culture writes 0.4 with a dot on any locale, which is what the "music=0.4"
		// checks expect.
		sb.Append(" music=" + (bg ? bg.volume.ToString(System.Globalization.CultureInfo.InvariantCulture) : "none"));
		// Each saved "glogs" entry is deserialized; entries that are not GLog.Values are skipped,
		// and the form bytes are decoded as UTF-8 and unescaped so the regexes can match plain
		// "[reason]=shop".
		foreach (string no in SavePath.List("glogs")) {
			var log = SavePath.DeSerialize(no, "glogs") as GLog.Values;
			if (log != null) sb.Append("\nlog " + Uri.UnescapeDataString(Encoding.UTF8.GetString(log.form.data)));
		}
		AppDomain.CurrentDomain.SetData("result", sb.ToString());
	}

	[Fact]
	public void BackGoesThroughTheHistoryByFooterAndEscapeButNotOnTheFirstMenu()
	{
		using (var app = Menu()) {
			// On the first menu, Back has no earlier screen to go to, so the menu stays.
			Assert.Contains("header: Menu", app.Run("back\nwait 2\nscreen"));
			app.Tap("Settings and help");
			app.Tap("Change the language");
			Assert.Contains("header: Language", app.Run("screen"));
			app.Tap("Back");
			Assert.Contains("header: Other", app.Run("screen"));
			string menu = app.Run("back\nwait 2\nscreen");
			Assert.Contains("header: Menu", menu);
			Assert.DoesNotContain("text \"Back\"", menu);
			Assert.Contains("header: Menu", app.Run("back\nwait 2\nscreen"));
		}
	}

	[Fact]
	public void StoreListsPacksNewestFirstAndOnlyAPaidBuyAddsCrystals()
	{
		using (var app = Menu()) {
			app.Tap("Add crystals");
			string store = app.Run("screen");
			Assert.Contains("header: Store", store);
			// Newest first is checked by text positions on the screen; the closing quote in "1
			// Crystal\"" pins the text to exactly that pack.
			Assert.True(store.IndexOf("40 Crystals") < store.IndexOf("13 Crystals") && store.IndexOf("6 Crystals") < store.IndexOf("1 Crystal\""));
			Assert.Contains("text \"$29.99\"", store);
			string before = State(app);
			// A tap before SetPaid prints the failure, and the whole state line must equal the one
			// read before it.
			Assert.Contains("unpaid", app.Tap("6 Crystals"));
			Assert.Equal(before, State(app));
			Assert.Contains("header: Store", app.Run("screen"));

			app.SetPaid();
			app.Tap("6 Crystals");
			string after = app.Run("screen");
			Assert.Contains("header: Menu", after);
			Assert.Contains("text \"6 crystals added.\"", after);
			// Stamina was full, so all six are kept; the shop's economy log is queued.
			string state = State(app);
			Assert.Contains("crystal=6 ", state);
			Assert.Matches("log .*plus_crystal\\]=6.*reason\\]=shop", state);
			app.Tap("OK");
			Assert.DoesNotContain("crystals added", app.Run("screen"));
		}
	}

	/// <summary>
	/// Static, so it can be passed to Inside; it sets the need in the host's domain, not in the
	/// test's copy of the class.
	/// </summary>
	static void NeedFive() { StoreHSelector.need_amount = 5; }

	[Fact]
	public void StoreHintsThePacksThatCoverTheNeedWithTheirDiscount()
	{
		using (var app = Menu()) {
			// Nothing in the app sets the need yet: the test sets it as a reading would.
			app.Inside(NeedFive);
			app.Tap("Add crystals");
			string store = app.Run("screen");
			// 6 is the smallest pack that covers 5; 13 for 9.99 and 40 for 29.99 give more per price.
			Assert.Contains("text \"Enough for this reading\"", store);
			Assert.Contains("text \"8% more value\"", store);
			Assert.Contains("text \"11% more value\"", store);
			// Splitting on both markers gives one more piece than there are markers: 1 "Enough"
			// plus 2 "% more value" makes 3, so no other pack carries a hint.
			Assert.Equal(3, store.Split(new[] { "text \"Enough", "% more value" }, StringSplitOptions.None).Length - 1);
		}
	}

	[Fact]
	public void StoreWithoutProductsOffersOnlyBack()
	{
		// A catalogue with only its header row and no products, written into a new temp folder and
		// named before the session starts.
		string catalogue = Path.Combine(HostSession.NewDataPath(), "empty.txt");
		File.WriteAllText(catalogue, "id\tname\tdescription\tprice\tcurrency\tprice_value\ttype\n");
		Environment.SetEnvironmentVariable("UNIBILL_CATALOGUE", catalogue);
		try {
			using (var app = Menu()) {
				app.Tap("Add crystals");
				string store = app.Run("screen");
				Assert.Contains("text \"The store is not available.\"", store);
				Assert.DoesNotContain("text \"Cancel\"", store);
				// The dialog's Back is shown after the footer's.
				string line = store.Substring(store.LastIndexOf("text \"Back\" at ") + 14);
				app.Run("tap " + line.Substring(0, line.IndexOf('\n')) + "\nwait 2");
				Assert.Contains("header: Menu", app.Run("screen"));
			}
		} finally {
			// Cleared even when an assertion fails, so sessions started later in the process get
			// the normal catalogue.
			Environment.SetEnvironmentVariable("UNIBILL_CATALOGUE", null);
		}
	}

	[Fact]
	public void MonthlyPlanBuysOnlyWhenPaidAndThenSwapsTheMenu()
	{
		using (var app = Menu()) {
			app.Tap("Crystals every month");
			string detail = app.Run("screen");
			Assert.Contains("header: Monthly plan", detail);
			Assert.Contains("text \"Subscribe\"", detail);
			Assert.DoesNotContain("Restore", detail);
			Assert.DoesNotContain("Relive", detail);
			Assert.Contains("purchase crystal_m1 failed: unpaid", app.Tap("Subscribe"));
			// The failed buy leaves the plan off and the banner shown.
			Assert.Contains("monthly=False banner=True", State(app));

			app.SetPaid();
			app.Tap("Subscribe");
			// The extra wait gives the purchase's dialog time to appear on the menu.
			string menu = app.Run("wait 2\nscreen");
			Assert.Contains("text \"Monthly crystals added.\"", menu);
			Assert.Contains("text \"Calendar\"", menu);
			Assert.DoesNotContain("text \"Monthly plan\"", menu);
			Assert.DoesNotContain("text \"History\"", menu);
			string state = State(app);
			Assert.Contains("monthly=True banner=False", state);
			Assert.Matches("log .*monthly_crystal\\]=1.*reason\\]=shop", state);
		}
	}

	[Fact]
	public void LanguageIsStoredChangesTheTextsAndIsKeptOnTheNextStart()
	{
		string data = HostSession.NewDataPath();
		using (var app = Menu(data)) {
			app.Tap("Settings and help");
			app.Tap("Change the language");
			string list = app.Run("screen");
			// "Selected" lies between English and 日本語, so it marks English's row; the second
			// session checks that it follows 日本語 instead.
			Assert.True(list.IndexOf("\"English\"") < list.IndexOf("\"Selected\"") && list.IndexOf("\"Selected\"") < list.IndexOf("日本語"));
			app.Tap("日本語");
			string etc = app.Run("screen");
			Assert.Contains("header: その他", etc);
			Assert.Contains("text \"戻る\"", etc);
		}
		// A new session on the same folder starts with the stored language, so its headers and
		// entries are in Japanese.
		using (var app = Menu(data)) {
			Assert.Contains("header: メニュー", app.Run("screen"));
			app.Tap("設定とヘルプ");
			app.Tap("言語を変更");
			string list = app.Run("screen");
			Assert.True(list.IndexOf("日本語") < list.IndexOf("\"選択中\""));
		}
	}

	[Fact]
	public void SoundOffMutesTheTitleMusicAndIsKeptOnTheNextStart()
	{
		string data = HostSession.NewDataPath();
		using (var app = Menu(data)) {
			Assert.Contains("music=0.4", State(app));
			app.Tap("Settings and help");
			app.Tap("Sound on or off");
			Assert.Contains("text \"ON\"", app.Run("screen"));
			app.Tap("OFF");
			Assert.Contains("header: Other", app.Run("screen"));
			Assert.Contains("music=0", State(app));
			// "music=0" is also contained in "music=0.4", so only the negative check proves the
			// volume really dropped.
			Assert.DoesNotContain("music=0.4", State(app));
		}
		using (var app = Menu(data)) {
			Assert.Contains("music=0", State(app));
			Assert.DoesNotContain("music=0.4", State(app));
			app.Tap("Settings and help");
			app.Tap("Sound on or off");
			app.Tap("Play sound");
			Assert.Contains("music=0.4", State(app));
		}
	}

	[Fact]
	public void HelpListsTheTopicsAndATapOpensThatOne()
	{
		using (var app = Menu()) {
			app.Tap("Settings and help");
			app.Tap("How to use the app");
			string list = app.Run("screen");
			Assert.Contains("header: Help", list);
			Assert.Contains("text \"Orbs\"", list);
			Assert.Contains("text \"Decks\"", list);
			app.Tap("Decks");
			string detail = app.Run("screen");
			Assert.Contains("text \"Major uses 22 cards, Full uses all 78.\"", detail);
			Assert.DoesNotContain("text \"Orbs\"", detail);
		}
	}

	[Fact]
	public void AgreementShowsItsRowsAsDetail()
	{
		using (var app = Menu()) {
			app.Tap("Settings and help");
			app.Tap("Terms of use");
			string detail = app.Run("screen");
			Assert.Contains("text \"Please read\"", detail);
			Assert.Contains("text \"Readings are for fun only.\"", detail);
			Assert.Contains("text \"Your data stays on this device.\"", detail);
		}
	}

	[Fact]
	public void PrivacyDialogOpensTheAddressOrCancelsAndTheMenuStillAnswers()
	{
		using (var app = Menu()) {
			app.Tap("Settings and help");
			app.Tap("Open the privacy policy");
			Assert.Contains("text \"Open the privacy policy?\"", app.Run("screen"));
			// The quote and " at" make Find match only the text that is exactly "Open", not the
			// longer entry; the tap's output carries the open-url line.
			Assert.Contains("open-url: https://example.com/privacy", app.Tap("Open\" at"));
			Assert.DoesNotContain("privacy policy?", app.Run("screen"));
			// The dialog left the menu as it was: another tap opens it again.
			app.Tap("Open the privacy policy");
			Assert.Contains("text \"Open the privacy policy?\"", app.Run("screen"));
		}
		using (var app = Menu()) {
			app.Tap("Settings and help");
			app.Tap("Open the privacy policy");
			string cancel = app.Tap("Cancel");
			Assert.DoesNotContain("open-url", cancel);
			Assert.DoesNotContain("privacy policy?", app.Run("screen"));
			app.Tap("Change the language");
			Assert.Contains("header: Language", app.Run("screen"));
		}
	}

	[Fact]
	public void TitleEntryLoadsTheStageAgainAndTheTitlePlays()
	{
		using (var app = Menu()) {
			app.Tap("Settings and help");
			// Dragging down the screen scrolls the list so its lower entries come into view.
			app.Run("drag 320 200 320 600\nwait 2");
			// The short wait catches the title screen before the 20 second wait brings the menu
			// back.
			app.Tap("Return to the title", 1);
			Assert.Contains("header: Tarot", app.Run("screen"));
			Assert.Contains("header: Menu", app.Run("wait 20\nscreen"));
		}
	}

	[Fact]
	public void ResetDialogWipesTheSavedDataOnlyOnSubmit()
	{
		string data = HostSession.NewDataPath();
		using (var app = Menu(data)) {
			// Six bought crystals make the saved count non-zero, so a wipe can be seen.
			app.SetPaid();
			app.Tap("Add crystals");
			app.Tap("6 Crystals");
			app.Tap("OK");
			app.Tap("Settings and help");
			app.Run("drag 320 200 320 600\nwait 2");
			app.Tap("Erase all data");
			Assert.Contains("text \"Erase all data?\"", app.Run("screen"));
			app.Tap("Cancel");
			Assert.Contains("header: Other", app.Run("screen"));
		}
		using (var app = Menu(data)) {
			// An empty command still returns the output printed since the session began, its start
			// log included.
			Assert.DoesNotContain("PlayerStatus: New", app.Run(""));
			Assert.Contains("crystal=6 ", State(app));
			app.Tap("Settings and help");
			app.Run("drag 320 200 320 600\nwait 2");
			app.Tap("Erase all data");
			// The quote matches only the dialog's "Erase" button, not the "Erase all data" entry.
			app.Tap("Erase\"");
			Assert.Contains("header: Tarot", app.Run("screen"));
			// The state must begin with crystal=0, and a later log line must hold both [crystal]=0
			// and [reason]=init, with [^\n]* keeping them on one line.
			Assert.Matches(@"^crystal=0 (.|\n)*\[crystal\]=0&[^\n]*\[reason\]=init", State(app));
		}
		// A third start on the same folder shows that the wipe was saved.
		using (var app = Menu(data)) {
			Assert.Contains("crystal=0 ", State(app));
			Assert.Contains("header: Menu", app.Run("screen"));
		}
	}

	[Fact]
	public void DialogsShowOneAtATime()
	{
		using (var app = Menu()) {
			app.SetPaid();
			app.Tap("Add crystals");
			app.Tap("1 Crystal\"");
			// While the purchase's dialog shows, the privacy dialog is asked for: it waits its turn.
			app.Tap("Settings and help");
			app.Tap("Open the privacy policy");
			string first = app.Run("screen");
			Assert.Contains("text \"1 crystals added.\"", first);
			Assert.DoesNotContain("privacy policy?", first);
			app.Tap("OK");
			// The wait gives the privacy dialog, which was waiting, time to take the closed
			// dialog's place.
			string second = app.Run("wait 1\nscreen");
			Assert.DoesNotContain("crystals added", second);
			Assert.Contains("text \"Open the privacy policy?\"", second);
		}
	}
}
