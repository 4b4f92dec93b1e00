// Stand-in for the game servers' database: the accounts, the players' game data, the clans and the battle server's live matches, saved as one JSON file.
using System.Collections.Generic;

public class ServerState
{
	/// <summary>The accounts by gc_id.</summary>
	public Dictionary<string, AccountRecord> Accounts = new Dictionary<string, AccountRecord>();
	/// <summary>The players' game data by gc_id.</summary>
	public Dictionary<string, PlayerState> Players = new Dictionary<string, PlayerState>();
	/// <summary>The clans by tag.</summary>
	public Dictionary<string, ClanState> Clans = new Dictionary<string, ClanState>();
	/// <summary>The clans and clan mates of Data/clans.json have been made.</summary>
	public bool ClanMatesMade;
	/// <summary>The battle server's live matches by token: the real battle server plays on while the device restarts.</summary>
	public Dictionary<string, BattleMatch> Matches = new Dictionary<string, BattleMatch>();
}
