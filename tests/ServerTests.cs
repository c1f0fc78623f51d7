/*
 * Runs end-to-end tests of the app against a separate log server process. LogServerRun copies the
 * bundled terms files into a fresh data folder and picks a free loopback port. It then launches
 * LogServer.exe under mono with that port and folder. Several tests open successive HostSession
 * instances on one data path, so what one session saves (fetched terms, queued logs, the user id)
 * carries into the next. Checks read the server's users.txt and logs.txt and the app's serverterms
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

/// <summary>
/// The log server stand-in as its own program on a free local port, with a copy of its data
/// folder; given start false, the port stays closed until Start.
/// </summary>
public sealed class LogServerRun : IDisposable
{
	/// <summary>
	/// The server reads its terms from this folder and writes users.txt and logs.txt into it, so
	/// each run starts with none of those.
	/// </summary>
	public readonly string dataDir = HostSession.NewDataPath();
	public readonly string url;
	Process process;

	public LogServerRun(bool start = true)
	{
		string terms = Path.Combine(dataDir, "terms");
		Directory.CreateDirectory(terms);
		foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "terms")))
			File.Copy(f, Path.Combine(terms, Path.GetFileName(f)));
		// Port 0 makes the OS choose a free loopback port; the listener is stopped at once so the
		// server process can bind that number itself.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
		l.Stop();
		if (start)
			Start();
	}

	public void Start()
	{
		string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogServer.exe");
		// The arguments are the quoted executable path, the port parsed back out of url, and the
		// quoted data folder.
		var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + new Uri(url).Port + " \"" + dataDir + "\"");
		psi.UseShellExecute = false;
		psi.RedirectStandardOutput = true;
		process = Process.Start(psi);
		// Blocks until the server writes its first output line, so Start returns only after that.
		process.StandardOutput.ReadLine();
	}

	public void Stop()
	{
		process.Kill();
		// Waiting for exit means the process is gone before Stop or Dispose returns.
		process.WaitForExit();
	}

	public string Read(string file)
	{
		string p = Path.Combine(dataDir, file);
		// A file the server never wrote reads as an empty string rather than throwing.
		return File.Exists(p) ? File.ReadAllText(p) : string.Empty;
	}

	/// <summary>
	/// Replaces a file of the server's terms, dated a minute ahead so it counts as changed.
	/// </summary>
	public void WriteTerm(string name, string text)
	{
		string p = Path.Combine(dataDir, "terms", name);
		File.WriteAllText(p, text);
		File.SetLastWriteTimeUtc(p, DateTime.UtcNow.AddMinutes(1));
	}

	public void Dispose()
	{
		// process is null when the run was built with start false and Start was never called.
		if (process != null && !process.HasExited)
			Stop();
	}
}

public class ServerTests
{
	/// <summary>
	/// The app's saved files of a folder with their times: a file saved again changes.
	/// </summary>
	static string Saved(string data, string folder)
	{
		string[] names = Directory.GetFiles(Path.Combine(data, folder));
		// Sorting fixes the order, so two snapshots of unchanged files compare equal as strings.
		Array.Sort(names);
		return string.Join("\n", Array.ConvertAll(names, n => Path.GetFileName(n) + " " + File.GetLastWriteTimeUtc(n).Ticks));
	}

	[Fact]
	public void StartFetchesTheTermsOnceAndThenOnlyChangedFiles()
	{
		using (var server = new LogServerRun()) {
			string data = HostSession.NewDataPath();
			using (var app = new HostSession(data, server.url))
				Assert.Contains("header: Menu", app.Run("wait 20\nscreen"));
			string first = Saved(data, "serverterms");
			// The trailing dot matches saved names that begin with these names; the check passes
			// even if a file only has such a name as a prefix.
			foreach (string name in new[] { "infos.txt.", "messages.txt.", "rewards.txt.", "last_modified." })
				Assert.Contains(name, first);
			using (var app = new HostSession(data, server.url))
				app.Run("wait 20");
			// Equal snapshots mean the second start rewrote no saved file, because any rewrite
			// changes its ticks.
			Assert.Equal(first, Saved(data, "serverterms"));

			server.WriteTerm("infos.txt", "note\tcalc\nChanged.\t1\n");
			using (var app = new HostSession(data, server.url))
				app.Run("wait 20");
			string[] before = first.Split('\n'), after = Saved(data, "serverterms").Split('\n');
			// Only infos.txt was rewritten with a later time, so only its line must change while
			// rewards and messages keep their old ticks.
			Assert.DoesNotContain(Array.Find(before, l => l.StartsWith("infos.txt.")), after);
			Assert.Contains(Array.Find(before, l => l.StartsWith("rewards.txt.")), after);
			Assert.Contains(Array.Find(before, l => l.StartsWith("messages.txt.")), after);
		}
	}

	[Fact]
	public void InformationListsTheCurrentNoticesAndOpensOnceOnANewOne()
	{
		using (var server = new LogServerRun()) {
			string data = HostSession.NewDataPath();
			using (var app = new HostSession(data, server.url)) {
				app.Run("wait 20\ndrag 320 300 320 600\nwait 1");
				app.Tap("Other");
				string info = app.Tap("Information", 3) + app.Run("screen");
				Assert.Contains("header: Information", info);
				Assert.Contains("text \"New spreads for the spring season are here.\"", info);
				Assert.Contains("text \"Welcome! Thank you for using the app.\"", info);
				Assert.DoesNotContain("ended long ago", info);
			}
			// A second start with the same notices stays on the menu, showing Information does not
			// open again.
			using (var app = new HostSession(data, server.url))
				Assert.Contains("header: Menu", app.Run("wait 20\nscreen"));

			server.WriteTerm("infos.txt", "note\tcalc\nAutumn readings are here.\tnow>time(2015,1,1)\nOld news.\tnow>time(2015,1,1)\n");
			using (var app = new HostSession(data, server.url)) {
				string opened = app.Run("wait 20\nscreen");
				Assert.Contains("header: Information", opened);
				Assert.Contains("text \"Autumn readings are here.\"", opened);
			}
			using (var app = new HostSession(data, server.url))
				Assert.Contains("header: Menu", app.Run("wait 20\nscreen"));
		}
	}

	[Fact]
	public void FirstRequestRegistersTheUserAndEconomyLogsReachTheServer()
	{
		using (var server = new LogServerRun()) {
			string data = HostSession.NewDataPath();
			using (var app = new HostSession(data, server.url)) {
				app.Run("wait 20");
				// The first request stores the user as id 1, so users.txt begins "1\t".
				Assert.StartsWith("1\t", server.Read("users.txt"));
				app.SetPaid();
				app.Tap("Store");
				app.Tap("1 Crystal", 3);
				// Logs queued in this session are sent in it, after one send cycle.
				app.Run("wait 130");
				Assert.Matches("(?m)^1\ttype=economy&.*vals\\[reason\\]=init&", server.Read("logs.txt"));
			}
			using (var app = new HostSession(data, server.url)) {
				Assert.Contains("uid=1", app.Run("wait 20"));
				app.Run("wait 70");
			}
			string logs = server.Read("logs.txt");
			foreach (string reason in new[] { "init", "shop", "load" })
				Assert.Matches("(?m)^1\ttype=economy&.*vals\\[reason\\]=" + reason + "&", logs);
			// Each line ends in a newline, so "a\nb\nc\n" splits into 4 parts, giving 3: one log
			// each for init, shop and load.
			Assert.Equal(3, logs.Split('\n').Length - 1);
			// One line means the second session reused uid 1 instead of registering again.
			Assert.Equal(1, server.Read("users.txt").Split('\n').Length - 1);
		}
	}

	[Fact]
	public void WithTheServerStoppedTheMenuComesAndQueuedLogsAreSentLater()
	{
		// The server stays down through both starts, so their logs stay queued until Start and the
		// 130-second wait.
		using (var server = new LogServerRun(false)) {
			string data = HostSession.NewDataPath();
			using (var app = new HostSession(data, server.url))
				Assert.Contains("header: Menu", app.Run("wait 20\nscreen"));
			using (var app = new HostSession(data, server.url)) {
				Assert.Contains("header: Menu", app.Run("wait 20\nscreen"));
				server.Start();
				app.Run("wait 130");
			}
			string logs = server.Read("logs.txt");
			Assert.Contains("vals[reason]=init", logs);
			Assert.Contains("vals[reason]=load", logs);
		}
	}

	[Fact]
	public void MessagesGrantEachPresentOnce()
	{
		using (var server = new LogServerRun())
		using (var app = new HostSession(serverUrl: server.url)) {
			app.Run("wait 20");
			// Message 3 has ended; 1 gives 5 crystals, 2 a coin, and only the first time.
			Assert.Equal("1:クリスタル 5獲得! 2:コイン 1獲得! 5/1;1:2:5/1;", app.Inside(PresentTwice));
		}
	}

	static void PresentTwice()
	{
		// Two passes over the messages: the first appends each present's text and the counts
		// "5/1;", the second appends empty presents and the same counts, giving "1:2:5/1;".
		string r = string.Empty;
		for (int i = 0; i < 2; i++) {
			foreach (Messages.Message m in new Messages())
				r += m.no + ":" + m.Present().Replace("\n", " ");
			r += Data.crystal_num + "/" + Data.coin_num + ";";
		}
		// The result goes through AppDomain data so Inside can read it back after running this
		// method.
		AppDomain.CurrentDomain.SetData("result", r);
	}
}
