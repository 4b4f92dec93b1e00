// Stand-in for the game server's notifications poll (notifications/get_notifications): for each part of the game the client asks about with
// the server time it last loaded it, whether it changed since (poll_route). Chests change when a chest's timer ends or a pending chest is
// given; the shop and the daily video rewards when a new day begins, and the shop's video offer when a shop video's reward was given; nothing
// else changes here but through the client's own calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class GameServer
{
	#region Actions
	[ServerAction("notifications/get_notifications")]
	private Dictionary<string, object> notifications_get_notifications(ServerRequest request)
	{
		PlayerState player = request.Player;
		double now = to_unix(request.Now);
		double day_start = to_unix(request.Now.Date);
		double chest_ready = player.FreeChests.Concat(player.RankedChests).Append(player.QuestChest)
			.Where(x => x != null && x.OpensAt >= 0).Select(x => x.OpensAt).Append(player.QuestChestNextTime).Where(x => x <= now).DefaultIfEmpty(0).Max();
		return new Dictionary<string, object>
		{
			{ "notifications", new Dictionary<string, object>
				{
					{ "chest_info_changed", notification(request, "chests", chest_ready) },
					{ "shop_info_changed", notification(request, "shop", Math.Max(day_start, player.ShopVideoRewardedAt)) },
					{ "external_rewards_available", notification(request, "external_rewards", day_start) }
				}
			}
		};
	}
	#endregion

	#region Helpers
	/// <summary>Whether that part changed since the time (whole seconds since the epoch) that the request gives for it: a change within that second may have come after.</summary>
	private static Dictionary<string, object> notification(ServerRequest request, string key, double changed_at)
	{
		double.TryParse(request.get_string(key, "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out double seen);
		return new Dictionary<string, object> { { "poll_route", changed_at >= seen } };
	}
	#endregion
}
