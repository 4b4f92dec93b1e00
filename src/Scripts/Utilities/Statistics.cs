/*
 * Keeps persistent counters of player activity in the player-settings store, each under its own
 * string save key. setup hooks static listeners onto battle, card, chest, offer, purchase, ad,
 * level-up and resource events, and each listener bumps its counters through increment_value,
 * which reads the stored value, adds to it and writes it back. Per-level counters are cleared on
 * level-up, both in the local SaveSystem and in player settings. After player settings load
 * successfully, patch runs a one-time migration from the local save, guarded by the version key.
 * The properties and get_ methods read the stored counters, returning 0 when a key is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracker for save data that is persistent and accounted for statistics.
/// </summary>
public static class Statistics
{
	/// <summary>
	/// patch writes this value under SAVE_KEY_VERSION once migration is done, and the key's
	/// presence in player settings makes later loads skip migration.
	/// </summary>
	public const int VERSION = 1;
	
	/// <summary>
	/// Raised only by the battle-rewards listener, and only when a campaign battle or a destroyed
	/// enemy tower changed a counter.
	/// </summary>
	public static event Action on_statistics_battle_changed_event;
	
	/// <summary>
	/// patch reads this key from both the local SaveSystem and player settings to decide whether,
	/// and how, to migrate.
	/// </summary>
	public const string SAVE_KEY_VERSION = "Statistics::Version";
	private const string SAVE_KEY_NUM_ACQUIRED_OFFERWALL_THIS_LEVEL = "Statistics::NumAcquiredOfferwallThisLevel";
	private const string SAVE_KEY_NUM_BATTLE_WIN_STREAK = "Statistics::NumBattleWinStreak";
	private const string SAVE_KEY_NUM_BATTLES_PLAYED_THIS_LEVEL = "Statistics::NumBattlesPlayedThisLevel";
	private const string SAVE_KEY_NUM_BATTLES_WON_THIS_LEVEL = "Statistics::NumBattlesWonThisLevel";
	private const string SAVE_KEY_NUM_CARDS_UNLOCKED = "Statistics::NumCardsUnlocked";
	private const string SAVE_KEY_NUM_CARDS_UNLOCKED_THIS_LEVEL = "Statistics::NumCardsUnlockedThisLevel";
	private const string SAVE_KEY_NUM_CARDS_UPGRADED = "Statistics::NumCardsUpgraded";
	private const string SAVE_KEY_NUM_CARDS_UPGRADED_THIS_LEVEL = "Statistics::NumCardsUpgradedThisLevel";
	private const string SAVE_KEY_NUM_CHESTS_OPENED_FREE = "Statistics::NumChestsOpenedFree";
	private const string SAVE_KEY_NUM_CHESTS_OPENED_QUEST = "Statistics::NumChestsOpenedQuest";
	private const string SAVE_KEY_NUM_CHESTS_OPENED_RANKED = "Statistics::NumChestsOpenedRanked";
	private const string SAVE_KEY_NUM_OFFER_WALL_COMPLETED = "Statistics::NumOfferWallCompleted";
	private const string SAVE_KEY_NUM_OFFER_WALL_COMPLETED_THIS_LEVEL = "Statistics::NumOfferWallCompletedThisLevel";
	private const string SAVE_KEY_NUM_TOWERS_DESTROYED = "Statistics::NumTowersDestroyed";
	private const string SAVE_KEY_NUM_VIDEOS_COMPLETED = "Statistics::NumVideosCompleted";
	private const string SAVE_KEY_NUM_VIDEOS_COMPLETED_THIS_LEVEL = "Statistics::NumVideosCompletedThisLevel";
	private const string SAVE_KEY_OFFER_WALL_CURRENCY_PREMIUM = "Statistics::OfferWallCurrencyPremium";
	
	/// <summary>
	/// Maps each resource type to its lifetime-acquired key; indexing any of these maps with a type
	/// that has no entry throws KeyNotFoundException.
	/// </summary>
	public static readonly Dictionary<PlayerResourceType, string> SAVE_KEY_PLAYER_RESOURCE_ACQUIRED = 
		new Dictionary<PlayerResourceType, string>(new EnumEqualityComparer<PlayerResourceType>())
		{
			{ PlayerResourceType.Invalid, "Statistics::AcquiredPlayerResourceTypeInvalid" },
			{ PlayerResourceType.CurrencyPremium, "Statistics::AcquiredCurrencyPremium" },
			{ PlayerResourceType.CurrencySoft, "Statistics::AcquiredCurrencySoft" },
			{ PlayerResourceType.Trophy, "Statistics::AcquiredTrophies" },
			{ PlayerResourceType.XP, "XP" },
		};
	
	/// <summary>
	/// Holds the highest Amount seen for each type, raised only inside the positive-delta branch of
	/// the resource listener.
	/// </summary>
	private static readonly Dictionary<PlayerResourceType, string> SAVE_KEY_PLAYER_RESOURCE_MAX_AMOUNT = 
		new Dictionary<PlayerResourceType, string>(new EnumEqualityComparer<PlayerResourceType>())
		{
			{ PlayerResourceType.Invalid, "Statistics::MaxPlayerResourceTypeInvalid" },
			{ PlayerResourceType.CurrencyPremium, "Statistics::MaxCurrencyPremium" },
			{ PlayerResourceType.CurrencySoft, "Statistics::MaxCurrencySoft" },
			{ PlayerResourceType.Trophy, "Statistics::MaxTrophies" },
			{ PlayerResourceType.XP, "Statistics::XP" },
		};
	
	/// <summary>
	/// Per-level acquired totals, set back to 0 on each player level-up.
	/// </summary>
	private static readonly Dictionary<PlayerResourceType, string> SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL = 
		new Dictionary<PlayerResourceType, string>(new EnumEqualityComparer<PlayerResourceType>())
		{
			{ PlayerResourceType.Invalid, "Statistics::AcquiredLevelPlayerResourceTypeInvalid" },
			{ PlayerResourceType.CurrencyPremium, "Statistics::AcquiredLevelCurrencyPremium" },
			{ PlayerResourceType.CurrencySoft, "Statistics::AcquiredLevelCurrencySoft" },
			{ PlayerResourceType.Trophy, "Statistics::AcquiredLevelTrophies" },
			{ PlayerResourceType.XP, "Statistics::AcquiredXP" },
		};
		
	/// <summary>
	/// Lifetime spent totals, stored as positive numbers even though they come from negative
	/// deltas.
	/// </summary>
	private static readonly Dictionary<PlayerResourceType, string> SAVE_KEY_PLAYER_RESOURCE_SPENT = 
		new Dictionary<PlayerResourceType, string>(new EnumEqualityComparer<PlayerResourceType>())
		{
			{ PlayerResourceType.Invalid, "Statistics::SpentPlayerResourceTypeInvalid" },
			{ PlayerResourceType.CurrencyPremium, "Statistics::SpentCurrencyPremium" },
			{ PlayerResourceType.CurrencySoft, "Statistics::SpentCurrencySoft" },
			{ PlayerResourceType.Trophy, "Statistics::SpentTrophies" },
			{ PlayerResourceType.XP, "Statistics::SpentXP" },
		};
		
	/// <summary>
	/// Per-level spent totals, set back to 0 on each player level-up alongside the acquired ones.
	/// </summary>
	private static readonly Dictionary<PlayerResourceType, string> SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL = 
		new Dictionary<PlayerResourceType, string>(new EnumEqualityComparer<PlayerResourceType>())
		{
			{ PlayerResourceType.Invalid, "Statistics::SpentLevelPlayerResourceTypeInvalid" },
			{ PlayerResourceType.CurrencyPremium, "Statistics::SpentLevelCurrencyPremium" },
			{ PlayerResourceType.CurrencySoft, "Statistics::SpentLevelCurrencySoft" },
			{ PlayerResourceType.Trophy, "Statistics::SpentLevelTrophies" },
			{ PlayerResourceType.XP, "Statistics::SpentLevelXP" },
		};
	
	//
	// Properties
	// 
	
	public static int NumBattleWinStreak { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_BATTLE_WIN_STREAK, 0); } }
	/// <summary>
	/// Each property reads the store on every access rather than caching, so it always reflects the
	/// latest increment_value write.
	/// </summary>
	public static int NumBattlesPlayedThisLevel { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_BATTLES_PLAYED_THIS_LEVEL, 0); } }
	public static int NumBattlesWonThisLevel { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_BATTLES_WON_THIS_LEVEL, 0); } }
	public static int NumCardsUpgraded { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_CARDS_UPGRADED, 0); } }
	public static int NumCardsUpgradedThisLevel { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_CARDS_UPGRADED_THIS_LEVEL, 0); } }
	public static int NumCardsUnlockedThisLevel { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_CARDS_UNLOCKED_THIS_LEVEL, 0); } }
	/// <summary>
	/// Derived rather than stored, for example 2 free + 1 quest + 3 ranked gives 6.
	/// </summary>
	public static int NumChestsOpened { get { return NumChestsOpenedFree + NumChestsOpenedQuest + NumChestsOpenedRanked; } }
	public static int NumChestsOpenedFree { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_CHESTS_OPENED_FREE, 0); } }
	public static int NumChestsOpenedQuest { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_CHESTS_OPENED_QUEST, 0); } }
	public static int NumChestsOpenedRanked { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_CHESTS_OPENED_RANKED, 0); } }
	public static int NumOfferwallsCompleted { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_OFFER_WALL_COMPLETED, 0); } }
	public static int NumOfferwallsCompletedThisLevel { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_OFFER_WALL_COMPLETED_THIS_LEVEL, 0); } }
	public static int NumAcquiredOfferwallThisLevel { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_ACQUIRED_OFFERWALL_THIS_LEVEL, 0); } }
	public static int NumTowersDestroyed { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_TOWERS_DESTROYED, 0); } }
	public static int NumVideosCompleted { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_VIDEOS_COMPLETED, 0); } }
	public static int NumVideosCompletedThisLevel { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_NUM_VIDEOS_COMPLETED_THIS_LEVEL, 0); } }
	public static int OfferWallCurrencyPremium { get { return Main.PlayerSettingsManager.get_int(SAVE_KEY_OFFER_WALL_CURRENCY_PREMIUM, 0); } }
	
	//
	// Methods
	//
	
	public static void setup()
	{
		//
		// Subscribe to Ad SDK Actions
		//
		
		AdSystem.OnRewardGrantedEvent += on_incentivized_award_points_listener;
		
		//
		// Subscribe to Game System Actions
		//
		
		// Battles
		BattleManager.on_battle_rewards_available_event += on_battle_rewards_available_listener;
		
		// Each call to setup adds every listener again, so after two calls one event would be
		// counted twice.
		CardManager.on_card_inventory_update_finished_event += on_card_inventory_update_finished_listener;
		CardManager.on_card_upgrade_start_event += on_card_upgrade_start_listener;
		
		ChestBase.on_chest_open_event += on_chest_open_listener;
		
		ExternalOfferManager.on_external_offers_consumed_event += on_external_offers_consumed_listener;
		
		IAPReward.on_iap_reward_consume_event += on_iap_reward_consume_listener;
		
		ProductChest.on_product_chest_open_event += on_product_chest_open_listener;
		
		PlayerResourceManager.on_player_level_up_event += on_player_level_up_listener;
		PlayerResource.on_resource_changed_event += on_player_resource_changed_listener;
		
		// Only this subscription checks for a missing manager, so patch runs only if the manager
		// exists when setup is called, while the other listeners use Main.PlayerSettingsManager
		// directly whenever their events fire.
		if (Main.PlayerSettingsManager != null)
		{
			Main.PlayerSettingsManager.on_loaded_event += on_player_settings_manager_loaded_listener;
		}
	}
	
	/// <summary>
	/// The stored maximum is 0 until a gain first pushes Amount above it.
	/// </summary>
	public static int get_max_amount(PlayerResourceType resource_type)
	{
		return Main.PlayerSettingsManager.get_int(SAVE_KEY_PLAYER_RESOURCE_MAX_AMOUNT[resource_type], 0);
	}
	
	/// <summary>
	/// Lifetime total of positive deltas for the type, excluding Setup-sourced changes.
	/// </summary>
	public static int get_num_acquired(PlayerResourceType resource_type)
	{
		return Main.PlayerSettingsManager.get_int(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED[resource_type], 0);
	}
	
	/// <summary>
	/// Same as get_num_acquired but reset on each level-up.
	/// </summary>
	public static int get_num_acquired_this_level(PlayerResourceType resource_type)
	{
		return Main.PlayerSettingsManager.get_int(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[resource_type], 0);
	}

	/// <summary>
	/// Sum of the magnitudes of negative deltas, so spending 30 then 20 reads 50.
	/// </summary>
	public static int get_num_spent(PlayerResourceType resource_type)
	{
		return Main.PlayerSettingsManager.get_int(SAVE_KEY_PLAYER_RESOURCE_SPENT[resource_type], 0);
	}

	/// <summary>
	/// Same as get_num_spent but reset on each level-up.
	/// </summary>
	public static int get_num_spent_this_level(PlayerResourceType resource_type)
	{
		return Main.PlayerSettingsManager.get_int(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[resource_type], 0);
	}

	//
	// Debug
	//
	
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void debug_increment_chests_opened(ChestType chest_type, int count)
	{
		// Calls to this method only take effect in builds that define DEBUG or UNITY_EDITOR; it
		// mirrors increment_chest_open_value but adds count in one step.
		switch (chest_type)
		{
		case ChestType.Free:
		case ChestType.FreeDelta:
			increment_value(SAVE_KEY_NUM_CHESTS_OPENED_FREE, count);
			break;
		case ChestType.Quest:
			increment_value(SAVE_KEY_NUM_CHESTS_OPENED_QUEST, count);
			break;
		default:
			increment_value(SAVE_KEY_NUM_CHESTS_OPENED_RANKED, count);
			break;
		}
	}
	
	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void debug_increment_towers_destroyed(int count)
	{
		// count is added unchecked, so a negative count lowers the stored value.
		increment_value(SAVE_KEY_NUM_TOWERS_DESTROYED, count);
	}
	
	//
	// Internal
	//
	
	private static void patch()
	{
		// Check version.
		if (!Main.PlayerSettingsManager.has_key(SAVE_KEY_VERSION))
		{
			// Reached only when player settings have no version key; the version is then read from
			// the older local SaveSystem, where an absent key gives 0.
			int version = SaveSystem.get_int(SAVE_KEY_VERSION, 0);
			if (version == 0)
			{
				// With version 0 the local per-level keys and lifetime acquired keys are deleted
				// rather than carried over.
				reset_level_stats();
				
				// Remove stale keys from the old local save file.
				foreach (KeyValuePair<PlayerResourceType, string> pair in SAVE_KEY_PLAYER_RESOURCE_ACQUIRED)
				{
					SaveSystem.delete_key(pair.Value, SaveKeyType.Other);
				}
			}
			else
			{
				// With a nonzero local version the listed keys are copied from the local save into
				// player settings.
				transfer_to_player_settings();
			}
			
			// Written in both branches, so this migration runs at most once per player-settings
			// store.
			Main.PlayerSettingsManager.set_int(SAVE_KEY_VERSION, Statistics.VERSION);
		}
	}
	
	private static void transfer_to_player_settings()
	{
		// Copies the lifetime-acquired, per-level acquired and per-level spent keys, followed by
		// the per-level counters listed after the loops.
		foreach (KeyValuePair<PlayerResourceType, string> pair in SAVE_KEY_PLAYER_RESOURCE_ACQUIRED)
		{
			Main.PlayerSettingsManager.copy_from_local_save<int>(pair.Value, false);
		}
		
		foreach (KeyValuePair<PlayerResourceType, string> pair in SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL)
		{
			Main.PlayerSettingsManager.copy_from_local_save<int>(pair.Value, false);
			
		}
		
		foreach (KeyValuePair<PlayerResourceType, string> pair in SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL)
		{
			Main.PlayerSettingsManager.copy_from_local_save<int>(pair.Value, false);
		}
		
		Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_NUM_OFFER_WALL_COMPLETED_THIS_LEVEL, false);
		Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_NUM_VIDEOS_COMPLETED_THIS_LEVEL, false);
		Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_NUM_ACQUIRED_OFFERWALL_THIS_LEVEL, false);
		Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_NUM_BATTLES_PLAYED_THIS_LEVEL, false);
		Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_NUM_BATTLES_WON_THIS_LEVEL, false);
		Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_NUM_CARDS_UNLOCKED_THIS_LEVEL, false);
		Main.PlayerSettingsManager.copy_from_local_save<int>(SAVE_KEY_NUM_CARDS_UPGRADED_THIS_LEVEL, false);
	}
	
	private static void reset_level_stats()
	{
		// Clears only the local SaveSystem copies, and only for the four non-Invalid resource
		// types; reset_level_stats_in_player_settings handles the player-settings copies.
		SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[PlayerResourceType.CurrencyPremium], SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[PlayerResourceType.CurrencySoft], SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[PlayerResourceType.Trophy], SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[PlayerResourceType.XP], SaveKeyType.Other);
		
		SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[PlayerResourceType.CurrencyPremium], SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[PlayerResourceType.CurrencySoft], SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[PlayerResourceType.Trophy], SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[PlayerResourceType.XP], SaveKeyType.Other);
		
		// These per-level counters are cleared here too, matching the keys that
		// transfer_to_player_settings copies.
		SaveSystem.delete_key(SAVE_KEY_NUM_OFFER_WALL_COMPLETED_THIS_LEVEL, SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_NUM_VIDEOS_COMPLETED_THIS_LEVEL, SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_NUM_ACQUIRED_OFFERWALL_THIS_LEVEL, SaveKeyType.Other);
		
		SaveSystem.delete_key(SAVE_KEY_NUM_BATTLES_PLAYED_THIS_LEVEL, SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_NUM_BATTLES_WON_THIS_LEVEL, SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_NUM_CARDS_UNLOCKED_THIS_LEVEL, SaveKeyType.Other);
		SaveSystem.delete_key(SAVE_KEY_NUM_CARDS_UPGRADED_THIS_LEVEL, SaveKeyType.Other);
	}
	
	private static void increment_chest_open_value(ChestType chest_type)
	{
		switch (chest_type)
		{
		case ChestType.Free:
		case ChestType.FreeDelta:
			increment_value(SAVE_KEY_NUM_CHESTS_OPENED_FREE);
			break;
		case ChestType.Quest:
			increment_value(SAVE_KEY_NUM_CHESTS_OPENED_QUEST);
			break;
		default:
			increment_value(SAVE_KEY_NUM_CHESTS_OPENED_RANKED);
			break;
		}
	}
	
	//
	// Listeners
	//
	
	private static void on_battle_rewards_available_listener(BattleRewards rewards)
	{
		// Tracks whether any counter changed so the battle-changed event fires at most once per
		// reward.
		bool is_stat_changed = false;
		
		// Only campaign battles touch the played, won and win-streak counters.
		if (rewards.BattleType == BattleType.Campaign)
		{
			increment_value(SAVE_KEY_NUM_BATTLES_PLAYED_THIS_LEVEL);
			if (rewards.Result == BattleResult.Win)
			{
				increment_value(SAVE_KEY_NUM_BATTLE_WIN_STREAK);
				increment_value(SAVE_KEY_NUM_BATTLES_WON_THIS_LEVEL);
			}
			else
			{
				// Any result other than Win resets the streak, so win, win, loss gives streak
				// values 1, 2, 0.
				Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_BATTLE_WIN_STREAK, 0);
			}
			is_stat_changed = true;
		}
		
		// Applies to every battle type, adding one per battle whose enemy tower ends at 0 or less
		// health.
		if (rewards.TowerHealthEnemyEnd <= 0)
		{
			increment_value(SAVE_KEY_NUM_TOWERS_DESTROYED);
			is_stat_changed = true;
		}
		
		// The null check avoids invoking an event that has no subscribers.
		if (is_stat_changed && on_statistics_battle_changed_event != null)
		{
			on_statistics_battle_changed_event();
		}
	}
	
	private static void on_card_inventory_update_finished_listener(int num_new_cards)
	{
		// num_new_cards is added to both counters as given, so 0 leaves them unchanged and a
		// negative value lowers them.
		increment_value(SAVE_KEY_NUM_CARDS_UNLOCKED, num_new_cards);
		increment_value(SAVE_KEY_NUM_CARDS_UNLOCKED_THIS_LEVEL, num_new_cards);
	}
	
	private static void on_card_upgrade_start_listener(CardInventory inventory)
	{
		// Counts one upgrade per start event, whether or not the upgrade later completes.
		increment_value(SAVE_KEY_NUM_CARDS_UPGRADED);
		increment_value(SAVE_KEY_NUM_CARDS_UPGRADED_THIS_LEVEL);
	}
	
	private static void on_chest_open_listener(ChestBase chest, ChestRewardData chest_data)
	{
		// Every chest source funnels into increment_chest_open_value, so they all share the same
		// type-to-counter mapping.
		increment_chest_open_value(chest.ChestType);
	}
	
	private static void on_external_offers_consumed_listener(List<ExternalOfferBase> offers)
	{
		foreach (ExternalOfferBase offer in offers)
		{
			// Offers that are not chest offers, or chest offers with no Chest, are skipped; each
			// remaining offer adds one open.
			ExternalOfferChest chest_offer = offer as ExternalOfferChest;
			if (chest_offer != null && chest_offer.Chest != null)
			{
				increment_chest_open_value(chest_offer.Chest.ChestType);
			}
		}
	}
	
	private static void on_iap_reward_consume_listener(IAPReward reward)
	{
		// Purchase rewards count a chest open only when they carry a chest.
		if (reward.ChestReward != null)
		{
			increment_chest_open_value(reward.ChestReward.ChestType);
		}
	}
	
	private static void on_product_chest_open_listener(ProductChest product, ChestRewardData chest_data)
	{
		// Product chests are counted by their inner chest's type.
		increment_chest_open_value(product.Chest.ChestType);
	}
	
	private static void on_incentivized_award_points_listener(ref RewardInfo info)
	{
		// Rewards of zero or less are not counted as either an offer-wall completion or a video.
		if (info.m_reward_amount <= 0)
			return;
		
		// A provider name containing the fixed substring, matched case-sensitively, counts as an
		// offer wall, and every other provider counts as a video.
		if (info.m_provider_name.Contains("Tapjoy"))
		{
			increment_value(SAVE_KEY_NUM_OFFER_WALL_COMPLETED);
			increment_value(SAVE_KEY_NUM_OFFER_WALL_COMPLETED_THIS_LEVEL);
		}
		else
		{
			increment_value(SAVE_KEY_NUM_VIDEOS_COMPLETED);
			increment_value(SAVE_KEY_NUM_VIDEOS_COMPLETED_THIS_LEVEL);
		}
	}
	
	private static void on_player_level_up_listener(PlayerUpgradingData data)
	{
		// Clears the local SaveSystem copies first, then sets the player-settings copies to 0.
		reset_level_stats();
		reset_level_stats_in_player_settings();
	}
	
	private static void reset_level_stats_in_player_settings()
	{
		// Unlike reset_level_stats this writes 0 instead of deleting, and it also covers the
		// Invalid entries.
		foreach (KeyValuePair<PlayerResourceType, string> pair in SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL)
		{
			Main.PlayerSettingsManager.set_int(pair.Value, 0);
		}
		
		foreach (KeyValuePair<PlayerResourceType, string> pair in SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL)
		{
			Main.PlayerSettingsManager.set_int(pair.Value, 0);
		}
		
		Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_OFFER_WALL_COMPLETED_THIS_LEVEL, 0);
		Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_VIDEOS_COMPLETED_THIS_LEVEL, 0);
		Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_ACQUIRED_OFFERWALL_THIS_LEVEL, 0);
		Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_BATTLES_PLAYED_THIS_LEVEL, 0);
		Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_BATTLES_WON_THIS_LEVEL, 0);
		Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_CARDS_UNLOCKED_THIS_LEVEL, 0);
		Main.PlayerSettingsManager.set_int(SAVE_KEY_NUM_CARDS_UPGRADED_THIS_LEVEL, 0);
	}
	
	private static void on_player_resource_changed_listener(PlayerResource player_resource, int delta, PlayerResourceSource source)
	{
		// No need to record this.
		if (source == PlayerResourceSource.Setup)
			return;
		
		//
		// Acquired
		//
		
		if (delta > 0)
		{
			// Accumulate
			increment_value(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED[player_resource.PlayerResourceType], delta);
			// Setup-sourced changes have already returned, so a gain of 25 soft currency adds 25
			// to both the lifetime and per-level acquired totals.
			increment_value(SAVE_KEY_PLAYER_RESOURCE_ACQUIRED_THIS_LEVEL[player_resource.PlayerResourceType], delta);
			
			// Additional categories.
			if (player_resource.PlayerResourceType == PlayerResourceType.CurrencyPremium &&
				source == PlayerResourceSource.AdOfferWall)
			{
				// Premium currency from the offer wall is additionally tallied on its own.
				increment_value(SAVE_KEY_OFFER_WALL_CURRENCY_PREMIUM, delta);
			}
			
			// Max Amount
			if (player_resource.Amount > get_max_amount(player_resource.PlayerResourceType))
			{
				// Compares the post-change Amount against the stored max, so with a max of 500 and
				// an Amount of 620 the max becomes 620.
				Main.PlayerSettingsManager.set_int(SAVE_KEY_PLAYER_RESOURCE_MAX_AMOUNT[player_resource.PlayerResourceType], player_resource.Amount);
			}
		}
		
		//
		// Spent
		//
		
		else if (delta < 0)
		{
			// Increment
			increment_value(SAVE_KEY_PLAYER_RESOURCE_SPENT[player_resource.PlayerResourceType], -delta);
			
			// Level specific
			increment_value(SAVE_KEY_PLAYER_RESOURCE_SPENT_THIS_LEVEL[player_resource.PlayerResourceType], -delta);
		}
		
		//
		// Offerwall Rewards
		//
		
		if (source == PlayerResourceSource.AdOfferWall)
		{
			// Runs for any resource type and keeps delta's sign, so a negative offer-wall change
			// lowers this counter.
			increment_value(SAVE_KEY_NUM_ACQUIRED_OFFERWALL_THIS_LEVEL, delta);
		}
	}
	
	private static void on_player_settings_manager_loaded_listener(IServerDataManager server_data_manager, bool success)
	{
		if (success)
		{
			// Migration waits for a successful load so that has_key sees the server-side settings.
			patch();
		}
	}
	
	//
	// Helpers
	//
	
	private static void increment_value(string save_key, int delta = 1)
	{
		// A read-modify-write where a missing key starts at 0, so a stored 4 with delta 3 becomes
		// 7.
		Main.PlayerSettingsManager.set_int(save_key, Main.PlayerSettingsManager.get_int(save_key, 0) + delta);
	}
}
