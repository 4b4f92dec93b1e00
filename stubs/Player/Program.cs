// Stand-in for the Unity player's start: `dotnet run --project stubs/Player [--game-server-down] [--store-pays] [COMMANDS_FILE]` runs the game and
// reads the Player's commands. With --game-server-down the game's REST and battle servers are not registered (the accounts service is): as when
// they cannot be reached, no call to them is answered. --store-pays is a switch of the store stand-in for tests only: the person pays for the
// run's first store purchase (AppStore.pay_next_purchase); without it the store answers every purchase unpaid.
using System;
using System.IO;
using System.Linq;

public static class Program
{
	public static int Main(string[] args)
	{
		bool game_server_down = args.Contains("--game-server-down");
		string commands_file = args.FirstOrDefault(arg => !arg.StartsWith("--"));
		if (args.Contains("--store-pays"))
			AppStore.pay_next_purchase();
		using (TextReader input = commands_file != null ? File.OpenText(commands_file) : Console.In)
		{
			Player player = new Player(Console.Out);
			player.start(!game_server_down);
			player.run(input);
		}
		return 0;
	}
}
