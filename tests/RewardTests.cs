using System.IO;
using Xunit;

public class RewardTests
{
	/// <summary>
	/// Starts to the menu and scrolls it so its last entries show.
	/// </summary>
	static string Menu(HostSession app)
	{
		return app.Run("wait 20\ndrag 320 300 320 600\nwait 1\nscreen");
	}

	[Fact]
	public void RewardEntriesShowForVisibleSitesWithARateAndATapOpensTheOfferwall()
	{
		using (var server = new LogServerRun()) {
			// appdriver: visible, rate 10; appc: hidden.
			using (var app = new HostSession(null, server.url)) {
				string menu = Menu(app);
				Assert.Contains("text \"Offers\"", menu);
				Assert.DoesNotContain("text \"Get crystals for free\"", menu);
				Assert.Contains("offerwall: open media=0 uid=1", app.Tap("Offers"));
				// The offerwall left the menu as it was: another entry still opens its screen.
				app.Run("pause\nresume");
				app.Tap("Add crystals");
				Assert.Contains("header: Store", app.Run("screen"));
			}
			server.WriteTerm("rewards.txt", "site\tpoint2crystal\tvisible_android\nappdriver\t0\t1\nappc\t5\t1\n");
			using (var app = new HostSession(null, server.url)) {
				string menu = Menu(app);
				Assert.DoesNotContain("text \"Offers\"", menu);
				Assert.Contains("text \"Get crystals for free\"", menu);
			}
		}
	}

	[Fact]
	public void BackFromTheOfferwallCreditsWholeCrystalsOnceAndKeepsTheRest()
	{
		using (var server = new LogServerRun()) {
			string data = HostSession.NewDataPath();
			string points = Path.Combine(server.dataDir, "points.txt");
			File.WriteAllText(points, "1\tappdriver\t7\t25\n");
			using (var app = new HostSession(data, server.url)) {
				Menu(app);
				app.Tap("Offers");
				Assert.Contains("text \"2 crystals added.\"", app.Run("pause\nresume\nwait 3\nscreen"));
				app.Tap("OK");
				// The check asks again after 15 s: the same code is not counted twice.
				Assert.DoesNotContain("crystals added", app.Run("wait 20\npause\nresume\nwait 3\nscreen"));
				// 5 points were kept: 5 more make a crystal.
				File.AppendAllText(points, "1\tappdriver\t8\t5\n");
				Assert.Contains("text \"1 crystals added.\"", app.Run("pause\nresume\nwait 3\nscreen"));
			}
			using (var app = new HostSession(data, server.url))
				app.Run("wait 20");
			string logs = server.Read("logs.txt");
			Assert.Contains("vals[reason]=reward&vals[plus_crystal]=2&vals[crystal]=2&", logs);
			Assert.Contains("vals[reason]=reward&vals[plus_crystal]=1&vals[crystal]=3&", logs);
		}
	}

	[Fact]
	public void TheAdBannerShowsWithoutThePlanAndHidesWhilePaused()
	{
		using (var app = new HostSession()) {
			Assert.Contains("admob: banner shown", app.Run("wait 20"));
			string paused = app.Run("pause");
			Assert.Contains("admob: banner hidden", paused);
			Assert.DoesNotContain("banner shown", paused);
			Assert.Contains("admob: banner shown", app.Run("resume"));

			// The plan, bought on the Monthly screen, hides the banner, also after a resume.
			app.SetPaid();
			app.Tap("Monthly plan");
			Assert.Contains("admob: banner hidden", app.Tap("Start the monthly plan"));
			string resumed = app.Run("pause\nresume");
			Assert.Contains("admob: banner hidden", resumed);
			Assert.DoesNotContain("banner shown", resumed);
		}
	}
}
