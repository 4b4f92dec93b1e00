/*
 * Singleton MonoBehaviour that owns every PlayerResource, indexes them by type, and is the entry
 * point for reading, spending, granting and exchanging them. Awake builds the type map from the
 * inspector list, and setup subscribes to debug-server replies. load sends two server requests;
 * both results pass through apply_data before on_loaded_event reports success or failure once.
 * Server payloads are routed to resources by server ID, and the XP resource also drives the player
 * level and its threshold. Locally predicted deltas are kept per type and folded into get_amount
 * and has_amount until shutdown clears them.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PlayerResourceManager : MonoBehaviourSingleton<PlayerResourceManager>, IServerDataManager
{
	public bool IsSetup
	{
		get;
		private set;
	}
	public int PlayerLevel
	{
		get;
		private set;
	}

	public bool IsReadyToLoad
	{
		get { return true; }
	}

	public static event Action on_player_level_updated_event;
	public static event Action<PlayerUpgradingData> on_player_level_up_event;
	public static event Action on_player_level_up_finished_event;

	public static event Action<PlayerResourceType> on_player_resource_prediction_event;

	public event Action<IServerDataManager, bool> on_loaded_event;

	/// <summary>
	/// Sources listed here add an event_type parameter to exchange requests; any other source sends
	/// none.
	/// </summary>
	private static readonly Dictionary<PlayerResourceSource, string> EXCHANGE_TYPES = new Dictionary<PlayerResourceSource, string>(new EnumEqualityComparer<PlayerResourceSource>())
	{
		{ PlayerResourceSource.CardPurchase, "card_purchase" },
		{ PlayerResourceSource.CardUpgrade, "card_upgrade" },
	};

	//serialized fields
	[SerializeField]
	private List<PlayerResource> m_resources;

	public const string KEY_CURRENCIES = "currencies";
	private const string KEY_CARD_ID = "card_id";
	private const string KEY_EVENT_TYPE = "event_type";
	private const string KEY_EXCHANGE = "exchange";
	private const string KEY_EXCHANGE_COST = "exchange_cost";
	private const string KEY_EXCHANGE_FROM = "exchange_from";
	private const string KEY_EXCHANGE_TO = "exchange_to";
	private const string KEY_EXCHANGED = "exchanged";
	private const string KEY_FOR_NEXT_LEVEL_XP = "for_next_level_xp";
	private const string KEY_INCREMENTAL_XP = "incremental_xp";
	private const string KEY_ITEM_COST = "item_cost";
	private const string KEY_LEVEL = "level";
	private const string KEY_LEVELING = "leveling";
	private const string KEY_LEVEL_UP_DATA = "level_up_data";
	private const string KEY_RANKING = "ranking";
	private const string KEY_RECEIVE_AMOUNT = "receive_amount";
	private const string KEY_RECEIVED = "received";

	private Dictionary<PlayerResourceType, PlayerResource> m_resource_map = new Dictionary<PlayerResourceType, PlayerResource>(new EnumEqualityComparer<PlayerResourceType>());
	/// <summary>
	/// Counts the init requests still pending: load sets it to 2, each success subtracts one, and a
	/// failure zeroes it so the remaining reply is ignored.
	/// </summary>
	private int m_num_oustanding_init_calls = 0;

	/// <summary>
	/// Per-type running sum of predicted changes; it is added to stored amounts in get_amount and
	/// has_amount and is never written by server data.
	/// </summary>
	private Dictionary<PlayerResourceType, int> m_resource_amount_delta_predictions = new Dictionary<PlayerResourceType, int>(new EnumEqualityComparer<PlayerResourceType>());

	/// <summary>
	/// Sends the currency and level requests together; their replies may arrive in either order.
	/// </summary>
	public void load()
	{
		if(IsSetup || !IsReadyToLoad)
			return;
		m_num_oustanding_init_calls = 2;
		RESTfulServerCallManager.send(RESTfulActionType.CurrencyGetAll, on_currency_get_all_result);
		RESTfulServerCallManager.send(RESTfulActionType.ProfileGetLevel, on_get_level_result);
	}
	/// <summary>
	/// Subscribes to PlayerResource's debug reply event so that debug-menu changes come back
	/// through apply_data.
	/// </summary>
	public void setup()
	{
		if(IsSetup)
			return;
		IsSetup = false;
		PlayerResource.on_currency_update_finished_event += on_currency_update_finished_listener;
	}
	/// <summary>
	/// Resetting IsSetup lets a later load run again, and discarding the predictions stops old
	/// deltas from affecting amounts.
	/// </summary>
	public void shutdown()
	{
		IsSetup = false;
		PlayerResource.on_currency_update_finished_event -= on_currency_update_finished_listener;

		m_resource_amount_delta_predictions.Clear();
	}
	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_reset_all()
	{
		foreach(KeyValuePair<PlayerResourceType, PlayerResource> map_entry in m_resource_map)
			map_entry.Value.debug_reset();
	}
	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_reset(PlayerResourceType resource_type)
	{
		foreach(KeyValuePair<PlayerResourceType, PlayerResource> map_entry in m_resource_map)
		{
			// Stops after the first resource of the requested type.
			if(map_entry.Value.PlayerResourceType != resource_type)
				continue;
			map_entry.Value.debug_reset();
			break;
		}
	}
	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_set_amount(PlayerResourceType resource_type, int amount, PlayerResourceSource source)
	{
		// Removes the amount that get_amount reports, including any predicted delta, then adds the
		// new amount; with DebugMenu as the source both steps become server requests rather than
		// local edits.
		remove_all(resource_type, source);
		add_amount(resource_type, amount, source);
	}
	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_change_trophies(int amount)
	{
		// Goes through the debug path, so the server is asked to set trophies to the current count
		// plus amount.
		m_resource_map[PlayerResourceType.Trophy].change_amount(amount, PlayerResourceSource.DebugMenu);
	}

	public void add_amount(List<PlayerResourceChangeData> list, PlayerResourceSource source)
	{
		// A null list throws; null entries are skipped by the overload below.
		list.ForEach(x => add_amount(x, source));
	}

	public void add_amount(PlayerResourceChangeData data, PlayerResourceSource source)
	{
		if(data == null)
			return;

		add_amount(data.PlayerResourceType, data.Amount, source);
	}

	/// <summary>
	/// Zero, negative and Invalid inputs are ignored, so deductions must go through remove_amount.
	/// A type absent from the inspector list makes the map lookup throw KeyNotFoundException.
	/// Whether the amount actually changes depends on the source, as PlayerResource.change_amount
	/// decides.
	/// </summary>
	public void add_amount(PlayerResourceType resource_type, int delta, PlayerResourceSource source)
	{
		if(delta == 0)
			return;
		if(resource_type == PlayerResourceType.Invalid)
			return;
		if(delta < 0)
			return;

		//make the change
		m_resource_map[resource_type].change_amount(delta, source);
	}
	/// <summary>
	/// Only the top-level currencies, leveling and ranking entries are processed. For each of them,
	/// every resource with a server ID takes its value from the ranking dictionary if that holds
	/// its ID, and otherwise from the entry's own dictionary. Because the ranking lookup repeats
	/// for each processed entry, the same value can be applied more than once, which
	/// PlayerResource.apply_data reduces to a single change event.
	/// </summary>
	public void apply_data(IDictionary data, PlayerResourceSource source, bool ignore_warnings = false)
	{
		foreach(DictionaryEntry data_entry in data)
		{
			string key = data_entry.Key as string;
			if(key == null)
				continue;
			if(key != KEY_CURRENCIES && key != KEY_LEVELING && key != KEY_RANKING)
				continue;
			IDictionary leveling_and_ranking_data = data[KEY_RANKING] as IDictionary;

			IDictionary currency_data = data_entry.Value as IDictionary;
			foreach(PlayerResource resource in m_resources)
			{
				if((int)resource.PlayerResourceType > 10)
					continue;
				if(string.IsNullOrEmpty(resource.ServerID))
					continue;
				if(leveling_and_ranking_data != null && leveling_and_ranking_data.Contains(resource.ServerID))
					resource.apply_data(leveling_and_ranking_data[resource.ServerID], source);
				else if(currency_data.Contains(resource.ServerID))
					resource.apply_data(currency_data[resource.ServerID], source);
				else
					continue;
				// The XP resource also passes the entry's dictionary on for level and threshold
				// parsing.
				if(resource.PlayerResourceType == PlayerResourceType.XP)
					process_level_data(resource, currency_data);
			}
		}
	}

	/// <summary>
	/// Returns true only when the stored amount, ignoring predictions, covers delta: with 50
	/// stored, removing 60 returns false and changes nothing, while removing 30 passes -30 to
	/// change_amount.
	/// </summary>
	public bool remove_amount(PlayerResourceType resource_type, int delta, PlayerResourceSource source)
	{
		if(delta == 0)
			return false;
		if(resource_type == PlayerResourceType.Invalid)
			return false;
		if(delta < 0)
			return false;

		if(m_resource_map[resource_type].has_amount(delta))
		{
			//make the change
			m_resource_map[resource_type].change_amount(-delta, source);
			return true;
		}
		return false;
	}
	public bool remove_amount(PlayerResourceChangeData data, PlayerResourceSource source)
	{
		if(data == null)
			return false;

		return remove_amount(data.PlayerResourceType, data.Amount, source);
	}
	public bool remove_all(PlayerResourceType resource_type, PlayerResourceSource source)
	{
		// Uses get_amount, so any predicted delta is included in the quantity removed.
		return remove_amount(resource_type, get_amount(resource_type), source);
	}
	public bool has_amount(PlayerResourceChangeData data)
	{
		if(data == null)
			return false;

		return has_amount(data.PlayerResourceType, data.Amount);
	}
	/// <summary>
	/// Subtracting the prediction from quantity matches get_amount: with 100 stored, a prediction
	/// of -30 and a quantity of 80, the check becomes 100 &gt;= 110 and fails, just as 70 &lt; 80
	/// would.
	/// </summary>
	public bool has_amount(PlayerResourceType resource_type, int quantity)
	{
		if(resource_type == PlayerResourceType.Invalid)
			return false;

		int predicted_delta = 0;
		m_resource_amount_delta_predictions.TryGetValue(resource_type, out predicted_delta);

		return m_resource_map[resource_type].has_amount(quantity - predicted_delta);
	}
	/// <summary>
	/// Returns the stored amount plus any predicted delta, for example 100 + (-30) = 70; Invalid
	/// returns 0.
	/// </summary>
	public int get_amount(PlayerResourceType resource_type)
	{
		if(resource_type == PlayerResourceType.Invalid)
			return 0;

		int predicted_delta = 0;
		m_resource_amount_delta_predictions.TryGetValue(resource_type, out predicted_delta);

		return m_resource_map[resource_type].Amount + predicted_delta;
	}
	/// <summary>
	/// Invalid types, a null target or a non-positive amount call back at once with (null, null)
	/// and send no request. Otherwise the server is asked to perform the exchange, with exchange
	/// set to "true", and the reply reaches on_currency_exchange_result.
	/// </summary>
	public void exchange_currency(PlayerResourceType from_type, PlayerResourceChangeData desired_total, PlayerResourceSource source, Action<PlayerResourceChangeData, PlayerResourceChangeData> callback, string card_id = null)
	{
		if(from_type == PlayerResourceType.Invalid || desired_total == null || desired_total.PlayerResourceType == PlayerResourceType.Invalid || desired_total.Amount <= 0)
		{
			if(callback != null)
				callback(null, null);
			return;
		}

		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters[KEY_EXCHANGE] = "true";
		parameters[KEY_EXCHANGE_FROM] = get_server_id(from_type);
		parameters[KEY_EXCHANGE_TO] = get_server_id(desired_total.PlayerResourceType);
		parameters[KEY_ITEM_COST] = desired_total.Amount;

		string event_type = null;
		if(EXCHANGE_TYPES.TryGetValue(source, out event_type))
			parameters[KEY_EVENT_TYPE] = event_type;

		if(!string.IsNullOrEmpty(card_id))
			parameters[KEY_CARD_ID] = card_id;

		RESTfulServerCallManager.send(RESTfulActionType.CurrencyExchange, parameters, (x) => on_currency_exchange_result(x, callback));
	}
	/// <summary>
	/// Sends the same exchange request with exchange set to "false" and no event type or card ID;
	/// the reply is parsed from exchange_cost and receive_amount and is never applied to local
	/// amounts.
	/// </summary>
	public void get_currency_conversion(PlayerResourceType from_type, PlayerResourceChangeData desired_total, Action<PlayerResourceChangeData, PlayerResourceChangeData> callback)
	{
		if(from_type == PlayerResourceType.Invalid || desired_total == null || desired_total.PlayerResourceType == PlayerResourceType.Invalid || desired_total.Amount <= 0)
		{
			if(callback != null)
				callback(null, null);
			return;
		}

		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters[KEY_EXCHANGE] = "false";
		parameters[KEY_EXCHANGE_FROM] = get_server_id(from_type);
		parameters[KEY_EXCHANGE_TO] = get_server_id(desired_total.PlayerResourceType);
		parameters[KEY_ITEM_COST] = desired_total.Amount;

		RESTfulServerCallManager.send(RESTfulActionType.CurrencyExchange, parameters, (x) => on_get_currency_exchange_result(x, callback));
	}

	public int get_threshold(PlayerResourceType resource_type)
	{
		if(resource_type == PlayerResourceType.Invalid)
			return 0;
		// Returns the threshold last stored on the resource, which process_level_data sets for XP.
		return m_resource_map[resource_type].Threshold;
	}

	/// <summary>
	/// Scans the inspector list rather than the map and returns the first resource whose server ID
	/// matches; null, empty or unmatched IDs give Invalid.
	/// </summary>
	public PlayerResourceType get_player_resource_type_from_server_id(string id)
	{
		if(string.IsNullOrEmpty(id))
			return PlayerResourceType.Invalid;
		foreach(PlayerResource resource in m_resources)
		{
			if(resource.ServerID == id)
				return resource.PlayerResourceType;
		}
		return PlayerResourceType.Invalid;
	}
	public string get_server_id(PlayerResourceType resource_type)
	{
		if(resource_type == PlayerResourceType.Invalid)
			return null;

		return m_resource_map[resource_type].ServerID;
	}
	/// <summary>
	/// Parses an enum name ignoring case; Enum.Parse also accepts numeric strings, and any
	/// exception, such as one for null or an unknown name, yields Invalid.
	/// </summary>
	public PlayerResourceType get_player_resource_type(string player_resource_string)
	{
		try
		{
			return (PlayerResourceType)Enum.Parse(typeof(PlayerResourceType), player_resource_string, true);
		}
		catch(Exception)
		{
			return PlayerResourceType.Invalid;
		}
	}
	public void complete_level_up()
	{
		RESTfulServerCallManager.send(RESTfulActionType.ProfileLevelUp, on_level_up_finished);
	}

	/// <summary>
	/// Returns a change for the first entry, in the dictionary's enumeration order, whose key is a
	/// known server ID; later entries are ignored, and null means none matched.
	/// </summary>
	private PlayerResourceChangeData get_change_data(IDictionary data)
	{
		if(data == null || data.Count == 0)
			return null;
		foreach(DictionaryEntry data_entry in data)
		{
			PlayerResourceType resource_type = get_player_resource_type_from_server_id(data_entry.Key as string);
			if(resource_type == PlayerResourceType.Invalid)
				continue;
			int amount = Convert.ToInt32(data_entry.Value);
			return new PlayerResourceChangeData(resource_type, amount);
		}
		return null;
	}

	public void predict_resource_amount_delta(PlayerResourceChangeData change_data)
	{
		predict_resource_amount_delta(change_data.PlayerResourceType, change_data.Amount);
	}
	/// <summary>
	/// Predictions accumulate per type: -30 followed by +10 leaves -20, and listeners are told
	/// which type changed.
	/// </summary>
	public void predict_resource_amount_delta(PlayerResourceType resource_type, int delta)
	{
		if(m_resource_amount_delta_predictions.ContainsKey(resource_type))
			m_resource_amount_delta_predictions[resource_type] += delta;
		else
			m_resource_amount_delta_predictions[resource_type] = delta;

		if(on_player_resource_prediction_event != null)
			on_player_resource_prediction_event(resource_type);
	}

	/// <summary>
	/// Needs both level and for_next_level_xp; it sets PlayerLevel and the XP resource's Threshold
	/// and raises the update event. A level_up_data dictionary with its own level then overrides
	/// PlayerLevel, and the level-up event receives PlayerUpgradingData built from the whole
	/// leveling dictionary, not from level_up_data alone.
	/// </summary>
	private void process_level_data(PlayerResource resource, object obj)
	{
		IDictionary data = obj as IDictionary;
		if(data == null || !DictHelper.contains_all_keys(data, KEY_LEVEL, KEY_FOR_NEXT_LEVEL_XP))
			return;
		PlayerLevel = Convert.ToInt32(data[KEY_LEVEL]);
		resource.Threshold = Convert.ToInt32(data[KEY_FOR_NEXT_LEVEL_XP]);
		if(on_player_level_updated_event != null)
			on_player_level_updated_event();

		if(!data.Contains(KEY_LEVEL_UP_DATA))
			return;
		IDictionary upgrading_data = data[KEY_LEVEL_UP_DATA] as IDictionary;
		if(upgrading_data == null || upgrading_data.Count == 0 || !upgrading_data.Contains(KEY_LEVEL))
			return;
		PlayerLevel = Convert.ToInt32(upgrading_data[KEY_LEVEL]);
		if(on_player_level_up_event != null)
			on_player_level_up_event(new PlayerUpgradingData(data));
	}
	/// <summary>
	/// Reports failure only once: zeroing the counter makes later calls to either handler return
	/// early.
	/// </summary>
	private void on_init_call_failed()
	{
		if(m_num_oustanding_init_calls <= 0)
			return;
		m_num_oustanding_init_calls = 0;
		if(on_loaded_event != null)
			on_loaded_event(this, false);
	}
	/// <summary>
	/// Only the last pending success marks the manager as set up and reports true; a success that
	/// arrives after a failure is ignored.
	/// </summary>
	private void on_init_call_succeeded()
	{
		if(m_num_oustanding_init_calls <= 0)
			return;
		m_num_oustanding_init_calls--;
		if(m_num_oustanding_init_calls > 0)
			return;
		IsSetup = true;
		if(on_loaded_event != null)
			on_loaded_event(this, true);
	}
	/// <summary>
	/// Requires a leveling entry in the response; on failure neither the data nor the finished
	/// event is applied.
	/// </summary>
	private void on_level_up_finished(object obj)
	{
		RESTfulServerCallBase result = obj as RESTfulServerCallBase;
		//validate that data is present, the call was successful and received data was valid
		if(RESTfulServerCallManager.validate_response(result, KEY_LEVELING) == false)
			return;
		apply_data(result.ResponseData, PlayerResourceSource.LevelUp);
		if(on_player_level_up_finished_event != null)
			on_player_level_up_finished_event();
	}
	/// <summary>
	/// Both init handlers apply their data with the Setup source before counting the call as done.
	/// </summary>
	private void on_currency_get_all_result(object obj)
	{
		RESTfulServerCallBase result = obj as RESTfulServerCallBase;
		//validate that data is present, the call was successful and received data was valid
		if(RESTfulServerCallManager.validate_response(result, KEY_CURRENCIES) == false)
		{
			on_init_call_failed();
			return;
		}
		apply_data(result.ResponseData, PlayerResourceSource.Setup);
		on_init_call_succeeded();
	}
	private void on_currency_exchange_result(object obj, Action<PlayerResourceChangeData, PlayerResourceChangeData> callback)
	{
		RESTfulServerCallBase result = obj as RESTfulServerCallBase;
		//validate that data is present, the call was successful and received data was valid
		if(RESTfulServerCallManager.validate_response(result, KEY_EXCHANGED, KEY_RECEIVED, KEY_CURRENCIES) == false)
		{
			if(callback != null)
				callback(null, null);
			return;
		}
		// The response is applied before its exchanged and received parts are parsed, so local
		// amounts reflect the server even when the callback then receives (null, null).
		apply_data(result.ResponseData, PlayerResourceSource.CurrencyExchange);
		IDictionary exchanged = null;
		if(!DictHelper.try_get_object(result.ResponseData, KEY_EXCHANGED, out exchanged))
		{
			if(callback != null)
				callback(null, null);
			return;
		}
		IDictionary received = null;
		if(!DictHelper.try_get_object(result.ResponseData, KEY_RECEIVED, out received))
		{
			if(callback != null)
				callback(null, null);
			return;
		}
		// The callback receives the spent change first and the received change second.
		PlayerResourceChangeData exchange_out = get_change_data(exchanged);
		PlayerResourceChangeData exchange_in = get_change_data(received);
		if(exchange_out == null || exchange_in == null)
		{
			if(callback != null)
				callback(null, null);
			return;
		}
		if(callback != null)
			callback(exchange_out, exchange_in);
	}
	private void on_get_currency_exchange_result(object obj, Action<PlayerResourceChangeData, PlayerResourceChangeData> callback)
	{
		RESTfulServerCallBase result = obj as RESTfulServerCallBase;
		//validate that data is present, the call was successful and received data was valid
		if(RESTfulServerCallManager.validate_response(result, KEY_EXCHANGE_COST, KEY_RECEIVE_AMOUNT) == false)
		{
			if(callback != null)
				callback(null, null);
			return;
		}
		IDictionary response_exchange_amount = null;
		if(!DictHelper.try_get_object(result.ResponseData, KEY_EXCHANGE_COST, out response_exchange_amount))
		{
			if(callback != null)
				callback(null, null);
			return;
		}
		IDictionary response_target_amount = null;
		if(!DictHelper.try_get_object(result.ResponseData, KEY_RECEIVE_AMOUNT, out response_target_amount))
		{
			if(callback != null)
				callback(null, null);
			return;
		}
		PlayerResourceChangeData exchange_out = get_change_data(response_exchange_amount);
		PlayerResourceChangeData exchange_in = get_change_data(response_target_amount);
		if(exchange_out == null || exchange_in == null)
		{
			if(callback != null)
				callback(null, null);
			return;
		}
		if(callback != null)
			callback(exchange_out, exchange_in);
	}
	private void on_get_level_result(object obj)
	{
		RESTfulServerCallBase result = obj as RESTfulServerCallBase;
		//validate that data is present, the call was successful and received data was valid
		if(RESTfulServerCallManager.validate_response(result, KEY_LEVELING) == false)
		{
			on_init_call_failed();
			return;
		}
		apply_data(result.ResponseData, PlayerResourceSource.Setup);
		on_init_call_succeeded();
	}
	private void on_currency_update_finished_listener(IDictionary data, PlayerResourceSource source)
	{
		apply_data(data, source);
	}

	/// <summary>
	/// Sets the singleton before building the map. Entries with the same type overwrite earlier
	/// ones, so the last one wins for map lookups, while server-ID scans still see every entry.
	/// </summary>
	void Awake()
	{
		Instance = this;

		//populate resource map
		for(int i = 0; i < m_resources.Count; ++i)
			m_resource_map[m_resources[i].PlayerResourceType] = m_resources[i];
	}
}
