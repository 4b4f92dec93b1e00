/*
 * Models a server-tracked reward offer for videos or offer walls. The create factory picks a
 * concrete subclass from the item name in a server dictionary, and populate then fills in ID,
 * creation time, status and offer type. Status, creation time and A/B-tested thresholds decide
 * whether an offer can be consumed by hand or auto-consumed. Consume, cancel and the debug
 * requests mark the offer busy and send a REST call keyed by hash IDs; the matching result handler
 * clears the busy flag, then raises a static event with the response data. Subclasses override
 * populate to read reward details and apply_data to push response data into game managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

public abstract class ExternalOfferBase
{
	/// <summary>
	/// Keys read from server offer dictionaries or written into request arguments; hash_id and
	/// hash_ids carry the offer ID.
	/// </summary>
	private const string KEY_HASH_ID = "hash_id";
	private const string KEY_HASH_IDS = "hash_ids";
	private const string KEY_ITEM_NAME = "item_name";
	private const string KEY_OFFER_DATETIME = "offer_datetime";
	private const string KEY_OFFER_TYPE = "offer_type";
	private const string KEY_STATUS = "status";

	/// <summary>
	/// create writes this field directly after construction, so the item type is known before
	/// populate runs.
	/// </summary>
	private ExternalOfferItemType m_item_type;

	public ExternalOfferStatus Status { get; private set; }
	public string ID { get; private set; }
	/// <summary>
	/// Set while a request for this offer is in flight; cancel, the instance consume and the debug
	/// requests return early while it is set, and every result handler clears it.
	/// </summary>
	public bool IsBusy { get; private set; }
	/// <summary>
	/// Set once an auto-consume request is sent, so CanAutoConsume turns false at once and a second
	/// auto request is refused; on_consume_result clears it.
	/// </summary>
	public bool IsPendingAutoConsume { get; private set; }
	public ExternalOfferType OfferType { get; private set; }
	public DateTime DateCreated { get; private set; }
	public ExternalOfferItemType ItemType
	{
        get
        {
            return m_item_type;
        }
        set
        {
            m_item_type = value;
        }
    }

    public bool IsShopVideoOffer { get { return is_shop_video(ItemType); } }
    public bool IsWelcomeBackVideoOffer { get { return is_welcome_back_video(ItemType); } }

    public float SecondsUntilAutoAward
    {
        get
        {
            // Clamped at zero: with a 30 second threshold, an offer created 12 seconds ago gives
            // 18, and one created 45 seconds ago gives 0.
            float seconds_since_offer = (float)(Main.Date - DateCreated).TotalSeconds;
            float result = (seconds_since_offer < AutoAwardThreshold) ? AutoAwardThreshold - seconds_since_offer : 0f;
            return result;
        }
    }

    public bool UsesShortAutoAwardThreshold
    {
        get
        {
            bool result;
            // Welcome-back items and timer reductions always use the short threshold; all other
            // types, VideoChestUpgrade included, use it only when award confirmation is not
            // required.
            switch (m_item_type)
            {
            case ExternalOfferItemType.WelcomeBackVideoCurrencyPremium:
            case ExternalOfferItemType.WelcomeBackVideoCurrencySoft:
            case ExternalOfferItemType.WelcomeBackVideoCards:
            case ExternalOfferItemType.WelcomeBackVideoChest:
            case ExternalOfferItemType.VideoChestTimerReduction:
                result = true;
                break;

            default:
                result = ABVariables.VIDEO_AWARD_CONFIRMATION_REQUIRED.Value ? false : true;
                break;
            }
            
            return result;
        }
    }

    public float AutoAwardThreshold
    {
        get
        {
            // Some "special" ad offers award automatically a lot earlier than other ads
            float result = UsesShortAutoAwardThreshold ? ABVariables.VIDEO_CONFIRMATION_TIMEOUT.Value : ABVariables.VIDEO_AUTO_AWARD_THRESHOLD.Value;
            return result;
        } 
    }

    /// <summary>
    /// An auto-consume is allowed only for a pending offer whose countdown has run out and that has
    /// no auto request outstanding.
    /// </summary>
    public bool CanAutoConsume { get { return Status == ExternalOfferStatus.Pending && !IsPendingAutoConsume && SecondsUntilAutoAward <= 0f; } }
    public bool CanConsume { get { return Status == ExternalOfferStatus.ReadyToConsume; } }

	/// <summary>
	/// Welcome-back items share classes with their shop counterparts, and both chest modification
	/// types share one class, so only the stored item type tells them apart. id is not used here
	/// and populate is not called, so the result has no ID or status yet.
	/// </summary>
	public static ExternalOfferBase create(string id, System.Collections.IDictionary data)
	{
		ExternalOfferItemType item_type;
		DictHelper.try_get_enum(data, KEY_ITEM_NAME, out item_type, true);
		
		ExternalOfferBase result;
		switch (item_type)
		{
		case ExternalOfferItemType.VideoCurrencyPremium:
			result = new ExternalOfferCurrencyPremium();
			break;
		case ExternalOfferItemType.VideoCurrencySoft:
			result = new ExternalOfferCurrencySoft();
			break;
		case ExternalOfferItemType.VideoCards:
			result = new ExternalOfferCards();
			break;
		case ExternalOfferItemType.VideoChest:
			result = new ExternalOfferChest();
			break;
        case ExternalOfferItemType.VideoChestUpgrade:
            result = new ExternalOfferChestModification();
            break;
        case ExternalOfferItemType.VideoLootDrop:
			result = new ExternalOfferLootDrop();
			break;
		case ExternalOfferItemType.OfferWallCurrencyPremium:
			result = new ExternalOfferWallCurrencyPremium();
			break;
		case ExternalOfferItemType.OfferWallCurrencySoft:
			result = new ExternalOfferWallCurrencySoft();
			break;
		case ExternalOfferItemType.WelcomeBackVideoCurrencyPremium:
			result = new ExternalOfferCurrencyPremium();
			break;
		case ExternalOfferItemType.WelcomeBackVideoCurrencySoft:
			result = new ExternalOfferCurrencySoft();
			break;
		case ExternalOfferItemType.WelcomeBackVideoCards:
			result = new ExternalOfferCards();
			break;
		case ExternalOfferItemType.WelcomeBackVideoChest:
			result = new ExternalOfferChest();
			break;
		case ExternalOfferItemType.VideoChestTimerReduction:
			result = new ExternalOfferChestModification();
			break;
		default:
			result = null;
			break;
		}

		// Item types with no case leave result null, and null is returned as is.
		if (result != null)
			result.m_item_type = item_type;

		return result;
	}

    public static bool is_offer_wall(ExternalOfferItemType item_type)
    {
        switch (item_type)
        {
        case ExternalOfferItemType.OfferWallCurrencyPremium:
        case ExternalOfferItemType.OfferWallCurrencySoft:
            return true;
        default: return false;
        }
    }

    public static bool is_shop_video(ExternalOfferItemType item_type)
    {
        switch (item_type)
        {
        case ExternalOfferItemType.VideoCurrencyPremium:
        case ExternalOfferItemType.VideoCurrencySoft:
        case ExternalOfferItemType.VideoCards:
        case ExternalOfferItemType.VideoChest:
        case ExternalOfferItemType.VideoLootDrop:
            return true;
        default: return false;
        }
    }

    public static bool is_welcome_back_video(ExternalOfferItemType item_type)
    {
        switch (item_type)
        {
        case ExternalOfferItemType.WelcomeBackVideoCurrencyPremium:
        case ExternalOfferItemType.WelcomeBackVideoCurrencySoft:
        case ExternalOfferItemType.WelcomeBackVideoCards:
        case ExternalOfferItemType.WelcomeBackVideoChest:
            return true;
        default: return false;
        }
    }

    /// <summary>
    /// Covers every type create handles except the two offer-wall types.
    /// </summary>
    public static bool is_video(ExternalOfferItemType item_type)
    {
        return ((is_shop_video(item_type) || is_welcome_back_video(item_type) || item_type == ExternalOfferItemType.VideoChestUpgrade) || item_type == ExternalOfferItemType.VideoChestTimerReduction);
    }

	/// <summary>
	/// Sends all offers in one request as a JSON array of IDs, with each offer marked busy first.
	/// This overload checks no status or busy flag; the callback captures the list so that
	/// on_consume_result can reset every offer in it.
	/// </summary>
	public static void consume(List<ExternalOfferBase> offers)
	{
		if (offers == null || offers.Count == 0)
			return;

		offers.ForEach(x => x.IsBusy = true);

		Dictionary<string, object> args = new Dictionary<string, object>();

		List<string> hash_ids = offers.Select(x => x.ID).ToList();
		args[KEY_HASH_IDS] = JSONUtility.encode_json(hash_ids);

		RESTfulServerCallManager.send(RESTfulActionType.ExternalOffersConsumeRewards, args, obj => on_consume_result(offers, obj));
	}

	/// <summary>
	/// The Conditional attributes remove calls to this method unless DEBUG or UNITY_EDITOR is
	/// defined; it acts only on a pending, idle offer.
	/// </summary>
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_force_status_to_ready_to_consume()
	{
		if (IsBusy || Status != ExternalOfferStatus.Pending)
			return;

		IsBusy = true;

		Dictionary<string, object> args = new Dictionary<string, object>();
		args[KEY_HASH_ID] = ID;

		RESTfulServerCallManager.send(RESTfulActionType.DebugExternalOffersSetStatusConsumable, args, on_debug_set_status_consumable_result);
	}

	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_set_auto_reward_time()
	{
		if (IsBusy || Status != ExternalOfferStatus.Pending)
			return;

		IsBusy = true;

		Dictionary<string, object> args = new Dictionary<string, object>();
		args[KEY_HASH_ID] = ID;

		RESTfulServerCallManager.send(RESTfulActionType.DebugExternalOffersSetOfferForAutoAward, args, on_debug_set_auto_reward_time_result);
	}

	/// <summary>
	/// The default does nothing; subclasses apply response data to their managers.
	/// </summary>
	public virtual void apply_data(Dictionary<string, object> data)
	{
	}

	/// <summary>
	/// Only a pending, idle offer can be cancelled. Its single ID is still sent as a hash_ids list.
	/// </summary>
	public void cancel()
	{
		if (IsBusy || Status != ExternalOfferStatus.Pending)
			return;

		IsBusy = true;

		Dictionary<string, object> args = new Dictionary<string, object>();
		List<string> hash_ids = new List<string>();
		hash_ids.Add(ID);
		args[KEY_HASH_IDS] = JSONUtility.encode_json(hash_ids);

		RESTfulServerCallManager.send(RESTfulActionType.ExternalOffersCancelRewards, args, on_cancel_result);
	}

	/// <summary>
	/// A manual consume needs ReadyToConsume. An auto consume skips the status check and relies on
	/// CanAutoConsume for it, but returns if an auto request is already pending.
	/// </summary>
	public void consume(bool is_auto_consume = false)
	{
		if (IsBusy || (!is_auto_consume && Status != ExternalOfferStatus.ReadyToConsume))
			return;

		if (is_auto_consume)
		{
			if (IsPendingAutoConsume)
				return;

			// Set before sending so that CanAutoConsume reports false while the request is
			// outstanding.
			IsPendingAutoConsume = is_auto_consume;
		}

		consume(new List<ExternalOfferBase>() { this });
	}

	/// <summary>
	/// If any of the three keys is missing, nothing is assigned, not even ID.
	/// </summary>
	public virtual void populate(string id, System.Collections.IDictionary data)
	{
		if (!DictHelper.contains_all_keys(data, KEY_OFFER_DATETIME, KEY_OFFER_TYPE, KEY_STATUS))
			return;
		
		ID = id;

		DateTime offer_datetime;
		DictHelper.try_get_date_time(data, KEY_OFFER_DATETIME, out offer_datetime);
		DateCreated = offer_datetime;

		ExternalOfferStatus offer_status = ExternalOfferStatus.GeneralFailure;
		DictHelper.try_get_enum(data, KEY_STATUS, out offer_status, true);
		Status = offer_status;
		
		ExternalOfferType offer_type = ExternalOfferType.Invalid;
		DictHelper.try_get_enum(data, KEY_OFFER_TYPE, out offer_type, true);
		OfferType = offer_type;
    }

    /// <summary>
    /// These events are static, so each subscriber hears results for every offer instance.
    /// </summary>
    public static event Action<Dictionary<string, object>> on_external_offers_cancelled_event;      // Common callback
    public static event Action on_external_offers_consume_failed_event;
    public static event Action<List<ExternalOfferBase>, Dictionary<string, object>> on_external_offers_consumed_event;
    public static event Action<Dictionary<string, object>> on_external_offers_debug_force_status_to_ready_to_consume_event;
    public static event Action<Dictionary<string, object>> on_external_offers_debug_set_auto_reward_time_result_event;

	private void on_cancel_result(object obj)
	{
		// The flag is cleared before validation, so the offer can be retried after a failed call;
		// a failure raises no event.
		IsBusy = false;

		RESTfulServerCallBase rest_call = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(rest_call))
			return;

		if (on_external_offers_cancelled_event != null)
			on_external_offers_cancelled_event(rest_call.ResponseData);
	}

	private void on_debug_set_status_consumable_result(object obj)
	{
		IsBusy = false;

		RESTfulServerCallBase rest_call = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(rest_call))
			return;

		if (on_external_offers_debug_force_status_to_ready_to_consume_event != null)
			on_external_offers_debug_force_status_to_ready_to_consume_event(rest_call.ResponseData);
	}

	private void on_debug_set_auto_reward_time_result(object obj)
	{
		IsBusy = false;

		RESTfulServerCallBase rest_call = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(rest_call))
			return;

		if (on_external_offers_debug_set_auto_reward_time_result_event != null)
			on_external_offers_debug_set_auto_reward_time_result_event(rest_call.ResponseData);
	}

	private static void on_consume_result(List<ExternalOfferBase> offers, object obj)
	{
		// Both flags are reset on every offer in the batch whatever the outcome.
		for (int i = 0; i < offers.Count; ++i)
		{
			ExternalOfferBase offer = offers[i];
			offer.IsBusy = false;
		    offer.IsPendingAutoConsume = false;
		}

		RESTfulServerCallBase rest_call = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(rest_call))
		{
			// A failure is reported without data or offers; a success passes the original list
			// along with the response.
			if (on_external_offers_consume_failed_event != null)
				on_external_offers_consume_failed_event();
		
			return;
		}

		if (on_external_offers_consumed_event != null)
			on_external_offers_consumed_event(offers, rest_call.ResponseData);
	}
}
