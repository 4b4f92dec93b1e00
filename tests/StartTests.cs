using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void the_player_runs_the_commands_and_quits()
	{
		using (GameRun game = new GameRun())
		{
			string output = game.run("wait 1\nscreen\nquit\nwait 5\n");
			Assert.Contains("screen: ", output);
			Assert.True(Engine.QuitRequested);
		}
	}
}
