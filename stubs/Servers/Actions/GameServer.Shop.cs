// Stand-in for the game server's shop actions: the shop's products for the player (shop/shop_info): the day's cards from the arenas the player
// reached, chests, gold, gem IAPs and packs.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Actions
	[ServerAction("shop/shop_info")]
	private Dictionary<string, object> shop_info(ServerRequest request)
	{
		return new Dictionary<string, object> { { "shop_info", shop(request.Player, request.Now) } };
	}
	#endregion

	#region Helpers
	/// <summary>The shop as ProductManager reads it; each product entry in the form its Product class reads.</summary>
	public Dictionary<string, object> shop(PlayerState player, DateTime now)
	{
		string today = day_of(now);
		if (player.ShopDay != today)
		{
			player.ShopDay = today;
			player.ShopCardsBought.Clear();
		}

		return new Dictionary<string, object>
		{
			{ "cards", daily_cards(player, today) },
			{ "chests", ServerJson.copy(PlainData.get_list(Data.Shop, "chests")) },
			{ "gold", ServerJson.copy(PlainData.get_list(Data.Shop, "gold")) },
			{ "iap", ServerJson.copy(PlainData.get_list(Data.Shop, "iap")) },
			{ "offers", ServerJson.copy(PlainData.get_list(Data.Shop, "offers")) },
			{ "cards_flipped", player.ShopCardsFlippedDay == today }
		};
	}

	/// <summary>
	/// The day's card offers: a choice of the cards of the arenas the player reached, the same all day (picked by the player and the day),
	/// each with the copies left to buy today and the price of a copy by its rarity.
	/// </summary>
	private List<object> daily_cards(PlayerState player, string today)
	{
		Dictionary<string, object> settings = PlainData.get_dictionary(Data.Shop, "daily_cards");
		List<string> pool = arena_cards(player.MaxArenaID);
		System.Random day_random = new System.Random(stable_hash(player.GCID + "/" + today));
		List<string> picked = pool.OrderBy(x => day_random.Next()).Take(PlainData.get_int(settings, "count")).ToList();

		List<object> cards = new List<object>();
		foreach (string card_id in picked)
		{
			string rarity = PlainData.get_string(Data.get_card(card_id), "rarity");
			int starting_inventory = PlainData.get_int(PlainData.get_dictionary(settings, "inventory"), rarity);
			player.ShopCardsBought.TryGetValue(card_id, out int bought);
			cards.Add(new Dictionary<string, object>
			{
				{ "id", card_id },
				{ "inventory", Math.Max(0, starting_inventory - bought) },
				{ "startingInventory", starting_inventory },
				{ "price", PlainData.get_int(PlainData.get_dictionary(settings, "price"), rarity) },
				{ "currency", PlainData.get_string(settings, "currency", "soft") }
			});
		}
		return cards;
	}

	/// <summary>The cards found in the arenas up to that one.</summary>
	public List<string> arena_cards(int max_arena_id)
	{
		List<string> cards = new List<string>();
		foreach (Dictionary<string, object> arena in Data.get_arenas())
		{
			if (PlainData.get_int(PlainData.get_dictionary(arena, "info"), "arena_id") > max_arena_id)
				continue;
			foreach (string card_id in (PlainData.get_dictionary(arena, "cards") ?? new Dictionary<string, object>()).Keys)
			{
				if (Data.get_card(card_id) != null && !cards.Contains(card_id))
					cards.Add(card_id);
			}
		}
		return cards;
	}

	/// <summary>A hash of the text that is the same in every run (string.GetHashCode is not).</summary>
	private static int stable_hash(string text)
	{
		unchecked
		{
			int hash = 17;
			foreach (char character in text)
				hash = hash * 31 + character;
			return hash;
		}
	}
	#endregion
}
