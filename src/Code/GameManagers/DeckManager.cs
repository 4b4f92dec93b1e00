using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player's decks (Decks, by slot) and the one used in battles (ActiveDeck), loaded from the server once the card
/// list is: CardsDeckGetList gives the slots and the active one, CardsDeckLoad the cards of each slot that the list left
/// out. Replies that carry decks (an upgrade's, a save's) are applied through apply_data.
/// Server shapes: a deck is { "deck_id": 0, "cards": [ { "id": "U1001", "lvl": 1 }, ... ] };
/// CardsDeckGetList replies { "decks": [ deck or { "deck_id" }, ... ], "active_deck_id": 0 };
/// CardsDeckLoad { deck_id } replies { "deck": deck }.
/// </summary>
public class DeckManager : IServerDataManager
{
	#region Constants
	private const string KEY_ACTIVE_DECK_ID = "active_deck_id";
	private const string KEY_DECK = "deck";
	private const string KEY_DECKS = "decks";
	#endregion

	#region Events
	public event Action<IServerDataManager, bool> on_loaded_event;
	#endregion

	#region Fields
	private readonly HashSet<int> m_loaded_deck_ids = new HashSet<int>();
	private int m_active_deck_id = Deck.ID_NONE;
	private bool m_is_loading;
	#endregion

	#region Properties
	public Deck ActiveDeck { get; private set; }
	public Deck[] Decks { get; private set; }
	public bool IsSetup { get; private set; }

	/// <summary>Decks hold card references, so the card list comes first.</summary>
	public bool IsReadyToLoad { get { return Main.CardManager != null && Main.CardManager.IsSetup; } }
	#endregion

	#region IServerDataManager
	public void setup()
	{
		Decks = new Deck[0];
		ActiveDeck = null;
		IsSetup = false;
		m_is_loading = false;
		m_active_deck_id = Deck.ID_NONE;
		m_loaded_deck_ids.Clear();
		CardInventory.on_card_upgrade_finished_event -= on_card_upgrade_finished_listener;
		CardInventory.on_card_upgrade_finished_event += on_card_upgrade_finished_listener;
	}

	public void load()
	{
		if (IsSetup || m_is_loading || !IsReadyToLoad)
		{
			return;
		}

		m_is_loading = true;
		m_loaded_deck_ids.Clear();
		RESTfulServerCallManager.send(RESTfulActionType.CardsDeckGetList, null, on_deck_get_list_result);
	}

	public void shutdown()
	{
		CardInventory.on_card_upgrade_finished_event -= on_card_upgrade_finished_listener;
		IsSetup = false;
		m_is_loading = false;
		Decks = new Deck[0];
		ActiveDeck = null;
		m_active_deck_id = Deck.ID_NONE;
		m_loaded_deck_ids.Clear();
	}
	#endregion

	#region Methods
	/// <summary>Applies the decks ("decks", "deck") and the active deck ("active_deck_id") that a server reply carries.</summary>
	public bool apply_data(Dictionary<string, object> data)
	{
		if (data == null)
		{
			return false;
		}

		bool applied = false;

		List<object> decks;
		if (DictHelper.try_get_object(data, KEY_DECKS, out decks, false))
		{
			foreach (object deck_data in decks)
			{
				applied |= apply_deck_data(deck_data as IDictionary);
			}
		}

		IDictionary single_deck_data;
		if (DictHelper.try_get_object(data, KEY_DECK, out single_deck_data, false))
		{
			applied |= apply_deck_data(single_deck_data);
		}

		int active_deck_id;
		if (DictHelper.try_get_int(data, KEY_ACTIVE_DECK_ID, out active_deck_id, false))
		{
			m_active_deck_id = active_deck_id;
			applied = true;
		}

		refresh_active_deck();
		return applied;
	}

	/// <summary>Asks the server for one deck's cards again (CardsDeckLoad { deck_id }).</summary>
	public void load_deck(int deck_id)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters[Deck.KEY_DECK_ID] = deck_id;
		RESTfulServerCallManager.send(RESTfulActionType.CardsDeckLoad, parameters, on_deck_load_result);
	}

	/// <summary>Makes one of the decks the active one here (Deck.activate_deck tells the server).</summary>
	public void set_active_deck(Deck deck)
	{
		if (deck == null || !Decks.is_index_valid(deck.ID) || Decks[deck.ID] != deck)
		{
			return;
		}

		m_active_deck_id = deck.ID;
		ActiveDeck = deck;
	}

	private bool apply_deck_data(IDictionary deck_data)
	{
		int deck_id;
		if (deck_data == null || !DictHelper.try_get_int(deck_data, Deck.KEY_DECK_ID, out deck_id, true) || deck_id < 0)
		{
			return false;
		}

		Deck deck = get_or_add_deck(deck_id);

		IList cards;
		if (!DictHelper.try_get_object(deck_data, Deck.KEY_CARDS, out cards, false))
		{
			// Only the slot: its cards come with CardsDeckLoad.
			return true;
		}

		if (!deck.apply_data(cards, deck_id, Main.CardManager))
		{
			return false;
		}

		m_loaded_deck_ids.Add(deck_id);
		return true;
	}

	private Deck get_or_add_deck(int deck_id)
	{
		if (deck_id >= Decks.Length)
		{
			Deck[] decks = new Deck[deck_id + 1];
			Array.Copy(Decks, decks, Decks.Length);
			Decks = decks;
		}

		if (Decks[deck_id] == null)
		{
			Deck deck = new Deck();
			deck.apply_data(new List<object>(), deck_id, Main.CardManager);
			Decks[deck_id] = deck;
		}
		return Decks[deck_id];
	}

	private void refresh_active_deck()
	{
		if (Decks.is_index_valid(m_active_deck_id) && Decks[m_active_deck_id] != null)
		{
			ActiveDeck = Decks[m_active_deck_id];
		}
	}

	private void finish_load(bool success)
	{
		m_is_loading = false;
		IsSetup = success;

		if (on_loaded_event != null)
		{
			on_loaded_event(this, success);
		}
	}

	private void try_finish_load()
	{
		if (!m_is_loading)
		{
			return;
		}

		for (int i = 0; i < Decks.Length; ++i)
		{
			if (Decks[i] != null && !m_loaded_deck_ids.Contains(i))
			{
				return;
			}
		}

		refresh_active_deck();
		finish_load(ActiveDeck != null);
	}

	private void on_deck_get_list_result(object obj)
	{
		RESTfulServerCallBase response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response, KEY_DECKS) || !apply_data(response.ResponseData))
		{
			finish_load(false);
			return;
		}

		for (int i = 0; i < Decks.Length; ++i)
		{
			if (Decks[i] != null && !m_loaded_deck_ids.Contains(i))
			{
				load_deck(i);
			}
		}

		try_finish_load();
	}

	private void on_deck_load_result(object obj)
	{
		RESTfulServerCallBase response = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(response, KEY_DECK) || !apply_data(response.ResponseData))
		{
			if (m_is_loading)
			{
				finish_load(false);
			}
			return;
		}

		try_finish_load();
	}

	/// <summary>An upgraded card is at its new level in every deck that holds it.</summary>
	private void on_card_upgrade_finished_listener(CardInventory inventory, bool success)
	{
		if (!success || inventory == null || inventory.Card == null)
		{
			return;
		}

		foreach (Deck deck in Decks)
		{
			if (deck == null)
			{
				continue;
			}

			for (int i = 0; i < deck.Cards.Count; ++i)
			{
				if (deck.Cards[i] != null && deck.Cards[i].BaseID == inventory.ID)
				{
					deck.Cards[i] = inventory.Card;
				}
			}
		}
	}
	#endregion
}
