/*
 * Static named stopwatches that use real time since startup. Start records a start time, and End
 * adds the elapsed time to that key's sum, count and last value. End must follow a Start for the
 * same key, or reading its start time throws. Clear discards every timing.
 */
using UnityEngine;
using System.Collections.Generic;

public class CheckTime
{
	static Dictionary<string, float> starts = new Dictionary<string, float>();
	static Dictionary<string, float> sums = new Dictionary<string, float>();
	static Dictionary<string, float> lasts = new Dictionary<string, float>();
	static Dictionary<string, int> cnts = new Dictionary<string, int>();

	public static void Clear()
	{
		starts = new Dictionary<string, float>();
		sums = new Dictionary<string, float>();
		lasts = new Dictionary<string, float>();
		cnts = new Dictionary<string, int>();
	}

	public static void Start(string key)
	{
		if (!sums.ContainsKey(key)) {
			sums.Add(key, 0);
		}
		if (!cnts.ContainsKey(key)) {
			cnts.Add(key, 0);
		}
		// Restarting a key only moves its start time, and its sum and count are kept.
		starts[key] = Time.realtimeSinceStartup;
	}

	public static void End(string key)
	{
		float now = Time.realtimeSinceStartup;
		float check = now - starts[key];
		lasts[key] = check;
		sums[key] += check;
		cnts[key]++;
	}

	public static float GetSum(string key)
	{
		if (sums.ContainsKey(key)) {
			return sums[key];
		}
		return 0;
	}

	public static float GetLast(string key)
	{
		if (lasts.ContainsKey(key)) {
			return lasts[key];
		}
		return 0;
	}

	public static void Log()
	{
		foreach (var key in cnts.Keys) {
			// A key that was started but never ended has a count of 0, so its average logs as NaN.
			float avg = sums[key] / cnts[key];
			Debug.Log(key + " = avg:" + avg + ", sum:" + sums[key] + ", cnt:" + cnts[key] + ", last:" + GetLast(key));
		}
	}
}
