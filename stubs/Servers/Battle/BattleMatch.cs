// Stand-in for the battle server's record of one match (no game type): what matchmaking agreed (the match token that names it, the
// battle server's token, the battle type and mode, the tutorial, the arena, the player and the opponent found for them), the battle
// played for it once the player connects, and whether it is over. The game server's saved state keeps it while it lives.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.Fields, IsReference = true)]
public sealed class BattleMatch
{
	#region Constants
	/// <summary>Battle types as the client's Battle.BATTLE_TYPE_TABLE names them.</summary>
	public const string TYPE_RANKED = "rank";
	public const string TYPE_CLAN = "clan";
	public const string TYPE_FRIEND = "friend";
	public const string TYPE_TUTORIAL = "ftue";
	public const string TYPE_TRAINING = "training";
	/// <summary>Game modes as BattleManager.GAME_MODES names them.</summary>
	public const string MODE_CLASSIC = "classic";
	public const string MODE_QUICK_PLAY = "quick_play";
	#endregion

	#region Fields
	/// <summary>The match token: the battle's token for the client (BattleManager.MatchToken, Battle.BattleToken) and the rewards.</summary>
	public string Token;
	/// <summary>The token of the battle server that plays the match (a new one after match_making/request_new_server).</summary>
	public string ServerToken;
	public string BattleType = TYPE_RANKED;
	public bool IsQuickPlay;
	public string TutorialID;
	public int ArenaID;
	/// <summary>The ranked chest that a win would give (ranked battles), as the matchmaking reply announces it.</summary>
	public string ChestType;
	public BattleEntrant Player;
	public BattleEntrant Opponent;
	public DateTime Created;
	/// <summary>The engine's time when matchmaking made the match (a match nobody connects to expires).</summary>
	public float CreatedTime;
	/// <summary>The loot that a kill may drop in this battle (ranked battles under the day's loot limit, or forced by debugForceLootDrop), or null.</summary>
	public Dictionary<string, object> LootCard;
	public int LootSoft;
	/// <summary>The battle, from the player's first connection on.</summary>
	public BattleGame Game;
	/// <summary>Set once the battle ended (battle_over sent, the rewards stored).</summary>
	public bool IsOver;
	#endregion

	#region Properties
	public string BattleMode
	{
		get { return IsQuickPlay ? MODE_QUICK_PLAY : MODE_CLASSIC; }
	}

	public bool IsTutorial
	{
		get { return BattleType == TYPE_TUTORIAL; }
	}

	/// <summary>The battle began: the player connected and the first turn (or the mulligan) started.</summary>
	public bool HasStarted
	{
		get { return Game != null && Game.HasStarted; }
	}
	#endregion

	#region Public
	/// <summary>The match as match_making/poll (and request_new_server) answer it: what BattleManager.connect_to_battle reads, and the opponent.</summary>
	public Dictionary<string, object> to_reply()
	{
		Dictionary<string, object> reply = new Dictionary<string, object>
		{
			{ "token", Token },
			{ "server_token", ServerToken },
			{ "battle_type", BattleType },
			{ "battle_mode", BattleMode },
			{ "arena_id", ArenaID },
			{ "opponent", Opponent.to_reply() }
		};
		if (!string.IsNullOrEmpty(ChestType))
			reply["chest_type"] = ChestType;
		if (!string.IsNullOrEmpty(TutorialID))
			reply["tutorial_id"] = TutorialID;
		return reply;
	}
	#endregion
}
