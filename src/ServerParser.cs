/*
 * Extends Parser with clock properties and functions so that server rules can test the time, and
 * works out when a true condition stops holding. Every clock read marks the unit it depends on in
 * time_ends, from 0 for year to 4 for minute. Callers run ResetTimeEnd and then Check(string),
 * which keeps the parsed rule. SecondToEnd then re-evaluates that rule at stepped future times,
 * which it feeds in through vnow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ServerParser : Parser
{
	private bool s2e_flag;

	private DateTime s2e_dt;

	private bool[] time_ends;

	/// <summary>
	/// Epoch for the minute values, and the "no end" result of SecondToEnd.
	/// </summary>
	public static readonly DateTime c_dt = new DateTime(2010, 1, 1);

	private Stack<Parser.StackVal> last_svals;

	public ServerParser()
	{
		this.time_ends = new bool[5];
		this.AddProp("now", new Parser.Func0(this.p_now));
		this.AddProp("day", new Parser.Func0(this.p_day));
		this.AddProp("week", new Parser.Func0(this.p_week));
		this.AddProp("hour", new Parser.Func0(this.p_hour));
		this.AddProp("min", new Parser.Func0(this.p_min));
		this.AddProp("yearday", new Parser.Func0(this.p_yearday));
		this.AddFunc("time", new Parser.FuncN(this.f_time));
		this.AddFunc("daily", new Parser.FuncN(ServerParser.f_daily));
	}

	private float timespan_2010(DateTime dt)
	{
		return (float)new TimeSpan(dt.Ticks - ServerParser.c_dt.Ticks).TotalMinutes;
	}

	private static int[] float2ints(float[] fvals)
	{
		int[] ivals = new int[fvals.Length];
		for (int i = 0; i < fvals.Length; i++)
		{
			ivals[i] = Mathf.RoundToInt(fvals[i]);
		}
		return ivals;
	}

	public void ResetTimeEnd()
	{
		Array.Clear(this.time_ends, 0, this.time_ends.Length);
	}

	/// <summary>
	/// Steps forward from now while the rule holds, coarsest unit first. Every unit from the finest
	/// one read down to minutes is stepped; coarser units are stepped only if the rule read them.
	/// Example: 'hour &lt; 18' checked at 14:30 reads only hours. Hours step to 17:30, since 18:30
	/// fails, and then minutes step to 17:59, the last true time, which is returned.
	/// </summary>
	public DateTime SecondToEnd()
	{
		int finest_unit = -1;
		for (int i = 0; i < this.time_ends.Length; i++)
		{
			if (this.time_ends[i])
			{
				finest_unit = i;
			}
		}
		if (finest_unit == -1)
		{
			return ServerParser.c_dt;
		}
		this.s2e_flag = true;
		DateTime now = DateTime.Now;
		// Seconds are dropped so that minute steps land on minute boundaries.
		now = now.AddSeconds(-now.Second);
		for (int j = 0; j < 5; j++)
		{
			if (this.time_ends[j] || j >= finest_unit)
			{
				for (;;)
				{
					// A rule that holds for all later times ends in the last year there is.
					if (now.Year == DateTime.MaxValue.Year)
					{
						break;
					}
					this.s2e_dt = now;
					switch (j)
					{
					case 0:
						this.s2e_dt = this.s2e_dt.AddYears(1);
						break;
					case 1:
						this.s2e_dt = this.s2e_dt.AddMonths(1);
						break;
					case 2:
						this.s2e_dt = this.s2e_dt.AddDays(1.0);
						break;
					case 3:
						this.s2e_dt = this.s2e_dt.AddHours(1.0);
						break;
					case 4:
						this.s2e_dt = this.s2e_dt.AddMinutes(1.0);
						break;
					}
					if (!this.Check(this.last_svals))
					{
						break;
					}
					now = this.s2e_dt;
				}
			}
		}
		this.s2e_flag = false;
		return now;
	}

	/// <summary>
	/// While SecondToEnd runs, clock reads see the simulated time instead of the real one.
	/// </summary>
	private DateTime vnow
	{
		get
		{
			if (this.s2e_flag)
			{
				return this.s2e_dt;
			}
			return DateTime.Now;
		}
	}

	private float p_now()
	{
		this.time_ends[4] = true;
		return this.timespan_2010(this.vnow);
	}

	private float p_day()
	{
		this.time_ends[2] = true;
		return (float)this.vnow.Day;
	}

	private float p_week()
	{
		this.time_ends[2] = true;
		return (float)this.vnow.DayOfWeek;
	}

	private float p_hour()
	{
		this.time_ends[3] = true;
		return (float)this.vnow.Hour;
	}

	private float p_min()
	{
		this.time_ends[4] = true;
		return (float)this.vnow.Minute;
	}

	private float p_yearday()
	{
		this.time_ends[2] = true;
		return (float)this.vnow.DayOfYear;
	}

	/// <summary>
	/// time() takes up to five arguments (year, month, day, hour, minute) and fills the rest from
	/// c_dt. Like p_now, it returns minutes since c_dt, so the two compare directly.
	/// </summary>
	private float f_time(float[] ftimes)
	{
		int[] itimes = ServerParser.float2ints(ftimes);
		DateTime dt = ServerParser.c_dt;
		if (1 <= itimes.Length)
		{
			this.time_ends[0] = true;
			dt = dt.AddYears(itimes[0] - dt.Year);
		}
		if (2 <= itimes.Length)
		{
			this.time_ends[1] = true;
			dt = dt.AddMonths(itimes[1] - dt.Month);
		}
		if (3 <= itimes.Length)
		{
			this.time_ends[2] = true;
			dt = dt.AddDays(itimes[2] - dt.Day);
		}
		if (4 <= itimes.Length)
		{
			this.time_ends[3] = true;
			dt = dt.AddHours(itimes[3] - dt.Hour);
		}
		if (5 <= itimes.Length)
		{
			this.time_ends[4] = true;
			dt = dt.AddMinutes(itimes[4] - dt.Minute);
		}
		return this.timespan_2010(dt);
	}

	private static float f_daily(float[] fnos)
	{
		int[] nos = ServerParser.float2ints(fnos);
		if (nos.Length == 0)
		{
			return 0f;
		}
		// Returns 1 unless SaveDailyFlag stored this number earlier on today's local date.
		object saved = ServerData.LoadFlag("daily" + nos[0]);
		if (saved != null)
		{
			DateTime t = (DateTime)saved;
			DateTime now = DateTime.Now;
			if (t.Year + "/" + t.Month + "/" + t.Day == now.Year + "/" + now.Month + "/" + now.Day)
			{
				return 0f;
			}
		}
		return 1f;
	}

	public bool Check(string rule)
	{
		// The parsed rule is kept so that SecondToEnd can re-evaluate it.
		this.last_svals = base.Parse(rule);
		return this.Check(this.last_svals);
	}

	private bool Check(Stack<Parser.StackVal> vals)
	{
		return base.Calc(vals) != 0f;
	}

	public static bool SaveDailyFlag(int no)
	{
		return ServerData.SaveFlag("daily" + no, DateTime.Now);
	}
}
