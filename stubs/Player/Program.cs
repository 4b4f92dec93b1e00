// Stand-in for the Unity player's start: `dotnet run --project stubs/Player [--game-server-down] [COMMANDS_FILE]` runs the game and
// reads the Player's commands. With --game-server-down the game's REST and battle servers are not registered (the accounts service is): as when
// they cannot be reached, no call to them is answered. The store answers every purchase unpaid.
using System;
using System.IO;
using System.Linq;

public static class Program
{
	public static int Main(string[] args)
	{
		bool game_server_down = args.Contains("--game-server-down");
		string commands_file = args.FirstOrDefault(arg => !arg.StartsWith("--"));
		using (TextReader input = commands_file != null ? File.OpenText(commands_file) : Console.In)
		{
			Player player = new Player(Console.Out);
			player.start(!game_server_down);
			player.run(input);
		}
		return 0;
	}
}
