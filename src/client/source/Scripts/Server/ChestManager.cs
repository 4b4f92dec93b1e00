/*
 * Keeps the client's view of the player's chests in sync with the server: free chests in a list
 * kept sorted by time left, ranked chests in a slot array, and one quest chest. Loading is a chain
 * of calls: setup() registers listeners and creates the collections, load() requests chest info,
 * setup_chest_info builds per-arena definitions, and a get-all request then fills the chests.
 * IsSetup turns true only after that first get-all succeeds, and on_loaded_event reports success
 * or failure of the chain. Afterwards, chest changes come from server pushes, battle rewards,
 * chest opens and a timed refresh driven by Update through m_time_refresh_chests. Static events
 * tell listeners which kind of chest changed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

public class ChestManager : MonoBehaviourSingleton<ChestManager>, IServerDataManager
{
	/// <summary>
	/// Used only as the starting capacity of FreeChests; update_free_chests adds every valid new
	/// chest regardless of this number.
	/// </summary>
	public const int NUM_FREE_CHEST_SLOTS = 2;

	public const string KEY_CARD_INVENTORY = "card_inventory";
	public const string KEY_CATEGORY = "category";
	public const string KEY_CHEST_TIME_REDUCTION_AMOUNT = "chest_time_reduction_amount";
	public const string KEY_CHEST_TIMER_VIDEOS_ACTIVE = "chest_timer_videos_active";
	public const string KEY_FREE = "free";
	public const string KEY_QUEST = "quest";
	public const string KEY_QUEST_COUNT = "quest_count";
	public const string KEY_RANKED = "ranked";
	public const string KEY_RESET_COUNT = "reset_count";
	public const string KEY_TIMER = "timer";
	private const string KEY_CHESTS = "chests";
	private const string KEY_CHESTS_WON = "chests_won";
	private const string KEY_CHEST_WON = "chest_won";

	[SerializeField]
	private List<QuestSpriteDefinition> m_quest_sprites;

	[SerializeField]
	private List<ChestResourceID> m_resource_ids_chest;

	/// <summary>
	/// Arena index (the position in the chest info list) to chest type to definition; null until
	/// setup_chest_info runs and again after shutdown.
	/// </summary>
	private Dictionary<int, Dictionary<ChestType, ChestDefinition>> m_definitions;

	/// <summary>
	/// Set by refresh_chests_internal and cleared at the top of on_chest_get_all_result, so only
	/// one polled get-all request is out at a time.
	/// </summary>
	private bool m_is_polling;

	/// <summary>
	/// Chest ids awarded in battle and already placed in their slot, oldest first; while an id is
	/// queued, get_non_pending_ranked_chest_at_slot hides that chest.
	/// </summary>
	private Queue<string> m_pending_ranked_chest_ids;

	private string m_formatted_timer_reduction_seconds = string.Empty;
	private bool m_timer_reduction_active;
	/// <summary>
	/// Never negative: setup_chest_info stores zero for non-positive server values.
	/// </summary>
	private UInt32 m_timer_reduction_seconds;

	public double FreeChestDuration { get; private set; }

	/// <summary>
	/// Time at which Update next forces a refresh; double.MaxValue means none is scheduled. Update
	/// functions only ever lower it, and Update resets it after firing.
	/// </summary>
	private double m_time_refresh_chests = double.MaxValue;

	public bool IsSetup { get; private set; }

	public ChestRanked[] RankedChests { get; private set; }
	public List<ChestFree> FreeChests { get; private set; }
	public int NumRankedChestSlots { get; private set; }
	public ChestQuest QuestChest { get; private set; }
	public int DebugQuestCount { get; private set; }
	public int DebugRankedCount { get; private set; }
	public string FormattedTimerReductionSeconds { get { return m_formatted_timer_reduction_seconds; } }
	public bool HasDeltaRewards
	{
		get
		{
			return FreeChests.Any(x => x.ContainsDeltaRewards);
		}
	}
	public event Action<IServerDataManager, bool> on_loaded_event;
	public bool IsReadyToLoad { get { return true; } }
	/// <summary>
	/// Also true before any ranked data arrives, since both counts are then 0.
	/// </summary>
	public bool IsRankedChestSlotsFull { get { return NumRankedChests == NumRankedChestSlots; } }
	public bool IsUnlockingRankedChest
	{
		get
		{
			bool result = false;
			// The loop ends at the first unlocking chest; empty slots count as not unlocking.
			for (int i = 0; i < RankedChests.Length && !result; ++i)
			{
				ChestRanked ranked_chest = RankedChests[i];
				result = ranked_chest != null && ranked_chest.IsUnlocking;
			}
			return result;
		}
	}
	public float NextFreeChestSecondsRemaining
	{
		get
		{
			// Relies on FreeChests being sorted by remaining seconds, so this is the locked chest
			// that finishes soonest; with no locked chest (including an empty list) the full
			// FreeChestDuration is returned.
			ChestFree next_chest = FreeChests.FirstOrDefault(x => x.IsLocked);
			return (float)(next_chest != null ? next_chest.UnlockSecondsRemaining : FreeChestDuration);
		}
	}
	/// <summary>
	/// Counts the free chests that are no longer locked.
	/// </summary>
	public int NumFreeChests { get { int result = 0; for (int i = 0; i < FreeChests.Count; ++i) { if (!FreeChests[i].IsLocked) { ++result; } } return result; } }
	public int NumPendingRankedChests { get { return m_pending_ranked_chest_ids.Count; } }
	/// <summary>
	/// Null entries are empty slots, and a null array counts as zero chests.
	/// </summary>
	public int NumRankedChests { get { int result = 0; int count = RankedChests != null ? RankedChests.Length : 0; for (int i = 0; i < count; ++i) { if (RankedChests[i] != null) { ++result; } } return result; } }
	/// <summary>
	/// After update_free_chests sorts the list, the first element is the one that unlocks soonest;
	/// null for an empty list.
	/// </summary>
	public double? TimeNextFreeChest { get { ChestFree next_free_chest = FreeChests.first(); return next_free_chest != null ? next_free_chest.TimeUnlock : null; } }
	public bool TimerReductionActive { get { return m_timer_reduction_active; } set { m_timer_reduction_active = value; } }
	public uint TimerReductionSeconds { get { return m_timer_reduction_seconds; } }
	/// <summary>
	/// Linear search of the inspector list; null when no entry matches the type.
	/// </summary>
	public ResourceID get_chest_resource_id(ChestType chest_type) { ChestResourceID id = m_resource_ids_chest.Find(x => x.ChestType == chest_type); return id != null ? id.ResourceID : null; }
	public string get_quest_sprite(ObjectiveType objective_type) { QuestSpriteDefinition def = m_quest_sprites.Find(x => x.ObjectiveType == objective_type); return def != null ? def.SpriteName : null; }
	/// <summary>
	/// Starts the loading chain (chest info, then all chests); does nothing once IsSetup is true.
	/// </summary>
	public void load() { if (!IsSetup && IsReadyToLoad) { RESTfulServerCallManager.send(RESTfulActionType.ChestGetChestInfo, on_get_chest_info_result); } }
	public void localize_strings() { if (RankedChests != null) { for (int i = 0; i < RankedChests.Length; ++i) { ChestRanked chest = RankedChests[i]; if (chest != null) { chest.localize_strings(); } } } if (FreeChests != null) { for (int i = 0; i < FreeChests.Count; ++i) { ChestFree chest = FreeChests[i]; if (chest != null) { chest.localize_strings(); } } } if (QuestChest != null) { QuestChest.localize_strings(); } }
	/// <summary>
	/// Must run before load so listeners and collections exist; after shutdown IsSetup is false, so
	/// this reinitialises.
	/// </summary>
	public void setup()
	{
		if (IsSetup)
		{
			return;
		}
		add_listeners();
		IsSetup = false;
		RankedChests = null;
		FreeChests = new List<ChestFree>(NUM_FREE_CHEST_SLOTS);
		m_pending_ranked_chest_ids = new Queue<string>(NumRankedChestSlots);
		m_time_refresh_chests = double.MaxValue;
	}
	/// <summary>
	/// Drops all chest state and definitions; subscribers to the static events stay attached.
	/// </summary>
	public void shutdown()
	{
		remove_listeners();
		IsSetup = false;
		RankedChests = null;
		FreeChests = null;
		QuestChest = null;
		m_pending_ranked_chest_ids = null;
		m_is_polling = false;
		m_definitions = null;
	}

	/// <summary>
	/// Polls only after the initial load has finished; refresh_chests_internal ignores the call
	/// while a poll is outstanding.
	/// </summary>
	public void refresh_chests()
	{
		if (!IsSetup)
		{
			return;
		}
		refresh_chests_internal();
	}
	/// <summary>
	/// Applies chest data already in hand, without a request.
	/// </summary>
	public void refresh_chests(IDictionary chests_data) { if (IsSetup) { update_chests(chests_data); } }
	/// <summary>
	/// Creates the quest chest on first data. Unlike update_quest_chests, the change event is
	/// raised even when apply_data fails.
	/// </summary>
	public void update_quest(IDictionary data) { if (data == null) { return; } if (QuestChest == null) { QuestChest = new ChestQuest(); } QuestChest.apply_data(data); if (on_quest_chest_change_event != null) { on_quest_chest_change_event(); } }
	/// <summary>
	/// These attributes strip every call site unless DEBUG or UNITY_EDITOR is defined.
	/// </summary>
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_add_ranked_chest(ChestType chest_type)
	{
		if (chest_type == ChestType.Invalid)
		{
			return;
		}
		// No request once every ranked slot holds a chest.
		if (NumRankedChests >= NumRankedChestSlots)
		{
			return;
		}

		Dictionary<string, object> post_params = new Dictionary<string, object>();
		post_params[KEY_CATEGORY] = KEY_RANKED;
		post_params["type"] = ChestBase.CHEST_TYPE_STRINGS[chest_type];
		// The token is built from the current time, so calls made at different times send
		// different tokens.
		post_params["battle_token"] = String.Format("debug_{0}", Main.CurrentTime);
		// on_debug_award_ranked_chest_result slots the returned chest and queues it as pending.
		RESTfulServerCallManager.send(RESTfulActionType.DebugChestAwardChest, post_params, on_debug_award_ranked_chest_result);
	}
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_open_all_ranked_chest() { if (NumRankedChests == 0) { return; } RESTfulServerCallManager.send(RESTfulActionType.DebugChestOpenAllChests, null, debug_open_all_ranked_chest_result); }
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_override_chest_type_timer_duration(ChestType chest_type, int duration)
	{
		Dictionary<string, object> post_params = new Dictionary<string, object>();
		// Here the category entry carries the chest type string, while the ranked award request
		// sends "ranked" instead. No result callback is given.
		post_params[KEY_CATEGORY] = ChestBase.CHEST_TYPE_STRINGS[chest_type];
		post_params[KEY_TIMER] = duration;
		RESTfulServerCallManager.send(RESTfulActionType.DebugChestSetTimer, post_params);
	}
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_on_chest_updated(ChestBase chest) { if (chest == null) { return; } if (chest is ChestFree) { if (on_free_chest_change_event != null) { on_free_chest_change_event(); } } else if (chest is ChestQuest) { if (on_quest_chest_change_event != null) { on_quest_chest_change_event(); } } else if (chest is ChestRanked) { if (on_ranked_chest_change_event != null) { on_ranked_chest_change_event(); } } }
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_fetch_quest_count() { if (!Main.IsRunningUnitTests) { RESTfulServerCallManager.send(RESTfulActionType.DebugChestResetQuestCount, null, debug_reset_quest_count_result); } }
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_reset_quest_count() { Dictionary<string, object> post_params = new Dictionary<string, object>(); post_params[KEY_RESET_COUNT] = true; RESTfulServerCallManager.send(RESTfulActionType.DebugChestResetQuestCount, post_params, debug_reset_quest_count_result); }
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_fetch_ranked_count() {
		if (!Main.IsRunningUnitTests) {
			RESTfulServerCallManager.send(RESTfulActionType.DebugChestSetWinCount, null, debug_set_ranked_count_result);
		}
	}
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_set_ranked_count(int new_count)
	{
		Dictionary<string, object> post_params = new Dictionary<string, object>();
		// Negative counts are clamped: -3 is sent as 0.
		post_params[KEY_CHESTS_WON] = Mathf.Max(0, new_count);
		RESTfulServerCallManager.send(RESTfulActionType.DebugChestSetWinCount, post_params, debug_set_ranked_count_result);
	}
	[Conditional("UNITY_EDITOR")]
	public void editor_validate() { for (int i = 0; i < m_resource_ids_chest.Count; ++i) { if (m_resource_ids_chest[i].ChestType == ChestType.Invalid) { } } }

	/// <summary>
	/// Expects the chests under the "chests" key; a missing or non-dictionary value leaves all
	/// state unchanged.
	/// </summary>
	public void apply_data(IDictionary data)
	{
		if (!data.Contains(KEY_CHESTS))
		{
			return;
		}
		IDictionary chests_data = data[KEY_CHESTS] as IDictionary;
		if (chests_data == null)
		{
			return;
		}
		update_chests(chests_data);
	}
	/// <summary>
	/// Updates or creates the chest object but does not place it in RankedChests.
	/// </summary>
	public void apply_ranked_chest_data(IDictionary data) { update_ranked_chest(data); }
	/// <summary>
	/// Must subscribe exactly the handlers remove_listeners unsubscribes, or shutdown leaves
	/// handlers attached.
	/// </summary>
	void add_listeners() { BattleManager.on_battle_rewards_available_event += on_battle_rewards_available_listener; BattleManager.on_match_making_end_event += on_match_making_end_listener; ChestBase.on_chest_open_event += on_chest_open_listener; RESTfulNotificationManager.on_get_restful_notifications_event += on_get_restful_notifications_listener; }
	void remove_listeners() { BattleManager.on_battle_rewards_available_event -= on_battle_rewards_available_listener; BattleManager.on_match_making_end_event -= on_match_making_end_listener; ChestBase.on_chest_open_event -= on_chest_open_listener; RESTfulNotificationManager.on_get_restful_notifications_event -= on_get_restful_notifications_listener; }

	/// <summary>
	/// Requires RankedChests to exist. Overwrites whatever occupies the slot; with 4 slots, slot 4
	/// or -1 returns false and nothing changes.
	/// </summary>
	public bool add_ranked_chest_to_slot(ChestRanked chest_to_add)
	{
		int slot = chest_to_add.SlotNumber;
		if (0 <= slot && slot < RankedChests.Length)
		{
			RankedChests[slot] = chest_to_add;
			return true;
		}
		return false;
	}
	/// <summary>
	/// Null for an out-of-range slot, an empty slot, or a chest whose id is still queued as
	/// pending.
	/// </summary>
	public ChestRanked get_non_pending_ranked_chest_at_slot(int slot)
	{
		ChestRanked unlocked_chest;
		if (0 <= slot && slot < RankedChests.Length)
		{
			ChestRanked chest_at_index = RankedChests[slot];
			if (chest_at_index == null || m_pending_ranked_chest_ids.Contains(chest_at_index.ChestID))
			{
				unlocked_chest = null;
			}
			else
			{
				unlocked_chest = chest_at_index;
			}
		}
		else
		{
			unlocked_chest = null;
		}
		return unlocked_chest;
	}
	/// <summary>
	/// The queue must not be empty, since Queue.Dequeue throws otherwise. The id is removed even
	/// when no slot holds it, in which case -1 is returned.
	/// </summary>
	public int dequeue_pending_chest_and_get_slot()
	{
		string chest_id = m_pending_ranked_chest_ids.Dequeue();
		for (int i = 0; i < RankedChests.Length; ++i)
		{
			ChestRanked chest = RankedChests[i];
			if (chest != null && chest.ChestID == chest_id)
			{
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Needs chest info loaded first; returns null for an unknown arena or a type the arena does
	/// not define.
	/// </summary>
	public ChestDefinition get_chest_definition(int arena, ChestType chest_type)
	{
		Dictionary<ChestType, ChestDefinition> types = null;
		if (!m_definitions.TryGetValue(arena, out types))
		{
			return null;
		}
		ChestDefinition definition = null;
		if (types.TryGetValue(chest_type, out definition))
		{
			return definition;
		}
		return null;
	}
	/// <summary>
	/// The chest is slotted before being queued. An invalid slot skips both steps, and an id
	/// already queued is not queued or announced again.
	/// </summary>
	void add_pending_ranked_chest(ChestRanked chest)
	{
		string chest_id = chest.ChestID;
		if (add_ranked_chest_to_slot(chest))
		{
			if (!m_pending_ranked_chest_ids.Contains(chest_id))
			{
				m_pending_ranked_chest_ids.Enqueue(chest_id);
				if (on_pending_ranked_chest_added_event != null) { on_pending_ranked_chest_added_event(chest); }
			}
		}
	}

	/// <summary>
	/// Unlike refresh_chests_internal, this sends even while a poll is outstanding and does not set
	/// m_is_polling.
	/// </summary>
	public void get_chests_from_server() { RESTfulServerCallManager.send(RESTfulActionType.ChestGetAllChests, on_chest_get_all_result); }
	void refresh_chests_internal() { if (m_is_polling) { return; } m_is_polling = true; RESTfulServerCallManager.send(RESTfulActionType.ChestGetAllChests, on_chest_get_all_result); }
	/// <summary>
	/// Sections go in order free, ranked, quest; any section whose value is not of the expected
	/// type is skipped.
	/// </summary>
	void update_chests(IDictionary chests) { Dictionary<string, object> chests_free = chests[KEY_FREE] as Dictionary<string, object>; if (chests_free != null) { update_free_chests(chests_free); } Dictionary<string, object> chests_ranked = chests[KEY_RANKED] as Dictionary<string, object>; if (chests_ranked != null) { update_ranked_chests(chests_ranked); } List<object> chests_quest = chests[KEY_QUEST] as List<object>; if (chests_quest != null) { update_quest_chests(chests_quest); } }
	/// <summary>
	/// Reads the "chest" entry, updates or creates the ranked chest, and slots it as pending when
	/// its slot number is in range.
	/// </summary>
	void on_debug_award_ranked_chest_result(object obj) { RESTfulServerCallBase call = obj as RESTfulServerCallBase; if (!RESTfulServerCallManager.validate_response(call)) { return; } IDictionary chest_data = null; if (!DictHelper.try_get_object(call.ResponseData, "chest", out chest_data, true)) { return; } ChestRanked chest_to_add = update_ranked_chest(chest_data); if (!RankedChests.is_index_valid(chest_to_add.SlotNumber)) { return; } add_pending_ranked_chest(chest_to_add); }
	/// <summary>
	/// One response also carries player resources and card inventory, which are passed to their
	/// managers with the chest as the source.
	/// </summary>
	void debug_open_all_ranked_chest_result(object obj) { RESTfulServerCallBase call = obj as RESTfulServerCallBase; if (!RESTfulServerCallManager.validate_response(call)) { return; } IDictionary chests = call.ResponseData[KEY_CHESTS] as IDictionary; if (chests != null) { Dictionary<string, object> ranked_chest = chests[KEY_RANKED] as Dictionary<string, object>; if (ranked_chest != null) { update_ranked_chests(ranked_chest); } } MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(call.ResponseData, PlayerResourceSource.Chest, false); Dictionary<string, object> card_inventory_dict = call.ResponseData[KEY_CARD_INVENTORY] as Dictionary<string, object>; if (card_inventory_dict != null) { Main.CardManager.apply_inventory_data(card_inventory_dict, CardInventorySource.Chest, null); } }

	void debug_reset_quest_count_result(object obj) { RESTfulServerCallBase call = obj as RESTfulServerCallBase; if (!RESTfulServerCallManager.validate_response(call)) { return; } int quest_count = 0; if (DictHelper.try_get_int(call.ResponseData, KEY_QUEST_COUNT, out quest_count, true)) { DebugQuestCount = quest_count; } }
	void debug_set_ranked_count_result(object obj) { RESTfulServerCallBase call = obj as RESTfulServerCallBase; if (!RESTfulServerCallManager.validate_response(call)) { return; } int chest_won = 0; if (DictHelper.try_get_int(call.ResponseData, KEY_CHEST_WON, out chest_won, true)) { DebugRankedCount = chest_won; } }
	/// <summary>
	/// Handles every get-all response, both the one that finishes the initial load and later
	/// refreshes.
	/// </summary>
	void on_chest_get_all_result(object obj)
	{
		// Cleared first so every exit path, including failures, allows the next poll.
		m_is_polling = false;
		RESTfulServerCallBase call = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(call, KEY_CHESTS))
		{
			// Failure is reported only while the initial load is still pending; later failed
			// refreshes return silently.
			if (!IsSetup && on_loaded_event != null) { on_loaded_event(this, false); }
			return;
		}
		IDictionary chests_data = call.ResponseData[KEY_CHESTS] as IDictionary;
		if (chests_data == null)
		{
			if (!IsSetup && on_loaded_event != null) { on_loaded_event(this, false); }
			return;
		}
		update_chests(chests_data);
		MonoBehaviourSingleton<RESTfulNotificationManager>.Instance.timestamp_notification(RESTfulNotificationTypes.Chests, call);
		// Later refreshes end here, so on_loaded_event fires once per setup.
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
	/// <summary>
	/// Parses chest info: timer-reduction settings, then a list with one dictionary per arena
	/// mapping type strings to definitions. Returns false on any malformed arena or definition.
	/// </summary>
	bool setup_chest_info(object obj)
	{
		RESTfulServerCallBase call = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(call, KEY_CHESTS))
		{
			return false;
		}
		DictHelper.try_get_bool(call.ResponseData, KEY_CHEST_TIMER_VIDEOS_ACTIVE, out m_timer_reduction_active, true);
		int chest_reduction_amount;
		DictHelper.try_get_int(call.ResponseData, KEY_CHEST_TIME_REDUCTION_AMOUNT, out chest_reduction_amount, true);

		// For example, 30 is stored as 30 and -5 or 0 as 0.
		if (chest_reduction_amount > 0)
		{
			m_timer_reduction_seconds = (uint)chest_reduction_amount;
		}
		else
		{
			m_timer_reduction_seconds = 0;
		}

		m_formatted_timer_reduction_seconds = StringDefinitions.build_timer_chest_duration(m_timer_reduction_seconds);

		IList chest_arenas = call.ResponseData[KEY_CHESTS] as IList;
		if (chest_arenas == null)
		{
			return false;
		}
		m_definitions = new Dictionary<int, Dictionary<ChestType, ChestDefinition>>(chest_arenas.Count);
		// Arenas are numbered by list position, so the first element is arena 0.
		int arena = 0;
		foreach (object arena_object in chest_arenas)
		{
			IDictionary arena_chests = arena_object as IDictionary;
			if (arena_chests == null)
			{
				return false;
			}
			Dictionary<ChestType, ChestDefinition> types = new Dictionary<ChestType, ChestDefinition>(arena_chests.Count);
			foreach (DictionaryEntry curr_entry in arena_chests)
			{
				string chest_type_string = curr_entry.Key as string;
				ChestType chest_type = ChestType.Invalid;
				// Unknown or empty type keys are skipped, but a non-dictionary definition aborts
				// the whole parse, leaving earlier arenas already stored.
				if (string.IsNullOrEmpty(chest_type_string) || !ChestBase.CHEST_TYPES.TryGetValue(chest_type_string, out chest_type))
				{
					continue;
				}
				IDictionary definition = curr_entry.Value as IDictionary;
				if (definition == null)
				{
					return false;
				}
				types[chest_type] = new ChestDefinition(arena, chest_type, definition);
				if (chest_type == ChestType.Free)
				{
					// Overwritten for each arena that defines a free chest, so the last such
					// arena's duration wins.
					FreeChestDuration = types[chest_type].UnlockDuration;
				}
			}
			m_definitions[arena] = types;
			++arena;
		}
		return true;
	}
	/// <summary>
	/// On success the chain continues with the get-all request; on failure the load is reported as
	/// failed.
	/// </summary>
	void on_get_chest_info_result(object obj) { if (setup_chest_info(obj)) { refresh_chests_internal(); } else if (on_loaded_event != null) { on_loaded_event(this, false); } }
	/// <summary>
	/// Merges server entries into FreeChests by chest id, keeps the list sorted, and may schedule
	/// the next refresh.
	/// </summary>
	void update_free_chests(Dictionary<string, object> chests)
	{
		foreach (KeyValuePair<string, object> curr_entry in chests)
		{
			IDictionary chest_data = curr_entry.Value as IDictionary;
			if (chest_data == null)
			{
				continue;
			}
			string chest_id = chest_data["chest_id"] as string;
			if (string.IsNullOrEmpty(chest_id))
			{
				continue;
			}

			// Data and/or diff-based response
			bool is_new_chest = false;
			// Existing objects are updated in place, so references held elsewhere stay current;
			// chests missing from the response are not removed here.
			ChestFree free_chest = FreeChests.Find(x => x.ChestID == chest_id);
			if (free_chest == null)
			{
				free_chest = new ChestFree();
				is_new_chest = true;
			}
			// A new chest joins the list only if its data parsed.
			if (free_chest.apply_data(chest_data) && is_new_chest)
			{
				FreeChests.Add(free_chest);
			}
		}
		// Ascending order puts the chest that unlocks soonest first, which the first-element and
		// first-locked lookups depend on.
		FreeChests.Sort((x, y) => x.UnlockSecondsRemaining.CompareTo(y.UnlockSecondsRemaining));
		if (FreeChests.Count > 0)
		{
			if (FreeChests[0].TimeUnlock.HasValue)
			{
				// Schedules a refresh 60 before the earliest unlock. With unlock 1000 and now 800,
				// the refresh at 940 is after 860, so it is kept if earlier than the current
				// schedule; with now 900, 940 is not after 960, so it is skipped.
				double time_refresh_chests = FreeChests[0].TimeUnlock.Value - 60d;

				if ((time_refresh_chests > Main.CurrentTime + 60d) && (time_refresh_chests < m_time_refresh_chests))
				{
					m_time_refresh_chests = time_refresh_chests;
				}
			}
		}
		// Raised after every merge, even when nothing changed.
		if (on_free_chest_change_event != null) { on_free_chest_change_event(); }
	}
	void update_quest_chests(List<object> chests)
	{
		// Only the first entry is used; the change event fires only when it parses.
		if (chests == null || chests.Count == 0) { return; }
		if (QuestChest == null) { QuestChest = new ChestQuest(); }
		if (!QuestChest.apply_data(chests[0] as IDictionary)) { return; }
		if (on_quest_chest_change_event != null) { on_quest_chest_change_event(); }
	}
	void update_ranked_chests(Dictionary<string, object> chests)
	{
		// The slot count is the number of entries the server sends.
		NumRankedChestSlots = chests.Count;
		ChestRanked[] ranked_chests_new = new ChestRanked[NumRankedChestSlots];
		foreach (KeyValuePair<string, object> curr_chest in chests)
		{
			Dictionary<string, object> chest_data = curr_chest.Value as Dictionary<string, object>;
			ChestRanked chest = update_ranked_chest(chest_data);
			if (chest == null)
			{
				continue;
			}
			// Chests with an out-of-range slot are dropped; two entries with the same slot leave
			// the later one in place.
			if (ranked_chests_new.is_index_valid(chest.SlotNumber))
			{
				ranked_chests_new[chest.SlotNumber] = chest;
			}
		}
		// The array is kept when its length matches, so code holding RankedChests sees the new
		// contents; slots absent from the data become null.
		if (RankedChests == null || RankedChests.Length != NumRankedChestSlots)
		{
			RankedChests = new ChestRanked[NumRankedChestSlots];
		}
		for (int i = 0; i < RankedChests.Length; ++i)
		{
			RankedChests[i] = ranked_chests_new[i];
		}
		if (on_ranked_chest_change_event != null) { on_ranked_chest_change_event(); }
	}
	/// <summary>
	/// Looks the chest up by id so an existing object is updated rather than replaced; a new object
	/// is returned but not stored in the array here. Returns null on missing id or failed parse.
	/// </summary>
	ChestRanked update_ranked_chest(IDictionary chest_data)
	{
		if (chest_data == null)
		{
			return null;
		}
		string chest_id = chest_data["chest_id"] as string;
		if (string.IsNullOrEmpty(chest_id))
		{
			return null;
		}
		ChestRanked ranked_chest = null;
		if (RankedChests != null)
		{
			ranked_chest = Array.Find(RankedChests, x => (x != null && x.ChestID == chest_id));
		}
		if (ranked_chest == null)
		{
			ranked_chest = new ChestRanked();
		}
		if (!ranked_chest.apply_data(chest_data))
		{
			return null;
		}

		// Check if we should try to get a fresh update from the server
		if (ranked_chest.TimeUnlock.HasValue)
		{
			double time_refresh_chests = ranked_chest.TimeUnlock.Value - 60d;

			if ((time_refresh_chests > Main.CurrentTime + 60d) && (time_refresh_chests < m_time_refresh_chests))
			{
				m_time_refresh_chests = time_refresh_chests;
			}
		}		

		return ranked_chest;
	}
	/// <summary>
	/// After a successful match, preloads the chest widget for the chest the battle might award, if
	/// a valid resource is mapped for it.
	/// </summary>
	void on_match_making_end_listener(OnMatchMakingEndEventData on_match_making_end_event_data) { MatchMakingResult result = on_match_making_end_event_data.Result; if (result != MatchMakingResult.Success) { return; } if (Main.BattleManager.PotentialChestReward == ChestType.Invalid) { return; } ResourceID chest_id = get_chest_resource_id(Main.BattleManager.PotentialChestReward); if (chest_id != null && chest_id.IsValid) { ResourceManager.preload<WidgetChest>(chest_id, null); } }
	/// <summary>
	/// A chest won in battle is slotted and queued as pending.
	/// </summary>
	void on_battle_rewards_available_listener(BattleRewards rewards) { if (rewards.Chest != null) { add_pending_ranked_chest(rewards.Chest); } }
	/// <summary>
	/// Removes the opened chest locally and raises its change event at once, then fetches the full
	/// state to resync.
	/// </summary>
	void on_chest_open_listener(ChestBase chest, ChestRewardData data) { if (chest is ChestFree) { FreeChests.Remove(chest as ChestFree); if (on_free_chest_change_event != null) { on_free_chest_change_event(); } } else if (chest is ChestQuest) { QuestChest = null; if (on_quest_chest_change_event != null) { on_quest_chest_change_event(); } } else if (chest is ChestRanked) { ChestRanked ranked_chest = chest as ChestRanked; RankedChests[ranked_chest.SlotNumber] = null; if (on_ranked_chest_change_event != null) { on_ranked_chest_change_event(); } } get_chests_from_server(); }
	/// <summary>
	/// A server notification about chests triggers a polled refresh.
	/// </summary>
	void on_get_restful_notifications_listener(RESTfulNotificationsEventData data) { if (data.has_notification(RESTfulNotificationTypes.Chests)) { refresh_chests(); } }

	/// <summary>
	/// Static, so subscriptions outlive shutdown and setup.
	/// </summary>
	public static event Action on_free_chest_change_event;
	public static event Action<ChestRanked> on_pending_ranked_chest_added_event;
	public static event Action on_quest_chest_change_event;
	public static event Action on_ranked_chest_change_event;

	void Update()
	{
		// Check to refresh chests
		if (!IsSetup || m_is_polling || (Main.CurrentTime < m_time_refresh_chests))
        {
            return;
        }

        // Cleared before refreshing so this fires once; only unlock times in the new response can
        // schedule the next one.
        m_time_refresh_chests = Double.MaxValue;
        refresh_chests();
	}
	void Awake() { MonoBehaviourSingleton<ChestManager>.Instance = this; }

	/// <summary>
	/// Inspector entry mapping a chest type to the resource used to load its widget.
	/// </summary>
	[Serializable]
	class ChestResourceID
	{
		[SerializeField]
		ResourceID m_resource_id = null;
		[SerializeField]
		ChestType m_chest_type = ChestType.Invalid;
		public ChestType ChestType { get { return m_chest_type; } }
		public ResourceID ResourceID { get { return m_resource_id; } }
	}

	/// <summary>
	/// Inspector entry mapping a quest objective type to a sprite name, read by get_quest_sprite.
	/// </summary>
	[Serializable]
	class QuestSpriteDefinition
	{
		[SerializeField]
		string m_sprite_name = null;

		[SerializeField]
		ObjectiveType m_objective_type = ObjectiveType.Invalid;

		public ObjectiveType ObjectiveType { get { return m_objective_type; } }
		public string SpriteName { get { return m_sprite_name; } }
	}
}
