// Stand-in for the game server's chest actions: the chest definitions of each arena (chest/get_chests_info) and the player's chest slots
// (chest/get_all_chests): the free chests, the ranked chests won in battles and the quest chest; a ranked chest's timer (chest/start_chest_timer)
// or its unlock for gems (chest/unlock_chest), and the opening of a chest (chest/award_items) with contents drawn from its definition.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class GameServer
{
	#region Constants
	private const string CHEST_CATEGORY_FREE = "free";
	private const string CHEST_CATEGORY_QUEST = "quest";
	private const string CHEST_CATEGORY_RANKED = "ranked";
	private const string SLOT_PREFIX = "slot";
	#endregion

	#region Actions
	[ServerAction("chest/get_chests_info")]
	private Dictionary<string, object> chest_get_chests_info(ServerRequest request)
	{
		return new Dictionary<string, object>
		{
			{ "chests", ServerJson.copy(PlainData.get_list(Data.Chests, "definitions")) },
			{ "chest_timer_videos_active", PlainData.get_bool(Data.Chests, "chest_timer_videos_active") },
			{ "chest_time_reduction_amount", PlainData.get_int(Data.Chests, "chest_time_reduction_amount") },
			{ "last_update", to_unix(request.Now) }
		};
	}

	[ServerAction("chest/get_all_chests")]
	private Dictionary<string, object> chest_get_all_chests(ServerRequest request)
	{
		PlayerState player = request.Player;
		refresh_quest_chest(player, request.Now);
		return new Dictionary<string, object>
		{
			{ "chests", chest_slots(player) },
			{ "last_update", to_unix(request.Now) },
			{ "current_server_time", to_unix(request.Now) }
		};
	}

	/// <summary>Starts a locked ranked chest's timer, unless another ranked chest is unlocking (NOT_ALLOWED).</summary>
	[ServerAction("chest/start_chest_timer")]
	private Dictionary<string, object> chest_start_chest_timer(ServerRequest request)
	{
		PlayerState player = request.Player;
		ChestState chest = find_chest(request, CHEST_CATEGORY_RANKED);
		double now = to_unix(request.Now);
		if (chest.OpensAt >= 0 || player.RankedChests.Exists(x => x != null && x.OpensAt > now))
			throw request.error(ErrorCodes.NOT_ALLOWED, "The chest's timer cannot start now");
		chest.OpensAt = now + PlainData.get_int(chest_definition(chest), "timer");
		return new Dictionary<string, object> { { "chest", chest_reply(player, chest) } };
	}

	/// <summary>Opens a ranked chest's lock at once for gems: one for each started unlock_cost_time_interval of its time left (NOT_ALLOWED short of gems).</summary>
	[ServerAction("chest/unlock_chest")]
	private Dictionary<string, object> chest_unlock_chest(ServerRequest request)
	{
		PlayerState player = request.Player;
		ChestState chest = find_chest(request, CHEST_CATEGORY_RANKED);
		double now = to_unix(request.Now);
		double seconds_left = chest.OpensAt < 0 ? PlainData.get_int(chest_definition(chest), "timer") : Math.Max(0, chest.OpensAt - now);
		int cost = (int)Math.Ceiling(Math.Pow(seconds_left / PlainData.get_double(Data.Chests, "unlock_cost_time_interval", 1), 1 / PlainData.get_double(Data.Chests, "unlock_cost_exponent", 1)));
		player.Currencies.TryGetValue("gems", out int gems);
		if (gems < cost)
			throw request.error(ErrorCodes.NOT_ALLOWED, "Not enough gems to unlock the chest");
		player.Currencies["gems"] = gems - cost;
		chest.OpensAt = now;
		return new Dictionary<string, object> { { "chest", chest_reply(player, chest) }, { "currencies", currencies(player) } };
	}

	/// <summary>
	/// Opens a chest whose time has come (a quest chest once its objectives are done; NOT_ALLOWED before): gold, gems and cards of the chest's
	/// arena drawn within its definition's bounds. A free slot gets a new free chest on its timer; a quest chest comes again after the interval.
	/// </summary>
	[ServerAction("chest/award_items")]
	private Dictionary<string, object> chest_award_items(ServerRequest request)
	{
		PlayerState player = request.Player;
		ChestState chest = find_chest(request, request.require_string("category"));
		double now = to_unix(request.Now);
		if (chest.OpensAt < 0 || chest.OpensAt > now || chest.Objectives.Exists(x => x.Current < x.Target))
			throw request.error(ErrorCodes.NOT_ALLOWED, "The chest is locked");

		Dictionary<string, object> items = award_chest_items(player, chest_definition(chest), chest.Arena, out Dictionary<string, object> inventory);
		if (chest.Category == CHEST_CATEGORY_FREE)
		{
			chest.ChestID = new_id();
			chest.Arena = player.ArenaID;
			chest.OpensAt = now + PlainData.get_int(chest_definition(chest), "timer");
		}
		else if (chest.Category == CHEST_CATEGORY_RANKED)
		{
			player.RankedChests[player.RankedChests.IndexOf(chest)] = null;
		}
		else
		{
			player.QuestChest = null;
			player.QuestChestNextTime = now + PlainData.get_int(PlainData.get_dictionary(Data.Chests, "quest"), "interval");
		}
		return new Dictionary<string, object>
		{
			{ "currencies", currencies(player) },
			{ "card_inventory", inventory },
			{ "items", items }
		};
	}
	#endregion

	#region Helpers
	/// <summary>
	/// Gives the player a chest's contents: gold and gems between the definition's bounds, and its total_cards cards of the arenas up to that
	/// one, as many rare, epic and legendary ones as drawn between their bounds, the rest common. Returns them as ChestRewardData reads them.
	/// </summary>
	public Dictionary<string, object> award_chest_items(PlayerState player, Dictionary<string, object> definition, int arena, out Dictionary<string, object> inventory)
	{
		int soft = Random.Next(PlainData.get_int(definition, "soft_min"), PlainData.get_int(definition, "soft_max") + 1);
		int gems = Random.Next(PlainData.get_int(definition, "premium_min"), PlainData.get_int(definition, "premium_max") + 1);
		player.Currencies["soft"] = player.Currencies.GetValueOrDefault("soft") + soft;
		player.Currencies["gems"] = player.Currencies.GetValueOrDefault("gems") + gems;

		List<string> pool = arena_cards(arena);
		Dictionary<string, int> drawn = new Dictionary<string, int>();
		int left = PlainData.get_int(definition, "total_cards");
		foreach (string rarity in new[] { "legendary", "epic", "rare", "common" })
		{
			int count = rarity == "common" ? left : Math.Min(left, Random.Next(PlainData.get_int(definition, rarity + "_min_total"), PlainData.get_int(definition, rarity + "_max_total") + 1));
			List<string> cards = pool.FindAll(x => PlainData.get_string(Data.get_card(x), "rarity") == rarity);
			for (int i = 0; i < count && cards.Count > 0; ++i, --left)
			{
				string card_id = cards[Random.Next(cards.Count)];
				drawn[card_id] = drawn.GetValueOrDefault(card_id) + 1;
			}
		}

		List<object> card_items = new List<object>();
		inventory = new Dictionary<string, object>();
		foreach (KeyValuePair<string, int> card in drawn)
		{
			CardState state = card_state(player, card.Key);
			card_items.Add(new Dictionary<string, object> { { "id", card.Key }, { "amount", card.Value }, { "amount_before", state.Amount } });
			state.Amount += card.Value;
			inventory[card.Key] = card_inventory(player, card.Key);
		}
		return new Dictionary<string, object>
		{
			{ "currencies", new Dictionary<string, object> { { "soft", soft }, { "gems", gems } } },
			{ "cards", card_items }
		};
	}

	/// <summary>The player's chest of that category that the request's chest_id names (INVALID_DATA for none).</summary>
	private ChestState find_chest(ServerRequest request, string category)
	{
		PlayerState player = request.Player;
		string chest_id = request.require_string("chest_id");
		IEnumerable<ChestState> chests = category == CHEST_CATEGORY_FREE ? player.FreeChests
			: category == CHEST_CATEGORY_RANKED ? player.RankedChests : new List<ChestState> { player.QuestChest };
		ChestState chest = chests.FirstOrDefault(x => x != null && x.ChestID == chest_id);
		if (chest == null)
			throw request.error(ErrorCodes.INVALID_DATA, "No " + category + " chest " + chest_id);
		return chest;
	}

	/// <summary>The definition of a chest's type in its arena (the last arena's for arenas past the definitions).</summary>
	private Dictionary<string, object> chest_definition(ChestState chest)
	{
		List<object> definitions = PlainData.get_list(Data.Chests, "definitions");
		return PlainData.get_dictionary(definitions[Math.Min(chest.Arena, definitions.Count - 1)] as Dictionary<string, object>, chest.Type);
	}

	/// <summary>The player's chests as ChestManager reads them: { "free": { slot: chest }, "ranked": { slot: chest or null }, "quest": [ chest ] }.</summary>
	public Dictionary<string, object> chest_slots(PlayerState player)
	{
		Dictionary<string, object> free = new Dictionary<string, object>();
		foreach (ChestState chest in player.FreeChests)
			free[chest.Index] = chest_reply(player, chest);

		Dictionary<string, object> ranked = new Dictionary<string, object>();
		for (int slot = 0; slot < player.RankedChests.Count; ++slot)
			ranked[slot_name(slot)] = player.RankedChests[slot] != null ? chest_reply(player, player.RankedChests[slot]) : null;

		List<object> quest = new List<object>();
		if (player.QuestChest != null)
			quest.Add(chest_reply(player, player.QuestChest));

		return new Dictionary<string, object>
		{
			{ CHEST_CATEGORY_FREE, free },
			{ CHEST_CATEGORY_RANKED, ranked },
			{ CHEST_CATEGORY_QUEST, quest },
			{ "quest_chest_next_timer_end", player.QuestChest != null ? player.QuestChest.OpensAt : player.QuestChestNextTime }
		};
	}

	/// <summary>One chest as ChestBase and its subclasses read it.</summary>
	public Dictionary<string, object> chest_reply(PlayerState player, ChestState chest)
	{
		Dictionary<string, object> reply = new Dictionary<string, object>
		{
			{ "category", chest.Category },
			{ "type", chest.Type },
			{ "chest_id", chest.ChestID },
			{ "opens_at", chest.OpensAt },
			{ "display_at", chest.OpensAt },
			{ "arena", chest.Arena }
		};
		if (chest.Category == CHEST_CATEGORY_QUEST)
		{
			reply["index"] = 0;
			List<object> objectives = new List<object>();
			foreach (QuestObjectiveState objective in chest.Objectives)
			{
				objectives.Add(new Dictionary<string, object>
				{
					{ "name", objective.Name },
					{ "type", objective.Type },
					{ "target", objective.Target },
					{ "current", Math.Min(objective.Current, objective.Target) },
					{ "finished", objective.Current >= objective.Target },
					{ "matches_played", objective.MatchesPlayed }
				});
			}
			reply["objectives"] = objectives;
			return reply;
		}

		reply["index"] = chest.Index;
		if (chest.Category == CHEST_CATEGORY_RANKED)
		{
			reply["battle_token"] = chest.BattleToken;
			// A chest whose timer has not started may still be upgraded by a video.
			reply["can_upgrade"] = chest.OpensAt < 0 && videos_left(player, "chest_upgrade") > 0;
		}
		return reply;
	}

	/// <summary>The chest type that the player's next ranked win gives, from the ranked chest cycle.</summary>
	public string next_ranked_chest_type(PlayerState player)
	{
		List<object> cycle = PlainData.get_list(Data.Chests, "ranked_cycle");
		return cycle == null || cycle.Count == 0 ? null : cycle[player.RankedChestsWon % cycle.Count] as string;
	}

	/// <summary>A new player's chest slots: each free slot holds a free chest that opens now, the ranked slots are empty, and a quest chest waits.</summary>
	private void setup_chest_slots(PlayerState player, DateTime now)
	{
		int free_slots = PlainData.get_int(Data.Chests, "free_chest_slots");
		for (int slot = 0; slot < free_slots; ++slot)
		{
			player.FreeChests.Add(new ChestState
			{
				ChestID = new_id(),
				Category = CHEST_CATEGORY_FREE,
				Type = CHEST_CATEGORY_FREE,
				Arena = player.ArenaID,
				Index = slot_name(slot),
				OpensAt = to_unix(now)
			});
		}

		int ranked_slots = PlainData.get_int(Data.Chests, "ranked_chest_slots");
		for (int slot = 0; slot < ranked_slots; ++slot)
			player.RankedChests.Add(null);

		player.QuestChestNextTime = to_unix(now);
		refresh_quest_chest(player, now);
	}

	/// <summary>Gives the player a new quest chest once the time for the next one has come.</summary>
	private void refresh_quest_chest(PlayerState player, DateTime now)
	{
		if (player.QuestChest != null || to_unix(now) < player.QuestChestNextTime)
			return;

		Dictionary<string, object> quest = PlainData.get_dictionary(Data.Chests, "quest");
		ChestState chest = new ChestState
		{
			ChestID = new_id(),
			Category = CHEST_CATEGORY_QUEST,
			Type = CHEST_CATEGORY_QUEST,
			Arena = player.ArenaID,
			OpensAt = to_unix(now)
		};
		foreach (object objective in PlainData.get_list(quest, "objectives") ?? new List<object>())
		{
			Dictionary<string, object> entry = objective as Dictionary<string, object>;
			chest.Objectives.Add(new QuestObjectiveState
			{
				Name = PlainData.get_string(entry, "name", string.Empty),
				Type = PlainData.get_string(entry, "type", string.Empty),
				Target = PlainData.get_int(entry, "target", 1)
			});
		}
		player.QuestChest = chest;
	}

	private static string slot_name(int slot)
	{
		return SLOT_PREFIX + slot.ToString(CultureInfo.InvariantCulture);
	}
	#endregion
}
