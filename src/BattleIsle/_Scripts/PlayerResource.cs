/*
 * Holds one player resource's current amount and threshold, identified by a type and a server ID
 * set in the inspector, and announces every change through static events. Server values enter
 * through apply_data, which clamps at zero and only signals real changes. change_amount either
 * updates locally for a few gameplay sources or, for the debug menu, sends a server request whose
 * reply goes out on on_currency_update_finished_event for the manager to apply. send_events raises
 * the type-specific event and then on_resource_changed_event, both after Amount already holds the
 * new total.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;

[Serializable]
public class PlayerResource
{
	/// <summary>
	/// apply_data clamps this at zero, while the local path in change_amount adds the delta without
	/// clamping.
	/// </summary>
	public int Amount
	{
		get;
		private set;
	}
	/// <summary>
	/// For the XP resource the manager fills this from the server's for_next_level_xp value.
	/// </summary>
	public int Threshold
	{
		get;
		set;
	}

	public PlayerResourceType PlayerResourceType
	{
		get { return m_player_resource_type; }
	}
	public string ServerID
	{
		get { return m_server_id; }
	}
	private const string KEY_AMOUNT = "amount";
	private const string KEY_TROPHIES = "trophies";
	private const string KEY_TYPE = "type";
	public static event Action<IDictionary, PlayerResourceSource> on_currency_update_finished_event;
	public static event Action<int, int, PlayerResourceSource> on_currency_premium_changed_event;
	public static event Action<int, int, PlayerResourceSource> on_currency_soft_changed_event;
	public static event Action<int, int, PlayerResourceSource> on_trophy_changed_event;
	public static event Action<int, int, PlayerResourceSource> on_xp_changed_event;
	public static event Action<PlayerResource, int, PlayerResourceSource> on_resource_changed_event;

	[UnityEngine.SerializeField]
	private string m_server_id;
	[UnityEngine.SerializeField]
	private PlayerResourceType m_player_resource_type = PlayerResourceType.Invalid;

	/// <summary>
	/// The Conditional attributes strip calls unless DEBUG or UNITY_EDITOR is defined; only the XP
	/// resource sends a reset request, and other types do nothing.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_reset()
	{
		if(PlayerResourceType == PlayerResourceType.XP)
			RESTfulServerCallManager.send(RESTfulActionType.DebugPlayerDataResetLevel, on_debug_currency_update_finished);
	}

	/// <summary>
	/// Converts the server value with Convert.ToInt32 and clamps it at zero, so -5 becomes 0; a
	/// null value, or one equal to the current amount, leaves state unchanged and raises no events,
	/// so applying the same payload twice notifies only once.
	/// </summary>
	public void apply_data(object obj, PlayerResourceSource source)
	{
		if (obj == null)
			return;

		int old_amount = Amount;
		Amount = UnityEngine.Mathf.Max(0, Convert.ToInt32(obj));
		if (Amount == old_amount)
			return;

		int delta = Amount - old_amount;
		if (delta != 0)
			send_events(delta, source);
	}

	public bool has_amount(int quantity)
	{
		return Amount >= quantity;
	}

	/// <summary>
	/// Debug-menu changes are not applied locally: they become server requests whose reply arrives
	/// in on_debug_currency_update_finished. Only Tutorial, IAP and Battle sources update Amount
	/// directly; any other source only logs a warning and changes nothing.
	/// </summary>
	public void change_amount(int delta, PlayerResourceSource source)
	{
		if(source == PlayerResourceSource.DebugMenu)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			if(PlayerResourceType == PlayerResourceType.XP)
			{
				parameters[KEY_AMOUNT] = delta;
				RESTfulServerCallManager.send(RESTfulActionType.DebugExperienceAwardExperience, parameters, on_debug_currency_update_finished);
			}
			else if(PlayerResourceType == PlayerResourceType.Trophy)
			{
				// Trophies send the absolute target rather than the delta: with Amount 100 and
				// delta 25 the request carries trophies = 125.
				parameters[KEY_TROPHIES] = Amount + delta;
				RESTfulServerCallManager.send(RESTfulActionType.DebugTrophiesAwardTrophies, parameters, on_debug_currency_update_finished);
			}
			else
			{
				parameters[KEY_AMOUNT] = delta;
				parameters[KEY_TYPE] = m_server_id;
				RESTfulServerCallManager.send(RESTfulActionType.DebugCurrencyAwardCurrency, parameters, on_debug_currency_update_finished);
			}
			return;
		}
		if(allow_local_update(source))
		{
			Amount += delta;
			send_events(delta, source);
			return;
		}
		UnityEngine.Debug.LogWarning(string.Format("PlayerResource: {0}, change_amount not setup!", source));
	}
	private bool allow_local_update(PlayerResourceSource source)
	{
		switch(source)
		{
		case PlayerResourceSource.Tutorial:
		case PlayerResourceSource.IAP:
		case PlayerResourceSource.Battle:
			return true;
		}
		return false;
	}
	/// <summary>
	/// Replies that fail validation are dropped; otherwise the whole response is forwarded to
	/// on_currency_update_finished_event, which PlayerResourceManager.setup subscribes to so the
	/// data passes through its apply_data.
	/// </summary>
	private void on_debug_currency_update_finished(object obj)
	{
		RESTfulServerCallBase result = obj as RESTfulServerCallBase;
		//validate that data is present, the call was successful and received data was valid
		if(RESTfulServerCallManager.validate_response(result) == false)
			return;
		if(on_currency_update_finished_event != null)
			on_currency_update_finished_event(result.ResponseData, PlayerResourceSource.DebugMenu);
	}
	/// <summary>
	/// Raises at most one type-specific event, and none for types outside the four listed, then
	/// always the generic event carrying this instance.
	/// </summary>
	private void send_events(int delta, PlayerResourceSource source)
	{
		switch(m_player_resource_type)
		{
			case PlayerResourceType.CurrencyPremium:
				if(on_currency_premium_changed_event != null)
					on_currency_premium_changed_event(Amount, delta, source);
				break;
			case PlayerResourceType.CurrencySoft:
				if(on_currency_soft_changed_event != null)
					on_currency_soft_changed_event(Amount, delta, source);
				break;
			case PlayerResourceType.Trophy:
				if(on_trophy_changed_event != null)
					on_trophy_changed_event(Amount, delta, source);
				break;
			case PlayerResourceType.XP:
				if(on_xp_changed_event != null)
					on_xp_changed_event(Amount, delta, source);
				break;
		}
		if(on_resource_changed_event != null)
			on_resource_changed_event(this, delta, source);
	}
}
