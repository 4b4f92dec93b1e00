// Stand-in for the game server's account actions: account/init_game_data, which makes a new player's game (what Data/new_player.json gives).
using System;
using System.Collections.Generic;
using System.Text;

public partial class GameServer
{
	#region Constants
	private const string PLAYER_TAG_CHARACTERS = "0289PYLQGRJCUV";
	private const int PLAYER_TAG_LENGTH = 8;
	#endregion

	#region Actions
	/// <summary>Makes the account's game on its first start; an account that has one is told so (USER_DATA_EXISTS, which the client takes as done).</summary>
	[ServerAction("account/init_game_data", NeedsPlayer = false)]
	private Dictionary<string, object> account_init_game_data(ServerRequest request)
	{
		if (State.Players.ContainsKey(request.Account.GCID))
			throw request.error(ErrorCodes.USER_DATA_EXISTS, "The account has its game data");

		PlayerState player = create_player(request.Account.GCID, request.Now);
		State.Players[player.GCID] = player;
		return new Dictionary<string, object>
		{
			{ "player_tag", player.PlayerTag },
			{ "new_player", true }
		};
	}
	#endregion

	#region Helpers
	/// <summary>A new player's game: the starting currencies, cards and decks, level 1, no trophies, the first arena, the chest slots, no tutorial done.</summary>
	private PlayerState create_player(string gc_id, DateTime now)
	{
		Dictionary<string, object> start = Data.NewPlayer;
		PlayerState player = new PlayerState
		{
			GCID = gc_id,
			PlayerTag = new_player_tag(),
			DisplayName = PlainData.get_string(start, "display_name", string.Empty),
			Created = now,
			LastActivity = now,
			ArenaID = PlainData.get_int(start, "arena_id"),
			ActiveDeck = PlainData.get_int(start, "active_deck")
		};
		player.MaxArenaID = player.ArenaID;

		Dictionary<string, object> currencies = PlainData.get_dictionary(start, "currencies") ?? new Dictionary<string, object>();
		foreach (string currency in currencies.Keys)
			player.Currencies[currency] = PlainData.get_int(currencies, currency);
		Dictionary<string, object> cards = PlainData.get_dictionary(start, "cards") ?? new Dictionary<string, object>();
		foreach (string card_id in cards.Keys)
		{
			if (Data.get_card(card_id) == null)
				throw new InvalidOperationException("new_player.json gives card " + card_id + ", which cards.json lacks");
			player.Cards[card_id] = new CardState { Level = 1, Amount = PlainData.get_int(cards, card_id) };
		}
		foreach (object deck in PlainData.get_list(start, "decks") ?? new List<object>())
		{
			DeckState deck_state = new DeckState();
			foreach (object card_id in deck as List<object> ?? new List<object>())
				deck_state.Cards.Add((string)card_id);
			player.Decks.Add(deck_state);
		}
		if (player.Decks.Count == 0 || player.ActiveDeck < 0 || player.ActiveDeck >= player.Decks.Count)
			throw new InvalidOperationException("new_player.json names no active deck among its decks");

		setup_chest_slots(player, now);
		return player;
	}

	private string new_player_tag()
	{
		while (true)
		{
			StringBuilder tag = new StringBuilder(PLAYER_TAG_LENGTH);
			for (int i = 0; i < PLAYER_TAG_LENGTH; ++i)
				tag.Append(PLAYER_TAG_CHARACTERS[Random.Next(PLAYER_TAG_CHARACTERS.Length)]);
			string player_tag = tag.ToString();
			if (find_player_by_tag(player_tag) == null)
				return player_tag;
		}
	}

	/// <summary>The player with that tag, or null.</summary>
	public PlayerState find_player_by_tag(string player_tag)
	{
		foreach (PlayerState player in State.Players.Values)
		{
			if (player.PlayerTag == player_tag)
				return player;
		}
		return null;
	}
	#endregion
}
