using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A deck: its cards (each at the player's level of it) and, for one of the player's decks, its slot (ID, an index of
/// DeckManager.Decks). The server's form of the cards is a list of { "id": "U1001", "lvl": 1 }.
/// save and activate_deck send the player's deck to the server; a deck that is not one of the player's (a profile's
/// or a battle's, ID -1) only holds cards.
/// </summary>
public class Deck
{
	#region Constants
	public const int ID_NONE = -1;

	public const string KEY_CARD_ID = "id";
	public const string KEY_CARD_LEVEL = "lvl";
	public const string KEY_CARDS = "cards";
	public const string KEY_DECK_ID = "deck_id";
	#endregion

	#region Events
	public static event Action<Deck> on_deck_activated_event;
	public static event Action<Deck> on_deck_saved_event;
	#endregion

	#region Constructors
	public Deck()
	{
		ID = ID_NONE;
		Cards = new List<CardReferenceBase>();
	}
	#endregion

	#region Properties
	public int ID { get; private set; }
	public List<CardReferenceBase> Cards { get; private set; }
	#endregion

	#region Methods
	/// <summary>
	/// Sets the deck's cards from the server's list ({ "id", "lvl" } each) and its slot (ID_NONE for a deck that is not
	/// one of the player's). Cards that the card list lacks are left out.
	/// </summary>
	public bool apply_data(IList cards, int id, CardManager card_manager)
	{
		card_manager = card_manager ?? Main.CardManager;
		if (cards == null || card_manager == null)
		{
			return false;
		}

		List<CardReferenceBase> deck_cards = new List<CardReferenceBase>(cards.Count);
		for (int i = 0; i < cards.Count; ++i)
		{
			IDictionary card_data = cards[i] as IDictionary;
			string card_id;
			if (card_data == null || !DictHelper.try_get_object(card_data, KEY_CARD_ID, out card_id, true))
			{
				continue;
			}

			int level;
			if (!DictHelper.try_get_int(card_data, KEY_CARD_LEVEL, out level, false))
			{
				level = 1;
			}

			CardReferenceBase card = card_manager.get_card_reference(card_id, level);
			if (card != null)
			{
				deck_cards.Add(card);
			}
		}

		ID = id;
		Cards = deck_cards;
		return true;
	}

	/// <summary>The deck's cards in the server's form.</summary>
	private List<object> get_card_data()
	{
		List<object> card_data = new List<object>(Cards.Count);
		foreach (CardReferenceBase card in Cards)
		{
			if (card == null)
			{
				continue;
			}
			card_data.Add(new Dictionary<string, object>()
			{
				{ KEY_CARD_ID, card.BaseID },
				{ KEY_CARD_LEVEL, card.Level }
			});
		}
		return card_data;
	}

	public bool contains(CardDefinitionExternalBase card_definition)
	{
		return card_definition != null && Cards.Exists(x => x != null && x.BaseID == card_definition.BaseID);
	}

	public float calculate_average_mana_cost()
	{
		int count = 0;
		int total = 0;
		foreach (CardReferenceBase card in Cards)
		{
			if (card == null)
			{
				continue;
			}
			total += card.ManaCost;
			++count;
		}
		return count > 0 ? (float)total / count : 0.0f;
	}

	/// <summary>
	/// Makes this the player's deck for battles: at once here, and on the server (CardsDeckActivate { deck_id }).
	/// </summary>
	public void activate_deck()
	{
		DeckManager deck_manager = Main.DeckManager;
		if (ID == ID_NONE || deck_manager == null)
		{
			return;
		}

		deck_manager.set_active_deck(this);

		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters[KEY_DECK_ID] = ID;
		RESTfulServerCallManager.send(RESTfulActionType.CardsDeckActivate, parameters, on_deck_activate_result);
	}

	/// <summary>
	/// Takes the cards of another deck (a profile's, say), each at the player's own level of it, and saves them here.
	/// </summary>
	public void copy(Deck other)
	{
		if (other == null || other == this)
		{
			return;
		}

		CardManager card_manager = Main.CardManager;
		List<CardReferenceBase> cards = new List<CardReferenceBase>(other.Cards.Count);
		foreach (CardReferenceBase card in other.Cards)
		{
			if (card == null)
			{
				continue;
			}

			CardInventory inventory = null;
			if (card_manager != null && card_manager.Inventory != null && card_manager.Inventory.TryGetValue(card.BaseID, out inventory))
			{
				cards.Add(inventory.Card);
			}
			else
			{
				cards.Add(card);
			}
		}

		Cards = cards;
		save();
	}

	/// <summary>Sends the deck's cards to the server (CardsDeckSave { deck_id, cards: JSON of the card list }).</summary>
	public void save()
	{
		if (ID == ID_NONE)
		{
			return;
		}

		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters[KEY_DECK_ID] = ID;
		parameters[KEY_CARDS] = MiniJsonExtensions.to_json(get_card_data());
		RESTfulServerCallManager.send(RESTfulActionType.CardsDeckSave, parameters, on_deck_save_result);
	}

	private void on_deck_activate_result(object obj)
	{
		RESTfulServerCallBase response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response))
		{
			return;
		}

		if (Main.DeckManager != null)
		{
			Main.DeckManager.apply_data(response.ResponseData);
		}

		if (on_deck_activated_event != null)
		{
			on_deck_activated_event(this);
		}
	}

	private void on_deck_save_result(object obj)
	{
		RESTfulServerCallBase response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response))
		{
			// The server kept its own cards for this deck: take them back.
			if (Main.DeckManager != null)
			{
				Main.DeckManager.load_deck(ID);
			}
			return;
		}

		if (Main.DeckManager != null)
		{
			Main.DeckManager.apply_data(response.ResponseData);
		}

		if (on_deck_saved_event != null)
		{
			on_deck_saved_event(this);
		}
	}
	#endregion
}
