// Stand-in for the battle server's account of a finished battle (no game type): how it ended for the player, the towers' hit points
// at its start and end, and the loot the player's kills dropped; GameServer.battle_finished turns it into the player's rewards.
using System.Collections.Generic;

public sealed class BattleOutcome
{
	public const string RESULT_WIN = "win";
	public const string RESULT_LOSE = "lose";
	public const string RESULT_TIE = "tie";

	/// <summary>"win", "lose" or "tie", for the player.</summary>
	public string Result;
	/// <summary>What ended it: "tower" (a tower fell), "rounds" (the rounds ran out), "resign", "cancel".</summary>
	public string Reason;
	public int TowerHealthLocalStart;
	public int TowerHealthLocalEnd;
	public int TowerHealthEnemyStart;
	public int TowerHealthEnemyEnd;
	/// <summary>The player's trophies and the opponent's before the battle.</summary>
	public int PlayerTrophies;
	public int OpponentTrophies;
	public int Rounds;
	public double DurationSeconds;
	/// <summary>The loot drops the player's kills made (each { "cards": [ { "id", "amount" } ] } or { "currencies": { ... } }).</summary>
	public List<Dictionary<string, object>> Loot = new List<Dictionary<string, object>>();
}
