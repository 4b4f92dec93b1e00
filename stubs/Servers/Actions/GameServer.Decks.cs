// Stand-in for the game server's deck actions: the player's deck slots (cards/deck_get_list), one deck's cards (cards/deck_load), the
// deck for battles (cards/deck_activate) and a deck's new cards (cards/deck_save).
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

	[ServerAction("cards/deck_activate")]
	private Dictionary<string, object> cards_deck_activate(ServerRequest request)
	{
		int deck_id = request.require_int("deck_id");
		if (deck_id < 0 || deck_id >= request.Player.Decks.Count)
			throw request.error(ErrorCodes.INVALID_DATA, "No deck " + deck_id);
		request.Player.ActiveDeck = deck_id;
		return new Dictionary<string, object> { { "active_deck_id", deck_id } };
	}

	/// <summary>
	/// Takes a deck's new cards (a JSON list of { "id", "lvl" }): as many as the deck held, each a card the player owns, none twice, one
	/// tower among them; else INVALID_DATA, and the deck keeps its cards.
	/// </summary>
	[ServerAction("cards/deck_save")]
	private Dictionary<string, object> cards_deck_save(ServerRequest request)
	{
		PlayerState player = request.Player;
		int deck_id = request.require_int("deck_id");
		if (deck_id < 0 || deck_id >= player.Decks.Count)
			throw request.error(ErrorCodes.INVALID_DATA, "No deck " + deck_id);
		List<string> cards = new List<string>();
		foreach (object card in ServerJson.read(request.require_string("cards")) as List<object> ?? new List<object>())
			cards.Add(PlainData.get_string(card as Dictionary<string, object>, "id"));
		int towers = cards.FindAll(x => PlainData.get_string(Data.get_card(x), "card_type") == "tower").Count;
		if (cards.Count != player.Decks[deck_id].Cards.Count || towers != 1 || new HashSet<string>(cards).Count != cards.Count
			|| !cards.TrueForAll(x => x != null && player.Cards.ContainsKey(x)))
		{
			throw request.error(ErrorCodes.INVALID_DATA, "Not a valid deck");
		}
		player.Decks[deck_id].Cards = cards;
		return new Dictionary<string, object> { { "deck", deck(player, deck_id) } };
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
