// Stand-in for the game server's card actions: the card list (cards/card_get_all_cards), the player's cards (cards/card_get_inventory) and
// a card's upgrade (cards/card_upgrade).
using System.Collections.Generic;

public partial class GameServer
{
	#region Actions
	[ServerAction("cards/card_get_all_cards")]
	private Dictionary<string, object> cards_get_all_cards(ServerRequest request)
	{
		return (Dictionary<string, object>)ServerJson.copy(Data.Cards);
	}

	[ServerAction("cards/card_get_inventory")]
	private Dictionary<string, object> cards_get_inventory(ServerRequest request)
	{
		Dictionary<string, object> inventory = new Dictionary<string, object>();
		foreach (string card_id in request.Player.Cards.Keys)
			inventory[card_id] = card_inventory(request.Player, card_id);
		return new Dictionary<string, object> { { "inventory", inventory } };
	}

	/// <summary>Upgrades a card by a level for the copies and gold its next level asks (NOT_ALLOWED short of either, or at its last level); the upgrade's XP is the player's.</summary>
	[ServerAction("cards/card_upgrade")]
	private Dictionary<string, object> cards_upgrade(ServerRequest request)
	{
		PlayerState player = request.Player;
		string card_id = request.require_string("card_id");
		if (!player.Cards.TryGetValue(card_id, out CardState card))
			throw request.error(ErrorCodes.INVALID_DATA, "The player has no card " + card_id);
		Dictionary<string, object> next = PlainData.get_dictionary(card_inventory(player, card_id), "next_card_level_info");
		if (next == null)
			throw request.error(ErrorCodes.NOT_ALLOWED, card_id + " is at its last level");
		int cards_needed = PlainData.get_int(next, "amount");
		Dictionary<string, object> upgrade = Data.get_card_upgrade(PlainData.get_string(Data.get_card(card_id), "rarity"), card.Level);
		int cost = PlainData.get_int(upgrade, "soft");
		player.Currencies.TryGetValue("soft", out int soft);
		if (card.Amount < cards_needed || soft < cost)
			throw request.error(ErrorCodes.NOT_ALLOWED, "Not enough cards or gold to upgrade " + card_id);

		card.Amount -= cards_needed;
		card.Level++;
		player.Currencies["soft"] = soft - cost;
		add_battle_xp(player, PlainData.get_int(upgrade, "xp"));

		List<object> decks = new List<object>();
		for (int deck_id = 0; deck_id < player.Decks.Count; ++deck_id)
			decks.Add(deck(player, deck_id));
		return new Dictionary<string, object>
		{
			{ "card_id", card_id },
			{ "card_info", card_inventory(player, card_id) },
			{ "currencies", currencies(player) },
			{ "leveling", leveling(player) },
			{ "decks", decks }
		};
	}
	#endregion

	#region Helpers
	/// <summary>The player's record of that card: a new one, at the first level with no copies, where they have none yet.</summary>
	private static CardState card_state(PlayerState player, string card_id)
	{
		if (!player.Cards.TryGetValue(card_id, out CardState card))
			player.Cards[card_id] = card = new CardState();
		return card;
	}

	/// <summary>
	/// One of the player's cards as CardInventory reads it: level, copies, and the next upgrade (the copies and gold it needs and the XP
	/// it gives), left out at the card's last level.
	/// </summary>
	public Dictionary<string, object> card_inventory(PlayerState player, string card_id)
	{
		CardState card = player.Cards[card_id];
		Dictionary<string, object> entry = new Dictionary<string, object>
		{
			{ "level", card.Level },
			{ "amount", card.Amount }
		};

		Dictionary<string, object> definition = Data.get_card(card_id);
		List<object> requirements = PlainData.get_list(definition, "upgrade_card_requirements") ?? new List<object>();
		Dictionary<string, object> upgrade = Data.get_card_upgrade(PlainData.get_string(definition, "rarity"), card.Level);
		if (card.Level < PlainData.get_int(definition, "max_card_levels") && card.Level - 1 < requirements.Count && upgrade != null)
		{
			PlainData.try_get_int(requirements[card.Level - 1], out int cards_needed);
			entry["next_card_level_info"] = new Dictionary<string, object>
			{
				{ "amount", cards_needed },
				{ "currencies", new List<object> { new Dictionary<string, object> { { "type", "soft" }, { "amount", PlainData.get_int(upgrade, "soft") } } } },
				{ "currentCardLevel", card.Level },
				{ "card_level_rewards", new Dictionary<string, object> { { "xp", PlainData.get_int(upgrade, "xp") } } }
			};
		}
		return entry;
	}
	#endregion
}
