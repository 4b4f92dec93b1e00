/*
 * Client-side model of a chest built from server records. A static table maps server type strings
 * to `ChestType`, and a reverse table maps them back. `apply_data` checks a record and copies it
 * in, then resolves the chest's `Definition` from `ChestManager` by arena and type. The unlock
 * properties compare the stored server unlock time with `Main.CurrentTime`, or fall back to the
 * definition's full duration when no timer is running. `open` raises a start event and sends an
 * award request; its callback applies currencies and cards, then raises the open event. Subclasses
 * hook in through `get_chest_data`, `on_open_complete` and the virtual properties.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

public abstract class ChestBase
{
	static ChestBase()
	{
		// Each server string maps to exactly one type because `Add` throws on a duplicate key;
		// `CHEST_TYPE_STRINGS` is derived from this table, so only this table needs editing.
		var types = new Dictionary<string, ChestType>();
		types.Add("free", ChestType.Free);
		types.Add("delta", ChestType.FreeDelta);
		types.Add("quest", ChestType.Quest);
		types.Add("wooden", ChestType.Wooden);
		types.Add("silver", ChestType.Silver);
		types.Add("silver+", ChestType.SilverPlus);
		types.Add("quicksilver", ChestType.QuickSilver);
		types.Add("quicksilver+", ChestType.QuickSilverPlus);
		types.Add("gold", ChestType.Gold);
		types.Add("gold+", ChestType.GoldPlus);
		types.Add("giant", ChestType.Giant);
		types.Add("giant+", ChestType.GiantPlus);
		types.Add("mythic", ChestType.Mythic);
		types.Add("mythic+", ChestType.MythicPlus);
		types.Add("diamond", ChestType.Diamond);
		types.Add("diamond+", ChestType.DiamondPlus);
		types.Add("Chest1", ChestType.Tutorial01);
		types.Add("Chest2", ChestType.Tutorial02);
		types.Add("Chest3", ChestType.Tutorial03);
		types.Add("Chest4", ChestType.Tutorial04);
		types.Add("Chest5", ChestType.Tutorial05);
		types.Add("Chest6", ChestType.Tutorial06);
		CHEST_TYPES = types;
		CHEST_TYPE_STRINGS = DictHelper.transpose(CHEST_TYPES, default(EnumEqualityComparer<ChestType>));
	}

	/// Event emitted when a chest is opened (which is immediate, card interaction is not a part of it).
	public static event Action<ChestBase, ChestRewardData> on_chest_open_event;
	/// Event emitted when clicking the start button of an avaiable chest.
	public static event Action<ChestBase> on_chest_open_started_event;

	public const string GAME_OBJECT_NAME = "Chest";
	public const string KEY_ARENA = "arena";
	public const string KEY_CAN_UPGRADE = "can_upgrade";
	public const string KEY_CARD_INVENTORY = "card_inventory";
	public const string KEY_CATEGORY = "category";
	public const string KEY_CHEST = "chest";
	public const string KEY_CHEST_ID = "chest_id";
	public const string KEY_DISPLAY_AT = "display_at";
	public const string KEY_EXTERNAL_REWARDS_PENDING = "external_rewards_pending";
	public const string KEY_EXTERNAL_REWARDS_PENDING_TIME_REDUCTION = "external_rewards_pending_time_reduction";
	public const string KEY_INDEX = "index";
	public const string KEY_ITEMS = "items";
	public const string KEY_OPENS_AT = "opens_at";
	public const string KEY_TIMER = "timer";
	public const string KEY_TYPE = "type";
	/// <summary>
	/// Stripped from the index string to get the slot number, e.g. "slot3" gives `SlotNumber` 3.
	/// </summary>
	const string SLOT_PREFIX = "slot";
	public static readonly Dictionary<string, ChestType> CHEST_TYPES;
	public static readonly Dictionary<ChestType, string> CHEST_TYPE_STRINGS;
	/// <summary>
	/// Server time at which the chest unlocks; null when the record's display_at is negative, which
	/// means no timer is running.
	/// </summary>
	protected double? m_time_unlock_server;
	private bool m_can_upgrade = false;
	private bool m_is_external_offer_pending_timer_reduction = false;
	private bool m_is_external_offer_pending_upgrade = false;

	protected ChestBase()
	{
	}

	public bool CanUpgrade
	{
		get { return m_can_upgrade; }
	}

	public bool IsExternalOfferPendingTimerReduction
	{
		get { return m_is_external_offer_pending_timer_reduction; }
	}

	public bool IsExternalOfferPendingUpgrade
	{
		get { return m_is_external_offer_pending_upgrade; }
	}

	public virtual ChestType ChestType {get; private set;}
	public int Arena {get; private set;}
	public string Category {get; private set;}
	public string ChestID {get; private set;}
	public string ChestTypeServerString {get; private set;}
	public ChestDefinition Definition {get; private set;}
	public string Index {get; private set;}
	public bool IsTimerSkipped {get; protected set;}
	public int SlotNumber {get; private set;}
	public string Type {get; private set;}

	public virtual bool IsLocked
	{
		get
		{
			// With no timer, `UnlockSecondsRemaining` returns the full unlock duration, so a chest
			// with a nonzero duration counts as locked until its timer runs out.
			return UnlockSecondsRemaining > 0;
		}
	}

	public string DisplayName
	{
		get
		{
			// Throws until a successful `apply_data` has set `Definition`.
			return Definition.DisplayName;
		}
	}

	public bool IsUnlocking
	{
		get
		{
			// True only while a timer is running and has not expired, e.g. unlock time 1090 at
			// current time 1000; a chest with no timer can be locked without unlocking.
			return m_time_unlock_server.HasValue && UnlockSecondsRemaining > 0;
		}
	}

	/// Easy wrapper to check if a nullable field actually has a meaningful value.
	public double? TimeUnlock
	{
		get
		{
			return m_time_unlock_server.HasValue ? m_time_unlock_server.Value : (double?)null;
		}
	}

	/// Positive, meaningful value if the chest is unlocking/locked.
	public double UnlockSecondsRemaining
	{
		get
		{
			// With unlock time 1090 and current time 1000 this gives 90; once the time has passed
			// the value turns negative, so `IsLocked` becomes false.
			var time_unlock = TimeUnlock;
			double unlock_time = time_unlock.HasValue ?
				(time_unlock.Value - Main.CurrentTime) : (double)this.UnlockDuration;
			return unlock_time;
		}
	}

	public bool IsLargeChest
	{
		get
		{
			return is_large(ChestType);
		}
	}

	public bool IsPlusChest
	{
		get
		{
			switch (this.ChestType)
			{
				case ChestType.SilverPlus:
				case ChestType.GoldPlus:
				case ChestType.GiantPlus:
				case ChestType.MythicPlus:
				case ChestType.DiamondPlus:
				case ChestType.QuickSilverPlus:
				{
					return true;
				}
				default:
				{
					return false;
				}
			}
		}
	}

	public bool IsTutorialChest
	{
		get
		{
			return is_tutorial_chest(ChestType);
		}
	}

	public virtual uint UnlockDuration
	{
		get
		{
			return (uint)Definition.UnlockDuration;
		}
	}

	public static bool is_tutorial_chest(ChestType chest_type)
	{
		switch (chest_type)
		{
			case ChestType.Tutorial01:
			case ChestType.Tutorial02:
			case ChestType.Tutorial03:
			case ChestType.Tutorial04:
			case ChestType.Tutorial05:
			case ChestType.Tutorial06:
			{
				return true;
			}
			default:
			{
				return false;
			}
		}
	}

	public static bool is_large(ChestType chest_type)
	{
		switch (chest_type)
		{
			case ChestType.Giant:
			case ChestType.GiantPlus:
			case ChestType.Mythic:
			case ChestType.MythicPlus:
			case ChestType.Diamond:
			case ChestType.DiamondPlus:
			{
				return true;
			}
			default:
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Returns false on a missing key, an empty or mismatched chest id, an unknown type, an
	/// unreadable display_at, or a missing definition; fields assigned before the failing check
	/// keep their new values.
	/// </summary>
	public virtual bool apply_data(System.Collections.IDictionary data)
	{
		if (data == null || !DictHelper.contains_all_keys(data,
			KEY_ARENA,
			KEY_CATEGORY,
			KEY_CHEST_ID,
			KEY_DISPLAY_AT,
			KEY_OPENS_AT,
			KEY_TYPE))
		{
			return false;
		}

		string chest_id = data[KEY_CHEST_ID] as string;
		if (string.IsNullOrEmpty(chest_id))
		{
			return false;
		}

		// If the chest id is set, make sure the chest_id agrees. Else, accept it.
		if (string.IsNullOrEmpty(ChestID))
		{
			ChestID = chest_id;
		}
		else if (ChestID != chest_id)
		{
			return false;
		}

		// If "type" is empty, the type string is read from the "chests" entry instead.
		ChestTypeServerString = data[KEY_TYPE] as string;
		if (string.IsNullOrEmpty(ChestTypeServerString))
		{
			ChestTypeServerString = data["chests"] as string;
		}
		if (string.IsNullOrEmpty(ChestTypeServerString))
		{
			return false;
		}
		ChestType chest_type;
		if (!CHEST_TYPES.TryGetValue(ChestTypeServerString, out chest_type))
		{
			return false;
		}
		this.ChestType = chest_type;

		Category = data[KEY_CATEGORY] as string;
		// `Type` keeps the raw "type" field, which can differ from `ChestTypeServerString` when
		// the fallback entry was used.
		Type = data[KEY_TYPE] as string;

		double display_time;
		if (!DictHelper.try_get_double(data, KEY_DISPLAY_AT, out display_time))
		{
			return false;
		}
		if (display_time >= 0)
		{
			m_time_unlock_server = display_time;
		}
		else
		{
			m_time_unlock_server = null;
		}

		// The definition depends on both arena and chest type; if `ChestManager` has none for that
		// pair, the record is rejected.
		this.Arena = Convert.ToInt32(data[KEY_ARENA]);
		Definition = MonoBehaviourSingleton<ChestManager>.Instance.get_chest_definition(this.Arena, ChestType);
		if (Definition == null)
		{
			return false;
		}

		string index;
		// The index is optional; the text after the "slot" prefix must be numeric, or
		// `Convert.ToInt32` throws.
		if (DictHelper.try_get_object(data, KEY_INDEX, out index, false))
		{
			SlotNumber = Convert.ToInt32(index.Substring(SLOT_PREFIX.Length));
			Index = index;
		}

		// Optional flags read from the record: whether an upgrade is allowed, and whether external
		// upgrade or timer-reduction rewards are pending.
		DictHelper.try_get_bool(data, KEY_CAN_UPGRADE, out m_can_upgrade);
		DictHelper.try_get_bool(data, KEY_EXTERNAL_REWARDS_PENDING, out m_is_external_offer_pending_upgrade);
		DictHelper.try_get_bool(data, KEY_EXTERNAL_REWARDS_PENDING_TIME_REDUCTION, out m_is_external_offer_pending_timer_reduction);

		return true;
	}

	/// <summary>
	/// The start event fires before the request is sent, so listeners can show the unpacking UI
	/// while the server answers; the rewards arrive in `on_chest_award_items_finished`.
	/// </summary>
	public void open()
	{
		// Show the unpacking UI.
		if (on_chest_open_started_event != null)
		{
			on_chest_open_started_event(this);
		}

		Dictionary<string, object> data = get_chest_data();
		RESTfulServerCallManager.send(RESTfulActionType.ChestAwardItems, data, this.on_chest_award_items_finished);
	}

	public virtual void localize_strings()
	{
	}

	/// For debugging purpose only; do not use in release code.
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_set_unlock_seconds_remaining(double time)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_CHEST_ID] = ChestID;
		data[KEY_CATEGORY] = Category;
		data[KEY_TIMER] = time;
		RESTfulServerCallManager.send(RESTfulActionType.DebugChestSetTimer, data, this.on_debug_set_unlock_seconds_remaining_result);
	}

	/// <summary>
	/// Identifies the chest to the server by id, category and server type string; overrides can add
	/// fields for their own chest kinds.
	/// </summary>
	public virtual Dictionary<string, object> get_chest_data()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add(KEY_CHEST_ID, ChestID);
		data.Add(KEY_CATEGORY, Category);
		data.Add(KEY_TYPE, ChestTypeServerString);

		return data;
	}

	protected virtual void on_open_complete()
	{
	}

	private void on_chest_award_items_finished(object obj)
	{
		var msg = obj as RESTfulServerCallBase;

		// The response must carry currencies, the card inventory and the items, or nothing is
		// applied.
		if (!RESTfulServerCallManager.validate_response(msg, "currencies", KEY_CARD_INVENTORY, KEY_ITEMS))
		{
			return;
		}

		// Currencies are applied before the card inventory is checked, so a non-dictionary
		// inventory leaves them applied while skipping the cards, `on_open_complete` and the
		// event.
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(msg.ResponseData, PlayerResourceSource.Chest);

		var card_inventory_data = msg.ResponseData[KEY_CARD_INVENTORY] as Dictionary<string, object>;
		if (card_inventory_data == null)
		{
			return;
		}
		Main.CardManager.apply_inventory_data(card_inventory_data, CardInventorySource.Chest, Definition);
		ChestRewardData rewards = new ChestRewardData(ChestType, msg.ResponseData[KEY_ITEMS] as Dictionary<string, object>);

		// The subclass hook runs before the open event, so listeners see the subclass state
		// already updated.
		on_open_complete();

		if (on_chest_open_event != null)
		{
			on_chest_open_event.Invoke(this, rewards);
		}
	}

	private void on_debug_set_unlock_seconds_remaining_result(object obj)
	{
		var msg = obj as RESTfulServerCallBase;

		if (!RESTfulServerCallManager.validate_response(msg))
		{
			return;
		}

		System.Collections.IDictionary chest_data;
		// The server returns the updated chest under "chest"; re-applying it goes through the same
		// chest id check as any other record.
		if (!DictHelper.try_get_object(msg.ResponseData, KEY_CHEST, out chest_data, true))
		{
			return;
		}

		apply_data(chest_data);
	}
}
