// Stand-in for the game server's deck actions: the player's deck slots (cards/deck_get_list) and one deck's cards (cards/deck_load).
using System.Collections.Generic;

public partial class GameServer
{
	#region Actions
	/// <summary>The deck slots and the active one; the active deck comes with its cards, the others by their id only (cards/deck_load gives theirs).</summary>
	[ServerAction("cards/deck_get_list")]
	private Dictionary<string, object> cards_deck_get_list(ServerRequest request)
	{
		PlayerState player = request.Player;
		List<object> decks = new List<object>();
		for (int deck_id = 0; deck_id < player.Decks.Count; ++deck_id)
		{
			decks.Add(deck_id == player.ActiveDeck
				? deck(player, deck_id)
				: new Dictionary<string, object> { { "deck_id", deck_id } });
		}
		return new Dictionary<string, object>
		{
			{ "decks", decks },
			{ "active_deck_id", player.ActiveDeck }
		};
	}

	[ServerAction("cards/deck_load")]
	private Dictionary<string, object> cards_deck_load(ServerRequest request)
	{
		int deck_id = request.require_int("deck_id");
		if (deck_id < 0 || deck_id >= request.Player.Decks.Count)
			throw request.error(ErrorCodes.INVALID_DATA, "No deck " + deck_id);
		return new Dictionary<string, object> { { "deck", deck(request.Player, deck_id) } };
	}
	#endregion

	#region Helpers
	/// <summary>A deck as Deck reads it: { "deck_id", "cards": [ { "id", "lvl" } ] }.</summary>
	public Dictionary<string, object> deck(PlayerState player, int deck_id)
	{
		return new Dictionary<string, object>
		{
			{ "deck_id", deck_id },
			{ "cards", deck_cards(player, player.Decks[deck_id]) }
		};
	}

	/// <summary>A deck's cards at the player's levels of them.</summary>
	public static List<object> deck_cards(PlayerState player, DeckState deck)
	{
		List<object> cards = new List<object>();
		foreach (string card_id in deck.Cards)
		{
			cards.Add(new Dictionary<string, object>
			{
				{ "id", card_id },
				{ "lvl", player.Cards.TryGetValue(card_id, out CardState card) ? card.Level : 1 }
			});
		}
		return cards;
	}
	#endregion
}
