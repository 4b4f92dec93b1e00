// Stand-in for the game server's clan card trade: a member asks the clan for copies of a card once a cooldown (clans/trade/request_cards),
// and the clan mates of the server's own give what they can at once; a member gives cards to another's request, within the day's
// donation limit and the arena's limit per request, for gold and XP (clans/trade/donate_cards); the cards given to the player wait until
// they claim them (clans/trade/claim_donations). clans/trade/get_card_requests is in GameServer.Clans.cs.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
	#region Actions
	/// <summary>The player asks for copies of one of their cards (as many as their arena lets a request of its rarity have); refused during the cooldown (CARD_REQUEST_COOLDOWN, its end as the message).</summary>
	[ServerAction("clans/trade/request_cards")]
	private Dictionary<string, object> clans_request_cards(ServerRequest request)
	{
		PlayerState player = request.Player;
		ClanState clan = require_clan(request);
		string card_id = request.require_string("card_id");
		if (!player.Cards.ContainsKey(card_id))
			throw request.error(ErrorCodes.INVALID_DATA, "The player has no card " + card_id);
		if (PlainData.get_int(Data.get_arena_info(player.ArenaID), "max_" + card_rarity(card_id) + "_cards_per_request") <= 0)
			throw request.error(ErrorCodes.NOT_ALLOWED, "The player's arena lets no " + card_rarity(card_id) + " card be asked for");
		if (request.Now < player.CardRequestAgain)
			throw request.error(ErrorCodes.CARD_REQUEST_COOLDOWN, player.CardRequestAgain.ToString(ServerJson.DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture));

		clan.CardRequests.RemoveAll(x => PlainData.get_string(x, "player_tag") == player.PlayerTag);
		Dictionary<string, object> card_request = add_card_request(clan, player, card_id, request.Now);
		player.CardRequestAgain = request.Now.AddSeconds(PlainData.get_int(Data.Clans, "card_request_cooldown"));
		foreach (PlayerState mate in clan_members(clan))
		{
			if (!mate.IsMate || !mate.Cards.TryGetValue(card_id, out CardState copies))
				continue;
			int amount = Math.Min(Math.Min(donation_limit(mate, card_id), PlainData.get_int(card_request, "card_limit") - cards_donated(card_request)), copies.Amount);
			if (amount > 0)
				give_cards(card_request, mate, amount, request.Now);
		}
		return card_requests_reply(player, new List<object> { card_request_view(card_request, player) }, request.Now);
	}

	/// <summary>
	/// The player gives copies of a card to a clan mate's request, for gold and XP: refused for their own request (DONATION_SELF), past the
	/// day's limit (DONATION_LIMIT_DAILY) or their arena's limit per request (DONATION_LIMIT_PER_REQUEST), to a request filled or gone
	/// (CARD_REQUEST_FILLED), and without the copies (DONATION_NOT_IN_INVENTORY, DONATION_NO_SPARE_CARDS).
	/// </summary>
	[ServerAction("clans/trade/donate_cards")]
	private Dictionary<string, object> clans_donate_cards(ServerRequest request)
	{
		PlayerState player = request.Player;
		ClanState clan = require_clan(request);
		string token = request.require_string("request_token");
		int amount = request.require_int("amount");
		Dictionary<string, object> card_request = clan.CardRequests.FirstOrDefault(x => PlainData.get_string(x, "token") == token);
		if (card_request == null)
			throw request.error(ErrorCodes.CARD_REQUEST_FILLED, "The request is filled or gone");
		if (amount < 1)
			throw request.error(ErrorCodes.INVALID_DATA, "Nothing to give");
		if (PlainData.get_string(card_request, "player_tag") == player.PlayerTag)
			throw request.error(ErrorCodes.DONATION_SELF, "The request is the player's own");
		string card_id = PlainData.get_string(card_request, "card_id");
		string rarity = card_rarity(card_id);
		count_donation_day(player, request.Now);
		if (player.CardsDonatedToday >= PlainData.get_int(Data.Clans, "donations_per_day"))
			throw request.error(ErrorCodes.DONATION_LIMIT_DAILY, "The day's donations are done");
		if (PlainData.get_int(PlainData.get_dictionary(card_request, "donations"), player.PlayerTag) + amount > donation_limit(player, card_id))
			throw request.error(ErrorCodes.DONATION_LIMIT_PER_REQUEST, "The player gave this request all they may");
		if (cards_donated(card_request) + amount > PlainData.get_int(card_request, "card_limit"))
			throw request.error(ErrorCodes.CARD_REQUEST_FILLED, "The request is filled");
		if (!player.Cards.TryGetValue(card_id, out CardState card))
			throw request.error(ErrorCodes.DONATION_NOT_IN_INVENTORY, "The player has no card " + card_id);
		if (card.Amount < amount)
			throw request.error(ErrorCodes.DONATION_NO_SPARE_CARDS, "The player has too few copies");

		give_cards(card_request, player, amount, request.Now);
		if (cards_donated(card_request) >= PlainData.get_int(card_request, "card_limit"))
			clan.CardRequests.Remove(card_request);
		Dictionary<string, object> reward = PlainData.get_dictionary(PlainData.get_dictionary(Data.Clans, "donation_rewards"), rarity);
		int soft = amount * PlainData.get_int(reward, "soft");
		int xp = amount * PlainData.get_int(reward, "xp");
		player.Currencies["soft"] = (player.Currencies.TryGetValue("soft", out int held) ? held : 0) + soft;
		add_battle_xp(player, xp);
		return new Dictionary<string, object>
		{
			{ "cards_donated", amount },
			{ "requests", new List<object> { card_request_view(card_request, player) } },
			{ "accumulated_limit", player.CardsDonatedToday },
			{ "rewards", new Dictionary<string, object> { { "xp", xp }, { "currencies", new Dictionary<string, object> { { "soft", soft } } } } },
			{ "leveling", leveling(player) },
			{ "currencies", currencies(player) },
			{ card_id, card_inventory(player, card_id) }
		};
	}

	/// <summary>The cards that clan members gave the player go into their inventory: each card's copies before and after, and who gave what.</summary>
	[ServerAction("clans/trade/claim_donations")]
	private Dictionary<string, object> clans_claim_donations(ServerRequest request)
	{
		PlayerState player = request.Player;
		Dictionary<string, object> cards = new Dictionary<string, object>();
		Dictionary<string, object> donated = new Dictionary<string, object>();
		foreach (Dictionary<string, object> donation in player.DonationsToClaim)
		{
			string card_id = PlainData.get_string(donation, "card_id");
			CardState card = card_state(player, card_id);
			if (!cards.ContainsKey(card_id))
				cards[card_id] = new Dictionary<string, object> { { "amount_before", card.Amount }, { "overflow_currency_soft", 0 } };
			card.Amount += PlainData.get_int(donation, "cards_donated");
			((Dictionary<string, object>)cards[card_id])["amount_after"] = card.Amount;
			donated[donated.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)] = ServerJson.copy(donation);
		}
		player.DonationsToClaim.Clear();
		Dictionary<string, object> donations = new Dictionary<string, object>();
		if (donated.Count > 0)
		{
			donations["cards"] = cards;
			donations["donated"] = donated;
		}
		return new Dictionary<string, object>
		{
			{ "donations", donations },
			{ "currencies", currencies(player) }
		};
	}
	#endregion

	#region Helpers
	/// <summary>A new request of the player for copies of a card, as the clan keeps it: what it may hold and who gave how many.</summary>
	private Dictionary<string, object> add_card_request(ClanState clan, PlayerState player, string card_id, DateTime now)
	{
		Dictionary<string, object> card_request = new Dictionary<string, object>
		{
			{ "id", clan.CardRequests.Select(x => PlainData.get_int(x, "id")).DefaultIfEmpty(0).Max() + 1 },
			{ "token", new_id() },
			{ "card_id", card_id },
			{ "card_limit", PlainData.get_int(Data.get_arena_info(player.ArenaID), "max_" + card_rarity(card_id) + "_cards_per_request") },
			{ "player_tag", player.PlayerTag },
			{ "display_name", display_name(player) },
			{ "created", to_unix(now) },
			{ "donations", new Dictionary<string, object>() }
		};
		clan.CardRequests.Add(card_request);
		return card_request;
	}

	/// <summary>A request as CardRequest reads it, for the player who looks at it (what they gave, whether it is theirs).</summary>
	private static Dictionary<string, object> card_request_view(Dictionary<string, object> card_request, PlayerState viewer)
	{
		return new Dictionary<string, object>
		{
			{ "id", card_request["id"] },
			{ "token", card_request["token"] },
			{ "card_id", card_request["card_id"] },
			{ "card_limit", card_request["card_limit"] },
			{ "player_tag", card_request["player_tag"] },
			{ "display_name", card_request["display_name"] },
			{ "donated", cards_donated(card_request) },
			{ "donated_personally", PlainData.get_int(PlainData.get_dictionary(card_request, "donations"), viewer.PlayerTag) },
			{ "players_own_request", PlainData.get_string(card_request, "player_tag") == viewer.PlayerTag }
		};
	}

	/// <summary>The requests and the player's trade state: when they may ask again, when the day's donations reset, the cards waiting for them, the day's donations and limit.</summary>
	private Dictionary<string, object> card_requests_reply(PlayerState player, List<object> requests, DateTime now)
	{
		count_donation_day(player, now);
		return new Dictionary<string, object>
		{
			{ "requests", requests },
			{ "request_again", player.CardRequestAgain },
			{ "donations_reset", now.Date.AddDays(1) },
			{ "donations_available", player.DonationsToClaim.Sum(x => PlainData.get_int(x, "cards_donated")) },
			{ "accumulated_limit", player.CardsDonatedToday },
			{ "daily_limit", PlainData.get_int(Data.Clans, "donations_per_day") }
		};
	}

	/// <summary>A donor gives copies to a request: they leave the donor's cards, count toward the donor's donations, and wait for the requester to claim them.</summary>
	private void give_cards(Dictionary<string, object> card_request, PlayerState donor, int amount, DateTime now)
	{
		string card_id = PlainData.get_string(card_request, "card_id");
		Dictionary<string, object> donations = PlainData.get_dictionary(card_request, "donations");
		donations[donor.PlayerTag] = PlainData.get_int(donations, donor.PlayerTag) + amount;
		donor.Cards[card_id].Amount -= amount;
		count_donation_day(donor, now);
		donor.CardsDonatedToday += amount * PlainData.get_int(PlainData.get_dictionary(Data.Clans, "donation_values"), card_rarity(card_id));
		donor.CardsDonatedThisWeek += amount;
		donor.CardsDonatedAllTime += amount;
		PlayerState requester = find_player_by_tag(PlainData.get_string(card_request, "player_tag"));
		requester?.DonationsToClaim.Add(new Dictionary<string, object>
		{
			{ "card_id", card_id },
			{ "cards_donated", amount },
			{ "display_name", display_name(donor) },
			{ "player_tag", donor.PlayerTag }
		});
	}

	/// <summary>A new UTC day starts the day's donations over.</summary>
	private static void count_donation_day(PlayerState player, DateTime now)
	{
		if (player.DonationDay == day_of(now))
			return;
		player.DonationDay = day_of(now);
		player.CardsDonatedToday = 0;
	}

	private static int cards_donated(Dictionary<string, object> card_request)
	{
		Dictionary<string, object> donations = PlainData.get_dictionary(card_request, "donations");
		return donations.Keys.Sum(x => PlainData.get_int(donations, x));
	}

	/// <summary>How many copies of the card the player's arena lets them give to one request.</summary>
	private int donation_limit(PlayerState player, string card_id)
	{
		return PlainData.get_int(Data.get_arena_info(player.ArenaID), "max_" + card_rarity(card_id) + "_cards_per_donation");
	}

	private string card_rarity(string card_id)
	{
		return PlainData.get_string(Data.get_card(card_id), "rarity", "common");
	}
	#endregion
}
