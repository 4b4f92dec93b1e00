// Stand-in for the game server's external offer actions: the player's video and offer-wall rewards and the videos left today
// (external_offers/get_rewards); a reward made for a shop video about to be shown (external_offers/add_reward), given once the ad network
// confirmed it or, without that confirmation, once its auto-award time passed (external_offers/consume_rewards: the shop's video offer then
// rolls to the day's next video, which the notifications poll tells), or dropped where the video did not show (external_offers/cancel_rewards).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class GameServer
{
	#region Constants
	private const int OFFER_STATUS_PENDING = 1;
	private const int OFFER_STATUS_READY_TO_CONSUME = 2;
	private const int OFFER_STATUS_CONSUMED = 3;
	private const int OFFER_STATUS_CANCELLED = 4;
	private const string PLACEMENT_SHOP = "shop";
	#endregion

	#region Actions
	[ServerAction("external_offers/get_rewards")]
	private Dictionary<string, object> external_offers_get_rewards(ServerRequest request)
	{
		PlayerState player = request.Player;
		Dictionary<string, object> offers = new Dictionary<string, object>();
		foreach (KeyValuePair<string, Dictionary<string, object>> offer in player.ExternalOffers)
			offers[offer.Key] = ServerJson.copy(offer.Value);

		return new Dictionary<string, object>
		{
			{ "external_offers", offers },
			{ "videos_available", videos_available(player, request.Now) },
			{ "video_unlock_level", PlainData.get_int(Data.ExternalOffers, "video_unlock_level") }
		};
	}

	/// <summary>
	/// A pending reward for the shop's video offer ("item_name" its ExternalOfferItemType, "offer_type" Video), which takes one of the
	/// day's shop videos: NOT_ALLOWED when none is left, INVALID_DATA for an item that is not the shop's video offer.
	/// </summary>
	[ServerAction("external_offers/add_reward")]
	private Dictionary<string, object> external_offers_add_reward(ServerRequest request)
	{
		PlayerState player = request.Player;
		Dictionary<string, object> video_offer = PlainData.get_dictionary(Data.ExternalOffers, "shop_video_offer");
		int item_name = request.require_int("item_name");
		if (item_name != PlainData.get_int(video_offer, "external_offer_item_name"))
			throw request.error(ErrorCodes.INVALID_DATA, "No video reward for item " + item_name);
		if (videos_left(player, PLACEMENT_SHOP, request.Now) < 1)
			throw request.error(ErrorCodes.NOT_ALLOWED, "No shop video left today");

		count_video(player, PLACEMENT_SHOP, request.Now, 1);
		string id = Guid.NewGuid().ToString("N");
		Dictionary<string, object> offer = new Dictionary<string, object>
		{
			{ "item_name", item_name },
			{ "offer_type", request.require_int("offer_type") },
			{ "status", OFFER_STATUS_PENDING },
			{ "offer_datetime", request.Now.ToString("o", CultureInfo.InvariantCulture) },
			{ "game_data", new Dictionary<string, object> { { "rewards", new Dictionary<string, object> { { "amount", PlainData.get_int(video_offer, "amount") } } } } }
		};
		player.ExternalOffers[id] = offer;
		return new Dictionary<string, object>
		{
			{ "external_offers", new Dictionary<string, object> { { id, ServerJson.copy(offer) } } },
			{ "videos_available", videos_available(player, request.Now) }
		};
	}

	/// <summary>
	/// Gives the rewards of the offers ("hash_ids"): each must be confirmed by the ad network, or pending for the auto-award time since it was
	/// made; NOT_ALLOWED otherwise, and nothing is given.
	/// </summary>
	[ServerAction("external_offers/consume_rewards")]
	private Dictionary<string, object> external_offers_consume_rewards(ServerRequest request)
	{
		PlayerState player = request.Player;
		List<string> ids = (request.get_list("hash_ids") ?? new List<object>()).Cast<string>().ToList();
		double auto_award_seconds = PlainData.get_double(Data.ExternalOffers, "auto_award_seconds");
		foreach (string id in ids)
		{
			Dictionary<string, object> offer = player.ExternalOffers.GetValueOrDefault(id);
			int status = offer == null ? 0 : PlainData.get_int(offer, "status");
			bool auto_award = status == OFFER_STATUS_PENDING && (request.Now - DateTime.Parse(PlainData.get_string(offer, "offer_datetime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)).TotalSeconds >= auto_award_seconds;
			if (status != OFFER_STATUS_READY_TO_CONSUME && !auto_award)
				throw request.error(ErrorCodes.NOT_ALLOWED, "The reward " + id + " cannot be given");
		}

		string currency = PlainData.get_string(PlainData.get_dictionary(Data.ExternalOffers, "shop_video_offer"), "type") == "premium" ? "gems" : "soft";
		Dictionary<string, object> offers = new Dictionary<string, object>();
		foreach (string id in ids)
		{
			Dictionary<string, object> offer = player.ExternalOffers[id];
			player.ExternalOffers.Remove(id);
			offer["status"] = OFFER_STATUS_CONSUMED;
			int amount = PlainData.get_int(PlainData.get_dictionary(PlainData.get_dictionary(offer, "game_data"), "rewards"), "amount");
			player.Currencies[currency] = player.Currencies.GetValueOrDefault(currency) + amount;
			player.ShopVideoRewardedAt = to_unix(request.Now);
			offers[id] = offer;
		}
		return new Dictionary<string, object> { { "external_offers", offers }, { "currencies", currencies(player) } };
	}

	/// <summary>Drops the pending offers ("hash_ids") whose video did not show; their videos count no more.</summary>
	[ServerAction("external_offers/cancel_rewards")]
	private Dictionary<string, object> external_offers_cancel_rewards(ServerRequest request)
	{
		PlayerState player = request.Player;
		Dictionary<string, object> offers = new Dictionary<string, object>();
		foreach (string id in (request.get_list("hash_ids") ?? new List<object>()).Cast<string>())
		{
			Dictionary<string, object> offer = player.ExternalOffers.GetValueOrDefault(id);
			if (offer == null || PlainData.get_int(offer, "status") != OFFER_STATUS_PENDING)
				continue;
			player.ExternalOffers.Remove(id);
			offer["status"] = OFFER_STATUS_CANCELLED;
			count_video(player, PLACEMENT_SHOP, request.Now, -1);
			offers[id] = offer;
		}
		return new Dictionary<string, object> { { "external_offers", offers }, { "videos_available", videos_available(player, request.Now) } };
	}
	#endregion

	#region Helpers
	/// <summary>The videos of that placement that the player may still watch today.</summary>
	public int videos_left(PlayerState player, string placement, DateTime? now = null)
	{
		int per_day = PlainData.get_int(PlainData.get_dictionary(Data.ExternalOffers, "videos_per_day"), placement);
		if (player.VideosDay != day_of(now ?? Now))
			return per_day;
		player.VideosWatched.TryGetValue(placement, out int watched);
		return Math.Max(0, per_day - watched);
	}

	/// <summary>The videos left today, by placement.</summary>
	private Dictionary<string, object> videos_available(PlayerState player, DateTime now)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();
		foreach (string placement in (PlainData.get_dictionary(Data.ExternalOffers, "videos_per_day") ?? new Dictionary<string, object>()).Keys)
			result[placement] = videos_left(player, placement, now);
		return result;
	}

	/// <summary>Counts (or, with -1, gives back) a video of that placement watched today.</summary>
	private static void count_video(PlayerState player, string placement, DateTime now, int count)
	{
		if (player.VideosDay != day_of(now))
		{
			player.VideosDay = day_of(now);
			player.VideosWatched.Clear();
		}
		player.VideosWatched[placement] = Math.Max(0, player.VideosWatched.GetValueOrDefault(placement) + count);
	}
	#endregion
}
