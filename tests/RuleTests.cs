/*
 * Checks pieces of the program in the test's own domain: the rule Parser and ServerParser,
 * SpreadData's points, WebColor parsing and TouchSide's touch routing. Rules are parsed into a
 * stack and computed to floats, with comparisons and logic giving 1 or 0. TouchSideTests builds a
 * camera and two box colliders for each test, steps frames by setting the pointer and calling
 * Player.Frame, and destroys every object it made in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ParserTests
{
	/// <summary>
	/// Parses the rule and computes the resulting stack in one step.
	/// </summary>
	static float Calc(Parser p, string rule) { return p.Calc(p.Parse(rule)); }

	[Fact]
	public void OperatorsFollowPrecedenceAndGiveOneOrZero()
	{
		var p = new Parser();
		Assert.Equal(7f, Calc(p, "1 + 2 * 3"));
		Assert.Equal(9f, Calc(p, "(1 + 2) * 3"));
		Assert.Equal(5f, Calc(p, "8 - 2 - 1"));
		// 8 / 2 is 4, 4 % 3 is 1, plus 1 is 2, so / and % share a level and group left to right.
		Assert.Equal(2f, Calc(p, "8 / 2 % 3 + 1"));
		Assert.Equal(-6f, Calc(p, "-2 * 3"));
		// The comparisons bind tighter than ==: 1 < 2 gives 1, 2 >= 2 gives 1, and 1 == 1 gives 1.
		Assert.Equal(1f, Calc(p, "1 < 2 == 2 >= 2"));
		Assert.Equal(0f, Calc(p, "1 > 2 || 2 <= 1 || 3 != 3"));
		Assert.Equal(1f, Calc(p, "1 || 0 && 0"));
		Assert.Equal(1f, Calc(p, "!0 && !(2 - 2) && 5"));
		// Any non-zero value counts as true, so !2.5 gives 0.
		Assert.Equal(0f, Calc(p, "!2.5"));
	}

	[Fact]
	public void PropsAndFuncsAreReadEachTimeTheStackIsComputed()
	{
		var p = new Parser();
		float x = 1f;
		p.AddProp("x", () => x);
		p.AddFunc("sum", args => { float s = 0f; foreach (float a in args) s += a; return s; });
		// Parsed once, then computed three times. With x 1 the sum is 6, which is not over 10, and
		// x < 0 fails, giving 0; with x 3 the sum is 12, giving 1; with x -1 the sum is 0, but
		// sum() == 0 and x < 0 both hold, giving 1.
		Stack<Parser.StackVal> rule = p.Parse("sum(x, 2 * x, 3) > 10 || sum() == 0 && x < 0");
		Assert.Equal(0f, p.Calc(rule));
		x = 3f;
		Assert.Equal(1f, p.Calc(rule));
		x = -1f;
		Assert.Equal(1f, p.Calc(rule));
	}

	[Fact]
	public void TimeCountsMinutesFrom2010AndPartsLeftOutStartTheUnit()
	{
		var sp = new ServerParser();
		// Minutes count from the start of 2010: a day is 1440 and the whole of 2010 is 365 days,
		// which makes 525600.
		Assert.True(sp.Check("time(2010, 1, 1) == 0 && time(2010, 1, 2) == 1440 && time(2011) == 525600"));
		// Month and day left out start at 1, and hour and minute at 0; 13 hours 5 minutes is 13 *
		// 60 + 5 = 785.
		Assert.True(sp.Check("time(2020, 3) == time(2020, 3, 1, 0, 0) && time(2020, 3, 1, 13, 5) - time(2020, 3, 1) == 785"));
		Assert.True(sp.Check("time(2015) < now && now < time(2200)"));
		int hour = DateTime.Now.Hour;
		// The hour is allowed to be one off on either side, since the clock can pass into the next
		// hour between the two reads.
		Assert.True(sp.Check("hour >= " + (hour - 1) + " && hour <= " + (hour + 1) + " && week < 7 && day >= 1 && min < 60"));
	}

	[Fact]
	public void DailyHoldsUntilItsFlagIsSavedToday()
	{
		// Gives the saved flag a folder when no test has set one yet.
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")))
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "ruletests-" + Guid.NewGuid()));
		// A random number keeps a flag from another run in the same folder from being mistaken for
		// this one.
		int no = new System.Random().Next(100000, 999999);
		var sp = new ServerParser();
		Assert.True(sp.Check("daily(" + no + ")"));
		ServerParser.SaveDailyFlag(no);
		Assert.False(sp.Check("daily(" + no + ")"));
		Assert.False(sp.Check("daily()"));
	}

	[Fact]
	public void SecondToEndFindsTheLastMinuteTheRuleHolds()
	{
		var sp = new ServerParser();
		// Time values are float minutes, exact to the minute only up to about 2041.
		int year = DateTime.Now.Year + 1;
		// A rule that holds from now on ends in the last year there is.
		sp.ResetTimeEnd();
		Assert.True(sp.Check("now > time(2015, 1, 1)"));
		Assert.Equal(DateTime.MaxValue.Year, sp.SecondToEnd().Year);
		sp.ResetTimeEnd();
		Assert.True(sp.Check("now < time(" + (year + 1) + ", 1, 1)"));
		DateTime end = sp.SecondToEnd();
		// With year as next year, the rule holds until the start of the year after, so the end is
		// next year's last minute; the ticks are cut to the whole minute first.
		Assert.Equal(new DateTime(year, 12, 31, 23, 59, 0), end.AddTicks(-(end.Ticks % TimeSpan.TicksPerMinute)));

		sp.ResetTimeEnd();
		Assert.True(sp.Check("1 + 1 == 2"));
		// A rule that never reads the time gives c_dt.
		Assert.Equal(ServerParser.c_dt, sp.SecondToEnd());
	}
}

public class SpreadDataTests
{
	[Fact]
	public void PointsReadAlikeOnAnyLocale()
	{
		var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
		System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try {
			// German formatting uses a decimal comma, and the point must still read 2.5 and -1.5;
			// the culture is put back in finally so other tests keep their own.
			Assert.Equal(new Vector2(2.5f, -1.5f), new SpreadData("3").positions[6].position);
		} finally {
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;
		}
	}
}

public class WebColorTests
{
	static Color32 C(string val) { return (Color32)WebColor.Parse(val); }

	[Fact]
	public void ParsesHexFormsAndNames()
	{
		// Each digit of the short form is doubled: f gives 255, 8 gives 0x88, which is 136, and 0
		// gives 0; alpha defaults to 255.
		Assert.Equal(new Color32(255, 136, 0, 255), C("#f80"));
		Assert.Equal(new Color32(0x12, 0xab, 0x3c, 255), C("#12AB3c"));
		// The eight-digit form carries alpha as its last pair.
		Assert.Equal(new Color32(0x11, 0x22, 0x33, 0x44), C("#11223344"));
		Assert.Equal(new Color32(255, 0, 0, 255), C("red"));
		// The bool conversion is about whether the color is set, so black still passes.
		Assert.True(WebColor.Parse("#000"));
	}

	[Fact]
	public void AnythingElseIsUnset()
	{
		Assert.False(new WebColor());
		foreach (string val in new[] { "#12345", "#ggg", "123456", "nocolor", "#" })
			Assert.False(WebColor.Parse(val), val);
	}
}

/// <summary>
/// Two boxes straight ahead of the camera, near at z 5 and far at z 10, both under the screen
/// center.
/// </summary>
public class TouchSideTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so every test gets fresh boxes and an empty log.
	/// </summary>
	readonly List<GameObject> made = new List<GameObject>();
	readonly List<string> log = new List<string>();
	readonly TouchSide near, far;

	public TouchSideTests()
	{
		var cam = new GameObject("Camera");
		// The tag is what lets Camera.main find this camera.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		made.Add(cam);
		near = Box("near", 5f);
		far = Box("far", 10f);
		Player.Frame();
	}

	TouchSide Box(string name, float z)
	{
		var go = new GameObject(name);
		go.transform.position = new Vector3(0f, 0f, z);
		// The boxes are 1 deep, so the near box's face toward the camera is at z 4.5.
		go.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 1f);
		made.Add(go);
		return TouchSide.Attach(go.transform);
	}

	void Log(TouchSide side, string evt, bool used)
	{
		// A handler that returns true takes the event; one that returns false lets the next target
		// receive it.
		TouchSide.EventFunc func = e => { log.Add(side.name + " " + evt); return used; };
		switch (evt) {
		case "touch": side.OnTouch(func); break;
		case "down": side.OnDown(func); break;
		case "up": side.OnUp(func); break;
		case "move": side.OnMove(func); break;
		case "flick": side.OnFlick(func); break;
		}
	}

	void Frame(float x, float y, bool pressed)
	{
		Input.SetPointer(x, y, pressed);
		Player.Frame();
	}

	void Tap()
	{
		// 320, 480 is the screen center, which lies over both boxes.
		Frame(320, 480, true);
		Frame(320, 480, false);
	}

	public void Dispose()
	{
		foreach (var go in made) UnityEngine.Object.DestroyImmediate(go);
	}

	[Fact]
	public void EventGoesToTheTopTargetAndOnWhileHandlersDecline()
	{
		Log(near, "touch", true);
		Log(far, "touch", true);
		Tap();
		Assert.Equal(new[] { "near touch" }, log);

		log.Clear();
		Log(near, "touch", false);
		Tap();
		Assert.Equal(new[] { "near touch", "far touch" }, log);

		log.Clear();
		Log(near, "touch", true);
		// A higher sorting order puts the far box first even though it is behind the near one.
		far.sortingOrder = 20;
		Tap();
		Assert.Equal(new[] { "far touch" }, log);
	}

	[Fact]
	public void SmallMovementIsATapLargeOneADragAndAFastReleaseAFlick()
	{
		foreach (string evt in new[] { "touch", "down", "up", "move", "flick" }) Log(near, evt, true);
		// A move of 4 by 2 pixels stays a tap, so touch follows down and up.
		Frame(320, 480, true);
		Frame(324, 482, true);
		Frame(324, 482, false);
		Assert.Equal(new[] { "near down", "near up", "near touch" }, log);

		log.Clear();
		var moves = new List<Vector3>();
		near.OnMove(e => { moves.Add(e.frameVector); return true; });
		// Two 20 pixel steps give two equal moves along x, the five still frames add none, and a
		// drag gives no touch.
		Frame(320, 480, true);
		Frame(340, 480, true);
		for (int i = 0; i < 5; i++) Frame(360, 480, true);
		Frame(360, 480, false);
		Assert.Equal(new[] { "near down", "near up" }, log);
		Assert.Equal(2, moves.Count);
		Assert.True(moves[0].x > 0f && Mathf.Abs(moves[0].x - moves[1].x) < 1e-4f && Mathf.Abs(moves[0].y) < 1e-4f);
		// At the near box's face, 4.5 ahead, 20 pixels of 960 with a 60 degree view are 4.5 * 2 * tan(30) * 20 / 960.
		Assert.Equal(4.5f * 2f * Mathf.Tan(30f * Mathf.Deg2Rad) * 20f / 960f, moves[0].x, 3);

		log.Clear();
		Frame(320, 480, true);
		// A 100 pixel jump released on the very next frame is fast enough to count as a flick.
		Frame(420, 480, true);
		Frame(420, 480, false);
		Assert.Equal(new[] { "near down", "near up", "near flick" }, log);
	}
}
