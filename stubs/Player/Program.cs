// Stand-in for the Unity player's start: `dotnet run --project stubs/Player [COMMANDS_FILE]` runs the game and reads the Player's commands.
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		using (TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In)
		{
			Player player = new Player(Console.Out);
			player.start();
			player.run(input);
		}
		return 0;
	}
}
