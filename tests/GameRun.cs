using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A run of the game through the Player, on saved data of its own.</summary>
public sealed class GameRun : IDisposable
{
	private readonly StringWriter m_output = new StringWriter();
	private readonly string m_data_path = Path.Combine(Path.GetTempPath(), "tacticz-tests-" + Guid.NewGuid().ToString("N"));

	public GameRun()
	{
		Application.persistentDataPath = m_data_path;
		Player = new Player(m_output);
		Player.start();
	}

	public Player Player { get; private set; }
	public string Output { get { return m_output.ToString(); } }

	/// <summary>Runs the Player's commands, one a line.</summary>
	public string run(string commands)
	{
		Player.run(new StringReader(commands));
		return Output;
	}

	public void Dispose()
	{
		if (Directory.Exists(m_data_path))
			Directory.Delete(m_data_path, true);
	}
}
