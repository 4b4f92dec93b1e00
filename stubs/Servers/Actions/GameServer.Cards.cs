// Stand-in for the game server's card actions: the card list (cards/card_get_all_cards) and the player's cards (cards/card_get_inventory).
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
	#endregion

	#region Helpers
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
