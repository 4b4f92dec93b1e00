// Stand-in for the game server's shop actions: the shop's products for the player (shop/shop_info): the day's cards from the arenas the player
// reached, chests, gold, gem IAPs and packs, the video offer and the offer wall; buying cards, chests or gold with the game's currencies (shop/buy_item) and the day's cards seen
// (shop/set_cards_flipped); the packs' offer timers (shop/shop_activate_offers_timer); the gems of real-money purchases that the store says were
// paid, a gem product's or a pack's contents (shop/consume_iap).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class GameServer
{
	#region Actions
	[ServerAction("shop/shop_info")]
	private Dictionary<string, object> shop_info(ServerRequest request)
	{
		return new Dictionary<string, object> { { "shop_info", shop(request.Player, request.Now) } };
	}

	[ServerAction("shop/set_cards_flipped")]
	private Dictionary<string, object> shop_set_cards_flipped(ServerRequest request)
	{
		request.Player.ShopCardsFlippedDay = day_of(request.Now);
		return new Dictionary<string, object> { { "shop_info", shop(request.Player, request.Now) } };
	}

	/// <summary>
	/// Buys "amount" of a product ("category" Cards, Chest or Gold; "package_id" the product, a day's card by its index): a day's card
	/// costs its rarity's base price and the addend more for each copy bought today, while copies are left; NOT_ALLOWED short of the
	/// currency or of copies.
	/// </summary>
	[ServerAction("shop/buy_item")]
	private Dictionary<string, object> shop_buy_item(ServerRequest request)
	{
		PlayerState player = request.Player;
		Dictionary<string, object> shop_info = shop(player, request.Now);
		string category = request.require_string("category");
		string package_id = request.require_string("package_id");
		int amount = Math.Max(1, request.get_int("amount", 1));
		Dictionary<string, object> reply = new Dictionary<string, object>();
		Dictionary<string, object> product;
		int price;
		if (category == "Cards")
		{
			List<object> cards = PlainData.get_list(shop_info, "cards");
			product = int.TryParse(package_id, out int index) && index >= 0 && index < cards.Count ? cards[index] as Dictionary<string, object> : null;
			if (product == null || PlainData.get_int(product, "inventory") < amount)
				throw request.error(ErrorCodes.NOT_ALLOWED, "No such card left in the shop");
			Dictionary<string, object> settings = PlainData.get_dictionary(Data.Shop, "daily_cards");
			string card_id = PlainData.get_string(product, "id");
			string rarity = PlainData.get_string(Data.get_card(card_id), "rarity");
			int bought = player.ShopCardsBought.GetValueOrDefault(card_id);
			int addend = PlainData.get_int(PlainData.get_dictionary(settings, "price_addend"), rarity);
			price = Enumerable.Range(bought, amount).Sum(x => PlainData.get_int(product, "price") + x * addend);
			pay(request, PlainData.get_string(product, "currency", "soft"), price);
			player.ShopCardsBought[card_id] = bought + amount;
			card_state(player, card_id).Amount += amount;
			reply["cardInventory"] = new Dictionary<string, object> { { card_id, card_inventory(player, card_id) } };
		}
		else
		{
			List<object> products = PlainData.get_list(shop_info, category == "Chest" ? "chests" : "gold") ?? new List<object>();
			product = products.Cast<Dictionary<string, object>>().FirstOrDefault(x => category != "Cards" && PlainData.get_string(x, "package_id") == package_id);
			if (product == null || category != "Chest" && category != "Gold")
				throw request.error(ErrorCodes.INVALID_DATA, "No product " + category + "/" + package_id);
			pay(request, PlainData.get_string(product, "currency", "soft"), PlainData.get_int(product, "price") * amount);
			if (category == "Gold")
			{
				player.Currencies["soft"] = player.Currencies.GetValueOrDefault("soft") + PlainData.get_int(product, "amount") * amount;
			}
			else
			{
				List<object> definitions = PlainData.get_list(Data.Chests, "definitions");
				Dictionary<string, object> definition = PlainData.get_dictionary(definitions[Math.Min(player.ArenaID, definitions.Count - 1)] as Dictionary<string, object>, PlainData.get_string(product, "type"));
				reply["items"] = award_chest_items(player, definition, player.ArenaID, out Dictionary<string, object> inventory);
				reply["cardInventory"] = inventory;
			}
		}
		reply["currencies"] = currencies(player);
		reply["shop_info"] = shop(player, request.Now);
		return reply;
	}

	/// <summary>
	/// Starts the offer timers of the packs that the shop shows ("offers", by offer_id): each pack's offer runs for its "duration" from the first
	/// time; is_valid while it runs.
	/// </summary>
	[ServerAction("shop/shop_activate_offers_timer")]
	private Dictionary<string, object> shop_activate_offers_timer(ServerRequest request)
	{
		PlayerState player = request.Player;
		List<object> offers = new List<object>();
		foreach (Dictionary<string, object> offer in request.get_list("offers").Cast<Dictionary<string, object>>())
		{
			string offer_id = PlainData.get_string(offer, "offer_id");
			Dictionary<string, object> pack = shop_pack(offer_id);
			if (pack == null)
				continue;
			if (!player.PackTimers.ContainsKey(offer_id))
				player.PackTimers[offer_id] = request.Now.AddSeconds(PlainData.get_double(pack, "duration"));
			offers.Add(new Dictionary<string, object>
			{
				{ "offer_id", offer_id },
				{ "is_valid", player.PackTimers[offer_id] > request.Now },
				{ "expires_at", player.PackTimers[offer_id].ToString("o", CultureInfo.InvariantCulture) }
			});
		}
		return new Dictionary<string, object> { { "offers", offers } };
	}

	/// <summary>
	/// Gives the player the gems of each store purchase ("guids", the store's transaction ids) that the store says was paid for a gem
	/// product or a pack of the shop: Consumed with the gems given (a pack's by its contents, "gems-0", and the pack is then sold out),
	/// AlreadyConsumed for a transaction given before, Bad for one the store did not pay.
	/// </summary>
	[ServerAction("shop/consume_iap")]
	private Dictionary<string, object> shop_consume_iap(ServerRequest request)
	{
		PlayerState player = request.Player;
		Dictionary<string, object> results = new Dictionary<string, object>();
		foreach (string transaction_id in (request.get_list("guids") ?? new List<object>()).Cast<string>())
		{
			string sku = AppStore.paid_sku(transaction_id);
			Dictionary<string, object> product = PlainData.get_list(Data.Shop, "iap").Concat(PlainData.get_list(Data.Shop, "offers")).Cast<Dictionary<string, object>>()
				.FirstOrDefault(x => sku != null && PlainData.get_string(x, "offer_id") == sku);
			if (player.ConsumedIAPs.Contains(transaction_id))
			{
				results[transaction_id] = new Dictionary<string, object> { { "status", "AlreadyConsumed" } };
				continue;
			}
			if (product == null)
			{
				results[transaction_id] = new Dictionary<string, object> { { "status", "Bad" } };
				continue;
			}
			List<object> contents = PlainData.get_list(product, "contents");
			int gems = contents == null ? PlainData.get_int(product, "gems") : contents.Sum(x => PlainData.get_int((Dictionary<string, object>)x, "amount"));
			player.Currencies["gems"] = player.Currencies.GetValueOrDefault("gems") + gems;
			player.ConsumedIAPs.Add(transaction_id);
			Dictionary<string, object> result = new Dictionary<string, object> { { "status", "Consumed" } };
			if (contents == null)
			{
				result["currencyType"] = "gems";
				result["amount"] = gems;
			}
			else
			{
				player.PacksBought.Add(sku);
				for (int i = 0; i < contents.Count; i++)
					result["gems-" + i] = new Dictionary<string, object> { { "currencyType", "gems" }, { "amount", PlainData.get_int((Dictionary<string, object>)contents[i], "amount") } };
			}
			results[transaction_id] = result;
		}
		return new Dictionary<string, object> { { "guids", results } };
	}
	#endregion

	#region Helpers
	/// <summary>The shop's pack of that sku (offer_id), or null.</summary>
	private Dictionary<string, object> shop_pack(string offer_id)
	{
		return PlainData.get_list(Data.Shop, "offers").Cast<Dictionary<string, object>>().FirstOrDefault(x => PlainData.get_string(x, "offer_id") == offer_id);
	}

	/// <summary>Takes a price in a currency from the player (NOT_ALLOWED when they have less).</summary>
	private static void pay(ServerRequest request, string currency, int price)
	{
		int have = request.Player.Currencies.GetValueOrDefault(currency);
		if (have < price)
			throw request.error(ErrorCodes.NOT_ALLOWED, "Not enough " + currency);
		request.Player.Currencies[currency] = have - price;
	}

	/// <summary>The shop as ProductManager reads it; each product entry in the form its Product class reads.</summary>
	public Dictionary<string, object> shop(PlayerState player, DateTime now)
	{
		string today = day_of(now);
		if (player.ShopDay != today)
		{
			player.ShopDay = today;
			player.ShopCardsBought.Clear();
		}

		// The shop's video offer, complete once the day's shop videos are watched.
		Dictionary<string, object> video_offer = (Dictionary<string, object>)ServerJson.copy(PlainData.get_dictionary(Data.ExternalOffers, "shop_video_offer"));
		video_offer["is_complete"] = videos_left(player, PLACEMENT_SHOP, now) < 1;
		// The packs, each sold out once the player bought it, and with the end of its offer once its timer started.
		List<object> packs = (List<object>)ServerJson.copy(PlainData.get_list(Data.Shop, "offers"));
		foreach (Dictionary<string, object> pack in packs)
		{
			pack["has_been_purchased"] = player.PacksBought.Contains(PlainData.get_string(pack, "offer_id"));
			if (player.PackTimers.TryGetValue(PlainData.get_string(pack, "offer_id"), out DateTime expires_at))
				pack["expires_at"] = expires_at.ToString("o", CultureInfo.InvariantCulture);
		}
		return new Dictionary<string, object>
		{
			{ "cards", daily_cards(player, today) },
			{ "video_offer", video_offer },
			{ "offer_wall", ServerJson.copy(PlainData.get_dictionary(Data.ExternalOffers, "offer_wall")) },
			{ "chests", ServerJson.copy(PlainData.get_list(Data.Shop, "chests")) },
			{ "gold", ServerJson.copy(PlainData.get_list(Data.Shop, "gold")) },
			{ "iap", ServerJson.copy(PlainData.get_list(Data.Shop, "iap")) },
			{ "offers", packs },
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
