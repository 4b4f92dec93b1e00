using System.Text.RegularExpressions;
using Xunit;

/// <summary>D1 the in-game unit tests at start, D2 the debug menu.</summary>
public class DebugToolsTests
{
	[Fact]
	public void every_in_game_unit_test_passes_at_start()
	{
		using (GameRun game = new GameRun())
		{
			string output = game.run("wait 1\nquit\n");
			Match total = Regex.Match(output, @"\[UnitTest\] (\d+) passed, (\d+) failed");
			Assert.True(total.Success, "no unit test total in the log");
			Assert.DoesNotContain("[UnitTest] FAIL", output);
			Assert.Equal("0", total.Groups[2].Value);
			Assert.True(int.Parse(total.Groups[1].Value) >= 114);
		}
	}
}
