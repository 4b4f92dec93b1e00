/*
 * Models one request to the REST backend. It holds an action type and a payload, looks up the
 * route and a data-modifying flag in the static ACTIONS table, and writes the route into the
 * payload under "action". When sent, it joins RESTfulServerCallManager.OutstandingCalls.
 * process_server_response removes it from that list, records server time, and derives an error
 * code from the top-level "errorstr" or "success" fields or from a nested "error_code". It then
 * either resends on a version override or raises the finish events. Cancellation is a one-way flag
 * checked at send, at response and before propagation, and the manager reads ModifiesData to run
 * one data-changing call at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RESTfulServerCallBase : GCServerRelay
{
	#region Enums
	/// <summary>
	/// Codes are compared with integers sent by the server. A top-level "code" value is cast
	/// straight to this type, so an integer with no member here, such as 19, is still stored. A
	/// nested "error_code" is only adopted when Enum.IsDefined accepts it. Members listed in the
	/// manager's ERROR_WHITELIST neither fire the static error event nor enter FailedCallList.
	/// </summary>
	public enum ErrorCode
	{
		/// <summary>
		/// Means success: send resets to it before each attempt, and IsComplete counts any other
		/// value as a finished call.
		/// </summary>
		None			= 0,

		ServerError		= 1,
		MISSING_NONCE	= 2,
		MISSING_KEY		= 3,
		MISSING_APP_ID	= 4,
		INVALID_JSON	= 5,
		INVALID_KEY		= 6,
		INVALID_NONCE	= 7,
		INVALID_APP_ID	= 8,
		MISSING_DEVICE_ID = 9,
		DB_ERROR		= 10,
		MISSING_DATA	= 11,
		INVALID_DATA	= 12,
		NOT_ALLOWED		= 13,
		USER_EXISTS		= 14,
		USER_NOT_EXISTS	= 15,
		TOKEN_EXPIRED	= 16,
		TOKEN_INVALID	= 17,
		ID_ALREADY_ASSOCIATED = 18,

		PROFANE_TEXT		= 24,
		GCID_ALREADY_TAKEN = 25,

		USER_DATA_EXISTS		= 1001,
		USER_DATA_NOT_EXISTS	= 1002,
		NO_BATTLE_SERVERS	= 1003,
		USER_CANCELED_MATCH = 1004,
		INVALID_VERSION		= 1005,

		NOT_IN_CLAN = 2001,
		ALREADY_IN_CLAN = 2002,
		CLAN_IS_FULL = 2005,
		PLAYER_WAS_BANNED = 2006,

		DONATION_SELF = 2010,
		DONATION_NO_SPARE_CARDS = 2011,
		DONATION_LIMIT_DAILY = 2012,
		CARD_REQUEST_COOLDOWN = 2013,
		CARD_REQUEST_FILLED = 2014,
		DONATION_NOT_IN_INVENTORY = 2015,
		DONATION_LIMIT_PER_REQUEST = 2016,

		BATTLE_CREATOR_NOT_ONLINE = 2017,
		CLAN_BATTLE_CANCELED = 2018,
		CLAN_STATUS_NOT_WAITING = 2019,
		JOIN_INVITE_PENDING = 2020,
		JOIN_REQUEST_COOLDOWN = 2021,

		ITEM_NAME_NOT_MATCHED_TO_ROLLED_ITEM = 4010,

		TIMEOUT                     = 9001,
		/// <summary>
		/// Assigned when the response has "success" false but no "errorstr", so no server code is
		/// available to report.
		/// </summary>
		UnknownError				= 9999
	}
	#endregion

	#region Constants
	/// <summary>
	/// send stores the route string in Data under this key, so the route travels inside the request
	/// payload itself.
	/// </summary>
	protected const string KEY_ACTION = "action";
	/// <summary>
	/// Read from the "data" sub-dictionary, unlike the top-level "code" field, and only values that
	/// name an ErrorCode member are taken.
	/// </summary>
	protected const string KEY_ERROR_CODE = "error_code";
	/// <summary>
	/// Also read from "data"; when it is missing while a nested error code is adopted, the message
	/// falls back to "Unknown Error".
	/// </summary>
	protected const string KEY_ERROR_MESSAGE = "error_message";
	/// <summary>
	/// An integer under this key in "data" makes the call pass it to on_version_override and send
	/// itself again instead of finishing.
	/// </summary>
	protected const string KEY_OVERRIDE = "override";
	/// <summary>
	/// Read at the top level of the response, either as a DateTimeOffset object or as a string to
	/// parse.
	/// </summary>
	protected const string KEY_SERVER_TIME = "server_time";
	#endregion

	/// <summary>
	/// Keeps a reference to the caller's dictionary rather than a copy, so the "action" key that
	/// send adds also appears in that dictionary. A null payload stays null until send replaces it
	/// with an empty one.
	/// </summary>
	public RESTfulServerCallBase(RESTfulActionType action, Dictionary<string, object> additional_data = null)
	{
		ActionType = action;
		Data = additional_data;
	}

	#region Events
	/// <summary>
	/// Static, so one subscriber hears the errors of every call instance. It is raised from
	/// invoke_on_call_finished_event before the per-call finish event, and only for codes other
	/// than None that the manager does not whitelist.
	/// </summary>
	public static event Action<ErrorCode, string> on_restful_server_call_error_event;
	#endregion

	#region Properties
	/// <summary>
	/// Gets the action type.
	/// </summary>
	/// <value>The type of the action.</value>
	public RESTfulActionType ActionType { get; private set; }

	/// <summary>
	/// Gets the request data.
	/// </summary>
	/// <value>The data.</value>
	public Dictionary<string, object> Data { get; private set; }

	/// <summary>
	/// Gets a value indicating whether this RESTfulServerCallBase is cancelled.
	/// </summary>
	/// <value><c>true</c> if is complete; otherwise, <c>false</c>.</value>
	public bool IsCancelled { get; private set; }

	/// <summary>
	/// Gets a value indicating whether this RESTfulServerCallBase is complete.
	/// </summary>
	/// <value><c>true</c> if is complete; otherwise, <c>false</c>.</value>
	public bool IsComplete { get { return ResponseData != null || ResponseErrorCode != ErrorCode.None || IsCancelled; } }

	/// <summary>
	/// Gets a value indicating whether this <see cref="RESTfulServerCallBase"/> is modifying player data.
	/// </summary>
	/// <value><c>true</c> if modifies data; otherwise, <c>false</c>.</value>
	public bool ModifiesData
	{
		// An action type with no ACTIONS entry reports false. RESTfulServerCallManager.send makes
		// a call the blocking action only when this is true, so the table's flag decides whether
		// later calls wait behind this one.
		get
		{
			RouteInfo route_info = null;
			return ACTIONS.TryGetValue(ActionType, out route_info) && route_info.ModifiesData;
		}
	}

	/// <summary>
	/// Gets the response data.
	/// </summary>
	/// <value>The response data.</value>
	public Dictionary<string, object> ResponseData { get; private set; }

	/// <summary>
	/// Gets the response error code.
	/// </summary>
	/// <value>The response error code.</value>
	public ErrorCode ResponseErrorCode { get; protected set; }

	/// <summary>
	/// Gets the response error message.
	/// </summary>
	/// <value>The response error message.</value>
	public string ResponseErrorMessage { get; protected set; }

	/// <summary>
	/// Gets how many times this RESTfulServerCallBase was sent.
	/// </summary>
	/// <value>The send count.</value>
	public int SendAttempts { get; private set; }

	/// <summary>
	/// Gets the server time.
	/// </summary>
	/// <value>The server time.</value>
	public DateTime? ServerTime { get; private set; }
	#endregion

	/// <summary>
	/// Cancel this <see cref="RESTfulServerCallBase"/>.  No response handling will occur.
	/// </summary>
	public void cancel()
	{
		// The setter is private and this class only ever sets the flag to true, so a cancelled
		// call stays cancelled. After that, send returns at once, a later response is dropped once
		// it leaves OutstandingCalls, and the finish event is withheld.
		IsCancelled = true;
	}

	/// <summary>
	/// Send this instance.  Handled by the RESTfulServerCallManager.
	/// </summary>
	public override void send()
	{
		// A cancelled call does nothing here, not even counting an attempt, and IsComplete stays
		// true through IsCancelled.
		if(IsCancelled)
		{
			return;
		}

		// Counts every attempt that gets past the cancel check, including resends triggered by a
		// version override and attempts whose action has no route.
		++SendAttempts;

		// Clearing the previous outcome makes IsComplete false again until the next response
		// arrives. ServerTime is not cleared, so a resend keeps the last time received.
		ResponseErrorCode = ErrorCode.None;
		ResponseErrorMessage = string.Empty;
		ResponseData = null;

		RouteInfo route_info = null;
		// An action type missing from ACTIONS cancels the call instead of sending it: IsComplete
		// turns true, nothing is added to OutstandingCalls and no finish event is raised from
		// here.
		if(!ACTIONS.TryGetValue(ActionType, out route_info))
		{
			cancel();
			return;
		}

		// A null payload becomes an empty dictionary. An existing one is reused, so the caller's
		// dictionary gains the "action" entry, and a resend overwrites the same key.
		Data = Data ?? new Dictionary<string, object>();
		Data[KEY_ACTION] = route_info.Action;

		// Joining the manager's outstanding list is the final step. process_server_response
		// removes the call again before anything else, so a version-override resend re-adds it
		// without leaving a duplicate entry. cancel_queued_calls cancels every call in this list.
		RESTfulServerCallManager.OutstandingCalls.Add(this);
	}

	/// <summary>
	/// Raises the static error event first, then the per-call finish handling. Whitelisted codes
	/// skip only the static event and still reach the base class's finish handling. Cancelled calls
	/// skip the base class's finish handling entirely, while a non-whitelisted error on them would
	/// still reach the static event.
	/// </summary>
	protected override void invoke_on_call_finished_event()
	{		
		// Invoke event, unless we've disabled this server call or it's a whitelisted response.
		if(ResponseErrorCode != ErrorCode.None && 
			on_restful_server_call_error_event != null && !RESTfulServerCallManager.is_whitelisted(ResponseErrorCode))
		{
			on_restful_server_call_error_event(ResponseErrorCode, ResponseErrorMessage);
		}

		// Do not propagate cancelled server calls.
		if(!IsCancelled)
		{
			base.invoke_on_call_finished_event();
		}
	}

	/// <summary>
	/// Handles one response dictionary in a fixed order: leave OutstandingCalls, stop if cancelled,
	/// record server time, choose the error code, keep "data" as ResponseData, then either resend
	/// on a version override or finish. Example: {"success": true, "data": {"error_code": 2013}}
	/// ends with CARD_REQUEST_COOLDOWN, message "Unknown Error" and ResponseData still set.
	/// </summary>
	protected override void process_server_response(Dictionary<string, object> server_response)
	{
		// Removal happens before the cancel check, so a cancelled call's response still takes it
		// off the outstanding list.
		RESTfulServerCallManager.OutstandingCalls.Remove(this);

		// Don't propagate to anyone else, we don't want to see this response if we've been cancelled.
		if(IsCancelled)
		{
			return;
		}

		// Accepts either a DateTimeOffset object or a string that DateTimeOffset.TryParse can
		// read, and stores it as UTC: a local time of 14:00 with a +02:00 offset becomes 12:00. A
		// missing or unreadable value leaves the previous ServerTime in place.
		if(server_response.ContainsKey(KEY_SERVER_TIME))
		{
			// If time were an object...
			if(server_response[KEY_SERVER_TIME] is DateTimeOffset)
			{
				ServerTime = ((DateTimeOffset)server_response[KEY_SERVER_TIME]).UtcDateTime;
			}
			else
			{
				string server_time = null;
				DateTimeOffset parsed_server_time;

				if(DictHelper.try_get_object(server_response, KEY_SERVER_TIME, out server_time) &&
					DateTimeOffset.TryParse(server_time, out parsed_server_time))
				{
					this.ServerTime = parsed_server_time.UtcDateTime;
				}
			}
		}

		// Check for a server error.
		if(server_response.ContainsKey("errorstr"))
		{
			// Any "errorstr" key selects this branch, whatever "success" says. The "code" integer
			// is cast without an Enum.IsDefined check, ResponseData stays null, and no version
			// override is looked at.
			ResponseErrorCode = (ErrorCode)Convert.ToInt32(server_response["code"]);
			// The as cast leaves the message null when the server sends a non-string value.
			ResponseErrorMessage = server_response["errorstr"] as string;

			invoke_on_call_finished_event();
			return;
		}
		// Parse error code.
		else if(!(bool)server_response["success"])
		{
			// With no "errorstr", a false "success" carries no server code, so the generic
			// UnknownError and message are used.
			ResponseErrorCode = ErrorCode.UnknownError;
			ResponseErrorMessage = "Unknown Error";

			invoke_on_call_finished_event();
			return;
		}
		else
		{
			// Only this branch goes on to read "data" and the nested error and override fields.
			ResponseErrorCode = ErrorCode.None;
		}

		//post validation of actual data
		ResponseData = server_response["data"] as Dictionary<string, object>;

		// Check for error code in response data.
		int temp_error_code = 0;
		// A nested error code counts only after a top-level success and only when it names a
		// member of ErrorCode. An undefined number such as 3000 is ignored and the call is treated
		// as successful. Unlike the top-level error path, ResponseData remains set alongside the
		// error.
		if(ResponseErrorCode == ErrorCode.None
			&& DictHelper.try_get_int(ResponseData, KEY_ERROR_CODE, out temp_error_code)
			&& Enum.IsDefined(typeof(ErrorCode), temp_error_code))
		{
			ResponseErrorCode = (ErrorCode)temp_error_code;

			if(ResponseData.ContainsKey(KEY_ERROR_MESSAGE))
			{
				ResponseErrorMessage = ResponseData[KEY_ERROR_MESSAGE] as string;
			}
			else
			{
				ResponseErrorMessage = "Unknown Error";
			}
		}

		// Check for a version override, and send again if required by the server
		int version_override = 0;
		// The override check runs even when a nested error code was adopted. The call then sends
		// itself directly, not through the manager's queue: SendAttempts rises, the response
		// fields are cleared, and finishing waits for a later response that has no override.
		if(DictHelper.try_get_int(ResponseData, KEY_OVERRIDE, out version_override))
		{
			on_version_override(version_override);
			send();
		}
		else
		{
			invoke_on_call_finished_event();
		}
	}

	/// <summary>
	/// Empty hook for subclasses. It is called with the override number before send clears the
	/// response fields, so ResponseData and the error fields of the overridden response are still
	/// readable.
	/// </summary>
	protected virtual void on_version_override(int version_override)
	{
	}

	#region Internal classes
	/// <summary>
	/// Pairs the route string sent to the server with the flag the manager uses to serialize
	/// data-changing calls.
	/// </summary>
	private class RouteInfo
	{
		public string Action { get; set; }
		public bool ModifiesData { get; set; }
	}
	#endregion

	#region Constants
	/// <summary>
	/// Maps each action type to its route, and the route string is sent verbatim, including case
	/// and any trailing slash. Action types absent here are cancelled at send and report
	/// ModifiesData false. The flag, not the route's wording, decides whether the manager makes
	/// other calls wait. Adding a second entry for the same action type makes the collection
	/// initializer throw when the class is first initialized.
	/// </summary>
	private static readonly Dictionary<RESTfulActionType, RouteInfo> ACTIONS = new Dictionary<RESTfulActionType, RouteInfo>(EnumEqualityComparer<RESTfulActionType>.Default)
	{
		{ RESTfulActionType.AccountGetCountries		, new RouteInfo() { Action = "Account/get_countries" 	  , ModifiesData = false }},
		{ RESTfulActionType.AccountInitGameData		, new RouteInfo() { Action = "account/init_game_data" 	  , ModifiesData = true  }},

		{ RESTfulActionType.AchievementsClaimAchievement, new RouteInfo() { Action = "achievements/claim_achievement", ModifiesData = true }},
		{ RESTfulActionType.AchievementsGetAchievementsGrouped,  new RouteInfo() { Action = "achievements/get_achievements_grouped", ModifiesData = false }},

		{ RESTfulActionType.ArenasGetArenasInfo		, new RouteInfo() { Action = "arenas/get_arenas_info"	  , ModifiesData = false }},

		{ RESTfulActionType.ActivityGetBattleHistory	, new RouteInfo() { Action = "activity/get_battle_history"		, ModifiesData = false }},

		{ RESTfulActionType.BattlesAwardPlayerTutorialEnd,  new RouteInfo() { Action = "battles/award_player_tutorial_end"	, ModifiesData = true  }},
		{ RESTfulActionType.BattleGetStatus, new RouteInfo() { Action = "battles/get_battle_status", ModifiesData = true }},

		{ RESTfulActionType.CardsDeckActivate, new RouteInfo() { Action = "cards/deck_activate", ModifiesData = true } },
		{ RESTfulActionType.CardsDeckGetList, new RouteInfo() { Action = "cards/deck_get_list", ModifiesData = false } },
		{ RESTfulActionType.CardsDeckLoad, new RouteInfo() { Action = "cards/deck_load", ModifiesData = false } },
		{ RESTfulActionType.CardsDeckSave, new RouteInfo() { Action = "cards/deck_save", ModifiesData = true } },
		{ RESTfulActionType.CardsGetAllCards, new RouteInfo() { Action = "cards/card_get_all_cards", ModifiesData = false } },
		{ RESTfulActionType.CardsGetInventory, new RouteInfo() { Action = "cards/card_get_inventory", ModifiesData = false } },
		{ RESTfulActionType.CardsUpgrade, new RouteInfo() { Action = "cards/card_upgrade", ModifiesData = true } },

		{ RESTfulActionType.ChestAwardItems			, new RouteInfo() { Action = "chest/award_items"			, ModifiesData = true }},
		{ RESTfulActionType.ChestGetAllChests       , new RouteInfo() { Action = "chest/get_all_chests"         , ModifiesData = true  }},
		{ RESTfulActionType.ChestGetChestInfo		, new RouteInfo() { Action = "chest/get_chests_info"		, ModifiesData = false }},
		{ RESTfulActionType.ChestGetPendingChests	, new RouteInfo() { Action = "chest/get_pending_chests"		, ModifiesData = false }},
		{ RESTfulActionType.ChestStartChestTimer	, new RouteInfo() { Action = "chest/start_chest_timer"		, ModifiesData = true  }},
		{ RESTfulActionType.ChestUnlockChest        , new RouteInfo() { Action = "chest/unlock_chest"			, ModifiesData = true  }},

		{ RESTfulActionType.ClansBattleCancelBattle, new RouteInfo() { Action = "clans/battle/cancel_battle", ModifiesData = true }},
		{ RESTfulActionType.ClansBattleCreateBattle, new RouteInfo() { Action = "clans/battle/create_battle", ModifiesData = true }},
		{ RESTfulActionType.ClansBattleListBattles, new RouteInfo() { Action = "clans/battle/list_battles", ModifiesData = false }},
		{ RESTfulActionType.ClansBattleJoinBattle, new RouteInfo() { Action = "clans/battle/join_battle", ModifiesData = true }},
		{ RESTfulActionType.ClansBattlePostResults, new RouteInfo() { Action = "clans/battle/post_results", ModifiesData = true }},

		{ RESTfulActionType.ClansClaimDonations, new RouteInfo() { Action = "clans/trade/claim_donations", ModifiesData = true } },
		{ RESTfulActionType.ClansDonateCards, new RouteInfo() { Action = "clans/trade/donate_cards", ModifiesData = true } },
		{ RESTfulActionType.ClansGetCardRequests, new RouteInfo() { Action = "clans/trade/get_card_requests", ModifiesData = false } },

		{ RESTfulActionType.ClansGetPlayerClan, new RouteInfo() { Action = "clans/get_player_clan", ModifiesData = false } },
		{ RESTfulActionType.ClansGetClan, new RouteInfo() { Action = "clans/get_clan", ModifiesData = false } },
		{ RESTfulActionType.ClansGetLatestMessages, new RouteInfo() { Action = "clans/chat/get_latest_messages", ModifiesData = false } },
		{ RESTfulActionType.ClansGetMessages, new RouteInfo() { Action = "clans/chat/get_messages", ModifiesData = false } },
		{ RESTfulActionType.ClansGetClanProfile, new RouteInfo() { Action = "clans/get_clan_profile", ModifiesData = false } },
		{ RESTfulActionType.ClansPostMessage, new RouteInfo() { Action = "clans/chat/post_message", ModifiesData = true } },
		{ RESTfulActionType.ClansRecommendedClans, new RouteInfo() { Action = "clans/recommended_clans", ModifiesData = false } },
		{ RESTfulActionType.ClansRequestCard, new RouteInfo() { Action = "clans/trade/request_cards", ModifiesData = true } },
		{ RESTfulActionType.ClansSearchClan, new RouteInfo() { Action = "clans/search_clans", ModifiesData = false } },

		{ RESTfulActionType.ClansManagementCreateClan, new RouteInfo() { Action = "clans/management/create_clan", ModifiesData = true } },
		{ RESTfulActionType.ClansManagementEditClan, new RouteInfo() { Action = "clans/management/edit_clan", ModifiesData = true } },
		{ RESTfulActionType.ClansManagementJoinClan, new RouteInfo() { Action = "clans/membership/join_clan", ModifiesData = true } },
		{ RESTfulActionType.ClansManagementLeaveClan, new RouteInfo() { Action = "clans/membership/leave_clan", ModifiesData = true } },
		{ RESTfulActionType.ClansManagementLeaderMessage, new RouteInfo() { Action = "clans/management/leader_message", ModifiesData = true } },

		{ RESTfulActionType.ClansMembershipAcceptInvite, new RouteInfo(){ Action = "clans/membership/accept_invite/", ModifiesData = true } },
		{ RESTfulActionType.ClansMembershipCancelInvite, new RouteInfo(){ Action = "clans/membership/cancel_invite/", ModifiesData = true } },
		{ RESTfulActionType.ClansMembershipDemotePlayer, new RouteInfo(){ Action = "clans/membership/demote_player", ModifiesData = true } },
		{ RESTfulActionType.ClansMembershipInvitePlayer, new RouteInfo(){ Action = "clans/membership/invite_player", ModifiesData = true } },
		{ RESTfulActionType.ClansMembershipKickPlayer, new RouteInfo(){ Action = "clans/membership/kick_player", ModifiesData = true } },
		{ RESTfulActionType.ClansMembershipPromotePlayer, new RouteInfo(){ Action = "clans/membership/promote_player", ModifiesData = true } },
		{ RESTfulActionType.ClansMembershipRejectInvite, new RouteInfo(){ Action = "clans/membership/reject_invite/", ModifiesData = true } },
		{ RESTfulActionType.ClansMembershipRequestJoin, new RouteInfo(){ Action = "clans/membership/request_join", ModifiesData = true } },

		{ RESTfulActionType.CurrencyConsumePending, new RouteInfo() { Action = "currency/consume_pending_currency"  , ModifiesData = true  }},
		{ RESTfulActionType.CurrencyExchange		, new RouteInfo() { Action = "currency/exchange_currency"	    , ModifiesData = true  }},
		{ RESTfulActionType.CurrencyGetAll			, new RouteInfo() { Action = "currency/currency_get_all"			, ModifiesData = false }},
		{ RESTfulActionType.CurrencyGetPending		, new RouteInfo() { Action = "currency/get_pending_currency"		, ModifiesData = false }},

		// debug
		{ RESTfulActionType.DebugABGetABVariables, new RouteInfo() { Action = "debug/ab/get_ab_variables", ModifiesData = false }},
		{ RESTfulActionType.DebugAchievementsResetAchievement, new RouteInfo() { Action = "debug/achievements/reset_achievement", ModifiesData = true }},
		{ RESTfulActionType.DebugBattlesReset, new RouteInfo() { Action = "debug/battles/reset", ModifiesData = true }},
		{ RESTfulActionType.DebugBattleStatChange, new RouteInfo() { Action = "debug/battle_stat/change", ModifiesData = true }},
		{ RESTfulActionType.DebugBattleStatReset, new RouteInfo() { Action = "debug/battle_stat/reset", ModifiesData = true }},
		{ RESTfulActionType.DebugCardsGetAllCards, new RouteInfo() { Action = "debug/cards/get_all_cards", ModifiesData = true }},
		{ RESTfulActionType.DebugCardsUpgradeCards, new RouteInfo() { Action = "debug/cards/upgrade_cards", ModifiesData = true }},
		{ RESTfulActionType.DebugChestAwardChest, new RouteInfo() { Action = "debug/chest/award_chest", ModifiesData = true }},
		{ RESTfulActionType.DebugChestOpenAllChests, new RouteInfo() { Action = "debug/chest/open_all_chests", ModifiesData = true }},
		{ RESTfulActionType.DebugChestResetQuestCount, new RouteInfo() { Action = "debug/chest/reset_quest_count", ModifiesData = true }},
		{ RESTfulActionType.DebugChestSetQuestType, new RouteInfo() { Action = "debug/chest/set_quest_type", ModifiesData = true }},
		{ RESTfulActionType.DebugChestSetTimer, new RouteInfo() { Action = "debug/chest/set_timer", ModifiesData = true }},
		{ RESTfulActionType.DebugChestSetWinCount, new RouteInfo() { Action = "debug/chest/set_win_count", ModifiesData = true }},
		{ RESTfulActionType.DebugClansClearCardRequestTimer, new RouteInfo() { Action = "debug/clans/clear_card_request_timer", ModifiesData = true }},
		{ RESTfulActionType.DebugClansClearKickPlayerTimer, new RouteInfo() { Action = "debug/clans/clear_kick_player_timer", ModifiesData = true }},
		{ RESTfulActionType.DebugClansClearLeaderMessageTimer, new RouteInfo() { Action = "debug/clans/clear_leader_message_timer", ModifiesData = true }},
		{ RESTfulActionType.DebugClansClearPlayerBanList, new RouteInfo() { Action = "debug/clans/clear_player_ban_list", ModifiesData = true }},
		{ RESTfulActionType.DebugClansDummyMembers, new RouteInfo() { Action = "debug/clans/dummy_members", ModifiesData = true }},
		{ RESTfulActionType.DebugCurrencyAwardCurrency, new RouteInfo() { Action = "debug/currency/award_currency", ModifiesData = true }},
		{ RESTfulActionType.DebugExperienceAwardExperience, new RouteInfo() { Action = "debug/experience/award_experience", ModifiesData = true }},
		{ RESTfulActionType.DebugExternalOffersResetAllRewards, new RouteInfo() { Action = "debug/external_offers/reset_all_rewards", ModifiesData = true }},
		{ RESTfulActionType.DebugExternalOffersResetChestVideos, new RouteInfo() { Action = "debug/external_offers/reset_chest_videos", ModifiesData = true }},
		{ RESTfulActionType.DebugExternalOffersResetShopOfferwall, new RouteInfo() { Action = "debug/external_offers/reset_shop_offerwall", ModifiesData = true }},
		{ RESTfulActionType.DebugExternalOffersResetShopVideos, new RouteInfo() { Action = "debug/external_offers/reset_shop_videos", ModifiesData = true }},
		{ RESTfulActionType.DebugExternalOffersSetLastResetTime, new RouteInfo() { Action = "debug/external_offers/set_last_reset_time", ModifiesData = true }},
		{ RESTfulActionType.DebugExternalOffersSetOfferForAutoAward, new RouteInfo() { Action = "debug/external_offers/set_offer_for_auto_award", ModifiesData = true }},
		{ RESTfulActionType.DebugExternalOffersSetOfferwallDateTime, new RouteInfo() { Action = "debug/external_offers/set_offerwall_date_time", ModifiesData = true }},
		{ RESTfulActionType.DebugExternalOffersSetStatusConsumable, new RouteInfo() { Action = "debug/external_offers/set_status_consumable", ModifiesData = true }},
		{ RESTfulActionType.DebugExternalOffersRerollShopVideoReward, new RouteInfo() { Action = "debug/external_offers/reroll_shop_video_reward", ModifiesData = true }},
		{ RESTfulActionType.DebugExternalOffersRerollWelcomeBackVideoReward, new RouteInfo() { Action = "debug/external_offers/reroll_welcome_back_video_reward", ModifiesData = true }},
		{ RESTfulActionType.DebugLootDropSetDailyLimit, new RouteInfo() { Action = "debug/loot_drop/set_daily_limit", ModifiesData = true }},
		{ RESTfulActionType.DebugLootDropDoLootDrop, new RouteInfo() { Action = "debug/loot_drop/do_loot_drop", ModifiesData = true }},
		{ RESTfulActionType.DebugPlayerDataResetLevel, new RouteInfo() { Action = "debug/player_data/reset_level", ModifiesData = true }},
		{ RESTfulActionType.DebugTrophiesAwardTrophies, new RouteInfo() { Action = "debug/trophies/award_trophies", ModifiesData = true }},
		{ RESTfulActionType.DebugQuestsComplete, new RouteInfo() { Action = "debug/quests/complete", ModifiesData = true }},
		{ RESTfulActionType.DebugSessionHandlingExpire, new RouteInfo() { Action = "debug/session_handling/expire", ModifiesData = true }},
		{ RESTfulActionType.DebugShopCardWeights, new RouteInfo() { Action = "debug/shop/card_weights", ModifiesData = false }},
		{ RESTfulActionType.DebugShopClearShopOfferCooldown, new RouteInfo() { Action = "debug/shop/clear_shop_offer_cooldown", ModifiesData = true }},
		{ RESTfulActionType.DebugShopForceRefresh, new RouteInfo() { Action = "debug/shop/force_refresh", ModifiesData = true }},
		{ RESTfulActionType.DebugShopForceRandomOfferRefresh, new RouteInfo() { Action = "debug/shop/force_random_offer_refresh", ModifiesData = true }},
		{ RESTfulActionType.DebugShopGetShopOfferCooldown, new RouteInfo() { Action = "debug/shop/get_shop_offer_cooldown", ModifiesData = false }},
		{ RESTfulActionType.DebugShopSetExpirationTimer, new RouteInfo() { Action = "debug/shop/set_expiration_timer", ModifiesData = true }},

		{ RESTfulActionType.ExternalOffersAddReward		, new RouteInfo() { Action = "external_offers/add_reward"	, ModifiesData = true }},
		{ RESTfulActionType.ExternalOffersCancelRewards	, new RouteInfo() { Action = "external_offers/cancel_rewards"	, ModifiesData = true }},
		{ RESTfulActionType.ExternalOffersConsumeRewards, new RouteInfo() { Action = "external_offers/consume_rewards", 	ModifiesData = true }},
		{ RESTfulActionType.ExternalOffersGetRewards	, new RouteInfo() { Action = "external_offers/get_rewards"	, ModifiesData = true }},

		{ RESTfulActionType.FtueCheck 		   		, new RouteInfo() { Action = "ftue/npgp_check"     		, ModifiesData = false }},
		{ RESTfulActionType.FtueCompleted		   	, new RouteInfo() { Action = "ftue/npgp_completed"		, ModifiesData = true }},
		{ RESTfulActionType.FtueGetNpgp				, new RouteInfo() { Action = "ftue/get_npgp"        	, ModifiesData = false }},
		{ RESTfulActionType.FtueToggle				, new RouteInfo() { Action = "ftue/npgp_toggle"   		, ModifiesData = true }},

		{ RESTfulActionType.LeaderboardsGetList,  new RouteInfo() { Action = "leaderboards/get_list", ModifiesData = false }},

		// match making
		{ RESTfulActionType.MatchMakingCancel, new RouteInfo() { Action = "match_making/cancel", ModifiesData = true }},
		{ RESTfulActionType.MatchMakingPoll, new RouteInfo() { Action = "match_making/poll", ModifiesData = false }},
		{ RESTfulActionType.MatchMakingRequest, new RouteInfo() { Action = "match_making/request", ModifiesData = true }},
		{ RESTfulActionType.MatchMakingRequestNewServer, new RouteInfo() { Action = "match_making/request_new_server", ModifiesData = true }},

		// messaging
		{ RESTfulActionType.MessagingGetMessages, new RouteInfo() { Action = "messaging/get_messages", ModifiesData = true }},
		{ RESTfulActionType.MessagingCheckUnreadMessages, new RouteInfo() { Action = "messaging/check_unread_messages", ModifiesData = true }},
		{ RESTfulActionType.MessagingDeleteMessage, new RouteInfo() { Action = "messaging/delete_message", ModifiesData = true }},

		// notifications configuration
		{ RESTfulActionType.NotificationsGetNotifications, new RouteInfo() { Action = "notifications/get_notifications", ModifiesData = true }},

		// player settings
		{ RESTfulActionType.PlayerSettingsSetData, new RouteInfo(){ Action = "player_settings/set_data", ModifiesData = true } },
		{ RESTfulActionType.PlayerSettingsRetrieveData, new RouteInfo(){ Action = "player_settings/retrieve_data", ModifiesData = true } },

		{ RESTfulActionType.ProfileGetLevel, new RouteInfo() { Action = "profile/get_level", ModifiesData = false } },
		{ RESTfulActionType.ProfileGetProfile, new RouteInfo() { Action = "profile/get_profile", ModifiesData = true } },
		{ RESTfulActionType.ProfileLevelUp, new RouteInfo() { Action = "profile/level_up", ModifiesData = true } },
		{ RESTfulActionType.ProfileNameChange, new RouteInfo() { Action = "profile/name_change", ModifiesData = true } },

		{ RESTfulActionType.RanksGetPlayerRanking, new RouteInfo() { Action = "ranks/get_player_ranking", ModifiesData = false }},

		// ShopHandler
		{ RESTfulActionType.ShopActivateOffersTimer, new RouteInfo(){ Action = "shop/shop_activate_offers_timer", ModifiesData = true } },
		{ RESTfulActionType.ShopBuyItem, new RouteInfo(){ Action = "shop/buy_item", ModifiesData = true } },
		{ RESTfulActionType.ShopConsumeIAP, new RouteInfo(){ Action = "shop/consume_iap", ModifiesData = true } },
		{ RESTfulActionType.ShopInfo, new RouteInfo(){ Action = "shop/shop_info", ModifiesData = true } },
		{ RESTfulActionType.ShopSetCardsFlipped, new RouteInfo(){ Action = "shop/set_cards_flipped", ModifiesData = true } },
	};
	#endregion
}
