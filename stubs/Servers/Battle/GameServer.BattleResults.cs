// Stand-in for the game server's side of a finished battle: the battle server (BattleGame) hands over how it ended, and the player's
// rewards are computed, applied to their state and kept for battles/get_battle_status — trophies won or lost (ranked battles, by the
// client's own formulas), a ranked chest (or a battle tutorial's chest, the first time it is won) into a free ranked slot, gold
// and XP, the cards and gold of the loot drops, the battle record
// and the quest chest's progress. Also the loot that a battle's first kill may drop, chosen when the match is made.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Constants
	private const int BATTLE_XP_WIN = 10;
	private const int BATTLE_XP_TIE = 5;
	private const int BATTLE_XP_LOSE = 2;
	/// <summary>The trophies below which a loss costs less (ABVariables.MATCHMAKING_LOSS_EASED_*), as the client counts them.</summary>
	private const int LOSS_EASED_TROPHY_THRESHOLD = 500;
	private const double LOSS_EASED_BASE = 40;
	private const double TROPHY_COEFFICIENT = 0.005;
	private const int FRIENDLY_BATTLE_OVER = 4;
	/// <summary>The client's tutorial key of a battle tutorial, less its number (TutorialManager's key of TutorialBattle01...).</summary>
	private const string TUTORIAL_BATTLE_KEY_PREFIX = "TutorialManager::TutorialBattle";
	#endregion

	#region Public
	/// <summary>
	/// A battle ended: the player's rewards go into their state, and the reward entry that battles/get_battle_status hands over
	/// ({ "reward": { ... }, "cardInventory": { ... } }) is kept under the battle's token. The player's match is over. Returns the
	/// trophies the player won or lost.
	/// </summary>
	public int battle_finished(BattleMatch match, BattleOutcome outcome)
	{
		lock (m_lock)
		{
			if (match.Player.GCID == null || !State.Players.TryGetValue(match.Player.GCID, out PlayerState player))
				return 0;
			DateTime now = Now;
			reset_daily_battle_counts(player, now);
			bool ranked = match.BattleType == BattleMatch.TYPE_RANKED;
			bool win = outcome.Result == BattleOutcome.RESULT_WIN;
			bool tie = outcome.Result == BattleOutcome.RESULT_TIE;

			Dictionary<string, object> reward = new Dictionary<string, object>
			{
				{ "result", outcome.Result },
				{ "battle_type", match.BattleType },
				{ "battle_mode", match.BattleMode },
				{ "opponent_name", match.Opponent.Name },
				{ "reason", outcome.Reason },
				{ "rounds", outcome.Rounds },
				{ "tower_health_local_start", outcome.TowerHealthLocalStart },
				{ "tower_health_local_end", outcome.TowerHealthLocalEnd },
				{ "tower_health_enemy_start", outcome.TowerHealthEnemyStart },
				{ "tower_health_enemy_end", outcome.TowerHealthEnemyEnd }
			};
			if (!string.IsNullOrEmpty(match.TutorialID))
				reward["tutorial_id"] = match.TutorialID;

			int trophies = 0;
			int gold = 0;
			int xp = 0;
			if (ranked)
			{
				player.DailyBattlesPlayed++;
				if (win)
				{
					player.BattlesWon++;
					player.WinStreak++;
				}
				else if (tie)
				{
					player.BattlesTied++;
				}
				else
				{
					player.BattlesLost++;
					player.WinStreak = 0;
				}
				if (outcome.TowerHealthEnemyEnd <= 0)
					player.TowersDestroyed++;

				trophies = win ? win_trophy_delta(outcome.PlayerTrophies, outcome.OpponentTrophies)
					: tie ? 0
					: -Math.Min(player.Trophies, loss_trophy_delta(outcome.PlayerTrophies, outcome.OpponentTrophies));
				player.Trophies = Math.Max(0, player.Trophies + trophies);
				player.HighestTrophies = Math.Max(player.HighestTrophies, player.Trophies);
				update_arena(player);

				int arena_soft = PlainData.get_int(arena_loot(player.ArenaID), "soft");
				gold = win ? arena_soft : tie ? arena_soft / 2 : 0;
				xp = win ? BATTLE_XP_WIN : tie ? BATTLE_XP_TIE : BATTLE_XP_LOSE;

				if (win)
				{
					ChestState chest = award_ranked_chest(player, match.Token);
					if (chest != null)
						reward["chest"] = chest_reply(player, chest);
				}
				advance_quest(player, win);
			}
			else if (win && match.IsTutorial)
			{
				ChestState chest = award_tutorial_chest(player, match);
				if (chest != null)
					reward["chest"] = chest_reply(player, chest);
			}
			reward["trophies"] = trophies;
			reward["gold"] = gold;
			reward["xp"] = xp;
			if (gold > 0)
				player.Currencies["soft"] = (player.Currencies.TryGetValue("soft", out int soft) ? soft : 0) + gold;
			if (xp > 0)
				add_battle_xp(player, xp);

			// The loot drops of the battle: their cards and gold are the player's now.
			Dictionary<string, object> inventory = new Dictionary<string, object>();
			List<object> loot = new List<object>();
			foreach (Dictionary<string, object> drop in outcome.Loot)
			{
				loot.Add(ServerJson.copy(drop));
				foreach (object entry in PlainData.get_list(drop, "cards") ?? new List<object>())
				{
					string card_id = PlainData.get_string(entry as Dictionary<string, object>, "id");
					int amount = PlainData.get_int(entry as Dictionary<string, object>, "amount");
					if (string.IsNullOrEmpty(card_id) || amount <= 0 || Data.get_card(card_id) == null)
						continue;
					card_state(player, card_id).Amount += amount;
					inventory[card_id] = card_inventory(player, card_id);
				}
				Dictionary<string, object> currencies = PlainData.get_dictionary(drop, "currencies") ?? new Dictionary<string, object>();
				foreach (string currency in currencies.Keys)
					player.Currencies[currency] = (player.Currencies.TryGetValue(currency, out int held) ? held : 0) + PlainData.get_int(currencies, currency);
			}
			if (outcome.Loot.Any(x => x.ContainsKey("cards")))
				player.DailyLootDropped++;
			reward["loot"] = loot;

			if (match.BattleType == BattleMatch.TYPE_CLAN)
				finish_friendly_battle(player, match.Token, outcome.Result);

			record_battle(player, match, outcome, trophies, now);
			player.PendingBattleRewards[match.Token] = new Dictionary<string, object>
			{
				{ "reward", reward },
				{ "cardInventory", inventory }
			};
			if (player.MatchToken == match.Token)
				player.MatchToken = null;
			save_state();
			return trophies;
		}
	}

	/// <summary>A battle moved on: the saved state takes the battle server's matches as they stand (the real battle server plays on while the device restarts).</summary>
	public void battle_changed()
	{
		lock (m_lock)
			save_state();
	}

	/// <summary>
	/// Chooses the loot that the player's first kill in the match drops: a card of their arenas (as many copies as their arena's loot
	/// gives of its rarity) and the arena's loot gold — while the day's loot drops are under the arena's limit, or always when forced.
	/// </summary>
	public void prepare_battle_loot(BattleMatch match, bool forced)
	{
		lock (m_lock)
		{
			if (match.Player.GCID == null || !State.Players.TryGetValue(match.Player.GCID, out PlayerState player))
				return;
			reset_daily_battle_counts(player, Now);
			Dictionary<string, object> loot = arena_loot(player.ArenaID);
			if (!forced && player.DailyLootDropped >= PlainData.get_int(loot, "daily_limit"))
				return;
			List<KeyValuePair<string, int>> candidates = new List<KeyValuePair<string, int>>();
			foreach (string card_id in arena_cards(player.ArenaID))
			{
				Dictionary<string, object> definition = Data.get_card(card_id);
				int amount = PlainData.get_int(loot, PlainData.get_string(definition, "rarity", "common"));
				if (amount > 0 && PlainData.get_string(definition, "card_type") != BattleCard.TYPE_TOWER)
					candidates.Add(new KeyValuePair<string, int>(card_id, amount));
			}
			if (candidates.Count == 0)
				return;
			KeyValuePair<string, int> pick = candidates[Random.Next(candidates.Count)];
			match.LootCard = new Dictionary<string, object> { { "id", pick.Key }, { "amount", pick.Value } };
			match.LootSoft = PlainData.get_int(loot, "soft");
		}
	}

	/// <summary>The trophies a win gives (BattleManager.calculate_win_trophy_delta).</summary>
	public static int win_trophy_delta(int trophies, int opponent_trophies)
	{
		double difference = trophies - opponent_trophies;
		return (int)Math.Round(60 / (1 + Math.Exp(TROPHY_COEFFICIENT * difference)), MidpointRounding.AwayFromZero);
	}

	/// <summary>
	/// The winner's trophy count for battle_over, from which the client works out the trophy change (Battle.TrophyDelta, by the formulas
	/// above): the winner's own count, raised until the formula gives the change the player was given (none outside ranked battles, a
	/// loss no greater than the trophies held).
	/// </summary>
	public static int shown_winner_trophies(int winner_trophies, int loser_trophies, bool player_won, int trophies)
	{
		while ((player_won ? win_trophy_delta(winner_trophies, loser_trophies) : loss_trophy_delta(loser_trophies, winner_trophies)) > Math.Abs(trophies))
			winner_trophies++;
		return winner_trophies;
	}

	/// <summary>The trophies a loss costs (BattleManager.calculate_loss_trophy_delta with the game's AB defaults).</summary>
	public static int loss_trophy_delta(int trophies, int opponent_trophies)
	{
		double difference = trophies - opponent_trophies;
		double factor = 1 + Math.Exp(TROPHY_COEFFICIENT * difference);
		if (trophies < LOSS_EASED_TROPHY_THRESHOLD)
			return (int)Math.Round(LOSS_EASED_BASE - LOSS_EASED_BASE / factor, MidpointRounding.AwayFromZero);
		return (int)Math.Round(60 - 60 / factor, MidpointRounding.AwayFromZero);
	}
	#endregion

	#region Helpers
	/// <summary>The loot table of an arena ({ "daily_limit", rarity: copies, "soft", "gems" }), the first arena's where it has none.</summary>
	private Dictionary<string, object> arena_loot(int arena_id)
	{
		List<Dictionary<string, object>> arenas = Data.get_arenas();
		Dictionary<string, object> arena = arenas.FirstOrDefault(x => PlainData.get_int(PlainData.get_dictionary(x, "info"), "arena_id", -1) == arena_id) ?? arenas.FirstOrDefault();
		return PlainData.get_dictionary(arena, "loot") ?? new Dictionary<string, object>();
	}

	/// <summary>The player's arena after their trophies changed: the ladder arena whose trophy range holds them (the highest one past its end).</summary>
	private void update_arena(PlayerState player)
	{
		int arena_id = -1;
		foreach (Dictionary<string, object> arena in Data.get_arenas())
		{
			Dictionary<string, object> info = PlainData.get_dictionary(arena, "info");
			int start = PlainData.get_int(info, "trophies_start", -1);
			if (start >= 0 && player.Trophies >= start)
				arena_id = Math.Max(arena_id, PlainData.get_int(info, "arena_id", -1));
		}
		if (arena_id < 0)
			return;
		player.ArenaID = arena_id;
		player.MaxArenaID = Math.Max(player.MaxArenaID, arena_id);
	}

	/// <summary>A ranked chest of the cycle's next type into the first free ranked slot, locked until its timer starts; null when all are taken.</summary>
	private ChestState award_ranked_chest(PlayerState player, string battle_token)
	{
		int slot = player.RankedChests.FindIndex(x => x == null);
		string type = next_ranked_chest_type(player);
		if (slot < 0 || type == null)
			return null;
		ChestState chest = new ChestState
		{
			ChestID = new_id(),
			Category = CHEST_CATEGORY_RANKED,
			Type = type,
			Arena = player.ArenaID,
			Index = slot_name(slot),
			OpensAt = -1,
			BattleToken = battle_token
		};
		player.RankedChests[slot] = chest;
		player.RankedChestsWon++;
		return chest;
	}

	/// <summary>
	/// The chest of a battle tutorial won for the first time (Chest1 for the first tutorial script, and so on) into the first free
	/// ranked slot; null for a tutorial the player completed before, or when the slots are taken.
	/// </summary>
	private ChestState award_tutorial_chest(PlayerState player, BattleMatch match)
	{
		int index = (PlainData.get_list(Data.Tutorials, "tutorial_scripts") ?? new List<object>()).IndexOf(match.TutorialID);
		int slot = player.RankedChests.FindIndex(x => x == null);
		if (index < 0 || slot < 0 || (player.Ftue.TryGetValue(TUTORIAL_BATTLE_KEY_PREFIX + (index + 1).ToString("00"), out bool completed) && completed))
			return null;
		ChestState chest = new ChestState
		{
			ChestID = new_id(),
			Category = CHEST_CATEGORY_RANKED,
			Type = "Chest" + (index + 1),
			Arena = player.ArenaID,
			Index = slot_name(slot),
			OpensAt = -1,
			BattleToken = match.Token
		};
		player.RankedChests[slot] = chest;
		return chest;
	}

	/// <summary>The quest chest's objectives count the ranked battle (won battles for "BattlesWon").</summary>
	private static void advance_quest(PlayerState player, bool win)
	{
		if (player.QuestChest == null)
			return;
		foreach (QuestObjectiveState objective in player.QuestChest.Objectives)
		{
			objective.MatchesPlayed++;
			if (win && objective.Type == "BattlesWon")
				objective.Current = Math.Min(objective.Target, objective.Current + 1);
		}
	}

	/// <summary>
	/// XP for a battle: it adds to the level's XP and to all XP ever gathered; a level it reaches waits as PendingLevel for the player to
	/// see and complete it (profile/level_up), as leveling's level_up_data tells.
	/// </summary>
	private void add_battle_xp(PlayerState player, int xp)
	{
		player.XP += xp;
		player.TotalXP += xp;
		int level = player.Level;
		int level_xp = player.XP;
		int levels = (PlainData.get_list(Data.Levels, "levels") ?? new List<object>()).Count;
		while (level < levels)
		{
			int needed = PlainData.get_int(Data.get_level(level), "xp");
			if (needed <= 0 || level_xp < needed)
				break;
			level_xp -= needed;
			level++;
		}
		if (level > player.Level)
			player.PendingLevel = Math.Max(player.PendingLevel, level);
	}

	/// <summary>The clan's friendly battle of that token is over.</summary>
	private void finish_friendly_battle(PlayerState player, string token, string result)
	{
		ClanState clan = player_clan(player);
		if (clan == null || !clan.FriendlyBattles.TryGetValue(token, out Dictionary<string, object> battle))
			return;
		battle["state"] = FRIENDLY_BATTLE_OVER;
		battle["result"] = result;
		battle["winner_tag"] = result == BattleOutcome.RESULT_WIN ? player.PlayerTag : result == BattleOutcome.RESULT_LOSE
			? PlainData.get_string(PlainData.get_dictionary(battle, PlainData.get_string(PlainData.get_dictionary(battle, "creator"), "player_tag") == player.PlayerTag ? "opponent" : "creator"), "player_tag")
			: null;
	}
	#endregion
}
