using System;
using System.Collections.Generic;
using Xunit;

public class ReadingTests
{
	const string RightArrow = "tap 592 528\nwait 1.5";

	/// <summary>
	/// A shown text's glyphs sit a little below its tap box: taps a few pixels above the middle.
	/// </summary>
	static string TapText(HostSession app, string text, float wait = 2f)
	{
		string[] p = app.Find(text).Split(' ');
		return app.Run("tap " + p[0] + " " + (int.Parse(p[1]) + 12) + "\nwait " + wait);
	}

	static HostSession AtMenu(string data = null)
	{
		var app = new HostSession(data);
		app.Run("wait 20");
		return app;
	}

	[Fact]
	public void CategoryCarouselTurnsByArrowAndDragAndATapPicksItsSpreads()
	{
		using (var app = AtMenu()) {
			app.Tap("Readings by theme", 4);
			Assert.Equal("320 514", app.Find("Love"));
			app.Run(RightArrow);
			Assert.Equal("320 514", app.Find("Work"));
			app.Run("drag 500 480 200 480\nwait 2");
			Assert.Equal("320 514", app.Find("Money"));
			string spreads = app.Tap("Money", 4) + app.Run("screen");
			Assert.Contains("action=select label=3-Money", spreads);
			Assert.Contains("header: Spread", spreads);
			// Money has one subcategory: its spread with the subcategory's note and cost.
			Assert.Contains("text \"One card for today\"", spreads);
			Assert.DoesNotContain("Three cards", spreads);
			Assert.Contains("text \"×1\"", spreads);
		}
	}

	[Fact]
	public void FreeReadingListsEverySpreadAndACategoryWithoutSpreadsShowsNonSpread()
	{
		using (var app = AtMenu()) {
			app.Tap("Free reading", 4);
			app.Run(RightArrow + "\n" + RightArrow);
			string s = app.Run("screen");
			Assert.Contains("text \"Celtic cross\" at 320", s);
			Assert.Contains("text \"×5～6\"", s);
			Assert.Contains("header: Deck", app.Tap("Celtic cross", 4) + app.Run("screen"));
		}
		// The server's terms, kept from an earlier start, add a theme that has no subcategory.
		string data = HostSession.NewDataPath();
		using (AtMenu(data)) { }
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
		// In a domain of its own: the app keeps the first data folder it saw for the process.
		AppDomain domain = AppDomain.CreateDomain("terms", null, AppDomain.CurrentDomain.SetupInformation);
		domain.DoCallBack(SaveTerms);
		AppDomain.Unload(domain);
		using (var app = AtMenu(data)) {
			app.Tap("Readings by theme", 4);
			app.Run(RightArrow);
			string s = app.Tap("Luck", 4) + app.Run("screen");
			Assert.Contains("header: Spread", s);
			Assert.Contains("No spreads here.", app.Run("screen"));
			// The empty ring leaves the camera in place, so the dialog's Back is on screen and answers.
			Assert.Contains("header: Category", app.Tap("Back", 3) + app.Run("screen"));
		}
	}

	static void CameraAside()
	{
		UnityEngine.Vector3 p = UnityEngine.Camera.main.transform.position;
		AppDomain.CurrentDomain.SetData("result", (float)Math.Sqrt(p.x * p.x + p.z * p.z));
	}

	static void SaveTerms()
	{
		SavePath.Serialize("category.txt", "id\ttitle\tnote\tevent\n1\tLove\tFeelings\t0\n9\tLuck\tNo spreads yet\t0\n", "serverterms");
	}

	[Fact]
	public void ATapFocusesACardKindAndFullDropsAllItsCardsBeforeTheShuffle()
	{
		using (var app = AtMenu()) {
			app.Tap("Free reading", 4);
			// The camera orbits on from where the spreads left it, never through the middle.
			app.Run("tap " + app.Find("One card"));
			float near = float.MaxValue;
			for (int i = 0; i < 30; i++, app.Run("wait 0.01"))
				near = Math.Min(near, (float)app.Inside(CameraAside));
			Assert.True(near > 6, "camera " + near + " from the middle");
			app.Run("wait 3");
			Assert.DoesNotContain("text \"Major\"", app.Run("screen"));
			TapText(app, "Marseille", 3);
			string s = app.Run("screen");
			Assert.Contains("text \"Major\"", s);
			Assert.Contains("text \"78 cards\"", s);
			string next = TapText(app, "Full", 8) + app.Run("screen");
			Assert.Contains("label=One card:Marseille", next);
			Assert.Contains("header: Shuffle", next);
		}
	}

	[Fact]
	public void AReadingIsShuffledCutOpenedSavedAndReplayedFromTheHistory()
	{
		string data = HostSession.NewDataPath();
		string meaning;
		using (var app = AtMenu(data)) {
			app.Tap("Free reading", 4);
			app.Run(RightArrow);
			app.Tap("Three cards", 4);
			TapText(app, "Waite", 3);
			TapText(app, "Major", 8);
			// Next comes only 4 s after the finger first stirs the cards on the floor.
			Assert.DoesNotContain("text \"Next\"", app.Run("wait 6\nscreen"));
			Assert.DoesNotContain("text \"Next\"", app.Run("drag 200 400 400 500\nwait 3\nscreen"));
			app.Run("wait 2");
			TapText(app, "Next", 3);
			Assert.Contains("header: Cut", app.Run("screen"));
			// Three stacks lie side by side; the deck goes on once each is picked.
			Assert.Contains("header: Cut", app.Run("tap 480 480\nwait 1\ntap 160 480\nwait 3\nscreen"));
			string open = app.Run("tap 320 480\nwait 8\nscreen");
			Assert.Contains("header: Result", open);
			foreach (string title in new[] { "Past", "Present", "Future" })
				Assert.Contains("text \"" + title + "\"", open);

			// A tap on the card under "Present" opens its meaning; Back closes it; End ends.
			meaning = TapText(app, "Present", 3) + app.Run("screen");
			Assert.Contains("header: Result", meaning);
			Assert.Contains("━━", meaning);
			Assert.Contains("text \"Present\" at 320 849", meaning);
			Assert.Contains("text \"End\"", app.Run("back\nwait 2\nscreen"));
			Assert.Contains("header: Menu", TapText(app, "End", 3) + app.Run("screen"));

			string history = app.Tap("History", 3) + app.Run("screen");
			Assert.Contains("text \"Three cards\"", history);
		}
		// A second start replays the saved cards from the history and saves nothing more.
		using (var app = AtMenu(data)) {
			app.Tap("History", 3);
			app.Tap("Three cards", 6);
			string again = TapText(app, "Present", 3) + app.Run("screen");
			Assert.Equal(Card(meaning), Card(again));
			Assert.Single(ResultList(app));
		}
	}

	static string Card(string screen)
	{
		foreach (string line in screen.Split('\n'))
			if (line.Contains("━━")) return line.Substring(0, line.LastIndexOf(" at "));
		return null;
	}

	static List<string> ResultList(HostSession app)
	{
		app.Run("back\nwait 2\n");
		TapText(app, "End", 3);
		var titles = new List<string>();
		foreach (string line in (app.Tap("History", 3) + app.Run("screen")).Split('\n'))
			if (line.StartsWith("text \"20")) titles.Add(line);
		return titles;
	}

	[Fact]
	public void HistoryWithoutReadingsShowsNonHistory()
	{
		using (var app = AtMenu()) {
			string s = app.Tap("History", 3) + app.Run("screen");
			Assert.Contains("header: History", s);
			Assert.Contains("No history", s);
		}
	}
}
