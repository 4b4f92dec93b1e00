using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Starts of the game through the Player, as a person runs it, on saved data of their own (a fresh device).</summary>
public sealed class GameRun : IDisposable
{
	private const int TIMEOUT_MS = 180000;

	public GameRun()
	{
		DataPath = Path.Combine(Path.GetTempPath(), "tacticz-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
	}

	/// <summary>The config folder of this device: the game's saved data is under unity3d/Tacticz.</summary>
	public string DataPath { get; private set; }

	/// <summary>One start of the program with these commands (one a line); returns what it printed. store_pays: the test's own StartupHook pays for the run's first two store purchases.</summary>
	public string run(string commands, bool game_server_up = true, bool store_pays = false)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false
		};
		start.ArgumentList.Add(typeof(Player).Assembly.Location);
		if (!game_server_up)
			start.ArgumentList.Add("--game-server-down");
		if (store_pays)
			start.Environment["DOTNET_STARTUP_HOOKS"] = typeof(StartupHook).Assembly.Location;
		start.Environment["XDG_CONFIG_HOME"] = DataPath;
		using (Process process = Process.Start(start))
		{
			process.StandardInput.Write(commands);
			process.StandardInput.Close();
			string error = null;
			process.ErrorDataReceived += (sender, line) => error += line.Data;
			process.BeginErrorReadLine();
			System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
			if (!process.WaitForExit(TIMEOUT_MS))
			{
				process.Kill(true);
				Assert.Fail("the program did not quit");
			}
			Assert.True(process.ExitCode == 0, "the program failed: " + error);
			return output.Result;
		}
	}

	/// <summary>The server stand-in's state, as the program left it.</summary>
	public JObject server_state()
	{
		return JObject.Parse(File.ReadAllText(Path.Combine(DataPath, "unity3d", "Tacticz", "ServerStandIn.json")));
	}

	public void Dispose()
	{
		Directory.Delete(DataPath, true);
	}
}
