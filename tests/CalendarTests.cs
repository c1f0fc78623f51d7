using System;
using Xunit;

/// <summary>
/// The monthly plan's screens, reached behind the plan: the test's own call makes billing answer
/// paid and the plan is bought on the Monthly screen.
/// </summary>
public class CalendarTests
{
	/// <summary>
	/// Buys the plan, then does a one-card reading and opens and closes its card, so "End" shows.
	/// </summary>
	static HostSession PlanAndReading()
	{
		var app = new HostSession();
		app.Run("wait 20");
		app.SetPaid();
		app.Tap("Crystals every month");
		app.Tap("Subscribe");
		app.Tap("OK");
		app.Tap("Free reading", 4);
		app.Tap("One card", 4);
		app.Tap("Waite", 3);
		app.Tap("Major", 8);
		app.Run("wait 6\ndrag 200 400 400 500\nwait 6");
		app.Tap("Next", 3);
		app.Run("tap 480 480\nwait 1\ntap 160 480\nwait 1\ntap 320 480\nwait 8");
		string[] card = app.Find("Answer").Split(' ');
		app.Run("tap " + card[0] + " " + (int.Parse(card[1]) + 12) + "\nwait 3\nback\nwait 2");
		return app;
	}

	static string Today(HostSession app)
	{
		string day = "text \"" + DateTime.Now.Day + "\" at ";
		foreach (string line in app.Run("screen").Split('\n'))
			if (line.StartsWith(day)) return line.Substring(day.Length);
		throw new Exception("today is not on the calendar");
	}

	[Fact]
	public void TheNoteTypedAfterAReadingIsSavedAndTheCalendarListsItOnItsDay()
	{
		using (var app = PlanAndReading()) {
			string memo = app.Tap("End", 3) + app.Run("screen");
			Assert.Contains("header: Memo", memo);
			Assert.Contains("input \"\"", memo);
			app.Run("type my first note");
			Assert.Contains("header: Menu", app.Tap("Save", 3) + app.Run("screen"));

			app.Tap("Calendar", 6);
			string month = DateTime.Now.ToString("y");
			Assert.Contains("text \"" + month + "\"", app.Run("screen"));
			// The arrows sit low beside the calendar.
			Assert.Contains("text \"" + DateTime.Now.AddMonths(-1).ToString("y") + "\"", app.Run("tap 48 201\nwait 3\nscreen"));
			Assert.Contains("text \"" + month + "\"", app.Run("tap 592 201\nwait 3\nscreen"));

			string list = app.Run("tap " + Today(app) + "\nwait 3\nscreen");
			// The day's list fills from the footer (160) up to 640, under the calendar's upper half.
			Assert.Contains("</height>\" at 320 427", list);
			Assert.Contains("text \"One card\\n<height=60%>" + DateTime.Now.ToString("yyyy/MM/dd"), list);
			Assert.Contains("text \"my first note\"", list);
			Assert.Contains("text \"Replay\"", list);
		}
	}

	[Fact]
	public void ADaysReadingIsEditedOrLeftAndReplaysBackToItsDay()
	{
		using (var app = PlanAndReading()) {
			app.Tap("End", 3);
			app.Run("type first");
			app.Tap("Save", 3);
			app.Tap("Calendar", 6);
			app.Run("tap " + Today(app) + "\nwait 3");

			// Back from the input leaves the note; OK saves the new one into the row and the reading.
			Assert.Contains("input \"first\"", app.Run("tap " + app.Find("Edit") + "\nwait 3\nscreen"));
			app.Run("type changed");
			Assert.Contains("text \"first\"", app.Tap("Back", 3) + app.Run("screen"));
			app.Run("tap " + app.Find("Edit") + "\nwait 3\ntype second");
			Assert.Contains("text \"second\"", app.Tap("Save", 3) + app.Run("screen"));

			// Replay opens the reading; its end brings the calendar back open on the same day.
			app.Run("tap " + app.Find("Replay") + "\nwait 8");
			Assert.Contains("header: Result", app.Run("screen"));
			string[] card = app.Find("Answer").Split(' ');
			app.Run("tap " + card[0] + " " + (int.Parse(card[1]) + 12) + "\nwait 3\nback\nwait 2");
			string back = app.Tap("End", 6) + app.Run("screen");
			Assert.Contains("header: Calendar", back);
			Assert.Contains("text \"second\"", back);

			// The footer's Back closes the day's list and leaves the calendar.
			string calendar = app.Tap("Back", 3) + app.Run("screen");
			Assert.DoesNotContain("text \"second\"", calendar);
			Assert.Contains("text \"" + DateTime.Now.ToString("y") + "\"", calendar);
		}
	}
}
