using Xunit;

public class StartTests
{
	[Fact]
	public void StartsThroughTheTitleToTheMainMenuAndKeepsThePlayer()
	{
		string data = HostSession.NewDataPath();
		using (var app = new HostSession(data)) {
			string loading = app.Run("screen");
			Assert.Contains("header: Loading", loading);
			Assert.Contains("PlayerStatus: New", loading);
			string menu = app.Run("wait 20\nscreen");
			Assert.Contains("header: Menu", menu);
			// No subscription: monthly and history show, calendar does not.
			Assert.Contains("text \"Monthly plan\"", menu);
			Assert.Contains("text \"History\"", menu);
			Assert.DoesNotContain("text \"Calendar\"", menu);
			// The list starts right under the header band (848 to 960).
			Assert.Contains("text \"Readings by theme\" at 320 829", menu);
		}
		using (var app = new HostSession(data)) {
			string menu = app.Run("wait 20\nscreen");
			Assert.DoesNotContain("PlayerStatus: New", menu);
			Assert.Contains("header: Menu", menu);
		}
	}
}
