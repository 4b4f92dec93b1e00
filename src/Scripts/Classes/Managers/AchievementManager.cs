/*
 * Loads grouped achievement definitions from the server, keeps them in step with achievement
 * progress, and counts the groups that have a claimable tier. It also mirrors a fixed set of
 * locally computed achievements to a social adapter. setup must run before load, since setup
 * creates AchievementGroups and subscribes the listeners; load sends the request, and the response
 * listener fills the groups and calls setup_achievements. Game events either recompute the social
 * achievements at once or call refresh_achievements, which debounces a server refresh through a
 * single polling coroutine. shutdown unsubscribes, clears state and stops that coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

public class AchievementManager : IServerDataManager
{
	#region Private Class

	/// <summary>
	/// One social achievement: its id, the progress it needs, and whether progress is reported as a
	/// running count (incremental) or only as done or not done.
	/// </summary>
	private class AchievementSocial
	{
		public string Id { get; set; }
		public int    GoalValue { get; set; }
		public bool   IsIncremental { get; set; }
	}

	#endregion

	#region Protected Fields

	private const string                      KEY_ACHIEVEMENTS  = "achievements";
	private const string                      POLL_COROUTINE_NAME = "poll_coroutine";
	private const float                       POLL_DELAY = 3f;
	/// <summary>
	/// Static, so the AchievementsManager singleton is initialized once per process, even when
	/// setup runs again after shutdown.
	/// </summary>
	private static bool                       s_is_module_initialized = false;
	/// <summary>
	/// True while poll_coroutine is running; refresh_achievements starts a new coroutine only while
	/// this is false.
	/// </summary>
	private       bool                        m_is_polling;
	/// <summary>
	/// False until the first pass of update_social_achievements has registered every social
	/// achievement; later passes only send progress updates.
	/// </summary>
	private       bool                        m_has_setup_seocial_achievements;
	/// <summary>
	/// The Main.CurrentTime after which the pending poll may refresh; each refresh_achievements
	/// call moves it POLL_DELAY seconds ahead.
	/// </summary>
	private       double                      m_next_poll_time;

	#endregion

	#region Public properties

	public event Action<IServerDataManager, bool> on_loaded_event;
	public event Action                           on_num_unclaimed_achievements_updated_event;
	public List<AchievementGroup>                 AchievementGroups { get; private set; }
	public bool                                   IsSetup { get; private set; }
	public int                                    NumUnclaimedAchievements { get; private set; }
	public bool                                   IsReadyToLoad
	{
		get
		{
			if (Main.IsRunningUnitTests)
			{
				return true;
			}
			// update_social_achievements reads ranking, profile, card and clan data from these
			// managers, so they must be set up before achievements load.
			return Main.PlayerRankingManager.IsSetup &&
				   Main.PlayerSettingsManager.IsSetup &&
				   Main.PlayerProfileManager.IsSetup &&
				   Main.CardManager.IsSetup &&
				   MonoBehaviourSingleton<ClanManager>.Instance.IsSetup;
		}
	}

	#endregion

	#region Private properties

	private string SocialAdapterName
	{
		get
		{
			return "GooglePlayGamesAchievementsAdapter";
		}
	}

	#endregion

	public AchievementManager()
	{
	}

	#region Static hardcoded social achievements lists

	private static readonly AchievementSocial[] ACHIEVEMENTS_SOCIAL_BATTLE_MASTERMIND = 
		new AchievementSocial[3] {
			new AchievementSocial () { Id = "Battle Mastermind I",   GoalValue=20,  IsIncremental = false },
			new AchievementSocial () { Id = "Battle Mastermind II",  GoalValue=250, IsIncremental = false },
			new AchievementSocial () { Id = "Battle Mastermind III", GoalValue=1000, IsIncremental = false }
		};

	private static readonly AchievementSocial[] ACHIEVEMENTS_SOCIAL_BOUND_FOR_GLORY = 
		new AchievementSocial[5] {
			new AchievementSocial () { Id = "Bound for Glory I",   GoalValue=2, IsIncremental = false },
			new AchievementSocial () { Id = "Bound for Glory II",  GoalValue=3, IsIncremental = false },
			new AchievementSocial () { Id = "Bound for Glory III", GoalValue=4, IsIncremental = false },
			new AchievementSocial () { Id = "Bound for Glory IV",  GoalValue=5, IsIncremental = false },
			new AchievementSocial () { Id = "Bound for Glory V",   GoalValue=6, IsIncremental = false }
		};

	private static readonly AchievementSocial[] ACHIEVEMENTS_SOCIAL_DECK_ARCHITECT = 
		new AchievementSocial[3] {
			new AchievementSocial () { Id = "Deck Architect I",  GoalValue=20, IsIncremental = false },
			new AchievementSocial () { Id = "Deck Architect II", GoalValue=30, IsIncremental = false },
			new AchievementSocial () { Id = "Deck Architect III",GoalValue=40, IsIncremental = false }
		};

	private static readonly AchievementSocial[] ACHIEVEMENTS_SOCIAL_CHEST_COLLECTOR = 
		new AchievementSocial[3] {
			new AchievementSocial () { Id = "Chest Collector I",  GoalValue=50,  IsIncremental = false },
			new AchievementSocial () { Id = "Chest Collector II", GoalValue=500, IsIncremental = false },
			new AchievementSocial () { Id = "Chest Collector III",GoalValue=2000,IsIncremental = false }
		};

	private static readonly AchievementSocial[] ACHIEVEMENTS_SOCIAL_DEMOLITION_EXPERT = 
		new AchievementSocial[3] {
			new AchievementSocial () { Id = "Demolition Expert I",   GoalValue=10,  IsIncremental = false },
			new AchievementSocial () { Id = "Demolition Expert II",  GoalValue=100, IsIncremental = false },
			new AchievementSocial () { Id = "Demolition Expert III", GoalValue=500, IsIncremental = false }
		};

	private static readonly AchievementSocial[] ACHIEVEMENTS_SOCIAL_TREASURE_HUNTER = 
		new AchievementSocial[3] {
			new AchievementSocial () { Id = "Treasure Hunter I",   GoalValue=3,   IsIncremental = false },
			new AchievementSocial () { Id = "Treasure Hunter II",  GoalValue=30,  IsIncremental = false },
			new AchievementSocial () { Id = "Treasure Hunter III", GoalValue=300, IsIncremental = false }
		};

	private static readonly AchievementSocial   ACHIEVEMENT_SOCIAL_SOCIALIZER = 
		new AchievementSocial () { Id = "Socializer",      GoalValue=1,  IsIncremental = false };

	private static readonly AchievementSocial   ACHIEVEMENT_SOCIAL_AMONGST_LEGENDS = 
		new AchievementSocial () { Id = "Amongst Legends", GoalValue=1,  IsIncremental = false };

	private static readonly AchievementSocial   ACHIEVEMENT_SOCIAL_GRAND_CHAMPION =
		new AchievementSocial () { Id = "Grand Champion",  GoalValue=22, IsIncremental = false };

	#endregion

	#region IServerDataManager Functions

	public void load ()
	{
		// Returns silently when already set up or not yet ready, so the caller has to call load
		// again once the dependencies are ready.
		if (IsSetup || !IsReadyToLoad)
		{
			return;
		}

		RESTfulServerCallManager.send(RESTfulActionType.AchievementsGetAchievementsGrouped, on_get_achievements_grouped_listener);
	}

	public void setup ()
	{
		if (IsSetup)
		{
			return;
		}

		// shutdown removes these listeners again, so each setup should be paired with a shutdown.
		add_listeners();

		m_has_setup_seocial_achievements = false;

		IsSetup = false;
		AchievementGroups = new List<AchievementGroup>();

		if (!s_is_module_initialized && !Main.IsRunningUnitTests)
		{
			Singleton<AchievementsManager>.Instance.initialize("GCAchievementsAdapter");
			s_is_module_initialized = true;
		}
	}

	public void shutdown ()
	{
		remove_listeners();

		IsSetup = false;
		AchievementGroups = null;
		NumUnclaimedAchievements = 0;
		m_has_setup_seocial_achievements = false;

		if (!Main.IsRunningUnitTests)
		{
			Singleton<AchievementsManager>.Instance.clear_achievements();
		}

		if (m_is_polling)
		{
			CoroutineManager.Instance.stop_coroutine(this, POLL_COROUTINE_NAME);
			m_is_polling = false;
		}
	}

	#endregion

	#region Public Functions

	public void localize_strings ()
	{
		// Needs AchievementGroups to be non-null, which holds only between setup and shutdown.
		for (int i = 0, count = AchievementGroups.Count; i < count; i++)
		{
			AchievementGroups[i].localize_strings();
		}
	}

	public void refresh_achievements ()
	{
		// Every call moves the deadline. For example, calls at t=10 and t=12 lead to one refresh
		// at t=15 or later, because no second coroutine starts while one is running.
		m_next_poll_time = Main.CurrentTime + POLL_DELAY;
		if (!m_is_polling && !Main.IsRunningUnitTests)
		{
			m_is_polling = CoroutineManager.Instance.start_coroutine(this, POLL_COROUTINE_NAME, poll_coroutine());
		}
	}

	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public void debug_reset_achievements ()
	{
		// Calls compile away outside DEBUG and UNITY_EDITOR builds; once the server resets, a
		// delayed refresh fetches the new state.
		RESTfulServerCallManager.send(RESTfulActionType.DebugAchievementsResetAchievement, x => refresh_achievements());
	}

	#endregion

	#region Private Functions

	private void check_unclaimed_achievements ()
	{
		NumUnclaimedAchievements = 0;
		// Adds one for each group whose IsTierClaimable is true, so a group counts at most once.
		for (int i = AchievementGroups.Count, j = 0; j < i; j++)
		{
			if (AchievementGroups[j].IsTierClaimable)
			{
				NumUnclaimedAchievements++;
			}
		}

		// Raised after every recount, even when the number did not change.
		if (on_num_unclaimed_achievements_updated_event != null)
		{
			on_num_unclaimed_achievements_updated_event();
		}
	}

	private void add_listeners ()
	{
		AchievementGroup.on_achievement_tier_claimed_event += on_achievement_tier_claimed_listener;
		AchievementGroup.on_achievement_tier_claim_predicted_event += on_achievement_tier_claim_predicted_listener;
		AchievementsManager.on_achievement_progress_received_event += on_achievement_progress_received_listener;
		Battle.on_battle_quit_event += on_battle_quit_listener;
		CardInventory.on_inventory_updated_event += on_inventory_updated_listener;
		CardManager.on_card_inventory_update_finished_event += on_card_inventory_update_finished_listener;
		ChestBase.on_chest_open_event += on_chest_open_listener;
		ClanManager.on_clan_created_event += on_clan_created_listener;
		ClanManager.on_clan_joined_event += on_clan_joined_listener;
		Statistics.on_statistics_battle_changed_event += on_statistics_battle_changed_listener;
	}

	private void remove_listeners ()
	{
		AchievementGroup.on_achievement_tier_claimed_event -= on_achievement_tier_claimed_listener;
		AchievementGroup.on_achievement_tier_claim_predicted_event -= on_achievement_tier_claim_predicted_listener;
		AchievementsManager.on_achievement_progress_received_event -= on_achievement_progress_received_listener;
		Battle.on_battle_quit_event -= on_battle_quit_listener;
		CardInventory.on_inventory_updated_event -= on_inventory_updated_listener;
		CardManager.on_card_inventory_update_finished_event -= on_card_inventory_update_finished_listener;
		ChestBase.on_chest_open_event -= on_chest_open_listener;
		ClanManager.on_clan_created_event -= on_clan_created_listener;
		ClanManager.on_clan_joined_event -= on_clan_joined_listener;
		Statistics.on_statistics_battle_changed_event -= on_statistics_battle_changed_listener;
	}

	private void setup_achievements ()
	{
		if (!Main.IsRunningUnitTests)
		{
			var achievements = Singleton<AchievementsManager>.Instance.current_achievement_status;
			// With no status yet, this requests a refresh and leaves IsSetup false;
			// on_achievement_progress_received_listener finishes setup when the data arrives.
			if (achievements == null || achievements.Count == 0)
			{
				refresh_achievements();
				return;
			}

			update_social_achievements();

			for (int i = 0; i < AchievementGroups.Count; i++)
			{
				AchievementGroups[i].update(achievements);
			}
		}

		// Under unit tests the status lookup is skipped, and setup completes right away.
		check_unclaimed_achievements();

		IsSetup = true;

		// A refresh is scheduled even after a successful setup, so progress is fetched again after
		// POLL_DELAY.
		refresh_achievements();

		if (on_loaded_event != null)
		{
			on_loaded_event(this, true);
		}
	}

	private bool update_social_achievement(AchievementSocial achievement, int progress)
	{
		// For a non-incremental achievement, progress 250 against goal 20 sends value 1, and
		// progress 10 sends 0; an incremental one would send 250 itself.
		bool achievement_complete = progress >= achievement.GoalValue;

		int value = 0;
		if (achievement.IsIncremental)
		{
			value = progress;
		}
		else if (achievement_complete)
		{
			value = 1;
		}
	
		// The first pass registers each achievement with target GoalValue (incremental) or 1, plus
		// its current value, even when that is 0. Later passes send only non-zero values.
		if (!m_has_setup_seocial_achievements)
		{
			Singleton<AchievementsManager>.Instance.add_achievement(achievement.Id, 
																	achievement.IsIncremental ? achievement.GoalValue : 1,
																	value, 
																	string.Empty, 
																	false);
		}
		else if (value > 0)
		{
			Singleton<AchievementsManager>.Instance.update_progress(achievement.Id, value, false);
		}

		return achievement_complete;
	}

	private int update_social_achievements(AchievementSocial[] achievement_group, int progress)
	{
		var total_complete = 0;

		foreach (var it in achievement_group)
		{
			if (update_social_achievement(it, progress))
			{
				total_complete++;
			}
		}

		return total_complete;
	}

	private void update_social_achievements()
	{
		if (Main.IsRunningUnitTests)
		{
			return;
		}

		int num_achievements_complete = 0;

		num_achievements_complete += 
			update_social_achievements(ACHIEVEMENTS_SOCIAL_BATTLE_MASTERMIND, 
									   Main.PlayerRankingManager.BattlesWon);

		num_achievements_complete += 
			update_social_achievements(ACHIEVEMENTS_SOCIAL_BOUND_FOR_GLORY,
									   Main.PlayerProfileManager.LocalProfile.MaxArenaLevel);

		num_achievements_complete +=
			update_social_achievements(ACHIEVEMENTS_SOCIAL_DECK_ARCHITECT,
									   Main.CardManager.InventoryCount);

		num_achievements_complete +=
			update_social_achievements(ACHIEVEMENTS_SOCIAL_CHEST_COLLECTOR,
									   Statistics.NumChestsOpened);

		num_achievements_complete +=
			update_social_achievements(ACHIEVEMENTS_SOCIAL_DEMOLITION_EXPERT,
									   Statistics.NumTowersDestroyed);

		num_achievements_complete +=
			update_social_achievements(ACHIEVEMENTS_SOCIAL_TREASURE_HUNTER,
									   Statistics.NumChestsOpenedQuest);
		
		if (update_social_achievement(ACHIEVEMENT_SOCIAL_SOCIALIZER,
									  (MonoBehaviourSingleton<ClanManager>.Instance.HasClan) ? 1 : 0))
		{
			num_achievements_complete++;
		}
		
		//Has a legendary card
		bool owns_legendary = Main.CardManager.Inventory.Any(
			x => x.Value.Card.Rarity == CardRarity.Legendary);

		if (update_social_achievement(ACHIEVEMENT_SOCIAL_AMONGST_LEGENDS,
		                              owns_legendary ? 1 : 0))
		{
			num_achievements_complete++;
		}

		// Grand Champion's goal of 22 equals the count of all other social achievements
		// (3+5+3+3+3+3+1+1), so it completes only when every one of them is complete.
		update_social_achievement(ACHIEVEMENT_SOCIAL_GRAND_CHAMPION, num_achievements_complete);

		// Posts the queued registrations or updates to SocialAdapterName; the flag is set
		// afterwards, so the first full pass is the registration pass.
		Singleton<AchievementsManager>.Instance.post_data(SocialAdapterName);
		m_has_setup_seocial_achievements = true;
	}

	#endregion

	#region Coroutines

	private IEnumerator poll_coroutine ()
	{
		// WaitWhile re-checks every frame and waits until the player is out of battle and past the
		// deadline, which later refresh_achievements calls may keep pushing back.
		yield return new WaitWhile(() => (Main.BattleManager.IsInBattle || m_next_poll_time > Main.CurrentTime));

		Singleton<AchievementsManager>.Instance.refresh_data();
		// Cleared after refresh_data, so the next refresh_achievements call starts a fresh
		// coroutine.
		m_is_polling = false;
	}

	#endregion

	#region Listeners

	private void on_achievement_tier_claimed_listener (AchievementGroup achievement, int tier, bool success)
	{
		// Only a successful claim recounts and schedules a server refresh; a failed claim changes
		// nothing here.
		if (success)
		{
			check_unclaimed_achievements();
			refresh_achievements();
		}
	}

	private void on_achievement_tier_claim_predicted_listener (AchievementGroup achievement, int tier)
	{
		// Recounts at once so a predicted claim leaves NumUnclaimedAchievements before the server
		// confirms it.
		check_unclaimed_achievements();
	}

	private void on_achievement_progress_received_listener (string adapter_name, List<AchievementBase> changed_achievements)
	{
		// Ignored only when the manager is neither set up nor ready; when it is ready but not set
		// up, this data completes a setup that setup_achievements put off.
		if (!IsSetup && !IsReadyToLoad)
		{
			return;
		}

		for (int i = 0; i < AchievementGroups.Count; i++)
		{
			AchievementGroups[i].update(changed_achievements);
		}

		check_unclaimed_achievements();
		update_social_achievements();

		// A manager that is already set up stops here; otherwise this sets IsSetup and raises
		// on_loaded_event.
		if (IsSetup)
		{
			return;
		}

		IsSetup = true;

		if (on_loaded_event != null)
		{
			on_loaded_event(this, true);
		}
	}

	private void on_get_achievements_grouped_listener (object obj)
	{
		RESTfulServerCallBase call = obj as RESTfulServerCallBase;
		// Every failure path raises on_loaded_event with false and leaves IsSetup false, so load
		// can be called again.
		if (!RESTfulServerCallManager.validate_response(call))
		{
			if (on_loaded_event != null)
			{
				on_loaded_event(this, false);
			}
			return;
		}

		List<object> data;
		if (!DictHelper.try_get_object(call.ResponseData, KEY_ACHIEVEMENTS, out data, true))
		{
			if (on_loaded_event != null)
			{
				on_loaded_event(this, false);
			}
			return;
		}

		for (int i = 0; i < data.Count; i++)
		{
			var dict = data[i] as Dictionary<string, object>;
			if (dict == null)
			{
				if (on_loaded_event != null)
				{
					on_loaded_event(this, false);
				}
				return;
			}

			// Entries for which create returns null are skipped, while an entry that is not a
			// dictionary stops the whole load.
			var grouped_achievements = AchievementGroup.create(dict);
			if (grouped_achievements != null)
			{
				AchievementGroups.Add(grouped_achievements);
			}
		}
			
		setup_achievements();
	}

	/// <summary>
	/// Battle, card and inventory events only schedule a debounced server refresh; chest, clan and
	/// statistics events recompute the social achievements at once.
	/// </summary>
	private void on_battle_quit_listener (Battle battle, BattleQuitSource source)
	{
		refresh_achievements();
	}

	private void on_card_inventory_update_finished_listener (int num_new_cards)
	{
		refresh_achievements();
	}

	private void on_chest_open_listener (ChestBase chest, ChestRewardData data)
	{
		update_social_achievements();
	}

	private void on_clan_created_listener (bool success, Clan clan)
	{
		// Only a successful creation recomputes the social achievements.
		if (success)
		{
			update_social_achievements();
		}
	}

	private void on_clan_joined_listener (Clan clan)
	{
		update_social_achievements();
	}

	private void on_inventory_updated_listener (CardInventory card)
	{
		refresh_achievements();
	}

	private void on_statistics_battle_changed_listener ()
	{
		update_social_achievements();
	}

	#endregion
}
