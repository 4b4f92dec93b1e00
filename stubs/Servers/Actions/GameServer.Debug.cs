// Stand-in for the game server's debug actions (debug/..., the Debug* actions of the route table), which the development build's debug menu and
// its managers' debug_* methods send: awards of currencies, XP and trophies and the level's reset; chest timers, counts, quests, awards and
// openings; clan timers, join refusals and dummy members; the shop's refresh, card weights, pack cooldowns and expiry; the external offers'
// resets, rerolls and times; the loot drops; the cards; the battle stats and the player's battles; the session's expiry; the AB variables.
// Each answers from the player's state and the request, with what the sender's result handler reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class GameServer
{
	#region Constants
	/// <summary>The rewards of ExternalOfferRewardType (by number) that a video gives, as video offers name them: category and type.</summary>
	private static readonly Dictionary<int, string[]> VIDEO_REWARDS = new Dictionary<int, string[]>
	{
		{ 1, new[] { "chest", "silver" } },
		{ 2, new[] { "chest", "wooden" } },
		{ 3, new[] { "currency", "soft" } },
		{ 4, new[] { "currency", "premium" } },
		{ 5, new[] { "card", "common" } },
		{ 6, new[] { "card", "rare" } },
		{ 7, new[] { "card", "epic" } }
	};
	/// <summary>How far a welcome back video's item name (ExternalOfferItemType) lies past the shop video's of the same reward.</summary>
	private const int WELCOME_BACK_VIDEO_ITEM_OFFSET = 8;
	/// <summary>The external offers' item names (ExternalOfferItemType) of the shop's videos and of the chest upgrade video.</summary>
	private static readonly int[] SHOP_VIDEO_ITEMS = { 1, 2, 3, 4, 6 };
	private const int CHEST_UPGRADE_VIDEO_ITEM = 5;
	private const int OFFER_TYPE_OFFER_WALL = 1;
	#endregion

	#region Resources
	/// <summary>Adds "amount" (a negative one takes, down to 0) of the currency "type" ("soft", "gems").</summary>
	[ServerAction("debug/currency/award_currency")]
	private Dictionary<string, object> debug_award_currency(ServerRequest request)
	{
		PlayerState player = request.Player;
		string type = request.require_string("type");
		if (!player.Currencies.ContainsKey(type))
			throw request.error(ErrorCodes.INVALID_DATA, "No currency " + type);
		player.Currencies[type] = Math.Max(0, player.Currencies[type] + request.require_int("amount"));
		return new Dictionary<string, object> { { "currencies", currencies(player) } };
	}

	/// <summary>Adds "amount" XP, as a battle's XP does (a level reached waits to be completed); a negative amount takes XP of the level.</summary>
	[ServerAction("debug/experience/award_experience")]
	private Dictionary<string, object> debug_award_experience(ServerRequest request)
	{
		PlayerState player = request.Player;
		int amount = request.require_int("amount");
		if (amount >= 0)
		{
			add_battle_xp(player, amount);
		}
		else
		{
			int taken = Math.Min(player.XP, -amount);
			player.XP -= taken;
			player.TotalXP -= taken;
		}
		return new Dictionary<string, object> { { "leveling", leveling(player) } };
	}

	/// <summary>The player's trophies become "trophies" (not below 0), their arena with them.</summary>
	[ServerAction("debug/trophies/award_trophies")]
	private Dictionary<string, object> debug_award_trophies(ServerRequest request)
	{
		PlayerState player = request.Player;
		player.Trophies = Math.Max(0, request.require_int("trophies"));
		player.HighestTrophies = Math.Max(player.HighestTrophies, player.Trophies);
		update_arena(player);
		return new Dictionary<string, object> { { "ranking", ranking(player) } };
	}

	/// <summary>The player is back at the first level with no XP.</summary>
	[ServerAction("debug/player_data/reset_level")]
	private Dictionary<string, object> debug_reset_level(ServerRequest request)
	{
		PlayerState player = request.Player;
		player.Level = 1;
		player.XP = 0;
		player.TotalXP = 0;
		player.PendingLevel = 0;
		return new Dictionary<string, object> { { "leveling", leveling(player) } };
	}
	#endregion

	#region Chests and quests
	/// <summary>
	/// The chest that "chest_id" names (in "category") opens in "timer" seconds; without a chest_id, "category" names a chest type and each of
	/// the player's chests of that type whose timer runs opens in "timer" seconds.
	/// </summary>
	[ServerAction("debug/chest/set_timer")]
	private Dictionary<string, object> debug_chest_set_timer(ServerRequest request)
	{
		PlayerState player = request.Player;
		double opens_at = to_unix(request.Now) + Math.Max(0, PlainData.get_double(request.Data, "timer"));
		if (string.IsNullOrEmpty(request.get_string("chest_id")))
		{
			string type = request.require_string("category");
			foreach (ChestState each in player.FreeChests.Concat(player.RankedChests).Append(player.QuestChest).Where(x => x != null && x.Type == type && x.OpensAt >= 0))
				each.OpensAt = opens_at;
			return new Dictionary<string, object> { { "chests", chest_slots(player) } };
		}
		ChestState chest = find_chest(request, request.require_string("category"));
		chest.OpensAt = opens_at;
		return new Dictionary<string, object> { { "chest", chest_reply(player, chest) } };
	}

	/// <summary>The count of ranked chests won, which picks the next one of the cycle: set to "chests_won" where given.</summary>
	[ServerAction("debug/chest/set_win_count")]
	private Dictionary<string, object> debug_chest_set_win_count(ServerRequest request)
	{
		PlayerState player = request.Player;
		if (request.Data.ContainsKey("chests_won"))
			player.RankedChestsWon = Math.Max(0, request.require_int("chests_won"));
		return new Dictionary<string, object> { { "chest_won", player.RankedChestsWon } };
	}

	/// <summary>The matches played towards the player's quest; with "reset_count" they count from 0 again.</summary>
	[ServerAction("debug/chest/reset_quest_count")]
	private Dictionary<string, object> debug_chest_reset_quest_count(ServerRequest request)
	{
		List<QuestObjectiveState> objectives = request.Player.QuestChest != null ? request.Player.QuestChest.Objectives : new List<QuestObjectiveState>();
		if (PlainData.get_bool(request.Data, "reset_count"))
			objectives.ForEach(x => x.MatchesPlayed = 0);
		return new Dictionary<string, object> { { "quest_count", objectives.Select(x => x.MatchesPlayed).DefaultIfEmpty(0).Max() } };
	}

	/// <summary>The quest chest ("chest_id") gets objectives of "objective_type", their progress starting again.</summary>
	[ServerAction("debug/chest/set_quest_type")]
	private Dictionary<string, object> debug_chest_set_quest_type(ServerRequest request)
	{
		ChestState chest = find_chest(request, CHEST_CATEGORY_QUEST);
		string type = request.require_string("objective_type");
		foreach (QuestObjectiveState objective in chest.Objectives)
		{
			objective.Type = type;
			objective.Current = 0;
		}
		return new Dictionary<string, object> { { "chest", chest_reply(request.Player, chest) } };
	}

	/// <summary>The quest's objectives advance by "progress", or are complete without it.</summary>
	[ServerAction("debug/quests/complete")]
	private Dictionary<string, object> debug_quests_complete(ServerRequest request)
	{
		PlayerState player = request.Player;
		refresh_quest_chest(player, request.Now);
		if (player.QuestChest == null)
			throw request.error(ErrorCodes.NOT_ALLOWED, "The player has no quest");
		foreach (QuestObjectiveState objective in player.QuestChest.Objectives)
			objective.Current = request.Data.ContainsKey("progress") ? Math.Min(objective.Target, objective.Current + request.require_int("progress")) : objective.Target;
		return new Dictionary<string, object> { { "quest", chest_reply(player, player.QuestChest) } };
	}

	/// <summary>Opens every ranked chest at once: their contents are the player's and their slots empty.</summary>
	[ServerAction("debug/chest/open_all_chests")]
	private Dictionary<string, object> debug_chest_open_all_chests(ServerRequest request)
	{
		PlayerState player = request.Player;
		Dictionary<string, object> card_inventory = new Dictionary<string, object>();
		for (int slot = 0; slot < player.RankedChests.Count; ++slot)
		{
			ChestState chest = player.RankedChests[slot];
			if (chest == null)
				continue;
			award_chest_items(player, chest_definition(chest), chest.Arena, out Dictionary<string, object> inventory);
			foreach (KeyValuePair<string, object> card in inventory)
				card_inventory[card.Key] = card.Value;
			player.RankedChests[slot] = null;
		}
		return new Dictionary<string, object>
		{
			{ "chests", chest_slots(player) },
			{ "currencies", currencies(player) },
			{ "card_inventory", card_inventory }
		};
	}

	/// <summary>A ranked chest of "type" into the first free ranked slot, locked until its timer starts, for the battle "battle_token".</summary>
	[ServerAction("debug/chest/award_chest")]
	private Dictionary<string, object> debug_chest_award_chest(ServerRequest request)
	{
		PlayerState player = request.Player;
		ChestState chest = new ChestState
		{
			ChestID = new_id(),
			Category = CHEST_CATEGORY_RANKED,
			Type = request.require_string("type"),
			Arena = player.ArenaID,
			BattleToken = request.get_string("battle_token")
		};
		int slot = player.RankedChests.FindIndex(x => x == null);
		if (chest_definition(chest) == null)
			throw request.error(ErrorCodes.INVALID_DATA, "No chest type " + chest.Type);
		if (slot < 0)
			throw request.error(ErrorCodes.NOT_ALLOWED, "The ranked chest slots are full");
		chest.Index = slot_name(slot);
		player.RankedChests[slot] = chest;
		return new Dictionary<string, object> { { "chest", chest_reply(player, chest) } };
	}
	#endregion

	#region Clans
	/// <summary>The player may ask the clan for cards at once; with "timestamp", as if their last request was made then.</summary>
	[ServerAction("debug/clans/clear_card_request_timer")]
	private Dictionary<string, object> debug_clans_clear_card_request_timer(ServerRequest request)
	{
		PlayerState player = request.Player;
		string timestamp = request.get_string("timestamp");
		player.CardRequestAgain = string.IsNullOrEmpty(timestamp) ? request.Now
			: DateTime.Parse(timestamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).AddSeconds(PlainData.get_int(Data.Clans, "card_request_cooldown"));
		return new Dictionary<string, object> { { "request_again", player.CardRequestAgain } };
	}

	/// <summary>The player may kick a member again at once.</summary>
	[ServerAction("debug/clans/clear_kick_player_timer")]
	private Dictionary<string, object> debug_clans_clear_kick_player_timer(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		request.Player.KickAgain = request.Now;
		return new Dictionary<string, object> { { "clan", clan_data(clan, request.Player) } };
	}

	/// <summary>The clan's leaders may send their message again at once.</summary>
	[ServerAction("debug/clans/clear_leader_message_timer")]
	private Dictionary<string, object> debug_clans_clear_leader_message_timer(ServerRequest request)
	{
		ClanState clan = require_clan(request);
		clan.MessageAvailable = request.Now;
		return new Dictionary<string, object> { { "clan", clan_data(clan, request.Player) } };
	}

	/// <summary>The clans that turned the player's request to join away forget it, so that the player may ask again at once.</summary>
	[ServerAction("debug/clans/clear_player_ban_list")]
	private Dictionary<string, object> debug_clans_clear_player_ban_list(ServerRequest request)
	{
		int cleared = 0;
		foreach (ClanState clan in State.Clans.Values)
		{
			cleared += clan.Messages.RemoveAll(x => PlainData.get_string(x, "main_type") == CHAT_JOIN_REQUEST
				&& PlainData.get_string(x, "p1_player_tag") == request.Player.PlayerTag && PlainData.get_string(x, "status") == JOIN_REJECTED);
		}
		return new Dictionary<string, object> { { "cleared", cleared } };
	}

	/// <summary>"clan_members" new clan mates of the server's own join the clan "clan_tag" (while it has room), up to the level and trophies given.</summary>
	[ServerAction("debug/clans/dummy_members")]
	private Dictionary<string, object> debug_clans_dummy_members(ServerRequest request)
	{
		ClanState clan = find_clan(request);
		int room = PlainData.get_int(Data.Clans, "max_member_count") - clan.Members.Count;
		for (int i = 0; i < Math.Min(room, request.require_int("clan_members")); ++i)
		{
			PlayerState mate = make_clan_mate(new Dictionary<string, object>
			{
				{ "name", "Dummy " + (State.Players.Count + 1) },
				{ "level", Random.Next(1, Math.Max(1, request.get_int("player_level_max", 1)) + 1) },
				{ "trophies", Random.Next(0, Math.Max(0, request.get_int("player_trophy_max")) + 1) }
			}, request.Now);
			add_clan_member(clan, mate, ROLE_MEMBER, request.Now);
		}
		return new Dictionary<string, object> { { "clan", clan_data(clan, request.Player) } };
	}
	#endregion

	#region Shop
	/// <summary>The day's shop starts afresh: its cards are restocked and shown unflipped.</summary>
	[ServerAction("debug/shop/force_refresh")]
	[ServerAction("debug/shop/force_random_offer_refresh")]
	private Dictionary<string, object> debug_shop_force_refresh(ServerRequest request)
	{
		request.Player.ShopCardsBought.Clear();
		request.Player.ShopCardsFlippedDay = string.Empty;
		return new Dictionary<string, object> { { "shop_info", shop(request.Player, request.Now) } };
	}

	/// <summary>The weights by which the day's cards are drawn (each card of the player's arenas alike) and what each card's draw read: rarity and copies held.</summary>
	[ServerAction("debug/shop/card_weights")]
	private Dictionary<string, object> debug_shop_card_weights(ServerRequest request)
	{
		List<string> pool = arena_cards(request.Player.MaxArenaID);
		Dictionary<string, object> weights = new Dictionary<string, object>();
		Dictionary<string, object> cards = new Dictionary<string, object>();
		foreach (string card_id in pool)
		{
			weights[card_id] = new Dictionary<string, object> { { "weight", 1.0 / pool.Count } };
			cards[card_id] = new Dictionary<string, object>
			{
				{ "rarity", PlainData.get_string(Data.get_card(card_id), "rarity") },
				{ "amount", request.Player.Cards.TryGetValue(card_id, out CardState card) ? card.Amount : 0 }
			};
		}
		return new Dictionary<string, object> { { "weights", weights }, { "formula_values", new Dictionary<string, object> { { "cards", cards } } } };
	}

	/// <summary>
	/// The cooldown ends of the shop's packs by offer type ("preset", "random"), after the one of "offer_type" was cleared: the stand-in's shop
	/// holds no pack back for a cooldown, so there is none to tell or clear.
	/// </summary>
	[ServerAction("debug/shop/get_shop_offer_cooldown")]
	[ServerAction("debug/shop/clear_shop_offer_cooldown")]
	private Dictionary<string, object> debug_shop_offer_cooldown(ServerRequest request)
	{
		return new Dictionary<string, object> { { "cooldown", new Dictionary<string, object>() } };
	}

	/// <summary>The pack "offer_id" expires in "timer" seconds (INVALID_DATA for a pack that the shop does not offer).</summary>
	[ServerAction("debug/shop/set_expiration_timer")]
	private Dictionary<string, object> debug_shop_set_expiration_timer(ServerRequest request)
	{
		string offer_id = request.require_string("offer_id");
		if (shop_pack(offer_id) == null)
			throw request.error(ErrorCodes.INVALID_DATA, "The shop offers no pack " + offer_id);
		request.Player.PackTimers[offer_id] = request.Now.AddSeconds(PlainData.get_double(request.Data, "timer"));
		return new Dictionary<string, object> { { "shop_info", shop(request.Player, request.Now) } };
	}
	#endregion

	#region External offers
	/// <summary>The pending reward "hash_id" is confirmed, as the ad network's confirmation makes it.</summary>
	[ServerAction("debug/external_offers/set_status_consumable")]
	private Dictionary<string, object> debug_external_offers_set_status_consumable(ServerRequest request)
	{
		Dictionary<string, object> offer = pending_offer(request);
		offer["status"] = OFFER_STATUS_READY_TO_CONSUME;
		return new Dictionary<string, object> { { "external_offers", new Dictionary<string, object> { { request.get_string("hash_id"), ServerJson.copy(offer) } } } };
	}

	/// <summary>The pending reward "hash_id" was made the auto-award time ago, so that it may be given without a confirmation.</summary>
	[ServerAction("debug/external_offers/set_offer_for_auto_award")]
	private Dictionary<string, object> debug_external_offers_set_offer_for_auto_award(ServerRequest request)
	{
		Dictionary<string, object> offer = pending_offer(request);
		offer["offer_datetime"] = request.Now.AddSeconds(-PlainData.get_double(Data.ExternalOffers, "auto_award_seconds")).ToString("o", CultureInfo.InvariantCulture);
		return new Dictionary<string, object> { { "external_offers", new Dictionary<string, object> { { request.get_string("hash_id"), ServerJson.copy(offer) } } } };
	}

	/// <summary>The videos' daily counts were last reset at "last_reset_time" (Unix seconds): one before today gives the day's videos again.</summary>
	[ServerAction("debug/external_offers/set_last_reset_time")]
	private Dictionary<string, object> debug_external_offers_set_last_reset_time(ServerRequest request)
	{
		string day = day_of(EPOCH.AddSeconds(PlainData.get_double(request.Data, "last_reset_time")));
		if (day != request.Player.VideosDay)
			request.Player.VideosWatched.Clear();
		request.Player.VideosDay = day;
		return new Dictionary<string, object> { { "videos_available", videos_available(request.Player, request.Now) } };
	}

	/// <summary>All the player's video and offer-wall rewards go, and the day's videos count from 0.</summary>
	[ServerAction("debug/external_offers/reset_all_rewards")]
	private Dictionary<string, object> debug_external_offers_reset_all_rewards(ServerRequest request)
	{
		request.Player.ExternalOffers.Clear();
		request.Player.VideosWatched.Clear();
		return new Dictionary<string, object> { { "videos_available", videos_available(request.Player, request.Now) } };
	}

	/// <summary>The player's chest upgrade video rewards go, and the day's chest upgrade videos count from 0.</summary>
	[ServerAction("debug/external_offers/reset_chest_videos")]
	private Dictionary<string, object> debug_external_offers_reset_chest_videos(ServerRequest request)
	{
		return reset_offers(request, x => PlainData.get_int(x, "item_name") == CHEST_UPGRADE_VIDEO_ITEM, "chest_upgrade");
	}

	/// <summary>The player's offer-wall rewards go.</summary>
	[ServerAction("debug/external_offers/reset_shop_offerwall")]
	private Dictionary<string, object> debug_external_offers_reset_shop_offerwall(ServerRequest request)
	{
		return reset_offers(request, x => PlainData.get_int(x, "offer_type") == OFFER_TYPE_OFFER_WALL, null);
	}

	/// <summary>The player's shop video rewards go, and the day's shop videos count from 0.</summary>
	[ServerAction("debug/external_offers/reset_shop_videos")]
	private Dictionary<string, object> debug_external_offers_reset_shop_videos(ServerRequest request)
	{
		return reset_offers(request, x => SHOP_VIDEO_ITEMS.Contains(PlainData.get_int(x, "item_name")), PLACEMENT_SHOP);
	}

	/// <summary>The offer wall's event as the shop shows it, running from "start_time" to "end_time" and shown until "visible_until" (Unix seconds).</summary>
	[ServerAction("debug/external_offers/set_offerwall_date_time")]
	private Dictionary<string, object> debug_external_offers_set_offerwall_date_time(ServerRequest request)
	{
		Dictionary<string, object> offer_wall = (Dictionary<string, object>)ServerJson.copy(PlainData.get_dictionary(Data.ExternalOffers, "offer_wall"));
		foreach (string key in new[] { "start_time", "end_time", "visible_until" })
			offer_wall[key] = PlainData.get_double(request.Data, key);
		return new Dictionary<string, object> { { "offer_wall", offer_wall } };
	}

	/// <summary>The shop's video offer of the reward "reward_id" (ExternalOfferRewardType).</summary>
	[ServerAction("debug/external_offers/reroll_shop_video_reward")]
	private Dictionary<string, object> debug_external_offers_reroll_shop_video_reward(ServerRequest request)
	{
		return new Dictionary<string, object> { { "video", video_reward(request, false) } };
	}

	/// <summary>The welcome back video offer of the reward "reward_id" (ExternalOfferRewardType), which the client offers as it is.</summary>
	[ServerAction("debug/external_offers/reroll_welcome_back_video_reward")]
	private Dictionary<string, object> debug_external_offers_reroll_welcome_back_video_reward(ServerRequest request)
	{
		return new Dictionary<string, object> { { "video", video_reward(request, true) } };
	}
	#endregion

	#region Loot drops
	/// <summary>The loot drops counted today: set to "drop_count" where given.</summary>
	[ServerAction("debug/loot_drop/set_daily_limit")]
	private Dictionary<string, object> debug_loot_drop_set_daily_limit(ServerRequest request)
	{
		PlayerState player = request.Player;
		reset_daily_battle_counts(player, request.Now);
		if (request.Data.ContainsKey("drop_count"))
			player.DailyLootDropped = Math.Max(0, request.require_int("drop_count"));
		return new Dictionary<string, object>
		{
			{ "loot_drops_settings", new Dictionary<string, object>
				{
					{ "daily_loot_dropped", player.DailyLootDropped },
					{ "last_reset", to_unix(DateTime.ParseExact(player.BattleDay, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)) },
					{ "loot_drop_limit", PlainData.get_int(arena_loot(player.ArenaID), "daily_limit") }
				}
			}
		};
	}

	/// <summary>A loot drop now, as a battle's kill drops it (past the day's limit too): its card and gold are the player's, and it counts for today.</summary>
	[ServerAction("debug/loot_drop/do_loot_drop")]
	private Dictionary<string, object> debug_loot_drop_do_loot_drop(ServerRequest request)
	{
		PlayerState player = request.Player;
		BattleMatch match = new BattleMatch { Player = new BattleEntrant { GCID = player.GCID } };
		prepare_battle_loot(match, true);
		if (match.LootCard == null)
			throw request.error(ErrorCodes.NOT_ALLOWED, "The player's arena drops no loot");
		string card_id = PlainData.get_string(match.LootCard, "id");
		card_state(player, card_id).Amount += PlainData.get_int(match.LootCard, "amount");
		player.Currencies["soft"] = player.Currencies.GetValueOrDefault("soft") + match.LootSoft;
		player.DailyLootDropped++;
		return new Dictionary<string, object>
		{
			{ "loot", new List<object> { new Dictionary<string, object> { { "cards", new List<object> { match.LootCard } }, { "currencies", new Dictionary<string, object> { { "soft", match.LootSoft } } } } } },
			{ "currencies", currencies(player) },
			{ "cardInventory", new Dictionary<string, object> { { card_id, card_inventory(player, card_id) } } }
		};
	}
	#endregion

	#region Cards, achievements, battles, session and AB variables
	/// <summary>The player gets a copy of each card of the game they do not own yet.</summary>
	[ServerAction("debug/cards/get_all_cards")]
	private Dictionary<string, object> debug_cards_get_all_cards(ServerRequest request)
	{
		PlayerState player = request.Player;
		Dictionary<string, object> inventory = new Dictionary<string, object>();
		foreach (string card_id in PlainData.get_dictionary(Data.Cards, "card_list").Keys)
		{
			if (!player.Cards.ContainsKey(card_id))
				player.Cards[card_id] = new CardState { Amount = 1 };
			inventory[card_id] = card_inventory(player, card_id);
		}
		return new Dictionary<string, object> { { "inventory", inventory } };
	}

	/// <summary>The player's cards of "cards" ([{ "id", "level" }]) reach those levels, or every card its last level without it.</summary>
	[ServerAction("debug/cards/upgrade_cards")]
	private Dictionary<string, object> debug_cards_upgrade_cards(ServerRequest request)
	{
		PlayerState player = request.Player;
		List<object> upgrades = request.get_list("cards") ?? player.Cards.Keys.Select(x => (object)new Dictionary<string, object> { { "id", x }, { "level", int.MaxValue } }).ToList();
		List<object> inventory = new List<object>();
		foreach (Dictionary<string, object> upgrade in upgrades.Cast<Dictionary<string, object>>())
		{
			string card_id = PlainData.get_string(upgrade, "id");
			if (card_id == null || !player.Cards.TryGetValue(card_id, out CardState card))
				continue;
			card.Level = Math.Max(1, Math.Min(PlainData.get_int(upgrade, "level"), PlainData.get_int(Data.get_card(card_id), "max_card_levels", 1)));
			Dictionary<string, object> entry = card_inventory(player, card_id);
			entry["id"] = card_id;
			inventory.Add(entry);
		}
		return new Dictionary<string, object> { { "inventory", inventory } };
	}

	/// <summary>The achievements' rewards may be claimed again.</summary>
	[ServerAction("debug/achievements/reset_achievement")]
	private Dictionary<string, object> debug_achievements_reset_achievement(ServerRequest request)
	{
		request.Player.AchievementsClaimed.Clear();
		return new Dictionary<string, object> { { "achievements_claimed", request.Player.AchievementsClaimed.Count } };
	}

	/// <summary>The battle stat "stat" ("win", "loss", "tie") changes by "adjust" (not below 0).</summary>
	[ServerAction("debug/battle_stat/change")]
	private Dictionary<string, object> debug_battle_stat_change(ServerRequest request)
	{
		int adjust = request.require_int("adjust");
		return change_battle_stat(request, x => Math.Max(0, x + adjust));
	}

	/// <summary>The battle stat "stat" ("win", "loss", "tie") is 0 again.</summary>
	[ServerAction("debug/battle_stat/reset")]
	private Dictionary<string, object> debug_battle_stat_reset(ServerRequest request)
	{
		return change_battle_stat(request, x => 0);
	}

	/// <summary>The player's matches end on the battle server, with no result: the player is in no battle.</summary>
	[ServerAction("debug/battles/reset")]
	private Dictionary<string, object> debug_battles_reset(ServerRequest request)
	{
		List<BattleMatch> matches = BattleServer.matches_of(request.Player.GCID);
		matches.ForEach(BattleServer.remove_match);
		request.Player.MatchToken = null;
		return new Dictionary<string, object> { { "battles_reset", matches.Count } };
	}

	/// <summary>The session token expires now: the next call with it fails as TOKEN_EXPIRED.</summary>
	[ServerAction("debug/session_handling/expire", NeedsPlayer = false)]
	private Dictionary<string, object> debug_session_expire(ServerRequest request)
	{
		request.Account.SessionTokenExpires = request.Now;
		return new Dictionary<string, object> { { "token", request.Account.SessionToken } };
	}

	/// <summary>The server's variables by category: its settings of the external offers and of the clans.</summary>
	[ServerAction("debug/ab/get_ab_variables")]
	private Dictionary<string, object> debug_ab_get_ab_variables(ServerRequest request)
	{
		Dictionary<string, object> variables = new Dictionary<string, object>();
		foreach (KeyValuePair<string, Dictionary<string, object>> category in new Dictionary<string, Dictionary<string, object>> { { "external_offers", Data.ExternalOffers }, { "clans", Data.Clans } })
			variables[category.Key] = category.Value.Where(x => !(x.Value is List<object>)).ToDictionary(x => x.Key, x => ServerJson.copy(x.Value));
		return new Dictionary<string, object> { { "ab_variables", variables } };
	}
	#endregion

	#region Helpers
	/// <summary>Changes the request's battle stat ("win", "loss", "tie"; INVALID_DATA for another): the reply holds the player's ranking.</summary>
	private static Dictionary<string, object> change_battle_stat(ServerRequest request, Func<int, int> change)
	{
		PlayerState player = request.Player;
		string stat = request.require_string("stat");
		if (stat == "win")
			player.BattlesWon = change(player.BattlesWon);
		else if (stat == "loss")
			player.BattlesLost = change(player.BattlesLost);
		else if (stat == "tie")
			player.BattlesTied = change(player.BattlesTied);
		else
			throw request.error(ErrorCodes.INVALID_DATA, "No battle stat " + stat);
		return new Dictionary<string, object> { { "ranking", ranking(player) } };
	}

	/// <summary>The player's pending external offer that the request's hash_id names (INVALID_DATA for none).</summary>
	private static Dictionary<string, object> pending_offer(ServerRequest request)
	{
		Dictionary<string, object> offer = request.Player.ExternalOffers.GetValueOrDefault(request.require_string("hash_id"));
		if (offer == null || PlainData.get_int(offer, "status") != OFFER_STATUS_PENDING)
			throw request.error(ErrorCodes.INVALID_DATA, "No pending reward " + request.get_string("hash_id"));
		return offer;
	}

	/// <summary>Drops the player's external offers that match, and counts the placement's videos (if any) from 0 today.</summary>
	private Dictionary<string, object> reset_offers(ServerRequest request, Func<Dictionary<string, object>, bool> match, string placement)
	{
		PlayerState player = request.Player;
		foreach (string id in player.ExternalOffers.Where(x => match(x.Value)).Select(x => x.Key).ToList())
			player.ExternalOffers.Remove(id);
		if (placement != null)
			player.VideosWatched.Remove(placement);
		return new Dictionary<string, object> { { "videos_available", videos_available(player, request.Now) } };
	}

	/// <summary>
	/// A video offer of the request's reward_id, as ProductVideoOfferBase reads it, the shop's or the welcome back's: gold or gems as many as
	/// the shop's video gives, copies of a card of the player's arenas as their arena's loot gives of its rarity, or a chest of their arena.
	/// INVALID_DATA for a reward that no video gives.
	/// </summary>
	private Dictionary<string, object> video_reward(ServerRequest request, bool welcome_back)
	{
		int reward_id = request.require_int("reward_id");
		if (!VIDEO_REWARDS.TryGetValue(reward_id, out string[] reward))
			throw request.error(ErrorCodes.INVALID_DATA, "No video gives reward " + reward_id);
		// The shop's video items: VideoCurrencyPremium 1, VideoCurrencySoft 2, VideoCards 3, VideoChest 4.
		int item = reward[0] == "currency" ? (reward[1] == "premium" ? 1 : 2) : reward[0] == "card" ? 3 : 4;
		Dictionary<string, object> video = new Dictionary<string, object>
		{
			{ "category", reward[0] },
			{ "type", reward[1] },
			{ "external_offer_item_name", welcome_back ? item + WELCOME_BACK_VIDEO_ITEM_OFFSET : item },
			{ "amount", PlainData.get_int(PlainData.get_dictionary(Data.ExternalOffers, "shop_video_offer"), "amount") },
			{ "arena", request.Player.ArenaID }
		};
		if (reward[0] == "card")
		{
			List<string> cards = arena_cards(request.Player.MaxArenaID).FindAll(x => PlainData.get_string(Data.get_card(x), "rarity") == reward[1]);
			if (cards.Count == 0)
				throw request.error(ErrorCodes.NOT_ALLOWED, "The player's arenas have no " + reward[1] + " card");
			video["id"] = cards[Random.Next(cards.Count)];
			video["amount"] = Math.Max(1, PlainData.get_int(arena_loot(request.Player.ArenaID), reward[1]));
		}
		return video;
	}
	#endregion
}
