// Stand-in for the battle server's record of one entrant of a match (no game type): who takes a side, as matchmaking found them — the
// player, a clan mate (a friendly battle) or an AI opponent — with the name, trophies, clan and deck (card ids and levels) they play with.
using System.Collections.Generic;

public sealed class BattleEntrant
{
	/// <summary>The entrant's battle id.</summary>
	public string BattleID;
	/// <summary>The entrant's account (null for an AI opponent).</summary>
	public string GCID;
	public string PlayerTag;
	public string Name;
	public int Trophies;
	public string ClanName = string.Empty;
	public string ClanIcon = string.Empty;
	/// <summary>The deck's unit and spell cards: card id to level.</summary>
	public List<KeyValuePair<string, int>> Cards = new List<KeyValuePair<string, int>>();
	public string TowerCardID;
	public int TowerCardLevel = 1;
	/// <summary>The tower hit points the mana coin heals (the player level's coin_hp).</summary>
	public int CoinHP;
	/// <summary>Played by the server's AI.</summary>
	public bool IsAI;

	/// <summary>The entrant as the matchmaking replies name the opponent.</summary>
	public Dictionary<string, object> to_reply()
	{
		return new Dictionary<string, object>
		{
			{ "id", BattleID },
			{ "name", Name },
			{ "player_tag", PlayerTag ?? string.Empty },
			{ "trophies", Trophies },
			{ "clan_name", ClanName ?? string.Empty },
			{ "clan_icon", ClanIcon ?? string.Empty },
			{ "is_ai", IsAI }
		};
	}
}
