// Stand-in for the game server's chest actions: the chest definitions of each arena (chest/get_chests_info) and the player's chest slots
// (chest/get_all_chests): the free chests, the ranked chests won in battles and the quest chest.
using System;
using System.Collections.Generic;
using System.Globalization;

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
	#endregion

	#region Helpers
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
