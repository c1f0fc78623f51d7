using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program as a user runs it, in an AppDomain of its own (the app's statics live for a
/// process) with a fresh data folder: commands go to the host as on standard input and what it
/// prints comes back. With no server named, the app's server address is a closed local port.
/// </summary>
public sealed class HostSession : IDisposable
{
	public readonly string dataPath;
	readonly AppDomain domain;
	readonly Runner runner;

	public HostSession(string dataPath = null, string serverUrl = "http://127.0.0.1:9/")
	{
		this.dataPath = dataPath ?? NewDataPath();
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", this.dataPath);
		Environment.SetEnvironmentVariable("GLOG_SERVER_URL", serverUrl);
		domain = AppDomain.CreateDomain("host", null, AppDomain.CurrentDomain.SetupInformation);
		runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
		runner.Start();
	}

	public static string NewDataPath()
	{
		string path = Path.Combine(Path.GetTempPath(), "tarot-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		return path;
	}

	/// <summary>
	/// Runs the commands, one a line, and gives what the program printed since the last run (its
	/// log included).
	/// </summary>
	public string Run(string commands) { return runner.Run(commands); }

	/// <summary>
	/// The screen position of the first shown text that contains the given words, as "X Y".
	/// </summary>
	public string Find(string text)
	{
		foreach (string line in Run("screen").Split('\n'))
			if (line.StartsWith("text \"") && line.Contains(text))
				return line.Substring(line.LastIndexOf(" at ") + 4).Trim();
		throw new Exception("not on screen: " + text);
	}

	public string Tap(string text, float wait = 2f) { return Run("tap " + Find(text) + "\nwait " + wait); }

	/// <summary>
	/// Runs code inside the program's AppDomain; what it hands back with
	/// AppDomain.CurrentDomain.SetData("result", …) is returned.
	/// </summary>
	public object Inside(CrossAppDomainDelegate code)
	{
		domain.DoCallBack(code);
		return domain.GetData("result");
	}

	/// <summary>
	/// The test's own call that makes the billing stand-in answer paid.
	/// </summary>
	public void SetPaid() { runner.SetPaid(); }

	public void Dispose() { AppDomain.Unload(domain); }

	public class Runner : MarshalByRefObject
	{
		readonly StringWriter output = new StringWriter();

		public void Start()
		{
			Console.SetOut(output);
			Console.SetError(output);
			Host.Start();
		}

		public void SetPaid() { Unibiller.SetPaidForTest(true); }

		public string Run(string commands)
		{
			foreach (string line in commands.Split('\n')) Host.Run(line.Trim());
			string printed = output.ToString();
			output.GetStringBuilder().Clear();
			return printed;
		}
	}
}
