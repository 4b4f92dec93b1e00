// Stand-in for the game server's external offer actions: the player's video and offer-wall rewards and the videos left today
// (external_offers/get_rewards).
using System;
using System.Collections.Generic;

public partial class GameServer
{
	#region Actions
	[ServerAction("external_offers/get_rewards")]
	private Dictionary<string, object> external_offers_get_rewards(ServerRequest request)
	{
		PlayerState player = request.Player;
		Dictionary<string, object> offers = new Dictionary<string, object>();
		foreach (KeyValuePair<string, Dictionary<string, object>> offer in player.ExternalOffers)
			offers[offer.Key] = ServerJson.copy(offer.Value);

		Dictionary<string, object> videos_available = new Dictionary<string, object>();
		foreach (string placement in (PlainData.get_dictionary(Data.ExternalOffers, "videos_per_day") ?? new Dictionary<string, object>()).Keys)
			videos_available[placement] = videos_left(player, placement, request.Now);

		return new Dictionary<string, object>
		{
			{ "external_offers", offers },
			{ "videos_available", videos_available },
			{ "video_unlock_level", PlainData.get_int(Data.ExternalOffers, "video_unlock_level") }
		};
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
	#endregion
}
