// Stand-in for the game server's matchmaking actions: match_making/request queues the player for a battle (ranked, training or a tutorial),
// match_making/poll answers the match once found — an AI opponent at once, or the clan mate of a friendly battle (played by the AI) —
// with what BattleManager.connect_to_battle reads (token, server_token, battle_type, chest_type) and the opponent, match_making/cancel
// takes the player out of matchmaking (or out of a battle under way, which they lose), and match_making/request_new_server moves a
// match to another battle server. The matches live in BattleServer, which plays their battles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public partial class GameServer
{
	#region Constants
	private const string KEY_MATCH_TOKEN = "token";
	/// <summary>The friendly battle states of the clan's battle list (ClanFriendlyBattleStatus).</summary>
	private const int FRIENDLY_BATTLE_WAITING = 0;
	private const int FRIENDLY_BATTLE_JOINED = 1;
	private const int FRIENDLY_BATTLE_READY = 2;
	private const int FRIENDLY_BATTLE_IN_PROGRESS = 3;
	/// <summary>How far an AI opponent's trophies stray from the player's.</summary>
	private const int AI_TROPHY_SPREAD = 30;
	/// <summary>The names the AI opponents go by.</summary>
	private static readonly string[] AI_NAMES = { "Grimtooth", "Mossbeard", "Sir Rattlebones", "Ember Witch", "Old Knuckles", "Captain Brine", "Snagglefang", "Lady Thistle" };
	#endregion

	#region Actions
	/// <summary>
	/// Queues the player for a battle of the kind the request names (training, tutorial_id, quick_play, arena_id). A player whose match
	/// is still being played gets its token at once, which makes the client connect to it again (BattleManager's reconnect path).
	/// </summary>
	[ServerAction("match_making/request")]
	private Dictionary<string, object> match_making_request(ServerRequest request)
	{
		PlayerState player = request.Player;
		BattleMatch current = live_match(player);
		if (current != null && current.HasStarted)
			return current.to_reply();
		if (current != null)
			BattleServer.remove_match(current);

		string tutorial_id = request.get_string("tutorial_id");
		string battle_type = !string.IsNullOrEmpty(tutorial_id) ? BattleMatch.TYPE_TUTORIAL
			: PlainData.get_bool(request.Data, "training") ? BattleMatch.TYPE_TRAINING
			: BattleMatch.TYPE_RANKED;
		int arena_id = request.get_int("arena_id", -1);
		BattleMatch match = new BattleMatch
		{
			Token = new_id(),
			ServerToken = new_id(),
			BattleType = battle_type,
			IsQuickPlay = PlainData.get_bool(request.Data, "quick_play"),
			TutorialID = tutorial_id,
			ArenaID = arena_id >= 0 && Data.get_arena_info(arena_id) != null ? arena_id : player.ArenaID,
			ChestType = battle_type == BattleMatch.TYPE_RANKED ? next_ranked_chest_type(player) : null,
			Player = player_entrant(player),
			Created = request.Now
		};
		match.Opponent = ai_entrant(player, match);
		if (battle_type == BattleMatch.TYPE_RANKED)
			prepare_battle_loot(match, false);
		player.MatchToken = match.Token;
		BattleServer.add_match(match);

		// Queued: the opponent is told by match_making/poll, which the client sends next.
		return new Dictionary<string, object>
		{
			{ "battle_type", match.BattleType },
			{ "battle_mode", match.BattleMode },
			{ "queued_at", to_unix(request.Now) }
		};
	}

	/// <summary>
	/// The player's match once found: their queued match (its AI opponent is found at once), or the friendly battle of their clan that
	/// a clan mate joined (or that they joined). A creator still waiting for a clan mate hears nothing yet; a player in no match hears
	/// USER_CANCELED_MATCH (the client asks again, or ends a friendly battle's wait).
	/// </summary>
	[ServerAction("match_making/poll")]
	private Dictionary<string, object> match_making_poll(ServerRequest request)
	{
		PlayerState player = request.Player;
		BattleMatch match = live_match(player);
		if (match != null)
			return match.to_reply();

		ClanState clan = player_clan(player);
		if (clan != null)
		{
			foreach (KeyValuePair<string, Dictionary<string, object>> pair in clan.FriendlyBattles)
			{
				Dictionary<string, object> battle = pair.Value;
				string creator_tag = PlainData.get_string(PlainData.get_dictionary(battle, "creator"), "player_tag");
				string opponent_tag = PlainData.get_string(PlainData.get_dictionary(battle, "opponent"), "player_tag");
				int state = PlainData.get_int(battle, "state", FRIENDLY_BATTLE_WAITING);
				bool is_creator = creator_tag == player.PlayerTag;
				if (!is_creator && opponent_tag != player.PlayerTag)
					continue;
				if (state == FRIENDLY_BATTLE_WAITING && is_creator)
					return new Dictionary<string, object> { { "battle_type", BattleMatch.TYPE_CLAN }, { "waiting", true } };
				if (state != FRIENDLY_BATTLE_JOINED && state != FRIENDLY_BATTLE_READY)
					continue;
				PlayerState mate = find_player_by_tag(is_creator ? opponent_tag : creator_tag);
				if (mate == null)
					continue;
				match = friendly_match(player, mate, pair.Key, PlainData.get_int(battle, "arena_id", player.ArenaID), request.Now);
				battle["state"] = FRIENDLY_BATTLE_IN_PROGRESS;
				return match.to_reply();
			}
		}
		throw request.error(ErrorCodes.USER_CANCELED_MATCH, "The player is in no match");
	}

	/// <summary>Takes the player out of matchmaking: a match not yet begun is dropped (its client hears cancel_match); a battle under way is lost.</summary>
	[ServerAction("match_making/cancel")]
	private Dictionary<string, object> match_making_cancel(ServerRequest request)
	{
		PlayerState player = request.Player;
		BattleMatch match = live_match(player);
		bool cancelled = false;
		bool forfeited = false;
		if (match != null)
		{
			if (match.HasStarted && !match.IsTutorial)
			{
				match.Game.forfeit();
				forfeited = true;
			}
			else
			{
				BattleServer.remove_match(match);
				cancelled = true;
			}
		}
		if (player.MatchToken != null && (match == null || cancelled || forfeited))
			player.MatchToken = null;
		return new Dictionary<string, object>
		{
			{ "cancelled", cancelled },
			{ "forfeited", forfeited }
		};
	}

	/// <summary>The battle server of the match named by battle_token could not be reached: the match moves to another (a new server token).</summary>
	[ServerAction("match_making/request_new_server")]
	private Dictionary<string, object> match_making_request_new_server(ServerRequest request)
	{
		BattleMatch match = BattleServer.find_match(request.get_string("battle_token")) ?? live_match(request.Player);
		if (match == null || match.IsOver || match.Player.GCID != request.Player.GCID)
			throw request.error(ErrorCodes.USER_CANCELED_MATCH, "The player is in no match");
		match.ServerToken = new_id();
		return match.to_reply();
	}
	#endregion

	#region Helpers
	/// <summary>The match the player's MatchToken names, while it lives on the battle server; a stale token (a finished match, a former run) is cleared.</summary>
	public BattleMatch live_match(PlayerState player)
	{
		BattleMatch match = BattleServer.find_match(player.MatchToken);
		if (match == null || match.IsOver || match.Player.GCID != player.GCID)
		{
			player.MatchToken = null;
			return null;
		}
		return match;
	}

	/// <summary>The battle id the client connects with: the SHA-256 of the gc_id in lowercase hex (MetaGamePlayer.BattleID).</summary>
	public static string battle_id_of(string gc_id)
	{
		using (SHA256 sha = SHA256.Create())
		{
			byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(gc_id ?? string.Empty));
			StringBuilder text = new StringBuilder(hash.Length * 2);
			foreach (byte value in hash)
				text.Append(value.ToString("x2", CultureInfo.InvariantCulture));
			return text.ToString();
		}
	}

	/// <summary>A player as a side of a battle: their name, trophies and clan, their active deck at their cards' levels, their tower card.</summary>
	public BattleEntrant player_entrant(PlayerState player)
	{
		ClanState clan = player_clan(player);
		BattleEntrant entrant = new BattleEntrant
		{
			BattleID = battle_id_of(player.GCID),
			GCID = player.GCID,
			PlayerTag = player.PlayerTag,
			Name = string.IsNullOrEmpty(player.DisplayName) ? player.PlayerTag : player.DisplayName,
			Trophies = player.Trophies,
			ClanName = clan != null ? clan.Name : string.Empty,
			ClanIcon = clan != null ? clan.Icon ?? string.Empty : string.Empty,
			CoinHP = PlainData.get_int(Data.get_level(player.Level), "coin_hp", 1)
		};
		DeckState deck = player.ActiveDeck >= 0 && player.ActiveDeck < player.Decks.Count ? player.Decks[player.ActiveDeck] : player.Decks.FirstOrDefault();
		foreach (string card_id in deck != null ? deck.Cards : new List<string>())
		{
			Dictionary<string, object> definition = Data.get_card(card_id);
			if (definition == null)
				continue;
			int level = player.Cards.TryGetValue(card_id, out CardState card) ? card.Level : 1;
			if (PlainData.get_string(definition, "card_type") == BattleCard.TYPE_TOWER)
			{
				entrant.TowerCardID = card_id;
				entrant.TowerCardLevel = level;
			}
			else
			{
				entrant.Cards.Add(new KeyValuePair<string, int>(card_id, level));
			}
		}
		if (string.IsNullOrEmpty(entrant.TowerCardID))
			entrant.TowerCardID = arena_cards(player.ArenaID).FirstOrDefault(x => PlainData.get_string(Data.get_card(x), "card_type") == BattleCard.TYPE_TOWER);
		return entrant;
	}

	/// <summary>
	/// An AI opponent for the player: a name, trophies near theirs, and a deck of its own — unit and spell cards of the arenas the player
	/// reached at about their cards' level, with a tower card; a tutorial's AI plays only the cheapest units at level 1.
	/// </summary>
	public BattleEntrant ai_entrant(PlayerState player, BattleMatch match)
	{
		BattleEntrant entrant = new BattleEntrant
		{
			BattleID = "ai_" + match.Token.Substring(0, Math.Min(12, match.Token.Length)),
			Name = AI_NAMES[Random.Next(AI_NAMES.Length)],
			Trophies = Math.Max(0, player.Trophies + Random.Next(-AI_TROPHY_SPREAD, AI_TROPHY_SPREAD + 1)),
			CoinHP = PlainData.get_int(Data.get_level(player.Level), "coin_hp", 1),
			IsAI = true
		};
		if (match.BattleType != BattleMatch.TYPE_RANKED)
			entrant.Trophies = player.Trophies;

		List<string> pool = arena_cards(Math.Max(player.MaxArenaID, match.ArenaID));
		int level = player.Cards.Count == 0 ? 1 : (int)Math.Round(player.Cards.Values.Average(x => x.Level));
		List<string> playable = pool.Where(x => PlainData.get_string(Data.get_card(x), "card_type") != BattleCard.TYPE_TOWER).ToList();
		if (match.IsTutorial)
		{
			level = 1;
			playable = playable.Where(x => PlainData.get_string(Data.get_card(x), "card_type") == BattleCard.TYPE_UNIT)
				.OrderBy(x => new BattleCard(x, 1, Data.get_card(x)).ManaCost).Take(2).ToList();
		}
		int deck_size = match.Player.Cards.Count > 0 ? match.Player.Cards.Count : 5;
		foreach (string card_id in playable.OrderBy(x => Random.Next()).Take(Math.Max(1, deck_size)))
			entrant.Cards.Add(new KeyValuePair<string, int>(card_id, level));
		entrant.TowerCardID = pool.FirstOrDefault(x => PlainData.get_string(Data.get_card(x), "card_type") == BattleCard.TYPE_TOWER) ?? match.Player.TowerCardID;
		entrant.TowerCardLevel = match.IsTutorial ? 1 : match.Player.TowerCardLevel;
		return entrant;
	}

	/// <summary>A friendly battle between the player and a clan mate, its token the friendly battle's; the server's AI plays the mate's side.</summary>
	private BattleMatch friendly_match(PlayerState player, PlayerState mate, string token, int arena_id, DateTime now)
	{
		BattleEntrant opponent = player_entrant(mate);
		opponent.IsAI = true;
		BattleMatch match = new BattleMatch
		{
			Token = token,
			ServerToken = new_id(),
			BattleType = BattleMatch.TYPE_CLAN,
			ArenaID = Data.get_arena_info(arena_id) != null ? arena_id : player.ArenaID,
			Player = player_entrant(player),
			Opponent = opponent,
			Created = now
		};
		player.MatchToken = match.Token;
		BattleServer.add_match(match);
		return match;
	}
	#endregion
}
